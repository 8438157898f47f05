/*
 * Request body for an Lp production order whose items are OrderProductFashion entries, using the
 * SELF_MADE and PRODUCTION defaults.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace BraroLin.DraleRa.CrptConnector.Suz.ApiObjects.Orders
{

  public class OrderDtoLp
  {

    [JsonProperty("serviceProviderId")]
    public string serviceProviderId;

    [JsonProperty("productionOrderId")]
    public string productionOrderId;

    [JsonProperty("createMethodType")]
    public string createMethodType = "SELF_MADE";

    [JsonProperty("releaseMethodType")]
    public string releaseMethodType = "PRODUCTION";

    [JsonProperty("products")]
    public List<OrderProductFashion> Products { get; set; }

    /// <summary>
    /// Creates an empty product list, so the JSON always contains a products array unless the list
    /// is later set to null.
    /// </summary>
    public OrderDtoLp()
    {
      Products = new List<OrderProductFashion>();
    }

  }

  public class OrderProductFashion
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
    /// Private, but serialized through the attribute, so every item sends template 10 along with
    /// serialNumberType OPERATOR.
    /// </summary>
    [JsonProperty("templateId")]
    private int templateId = 10;

    /// <summary>
    /// The C# field is named _cisType, but the attribute still writes it under the key "cisType"
    /// with the default UNIT.
    /// </summary>
    [JsonProperty("cisType")]
    public string _cisType = "UNIT";
  }

}
