/*
 * Names the data formats used for drag and drop as static readonly strings, one per kind of
 * payload, which code on both ends of a transfer must share. The class has no instance members.
 */
using IO = System.IO;
using Net = System.Net;
using S = System.Security;
using D = System.Diagnostics;
using Ctx = System.ComponentModel;
using MW = System.Windows;
using MWC = System.Windows.Controls;
using MWD = System.Windows.Data;
using MWInt = System.Windows.Interop;
using MWM = System.Windows.Media;
using MWMAni = System.Windows.Media.Animation;
using MWS = System.Windows.Shapes;
using AA = Braveren.AppFramework;
using AM = Braveren.TaltaNia;
using Braveren.TaltaNia.AssetDb;
using AB = Braveren.TaltaNia.AssetDb;

namespace Braveren.NGStudio.Api
{
    public class DragDropFormats
    {
        public static readonly string TagList = "TagList";
        public static readonly string DbObject = "DbObject";
        public static readonly string DbObjectList = "DbObjectList";
        public static readonly string ObjectIdList = "ObjectIdList";
        public static readonly string IMGObjectList = "IMGObjectList";
        public static readonly string IMGLookDetail = "IMGLookDetail";
        public static readonly string DVDMarker = "DVDMarker";
        public static readonly string DVDButton = "DVDButton";
        /// <summary>
        /// Same string as DVDEditorAssetTypes.DVDMenu and TitleEditorAssetTypes.Menu.
        /// </summary>
        public static readonly string DVDMenu = "DVDMenu";
        public static readonly string InsertClipHint = "InsertClipHint";
        /// <summary>
        /// The value differs from the field name, so match on the field, not on the text
        /// "Storyline".
        /// </summary>
        public static readonly string Storyline = "StorylineDragData";
        /// <summary>
        /// The value is a full interface type name rather than a short key.
        /// </summary>
        public static readonly string Braveren_PinnacleServices_IClipboardObject = "Braveren.PinnacleServices.IClipboardObject";
    }
}
