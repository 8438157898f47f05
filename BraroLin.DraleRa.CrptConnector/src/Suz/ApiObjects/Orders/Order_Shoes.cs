/*
 * Request body for a shoes order. It differs from the other order types by using releaseMethodType
 * REMARK, by adding a remainsAvailable flag and by having items with no cisType.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace BraroLin.DraleRa.CrptConnector.Suz.ApiObjects.Orders
{

  public class OrderDtoShoes
  {

    [JsonProperty("productionOrderId")]
    public string productionOrderId;

    /// <summary>
    /// A plain bool, so it is always written, as false unless set.
    /// </summary>
    [JsonProperty("remainsAvailable")]
    public bool remainsAvailable;

    [JsonProperty("serviceProviderId")]
    public string serviceProviderId;

    [JsonProperty("createMethodType")]
    public string createMethodType = "SELF_MADE";

    [JsonProperty("releaseMethodType")]
    public string releaseMethodType = "REMARK";


    [JsonProperty("products")]
    public List<OrderProductShoes> products { get; set; }

    /// <summary>
    /// Initialises the lowercase products list to empty, which CreateOrderSummaryInfo then
    /// iterates.
    /// </summary>
    public OrderDtoShoes()
    {
      products = new List<OrderProductShoes>();
    }

  }

  public class OrderProductShoes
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
    /// Private and fixed at 1, but written to JSON by the attribute. No cisType key is sent for
    /// shoe items.
    /// </summary>
    [JsonProperty("templateId")]
    private int templateId = 1;

  }

}
