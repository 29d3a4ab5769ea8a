/*
 * Four bytes, r, g, b and a, kept in this order by sequential layout.
 */
namespace AMF
{
    using System.Runtime.InteropServices;

    [ComVisible(false), StructLayout(LayoutKind.Sequential)]
    public struct AMFColor
    {
        public byte r;
        public byte g;
        public byte b;
        public byte a;
    }
}
