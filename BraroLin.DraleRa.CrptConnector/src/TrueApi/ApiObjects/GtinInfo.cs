/*
 * JSON record of one GTIN's status with kit, set and subaccount flags; each property binds to the
 * key named in its attribute, not to its C# name.
 */
using Newtonsoft.Json;

namespace BraroLin.DraleRa.CrptConnector.TrueApi.ApiObjects
{
    public class GtinInfo
    {
        [JsonProperty("gtin")]
        public string Gtin { get; set; }

        [JsonProperty("goodStatus")]
        public string GoodStatus { get; set; }

        [JsonProperty("isKit")]
        public bool IsKit { get; set; }

        [JsonProperty("isSet")]
        public bool IsSet { get; set; }

        [JsonProperty("isGtinSubbaccount")]
        public bool IsGtinSubaccount { get; set; }
    }
}
