/*
 * Requested picture type; unlike the output types, 0 is none, 1 is skip and IDR is 2.
 */
namespace AMF
{
    public enum AMF_VIDEO_ENCODER_PICTURE_TYPE : int
    {
        NONE = 0,
        SKIP = 1,
        IDR = 2,
        I = 3,
        P = 4,
        B = 5
    };
}
