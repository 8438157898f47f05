/*
 * Supplies fixed lists of choices for marking operations. Each entry pairs Name, a Russian label,
 * with RequestName, an uppercase code or digit string. Every static method builds a new
 * ObservableCollection on each call, so a caller can add to or remove from its copy without
 * changing what later calls return. Two methods shape their list from a category id. The others
 * return the same entries in the same order every time.
 */
using System.Collections.ObjectModel;

namespace BraroLin.DraleRa.EvtaNix.DataBase.Model.Dto
{
    public class MarkingParameterDto
    {
        public MarkingParameterDto(string name, string requestName)
        {
            Name = name;
            RequestName = requestName;
        }

        /// <summary>
        /// Name and RequestName are plain settable properties, so an entry in a returned collection
        /// can be changed in place. Because every call builds new entries, such a change stays with
        /// that caller's copy.
        /// </summary>
        public string Name { get; set; }
        public string RequestName { get; set; }

        public static ObservableCollection<MarkingParameterDto> GetCertificateTypes()
        {
            return new ObservableCollection<MarkingParameterDto>()
            {
                new MarkingParameterDto("Сертификат соответствия", "CONFORMITY_CERTIFICATE"),
                new MarkingParameterDto("Декларация о соответствии", "CONFORMITY_DECLARATION"),
                new MarkingParameterDto("Свидетельство о государственной регистрации", "STATE_REGISTRATION_CERTIFICATE")
            };
        }
        public static ObservableCollection<MarkingParameterDto> GetDropoutReasons()
        {
            return new ObservableCollection<MarkingParameterDto>()
            {
                new MarkingParameterDto("Брак", "DEFECT"),
                new MarkingParameterDto("Лабораторные образцы", "QA_SAMPLES")
            };
        }
        public static ObservableCollection<MarkingParameterDto> GetCisTypes()
        {
            return new ObservableCollection<MarkingParameterDto>()
            {
                new MarkingParameterDto("Индивидуальная упаковка", "UNIT"),
                new MarkingParameterDto("Групповая упаковка", "GROUP"),
                new MarkingParameterDto("Набор", "SET")
            };
        }
        public static ObservableCollection<MarkingParameterDto> GetProductionTypes()
        {
            return new ObservableCollection<MarkingParameterDto>()
            {
                new MarkingParameterDto("Собственное производство", "OWN_PRODUCTION")
            };
        }
        public static ObservableCollection<MarkingParameterDto> GetUsageTypes()
        {
            return new ObservableCollection<MarkingParameterDto>()
            {
                new MarkingParameterDto("КМ подтвержден", "VERIFIED"),
                new MarkingParameterDto("КМ был напечатан", "PRINTED")
            };
        }
        /// <summary>
        /// Ids of 7 or more give GROUP and SSCC, and ids below 7 add TRANSPORT as a third entry.
        /// For example, 7 gives two entries and 6 gives three. GROUP and SSCC come first in both
        /// lists, in the same order.
        /// </summary>
        public static ObservableCollection<MarkingParameterDto> GetAggregationPackTypes(int CategoryId)
        {
            if (CategoryId >= 7)
                return new ObservableCollection<MarkingParameterDto>()
            {
                new MarkingParameterDto("Групповая/потребительская упаковка", "GROUP"),
                new MarkingParameterDto("Логистическая упаковка", "SSCC")
            };
            else if (CategoryId < 7)
                return new ObservableCollection<MarkingParameterDto>()
            {
                new MarkingParameterDto("Групповая/потребительская упаковка", "GROUP"),
                new MarkingParameterDto("Логистическая упаковка", "SSCC"),
                new MarkingParameterDto("Транспортная упаковка", "TRANSPORT")
            };
            else
                return new ObservableCollection<MarkingParameterDto>()
                { 
                };
        }
        /// <summary>
        /// The list always has CRPT, SSCC and TRANSPORT. GetAggregationPackTypes, by contrast,
        /// leaves out TRANSPORT for category ids of 7 and above.
        /// </summary>
        public static ObservableCollection<MarkingParameterDto> GetCodeTypes()
        {
            return new ObservableCollection<MarkingParameterDto>()
            {
                new MarkingParameterDto("Групповые и потребительские коды", "CRPT"),
                new MarkingParameterDto("SSCC коды", "SSCC"),
                new MarkingParameterDto("Транспортные коды", "TRANSPORT")
            };
        }

        public static ObservableCollection<MarkingParameterDto> GetCreateMethodTypesByCategoryId(int categoryId)
        {
            return new ObservableCollection<MarkingParameterDto>()
            {
                new MarkingParameterDto("Самостоятельно", "SELF_MADE")
            };           
        }
        /// <summary>
        /// Starts from PRODUCTION and appends at most one entry, because the checks cannot overlap.
        /// Id 6 adds REMAINS, ids 4 and 5 add CONTRACT_COMMISSIONING, and ids above 7 add the same
        /// entry. Examples: 6 gives PRODUCTION, REMAINS; 8 gives PRODUCTION,
        /// CONTRACT_COMMISSIONING; 7 gives PRODUCTION alone.
        /// </summary>
        public static ObservableCollection<MarkingParameterDto> GetReleaseMethodTypesByCategoryId(int categoryId)
        {
            ObservableCollection<MarkingParameterDto> releaseMethodTypes = new ObservableCollection<MarkingParameterDto>()
                {
                    new MarkingParameterDto("Производство в РФ", "PRODUCTION"),
                };
            if (categoryId == 6)
                releaseMethodTypes.Add(new MarkingParameterDto("Маркировка остатков", "REMAINS"));
            if ((categoryId == 4) || (categoryId == 5))
                releaseMethodTypes.Add(new MarkingParameterDto("Контрактное производство РФ", "CONTRACT_COMMISSIONING"));
            if (categoryId > 7)
                releaseMethodTypes.Add(new MarkingParameterDto("Контрактное производство РФ", "CONTRACT_COMMISSIONING"));
            return releaseMethodTypes;
        }

        /// <summary>
        /// Here the codes are digit strings rather than uppercase words, and the entry coded "2"
        /// comes before the one coded "1".
        /// </summary>
        public static ObservableCollection<MarkingParameterDto> GetPaymentTypes()
        {
            return new ObservableCollection<MarkingParameterDto>()
            {
                new MarkingParameterDto("Оплата по нанесению", "2"),
                new MarkingParameterDto("Оплата по эмиссии", "1")
            };
        }
        public static ObservableCollection<MarkingParameterDto> GetRemoveReasons()
        {
            return new ObservableCollection<MarkingParameterDto>()
            {
                new MarkingParameterDto("Реализация незарегистрированному участнику", "TRANSFER_UNREGISTERED"),
                new MarkingParameterDto("Уничтожение", "DESTRUCTION"),
                new MarkingParameterDto("Дистанционная продажа", "DISTANCE"),
                new MarkingParameterDto("Безвозмездная передача", "DONATION"),
                new MarkingParameterDto("Истечение срока годности", "EXPIRATION"),
                new MarkingParameterDto("Иное", "OTHER")
            };
        }
        public static ObservableCollection<MarkingParameterDto> GetDocumentTypes()
        {
            return new ObservableCollection<MarkingParameterDto>()
            {
                new MarkingParameterDto("Товарная накладная", "CONSIGNMENT_NOTE"),
                new MarkingParameterDto("Акт уничтожения", "DESTRUCTION_ACT"),
                new MarkingParameterDto("Кассовый чек", "RECEIPT"),
                new MarkingParameterDto("Товарный чек", "SALES_RECEIPT"),
                new MarkingParameterDto("Универсальный передаточный документ", "UTD"),
                new MarkingParameterDto("Иное", "OTHER")
            };
        }
    }

}
