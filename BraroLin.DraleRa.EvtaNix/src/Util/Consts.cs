/*
 * Compile-time constants with no logic: message texts reused by several screens, two description
 * labels, a network timeout value, the licence file pattern, and a nested class of per-category
 * template file-name formats filled by string.Format.
 */
namespace BraroLin.DraleRa.EvtaNix.Util
{
    /// <summary>
    /// Texts of the user messages, file-name prefixes and masks shared by the screens.
    /// </summary>
    internal static class Consts
    {
        internal const int NetworkTimeout = 60_000;

        internal const string KmNotSelected = "Не выбраны коды маркировки";
        internal const string DublicateMkMessage = "Код маркировки уже добавлен";
        internal const string IncorrectVedNumber = "Не указан номер ветеринарного сопроводительного документа";
        internal const string NoCertificate = "Не указан номер сертификата соответствия";
        internal const string IncorrectCertificateDate = "Неверная дата сертификата соответствия";
        internal const string IncorrectProducedDate = "Неверная дата производства";
        internal const string IncorrectExpireDate = "Неверный срок годности";
        internal const string ProductNotSelected = "Не выбран товар";
        internal const string ToMachCodesToPrint = "Недостаточно свободных кодов маркировки для печати";
        // {0} - серийный номер принтера
        internal const string NoLicenseTextFormat = "Не найдена лицензия для принтера с серийным номером {0}. Установите файл лицензии.";

        internal const string ExportMarkingCodesDescription = "Экспорт КМ";
        internal const string ReceivedMarkingCodesDescription = "Полученные КМ";

        /// <summary>
        /// As a wildcard file pattern it matches every file name ending in .lic.
        /// </summary>
        internal const string LicenseMask = "*.lic";
        // Подставляется, когда принтер не сообщил свой серийный номер
        internal const string SerialNumberSubstitute = "UNKNOWN";

        /// <summary>
        /// All ten formats are the same '{0}.repx', so the category never changes the file name: a
        /// template shown as 'Label' maps to 'Label.repx' in every category.
        /// </summary>
        internal static class MarkingTemplate
        {
            // {0} - отображаемое имя шаблона
            internal const string ShoesTemplateFileNameFormat = "{0}.repx";
            internal const string ClothesTemplateFileNameFormat = "{0}.repx";
            internal const string TiresTemplateFileNameFormat = "{0}.repx";
            internal const string MilkTemplateFileNameFormat = "{0}.repx";
            internal const string WaterTemplateFileNameFormat = "{0}.repx";
            internal const string PerfumTemplateFileNameFormat = "{0}.repx";
            internal const string BeerTemplateFileNameFormat = "{0}.repx";
            internal const string WheelchairsTemplateFileNameFormat = "{0}.repx";
            internal const string BioTemplateFileNameFormat = "{0}.repx";
            internal const string AntisepticTemplateFileNameFormat = "{0}.repx";
        }
    }
}
