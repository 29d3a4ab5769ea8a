namespace AMF
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Holds a native object pointer; the object starts with a pointer to its function table.
    /// </summary>
    [ComVisible(false)]
    public class AMFObject
    {
        protected IntPtr m_hHandle;

        /// <summary>
        /// Setting the handle rewraps a native object, for example an output AMFData as an
        /// AMFBuffer.
        /// </summary>
        public IntPtr Handle
        {
            get
            {
                return m_hHandle;
            }
            set
            {
                m_hHandle = value;
            }
        }

        /// <summary>
        /// Returns the function at slot of the native function table as a delegate of type T, or
        /// null when the handle, the table or the slot is null.
        /// </summary>
        protected T GetProcDelegate<T>(int slot) where T : class
        {
            if (m_hHandle == IntPtr.Zero)
            {
                return null;
            }
            IntPtr table = Marshal.ReadIntPtr(m_hHandle);
            if (table == IntPtr.Zero)
            {
                return null;
            }
            IntPtr function = Marshal.ReadIntPtr(table, slot * IntPtr.Size);
            if (function == IntPtr.Zero)
            {
                return null;
            }
            return Marshal.GetDelegateForFunctionPointer(function, typeof(T)) as T;
        }
    }
}
