/*
 * Callback contract notified with a raw native pointer when a surface's data is released.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace AMF
{
    //=========================

    // AMFSurfaceObserver

    //=========================

    [ComVisible(false)]

    public interface AMFSurfaceObserver

    {

        /// <summary>
        /// PreserveSig exports the signature exactly as declared.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        void OnSurfaceDataRelease([In]IntPtr pSurface);  // pointer to AMFSurface

    }
}
