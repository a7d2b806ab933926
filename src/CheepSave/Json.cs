/*
 * Write walks a value recursively into one StringBuilder, choosing the form by its runtime type.
 * Read is a recursive-descent parser that passes one index by ref; each reader leaves it just past
 * what it consumed and builds values of the requested field types as it goes. Clone is a round
 * trip through both, so a copy holds only what Write can express.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;

namespace CheepSave
{
    /// <summary>
    /// Small reflection JSON for the save classes: writes public instance fields (strings, bools, numbers,
    /// List&lt;T&gt;, nested classes) as indented text and reads it back by field name; unknown fields are
    /// skipped, missing ones keep their initialisers, and invalid JSON throws a FormatException.
    /// </summary>
    internal static class Json
    {
        /// <summary>
        /// Invariant culture makes numbers use '.' and no group separators whatever the machine's
        /// locale, so a file written on one machine reads back on another.
        /// </summary>
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        public static string Write(object value)
        {
            StringBuilder sb = new StringBuilder();
            WriteValue(sb, value, 0);
            return sb.ToString();
        }

        public static T Read<T>(string text)
        {
            int i = 0;
            object value = ReadValue(text, ref i, typeof(T));
            SkipSpace(text, ref i);
            // Trailing text is an error, not ignored. For example, "1 2" read as an int stops
            // after 1 and throws at index 2.
            if (i < text.Length) { throw Error(text, i, "Unexpected text after the end of the JSON value"); }
            return (T)value;
        }

        public static T Clone<T>(T value)
        {
            // Only public instance fields carry over; properties and private fields in the copy
            // keep whatever the type's constructor gives them.
            return Read<T>(Write(value));
        }

        private static void WriteValue(StringBuilder sb, object value, int depth)
        {
            if (value == null) { sb.Append("null"); return; }
            Type type = value.GetType();
            // The order of these tests matters. A string is a class, so it must be caught before
            // the object branch. A float uses the round-trip format so it reads back as the same
            // float. Other primitives print with no format. Anything left that is neither a list
            // nor a class, such as a struct or an enum, throws NotSupportedException.
            if (value is string s) { WriteString(sb, s); }
            else if (value is bool b) { sb.Append(b ? "true" : "false"); }
            else if (value is float f) { sb.Append(f.ToString("R", Inv)); }
            else if (type.IsPrimitive && value is IFormattable n) { sb.Append(n.ToString(null, Inv)); }
            else if (value is IList || type.IsClass)
            {
                // An IList is written as an array of its items. Any other class, even one with no
                // public fields, is written as an object of its public instance fields.
                IList list = value as IList;
                FieldInfo[] fields = list == null ? GetFields(type) : null;
                int count = list == null ? fields.Length : list.Count;
                sb.Append(list == null ? '{' : '[');
                for (int k = 0; k < count; k++)
                {
                    sb.Append(k == 0 ? "\n" : ",\n").Append(' ', (depth + 1) * 2);
                    if (list == null) { WriteString(sb, fields[k].Name); sb.Append(": "); }
                    WriteValue(sb, list == null ? fields[k].GetValue(value) : list[k], depth + 1);
                }
                // An empty object or list stays on one line as {} or [].
                if (count > 0) { sb.Append('\n').Append(' ', depth * 2); }
                sb.Append(list == null ? '}' : ']');
            }
            else { throw new NotSupportedException("Json cannot write values of type " + type.FullName); }
        }

        private static void WriteString(StringBuilder sb, string s)
        {
            sb.Append('"');
            foreach (char c in s)
            {
                int k = "\"\\\n\r\t\b\f".IndexOf(c);
                if (k >= 0) { sb.Append('\\').Append("\"\\nrtbf"[k]); }
                else if (c < ' ') { sb.Append("\\u").Append(((int)c).ToString("x4", Inv)); }
                else { sb.Append(c); }
            }
            sb.Append('"');
        }

        private static FieldInfo[] GetFields(Type type)
        {
            FieldInfo[] fields = type.GetFields(BindingFlags.Public | BindingFlags.Instance);
            // GetFields promises no order, so sorting by metadata token keeps the field order of
            // the output the same on every run.
            Array.Sort(fields, delegate(FieldInfo a, FieldInfo b) { return a.MetadataToken.CompareTo(b.MetadataToken); });
            return fields;
        }

        // Reads one value at s[i]; type is the field type to build, or null to parse and skip it.
        private static object ReadValue(string s, ref int i, Type type)
        {
            SkipSpace(s, ref i);
            if (i >= s.Length) { throw Error(s, i, "Unexpected end of JSON text"); }
            char c = s[i];
            if (c == '{' || c == '[') { return ReadContainer(s, ref i, type); }
            if (c == '"') { return ConvertTo(s, i, ReadString(s, ref i), type); }
            if (Literal(s, ref i, "true")) { return ConvertTo(s, i, true, type); }
            if (Literal(s, ref i, "false")) { return ConvertTo(s, i, false, type); }
            if (Literal(s, ref i, "null"))
            {
                // Null is refused for a value-type field. For a class or string field it is
                // returned and stored, replacing that field's initialiser.
                if (type != null && type.IsValueType) { throw Error(s, i, "null is not a valid " + type.Name); }
                return null;
            }
            if (c == '-' || (c >= '0' && c <= '9')) { return ReadNumber(s, ref i, type); }
            throw Error(s, i, "Unexpected character '" + c + "'");
        }

        // Reads an object (by field name) or an array (into a List<T>); a null type parses and skips it.
        private static object ReadContainer(string s, ref int i, Type type)
        {
            bool array = s[i] == '[';
            char close = array ? ']' : '}';
            // Only an exact List<T> can take an array, and an object can fill any class except
            // string and IList types. An array headed for an int[] field or an object headed for
            // an int field is rejected here.
            bool isList = type != null && type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>);
            bool isObject = type != null && type.IsClass && type != typeof(string) && !typeof(IList).IsAssignableFrom(type);
            if (type != null && (array ? !isList : !isObject))
            {
                throw Error(s, i, "Expected a value of type " + type.Name + ", found " + (array ? "an array" : "an object"));
            }
            // Activator.CreateInstance needs a public parameterless constructor. Because field
            // initialisers run, fields absent from the text keep their defaults.
            object result = type == null ? null : Activator.CreateInstance(type);
            Type item = isList ? type.GetGenericArguments()[0] : null;
            i++;
            SkipSpace(s, ref i);
            if (i < s.Length && s[i] == close) { i++; return result; }
            while (true)
            {
                FieldInfo field = null;
                if (!array)
                {
                    SkipSpace(s, ref i);
                    if (i >= s.Length || s[i] != '"') { throw Error(s, i, "Expected a field name"); }
                    string name = ReadString(s, ref i);
                    Expect(s, ref i, ':', ':');
                    // A name with no matching public field leaves field null. Its value is then
                    // parsed with a null type and dropped, so unknown fields are skipped whatever
                    // their shape.
                    field = type == null ? null : type.GetField(name, BindingFlags.Public | BindingFlags.Instance);
                }
                object value = ReadValue(s, ref i, array ? item : field?.FieldType);
                if (isList) { ((IList)result).Add(value); }
                else if (field != null) { field.SetValue(result, value); }
                // Expect hands back whichever of ',' or the closer it found. A trailing comma, as
                // in [1,], reaches ReadValue at ']' and throws "Unexpected character".
                if (Expect(s, ref i, ',', close) == close) { return result; }
            }
        }

        private static string ReadString(string s, ref int i)
        {
            StringBuilder sb = new StringBuilder();
            i++;
            while (true)
            {
                if (i >= s.Length) { throw Error(s, i, "Unterminated string"); }
                char c = s[i++];
                if (c == '"') { return sb.ToString(); }
                // Raw control characters must be escaped inside a JSON string, so a literal
                // newline or tab between quotes is an error.
                if (c < ' ') { throw Error(s, i - 1, "Control character in string"); }
                if (c != '\\') { sb.Append(c); continue; }
                if (i >= s.Length) { throw Error(s, i, "Unterminated string"); }
                char e = s[i++];
                int k = "\"\\/bfnrt".IndexOf(e);
                if (k >= 0) { sb.Append("\"\\/\b\f\n\r\t"[k]); continue; }
                int code;
                if (e != 'u' || i + 4 > s.Length || !int.TryParse(s.Substring(i, 4), NumberStyles.AllowHexSpecifier, Inv, out code))
                {
                    throw Error(s, i - 1, "Bad escape \\" + e);
                }
                sb.Append((char)code);
                i += 4;
            }
        }

        private static object ReadNumber(string s, ref int i, Type type)
        {
            if (type == typeof(string)) { throw Error(s, i, "Expected a string, found a number"); }
            int start = i;
            if (s[i] == '-') { i++; }
            // Accepted form: an optional '-', then one or more digits, an optional '.' with at
            // least one digit, and an optional e/E with an optional sign and at least one digit.
            // "1." and "-" both throw "Bad number".
            bool ok = Digits(s, ref i) > 0;
            if (ok && i < s.Length && s[i] == '.') { i++; ok = Digits(s, ref i) > 0; }
            if (ok && i < s.Length && (s[i] == 'e' || s[i] == 'E'))
            {
                i++;
                if (i < s.Length && (s[i] == '+' || s[i] == '-')) { i++; }
                ok = Digits(s, ref i) > 0;
            }
            if (!ok) { throw Error(s, i, "Bad number"); }
            // The number's text goes on as a string and is parsed straight into the field type.
            // With a null type it is returned as text and then discarded.
            return ConvertTo(s, start, s.Substring(start, i - start), type);
        }

        private static int Digits(string s, ref int i)
        {
            int start = i;
            while (i < s.Length && s[i] >= '0' && s[i] <= '9') { i++; }
            return i - start;
        }

        // Turns a parsed string / bool / number text into the field type (numbers parse straight into it).
        private static object ConvertTo(string s, int at, object value, Type type)
        {
            if (type == null || type == value.GetType()) { return value; }
            // A quoted string can also fill a numeric field, so "5" stored into an int gives 5.
            // Parse failures are rewrapped: "2.5" into an int, or "300" into a byte (overflow),
            // becomes FormatException "Bad Int32" or "Bad Byte". Bool and char fields only take an
            // exact bool or char.
            if (value is string && type.IsPrimitive && type != typeof(bool) && type != typeof(char))
            {
                try { return System.Convert.ChangeType(value, type, Inv); }
                catch (Exception e) { throw Error(s, at, "Bad " + type.Name + " '" + value + "' (" + e.Message + ")"); }
            }
            throw Error(s, at, "Expected a value of type " + type.Name + ", found " + (value is bool ? "a bool" : "'" + value + "'"));
        }

        private static bool Literal(string s, ref int i, string word)
        {
            // Near the end of the text, CompareOrdinal compares only the characters left, so "tru"
            // does not match. The caller then reports 't' as an unexpected character.
            if (string.CompareOrdinal(s, i, word, 0, word.Length) != 0) { return false; }
            i += word.Length;
            return true;
        }

        private static char Expect(string s, ref int i, char a, char b)
        {
            SkipSpace(s, ref i);
            if (i >= s.Length || (s[i] != a && s[i] != b))
            {
                throw Error(s, i, "Expected '" + a + "'" + (a == b ? "" : " or '" + b + "'"));
            }
            return s[i++];
        }

        private static void SkipSpace(string s, ref int i)
        {
            while (i < s.Length && (s[i] == ' ' || s[i] == '\t' || s[i] == '\n' || s[i] == '\r')) { i++; }
        }

        private static Exception Error(string s, int i, string message)
        {
            // The position is the character index into the whole text.
            return new FormatException("JSON: " + message + " at " + i);
        }
    }
}
