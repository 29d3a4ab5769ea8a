/*
 * Read-only view of one native image plane: its type, native pointer, pixel size, offsets,
 * dimensions, pitches and tiling flag. Every getter fetches a delegate from GetProcDelegate by a
 * fixed index and calls it with m_hHandle. When no delegate comes back, it returns a neutral
 * value: UNKNOWN, IntPtr.Zero, 0 or false. Instances are produced by AMFSurface.GetPlane, which
 * wraps the plane pointers it receives.
 */
namespace AMF
{
    using System;
    using System.Runtime.InteropServices;

    [ComVisible(false), Guid("BEDE1AA6-D8FA-4625-9465-6C82C437712E")]
    public class AMFPlane : AMFInterface
    {
        public AMFPlane()
        {
        }
        public AMF_PLANE_TYPE Type
        {
            get
            {
                FNGetType delegateForFunctionPointer = this.GetProcDelegate<FNGetType>(3);
                if (delegateForFunctionPointer != null)
                {
                    return delegateForFunctionPointer.Invoke(m_hHandle);
                }
                return AMF_PLANE_TYPE.UNKNOWN;
            }
        }
        public IntPtr Native
        {
            get
            {
                FNGetNative delegateForFunctionPointer = this.GetProcDelegate<FNGetNative>(4);
                if (delegateForFunctionPointer != null)
                {
                    // IntPtr.Zero means no delegate was found, so callers should check for it
                    // before using the pointer.
                    return delegateForFunctionPointer.Invoke(m_hHandle);
                }
                return IntPtr.Zero;
            }
        }
        public int PixelSizeInBytes
        {
            get
            {
                FNGetPixelSizeInBytes delegateForFunctionPointer = this.GetProcDelegate<FNGetPixelSizeInBytes>(5);
                if (delegateForFunctionPointer != null)
                {
                    // The fallback is 0, so check the value before using it as a divisor. With a
                    // value of 4, a byte count of 7680 gives 1920, but dividing an int by 0 throws
                    // DivideByZeroException.
                    return delegateForFunctionPointer.Invoke(m_hHandle);
                }
                return 0;
            }
        }
        public int OffsetX
        {
            get
            {
                FNGetOffsetX delegateForFunctionPointer = this.GetProcDelegate<FNGetOffsetX>(6);
                if (delegateForFunctionPointer != null)
                {
                    // OffsetX and OffsetY fall back to 0, which is also a valid offset, so a
                    // missing delegate reads as an unshifted plane.
                    return delegateForFunctionPointer.Invoke(m_hHandle);
                }
                return 0;
            }
        }
        public int OffsetY
        {
            get
            {
                FNGetOffsetY delegateForFunctionPointer = this.GetProcDelegate<FNGetOffsetY>(7);
                if (delegateForFunctionPointer != null)
                {
                    return delegateForFunctionPointer.Invoke(m_hHandle);
                }
                return 0;
            }
        }
        public int Width
        {
            get
            {
                FNGetWidth delegateForFunctionPointer = this.GetProcDelegate<FNGetWidth>(8);
                if (delegateForFunctionPointer != null)
                {
                    // Width and Height both fall back to 0, so a product such as 1920 by 1080,
                    // which gives 2073600, becomes 0 if either delegate is missing.
                    return delegateForFunctionPointer.Invoke(m_hHandle);
                }
                return 0;
            }
        }
        public int Height
        {
            get
            {
                FNGetHeight delegateForFunctionPointer = this.GetProcDelegate<FNGetHeight>(9);
                if (delegateForFunctionPointer != null)
                {
                    return delegateForFunctionPointer.Invoke(m_hHandle);
                }
                return 0;
            }
        }
        public int HPitch
        {
            get
            {
                FNGetHPitch delegateForFunctionPointer = this.GetProcDelegate<FNGetHPitch>(10);
                if (delegateForFunctionPointer != null)
                {
                    // HPitch and VPitch come straight from native code, and no check against Width
                    // or Height is done here.
                    return delegateForFunctionPointer.Invoke(m_hHandle);
                }
                return 0;
            }
        }
        public int VPitch
        {
            get
            {
                FNGetVPitch delegateForFunctionPointer = this.GetProcDelegate<FNGetVPitch>(11);
                if (delegateForFunctionPointer != null)
                {
                    return delegateForFunctionPointer.Invoke(m_hHandle);
                }
                return 0;
            }
        }
        public bool IsTiled
        {
            get
            {
                FNIsTiled delegateForFunctionPointer = this.GetProcDelegate<FNIsTiled>(12);
                // Returns false both for an untiled plane and when no delegate is found.
                return ((delegateForFunctionPointer != null) && delegateForFunctionPointer.Invoke(m_hHandle));
            }
        }
        private delegate int FNGetHPitch(IntPtr p);

        private delegate int FNGetHeight(IntPtr p);

        private delegate IntPtr FNGetNative(IntPtr p);

        private delegate int FNGetOffsetX(IntPtr p);

        private delegate int FNGetOffsetY(IntPtr p);

        private delegate int FNGetPixelSizeInBytes(IntPtr p);

        private delegate AMF_PLANE_TYPE FNGetType(IntPtr p);

        private delegate int FNGetVPitch(IntPtr p);

        private delegate int FNGetWidth(IntPtr p);

        private delegate bool FNIsTiled(IntPtr p);
    }
}
