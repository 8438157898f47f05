namespace BraroLin.DraleRa.EvtaNix.Model.Print
{
    /// <summary>
    /// Класс для хранения аргументов стикера/этикетки для товаров категории "Молоко"
    /// </summary>
    internal class MarkingStickerMilk : MarkingStickerBase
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
        /// Вид молочной продукции
        /// </summary>
        public string MilkProductType { get; set; }

        /// <summary>
        /// Страна, регион (в котором, на территории которого прошел отел)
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
        /// Срок хранения (дни)
        /// </summary>
        public string StoragePeriod { get; set; }

        /// <summary>
        /// Минимальная температура хранения
        /// </summary>
        public string StorageMinTemp { get; set; }

        /// <summary>
        /// Максимальная температура хранения
        /// </summary>
        public string StorageMaxTemp { get; set; }

        /// <summary>
        /// Минимальная влажность хранения
        /// </summary>
        public string StorageMinWetness { get; set; }

        /// <summary>
        /// Максимальная влажность хранения
        /// </summary>
        public string StorageMaxWetness { get; set; }

        /// <summary>
        /// Условия хранения без температуры и влажности
        /// </summary>
        public string AlterStorageConditions { get; set; }


        /// <summary>
        /// Вложенность штрих-кода (если нужно для хранения данных о группах малых объемов)
        /// </summary>
        public string BarcodeWeight { get; set; }

        /// <summary>
        /// Base construction runs first and creates the logger used by Barcode. Every field here is
        /// a string left null until set, including the storage period, temperatures, humidity and
        /// IsVetis. Nothing in this class converts them to numbers or flags, so their format and
        /// units depend on the code that fills the sticker and the template that prints it.
        /// </summary>
        public MarkingStickerMilk() : base() { }
    }
}
