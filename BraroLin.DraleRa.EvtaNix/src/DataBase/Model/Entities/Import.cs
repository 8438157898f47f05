/*
 * Declares the contracts for an order and for a product line within that order. A product line
 * refers to its order through OrderId.
 */
using BraroLin.DraleRa.EvtaNix.Model;
using System.ComponentModel.DataAnnotations;
using System.Data.Entity;
using System.Windows;

namespace BraroLin.DraleRa.EvtaNix.DataBase.Model.Entities
{
    public interface IOrder
    {
        string OrderId { get; set; }
        string CreatedTimestamp { get; set; }
        string ServiceProviderId { get; set; }
        string OrderInfo { get; set; }
    }

    public interface IProductOrder
    {
        /// <summary>
        /// ProductOrderId identifies the line itself, while OrderId ties the line to an IOrder.
        /// </summary>
        string  ProductOrderId { get; set; }
        string  OrderId { get; set; }
        string  Gtin { get; set; }
        double Quantity { get; set; }

        Product ProductInfo { get; set; }

        string ProductName { get; set; }

    }
}
