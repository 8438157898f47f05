/*
 * Plain property bag for export options: the list of shift numbers and the selected one, a typed
 * shift number, a marking-code filter, a flag for exporting nomenclature, and the available and
 * selected code types, with no logic of its own.
 */
using BraroLin.DraleRa.EvtaNix.DataBase.Model.Dto;
using BraroLin.DraleRa.EvtaNix.DataBase.Model.Entities;
using BraroLin.DraleRa.EvtaNix.DataBase.Model.Filters;
using BraroLin.DraleRa.EvtaNix.Util;
using System.Collections.ObjectModel;

namespace BraroLin.DraleRa.EvtaNix.Model
{
    internal class CreateExportModel
    {
        public ObservableCollection<ShiftNumberWrapper> ShiftNumbers { get; set; }

        public ShiftNumberWrapper SelectedShiftNumber { get; set; }

        public string ShiftNumber { get; set; }

        public MarkingCodeFilter CodesFilter { get; set; }

        public bool IsNomenclatureExport { get; set; }

        public ObservableCollection<MarkingParameterDto> CodeTypes { get; set; }

        public MarkingParameterDto SelectedCodeType { get; set; }
    }

    /// <summary>
    /// Wraps one shift number string as an object for the ShiftNumbers collection.
    /// </summary>
    public class ShiftNumberWrapper
    {
        public string ShiftNumber { get; set; }
    }
}
