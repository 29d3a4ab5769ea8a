/*
 * Callback contract notified with a raw native pointer when a buffer's data is released.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace AMF
{
    //=========================

    // AMFBufferObserver

    //=========================

    [ComVisible(false)]

    public interface AMFBufferObserver

    {

        /// <summary>
        /// PreserveSig exports the signature exactly as declared.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        void OnBufferDataRelease([In]IntPtr pBuffer);  // pointer to AMFBuffer

    }
}
