/*
 * Maps a TiresOrders row as an IOrder, with a NotMapped ProductOrders collection that is filled
 * separately.
 */
using System.Collections.Generic;

namespace BraroLin.DraleRa.EvtaNix.DataBase.Model.Entities
{
    [System.ComponentModel.DataAnnotations.Schema.Table("TiresOrders")]
    public class TiresOrder : IOrder
    {
        [System.ComponentModel.DataAnnotations.Key]
        public string OrderId { get; set; }
        public string CreatedTimestamp { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public System.Collections.Generic.ICollection<TiresProductOrder> ProductOrders { get; set; }
        public string ServiceProviderId { get; set; }
        /// <summary>
        /// Composes the label from OrderId and CreatedTimestamp on each read, and assigned values
        /// are ignored. OrderId must be non-null for ToString.
        /// </summary>
        public string OrderInfo { get => "Заказ " + OrderId.ToString() + " от " + CreatedTimestamp; set { } }
    }
}
