/*
 * A signed 32-bit width and height in sequential layout. The constructor takes them in that order,
 * as in new AMFSize(1920, 1080).
 */
namespace AMF
{
    using System;
    using System.Runtime.InteropServices;

    [ComVisible(false), StructLayout(LayoutKind.Sequential)]
    public struct AMFSize
    {
        public Int32 width;
        public Int32 height;

        public AMFSize(Int32 width, Int32 height)
        {
            this.width = width;
            this.height = height;
        }
    }
}
