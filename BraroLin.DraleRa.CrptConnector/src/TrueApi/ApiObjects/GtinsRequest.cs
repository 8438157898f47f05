/*
 * Request body that serializes the GTIN array under the JSON key "gtins".
 */
using Newtonsoft.Json;

namespace BraroLin.DraleRa.CrptConnector.TrueApi.ApiObjects
{
    public class GtinsRequest
    {
        [JsonProperty("gtins")]
        public string[] Gtins { get; set; }
    }
}
