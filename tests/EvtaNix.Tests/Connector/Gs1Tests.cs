/*
 * Checks GS1.Parse2String on codes written with a group separator and with bracketed AIs, and
 * checks that a removed element drops out of GS1's bracketed string form.
 */
using BraroLin.DraleRa.CrptConnector.Util;
using Xunit;

namespace EvtaNix.Tests.Connector
{
    /// <summary>The connector's own GS1 (each part keeps its own).</summary>
    public class Gs1Tests
    {
        private const string Ki = "0104607012345004" + "21Abc123";

        [Theory]
        [InlineData(Ki + "\u001d" + "XYZ0001", Ki)]
        [InlineData(Ki + "\u001d" + "21Abc124", "0104607012345004" + "21Abc124")]
        [InlineData("(01)04607012345004(21)Abc123(93)dGVz(21)Abc124", "0104607012345004" + "21Abc124")]
        public void Parse2String_SkipsATailWithNoKnownAi_AndARepeatedAiReplacesTheEarlier(string barcode, string expected)
        {
            // In the third row the second (21) replaces Abc123, and the result is plain 01+21 text
            // with no brackets and no (93) element.
            Assert.Equal(expected, GS1.Parse2String(barcode));
        }

        [Fact]
        public void ToString_DropsARemovedElement()
        {
            var gs1 = GS1.Parse(Ki);
            // The code is rendered once before the element is removed, so the test shows that a
            // later rendering still reflects the change.
            gs1.ToString();

            // Setting an AI's value to null removes that element, leaving only (01) and its GTIN.
            gs1["21"] = null;

            Assert.Equal("(01)04607012345004", gs1.ToString());
        }
    }
}
