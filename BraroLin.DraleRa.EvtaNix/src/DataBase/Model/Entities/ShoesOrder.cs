/*
 * Maps a ShoesOrders row as an IOrder with release, creation and production-order fields. Its
 * product lines go in a NotMapped collection that is filled separately.
 */
using System.Collections.Generic;

namespace BraroLin.DraleRa.EvtaNix.DataBase.Model.Entities
{
    [System.ComponentModel.DataAnnotations.Schema.Table("ShoesOrders")]
    public class ShoesOrder : IOrder
    {
        [System.ComponentModel.DataAnnotations.Key]
        public string OrderId { get; set; }
        public string CreatedTimestamp { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public System.Collections.Generic.ICollection<ShoesProductOrder> ProductOrders { get; set; }
        public string ReleaseMethodType { get; set; }
        /// <summary>
        /// The first letter of this name is a Cyrillic С, so any code that refers to it must use
        /// that exact character.
        /// </summary>
        public string СreateMethodType { get; set; }
        public string ProductionOrderId { get; set; }
        public string ServiceProviderId { get; set; }
        /// <summary>
        /// Unlike in MilkOrder, OrderInfo is not NotMapped here. Reads still compose the text and
        /// writes are dropped. OrderId.ToString() requires OrderId to be non-null.
        /// </summary>
        public string OrderInfo { get => "Заказ " + OrderId.ToString() + " от " + CreatedTimestamp; set { } }
    }
}
