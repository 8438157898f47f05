/*
 * Exercises PartnersService for partners, their structured addresses, regions and activity places
 * in the shared test database. A partner is saved from an entity and updated from a DTO that
 * carries an address. It is then read back both as an entity with a flattened address and as a
 * DTO, and finally removed. Batch saves, table clearing and place storage each get their own test.
 */
using System.Collections.Generic;
using System.Linq;
using BraroLin.DraleRa.EvtaNix.DataBase.Model.Dto;
using BraroLin.DraleRa.EvtaNix.DataBase.Model.Entities;
using BraroLin.DraleRa.EvtaNix.DataBase.Services;
using Xunit;

namespace EvtaNix.Tests
{
    /// <summary>Partners, activity places and regions (PartnersService).</summary>
    [Trait("Needs", "Sqlite")]
    public class PartnersServiceTests
    {
        public PartnersServiceTests() => Db.Start();

        /// <summary>
        /// Inn is a fresh 14-character GTIN without its first four characters, so each partner gets
        /// a 10-digit INN that no other test uses.
        /// </summary>
        private static Partner NewPartner(string name) =>
            new Partner { PartnerId = Db.NewId(), Inn = Db.NewGtin().Substring(4), Name = name, FullAddress = "" };

        [Fact]
        public void Partner_IsSavedFoundUpdatedWithItsAddressAndRemoved()
        {
            var partner = NewPartner("ООО Ромашка");
            Assert.True(PartnersService.SavePartner(partner, out string error), error);
            Assert.Equal("ООО Ромашка", PartnersService.GetPartnerByInn(partner.Inn, out error).Name);

            // Region 77 is looked up from the region table so that the DTO carries a stored
            // region.
            var moscow = PartnersService.GetRegions().Single(r => r.Id == 77);
            var dto = new PartnerDto
            {
                PartnerId = partner.PartnerId, Inn = partner.Inn, Kpp = "770101001", Name = "ООО Ромашка-2", EdoId = "2BM-1",
                Address = new OrganizationAddressDto { Index = "101000", OrganizationRegion = moscow, District = "", Town = "Москва", Street = "Тверская", House = "1", Appartment = "2" }
            };
            Assert.True(PartnersService.UpdatePartner(dto, out error), error);

            var stored = PartnersService.GetPartners(out error).Single(p => p.PartnerId == partner.PartnerId);
            // The entity keeps the address as one string of index, region name, district, town,
            // street, house and apartment, with exactly the spacing shown.
            Assert.Equal(("ООО Ромашка-2", "770101001", "2BM-1", "101000, г Москва,  , Москва, Тверская,  1,  2"), (stored.Name, stored.Kpp, stored.EdoId, stored.Address));
            var read = PartnersService.GetPartnersDto(out error).Single(p => p.PartnerId == partner.PartnerId);
            // The DTO reads the address back split into its parts, with the region resolved to its
            // name.
            Assert.Equal(("Тверская", "г Москва"), (read.Address.Street, read.Address.OrganizationRegion.Name));

            Assert.True(PartnersService.RemovePartner(dto, out error), error);
            Assert.Null(PartnersService.GetPartnerByInn(partner.Inn, out error));
            // A second removal fails and reports "Failure"; updating the removed partner fails
            // too.
            Assert.False(PartnersService.RemovePartner(dto, out error));
            Assert.Equal("Failure", error);
            Assert.False(PartnersService.UpdatePartner(dto, out error));
        }

        [Fact]
        public void SavePartners_SavesEachPartnerDespiteADuplicate_AndClearPartnersEmptiesTheTable()
        {
            var first = NewPartner("ИП Иванов");
            var list = new List<Partner> { first, NewPartner("ООО Лютик"), new Partner { PartnerId = first.PartnerId, Name = "Дубль" } };

            // The third entry reuses the first PartnerId, so the batch reports failure with an
            // error other than "Success". The two distinct partners are still stored.
            Assert.False(PartnersService.SavePartners(list, false, out string error));
            Assert.NotEqual("Success", error);
            Assert.Equal(new[] { "ИП Иванов", "ООО Лютик" }, PartnersService.GetPartners(out error)
                .Where(p => p.PartnerId == list[0].PartnerId || p.PartnerId == list[1].PartnerId).Select(p => p.Name).OrderBy(n => n));

            // ClearPartners empties the whole table, not just this test's rows, so GetPartners
            // returns nothing afterwards.
            Assert.True(PartnersService.ClearPartners(out error), error);
            Assert.Empty(PartnersService.GetPartners(out error));
        }

        [Fact]
        public void ActivityPlace_IsSavedListedAndRemoved()
        {
            var place = new ActivityPlace { FiasId = Db.NewId(), Name = "Склад", Address = "г Москва, ул Тверская, 1", Kpp = "770101001" };

            Assert.True(PartnersService.SavePlace(place, out string error), error);
            Assert.Equal("Склад", PartnersService.GetActivityPlaces(out error).Single(p => p.FiasId == place.FiasId).Name);
            // Removal needs only the FiasId of the place.
            Assert.True(PartnersService.RemovePlace(new ActivityPlace { FiasId = place.FiasId }, out error), error);
            Assert.DoesNotContain(PartnersService.GetActivityPlaces(out error), p => p.FiasId == place.FiasId);
        }
    }
}
