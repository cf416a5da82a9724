/*
 * Time arithmetic, comparison and alignment behind MTime. MTime calls Clone before every change,
 * since these methods mutate the instance in place. It ignores what Align and Trunc return and
 * wraps what Aligned and Truncated return as new values, so the first pair changes this instance
 * and the second pair returns a result.
 */
using System;

namespace Braveren.TaltaNia
{
    public interface IMTimeImplementation : ICloneable
    {
        double OperatorDouble ();
        bool IsEqualTo (IMTimeImplementation other);
        bool IsGreater (IMTimeImplementation other);
        bool IsGreaterEqual (IMTimeImplementation other);
        bool IsSmaller (IMTimeImplementation other);
        bool IsSmallerEqual (IMTimeImplementation other);
        void PositiveSign ();
        void Add (IMTimeImplementation other);
        void NegativeSign ();
        void Subtract (IMTimeImplementation other);
        void Multiply (IMTimeImplementation other);
        void Divide (IMTimeImplementation other);
        void Increment ();
        void Decrement ();
        bool OperatorBool ();
        int Compare (IMTimeImplementation other);
        int Crc ();
        IMTimeImplementation Truncated (double frameLength);
        IMTimeImplementation Trunc (double frameLength);
        long FrameAligned (double frameLength);
        IMTimeImplementation Aligned (double frameLength);
        IMTimeImplementation Align (double frameLength);
        bool IsInfinity ();
        bool IsMInfinity ();
        bool IsPInfinity ();
        bool IsAssigned ();
    }
}
