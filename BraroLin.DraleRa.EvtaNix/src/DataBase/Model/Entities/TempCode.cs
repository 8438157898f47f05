/*
 * Maps the TempCodes table, which stores only marking codes. The code itself is the key, so each
 * value can appear at most once.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BraroLin.DraleRa.EvtaNix.DataBase.Model.Entities
{
    [Table("TempCodes")]
    public class TempCode
    {
        [Key]
        public string MarkingCode { get; set; }
    }
}
