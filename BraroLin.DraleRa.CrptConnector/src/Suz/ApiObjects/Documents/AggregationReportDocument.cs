/*
 * JSON shape of an aggregation report: a participant id and a list of units, each giving its
 * serial number, type, capacity, the count of items aggregated into it and their sntins codes,
 * written by Newtonsoft under the exact names in the attributes.
 */
using Newtonsoft.Json;

namespace BraroLin.DraleRa.CrptConnector.Suz.ApiObjects.Documents
{
    public class AggregationReportDocument
    {
        [JsonProperty("participantId")]
        public string ParticipantId { get; set; }

        [JsonProperty("aggregationUnits")]
        public AggregationUnit[] AggregationUnits { get; set; }
    }

    public class AggregationUnit
    {
        [JsonProperty("aggregatedItemsCount")]
        public int AggregatedItemsCount { get; set; }

        [JsonProperty("aggregationType")]
        public string AggregationType { get; set; }

        [JsonProperty("aggregationUnitCapacity")]
        public int AggrigationUnitCapacity { get; set; }

        [JsonProperty("sntins")]
        public string[] Sntins { get; set; }

        [JsonProperty("unitSerialNumber")]
        public string UnitSerialNumber { get; set; }
    }
}
