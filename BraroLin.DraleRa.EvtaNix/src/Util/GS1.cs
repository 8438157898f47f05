using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Text;
using BraroLin.DraleRa.EvtaNix.Model;

namespace BraroLin.DraleRa.EvtaNix.Util
{
    /// <summary>
    /// Штрихкод GS1.
    /// </summary>
    class GS1 : IEnumerable<GS1.Element>
    {
        private List<Element> _elements;
        private string _text;

        private static class Consts
        {
            /// <summary>
            /// Символ разделителя согласно стандарту GS1.
            /// </summary>
            internal static readonly char SeparatorChar = (char)0x1D;

            /// <summary>
            /// Альтернативный символ разделителя (символ процента), также встречающийся в реальных данных.
            /// </summary>
            internal static readonly char AlternateSeparatorChar = '%';
        }

        /// <summary>
        /// Создаёт экземпляр класса <see cref="GS1"/>.
        /// </summary>
        public GS1()
        {
            this._elements = new List<Element>();
        }

        /// <summary>
        /// Возвращает строку состоящую из AI 01 и 21 (Если такие присутствуют).
        /// </summary>
        /// <param name="barcode">Данные штрихкода GS1.</param>
        /// <returns>Возвращает строку состоящую из AI 01 и 21.</returns>
        /// <exception cref="System.ArgumentException">Данные штрихкода GS1 не представляют корректный штрихкод.</exception>
        public static string Parse2String(string barcode)
        {
            string rezult = "";
            GS1 gs1 = GS1.Parse(barcode);
            foreach (Element el in gs1._elements)
            {
                // Concatenates the codes and values in element order with no brackets or
                // separators, e.g. "01" + gtin + "21" + serial. If the barcode cannot be parsed,
                // Parse throws ArgumentException rather than returning "".
                if (el.AICode == AI.Gtin.AICode | el.AICode == AI.SerialNumber.AICode) rezult = rezult + el.AICode + el.Value;
            }
            return rezult;
        }

        /// <summary>
        /// Возвращает КМ на транспортную упаковку, состоящий из AI 01, 11, 17, 10 и 21.
        /// </summary>
        /// <param name="tco">Объект заказа транспортных кодов.</param>
        /// <param name="serial">Серийный номер КМ.</param>
        /// <returns>Возвращает КМ на транспортную упаковку.</returns>
        public static string GenerateTransportMarkingCode(TransportCodesOrder tco, int serial)
        {
            try
            {
                // Builds the raw string with AI values placed directly after their codes and no
                // FNC1 separator; a literal '#' goes before AI 21. The batch and serial are
                // left-padded to at least six characters. Example: batch "42", serial 7 gives
                // "10000042#21000007". Longer values are not truncated.
                return string.Format("01{0}11{1}17{2}10{3}#21{4}", tco.Gtin, tco.ProductionDate.ToString("yyMMdd"),
                    tco.ExpireDate.ToString("yyMMdd"), tco.BatchNumber.PadLeft(6, '0'), serial.ToString().PadLeft(6, '0'));
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// Возвращает строку состоящую из AI 01 (Если присутствует).
        /// </summary>
        /// <param name="barcode">Данные штрихкода GS1.</param>
        /// <returns>Возвращает GTIN, содержащийся в штрихкоде, либо <c>null</c>.</returns>
        public static string Parse2Gtin(string barcode)
        {
            try
            {
                GS1 gs1 = GS1.Parse(barcode);
                foreach (Element el in gs1._elements)
                {
                    // Returns the first AI 01 found; any parse failure is swallowed and yields
                    // null.
                    if (el.AICode == AI.Gtin.AICode) return el.Value;
                }
                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Возвращает вес товара, который указывается в AI 3103 (Если присутствует).
        /// </summary>
        /// <param name="barcode">Данные штрихкода GS1.</param>
        /// <returns>Возвращает вес товара, либо 0.</returns>
        public static double Parse2Weight(string barcode)
        {
            try
            {
                GS1 gs1 = GS1.Parse(barcode);
                foreach (Element el in gs1._elements)
                {
                    // The value is parsed as-is with the current culture, and no decimal point is
                    // applied from the AI's last digit. A missing AI, a parse failure or a
                    // non-numeric value all give 0, so a real zero weight cannot be told apart
                    // from an error.
                    if (el.AICode == "3103") return double.Parse(el.Value);
                }
                return 0d;
            }
            catch (Exception)
            {
                return 0d;
            }
        }

        /// <summary>
        /// Вычисляет контрольную сумму.
        /// </summary>
        /// <param name="ssccCode">Полный код SSCC без контрольной суммы.</param>
        /// <returns>Контрольная сумма в строковом формате.</returns>
        public static string SignModulo(string ssccCode)
        {
            // The weight alternates 3,1,3,1… starting from the leftmost digit, which suits an
            // odd-length input such as 17 SSCC digits. Example: "123" gives 3·1 + 2 + 3·3 = 14, so
            // the check digit is (10 − 4) % 10 = 6. A non-digit has GetNumericValue −1, which
            // silently skews the sum.
            var index = true;
            var sum = 0;
            foreach (var ch in ssccCode.ToList())
            {
                if (index)
                {
                    sum += 3 * (int)Char.GetNumericValue(ch);
                }
                else
                {
                    sum += (int)Char.GetNumericValue(ch);
                }
                index = !index;
            }
            // The outer % 10 maps a sum that is already a multiple of ten to "0" rather than "10".
            return ((10 - (sum % 10)) % 10).ToString();
        }

        /// <summary>
        /// Разбирает строку с данными штрихкода GS1. Если данные не могут быть разобраны, то генерируется исключение.
        /// </summary>
        /// <param name="barcode">Данные штрихкода GS1.</param>
        /// <returns>Экземпляр класса <see cref="GS1"/>.</returns>
        /// <exception cref="System.ArgumentException">Данные штрихкода GS1 не представляют корректный штрихкод.</exception>
        public static GS1 Parse(string barcode)
        {
            return Parse(barcode, false);
        }

        /// <summary>
        /// Разбирает строку с данными штрихкода GS1. Если данные не могут быть разобраны, то генерируется исключение.
        /// </summary>
        /// <param name="barcode">Данные штрихкода GS1.</param>
        /// <param name="allowAlternateSeparator">Допустимы ли штрихкоды с альтернативным символом-разделителем.</param>
        /// <returns>Экземпляр класса <see cref="GS1"/>.</returns>
        /// <exception cref="System.ArgumentException">Данные штрихкода GS1 не представляют корректный штрихкод.</exception>
        public static GS1 Parse(string barcode, bool allowAlternateSeparator)
        {
            string errorMessage;
            GS1 result;
            if (!TryParse(barcode, allowAlternateSeparator, out result, out errorMessage))
            {
                throw new ArgumentException(errorMessage, "barcode");
            }
            return result;
        }

        /// <summary>
        /// Пытается выполнить разбор строки с данными штрихкода GS1.
        /// </summary>
        /// <param name="barcode">Данные штрихкода GS1.</param>
        /// <param name="gs1">Если метод возвращает <c>true</c>, то содержит экземпляр класса <see cref="GS1"/>, 
        /// иначе - <c>null</c>.</param>
        /// <returns><c>true</c>, если данные штрихкода GS1 успешно разобраны, иначе - <c>false</c>.</returns>
        public static bool TryParse(string barcode, out GS1 gs1)
        {
            return TryParse(barcode, false, out gs1);
        }
        /// <summary>
        /// Пытается выполнить разбор строки с данными штрихкода GS1.
        /// </summary>
        /// <param name="barcode">Данные штрихкода GS1.</param>
        /// <param name="allowAlternateSeparator">Допустимы ли штрихкоды с альтернативным символом-разделителем.</param>
        /// <param name="gs1">Если метод возвращает <c>true</c>, то содержит экземпляр класса <see cref="GS1"/>, 
        /// иначе - <c>null</c>.</param>
        /// <returns><c>true</c>, если данные штрихкода GS1 успешно разобраны, иначе - <c>false</c>.</returns>
        public static bool TryParse(string barcode, bool allowAlternateSeparator, out GS1 gs1)
        {
            string errorMessage;
            return TryParse(barcode, allowAlternateSeparator, out gs1, out errorMessage);
        }

        /// <summary>
        /// Возвращает или задаёт строковое значение указанного идентификатора применения.
        /// </summary>
        /// <param name="ai">Идентификатор применения.</param>
        /// <returns>Строковое значение указанного идентификатора применения или <c>null</c>, если данный AI отсутствует в штрихкоде.</returns>
        /// <exception cref="System.ArgumentException">Для устанавливаемого AI требуется указать дополнительную цифру (например, AI '310' отсутствует, требуется задать '3100', '3101', ..., '3106').</exception>
        public string this[AI ai]
        {
            get
            {
                Element element = _elements.Find(delegate (Element x) { return x.AI == ai; });
                if (element == null)
                {
                    return null;
                }
                return element.Value;
            }
            set
            {
                if (value != null)
                {
                    if (ai.ExtraDigit != AI.ExtraDigitType.None)
                    {
                        throw new ArgumentException(string.Format("Для AI {0} требуется дополнительная цифра.", ai.AICode));
                    }
                    AddElement(-1, ai, ai.AICode, value);
                }
                else
                {
                    _text = null;
                    _elements.RemoveAll(delegate (Element x) { return x.AI == ai; });
                }
            }
        }
        /// <summary>
        /// Возвращает или задаёт строковое значение идентификатора применения в текстовом формате.
        /// </summary>
        /// <param name="aiCode">Текстовый код идентификатора применения.</param>
        /// <returns>Строковое значение указанного идентификатора применения или <c>null</c>, если данный AI 
        /// отсутствует в штрихкоде.</returns>
        /// <exception cref="System.ArgumentException">Некорректный AI.</exception>
        public string this[string aiCode]
        {
            get
            {
                Element element = _elements.Find(delegate (Element x) { return x.AICode == aiCode; });
                if (element == null)
                {
                    return null;
                }
                return element.Value;
            }
            set
            {
                if (value != null)
                {
                    AddElement(-1, null, aiCode, value);
                }
                else
                {
                    _text = null;
                    _elements.RemoveAll(delegate (Element x) { return x.AICode == aiCode; });
                }
            }
        }
        /// <summary>
        /// Возвращает строковое представление данных штрихкода GS1 в читаемом формате (HRI).
        /// </summary>
        /// <returns>Строковое представление данных штрихкода GS1 в читаемом формате (HRI).</returns>
        public override string ToString()
        {
            if (_text == null)
            {
                RenderBarcode();
            }
            return _text;
        }

        /// <summary>
        /// Возвращает перечислитель для перебора элементов списка в штрихкоде.
        /// </summary>
        /// <returns>Перечислитель для данного штрихкода GS1.</returns>
        public IEnumerator<Element> GetEnumerator()
        {
            return _elements.GetEnumerator();
        }
        IEnumerator IEnumerable.GetEnumerator()
        {
            return _elements.GetEnumerator();
        }

        /// <summary>
        /// Пытается выполнить разбор строки с данными штрихкода GS1.
        /// </summary>
        /// <param name="barcode">Данные штрихкода GS1.</param>
        /// <param name="allowAlternateSeparator">Допустимы ли штрихкоды с альтернативным символом-разделителем.</param>
        /// <param name="gs1">Если метод возвращает <c>true</c>, то содержит экземпляр класса <see cref="GS1"/>, 
        /// иначе - <c>null</c>.</param>
        /// <param name="errorMessage">Содержит сообщение об ошибке, если метод возвращает
        /// <c>false</c>, иначе - <c>null</c>.</param>
        /// <returns><c>true</c>, если данные штрихкода GS1 успешно разобраны, иначе - <c>false</c>.</returns>
        private static bool TryParse(string barcode, bool allowAlternateSeparator, out GS1 gs1, out string errorMessage)
        {
            errorMessage = null;
            gs1 = null;
            if (string.IsNullOrEmpty(barcode))
            {
                errorMessage = "Пустой штрихкод не может быть разобран как GS1.";
                return false;
            }
            // A leading '(' switches to human-readable parsing, and allowAlternateSeparator is
            // ignored on that path.
            if (barcode.StartsWith("("))
            {
                return TryParseHri(barcode, out gs1, out errorMessage);
            }

            char[] validSeparators = allowAlternateSeparator
                ? new char[] { Consts.SeparatorChar, Consts.AlternateSeparatorChar }
                : new char[] { Consts.SeparatorChar };

            GS1 result = new GS1();
            int i = 0;
            while (i < barcode.Length)
            {
                // Перебираем все возможные длины AI, начиная с минимальной.
                AI ai = null;
                int aiCodeLength;
                // Tries prefix lengths from shortest to longest and stops at the first hit, so a
                // shorter registered code wins over a longer one sharing its prefix.
                int maxAICodeLength = Math.Min(barcode.Length - i, AI.MaxAICodeLength);
                for (aiCodeLength = AI.MinAICodeLength; aiCodeLength <= maxAICodeLength; aiCodeLength++)
                {
                    if (AI.All.TryGetValue(barcode.Substring(i, aiCodeLength), out ai))
                    {
                        break;
                    }
                }
                
                string aiCode = null;
                if (ai != null)
                {
                    // У AI, где требуется дополнительная цифра, должен быть её указан (например, '01', а не '10')
                    if (i + ai.AICodeLength > barcode.Length || !char.IsDigit(barcode[i + ai.AICodeLength - 1]))
                    {
                        errorMessage = string.Format("У AI {0} отсутствует дополнительная цифра.", ai.AICode);
                        return false;
                    }
                    aiCode = barcode.Substring(i, ai.AICodeLength);
                    i += ai.AICodeLength;
                }

                // 1) Получение значения AI: если AI определён и его длина постоянна, то считываем данные точно такой длины,
                // и, если после них присутствует символ-разделитель, то пропускаем его; в противном случае - находим следующий
                // за этим AI символ-разделитель и считываем данные до него.
                string aiValue;
                // Unknown data (ai == null) is read up to the next separator with a null AICode.
                // If no AI matches at position 0 and there is no separator, the whole barcode is
                // rejected.
                if (ai == null || ai.SeparatorRequired)
                {
                    int separatorPosition = barcode.IndexOfAny(validSeparators, i);
                    if (separatorPosition < 0)
                    {
                        if (ai == null && i == 0)
                        {
                            errorMessage = "Штрихкод не содержит предопределённых AI.";
                            return false;
                        }
                        // A missing separator means the value runs to the end of the barcode; i
                        // then passes Length by one, which ends the loop.
                        separatorPosition = barcode.Length;
                    }
                    int length = separatorPosition - i;
                    aiValue = barcode.Substring(i, length);
                    i += length + 1;
                }
                else
                {
                    // Fixed-length AIs take MinDataLength characters, or fewer at the end of the
                    // barcode. A short value is then rejected in AddElement by its length check.
                    aiValue = barcode.Substring(i, Math.Min(ai.MinDataLength, barcode.Length - i));
                    if (aiValue.IndexOfAny(validSeparators) >= 0)
                    {
                        errorMessage = string.Format("Значение AI {0} содержит символ-разделитель, что запрещено для AI постоянной длины.", aiCode);
                        return false;
                    }
                    i += ai.MinDataLength;
                    if (i < barcode.Length && Array.IndexOf(validSeparators, barcode[i]) >= 0)
                    {
                        i++;
                    }
                }

                // 2) Добавление AI: Если в штрихкоде уже присутствует данный AI, то заменяем его; иначе - добавляем.
                if (!result.AddElement(result._elements.Count, ai, aiCode, aiValue, out errorMessage))
                {
                    return false;
                }
            }
            gs1 = result;
            return true;
        }

        /// <summary>
        /// Пытается выполнить разбор данных штрихкода GS1, представленных в читаемом формате (Human Readable Interpretation).
        /// </summary>
        /// <param name="barcode">Данные штрихкода GS1.</param>
        /// <param name="gs1">Если метод возвращает <c>true</c>, то содержит экземпляр класса <see cref="GS1"/>, 
        /// иначе - <c>null</c>.</param>
        /// <param name="errorMessage">Содержит сообщение об ошибке, если метод возвращает
        /// <c>false</c>, иначе - <c>null</c>.</param>
        /// <returns><c>true</c>, если данные штрихкода GS1 успешно разобраны, иначе - <c>false</c>.</returns>
        private static bool TryParseHri(string barcode, out GS1 gs1, out string errorMessage)
        {
            errorMessage = null;
            gs1 = null;
            if (string.IsNullOrEmpty(barcode) || !barcode.StartsWith("("))
            {
                errorMessage = "Штрихкод не является штрихкодом GS1 в формате HRI.";
                return false;
            }

            GS1 result = new GS1();
            int i = 0;
            while (i < barcode.Length)
            {
                // 1) Выделяем диапазон AI
                int aiStart = barcode.IndexOf(')', i);
                if (aiStart < 0)
                {
                    errorMessage = string.Format("Отсутствует закрывающая скобка для AI в позиции {0}.", i);
                    return false;
                }
                string aiCode = barcode.Substring(i + 1, aiStart - i - 1);
                // 2) Находим начало следующего AI
                int aiEnd = barcode.IndexOf('(', aiStart);
                if (aiEnd < 0)
                {
                    aiEnd = barcode.Length;
                }
                // 3) Выделяем значение данного AI
                string value = barcode.Substring(aiStart + 1, aiEnd - aiStart - 1);
                i = aiEnd;
                // Если AI использует разделитель и данные в нём присутствуют, то убираем символ-разделитель из данных
                if (value.Length > 0 && value[value.Length - 1] == Consts.SeparatorChar)
                {
                    value = value.Substring(0, value.Length - 1);
                }

                // 4) Добавление AI: Если в штрихкоде уже присутствует данный AI, то заменяем его; иначе - добавляем.
                if (!result.AddElement(result._elements.Count, null, aiCode, value, out errorMessage))
                {
                    return false;
                }
            }
            gs1 = result;
            return true;
        }

        /// <summary>
        /// Добавляет AI в список.
        /// </summary>
        /// <param name="index">Позиция вставки (если <c>-1</c>, то вставка должна произойти в позиции,
        /// соответствующей порядку в ассортименте).</param>
        /// <param name="ai">Добавляемый идентификатор применения.</param>
        /// <param name="aiCode">Код AI (если <c>null</c>, то должен быть использован код <paramref name="ai"/>,
        /// иначе - <paramref name="aiCode"/>).</param>
        /// <param name="value">Значение AI.</param>
        /// <exception cref="System.ArgumentException">Добавлемый AI некорректен</exception>
        private void AddElement(int index, AI ai, string aiCode, string value)
        {
            string errorMessage;
            if (!AddElement(index, ai, aiCode, value, out errorMessage))
            {
                throw new ArgumentException(errorMessage);
            }
        }
        /// <summary>
        /// Добавляет AI в список.
        /// </summary>
        /// <param name="index">Позиция вставки (если <c>-1</c>, то вставка должна произойти в позиции,
        /// соответствующей порядку в ассортименте).</param>
        /// <param name="ai">Добавляемый идентификатор применения.</param>
        /// <param name="aiCode">Код AI (если <c>null</c>, то должен быть использован код <paramref name="ai"/>,
        /// иначе - <paramref name="aiCode"/>).</param>
        /// <param name="value">Значение AI.</param>
        /// <param name="errorMessage">Содержит сообщение об ошибке, если данный метод вернул <c>false</c>
        /// либо <c>null</c>, если метод вернул <c>true</c>.</param>
        /// <returns><c>true</c>, если добавляемый AI является корректным, иначе - <c>false</c>.</returns>
        private bool AddElement(int index, AI ai, string aiCode, string value, out string errorMessage)
        {
            errorMessage = null;
            // Invalidates the cached HRI text so ToString re-renders it after any change,
            // including a failed add.
            _text = null;

            // 1) Удаление предыдущих экземпляров AI
            if (aiCode != null)
            {
                // Если AI стандартный, то используем его объект его кода.
                if (ai == null)
                {
                    // A bare registered code whose AI needs an extra digit is refused. A code one
                    // character longer whose prefix is registered is accepted as that AI plus its
                    // digit. Unregistered all-digit codes are kept with a null AI and go
                    // unvalidated.
                    if (AI.All.TryGetValue(aiCode, out ai))
                    {
                        // Если для AI требуется указать дополнительную цифру.
                        if (ai.ExtraDigit != AI.ExtraDigitType.None)
                        {
                            errorMessage = string.Format("Для AI {0} требуется дополнительная цифра.", ai.AICode);
                            return false;
                        }
                    }
                    // Если AI указан как AI, для которого требуется указать дополнительная цифры, но она опущена.
                    else if (aiCode.Length > 1 && AI.All.TryGetValue(aiCode.Substring(0, aiCode.Length - 1), out ai))
                    {
                        if (ai.ExtraDigit == AI.ExtraDigitType.None)
                        {
                            errorMessage = string.Format("Для AI {0} не требуется дополнительная цифра.", ai.AICode);
                            return false;
                        }
                    }
                    else
                    {
                        // Проверяем, если код AI не представлен в числовом виде
                        if (string.IsNullOrEmpty(aiCode))
                        {
                            errorMessage = string.Format("Указан пустой AI.", aiCode);
                            return false;
                        }
                        for (int i = 0; i < aiCode.Length; i++)
                        {
                            if (!char.IsDigit(aiCode[i]))
                            {
                                errorMessage = string.Format("Некорректный AI {0}.", aiCode);
                                return false;
                            }
                        }
                    }
                }
                // Removal matches on the exact code string, so "3103" and "3102" can coexist.
                _elements.RemoveAll(delegate (Element x) { return x.AICode == aiCode; });
                // The parsers pass the count taken before the removal; a replaced AI goes to the end.
                if (index > _elements.Count) index = _elements.Count;
            }

            // 2) Проверка корректности значения
            if (ai != null)
            {
                // Assumes value is non-null; the indexers pass only non-null values, and both
                // parsers always produce strings.
                if (value.Length < ai.MinDataLength)
                {
                    errorMessage = string.Format("Недостаточная длина значения для AI {0} ({1} символов; требуется {2}{3}).", aiCode, value.Length, ai.MaxDataLength > ai.MinDataLength ? "минимум " : string.Empty, ai.MinDataLength);
                    return false;
                }
                if (value.Length > ai.MaxDataLength)
                {
                    errorMessage = string.Format("Длина значения AI {0} ({1} символов) превышает максимально допустимую ({2} символов).", aiCode, value.Length, ai.MaxDataLength);
                    return false;
                }
            }

            // 3) Добавление AI
            if (index < 0)
            {
                // Пытаемся продвинуться вперед по списку до первого элемента, который больше (по ассортименту)
                for (index = 0; index < _elements.Count; index++)
                {
                    if (_elements[index].AI != null && _elements[index].AI > ai)
                    {
                        break;
                    }
                }
            }
            var element = new Element(ai, aiCode, value);
            _elements.Insert(index, element);
            return true;
        }
        
        /// <summary>
        /// Формирует строковое представление данных штрихкода GS1 в читаемом формате (HRI).
        /// </summary>
        private void RenderBarcode()
        {
            StringBuilder result = new StringBuilder();
            foreach (Element element in _elements)
            {
                // Elements with a null AICode (unrecognised data) are rendered with no brackets,
                // so the result may not parse back as HRI.
                if (element.AICode != null)
                {
                    result.Append("(");
                    result.Append(element.AICode);
                    result.Append(")");
                }
                result.Append(element.Value);
            }
            _text = result.ToString();
        }

        /// <summary>
        /// Представляет элемент списка данных штрихкода GS1 (пару идентификатор применения и значение).
        /// </summary>
        public class Element
        {
            /// <summary>
            /// Возвращает идентификатор применения.
            /// </summary>
            public AI AI { get; private set; }
            /// <summary>
            /// Возвращает код AI в текстовом формате.
            /// </summary>
            public string AICode { get; private set; }
            /// <summary>
            /// Возвращает значение AI.
            /// </summary>
            public string Value { get; private set; }
            /// <summary>
            /// Возвращает номер для исправления ситуации, когда AI повторяетется. Для остальных AI всегда равно 0.
            /// </summary>
            public int Serial { get; private set; }
            /// <summary>
            /// Возвращает дополнительная цифра, которая определяет позицию десятичного разделителя. Для остальных AI всегда равно 0.
            /// </summary>
            public int DecimalPosition { get; private set; }
            /// <summary>
            /// Создаёт экземпляр класса <see cref="GS1.Element"/>.
            /// </summary>
            /// <param name="ai">Идентификатор применения.</param>
            /// <param name="aiCode">Код AI.</param>
            /// <param name="value">Значение AI.</param>
            public Element(AI ai, string aiCode, string value)
            {
                this.AI = ai;
                this.AICode = aiCode;
                this.Value = value;
                if (ai != null)
                {
                    if (ai.ExtraDigit == AI.ExtraDigitType.Point)
                    {
                        // The last character of the code minus '0' gives the digit, e.g. "3103"
                        // gives 3. This assumes the code ends with a digit, which the parsers
                        // check.
                        this.DecimalPosition = aiCode[aiCode.Length - 1] - '0';
                    }
                    else if (ai.ExtraDigit == AI.ExtraDigitType.Serial)
                    {
                        this.Serial = aiCode[aiCode.Length - 1] - '0';
                    }
                }
            }
        }
    }
}
