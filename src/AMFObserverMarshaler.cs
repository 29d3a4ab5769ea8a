namespace AMF
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Hands a managed observer to native code as an object whose function table holds the
    /// interface's one method at slot 0, called as (pThis, argument). The cookie names the
    /// interface, so an object that implements two observer interfaces gets one native object for
    /// each. The same observer gives the same native object on every call, and that object lives
    /// as long as the observer does.
    /// </summary>
    [ComVisible(false)]
    internal class AMFObserverMarshaler : ICustomMarshaler
    {
        private static readonly Dictionary<string, AMFObserverMarshaler> s_Marshalers = new Dictionary<string, AMFObserverMarshaler>();
        private readonly string m_Cookie;
        private readonly ConditionalWeakTable<object, NativeObserver> m_Natives = new ConditionalWeakTable<object, NativeObserver>();

        private AMFObserverMarshaler(string cookie)
        {
            this.m_Cookie = cookie;
        }

        public static ICustomMarshaler GetInstance(string cookie)
        {
            lock (s_Marshalers)
            {
                AMFObserverMarshaler marshaler;
                if (!s_Marshalers.TryGetValue(cookie, out marshaler))
                {
                    marshaler = new AMFObserverMarshaler(cookie);
                    s_Marshalers.Add(cookie, marshaler);
                }
                return marshaler;
            }
        }

        public IntPtr MarshalManagedToNative(object ManagedObj)
        {
            if (ManagedObj == null)
            {
                return IntPtr.Zero;
            }
            return this.m_Natives.GetValue(ManagedObj, observer => new NativeObserver(this.Method(observer))).Pointer;
        }

        private FNObserverMethod Method(object observer)
        {
            switch (this.m_Cookie)
            {
                case nameof(AMFSurfaceObserver):
                    return (pThis, pSurface) => ((AMFSurfaceObserver)observer).OnSurfaceDataRelease(pSurface);
                case nameof(AMFBufferObserver):
                    return (pThis, pBuffer) => ((AMFBufferObserver)observer).OnBufferDataRelease(pBuffer);
                default:
                    return (pThis, name) => ((AMFPropertyStorageObserver)observer).OnPropertyChanged(Marshal.PtrToStringUni(name));
            }
        }

        /// <summary>
        /// The native object stays registered on the native side after the call.
        /// </summary>
        public void CleanUpNativeData(IntPtr pNativeData)
        {
        }

        public object MarshalNativeToManaged(IntPtr pNativeData)
        {
            throw new NotSupportedException();
        }

        public void CleanUpManagedData(object ManagedObj)
        {
        }

        public int GetNativeDataSize()
        {
            return -1;
        }

        /// <summary>
        /// Two pointers: the function table, which is the second pointer, and the method.
        /// </summary>
        private class NativeObserver
        {
            private readonly FNObserverMethod m_Method;
            public readonly IntPtr Pointer;

            public NativeObserver(FNObserverMethod method)
            {
                this.m_Method = method;
                this.Pointer = Marshal.AllocHGlobal(2 * IntPtr.Size);
                Marshal.WriteIntPtr(this.Pointer, this.Pointer + IntPtr.Size);
                Marshal.WriteIntPtr(this.Pointer, IntPtr.Size, Marshal.GetFunctionPointerForDelegate(method));
            }

            ~NativeObserver()
            {
                Marshal.FreeHGlobal(this.Pointer);
            }
        }

        private delegate void FNObserverMethod(IntPtr pThis, IntPtr argument);
    }
}
