using System.Windows;

namespace BraroLin.DraleRa.EvtaNix.View
{
    /// <summary>
    /// Логика взаимодействия для SuzWindow.xaml
    /// </summary>
    public partial class SuzWindow : Window
    {
        public SuzWindow()
        {
            InitializeComponent();
        }
    }
}
