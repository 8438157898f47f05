using System.Windows;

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
    }
}
