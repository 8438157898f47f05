using Newtonsoft.Json;
using BraroLin.DraleRa.EvtaNix.DataBase.Model.Entities;
using BraroLin.DraleRa.EvtaNix.DataBase.Services;
using System;
using System.Linq;

namespace BraroLin.DraleRa.EvtaNix.DataBase.Model.Dto
{
    public class PartnerDto
    {
        public PartnerDto()
        {
        }
        public string PartnerId { get; set; }
        public string Inn { get; set; }
        public string Kpp { get; set; }
        public string Name { get; set; }
        public string MainInfo { get; set; }
        public int? PartnerTypeId { get; set; }
        public string Phone { get; set; }
        public string Email { get; set; }
        public OrganizationAddressDto Address { get; set; }
        public string LegalAddress { get; set; }
        public string EdoId { get; set; }
        public string SecondName { get; set; }
        public string SurName { get; set; }
        public int TypeId { get; set; }
       
        /// <summary>
        /// The address is kept as JSON text in partner.FullAddress. Missing or malformed JSON gives
        /// the partner with an empty address; a null partner reaches the last catch and gives null.
        /// </summary>
        public static PartnerDto GetFromModel(Partner partner)
        {
            try
            {
                OrganizationAddressDto address = JsonConvert.DeserializeObject<OrganizationAddressDto>(partner.FullAddress);

                return new PartnerDto()
                {
                    PartnerId = partner.PartnerId,
                    EdoId = partner.EdoId,
                    Address = address,
                    Name = partner.Name,
                    Inn = partner.Inn,
                    Kpp = partner.Kpp,
                    Email = partner.Email,
                    Phone = partner.Phone,
                    SurName = partner.SurName,
                    SecondName = partner.SecondName,
                    TypeId = partner.TypeId
                };
            }            
            catch (Exception ex) when (ex is JsonException || ex is ArgumentNullException)
            {
                // Missing text, malformed JSON and JSON that does not fit OrganizationAddressDto
                // land here. The partner is kept with empty address parts and the region with Id
                // 77, or no region if GetRegions has none with that Id.
                OrganizationAddressDto address = new OrganizationAddressDto()
                {
                    Street = "",
                    Town = "",
                    District = "",
                    Index = "",
                    Building = "",
                    House = "",
                    OrganizationRegion = PartnersService.GetRegions().Where(r => r.Id == 77).FirstOrDefault(),
                    Appartment = "",
                    Settlement = ""
                };

                // Keep the copied fields in step with the first return; MainInfo, LegalAddress and
                // PartnerTypeId are set by neither branch.
                return new PartnerDto()
                {
                    PartnerId = partner.PartnerId,
                    EdoId = partner.EdoId,
                    Name = partner.Name,
                    Inn = partner.Inn,
                    Kpp = partner.Kpp,
                    Email = partner.Email,
                    Phone = partner.Phone,
                    SurName = partner.SurName,
                    SecondName = partner.SecondName,
                    TypeId = partner.TypeId,
                    Address = address
                };
            }
            catch (Exception ex)
            {                
                return null;
            }
        }
    }
}
