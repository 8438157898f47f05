/*
 * Request body for a wheelchairs production order, using the same SELF_MADE and PRODUCTION
 * defaults and item layout as most other order types.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace BraroLin.DraleRa.CrptConnector.Suz.ApiObjects.Orders
{

  public class OrderDtoWheelchairs
  {

    [JsonProperty("productionOrderId")]
    public string productionOrderId;

    [JsonProperty("serviceProviderId")]
    public string serviceProviderId;

    [JsonProperty("createMethodType")]
    public string createMethodType = "SELF_MADE";

    [JsonProperty("releaseMethodType")]
    public string releaseMethodType = "PRODUCTION";

    [JsonProperty("products")]
    public List<OrderProductWheelchairs> Products { get; set; }

    /// <summary>
    /// Creates the empty product list that callers fill and that CreateOrderSummaryInfo reads by
    /// Count and iteration.
    /// </summary>
    public OrderDtoWheelchairs()
    {
      Products = new List<OrderProductWheelchairs>();
    }

  }

  public class OrderProductWheelchairs
  {
    [JsonProperty("quantity")]
    public int quantity;

    [JsonProperty("gtin")]
    public string gtin;

    [JsonProperty("exporterTaxpayerId")]
    public string exporterTaxpayerId;

    [JsonProperty("serialNumbers")]
    public string[] serialNumbers;

    [JsonProperty("serialNumberType")]
    private string serialNumberType = "OPERATOR";

    /// <summary>
    /// JsonProperty makes these private fields part of the output, so every wheelchair item sends
    /// OPERATOR and templateId 12.
    /// </summary>
    [JsonProperty("templateId")]
    private int templateId = 12;

    [JsonProperty("cisType")]
    public string cisType = "UNIT";
  }

}
