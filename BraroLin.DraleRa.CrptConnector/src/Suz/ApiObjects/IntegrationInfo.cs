/*
 * Single-field JSON object carrying an address string under the "address" key.
 */
using Newtonsoft.Json;

namespace BraroLin.DraleRa.CrptConnector.Suz.ApiObjects
{
  public class IntegrationInfo
  {
    [JsonProperty("address")]
    public string address;
  }
}
