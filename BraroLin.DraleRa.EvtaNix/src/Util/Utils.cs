using System;
using System.Collections.Generic;
using System.Windows;
using log4net;
using System.IO;
using System.Xml.Serialization;
using System.Text;
using System.Xml;
using System.Net;
using System.Linq;
using System.Security.Cryptography;

namespace BraroLin.DraleRa.EvtaNix.Util
{
    /// <summary>
    /// Класс общих функций приложения.
    /// </summary>
    internal static class Utils
    {
        /// <summary>
        /// Поле логгирования.
        /// </summary>
        private static ILog _log;

        /// <summary>
        /// Конструктор класса 'Общие функции приложения'.
        /// </summary>
        static Utils()
        {
            _log = LogManager.GetLogger(typeof(Utils));
        }

        /// <summary>
        /// Перекодировка из UTF8 в 1251.
        /// </summary>
        public static string UTF8ToWin1251(string sourceStr)
        {
            Encoding utf8 = Encoding.UTF8;
            Encoding win1251 = Encoding.GetEncoding("Windows-1251");

            // Characters that Windows-1251 cannot represent are replaced during conversion, so the
            // round trip is lossy for them.
            byte[] utf8Bytes = utf8.GetBytes(sourceStr);
            byte[] win1251Bytes = Encoding.Convert(utf8, win1251, utf8Bytes);
            return win1251.GetString(win1251Bytes);
        }

        /// <summary>
        /// Перекодировка из 1251 в UTF8.
        /// </summary>
        public static string Win1251ToUTF8(string source)
        {
            Encoding utf8 = Encoding.UTF8;
            Encoding win1251 = Encoding.GetEncoding("Windows-1251");

            byte[] win1251Bytes = win1251.GetBytes(source);
            byte[] utf8Bytes = Encoding.Convert(win1251, utf8, win1251Bytes);
            // The UTF-8 bytes are decoded as Windows-1251, so non-ASCII text comes back as
            // one-byte-per-char mojibake rather than unchanged.
            source = win1251.GetString(utf8Bytes);

            return source;

        }

        /// <summary>
        /// Вычисляет хеш-сумму в кодировке MD5 для переданной строки.
        /// </summary>
        /// <param name="input">Строка, хеш-сумму которой нужно вычислить.</param>
        /// <returns>Хеш-сумма в кодировке MD5.</returns>
        public static string CreateMD5(string input)
        {
            using (MD5 md5Hash = MD5.Create())
            {
                // ASCII encoding turns every non-ASCII character into '?' before hashing, so
                // distinct Cyrillic inputs can hash the same. The result is 32 upper-case hex
                // characters.
                byte[] data = md5Hash.ComputeHash(Encoding.ASCII.GetBytes(input));

                StringBuilder sBuilder = new StringBuilder();

                for (int i = 0; i < data.Length; i++)
                {
                    sBuilder.Append(data[i].ToString("X2"));
                }

                return sBuilder.ToString();
            }
        }

        /// <summary>
        /// Выводит информационное сообщение пользователю.
        /// </summary>
        /// <param name="message">Сообщение, выводимое пользователю.</param>
        /// <param name="caption">Заголовок сообщения.</param>
        /// <returns>Результат с кнопкой, которую нажал пользователь.</returns>
        public static MessageBoxResult ShowInfoMessage(string message, string caption = "Информация")
        {
            _log.Info("Выведено информационное сообщение: " + message);
            return MessageBox.Show(message, caption, MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK);
        }

        /// <summary>
        /// Выводит сообщение с вопросом пользователю.
        /// </summary>
        /// <param name="message">Сообщение, выводимое пользователю.</param>
        /// <param name="caption">Заголовок сообщения.</param>
        /// <param name="isNoDefault">Признак, указывающий, что по умолчанию выделена кнопка 'Нет'.</param>
        /// <returns>Результат с кнопкой, которую нажал пользователь.</returns>
        public static MessageBoxResult ShowQuestionMessage(string message, string caption = "Вопрос", bool isNoDefault = true)
        {
            _log.Info("Выведено сообщение с вопросом: " + message);
            MessageBoxResult result = MessageBox.Show(message, caption, MessageBoxButton.YesNo, MessageBoxImage.Question, isNoDefault ? MessageBoxResult.No : MessageBoxResult.Yes);
            _log.Info("Пользователь выбрал " + (result == MessageBoxResult.Yes ? "да" : "нет"));
            return result;
        }

        /// <summary>
        /// Выводит сообщение об ошибке.
        /// </summary>
        /// <param name="message">Сообщение, выводимое пользователю.</param>
        /// <param name="caption">Заголовок сообщения.</param>
        public static void ShowErrorMessage(string message, string caption = "Ошибка")
        {
            _log.Error("Выведено сообщение об ошибке: " + message);
            MessageBox.Show(message, caption, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        /// <summary>
        /// Сканирует переданный каталог рекурсивно со всеми подкаталогами.
        /// </summary>
        /// <param name="dir">Путь сканируемого каталога.</param>
        /// <param name="mask">Маска поиска файла.</param>
        /// <returns>Список найденных файлов.</returns>
        public static string[] ScanDirectory(string dir, string mask)
        {
            List<string> files = new List<string>();
            // Only the top-level exceptions from Directory propagate; an inaccessible subfolder
            // aborts the whole scan.
            files.AddRange(Directory.GetFiles(dir, mask));

            foreach (string directory in Directory.GetDirectories(dir))
            {
                files.AddRange(ScanDirectory(directory, mask));
            }
            return files.ToArray();
        }
        /// <summary>
        /// Десериализация строки.
        /// </summary>
        /// <param name="xml">Строка документа.</param>
        /// <typeparam name="T">Тип документа.</typeparam>
        /// <returns>Объект десериализации строки.</returns>
        public static T Deserialize<T>(string xml)
        {
            XmlSerializer xsr = new XmlSerializer(typeof(T));
            using (StringReader sr = new StringReader(xml))
            {
                return (T)xsr.Deserialize(sr);
            }
        }

        /// <summary>
        /// Сериализация объекта.
        /// </summary>
        /// <param name="item">Объект сериализации.</param>
        /// <typeparam name="T">Тип документа.</typeparam>
        /// <returns>Строка объекта документа.</returns>
        public static string Serialize<T>(T item)
        {
            var serializer = new XmlSerializer(typeof(T));
            StringBuilder xmlText = new StringBuilder();
            XmlWriterSettings settings = new XmlWriterSettings()
            {
                Indent = true,
                IndentChars = "\t"
            };
            using (StringWriter textWriter = new StringWriter(xmlText))
            {
                using (XmlWriter xmlWriter = XmlWriter.Create(textWriter, settings))
                {
                    serializer.Serialize(xmlWriter, item);
                }
            }
            return xmlText.ToString();
        }

        public static string SendRequest(string url, string method, string jsonString, string token = null)
        {
            try
            {
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
                // Consts here resolves to a type in this namespace, not the private GS1.Consts.
                req.Timeout = Consts.NetworkTimeout;
                req.ContentType = "application/json";
                req.Method = method;

                if (!string.IsNullOrEmpty(token))
                {
                    req.Headers.Add("Authorization", "Bearer " + token);
                }

                _log.Debug($"Отправка {method}-запроса (адрес: {url}, данные: {jsonString})");
                // The body is written only when non-empty, so GET requests never open the request
                // stream.
                if (!string.IsNullOrEmpty(jsonString))
                {
                    using (StreamWriter streamWriter = new StreamWriter(req.GetRequestStream()))
                    {
                        streamWriter.Write(jsonString);
                    }
                }
                // Non-2xx responses throw WebException, which is logged and rethrown. The response
                // object itself is not disposed; only its stream is.
                var httpResponse = (HttpWebResponse)req.GetResponse();
                using (var streamReader = new StreamReader(httpResponse.GetResponseStream()))
                {
                    var result = streamReader.ReadToEnd();
                    _log.Debug($"Ответ на {method}-запрос: {result}");
                    return result;
                }       
            }
            catch (Exception e)
            {
                _log.Error($"Ошибка при отправке {method}-запроса", e);
                throw;
            }
        }

        public static string SendGet(string url, string token = null)
        {
            return SendRequest(url, "GET", null, token);
        }

        public static string SendJsonPost(string url, string jsonString, string token = null)
        {
            return SendRequest(url, "POST", jsonString, token);
        }

        /// <summary>
        /// Возвращает абсолютный URL-адрес ресурса API системы по указанному базовому URL-адресу и относительному URL-адресу ресурса.
        /// </summary>
        /// <param name="baseUrl">Базовый URL-адрес API.</param>
        /// <param name="relativeUrl">Относительный URL-адрес ресурса.</param>
        /// <returns>Абсолютный URL-адрес ресурса API системы.</returns>
        public static string GetApiUrl(string baseUrl, string relativeUrl)
        {
            return new Uri(new Uri(baseUrl), relativeUrl).ToString();
        }

        /// <summary>
        /// Вычисляет контрольную сумму.
        /// </summary>
        /// <param name="ssccCode">Полный код SSCC без контрольной суммы.</param>
        /// <returns>Контрольная сумма в строковом формате.</returns>
        public static string SignModulo(this string ssccCode)
        {
            var index = true;
            var sum = 0;
            foreach (var ch in ssccCode.ToList())
            {
                if (index) {
                    sum += 3 * (int)Char.GetNumericValue(ch);
                }
                else
                {
                    sum += (int)Char.GetNumericValue(ch);
                }
                index = !index;
            }
            return ((10 - (sum % 10)) % 10).ToString();
        }

        /// <summary>
        /// Кодирует данные в XML-документе для запросов к API.
        /// </summary>
        /// <param name="inputString">Строка с данными, которые нужно закодировать.</param>
        /// <returns>Строка с закодированными данными.</returns>
        public static string EncodingXMLString(string inputString)
        {
            try
            {
                // '&' must be replaced first, or the ampersands of the entities added later would
                // be escaped again. A null input yields "".
                return inputString.Replace("&", "&amp;").Replace("\"", "&quot;").Replace("'", "&apos;").Replace("<", "&lt;").Replace(">", "&gt;");
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// Возвращает фамилию из переменной 'Ответственное лицо за направление на выбытие'
        /// </summary>
        /// <param name="io">Текст из редактирования ФИО ответственного лица за направление на выбытие.</param>
        /// <returns>Фамилия ответственного лица за направление на выбытие без инициалов.</returns>
        public static string GetNameFromIO(string io)
        {
            try
            {
                // Returns the text before the first space, e.g. "Ivanov I.I." gives "Ivanov". A
                // null input yields "".
                if (io.IndexOf(" ") < 0) return io;
                else return io.Substring(0, io.IndexOf(" "));
            }
            catch (Exception) { return ""; }
        }

        /// <summary>
        /// Возвращает инициалы из переменной 'Ответственное лицо за направление на выбытие'
        /// </summary>
        /// <param name="io">Текст из редактирования ФИО ответственного лица за направление на выбытие.</param>
        /// <returns>Инициалы ответственного лица за направление на выбытие без фамилии.</returns>
        public static string GetMiddleNameFromIO(string io)
        {
            try
            {
                if (io.IndexOf(" ") < 0) return "";
                else return io.Substring(io.IndexOf(" ") + 1);
            }
            catch (Exception) { return ""; }
        }

        /// <summary>
        /// Возвращает значение поля по его имени из строки владельца сертификата организации.
        /// </summary>
        /// <param name="subject">Строка с данными владельца сертификата организации.</param>
        /// <param name="fieldName">Имя возвращаемого поля.</param>
        /// <returns>Значение поля из владельца сертификата организации.</returns>
        public static string GetSubjectFieldValueByName(string subject, string fieldName)
        {
            try
            {
                var result = "";
                var n = 0;
                var i = subject.IndexOf(fieldName);
                if (i < 0) return "";
                // The field name must include its leading space and '=', e.g. " O=". The first
                // match anywhere wins, even inside another value.
                result = subject.Substring(i + fieldName.Length);
                if (fieldName == " STREET=" && result.StartsWith("\""))
                {
                    // A quoted STREET or O value skips its opening quote; an unquoted one ends at the
                    // next comma like other fields. O unescapes doubled quotes and ends at '", '.
                    result = result.Substring(1);
                    n = result.IndexOf("\"");
                    result = result.Substring(0, n);
                    return result;
                }
                if (fieldName == " O=" && result.StartsWith("\""))
                {
                    result = result.Substring(1);
                    n = result.IndexOf("\", ");
                    result = result.Substring(0, n).Replace("\"\"", "\"");
                    return result;
                }
                // Other fields end at the next comma. If the field is last with no comma, it runs
                // to the end.
                n = result.IndexOf(",");
                if (n >= 0) result = result.Substring(0, n);
                // For this OID, the first two characters of the value are dropped.
                if (fieldName == " OID.1.2.643.100.4=" & result != "") result = result.Substring(2);
                return result;
            }
            catch (Exception) { }
            return "";
        }
    }
}
