using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using BraroLin.DraleRa.EvtaNix.Util;

namespace BraroLin.DraleRa.CrptConnector.Util
{
  /// <summary>GS1 штрихкод согласно ГОСТ Р 57002-2016.</summary>
  /// <remarks>Штрихкоды GS1 состоят из последовательности AI-значений, каждое из которых состоит из элементарного string и либо строки AI, либо строки AI с дополнительной цифрой.</remarks>
  internal class GS1 : IEnumerable<GS1.Element>
  {
    /// <summary>
    /// Elements in barcode order; parsed input keeps its scanned order, while indexer setters
    /// insert by AI ordering.
    /// </summary>
    private List<Element> _elements;
    /// <summary>
    /// Cached ToString result; every AddElement call and every removal clears it so the next
    /// ToString re-renders.
    /// </summary>
    private string _text;

    /// <summary>Инициализирует новый пустой штрихкод GS1.</summary>
    public GS1()
    {
      _elements = new List<Element>();
    }

    /// <summary>Возвращает или задаёт значение для AI. Возвращает значение для первого встретившегося в штрихкоде указанного AI. Добавляет в конец штрихкода новое значение для указанного AI.</summary>
    /// <param name="ai">AI для значения.</param>
    public string this[AI ai]
    {
      get
      {
        // Returns the first match only; a barcode may hold several elements for the same AI.
        Element element = _elements.Find(delegate(Element x) { return x.AI == ai; });
        if (element == null)
          return null;

        return element.Value;
      }

      set
      {
        // Assigning null removes every element with this AI instead of adding one.
        if (value != null)
        {
          // AIs that carry an extra digit cannot be set through this indexer, because the code
          // digit would be unknown; use the string indexer with the full code.
          if (ai.ExtraDigit != AI.ExtraDigitType.None)
            throw new ArgumentException(string.Format("Для AI {0} требуется дополнительная цифра.", ai.AICode));

          // Index -1 makes AddElement find the slot from AI ordering rather than append.
          AddElement(-1, ai, ai.AICode, value);
        }
        else
        {
          _text = null;                                                                        // Сбрасываем предварительно вычисленное строковое представление.
          _elements.RemoveAll(delegate(Element x) { return x.AI == ai; });
        }
      }
    }

    /// <summary>Возвращает или задаёт значение для AI, указанного в виде строки. Возвращает значение для первого встретившегося в штрихкоде указанного AI. Добавляет в конец штрихкода новое значение для указанного AI.</summary>
    /// <param name="aiCode">AI для значения.</param>
    public string this[string aiCode]
    {
      get
      {
        Element element = _elements.Find(delegate (Element x) { return x.AICode == aiCode; });
        if (element == null)
          return null;

        return element.Value;
      }

      set
      {
        // A null AI is passed, so AddElement resolves the code itself, including codes with a
        // trailing extra digit.
        if (value != null)
          AddElement(-1, null, aiCode, value);
        else
        {
          _text = null;                                                                        // Сбрасываем предварительно вычисленное строковое представление.
          _elements.RemoveAll(delegate(Element x) { return x.AICode == aiCode; });
        }
      }
    }

    /// <summary>Преобразует штрихкод в его строковое представление в виде, пригодном для вывода на печать и чтения человеком.</summary>
    public override string ToString()
    {
      // Rendered lazily and cached until the next change.
      if (_text == null)
        RenderBarcode();

      return _text;
    }

    /// <summary>Преобразует строковое представление GS1 штрихкода в объект штрихкода.</summary>
    /// <param name="barcode">Штрихкод в формате GS1 для преобразования.</param>
    /// <exception cref="ArgumentException">Входная строка невозможно проанализировать как штрихкод GS1.</exception>
    public static GS1 Parse(string barcode)
    {
      return Parse(barcode, false);
    }

    /// <param name="barcode">Штрихкод в формате GS1 для преобразования.</param>
    /// <returns>Строка из AI 01 и 21 вместе с их значениями.</returns>
    /// <exception cref="ArgumentException">Входная строка невозможно проанализировать как штрихкод GS1.</exception>
    public static string Parse2String(string barcode)
    {
        // Keeps only AI 01 and 21 in their barcode order, each code followed by its value without
        // parentheses, e.g. "0104600000000000" + "21ABC" gives "010460000000000021ABC".
        string result = "";
        foreach (var element in Parse(barcode))
        {
            if (AI.Gtin.AICode.Equals(element.AICode) || AI.SerialNumber.AICode.Equals(element.AICode))
                result += element.AICode+element.Value;
        }
        return result;
    }

    /// <summary>Преобразует строковое представление GS1 штрихкода в объект штрихкода.</summary>
    /// <param name="barcode">Штрихкод в формате GS1 для преобразования.</param>
    /// <param name="allowAlternateSeparator">Указывает, какие разделители <see cref="GS1.Consts"/> аргумента barcode допускаются: только ASCII FNC1 или FNC1 или знак процента.</param>
    /// <returns>Возвращается только если входная строка была успешно преобразована.</returns>
    /// <exception cref="ArgumentException">Входная строка невозможно проанализировать как штрихкод GS1.</exception>
    public static GS1 Parse(string barcode, bool allowAlternateSeparator)
    {
      GS1 gs1; string errorMessage;
      // Parse converts the TryParse failure into an exception carrying the same message.
      if (!TryParse(barcode, allowAlternateSeparator, out gs1, out errorMessage))
        throw new ArgumentException(errorMessage, "barcode");
      return gs1;
    }

    /// <param name="barcode">Штрихкод в формате GS1 для преобразования.</param>
    /// <param name="gs1">Штрихкод GS1 или <c>null</c>, если преобразование невозможно.</param>
    /// <returns>Возвращается только если входная строка была успешно преобразована.</returns>
    public static bool TryParse(string barcode, out GS1 gs1)
    {
      return TryParse(barcode, false, out gs1);
    }

    /// <param name="barcode">Штрихкод в формате GS1 для преобразования.</param>
    /// <param name="allowAlternateSeparator">Указывает, какие разделители <see cref="GS1.Consts"/> аргумента barcode допускаются: только ASCII FNC1 или FNC1 или знак процента.</param>
    /// <param name="gs1">Штрихкод GS1 или <c>null</c>, если преобразование невозможно.</param>
    /// <returns>Возвращается только если входная строка была успешно преобразована.</returns>
    public static bool TryParse(string barcode, bool allowAlternateSeparator, out GS1 gs1)
    {
      string errorMessage;
      return TryParse(barcode, allowAlternateSeparator, out gs1, out errorMessage);
    }

    // Согласно ГОСТ Р 57002—2016 разделитель — FNC1, который в GS1-128, выводимом из ZInt, соответствует символу \u001D.
    private static class Consts
    {
      /// <summary>
      /// Group separator character (ASCII 29) that ends variable-length values.
      /// </summary>
      internal static readonly char SeparatorChar = '\u001D';
      internal static readonly char AlternateSeparatorChar = '%';                              // ASCII FNC1.
    }

    /// <summary>Определяет, может ли заданная строка быть успешно преобразована в штрихкод GS1.</summary>
    /// <param name="barcode">Штрихкод в формате GS1 для преобразования.</param>
    /// <param name="allowAlternateSeparator">Указывает, какие разделители <see cref="GS1.Consts"/> аргумента barcode допускаются: только ASCII FNC1 или FNC1 или знак процента.</param>
    /// <param name="gs1">Штрихкод GS1 или <c>null</c>, если преобразование невозможно.</param>
    /// <param name="errorMessage">Сообщение об ошибке или <c>null</c>.</param>
    /// <returns>Возвращается только если входная строка была успешно преобразована.</returns>
    private static bool TryParse(string barcode, bool allowAlternateSeparator, out GS1 gs1, out string errorMessage)
    {
      errorMessage = null;
      gs1 = null;
      if (string.IsNullOrEmpty(barcode))
      {
        errorMessage = "Пустой штрихкод не может быть разобран как GS1.";
        return false;
      }

      // A leading parenthesis means human-readable form, which is split on parentheses and ignores
      // separator settings.
      if (barcode.StartsWith("("))
        return TryParseHri(barcode, out gs1, out errorMessage);

      char[] separators = allowAlternateSeparator
        ? new char[] { Consts.SeparatorChar, Consts.AlternateSeparatorChar }                  // Однако в Data Matrix используется целиком ASCII FNC1 вместо GS, так что предлагается допустить знак процента. Можно вообще использовать общепринятый [GS].
        : new char[] { Consts.SeparatorChar };

      GS1 result = new GS1();
      int i = 0;
      while (i < barcode.Length)
      {
        AI ai = null;
        // Clamped so Substring never reads past the end near the tail of the input.
        int length = Math.Min(barcode.Length - i, AI.MaxAICodeLength);
        // Tries prefixes from shortest to longest and stops at the first known AI.
        for (int j = AI.MinAICodeLength; j <= length; j++)
        {
          if (AI.All.TryGetValue(barcode.Substring(i, j), out ai))
            break;
        }

        string aiCode = null;
        if (ai != null)
        {
          // The code length includes any extra digit, so the last character of the code must be a
          // digit and inside the string.
          if (i + ai.AICodeLength > barcode.Length || !char.IsDigit(barcode[i + ai.AICodeLength - 1]))
          {
            errorMessage = string.Format("У AI {0} отсутствует дополнительная цифра.", ai.AICode);
            return false;
          }

          aiCode = barcode.Substring(i, ai.AICodeLength);
          i += ai.AICodeLength;
        }

        string value;
        // Unknown prefixes are read as free text up to the next separator, with no AI code.
        if (ai == null || ai.SeparatorRequired)
        {
          int separator = barcode.IndexOfAny(separators, i);
          if (separator < 0)
          {
            // Text with no known AI at the very start and no separator is rejected instead of kept
            // as one untyped element.
            if (ai == null && i == 0)
            {
              errorMessage = "Штрихкод не содержит предопределённых AI.";
              return false;
            }
            // With no separator left, the value runs to the end of the barcode.
            separator = barcode.Length;
          }

          int valueLength = separator - i;
          value = barcode.Substring(i, valueLength);
          // The +1 skips the separator; at the end of the string it only moves i past Length,
          // which ends the loop.
          i += valueLength + 1;                                                              // Он будет пропущен однозначно.
        }
        else
        {
          // Fixed-length values take exactly MinDataLength characters; a shorter tail is passed
          // on, and AddElement rejects it as too short.
          value = barcode.Substring(i, Math.Min(ai.MinDataLength, barcode.Length - i));
          if (value.IndexOfAny(separators) >= 0)
          {
            errorMessage = string.Format("Значение AI {0} содержит символ-разделитель, что запрещено для AI постоянной длины.", aiCode);
            return false;
          }

          i += ai.MinDataLength;                                                             // Штрихкод не может заканчиваться на endblock, поэтому достаточно просто сдвинуть указатель.
          // A separator after a fixed-length value is allowed and skipped so it does not start the
          // next AI.
          if (i < barcode.Length && Array.IndexOf(separators, barcode[i]) >= 0)              // Проверка является необходимой и должна быть до вызова этого же метода AddElement.
            i++;
        }

        // Appends at the current count to keep scanned order instead of re-sorting by AI.
        if (!result.AddElement(result._elements.Count, ai, aiCode, value, out errorMessage))
          return false;
      }

      gs1 = result;
      return true;
    }

    /// <summary>Определяет, может ли заданная строка быть успешно преобразована в штрихкод GS1 имеющий вид <c>(aicode-1)value-1(aicode-2)value-2...(aicode-i)value-i...(aicode-n)value-n</c>.</summary>
    /// <param name="barcode">Штрихкод в формате GS1 для преобразования.</param>
    /// <param name="gs1">Скорректированный штрихкод GS1 или <c>null</c>, если преобразование невозможно.</param>
    /// <param name="errorMessage">Сообщение об ошибке или <c>null</c>.</param>
    /// <returns>Возвращается только если входная строка была успешно преобразована.</returns>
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
        int endParenthesis = barcode.IndexOf(')', i);
        if (endParenthesis < 0)
        {
          errorMessage = string.Format("Отсутствует закрывающая скобка для AI в позиции {0}.", i);
          return false;
        }

        // Text between '(' and ')' is taken as the AI code unchecked; AddElement validates it.
        string aiCode = barcode.Substring(i + 1, endParenthesis - i - 1);
        // The value runs to the next '(' or the end, so values cannot contain '('.
        int startParenthesis = barcode.IndexOf('(', endParenthesis);
        if (startParenthesis < 0)
          startParenthesis = barcode.Length;
        string value = barcode.Substring(endParenthesis + 1, startParenthesis - endParenthesis - 1);
        i = startParenthesis;

        // Only one trailing separator is dropped; separators elsewhere in the value are kept.
        if (value.Length > 0 && value[value.Length - 1] == Consts.SeparatorChar)
          value = value.Substring(0, value.Length - 1);                                       // Символ-разделитель является излишним.

        if (!result.AddElement(result._elements.Count, null, aiCode, value, out errorMessage))
          return false;
      }

      gs1 = result;
      return true;
    }

    private void AddElement(int index, AI ai, string aiCode, string value)
    {
      string errorMessage;
      if (!AddElement(index, ai, aiCode, value, out errorMessage))
        throw new ArgumentException(errorMessage);
    }

    /// <summary>Вставляет в штрихкод новое значение с соответствующим AI.</summary>
    /// <param name="index">Позиция элемента в штрихкоде GS1. Указывая <c>-1</c> применяется порядок согласно FACT значений функции сигнализации.</param>
    /// <param name="ai">Новый или имеющийся AI для значения или <c>null</c>, если AI задан только в виде строки.</param>
    /// <param name="aiCode">Идентификатор применения.</param>
    /// <param name="value">Значение для идентификатора применения.</param>
    /// <param name="errorMessage">Сообщение об ошибке или <c>null</c>.</param>
    /// <returns>Возвращается только если значение было успешно добавлено.</returns>
    private bool AddElement(int index, AI ai, string aiCode, string value, out string errorMessage)
    {
      errorMessage = null;
      // Cleared before validation, so a failed add also forces a re-render, which is harmless.
      _text = null;                                                                            // Сбрасываем предварительно вычисленное строковое представление.

      if (aiCode != null)
      {
        if (ai == null)                                                                        // Задан явно.
        {
          if (AI.All.TryGetValue(aiCode, out ai))
          {
            if (ai.ExtraDigit != AI.ExtraDigitType.None)
            {
              errorMessage = string.Format("Для AI {0} требуется дополнительная цифра.", ai.AICode);
              return false;
            }
          }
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
            // Only reached with an empty or unknown code; unknown codes made only of digits are
            // accepted without length checks.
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

        // Removes earlier elements with the exact same code, so the indexers and AddElement
        // replace a value instead of duplicating it.
        _elements.RemoveAll(delegate(Element x) { return x.AICode == aiCode; });                // Заменяет имеющееся значение для того же AI.
        // The parsers pass the count taken before the removal; a replaced AI goes to the end.
        if (index > _elements.Count) index = _elements.Count;
      }

      if (ai != null)
      {
        // Length limits apply only to known AIs; values for unknown codes are unrestricted.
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

      // With index -1 the element goes before the first element whose known AI compares greater;
      // elements without an AI are stepped over.
      if (index < 0)
      {
        index = 0;
        while (index < _elements.Count)
        {
          if (_elements[index].AI != null && _elements[index].AI > ai)
            break;

          index++;
        }
      }

      Element element = new Element(ai, aiCode, value);
      _elements.Insert(index, element);
      return true;
    }

    private void RenderBarcode()
    {
      StringBuilder resultBuilder = new StringBuilder();
      foreach (Element element in _elements)
      {
        // Elements without a code, from unknown text, are written as bare values.
        if (element.AICode != null)
        {
          resultBuilder.Append("(");
          resultBuilder.Append(element.AICode);
          resultBuilder.Append(")");
        }

        resultBuilder.Append(element.Value);
      }

      _text = resultBuilder.ToString();
    }

    /// <summary>Элемент штрихкода GS1: идентификатор применения и его значение.</summary>
    public class Element
    {
      /// <summary>Инициализирует новый элемент штрихкода GS1.</summary>
      /// <param name="ai">AI-значение для AI элемента.</param>
      /// <param name="aiCode">Идентификатор применения.</param>
      /// <param name="value">Значение для AI элемента.</param>
      public Element(AI ai, string aiCode, string value)
      {
        AI = ai;
        AICode = aiCode;
        Value = value;

        // The extra digit is only decoded for known AIs; it stays 0 otherwise.
        if (ai != null)
        {
          switch (ai.ExtraDigit)
          {
            case AI.ExtraDigitType.Point:
              // The digit character minus '0' gives its value, e.g. '3' becomes 3.
              DecimalPosition = aiCode[aiCode.Length - 1] - '0';                               // Конверсия в соответствии с правилами ASCII.
              break;

            case AI.ExtraDigitType.Serial:
              Serial = aiCode[aiCode.Length - 1] - '0';
              break;
          }
        }
      }

      /// <summary>Возвращает AI-значение для AI элемента или <c>null</c>, если данный AI отсутствует в системе AI.</summary>
      public AI AI { get; private set; }

      /// <summary>Возвращает идентификатор применения.</summary>
      public string AICode { get; private set; }

      /// <summary>Возвращает значения для AI элемента.</summary>
      public string Value { get; private set; }

      /// <summary>Возвращает последовательный индекс AI, заданный дополнительной цифрой (назначение определено спецификацией AI).</summary>
      public int Serial { get; private set; }

      /// <summary>Возвращает позицию десятичной точки в AI, заданную дополнительной цифрой (назначение определено спецификацией AI).</summary>
      public int DecimalPosition { get; private set; }

    }

    public IEnumerator<Element> GetEnumerator()
    {
      return _elements.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
      return _elements.GetEnumerator();
    }
  }
}
