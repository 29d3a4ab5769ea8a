/*
 * The base profiles use the H.264 profile_idc values 66, 77 and 100; the constrained ones use 256
 * and 257.
 */
namespace AMF
{
    public enum AMF_VIDEO_ENCODER_PROFILE : int
    {
        UNKNOWN = 0,
        BASELINE = 66,
        MAIN = 77,
        HIGH = 100,
        CONSTRAINED_BASELINE = 256,
        CONSTRAINED_HIGH = 257
    };
}
