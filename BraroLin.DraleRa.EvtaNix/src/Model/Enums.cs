/*
 * Declares the enums for code lifecycle states, import kinds, operating mode, SSCC package levels,
 * product categories, UPD code status and document type. Most members carry a Util.Description
 * display text. Some also carry a Util.Value that repeats the member's numeric value.
 */
using System.Runtime.CompilerServices;
using System.Security.Policy;
using System.Xml.Serialization;

namespace BraroLin.DraleRa.EvtaNix.Model
{

    /// <summary>
    /// The values from 0 to 14 are lifecycle states. The member "all" is set to -1, outside that
    /// range, so it never equals a real state.
    /// </summary>
    public enum CodeStatus
    {
        [Util.Description("Все")] all = -1,
        [Util.Description("Код доступен")] recieved = 0,
        [Util.Description("Код нанесен ")] printed = 1,
        [Util.Description("Код прошел валидацию")] validated = 2,
        [Util.Description("Отчет о нанесении отправлен в суз")] sendprintreport = 3,
        [Util.Description("Отправлен отчет о вводе в оборот")] sendputreport = 4,
        [Util.Description("Товар введен в оборот")] putinrecilculation = 5,
        [Util.Description("Принят отчет о нанесении ")] successprintreport = 6,
        [Util.Description("Ошибка отчета о нанесении")] failedprintreport = 7,
        [Util.Description("Ошибка отчета о вводе в оборот")] failedputreport = 8,
        [Util.Description("Отправлен отчет об отбраковке")] sentdropoutreport = 9,
        [Util.Description("Товар выведен из оборота")] successdropoutreport = 10,
        [Util.Description("Ошибка отчета об отбраковке")] faileddropoutreport=11,
        [Util.Description("Отправлен отчет об агрегации")] sentaggregationreport = 12,
        [Util.Description("Отчет об агрегации принят")] successaggregationreport = 13,
        [Util.Description("Ошибка отчета об агрегации")] failedaggregationreport = 14,

    }

    /// <summary>
    /// Each Util.Value argument equals the member's own number. If a number changes, both must
    /// change together.
    /// </summary>
    public enum ImportType
    {
        [Util.Description("Коды маркировки ЦРПТ"), Util.Value(0)] MarkingCodes = 0,
        [Util.Description("Справочник номенклатуры"), Util.Value(1)] Nomenclature = 1,
        [Util.Description("SSCC коды"), Util.Value(2)] SSCCCodes = 2,
        [Util.Description("Коды маркровки CTsoft"), Util.Value(3)] AlneViaCodes = 3,
        [Util.Description("Коды маркровки для ЭДО"), Util.Value(4)] UpdCodes = 4,
        [Util.Description("Коды транспортной упаковки"), Util.Value(5)] TransportCodes = 5,
    }

    public enum Mode
    {
         /// <summary>
         /// XmlSerializer writes and reads Ismp as "Crpt". ClientNomenclature keeps its member name
         /// in XML.
         /// </summary>
         ClientNomenclature, [XmlEnum("Crpt")] Ismp
    }

  


    public enum SSCCPackIdent
    {
        [Util.Description("Коробка"), Util.Value(0)] Box = 0,
        [Util.Description("Палетта"), Util.Value(1)] Pallett = 1,
        [Util.Description("Контейнер"), Util.Value(2)] Container = 2
    }

    /// <summary>
    /// No values are given explicitly, so these run from 0 to 9 in declaration order. Inserting or
    /// reordering members changes their numbers.
    /// </summary>
    public enum ProductCategory
    {
        [Util.Description("Обувь")] Shoes,
        [Util.Description("Текстиль")] Clothes,
        [Util.Description("Шины")] Tires,
        [Util.Description("Молоко")] Milk,
        [Util.Description("Вода")] Water,
        [Util.Description("Парфюм")] Perfum,
        [Util.Description("Пиво")] Beer,
        [Util.Description("Медицинские изделия")] Wheelchairs,
        [Util.Description("БАДы")] Bio,
        [Util.Description("Антисептики")] Antiseptic,
    }

    /// <summary>
    /// Статусы кодов после отправки УПД (см. Code.StatusName).
    /// </summary>
    public enum MarkCodeStatusEnum
    {
        UpdCheckSuccess = 21,
    }

    /// <summary>
    /// Типы документов (см. Document.DocumentTypeName).
    /// </summary>
    public enum DocumentTypeEnum
    {
        UPD = 5,
    }
}
