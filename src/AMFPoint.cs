/*
 * Two signed 32-bit coordinates, x then y, in sequential layout; a property test stores -5, 7 and
 * reads the same pair back.
 */
namespace AMF
{
    using System;
    using System.Runtime.InteropServices;

    [ComVisible(false), StructLayout(LayoutKind.Sequential)]
    public struct AMFPoint
    {
        public Int32 x;
        public Int32 y;

        public AMFPoint(Int32 x, Int32 y)
        {
            this.x = x;
            this.y = y;
        }
    }
}
