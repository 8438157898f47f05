/*
 * JSON body pairing a dropout reason with the sntins codes it applies to.
 */
using Newtonsoft.Json;

namespace BraroLin.DraleRa.CrptConnector.Suz.ApiObjects.Documents
{
    public class DropoutDocument
    {
        [JsonProperty("dropoutReason")]
        public string DropoutReason { get; set; }

        [JsonProperty("sntins")]
        public string[] Sntins { get; set; }
    }
}
