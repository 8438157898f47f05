/*
 * Gives EDO document status codes Russian Description texts for display; codes 5 and 61 carry the
 * same description.
 */
using System.ComponentModel;

namespace BraroLin.DraleRa.CrptConnector.Edo.Model
{
    public enum EdoDocumentStatus
    {
        [Description("Черновик")] draft = 0,
        [Description("Отправлен")] sent = 1,

        [Description("Доставлен")] delivered = 2,
        [Description("Доставлен(не подписан)")] delivered_no_sign = 3,
        [Description("Подписан")] signed = 4,
        [Description("Отклонен")] rejected = 5,
        [Description("Отклонен")] crpt = 61,

    }
}
