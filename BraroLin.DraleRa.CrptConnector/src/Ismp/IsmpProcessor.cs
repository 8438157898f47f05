/*
 * Wraps an HTTP API for product marking. It gets a bearer token by signing a challenge string
 * issued by the server with a certificate. With that token it searches product catalogues, sends
 * signed documents, and queries documents, participants, balances and product cards. Most
 * operations call Login first, which reuses the cached _token for up to an hour. HttpHeaders
 * rebuilds the Authorization header from _token on each access, so every request carries the token
 * current at send time. The request methods log a failure and rethrow it, while CheckConnection
 * and the file helpers return false, and GetProductFromKmt and SendRequest return a fallback
 * string.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using BraroLin.DraleRa.CrptConnector.CommonModel;
using BraroLin.DraleRa.CrptConnector.Cryptography;
using BraroLin.DraleRa.CrptConnector.Ismp.ApiObjects;
using BraroLin.DraleRa.CrptConnector.Ismp.Model;
using BraroLin.DraleRa.CrptConnector.TrueApi.ApiObjects;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace BraroLin.DraleRa.CrptConnector.Ismp
{
    /// <summary>
    /// Процессор для работы с API ИСМП
    /// </summary>
    public class IsmpProcessor
    {
        /// <summary>
        /// Логгирование событий
        /// </summary>
        private readonly log4net.ILog _log;

        /// <summary>
        /// Токен для работы с ИСМП
        /// </summary>
        public string _token;

        /// <summary>
        /// Дата/время последнего получения токена
        /// </summary>
        private DateTime _tokenDate;

        /// <summary>
        /// Поставщик криптосервиса
        /// </summary>
        public CryptoProvider _cryptoProvider;

        /// <summary>
        /// Сертификат (контейнер) с закрытым ключом ЭЦП для формирования подписи документа
        /// </summary>
        public Certificate _certificate;

        /// <summary>
        /// PIN-код для доступа к сертификату
        /// </summary>
        public string _certificatePin;

        /// <summary>
        /// Адреса серверов с URL и API
        /// </summary>
        private string _authServer, _markingServer, _kmtServer, _edoServer;



        /// <summary>
        /// Настройка для сериализации/десериализации JSON
        /// </summary>
        private JsonSerializerSettings _serializerSettings;


        /// <summary>
        /// API для работы с ИСМП
        /// </summary>
        private const string authKey = "/api/v3/true-api/auth/key";
        /// <summary>
        /// Target of the second login step: it receives the challenge uuid together with the
        /// signature of the challenge data and answers with the token.
        /// </summary>
        private const string auth = "/api/v3/true-api/auth/simpleSignIn";
        private const string search = "/api/v3/product/search";
        private const string createDocument = "/api/v3/true-api/lk/documents/create";
        /// <summary>
        /// Used by GetDocument, which appends a query of the form
        /// "?pg=&lt;group&gt;&amp;number=&lt;value&gt;".
        /// </summary>
        private const string getDocument = "/api/v4/true-api/doc/list";

        /// <summary>
        /// API для работы с Суз
        /// </summary>
        private const string authKeySuz = "/api/v3/auth/cert/key";
        private const string authSuz = "/api/v3/auth/cert/";
        /// <summary>
        /// Ends in "gtin=", so GetProductFromKmt appends the GTIN directly as the query value.
        /// </summary>
        private const string product = "/v3/product?gtin=";
        /// <summary>
        /// Ends with a slash so that GetParticipant can append the INN as the last path segment
        /// before its "?pg=" query.
        /// </summary>
        private const string getParticipant = "/api/v3/facade/participants/";

        /// <summary>
        /// API для работы с ТРУ
        /// </summary>
        private const string getBalance = "/api/v3/true-api/elk/product-groups/balance?productGroupId=";
        /// <summary>
        /// Already carries a query string with a fixed page 0 and limit 20, so any further
        /// parameter added later must start with "&amp;" and not "?".
        /// </summary>
        private const string getNomenclature = @"/api/v4/true-api/product/gtin?includeSubaccount=true&limit=20&page=0";
        /// <summary>
        /// Receives a POST whose body lists GTINs, built by GetTrueCrptNomenclatures from the
        /// results of the getNomenclature request.
        /// </summary>
        private const string searchTrue = "/api/v4/true-api/product/info";
        private const string createTrueDocument = "/api/v4/true-api/lk/documents/create";

        /// <summary>
        /// Заголовки HTTP-запросов
        /// </summary>
        private Dictionary<string, string> HttpHeaders => new Dictionary<string, string>
        {
            {"Authorization", "Bearer " + _token}
        };

        /// <summary>
        /// Stores the signing material and three base server addresses. Authentication and the
        /// product list requests go to authServer; document, search and participant requests go to
        /// markingServer; product card lookups go to kmtServer.
        /// </summary>
        public IsmpProcessor(CryptoProvider cryptoProvider, Certificate certificate, string certificatePin, string authServer, string markingServer, string kmtServer)
        {
            _log = Logging.GetLogger(this.GetType());
            _cryptoProvider = cryptoProvider;
            _certificate = certificate;
            _certificatePin = certificatePin;
            _authServer = authServer;
            _markingServer = markingServer;
            _kmtServer = kmtServer;

            // Формирование настроек для сериализации/десериализации JSON
            _serializerSettings = new JsonSerializerSettings();
            // Camel-case names apply only where these settings are passed, which is to outgoing
            // request bodies. Responses are read with JsonConvert defaults, which match property
            // names case-insensitively.
            _serializerSettings.ContractResolver = new CamelCasePropertyNamesContractResolver();
        }

        /// <summary>
        /// Runs a two-step challenge login. It fetches a uuid and data string, signs the data with
        /// the certificate, and posts both back to get a token. It then caches the token together
        /// with the time it was obtained. Every API method here calls it before building headers,
        /// because HttpHeaders reads _token at the moment it is accessed.
        /// </summary>
        internal void Login(bool alwaysLogin = false)
        {
            // Until the first login, _tokenDate holds DateTime.MinValue, so the age here is huge
            // and the first call always goes to the server.
            var tokenAge = DateTime.Now - _tokenDate;
            var delta = tokenAge.TotalHours;

            // Использование имеющегося токена, если с момента последней авторизации прошло не более 1 часа
            if (!String.IsNullOrEmpty(_token) && delta <= 1 && !alwaysLogin)
                return;

            // Получение ключа аутентификации (строки, что необходимо закриптировать для доступа к API)
            string dataString;
            Guid uuid;

            // The challenge request is sent without the Authorization header, since no valid token
            // may exist yet.
            var responseKey = Networking.SendGetRequest(Networking.GetApiUrl(_authServer, authKey));
            var responseKeyResponse = JsonConvert.DeserializeObject<AuthRequestResponse>(responseKey.Body);
            dataString = responseKeyResponse?.Data;

            // Signs the challenge data with the last argument false, whereas the document methods
            // below pass true for the same parameter.
            var cryptedString = Cryptography.Cryptography.SignString(_cryptoProvider, _certificate, _certificatePin, dataString, false);
            // Uuid is read without the null guard used on the line above, so a key response that
            // deserializes to null ends the login with an exception instead of producing a null
            // token.
            uuid = responseKeyResponse.Uuid;

            var tokenRequestObject = new AuthRequestResponse
            {
                Uuid = uuid,
                Data = cryptedString
            };

            // Запрос токена
            var tokenRequestString = JsonConvert.SerializeObject(tokenRequestObject, _serializerSettings);

            var tokenResponse = Networking.SendPostRequest(Networking.GetApiUrl(_authServer, auth), tokenRequestString);
            var tokenResponseResponse = JsonConvert.DeserializeObject<TokenResponse>(tokenResponse.Body);
            // If the token response deserializes to null, _token becomes null. The empty-token
            // test above then forces a fresh login on the next call, even though _tokenDate is
            // updated below.
            _token = tokenResponseResponse?.Token;

            _tokenDate = DateTime.Now;
        }

        /// <summary>
        /// Forces a fresh login regardless of the cached token and reduces the outcome to a
        /// boolean. Any exception during the exchange is logged and yields false.
        /// </summary>
        public bool CheckConnection()
        {
            try
            {
                Login(true);

                _log.Debug("Выполнено успешное подключение к ИСМП");

                return true;
            }
            catch (Exception ex)
            {
                _log.Error("Ошибка при подключении к ИСМП", ex);

                return false;
            }
        }

        /// <summary>
        /// Пример вывода товаров из справочника
        /// </summary>
        /// <returns></returns>
        public IEnumerable<CrptNomenclatureBase> GetCrptNomenclatures(CrptProductCategory productCategory)
        {
            try
            {
                // Login may replace _token, so it has to run before HttpHeaders is read for the
                // request below.
                Login();

                var requestUrl = search;

                // Maps the category to the pg query value. Clothes is sent as "lp" here, while the
                // document-creation methods send "clothes". A category with no case adds no pg
                // parameter.
                switch (productCategory)
                {
                    case CrptProductCategory.Shoes:
                        requestUrl += "?pg=shoes";
                        break;

                    case CrptProductCategory.Clothes:
                        requestUrl += "?pg=lp";
                        break;

                    case CrptProductCategory.Tires:
                        requestUrl += "?pg=tires";
                        break;

                    case CrptProductCategory.Milk:
                        requestUrl += "?pg=milk";
                        break;

                    case CrptProductCategory.Water:
                        requestUrl += "?pg=water";
                        break;

                    case CrptProductCategory.Perfum:
                        requestUrl += "?pg=perfumery";
                        break;

                    case CrptProductCategory.Beer:
                        requestUrl += "?pg=beer";
                        break;

                    case CrptProductCategory.Wheelchairs:
                        requestUrl += "?pg=wheelchairs";
                        break;

                    case CrptProductCategory.Bio:
                        requestUrl += "?pg=bio";
                        break;

                    case CrptProductCategory.Antiseptic:
                        requestUrl += "?pg=antiseptic";
                        break;
                }

                // Example for Milk: the path becomes "/api/v3/product/search?pg=milk&limit=N",
                // where N is Consts.IsmpNomenclatureLimit.
                requestUrl += $"&limit={Consts.IsmpNomenclatureLimit}";

                var response = Networking.SendGetRequest(Networking.GetApiUrl(_markingServer, requestUrl), HttpHeaders);

                // Declared dynamic so that each branch can hold a differently typed
                // ProductsResponse<T>. Results is bound at run time and returned as a sequence of
                // CrptNomenclatureBase.
                dynamic nomenclatures = null;

                switch (productCategory)
                {
                    case CrptProductCategory.Shoes:
                        nomenclatures = JsonConvert.DeserializeObject<ProductsResponse<CrptNomenclatureShoes>>(response.Body);
                        break;

                    case CrptProductCategory.Clothes:
                        nomenclatures = JsonConvert.DeserializeObject<ProductsResponse<CrptNomenclatureClothes>>(response.Body);
                        break;

                    case CrptProductCategory.Tires:
                        nomenclatures = JsonConvert.DeserializeObject<ProductsResponse<CrptNomenclatureTires>>(response.Body);
                        break;

                    case CrptProductCategory.Milk:
                        nomenclatures = JsonConvert.DeserializeObject<ProductsResponse<CrptNomenclatureMilk>>(response.Body);
                        break;

                    case CrptProductCategory.Water:
                        nomenclatures = JsonConvert.DeserializeObject<ProductsResponse<CrptNomenclatureWater>>(response.Body);
                        break;

                    case CrptProductCategory.Perfum:
                        nomenclatures = JsonConvert.DeserializeObject<ProductsResponse<CrptNomenclaturePerfum>>(response.Body);
                        break;

                    case CrptProductCategory.Beer:
                        nomenclatures = JsonConvert.DeserializeObject<ProductsResponse<CrptNomenclatureBeer>>(response.Body);
                        break;

                    case CrptProductCategory.Wheelchairs:
                        nomenclatures = JsonConvert.DeserializeObject<ProductsResponse<CrptNomenclatureWheelchairs>>(response.Body);
                        break;

                    case CrptProductCategory.Bio:
                        nomenclatures = JsonConvert.DeserializeObject<ProductsResponse<CrptNomenclatureBio>>(response.Body);
                        break;
                    case CrptProductCategory.Antiseptic:
                        nomenclatures = JsonConvert.DeserializeObject<ProductsResponse<CrptNomenclatureAntiseptic>>(response.Body);
                        break;
                    default:
                        nomenclatures = JsonConvert.DeserializeObject<ProductsResponse<CrptNomenclatureBase>>(response.Body);
                        break;
                }

                // If the body deserializes to null, the method returns null instead of an empty
                // sequence.
                return nomenclatures?.Results;

            }
            catch (Exception ex)
            {
                _log.Error("Ошибка при получении номенклатуры (списка товаров) из ИСМП", ex);

                throw;
            }
        }
        /// <summary>
        /// Пример вывода товаров из справочника
        /// </summary>
        /// <returns></returns>
        public IEnumerable<CrptNomenclatureBase> GetTrueCrptNomenclatures(CrptProductCategory productCategory)
        {
            // Searches through the list endpoint on the auth server instead of the marking server.
            // It first lists GTINs for the group, keeps those with status "published" or "draft",
            // and then posts that list to searchTrue to get full product cards. Only the first
            // page of at most 20 GTINs is read, because getNomenclature fixes page and limit.
            try
            {
                Login();

                var requestUrl = getNomenclature;

                // Same category mapping as in GetCrptNomenclatures, but prefixed with "&" because
                // getNomenclature already contains a query string.
                switch (productCategory)
                {
                    case CrptProductCategory.Shoes:
                        requestUrl += "&pg=shoes";
                        break;

                    case CrptProductCategory.Clothes:
                        requestUrl += "&pg=lp";
                        break;

                    case CrptProductCategory.Tires:
                        requestUrl += "&pg=tires";
                        break;

                    case CrptProductCategory.Milk:
                        requestUrl += "&pg=milk";
                        break;

                    case CrptProductCategory.Water:
                        requestUrl += "&pg=water";
                        break;

                    case CrptProductCategory.Perfum:
                        requestUrl += "&pg=perfumery";
                        break;

                    case CrptProductCategory.Beer:
                        requestUrl += "&pg=beer";
                        break;

                    case CrptProductCategory.Wheelchairs:
                        requestUrl += "&pg=wheelchairs";
                        break;

                    case CrptProductCategory.Bio:
                        requestUrl += "&pg=bio";
                        break;

                    case CrptProductCategory.Antiseptic:
                        requestUrl += "&pg=antiseptic";
                        break;
                }
                GtinInfoResponse response;
                // Failures in this inner block are logged here and then again by the outer catch,
                // so a single failure produces two log entries.
                try
                {
                    Login();
                    response = JsonConvert.DeserializeObject<GtinInfoResponse>(Networking.SendGetRequest(Networking.GetApiUrl(_authServer, requestUrl), HttpHeaders).Body);
                }
                catch (Exception ex)
                {
                    _log.Error("Ошибка при полчении документов", ex);

                    throw;
                }

                requestUrl = searchTrue;

                int i = 0; 
                GtinsRequest requestObject = new GtinsRequest();
                // The array is sized to the number of matching items and then filled in order by
                // the loop. Example: statuses [published, archived, draft] give a length of 2
                // holding the first and third GTINs.
                requestObject.Gtins = new string[response.Results.Where(p => p.GoodStatus == "published" || p.GoodStatus == "draft").Count()];
                foreach (GtinInfo g in response.Results)
                {
                    if (g.GoodStatus == "published" || g.GoodStatus == "draft")
                    {
                        requestObject.Gtins[i] = g.Gtin;
                        i++;
                    }
                }
                var requestString = JsonConvert.SerializeObject(requestObject, _serializerSettings);

                // The POST body is camel-cased, so the Gtins property goes out as "gtins".
                var productInfoResponse = Networking.SendPostRequest(Networking.GetApiUrl(_authServer, requestUrl), requestString, HttpHeaders);

                dynamic nomenclatures = null;

                // Deserializes the product cards with the same per-category model choice as
                // GetCrptNomenclatures. The default branch covers categories without a specific
                // model.
                switch (productCategory)
                {
                    case CrptProductCategory.Shoes:
                        nomenclatures = JsonConvert.DeserializeObject<ProductsResponse<CrptNomenclatureShoes>>(productInfoResponse.Body);
                        break;

                    case CrptProductCategory.Clothes:
                        nomenclatures = JsonConvert.DeserializeObject<ProductsResponse<CrptNomenclatureClothes>>(productInfoResponse.Body);
                        break;

                    case CrptProductCategory.Tires:
                        nomenclatures = JsonConvert.DeserializeObject<ProductsResponse<CrptNomenclatureTires>>(productInfoResponse.Body);
                        break;

                    case CrptProductCategory.Milk:
                        nomenclatures = JsonConvert.DeserializeObject<ProductsResponse<CrptNomenclatureMilk>>(productInfoResponse.Body);
                        break;

                    case CrptProductCategory.Water:
                        nomenclatures = JsonConvert.DeserializeObject<ProductsResponse<CrptNomenclatureWater>>(productInfoResponse.Body);
                        break;

                    case CrptProductCategory.Perfum:
                        nomenclatures = JsonConvert.DeserializeObject<ProductsResponse<CrptNomenclaturePerfum>>(productInfoResponse.Body);
                        break;

                    case CrptProductCategory.Beer:
                        nomenclatures = JsonConvert.DeserializeObject<ProductsResponse<CrptNomenclatureBeer>>(productInfoResponse.Body);
                        break;

                    case CrptProductCategory.Wheelchairs:
                        nomenclatures = JsonConvert.DeserializeObject<ProductsResponse<CrptNomenclatureWheelchairs>>(productInfoResponse.Body);
                        break;

                    case CrptProductCategory.Bio:
                        nomenclatures = JsonConvert.DeserializeObject<ProductsResponse<CrptNomenclatureBio>>(productInfoResponse.Body);
                        break;
                    case CrptProductCategory.Antiseptic:
                        nomenclatures = JsonConvert.DeserializeObject<ProductsResponse<CrptNomenclatureAntiseptic>>(productInfoResponse.Body);
                        break;
                    default:
                        nomenclatures = JsonConvert.DeserializeObject<ProductsResponse<CrptNomenclatureBase>>(productInfoResponse.Body);
                        break;
                }

                return nomenclatures?.Results;

            }
            catch (Exception ex)
            {
                _log.Error("Ошибка при получении номенклатуры (списка товаров) из ИСМП", ex);

                throw;
            }
        }

        /// <summary>
        /// Writes one line per product in the form "GTIN&lt;TAB&gt;Name" using UTF-8 with a byte
        /// order mark. It returns false on any error, including a null result from
        /// GetCrptNomenclatures. Errors raised inside GetCrptNomenclatures have already been logged
        /// there.
        /// </summary>
        public bool GetCrptNomenclaturesToFile(string filePath, CrptProductCategory productCategory)
        {
            try
            {
                var nomenclatures = GetCrptNomenclatures(productCategory);

                File.WriteAllLines(filePath, nomenclatures.Select(x => $"{x?.Gtin}\t{x?.Name}"), new UTF8Encoding(true));

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Builds a document listing the given marking codes, with the participant INN taken from
        /// the current token. It signs the camel-cased JSON with the certificate and sends it as
        /// type LP_INTRODUCE_OST, with the JSON Base64-encoded.
        /// </summary>
        public void PutRemainsIntoCirculation(List<string> markingCodeStrings, CrptProductCategory productCategory)
        {
            var markingCodes = new List<MarkingCode>();
            // Parsing into MarkingCode happens before the try block, so an exception from the
            // MarkingCode constructor is not logged by this method.
            markingCodes.AddRange(markingCodeStrings.Select(x=> new MarkingCode(x)));

            try
            {
                Login();

                var requestUrl = createDocument;

                switch (productCategory)
                {
                    case CrptProductCategory.Shoes:
                        requestUrl += "?pg=shoes";
                        break;

                    case CrptProductCategory.Clothes:
                        requestUrl += "?pg=clothes";
                        break;

                    case CrptProductCategory.Tires:
                        requestUrl += "?pg=tires";
                        break;

                    case CrptProductCategory.Milk:
                        requestUrl += "?pg=milk";
                        break;

                    case CrptProductCategory.Water:
                        requestUrl += "?pg=water";
                        break;

                    case CrptProductCategory.Perfum:
                        requestUrl += "?pg=perfumery";
                        break;

                    case CrptProductCategory.Beer:
                        requestUrl += "?pg=beer";
                        break;

                    case CrptProductCategory.Wheelchairs:
                        requestUrl += "?pg=wheelchairs";
                        break;

                    case CrptProductCategory.Bio:
                        requestUrl += "?pg=bio";
                        break;

                    case CrptProductCategory.Antiseptic:
                        requestUrl += "?pg=antiseptic";
                        break;
                }

                // GetInnFromToken(_token) depends on Login having just set _token. Each code's Ki
                // is copied, and Kitu is sent as an empty string.
                var documentObject = new Document
                {
                    TradeParticipantInn = GetInnFromToken(_token),
                    ProductList = markingCodes.Select(x => new DocumentProduct
                    {
                        Ki = x.Ki,
                        Kitu = string.Empty
                    }).ToArray()
                };

                var documentString = JsonConvert.SerializeObject(documentObject, _serializerSettings);
                // The signature covers exactly documentString, the same text that is
                // Base64-encoded below. Reformatting or re-serializing the document between these
                // steps would make the two differ.
                var cryptedString = Cryptography.Cryptography.SignString(_cryptoProvider, _certificate, _certificatePin, documentString, true);

                var requestObject = new DocumentRequest
                {
                    ProductDocument = Base64Encode(documentString),
                    DocumentFormat = "MANUAL",
                    Type = "LP_INTRODUCE_OST",
                    Signature = cryptedString
                };

                var requestString = JsonConvert.SerializeObject(requestObject, _serializerSettings);
                var response = Networking.SendPostRequest(Networking.GetApiUrl(_markingServer, requestUrl), requestString, HttpHeaders);
            }
            catch (Exception ex)
            {
                _log.Error("Ошибка при вводе КМ остатков в оборот", ex);

                throw;
            }
        }

        /// <summary>
        /// Перевод строки в Base64
        /// </summary>
        /// <param name="plainText"></param>
        /// <returns></returns>
        private string Base64Encode(string plainText)
        {
            // Encodes the text as UTF-8 bytes before Base64, so non-ASCII characters take several
            // bytes. Example: "abc" becomes "YWJj".
            return System.Convert.ToBase64String(Encoding.UTF8.GetBytes(plainText));
        }

        /// <summary>
        /// Signs and sends a document supplied by the caller as ready JSON text, and returns the
        /// raw response. Ids 1 to 10 map to the same pg values as the category switches above, and
        /// any other id adds no pg parameter. The caller must pass the exact text it wants signed,
        /// because both the signature and ProductDocument are derived from it.
        /// </summary>
        public NetworkingResponse PutDocument(string documentString, int productCategoryId, string documentType)
        {
            try
            {
                Login();

                var requestUrl = createDocument;

                switch (productCategoryId)
                {
                    case 1:
                        requestUrl += "?pg=shoes";
                        break;

                    case 2:
                        requestUrl += "?pg=clothes";
                        break;

                    case 3:
                        requestUrl += "?pg=tires";
                        break;

                    case 4:
                        requestUrl += "?pg=milk";
                        break;

                    case 5:
                        requestUrl += "?pg=water";
                        break;

                    case 6:
                        requestUrl += "?pg=perfumery";
                        break;

                    case 7:
                        requestUrl += "?pg=beer";
                        break;

                    case 8:
                        requestUrl += "?pg=wheelchairs";
                        break;

                    case 9:
                        requestUrl += "?pg=bio";
                        break;

                    case 10:
                        requestUrl += "?pg=antiseptic";
                        break;
                }

                var cryptedString = Cryptography.Cryptography.SignString(_cryptoProvider, _certificate, _certificatePin, documentString, true);

                var requestObject = new DocumentRequest
                {
                    ProductDocument = Base64Encode(documentString),
                    DocumentFormat = "MANUAL",
                    Type = documentType,
                    Signature = cryptedString
                };

                var requestString = JsonConvert.SerializeObject(requestObject, _serializerSettings);
                return  Networking.SendPostRequest(Networking.GetApiUrl(_markingServer, requestUrl), requestString, HttpHeaders);
            }
            catch (Exception ex)
            {
                _log.Error("Ошибка при вводе КМ остатков в оборот", ex);

                throw;
            }
        }
        /// <summary>
        /// Looks up documents by number within a product group. Example: id 4 with number "ABC"
        /// requests "/api/v4/true-api/doc/list?pg=milk&amp;number=ABC".
        /// </summary>
        public NetworkingResponse GetDocument(int productCategoryId, string number)
        {
            try
            {
                Login();

                var requestUrl = getDocument;

                switch (productCategoryId)
                {
                    case 1:
                        requestUrl += "?pg=shoes&number=";
                        break;

                    case 2:
                        requestUrl += "?pg=clothes&number=";
                        break;

                    case 3:
                        requestUrl += "?pg=tires&number=";
                        break;

                    case 4:
                        requestUrl += "?pg=milk&number=";
                        break;

                    case 5:
                        requestUrl += "?pg=water&number=";
                        break;

                    case 6:
                        requestUrl += "?pg=perfumery&number=";
                        break;

                    case 7:
                        requestUrl += "?pg=beer&number=";
                        break;

                    case 8:
                        requestUrl += "?pg=wheelchairs&number=";
                        break;

                    case 9:
                        requestUrl += "?pg=bio&number=";
                        break;
                    case 10:
                        requestUrl += "?pg=antiseptic&number=";
                        break;
                }
                // The number is appended as given, without URL escaping.
                requestUrl += number;
                return Networking.SendGetRequest(Networking.GetApiUrl(_markingServer, requestUrl), HttpHeaders);
            }
            catch (Exception ex)
            {
                _log.Error("Ошибка при полчении документов", ex);

                throw;
            }
        }
        /// <summary>
        /// Fetches a participant by INN from the marking server. Example: id 7 with inn "123"
        /// requests "/api/v3/facade/participants/123?pg=beer". For ids outside 1 to 10 the switch
        /// appends nothing, so the INN does not enter the path.
        /// </summary>
        public NetworkingResponse GetParticipant(int productCategoryId, string inn)
        {
            try
            {
                Login();

                var requestUrl = getParticipant;

                switch (productCategoryId)
                {
                    case 1:
                        requestUrl += $"{inn}?pg=shoes";
                        break;

                    case 2:
                        requestUrl += $"{inn}?pg=clothes";
                        break;

                    case 3:
                        requestUrl += $"{inn}?pg=tires";
                        break;

                    case 4:
                        requestUrl += $"{inn}?pg=milk";
                        break;

                    case 5:
                        requestUrl += $"{inn}?pg=water";
                        break;

                    case 6:
                        requestUrl += $"{inn}?pg=perfumery";
                        break;

                    case 7:
                        requestUrl += $"{inn}?pg=beer";
                        break;

                    case 8:
                        requestUrl += $"{inn}?pg=wheelchairs";
                        break;

                    case 9:
                        requestUrl += $"{inn}?pg=bio";
                        break;

                    case 10:
                        requestUrl += $"{inn}?pg=antiseptic";
                        break;
                }
                return Networking.SendGetRequest(Networking.GetApiUrl(_markingServer, requestUrl), HttpHeaders);
            }
            catch (Exception ex)
            {
                _log.Error("Ошибка при полчении документов", ex);

                throw;
            }
        }

        /// <summary>
        /// Treats each line of the file as one marking code, blank lines included, and returns
        /// false on any failure. Errors inside the try block of PutRemainsIntoCirculation are
        /// logged there before they reach this catch.
        /// </summary>
        public bool PutRemainsIntoCirculationFromFile(string filePath, CrptProductCategory productCategory)
        {
            try
            {
                var markingCodeStrings = File.ReadAllLines(filePath);
                PutRemainsIntoCirculation(markingCodeStrings.ToList(), productCategory);

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Parses the JWT payload as JSON and returns its "inn" claim. If the claim is absent, the
        /// cast of the missing value yields null.
        /// </summary>
        public string GetInnFromToken(string token)
        {
            return (string)JObject.Parse(Jose.JWT.Payload(token)) ["inn"];
        }

        /// <summary>
        /// Same as the overload above, but it reads the cached _token, so it reflects the last
        /// Login.
        /// </summary>
        public string GetInnFromToken()
        {
            return (string)JObject.Parse(Jose.JWT.Payload(_token))["inn"];
        }

        /// <summary>
        /// Returns the raw response body of the product card for a GTIN from the kmt server.
        /// requestResult reports whether the request completed. Login runs outside the try block,
        /// so login failures propagate, while request failures are logged and give "" with
        /// requestResult false.
        /// </summary>
        public string GetProductFromKmt(string gtin, out bool requestResult)
        {
            requestResult = false;
            Login();

            try
            {
                string requestUrl = product;

                requestUrl += gtin;


                var response = Networking.SendGetRequest(Networking.GetApiUrl(_kmtServer, requestUrl), HttpHeaders);

                requestResult = true;
                return response.Body;
            }
            catch (Exception ex)
            {
                _log.Error("Ошибка при получении информации о товаре из КМТ", ex);
                return "";
            }
        }

        /// <summary>
        /// Asks the auth server for the balance of a product group and returns it divided by 100
        /// using integer division. Example: a balance of 12399 returns 123.
        /// </summary>
        public long GetBalance(int productCategoryId)
        {
            try
            {
                Login();

                var requestUrl = getBalance;

                requestUrl += productCategoryId.ToString();

                return (JsonConvert.DeserializeObject<BalanceResponseItem>(Networking.SendGetRequest(Networking.GetApiUrl(_authServer, requestUrl), HttpHeaders).Body).Balance) / 100;
            }
            catch (Exception ex)
            {
                _log.Error("Ошибка при полчении документов", ex);

                throw;
            }
        }
        /// <summary>
        /// Sends the same fixed list request that GetTrueCrptNomenclatures uses to the auth server,
        /// with no pg filter. Failures are logged and rethrown.
        /// </summary>
        public long GetNomenclature(int productCategoryId)
        {
            try
            {
                Login();

                var requestUrl = getNomenclature;
                GtinInfoResponse result = JsonConvert.DeserializeObject<GtinInfoResponse>(Networking.SendGetRequest(Networking.GetApiUrl(_authServer, requestUrl), HttpHeaders).Body);
                return 0;
            }
            catch (Exception ex)
            {
                _log.Error("Ошибка при получении документов", ex);

                throw;
            }
        }

        /// <summary>
        /// Sends a GET for an arbitrary path on the marking server using the current token. Instead
        /// of throwing, a failure returns the text "Ошибка: " followed by the exception message, so
        /// callers can tell success from failure only by inspecting that prefix.
        /// </summary>
        public string SendRequest(string request)
        {
            try
            {
                Login();
                return Networking.SendGetRequest(Networking.GetApiUrl(_markingServer, request), HttpHeaders).Body;
            }
            catch (Exception ex)
            {
                _log.Error("Ошибка при выполнении запроса", ex);

                return "Ошибка: " +  ex.Message;
            }
        }
    }
}
