/*
 * Batch of code strings tied to an omsId and a blockId, mapped to the JSON keys omsId, codes and
 * blockId.
 */
using Newtonsoft.Json;

namespace BraroLin.DraleRa.CrptConnector.Suz.ApiObjects
{
  public class MarkingCodesPackage
  {
    [JsonProperty("omsId")]
    public string OmsId { get; set; }

    [JsonProperty("codes")]
    public string[] Codes { get; set; }
    
    [JsonProperty("blockId")]
    public string BlockId { get; set; }
  }
}
