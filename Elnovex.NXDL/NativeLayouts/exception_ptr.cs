/*
 * Gives a 16-byte native exception_ptr a managed shape and destroys it through a native helper.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace NativeLayouts
{
[StructLayout(LayoutKind.Sequential, Size = 16)]
[NativeCppClass]
internal struct exception_ptr
{
    private long longfield_0;
    public static unsafe void DestroyNative(exception_ptr* pointer)
    {
        NativeMethods.__ExceptionPtrDestroy(pointer);
    }
}
}
