// Stand-in for the native media engine, which is outside this code: its time values (MTime), held
// as seconds in a double. Unassigned is NaN, the infinities are the double infinities.
using System;
using Braveren.TaltaNia;

namespace EngineStandIn
{
    [Serializable]
    public class MTimeImplementation : IMTimeImplementation
    {
        private double _seconds;

        public MTimeImplementation(double seconds)
        {
            _seconds = seconds;
        }

        private static double Of(IMTimeImplementation other)
        {
            return other.OperatorDouble();
        }

        public object Clone() { return new MTimeImplementation(_seconds); }
        public double OperatorDouble() { return _seconds; }

        /// <summary>
        /// Unassigned equals unassigned, as the time values do in a comparison of two unset times.
        /// </summary>
        public bool IsEqualTo(IMTimeImplementation other) { return _seconds.Equals(Of(other)); }
        public bool IsGreater(IMTimeImplementation other) { return _seconds > Of(other); }
        public bool IsGreaterEqual(IMTimeImplementation other) { return _seconds >= Of(other); }
        public bool IsSmaller(IMTimeImplementation other) { return _seconds < Of(other); }
        public bool IsSmallerEqual(IMTimeImplementation other) { return _seconds <= Of(other); }
        public void PositiveSign() { }
        public void Add(IMTimeImplementation other) { _seconds += Of(other); }
        public void NegativeSign() { _seconds = -_seconds; }
        public void Subtract(IMTimeImplementation other) { _seconds -= Of(other); }
        public void Multiply(IMTimeImplementation other) { _seconds *= Of(other); }
        public void Divide(IMTimeImplementation other) { _seconds /= Of(other); }
        public void Increment() { _seconds = Next(_seconds, 1); }
        public void Decrement() { _seconds = Next(_seconds, -1); }

        /// <summary>
        /// The nearest double above (direction 1) or below (-1): the smallest step of a time.
        /// </summary>
        private static double Next(double seconds, int direction)
        {
            if (seconds == 0)
                return direction * double.Epsilon;
            long bits = BitConverter.DoubleToInt64Bits(seconds);
            return BitConverter.Int64BitsToDouble(bits + ((seconds > 0) == (direction > 0) ? 1 : -1));
        }

        /// <summary>
        /// A time counts as true when it is set and not zero.
        /// </summary>
        public bool OperatorBool() { return IsAssigned() && _seconds != 0; }
        public int Compare(IMTimeImplementation other) { return _seconds.CompareTo(Of(other)); }
        public int Crc() { return _seconds.GetHashCode(); }

        // Frames of frameLength seconds: Trunc goes down to the start of its frame, Align to the
        // nearest frame start.
        public IMTimeImplementation Truncated(double frameLength) { return new MTimeImplementation(Math.Floor(_seconds / frameLength) * frameLength); }
        public IMTimeImplementation Trunc(double frameLength) { _seconds = Math.Floor(_seconds / frameLength) * frameLength; return this; }
        public long FrameAligned(double frameLength) { return (long)Math.Round(_seconds / frameLength); }
        public IMTimeImplementation Aligned(double frameLength) { return new MTimeImplementation(FrameAligned(frameLength) * frameLength); }
        public IMTimeImplementation Align(double frameLength) { _seconds = FrameAligned(frameLength) * frameLength; return this; }

        public bool IsInfinity() { return double.IsInfinity(_seconds); }
        public bool IsMInfinity() { return double.IsNegativeInfinity(_seconds); }
        public bool IsPInfinity() { return double.IsPositiveInfinity(_seconds); }
        public bool IsAssigned() { return !double.IsNaN(_seconds); }
    }

    public class MTimeFactory : IMTimeFactory
    {
        private static bool _registered;

        /// <summary>
        /// MTime takes one factory for the life of the process; the engine registers it when it
        /// starts for the first time.
        /// </summary>
        public static void Register()
        {
            lock (typeof(MTimeFactory))
            {
                if (!_registered)
                {
                    MTime.RegisterFactory(new MTimeFactory());
                    _registered = true;
                }
            }
        }

        public IMTimeImplementation Create() { return new MTimeImplementation(0); }
        public IMTimeImplementation Create(double time) { return new MTimeImplementation(time); }
        public IMTimeImplementation Create(IMTimeImplementation implementation) { return new MTimeImplementation(implementation.OperatorDouble()); }
        public IMTimeImplementation CreateZero() { return new MTimeImplementation(0); }
        public IMTimeImplementation CreateUnassigned() { return new MTimeImplementation(double.NaN); }
        public IMTimeImplementation CreatePInfinity() { return new MTimeImplementation(double.PositiveInfinity); }
        public IMTimeImplementation CreateMInfinity() { return new MTimeImplementation(double.NegativeInfinity); }
    }
}
