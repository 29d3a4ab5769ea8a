/*
 * Entropy coding choice for the encoder; 0 leaves it undefined.
 */
namespace AMF
{
    public enum AMF_VIDEO_ENCODER_CODING : int
    {
        UNDEFINED = 0,
        CABAC = 1,
        CALV = 2,
    }
}
