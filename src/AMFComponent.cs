/*
 * Drives a native processing component through its lifecycle: Init with a surface format and size,
 * then repeated SubmitInput and QueryOutput, with Drain, Flush, ReInit and Terminate around them.
 * Each call looks up a delegate by a fixed index through GetProcDelegate and passes the inherited
 * m_hHandle. If no delegate is found, the method returns AMF_RESULT.UNEXPECTED without calling
 * native code. Output pointers from QueryOutput are wrapped in a private AMFData subclass that
 * only stores the pointer.
 */
namespace AMF
{
    using System;
    using System.Runtime.InteropServices;

    [ComVisible(false), Guid("8B51E5E4-455D-4034-A746-DE1BEDC3C406")]
    public class AMFComponent : AMFPropertyStorageEx
    {
        public AMFComponent()
        {
        }
        public AMF_RESULT Init(AMF_SURFACE_FORMAT format, int width, int height)
        {
            // UNEXPECTED is the default result and is returned unchanged when no delegate exists;
            // ReInit, Terminate, Drain, Flush and SubmitInput follow the same pattern.
            AMF_RESULT ret = AMF_RESULT.UNEXPECTED;
            FNInit delegateForFunctionPointer = this.GetProcDelegate<FNInit>(0x11);
            if (delegateForFunctionPointer != null)
            {
                ret = delegateForFunctionPointer.Invoke(m_hHandle, format, width, height);
            }
            return ret;
        }

        public AMF_RESULT ReInit(int width, int height)
        {
            AMF_RESULT ret = AMF_RESULT.UNEXPECTED;
            FNReInit delegateForFunctionPointer = this.GetProcDelegate<FNReInit>(0x12);
            if (delegateForFunctionPointer != null)
            {
                ret = delegateForFunctionPointer.Invoke(m_hHandle, width, height);
            }
            return ret;
        }

        public AMF_RESULT Terminate()
        {
            AMF_RESULT ret = AMF_RESULT.UNEXPECTED;
            FNTerminate delegateForFunctionPointer = this.GetProcDelegate<FNTerminate>(0x13);
            if (delegateForFunctionPointer != null)
            {
                ret = delegateForFunctionPointer.Invoke(m_hHandle);
            }
            return ret;
        }

        public AMF_RESULT Drain()
        {
            AMF_RESULT ret = AMF_RESULT.UNEXPECTED;
            FNDrain delegateForFunctionPointer = this.GetProcDelegate<FNDrain>(0x14);
            if (delegateForFunctionPointer != null)
            {
                ret = delegateForFunctionPointer.Invoke(m_hHandle);
            }
            return ret;
        }

        public AMF_RESULT Flush()
        {
            AMF_RESULT ret = AMF_RESULT.UNEXPECTED;
            FNFlush delegateForFunctionPointer = this.GetProcDelegate<FNFlush>(0x15);
            if (delegateForFunctionPointer != null)
            {
                ret = delegateForFunctionPointer.Invoke(m_hHandle);
            }
            return ret;
        }

        public AMF_RESULT SubmitInput(AMFData Data)
        {
            AMF_RESULT ret = AMF_RESULT.UNEXPECTED;
            FNSubmitInput delegateForFunctionPointer = this.GetProcDelegate<FNSubmitInput>(0x16);
            if (delegateForFunctionPointer != null)
            {
                // A null Data is sent as IntPtr.Zero instead of having its Handle read, so
                // submitting null does not throw on the managed side.
                ret = delegateForFunctionPointer.Invoke(m_hHandle, (Data != null) ? Data.Handle : IntPtr.Zero);
            }
            return ret;
        }

        public AMF_RESULT QueryOutput(out AMFData Data)
        {
            AMF_RESULT ret = AMF_RESULT.UNEXPECTED;
            // Data is cleared first so it is null on every path where no output pointer comes
            // back, including when the delegate is missing.
            Data = null;
            FNQueryOutput delegateForFunctionPointer = this.GetProcDelegate<FNQueryOutput>(0x17);
            if (delegateForFunctionPointer != null)
            {
                IntPtr ptr;
                ret = delegateForFunctionPointer.Invoke(m_hHandle, out ptr);
                // A result code and a zero pointer can arrive together. Data is wrapped only when
                // the pointer is non-zero, so callers should check both ret and Data.
                if (ptr != IntPtr.Zero)
                {
                    Data = new AMFDataInl(ptr);
                }
            }
            return ret;
        }

        public override void Dispose()
        {
            base.Dispose();
        }

        /// <summary>
        /// Exists only to give AMFData a constructor that takes an existing native handle; it adds
        /// no behaviour.
        /// </summary>
        private class AMFDataInl : AMFData
        {
            public AMFDataInl(IntPtr handle)
            {
                m_hHandle = handle;
            }
        }

        private delegate AMF_RESULT FNDrain(IntPtr pComponent);

        private delegate AMF_RESULT FNFlush(IntPtr pComponent);

        private delegate AMF_RESULT FNInit(IntPtr pComponent, AMF_SURFACE_FORMAT format, int width, int height);

        private delegate AMF_RESULT FNQueryOutput(IntPtr pComponent, out IntPtr pData);

        private delegate AMF_RESULT FNReInit(IntPtr pComponent, int width, int height);

        private delegate AMF_RESULT FNSubmitInput(IntPtr pComponent, IntPtr pData);

        private delegate AMF_RESULT FNTerminate(IntPtr pComponent);
    }
}
