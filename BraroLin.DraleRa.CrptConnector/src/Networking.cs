/*
 * Sends HTTP requests through HttpWebRequest and folds each outcome into a NetworkingResponse
 * holding the body plus a global and a field error. The two private SendRequest overloads share
 * one flow: write optional headers and body, read the reply, then map protocol errors and other
 * WebExceptions to error codes rather than throwing. The GET/POST wrappers only fix the method and
 * pass null data for GET. Besides HTTP, ExecuteCurl turns a curl command line into arguments for
 * the system curl.exe and returns its standard output. Shared state is limited to the logger and
 * the process-wide ServicePointManager settings that each request sets again.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using log4net;
using Newtonsoft.Json;
using BraroLin.DraleRa.CrptConnector.Suz.ApiObjects;

namespace BraroLin.DraleRa.CrptConnector
{
    /// <summary>
    /// Result of one request, shaped for JSON with "body", "globalError" and "fieldError" keys.
    /// </summary>
    public class NetworkingResponse
    {
        [JsonProperty("body")]
        public string Body { get; set; }

        [JsonProperty("globalError")]
        public GlobalError GlobalError { get; set; }

        [JsonProperty("fieldError")]
        public FieldError FieldError { get; set; }

        /// <summary>
        /// Both error objects are created up front, so callers can read GlobalError and FieldError
        /// without null checks when no server error replaces them.
        /// </summary>
        public NetworkingResponse()
        {
            GlobalError = new GlobalError();
            FieldError = new FieldError();
        }
    }

    internal static class Networking
    {
        private static readonly ILog _log = Logging.GetLogger(typeof(Networking));

        private static readonly string RegistrationKey = "<REGISTRATION_KEY>";
        private static readonly string SandboxRegistrationKey = "<SANDBOX_REGISTRATION_KEY>";

        /// <summary>
        /// On a 2xx reply, Body is the reply text and GlobalError is code 0, unless the body
        /// heuristic below marks it 1003. A protocol error (4xx/5xx) is decoded from the error
        /// body. Other WebExceptions carry their message and status. Any other exception is logged
        /// and rethrown.
        /// </summary>
        private static NetworkingResponse SendRequest(string method, string url, Dictionary<string, string> httpHeaders, string requestData)
        {
            // These are process-wide settings, so they affect every other HttpWebRequest in the
            // process, not only this one.
            ServicePointManager.Expect100Continue = true;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            var networkingResponse = new NetworkingResponse();

            try
            {
                var httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
                // 60,000 ms covers both GetRequestStream and GetResponse.
                httpWebRequest.Timeout = Consts.NetworkTimeout;
                // Only this exact incoming-documents URL is sent without the JSON content type;
                // any other URL gets "application/json".
                if (url != "https://edo.sandbox.crpt.tech/api/v1/incoming-documents")
                {
                    httpWebRequest.ContentType = "application/json";
                }
                httpWebRequest.Method = method;
                string headers = "";
                if (httpHeaders != null)
                {
                    headers = string.Join(", ", httpHeaders.Select(h => $"({h.Key}:{h.Value})"));
                    foreach (KeyValuePair<string, string> kv in httpHeaders)
                    {
                        httpWebRequest.Headers.Add(kv.Key, kv.Value);
                    }
                }

                // The header text built above is used only for logging; registration key values
                // are replaced before it is written, while the request body is logged unchanged.
                var headersToLog = headers.Replace(RegistrationKey, "AlneViaRegistrationKey");
                headersToLog = headersToLog.Replace(SandboxRegistrationKey, "AlneViaRegistrationKey");

                _log.Debug($">>>Отправка {method}-запроса (адрес: {url}, заголовки: {headersToLog}, данные: {requestData})");
                // GET passes null data, so no request stream is opened and no body is sent.
                if (!string.IsNullOrEmpty(requestData))
                {
                    using (var sw = new StreamWriter(httpWebRequest.GetRequestStream()))
                        sw.Write(requestData);
                }

                using (var sr = new StreamReader(((HttpWebResponse)httpWebRequest.GetResponse()).GetResponseStream()))
                {
                    networkingResponse.Body = sr.ReadToEnd();
                    networkingResponse.GlobalError = new GlobalError("Успешный запрос", 0);
                    // A 2xx body containing "description" but not "resultDocId" is reported as
                    // error 1003 even though HTTP succeeded; for example, {"description":"x"}
                    // gives 1003, and {"resultDocId":"1","description":"x"} stays 0.
                    if (networkingResponse.Body.Contains("description") && !networkingResponse.Body.Contains("resultDocId"))
                    {
                        networkingResponse.GlobalError = new GlobalError("Идентификатор соединения для указанного УОТ не найден", 1003);
                    }
                    _log.Debug($"<<<Ответ на {method}-запрос: {networkingResponse.Body}");
                    return networkingResponse;
                }
            }
            catch (WebException webEx)
            when (webEx.Status.Equals(WebExceptionStatus.ProtocolError))
            {
                _log.Error($"<<<Ошибка WebProtocolError при отправке {method}-запроса", webEx);

                // This path assumes the exception carries a response; the server's error body is
                // read in full before it is classified.
                using (var response = webEx.Response.GetResponseStream())
                using (var sreader = new StreamReader(response))
                {
                    var errorResponseBody = sreader.ReadToEnd();
                    // An error body containing "description" is reported as code 500 with the raw
                    // body kept, and no JSON parsing is attempted.
                    if (errorResponseBody.Contains("description"))
                    {
                        networkingResponse.Body = errorResponseBody;
                        networkingResponse.GlobalError = new GlobalError("Внутренняя ошибка сервера, повторите операцию", 500);
                        _log.Error(networkingResponse.GlobalError.Error);
                        return networkingResponse;
                    }
                    // An empty error body deserializes to null; both checks below then skip, and
                    // the caller gets the constructor's empty errors with a null Body.
                    var errors = JsonConvert.DeserializeObject<ErrorResponse>(errorResponseBody);
                    if (errors?.GlobalErrors != null)
                    {
                        // Only the first global error and the first field error are kept; when
                        // both lists are present, both are set and Body holds the raw text.
                        networkingResponse.GlobalError = errors.GlobalErrors[0];
                        networkingResponse.Body = errorResponseBody;
                    }
                    if (errors?.FieldErrors != null)
                    {
                        networkingResponse.FieldError = errors.FieldErrors[0];
                        networkingResponse.Body = errorResponseBody;
                    }
                    return networkingResponse;
                }
            }
            catch (WebException webEx)
            {
                _log.Error($"<<<Ошибка WebException при отправке {method}-запроса", webEx);
                // The default GlobalError from the constructor is changed in place. ErrorCode
                // becomes the numeric WebExceptionStatus, as on a timeout or a failed connection.
                networkingResponse.GlobalError.Error = webEx.Message;
                networkingResponse.GlobalError.ErrorCode = (int)webEx.Status;
                return networkingResponse;
            }
            catch (Exception e)
            {
                // Non-web failures, such as errors from building or reading the request, are
                // logged and rethrown unchanged to the caller.
                _log.Error($"<<<Ошибка при отправке {method}-запроса", e);
                throw;
            }
        }
        /// <summary>
        /// Differs from the overload above in three ways: it has no URL special case, the content
        /// type is set only when one is given, and the reply is decoded with the supplied encoding.
        /// Its success heuristic flags any 2xx body containing "description", with no "resultDocId"
        /// exception.
        /// </summary>
        private static NetworkingResponse SendRequest(string method, string url, string contentType, Encoding encoding, Dictionary<string, string> httpHeaders, string requestData)
        {
            ServicePointManager.Expect100Continue = true;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            var networkingResponse = new NetworkingResponse();

            try
            {
                var httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
                httpWebRequest.Timeout = Consts.NetworkTimeout;
                if (contentType != null)
                {
                    httpWebRequest.ContentType = contentType;
                }
                httpWebRequest.Method = method;
                string headers = "";
                if (httpHeaders != null)
                {
                    headers = string.Join(", ", httpHeaders.Select(h => $"({h.Key}:{h.Value})"));
                    foreach (KeyValuePair<string, string> kv in httpHeaders)
                    {
                        httpWebRequest.Headers.Add(kv.Key, kv.Value);
                    }
                }

                var headersToLog = headers.Replace(RegistrationKey, "AlneViaRegistrationKey");
                headersToLog = headersToLog.Replace(SandboxRegistrationKey, "AlneViaRegistrationKey");

                _log.Debug($">>>Отправка {method}-запроса (адрес: {url}, заголовки: {headersToLog}, данные: {requestData})");
                if (!string.IsNullOrEmpty(requestData))
                {
                    using (var sw = new StreamWriter(httpWebRequest.GetRequestStream()))
                        sw.Write(requestData);
                }

                // StreamReader rejects a null encoding, so callers of this overload must pass one;
                // the resulting exception is rethrown by the last catch.
                using (var sr = new StreamReader(((HttpWebResponse)httpWebRequest.GetResponse()).GetResponseStream(), encoding))
                {
                    networkingResponse.Body = sr.ReadToEnd();
                    networkingResponse.GlobalError = new GlobalError("Успешный запрос", 0);
                    // Unlike the first overload, a body holding both "description" and
                    // "resultDocId" is still reported as 1003 here.
                    if (networkingResponse.Body.Contains("description"))
                    {
                        networkingResponse.GlobalError = new GlobalError("Идентификатор соединения для указанного УОТ не найден", 1003);
                    }
                    _log.Debug($"<<<Ответ на {method}-запрос: {networkingResponse.Body}");
                    return networkingResponse;
                }
            }
            catch (WebException webEx)
            when (webEx.Status.Equals(WebExceptionStatus.ProtocolError))
            {
                _log.Error($"<<<Ошибка WebProtocolError при отправке {method}-запроса", webEx);

                using (var response = webEx.Response.GetResponseStream())
                using (var sreader = new StreamReader(response))
                {
                    var errorResponseBody = sreader.ReadToEnd();
                    if (errorResponseBody.Contains("description"))
                    {
                        networkingResponse.Body = errorResponseBody;
                        networkingResponse.GlobalError = new GlobalError("Внутренняя ошибка сервера, повторите операцию", 500);
                        _log.Error(networkingResponse.GlobalError.Error);
                        return networkingResponse;
                    }
                    var errors = JsonConvert.DeserializeObject<ErrorResponse>(errorResponseBody);
                    if (errors?.GlobalErrors != null)
                    {
                        networkingResponse.GlobalError = errors.GlobalErrors[0];
                        networkingResponse.Body = errorResponseBody;
                    }
                    if (errors?.FieldErrors != null)
                    {
                        networkingResponse.FieldError = errors.FieldErrors[0];
                        networkingResponse.Body = errorResponseBody;
                    }
                    return networkingResponse;
                }
            }
            catch (WebException webEx)
            {
                _log.Error($"<<<Ошибка WebException при отправке {method}-запроса", webEx);
                networkingResponse.GlobalError.Error = webEx.Message;
                networkingResponse.GlobalError.ErrorCode = (int)webEx.Status;
                return networkingResponse;
            }
            catch (Exception e)
            {
                _log.Error($"<<<Ошибка при отправке {method}-запроса", e);
                throw;
            }
        }

        /// <summary>
        /// GET and POST wrappers over the first overload; its content type is JSON except for the
        /// special-cased URL, and the reply uses StreamReader's default decoding.
        /// </summary>
        internal static NetworkingResponse SendGetRequest(string url, Dictionary<string, string> httpHeaders = null) =>
            SendRequest("GET", url, httpHeaders, null);

        internal static NetworkingResponse SendPostRequest(string url, string requestData, Dictionary<string, string> httpHeaders = null) =>
            SendRequest("POST", url, httpHeaders, requestData);

        /// <summary>
        /// The wrappers below use the second overload; note that the POST form takes encoding
        /// before contentType, while the GET form takes contentType first.
        /// </summary>
        internal static NetworkingResponse SendGetRequest(string url, string contentType, Encoding encoding, Dictionary<string, string> httpHeaders = null) =>
            SendRequest("GET", url, contentType, encoding, httpHeaders, null);

        internal static NetworkingResponse SendPostRequest(string url, string requestData, Encoding encoding, string contentType, Dictionary<string, string> httpHeaders = null) =>
            SendRequest("POST", url, contentType, encoding, httpHeaders, requestData);

        internal static string GetApiUrl(string baseUrl, string relativeUrl) =>
            new Uri(new Uri(baseUrl), relativeUrl).ToString();

        /// <summary>
        /// Splits the command into tokens, re-quotes them for the Windows command line, runs
        /// curl.exe from the system directory and returns its standard output; null or empty input
        /// returns "" without starting anything.
        /// </summary>
        public static string ExecuteCurl(string curlCommand, int timeoutInSeconds = 60)
        {
            if (string.IsNullOrEmpty(curlCommand)) return "";
            
            curlCommand = curlCommand.Trim();
            // A leading "curl" word is dropped, so both "curl -X GET ..." and "-X GET ..." are
            // accepted.
            if (curlCommand.StartsWith("curl"))
                curlCommand = curlCommand.Substring("curl".Length).Trim();

            // Every occurrence of "--compressed" is removed from the text before tokenizing.
            curlCommand = curlCommand.Replace("--compressed", "");


            // The only check made is whether curl.exe exists in the system directory; when it is
            // absent, the method throws before parsing.
            var isWin10OrLater = File.Exists(Path.Combine(Environment.SystemDirectory, "curl.exe"));

            if (!isWin10OrLater)
            {
                if (Debugger.IsAttached)
                    Debugger.Break();
                throw new Exception("Windows 10 or higher is required to run this application");
            }


            List<string> parameters = new List<string>();
            try
            {
                // The characters are queued so the nested quote reader can consume them from the
                // same position as the outer loop.
                Queue<char> commandChars = new Queue<char>();
                foreach (var c in curlCommand.ToCharArray())
                {
                    commandChars.Enqueue(c);
                }

                StringBuilder currentParameter = new StringBuilder();
                // Adds the trimmed current text as a parameter when it is not blank, then clears
                // it; it is called at every quote boundary and at the end.
                void insertParameter()
                {
                    var text = currentParameter.ToString().Trim();
                    if (!string.IsNullOrEmpty(text))
                    {
                        parameters.Add(text);
                    }
                    currentParameter.Clear();
                }

                while (true)
                {
                    if (commandChars.Count == 0)
                    {
                        insertParameter();
                        break;
                    }

                    var ch = commandChars.Dequeue();

                    // Reads up to the matching closing quote. A backslash directly before that
                    // quote adds a literal quote, and any other backslash is kept as is. A missing
                    // closing quote makes Dequeue throw on the empty queue, which the catch below
                    // turns into "Invalid curl command".
                    void readQuotes(char quote)
                    {
                        while (true)
                        {
                            ch = commandChars.Dequeue();
                            if (ch == '\\' && commandChars.Count > 0 && commandChars.Peek() == quote)
                            {
                                currentParameter.Append(quote);
                                commandChars.Dequeue();
                                continue;
                            }

                            if (ch == quote)
                            {
                                insertParameter();
                                break;
                            }

                            currentParameter.Append(ch);
                        }
                    }

                    // Single and double quotes are handled alike: text before the quote becomes
                    // its own parameter, and the quoted content becomes another, even when empty
                    // content is then dropped.
                    if (ch == '\'')
                    {
                        insertParameter();
                        readQuotes('\'');
                        continue;
                    }

                    if (ch == '\"')
                    {
                        insertParameter();
                        readQuotes('\"');
                        continue;
                    }

                    currentParameter.Append(ch);
                }
            }
            catch
            {
                // Any tokenizing failure is replaced by a generic exception, so the original cause
                // is not passed to the caller.
                if (Debugger.IsAttached)
                    Debugger.Break();
                throw new Exception("Invalid curl command");
            }


            StringBuilder args = new StringBuilder();
            foreach (var par in parameters)
            {
                // Tokens starting with "-" are passed unquoted, so a run like "-X POST" still
                // splits into separate curl arguments at its spaces.
                if (par.StartsWith("-"))
                {
                    args.Append(par);
                    args.Append(" ");
                    continue;
                }

                // Example for the first replacement: say "hi" becomes say \"hi\", and a\"b, where
                // the backslash precedes a quote, becomes a\\\"b, so the parsed argument keeps
                // both the backslash and the quote.
                var parameter = par;

                // Windows argument rules: inside double quotes a quote is escaped with a backslash,
                // and only the backslashes just before a quote or the closing quote are doubled; an
                // apostrophe stays as it is.
                parameter = Regex.Replace(parameter, @"(\\*)""", "$1$1\\\"");
                // Trailing backslashes are doubled so they do not escape the closing quote:
                // C:\dir\ becomes C:\dir\\ and is passed back as C:\dir\.
                parameter = Regex.Replace(parameter, @"(\\+)$", "$1$1");

                args.Append("\"" + parameter + "\"");
                args.Append(" ");
            }

            // No shell is used, so the arguments reach curl.exe only through Windows command-line
            // parsing, which the quoting above targets.
            using (var process = new Process
            {
                StartInfo = new ProcessStartInfo
                {
                    FileName = "curl.exe",
                    Arguments = args.ToString(),
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    CreateNoWindow = true,
                    WorkingDirectory = Environment.SystemDirectory
                }
            })
            {
                process.Start();
                // Both redirected streams are read while curl runs, so a full pipe cannot block it;
                // past the timeout curl is killed.
                var output = process.StandardOutput.ReadToEndAsync();
                // The standard error text is read but discarded; only standard output is returned.
                process.StandardError.ReadToEndAsync();
                // The default of 60 seconds gives a 60,000 ms wait; the exit code is not consulted
                // in either case.
                if (!process.WaitForExit(timeoutInSeconds * 1000))
                    process.Kill();

                // Result waits until standard output closes, so after a kill it returns whatever
                // curl had written by then.
                return output.Result;
            }
        }

    }
}
