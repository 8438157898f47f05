/*
 * JSON item holding a balance with the organisation and product group ids it belongs to, bound
 * through Newtonsoft property names.
 */
using Newtonsoft.Json;

namespace BraroLin.DraleRa.CrptConnector.TrueApi.ApiObjects
{
    public class BalanceResponseItem
    {
        [JsonProperty("balance")]
        public long Balance { get; set; }

        [JsonProperty("organisationId")]
        public long OrganisationId { get; set; }

        [JsonProperty("productGroupId")]
        public int ProductGroupId { get; set; }
    }
}
