/*
 * Covers what the UPD screen builds before sending. It checks position amounts, the signer read
 * from a certificate subject, the street parsers, and the Windows-1251 templates shipped next to
 * the program's assembly. FillUpd rebuilds the whole document: it reads updtemplate.xml, fills
 * parties, dates and ids, inserts each position from FillPosition, which repeats kizTemplate.xml
 * once per marking code, then fills totals, signer and both addresses. Its last step removes empty
 * address attributes. The Template and FilledUpd tests parse its output with XDocument to prove
 * the result is well-formed and carries the expected values.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using BraroLin.DraleRa.EvtaNix.DataBase.Model.Dto;
using BraroLin.DraleRa.EvtaNix.DataBase.Model.Entities;
using BraroLin.DraleRa.EvtaNix.Model;
using BraroLin.DraleRa.EvtaNix.Util;
using Xunit;

namespace EvtaNix.Tests
{
    /// <summary>
    /// Позиции, подписант и шаблоны УПД (CreateUpdViewModel). Шаблоны заполняются теми же Replace,
    /// что в OnSendXmlDocument, GetXmlUpdPosition и GetPartnerInfoXML: ниже WPF они недоступны.
    /// </summary>
    public class UpdDocumentTests
    {
        // Та же папка, что CommonModel.LocalPaths.EdoTemplatesDirectory: рядом со сборкой программы
        private static readonly string TemplatesDirectory =
            Path.Combine(Path.GetDirectoryName(typeof(CommonModel).Assembly.Location), "EdoTemplates");

        /// <summary>
        /// The subject is comma-separated NAME=VALUE pairs; values containing commas or quotes are
        /// wrapped in quotes, with inner quotes doubled.
        /// </summary>
        private const string Subject = "CN=\"ООО \"\"Ромашка\"\"\", SN=Иванов, G=Иван Иванович, T=Генеральный директор, " +
            "O=\"ООО \"\"Ромашка\"\"\", L=Москва, S=77 г. Москва, C=RU, ОГРН=1027700000000, ИНН ЮЛ=7701234567";

        [Theory]
        [InlineData(100.25, 3.0, 3, 300.75, 60.15, 360.9)]
        [InlineData(1.25, 3.0, 3, 3.75, 0.75, 4.5)]
        [InlineData(99.99, 1.0, 1, 99.99, 10.0, 109.99)]
        [InlineData(50.0, 2.5, 0, 125.0, 0.0, 125.0)]
        public void UpdPosition_AmountTaxAndFullAmount(double price, double quantity, int taxIndex, double amount, double tax, double full)
        {
            // Each row also gives the expected totals: 100.25 × 3 = 300.75, plus 60.15 tax at
            // index 3 (20 %), gives 360.9. At index 1, 99.99 carries 10.0 tax, so 9.999 is rounded
            // to cents. Index 0 carries no tax.
            var position = new UpdPositionDto { UnitPrice = price, Quantity = quantity, Tax = UpdParameterDto.GetTaxes()[taxIndex] };

            // The third argument compares to 6 decimal places, which absorbs binary floating-point
            // error.
            Assert.Equal(amount, position.Amount, 6);
            Assert.Equal(tax, position.TaxAmount, 6);
            Assert.Equal(full, position.FullAmount, 6);
        }

        [Theory]
        // Как в конструкторе: к FullName сертификата добавляется запятая
        [InlineData(Subject + ",", "ООО \"Ромашка\"")]
        // Последнее поле (ИНН ЮЛ) без запятой после него
        [InlineData(Subject, "ООО \"Ромашка\"")]
        // Значение O без кавычек, за ним поле в кавычках
        [InlineData("CN=Иванов Иван Иванович, SN=Иванов, G=Иван Иванович, T=Генеральный директор, O=ИП Иванов Иван Иванович, " +
            "STREET=\"ул. Ленина, д. 1\", C=RU, ИНН ЮЛ=7701234567,", "ИП Иванов Иван Иванович")]
        public void Signer_ReadFromCertificateSubject(string subject, string organisation)
        {
            // SignerDto splits the subject: SN gives the surname, G the first name and patronymic,
            // T the position, O the organisation with its doubled quotes undone, and ИНН ЮЛ the
            // INN.
            var signer = new SignerDto(subject);

            Assert.Equal("Иванов", signer.SurName);
            Assert.Equal("Иван", signer.Name);
            Assert.Equal("Иванович", signer.MiddleName);
            Assert.Equal("Генеральный директор", signer.Position);
            Assert.Equal(organisation, signer.Organisation);
            Assert.Equal("7701234567", signer.Inn);
        }

        [Theory]
        [InlineData("CN=Иванов, STREET=ул. Ленина д. 1, O=\"ООО \"\"Ромашка\"\"\", C=RU", "ул. Ленина д. 1")]
        [InlineData("CN=\"ООО \"\"Ромашка\"\"\", C=RU", "")]
        public void Street_ReadFromCertificateSubject(string subject, string street)
        {
            // CertificateDecoder takes the bare field name and Utils the name with its leading
            // space and equals sign; both return "" when the field is absent.
            Assert.Equal(street, CertificateDecoder.GetSubjectFieldValueByName(subject, "STREET"));
            Assert.Equal(street, Utils.GetSubjectFieldValueByName(subject, " STREET="));
        }

        [Theory]
        [InlineData("updtemplate.xml", "$BuyerId $SellerId $OrderNumber $DocDateDot $DocDate $DocGuid $SellerInn $BuyerInn $SellerKpp $BuyerKpp " +
            "$SellerName $BuyerName $ScopeId $SignerStatusId $SellerInfo $BuyerInfo $Positions $FullUpdAmount $FullUpdFullAmount $FullTaxAmount " +
            "$SignerPosition $SignerInn $SignerSurName $SignerName $SignerMiddleName $SignerOrganisationName $Reason")]
        [InlineData("positionKizTemplate.xml", "$Position $Name $UomId $Quantity $UnitPrice $FullAmount $TaxRate $TaxAmount $Amount $UomName $KizInfo")]
        [InlineData("positionKizTemplateVolume.xml", "$Position $Name $UomId $Quantity $UnitPrice $FullAmount $TaxRate $TaxAmount $Amount $UomName $KizInfo")]
        [InlineData("kizTemplate.xml", "$Kiz")]
        public void Template_ShippedInWindows1251_HoldsEachPlaceholder_WellFormedWhenFilled(string file, string placeholders)
        {
            string path = Path.Combine(TemplatesDirectory, file);
            Assert.True(File.Exists(path), path);
            // Reading Windows-1251 depends on the code-pages provider registered at module start.
            string text = File.ReadAllText(path, Encoding.GetEncoding("Windows-1251"));

            Assert.All(placeholders.Split(' '), p => Assert.Contains(p, text));
            if (file == "updtemplate.xml")
            {
                // Адрес продавца и покупателя
                Assert.All(new[] { "$Seller", "$Buyer" }.SelectMany(party => new[] { "Index", "RegionId", "District", "Town", "Street", "Settlement", "House", "Building", "Appartment" }
                    .Select(part => party + part)), p => Assert.Contains(p, text));
                // The declaration names windows-1251, so the filled file must be written in that
                // encoding for its Cyrillic to read back correctly.
                Assert.StartsWith("<?xml version=\"1.0\" encoding=\"windows-1251\"?>", text);
                Assert.Contains("<Файл ", text);
            }

            // The main template goes through the full FillUpd. The KIZ template gets one escaped
            // code. Position templates are filled with the first position and real KIZ entries.
            string filled = file == "updtemplate.xml" ? FillUpd(false, out _, out _)
                : file == "kizTemplate.xml" ? text.Replace("$Kiz", Utils.EncodingXMLString("0104600000000001215abc<&>"))
                : FillPosition(text, Read("kizTemplate.xml"), Positions()[0], "шт");
            // No "$" left means every placeholder was replaced; the inserted values contain no "$"
            // themselves.
            Assert.DoesNotContain("$", filled);
            // Parsing throws if any filled value broke the markup; the "<&>" code and the "&" in
            // the seller's name pass only because EncodingXMLString escapes them.
            XDocument.Parse(filled);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void FilledUpd_CarriesPartiesPositionsTotalsAndSigner(bool isVolumeReport)
        {
            XElement file = XDocument.Parse(FillUpd(isVolumeReport, out string fileName, out List<UpdPositionDto> positions)).Root;
            XElement document = file.Element("Документ");
            XElement invoice = document.Element("СвСчФакт");

            // Имя файла, под которым код пишет документ, совпадает с его ИдФайл (первый атрибут)
            Assert.Equal(fileName, file.FirstAttribute.Value + ".xml");
            // $DocDateDot is filled with the dd.MM.yyyy form, separate from the yyyyMMdd $DocDate.
            Assert.Equal("05.03.2024", invoice.Attribute("ДатаСчФ").Value);
            // The escaped name reads back unescaped, quotes and "&" included.
            Assert.Equal("ООО \"Ромашка\" & К", invoice.Element("СвПрод").Element("ИдСв").Element("СвЮЛУч").Attribute("НаимОрг").Value);
            XElement sellerAddress = invoice.Element("СвПрод").Element("Адрес").Element("АдрРФ");
            // The region id is padded to two digits: 77 stays "77", and a region 5 would become
            // "05".
            Assert.Equal("77", sellerAddress.Attribute("КодРегион").Value);
            // Пустые Корпус и Кварт вычищены
            Assert.Null(sellerAddress.Attribute("Корпус"));
            Assert.Null(sellerAddress.Attribute("Кварт"));
            // Buyer TypeId 1 takes the individual-entrepreneur branch, so its INN lands in ИННФЛ
            // under СвИП.
            Assert.Equal("500100732259", invoice.Element("СвПокуп").Element("ИдСв").Element("СвИП").Attribute("ИННФЛ").Value);

            XElement table = document.Element("ТаблСчФакт");
            List<XElement> rows = table.Elements("СведТов").ToList();
            Assert.Equal(new[] { "1", "2" }, rows.Select(r => r.Attribute("НомСтр").Value));
            // KIZ values come out in position order and then code order, with "<&>" decoded back.
            Assert.Equal(positions.SelectMany(p => p.MarkingCodesArray).Select(c => c.MarkingCode),
                rows.SelectMany(r => r.Descendants("КИЗ")).Select(k => k.Value));
            XElement total = table.Element("ВсегоОпл");
            // The expected sums are 300.75 + 99.99 = 400.74 without tax and 60.15 + 10.0 = 70.15
            // tax, parsed with a dot decimal separator.
            Assert.Equal(positions.Sum(p => p.Amount), double.Parse(total.Attribute("СтТовБезНДСВсего").Value, CultureInfo.InvariantCulture), 6);
            Assert.Equal(positions.Sum(p => p.TaxAmount), double.Parse(total.Element("СумНалВсего").Element("СумНал").Value, CultureInfo.InvariantCulture), 6);

            XElement signer = document.Element("Подписант");
            Assert.Equal("1", signer.Attribute("Статус").Value);
            Assert.Equal("7701234567", signer.Element("ЮЛ").Attribute("ИННЮЛ").Value);
            Assert.Equal("Иванович", signer.Element("ЮЛ").Element("ФИО").Attribute("Отчество").Value);
        }

        private static string Read(string file) =>
            File.ReadAllText(Path.Combine(TemplatesDirectory, file), Encoding.GetEncoding("Windows-1251"));

        /// <summary>
        /// Formats with the current culture, then swaps a decimal comma for a dot, so 300.75 is
        /// written "300.75" even under a comma culture.
        /// </summary>
        private static string N(double value) => value.ToString().Replace(",", ".");

        /// <summary>
        /// Position 1 is 3 × 100.25 at 20 % (300.75, tax 60.15) with two codes, the first holding
        /// "&lt;&amp;&gt;" to exercise escaping. Position 2 is 1 × 99.99 (tax 10.0) with one code.
        /// </summary>
        private static List<UpdPositionDto> Positions()
        {
            var taxes = UpdParameterDto.GetTaxes();
            var uom = UpdParameterDto.GetUomTypes()[0];
            return new List<UpdPositionDto>
            {
                new UpdPositionDto { Position = 1, Name = "Молоко \"Луг\" 04600000000001", Quantity = 3, UnitPrice = 100.25, Tax = taxes[3], Uom = uom,
                    MarkingCodesArray = new List<Code> { new Code { MarkingCode = "0104600000000001215abc<&>" }, new Code { MarkingCode = "0104600000000001215abd" } } },
                new UpdPositionDto { Position = 2, Name = "Кефир 04600000000002", Quantity = 1, UnitPrice = 99.99, Tax = taxes[1], Uom = uom,
                    MarkingCodesArray = new List<Code> { new Code { MarkingCode = "0104600000000002215xyz" } } },
            };
        }

        // CreateUpdViewModel.GetXmlUpdPosition
        private static string FillPosition(string xml, string xmlKiz, UpdPositionDto p, string uomName)
        {
            // $FullAmount and $TaxAmount are replaced before $Amount, and the name goes through
            // EncodingXMLString because it holds quotes.
            xml = xml.Replace("$Position", p.Position.ToString()).Replace("$Name", Utils.EncodingXMLString(p.Name)).Replace("$UomId", p.Uom.Id.ToString())
                .Replace("$Quantity", N(p.Quantity)).Replace("$UnitPrice", N(p.UnitPrice)).Replace("$FullAmount", N(p.FullAmount))
                .Replace("$TaxRate", p.Tax.Name).Replace("$TaxAmount", N(p.TaxAmount)).Replace("$Amount", N(p.Amount)).Replace("$UomName", uomName);
            // One filled copy of the KIZ template is concatenated per code; a position with no
            // codes leaves $KizInfo empty.
            string kizInfo = "";
            foreach (Code code in p.MarkingCodesArray)
            {
                kizInfo += xmlKiz.Replace("$Kiz", Utils.EncodingXMLString(code.MarkingCode));
            }
            return xml.Replace("$KizInfo", kizInfo);
        }

        // CreateUpdViewModel.GetPartnerInfoXML
        private static string PartnerInfo(PartnerDto partner) => partner.TypeId == 0
            ? string.Format(@"<СвЮЛУч НаимОрг=""{0}"" ИННЮЛ=""{1}"" КПП=""{2}"" />", Utils.EncodingXMLString(partner.Name), partner.Inn, partner.Kpp)
            : string.Format("<СвИП ИННФЛ=\"{0}\" СвГосРегИП=\"{1}\"> \r\n <ФИО Фамилия=\"{2}\" Имя=\"{3}\" Отчество=\"{4}\" /> \r\n </СвИП > ",
                partner.Inn, partner.Kpp, Utils.EncodingXMLString(partner.SurName), Utils.EncodingXMLString(partner.Name), Utils.EncodingXMLString(partner.SecondName));

        // CreateUpdViewModel.OnSendXmlDocument, с теми же значениями по умолчанию, что ставит конструктор
        private static string FillUpd(bool isVolumeReport, out string fileName, out List<UpdPositionDto> positions)
        {
            // The seller's Building is "" and its District, Settlement and Appartment are null;
            // the final cleanup depends on both cases ending as empty attributes.
            var region = new Region { Id = 77, Name = "Москва" };
            var seller = new PartnerDto { EdoId = "2LT-600000934", Inn = "7701234567", Kpp = "770101001", Name = "ООО \"Ромашка\" & К", TypeId = 0,
                Address = new OrganizationAddressDto { Index = "101000", OrganizationRegion = region, Town = "Москва", Street = "Ленина", House = "1", Building = "" } };
            var buyer = new PartnerDto { EdoId = "2LT-600015149", Inn = "500100732259", Kpp = "304500116000157", Name = "Пётр", SurName = "Петров", SecondName = "Петрович", TypeId = 1,
                Address = new OrganizationAddressDto { Index = "140000", OrganizationRegion = new Region { Id = 50 }, District = "Люберецкий", Town = "Люберцы", Street = "Мира", House = "2", Building = "1", Appartment = "5" } };
            // The trailing comma matches the subject as the constructor builds it, with a comma
            // appended to the certificate name.
            var signer = new SignerDto(Subject + ",");
            string documentGuid = Guid.NewGuid().ToString().ToUpper();
            var createdOn = new DateTime(2024, 3, 5);
            string documentDate = createdOn.ToString("yyyyMMdd");
            positions = Positions();
            // fileName follows the same order of parts as the document's ИдФайл: buyer id, seller
            // id, date, GUID.
            fileName = "ON_NSCHFDOPPRMARK_" + buyer.EdoId + "_" + seller.EdoId + "_" + documentDate + "_" + documentGuid + ".xml";

            string xml = Read("updtemplate.xml");
            // $DocDateDot must be replaced before $DocDate, since "$DocDate" is its prefix and
            // would otherwise leave "Dot" behind.
            xml = xml.Replace("$BuyerId", buyer.EdoId).Replace("$SellerId", seller.EdoId).Replace("$OrderNumber", "12")
                .Replace("$DocDateDot", createdOn.ToString("dd.MM.yyyy")).Replace("$DocDate", documentDate).Replace("$DocGuid", documentGuid)
                .Replace("$SellerInn", seller.Inn).Replace("$BuyerInn", buyer.Inn).Replace("$BuyerKpp", buyer.Kpp).Replace("$SellerKpp", seller.Kpp)
                .Replace("$SellerName", Utils.EncodingXMLString(seller.Name)).Replace("$BuyerName", Utils.EncodingXMLString(buyer.Name))
                .Replace("$ScopeId", UpdParameterDto.GetScopes()[0].Id.ToString()).Replace("$SignerStatusId", UpdParameterDto.GetSignerStatuses()[0].Id.ToString());
            // PartnerInfo writes an СвЮЛУч element for TypeId 0 and an СвИП element with ФИО for
            // any other type, so the seller and buyer here take different branches.
            xml = xml.Replace("$SellerInfo", PartnerInfo(seller)).Replace("$BuyerInfo", PartnerInfo(buyer));

            string positionTemplate = Read(isVolumeReport ? "positionKizTemplateVolume.xml" : "positionKizTemplate.xml");
            string kizTemplate = Read("kizTemplate.xml");
            // Positions are filled one by one and joined with no separator; the totals sum Amount,
            // FullAmount and TaxAmount over all positions.
            xml = xml.Replace("$Positions", string.Concat(positions.Select(p => FillPosition(positionTemplate, kizTemplate, p, "шт"))))
                .Replace("$FullUpdAmount", N(positions.Sum(p => p.Amount))).Replace("$FullUpdFullAmount", N(positions.Sum(p => p.FullAmount)))
                .Replace("$FullTaxAmount", N(positions.Sum(p => p.TaxAmount)));
            xml = xml.Replace("$SignerPosition", signer.Position).Replace("$SignerInn", signer.Inn).Replace("$SignerSurName", signer.SurName)
                .Replace("$SignerName", signer.Name).Replace("$SignerMiddleName", signer.MiddleName).Replace("$SignerOrganisationName", Utils.EncodingXMLString(signer.Organisation));
            foreach (var party in new[] { ("$Seller", seller.Address), ("$Buyer", buyer.Address) })
            {
                // String.Replace with a null value deletes the placeholder, so null address parts
                // end as empty attributes just like "" parts.
                xml = xml.Replace(party.Item1 + "Index", party.Item2.Index).Replace(party.Item1 + "RegionId", party.Item2.OrganizationRegion.Id.ToString().PadLeft(2, '0'))
                    .Replace(party.Item1 + "District", party.Item2.District).Replace(party.Item1 + "Town", party.Item2.Town).Replace(party.Item1 + "Street", party.Item2.Street)
                    .Replace(party.Item1 + "Settlement", party.Item2.Settlement).Replace(party.Item1 + "House", party.Item2.House)
                    .Replace(party.Item1 + "Building", party.Item2.Building).Replace(party.Item1 + "Appartment", party.Item2.Appartment);
            }
            // The reason text ends with a space, from the empty string appended after it.
            xml = xml.Replace("$Reason", "Без документа-основания" + " " + "");
            // Removing empty attributes drops the seller's Корпус="" and Кварт="" and the empty
            // Район="", while the buyer keeps its filled ones.
            return xml.Replace(@"Кварт=""""", "").Replace(@"Корпус=""""", "").Replace(@"Дом=""""", "").Replace(@"Улица=""""", "")
                .Replace(@"НаселПункт=""""", "").Replace(@"Город=""""", "").Replace(@"Район=""""", "");
        }
    }
}
