/*
 * Maps an Orders row with a string status and derives a Russian display label from that status.
 * Product lines are held in a NotMapped collection that must be filled separately.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BraroLin.DraleRa.EvtaNix.DataBase.Model.Entities
{
    [Table("Orders")]
    public class Order
    {
        [Key]
        public string OrderId { get; set; }

        public string CreatedTimestamp { get; set; }

        public int CategoryId { get; set; }

        [NotMapped]
        public ICollection<ProductOrder> ProductOrders { get; set; }
        public string ServiceProviderId { get; set; }
        /// <summary>
        /// Here OrderInfo is a stored column, whereas the milk, shoes and tires orders compose it
        /// from OrderId and CreatedTimestamp.
        /// </summary>
        public string OrderInfo { get; set; }
        public string OrderStatus { get; set; }
        public int PaymentMethodType { get; set; }

        [NotMapped]
        public virtual string StatusName
        {
            // Comparisons are ordinal and case-sensitive, so "ready" gets the fallback label.
            // OrderStatus must not be null, because Equals is called on it. This set of values
            // (READY, DECLINED, APPROVED) differs from the set ProductOrder checks.
            get
            {
                if (OrderStatus.Equals("READY"))
                    return "Активен";
                if (OrderStatus.Equals("CREATED"))
                    return "Создан";
                if (OrderStatus.Equals("PENDING"))
                    return "Ожидает активации";
                if (OrderStatus.Equals("DECLINED"))
                    return "Отклонен";
                if (OrderStatus.Equals("APPROVED"))
                    return "Одобрен";
                if (OrderStatus.Equals("EXPIRED"))
                    return "Просрочен";
                if (OrderStatus.Equals("CLOSED"))
                    return "Закрыт";
                else
                    return "Статус не определен";
            }
            set { }
        }

    }
}
