// Stand-in for the native media engine, which is outside this code: the asset database's XML
// query language, as the code writes it. A query is one element:
//   <SELECT FIELD="f" CONDITION="c">value</SELECT>   a test of one field of the record
//   <SELECT />                                       every record
//   <AND>...</AND>, <OR>...</OR>, <NOT>x</NOT>       the tests combined
//   <VSELECT SUBCLIPS>id</VSELECT>                   the scenes of the video record of the id
// Conditions: EQU (equal), PEQ (starts with), NPEQ (does not start with), CNT (contains), LSE (at
// most), GTE (at least), TST (every bit of the value set), TNT (no bit of the value set). A '*' that
// ends a PEQ, NPEQ or CNT value stands for the rest of the text. Text compares ignore case. A field
// that holds several values (Tag: the record's tags, and its system tags as "systag:class:tag")
// passes a test when one of them does.
// Numbers are decimal, except Status, FX.TypeFlags, Created and Modified (file time), which are
// hexadecimal. FX.Path is the effect group of an effect record. File.Path is the folder with '/', matched
// without and with a closing '/' (the watchers ask for the folder, the library's folder filter for
// "folder/" in it), File.Name the name without
// extension, File.Extension the extension with its dot. A field, condition or element it doesn't
// know is an error of the query (ArgumentException).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using Braveren.AppFramework;
using Braveren.TaltaNia.AssetDb;

namespace EngineStandIn
{
    internal static class QueryExpression
    {
        /// <summary>
        /// The test that the query makes of a record.
        /// </summary>
        public static Func<DbRecord, bool> Parse(string query)
        {
            Match scenes = Regex.Match(query, @"^\s*<VSELECT SUBCLIPS>\s*(\d+)\s*</VSELECT>\s*$");
            if (scenes.Success)
            {
                uint masterId = uint.Parse(scenes.Groups[1].Value);
                return r => r is DbSubRecord && (r.StatusFlags & DbRecordStatusFlags.Scene) != 0
                    && PublicInterface.Get<IAssetDbQuery>().GetSuperRecord((DbSubRecord)r) == masterId;
            }
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(query);
            return Element(doc.DocumentElement);
        }

        private static Func<DbRecord, bool> Element(XmlElement e)
        {
            List<Func<DbRecord, bool>> children = e.ChildNodes.OfType<XmlElement>().Select(Element).ToList();
            switch (e.Name)
            {
                case "AND":
                    return r => children.All(c => c(r));
                case "OR":
                    return r => children.Any(c => c(r));
                case "NOT":
                    return r => !children[0](r);
                case "SELECT":
                    return Select(e.GetAttribute("FIELD"), e.GetAttribute("CONDITION"), e.InnerText);
            }
            throw new ArgumentException("Unknown query element " + e.Name);
        }

        private static Func<DbRecord, bool> Select(string field, string condition, string value)
        {
            switch (field)
            {
                case "":
                    return r => true;
                case "DataType":
                    return Number(condition, long.Parse(value), r => r.AssetType);
                case "Rating":
                    return Number(condition, long.Parse(value), r => r.Rating);
                case "Status":
                    return Number(condition, Hex(value), r => (long)r.StatusFlags);
                case "FX.TypeFlags":
                    return Number(condition, Hex(value), r => r is DbFxRecord ? (long)((DbFxRecord)r).TypeFlags : (long?)null);
                case "Created":
                    return Number(condition, Hex(value), r => FileTime(r.CreationTime));
                case "Modified":
                    return Number(condition, Hex(value), r => FileTime(r.ModificationTime));
                case "Name":
                    return Text(condition, value, r => new[] { r.DisplayName });
                case "Tag":
                    return Text(condition, value, r => r.Tags.Concat(r.SystemTagClassIds.ToList().SelectMany(c => r.GetSystemTags(c).Select(t => "systag:" + c + ":" + t))));
                case "File.Path":
                    return Text(condition, value, r => FilePart(r, 0).SelectMany(f => new[] { f, f + "/" }));
                case "FX.Path":     // the effect group an effect record is shown in
                    return Text(condition, value, r => r is DbFxRecord ? new[] { r.DisplayGroupName } : new string[0]);
                case "File.Name":
                    return Text(condition, value, r => FilePart(r, 1));
                case "File.Extension":
                    return Text(condition, value, r => FilePart(r, 2));
                case "File.CRC":
                    Guid crc = new Guid(value);
                    if (condition != "EQU")
                        break;
                    return r => r is DbFileRecord && r.Crc == crc;
            }
            throw new ArgumentException("Unknown query field " + field + " or condition " + condition);
        }

        private static Func<DbRecord, bool> Number(string condition, long value, Func<DbRecord, long?> field)
        {
            Func<long, bool> test;
            switch (condition)
            {
                case "EQU": test = x => x == value; break;
                case "LSE": test = x => x <= value; break;
                case "GTE": test = x => x >= value; break;
                case "TST": test = x => (x & value) == value; break;
                case "TNT": test = x => (x & value) == 0; break;
                default: throw new ArgumentException("Unknown query condition " + condition);
            }
            return r => field(r).HasValue && test(field(r).Value);
        }

        private static Func<DbRecord, bool> Text(string condition, string value, Func<DbRecord, IEnumerable<string>> field)
        {
            Func<string, bool> test;
            string prefix = value.EndsWith("*") ? value.Substring(0, value.Length - 1) : value;
            switch (condition)
            {
                case "EQU": test = x => string.Equals(x, value, StringComparison.OrdinalIgnoreCase); break;
                case "PEQ": test = x => x.StartsWith(prefix, StringComparison.OrdinalIgnoreCase); break;
                case "NPEQ": test = x => !x.StartsWith(prefix, StringComparison.OrdinalIgnoreCase); break;
                case "CNT": test = x => x.IndexOf(prefix, StringComparison.OrdinalIgnoreCase) >= 0; break;
                default: throw new ArgumentException("Unknown query condition " + condition);
            }
            return r => field(r).Any(x => x != null && test(x));
        }

        private static long Hex(string value)
        {
            return long.Parse(value, NumberStyles.HexNumber);
        }

        /// <summary>
        /// A time before the first file time counts as 0.
        /// </summary>
        private static long FileTime(DateTime time)
        {
            return time.Year < 1602 ? 0 : time.ToFileTime();
        }

        /// <summary>
        /// Part 0 (folder), 1 (name) or 2 (extension) of a file record's path; none for other records.
        /// </summary>
        internal static string[] FilePart(DbRecord record, int part)
        {
            DbFileRecord file = record as DbFileRecord;
            if (file == null || file.FullPath == null)
                return new string[0];
            string path = file.FullPath.Replace('\\', '/');
            int slash = path.LastIndexOf('/');
            string fileName = path.Substring(slash + 1);
            int dot = fileName.LastIndexOf('.');
            if (dot < 0)
                dot = fileName.Length;
            string[] parts = { slash < 0 ? "" : path.Substring(0, slash), fileName.Substring(0, dot), fileName.Substring(dot) };
            return new[] { parts[part] };
        }
    }
}
