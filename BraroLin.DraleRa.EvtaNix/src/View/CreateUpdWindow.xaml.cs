using System.Windows;

namespace BraroLin.DraleRa.EvtaNix.View
{
    /// <summary>
    /// Логика взаимодействия для CreateUpdWindow.xaml
    /// </summary>
    public partial class CreateUpdWindow : Window
    {
        public CreateUpdWindow()
        {
            InitializeComponent();
        }
    }
}
