/*
 * Tracks the load and unload state of a native module with static fields and counters.
 * InitializeNativeModule stores a default failure message in the context, increments the shared
 * del counter and runs ecc. If that fails, ReleaseContextOnFault undoes the increment and the
 * stored message is reported through ebe. Each context message lives in a GCHandle whose value
 * sits as a 64-bit integer at the start of a NativeContextHandle, so AllocContextHandle must run
 * before SetContextMessage or ReadContextMessage, and FreeContextHandle must run after them. A
 * reference count, CookieCount, and a lock object reached through ect guard the setup of the
 * atexit tables.
 */
using System;
using System.Runtime.CompilerServices;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security;
using System.Runtime.ConstrainedExecution;
using System.Threading;

internal partial class Module1
{
    /// <summary>
    /// Runs _exit_callback first and then clears the flags. _cexit runs and the startup state
    /// returns to uninitialized only while den is set. Clearing den afterwards stops a second call
    /// from running _cexit again. Always returns 0.
    /// </summary>
    [SecurityCritical]
    internal static unsafe int CleanupOnExit(void* cookie)
    {
        // _exit callback..
        _exit_callback();
        Module1.dek = false;
        if (Module1.den)
        {
            // cexit..
            Module1._cexit();

            // we have to change __scrt_current_native_startup_state..
            __scrt_current_native_startup_state = __scrt_native_startup_state.uninitialized;

            Module1.den = false;
        }
        Module1.deq = false;
        return 0;
    }

    [PrePrepareMethod]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SecurityCritical]
    internal static void OnDomainUnload(object sender, System.EventArgs e)
    {
        // Nothing is torn down unless an atexit registration was recorded.
        if (Module1.AtExitRegistered != 0)
        {
            // Exchange sets ActiveCount to 1 and reports the old value, so only the first caller
            // that sees 0 runs the teardown, even when several events arrive at once.
            if (Interlocked.Exchange(ref Module1.ActiveCount, 1) == 0)
            {
                // The result of the decrement is taken before ecd runs, so ecf runs only for the
                // last reference. When del goes from 1 to 0, both ecd and ecf run; when it goes
                // from 2 to 1, only ecd runs.
                bool flag = Interlocked.Decrement(ref Module1.del) == 0;
                Module1.ecd();
                if (flag)
                {
                    Module1.ecf();
                }
            }
        }
    }

    /// <summary>
    /// Undoes the increment made by InitializeNativeModule using the same last-reference rule as
    /// OnDomainUnload, but with no ActiveCount gate. Any exception raised during the teardown goes
    /// to ebd together with the original failure. The bare catch handles throws that are not
    /// Exception objects and passes null in their place.
    /// </summary>
    [SecurityCritical]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [DebuggerStepThrough]
    internal static unsafe void ReleaseContextOnFault(c.LanguageSupport* context, Exception innerException)
    {
        try
        {
            if (Interlocked.Decrement(ref Module1.del) == 0)
            {
                Module1.ecd();
                Module1.ecf();
            }
            else
            {
                Module1.ecd();
            }
        }
        catch (Exception ex)
        {
            Module1.ebd(innerException, ex);
        }
        catch
        {
            Module1.ebd(innerException, null);
        }
    }

    /// <summary>
    /// Reinterprets the language-support pointer as a NativeContextHandle and installs a fresh
    /// GCHandle in its first 8 bytes. It returns the same pointer so calls can be chained.
    /// </summary>
    [SecurityCritical]
    internal static unsafe c.LanguageSupport* AllocateContext(c.LanguageSupport* context)
    {
        Module1.AllocContextHandle((NativeContextHandle*)context);
        return context;
    }

    [SecurityCritical]
    internal static unsafe void FreeContext(c.LanguageSupport* context)
    {
        Module1.FreeContextHandle((NativeContextHandle*)context);
    }

    /// <summary>
    /// Requires the context to have been through AllocateContext, because the message is stored in
    /// and read from the GCHandle held there.
    /// </summary>
    [SecurityCritical]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [DebuggerStepThrough]
    internal static unsafe void InitializeNativeModule(c.LanguageSupport* context)
    {
        bool flag = false;
        RuntimeHelpers.PrepareConstrainedRegions();
        try
        {
            // The failure text is stored before ecc runs, so the message read back in the catch is
            // already set if ecc throws.
            Module1.SetContextMessage((NativeContextHandle*)context, "The C++ module failed to load.\n");
            // The increment happens inside a finally of an empty constrained try, so it cannot be
            // cut off between the increment and setting flag; the flag therefore always matches
            // the counter.
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
            }
            finally
            {
                Interlocked.Increment(ref Module1.del);
                flag = true;
            }
            Module1.ecc(context);
        }
        catch (Exception ex)
        {
            // The counter is rolled back only if it was actually incremented.
            if (flag)
            {
                Module1.ReleaseContextOnFault(context, ex);
            }
            Module1.ebe(Module1.ReadContextMessage((NativeContextHandle*)context), ex);
        }
        catch
        {
            if (flag)
            {
                Module1.ReleaseContextOnFault(context, null);
            }
            Module1.ebe(Module1.ReadContextMessage((NativeContextHandle*)context), (Exception)null);
        }
    }

    /// <summary>
    /// Reads the first 8 bytes as the handle value, converts them back to a GCHandle and returns
    /// its target as a string. Right after AllocContextHandle, with no SetContextMessage yet, this
    /// is null.
    /// </summary>
    [SecuritySafeCritical]
    internal static unsafe string ReadContextMessage(NativeContextHandle* handle)
    {
        IntPtr clrSafePointer;
        clrSafePointer = new IntPtr(*(long*)handle);
        GCHandle gchandle = (GCHandle)clrSafePointer;
        return (string)gchandle.Target;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe NativeContextHandle* SetContextMessage(NativeContextHandle* handle, string t)
    {
        IntPtr clrSafePointer;
        clrSafePointer = new IntPtr(*(long*)handle);
        GCHandle gchandle = (GCHandle)clrSafePointer;
        // GCHandle is a struct, but setting Target on this copy changes the shared underlying
        // handle. The bytes at the handle pointer stay the same.
        gchandle.Target = t;
        return handle;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe void FreeContextHandle(NativeContextHandle* handle)
    {
        IntPtr clrSafePointer;
        clrSafePointer = new IntPtr(*(long*)handle);
        GCHandle gchandle = (GCHandle)clrSafePointer;

        // The slot is zeroed after the handle is freed, so the freed handle value does not remain
        // in it.
        gchandle.Free(); *(long*)handle = 0L;
    }

    [SecuritySafeCritical]
    [DebuggerStepThrough]
    internal static unsafe NativeContextHandle* AllocContextHandle(NativeContextHandle* handle)
    {
        // Alloc(null) creates a normal handle with no target; its value is then stored as a 64-bit
        // integer.
        IntPtr value = (IntPtr)GCHandle.Alloc(null);
        *(long*)handle = (long)value.ToPointer();
        return handle;
    }

    /// <summary>
    /// Widens the int count to ulong and forwards the call to the ulong overload.
    /// </summary>
    [SecurityCritical]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    internal static unsafe void __ehvec_dtor(void* ptr, ulong size, int count, delegate*<void*, void> destructor)
        => __ehvec_dtor(ptr, size, (ulong)count, destructor);

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe ValueType GetThreadLocalValue()
    {
        // A null CookieHandle yields null. Otherwise the handle is rebuilt from the pointer and
        // the GCHandle struct itself is returned boxed, not its Target.
        if (Module1.CookieHandle != (void*)0L)
        {
            IntPtr intPtr = new IntPtr(Module1.CookieHandle);
            return (ValueType)GCHandle.FromIntPtr(intPtr);
        }
        return null;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe void SetThreadLocalValue(object value)
    {
        // CookieHandle is cleared before ecs receives the new value.
        Module1.CookieHandle = (void*)0L;
        Module1.ecs(value);
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool LockObjectExists()
    {
        return (byte)((Module1.ect() == null) ? 0 : 1) != 0;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void AcquireInitRef()
    {
        // On first use, creates a lock object and resets the count, so the first call leaves
        // CookieCount at 1.
        if (!Module1.LockObjectExists())
        {
            Module1.SetThreadLocalValue(new object());
            Module1.CookieCount = 0;
        }
        Module1.CookieCount = Module1.CookieCount + 1;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void ReleaseInitRef()
    {
        // Two acquires bring the count to 2; the first release brings it to 1, and the second
        // brings it to 0 and calls ecu.
        Module1.CookieCount = Module1.CookieCount + -1;
        if (Module1.CookieCount == 0)
        {
            Module1.ecu();
        }
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void EnterInitLock()
    {
        // Locks on the object returned by ect. Each Enter must be paired with an Exit on the same
        // thread.
        Monitor.Enter(Module1.ect());
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void ExitInitLock()
    {
        Monitor.Exit(Module1.ect());
    }

    /// <summary>
    /// Blocks until the lock is held when the lock object exists. The return value tells the caller
    /// whether an exit is owed.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool TryEnterInitLock()
    {
        bool result = false;
        if (Module1.LockObjectExists())
        {
            Module1.EnterInitLock();
            result = true;
        }
        return result;
    }

    /// <summary>
    /// Decides by whether the lock object exists, not by ownership, so it should only follow a
    /// successful TryEnterInitLock.
    /// </summary>
    [SecurityCritical]
    [DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool ExitInitLockIfHeld()
    {
        bool result = false;
        if (Module1.LockObjectExists())
        {
            Module1.ExitInitLock();
            result = true;
        }
        return result;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool BeginInit()
    {
        // Takes a reference first, then reports whether the lock object is present.
        Module1.AcquireInitRef();
        return Module1.LockObjectExists();
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void EndInit()
    {
        Module1.ReleaseInitRef();
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe int _initatexit_m()
    {
        // Returns 0 and allocates nothing when BeginInit reports no lock object.
        bool flag = Module1.BeginInit();
        int result = 0;
        if (flag)
        {
            // A 256-byte block with a recorded size of 32 gives 8 bytes per slot. The start and
            // end fields begin at the same encoded address.
            IntPtr intPtr = Marshal.AllocHGlobal(256);
            Module1.dgu = (delegate*<void>*)Module1.EncodePointer(intPtr.ToPointer());
            Module1.dgy = Module1.dgu;
            Module1.dgv = 32UL;
            result = 1;
        }
        return result;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe int _initatexit_app_domain()
    {
        bool flag = Module1.BeginInit();
        if (flag)
        {
            IntPtr intPtr = Marshal.AllocHGlobal(256);
            void* ptr;
            // Begin and end point to the same start, so the list begins empty. Unlike
            // _initatexit_m, this returns 1 whatever BeginInit reports.
            Module1.__onexitbegin_app_domain = ptr = (delegate*<void>*)Module1.EncodePointer(intPtr.ToPointer());
            Module1.__onexitend_app_domain = ptr;
            Module1.__exit_list_size_app_domain = 32UL;
        }
        return 1;
    }

    [DebuggerStepThrough]
    internal static ModuleHandle GetThisModuleHandle()
    {
        // Resolves the module that defines c.ThisModule.
        return typeof(c.ThisModule).Module.ModuleHandle;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe delegate*<void*> ResolveMethodPointer(delegate*<void*> methodToken)
    {
        ModuleHandle moduleHandle = Module1.GetThisModuleHandle();
        // The pointer value is treated as a metadata token; only its low 32 bits survive the cast
        // to int. The token is then resolved in this module to obtain a callable function pointer.
        RuntimeMethodHandle runtimeMethodHandle = moduleHandle.ResolveMethodHandle((int)(nint)methodToken);
        IntPtr functionPointer = runtimeMethodHandle.GetFunctionPointer();
        return (delegate*<void*>)functionPointer.ToPointer();
    }
}
