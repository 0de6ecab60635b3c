/*
 * Turns JSON text into objects and back. Decoding runs a recursive-descent Parser over the text,
 * one character position at a time; each nested object or array calls Value again, and any syntax
 * error is thrown as FormatException and turned into null at the top. The mode flag only chooses
 * the container types. Encoding walks the value recursively into one StringBuilder and gives up
 * with null at the first value it cannot write.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Vellatix.Json;

/// <summary>
/// Small JSON reader and writer. JsonDecode gives Hashtable objects and ArrayList arrays,
/// jsonDecode gives JsonHash objects and List&lt;object&gt; arrays; numbers always decode as double.
/// Decoding bad text and encoding a value of an unknown type both give null.
/// </summary>
public static class MiniJSON
{
    public static object JsonDecode(string json)
    {
        // False selects Hashtable objects and ArrayList arrays.
        return Decode(json, false);
    }

    public static string JsonEncode(object json)
    {
        var sb = new StringBuilder();
        return Write(json, sb) ? sb.ToString() : null;
    }

    public static object jsonDecode(string json)
    {
        return Decode(json, true);
    }

    public static string jsonEncode(object json)
    {
        // Writing has no mode, so both spellings give the same text.
        return JsonEncode(json);
    }

    private static object Decode(string json, bool vellatix)
    {
        // Null text gives null instead of throwing.
        if (json == null)
            return null;
        var parser = new Parser { Text = json, Vellatix = vellatix };
        try
        {
            var value = parser.Value();
            parser.SkipSpace();
            // Only whitespace may follow the value: "[1] x" gives null, even though "[1]" parsed.
            return parser.Pos == json.Length ? value : null;
        }
        catch (FormatException)
        {
            // Only FormatException is caught; every parse error below is thrown as one.
            return null;
        }
    }

    private class Parser
    {
        public string Text;
        public int Pos;
        public bool Vellatix;

        public void SkipSpace()
        {
            while (Pos < Text.Length && char.IsWhiteSpace(Text[Pos]))
                Pos++;
        }

        private char Next()
        {
            // Next looks at the next non-space character without consuming it, and throws at the
            // end of the text.
            SkipSpace();
            if (Pos >= Text.Length)
                throw new FormatException("Unexpected end of JSON");
            return Text[Pos];
        }

        private void Expect(char c)
        {
            if (Next() != c)
                throw new FormatException("Expected '" + c + "' at " + Pos);
            // Expect consumes the character it checked.
            Pos++;
        }

        public object Value()
        {
            char c = Next();
            switch (c)
            {
                case '{':
                    return Object();
                case '[':
                    return Array();
                case '"':
                    return String();
            }
            // A value starting with '-' or a digit must parse as a number.
            if (c == '-' || char.IsDigit(c))
                return Number();
            if (Word("true"))
                return true;
            if (Word("false"))
                return false;
            if (Word("null"))
                return null;
            throw new FormatException("Unexpected '" + c + "' at " + Pos);
        }

        private bool Word(string word)
        {
            // Near the end of the text the comparison covers fewer characters and fails, so "tru"
            // is an error; "trueX" matches "true" here and fails later on the leftover 'X'.
            if (string.CompareOrdinal(Text, Pos, word, 0, word.Length) != 0)
                return false;
            Pos += word.Length;
            return true;
        }

        private object Object()
        {
            IDictionary table = Vellatix ? (IDictionary)new JsonHash() : new Hashtable();
            // Pos++ steps past the '{' that Value already saw.
            Pos++;
            if (Next() == '}')
            {
                Pos++;
                return table;
            }
            while (true)
            {
                // Keys must be strings, so {a:1} is an error.
                if (Next() != '"')
                    throw new FormatException("Expected a key at " + Pos);
                var key = String();
                Expect(':');
                // A repeated key overwrites its earlier value, so {"a":1,"a":2} gives a = 2.
                table[key] = Value();
                // After each value comes a comma or the closing brace; anything else throws in
                // Expect.
                if (Next() == ',')
                {
                    Pos++;
                    continue;
                }
                Expect('}');
                return table;
            }
        }

        private object Array()
        {
            IList list = Vellatix ? (IList)new List<object>() : new ArrayList();
            // Pos++ steps past the '['.
            Pos++;
            if (Next() == ']')
            {
                Pos++;
                return list;
            }
            while (true)
            {
                list.Add(Value());
                if (Next() == ',')
                {
                    Pos++;
                    continue;
                }
                Expect(']');
                return list;
            }
        }

        private string String()
        {
            var sb = new StringBuilder();
            // Pos++ steps past the opening quote.
            Pos++;
            while (true)
            {
                if (Pos >= Text.Length)
                    throw new FormatException("Unterminated string");
                char c = Text[Pos++];
                if (c == '"')
                    return sb.ToString();
                if (c != '\\')
                {
                    sb.Append(c);
                    continue;
                }
                if (Pos >= Text.Length)
                    throw new FormatException("Unterminated string");
                // The escaped character is read here; a backslash at the very end is unterminated.
                c = Text[Pos++];
                switch (c)
                {
                    case 'b': sb.Append('\b'); break;
                    case 'f': sb.Append('\f'); break;
                    case 'n': sb.Append('\n'); break;
                    case 'r': sb.Append('\r'); break;
                    case 't': sb.Append('\t'); break;
                    case 'u':
                        int code;
                        if (Pos + 4 > Text.Length || !int.TryParse(Text.Substring(Pos, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out code))
                            throw new FormatException("Bad \\u escape at " + Pos);
                        sb.Append((char)code);
                        Pos += 4;
                        break;
                    // Any other escaped character stands for itself, so \" gives a quote, \\ a
                    // backslash and \/ a slash.
                    default: sb.Append(c); break;
                }
            }
        }

        private object Number()
        {
            int start = Pos;
            // Any run of sign, dot, exponent and digit characters is taken whole, and
            // double.TryParse decides: "1.5e3" gives 1500.0, "3" gives 3.0, and "1-2" throws.
            while (Pos < Text.Length && "+-.eE0123456789".IndexOf(Text[Pos]) >= 0)
                Pos++;
            double d;
            if (!double.TryParse(Text.Substring(start, Pos - start), NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                throw new FormatException("Bad number at " + start);
            return d;
        }
    }

    /// <summary>
    /// Returns false for a value it cannot write; by then the builder may hold partial text, which
    /// JsonEncode drops.
    /// </summary>
    private static bool Write(object value, StringBuilder sb)
    {
        if (value == null)
        {
            sb.Append("null");
            return true;
        }
        // Strings are tested before IEnumerable, since a string would otherwise be written as a
        // list of characters.
        if (value is string || value is char)
        {
            WriteString(value.ToString(), sb);
            return true;
        }
        if (value is bool)
        {
            sb.Append((bool)value ? "true" : "false");
            return true;
        }
        if (value is float || value is double)
        {
            double d = Convert.ToDouble(value);
            // NaN and infinities have no JSON form, so one of them anywhere makes the whole result
            // null.
            if (double.IsNaN(d) || double.IsInfinity(d))
                return false;
            // A float keeps its own shortest form, so 0.1f is written as 0.1.
            sb.Append(value is float ? ((float)value).ToString("R", CultureInfo.InvariantCulture) : d.ToString("R", CultureInfo.InvariantCulture));
            return true;
        }
        if (value is Enum || value is decimal || value.GetType().IsPrimitive)
        {
            // Ints, longs, bytes and enums go through decimal, so an enum is written as its
            // number.
            sb.Append(Convert.ToDecimal(value).ToString(CultureInfo.InvariantCulture));
            return true;
        }
        // Dictionaries are tested before IEnumerable because they are enumerable too; keys are
        // written as their ToString text.
        var dict = value as IDictionary;
        if (dict != null)
        {
            sb.Append('{');
            bool first = true;
            foreach (DictionaryEntry e in dict)
            {
                if (!first)
                    sb.Append(',');
                first = false;
                WriteString(e.Key.ToString(), sb);
                sb.Append(':');
                if (!Write(e.Value, sb))
                    return false;
            }
            sb.Append('}');
            return true;
        }
        // Any other sequence, such as a List or an array, becomes a JSON array.
        var list = value as IEnumerable;
        if (list != null)
        {
            sb.Append('[');
            bool first = true;
            foreach (var item in list)
            {
                if (!first)
                    sb.Append(',');
                first = false;
                if (!Write(item, sb))
                    return false;
            }
            sb.Append(']');
            return true;
        }
        // Objects of other types are not written, so JsonEncode returns null.
        return false;
    }

    private static void WriteString(string s, StringBuilder sb)
    {
        sb.Append('"');
        foreach (char c in s)
        {
            switch (c)
            {
                case '"': sb.Append("\\\""); break;
                case '\\': sb.Append("\\\\"); break;
                case '\b': sb.Append("\\b"); break;
                case '\f': sb.Append("\\f"); break;
                case '\n': sb.Append("\\n"); break;
                case '\r': sb.Append("\\r"); break;
                case '\t': sb.Append("\\t"); break;
                default:
                    if (c < ' ')
                        sb.Append("\\u").Append(((int)c).ToString("x4"));
                    else
                        sb.Append(c);
                    break;
            }
        }
        sb.Append('"');
    }
}
