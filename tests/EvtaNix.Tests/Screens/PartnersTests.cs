/*
 * Walks one partner through the partners window's add, update and remove steps against
 * PartnersService. After each step it checks what GetPartnersDto and GetPartnerByInn return.
 */
using System;
using System.Linq;
using BraroLin.DraleRa.EvtaNix.DataBase.Model.Dto;
using BraroLin.DraleRa.EvtaNix.DataBase.Model.Entities;
using BraroLin.DraleRa.EvtaNix.DataBase.Services;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Xunit;

namespace EvtaNix.Tests
{
    /// <summary>
    /// The partners window (PartnersWindow's Add, Update and Remove buttons on PartnersModel).
    /// </summary>
    [Trait("Needs", "Sqlite")]
    public class PartnersTests
    {
        [Fact]
        public void PartnerIsAddedUpdatedAndRemoved()
        {
            Db.Start();
            var region = PartnersService.GetRegions().First();
            // Ten digits taken from a fresh GTIN, so the INN is unique for the run and the partner
            // can be found among rows other tests left.
            var inn = ScreenData.NewGtin().Substring(4);
            var newPartner = new PartnerDto
            {
                Name = "ООО \"Ромашка\"", Inn = inn, Kpp = "770101001", Phone = "+7 900", Email = "a@b.ru", EdoId = "2BM-" + inn,
                Address = new OrganizationAddressDto { Index = "101000", Town = "Москва", Street = "Тверская", House = "1", OrganizationRegion = region }
            };

            // Add: the partner built as PartnersWindow.Add_Click builds it
            Assert.True(PartnersService.SavePartner(new Partner
            {
                PartnerId = Guid.NewGuid().ToString(), Inn = newPartner.Inn, Kpp = newPartner.Kpp, Name = newPartner.Name, Phone = newPartner.Phone,
                Email = newPartner.Email, EdoId = newPartner.EdoId, TypeId = 0,
                FullAddress = JsonConvert.SerializeObject(newPartner.Address, new JsonSerializerSettings { ContractResolver = new CamelCasePropertyNamesContractResolver() }),
                Address = newPartner.Address.FullAddress
            }, out var error), error);

            // The ?. tolerates null entries in the returned list, and Single also fails if the INN
            // was stored twice.
            var added = Assert.Single(PartnersService.GetPartnersDto(out error), p => p?.Inn == inn);
            Assert.Equal(("Москва", region.Id, "2BM-" + inn), (added.Address.Town, added.Address.OrganizationRegion.Id, added.EdoId));

            // Update: the row edited in the grid
            added.Name = "ООО \"Лютик\"";
            added.Address.Street = "Арбат";
            Assert.True(PartnersService.UpdatePartner(added, out error), error);

            var updated = PartnersService.GetPartnerByInn(inn, out error);
            Assert.Equal("ООО \"Лютик\"", updated.Name);
            // The flat address string joins index, region name, town, street and house with
            // commas. Parts the DTO leaves unset show up as blanks, which gives the doubled
            // spaces.
            Assert.Equal($"101000, {region.Name},  , Москва, Арбат,  1,  ", updated.Address);
            Assert.Equal("Арбат", Assert.Single(PartnersService.GetPartnersDto(out error), p => p?.Inn == inn).Address.Street);

            // Remove: the selected row; a second remove finds nothing
            Assert.True(PartnersService.RemovePartner(added, out error), error);
            // After removal the lookup by INN returns null rather than failing.
            Assert.Null(PartnersService.GetPartnerByInn(inn, out error));
            Assert.False(PartnersService.RemovePartner(added, out error));
            Assert.Equal("Failure", error);
        }
    }
}
