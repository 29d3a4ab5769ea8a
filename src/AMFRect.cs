/*
 * Four signed 32-bit edges, left, top, right and bottom, in sequential layout. The constructor
 * takes them in that same order, so new AMFRect(1, 2, 3, 4) sets left 1 and bottom 4.
 */
namespace AMF
{
    using System;
    using System.Runtime.InteropServices;

    [ComVisible(false), StructLayout(LayoutKind.Sequential)]
    public struct AMFRect
    {
        public Int32 left;
        public Int32 top;
        public Int32 right;
        public Int32 bottom;

        public AMFRect(Int32 left, Int32 top, Int32 right, Int32 bottom)
        {
            this.left = left;
            this.top = top;
            this.right = right;
            this.bottom = bottom;
        }
    }
}
