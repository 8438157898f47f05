/*
 * Wraps the list replies for incoming and outgoing documents as an Items array with a Count beside
 * it. SendUpdResponse reads back only the identifier that the send call returns, under the JSON
 * key "id".
 */
#region

using Newtonsoft.Json;
using BraroLin.DraleRa.CrptConnector.Edo.Model;

#endregion

namespace BraroLin.DraleRa.CrptConnector.Edo.ApiObjects
{
    public class EdoIncomingDocumentsResponse
    {
        #region Properties

        public EdoIncomingCrptDocument[] Items { get; set; }
        public int                       Count { get; set; }

        #endregion
    }

    public class EdoOutgoingDocumentsResponse
    {
        #region Properties

        public EdoOutgoingCrptDocument[] Items { get; set; }
        public int                       Count { get; set; }

        #endregion
    }

    public class SendUpdResponse
    {
        #region Properties

        [JsonProperty("id")]
        public string Id { get; set; }
        #endregion
    }
}
