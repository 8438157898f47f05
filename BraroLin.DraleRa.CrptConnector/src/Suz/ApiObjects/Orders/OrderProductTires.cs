using Newtonsoft.Json;

namespace BraroLin.DraleRa.CrptConnector.Suz.ApiObjects.Orders
{
    /// <summary>
    /// One line of a tyre order. It differs from the milk line by template 7.
    /// </summary>
    public class OrderProductTires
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
        /// Private, but still sent because of JsonProperty. The value can't be changed from outside
        /// the class.
        /// </summary>
        [JsonProperty("serialNumberType")]
        private string serialNumberType = "OPERATOR";

        [JsonProperty("templateId")]
        private int templateId = 7;

        [JsonProperty("cisType")]
        public string cisType = "UNIT";
    }
}
