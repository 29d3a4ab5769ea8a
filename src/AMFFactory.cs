/*
 * Entry object that holds a native factory handle, passed to its protected constructor, and
 * creates contexts and components from it. Each returned pointer is wrapped in a private subclass
 * whose only job is to store the handle, so the returned AMFContext or AMFComponent works with
 * that native object. A component is created against a context's Handle and an id string.
 */
namespace AMF
{
    using System;
    using System.Runtime.InteropServices;

    [ComVisible(false)]
    public class AMFFactory : AMFObject
    {
        /// <summary>
        /// Protected, so instances come only from subclasses that already hold a native handle.
        /// </summary>
        protected AMFFactory(IntPtr Handle)
        {
            m_hHandle = Handle;
        }

        ~AMFFactory()
        {
        }

        public AMF_RESULT CreateContext(out AMFContext Context)
        {
            AMF_RESULT ret = AMF_RESULT.UNEXPECTED;
            Context = null;
            FNCreateContext delegateForFunctionPointer = this.GetProcDelegate<FNCreateContext>(0);
            if (delegateForFunctionPointer != null)
            {
                IntPtr ptr;
                ret = delegateForFunctionPointer.Invoke(m_hHandle, out ptr);
                if (ptr != IntPtr.Zero)
                {
                    Context = new AMFContextInl(ptr);
                }
            }
            return ret;
        }

        /// <summary>
        /// Context must be non-null because its Handle is read without a check. id is marshalled as
        /// a wide string (LPWStr), and Component stays null when no pointer comes back.
        /// </summary>
        public AMF_RESULT CreateComponent(AMFContext Context, string id, out AMFComponent Component)
        {
            AMF_RESULT ret = AMF_RESULT.UNEXPECTED;
            Component = null;
            FNCreateComponent delegateForFunctionPointer = this.GetProcDelegate<FNCreateComponent>(1);
            if (delegateForFunctionPointer != null)
            {
                IntPtr ptr;
                ret = delegateForFunctionPointer.Invoke(m_hHandle, Context.Handle, id, out ptr);
                if (ptr != IntPtr.Zero)
                {
                    Component = new AMFComponentInl(ptr);
                }
            }
            return ret;
        }

        /// <summary>
        /// These subclasses exist to store an existing handle, which the public constructors do not
        /// accept.
        /// </summary>
        private class AMFContextInl : AMFContext
        {
            public AMFContextInl(IntPtr handle)
            {
                m_hHandle = handle;
            }
        }

        private class AMFComponentInl : AMFComponent
        {
            public AMFComponentInl(IntPtr handle)
            {
                m_hHandle = handle;
            }
        }

        private delegate AMF_RESULT FNCreateComponent(IntPtr pFactory, IntPtr pContext, [MarshalAs(UnmanagedType.LPWStr)] string id, out IntPtr ppComponent);

        private delegate AMF_RESULT FNCreateContext(IntPtr pFactory, out IntPtr ppContext);
    }
}
