/*
 * Maps a JSON reply's id, result, transactionId and docType fields onto properties; transactionId
 * and docType land in DocumentId and DocumentType.
 */
using Newtonsoft.Json;

namespace BraroLin.DraleRa.EvtaNix.DataBase.Model.Dto
{
    public class RecipietDto
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("result")]
        public string Result { get; set; }

        [JsonProperty("transactionId")]
        public string DocumentId { get; set; }

        [JsonProperty("docType")]
        public string DocumentType { get; set; }
    }
}
