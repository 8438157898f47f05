/*
 * Internal report status: omsId, reportId, the state read from "reportStatus" into
 * PrintReportStatus, and an error reason read from "errorReason".
 */
namespace BraroLin.DraleRa.CrptConnector.Suz.ApiObjects
{
  using Newtonsoft.Json;
  using Formatting = Newtonsoft.Json.Formatting;

  internal class ReportStatus
  {

    [JsonProperty("omsId")]
    public string OmsId { get; set; }

    [JsonProperty("reportId")]
    public string ReportId { get; set; }

    [JsonProperty("reportStatus")]
    public string PrintReportStatus { get; set; }

    [JsonProperty("errorReason")]
    public string EroorReason { get; set; }
  }
}
