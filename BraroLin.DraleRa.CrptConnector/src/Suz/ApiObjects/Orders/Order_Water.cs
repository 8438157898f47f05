/*
 * Request body for a water order. It has no productionOrderId key and uses a lowercase products
 * property.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace BraroLin.DraleRa.CrptConnector.Suz.ApiObjects.Orders
{
  public class OrderDtoWater
  {
    [JsonProperty("serviceProviderId")]
    public string serviceProviderId;

    [JsonProperty("createMethodType")]
    public string createMethodType = "SELF_MADE";

    [JsonProperty("releaseMethodType")]
    public string releaseMethodType = "PRODUCTION";

    [JsonProperty("products")]
    public List<OrderProductWater> products { get; set; }

    /// <summary>
    /// Starts with an empty list, so an order with no items serializes an empty products array.
    /// </summary>
    public OrderDtoWater()
    {
      products = new List<OrderProductWater>();
    }

  }

  public class OrderProductWater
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
    /// Serialized despite being private: each water item sends OPERATOR, template 16 and, through
    /// the public field, cisType UNIT.
    /// </summary>
    [JsonProperty("serialNumberType")]
    private string serialNumberType = "OPERATOR";

    [JsonProperty("templateId")]
    private int templateId = 16;

    [JsonProperty("cisType")]
    public string cisType = "UNIT";
  }

}
