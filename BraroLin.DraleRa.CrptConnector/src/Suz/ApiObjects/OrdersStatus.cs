/*
 * Internal wrapper for a status reply: an omsId plus the OrderSummaryInfo array read from the
 * "orderInfos" key.
 */
namespace BraroLin.DraleRa.CrptConnector.Suz.ApiObjects
{
  using Newtonsoft.Json;
  using Formatting = Newtonsoft.Json.Formatting;

  internal class OrdersStatus
  {

    [JsonProperty("omsId")]
    public string OmsId { get; set; }

    [JsonProperty("orderInfos")]
    public OrderSummaryInfo[] OrdersInfo { get; set; }
  }
}
