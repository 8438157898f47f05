/*
 * Reads status from the JSON key "string" and omsConnection from the key "omsConnection".
 */
using Newtonsoft.Json;

namespace BraroLin.DraleRa.CrptConnector.Suz.ApiObjects
{
  public class IntegrationResponse
  {
    [JsonProperty("string")]
    public string status;

    [JsonProperty("omsConnection")]
    public string omsConnection;
  }
}
