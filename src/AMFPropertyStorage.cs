/*
 * Wraps a native property store reached through a handle, letting callers read and write named
 * values of a fixed set of types. Every operation fetches a function from a numbered slot with
 * GetProcDelegate and calls it with m_hHandle. When no function comes back, the operation falls
 * back to UNEXPECTED, 0, false, null or an empty string. Values cross the boundary in
 * AMFVariantStruct, a tagged union. Setters fill one and pass it in, while getters copy out the
 * field matching the returned tag and then hand the variant to AMFVariantClear, which frees
 * strings and releases interface references.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace AMF
{
    /// <summary>
    /// Each member below resolves its native function from a fixed slot number: 3 set, 4 get, 5
    /// has, 6 count, 7 get-at, 8 clear, 9 add-to, 10 copy-to, 11 and 12 observers. Changing a
    /// number sends the call to a different native function, which may have a different signature.
    /// </summary>
    [ComVisible(false)]
    [Guid("C7CEC05B-CFB9-48AF-ACE3-F68DF8395FE3")]
    public class AMFPropertyStorage : AMFInterface
    {
        /// <summary>
        /// Tags run in sequence from EMPTY = 0 to FLOAT_VECTOR4D = 17 and are compared with the
        /// type field the native side writes. Inserting or reordering members would misread every
        /// tag after the change.
        /// </summary>
        private enum AMF_VARIANT_TYPE
        {
            EMPTY = 0,
            BOOL,
            INT64,
            /// <summary>
            /// DOUBLE, COLOR and the FLOAT_SIZE through FLOAT_VECTOR4D tags have no branch in the
            /// indexers below, so those properties read back as null there.
            /// </summary>
            DOUBLE,
            RECT,
            SIZE,
            POINT,
            RATE,
            RATIO,
            COLOR,
            STRING,
            WSTRING,
            INTERFACE,
            FLOAT,
            FLOAT_SIZE,
            FLOAT_POINT2D,
            FLOAT_POINT3D,
            FLOAT_VECTOR4D
        };

        // prototypes
        private delegate int FNAcquire(IntPtr p);

        /// <summary>
        /// Arguments go in this order: source handle, destination handle, then the overwrite flag
        /// and the deep flag, matching the public AddTo.
        /// </summary>
        private delegate AMF_RESULT FNAddTo(IntPtr pThis, IntPtr pDest, bool overwrite, bool deep);

        private delegate AMF_RESULT FNClear(IntPtr pThis);

        private delegate AMF_RESULT FNCopyTo(IntPtr pThis, IntPtr pDest, bool deep);

        /// <summary>
        /// The name goes out as a null-terminated UTF-16 pointer, and the variant comes back
        /// through out. Whatever the variant owns must later be handed to AMFVariantClear.
        /// </summary>
        private delegate AMF_RESULT FNGetProperty(IntPtr pThis, [MarshalAs(UnmanagedType.LPWStr)] string name, out AMFVariantStruct pValue);

        /// <summary>
        /// The caller supplies a StringBuilder plus its capacity as nameSize. That capacity is the
        /// only buffer size the native side is told when it writes the property name.
        /// </summary>
        private delegate AMF_RESULT FNGetPropertyAt(IntPtr pThis, int index, [In, Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder name, int nameSize, out AMFVariantStruct pValue);

        private delegate int FNGetPropertyCount(IntPtr pThis);

        private delegate bool FNHasProperty(IntPtr pThis, [MarshalAs(UnmanagedType.LPWStr)] string name);

        private delegate int FNRelease(IntPtr p);

        /// <summary>
        /// The managed observer is converted to a native pointer by AMFObserverMarshaler using the
        /// given cookie string, not by default marshaling.
        /// </summary>
        private delegate void FNRemoveObserver(IntPtr pThis, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(AMFObserverMarshaler), MarshalCookie = "AMFPropertyStorageObserver")] AMFPropertyStorageObserver pObserver);

        /// <summary>
        /// The variant is passed by value, and any string buffer it points to is kept alive only
        /// until this call returns.
        /// </summary>
        private delegate AMF_RESULT FNSetProperty(IntPtr pThis, [MarshalAs(UnmanagedType.LPWStr)] string name, AMFVariantStruct value);

        private delegate void FNAddObserver(IntPtr pThis, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(AMFObserverMarshaler), MarshalCookie = "AMFPropertyStorageObserver")] AMFPropertyStorageObserver pObserver);
        // prototypes

        // inner class
        private class AMFInterfaceInl : AMFInterface
        {
            /// <summary>
            /// Stores a raw interface pointer taken from a variant. The getters call Acquire on the
            /// pointer before wrapping it, so the wrapper holds a reference of its own.
            /// </summary>
            public AMFInterfaceInl(IntPtr handle)
            {
                m_hHandle = handle;
            }
        }
        // inner class

        [StructLayout(LayoutKind.Explicit)]
        [ComVisible(false)]
        private struct AMFVariantStruct
        {
            /// <summary>
            /// The tag sits at offset 0, and every value field overlays the same bytes from offset
            /// 8. Only the field named by type is meaningful, and writing one field overwrites the
            /// others.
            /// </summary>
            [FieldOffset(0)]
            public AMF_VARIANT_TYPE type;

            /// <summary>
            /// A bool field in a marshaled struct defaults to a 4-byte BOOL, so it occupies the
            /// first four bytes of the union area.
            /// </summary>
            [FieldOffset(8)]
            public bool boolValue;
            [FieldOffset(8)]
            public Int64 int64Value;
            [FieldOffset(8)]
            public double doubleValue;
            /// <summary>
            /// stringValue and wstringValue share the same pointer slot; the tag decides whether it
            /// is read as ANSI or UTF-16 text.
            /// </summary>
            [FieldOffset(8)]
            public IntPtr stringValue;
            [FieldOffset(8)]
            public IntPtr wstringValue;
            /// <summary>
            /// The first pointer-sized word of this object is read as the address of its function
            /// table. Below, slot 0 of that table is called as Acquire and slot 1 as Release.
            /// </summary>
            [FieldOffset(8)]
            public IntPtr pInterface;
            [FieldOffset(8)]
            public AMFRect rectValue;
            [FieldOffset(8)]
            public AMFSize sizeValue;
            [FieldOffset(8)]
            public AMFPoint pointValue;
            [FieldOffset(8)]
            public AMFRate rateValue;
            [FieldOffset(8)]
            public AMFRatio ratioValue;
            [FieldOffset(8)]
            public AMFColor colorValue;
            [FieldOffset(8)]
            public float floatValue;
        }

        /// <summary>
        /// Sets no handle itself; every call below passes m_hHandle, held by the base class, to the
        /// native function.
        /// </summary>
        public AMFPropertyStorage()
        {
        }

        // properties
        public object this[int index]
        {
            // The index is first checked against Count, which is a separate native call, so -1 or
            // Count throws IndexOutOfRangeException. A missing slot-7 function instead returns
            // null.
            get
            {
                object value = null;
                if (index < 0 || index >= Count)
                    throw new IndexOutOfRangeException();

                FNGetPropertyAt ptr = GetProcDelegate<FNGetPropertyAt>(7);
                if (ptr == null)
                    return value;

                AMFVariantStruct s;
                // The name is fetched into a 256-character buffer only because the slot-7 call
                // requires one; the indexer returns only the value.
                StringBuilder name = new StringBuilder(256);
                // On any result other than OK, nothing is cleared and null is returned.
                if (ptr(m_hHandle, index, name, name.Capacity, out s) == AMF_RESULT.OK)
                {
                    // A null string pointer maps to an empty string, so an empty stored text and a
                    // missing buffer read the same.
                    if (s.type == AMF_VARIANT_TYPE.WSTRING)
                        if (s.wstringValue != IntPtr.Zero)
                            value = Marshal.PtrToStringUni(s.wstringValue);
                        else
                            value = "";
                    if (s.type == AMF_VARIANT_TYPE.STRING)
                        if (s.stringValue != IntPtr.Zero)
                            value = Marshal.PtrToStringAnsi(s.stringValue);
                        else
                            value = "";
                    // Each tag has its own if and at most one can match. Tags with no branch leave
                    // value null but the variant still reaches AMFVariantClear.
                    if (s.type == AMF_VARIANT_TYPE.INT64)
                        value = s.int64Value;
                    if (s.type == AMF_VARIANT_TYPE.RATE)
                        value = s.rateValue;
                    if (s.type == AMF_VARIANT_TYPE.SIZE)
                        value = s.sizeValue;
                    if (s.type == AMF_VARIANT_TYPE.FLOAT)
                        value = s.floatValue;
                    if (s.type == AMF_VARIANT_TYPE.BOOL)
                        value = s.boolValue;
                    if (s.type == AMF_VARIANT_TYPE.RECT)
                        value = s.rectValue;
                    if (s.type == AMF_VARIANT_TYPE.RATIO)
                        value = s.ratioValue;
                    if (s.type == AMF_VARIANT_TYPE.POINT)
                        value = s.pointValue;
                    // An INTERFACE tag with a null pointer leaves value null.
                    if (s.type == AMF_VARIANT_TYPE.INTERFACE && s.pInterface != IntPtr.Zero)
                    {
                        value = new AMFInterfaceInl(s.pInterface);

                        // Offset IntPtr.Size * 0 from the table address is the first entry, which
                        // is called as Acquire.
                        IntPtr vtblPointer = Marshal.ReadIntPtr(s.pInterface);
                        if (vtblPointer != IntPtr.Zero)
                        {
                            IntPtr funcAddr = IntPtr.Add(vtblPointer, IntPtr.Size * 0);
                            IntPtr ptrAcquire = Marshal.ReadIntPtr(funcAddr, 0);
                            if (ptrAcquire != IntPtr.Zero)
                            {
                                FNAcquire acquire = (FNAcquire)Marshal.GetDelegateForFunctionPointer(ptrAcquire, typeof(FNAcquire));
                                // Acquire runs before AMFVariantClear calls Release, so the
                                // reference carried in the variant passes to the AMFInterfaceInl
                                // instead of being dropped. Reversing the two steps could release
                                // the last reference while the wrapper still points at the object.
                                acquire(s.pInterface);
                            }
                        }
                    }

                    // Frees a returned string buffer or releases the interface reference the
                    // variant carried. By this point value already holds a managed copy or the
                    // acquired wrapper.
                    AMFVariantClear(s);
                }
                return value;
            }
        }

        public object this[string name]
        {
            // Converts values the same way as the positional indexer, but looks them up by name
            // through the private GetProperty. An unknown name or any non-OK result gives null
            // rather than an exception.
            get
            {
                object value = null;

                AMFVariantStruct s;
                if (GetProperty(name, out s) == AMF_RESULT.OK)
                {
                    if (s.type == AMF_VARIANT_TYPE.WSTRING)
                        if (s.wstringValue != IntPtr.Zero)
                            value = Marshal.PtrToStringUni(s.wstringValue);
                        else
                            value = "";
                    if (s.type == AMF_VARIANT_TYPE.STRING)
                        if (s.stringValue != IntPtr.Zero)
                            value = Marshal.PtrToStringAnsi(s.stringValue);
                        else
                            value = "";
                    if (s.type == AMF_VARIANT_TYPE.INT64)
                        value = s.int64Value;
                    if (s.type == AMF_VARIANT_TYPE.RATE)
                        value = s.rateValue;
                    if (s.type == AMF_VARIANT_TYPE.SIZE)
                        value = s.sizeValue;
                    if (s.type == AMF_VARIANT_TYPE.FLOAT)
                        value = s.floatValue;
                    if (s.type == AMF_VARIANT_TYPE.BOOL)
                        value = s.boolValue;
                    if (s.type == AMF_VARIANT_TYPE.RECT)
                        value = s.rectValue;
                    if (s.type == AMF_VARIANT_TYPE.RATIO)
                        value = s.ratioValue;
                    if (s.type == AMF_VARIANT_TYPE.POINT)
                        value = s.pointValue;

                    // Uses the same Acquire-then-clear order as the positional indexer, for the
                    // same reason.
                    if (s.type == AMF_VARIANT_TYPE.INTERFACE && s.pInterface != IntPtr.Zero)
                    {
                        value = new AMFInterfaceInl(s.pInterface);

                        IntPtr vtblPointer = Marshal.ReadIntPtr(s.pInterface);
                        if (vtblPointer != IntPtr.Zero)
                        {
                            IntPtr funcAddr = IntPtr.Add(vtblPointer, IntPtr.Size * 0);
                            IntPtr ptrAcquire = Marshal.ReadIntPtr(funcAddr, 0);
                            if (ptrAcquire != IntPtr.Zero)
                            {
                                FNAcquire acquire = (FNAcquire)Marshal.GetDelegateForFunctionPointer(ptrAcquire, typeof(FNAcquire));
                                acquire(s.pInterface);
                            }
                        }
                    }

                    AMFVariantClear(s);
                }

                return value;
            }
            // Hands the value to the SetProperty overload of its type; an int goes as Int64.
            set
            {
                // An AMFPropertyStorage value is an AMFInterface, so it is stored as INTERFACE. A
                // null or a type with no branch, such as double, matches nothing: no property is
                // set and no result is reported.
                if (value is string)
                    SetProperty(name, (string)value);
                else if (value is Int64 || value is int)
                    SetProperty(name, System.Convert.ToInt64(value));
                else if (value is IntPtr)
                    SetProperty(name, (IntPtr)value);
                else if (value is AMFRate)
                    SetProperty(name, (AMFRate)value);
                else if (value is AMFSize)
                    SetProperty(name, (AMFSize)value);
                else if (value is AMFInterface)
                    SetProperty(name, (AMFInterface)value);
                else if (value is float)
                    SetProperty(name, (float)value);
                else if (value is bool)
                    SetProperty(name, (bool)value);
                else if (value is AMFRect)
                    SetProperty(name, (AMFRect)value);
                else if (value is AMFRatio)
                    SetProperty(name, (AMFRatio)value);
                else if (value is AMFPoint)
                    SetProperty(name, (AMFPoint)value);
            }
        }
        /// <summary>
        /// Returns 0 when the slot-6 function is missing. The positional indexer then throws for
        /// every index, and GetPropertyName returns an empty string.
        /// </summary>
        public int Count
        {
            get
            {
                FNGetPropertyCount ptr = GetProcDelegate<FNGetPropertyCount>(6);
                if (ptr != null)
                    return ptr(m_hHandle);
                return 0;
            }
        }

        /// <summary>
        /// Frees what a variant returned by the native side owns. STRING and WSTRING buffers go to
        /// FreeCoTaskMem, and interface pointers get their table's second entry called as Release.
        /// Other tags own nothing and pass through. The method returns OK on every path.
        /// </summary>
        private AMF_RESULT AMFVariantClear(AMFVariantStruct s)
        {
            if (s.type == AMF_VARIANT_TYPE.STRING && s.stringValue != IntPtr.Zero)
                Marshal.FreeCoTaskMem(s.stringValue);
            if (s.type == AMF_VARIANT_TYPE.WSTRING && s.wstringValue != IntPtr.Zero)
                Marshal.FreeCoTaskMem(s.wstringValue);
            if (s.type == AMF_VARIANT_TYPE.INTERFACE && s.pInterface != IntPtr.Zero)
            {
                IntPtr vtblPointer = Marshal.ReadIntPtr(s.pInterface);
                if (vtblPointer != IntPtr.Zero)
                {
                    // IntPtr.Size * 1 selects the second table entry: byte offset 8 in a 64-bit
                    // process, 4 in a 32-bit one.
                    IntPtr funcAddr = IntPtr.Add(vtblPointer, IntPtr.Size * 1);
                    IntPtr ptrRelease = Marshal.ReadIntPtr(funcAddr, 0);
                    if (ptrRelease != IntPtr.Zero)
                    {
                        FNRelease release = (FNRelease)Marshal.GetDelegateForFunctionPointer(ptrRelease, typeof(FNRelease));
                        release(s.pInterface);
                    }
                }
                s.pInterface = IntPtr.Zero;
            }
            s.type = AMF_VARIANT_TYPE.EMPTY;

            return AMF_RESULT.OK;
        }

        /// <summary>
        /// Starts the out variant as EMPTY with a zero pointer. A missing slot-4 function therefore
        /// returns UNEXPECTED with a variant that AMFVariantClear treats as owning nothing.
        /// </summary>
        private AMF_RESULT GetProperty(string name, out AMFVariantStruct s)
        {
            AMF_RESULT ret = AMF_RESULT.UNEXPECTED;

            s = new AMFVariantStruct();
            s.type = AMF_VARIANT_TYPE.EMPTY;
            s.pInterface = IntPtr.Zero;

            FNGetProperty ptr = GetProcDelegate<FNGetProperty>(4);
            if (ptr != null)
                ret = ptr(m_hHandle, name, out s);

            return ret;
        }

        /// <summary>
        /// Stores text as WSTRING by copying it into a UTF-16 CoTaskMem buffer, which is freed as
        /// soon as the native call returns. A null string yields a zero pointer, which the getters
        /// read back as an empty string.
        /// </summary>
        public AMF_RESULT SetProperty(string name, string value)
        {
            AMF_RESULT ret = AMF_RESULT.UNEXPECTED;

            FNSetProperty ptr = GetProcDelegate<FNSetProperty>(3);
            if (ptr != null)
            {
                AMFVariantStruct s = new AMFVariantStruct();
                s.type = AMF_VARIANT_TYPE.WSTRING;
                s.wstringValue = Marshal.StringToCoTaskMemUni(value);
                ret = ptr(m_hHandle, name, s);
                if (s.wstringValue != IntPtr.Zero)
                    Marshal.FreeCoTaskMem(s.wstringValue);
            }

            return ret;
        }

        /// <summary>
        /// Each typed setter follows one shape: fetch slot 3, fill a fresh variant with one tag and
        /// one field, and call it. If the function is missing, the setter returns UNEXPECTED.
        /// </summary>
        public AMF_RESULT SetProperty(string name, Int64 value)
        {
            AMF_RESULT ret = AMF_RESULT.UNEXPECTED;

            FNSetProperty ptr = GetProcDelegate<FNSetProperty>(3);
            if (ptr != null)
            {
                AMFVariantStruct s = new AMFVariantStruct();
                s.type = AMF_VARIANT_TYPE.INT64;
                s.int64Value = value;
                ret = ptr(m_hHandle, name, s);
            }

            return ret;
        }
        /// <summary>
        /// A pointer is stored as INT64, not INTERFACE, so no reference is taken. For example,
        /// 0x1000 is stored as 4096 and read back by GetProperty(string, out IntPtr).
        /// </summary>
        public AMF_RESULT SetProperty(string name, IntPtr value)
        {
            AMF_RESULT ret = AMF_RESULT.UNEXPECTED;

            FNSetProperty ptr = GetProcDelegate<FNSetProperty>(3);
            if (ptr != null)
            {
                AMFVariantStruct s = new AMFVariantStruct();
                s.type = AMF_VARIANT_TYPE.INT64;
                s.int64Value = value.ToInt64();
                ret = ptr(m_hHandle, name, s);
            }

            return ret;
        }
        public AMF_RESULT SetProperty(string name, AMFRate value)
        {
            AMF_RESULT ret = AMF_RESULT.UNEXPECTED;

            FNSetProperty ptr = GetProcDelegate<FNSetProperty>(3);
            if (ptr != null)
            {
                AMFVariantStruct s = new AMFVariantStruct();
                s.type = AMF_VARIANT_TYPE.RATE;
                s.rateValue = value;
                ret = ptr(m_hHandle, name, s);
            }

            return ret;
        }
        public AMF_RESULT SetProperty(string name, AMFSize value)
        {
            AMF_RESULT ret = AMF_RESULT.UNEXPECTED;

            FNSetProperty ptr = GetProcDelegate<FNSetProperty>(3);
            if (ptr != null)
            {
                AMFVariantStruct s = new AMFVariantStruct();
                s.type = AMF_VARIANT_TYPE.SIZE;
                s.sizeValue = value;
                ret = ptr(m_hHandle, name, s);
            }

            return ret;
        }
        /// <summary>
        /// The handle is passed without calling Acquire. A null wrapper sends INTERFACE with a zero
        /// pointer, which the typed getter returns as null with OK.
        /// </summary>
        public AMF_RESULT SetProperty(string name, AMFInterface value)
        {
            AMF_RESULT ret = AMF_RESULT.UNEXPECTED;

            FNSetProperty ptr = GetProcDelegate<FNSetProperty>(3);
            if (ptr != null)
            {
                AMFVariantStruct s = new AMFVariantStruct();
                s.type = AMF_VARIANT_TYPE.INTERFACE;
                s.pInterface = value != null ? value.Handle : IntPtr.Zero;
                ret = ptr(m_hHandle, name, s);
            }

            return ret;
        }
        public AMF_RESULT SetProperty(string name, float value)
        {
            AMF_RESULT ret = AMF_RESULT.UNEXPECTED;

            FNSetProperty ptr = GetProcDelegate<FNSetProperty>(3);
            if (ptr != null)
            {
                AMFVariantStruct s = new AMFVariantStruct();
                s.type = AMF_VARIANT_TYPE.FLOAT;
                s.floatValue = value;
                ret = ptr(m_hHandle, name, s);
            }

            return ret;
        }
        public AMF_RESULT SetProperty(string name, bool value)
        {
            AMF_RESULT ret = AMF_RESULT.UNEXPECTED;

            FNSetProperty ptr = GetProcDelegate<FNSetProperty>(3);
            if (ptr != null)
            {
                AMFVariantStruct s = new AMFVariantStruct();
                s.type = AMF_VARIANT_TYPE.BOOL;
                s.boolValue = value;
                ret = ptr(m_hHandle, name, s);
            }

            return ret;
        }
        public AMF_RESULT SetProperty(string name, AMFRect value)
        {
            AMF_RESULT ret = AMF_RESULT.UNEXPECTED;

            FNSetProperty ptr = GetProcDelegate<FNSetProperty>(3);
            if (ptr != null)
            {
                AMFVariantStruct s = new AMFVariantStruct();
                s.type = AMF_VARIANT_TYPE.RECT;
                s.rectValue = value;
                ret = ptr(m_hHandle, name, s);
            }

            return ret;
        }
        public AMF_RESULT SetProperty(string name, AMFRatio value)
        {
            AMF_RESULT ret = AMF_RESULT.UNEXPECTED;

            FNSetProperty ptr = GetProcDelegate<FNSetProperty>(3);
            if (ptr != null)
            {
                AMFVariantStruct s = new AMFVariantStruct();
                s.type = AMF_VARIANT_TYPE.RATIO;
                s.ratioValue = value;
                ret = ptr(m_hHandle, name, s);
            }

            return ret;
        }
        public AMF_RESULT SetProperty(string name, AMFPoint value)
        {
            AMF_RESULT ret = AMF_RESULT.UNEXPECTED;

            FNSetProperty ptr = GetProcDelegate<FNSetProperty>(3);
            if (ptr != null)
            {
                AMFVariantStruct s = new AMFVariantStruct();
                s.type = AMF_VARIANT_TYPE.POINT;
                s.pointValue = value;
                ret = ptr(m_hHandle, name, s);
            }

            return ret;
        }
        /// <summary>
        /// Accepts both WSTRING and STRING tags. A null pointer of either kind still returns OK
        /// with an empty string; any other tag gives INVALID_DATA_TYPE and leaves value empty.
        /// </summary>
        public AMF_RESULT GetProperty(string name, out string value)
        {
            AMF_RESULT ret = AMF_RESULT.UNEXPECTED;
            value = "";

            AMFVariantStruct s;
            ret = GetProperty(name, out s);
            if (ret == AMF_RESULT.OK)
            {
                if (s.type == AMF_VARIANT_TYPE.WSTRING)
                {
                    if (s.wstringValue != IntPtr.Zero)
                        value = Marshal.PtrToStringUni(s.wstringValue);
                }
                else if (s.type == AMF_VARIANT_TYPE.STRING)
                {
                    if (s.stringValue != IntPtr.Zero)
                        value = Marshal.PtrToStringAnsi(s.stringValue);
                }
                else
                    ret = AMF_RESULT.INVALID_DATA_TYPE;

                // The typed getters clear the variant whenever the fetch succeeded, including the
                // INVALID_DATA_TYPE case. A string or interface of the wrong type is therefore
                // still freed or released.
                AMFVariantClear(s);
            }

            return ret;
        }

        public AMF_RESULT GetProperty(string name, out Int64 value)
        {
            AMF_RESULT ret = AMF_RESULT.UNEXPECTED;
            value = 0;

            AMFVariantStruct s;
            ret = GetProperty(name, out s);
            if (ret == AMF_RESULT.OK)
            {
                if (s.type == AMF_VARIANT_TYPE.INT64)
                    value = s.int64Value;
                else
                    ret = AMF_RESULT.INVALID_DATA_TYPE;

                AMFVariantClear(s);
            }

            return ret;
        }

        /// <summary>
        /// The counterpart of SetProperty(string, IntPtr). In a 32-bit process, an INT64 outside
        /// Int32 range makes the IntPtr constructor throw OverflowException.
        /// </summary>
        public AMF_RESULT GetProperty(string name, out IntPtr value)
        {
            AMF_RESULT ret = AMF_RESULT.UNEXPECTED;
            value = IntPtr.Zero;

            AMFVariantStruct s;
            ret = GetProperty(name, out s);
            if (ret == AMF_RESULT.OK)
            {
                if (s.type == AMF_VARIANT_TYPE.INT64)
                    value = new IntPtr(s.int64Value);
                else
                    ret = AMF_RESULT.INVALID_DATA_TYPE;

                AMFVariantClear(s);
            }

            return ret;
        }

        /// <summary>
        /// Narrows INT64 with a cast that, in the default unchecked context, keeps the low 32 bits.
        /// For example, 4294967297 becomes 1 and 2147483648 becomes -2147483648.
        /// </summary>
        public AMF_RESULT GetProperty(string name, out int value)
        {
            AMF_RESULT ret = AMF_RESULT.UNEXPECTED;
            value = 0;

            AMFVariantStruct s;
            ret = GetProperty(name, out s);
            if (ret == AMF_RESULT.OK)
            {
                if (s.type == AMF_VARIANT_TYPE.INT64)
                    value = (int)s.int64Value;
                else
                    ret = AMF_RESULT.INVALID_DATA_TYPE;

                AMFVariantClear(s);
            }

            return ret;
        }

        /// <summary>
        /// The struct getters set a zero default first, so value is defined on every failure path;
        /// here it is AMFRate(0, 0).
        /// </summary>
        public AMF_RESULT GetProperty(string name, out AMFRate value)
        {
            AMF_RESULT ret = AMF_RESULT.UNEXPECTED;
            value = new AMFRate(0, 0);

            AMFVariantStruct s;
            ret = GetProperty(name, out s);
            if (ret == AMF_RESULT.OK)
            {
                if (s.type == AMF_VARIANT_TYPE.RATE)
                    value = s.rateValue;
                else
                    ret = AMF_RESULT.INVALID_DATA_TYPE;

                AMFVariantClear(s);
            }

            return ret;
        }

        public AMF_RESULT GetProperty(string name, out AMFSize value)
        {
            AMF_RESULT ret = AMF_RESULT.UNEXPECTED;
            value = new AMFSize(0, 0);

            AMFVariantStruct s;
            ret = GetProperty(name, out s);
            if (ret == AMF_RESULT.OK)
            {
                if (s.type == AMF_VARIANT_TYPE.SIZE)
                    value = s.sizeValue;
                else
                    ret = AMF_RESULT.INVALID_DATA_TYPE;

                AMFVariantClear(s);
            }

            return ret;
        }

        /// <summary>
        /// An INTERFACE tag with a null pointer returns OK with value null. Otherwise the wrapper
        /// is acquired before the clear releases the variant's reference, as in the indexers.
        /// </summary>
        public AMF_RESULT GetProperty(string name, out AMFInterface value)
        {
            AMF_RESULT ret = AMF_RESULT.UNEXPECTED;
            value = null;

            AMFVariantStruct s;
            ret = GetProperty(name, out s);
            if (ret == AMF_RESULT.OK)
            {
                if (s.type == AMF_VARIANT_TYPE.INTERFACE)
                {
                    if (s.pInterface != IntPtr.Zero)
                    {
                        value = new AMFInterfaceInl(s.pInterface);

                        IntPtr vtblPointer = Marshal.ReadIntPtr(s.pInterface);
                        if (vtblPointer != IntPtr.Zero)
                        {
                            IntPtr funcAddr = IntPtr.Add(vtblPointer, IntPtr.Size * 0);
                            IntPtr ptrAcquire = Marshal.ReadIntPtr(funcAddr, 0);
                            if (ptrAcquire != IntPtr.Zero)
                            {
                                FNAcquire acquire = (FNAcquire)Marshal.GetDelegateForFunctionPointer(ptrAcquire, typeof(FNAcquire));
                                acquire(s.pInterface);
                            }
                        }
                    }
                }
                else
                    ret = AMF_RESULT.INVALID_DATA_TYPE;

                AMFVariantClear(s);
            }

            return ret;
        }

        /// <summary>
        /// Only the FLOAT tag matches; a DOUBLE property gives INVALID_DATA_TYPE rather than a
        /// converted value.
        /// </summary>
        public AMF_RESULT GetProperty(string name, out float value)
        {
            AMF_RESULT ret = AMF_RESULT.UNEXPECTED;
            value = 0;

            AMFVariantStruct s;
            ret = GetProperty(name, out s);
            if (ret == AMF_RESULT.OK)
            {
                if (s.type == AMF_VARIANT_TYPE.FLOAT)
                    value = s.floatValue;
                else
                    ret = AMF_RESULT.INVALID_DATA_TYPE;

                AMFVariantClear(s);
            }

            return ret;
        }
        public AMF_RESULT GetProperty(string name, out bool value)
        {
            AMF_RESULT ret = AMF_RESULT.UNEXPECTED;
            value = false;

            AMFVariantStruct s;
            ret = GetProperty(name, out s);
            if (ret == AMF_RESULT.OK)
            {
                if (s.type == AMF_VARIANT_TYPE.BOOL)
                    value = s.boolValue;
                else
                    ret = AMF_RESULT.INVALID_DATA_TYPE;

                AMFVariantClear(s);
            }

            return ret;
        }

        public AMF_RESULT GetProperty(string name, out AMFRect value)
        {
            AMF_RESULT ret = AMF_RESULT.UNEXPECTED;
            value = new AMFRect(0, 0, 0, 0);

            AMFVariantStruct s;
            ret = GetProperty(name, out s);
            if (ret == AMF_RESULT.OK)
            {
                if (s.type == AMF_VARIANT_TYPE.RECT)
                    value = s.rectValue;
                else
                    ret = AMF_RESULT.INVALID_DATA_TYPE;

                AMFVariantClear(s);
            }

            return ret;
        }

        public AMF_RESULT GetProperty(string name, out AMFRatio value)
        {
            AMF_RESULT ret = AMF_RESULT.UNEXPECTED;
            value = new AMFRatio(0, 0);

            AMFVariantStruct s;
            ret = GetProperty(name, out s);
            if (ret == AMF_RESULT.OK)
            {
                if (s.type == AMF_VARIANT_TYPE.RATIO)
                    value = s.ratioValue;
                else
                    ret = AMF_RESULT.INVALID_DATA_TYPE;

                AMFVariantClear(s);
            }

            return ret;
        }

        public AMF_RESULT GetProperty(string name, out AMFPoint value)
        {
            AMF_RESULT ret = AMF_RESULT.UNEXPECTED;
            value = new AMFPoint(0, 0);

            AMFVariantStruct s;
            ret = GetProperty(name, out s);
            if (ret == AMF_RESULT.OK)
            {
                if (s.type == AMF_VARIANT_TYPE.POINT)
                    value = s.pointValue;
                else
                    ret = AMF_RESULT.INVALID_DATA_TYPE;

                AMFVariantClear(s);
            }

            return ret;
        }
        /// <summary>
        /// Returns false when slot 5 is missing, so a missing function looks the same as a missing
        /// property.
        /// </summary>
        public bool HasProperty(string name)
        {
            FNHasProperty ptr = GetProcDelegate<FNHasProperty>(5);
            if (ptr != null)
                return ptr(m_hHandle, name);
            return false;
        }
        /// <summary>
        /// Unlike the positional indexer, an out-of-range index returns an empty string instead of
        /// throwing. The value fetched with the name is cleared at once, and names come through a
        /// 256-character buffer.
        /// </summary>
        public string GetPropertyName(int index)
        {
            string name = "";
            if (index < 0 || index >= Count)
                return name;

            FNGetPropertyAt ptr = GetProcDelegate<FNGetPropertyAt>(7);
            if (ptr == null)
                return name;

            AMFVariantStruct s;
            StringBuilder tmpName = new StringBuilder(256);
            if (ptr(m_hHandle, index, tmpName, tmpName.Capacity, out s) == AMF_RESULT.OK)
            {
                name = tmpName.ToString();
                AMFVariantClear(s);
            }

            return name;
        }

        /// <summary>
        /// Returns UNEXPECTED when the slot-8 function is missing.
        /// </summary>
        public AMF_RESULT Clear()
        {
            AMF_RESULT ret = AMF_RESULT.UNEXPECTED;

            FNClear ptr = GetProcDelegate<FNClear>(8);
            if (ptr != null)
                ret = ptr(m_hHandle);

            return ret;
        }

        /// <summary>
        /// Defaults to overwriting existing names and copying deeply.
        /// </summary>
        public AMF_RESULT AddTo(AMFPropertyStorage dest)
        {
            return AddTo(dest, true, true);
        }

        public AMF_RESULT AddTo(AMFPropertyStorage dest, bool overwrite)
        {
            return AddTo(dest, overwrite, true);
        }

        /// <summary>
        /// dest is dereferenced for its handle, so a null dest throws NullReferenceException once
        /// the slot-9 function is found. If that function is missing, the method returns UNEXPECTED
        /// without touching dest.
        /// </summary>
        public AMF_RESULT AddTo(AMFPropertyStorage dest, bool overwrite, bool deep)
        {
            AMF_RESULT ret = AMF_RESULT.UNEXPECTED;

            FNAddTo ptr = GetProcDelegate<FNAddTo>(9);
            if (ptr != null)
                ret = ptr(m_hHandle, dest.m_hHandle, overwrite, deep);

            return ret;
        }

        /// <summary>
        /// Defaults deep to true.
        /// </summary>
        public AMF_RESULT CopyTo(AMFPropertyStorage dest)
        {
            return CopyTo(dest, true);
        }
        /// <summary>
        /// Follows the same shape as AddTo, using slot 10 and no overwrite flag; a null dest throws
        /// once the function is found.
        /// </summary>
        public AMF_RESULT CopyTo(AMFPropertyStorage dest, bool deep)
        {
            AMF_RESULT ret = AMF_RESULT.UNEXPECTED;

            FNCopyTo ptr = GetProcDelegate<FNCopyTo>(10);
            if (ptr != null)
                ret = ptr(m_hHandle, dest.m_hHandle, deep);

            return ret;
        }

        /// <summary>
        /// Returns nothing, so the caller cannot tell when the slot-11 function is missing. The
        /// observer is converted by AMFObserverMarshaler.
        /// </summary>
        public void AddObserver(AMFPropertyStorageObserver pObserver)
        {
            FNAddObserver ptr = GetProcDelegate<FNAddObserver>(11);
            if (ptr != null)
                ptr(m_hHandle, pObserver);
        }

        /// <summary>
        /// Passes the observer through the same marshaler and cookie as AddObserver; a missing
        /// slot-12 function makes the call do nothing.
        /// </summary>
        public void RemoveObserver(AMFPropertyStorageObserver pObserver)
        {
            FNRemoveObserver ptr = GetProcDelegate<FNRemoveObserver>(12);
            if (ptr != null)
                ptr(m_hHandle, pObserver);
        }
    };

    /// <summary>
    /// Adds only a parameterless constructor and its own Guid attribute; all storage behavior is
    /// inherited from AMFPropertyStorage.
    /// </summary>
    [ComVisible(false)]
    [Guid("16B8958D-E943-4A33-A35A-885AD828F267")]
    public class AMFPropertyStorageEx : AMFPropertyStorage
    {
        public AMFPropertyStorageEx()
        { }
    };
}
