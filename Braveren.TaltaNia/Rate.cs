/*
 * Rate holds a rate as an unsigned fraction, counter over denominator. A zero denominator marks
 * two special cases: 0/0 is unassigned and n/0 is infinite, and Frequency maps both to 0. Equality
 * compares the raw fields, so the same ratio written as a different fraction is not equal.
 */
using System;

namespace Braveren.TaltaNia
{
    [Serializable]
	public struct Rate
	{
        private UInt32 _counter;
        private UInt32 _denominator;

        /// <summary>
        /// Any nonzero counter over zero counts as infinite, not just 1/0. Setting false does
        /// nothing; setting true overwrites both fields with 1/0.
        /// </summary>
        public bool Infinite
        {
            get
            {
                return ((_denominator == 0) && (_counter != 0));
            }
            set
            {
                if (!value)
                    return;
                _denominator = 0;
                _counter = 1;
            }
        }

        /// <summary>
        /// Setting false leaves the fields as they are; setting true resets them to 0/0, which is
        /// also the value of a default struct.
        /// </summary>
        public bool Unassigned
        {
            get
            {
                return ((_denominator == 0) && (_counter == 0));
            }
            set
            {
                if (!value)
                    return;
                _denominator = 0;
                _counter = 0;
            }
        }

    	public UInt32 Counter
    	{
    		get { return _counter; }
    		set { _counter = value; }
    	}

    	public UInt32 Denominator
    	{
    		get { return _denominator; }
    		set { _denominator = value; }
    	}

        /// <summary>
        /// No checks are made; a zero denominator yields an unassigned or infinite rate.
        /// </summary>
        public Rate(UInt32 counter, UInt32 denominator)
		{
			_counter = counter;
			_denominator = denominator;
		}

        /// <summary>
        /// Returns 0 for both the unassigned and the infinite rate. Example: NTSC gives 30000/1001 ≈
        /// 29.97 and PAL gives 25.
        /// </summary>
        public double Frequency
        {
            get
            {
                // hack to deal with unassigned/zero frame/track/sequence rates
                if (_denominator == 0)
                    return 0;
                return (double)(_counter) / (double)(_denominator);
            }
        }

        public static Rate NTSC
        {
            get
            {
                return new Rate(30000, 1001);
            }
        }

        public static Rate PAL
        {
            get
            {
                return new Rate(25, 1);
            }
        }

        public static Rate SECONDS
        {
            get
            {
                return new Rate(1, 1);
            }
        }

        /// <summary>
        /// Gives a Frequency of 1000.
        /// </summary>
        public static Rate MILLISECONDS
        {
            get
            {
                return new Rate(1000, 1);
            }
        }

        public static bool operator ==(Rate r1, Rate r2)
        {
            return r1.Equals(r2);
        }

        public static bool operator !=(Rate r1, Rate r2)
        {
            return !r1.Equals(r2);
        }

        /// <summary>
        /// Compares field by field: new Rate(50, 2) has the same Frequency as PAL but is not equal
        /// to it.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is Rate))
                return false;
            Rate r = (Rate)obj;
            if ((r._counter == _counter) && (r._denominator == _denominator))
                return true;
            return false;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
