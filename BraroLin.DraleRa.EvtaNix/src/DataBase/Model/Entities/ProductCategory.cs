/*
 * Maps a ProductCategories row whose integer Id is generated by the database on insert, together
 * with a name, a prefix and its Products collection.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BraroLin.DraleRa.EvtaNix.DataBase.Model.Entities
{
    [Table("ProductCategories")]
    public class ProductCategory
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }
        public string Name { get; set; }
        public string Prefix { get; set; }
        public virtual ICollection<Product> Products { get; set; }
    }
}
