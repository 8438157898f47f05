/*
 * Carries an omsId and a reportId, each read from the matching JSON key.
 */
using Newtonsoft.Json;

namespace BraroLin.DraleRa.CrptConnector.Suz.ApiObjects
{
  public class SuzReportResponse
  {
    [JsonProperty("omsId")]
    public string OmsId { get; set; }

    [JsonProperty("reportId")]
    public string ReportId { get; set; }
  }
}
