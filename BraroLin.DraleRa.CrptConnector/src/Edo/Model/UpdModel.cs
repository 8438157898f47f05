/*
 * Models a UPD: a header with numbers, dates, sender, recipient and turnover type, plus a list of
 * UpdItem lines. Each line works out its own net, VAT and gross amounts from quantity, unit price
 * and the integer percentage in its Vat.
 */
#region

using System;
using System.Collections.Generic;
using BraroLin.DraleRa.CrptConnector.Edo.ApiObjects;

#endregion

namespace BraroLin.DraleRa.CrptConnector.Edo.Model
{
    public class UpdItem
    {
        #region Properties

        public string Name { get; set; }
        public Uom ItemUom{ get;set; }
        public float Quantity { get; set; }
        public float UnitPrice  { get; set; }
        public Vat ItemVat { get; set; }
        public List<GoodCode> GoodCodes{ get;set; }

        #endregion
        
        /// <summary>
        /// Net amount as quantity times unit price; 3 × 10.5 gives 31.5, with no rounding.
        /// </summary>
        public float GetAmountWithoutVAT(){
            return this.Quantity * this.UnitPrice;
        }

        /// <summary>
        /// Takes ItemVat.Value as a whole percentage, so ItemVat must be set or this throws; 2 × 50
        /// × 10 / 100 gives 10.
        /// </summary>
        public float GetVatAmount(){
            return this.Quantity * this.UnitPrice * this.ItemVat.Value / 100.0f; 
        }

        public float GetAmount(){
            // Adds VAT to the net amount: 2 × 50 at 20 gives 120.
            return this.Quantity * this.UnitPrice +  this.Quantity * this.UnitPrice * this.ItemVat.Value / 100.0f;
        }
    }

    public class UpdModel
    {
        #region Properties

        public string          UpdNumber    { get; set; }
        public DateTime        UpdDate      { get; set; }
        public DateTime        ShipmentDate { get; set; }
        public string          Number       { get; set; }
        public DocumentPartner UpdSender    { get; set; }
        public DocumentPartner UpdRecipient { get; set; }
        public string          TurnoverType { get; set; }
        public List<UpdItem>   UpdItems     { get; set; }

        #endregion
    }
}
