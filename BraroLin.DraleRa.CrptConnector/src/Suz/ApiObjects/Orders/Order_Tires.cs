/*
 * Request body for a tires production order: provider and order ids, SELF_MADE and PRODUCTION
 * defaults, and a list of OrderProductTires items.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace BraroLin.DraleRa.CrptConnector.Suz.ApiObjects.Orders
{

  public class OrderDtoTires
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
    public List<OrderProductTires> Products { get; set; }

    /// <summary>
    /// Gives a new order an empty list so items can be added without a null check.
    /// </summary>
    public OrderDtoTires()
    {
      Products = new List<OrderProductTires>();
    }

  }

}
