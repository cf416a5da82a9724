namespace Braveren.TaltaNia
{
    // [IMPORTANT] API used by External/inside developer:
    // Please do not remove this class/method.
    /// <summary>
    /// Interlace
    /// </summary>
    public enum InterlacedType
    {
        /// <summary>
        /// The values are not consecutive (0, 1, 16), so do not treat them as an index or a range.
        /// </summary>
        Progressive = 0,
        OddLinesOnOddFields = 1,
        OddLinesOnEvenFields = 16,
        Field1Dominant = OddLinesOnOddFields    // the name the video format presets (ElromexTools) use
    }

    public class Interlace
    {

        /// <summary>
        /// Unknown values return the Default's name rather than throwing.
        /// </summary>
        public static string GetInterlacedTypeString(InterlacedType interlacedType)
        {
            switch (interlacedType)
            {
                case InterlacedType.Progressive:
                    return "Progressive";

                case InterlacedType.OddLinesOnOddFields:
                    return "OddLinesOnOddFields";

                case InterlacedType.OddLinesOnEvenFields:
                    return "OddLinesOnEvenFields";
            }

            //Unknown interlaceType
            return "OddLinesOnEvenFields";
        }

        public static InterlacedType Default
        {
            get { return InterlacedType.OddLinesOnEvenFields; }
        }

        public static string Name
        {
            get { return "InterlacedType"; }
        }

        public static string Capture
        {
            get { return "InterlacedType"; }
        }
    }
}
