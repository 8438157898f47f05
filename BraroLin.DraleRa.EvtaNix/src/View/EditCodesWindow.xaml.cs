using System.Windows;

namespace BraroLin.DraleRa.EvtaNix.View
{
    /// <summary>
    /// Логика взаимодействия для EditCodesWindow.xaml
    /// </summary>
    public partial class EditCodesWindow : Window
    {
        public EditCodesWindow()
        {
            InitializeComponent();
        }
    }
}
