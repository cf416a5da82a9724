// Stand-in for the native media engine, which is outside this code: its description of an asset
// for the asset inspector. It describes asset DB objects from their records: name and rating,
// with Advanced also the tags, the comment and, for a file, its path and size. The name, rating,
// tags and comment carry the edit hint under which the inspector edits them.
using System.Security;
using System.Text;
using Braveren.TaltaNia;
using Braveren.TaltaNia.AssetDb;

namespace EngineStandIn
{
    public class ObjectToDisplayInfo : IObjectToDisplayInfo
    {
        public string Description
        {
            get { return "ObjectToDisplayInfo"; }
        }

        /// <summary>
        /// Null for anything but an asset DB object.
        /// </summary>
        public string GetDisplayInfoXml(object obj, DisplayInfoDetailLevel level)
        {
            IDbObject dbObject = obj as IDbObject;
            if (dbObject == null || dbObject.Record == null)
                return null;
            DbRecord record = dbObject.Record;
            StringBuilder xml = new StringBuilder("<Info>");
            Prop(xml, "Name", record.DisplayName, "EditBox", "Title");
            Prop(xml, "Rating", record.Rating.ToString(), "rating", "Rating");
            if (level == DisplayInfoDetailLevel.Advanced)
            {
                Prop(xml, "Tags", string.Join(";", record.Tags), "Tags", "Tags");
                Prop(xml, "Comment", record.Comment, "MultiLineEditBox", "Comment");
                DbFileRecord file = record as DbFileRecord;
                if (file != null)
                {
                    Prop(xml, "Path", file.FullPath, null, null);
                    Prop(xml, "Size", file.FileSize.ToString(), null, null);
                }
            }
            return xml.Append("</Info>").ToString();
        }

        private static void Prop(StringBuilder xml, string name, string value, string typeHint, string editHint)
        {
            xml.Append("<Prop Name=\"").Append(SecurityElement.Escape(name)).Append('"');
            if (typeHint != null)
                xml.Append(" TypeHint=\"").Append(typeHint).Append('"');
            if (editHint != null)
                xml.Append(" EditHint=\"").Append(editHint).Append('"');
            xml.Append('>').Append(SecurityElement.Escape(value ?? "")).Append("</Prop>");
        }
    }
}
