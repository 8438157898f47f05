using log4net;
using BraroLin.DraleRa.EvtaNix.DataBase.Model.Entities;

namespace BraroLin.DraleRa.EvtaNix.Model.Print
{
    /// <summary>
    /// Класс для хранения аргументов стикера/этикетки
    /// </summary>
    internal abstract class MarkingStickerBase
    {
        /// <summary>
        /// Created in the constructor, so Barcode can log from the first read.
        /// </summary>
        protected ILog _log;
        /// <summary>
        /// Read by the Header of subclasses. It holds the enum default until SetWorkingMode is
        /// called.
        /// </summary>
        protected Mode _workingMode;
        /// <summary>
        /// Backing value for the Header setter in subclasses. It is returned only in Ismp mode.
        /// </summary>
        protected string _ismpHeader;
        /// <summary>
        /// Adds the remains prefix to generated headers in subclasses.
        /// </summary>
        protected bool _markNomenclatureAsRemains;

        /// <summary>
        /// Код маркировки (DataMatrix)
        /// </summary>
        public string MarkingCode { get; set; }

        /// <summary>
        /// GTIN
        /// </summary>
        public string Gtin { get; set; }

        /// <summary>
        /// EAN-13 для нанесения на товар (штриход нужно уменьшить почти в два раза для того чтобы полностью влез в этикетку)
        /// </summary>
        public string Barcode
        {
            get
            {
                // A 14-digit GTIN with a leading zero becomes EAN-13 by dropping that zero.
                // Example: 04601234567890 gives 4601234567890.
                if (!string.IsNullOrEmpty(Gtin) && Gtin.Length == 14 && Gtin.StartsWith("0"))
                    return Gtin.Substring(1);
                // Logged on every read that cannot convert, including a null or empty Gtin. The
                // value is then returned unchanged.
                _log.Warn($"Не удалось преобразовать Gtin {Gtin} в EAN-13");
                return Gtin;
            }
        }

        /// <summary>
        /// 13 символьный серийный номер
        /// </summary>
        public string SerialNumber { get; set; }

        /// <summary>
        /// Наименование товара
        /// </summary>
        public string ProductName { get; set; }

        /// <summary>
        /// Шапка для товарного стикера
        /// </summary>
        public string Header { get; set; }

        /// <summary>
        /// Страна производства
        /// </summary>
        public string ManufacturerCountry { get; set; }

        /// <summary>
        /// Цена
        /// </summary>
        public float Price { get; set; }

        /// <summary>
        /// Множитель товарного стикера
        /// </summary>
        public int Multiplier { get; set; }

        /// <summary>
        /// Основная информация товарного стикера
        /// </summary>
        public string MainInfo { get; set; }

        /// <summary>
        /// Номер смены
        /// </summary>
        public string ShiftNumber { get; set; }
        /// <summary>
        /// Информация о компании
        /// </summary>
        public string CompanyInfo { get; set; }
        /// <summary>
        /// Информация о производителе
        /// </summary>
        public string ProducerInfo { get; set; }
        /// <summary>
        /// Телефон
        /// </summary>
        public string Phone { get; set; }
        /// <summary>
        /// Email
        /// </summary>
        public string Email { get; set; }

        // Данные для import.json

        /// <summary>
        /// Отправитель
        /// </summary>
        public Partner Sender { get; set; }

        /// <summary>
        /// Получатель
        /// </summary>
        public Partner Recipient { get; set; }

        /// <summary>
        /// Производитель
        /// </summary>
        public Partner Producer { get; set; }

        /// <summary>
        /// Владелец
        /// </summary>
        public Partner Owner { get; set; }

        /// <summary>
        /// Идентификатор заказа на Импорт EDO
        /// </summary>
        public string OrderId { get; set; }

        /// <summary>
        /// Дополнительный идентификатор заказа на Импорт EDO
        /// </summary>
        public string Lot { get; set; }

        /// <summary>
        /// Количество
        /// </summary>
        public int Quantity { get; set; }

        /// <summary>
        /// Номер документа
        /// </summary>
        public string DocNumber { get; set; }

        /// <summary>
        /// Дата документа
        /// </summary>
        public string DocDate { get; set; }

        /// <summary>
        /// Дата поступления
        /// </summary>
        public string ArrivalDate { get; set; }

        /// <summary>
        /// Количество коробок в паллете
        /// </summary>
        public int PalletQuantity { get; set; }

        /// <summary>
        /// Runs for every sticker type, so _log is never null in subclasses.
        /// </summary>
        public MarkingStickerBase()
        {
            _log = LogManager.GetLogger(GetType());
        }

        /// <summary>
        /// Call this before reading Header, because the generated header depends on the mode.
        /// </summary>
        internal void SetWorkingMode(Mode workingMode)
        {
            _workingMode = workingMode;
        }

        /// <summary>
        /// Call this before reading Header, because it controls the remains prefix.
        /// </summary>
        internal void SetMarkNomenclatureAsRemains(bool markNomenclatureAsRemains)
        {
            _markNomenclatureAsRemains = markNomenclatureAsRemains;
        }
    }
}
