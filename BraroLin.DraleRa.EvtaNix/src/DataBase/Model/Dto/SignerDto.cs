/*
 * Reads signer details out of a certificate subject string kept in Subject. Every property but
 * Subject is recomputed on each read through Utils helpers. Each of them has an empty setter, so
 * assigning it has no effect, and changing Subject changes them all.
 */
using BraroLin.DraleRa.EvtaNix.Util;
using System;

namespace BraroLin.DraleRa.EvtaNix.DataBase.Model.Dto
{
    public class SignerDto
    {
        public SignerDto(string certificateSubject)
        {
            this.Subject = certificateSubject;
        }

        public string Subject { get; set; }
        /// <summary>
        /// Name and MiddleName both read the " G=" field and pass it to different Utils helpers.
        /// </summary>
        public string Name
        {
            get
            {
                return Util.Utils.GetNameFromIO(Util.Utils.GetSubjectFieldValueByName(Subject, " G="));
            }
            set
            {
            }
        }
        public string SurName
        {
            get
            {
                return Util.Utils.GetSubjectFieldValueByName(Subject, "SN=");
            }
            set
            {
            }
        }
        public string MiddleName
        {
            get
            {
                return Util.Utils.GetMiddleNameFromIO(Util.Utils.GetSubjectFieldValueByName(Subject, " G="));
            }
            set
            {
            }
        }
        /// <summary>
        /// Tries the " ИНН ЮЛ=" field first, and when that comes back null or empty, falls back to
        /// the " OID.1.2.643.100.4=" field. When the first field is present, it is looked up twice.
        /// </summary>
        public string Inn
        {
            get
            {
                if (!String.IsNullOrEmpty(Util.Utils.GetSubjectFieldValueByName(Subject, " ИНН ЮЛ=")))
                    return Util.Utils.GetSubjectFieldValueByName(Subject, " ИНН ЮЛ=");
                else
                    return Util.Utils.GetSubjectFieldValueByName(Subject, " OID.1.2.643.100.4=");
            }
            set
            {
            }
        }
        public string Position
        {
            get
            {
                return Util.Utils.GetSubjectFieldValueByName(Subject, " T=");
            }
            set
            {
            }
        }
        public string Organisation
        {
            get
            {
                return Util.Utils.GetSubjectFieldValueByName(Subject, " O=");
            }
            set
            {
            }
        }
    }

}
