/*
 * Serializable aggregation record pairing one AggregationUnit with its product, tagged by omsId
 * and participantId, each under a matching JSON key.
 */
using Newtonsoft.Json;

namespace BraroLin.DraleRa.CrptConnector.Suz.ApiObjects
{
  public class AggregationInfo
  {
    [JsonProperty("aggregationUnit")] 
    public AggregationUnit aggregationUnit;

    [JsonProperty("omsId")] 
    public string omsId;

    [JsonProperty("participantId")] 
    public string participantId;

    [JsonProperty("productsInfo")] 
    public ProductInfo productsInfo;
  }
}
