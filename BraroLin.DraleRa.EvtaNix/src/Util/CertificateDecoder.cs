using System;

namespace BraroLin.DraleRa.EvtaNix.Util
{
    /// <summary>
    /// Класс конвертирует строчку параметров сертификата cert.Subject для 
    /// заполнения полей в декларации нанесения КМ
    /// </summary>
    public static class CertificateDecoder
    {
        /// <summary>
        /// Returns the STREET value from a certificate Subject string, without its surrounding
        /// quotes. For example, STREET="abc", gives abc. Any exception produces an empty string.
        /// </summary>
        public static string GetSubjectFieldValueByName(string subject, string fieldName)
        {
            string result = "";
            try
            {
                string st = "";
                int pos = 0;
                int position = subject.IndexOf(fieldName + "=");
                if (position < 0) return result;
                st = subject.Substring(position + fieldName.Length + 1);
                // Skips the opening quote so that the next quote found ends the value. An unquoted
                // value ends at the next comma or at the end.
                string end = ",";
                if (st.IndexOf("\"") == 0)
                {
                    st = st.Substring(1);
                    end = "\"";
                }
                if (fieldName == "STREET")
                {
                    pos = st.IndexOf(end);
                    if (pos >= 0) st = st.Substring(0, pos);
                    return st;
                }
                return result;    

            }
            catch (Exception e)
            {
            }
            return "";
        }
    }
}
