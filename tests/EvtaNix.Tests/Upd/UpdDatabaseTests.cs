/*
 * Checks the database calls behind the UPD screen, using the same calls its view model makes. The
 * partner test saves three partners with a valid address, a non-address JSON and no address, and
 * reads them back as PartnerDto. The send test stores two printed codes, finds them through the
 * available-codes filter, and marks them sent with the id from an EDO reply. It then records the
 * UPD document and checks that the filter no longer offers the codes. Values derived from the
 * clock keep each run's rows apart in the shared database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BraroLin.DraleRa.CrptConnector;
using BraroLin.DraleRa.EvtaNix.DataBase;
using BraroLin.DraleRa.EvtaNix.DataBase.Model.Dto;
using BraroLin.DraleRa.EvtaNix.DataBase.Model.Entities;
using BraroLin.DraleRa.EvtaNix.DataBase.Model.Filters;
using BraroLin.DraleRa.EvtaNix.DataBase.Services;
using BraroLin.DraleRa.EvtaNix.Model;
using BraroLin.DraleRa.EvtaNix.ViewModel;
using Newtonsoft.Json;
using Xunit;

namespace EvtaNix.Tests
{
    /// <summary>
    /// Вызовы базы экрана УПД (CreateUpdViewModel): список контрагентов (LoadPartners), доступные
    /// коды (LoadCodes) и записи после отправки (OnSendXmlDocument).
    /// </summary>
    [Trait("Needs", "Sqlite")]
    public class UpdDatabaseTests
    {
        public UpdDatabaseTests()
        {
            // xUnit builds a new instance per test, so Db.Start runs before every test of the
            // class.
            Db.Start();
        }

        [Fact]
        public void Partners_ListedWithAddress_OrFallbackAddressWhenItIsMalformedOrMissing()
        {
            // The tail of the tick count gives a per-run INN prefix, and the suffixes 1, 2 and 3
            // tell the three partners apart in the list.
            string inn = DateTime.Now.Ticks.ToString().Substring(8);
            Region region = PartnersService.GetRegions().First(r => r.Id == 50);
            // Адрес контрагента хранится JSON-ом в FullAddress, его пишет UpdatePartner
            string id = Guid.NewGuid().ToString();
            // SavePartner creates the row; UpdatePartner then writes the DTO's fields, including
            // the address as JSON in FullAddress.
            Assert.True(PartnersService.SavePartner(new Partner { PartnerId = id, Inn = inn + "1", TypeId = 0 }, out string error), error);
            var dto = new PartnerDto { PartnerId = id, Inn = inn + "1", Kpp = "500101001", Name = "ООО Покупатель", EdoId = "2LT-1",
                Address = new OrganizationAddressDto { Index = "140000", OrganizationRegion = region, Town = "Люберцы", Street = "Мира", House = "2" } };
            Assert.True(PartnersService.UpdatePartner(dto, out error), error);
            // "[]" is valid JSON but an array, not an address object, which sends this partner
            // down the fallback address path.
            PartnersService.SavePartner(new Partner { PartnerId = Guid.NewGuid().ToString(), Inn = inn + "2", Name = "ИП Петров", FullAddress = "[]", TypeId = 1 }, out _);
            // Neither FullAddress nor TypeId is set, so this row is read back with no address at
            // all.
            PartnersService.SavePartner(new Partner { PartnerId = Guid.NewGuid().ToString(), Inn = inn + "3", Name = "Без адреса" }, out _);

            // Как LoadPartners: каждый список из своего GetPartners
            List<PartnerDto> buyers = PartnersService.GetPartners(out error).Select(PartnerDto.GetFromModel).ToList();
            // On success GetPartners reports "Success" through its error parameter.
            Assert.Equal("Success", error);

            // The null-conditional skips any null entries of the converted list.
            PartnerDto withAddress = buyers.Single(p => p?.Inn == inn + "1");
            Assert.Equal("2LT-1", withAddress.EdoId);
            Assert.Equal("Мира", withAddress.Address.Street);
            Assert.Equal(50, withAddress.Address.OrganizationRegion.Id);
            // JSON, не подходящий к адресу: пустой адрес с регионом 77
            PartnerDto fallback = buyers.Single(p => p?.Inn == inn + "2");
            Assert.Equal(1, fallback.TypeId);
            Assert.Equal(77, fallback.Address.OrganizationRegion.Id);
            // The fallback address has empty strings, not nulls, in its parts.
            Assert.Equal("", fallback.Address.Street);
            // Без адреса (FullAddress NULL) контрагент тоже получает пустой адрес с регионом 77
            Assert.Equal(77, buyers.Single(p => p?.Inn == inn + "3").Address.OrganizationRegion.Id);
        }

        [Fact]
        public void AfterSend_CodesCarryUpdIdAndStatus_UpdDocumentRecorded()
        {
            // The GTIN is "0" plus a tick tail, so the codes of this run are the only ones the
            // GTIN filter and the final query can match.
            string gtin = "0" + DateTime.Now.Ticks.ToString().Substring(5);
            var codes = Enumerable.Range(1, 2).Select(i => new Code { MarkingCodeId = Guid.NewGuid().ToString(), MarkingCode = "01" + gtin + "21upd" + i,
                Gtin = gtin, StatusId = 5, TypeId = 0, PrintedTimestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm ") }).ToList();
            // Both codes are saved with status 5 and type 0 and stamped as printed now, which is
            // what the filter below selects.
            Assert.True(OrdersService.SaveMarkingCodes(codes, out string error), error);

            // Фильтр доступных кодов, как его ставит конструктор (категория 4)
            var filter = new MarkingCodeFilter { TypeId = 0, StatusId = 5, Gtin = gtin, CheckDate = true, BeginPrintedDate = DateTime.Now, EndPrintedDate = DateTime.Now, ShiftNumber = "" };
            // With CheckDate, the printed date must fall within the begin and end dates, both now;
            // ShiftNumber "" is passed as the constructor sets it.
            List<Code> aviable = OrdersService.GetMarkingCodesByFilter(filter, out error);
            // Both sides are sorted because the filter's result order is not asserted.
            Assert.Equal(codes.Select(c => c.MarkingCode).OrderBy(c => c), aviable.Select(c => c.MarkingCode).OrderBy(c => c));

            // Ответ ЭДО на загрузку документа (SendUpdResponse) и вызовы после него
            string updId = Guid.NewGuid().ToString();
            // The reply body has the shape the EDO upload returns, and its id becomes both the
            // codes' UpdId and the document id.
            var response = new NetworkingResponse { Body = "{\"id\":\"" + updId + "\"}" };
            foreach (Code code in aviable)
            {
                // Status UpdCheckSuccess is stored with the name "код отправлен контрагенту", as
                // checked below.
                code.StatusId = (int)MarkCodeStatusEnum.UpdCheckSuccess;
                code.UpdId = JsonConvert.DeserializeObject<UpdResponse>(response.Body).Id;
                Assert.True(OrdersService.UpdateMarkingCode(code, out error), error);
            }
            // DocumentStatus 1 and type UPD are stored with the names "ОТПРАВЛЕН" and "УПД".
            Assert.True(DocumentsService.CreateDocument(new DocumentDto { DocumentId = JsonConvert.DeserializeObject<UpdResponse>(response.Body).Id, DocumentStatus = 1,
                CreatedTimestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm "), DocumentTypeId = (int)DocumentTypeEnum.UPD, CategoryId = 4 }, out error), error);

            using (var db = new CsmDatabaseContext())
            {
                // All codes of the run's GTIN must be the two saved here, each carrying the new
                // UPD id.
                List<Code> stored = db.Codes.Where(c => c.Gtin == gtin).ToList();
                Assert.Equal(2, stored.Count);
                Assert.All(stored, c => Assert.Equal(updId, c.UpdId));
                Assert.All(stored, c => Assert.Equal("код отправлен контрагенту", c.StatusName));
                Document document = db.Documents.Single(d => d.DocumentId == updId);
                Assert.Equal("УПД", document.DocumentTypeName);
                Assert.Equal("ОТПРАВЛЕН", document.StatusName);
                Assert.Equal(4, document.CategoryId);
            }
            // Отправленные коды больше не предлагаются
            Assert.Empty(OrdersService.GetMarkingCodesByFilter(filter, out _));
        }
    }
}
