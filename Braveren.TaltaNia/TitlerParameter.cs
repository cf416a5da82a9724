/*
 * An empty base type, with one subclass holding a named double range: minimum, maximum, step and
 * value.
 */
namespace Braveren.TaltaNia
{
    public class TitlerParameter
    {
    }

    public class TitlerDoulbeRangeParameter: TitlerParameter
    {
        public string   Name;
        public double   Min;
        public double   Max;
        public double   Step;
        public double   Value;
    }
}
