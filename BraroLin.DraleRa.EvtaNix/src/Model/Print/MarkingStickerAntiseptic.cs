namespace BraroLin.DraleRa.EvtaNix.Model.Print
{
    /// <summary>
    /// Класс для хранения аргументов стикера/этикетки для товаров категории  ("Антисептики")
    /// </summary>
    internal class MarkingStickerAntiseptic : MarkingStickerBase
    {
        /// <summary>
        /// Торговая марка
        /// </summary>
        public string Brand { get; set; }

        /// <summary>
        /// Код товарной номенклатуры ВЭД (6)
        /// </summary>
        public string TnVedCode { get; set; }

        /// <summary>
        /// Код товарной номенклатуры ВЭД ЕАЭС (10)
        /// </summary>
        public string TnVedCode10 { get; set; }

        /// <summary>
        /// Состав антисептического средства
        /// </summary>
        public string Structure { get; set; }

        /// <summary>
        /// Уникальный идентификатор (CIS)
        /// </summary>
        public string Cis { get; set; }
        /// <summary>
        /// Тип билдлинг-блока (потребительская упаковка/групповая упаковка/транспортная упаковка), агрегирование которого можно производить на основе SSCC кода
        /// </summary>
        public string PackageType { get; set; }
        /// <summary>
        /// Дата маркировки
        /// </summary>
        public string MarkingDate { get; set; }

        /// <summary>
        /// Дата производства товара
        /// </summary>
        public string ProductCreatedOn { get; set; }
        /// <summary>
        /// Срок годности товара
        /// </summary>
        public string ExpireDate { get; set; }

        /// <summary>
        /// Страна происхождения товара (Страна)
        /// </summary>
        public string Country { get; set; }

        /// <summary>
        /// ГОСТ
        /// </summary>
        public string Gost { get; set; }

        /// <summary>
        /// Количество билдлинг-блоков, агрегированных на основе SSCC кода
        /// </summary>
        public string SSCCQuantity { get; set; }

        /// <summary>
        /// Base construction runs first and creates the logger that Barcode writes to. All fields
        /// here are strings left null until set, SSCCQuantity included, so no number format is
        /// checked here.
        /// </summary>
        public MarkingStickerAntiseptic() : base() { }
    }
}
