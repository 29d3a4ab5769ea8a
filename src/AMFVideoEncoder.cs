using System.Runtime.InteropServices;

namespace AMF
{
    //=========================

    // AMFVideoEncoder

    //=========================

    [ComVisible(false)]

    public static class AMFVideoEncoder

    {

        /// Interface AMFVideoEncoder

        public const string VCE_AVC = "AMFVideoEncoderVCE_AVC";

    }
}
