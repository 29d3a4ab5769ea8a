namespace AMF
{
    [System.Flags]
    public enum AMF_FRAME_TYPE : int
    {
        /// <summary>
        /// The stereo constants share bits. LEFT_FLAG is 0x20000000 plus STEREO_FLAG, and
        /// RIGHT_FLAG is 0x40000000 plus STEREO_FLAG.
        /// </summary>
        STEREO_FLAG = 0x10000000,            //<== stereo frame; else mono (swap if size is negative)
        LEFT_FLAG = 0x30000000,            //<== left frame; else right (if STEREO_FLAG is set)
        RIGHT_FLAG = 0x50000000,            //<== right frame; else left (if STEREO_FLAG is set)
        /// <summary>
        /// BOTH_FLAG holds every bit of LEFT_FLAG and RIGHT_FLAG, so a HasFlag(LEFT_FLAG) test is
        /// also true for a "both" frame. Test BOTH_FLAG first.
        /// </summary>
        BOTH_FLAG = 0x70000000,            //<== both frame; else left or right (if STEREO_FLAG is set)

        INTERLEAVED_FLAG = 0x01000000,            //<== interleaved frame; else progressive
        FIELD_FLAG = 0x02000000,            //<== interleaved frame - field
        EVEN_FLAG = 0x04000000,            //<== interleaved frame - even field; else interleaved frame - odd field

        ODD_FLAG = 0x08000000,

        /// <summary>
        /// -1 sets every bit, so every HasFlag test passes. Compare for equality with UNKNOWN
        /// before testing bits.
        /// </summary>
        UNKNOWN = -1,

        /// <summary>
        /// Zero has no bits set, so HasFlag(PROGRESSIVE) is true for any value. Use an equality
        /// test instead.
        /// </summary>
        PROGRESSIVE = 0,
        INTERLEAVED_EVEN_FIRST = INTERLEAVED_FLAG | EVEN_FLAG,
        INTERLEAVED_ODD_FIRST = INTERLEAVED_FLAG | ODD_FLAG,
        FIELD_SINGLE_EVEN = FIELD_FLAG | EVEN_FLAG,
        FIELD_SINGLE_ODD = FIELD_FLAG | ODD_FLAG,

        /// <summary>
        /// This equals LEFT_FLAG alone, because LEFT_FLAG already carries the stereo bit.
        /// </summary>
        STEREO_LEFT = STEREO_FLAG | LEFT_FLAG,
        STEREO_RIGHT = STEREO_FLAG | RIGHT_FLAG,
        STEREO_BOTH = STEREO_FLAG | BOTH_FLAG,

        INTERLEAVED_EVEN_FIRST_STEREO_LEFT = STEREO_FLAG | LEFT_FLAG | INTERLEAVED_FLAG | EVEN_FLAG,
        INTERLEAVED_EVEN_FIRST_STEREO_RIGHT = STEREO_FLAG | RIGHT_FLAG | INTERLEAVED_FLAG | EVEN_FLAG,
        INTERLEAVED_EVEN_FIRST_STEREO_BOTH = STEREO_FLAG | BOTH_FLAG | INTERLEAVED_FLAG | EVEN_FLAG,
        INTERLEAVED_ODD_FIRST_STEREO_LEFT = STEREO_FLAG | LEFT_FLAG | INTERLEAVED_FLAG | ODD_FLAG,
        INTERLEAVED_ODD_FIRST_STEREO_RIGHT = STEREO_FLAG | RIGHT_FLAG | INTERLEAVED_FLAG | ODD_FLAG,
        INTERLEAVED_ODD_FIRST_STEREO_BOTH = STEREO_FLAG | BOTH_FLAG | INTERLEAVED_FLAG | ODD_FLAG,
    }
}
