/*
 * Represents a video standard as a small class over an int, with shared instances for the four
 * known StandardEnum values. Conversions from int return those shared instances, Parse and ReadXml
 * map names back to them, and WriteXml writes the name. Default looks up a preferred standard
 * first from a registry value, then from the user's geographic region, and finally falls back to
 * NTSC.
 */
using System;
using System.Globalization;
using Microsoft.Win32;
using System.Security;
using System.IO;
using System.Xml;

namespace Braveren.NGStudio.ElromexTools
{
    public class VideoStandard
    {
        private int _value;

        private VideoStandard( int value )
        {
            this._value = value;
        }

        /// <summary>
        /// Returns null for any value other than the four known ones.
        /// </summary>
        public override string ToString()
        {
            switch ( _value )
            {
                case (int)StandardEnum.NtscStd:
                    return "NTSC";
                case (int)StandardEnum.PalStd:
                    return "PAL";
                case (int)StandardEnum.SecamStd:
                    return "SECAM";
                case (int)StandardEnum.AutoStd:
                    return "Auto";
                default:
                    return null;
            }
        }

        public static explicit operator int( VideoStandard standard )
        {
            return standard._value;
        }

        /// <summary>
        /// The four known values return the shared static instances; any other int is wrapped in a
        /// new instance whose ToString is null.
        /// </summary>
        public static implicit operator VideoStandard( int value )
        {
            switch ( value )
            {
                case (int)StandardEnum.NtscStd:
                    return NTSC;
                case (int)StandardEnum.PalStd:
                    return PAL;
                case (int)StandardEnum.SecamStd:
                    return SECAM;
                case (int)StandardEnum.AutoStd:
                    return Auto;
                default:
                    return new VideoStandard( value );
            }
        }

        /// <summary>
        /// Matching is exact and case-sensitive against "NTSC", "PAL", "SECAM" and "Auto"; anything
        /// else, including null, returns null.
        /// </summary>
        public static VideoStandard Parse( string input )
        {
            if ( input == VideoStandard.NTSC.ToString() )
                return VideoStandard.NTSC;
            else if ( input == VideoStandard.PAL.ToString() )
                return VideoStandard.PAL;
            else if ( input == VideoStandard.SECAM.ToString() )
                return VideoStandard.SECAM;
            else if ( input == VideoStandard.Auto.ToString() )
                return VideoStandard.Auto;
            return null;
        }

        /// <summary>
        /// GetDefaultStandardFromPacinoRegisterKey throws InvalidOperationException when no value
        /// is stored, which sends control to the region lookup. Only the listed exception types are
        /// caught at each step.
        /// </summary>
        public static VideoStandard Default
        {
            get
            {
                try
                {
                    return GetDefaultStandardFromPacinoRegisterKey();
                }
                catch ( InvalidOperationException )
                {
                }
                catch ( SecurityException )
                {
                }
                catch ( IOException )
                {
                }

                try
                {
                    return GetDefaultStandardFromGeoID();
                }
                catch ( SecurityException )
                {
                }
                catch ( IOException )
                {
                }
                return VideoStandard.NTSC;
            }
        }

        /// <summary>
        /// Expects a single element with text content; unknown text comes back as null through
        /// Parse.
        /// </summary>
        public static VideoStandard ReadXml( XmlReader reader )
        {
            reader.ReadStartElement();
            string name = reader.ReadString();
            reader.ReadEndElement();

            return VideoStandard.Parse( name );
        }

        public void WriteXml( XmlWriter writer )
        {
            writer.WriteStartElement( "VideoStandard" );
            writer.WriteString( this.ToString() );
            writer.WriteEndElement();
        }

        public static readonly VideoStandard NTSC       = new VideoStandard( (int)StandardEnum.NtscStd );
        public static readonly VideoStandard PAL        = new VideoStandard( (int)StandardEnum.PalStd );
        public static readonly VideoStandard SECAM      = new VideoStandard( (int)StandardEnum.SecamStd );
        public static readonly VideoStandard Auto       = new VideoStandard( (int)StandardEnum.AutoStd );

        /// <summary>
        /// Equality and hashing use only _value, so a wrapped unknown value equals another instance
        /// with the same int.
        /// </summary>
        public override int GetHashCode()
        {
            return _value.GetHashCode();
        }

        public override bool Equals( object obj )
        {
            if ( obj is VideoStandard )
            {
                VideoStandard that = obj as VideoStandard;
                return that._value == this._value;
            }
            return false;
        }

        /// <summary>
        /// Starts from the current region's GeoId, but a Nation value under the user's Geo key
        /// replaces it. int.Parse throws FormatException for a non-numeric value, and Default does
        /// not catch that.
        /// </summary>
        private static VideoStandard GetDefaultStandardFromGeoID()
        {
            int geoId = System.Globalization.RegionInfo.CurrentRegion.GeoId;
            object value = Registry.GetValue( @"HKEY_CURRENT_USER\Control Panel\International\Geo", "Nation", null );
            if ( value != null )
                geoId = int.Parse( value.ToString() );

            // The GeoIds listed here map to NTSC, and every other id maps to PAL.
            switch ( geoId )
            {
                case 2:
                case 10:
                case 11:
                case 18:
                case 20:
                case 22:
                case 24:
                case 26:
                case 37:
                case 39:
                case 40:
                case 46:
                case 51:
                case 54:
                case 56:
                case 63:
                case 65:
                case 66:
                case 72:
                case 78:
                case 93:
                case 99:
                case 103:
                case 106:
                case 122:
                case 124:
                case 134:
                case 166:
                case 182:
                case 185:
                case 187:
                case 192:
                case 201:
                case 202:
                case 225:
                case 227:
                case 244:
                case 249:
                case 300:
                case 302:
                case 307:
                case 310:
                case 321:
                case 322:
                case 323:
                case 330:
                case 332:
                case 333:
                case 340:
                case 21242:
                    return VideoStandard.NTSC;
                default:
                    return VideoStandard.PAL;
            }
        }

        private static VideoStandard GetDefaultStandardFromPacinoRegisterKey()
        {
            int? value = null;
            // Reads the 'Video standard' value for the current user first, then for the default
            // user profile under HKEY_USERS\.DEFAULT.
            object obj = Registry.GetValue( @"HKEY_CURRENT_USER\Software\Pinnacle Systems\CyriRel3", "Video standard", null );
            if ( obj == null )
                obj = Registry.GetValue( @"HKEY_USERS\.DEFAULT\Software\Pinnacle Systems\CyriRel3", "Video standard", null );
            if ( obj != null )
            {
                // The unboxing cast requires the stored value to be a 32-bit integer (DWORD). The
                // result then goes through the implicit int conversion.
                value = (int)obj;
                return (VideoStandard)value.Value;
            }
            throw new InvalidOperationException();
        }
    }
}
