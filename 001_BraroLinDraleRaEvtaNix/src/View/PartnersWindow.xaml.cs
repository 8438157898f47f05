using System.Windows;

namespace BraroLin.DraleRa.EvtaNix.View
{
    /// <summary>
    /// Логика взаимодействия для PartnersWindow.xaml
    /// </summary>
    public partial class PartnersWindow : Window
    {
        public PartnersWindow()
        {
            // PartnersDG gets its rows from outside this class.
            InitializeComponent();
        }
    }
}
