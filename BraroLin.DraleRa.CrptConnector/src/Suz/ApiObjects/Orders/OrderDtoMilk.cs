/*
 * JSON body of a milk code order: order and provider ids, a product list that the constructor
 * starts empty, and fixed defaults for the payment, create method and release method fields. Each
 * OrderProductMilk line defaults to template 20, serial number type OPERATOR and cis type UNIT.
 */
using Newtonsoft.Json;
using System.Collections.Generic;


namespace BraroLin.DraleRa.CrptConnector.Suz.ApiObjects.Orders
{
    public class OrderDtoMilk
    {
        [JsonProperty("productionOrderId")]
        public string productionOrderId;

        [JsonProperty("serviceProviderId")]
        public string serviceProviderId;

        [JsonProperty("products")]
        public List<OrderProductMilk> Products { get; set; }

        [JsonProperty("paymentType")]
        public int paymentType = 2;

        [JsonProperty("createMethodType")]
        public string createMethodType = "SELF_MADE";

        [JsonProperty("releaseMethodType")]
        public string releaseMethodType = "PRODUCTION";

        public OrderDtoMilk()
        {
            Products = new List<OrderProductMilk>();
        }
    }

    public class OrderProductMilk
    {
        [JsonProperty("quantity")]
        public int quantity;

        [JsonProperty("gtin")]
        public string gtin;

        [JsonProperty("exporterTaxpayerId")]
        public string exporterTaxpayerId;

        [JsonProperty("serialNumbers")]
        public string[] serialNumbers;

        /// <summary>
        /// Private but marked JsonProperty, so Newtonsoft still writes it, while code outside the
        /// class cannot change it.
        /// </summary>
        [JsonProperty("serialNumberType")]
        private string serialNumberType = "OPERATOR";

        [JsonProperty("templateId")]
        private int templateId = 20;

        [JsonProperty("cisType")]
        public string cisType = "UNIT";
    }
}
