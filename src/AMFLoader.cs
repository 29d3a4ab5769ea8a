namespace AMF
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Loads the native runtime and wraps the factory it hands out.
    /// </summary>
    [ComVisible(false)]
    public class AMFLoader : AMFFactory
    {
        /// <summary>
        /// The runtime version asked for, 1.4.0.0: major, minor, release and build in 16 bits each.
        /// </summary>
        private const Int64 AMF_FULL_VERSION = (1L << 48) | (4L << 32);

        private AMFLoader(IntPtr Handle) : base(Handle)
        {
        }

        /// <summary>
        /// Factory stays null when the runtime gives no factory.
        /// </summary>
        public static AMF_RESULT Init(out AMFFactory Factory)
        {
            Factory = null;
            IntPtr ptr;
            AMF_RESULT result = AMFInit(AMF_FULL_VERSION, out ptr);
            if ((result == AMF_RESULT.OK) && (ptr != IntPtr.Zero))
            {
                Factory = new AMFLoader(ptr);
            }
            return result;
        }

        [DllImport("amfrt64")]
        private static extern AMF_RESULT AMFInit(Int64 version, out IntPtr ppFactory);
    }
}
