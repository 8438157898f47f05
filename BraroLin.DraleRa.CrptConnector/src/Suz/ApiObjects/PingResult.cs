/*
 * Internal reply carrying only an omsId string from the "omsId" key.
 */
using Newtonsoft.Json;

namespace BraroLin.DraleRa.CrptConnector.Suz.ApiObjects
{
  internal class PingResult
  {
    [JsonProperty("omsId")]
    public string OmsId { get; set; }
  }
}
