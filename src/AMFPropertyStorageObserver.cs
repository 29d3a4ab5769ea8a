/*
 * Callback contract that receives the name of a changed property, marshaled as a wide-character
 * string.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace AMF
{
    //=========================

    // AMFPropertyStorageObserver

    //=========================

    [ComVisible(false)]

    public interface AMFPropertyStorageObserver

    {

        /// <summary>
        /// PreserveSig exports the signature exactly as declared.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        void OnPropertyChanged([In, MarshalAs(UnmanagedType.LPWStr)]string name);  // name of changed property

    }
}
