using Newtonsoft.Json;
using System.Collections.Generic;

namespace BraroLin.DraleRa.CrptConnector.Suz.ApiObjects.Orders
{

  /// <summary>
  /// Milk order request with default create and release methods.
  /// </summary>
  public class OrderDtoMilk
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
    public List<OrderProductMilk> Products { get; set; }

    public OrderDtoMilk()
    {
      // Starts as an empty list so the products array is always serialized.
      Products = new List<OrderProductMilk>();
    }

  }

  /// <summary>
  /// Milk product line; template 2, with cisType defaulting to UNIT.
  /// </summary>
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

    [JsonProperty("serialNumberType")]
    private string serialNumberType = "OPERATOR";

    [JsonProperty("templateId")]
    private int templateId = 2;

    [JsonProperty("cisType")]
    public string cisType = "UNIT";
  }

}
