using BraroLin.DraleRa.EvtaNix.DataBase.Services;
using BraroLin.DraleRa.EvtaNix.Util;
using Xunit;

namespace EvtaNix.Tests
{
    /// <summary>
    /// GS1 rules of weighed goods that the marking screen rests on: the weight in AI 3103 of a
    /// marking code (what the print report checks) and the EAN-13 weight barcode of a label.
    /// </summary>
    public class Gs1RulesTests
    {
        private const string Code = "0104601234567890" + "21Sx0001" + DemoMilkData.Gs + "93dGVz";

        [Theory]
        [InlineData(Code + DemoMilkData.Gs + "3103002500", 2500d)]
        [InlineData(Code, 0d)]
        [InlineData("0104601234567890" + "213103ab" + DemoMilkData.Gs + "93dGVz", 0d)]
        [InlineData(Code + DemoMilkData.Gs + "05xyz" + DemoMilkData.Gs + "3103002500", 2500d)]
        public void Weight_IsReadFromAi3103Only(string markingCode, double weight)
        {
            Assert.Equal(weight, GS1.Parse2Weight(markingCode));
        }

        [Theory]
        [InlineData(Code + DemoMilkData.Gs + "05xyz", "0104601234567890" + "21Sx0001")]
        [InlineData(Code + DemoMilkData.Gs + "21Sx0002", "0104601234567890" + "21Sx0002")]
        [InlineData("(01)04601234567890(21)Sx0001(93)dGVz(21)Sx0002", "0104601234567890" + "21Sx0002")]
        public void GtinAndSerial_OfCodeWithUnknownDataOrRepeatedAi(string markingCode, string expected)
        {
            // Данные без известного AI пропускаются; повторный AI заменяет прежний
            Assert.Equal(expected, GS1.Parse2String(markingCode));
        }

        [Fact]
        public void ToString_DropsARemovedElement()
        {
            var gs1 = GS1.Parse(Code);
            gs1.ToString();

            gs1["93"] = null;

            Assert.Equal("(01)04601234567890(21)Sx0001", gs1.ToString());
        }

        [Fact]
        public void WeightBarcode_IsEan13WithItsCheckDigit()
        {
            // "2" + отдел + 5 цифр штрихкода товара с 8-й позиции + вес в граммах (5 цифр);
            // контрольная цифра EAN-13: веса 1,3,1,3… слева
            Assert.Equal("2267890007504", ProductsService.GetProductWeigthBarcode("2", "4601234567890", 750d));
        }

        [Fact]
        public void WeightBarcode_OfShortBarcode_IsEmpty()
        {
            Assert.Equal("", ProductsService.GetProductWeigthBarcode("2", "460123", 750d));
        }
    }
}
