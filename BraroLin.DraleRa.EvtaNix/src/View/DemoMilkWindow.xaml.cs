/*
 * Main-window code-behind that routes menu clicks to child windows and forwards list selection
 * changes to the DemoMilkViewModel held in DataContext. Each menu handler passes a factory to
 * Open, which builds the window and its view model from the shared CommonModel and, for most of
 * them, the selected category's id. The handlers cast DataContext directly, so it must already be
 * a DemoMilkViewModel before any of them runs. MarkingMode_Click swaps in a new view model, and
 * the Closing hook always reaches whichever one is current.
 */
using System;
using System.Collections.ObjectModel;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BraroLin.DraleRa.EvtaNix.DataBase.Model.Dto;
using BraroLin.DraleRa.EvtaNix.DataBase.Model.Entities;
using BraroLin.DraleRa.EvtaNix.DataBase.Services;
using BraroLin.DraleRa.EvtaNix.Model;
using BraroLin.DraleRa.EvtaNix.Model.Documents;
using BraroLin.DraleRa.EvtaNix.Util;
using BraroLin.DraleRa.EvtaNix.ViewModel;

namespace BraroLin.DraleRa.EvtaNix.View
{
    /// <summary>
    /// Логика взаимодействия для DemoMilkWindow.xaml
    /// </summary>
    public partial class DemoMilkWindow : Window
    {
        /// <summary>
        /// Only the CommonModel constructor sets this. With the parameterless constructor it stays
        /// null, and every child view model built here receives null.
        /// </summary>
        private readonly CommonModel _model;

        public DemoMilkWindow()
        {
            InitializeComponent();
            // DataContext is read when the window closes, not when this handler is attached, so
            // the closing command runs on the view model that MarkingMode_Click installed last.
            Closing += (s, e) => ((DemoMilkViewModel)DataContext).WindowClosingCommand.Execute(null);
        }

        /// <summary>
        /// Chains to this() so InitializeComponent and the Closing hook run before the model is
        /// stored.
        /// </summary>
        public DemoMilkWindow(CommonModel model) : this()
        {
            _model = model;
        }

        /// <summary>
        /// Номер выбранной категории в базе.
        /// </summary>
        private int CategoryId => ((DemoMilkViewModel)DataContext).SelectedCategory.Id;

        /// <summary>
        /// Открывает окно другого экрана с его моделью представления и общей моделью.
        /// </summary>
        private void Open(Func<Window> createWindow)
        {
            // The factory runs inside the try, so errors from view model constructors or from
            // reading CategoryId (for example with no category selected) appear as a message
            // instead of escaping the click handler.
            try
            {
                var window = createWindow();
                // In WPF an owned window stays in front of its owner, and it is minimized and
                // closed together with it.
                window.Owner = this;
                // Show is modeless, so several child windows can be open at once and this method
                // returns at once.
                window.Show();
            }
            catch (Exception ex)
            {
                Utils.ShowErrorMessage($"Ошибка при открытии окна: {ex.Message}");
            }
        }

        /// <summary>
        /// Пересоздает модель представления окна в выбранном режиме маркировки (номер режима в Tag
        /// пункта меню). Прежняя модель сначала останавливает сканеры и TCP-сервер.
        /// </summary>
        private void MarkingMode_Click(object sender, RoutedEventArgs e)
        {
            var viewModel = (DemoMilkViewModel)DataContext;
            // The category id is read before the old view model is shut down, and it is passed on
            // so the new view model keeps the same category.
            int categoryId = CategoryId;
            viewModel.WindowClosingCommand.Execute(null);
            // Tag must be a string holding an integer. For example, Tag "2" builds the view model
            // in mode 2. Any other Tag makes int.Parse throw here, and nothing here catches it.
            DataContext = new DemoMilkViewModel(_model, categoryId, int.Parse((string)((MenuItem)sender).Tag));
        }

        private void Reports_Click(object sender, RoutedEventArgs e)
        {
            Open(() => new ReportsWindow { DataContext = new ReportsViewModel(_model, CategoryId) });
        }

        private void Upd_Click(object sender, RoutedEventArgs e)
        {
            Open(() => new CreateUpdWindow { DataContext = new CreateUpdViewModel(_model, CategoryId) });
        }

        private void Suz_Click(object sender, RoutedEventArgs e)
        {
            Open(() =>
            {
                var window = new SuzWindow();
                var viewModel = new SuzViewModel(_model, window);
                // The result argument is ignored. Any call to Close just closes the window.
                viewModel.Close = result => window.Close();
                window.DataContext = viewModel;
                return window;
            });
        }

        private void EnterPassword_Click(object sender, RoutedEventArgs e)
        {
            Open(() =>
            {
                var window = new EnterPasswordWindow();
                window.DataContext = new EnterPasswordViewModel(_model, CategoryId, window);
                return window;
            });
        }

        private void Edo_Click(object sender, RoutedEventArgs e)
        {
            Open(() => new EdoDocumentsWindow { DataContext = new EdoDocumentsViewModel(_model) });
        }

        private void Export_Click(object sender, RoutedEventArgs e)
        {
            Open(() => new ExportWindow { DataContext = new ExportViewModel(_model, CategoryId) });
        }

        private void Import_Click(object sender, RoutedEventArgs e)
        {
            Open(() => new ImportWindow { DataContext = new ImportViewModel(_model, CategoryId) });
        }

        private void ProductCatalog_Click(object sender, RoutedEventArgs e)
        {
            Open(() => new ProductCatalogWindow { DataContext = new ProductCatalogViewModel(_model, CategoryId) });
        }

        private void Partners_Click(object sender, RoutedEventArgs e)
        {
            // Строки таблицы контрагентов заполняет тот, кто открывает окно
            Open(() => new PartnersWindow
            {
                DataContext = new PartnersModel
                {
                    Partners = new ObservableCollection<PartnerDto>(PartnersService.GetPartnersDto(out _)),
                    Regions = PartnersService.GetRegions(),
                    NewPartner = new PartnerDto { Address = new OrganizationAddressDto() }
                }
            });
        }

        private void Places_Click(object sender, RoutedEventArgs e)
        {
            // The service error is discarded, and the grid is filled with whatever
            // GetActivityPlaces returns.
            Open(() => new PlacesWindow
            {
                DataContext = new PlacesModel
                {
                    Places = new ObservableCollection<ActivityPlace>(PartnersService.GetActivityPlaces(out _))
                }
            });
        }

        private void Settings_Click(object sender, RoutedEventArgs e)
        {
            // The window edits the object returned by Settings.Instance itself, so changes show on
            // that object before Save is pressed.
            Open(() => new SettingsWindow { DataContext = Settings.Instance });
        }

        private void License_Click(object sender, RoutedEventArgs e)
        {
            Open(() =>
            {
                var window = new LicenseWindow();
                var viewModel = new LicenseViewModel(_model);
                viewModel.Close = result => window.Close();
                window.DataContext = viewModel;
                return window;
            });
        }

        private void ErrorReport_Click(object sender, RoutedEventArgs e)
        {
            // This call does not go through Open, so exceptions from it are not caught here.
            ErrorReport.CreateReport();
        }
        /// <summary>
        /// Each of the three selection handlers runs its matching view model command with a null
        /// parameter and no check of CanExecute.
        /// </summary>
        private void Categories_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ((DemoMilkViewModel)DataContext).ChangeCategoryCommand.Execute(null);
        }

        private void PackTypes_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ((DemoMilkViewModel)DataContext).ChangePackTypeCommand.Execute(null);
        }

        private void Products_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ((DemoMilkViewModel)DataContext).ChangeProductCommand.Execute(null);
        }

        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            // The pattern matches any run of non-digit characters. Marking the event handled
            // cancels that input, so "7" is accepted and "a" or "-" is dropped.
            Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }
        /// <summary>
        /// Keeps only the first cell of each copied row.
        /// </summary>
        private void AviableCodesDG_CopyingRowClipboardContent(object sender, DataGridRowClipboardEventArgs e)
        {
            try
            {
                int counter = 0;
                // Trace with EndColumnDisplayIndex 3 and cells [A,B,C,D]. At i=1 the code removes
                // index 1, leaving [A,C,D]. At i=2 it removes index 1 again, leaving [A,D]. At i=3
                // it removes index 1, leaving [A]. Because counter always equals i-1, every
                // removal hits index 1. Any exception is swallowed and leaves the removals made so
                // far.
                for (int i = 0; i <= e.EndColumnDisplayIndex; i++)
                {
                    if (i != 0)
                    {
                        e.ClipboardRowContent.RemoveAt(i - counter);
                        counter++;
                    }
                }
            }
            catch
            {
            }
        }
    }
}
