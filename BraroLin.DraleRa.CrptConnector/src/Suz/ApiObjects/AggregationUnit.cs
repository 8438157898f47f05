/*
 * JSON shape of an aggregation unit: serial number, type, capacity, item count and an sntins
 * string array. Capacity is carried as a string, while the count is an int.
 */
using Newtonsoft.Json;

namespace BraroLin.DraleRa.CrptConnector.Suz.ApiObjects
{
  public class AggregationUnit
  {
    [JsonProperty("aggregatedItemsCount")]
    public int aggregatedItemsCount;

    [JsonProperty("aggregationType")]
    public string aggregationType;

    [JsonProperty("aggregationUnitCapacity")]
    public string aggregationUnitCapacity;

    [JsonProperty("unitSerialNumber")]
    public string unitSerialNumber;

    [JsonProperty("sntins")]
    public string[] sntins;
  }
}
