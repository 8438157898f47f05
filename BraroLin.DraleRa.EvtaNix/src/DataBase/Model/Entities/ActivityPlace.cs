/*
 * Maps the ActivityPlaces table, with one row per place keyed by the text FiasId and holding name,
 * address and Kpp columns; UpdateService creates that table with the same columns.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BraroLin.DraleRa.EvtaNix.DataBase.Model.Entities
{
    [Table("ActivityPlaces")]
    public class ActivityPlace
    {
        [Key]
        public string FiasId { get; set; }

        public string Name { get; set; }
        public string Address { get; set; }
        public string Kpp { get; set; }
    }
}
