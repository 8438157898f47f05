/*
 * Pairs one marking code string with an integer type code for a UPD line.
 */
#region

using BraroLin.DraleRa.CrptConnector.Util;

#endregion

namespace BraroLin.DraleRa.CrptConnector.Edo.Model
{
    public class GoodCode
    {
        #region Properties

        public string MarkingCode { get; set; }
        public int    MarkingCodeType { get; set; }

        #endregion
    }
}
