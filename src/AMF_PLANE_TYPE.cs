/*
 * Plane kinds of a surface: packed, luma, interleaved chroma, or separate chroma planes.
 */
namespace AMF
{
    public enum AMF_PLANE_TYPE : int
    {
        UNKNOWN = 0,
        PACKED = 1,
        Y = 2,
        UV = 3,
        U = 4,
        V = 5,
    }
}
