/*
 * Holds values only, with no logic, in members named like the columns of the codes table. The
 * printed-date range sits beside a separate CheckDate flag. Only CodeNumberInShift is nullable, so
 * StatusId and TypeId read 0 when left unset.
 */
using System;

namespace BraroLin.DraleRa.EvtaNix.DataBase.Model.Filters
{
    public class MarkingCodeFilter
    {
        public DateTime BeginPrintedDate { get; set; }
        public DateTime EndPrintedDate { get; set; }
        public bool CheckDate { get; set; }
        public int StatusId { get; set; }
        public int TypeId { get; set; }
        public string Gtin { get; set; }
        public string PrintReportId { get; set; }
        public string DropoutReportId { get; set; }
        public string AggregationReportId { get; set; }
        public string PutReportId { get; set; }
        public string ParentMarkingCodeId { get; set; }
        public string ShiftNumber { get; set; }
        public int? CodeNumberInShift { get; set; }
    }
}
