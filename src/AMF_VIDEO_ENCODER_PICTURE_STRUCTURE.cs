/*
 * Picture structure: none, full frame, or top or bottom field, numbered 0 to 3.
 */
namespace AMF
{
    public enum AMF_VIDEO_ENCODER_PICTURE_STRUCTURE : int
    {
        NONE = 0,
        FRAME = 1,
        TOP_FIELD = 2,
        BOTTOM_FIELD = 3
    };
}
