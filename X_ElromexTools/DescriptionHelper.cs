/*
 * Turns a byte count into a short localized size string. The two-argument and marketing entry
 * points only pick the unit base (1024 or 1000) and pass it to the general overload. That overload
 * picks the largest unit that is not above the value, divides by it and formats the result.
 */
using System;
using System.Text;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.ElromexTools
{
  public static class DescriptionHelper
  {
    /// <summary>
    /// Marketing sizes use decimal units and always show at most one decimal place.
    /// </summary>
    public static String GetMarketingSizeDescription(ulong bytes)
    {
      ulong kbyte = 1000;
      ulong mbyte = kbyte * kbyte;
      ulong gbyte = kbyte * kbyte * kbyte;
      ulong tbyte = gbyte * kbyte;
      return GetSizeDescription(bytes, kbyte, mbyte, gbyte, tbyte, true);
    }

    public static String GetSizeDescription(ulong bytes, bool truncate)
    {
      ulong kbyte = 1024;
      ulong mbyte = kbyte * kbyte;
      ulong gbyte = kbyte * kbyte * kbyte;
      ulong tbyte = gbyte * kbyte;
      return GetSizeDescription(bytes, kbyte, mbyte, gbyte, tbyte, truncate);
    }

    /// <summary>
    /// Example with base 1024: 1536 bytes is at least 1024 and below 1048576, so number is 1.5 with
    /// the KByte label. Values at or past tbyte stay in terabytes, so 2048 TB shows as 2048.
    /// </summary>
    public static String GetSizeDescription(ulong bytes, ulong kbyte, ulong mbyte, ulong gbyte, ulong tbyte, bool truncate)
    {
      // Working in double keeps the fractional part of each division.
      double d = bytes;
      double number;
      string typestr;
      if (d < kbyte)
      {
        typestr = StringTranslator.GetString("ElromexTools.SizeDescription.Byte");
        number = d;
      }
      else if (d < mbyte)
      {
        typestr = StringTranslator.GetString("ElromexTools.SizeDescription.KByte");
        number = d / kbyte;
      }
      else if (d < gbyte)
      {
        typestr = StringTranslator.GetString("ElromexTools.SizeDescription.MByte");
        number = d / mbyte;
      }
      else if (d < tbyte)
      {
        typestr = StringTranslator.GetString("ElromexTools.SizeDescription.GByte");
        number = d / gbyte;
      }
      else
      {
        typestr = StringTranslator.GetString("ElromexTools.SizeDescription.TByte");
        number = d / tbyte;
      }
      // The '#' placeholders drop trailing zeros. Truncate allows one decimal place, otherwise
      // two.
      return String.Format(truncate ? "{0:0.#} {1}" : "{0:0.##} {1}", number, typestr);
    }
  }
}
