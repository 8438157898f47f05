namespace BraroLin.DraleRa.EvtaNix.Model.Print
{
    /// <summary>
    /// Класс для хранения аргументов стикера/этикетки для товаров категории "Вода"
    /// </summary>
    internal class MarkingStickerWater : MarkingStickerBase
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
        /// Состав
        /// </summary>
        public string Structure { get; set; }

        /// <summary>
        /// Детское питание
        /// </summary>
        public string BabyFoodProduct { get; set; }

        /// <summary>
        /// Вид продукции
        /// </summary>
        public string MilkProductType { get; set; }

        /// <summary>
        /// Страна, регион происхождения сырья
        /// </summary>
        public string RawOrigin { get; set; }

        /// <summary>
        /// Массовая доля жира
        /// </summary>
        public string FatContent { get; set; }

        /// <summary>
        /// Объем/масса
        /// </summary>
        public string VolumeWeight { get; set; }


        /// <summary>
        /// Идентификатор ВЕТИС производственной партии
        /// </summary>
        public string VetisId { get; set; }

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
        /// Подконтрольность (является ли код этикетки кодом из ВЕТИС)
        /// </summary>
        public string IsVetis { get; set; }

        /// <summary>
        /// Белки (на 100 г продукта)
        /// </summary>
        public string Proteins { get; set; }

        /// <summary>
        /// Углеводы (на 100 г продукта)
        /// </summary>
        public string Carbohydrates { get; set; }

        /// <summary>
        /// Жиры (на 100 г продукта)
        /// </summary>
        public string Fats { get; set; }

        /// <summary>
        /// Калории (на 100 г продукта)
        /// </summary>
        public string Calories { get; set; }

        /// <summary>
        /// Количество билдлинг-блоков, агрегированных на основе SSCC кода
        /// </summary>
        public string SSCCQuantity { get; set; }

        /// <summary>
        /// Base construction runs first and creates the logger used by Barcode. All fields are
        /// strings left null until set, including the nutrition values, IsVetis and SSCCQuantity,
        /// so nothing here checks units or number format. The template that prints the sticker
        /// decides how each one is shown.
        /// </summary>
        public MarkingStickerWater() : base() { }
    }
}
