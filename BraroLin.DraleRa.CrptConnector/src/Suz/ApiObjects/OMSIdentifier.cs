/*
 * Wraps one omsId. The field has no attribute, so Newtonsoft uses the field name as its JSON key.
 */
using Newtonsoft.Json;

namespace BraroLin.DraleRa.CrptConnector.Suz.ApiObjects
{
  public class OMSIdentifier
  {            
    public string omsId;
  }
}
