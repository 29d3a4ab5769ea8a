/*
 * Two modes: reset unused entries (0) or keep them (1).
 */
namespace AMF
{
    public enum AMF_VIDEO_ENCODER_LTR_MODE : int
    {
        RESET_UNUSED = 0,
        KEEP_UNUSED = 1
    };
}
