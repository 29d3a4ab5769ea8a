/*
 * DirectX levels encoded as major version times ten plus minor, so 11.1 is 111.
 */
namespace AMF
{
    public enum AMF_DX_VERSION : int
    {
        DX9 = 90,
        DX9_EX = 91,
        DX11_0 = 110,
        DX11_1 = 111,
        DX12 = 120,
    }
}
