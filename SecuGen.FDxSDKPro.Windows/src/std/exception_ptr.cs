/*
 * A sequential 8-byte struct marked NativeCppClass that gives managed code the exception_ptr
 * layout. Its two static methods forward copy and destroy to Module1's __ExceptionPtrCopy and
 * __ExceptionPtrDestroy.
 */
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;


namespace std
{
    [NativeCppClass]
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct exception_ptr
    {
        #region Public Methods Declaration

        /// <summary>
        /// Both methods take raw pointers, so callers pass struct addresses from an unsafe context.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public static unsafe void _ExceptionPtrCopy(exception_ptr* dst,
            exception_ptr* src)
        {
            Module1.__ExceptionPtrCopy(dst, src);
        }

        [System.Runtime.CompilerServices.SpecialName]
        public static unsafe void _ExceptionPtrDestroy(exception_ptr* ep)
        {
            Module1.__ExceptionPtrDestroy(ep);
        }

        #endregion
    }
}
