/*
 * An unsigned 32-bit numerator and denominator in sequential layout; the constructor takes them in
 * field order, num before den.
 */
namespace AMF
{
    using System;
    using System.Runtime.InteropServices;

    [ComVisible(false), StructLayout(LayoutKind.Sequential)]
    public struct AMFRate
    {
        public UInt32 num;
        public UInt32 den;

        public AMFRate(UInt32 num, UInt32 den)
        {
            this.num = num;
            this.den = den;
        }
    }
}
