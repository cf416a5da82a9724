/*
 * MTime is a time value whose arithmetic, comparisons and conversions are all handed to an
 * IMTimeImplementation made by one factory shared by the whole process. Until RegisterFactory
 * installs a real factory, the null-object factory supplies implementations that read as 0.0,
 * compare false and ignore arithmetic. The struct holds only a reference to its implementation, so
 * copies share it; every path that changes a value first calls clone, so the change lands on a
 * private copy. MTimeConverter turns strings into MTime by parsing them as a double.
 */
using System;
using System.ComponentModel;
using System.Globalization;

using Braveren.AppFramework;

namespace Braveren.TaltaNia
{
    /// <summary>
    /// Type converter attached to MTime through the TypeConverter attribute; it accepts strings and
    /// hands every other source type to the base converter.
    /// </summary>
    public class MTimeConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            if (sourceType == typeof(string))
                return true;
            return base.CanConvertFrom(context, sourceType);
        }

        /// <summary>
        /// Parses the string as a double using NumberStyles.Any and the given culture's number
        /// format; for example "1,5" under de-DE gives MTime(1.5). Text that fails to parse, and
        /// any non-string value, goes to the base converter, which throws.
        /// </summary>
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is string)
            {
                String languageTag = culture.IetfLanguageTag;
                String svalue = value as String;

                // Logs each conversion request with its input text and culture tag.
                String debmsg = "DEBUG 29034332: MTimeConverter. ConvertFrom(). String=" + svalue + " Culture = " + languageTag +"\n";
                ResDebug.wPrintf(1000, 10, debmsg);

                double mtime;

                if (double.TryParse(value as string, NumberStyles.Any, culture.NumberFormat, out mtime))
                    return new MTime(mtime);
            }
            return base.ConvertFrom(context, culture, value);
        }
    }

    [Serializable]
    [TypeConverter(typeof(MTimeConverter))]
    public struct MTime
    {
        /// <summary>
        /// Installs the process-wide factory and rebuilds the four constants from it. A null
        /// factory throws ArgumentException, and a second registration throws
        /// InvalidOperationException; replacing the initial null-object factory is the one
        /// replacement allowed. MTime values that already hold an implementation keep it.
        /// </summary>
        public static void RegisterFactory(IMTimeFactory factory)
        {
            // Locking the type object makes the check and the assignment one step when two threads
            // register at once.
            lock (typeof(MTime))
            {
                if (factory == null)
                    throw new ArgumentException("IMTimeFactory is null.");
                if (_factory != null && !(_factory is MTimeNullObjectFactory))
                    throw new InvalidOperationException("An IMTimeFactory can only be registered once.");
                _factory = factory;
                _zero			= new MTime (_factory.CreateZero ());
                _unassigned		= new MTime (_factory.CreateUnassigned ());
                _pinfinity		= new MTime (_factory.CreatePInfinity ());
                _minfinity		= new MTime (_factory.CreateMInfinity ());
            }
        }

        /// <summary>
        /// Starts as the null-object factory, so MTime works, with inert values, before any
        /// registration.
        /// </summary>
        private static IMTimeFactory _factory = new MTimeNullObjectFactory();
        /// <summary>
        /// These hold default(MTime) until RegisterFactory runs. Until then each read of Zero or
        /// the other constants returns a copy with no implementation, and that copy gets one from
        /// the parameterless Create on first use.
        /// </summary>
        private static MTime _zero;
        private static MTime _unassigned;
        private static MTime _pinfinity;
        private static MTime _minfinity;
        /// <summary>
        /// Shared by every copy of this struct; it is null for default(MTime) until it is first
        /// accessed.
        /// </summary>
        private IMTimeImplementation _implementation;

        /// <summary>
        /// The lazy creation covers default(MTime) and the constants read before registration.
        /// Because it writes to this struct, it only fills the variable it runs on, not other
        /// copies.
        /// </summary>
        private void Initialize ()
        {
            if (_implementation == null)
                _implementation = _factory.Create ();
        }

        private IMTimeImplementation Implementation
        {
            get
            {
                Initialize();
                return _implementation;
            }
            set
            {
                _implementation = value;
            }
        }

        /// <summary>
        /// Swaps the shared implementation for its own clone, so the in-place change that follows
        /// doesn't alter other MTime copies that still point at the old object. Every operator and
        /// method that changes a value calls this first.
        /// </summary>
        private void clone ()
        {
            _implementation = (IMTimeImplementation)Implementation.Clone ();
        }

        /// <summary>
        /// Wraps an existing implementation without copying it; used for the constants and for the
        /// results of Aligned and Truncated.
        /// </summary>
        private MTime (IMTimeImplementation implementation)
        {
            _implementation = implementation;
        }

        /// <summary>
        /// Uses whichever factory is registered at the moment of construction.
        /// </summary>
        public MTime (double time)
        {
            _implementation = _factory.Create (time);
        }

        public static implicit operator MTime (double time)
        {
            return new MTime (time);
        }
	
        /// <summary>
        /// Converts through OperatorDouble; with the null-object implementation the result is
        /// always 0.0.
        /// </summary>
        public static implicit operator double (MTime time)
        {
            return time.Implementation.OperatorDouble ();
        }

        /// <summary>
        /// The hash is the implementation's Crc; Dictionary and HashSet lookups rely on it agreeing
        /// with IsEqualTo.
        /// </summary>
        public override int GetHashCode ()
        {
            return Implementation.Crc ();
        }

        public override bool Equals (object obj)
        {
            if (!(obj is MTime))
                return false;
            else
                return Equals ((MTime)obj);
        }

        /// <summary>
        /// The same reference means equal without asking the implementation; otherwise IsEqualTo
        /// decides. Example: before registration, two default(MTime) values each get a new null
        /// object from the lazy getter, so they compare unequal.
        /// </summary>
        public bool Equals (MTime other)
        {
            if (ReferenceEquals (Implementation, other.Implementation))
                return true;
            else
                return Implementation.IsEqualTo (other.Implementation);
        }

        public static bool operator == (MTime time1, MTime time2)
        {
            return time1.Equals (time2);
        }

        public static bool operator != (MTime time1, MTime time2)
        {
            return !time1.Equals (time2);
        }

        /// <summary>
        /// The double goes through the implicit conversion, so the current factory decides how it
        /// compares.
        /// </summary>
        public static bool operator == (MTime time1, double time2)
        {
            return time1.Equals ((MTime)time2);
        }

        public static bool operator != (MTime time1, double time2)
        {
            return !time1.Equals ((MTime)time2);
        }

        /// <summary>
        /// Ordering is fully delegated; with null-object implementations all four comparison
        /// operators return false.
        /// </summary>
        public static bool operator > (MTime time1, MTime time2)
        {
            return time1.Implementation.IsGreater (time2.Implementation);
        }

        public static bool operator < (MTime time1, MTime time2)
        {
            return time1.Implementation.IsSmaller (time2.Implementation);
        }

        public static bool operator >= (MTime time1, MTime time2)
        {
            return time1.Implementation.IsGreaterEqual (time2.Implementation);
        }

        public static bool operator <= (MTime time1, MTime time2)
        {
            return time1.Implementation.IsSmallerEqual (time2.Implementation);
        }

        /// <summary>
        /// Operands arrive as struct copies that still share the caller's implementation. clone
        /// gives the copy its own before the in-place change, so the caller's value stays the same.
        /// Every arithmetic operator below follows this pattern.
        /// </summary>
        public static MTime operator + (MTime time)
        {
            time.clone ();
            time.Implementation.PositiveSign ();
            return time;
        }

        /// <summary>
        /// Only the left operand is cloned and changed; Add just reads the right one.
        /// </summary>
        public static MTime operator + (MTime time1, MTime time2)
        {
            time1.clone ();
            time1.Implementation.Add (time2.Implementation);
            return time1;
        }

        public static MTime operator - (MTime time)
        {
            time.clone ();
            time.Implementation.NegativeSign ();
            return time;
        }

        public static MTime operator - (MTime time1, MTime time2)
        {
            time1.clone ();
            time1.Implementation.Subtract (time2.Implementation);
            return time1;
        }

        public static MTime operator * (MTime time1, MTime time2)
        {
            time1.clone ();
            time1.Implementation.Multiply (time2.Implementation);
            return time1;
        }

        public static MTime operator / (MTime time1, MTime time2)
        {
            time1.clone ();
            time1.Implementation.Divide (time2.Implementation);
            return time1;
        }

        /// <summary>
        /// Lets an MTime be used as a condition; the meaning is the implementation's OperatorBool,
        /// which is false for the null object.
        /// </summary>
        public static implicit operator bool (MTime time)
        {
            return time.Implementation.OperatorBool ();
        }

        public int Compare (MTime other)
        {
            return Implementation.Compare (other.Implementation);
        }

        public int Crc ()
        {
            return Implementation.Crc ();
        }

        public bool IsAssigned
        {
            get { return Implementation.IsAssigned (); }
        }

        public double Seconds
        {
            // Same value as the implicit double conversion.
            get { return (double)this; }
        }

        public bool IsUnassigned
        {
            // True for the null-object implementation, whose IsAssigned always returns false.
            get { return !IsAssigned; }
        }

        public bool IsMInfinity
        {
            get { return Implementation.IsMInfinity (); }
        }

        public bool IsPInfinity
        {
            get { return Implementation.IsPInfinity (); }
        }

        public bool IsInfinity
        {
            get { return Implementation.IsInfinity (); }
        }

        /// <summary>
        /// Acts on this variable. clone detaches it from shared copies, then Align changes the
        /// detached implementation in place and its return value is ignored. Other copies of the
        /// old value keep their time.
        /// </summary>
        public MTime Align (double frameLength)
        {
            clone ();
            Implementation.Align (frameLength);
            return this;
        }

        /// <summary>
        /// Leaves this value's time unchanged, though it still swaps in a private clone, and wraps
        /// the implementation returned by Aligned as a new MTime.
        /// </summary>
        public MTime Aligned (double frameLength)
        {
            clone ();
            return new MTime (Implementation.Aligned (frameLength));
        }

        /// <summary>
        /// Returns the implementation's long result for the given frame length; the time held here
        /// stays the same.
        /// </summary>
        public long FrameAligned (double frameLength)
        {
            clone ();
            return Implementation.FrameAligned (frameLength);
        }

        /// <summary>
        /// Same in-place pattern as Align: this variable is changed.
        /// </summary>
        public MTime Trunc (double frameLength)
        {
            clone ();
            Implementation.Trunc (frameLength);
            return this;
        }

        /// <summary>
        /// Same pattern as Aligned: the result is a new MTime.
        /// </summary>
        public MTime Truncated (double frameLength)
        {
            clone ();
            return new MTime (Implementation.Truncated (frameLength));
        }

        /// <summary>
        /// C# uses this one operator for both prefix and postfix ++; the clone keeps the old value
        /// that the postfix form returns unchanged.
        /// </summary>
        public static MTime operator ++ (MTime time)
        {
            time.clone ();
            time.Implementation.Increment ();
            return time;
        }

        /// <summary>
        /// Copies this into a local, so the increment never touches this instance.
        /// </summary>
        public MTime VariedUp ()
        {
            MTime time = this;
            return ++time;
        }

        public static MTime operator -- (MTime time)
        {
            time.clone ();
            time.Implementation.Decrement ();
            return time;
        }

        public MTime VariedDown ()
        {
            MTime time = this;
            return --time;
        }

        /// <summary>
        /// Returned by value, but the copy shares the constant's implementation; anything that
        /// changes the copy clones first, so the constant itself stays the same.
        /// </summary>
        public static MTime Zero
        {
            get { return _zero; }
        }

        public static MTime Unassigned
        {
            get { return _unassigned; }
        }

        public static MTime PInfinity
        {
            get { return _pinfinity; }
        }

        public static MTime MInfinity
        {
            get { return _minfinity; }
        }

        /// <summary>
        /// Formats the double value with the current culture.
        /// </summary>
        public override string ToString ()
        {
            return ((double)this).ToString ();
        }
    }

    /// <summary>
    /// Inert implementation used until a real factory is registered: conversions give 0, all
    /// comparisons and tests give false, and arithmetic does nothing.
    /// </summary>
    internal class MTimeNullObjectImplementation : IMTimeImplementation, ICloneable
    {
        /// <summary>
        /// Returning itself is enough because the object holds no state that shared changes could
        /// alter.
        /// </summary>
        public object Clone ()
        {
            return this;
        }

        public double OperatorDouble ()
        {
            return 0.0;
        }

        public bool IsEqualTo (IMTimeImplementation other)
        {
            return false;
        }

        public bool IsGreater (IMTimeImplementation other)
        {
            return false;
        }

        public bool IsGreaterEqual (IMTimeImplementation other)
        {
            return false;
        }

        public bool IsSmaller (IMTimeImplementation other)
        {
            return false;
        }

        public bool IsSmallerEqual (IMTimeImplementation other)
        {
            return false;
        }

        public void PositiveSign ()
        {
        }

        public void Add (IMTimeImplementation other)
        {
        }

        public void NegativeSign ()
        {
        }

        public void Subtract (IMTimeImplementation other)
        {
        }

        public void Multiply (IMTimeImplementation other)
        {
        }

        public void Divide (IMTimeImplementation other)
        {
        }

        public void Increment ()
        {
        }

        public void Decrement ()
        {
        }

        public bool OperatorBool ()
        {
            return false;
        }

        public int Compare (IMTimeImplementation other)
        {
            return 0;
        }

        public int Crc ()
        {
            return 0;
        }

        public IMTimeImplementation Truncated (double frameLength)
        {
            return this;
        }

        public IMTimeImplementation Trunc (double frameLength)
        {
            return this;
        }

        public long FrameAligned (double frameLength)
        {
            return 0;
        }

        public IMTimeImplementation Aligned (double frameLength)
        {
            return this;
        }

        public IMTimeImplementation Align (double frameLength)
        {
            return this;
        }

        public bool IsInfinity ()
        {
            return false;
        }

        public bool IsMInfinity ()
        {
            return false;
        }

        public bool IsPInfinity ()
        {
            return false;
        }

        /// <summary>
        /// Makes IsUnassigned true for every MTime built before registration.
        /// </summary>
        public bool IsAssigned ()
        {
            return false;
        }
    }

    /// <summary>
    /// Default factory: every Create variant ignores its argument and returns a new inert
    /// implementation, so MTime(5.0) still reads as 0.0.
    /// </summary>
    internal class MTimeNullObjectFactory : IMTimeFactory
    {
        public IMTimeImplementation Create ()
        {
            return new MTimeNullObjectImplementation ();
        }

        public IMTimeImplementation Create (double time)
        {
            return Create ();
        }

        public IMTimeImplementation Create (IMTimeImplementation implementation)
        {
            return Create ();
        }

        public IMTimeImplementation CreateZero ()
        {
            return Create ();
        }

        public IMTimeImplementation CreateUnassigned ()
        {
            return Create ();
        }

        public IMTimeImplementation CreatePInfinity ()
        {
            return Create ();
        }

        public IMTimeImplementation CreateMInfinity ()
        {
            return Create ();
        }
    }
}
