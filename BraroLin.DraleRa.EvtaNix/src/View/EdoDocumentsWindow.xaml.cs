using System.Windows;

namespace BraroLin.DraleRa.EvtaNix.View
{
    /// <summary>
    /// Логика взаимодействия для EdoDocumentsWindow.xaml
    /// </summary>
    public partial class EdoDocumentsWindow : Window
    {
        public EdoDocumentsWindow()
        {
            InitializeComponent();
        }
    }
}
