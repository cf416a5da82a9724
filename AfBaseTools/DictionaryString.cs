/*
 * Stores named string values in one dictionary and turns them into one text and back. The
 * constructor's level picks one separator triple. ToString escapes keys and values and joins them,
 * and the parsing constructor undoes that with Split. The Add methods write values as
 * invariant-culture text, and the Get methods convert them back through Convert, giving the
 * caller's default when that fails. List items are escaped once when added and again by ToString,
 * so a stored list value carries one extra escape layer until GetList splits it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Braveren.AppFramework
{
    /// <summary>
    /// Named values kept in one string, for settings: "key=value;key=value", list items joined
    /// by ','. The level picks other separators, so that the string of a nested DictionaryString
    /// can be stored as a value of an outer one; separators inside keys and values are escaped
    /// with '\'. A Get of a missing or unreadable key gives the default.
    /// </summary>
    public class DictionaryString
    {
        /// <summary>
        /// The three arrays are read at the same index: level 0 uses ';', '=' and ','; level 1 uses
        /// '|', ':' and '+'; level 2 uses '&amp;', '~' and '^'.
        /// </summary>
        private static readonly char[] PairSeparators = { ';', '|', '&' };
        private static readonly char[] KeySeparators = { '=', ':', '~' };
        private static readonly char[] ListSeparators = { ',', '+', '^' };
        private const char EscapeChar = '\\';

        /// <summary>
        /// Keys and plain values are held unescaped; only list values hold escape characters, which
        /// AddList puts there.
        /// </summary>
        private readonly Dictionary<string, string> _values = new Dictionary<string, string>();
        private readonly char _pairSep;
        private readonly char _keySep;
        private readonly char _listSep;

        public DictionaryString()
            : this(0)
        {
        }

        public DictionaryString(int level)
        {
            // Negative levels count as 0, and the level wraps after three: level 4 gives index 1
            // ('|', ':', '+'), and level 3 has the same separators as level 0.
            int i = Math.Max(0, level) % PairSeparators.Length;
            _pairSep = PairSeparators[i];
            _keySep = KeySeparators[i];
            _listSep = ListSeparators[i];
        }

        public DictionaryString(string s)
            : this(s, 0)
        {
        }

        public DictionaryString(string s, int level)
            : this(level)
        {
            if (String.IsNullOrEmpty(s))
                return;

            // Pairs are split without unescaping, so an escaped key separator inside a pair is
            // still marked as escaped when the key split runs.
            foreach (string pair in Split(s, _pairSep, int.MaxValue, false))
            {
                // The split gives at most two parts, so "a=b=c" gives key "a" and value "b=c".
                // Unescaping here removes exactly the layer that ToString added.
                List<string> kv = Split(pair, _keySep, 2, true);
                // A part with no key separator, such as the empty part between ";;", is dropped. A
                // repeated key keeps its last value.
                if (kv.Count == 2)
                    _values[kv[0]] = kv[1];
            }
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            // Pairs come out in the dictionary's enumeration order, not sorted.
            foreach (KeyValuePair<string, string> kv in _values)
            {
                if (sb.Length > 0)
                    sb.Append(_pairSep);
                sb.Append(Escape(kv.Key)).Append(_keySep).Append(Escape(kv.Value));
            }
            return sb.ToString();
        }

        /// <summary>
        /// A null value is stored as the empty string, so GetString then returns "" rather than the
        /// default.
        /// </summary>
        public void AddString(string key, string value) { _values[key] = value ?? String.Empty; }
        public void AddInt(string key, int value) { AddValue(key, value); }
        public void AddUInt(string key, uint value) { AddValue(key, value); }
        public void AddInt64(string key, long value) { AddValue(key, value); }
        /// <summary>
        /// "R" formats a double so that it parses back to the same value, and invariant culture
        /// writes '.' as the decimal mark whatever the user's culture is.
        /// </summary>
        public void AddDouble(string key, double value) { _values[key] = value.ToString("R", CultureInfo.InvariantCulture); }
        /// <summary>
        /// GetBool checks "1" and "0" first, and also accepts "True" or "false" as Boolean.TryParse
        /// does.
        /// </summary>
        public void AddBool(string key, bool value) { _values[key] = value ? "1" : "0"; }

        public void AddStringList(string key, IEnumerable<string> list) { AddList(key, list); }

        public void AddList<T>(string key, IEnumerable<T> list)
        {
            StringBuilder sb = new StringBuilder();
            bool first = true;
            foreach (T item in list)
            {
                if (!first)
                    sb.Append(_listSep);
                first = false;
                // Each item is escaped here and the joined text is escaped again by ToString.
                // Items "a,b" and "c" are stored as "a\,b,c" and written as "a\\\,b\,c"; parsing
                // removes the outer layer and GetList removes the inner one.
                sb.Append(Escape(Convert.ToString(item, CultureInfo.InvariantCulture) ?? String.Empty));
            }
            // An empty list and a list of one empty item are both stored as "".
            _values[key] = sb.ToString();
        }

        public string GetString(string key, string defaultValue)
        {
            string s;
            // For a list key this returns the stored text, which is still escaped.
            return _values.TryGetValue(key, out s) ? s : defaultValue;
        }

        public int GetInt(string key, int defaultValue) { return GetValue(key, defaultValue); }
        public uint GetUInt(string key, uint defaultValue) { return GetValue(key, defaultValue); }
        public long GetInt64(string key, long defaultValue) { return GetValue(key, defaultValue); }
        public double GetDouble(string key, double defaultValue) { return GetValue(key, defaultValue); }

        public bool GetBool(string key, bool defaultValue)
        {
            string s;
            if (!_values.TryGetValue(key, out s))
                return defaultValue;
            if (s == "1")
                return true;
            if (s == "0")
                return false;
            bool b;
            return Boolean.TryParse(s, out b) ? b : defaultValue;
        }

        public IList<string> GetStringList(string key, IList<string> defaultValue) { return GetList(key, defaultValue); }
        public IList<int> GetIntList(string key, IList<int> defaultValue) { return GetList(key, defaultValue); }
        public IList<uint> GetUIntList(string key, IList<uint> defaultValue) { return GetList(key, defaultValue); }
        public IList<double> GetDoubleList(string key, IList<double> defaultValue) { return GetList(key, defaultValue); }

        private void AddValue(string key, IFormattable value)
        {
            _values[key] = value.ToString(null, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Conversion uses Convert.ChangeType with invariant culture. Text that does not parse
        /// ("1.5" for an int) or does not fit ("3000000000" for an int) gives the default, while
        /// any other exception passes to the caller.
        /// </summary>
        private T GetValue<T>(string key, T defaultValue)
        {
            string s;
            if (!_values.TryGetValue(key, out s))
                return defaultValue;
            try
            {
                return (T)Convert.ChangeType(s, typeof(T), CultureInfo.InvariantCulture);
            }
            catch (FormatException) { return defaultValue; }
            catch (OverflowException) { return defaultValue; }
        }

        /// <summary>
        /// The whole list falls back to the default when one of its items can't be read.
        /// </summary>
        private IList<T> GetList<T>(string key, IList<T> defaultValue)
        {
            string s;
            if (!_values.TryGetValue(key, out s))
                return defaultValue;

            List<T> list = new List<T>();
            // Without this check Split would give one empty item, which fails to convert for
            // numbers; with it, "" reads as an empty list for every type.
            if (s.Length == 0)
                return list;
            try
            {
                foreach (string item in Split(s, _listSep, int.MaxValue, true))
                    list.Add((T)Convert.ChangeType(item, typeof(T), CultureInfo.InvariantCulture));
            }
            catch (FormatException) { return defaultValue; }
            catch (OverflowException) { return defaultValue; }
            return list;
        }

        /// <summary>
        /// Only this instance's separators and the escape character are escaped. Separators of
        /// other levels pass through, which lets a nested string keep its own separators.
        /// </summary>
        private string Escape(string s)
        {
            StringBuilder sb = new StringBuilder(s.Length);
            foreach (char c in s)
            {
                if (c == EscapeChar || c == _pairSep || c == _keySep || c == _listSep)
                    sb.Append(EscapeChar);
                sb.Append(c);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Splits at the separators that aren't escaped (into at most maxParts parts); unescapes
        /// the parts when asked.
        /// </summary>
        private static List<string> Split(string s, char separator, int maxParts, bool unescape)
        {
            List<string> parts = new List<string>();
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                // An escape character in the last position has nothing to escape, so it falls
                // through and is kept as a literal.
                if (c == EscapeChar && i + 1 < s.Length)
                {
                    if (!unescape)
                        sb.Append(c);
                    sb.Append(s[++i]);
                }
                else if (c == separator && parts.Count < maxParts - 1)
                {
                    // Splitting stops once maxParts - 1 parts are taken; the rest of the text,
                    // separators included, goes into the last part.
                    parts.Add(sb.ToString());
                    sb.Length = 0;
                }
                else
                {
                    sb.Append(c);
                }
            }
            // The text after the last separator is always added, so the result has at least one
            // part, and a trailing separator yields an empty last part.
            parts.Add(sb.ToString());
            return parts;
        }
    }
}
