/*
 * Enable switch stored as an integer: 0 disabled, 1 enabled.
 */
namespace AMF
{
    public enum AMF_VIDEO_ENCODER_PREENCODE_MODE : int
    {
        DISABLED = 0,
        ENABLED = 1
    };
}
