namespace BraroLin.DraleRa.EvtaNix.Model.Print
{
    /// <summary>
    /// Класс для хранения аргументов стикера/этикетки для товаров категории "Парфюм"
    /// </summary>
    internal class MarkingStickerPerfum : MarkingStickerBase
    {
        // Переопределения

        /// <summary>
        /// Шапка для товарного стикера
        /// (Для режима "Импорт собственного производства")
        /// </summary>
        public string Header
        {
            // This hides the base Header rather than overriding it. Code typed as
            // MarkingStickerBase sees a different value.
            get
            {
                if (_workingMode == Mode.Ismp)
                {
                    return _ismpHeader;
                }
                // Example: remains off, country "Франция" gives "Парфюм. Франция.".
                return $"{(_markNomenclatureAsRemains ? "Остатки. " : "")}Парфюм. {ManufacturerCountry}.";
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
        /// Код товарной номенклатуры ВЭД (6)
        /// </summary>
        public string Tnvad2Code { get; internal set; }
        /// <summary>
        /// Код товарной номенклатуры ВЭД ЕАЭС (10)
        /// </summary>
        public string Tnvad4Code { get; internal set; }

        /// <summary>
        /// Brand and the code properties have internal setters, so only this assembly fills them.
        /// </summary>
        public MarkingStickerPerfum() : base() { }
    }
}
