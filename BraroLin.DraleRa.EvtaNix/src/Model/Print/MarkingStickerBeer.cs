namespace BraroLin.DraleRa.EvtaNix.Model.Print
{
    /// <summary>
    /// Класс для хранения аргументов стикера/этикетки для товаров категории "Пиво"
    /// </summary>
    internal class MarkingStickerBeer : MarkingStickerBase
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
        /// Страна, регион (в котором, на территории которого прошло созревание пива)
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
        /// Уникальный идентификатор (CIS)
        /// </summary>
        public string Cis { get; set; }
        /// <summary>
        /// Тип билдлинг-блока (потребительская упаковка/групповая упаковка/транспортная упаковка), агрегирование которого можно
        /// производить на основе SSCC кода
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
        /// Объем потребительской упаковки
        /// </summary>
        public string ConsumerPackageVolume { get; set; }

        /// <summary>
        /// Kept as free text like the other fields of this class. No unit or number format is
        /// checked here.
        /// </summary>
        public string VolumeFractionEthylAlcohol { get; set; }

        /// <summary>
        /// Base construction runs first and sets the logger used by Barcode. Every field of this
        /// class is a string left null until set, including the fat content, nutrition values and
        /// ethyl alcohol fraction. Formatting and units are therefore up to whoever fills the
        /// sticker and the template that prints it.
        /// </summary>
        public MarkingStickerBeer() : base() { }
    }
}
