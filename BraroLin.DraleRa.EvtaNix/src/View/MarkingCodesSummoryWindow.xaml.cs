/*
 * Window with no code beyond loading its XAML layout in the constructor.
 */
using System.Windows;

namespace BraroLin.DraleRa.EvtaNix.View
{
    /// <summary>
    /// Логика взаимодействия для MarkingCodesSummoryWindow.xaml
    /// </summary>
    public partial class MarkingCodesSummoryWindow : Window
    {
        public MarkingCodesSummoryWindow()
        {
            InitializeComponent();
        }
    }
}
