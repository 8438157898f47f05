using System.Windows;
using System.Windows.Controls;
using BraroLin.DraleRa.EvtaNix.ViewModel;

namespace BraroLin.DraleRa.EvtaNix.View
{
    /// <summary>
    /// Товарный справочник и атрибуты товара из КМТ; DataContext - ProductCatalogViewModel.
    /// </summary>
    public partial class ProductCatalogWindow : Window
    {
        public ProductCatalogWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs ChangeProductCommand with a null parameter on every selection change. There is no
        /// IsLoaded check, so changes raised while the window loads run it too.
        /// </summary>
        private void Product_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ((ProductCatalogViewModel)DataContext).ChangeProductCommand.Execute(null);
        }
    }
}
