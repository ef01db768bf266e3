// Stand-in for the native C runtime's start-up and shut-down of the library, which
// Elnovex.NXDL/Module1.cs drives: the start-up context (c.LanguageSupport, NativeContextHandle), the
// init lock kept through a GCHandle, the process and app-domain exit lists (blocks whose
// addresses are kept encoded with a per-process cookie), the start-up state flags and counts,
// ecc (initialise: the exit lists, the native part, and OnDomainUnload registered with
// c.ModuleUninitializer), ecd/ecf (free the app domain's and then the process's exit lists),
// the load errors (ebd/ebe), array destruction (__ehvec_dtor) and the exception-pointer
// destroy. The process list runs at exit what _atexit_m (stubs/VIDEO.Native.cs) adds to it; there
// are no native streams for _cexit to flush.
using System;
using System.Runtime.InteropServices;

namespace c
{
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct LanguageSupport
    {
        private long slot;
    }

    /// <summary>
    /// A type of this library's module.
    /// </summary>
    internal sealed class ThisModule
    {
    }
}

/// <summary>
/// The GCHandle of the start-up context's message.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct NativeContextHandle
{
    private long slot;
}

internal enum __scrt_native_startup_state
{
    uninitialized,
    initializing,
    initialized
}

namespace NativeLayouts
{
    internal static unsafe class NativeMethods
    {
        internal static void __ExceptionPtrDestroy(exception_ptr* p)
        {
            Module1.__ExceptionPtrDestroy(p);
        }
    }
}

internal unsafe partial class Module1
{
    internal static int ActiveCount;
    internal static int AtExitRegistered;
    internal static int CookieCount;
    internal static void* CookieHandle;
    internal static bool dek;
    internal static bool den;
    internal static bool deq;
    internal static int del;
    // Exit lists are kept as plain pointers: Mono 6.8 fails on fields of function-pointer types.
    internal static void* dgu;
    internal static void* dgy;
    internal static ulong dgv;
    internal static void* __onexitbegin_app_domain;
    internal static void* __onexitend_app_domain;
    internal static ulong __exit_list_size_app_domain;
    internal static __scrt_native_startup_state __scrt_current_native_startup_state;
    private static readonly long s_pointerCookie = new Random().Next(1, int.MaxValue) * 8L;

    internal static void* EncodePointer(void* p)
    {
        return (void*)((long)p ^ s_pointerCookie);
    }

    internal static void* DecodePointer(void* p)
    {
        return EncodePointer(p);
    }

    /// <summary>
    /// Initialises the module once its count is taken: the exit lists, the native part, and the
    /// app domain's unload.
    /// </summary>
    internal static void ecc(c.LanguageSupport* context)
    {
        __scrt_current_native_startup_state = __scrt_native_startup_state.initializing;
        _initatexit_m();
        _initatexit_app_domain();
        dek = den = deq = true;
        __scrt_current_native_startup_state = __scrt_native_startup_state.initialized;
        AtExitRegistered = 1;
        c.ModuleUninitializer._ModuleUninitializer.AddHandler(new EventHandler(OnDomainUnload));
    }

    /// <summary>
    /// The app domain's exit list ends.
    /// </summary>
    internal static void ecd()
    {
        FreeExitList(ref __onexitbegin_app_domain, ref __onexitend_app_domain);
    }

    /// <summary>
    /// The last app domain is gone: the process's native part ends.
    /// </summary>
    internal static void ecf()
    {
        CleanupOnExit(null);
    }

    /// <summary>
    /// Runs the functions _atexit_m added, the last first, then frees the process's exit list.
    /// </summary>
    internal static void _exit_callback()
    {
        for (void** p = (void**)DecodePointer(dgy); dgu != null && p-- > (void**)DecodePointer(dgu);)
        {
            ((delegate*<void>)DecodePointer(*p))();
        }
        FreeExitList(ref dgu, ref dgy);
    }

    private static void FreeExitList(ref void* begin, ref void* end)
    {
        if (begin != null)
        {
            Marshal.FreeHGlobal((IntPtr)DecodePointer(begin));
        }
        begin = end = null;
    }

    internal static void _cexit()
    {
    }

    internal static void ebd(Exception innerException, Exception nestedException)
    {
        throw new c.ModuleLoadExceptionHandlerException(c.ModuleLoadException.Nested, innerException, nestedException);
    }

    internal static void ebe(string message, Exception innerException)
    {
        throw new c.ModuleLoadException(message, innerException);
    }

    /// <summary>
    /// The init lock object: set, read, freed.
    /// </summary>
    internal static void ecs(object value)
    {
        CookieHandle = GCHandle.ToIntPtr(GCHandle.Alloc(value)).ToPointer();
    }

    internal static object ect()
    {
        return CookieHandle != null ? GCHandle.FromIntPtr((IntPtr)CookieHandle).Target : null;
    }

    internal static void ecu()
    {
        if (CookieHandle != null)
        {
            GCHandle.FromIntPtr((IntPtr)CookieHandle).Free();
            CookieHandle = null;
        }
    }

    /// <summary>
    /// Destroys count elements of size bytes at ptr, the last first.
    /// </summary>
    internal static void __ehvec_dtor(void* ptr, ulong size, ulong count, delegate*<void*, void> destructor)
    {
        for (ulong i = count; i-- > 0;)
        {
            destructor((byte*)ptr + i * size);
        }
    }

    /// <summary>
    /// Drops the exception an exception_ptr holds: nothing native is thrown here, so its two
    /// words are cleared.
    /// </summary>
    internal static void __ExceptionPtrDestroy(void* p)
    {
        ((long*)p)[0] = 0;
        ((long*)p)[1] = 0;
    }
}
