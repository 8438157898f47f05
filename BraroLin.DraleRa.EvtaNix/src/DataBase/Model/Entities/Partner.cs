/*
 * Maps a Partners row, keyed by the string PartnerId, that holds identification, contact and
 * address fields.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BraroLin.DraleRa.EvtaNix.DataBase.Model.Entities
{
    [Table("Partners")]
    public class Partner
    {
        [Key]
        public string PartnerId { get; set; }
        public string Inn { get; set; }
        public string Kpp { get; set; }
        public string Name { get; set; }
        public string MainInfo { get; set; }
        /// <summary>
        /// PartnerTypeId may be null, while TypeId is a required int that defaults to 0. The two
        /// are separate columns.
        /// </summary>
        public int? PartnerTypeId { get; set; }
        public string Phone { get; set; }
        public string Email { get; set; }
        public string FullAddress { get; set; }
        public string Address { get; set; }
        public string EdoId { get; set; }

        public string SecondName { get; set; }

        public string SurName { get; set; }
        public int TypeId { get; set; }
    }
}
