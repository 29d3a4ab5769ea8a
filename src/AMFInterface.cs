namespace AMF
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// A native object with a reference count; slot 1 of its table is Release.
    /// </summary>
    [ComVisible(false)]
    public class AMFInterface : AMFObject, IDisposable
    {
        /// <summary>
        /// The native references this wrapper holds and gives back on Dispose.
        /// </summary>
        protected int m_nRefCount = 1;

        public virtual void Dispose()
        {
            FNRelease delegateForFunctionPointer = this.GetProcDelegate<FNRelease>(1);
            for (; (delegateForFunctionPointer != null) && (m_nRefCount > 0); m_nRefCount--)
            {
                delegateForFunctionPointer.Invoke(m_hHandle);
            }
            m_hHandle = IntPtr.Zero;
        }

        /// <summary>
        /// Compares the wrapped handle with a raw native pointer.
        /// </summary>
        public static bool operator ==(AMFInterface wrapper, IntPtr pointer)
        {
            return ((object)wrapper != null) && (wrapper.m_hHandle == pointer);
        }

        public static bool operator !=(AMFInterface wrapper, IntPtr pointer)
        {
            return !(wrapper == pointer);
        }

        private delegate int FNRelease(IntPtr p);
    }
}
