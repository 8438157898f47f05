using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using BraroLin.DraleRa.CrptConnector.CommonModel;
using BraroLin.DraleRa.CrptConnector.Ismp;
using BraroLin.DraleRa.CrptConnector.Suz;
using BraroLin.DraleRa.CrptConnector.Suz.ApiObjects.Orders;
using CrptStandIn;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Xunit;

namespace EvtaNix.Tests.Connector
{
    /// <summary>
    /// Starts the stand-in on a free port with stubs/CrptServer/sample.json and builds the connector's
    /// processors with CommonModel's constructor arguments: every server address points at the stand-in,
    /// no CryptoPro here, so provider and certificate are null (signatures empty), the other settings keep
    /// Settings' defaults (PIN and SUZ port null, category Shoes, static token) except the SUZ account
    /// values, which come from the sample.
    /// </summary>
    public sealed class CrptServerFixture : IDisposable
    {
        public const string OmsId = "9a1f5c3e-0b7d-4e2a-8f61-3c2d1b0a9e87";
        public const string ConnectionId = "5e0c7b1a-2f4d-4c6e-9a8b-7d6c5b4a3f21";
        public const string StaticToken = "0d3c2b1a-9f8e-7d6c-5b4a-39281706f5e4";
        public const string Inn = "7701000017";
        public const string ShoesGtin = "04607012345004", ShoesGtin2 = "04607012345011", MilkGtin = "04607022100105";
        public const string SampleShoesOrder = "b4d3c2a1-1e2f-4a5b-8c7d-0f1e2d3c4b5a";

        public static readonly JsonSerializerSettings AppJson = new JsonSerializerSettings { ContractResolver = new CamelCasePropertyNamesContractResolver() };

        private readonly CrptServer _server = new CrptServer();

        public string Address { get; }

        public CrptServerFixture()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            _server.Start(port, Path.Combine(AppContext.BaseDirectory, "sample.json"));
            Address = "http://127.0.0.1:" + port;
        }

        public void Dispose() => _server.Stop();

        /// <summary>CommonModel.InitializeSuz: the token is the dynamic one when UseDynamicToken is set.</summary>
        public SuzProcessor Suz(CrptProductCategory category = CrptProductCategory.Shoes, bool useDynamicToken = false,
            string staticToken = StaticToken, string dynamicToken = null, string omsId = OmsId) =>
            new SuzProcessor(null, null, null, Address, Address, null, category, omsId,
                useDynamicToken == false ? staticToken : dynamicToken, ConnectionId, useDynamicToken);

        public IsmpProcessor Ismp() => new IsmpProcessor(null, null, null, Address, Address, Address);

        public EdoProcessor Edo() => new EdoProcessor(null, null, null, Address);

        /// <summary>Posts an order of the given GTINs (quantity each) and returns its id.</summary>
        public static string PostOrder(SuzProcessor suz, int quantity, params string[] gtins)
        {
            var order = new OrderDtoShoes();
            order.products.AddRange(gtins.Select(g => new OrderProductShoes { gtin = g, quantity = quantity }));
            var result = suz.PostOrder(out string error, order);
            Assert.True(result?.OrderId != null, error);
            return result.OrderId;
        }

        /// <summary>A new shoes order for <paramref name="gtin"/> with all its codes taken out.</summary>
        public string[] NewCodes(int quantity, string gtin = ShoesGtin)
        {
            var suz = Suz();
            var codes = suz.GetMarkingCodes(out string error, PostOrder(suz, quantity, gtin), gtin, quantity);
            Assert.True(codes != null, error);
            return codes.Codes;
        }

        /// <summary>"01" + GTIN + "21" + serial: the code up to its first group separator.</summary>
        public static string Ki(string code) => code.Split('\u001d')[0];
    }
}
