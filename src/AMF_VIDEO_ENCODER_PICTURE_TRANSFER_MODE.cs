/*
 * On/off switch stored as an integer: 0 off, 1 on.
 */
namespace AMF
{
    public enum AMF_VIDEO_ENCODER_PICTURE_TRANSFER_MODE : int
    {
        MODE_OFF = 0,
        MODE_ON = 1
    };
}
