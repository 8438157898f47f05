/*
 * Result of placing an order: the omsId, the assigned orderId and expectedCompleteTimestamp, which
 * is read as a 32-bit int.
 */
using Newtonsoft.Json;

namespace BraroLin.DraleRa.CrptConnector.Suz.ApiObjects.Orders
{
  public class OrderResult
  {
    [JsonProperty("omsId")]
    public string OmsId { get; set; }

    [JsonProperty("orderId")]
    public string OrderId { get; set; }

    [JsonProperty("expectedCompleteTimestamp")]
    public int ExpectedCompleteTimestamp { get; set; }
  }

}
