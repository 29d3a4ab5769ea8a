/*
 * Which API or host memory backs the data, numbered 0 to 11, with 0 meaning unknown.
 */
namespace AMF
{
    public enum AMF_MEMORY_TYPE : int
    {
        UNKNOWN = 0,
        HOST = 1,
        DX9 = 2,
        DX11 = 3,
        OPENCL = 4,
        OPENGL = 5,
        XV = 6,
        GRALLOC = 7,
        COMPUTE_FOR_DX9 = 8,
        COMPUTE_FOR_DX11 = 9,
        VULKAN = 10,
        DX12 = 11,

    }
}
