/*
 * Deserialized list of GtinInfo results together with the total count sent in the response.
 */
using Newtonsoft.Json;

namespace BraroLin.DraleRa.CrptConnector.TrueApi.ApiObjects
{
    public class GtinInfoResponse
    {
        [JsonProperty("results")]
        public GtinInfo[] Results { get; set; }

        [JsonProperty("total")]
        public long Total { get; set; }
    }
}
