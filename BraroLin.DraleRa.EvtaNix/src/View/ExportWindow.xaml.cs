/*
 * Code-behind for the export window. A change of the export type or of the export product
 * selection runs the matching command of the ExportViewModel in DataContext, with null as the
 * parameter.
 */
using System.Windows;
using System.Windows.Controls;
using BraroLin.DraleRa.EvtaNix.ViewModel;

namespace BraroLin.DraleRa.EvtaNix.View
{
    /// <summary>
    /// Экспорт справочника номенклатуры и кодов маркировки; DataContext - ExportViewModel.
    /// </summary>
    public partial class ExportWindow : Window
    {
        public ExportWindow()
        {
            InitializeComponent();
        }

        private void ExportType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ((ExportViewModel)DataContext).ChangeExportTypeCommand.Execute(null);
        }

        private void ExportProduct_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ((ExportViewModel)DataContext).ChangeExportProductCommand.Execute(null);
        }
    }
}
