using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BraroLin.DraleRa.EvtaNix.ViewModel;

namespace BraroLin.DraleRa.EvtaNix.View
{
    /// <summary>
    /// Логика взаимодействия для ReportsWindow.xaml
    /// </summary>
    public partial class ReportsWindow : Window
    {
        public ReportsWindow()
        {
            InitializeComponent();
            Closing += (s, e) => (DataContext as ReportsViewModel)?.WindowClosingCommand?.Execute(null);
        }

        /// <summary>
        /// Runs the command held in the sender's Tag when its selection changes. Changes made before
        /// the window has loaded (the first binding of the view model) are skipped, because the
        /// view model's constructor has already loaded its lists.
        /// </summary>
        private void Selector_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (IsLoaded && e.OriginalSource == sender)
            {
                (((FrameworkElement)sender).Tag as ICommand)?.Execute(null);
            }
        }

        /// <summary>
        /// Shared by every grid in this window, so a copied row is cut down to its first column's
        /// text whatever grid it came from.
        /// </summary>
        private void AviableCodesDGPut_CopyingRowClipboardContent(object sender, DataGridRowClipboardEventArgs e)
        {
            try
            {
                int counter = 0;
                // Each removal shifts later cells left, so counter tracks removals and i - counter
                // always points at the next cell after the first. With EndColumnDisplayIndex 3
                // this removes at 1, 1, 1, leaving one cell.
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
