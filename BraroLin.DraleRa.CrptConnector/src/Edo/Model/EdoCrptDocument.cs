/*
 * Incoming and outgoing documents deserialize into two near-identical classes that differ only in
 * which JSON key fills Partner. EdoCrptDocumentDto flattens either one into a display form through
 * its fromModel overloads. Those overloads divide prices given in hundredths by 100, turn epoch
 * milliseconds into local time and tag the direction with a Russian label. StatusName then reads
 * the integer Status as text.
 */
#region

using System;
using BraroLin.DraleRa.CrptConnector.Edo.ApiObjects;

#endregion

namespace BraroLin.DraleRa.CrptConnector.Edo.Model
{
    public class EdoIncomingCrptDocument
    {
        #region Properties

        public string Id { get; set; }
        /// <summary>
        /// Epoch milliseconds; fromModel passes the value to
        /// DateTimeOffset.FromUnixTimeMilliseconds and keeps the local-time result.
        /// </summary>
        public long Date { get; set; }
        public string Number { get; set; }
        /// <summary>
        /// The "Sender" key fills Partner, so for an incoming document the partner is whoever sent
        /// it.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("Sender")]
        public DocumentPartner Partner { get; set; }
        public int Status { get; set; }
        /// <summary>
        /// These amounts are in hundredths; fromModel divides them by 100f, so 12345 becomes
        /// 123.45.
        /// </summary>
        public int Total_price { get; set; }
        public int Total_vat_amount { get; set; }

        #endregion
    }

    /// <summary>
    /// Исходящий документ ГИС МТ
    /// </summary>
    public class EdoOutgoingCrptDocument
    {
        #region Properties

        public string Id { get; set; }
        public long Date { get; set; }
        public string Number { get; set; }
        /// <summary>
        /// The "Recipient" key fills Partner, so for an outgoing document the partner is the
        /// receiver.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("Recipient")]
        public DocumentPartner Partner { get; set; }
        public int Status { get; set; }
        public int Total_price { get; set; }
        public int Total_vat_amount { get; set; }
        /// <summary>
        /// Reads Date as epoch milliseconds, in local time.
        /// </summary>
        public DateTime DocumentDate { get { return DateTimeOffset.FromUnixTimeMilliseconds(Date).LocalDateTime; } }

        #endregion
    }

    public class EdoCrptDocumentDto
    {
        #region Properties

        public string Id { get; set; }
        public long Date { get; set; }
        public string Number { get; set; }
        public DocumentPartner Partner { get; set; }

        public int Status { get; set; }

        /// <summary>
        /// Derived from Status only, and the empty setter throws away any value assigned to it. A
        /// code without a case, such as 2 or 5, falls to the default text.
        /// </summary>
        public string StatusName
        {
            get
            {
                switch(Status)
                {
                    case 0:
                        return "черновик ";
                    case 61:
                        return "подписан, отправлен в ГИС МТ ";
                    case 1:
                        return "отправлен ";
                    case 3:
                        return "доставлен, ожидается подпись";
                    case 4:
                        return "подписан";
                    case 8:
                        return "ожидается уточнение ";
                    case 63:
                        return "подписан, отправка в ГИС МТ ";
                    default:
                        return "неопределенный статус";
                }
            }set{}
            
        
        }

        /// <summary>
        /// Holds units after fromModel's division by 100, as a float, so large sums may lose cents
        /// to rounding.
        /// </summary>
        public float Total_price { get; set; }
        public float Total_vat_amount { get; set; }

        public string DocumentType { get; set; }
        public DateTime DocumentDate { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Any exception makes this return null instead of throwing. Two such cases are a null
        /// document and a Date outside the range FromUnixTimeMilliseconds accepts. Callers must
        /// check the result for null.
        /// </summary>
        public static EdoCrptDocumentDto fromModel(EdoIncomingCrptDocument document)
        {
            try
            {

            
            return new EdoCrptDocumentDto()
            {
                    Partner          = document.Partner,
                    Number           = document.Number,
                    Total_price      = document.Total_price/100f,
                    DocumentType     = "Входящий УПД",
                    Total_vat_amount = document.Total_vat_amount/100f,
                    DocumentDate     = DateTimeOffset.FromUnixTimeMilliseconds(document.Date).LocalDateTime,
                    Status           = document.Status,
                Id = document.Id
            };
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Mirrors the incoming overload but labels the result as outgoing: Total_price 2500
        /// becomes 25, and a failure anywhere gives null.
        /// </summary>
        public static EdoCrptDocumentDto fromModel(EdoOutgoingCrptDocument document)
        {
            try
                {

            
            return new EdoCrptDocumentDto()
            {
                Partner          = document.Partner,
                    Number = document.Number,
                    Total_price      = document.Total_price/100f,
                    DocumentType     = "Исходящий УПД",
                    Total_vat_amount = document.Total_vat_amount/100f,
                    DocumentDate     = DateTimeOffset.FromUnixTimeMilliseconds(document.Date).LocalDateTime,
                    Status           = document.Status,
                    Id               = document.Id
            };
                }
            catch
            {
                return null;
            }
        }

        #endregion
    }
}
