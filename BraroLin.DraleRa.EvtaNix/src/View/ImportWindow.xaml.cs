/*
 * Code-behind for the import window: each change of the import type selection runs
 * ChangeImportTypeCommand on the ImportViewModel in DataContext, with a null parameter.
 */
using System.Windows;
using System.Windows.Controls;
using BraroLin.DraleRa.EvtaNix.ViewModel;

namespace BraroLin.DraleRa.EvtaNix.View
{
    /// <summary>
    /// Импорт кодов маркировки и справочника номенклатуры; DataContext - ImportViewModel.
    /// </summary>
    public partial class ImportWindow : Window
    {
        public ImportWindow()
        {
            InitializeComponent();
        }

        private void ImportType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ((ImportViewModel)DataContext).ChangeImportTypeCommand.Execute(null);
        }
    }
}
