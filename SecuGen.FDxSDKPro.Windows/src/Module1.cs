// The module-level helpers that std.exception_ptr calls: an exception_ptr is 8 bytes, copied and cleared as such.
internal static class Module1
{
    internal static unsafe void __ExceptionPtrCopy(void* dst, void* src)
    {
        *(long*)dst = *(long*)src;
    }

    /// <summary>
    /// Only zeroes the 8 bytes; no release call is made here.
    /// </summary>
    internal static unsafe void __ExceptionPtrDestroy(void* ep)
    {
        *(long*)ep = 0;
    }
}
