namespace BraroLin.DraleRa.EvtaNix.Model.Print
{
    /// <summary>
    /// Класс для хранения аргументов стикера/этикетки для товаров категории "Шины"
    /// </summary>
    internal class MarkingStickerTires : MarkingStickerBase
    {
        // Переопределения

        /// <summary>
        /// Шапка для товарного стикера
        /// (Для режима "Импорт собственного производства")
        /// </summary>
        public string Header
        {
            // This hides the base Header rather than overriding it. The Ismp value is read only
            // through this type.
            get
            {
                if (_workingMode == Mode.Ismp)
                {
                    return _ismpHeader;
                }
                // Example: remains on, country "Япония" gives "Остатки. Шины. Япония.".
                return $"{(_markNomenclatureAsRemains ? "Остатки. " : "")}Шины. {ManufacturerCountry}.";
            }
            set
            {
                _ismpHeader = value;
            }
        }

        /// <summary>
        /// Торговая марка
        /// </summary>
        public string Brand { get; internal set; }
        /// <summary>
        /// Модель
        /// </summary>
        public string ProductModel { get; internal set; }
        /// <summary>
        /// Код товарной номенклатуры ВЭД (6)
        /// </summary>
        public string Tnvad2Code { get; internal set; }
        /// <summary>
        /// Код товарной номенклатуры ВЭД ЕАЭС (10)
        /// </summary>
        public string Tnvad4Code { get; internal set; }

        /// <summary>
        /// The tire parameters are kept as text exactly as received. No number ranges are checked
        /// here.
        /// </summary>
        public string TireWidth { get; internal set; }
        public string TireHeightWidthRatio { get; internal set; }
        public string FrameConstructionType { get; internal set; }
        public string RimDiameter { get; internal set; }
        public string TireLoadIndex { get; internal set; }
        public string SpeedCategory { get; internal set; }
        public string Seasonality { get; internal set; }
        public string FrameSealingType { get; internal set; }
        
        /// <summary>
        /// Owner and vendor product ids are kept apart, and both have internal setters.
        /// </summary>
        public string ProductIdOwner { get; internal set; }
        public string ProductIdVendor { get; internal set; }
        /// <summary>
        /// Base construction runs first and sets the logger used by Barcode.
        /// </summary>
        public MarkingStickerTires() : base() { }
    }
}
