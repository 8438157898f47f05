/*
 * Wraps the HTTP API of the order-management server: connection check, orders, marking codes,
 * receipts, and utilisation, aggregation and dropout reports, plus a separate integration
 * registration call. Each public method builds its URL through the nested RequestsProvider. Where
 * the call needs it, the method signs the body with the configured crypto provider, certificate
 * and PIN, then sends through Networking and deserializes the JSON body. Most calls go through
 * ExecuteRequest, which on a recognised server error can get a new dynamic token from the
 * authentication server and resend once. The token lives in _deviceToken and is read again at
 * every send. Server errors come back in the out errorMessage; exceptions are logged and,
 * depending on the method, rethrown or turned into false, null or an error string.
 */
using BraroLin.DraleRa.CrptConnector.CommonModel;
using BraroLin.DraleRa.CrptConnector.Cryptography;
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using BraroLin.DraleRa.CrptConnector.Ismp.ApiObjects;
using BraroLin.DraleRa.CrptConnector.Suz.ApiObjects;
using BraroLin.DraleRa.CrptConnector.Suz.ApiObjects.Documents;
using BraroLin.DraleRa.CrptConnector.Suz.ApiObjects.Orders;

namespace BraroLin.DraleRa.CrptConnector.Suz
{
    /// <summary>
    /// Функционал для работы с стемой управления заказами
    /// </summary>
    public class SuzProcessor
    {
        /// <summary>
        /// Logger obtained for the runtime type in the constructor; request progress and caught
        /// exceptions are written here.
        /// </summary>
        private ILog _log;

        /// <summary>
        /// Идентификатор владельца кодов маркировки
        /// </summary>
        private string _omsId;

        /// <summary>
        /// Провайдер криптографии
        /// </summary>
        private CryptoProvider _cryptoProvider;

        /// <summary>
        /// Сертификат подписи
        /// </summary>
        private Certificate _certificate;

        /// <summary>
        /// Пин-код для работы с токеном
        /// </summary>
        private string _certificatePin;

        /// <summary>
        /// Токен устройства
        /// </summary>
        private string _deviceToken;

        /// <summary>
        /// Провайдер запросов
        /// </summary>
        private RequestsProvider _requests;

        /// <summary>
        /// Настройки сериализации
        /// </summary>
        private JsonSerializerSettings _serializerSettings;

        /// <summary>
        /// Заголовки
        /// </summary>
        private Dictionary<string, string> HttpHeaders =>
            new Dictionary<string, string>
            {
                { "clientToken", _deviceToken }
            };

        /// <summary>
        /// Ключ работы с токеном DYNAMIC_TOKEN (Для категории Шины)
        /// </summary>
        private bool _isSuzDynamicToken = true;

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="cryptoProvider">Провайдер криптографии</param>
        /// <param name="certificate">Сертификат для подписи</param>
        /// <param name="certificatePin">Пин-код для работы с токеном сертификата</param>
        /// <param name="authServer">Адрес сервера аутентификации</param>
        /// <param name="serverAddress">Адрес сервера СУЗ</param>
        /// <param name="serverPort">Порт</param>
        /// <param name="productCategory">Категория товаров</param>
        /// <param name="omsId">Идентификатор владельца кодов маркировки</param>
        /// <param name="deviceToken">Токен устойства</param>
        /// <param name="deviceConnectionId">Уникальный идентификатор подключения</param>
        /// <param name="suzDynamicToken">Ключ работы с токеном</param>
        public SuzProcessor(CryptoProvider cryptoProvider, Certificate certificate, string certificatePin, string authServer, string serverAddress, string serverPort, CrptProductCategory productCategory, string omsId, string deviceToken, string deviceConnectionId, bool suzDynamicToken)
        {
            _log = Logging.GetLogger(GetType());
            // omsId plays two roles: it is the query value in every order-server URL, and it is
            // the value that the ping and close replies must echo back for those calls to count as
            // successful.
            _omsId = omsId;
            _deviceToken = deviceToken;

            // RequestsProvider gets the same omsId and fixes the category path segment here. An
            // unsupported category throws from its constructor, so no SuzProcessor is created in
            // that case.
            _requests = new RequestsProvider(authServer, deviceConnectionId, serverAddress, serverPort, productCategory, _omsId);
            // The provider, certificate and PIN are kept for every later signing call: the request
            // bodies and the dynamic-token handshake.
            _cryptoProvider = cryptoProvider;
            _certificate = certificate;
            _certificatePin = certificatePin;

            _serializerSettings = new JsonSerializerSettings();
            // Camel-case property names apply to every body this class serializes itself. Both the
            // signed text and the sent text use these settings, so the two are produced the same
            // way.
            _serializerSettings.ContractResolver = new CamelCasePropertyNamesContractResolver();

            // When false, ExecuteRequest still replaces a recognised error with the server's
            // parsed error text, but it never renews the token or resends.
            _isSuzDynamicToken = suzDynamicToken;
        }

        /// <summary>
        /// Обновление токена
        /// </summary>
        public event TokenUpdated DeviceTokenUpdated;

        /// <summary>
        /// Делегат для обновления токена
        /// </summary>
        /// <param name="token">Новый токен</param>
        public delegate void TokenUpdated(string token);

        /// <summary>
        /// Установить категорию продукта
        /// </summary>
        /// <param name="crptProductCategory">Категория продукта</param>
        public void SetProductCategory(string crptProductCategory)
        {
            // Writes the raw path segment used by every later URL, bypassing the enum-to-segment
            // mapping in RequestsProvider's constructor. The value is not checked, so it must be a
            // segment the server accepts, like the "shoes" or "milk" strings that mapping
            // produces.
            _requests._productCategoryName = crptProductCategory;
        }

        /// <summary>
        /// Выполнить запрос
        /// </summary>
        /// <param name="sendRequest">Отправляемый запрос</param>
        /// <returns></returns>
        private NetworkingResponse ExecuteRequest(Func<NetworkingResponse> sendRequest)
        {
            // First attempt. sendRequest is a closure that reads _deviceToken at call time, either
            // directly or through HttpHeaders, so calling it again after renewal sends the new
            // token.
            NetworkingResponse response = sendRequest();
            // Only nonzero codes that are members of SuzWebErrors count as renewable failures. Any
            // other error, and any success, is returned untouched after a single send.
            if (response.GlobalError.ErrorCode != 0 && Enum.IsDefined(typeof(SuzWebErrors), response.GlobalError.ErrorCode))
            {
                // In this branch the body is read as the server's error JSON, and its first global
                // error replaces the transport-level error, so callers see the server's own
                // message.
                ErrorResponse error = JsonConvert.DeserializeObject<ErrorResponse>(response.Body);
                response.GlobalError = error.GlobalErrors[0];

                // Renewal and resend happen at most once per call. The second response is returned
                // without being inspected, so a persistent error ends the call rather than
                // looping.
                if (_isSuzDynamicToken)
                {
                    var tokenResponse = UpdateDynamicToken();
                    // Zero means the authentication server issued a token; UpdateDynamicToken has
                    // by then already stored it and raised DeviceTokenUpdated.
                    if (tokenResponse.GlobalError.ErrorCode == 0)
                    {
                        _deviceToken = tokenResponse.Token;
                        response = sendRequest();
                    }
                    else
                    {
                        // If renewal fails, the caller sees the renewal error instead of the
                        // original request's error, and no resend is made.
                        response.GlobalError = tokenResponse.GlobalError;
                    }
                }
            }
            return response;
        }

        /// <summary>
        /// Обновление динамического токена
        /// </summary>
        /// <returns></returns>
        private TokenResponse UpdateDynamicToken()
        {
            // Handshake: GET a key reply (Uuid plus Data) from the authentication server, sign its
            // Data, POST the Uuid with the signature back, and read the token from the reply. The
            // object starts empty so that early failures only need to carry an error.
            var tokenResponse = new TokenResponse();
            try
            {
                // This GET carries no clientToken header, so it does not depend on the token that
                // just failed.
                var authKeyResponse = Networking.SendGetRequest(_requests.GetSuzAuthKeyRequest());
                if (authKeyResponse.GlobalError.ErrorCode != 0)
                {
                    tokenResponse.GlobalError = authKeyResponse.GlobalError;
                    return tokenResponse;
                }

                // Data in this reply is the text to be signed, and Uuid ties the signed answer to
                // this key request in the sign-in POST.
                AuthRequestResponse authResponse = JsonConvert.DeserializeObject<AuthRequestResponse>(authKeyResponse.Body);

                // Signed with the last flag set to false, while every request-body signature in
                // this class passes true.
                var signString = Cryptography.Cryptography.SignString(_cryptoProvider, _certificate, _certificatePin, authResponse?.Data, false);
                // The sign-in body reuses the AuthRequestResponse shape: the Uuid from the key
                // reply and the signature in place of Data, serialized with the camel-case
                // settings.
                var signedAuthRequest = JsonConvert.SerializeObject(new AuthRequestResponse()
                {
                    Uuid = authResponse.Uuid,
                    Data = signString
                }, _serializerSettings);

                // The sign-in URL ends with the device connection id given to the constructor.
                var authTokenRequestResponse = Networking.SendPostRequest(_requests.GetSuzTokenRequest(), signedAuthRequest);
                if (authTokenRequestResponse.GlobalError.ErrorCode == 0)
                {
                    // The token is stored before DeviceTokenUpdated is raised, so handlers and any
                    // request sent afterwards see the same value; the event hands the new token to
                    // subscribers.
                    tokenResponse = JsonConvert.DeserializeObject<TokenResponse>(authTokenRequestResponse.Body);
                    _deviceToken = tokenResponse.Token.ToString();
                    DeviceTokenUpdated?.Invoke(_deviceToken);
                }
                // Sets GlobalError from the POST's transport result. On success it overwrites
                // whatever the parsed body held; on failure tokenResponse is still the empty
                // object from the start. Either way, ExecuteRequest tests the outcome of the POST.
                tokenResponse.GlobalError = authTokenRequestResponse.GlobalError;
                return tokenResponse;
            }
            catch (Exception err)
            {
                // Any exception thrown inside the try block is logged and falls through to the -1
                // error returned below.
                _log.Error("Ошибка получения токена СУЗ", err);
            }

            // Reached only after an exception has been logged. Callers get the renewal error in
            // GlobalError, as for a refused renewal.
            return new TokenResponse { GlobalError = new GlobalError("Ошибка получения токена СУЗ", -1) };
        }

        /// <summary>
        /// Проверка подключения
        /// </summary>
        /// <param name="errorMessage">OUT-параметр ошибки</param>
        /// <returns></returns>
        public bool CheckConnection(out string errorMessage)
        {
            string checkRequest;
            errorMessage = string.Empty;
            try
            {
                _log.Debug(">>>Проверка подключения к СУЗ");

                // The ping URL carries omsId as a query value; the reply is parsed as PingResult
                // and must echo it back.
                checkRequest = _requests.GetCheckConnectionRequest();
                // HttpHeaders builds a new dictionary on each read, so a resend after token
                // renewal picks up the updated _deviceToken.
                Func<NetworkingResponse> fQuery = () => Networking.SendGetRequest(checkRequest, HttpHeaders);
                NetworkingResponse response = ExecuteRequest(fQuery);

                // Any nonzero final code, including one from a failed renewal, is reported with
                // its text. On success errorMessage stays empty.
                if (response.GlobalError.ErrorCode != 0)
                {
                    _log.Warn("<<<Ошибка при проверке подключения к СУЗ: " + response.GlobalError.Error);
                    errorMessage = "Ошибка при проверке подключения к СУЗ: " + response.GlobalError.Error;
                    return false;
                }
                else
                {
                    PingResult result = JsonConvert.DeserializeObject<PingResult>(response.Body);
                    // Reachability alone is not enough: the echoed OmsId must equal the configured
                    // one under ordinal, case-sensitive string equality. For example, configured
                    // "A" with a reply of "a" gives false.
                    if (result.OmsId == _omsId)
                    {
                        _log.Debug("<<<Успешная проверка подключения к СУЗ");
                        return true;
                    }
                    else
                    {
                        _log.Warn("<<<Ошибка при проверке подключения к СУЗ - возвращаемый OmsId не совпадает с исходным: " + _omsId + " != " + result.OmsId);
                        errorMessage = "Ошибка при проверке подключения к СУЗ - возвращаемый OmsId не совпадает с исходным: " + _omsId + " != " + result.OmsId;
                        return false;
                    }
                }
            }
            catch (Exception err)
            {
                // Exceptions are not rethrown here. The caller only gets false and a fixed
                // message, with the details in the log.
                _log.Error("<<<Ошибка при проверке подключения к СУЗ", err);
                errorMessage = "Ошибка при проверке подключения к СУЗ";
                return false;
            }
        }

        /// <summary>
        /// Отправка заказа
        /// </summary>
        /// <typeparam name="T">Тип входных параметров</typeparam>
        /// <param name="errorMessage">OUT- параметр ошибки</param>
        /// <param name="postOrderRequestData">Данные запроса на отправку</param>
        /// <returns></returns>
        public OrderResult PostOrder<T>(out string errorMessage, T postOrderRequestData)
        {
            string postOrderRequest;
            Dictionary<string, string> headers;
            errorMessage = string.Empty;
            try
            {
                _log.Debug(">>>Запрос на отправку заказа КМ в СУЗ");

                // The order is posted to the same orders URL that GetActiveOrders reads with GET.
                postOrderRequest = _requests.PostOrderRequest();
                headers = new Dictionary<string, string>();

                // The signature is computed once, over the camel-case JSON of the request data.
                // The lambda serializes the same object with the same settings for the body, and a
                // resend after renewal reuses this signature.
                var signedJson = Cryptography.Cryptography.SignString(_cryptoProvider, _certificate, _certificatePin,
                    JsonConvert.SerializeObject(postOrderRequestData, _serializerSettings), true);

                // Each send puts the current token into the header dictionary, so a retry after
                // renewal carries the new token.
                headers.Add("clientToken", _deviceToken);
                headers.Add("X-Signature", signedJson);

                Func<NetworkingResponse> fQuery = () => { headers["clientToken"] = _deviceToken; return Networking.SendPostRequest(postOrderRequest, JsonConvert.SerializeObject(postOrderRequestData, _serializerSettings), headers); };
                NetworkingResponse response = ExecuteRequest(fQuery);
                // errorMessage mirrors the final response's error text. The body is parsed as
                // OrderResult whatever the code, so callers judge the outcome from errorMessage
                // and the parsed fields.
                errorMessage = response.GlobalError.Error;
                OrderResult orderResult = JsonConvert.DeserializeObject<OrderResult>(response.Body);

                _log.Debug(">>>Заказ успешно отправлен в СУЗ");
                return orderResult;
            }
            catch (Exception err)
            {
                // Logged and rethrown; errorMessage is assigned before the throw, so callers that
                // catch the exception can still read it.
                _log.Error("<<<Ошибка при отправке заказа КМ в СУЗ", err);
                errorMessage = "Ошибка при отправке заказа  КМ в СУЗ";
                throw;
            }
        }

        /// <summary>
        /// Получить квитанцию
        /// </summary>
        /// <param name="errorMessage">OUT-параметр ошибки</param>
        /// <param name="docId">Идентификатор получаемой квитанции</param>
        /// <returns></returns>
        public ReceiptsDto GetReceipts(out string errorMessage, string docId)
        {
            string getReceiptsRequest;
            errorMessage = string.Empty;
            try
            {
                _log.Debug(">>>Запрос на получение квитанции по документу: " + docId);

                // docId becomes the resultDocId query value; the request is a plain GET with
                // HttpHeaders through ExecuteRequest.
                getReceiptsRequest = _requests.GetReceiptsRequest(docId);
                Func<NetworkingResponse> fQuery = () => Networking.SendGetRequest(getReceiptsRequest, HttpHeaders);
                NetworkingResponse response = ExecuteRequest(fQuery);

                // As with the other GET wrappers, the error text is copied out and the body is
                // parsed as ReceiptsDto regardless of the code.
                errorMessage = response.GlobalError.Error;
                ReceiptsDto receiptsDto = JsonConvert.DeserializeObject<ReceiptsDto>(response.Body);

                _log.Debug(">>>Квитанция получена");
                return receiptsDto;
            }
            catch (Exception err)
            {
                _log.Error("<<<Ошибка получения квитанции из СУЗ", err);
                errorMessage = "Ошибка получения квитанции из СУЗ";
                throw;
            }
        }

        /// <summary>
        /// Регистрация решения
        /// </summary>
        /// <param name="errorMessage">OUT-параметр ошибки</param>
        /// <param name="registrationKey">Регистрационный ключ системы заказчика в TrueAPI</param>
        /// <param name="integrationInfo">Модель данных с информацией о готовом решении</param>
        /// <returns></returns>
        public IntegrationResponse PostIntegrationRequest(out string errorMessage, string registrationKey, IntegrationInfo integrationInfo)
        {
            errorMessage = string.Empty;
            try
            {
                _log.Debug(">>>Запрос на регистрацию решения");

                // This URL points at a fixed integration host instead of the configured server
                // address and has no category segment; only omsId comes from configuration.
                var postIntegrationRequest = _requests.PostIntegrationRequest();
                Dictionary<string, string> headers = new Dictionary<string, string>();

                var signedJson = Cryptography.Cryptography.SignString(_cryptoProvider, _certificate, _certificatePin,
                    JsonConvert.SerializeObject(integrationInfo, _serializerSettings), true);

                // Authorizes with the registration key header instead of clientToken. The call is
                // sent directly rather than through ExecuteRequest, so no token renewal or resend
                // happens here.
                headers.Add("X-RegistrationKey", registrationKey);
                headers.Add("X-Signature", signedJson);

                NetworkingResponse response = Networking.SendPostRequest(postIntegrationRequest, JsonConvert.SerializeObject(integrationInfo, _serializerSettings), headers);
                errorMessage = response.GlobalError.Error;
                IntegrationResponse integrationResponse = JsonConvert.DeserializeObject<IntegrationResponse>(response.Body);

                _log.Debug(">>>Решение успешно зарегистрировано");
                return integrationResponse;
            }
            catch (Exception err)
            {
                _log.Error("<<<Ошибка при регистрации решения", err);
                errorMessage = "Ошибка при регистрации решения";
                throw;
            }
        }

        /// <summary>
        /// Закрытие заказа
        /// </summary>
        /// <param name="errorMessage">OUT-параметр ошибки</param>
        /// <param name="orderId">Идентификатор заказа</param>
        /// <returns></returns>
        public bool CloseOrder(out string errorMessage, string orderId)
        {
            string closeOrderRequest;
            Dictionary<string, string> headers;
            errorMessage = string.Empty;
            try
            {
                _log.Debug(">>>Запрос закрытия заказа в СУЗ");
                // The close URL carries only orderId and omsId; CloseProductOrder is the same call
                // with a gtin added.
                closeOrderRequest = _requests.CloseOrderRequest(orderId);
                headers = new Dictionary<string, string>();

                // The signed body is just the omsId object. The lambda rebuilds an equal object
                // with the same settings on every send, so the sent text matches what was signed.
                var signedJson = Cryptography.Cryptography.SignString(_cryptoProvider, _certificate, _certificatePin, JsonConvert.SerializeObject(new OMSIdentifier { omsId = _omsId }, _serializerSettings), true);

                headers.Add("clientToken", _deviceToken);
                headers.Add("X-Signature", signedJson);

                Func<NetworkingResponse> fQuery = () => { headers["clientToken"] = _deviceToken; return Networking.SendPostRequest(closeOrderRequest, JsonConvert.SerializeObject(new OMSIdentifier { omsId = _omsId }, _serializerSettings), headers); };
                NetworkingResponse response = ExecuteRequest(fQuery);
                errorMessage = response.GlobalError.Error;
                // A failed call whose body has no omsId gives false, with the server error in
                // errorMessage.
                OMSIdentifier result = JsonConvert.DeserializeObject<OMSIdentifier>(response.Body);

                _log.Debug(">>>Заказ закрыт");

                // True only when the server echoes the configured omsId. For example, configured
                // "A" with reply {"omsId":"A"} gives true, while reply {"omsId":"B"} gives false
                // with an empty or server-supplied errorMessage.
                if (result?.omsId != null && result.omsId.Equals(_omsId))
                {
                    return true;
                }

                return false;
            }
            catch (Exception err)
            {
                _log.Error("<<<Внутренняя ошибка при закрытии заказа в СУЗ", err);
                errorMessage = "Внутренняя ошибка при закрытии заказа в СУЗ";
                throw;
            }
        }

        /// <summary>
        /// Закрытие подзаказа
        /// </summary>
        /// <param name="errorMessage">OUT-параметр ошибки</param>
        /// <param name="orderId">Идентификатор заказа</param>
        /// <param name="gtin">Gtin номер</param>
        /// <returns></returns>
        public bool CloseProductOrder(out string errorMessage, string orderId, string gtin)
        {
            string closeProductOrderRequest;
            Dictionary<string, string> headers;
            errorMessage = string.Empty;
            try
            {
                _log.Debug(">>>Запрос закрытия подзаказа в СУЗ");
                // Closes one gtin's buffer within the order; the query adds gtin between orderId
                // and omsId.
                closeProductOrderRequest = _requests.CloseProductOrderRequest(orderId, gtin);
                headers = new Dictionary<string, string>();

                // Same signed omsId body as CloseOrder, rebuilt identically inside the lambda for
                // each send.
                var signedJson = Cryptography.Cryptography.SignString(_cryptoProvider, _certificate, _certificatePin, JsonConvert.SerializeObject(new OMSIdentifier { omsId = _omsId }, _serializerSettings), true);

                headers.Add("clientToken", _deviceToken);
                headers.Add("X-Signature", signedJson);

                Func<NetworkingResponse> fQuery = () => { headers["clientToken"] = _deviceToken; return Networking.SendPostRequest(closeProductOrderRequest, JsonConvert.SerializeObject(new OMSIdentifier { omsId = _omsId }, _serializerSettings), headers); };
                NetworkingResponse response = ExecuteRequest(fQuery);
                errorMessage = response.GlobalError.Error;
                OMSIdentifier result = JsonConvert.DeserializeObject<OMSIdentifier>(response.Body);

                _log.Debug(">>>Заказ закрыт");

                // Same echo test as CloseOrder: a null result, a missing omsId or a different
                // value all give false.
                if (result?.omsId != null && result.omsId.Equals(_omsId))
                {
                    return true;
                }

                return false;
            }
            catch (Exception err)
            {
                _log.Error("<<<Внутренняя ошибка при закрытии подзаказа в СУЗ", err);
                errorMessage = "Внутренняя ошибка при закрытии подзаказа в СУЗ";
                throw;
            }
        }

        /// <summary>
        /// Регистрация отчета о нанесении
        /// </summary>
        /// <param name="errorMessage">OUT-параметр с ошибкой</param>
        /// <param name="printReportId">OUT-параметр - идентификатор нанесенного отчета</param>
        /// <param name="jsonRequest">Текст нанесенного отчета</param>
        /// <returns></returns>
        public bool PostUtilization(out string errorMessage, out string printReportId, string jsonRequest)
        {
            string utilisationRequest;
            Dictionary<string, string> headers;
            errorMessage = string.Empty;
            try
            {
                _log.Debug(">>>Запрос на отправку отчета о нанесении в СУЗ");
                utilisationRequest = _requests.UtilisationRequest();
                headers = new Dictionary<string, string>();

                // jsonRequest is signed and sent exactly as the caller passed it, with no
                // re-serialization, so the signature covers the caller's text byte for byte.
                var signedJson = Cryptography.Cryptography.SignString(_cryptoProvider, _certificate, _certificatePin, jsonRequest, true);

                headers.Add("clientToken", _deviceToken);
                headers.Add("X-Signature", signedJson);

                Func<NetworkingResponse> fQuery = () => { headers["clientToken"] = _deviceToken; return Networking.SendPostRequest(utilisationRequest, jsonRequest, headers); };
                NetworkingResponse response = ExecuteRequest(fQuery);


                // Server-level errors are checked first, then field-level errors. In both cases
                // printReportId is null, false is returned and the raw body goes to the log.
                if (response.GlobalError.ErrorCode != 0)
                {
                    errorMessage = response.GlobalError.Error;
                    printReportId = null;
                    _log.Error("<<<Ошибка отправки отчета  о нанесении  в СУЗ");
                    _log.Error(response.Body);
                    return false;
                }

                if (response.FieldError.ErrorCode != 0)
                {
                    errorMessage = response.FieldError.FieldErrorDescr;
                    printReportId = null;
                    _log.Error("<<<Ошибка отправки отчета  о нанесении  в СУЗ");
                    _log.Error(response.Body);
                    return false;
                }

                errorMessage = response.GlobalError.Error;
                // Reached only when both the global and the field code are zero.
                SuzReportResponse result = JsonConvert.DeserializeObject<SuzReportResponse>(response.Body);
                _log.Error("<<<Отчет о нанесении успешно отправлен в СУЗ");
                // Always true here, because a nonzero code already returned above, so errorMessage
                // becomes the success text naming the report id.
                if (response.GlobalError.ErrorCode == 0)
                {
                    errorMessage = $"Отчет о нанесении {result.ReportId} успешно отправлен в СУЗ";
                }
                printReportId = result.ReportId;
                _log.Debug(">>>Отчет о нанесении успешно отправлен в СУЗ");
                return true;
            }
            catch (Exception err)
            {
                // An exception gives false with an empty report id, whereas the error branches
                // above set it to null.
                _log.Error("<<<Ошибка при отправке отчета о нанесении СУЗ", err);
                errorMessage = "Ошибка при отправке отчета о нанесении в СУЗ";
                printReportId = "";
                return false;
            }
        }

        /// <summary>
        /// Регистрация отчета об аггрегации
        /// </summary>
        /// <param name="errorMessage">OUT-параметр с ошибкой</param>
        /// <param name="aggregationReportId">OUT-параметр - идентификатор агрегированного отчета</param>
        /// <param name="jsonRequest">Текст отчета об агрегации</param>
        /// <returns></returns>
        public bool PostAggregation(out string errorMessage, out string aggregationReportId, string jsonRequest)
        {
            string aggregationRequest;
            Dictionary<string, string> headers;
            errorMessage = string.Empty;
            try
            {
                _log.Debug(">>>Запрос на отправку отчета об аггрегации в СУЗ");
                aggregationRequest = _requests.AggregationRequest();
                headers = new Dictionary<string, string>();

                // As in PostUtilization, the caller's JSON text is signed and sent unchanged.
                var signedJson = Cryptography.Cryptography.SignString(_cryptoProvider, _certificate, _certificatePin, jsonRequest, true);

                headers.Add("clientToken", _deviceToken);
                headers.Add("X-Signature", signedJson);

                Func<NetworkingResponse> fQuery = () => { headers["clientToken"] = _deviceToken; return Networking.SendPostRequest(aggregationRequest, jsonRequest, headers); };
                NetworkingResponse response = ExecuteRequest(fQuery);
                // There are no error-code branches here. The code only decides whether
                // errorMessage keeps the server's error text or becomes the success text, and true
                // is returned whenever the body parses and ReportId can be read.
                errorMessage = response.GlobalError.Error;
                SuzReportResponse result = JsonConvert.DeserializeObject<SuzReportResponse>(response.Body);
                _log.Error($"Отчет об агрегации {result.ReportId} успешно отправлен в СУЗ");
                if (response.GlobalError.ErrorCode == 0)
                {
                    errorMessage = $"Отчет об агрегации {result.ReportId} успешно отправлен в СУЗ";
                }
                aggregationReportId = result.ReportId;
                _log.Debug(">>>Отчет об агрегации успешно отправлен в СУЗ");
                return true;
            }
            catch (Exception err)
            {
                _log.Error("<<<Ошибка при отправке отчета об агрегации в СУЗ", err);
                errorMessage = "Ошибка при отправке отчета об агрегации в СУЗ";
                // On exception: false, a fixed message and an empty report id.
                aggregationReportId = "";
                return false;
            }
        }

        /// <summary>
        /// Регистрация отчета об отбраковке
        /// </summary>
        /// <param name="errorMessage">OUT-параметр с ошибкой</param>
        /// <param name="dropoutReportId">OUT-параметр - идентификатор отчета об отбраковке</param>
        /// <param name="jsonRequest">Текст отчета об отбраковке</param>
        /// <returns></returns>
        public bool PostDropuot(out string errorMessage, out string dropoutReportId, string jsonRequest)
        {
            string dropoutRequest;
            Dictionary<string, string> headers;
            errorMessage = string.Empty;
            try
            {
                _log.Debug(">>>Запрос на отправку отчета об отбраковке в СУЗ");
                dropoutRequest = _requests.DropoutRequest();
                headers = new Dictionary<string, string>();

                // Same flow as PostAggregation: caller's JSON signed and sent unchanged, with
                // renewal through ExecuteRequest.
                var signedJson = Cryptography.Cryptography.SignString(_cryptoProvider, _certificate, _certificatePin, jsonRequest, true);

                headers.Add("clientToken", _deviceToken);
                headers.Add("X-Signature", signedJson);

                Func<NetworkingResponse> fQuery = () => { headers["clientToken"] = _deviceToken; return Networking.SendPostRequest(dropoutRequest, jsonRequest, headers); };
                NetworkingResponse response = ExecuteRequest(fQuery);
                // As in PostAggregation, the code only picks between the server's error text and
                // the success text; true is returned whenever the body parses.
                errorMessage = response.GlobalError.Error;
                SuzReportResponse result = JsonConvert.DeserializeObject<SuzReportResponse>(response.Body);
                _log.Error("<<<Отчет об отбраковке успешно отправлен в СУЗ");
                if (response.GlobalError.ErrorCode == 0)
                {
                    errorMessage = $"Отчет об отбраковке {result.ReportId} успешно отправлен в СУЗ";
                }
                dropoutReportId = result.ReportId;
                _log.Debug(">>>Отчет об отбраковке успешно отправлен в СУЗ");
                return true;
            }
            catch (Exception err)
            {
                _log.Error("<<<Ошибка при отправке отчета об отбраковке в СУЗ", err);
                errorMessage = "Ошибка при отправке отчета об отьраковке в СУЗ";
                dropoutReportId = "";
                return false;
            }
        }

        /// <summary>
        /// Получить список активных заказов
        /// </summary>
        /// <param name="errorMessage">OUT-параметр ошибки</param>
        /// <returns></returns>
        public List<OrderSummaryInfo> GetActiveOrders(out string errorMessage)
        {
            string ordersStatusRequest;
            errorMessage = string.Empty;
            try
            {
                _log.Debug(">>>Запрос на получение активных заказов");
                // Same URL as PostOrderRequest, read with GET, which lists the orders together
                // with their buffers.
                ordersStatusRequest = _requests.GetOrdersStatusRequest();

                Func<NetworkingResponse> fQuery = () => Networking.SendGetRequest(ordersStatusRequest, HttpHeaders);
                NetworkingResponse response = ExecuteRequest(fQuery);
                var body = response.Body;

                errorMessage = response.GlobalError.Error;
                OrdersStatus orderStatusResult = JsonConvert.DeserializeObject<OrdersStatus>(body);
                // "G" formats the enum as its member name, so only orders whose status string is
                // exactly "CLOSED" are dropped. Every other status, including unrecognised ones,
                // counts as active.
                var activeOrders = orderStatusResult.OrdersInfo.Where(o => o.OrderStatus != OrderStatus.CLOSED.ToString("G"));

                List<OrderSummaryInfo> ordersResult = new List<OrderSummaryInfo>();
                foreach (var order in activeOrders)
                {
                    List<BufferInfo> buffers = new List<BufferInfo>();
                    // One extra GET per buffer. These go straight to Networking rather than
                    // through ExecuteRequest, so they get no renewal of their own; they do use any
                    // token the list call above has just renewed.
                    foreach (var product in order.Buffers)
                    {
                        // A failing buffer request is logged and skipped, so its order still
                        // appears with fewer buffers. For example, an order with gtins g1 and g2
                        // whose g2 request throws comes back with one BufferInfo.
                        try
                        {
                            var bufferRequest = _requests.GetBufferStatusRequest(order.OrderId, product.Gtin);
                            var bufferResponse = Networking.SendGetRequest(bufferRequest, HttpHeaders);

                            BufferInfo bufferInfo = JsonConvert.DeserializeObject<BufferInfo>(bufferResponse.Body);
                            buffers.Add(bufferInfo);
                        }
                        catch (Exception err)
                        {
                            _log.Error($"Ошибка при получении информации о заказе OrderId={order.OrderId}, Gtin={product.Gtin}", err);
                        }
                    }
                    // The rebuilt summary keeps the listing's id, timestamp and status, but its
                    // buffers are the fresh per-gtin details fetched above.
                    var fullOrder = new OrderSummaryInfo() { OrderId = order.OrderId, CreatedTimestamp = order.CreatedTimestamp, Buffers = buffers.ToArray(), OrderStatus = order.OrderStatus };
                    ordersResult.Add(fullOrder);
                }
                // Log summary of ids with buffer counts. For example, two orders with 2 and 0
                // buffers give "o1 (2), o2 (0)".
                var list = string.Join(", ", ordersResult.Select(o => $"{o.OrderId} ({o.Buffers.Length})"));
                _log.Debug($"<<<Получены активные заказы {ordersResult.Count} шт: {list}");
                return ordersResult;
            }
            catch (Exception err)
            {
                _log.Error("<<<Ошибка при получении активных заказов КМ", err);
                throw;
            }
        }

        /// <summary>
        /// Получить информацию о статусе буфера
        /// </summary>
        /// <param name="orderId">Идентификатор заказа</param>
        /// <param name="gtin">Gtin номер</param>
        /// <returns></returns>
        public BufferInfo GetBufferInfoByOrderAndGtin(string orderId, string gtin)
        {
            try
            {
                // A single direct GET without ExecuteRequest. Any exception is logged and turned
                // into null, so null means the lookup failed.
                var getBufferRequest = _requests.GetBufferStatusRequest(orderId, gtin);
                var bufferResponse = Networking.SendGetRequest(getBufferRequest, HttpHeaders);

                return JsonConvert.DeserializeObject<BufferInfo>(bufferResponse.Body);
            }
            catch (Exception err)
            {
                _log.Error($"Ошибка при получении информации о подзаказе OrderId={orderId}, Gtin={gtin}", err);
            }

            return null;
        }

        /// <summary>
        /// Получить информацию об активных заказах 
        /// </summary>
        /// <param name="orders">Информация об активных заказах</param>
        /// <param name="errorMessage">OUT-параметр с ошибкой</param>
        /// <returns></returns>
        public List<OrderSummaryInfo> GetActiveOrdersByOrderInfos(OrderSummaryInfo[] orders, out string errorMessage)
        {
            errorMessage = string.Empty;
            try
            {
                // The orders come from the caller rather than from the orders endpoint. No status
                // filter is applied, and errorMessage stays empty.
                _log.Debug(">>>Получение заказов из БД");
                List<OrderSummaryInfo> ordersResult = new List<OrderSummaryInfo>();

                // A null orders array, or an order with null Buffers, throws inside the outer try
                // and is logged and rethrown.
                foreach (var order in orders)
                {
                    List<BufferInfo> buffers = new List<BufferInfo>();
                    foreach (var product in order.Buffers)
                    {
                        try
                        {
                            // Same per-buffer refresh as GetActiveOrders: a direct GET per gtin,
                            // with failures logged and skipped.
                            var bufferRequest = _requests.GetBufferStatusRequest(order.OrderId, product.Gtin);
                            var bufferResponse = Networking.SendGetRequest(bufferRequest, HttpHeaders);

                            BufferInfo bufferInfo = JsonConvert.DeserializeObject<BufferInfo>(bufferResponse.Body);
                            buffers.Add(bufferInfo);
                        }
                        catch (Exception err)
                        {
                            _log.Error($"Ошибка при получении информации о заказе OrderId={order.OrderId}, Gtin={product.Gtin}", err);
                        }
                    }
                    // Only the buffers change; id, timestamp and status are copied from the
                    // caller's order.
                    var fullOrder = new OrderSummaryInfo() { OrderId = order.OrderId, CreatedTimestamp = order.CreatedTimestamp, Buffers = buffers.ToArray(), OrderStatus = order.OrderStatus };
                    ordersResult.Add(fullOrder);
                }
                var list = string.Join(", ", ordersResult.Select(o => $"{o.OrderId} ({o.Buffers.Length})"));
                _log.Debug($"<<<Получены активные заказы {ordersResult.Count} шт: {list}");
                return ordersResult;
            }
            catch (Exception err)
            {
                _log.Error("<<<Ошибка при получении активных заказов КМ", err);
                throw;
            }
        }

        /// <summary>
        /// Получить информацию об агрегации
        /// </summary>
        /// <param name="errorMessage">OUT-параметр с ошибкой</param>
        /// <param name="unitSerialNumber">Серийный номер упаковки</param>
        /// <returns></returns>
        public AggregationInfo GetAggregationInfo(out string errorMessage, string unitSerialNumber)
        {
            string aggregationInfoRequest;
            errorMessage = string.Empty;
            try
            {
                _log.Debug(">>>Запрос на получение статуса заказа");
                // unitSerialNumber becomes a query value on the aggregation info URL.
                aggregationInfoRequest = _requests.GetAggregationInfoRequest(unitSerialNumber);

                Func<NetworkingResponse> fQuery = () => Networking.SendGetRequest(aggregationInfoRequest, HttpHeaders);

                NetworkingResponse response = ExecuteRequest(fQuery);
                var body = response.Body;
                // errorMessage carries the final error text, and the body is parsed as
                // AggregationInfo whatever the code.
                errorMessage = response.GlobalError.Error;
                return JsonConvert.DeserializeObject<AggregationInfo>(body);
            }
            catch (Exception err)
            {
                _log.Error("<<<Ошибка при получении статуса заказа", err);
                throw;
            }
        }

        /// <summary>
        /// Получить статус отчета
        /// </summary>
        /// <param name="errorMessage">OUT-параметр с ошибкой</param>
        /// <param name="reportId">Идентификатор получаемого отчета</param>
        /// <returns></returns>
        public string GetReportStatus(out string errorMessage, string reportId)
        {
            string reportStatusRequest;
            errorMessage = string.Empty;
            try
            {
                _log.Debug(">>>Запрос на получение статуса заказа");
                // reportId becomes a query value; the GET goes through ExecuteRequest, like the
                // other status reads.
                reportStatusRequest = _requests.GetReportStatusRequest(reportId);

                Func<NetworkingResponse> fQuery = () => Networking.SendGetRequest(reportStatusRequest, HttpHeaders);

                NetworkingResponse response = ExecuteRequest(fQuery);
                var body = response.Body;

                errorMessage = response.GlobalError.Error;
                var stat = JsonConvert.DeserializeObject<ReportStatus>(body);
                // Only the PrintReportStatus string is returned; the rest of the parsed
                // ReportStatus is discarded.
                return stat.PrintReportStatus;
            }
            catch (Exception err)
            {
                _log.Error("<<<Ошибка при получении статуса заказа", err);
                throw;
            }
        }

        /// <summary>
        /// Получить КМ
        /// </summary>
        /// <param name="errorMessage">OUT-параметр с ошибкой</param>
        /// <param name="orderId">Идентификатор заказа</param>
        /// <param name="gtin">gtin-номер</param>
        /// <param name="quantity">Кол-во кодов маркировки</param>
        /// <returns></returns>
        public MarkingCodesPackage GetMarkingCodes(out string errorMessage, string orderId, string gtin, int quantity)
        {

            string markingCodesRequest;
            errorMessage = string.Empty;
            try
            {
                _log.Debug($">>>Запрос на получение КМ из заказа OrderId={orderId}, Gtin={gtin}");
                // No lastBlockId is passed, so the optional parameter stays empty and the URL
                // omits it. For example, order "o1", gtin "g" and quantity 10 end in
                // "&orderId=o1&gtin=g&quantity=10".
                markingCodesRequest = _requests.GetMarkingCodesRequest(orderId, gtin, quantity);

                Func<NetworkingResponse> fQuery = () => Networking.SendGetRequest(markingCodesRequest, HttpHeaders);

                NetworkingResponse response = ExecuteRequest(fQuery);
                // A null return means failure: the global error is checked first, then the field
                // error, and each puts its own text into errorMessage.
                if (response.GlobalError.ErrorCode != 0)
                {
                    errorMessage = response.GlobalError.Error;
                    return null;
                }

                if (response.FieldError.ErrorCode != 0)
                {
                    errorMessage = response.FieldError.FieldErrorDescr;
                    return null;
                }

                MarkingCodesPackage markingCodes = JsonConvert.DeserializeObject<MarkingCodesPackage>(response.Body);

                // Both codes are zero at this point, so this copies the error text of a successful
                // response.
                errorMessage = response.GlobalError.Error;
                // The log records how many codes this package holds and its block id.
                _log.Debug($"<<<Получены КМ из заказа OrderId={orderId}, Gtin={gtin}, КМ={markingCodes.Codes.Length} шт, BlockId={markingCodes.BlockId}");
                return markingCodes;
            }
            catch (Exception err)
            {
                _log.Error($"<<<Ошибка при получении КМ из заказа OrderId={orderId}, Gtin={gtin}, запрашиваемое количество КМ={quantity}", err);
                throw;
            }
        }

        /// <summary>
        /// Отправка запроса
        /// </summary>
        /// <param name="subRequest">Запрос</param>
        /// <returns></returns>
        public string SendGetRequest(string subRequest)
        {
            try
            {
                _log.Debug($">>>Отправка GET-запроса {subRequest}");
                // subRequest is resolved against the server Uri by standard Uri rules, so a value
                // starting with "/" replaces the server address's whole path. It uses plain
                // HttpHeaders and gets no token renewal.
                var response = Networking.SendGetRequest(_requests.GetRequest(subRequest), HttpHeaders);
                _log.Debug($"<<<Ответ получен");

                return response.Body;
            }
            catch (Exception err)
            {
                _log.Error("<<<Ошибка при выполнении запроса", err);
                // Errors come back in the return value itself: "Ошибка: " plus the exception
                // message in place of a body, so callers can only tell the two apart by content.
                return "Ошибка: " + err.Message;
            }
        }

        /// <summary>
        /// Класс для работы с запросами
        /// </summary>
        internal class RequestsProvider
        {
            /// <summary>
            /// Сервер аутентификации
            /// </summary>
            private Uri _authServer;

            /// <summary>
            /// Сервер СУЗ
            /// </summary>
            private Uri _serverSuz;

            /// <summary>
            /// Наименование категории продукта
            /// </summary>
            public string _productCategoryName;

            /// <summary>
            /// Идентификатор владельца КМ
            /// </summary>
            private string _omsId;

            /// <summary>
            /// Уникальный идентификатор подключения
            /// </summary>
            private string _deviceConnectionId;

            /// <summary>
            /// Конструктор
            /// </summary>
            /// <param name="authServerAddress">Адрес сервера аутентификации</param>
            /// <param name="deviceConnectionId">Уникальный идентификатор подключения</param>
            /// <param name="serverAddress">Адрес сервера СУЗ</param>
            /// <param name="serverPort">Порт</param>
            /// <param name="productCategory">Категория товаров</param>
            /// <param name="omsId">Идентификатор владельца кодов маркировки</param>
            public RequestsProvider(string authServerAddress, string deviceConnectionId, string serverAddress, string serverPort, CrptProductCategory productCategory, string omsId)
            {
                // The authentication server address is used as given; only the order server
                // address takes the separate port.
                var uriAuth = new UriBuilder(authServerAddress);
                _authServer = uriAuth.Uri;
                _deviceConnectionId = deviceConnectionId;

                var uri = new UriBuilder(serverAddress);
                // A port string that does not parse as an integer (null, empty or text) is
                // ignored, and the port UriBuilder derived from the address stays.
                if (int.TryParse(serverPort, out var port))
                {
                    uri.Port = port;
                }
                _serverSuz = uri.Uri;

                // Maps the category enum to the path segment used in every order-server URL.
                // SetProductCategory can later overwrite the result with any string.
                switch (productCategory)
                {
                    case CrptProductCategory.Shoes:
                        _productCategoryName = "shoes";
                        break;

                    case CrptProductCategory.Clothes:
                        _productCategoryName = "lp";
                        break;

                    case CrptProductCategory.Tires:
                        _productCategoryName = "tires";
                        break;
                    case CrptProductCategory.Milk:
                        _productCategoryName = "milk";
                        break;
                    case CrptProductCategory.Water:
                        _productCategoryName = "water";
                        break;
                    case CrptProductCategory.Beer:
                        _productCategoryName = "beer";
                        break;
                    case CrptProductCategory.Wheelchairs:
                        _productCategoryName = "wheelchairs";
                        break;
                    case CrptProductCategory.Bio:
                        _productCategoryName = "bio";
                        break;
                    case CrptProductCategory.Antiseptic:
                        _productCategoryName = "antiseptic";
                        break;
                    case CrptProductCategory.Perfum:
                        _productCategoryName = "perfum";
                        break;
                    // Any other enum value throws, which also aborts the SuzProcessor constructor
                    // that created this provider.
                    default:
                        throw new Exception($"Указана неподдерживаемая категория товаров: {productCategory}");
                }
                _omsId = omsId;
            }

            /// <summary>
            /// Получить запрос
            /// </summary>
            /// <param name="subRequest">Подзапрос</param>
            /// <returns></returns>
            internal string GetRequest(string subRequest)
                => new Uri(_serverSuz, subRequest).ToString();

            /// <summary>
            /// Подготовка запроса для прверки подключения
            /// </summary>
            /// <returns></returns>
            internal string GetCheckConnectionRequest()
                => new Uri(_serverSuz, "/api/v2/" + _productCategoryName + "/ping?omsId=" + _omsId).ToString();

            /// <summary>
            /// Подготовка запроса для получения ключа аутентификации
            /// </summary>
            /// <returns></returns>
            internal string GetSuzAuthKeyRequest()
                => new Uri(_authServer, "/api/v3/true-api/auth/key").ToString();

            /// <summary>
            /// Подготовка запроса для получения токена аутентификации
            /// </summary>
            /// <returns></returns>
            internal string GetSuzTokenRequest()
                => new Uri(_authServer, "/api/v3/true-api/auth/simpleSignIn/" + _deviceConnectionId).ToString();

            /// <summary>
            /// Подготовка запроса на получение списка заказов
            /// </summary>
            /// <returns></returns>
            internal string GetOrdersStatusRequest()
                => new Uri(_serverSuz, "/api/v2/" + _productCategoryName + "/orders?omsId=" + _omsId).ToString();

            /// <summary>
            /// Подготовка запроса на получение статуса отчета
            /// </summary>
            /// <param name="reportId">Идентификатор отчета</param>
            /// <returns></returns>
            internal string GetReportStatusRequest(string reportId)
                => new Uri(_serverSuz, "/api/v2/" + _productCategoryName + "/report/info?omsId=" + _omsId + "&reportId=" + reportId).ToString();

            /// <summary>
            /// Подготовка запроса на получение инфомации об агрегации
            /// </summary>
            /// <param name="unitSerialNumber">Серийный номер</param>
            /// <returns></returns>
            internal string GetAggregationInfoRequest(string unitSerialNumber)
                => new Uri(_serverSuz, "/api/v2/" + _productCategoryName + "/aggregation/info?omsId=" + _omsId + "&unitSerialNumber=" + unitSerialNumber).ToString();

            /// <summary>
            /// Подготовка запроса на получение статуса буфера
            /// </summary>
            /// <returns></returns>
            internal string GetBufferStatusRequest(string orderId, string gtin)
                => new Uri(_serverSuz, "/api/v2/" + _productCategoryName + $"/buffer/status?omsId={_omsId}&orderId={orderId}&gtin={gtin}").ToString();

            /// <summary>
            /// Подготовка запроса на получение КМ
            /// </summary>
            /// <param name="orderId">Идентификатор заказа</param>
            /// <param name="gtin">gtin-номер</param>
            /// <param name="quantity">Кол-во кодов маркировки</param>
            /// <param name="lastBlockId">Идентификатор последнего полученного блока</param>
            /// <returns></returns>
            internal string GetMarkingCodesRequest(string orderId, string gtin, int quantity, string lastBlockId = "")
            {
                // The path starts with "/", so it replaces any path in the configured server
                // address; only scheme, host and port are kept.
                var request = new Uri(_serverSuz, "/api/v2/" + _productCategoryName + $"/codes?omsId={_omsId}&orderId={orderId}&gtin={gtin}&quantity={quantity.ToString()}").ToString();
                // lastBlockId is appended only when non-empty. For example, "b1" adds
                // "&lastBlockId=b1" after the quantity; GetMarkingCodes never passes one.
                if (!string.IsNullOrEmpty(lastBlockId))
                {
                    request = request + "&lastBlockId=" + lastBlockId;
                }
                return request;
            }


            /// <summary>
            /// Подготовка запроса на отправку заказа
            /// </summary>
            /// <returns></returns>
            internal string PostOrderRequest()
                => new Uri(_serverSuz, "/api/v2/" + _productCategoryName + "/orders?omsId=" + _omsId).ToString();

            /// <summary>
            /// Подготовка запроса на регистрацию решения
            /// </summary>
            /// <returns></returns>
            internal string PostIntegrationRequest()
                => new Uri(new Uri("https://suz-integrator.crpt.ru"), "/api/v2/integration/connection" + "?omsId=" + _omsId).ToString();

            /// <summary>
            /// Подготовка запроса на закрытие заказа
            /// </summary>
            /// <param name="orderId">Идентификатор заказа</param>
            /// <returns></returns>
            internal string CloseOrderRequest(string orderId)
                => new Uri(_serverSuz, "/api/v2/" + _productCategoryName + "/buffer/close?orderId=" + orderId + "&omsId=" + _omsId).ToString();

            /// <summary>
            /// Подготовка запроса на закрытие подзаказа
            /// </summary>
            /// <param name="orderId">Идентификатор заказа</param>
            /// <param name="gtin">Gtin номер</param>
            /// <returns></returns>
            internal string CloseProductOrderRequest(string orderId, string gtin)
                => new Uri(_serverSuz, "/api/v2/" + _productCategoryName + "/buffer/close?orderId=" + orderId + "&gtin=" + gtin + "&omsId=" + _omsId).ToString();

            /// <summary>
            /// Подготовка запроса на получение квитанции
            /// </summary>
            /// <returns></returns>
            internal string GetReceiptsRequest(string docId)
                => new Uri(_serverSuz, "/api/v2/" + _productCategoryName + $"/receipts/receipt?omsId={_omsId}&resultDocId=" + docId).ToString();

            /// <summary>
            /// Подготовка запроса на регистрацию отчета о нанесении
            /// </summary>
            /// <returns></returns>
            internal string UtilisationRequest()
                => new Uri(_serverSuz, "/api/v2/" + _productCategoryName + $"/utilisation?omsId={_omsId}").ToString();

            /// <summary>
            /// Подготовка запроса на регистрацию отчета об отбраковке
            /// </summary>
            /// <returns></returns>
            internal string DropoutRequest()
                => new Uri(_serverSuz, "/api/v2/" + _productCategoryName + $"/dropout?omsId={_omsId}").ToString();

            /// <summary>
            /// Подготовка запроса на регистрацию отчета об аггрегации
            /// </summary>
            /// <returns></returns>
            internal string AggregationRequest()
                => new Uri(_serverSuz, "/api/v2/" + _productCategoryName + $"/aggregation?omsId={_omsId}").ToString();
        }
    }
}
