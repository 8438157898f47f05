/*
 * Checks the ISMP side of IsmpProcessor against the shared server: product card lists per
 * category, documents put and found by number with a check against issued codes, remains
 * introduced into circulation, participant lookup by category id, balances, and KMT product
 * attributes. Codes come from SUZ orders through the fixture, so document checks can tell issued
 * codes from codes never issued.
 */
using System.Linq;
using BraroLin.DraleRa.CrptConnector.CommonModel;
using BraroLin.DraleRa.CrptConnector.Ismp.ApiObjects;
using BraroLin.DraleRa.CrptConnector.Ismp.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;
using static EvtaNix.Tests.Connector.CrptServerFixture;

namespace EvtaNix.Tests.Connector
{
    public class TrueApiTests : IClassFixture<CrptServerFixture>
    {
        private readonly CrptServerFixture _f;

        public TrueApiTests(CrptServerFixture fixture) => _f = fixture;

        [Fact]
        public void ProductLists_ComeFromTheCards()
        {
            var ismp = _f.Ismp();

            // True API: published and draft cards only; the search lists the whole group.
            var published = ismp.GetTrueCrptNomenclatures(CrptProductCategory.Shoes).Cast<CrptNomenclatureShoes>().ToList();
            // The search list includes the archived card that the True API list leaves out.
            var all = ismp.GetCrptNomenclatures(CrptProductCategory.Shoes).ToList();

            // Only the two published shoe cards come back, in this order.
            Assert.Equal(new[] { ShoesGtin, ShoesGtin2 }, published.Select(p => p.Gtin));
            Assert.Equal(("Кроссовки мужские «Бег» р.42", "42"), (published[0].Name, published[0].ProductSize));
            Assert.Equal(new[] { "published", "published", "archived" }, all.Select(p => p.GoodStatus));
            // The milk list's items are milk nomenclature objects, so the fat value can be read
            // after the cast.
            var milk = (CrptNomenclatureMilk)ismp.GetTrueCrptNomenclatures(CrptProductCategory.Milk).First();
            Assert.Equal((MilkGtin, "3.2"), (milk.Gtin, milk.Fat));
        }

        [Fact]
        public void BeerCard_KeepsItsConsumerPackageVolume()
        {
            // Single asserts that exactly one beer card comes back.
            var beer = (CrptNomenclatureBeer)_f.Ismp().GetTrueCrptNomenclatures(CrptProductCategory.Beer).Single();

            Assert.Equal("0.5", beer.ConsumerPackageVolume);
        }

        [Fact]
        public void PutDocument_IsFoundByNumber_CheckedAgainstIssuedCodes()
        {
            var ismp = _f.Ismp();
            // Put serializes a put document for the given codes, sends it as LP_INTRODUCE_GOODS
            // under product group 1, and returns the response body, which Find then uses as the
            // document number.
            string Put(params string[] kis) => ismp.PutDocument(JsonConvert.SerializeObject(new PutToRecilculationDocument
            {
                ParticipantInn = Inn,
                ProductionDate = "2024-03-15",
                Products = kis.Select(k => new PutToRecilculationProductItem { UitCode = k, TnvedCode = "6403990000" }).ToArray(),
            }, AppJson), 1, "LP_INTRODUCE_GOODS").Body;
            // Find fetches the document by number and expects exactly one result in the response.
            DocumentResult Find(string number) =>
                JsonConvert.DeserializeObject<PutRecilculationResponse>(ismp.GetDocument(1, number).Body).Result.Single();

            // The good document uses issued codes cut to their 01+21 part; the bad one uses a
            // serial that was never issued.
            var good = Put(_f.NewCodes(2).Select(Ki).ToArray());
            var bad = Put("01" + ShoesGtin + "21NeverIssued0");

            // The status depends only on whether the codes were issued: CHECKED_OK for issued
            // codes, CHECKED_NOT_OK otherwise.
            Assert.Equal((good, "CHECKED_OK"), (Find(good).Number, Find(good).Status));
            Assert.Equal((bad, "CHECKED_NOT_OK"), (Find(bad).Number, Find(bad).Status));
        }

        [Fact]
        public void RemainsIntoCirculation_SendsAnOstDocumentOfTheTokensInn()
        {
            var ismp = _f.Ismp();
            var codes = _f.NewCodes(2).ToList();
            // An empty number lists all documents; their numbers are recorded beforehand so that
            // the new document can be picked out.
            var before = JObject.Parse(ismp.GetDocument(1, "").Body)["results"].Select(d => (string)d["number"]).ToList();

            ismp.PutRemainsIntoCirculation(codes, CrptProductCategory.Shoes);

            // The new document is the only one whose number was not in the earlier list.
            var added = JObject.Parse(ismp.GetDocument(1, "").Body)["results"].Single(d => !before.Contains((string)d["number"]));
            // The sender INN is not passed to the call; it is expected to match the fixture's Inn.
            Assert.Equal(("LP_INTRODUCE_OST", "CHECKED_OK", Inn), ((string)added["type"], (string)added["status"], (string)added["senderInn"]));
        }

        [Fact]
        public void ParticipantAndBalance()
        {
            var ismp = _f.Ismp();

            // Category id 4 is the one used here for the participant lookup by INN.
            var participant = JObject.Parse(ismp.GetParticipant(4, Inn).Body);

            Assert.Equal("ООО «Молочный двор»", (string)participant["name"]);
            Assert.Equal(15000, ismp.GetBalance(1));   // 1 500 000 kopecks
            // Product group 2 has its own balance, checked separately.
            Assert.Equal(735, ismp.GetBalance(2));
        }

        [Theory]
        [InlineData(7)]
        [InlineData(8)]
        [InlineData(9)]
        [InlineData(10)]
        public void Participant_IsFoundForTheOtherCategoryIds(int productCategoryId)
        {
            // Category ids 7 to 10 must also find the same participant.
            var participant = JObject.Parse(_f.Ismp().GetParticipant(productCategoryId, Inn).Body);

            Assert.Equal("ООО «Молочный двор»", (string)participant["name"]);
        }

        [Fact]
        public void Kmt_ReturnsTheProductAttributes()
        {
            // ok reports whether the KMT request succeeded, and the body holds the raw JSON.
            var body = _f.Ismp().GetProductFromKmt(MilkGtin, out bool ok);

            Assert.True(ok);
            var product = JsonConvert.DeserializeObject<ProductKmtResponse>(body).Result.Single();
            Assert.Equal("Молоко питьевое пастеризованное 3,2% 930 мл", product.Name);
            Assert.Equal(MilkGtin, product.IdentifiedBy.Single().Value);
            // Attributes are picked by their id string, and exactly one must match.
            Assert.Equal("58", product.GoodAttrs.Single(a => a.Id == "34").Value);
        }
    }
}
