/*
 * Talks to an electronic document exchange server over HTTP. It gets a bearer token by signing a
 * challenge the server issues, using a certificate. With that token it lists incoming and outgoing
 * documents, downloads their XML content and uploads a signed outgoing XML file. Every request
 * method calls Login first, and Login reuses the token for up to 12 hours, so the Authorization
 * header built from _token is only current after that call. Reads go through
 * Networking.SendGetRequest; the upload and its signature go through two curl commands run by
 * Networking.ExecuteCurl, and their replies decide the reported outcome.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using BraroLin.DraleRa.CrptConnector.Cryptography;
using BraroLin.DraleRa.CrptConnector.Edo.ApiObjects;
using BraroLin.DraleRa.CrptConnector.Ismp.ApiObjects;
using BraroLin.DraleRa.CrptConnector.Suz.ApiObjects;
using System;
using System.Collections.Generic;
using System.Text;

namespace BraroLin.DraleRa.CrptConnector.Ismp
{
    public class EdoProcessor
    {
        private readonly log4net.ILog _log;

        /// <summary>
        /// Bearer token sent on each authorised request; a null or empty value means there is no
        /// session, so Login contacts the server again.
        /// </summary>
        public string _token;

        /// <summary>
        /// Signature of the last file sent by either send method; each send overwrites it, and it
        /// is posted as the body of the signature request.
        /// </summary>
        public string _signature;

        /// <summary>
        /// Local time of the last login. Before the first login it is DateTime.MinValue, but the
        /// empty token already forces a login then.
        /// </summary>
        private DateTime _tokenDate;

        public CryptoProvider _cryptoProvider;

        public Certificate _certificate;

        public string _certificatePin;

        private string _edoServer;

        private JsonSerializerSettings _serializerSettings;

        /// <summary>
        /// Both this and auth hold the same path: Login reads the challenge from it with GET and
        /// sends the signed answer back with POST.
        /// </summary>
        private const string authKey = "/api/v1/session";

        private const string auth = "/api/v1/session";

        private const string outgoing = "/api/v1/outgoing-documents";

        private const string incoming = "/api/v1/incoming-documents";

        /// <summary>
        /// Built anew on each read, so it carries the current _token; reading it before Login
        /// yields a header with nothing after the Bearer prefix.
        /// </summary>
        private Dictionary<string, string> HttpHeaders
        {
            get
            {
                return new Dictionary<string, string>
                {
                    { "Authorization", "Bearer " + _token  }
                };
            }
        }

        public EdoProcessor(CryptoProvider cryptoProvider, Certificate certificate, string certificatePin, string edoServer)
        {
            _log = Logging.GetLogger(GetType());

            _cryptoProvider = cryptoProvider;

            _certificate = certificate;

            _certificatePin = certificatePin;

            _edoServer = edoServer;

            _serializerSettings = new JsonSerializerSettings();

            // Only the login request body is serialised with these settings, so its property names
            // are sent camel-cased.
            _serializerSettings.ContractResolver = new CamelCasePropertyNamesContractResolver();
        }

        /// <summary>
        /// Returns the value unchanged, or throws ArgumentException if it holds a single or double
        /// quote, carriage return, line feed or NUL, because each value is pasted between single
        /// quotes in a curl command line. Null passes through.
        /// </summary>
        private static string CurlArgument(string value)
        {
            if (value != null && value.IndexOfAny(new[] { '\'', '"', '\r', '\n', '\0' }) >= 0)
            {
                throw new ArgumentException("Недопустимые символы в параметре запроса");
            }

            return value;
        }

        /// <summary>
        /// Reuses the current token when it is non-empty, no more than 12 hours old and alwaysLogin
        /// is false. Example: a token taken at 09:00 is reused at 20:59 (11.98 hours) and replaced
        /// at 21:01 (12.02 hours).
        /// </summary>
        internal void Login(bool alwaysLogin = false)
        {
            var tokenTimeSpan = DateTime.Now - _tokenDate;

            var hours = tokenTimeSpan.TotalHours;

            if (!string.IsNullOrEmpty(_token) && hours <= 12 && !alwaysLogin)
            {
                return;
            }

            // The challenge is fetched without an Authorization header, and its Uuid and Data come
            // back as JSON.
            var keyResponse = Networking.SendGetRequest(Networking.GetApiUrl(_edoServer, authKey), null);
            
            AuthRequestResponse authRequestResponse = JsonConvert.DeserializeObject<AuthRequestResponse>(keyResponse.Body);

            // Only the challenge Data is signed; the request that follows pairs that signature
            // with the challenge's Uuid.
            var signature = Cryptography.Cryptography.SignString(_cryptoProvider, _certificate, _certificatePin, authRequestResponse?.Data, false);

            AuthRequestResponse authRequest = new AuthRequestResponse
            {
                Uuid = authRequestResponse.Uuid,
                Data = signature
            };

            var authRequestString = JsonConvert.SerializeObject(authRequest, _serializerSettings);

            var authResponse = Networking.SendPostRequest(Networking.GetApiUrl(_edoServer, auth), authRequestString, null);

            TokenResponse tokenResponse = JsonConvert.DeserializeObject<TokenResponse>(authResponse.Body);

            // A null reply leaves _token null while _tokenDate is still updated, so the next call
            // logs in again because the token is empty.
            _token = tokenResponse?.Token;

            _tokenDate = DateTime.Now;
        }

        public bool CheckConnection()
        {
            try
            {
                // Forces a new login even when a valid token is held, so the check reaches the
                // server; any exception is logged and turned into false.
                Login(true);

                _log.Debug("Выполнено успешное подключение к ЭДО");

                return true;
            }
            catch (Exception ex)
            {
                _log.Error("Ошибка при подключении к ЭДО", ex);
            
                return false;
            }
        }

        public EdoIncomingDocumentsResponse GetIncomingDocuments()
        {
            try
            {
                Login();

                var endPoint = incoming;

                // Login must run before HttpHeaders is read so the header carries the fresh token.
                // The body is decoded as UTF-8 and deserialised; failures are logged and rethrown.
                return JsonConvert.DeserializeObject<EdoIncomingDocumentsResponse>(Networking.SendGetRequest(Networking.GetApiUrl(_edoServer, endPoint), null, Encoding.UTF8, HttpHeaders).Body);
            }
            catch (Exception e)
            {
                _log.Error($"Ошибка при полчении документов", e);

                throw;
            }
        }

        public EdoOutgoingDocumentsResponse GetOutgoingDocuments()
        {
            try
            {
                Login();

                var endPoint = outgoing;

                return JsonConvert.DeserializeObject<EdoOutgoingDocumentsResponse>(Networking.SendGetRequest(Networking.GetApiUrl(_edoServer, endPoint), null, Encoding.UTF8, HttpHeaders).Body);
            }
            catch (Exception e)
            {
                _log.Error($"Ошибка при полчении документов", e);

                throw;
            }
        }

        public NetworkingResponse GetXmlIncomingDocumentByDocId(string docId)
        {
            try
            {
                Login();
                
                string endPoint = $"/api/v1/incoming-documents/{docId}/content";
                
                // Returns the raw response without deserialising it, with its body decoded as
                // Windows-1251 instead of UTF-8 as the document lists are.
                return Networking.SendGetRequest(Networking.GetApiUrl(_edoServer, endPoint), null, Encoding.GetEncoding("Windows-1251"), HttpHeaders);
            }
            catch (Exception e)
            {
                _log.Error($"Ошибка при полчении документов", e);

                throw;
            }
        }

        public NetworkingResponse GetXmlOutgoingDocumentByDocId(string docId)
        {
            try
            {
                Login();
                
                string endPoint = $"/api/v1/outgoing-documents/{docId}/content";
                
                return Networking.SendGetRequest(Networking.GetApiUrl(_edoServer, endPoint), null, Encoding.GetEncoding("Windows-1251"), HttpHeaders);
            }
            catch (Exception e)
            {
                _log.Error($"Ошибка при полчении документов", e);

                throw;
            }
        }

        public NetworkingResponse SendXmlOutgoingDocument(string filePath)
        {
            // Starts empty, so the JsonException handler can still report it when the failure
            // comes before the upload reply arrives, such as a malformed login reply.
            var responseResult = "";

            try
            {
                Login();

                // Signing happens before the upload, so a signing failure throws before anything
                // is sent; the result is kept in _signature for the second request.
                _signature = Cryptography.Cryptography.SignFile(_cryptoProvider, _certificate, _certificatePin, filePath, true);

                // Uploads the file as the multipart form field content. The token and path pass
                // through CurlArgument, so a value holding a quote is refused with
                // ArgumentException. The reply text becomes responseResult.
                responseResult = Networking.ExecuteCurl("curl --location --request POST '" + _edoServer + "/api/v1/outgoing-documents' --header 'authorization: Bearer " + CurlArgument(_token) + "' --header 'content-type: multipart/form-data; boundary=----WebKitFormBoundary7MA4YWxkTrZu0gW' --form 'content=@" + CurlArgument(filePath) + "' --ssl-no-revoke", 60);

                // If the reply is not JSON, JsonException sends control to the handler below,
                // which returns this reply text as the error.
                var response = JsonConvert.DeserializeObject<SendUpdResponse>(responseResult);

                // The id is escaped for use in a URL path. A missing id, or an empty upload reply,
                // becomes an empty segment.
                var docId = Uri.EscapeDataString(response?.Id ?? string.Empty);

                var url = _edoServer + "/api/v1/outgoing-documents/" + docId + "/signature";

                // Success is reported only when the signature is not refused: an error reply of the
                // second request comes back with its text and an empty body, so the document counts
                // as not sent.
                var signatureResult = Networking.ExecuteCurl("curl --location --request POST '" + url + "' --header 'authorization: Bearer " + CurlArgument(_token) + "' --header 'content-type: text/plain' --header 'content-encoding: base64' --data-raw '" + CurlArgument(_signature) + "' --ssl-no-revoke", 60);
                // An empty reply deserialises to null and counts as accepted, as does a reply in
                // which neither error array has entries.
                var signatureErrors = JsonConvert.DeserializeObject<ErrorResponse>(signatureResult);
                if (signatureErrors?.GlobalErrors?.Length > 0 || signatureErrors?.FieldErrors?.Length > 0)
                {
                    return new NetworkingResponse
                    {
                        GlobalError = new GlobalError { ErrorCode = -1, Error = signatureResult },
                        Body = ""
                    };
                }

                // The success result carries the upload reply, not the signature reply, so the
                // caller can read the document id from Body.
                GlobalError globalError = new GlobalError { ErrorCode = 0, Error = "Успешно отправлено" };

                return new NetworkingResponse
                {
                    GlobalError = globalError,
                    Body = responseResult
                };
            }
            catch (JsonException e)
            {
                _log.Error($"Ошибка при полчении документов", e);

                // The error carries the upload reply text even when the parse that failed was that
                // of the signature reply; Body is empty, as in the refused case.
                GlobalError globalError = new GlobalError { ErrorCode = -1, Error = responseResult };

                return new NetworkingResponse
                {
                    GlobalError = globalError,
                    Body = ""
                };
            }
            catch (Exception e)
            {
                // Other failures, such as a signing error or a curl argument refused by
                // CurlArgument, are logged and rethrown.
                _log.Error($"Ошибка при полчении документов", e);

                throw;
            }
        }

        
        //Отправка тестового файла
        public NetworkingResponse SendXmlOutgoingDocument()
        {
            try
            {
                Login();

                string contentXml = System.IO.File.ReadAllText("D:/operator/xml/ON_NSCHFDOPPRMARK_2LT-000000001_2LT-000000002_20220323_3059e788-faf7-415a-8e29-cfa511e380e7.xml");

                var filePath = "D:/operator/xml/ON_NSCHFDOPPRMARK_2LT-000000001_2LT-000000002_20220323_3059e788-faf7-415a-8e29-cfa511e380e7.xml";

                _signature = Cryptography.Cryptography.SignFile(_cryptoProvider, _certificate, _certificatePin, filePath, true);

                // Only the signature request is sent, to a fixed document id; its reply is not
                // examined.
                var signatureResult = Networking.ExecuteCurl("curl --location --request POST 'https://edo-gismt.crpt.ru/api/v1/outgoing-documents/ac9078ca-849e-44aa-853d-4ff73f459fa2/signature' --header 'authorization: Bearer " + CurlArgument(_token) + "' --header 'content-type: text/plain' --header 'content-encoding: base64' --data-raw '" + CurlArgument(_signature) + "' --ssl-no-revoke", 60);

                return null;
            }
            catch (Exception e)
            {
                _log.Error($"Ошибка при полчении документов", e);

                throw;
            }
        }
    }
}
