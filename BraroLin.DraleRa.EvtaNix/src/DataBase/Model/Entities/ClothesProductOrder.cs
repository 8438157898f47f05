/*
 * Maps rows of ClothesProductOrders, each linking an order by OrderId to a product by Gtin with a
 * quantity. The two NotMapped properties are not stored; they look the product up through
 * ProductsService whenever they are read.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BraroLin.DraleRa.EvtaNix.DataBase.Services;

namespace BraroLin.DraleRa.EvtaNix.DataBase.Model.Entities
{
    [Table("ClothesProductOrders")]
    public class ClothesProductOrder: IProductOrder
    {
        [Key]
        public string ProductOrderId { get; set; }
        public string OrderId { get; set; }
        public string Gtin { get; set; }
        public double Quantity { get; set; }
        [NotMapped]
        public virtual Product ProductInfo
        { 
            get
            {
                // Nothing is cached, so each access repeats the lookup. The out value is thrown
                // away, and the caller gets only the returned product.
                return ProductsService.GetProductByGtin(Gtin, out _);
            }
            // Assigned values are ignored; product data comes only from the Gtin lookup.
            set
            {
            }
        }

        [NotMapped]
        public virtual string ProductName
        {
            // Reads through ProductInfo, so every read of the name triggers a fresh
            // GetProductByGtin call.
            get => ProductInfo.Name;
            set
            {
            }
        }
    }
}
