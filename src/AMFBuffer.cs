/*
 * Wraps a native buffer object held in the inherited m_hHandle and exposes its size, a native
 * pointer and observer registration. Each member gets a typed delegate from GetProcDelegate by a
 * fixed index and calls it with m_hHandle as the first argument. When no delegate comes back, the
 * member does nothing or returns a neutral value. Observers reach native code through
 * AMFObserverMarshaler, chosen by the AMFBufferObserver cookie.
 */
namespace AMF
{
    using System;
    using System.Runtime.InteropServices;

    [ComVisible(false), Guid("B04B7248-B6F0-4321-B691-BAA4740F9FCB")]
    public class AMFBuffer : AMFData
    {
        public AMFBuffer()
        {
        }
        public int Size
        {
            get
            {
                // Returns 0 instead of throwing when GetProcDelegate yields no delegate, so a size
                // of 0 can mean either an empty buffer or an unavailable call.
                FNGetSize delegateForFunctionPointer = this.GetProcDelegate<FNGetSize>(0x18);
                if (delegateForFunctionPointer != null)
                {
                    return delegateForFunctionPointer.Invoke(m_hHandle);
                }
                return 0;
            }
            set
            {
                // A property setter cannot return a value, so the AMF_RESULT produced by FNSetSize
                // is dropped here and callers cannot see whether the resize succeeded.
                FNSetSize delegateForFunctionPointer = this.GetProcDelegate<FNSetSize>(0x17);
                if (delegateForFunctionPointer != null)
                {
                    delegateForFunctionPointer.Invoke(m_hHandle, value);
                }
            }
        }
        public IntPtr Native
        {
            get
            {
                // IntPtr.Zero means no delegate was found, so callers should test for it before
                // using the pointer.
                FNGetNative delegateForFunctionPointer = this.GetProcDelegate<FNGetNative>(0x19);
                if (delegateForFunctionPointer != null)
                {
                    return delegateForFunctionPointer.Invoke(m_hHandle);
                }
                return IntPtr.Zero;
            }
        }
        public void AddObserver(AMFBufferObserver pObserver)
        {
            FNAddObserver delegateForFunctionPointer = this.GetProcDelegate<FNAddObserver>(0x1a);
            if (delegateForFunctionPointer != null)
            {
                delegateForFunctionPointer.Invoke(m_hHandle, pObserver);
            }
        }
        public void RemoveObserver(AMFBufferObserver pObserver)
        {
            FNRemoveObserver delegateForFunctionPointer = this.GetProcDelegate<FNRemoveObserver>(0x1b);
            if (delegateForFunctionPointer != null)
            {
                delegateForFunctionPointer.Invoke(m_hHandle, pObserver);
            }
        }
        /// <summary>
        /// The custom marshaler converts the managed observer for the native call, and the cookie
        /// string selects its AMFBufferObserver form. FNRemoveObserver uses the same marshaler and
        /// cookie, so adding and removing marshal the same way.
        /// </summary>
        private delegate void FNAddObserver(IntPtr p, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(AMFObserverMarshaler), MarshalCookie = "AMFBufferObserver")] AMFBufferObserver pObserver);

        private delegate IntPtr FNGetNative(IntPtr p);

        private delegate int FNGetSize(IntPtr p);

        private delegate void FNRemoveObserver(IntPtr p, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(AMFObserverMarshaler), MarshalCookie = "AMFBufferObserver")] AMFBufferObserver pObserver);

        private delegate AMF_RESULT FNSetSize(IntPtr p, int newSize);
    }
}
