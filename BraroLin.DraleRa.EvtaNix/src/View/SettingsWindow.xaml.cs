using System.Windows;
using BraroLin.DraleRa.EvtaNix.Model;

namespace BraroLin.DraleRa.EvtaNix.View
{
    /// <summary>
    /// Логика взаимодействия для SettingsWindow.xaml
    /// </summary>
    public partial class SettingsWindow : Window
    {
        public SettingsWindow()
        {
            // Checkbox state is set only from markup; nothing here reads or writes it.
            InitializeComponent();
        }

        /// <summary>
        /// DataContext is Settings.Instance: the fields are edited on it directly, and Save writes
        /// the file and rebuilds CommonModel's connections through SettingsChanged.
        /// </summary>
        private void Save_Click(object sender, RoutedEventArgs e)
        {
            if (((Settings)DataContext).Save())
            {
                Close();
            }
        }
    }
}
