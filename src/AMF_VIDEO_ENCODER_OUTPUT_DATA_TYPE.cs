/*
 * Frame type reported for encoded output, numbered IDR, I, P, B from 0.
 */
namespace AMF
{
    public enum AMF_VIDEO_ENCODER_OUTPUT_DATA_TYPE : int
    {
        IDR = 0,
        I = 1,
        P = 2,
        B = 3
    };
}
