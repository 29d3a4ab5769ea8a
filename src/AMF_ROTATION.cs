/*
 * Rotation in quarter turns; the implicit values run 0 through 3.
 */
namespace AMF
{
    public enum AMF_ROTATION : int
    {
        ROTATION_NONE = 0,
        ROTATION_90,
        ROTATION_180,
        ROTATION_270,
    }
}
