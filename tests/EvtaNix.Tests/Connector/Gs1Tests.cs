using BraroLin.DraleRa.CrptConnector.Util;
using Xunit;

namespace EvtaNix.Tests.Connector
{
    /// <summary>The connector's own GS1 (each part keeps its own).</summary>
    public class Gs1Tests
    {
        private const string Ki = "0104607012345004" + "21Abc123";

        [Fact]
        public void Parse2String_SkipsATailWithNoKnownAi()
        {
            Assert.Equal(Ki, GS1.Parse2String(Ki + "\u001d" + "XYZ0001"));
        }

        [Fact]
        public void ToString_DropsARemovedElement()
        {
            var gs1 = GS1.Parse(Ki);
            gs1.ToString();

            gs1["21"] = null;

            Assert.Equal("(01)04607012345004", gs1.ToString());
        }
    }
}
