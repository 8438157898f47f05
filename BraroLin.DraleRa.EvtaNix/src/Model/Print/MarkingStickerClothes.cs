namespace BraroLin.DraleRa.EvtaNix.Model.Print
{
    /// <summary>
    /// Класс для хранения аргументов стикера/этикетки для товаров категории "Одежда"
    /// </summary>
    internal class MarkingStickerClothes : MarkingStickerBase
    {
        // Переопределения

        /// <summary>
        /// Шапка для товарного стикера
        /// (Для режима "Импорт собственного производства")
        /// </summary>
        public string Header
        {
            // This hides the base Header rather than overriding it. Code typed as
            // MarkingStickerBase reads the base property, not this value.
            get
            {
                // In Ismp mode the header is whatever was last assigned. In every other mode it is
                // generated, and assignments are ignored.
                if (_workingMode == Mode.Ismp)
                {
                    return _ismpHeader;
                }
                // Example: remains on, gender "мужской", country "Китай" gives "Остатки. Текстиль
                // мужской. Китай.". A null gender or country leaves an empty gap.
                return $"{(_markNomenclatureAsRemains ? "Остатки. " : "")}Текстиль {ConsumerGender}. {ManufacturerCountry}.";
            }
            set
            {
                _ismpHeader = value;
            }
        }
        /// <summary>
        /// Вид изделия
        /// </summary>
        public string ProductKind { get; set; }

        /// <summary>
        /// Состав
        /// </summary>
        public string RawMaterialComposition { get; set; }

        /// <summary>
        /// Материал верха изделия
        /// </summary>
        public string MaterialKind { get; set; }

        /// <summary>
        /// Возрастная категория
        /// </summary>
        public string AgeCategory { get; set; }


        /// <summary>
        /// Модель
        /// </summary>
        public string ProductModel { get; set; }
        /// <summary>
        /// Стандарт (ГОСТ,СТО, ТУ и т.п.)
        /// </summary>
        public string StandardNumber { get; set; }
        /// <summary>
        /// Размер
        /// </summary>
        public string Size { get; set; }
        /// <summary>
        /// Цвет
        /// </summary>
        public string Color { get; set; }

        /// <summary>
        /// Пол
        /// </summary>
        public string ConsumerGender { get; set; }

        /// <summary>
        /// Base construction runs first and sets the logger used by Barcode.
        /// </summary>
        public MarkingStickerClothes() : base() { }
    }
}
