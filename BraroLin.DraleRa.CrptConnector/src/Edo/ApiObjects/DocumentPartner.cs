/*
 * Holds one counterparty of a document: tax identifiers, name, address, integer participant type
 * and EdoId. The document models expose it as Partner, filled from the Sender or Recipient JSON
 * key.
 */
#region

using Newtonsoft.Json;
using BraroLin.DraleRa.CrptConnector.Edo.Model;

#endregion

namespace BraroLin.DraleRa.CrptConnector.Edo.ApiObjects
{
    public class DocumentPartner
    {
        #region Properties

        public string Inn { get; set; }
        public int    ParticipantType { get; set; }
        public string Name { get; set; }
        public string Kpp { get; set; }
        public string Ogrn { get; set; }
        public string Address { get; set; }
        public string EdoId { get; set; }


        #endregion
    }
}
