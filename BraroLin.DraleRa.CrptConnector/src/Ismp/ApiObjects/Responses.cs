/*
 * Holds internal ISMP reply shapes: an auth challenge with Data and Uuid, a token reply with an
 * optional GlobalError and a paged nomenclature list typed by category. It also holds MarkingCode,
 * which derives Ki from a raw code.
 */
#region

using System;
using Newtonsoft.Json;
using BraroLin.DraleRa.CrptConnector.Ismp.Model;
using BraroLin.DraleRa.CrptConnector.Suz.ApiObjects;
using BraroLin.DraleRa.CrptConnector.Util;
using BraroLin.DraleRa.EvtaNix.Util;

#endregion

namespace BraroLin.DraleRa.CrptConnector.Ismp.ApiObjects
{
    class AuthRequestResponse
    {
        #region Properties

        public string Data { get; set; }
        public Guid Uuid { get; set; }

        #endregion
    }

    class MarkingCode
    {
        #region Fields

        private string _code;

        #endregion

        #region Constructors

        public MarkingCode()
        {

        }

        public MarkingCode(string code)
        {
            Code = code;
        }
        #endregion
        public string Code
        {
            get { return _code; }
            // Parses the code as GS1. On success Ki becomes the GTIN AI code, the GTIN, the serial
            // AI code and the serial joined together. On failure Ki keeps its old value, null for
            // a new instance.
            private set
            {
                _code = value;
                GS1 gs1;
                if(GS1.TryParse(_code, out gs1))
                    Ki = AI.Gtin.AICode + gs1[AI.Gtin] + AI.SerialNumber.AICode + gs1[AI.SerialNumber];
            }
        }

        public string Ki
        {
            get;
            private set;
        }
    }

    /// <summary>
    /// T is bound to CrptNomenclatureBase, so Results come back as the category-specific subclass
    /// chosen at the call site.
    /// </summary>
    class ProductsResponse<T> where T : CrptNomenclatureBase
    {
        #region Properties

        public T[] Results { get; set; }
        public int Total { get; set; }
        public string ErrorCode { get; set; }

        #endregion
    }

    class TokenResponse
    {
        #region Properties

        public string Token { get; set; }
        public GlobalError GlobalError { get; set; }

        #endregion
    }
} 
