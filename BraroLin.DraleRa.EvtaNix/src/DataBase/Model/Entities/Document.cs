/*
 * Maps rows of the Documents table and derives two Russian display labels, one from DocumentStatus
 * and one from DocumentTypeId. Both labels are NotMapped, and their setters discard any assigned
 * value.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BraroLin.DraleRa.EvtaNix.DataBase.Model.Entities
{
    [Table("Documents")]
    public class Document
    {
        [Key]
        public string DocumentId { get; set; }

        public string CreatedTimestamp { get; set; }

        public int CategoryId { get; set; }
        public int DocumentTypeId { get; set; }
        public string DocumentInfo { get; set; }
        public int DocumentStatus { get; set; }

        [NotMapped]
        public virtual string StatusName
        {
            // Only values 1 to 4 are named. A value of 0, which an unset int holds, shows the
            // undefined label.
            get => DocumentStatus switch
            {
                1 => "ОТПРАВЛЕН",
                2 => "ПРИНЯТ",
                3 => "ОТКЛОНЕН",
                4 => "ЗАКРЫТ",
                _ => "НЕОПРЕДЕЛЕННЫЙ СТАТУС"
            };
            set { }
        }

        [NotMapped]
        public virtual string DocumentTypeName
        {
            // Types 0 to 5 are named. Any other value returns an undefined-status text rather than
            // a type-specific one.
            get => DocumentTypeId switch
            {
                0 => "Заказ на эмиссию КМ",
                1 => "Отчет о нанесении",
                2 => "Отчет об агрегации",
                3 => "Отчет об отбраковке",
                4 => "Отчет о вводе в оборот",
                5 => "УПД",
                _ => "неопределенный статус",
            };
            set { }
        }
    }
}
