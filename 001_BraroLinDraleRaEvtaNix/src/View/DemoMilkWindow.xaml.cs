using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BraroLin.DraleRa.EvtaNix.Model;
using BraroLin.DraleRa.EvtaNix.Util;
using BraroLin.DraleRa.EvtaNix.ViewModel;

namespace BraroLin.DraleRa.EvtaNix.View
{
    /// <summary>
    /// Логика взаимодействия для DemoMilkWindow.xaml
    /// </summary>
    public partial class DemoMilkWindow : Window
    {
        private readonly CommonModel _model;

        public DemoMilkWindow()
        {
            InitializeComponent();
            Closing += (s, e) => ((DemoMilkViewModel)DataContext).WindowClosingCommand.Execute(null);
        }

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
            try
            {
                var window = createWindow();
                window.Owner = this;
                window.Show();
            }
            catch (Exception ex)
            {
                Utils.ShowErrorMessage($"Ошибка при открытии окна: {ex.Message}");
            }
        }

        private void Reports_Click(object sender, RoutedEventArgs e)
        {
            Open(() => new ReportsWindow { DataContext = new ReportsViewModel(_model, CategoryId) });
        }

        private void Upd_Click(object sender, RoutedEventArgs e)
        {
            Open(() => new CreateUpdWindow { DataContext = new CreateUpdViewModel(_model, CategoryId) });
        }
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

        /// <summary>
        /// Rejects any typed text holding a non-digit, so only digits reach the box; pasted text
        /// does not raise this event.
        /// </summary>
        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }
        /// <summary>
        /// Same trimming as in ReportsWindow: a copied row keeps only its first column. Any
        /// exception leaves the clipboard content as far as it got.
        /// </summary>
        private void AviableCodesDG_CopyingRowClipboardContent(object sender, DataGridRowClipboardEventArgs e)
        {
            try
            {
                int counter = 0;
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
