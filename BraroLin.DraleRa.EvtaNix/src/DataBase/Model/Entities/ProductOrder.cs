/*
 * Maps one product line of an order in ProductOrders, keyed by OrderId and Gtin together, with a
 * quantity, code counters and a string status. Product details are fetched by Gtin through
 * ProductsService on each read. The status string is turned into a Russian label. Both derived
 * values are NotMapped and have empty setters.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BraroLin.DraleRa.EvtaNix.DataBase.Model.Entities
{
    [Table("ProductOrders")]
    public class ProductOrder
    {
        /// <summary>
        /// The composite key allows one row per GTIN within an order, so adding the same GTIN to
        /// that order again clashes on the key.
        /// </summary>
        [Key, Column(Order = 1)]
        public string OrderId { get; set; }

        [Key, Column(Order = 2)]
        public string Gtin { get; set; }
        public double Quantity { get; set; }
        public string CisType { get; set; }
        [NotMapped]
        public virtual Product ProductInfo
        {
            get
            {
                string error;
                return Services.ProductsService.GetProductByGtin(this.Gtin, out error);
            }
            set { }
        }
        [NotMapped]
        public virtual string ProductName
        {
            get => ProductInfo.Name;
            set { }
        }
        public int TotalPassed { get; set; }
        public int TotalCodes { get; set; }
        public int AvailabeCodes { get; set; }
        public string ProductOrderStatus { get; set; }
        /// <summary>
        /// New instances start with OPERATOR until another value is assigned.
        /// </summary>
        public string SerialNumberType { get; set; } = "OPERATOR";
        [NotMapped]
        public virtual string StatusName
        {
            // Ordinal, case-sensitive checks cover ACTIVE, CREATED, PENDING, REJECTED, EXHAUSTED,
            // CLOSED and EXPIRED, and anything else gets the fallback label. ProductOrderStatus
            // must be non-null before this is read, because Equals is called on it.
            get
            {
                if (ProductOrderStatus.Equals("ACTIVE"))
                    return "Активен";
                if (ProductOrderStatus.Equals("CREATED"))
                    return "Создан";
                if (ProductOrderStatus.Equals("PENDING"))
                    return "Ожидает активации";
                if (ProductOrderStatus.Equals("REJECTED"))
                    return "Отклонен";
                if (ProductOrderStatus.Equals("EXHAUSTED"))
                    return "Исчерпан";
                if (ProductOrderStatus.Equals("CLOSED"))
                    return "Закрыт";
                if (ProductOrderStatus.Equals("EXPIRED"))
                    return "Просрочен";
                else
                    return "Статус не определен";
            }
            set { }
        }
    }
}
