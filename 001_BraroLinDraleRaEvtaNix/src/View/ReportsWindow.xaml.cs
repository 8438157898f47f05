using System.Windows;
using System.Windows.Controls;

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
