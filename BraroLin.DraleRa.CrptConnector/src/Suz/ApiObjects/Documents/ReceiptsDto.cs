/*
 * JSON shapes for receipt lists: ReceiptsDto maps the results array onto Receipts, and each
 * RecipietRequestDto item links a result document to its source document, with state, code,
 * description and workflow version.
 */
using Newtonsoft.Json;

namespace BraroLin.DraleRa.CrptConnector.Suz.ApiObjects.Documents
{
    public class RecipietRequestDto
    {
        [JsonProperty("resultDocId")]
        public string ResultDocId { get; set; }

        /// <summary>
        /// Dates are held as long integers, not DateTime, so Newtonsoft reads them as plain
        /// numbers.
        /// </summary>
        [JsonProperty("resultDocDate")]
        public long ResultDocDate { get; set; }

        [JsonProperty("sourceDocId")]
        public string SourceDocId { get; set; }

        [JsonProperty("sourceDocDate")]
        public long SourceDocDate { get; set; }

        [JsonProperty("state")]
        public string State { get; set; }

        [JsonProperty("code")]
        public int Code { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("workflow")]
        public string Workflow { get; set; }

        [JsonProperty("workflowVersion")]
        public int WorkflowVersion { get; set; }
    }

    public class ReceiptsDto
    {
        [JsonProperty("results")]
        public RecipietRequestDto[] Receipts { get; set; }
    }
}
