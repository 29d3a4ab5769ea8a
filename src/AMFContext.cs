/*
 * Wraps a native context that initialises against a DX11 device, allocates surfaces and builds
 * surfaces over caller memory. For host-memory surfaces created with a managed
 * OnSurfaceDataRelease callback, it passes one shared SurfaceObserver to native code, records the
 * surface wrapper in m_Surfaces and records the callback in m_Callbacks. When native code reports
 * a data release, SurfaceObserver forwards the pointer to OnSurfaceDataRelease, which finds the
 * matching wrapper and invokes every registered callback with it. Disposing a tracked wrapper
 * removes it from m_Surfaces, and each list is guarded by locking on the list itself.
 */
namespace AMF
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;

    [ComVisible(false), Guid("A76A13F0-D80E-4FCC-B508-65D0B52ED9EE")]
    public class AMFContext : AMFPropertyStorage
    {
        /// <summary>
        /// A single observer instance is shared by every callback-based surface this context
        /// creates, so every such notification comes back to this context.
        /// </summary>
        private SurfaceObserver m_Observer;
        /// <summary>
        /// Holds the wrappers created with a context reference and serves as the lookup table that
        /// turns a released native pointer back into its managed surface.
        /// </summary>
        private List<AMFSurfaceInl> m_Surfaces = new List<AMFSurfaceInl>();
        /// <summary>
        /// Holds distinct callbacks, each of which runs for every release; nothing in this class
        /// removes entries.
        /// </summary>
        private List<OnSurfaceDataRelease> m_Callbacks = new List<OnSurfaceDataRelease>();

        public AMFContext()
        {
            this.m_Observer = new SurfaceObserver(this);
        }

        /// <summary>
        /// Matches by reference against the tracked wrappers and removes only the first hit; a
        /// surface not in the list is ignored.
        /// </summary>
        private void OnSurfaceRemoved(AMFSurface surface)
        {
            lock (this.m_Surfaces)
            {
                for (int i = 0; i < this.m_Surfaces.Count; i++)
                {
                    if (surface == this.m_Surfaces[i])
                    {
                        this.m_Surfaces.RemoveAt(i);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Resolves the native pointer to a tracked wrapper while holding the m_Surfaces lock. It
        /// releases that lock before taking the m_Callbacks lock, so the two are not held together
        /// here. A pointer with no tracked wrapper, such as one from AllocSurface, finds nothing
        /// and no callback runs.
        /// </summary>
        private void OnSurfaceDataRelease(IntPtr pSurface)
        {
            AMFSurface surface = null;
            lock (this.m_Surfaces)
            {
                for (int i = 0; i < this.m_Surfaces.Count; i++)
                {
                    // The first tracked wrapper that compares equal to pSurface is taken.
                    if (this.m_Surfaces[i] == pSurface)
                    {
                        surface = this.m_Surfaces[i];
                        break;
                    }
                }
            }
            if (surface != null)
            {
                lock (this.m_Callbacks)
                {
                    // Every registered callback receives the surface, not only the one passed when
                    // that surface was created. With callbacks A and B registered, a release of
                    // any tracked surface calls A and then B, in registration order, while
                    // m_Callbacks stays locked.
                    for (int i = 0; i < this.m_Callbacks.Count; i++)
                    {
                        this.m_Callbacks[i].Invoke(surface);
                    }
                }
            }
        }

        public AMF_RESULT Terminate()
        {
            AMF_RESULT ret = AMF_RESULT.UNEXPECTED;
            FNTerminate delegateForFunctionPointer = this.GetProcDelegate<FNTerminate>(13);
            if (delegateForFunctionPointer != null)
            {
                ret = delegateForFunctionPointer.Invoke(m_hHandle);
            }
            return ret;
        }

        /// <summary>
        /// These overloads fill in IntPtr.Zero for an unspecified device and DX11_0 for an
        /// unspecified version, then defer to the two-argument form.
        /// </summary>
        public AMF_RESULT InitDX11()
        {
            return this.InitDX11(IntPtr.Zero, AMF_DX_VERSION.DX11_0);
        }

        public AMF_RESULT InitDX11(IntPtr pDX11Device)
        {
            return this.InitDX11(pDX11Device, AMF_DX_VERSION.DX11_0);
        }

        public AMF_RESULT InitDX11(AMF_DX_VERSION dxVersionRequired)
        {
            return this.InitDX11(IntPtr.Zero, dxVersionRequired);
        }

        public AMF_RESULT InitDX11(IntPtr pDX11Device, AMF_DX_VERSION dxVersionRequired)
        {
            AMF_RESULT ret = AMF_RESULT.UNEXPECTED;
            FNInitDX11 delegateForFunctionPointer = this.GetProcDelegate<FNInitDX11>(0x12);
            if (delegateForFunctionPointer != null)
            {
                ret = delegateForFunctionPointer.Invoke(m_hHandle, pDX11Device, dxVersionRequired);
            }
            return ret;
        }

        /// <summary>
        /// Surfaces from here are wrapped with no context, so they are not added to m_Surfaces and
        /// release notifications for them reach no callback.
        /// </summary>
        public AMF_RESULT AllocSurface(AMF_MEMORY_TYPE type, AMF_SURFACE_FORMAT format, int width, int height, out AMFSurface ppSurface)
        {
            AMF_RESULT ret = AMF_RESULT.UNEXPECTED;
            ppSurface = null;
            FNAllocSurface delegateForFunctionPointer = this.GetProcDelegate<FNAllocSurface>(0x2c);
            if (delegateForFunctionPointer != null)
            {
                IntPtr ptr;
                ret = delegateForFunctionPointer.Invoke(m_hHandle, type, format, width, height, out ptr);
                if (ptr != IntPtr.Zero)
                {
                    ppSurface = new AMFSurfaceInl(ptr, null);
                }
            }
            return ret;
        }

        public AMF_RESULT CreateSurfaceFromHostNative(AMF_SURFACE_FORMAT format, int width, int height, int hPitch, int vPitch, IntPtr pData, out AMFSurface ppSurface)
        {
            // The cast selects the OnSurfaceDataRelease overload over the AMFSurfaceObserver one,
            // because a bare null would be ambiguous between the two.
            return this.CreateSurfaceFromHostNative(format, width, height, hPitch, vPitch, pData, out ppSurface, (OnSurfaceDataRelease)null);
        }

        public AMF_RESULT CreateSurfaceFromHostNative(AMF_SURFACE_FORMAT format, int width, int height, int hPitch, int vPitch, IntPtr pData, out AMFSurface ppSurface, OnSurfaceDataRelease Observer)
        {
            AMF_RESULT ret = AMF_RESULT.UNEXPECTED;
            ppSurface = null;
            FNCreateSurfaceFromHostNative delegateForFunctionPointer = this.GetProcDelegate<FNCreateSurfaceFromHostNative>(0x2f);
            if (delegateForFunctionPointer != null)
            {
                IntPtr ptr;
                // The shared m_Observer is handed to native code only when a callback is supplied;
                // otherwise null is passed and no observer is attached.
                ret = delegateForFunctionPointer.Invoke(m_hHandle, format, width, height, hPitch, vPitch, pData, out ptr, (Observer != null) ? m_Observer : null);
                if (ptr != IntPtr.Zero)
                {
                    // Passing this makes the wrapper's constructor add it to m_Surfaces. That
                    // happens whenever a pointer comes back, even if ret is not OK.
                    ppSurface = new AMFSurfaceInl(ptr, (Observer != null) ? this : null);
                }
            }
            // The callback is stored only when ret is OK. Delegate equality compares target and
            // method, so creating two surfaces with the same callback method stores it once, and
            // it then runs once per release.
            if ((ret == AMF_RESULT.OK) && (Observer != null))
            {
                lock (this.m_Callbacks)
                {
                    bool found = false;
                    for (int i = 0; (i < this.m_Callbacks.Count) && !found; i++)
                    {
                        found = Observer == this.m_Callbacks[i];
                    }
                    if (!found)
                    {
                        this.m_Callbacks.Add(Observer);
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// This overload passes the caller's observer straight to native code and wraps the result
        /// without a context, so nothing is tracked and m_Callbacks is not touched.
        /// </summary>
        public AMF_RESULT CreateSurfaceFromHostNative(AMF_SURFACE_FORMAT format, int width, int height, int hPitch, int vPitch, IntPtr pData, out AMFSurface ppSurface, AMFSurfaceObserver Observer)
        {
            AMF_RESULT ret = AMF_RESULT.UNEXPECTED;
            ppSurface = null;
            FNCreateSurfaceFromHostNative delegateForFunctionPointer = this.GetProcDelegate<FNCreateSurfaceFromHostNative>(0x2f);
            if (delegateForFunctionPointer != null)
            {
                IntPtr ptr;
                ret = delegateForFunctionPointer.Invoke(m_hHandle, format, width, height, hPitch, vPitch, pData, out ptr, Observer);
                if (ptr != IntPtr.Zero)
                {
                    ppSurface = new AMFSurfaceInl(ptr, null);
                }
            }
            return ret;
        }

        public override void Dispose()
        {
            base.Dispose();
        }

        /// <summary>
        /// Forwards native release notifications to its owning context by calling that context's
        /// private OnSurfaceDataRelease.
        /// </summary>
        [ComVisible(false)]
        private class SurfaceObserver : AMFSurfaceObserver
        {
            private AMFContext m_Context;

            public SurfaceObserver(AMFContext ctx)
            {
                this.m_Context = ctx;
            }

            public void OnSurfaceDataRelease(IntPtr pSurface)
            {
                this.m_Context.OnSurfaceDataRelease(pSurface);
            }
        }

        /// <summary>
        /// Surface wrapper that joins its context's m_Surfaces on construction when ctx is non-null
        /// and leaves the list on Dispose, so a disposed wrapper no longer receives callbacks.
        /// </summary>
        [ComVisible(false)]
        private class AMFSurfaceInl : AMFSurface
        {
            private AMFContext m_Context;

            public AMFSurfaceInl(IntPtr handle, AMFContext ctx)
            {
                m_hHandle = handle;
                this.m_Context = ctx;
                if (this.m_Context != null)
                {
                    lock (this.m_Context.m_Surfaces)
                    {
                        this.m_Context.m_Surfaces.Add(this);
                    }
                }
            }

            /// <summary>
            /// Removal from the list happens before base.Dispose runs.
            /// </summary>
            public override void Dispose()
            {
                if (this.m_Context != null)
                {
                    this.m_Context.OnSurfaceRemoved(this);
                }
                base.Dispose();
            }
        }

        private delegate AMF_RESULT FNAllocSurface(IntPtr pContext, AMF_MEMORY_TYPE type, AMF_SURFACE_FORMAT format, int width, int height, out IntPtr ppSurface);

        private delegate AMF_RESULT FNCreateSurfaceFromHostNative(IntPtr pContext, AMF_SURFACE_FORMAT format, int width, int height, int hPitch, int vPitch, IntPtr pData, out IntPtr ppSurface, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(AMFObserverMarshaler), MarshalCookie = "AMFSurfaceObserver")] AMFSurfaceObserver pObserver);

        private delegate AMF_RESULT FNInitDX11(IntPtr pContext, IntPtr pDX11Device, AMF_DX_VERSION dxVersionRequired);

        private delegate AMF_RESULT FNTerminate(IntPtr pContext);
    }
}
