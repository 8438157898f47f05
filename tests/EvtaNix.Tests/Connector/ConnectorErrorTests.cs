/*
 * Checks how SuzProcessor and IsmpProcessor report failures from the server that CrptServerFixture
 * runs. An HTTP error comes back as a GlobalError or an out error string, not as an exception. A
 * refused device token is renewed and the call retried only when the dynamic-token flag is set.
 * Lookups of unknown ids return null or false with a message. All tests in the class share one
 * running server through IClassFixture, and each builds its own processors from it.
 */
using System;
using BraroLin.DraleRa.CrptConnector.Suz.ApiObjects.Documents.Utilisation;
using Newtonsoft.Json;
using Xunit;
using static EvtaNix.Tests.Connector.CrptServerFixture;

namespace EvtaNix.Tests.Connector
{
    public class ConnectorErrorTests : IClassFixture<CrptServerFixture>
    {
        private readonly CrptServerFixture _f;

        public ConnectorErrorTests(CrptServerFixture fixture) => _f = fixture;

        [Fact]
        public void HttpErrors_ReachTheCallerAsGlobalOrFieldErrors()
        {
            // An INN the server does not know yields a 404 in GlobalError with the server's
            // message, rather than a thrown exception.
            var participant = _f.Ismp().GetParticipant(1, "0000000000");
            Assert.Equal((404, "Участник с ИНН 0000000000 не найден"), (participant.GlobalError.ErrorCode, participant.GlobalError.Error));

            // The processor is built with an omsId the server rejects, so the ping fails and its
            // error text carries a connector prefix before the server's message.
            Assert.False(_f.Suz(omsId: "other-oms").CheckConnection(out string error));
            Assert.Equal("Ошибка при проверке подключения к СУЗ: Неизвестный omsId other-oms", error);

            // AppJson's camel-case resolver makes the property names match the server's JSON; the
            // empty Sntins array is what triggers the field error.
            var empty = JsonConvert.SerializeObject(new UtilisationReportDtoMilk { UsageType = "VERIFIED", Sntins = new string[0] }, AppJson);
            // On a rejected report the out reportId stays null while error holds the server's
            // per-field text.
            Assert.False(_f.Suz().PostUtilization(out error, out string reportId, empty));
            Assert.Equal(("sntins: список кодов пуст", null), (error, reportId));
        }

        /// <summary>
        /// Both rows start with a token the server refuses: none at all, or one it does not
        /// recognise.
        /// </summary>
        [Theory]
        [InlineData(null)]          // 1090: no token
        [InlineData("expired")]     // 1100: token unknown to SUZ
        public void RefusedToken_WithDynamicFlag_IsRenewedAndTheCallRetried(string dynamicToken)
        {
            var suz = _f.Suz(useDynamicToken: true, dynamicToken: dynamicToken);
            string renewed = null;
            // Renewal is visible only through DeviceTokenUpdated, so the handler captures the new
            // token for the asserts below.
            suz.DeviceTokenUpdated += token => renewed = token;

            var orderId = PostOrder(suz, 1, ShoesGtin);   // a signed POST: its headers are built before the first send

            Assert.NotNull(renewed);
            Assert.NotNull(orderId);
            // A separate processor using the renewed token as its static token confirms that the
            // server accepted that token.
            Assert.True(_f.Suz(staticToken: renewed).CheckConnection(out string error), error);
        }

        [Fact]
        public void RefusedToken_WithDynamicFlag_SignedReportAndClose_AreRetriedWithTheRenewedToken()
        {
            // The report carries one freshly issued code so that the server can accept it once the
            // token is renewed.
            var report = JsonConvert.SerializeObject(new UtilisationReportDtoMilk { UsageType = "VERIFIED", Sntins = _f.NewCodes(1), ParticipantId = Inn }, AppJson);
            var orderId = PostOrder(_f.Suz(), 1, ShoesGtin);

            // Each call gets its own processor holding the refused token, so the report post and
            // the order close each renew and retry on their own.
            Assert.True(_f.Suz(useDynamicToken: true, dynamicToken: "expired").PostUtilization(out string error, out string reportId, report), error);
            Assert.True(_f.Suz(useDynamicToken: true, dynamicToken: "expired").CloseOrder(out error, orderId), error);
        }

        [Fact]
        public void RefusedToken_WithoutDynamicFlag_IsReturned()
        {
            // Without the dynamic flag no renewal happens, and the server's refusal ends up in
            // error.
            Assert.False(_f.Suz(staticToken: "expired").CheckConnection(out string error));
            Assert.EndsWith("Токен не найден", error);
        }

        [Fact]
        public void UnknownOrderOrReport_IsAnError_NotAnException()
        {
            // A random GUID matches no order, report, document or aggregate on the server.
            var suz = _f.Suz();
            var unknown = Guid.NewGuid().ToString();

            Assert.Null(suz.GetMarkingCodes(out string error, unknown, ShoesGtin, 1));
            Assert.Equal($"Заказ {unknown} не найден", error);
            Assert.False(suz.CloseOrder(out error, unknown));
            Assert.Equal($"Заказ {unknown} не найден", error);
            Assert.Null(suz.GetReportStatus(out error, unknown));
            Assert.Equal($"Отчёт {unknown} не найден", error);
            // GetReceipts returns a response object whose Receipts is null, rather than returning
            // null itself.
            Assert.Null(suz.GetReceipts(out error, unknown).Receipts);
            Assert.Equal($"Документ {unknown} не найден", error);
            // GetAggregationInfo likewise returns an object with a null aggregationUnit.
            Assert.Null(suz.GetAggregationInfo(out error, unknown).aggregationUnit);
            Assert.Equal($"Агрегат {unknown} не найден", error);
        }
    }
}
