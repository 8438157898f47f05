/*
 * Pairs a product gtin with its name, and is nested in AggregationInfo.productsInfo.
 */
using Newtonsoft.Json;

namespace BraroLin.DraleRa.CrptConnector.Suz.ApiObjects
{
  public class ProductInfo
  {
    [JsonProperty("gtin")]
    public string gtin;

    [JsonProperty("name")]
    public string name;
  }
}
