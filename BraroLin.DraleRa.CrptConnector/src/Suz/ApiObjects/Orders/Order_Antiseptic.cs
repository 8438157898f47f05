/*
 * Request body for an antiseptic production order: ids, SELF_MADE and PRODUCTION defaults, and
 * product items with fixed serial-number type, template and code type.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace BraroLin.DraleRa.CrptConnector.Suz.ApiObjects.Orders
{
  public class OrderDtoAntiseptic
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
    public List<OrderProductAntiseptic> Products { get; set; }

    /// <summary>
    /// Starts with an empty list so items can be added at once. The public setter can still replace
    /// the list, including with null.
    /// </summary>
    public OrderDtoAntiseptic()
    {
      Products = new List<OrderProductAntiseptic>();
    }

  }

  public class OrderProductAntiseptic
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
    /// Private, yet serialized because of the attribute. Every item sends OPERATOR and template 25,
    /// and code outside the class cannot change either value.
    /// </summary>
    [JsonProperty("serialNumberType")]
    private string serialNumberType = "OPERATOR";

    [JsonProperty("templateId")]
    private int templateId = 25;

    [JsonProperty("cisType")]
    public string cisType = "UNIT";
  }

}
