/*
 * Maps rows of ClothesOrders keyed by OrderId. ProductOrders is excluded from mapping, so it stays
 * null unless other code fills it, and OrderInfo is display text derived from the other two
 * columns.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BraroLin.DraleRa.EvtaNix.DataBase.Model.Entities
{
    [Table("ClothesOrders")]
    public class ClothesOrder: IOrder
    {
        [Key] public string OrderId { get; set; }

        public string CreatedTimestamp { get; set; }

        [NotMapped]
        public ICollection<ClothesProductOrder> ProductOrders { get; set; }
        public string ServiceProviderId { get; set; }
        public string OrderInfo
        {
            // The text is built on every read: OrderId "A1" and CreatedTimestamp "T" give "Заказ
            // A1 от T". OrderId must be set before this is read, because ToString is called on it.
            get => "Заказ " + OrderId.ToString() + " от " + CreatedTimestamp;
            // Anything assigned is discarded, so the text always follows the current OrderId and
            // CreatedTimestamp.
            set {  }
        }
    }
}
