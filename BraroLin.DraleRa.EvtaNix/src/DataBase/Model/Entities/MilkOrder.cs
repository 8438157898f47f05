/*
 * Maps a MilkOrders row as an IOrder. Its product lines are not loaded by the mapping and must be
 * assigned to ProductOrders separately, matched through the OrderId on each MilkProductOrder.
 */
using System.Collections.Generic;

namespace BraroLin.DraleRa.EvtaNix.DataBase.Model.Entities
{
    [System.ComponentModel.DataAnnotations.Schema.Table("MilkOrders")]
    public class MilkOrder : IOrder
    {
        [System.ComponentModel.DataAnnotations.Key]
        public string OrderId { get; set; }
        public string CreatedTimestamp { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public System.Collections.Generic.ICollection<MilkProductOrder> ProductOrders { get; set; }
        public string ServiceProviderId { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public string OrderInfo { get => "Заказ " + OrderId + " от " + CreatedTimestamp; set { } }
    }
}
