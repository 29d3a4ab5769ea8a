/*
 * Wraps a native surface and adds format, plane access, frame type, crop, region copy and observer
 * registration on top of AMFData. Plane lookups, by position or by AMF_PLANE_TYPE, go through
 * GetPlane, which wraps each non-zero pointer in a new private AMFPlane subclass; the two indexers
 * are shorthand for those calls. Each member fetches a delegate from GetProcDelegate by a fixed
 * index and calls it with m_hHandle, falling back to a neutral value or UNEXPECTED.
 */
namespace AMF
{
    using System;
    using System.Runtime.InteropServices;

    [ComVisible(false), Guid("3075DBE3-8718-4CFA-86FB-2114C0A5A451")]
    public class AMFSurface : AMFData
    {
        public AMFSurface()
        {
        }
        public AMF_SURFACE_FORMAT Format
        {
            get
            {
                FNGetFormat delegateForFunctionPointer = this.GetProcDelegate<FNGetFormat>(0x17);
                if (delegateForFunctionPointer != null)
                {
                    return delegateForFunctionPointer.Invoke(m_hHandle);
                }
                return AMF_SURFACE_FORMAT.UNKNOWN;
            }
        }
        public int PlanesCount
        {
            get
            {
                FNGetPlanesCount delegateForFunctionPointer = this.GetProcDelegate<FNGetPlanesCount>(0x18);
                if (delegateForFunctionPointer != null)
                {
                    // Returns 0 when no delegate is found, which looks the same as a surface with
                    // no planes.
                    return delegateForFunctionPointer.Invoke(m_hHandle);
                }
                return 0;
            }
        }
        /// <summary>
        /// Both indexers return null instead of throwing when no plane comes back, so check the
        /// result of this[i] for null.
        /// </summary>
        public AMFPlane this[int index]
        {
            get
            {
                return GetPlane(index);
            }
        }
        public AMFPlane this[AMF_PLANE_TYPE type]
        {
            get
            {
                return GetPlane(type);
            }
        }
        public AMF_FRAME_TYPE FrameType
        {
            get
            {
                FNGetFrameType delegateForFunctionPointer = this.GetProcDelegate<FNGetFrameType>(0x1b);
                if (delegateForFunctionPointer != null)
                {
                    return delegateForFunctionPointer.Invoke(m_hHandle);
                }
                return AMF_FRAME_TYPE.UNKNOWN;
            }
            set
            {
                // Without a delegate the setter silently does nothing, and there is no result to
                // check.
                FNSetFrameType delegateForFunctionPointer = this.GetProcDelegate<FNSetFrameType>(0x1c);
                if (delegateForFunctionPointer != null)
                {
                    delegateForFunctionPointer.Invoke(m_hHandle, value);
                }
            }
        }
        /// <summary>
        /// Each call builds a new AMFPlaneInl, so two lookups of the same plane give distinct
        /// wrapper objects over the same native pointer.
        /// </summary>
        public AMFPlane GetPlane(int index)
        {
            IntPtr p = IntPtr.Zero;
            FNGetPlaneAt delegateForFunctionPointer = this.GetProcDelegate<FNGetPlaneAt>(0x19);
            if (delegateForFunctionPointer != null)
            {
                p = delegateForFunctionPointer.Invoke(m_hHandle, index);
            }
            // p stays IntPtr.Zero when no delegate exists, so both that case and a native miss
            // give null.
            if (p != IntPtr.Zero)
            {
                return new AMFPlaneInl(p);
            }
            return null;
        }
        public AMFPlane GetPlane(AMF_PLANE_TYPE type)
        {
            IntPtr p = IntPtr.Zero;
            FNGetPlane delegateForFunctionPointer = this.GetProcDelegate<FNGetPlane>(0x1a);
            if (delegateForFunctionPointer != null)
            {
                p = delegateForFunctionPointer.Invoke(m_hHandle, type);
            }
            if (p != IntPtr.Zero)
            {
                return new AMFPlaneInl(p);
            }
            return null;
        }
        /// <summary>
        /// The crop rectangle is forwarded without any range check here.
        /// </summary>
        public AMF_RESULT SetCrop(int x, int y, int width, int height)
        {
            AMF_RESULT ret = AMF_RESULT.UNEXPECTED;
            FNSetCrop delegateForFunctionPointer = this.GetProcDelegate<FNSetCrop>(0x1d);
            if (delegateForFunctionPointer != null)
            {
                ret = delegateForFunctionPointer.Invoke(m_hHandle, x, y, width, height);
            }
            return ret;
        }
        /// <summary>
        /// dest must be non-null because its m_hHandle is read directly. Source and destination
        /// coordinates are passed separately: copying a 64 by 32 block from (0,0) to (100,50) is
        /// CopySurfaceRegion(dest, 100, 50, 0, 0, 64, 32).
        /// </summary>
        public AMF_RESULT CopySurfaceRegion(AMFSurface dest, int dstX, int dstY, int srcX, int srcY, int width, int height)
        {
            AMF_RESULT ret = AMF_RESULT.UNEXPECTED;
            FNCopySurfaceRegion delegateForFunctionPointer = this.GetProcDelegate<FNCopySurfaceRegion>(0x1e);
            if (delegateForFunctionPointer != null)
            {
                ret = delegateForFunctionPointer.Invoke(m_hHandle, dest.m_hHandle, dstX, dstY, srcX, srcY, width, height);
            }
            return ret;
        }
        /// <summary>
        /// Observers are marshalled through AMFObserverMarshaler with the AMFSurfaceObserver
        /// cookie, the same form AMFContext uses; RemoveObserver uses the same pairing.
        /// </summary>
        public void AddObserver(AMFSurfaceObserver pObserver)
        {
            FNAddObserver delegateForFunctionPointer = this.GetProcDelegate<FNAddObserver>(0x1f);
            if (delegateForFunctionPointer != null)
            {
                delegateForFunctionPointer.Invoke(m_hHandle, pObserver);
            }
        }
        public void RemoveObserver(AMFSurfaceObserver pObserver)
        {
            FNRemoveObserver delegateForFunctionPointer = this.GetProcDelegate<FNRemoveObserver>(0x20);
            if (delegateForFunctionPointer != null)
            {
                delegateForFunctionPointer.Invoke(m_hHandle, pObserver);
            }
        }
        /// <summary>
        /// Adds only a constructor that takes an existing plane handle, which AMFPlane's public
        /// constructor does not accept.
        /// </summary>
        private class AMFPlaneInl : AMFPlane
        {
            public AMFPlaneInl(IntPtr handle)
            {
                m_hHandle = handle;
                m_nRefCount = 0;
            }
        }
        private delegate void FNAddObserver(IntPtr p, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(AMFObserverMarshaler), MarshalCookie = "AMFSurfaceObserver")] AMFSurfaceObserver pObserver);

        private delegate AMF_RESULT FNCopySurfaceRegion(IntPtr p, IntPtr pDest, int dstX, int dstY, int srcX, int srcY, int width, int height);

        private delegate AMF_SURFACE_FORMAT FNGetFormat(IntPtr p);

        private delegate AMF_FRAME_TYPE FNGetFrameType(IntPtr p);

        private delegate IntPtr FNGetPlane(IntPtr p, AMF_PLANE_TYPE type);

        private delegate IntPtr FNGetPlaneAt(IntPtr p, int index);

        private delegate int FNGetPlanesCount(IntPtr p);

        private delegate void FNRemoveObserver(IntPtr p, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(AMFObserverMarshaler), MarshalCookie = "AMFSurfaceObserver")] AMFSurfaceObserver pObserver);

        private delegate AMF_RESULT FNSetCrop(IntPtr p, int x, int y, int width, int height);

        private delegate void FNSetFrameType(IntPtr p, AMF_FRAME_TYPE type);
    }
}
