/*
 * Maps marking-code rows in the Codes and Codestmp tables to two near-identical classes. Each is
 * keyed by MarkingCodeId and carries the order, GTIN, report identifiers, shift data, and a
 * numeric status and type. Display values are computed rather than stored. ProductInfo looks the
 * product up by Gtin through ProductsService on every read, ProductName reads Name from that
 * lookup, and StatusName turns StatusId into a Russian label. All computed properties are
 * NotMapped and have empty setters, so assigning them has no effect and the getter always
 * recomputes.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Drawing.Design;

namespace BraroLin.DraleRa.EvtaNix.DataBase.Model.Entities
{
    [Table("Codes")]
    public class Code
    {
        [Key]
        public string MarkingCodeId { get; set; }

        public string MarkingCode { get; set; }

        public string OrderId { get; set; }
        public string Gtin { get; set; }
        public string PrintReportId { get; set; }
        public string DropoutReportId { get; set; }
        public string AggregationReportId { get; set; }
        public string PutReportId { get; set; }

        /// <summary>
        /// Only a plain string is stored, with no navigation property, so any link to another code
        /// row must be resolved by a separate query.
        /// </summary>
        public string ParentMarkingCodeId { get; set; }
        public string ShiftNumber { get; set; }
        public int? CodeNumberInShift { get; set; }
        public double? Weight { get; set; }
        /// <summary>
        /// Each read calls GetProductByGtin again and drops its error output, so a grid bound to
        /// ProductInfo or ProductName makes one lookup per row per access.
        /// </summary>
        [NotMapped]
        public virtual Product ProductInfo
        {
            get => Services.ProductsService.GetProductByGtin(this.Gtin, out _);
            set { }
        }
        public int? StatusId { get; set; }
        public int? TypeId { get; set; }
        public string PrintedTimestamp { get; set; }
        public string UpdId { get; set; }
        [NotMapped]
        public virtual string StatusName
        {
            // StatusId values 0 to 14, 21, 22 and 31 have labels. Null and any other value, such
            // as 15 or 30, fall to the default arm. Several labels end with a space, and that
            // space is part of the returned text, so any comparison against these strings must
            // include it.
            get => StatusId switch
            {
                0 => "код доступен ",
                1 => "код нанесен ",
                2 => "код прошел валидацию ",
                3 => "отчет о нанесении отправлен в суз",
                4 => "отправлен отчет о вводе в оборот",
                5 => "товар введен в оборот ",
                6 => "принят отчет о нанесении ",
                7 => "ошибка отчета о нанесении",
                8 => "ошибка отчета о вводе в оборот",
                9 => "отправлен отчет об отбраковке",
                10 => "товар выведен из оборота",
                11 => "ошибка отчета об отбраковке",
                12 => "отправлен отчет об агрегации",
                13 => "отчет об агрегации принят",
                14 => "ошибка отчета об агрегации",

                21 => "код отправлен контрагенту",
                22 => "код принят контрагентом",

                31 => "код просрочен",
                _ => "неопределенный статус"
            };
            set { }
        }

        [NotMapped]
        public virtual string ProductName
        {
            // The result depends on GetProductByGtin returning a product for Gtin. Its error text
            // is discarded, so a failed lookup gives no message here.
            get => ProductInfo.Name;
            set { }
        }
    }

    /// <summary>
    /// Mirrors Code for the Codestmp table but has no Weight property, and its status switch has
    /// fewer arms.
    /// </summary>
    [Table("Codestmp")]
    public class CodeTmp
    {
        [Key]
        public string MarkingCodeId { get; set; }

        public string MarkingCode { get; set; }

        public string OrderId { get; set; }
        public string Gtin { get; set; }
        public string PrintReportId { get; set; }
        public string DropoutReportId { get; set; }
        public string AggregationReportId { get; set; }
        public string PutReportId { get; set; }

        public string UpdId { get; set; }

        public string ParentMarkingCodeId { get; set; }
        public string ShiftNumber { get; set; }
        public int? CodeNumberInShift { get; set; }

        public string PrintedTimestamp { get; set; }
        [NotMapped]
        public virtual Product ProductInfo
        {
            get => Services.ProductsService.GetProductByGtin(this.Gtin, out _);
            set { }
        }
        public int? StatusId { get; set; }
        public int? TypeId { get; set; }
        [NotMapped]
        public virtual string StatusName
        {
            // Values 21, 22 and 31, which Code labels, reach the default arm in this class.
            get => StatusId switch
            {
                0 => "код доступен ",
                1 => "код нанесен ",
                2 => "код прошел валидацию ",
                3 => "отчет о нанесении отправлен в суз",
                4 => "отправлен отчет о вводе в оборот",
                5 => "товар введен в оборот ",
                6 => "принят отчет о нанесении ",
                7 => "ошибка отчета о нанесении",
                8 => "ошибка отчета о вводе в оборот",
                9 => "отправлен отчет об отбраковке",
                10 => "товар выведен из оборота",
                11 => "ошибка отчета об отбраковке",
                12 => "отправлен отчет об агрегации",
                13 => "отчет об агрегации принят",
                14 => "ошибка отчета об агрегации",
                _ => "неопределенный статус"
            };
            set { }
        }
        [NotMapped]
        public virtual string ProductName
        {
            get => ProductInfo.Name;
            set { }
        }
    }
}
