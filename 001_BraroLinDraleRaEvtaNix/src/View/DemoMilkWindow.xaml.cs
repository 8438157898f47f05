using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BraroLin.DraleRa.EvtaNix.Model;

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
        }

        public DemoMilkWindow(CommonModel model) : this()
        {
            _model = model;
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
