/*
 * Builds from a UpdModel passed to its constructor; the class declares no fields or other members.
 */
#region

using BraroLin.DraleRa.CrptConnector.Edo.ApiObjects;

#endregion

namespace BraroLin.DraleRa.CrptConnector.Edo.Model
{
    public class UpdBuilder
    {
        #region Constructors

        public UpdBuilder(UpdModel updModel)
        {
        }

        #endregion
    }
}
