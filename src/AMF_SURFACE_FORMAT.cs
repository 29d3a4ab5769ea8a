namespace AMF
{
    public enum AMF_SURFACE_FORMAT : int
    {
        /// <summary>
        /// Members after UNKNOWN are numbered implicitly. Inserting one in the middle shifts every
        /// later value, so add new formats only at the end.
        /// </summary>
        UNKNOWN = 0,
        NV12, // 420bi 
        YV12, // 420pl
        BGRA, // 8 bit per channel Packed (4 channel)
        ARGB, // 8 bit per channel Packed (4 channel)
        RGBA, // 8 bit per channel Packed (4 channel)
        GRAY8, // 8 bit Gray channel only
        YUV420P, // 420pl - same as YV12 but with different order (AMD preferred format)
        U8V8, // 8 bit Cb, Cr interleaved; used in JPEG as an intermediate format
        YUY2,
        P010,
        RGBA_F16, // RGBA with half float (16) per channel
        UYVY,
        R10G10B10A2,
        Y210,
        AYUV, // packed 4:4:4
        Y410,
        Y416,
        GRAY32,

        // aliases
        FIRST = NV12,
        /// <summary>
        /// The FIRST..LAST range covers the real formats. A format added after GRAY32 is outside
        /// the range until LAST is moved to it.
        /// </summary>
        LAST = GRAY32,
    }
}
