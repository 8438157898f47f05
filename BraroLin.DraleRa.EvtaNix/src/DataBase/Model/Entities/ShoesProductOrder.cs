/*
 * Maps a ShoesProductOrders line with its own ProductOrderId key. It is tied to its order by the
 * OrderId string and looks up product details by Gtin on every read.
 */
using System;

namespace BraroLin.DraleRa.EvtaNix.DataBase.Model.Entities
{
    [System.ComponentModel.DataAnnotations.Schema.Table("ShoesProductOrders")]
    public class ShoesProductOrder : IProductOrder
    {
        [System.ComponentModel.DataAnnotations.Key]
        public string ProductOrderId { get; set; }
        public string OrderId { get; set; }
        public System.String Gtin { get; set; }
        public System.Double Quantity { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public virtual Product ProductInfo { get => Services.ProductsService.GetProductByGtin(Gtin, out _); set { } }
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public virtual string ProductName { get => ProductInfo.Name; set { } }
    }
}
