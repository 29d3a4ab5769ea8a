/*
 * Wraps a native data object held in the inherited m_hHandle. It reads the object's memory type,
 * data type, reusability, timestamp and duration, and offers Duplicate, Convert and Interop across
 * memory types. Each member obtains a delegate from GetProcDelegate by a fixed index and falls
 * back to a default when none is returned: UNKNOWN, BUFFER, false, 0 or UNEXPECTED. AMFBuffer and
 * AMFSurface derive from it, and AMFComponent returns its output as this type.
 */
namespace AMF
{
    using System;
    using System.Runtime.InteropServices;

    [ComVisible(false), Guid("A1159BF6-9104-4107-8EAA-C53D5DBAC511")]
    public class AMFData : AMFPropertyStorage
    {
        public AMFData()
        {
        }
        public AMF_MEMORY_TYPE MemoryType
        {
            get
            {
                FNGetMemoryType delegateForFunctionPointer = this.GetProcDelegate<FNGetMemoryType>(13);
                if (delegateForFunctionPointer != null)
                {
                    return delegateForFunctionPointer.Invoke(m_hHandle);
                }
                return AMF_MEMORY_TYPE.UNKNOWN;
            }
        }
        public AMF_DATA_TYPE DataType
        {
            get
            {
                FNGetDataType delegateForFunctionPointer = this.GetProcDelegate<FNGetDataType>(17);
                if (delegateForFunctionPointer != null)
                {
                    return delegateForFunctionPointer.Invoke(m_hHandle);
                }
                // The fallback is BUFFER, not an unknown value, so a missing delegate cannot be
                // told apart from a real buffer.
                return AMF_DATA_TYPE.BUFFER;
            }
        }
        public bool IsReusable
        {
            get
            {
                FNIsReusable delegateForFunctionPointer = this.GetProcDelegate<FNIsReusable>(18);
                // Short-circuit evaluation skips the native call when no delegate exists and
                // yields false.
                return ((delegateForFunctionPointer != null) && delegateForFunctionPointer.Invoke(m_hHandle));
            }
        }
        public long pts
        {
            get
            {
                FNGetPts delegateForFunctionPointer = this.GetProcDelegate<FNGetPts>(20);
                if (delegateForFunctionPointer != null)
                {
                    return delegateForFunctionPointer.Invoke(m_hHandle);
                }
                // The getter and setter use separate delegates. If the setter's delegate is
                // missing, the write is silently skipped, so a later read can still return the old
                // value or 0.
                return 0L;
            }
            set
            {
                FNSetPts delegateForFunctionPointer = this.GetProcDelegate<FNSetPts>(19);
                if (delegateForFunctionPointer != null)
                {
                    delegateForFunctionPointer.Invoke(m_hHandle, value);
                }
            }
        }
        public long Duration
        {
            get
            {
                FNGetDuration delegateForFunctionPointer = this.GetProcDelegate<FNGetDuration>(22);
                if (delegateForFunctionPointer != null)
                {
                    return delegateForFunctionPointer.Invoke(m_hHandle);
                }
                return 0L;
            }
            set
            {
                FNSetDuration delegateForFunctionPointer = this.GetProcDelegate<FNSetDuration>(21);
                if (delegateForFunctionPointer != null)
                {
                    delegateForFunctionPointer.Invoke(m_hHandle, value);
                }
            }
        }
        /// <summary>
        /// data starts as null and is filled only when a non-zero pointer comes back, so callers
        /// should check ret and data together.
        /// </summary>
        public AMF_RESULT Duplicate(AMF_MEMORY_TYPE type, out AMFData data)
        {
            AMF_RESULT ret = AMF_RESULT.UNEXPECTED;
            data = null;
            FNDuplicate delegateForFunctionPointer = this.GetProcDelegate<FNDuplicate>(14);
            if (delegateForFunctionPointer != null)
            {
                IntPtr ptr;
                ret = delegateForFunctionPointer.Invoke(m_hHandle, type, out ptr);
                if (ptr != IntPtr.Zero)
                {
                    // The copy is a plain AMFData whose handle is set directly, so it exposes only
                    // AMFData members even when the source is a surface or buffer.
                    data = new AMFData();
                    data.m_hHandle = ptr;
                }
            }
            return ret;
        }
        /// <summary>
        /// Convert and Interop act on this object in place, unlike Duplicate, which yields a new
        /// wrapper; only the result code comes back.
        /// </summary>
        public AMF_RESULT Convert(AMF_MEMORY_TYPE type)
        {
            AMF_RESULT ret = AMF_RESULT.UNEXPECTED;
            FNConvert delegateForFunctionPointer = this.GetProcDelegate<FNConvert>(15);
            if (delegateForFunctionPointer != null)
            {
                ret = delegateForFunctionPointer.Invoke(m_hHandle, type);
            }
            return ret;
        }
        public AMF_RESULT Interop(AMF_MEMORY_TYPE type)
        {
            AMF_RESULT ret = AMF_RESULT.UNEXPECTED;
            FNInterop delegateForFunctionPointer = this.GetProcDelegate<FNInterop>(16);
            if (delegateForFunctionPointer != null)
            {
                ret = delegateForFunctionPointer.Invoke(m_hHandle, type);
            }
            return ret;
        }

        private delegate AMF_RESULT FNConvert(IntPtr p, AMF_MEMORY_TYPE type);

        private delegate AMF_RESULT FNDuplicate(IntPtr p, AMF_MEMORY_TYPE type, out IntPtr ppData);

        private delegate AMF_DATA_TYPE FNGetDataType(IntPtr p);

        private delegate long FNGetDuration(IntPtr p);

        private delegate AMF_MEMORY_TYPE FNGetMemoryType(IntPtr p);

        private delegate long FNGetPts(IntPtr p);

        private delegate AMF_RESULT FNInterop(IntPtr p, AMF_MEMORY_TYPE type);

        private delegate bool FNIsReusable(IntPtr p);

        private delegate void FNSetDuration(IntPtr p, long duration);

        private delegate void FNSetPts(IntPtr p, long pts);
    }
}
