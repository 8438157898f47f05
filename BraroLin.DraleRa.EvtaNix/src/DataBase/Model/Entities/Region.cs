/*
 * Maps a Regions row with an integer key, a name and an alternative name.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BraroLin.DraleRa.EvtaNix.DataBase.Model.Entities
{
    [Table("Regions")]
    public class Region
    {
        [Key]
        public int Id { get; set; }
        public string Name { get; set; }
        public string AltName { get; set; }
    }
}
