/*
 * Small native-interop helpers for Module1, all working on raw pointers in place.
 * HRESULT_FROM_WIN32 and ThrowIfFailed map and raise Win32 and COM status codes. The checked add
 * and multiply helpers write a result only when it fits, and otherwise return one shared failure
 * code. The ATL and standard-library wrappers treat the first 8 bytes of each object as the value
 * it holds: a BSTR, handle, path or iterator pointer. Assignment helpers copy that slot and return
 * the target pointer so calls can be chained, while the Construct and Release stubs leave memory
 * untouched.
 */
using System.Windows.Forms;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using Elnovex.XDL;
using NativeLayouts;
using XML = Elnovex.XDL.XML;

internal unsafe partial class Module1
{
    /// <summary>
    /// Values zero or below pass through unchanged; others keep their low 16 bits under the 0x8007
    /// Win32 facility prefix, so 5 becomes 0x80070005.
    /// </summary>
    internal static int HRESULT_FROM_WIN32(uint x)
    {
        // Casting to int makes values with the top bit set negative, so 0x80004005 is returned as
        // is; codes that already carry the failure bit are not wrapped again.
        uint result = ((int)x <= 0) ? x : (x & 0xFFFF | 0x80070000);
        return (int)result;
    }

    /// <summary>
    /// For example, 70000 * 70000 is 4900000000, which is above 4294967295, so the overflow code is
    /// returned. 65536 * 65535 is 4294901760, which fits and is written.
    /// </summary>
    internal static unsafe int MultiplyUint32Checked(uint* piResult, uint iLeft, uint iRight)
    {
        // Multiplying in 64 bits makes overflow detectable; on overflow the result is left
        // unwritten and an HRESULT error code is returned.
        var product = (ulong)iLeft * (ulong)iRight;
        int result;
        if (product > uint.MaxValue)
        {
            // Each checked helper in this class returns this same overflow code, so callers can
            // test for it in one way.
            result = -2147024362;
        }
        else
        {
            *(uint*)piResult = (uint)product;
            result = 0;
        }

        return result;
    }

    /// <summary>
    /// Each Construct method ignores its second argument, writes nothing and returns the storage
    /// pointer unchanged, so the object's bytes keep whatever they held before the call.
    /// </summary>
    internal static unsafe ATL.jn* ConstructJn(ATL.jn* a, sbyte* A_0)
    {
        return a;
    }

    internal static unsafe ATL.jp* ConstructJp(ATL.jp* a, sbyte* A_0)
    {
        return a;
    }

    internal static unsafe ATL.jr* ConstructJr(ATL.jr* a, sbyte* A_0)
    {
        return a;
    }

    internal static unsafe ATL.jt* ConstructJt(ATL.jt* a, sbyte* A_0)
    {
        return a;
    }

    internal static unsafe ATL.jv* ConstructJv(ATL.jv* a, sbyte* A_0)
    {
        return a;
    }

    internal static unsafe ATL.jx* ConstructJx(ATL.jx* a, sbyte* A_0)
    {
        return a;
    }

    internal static unsafe ATL.jz* ConstructJz(ATL.jz* a, sbyte* A_0)
    {
        return a;
    }

    internal static unsafe ATL.kb* ConstructKb(ATL.kb* a, sbyte* A_0)
    {
        return a;
    }

    internal static unsafe ATL.kd* ConstructKd(ATL.kd* a, sbyte* A_0)
    {
        return a;
    }

    internal static unsafe ATL.kf* ConstructKf(ATL.kf* a, sbyte* A_0)
    {
        return a;
    }

    internal static unsafe ATL.kh* ConstructKh(ATL.kh* a, sbyte* A_0)
    {
        return a;
    }

    internal static unsafe ATL.kj* ConstructKj(ATL.kj* a, sbyte* A_0)
    {
        return a;
    }

    internal static unsafe ATL.kl* ConstructKl(ATL.kl* a, sbyte* A_0)
    {
        return a;
    }

    internal static unsafe ATL.kn* ConstructKn(ATL.kn* a, sbyte* A_0)
    {
        return a;
    }

    internal static unsafe ATL.kp* ConstructKp(ATL.kp* a, sbyte* A_0)
    {
        return a;
    }

    internal static unsafe ATL.kr* ConstructKr(ATL.kr* a, sbyte* A_0)
    {
        return a;
    }

    internal static unsafe ATL.kt* ConstructKt(ATL.kt* a, sbyte* A_0)
    {
        return a;
    }

    internal static unsafe ATL.kv* ConstructKv(ATL.kv* a, sbyte* A_0)
    {
        return a;
    }

    internal static unsafe ATL.kx* ConstructKx(ATL.kx* a, sbyte* A_0)
    {
        return a;
    }

    internal static unsafe ATL.kz* ConstructKz(ATL.kz* a, sbyte* A_0)
    {
        return a;
    }

    internal static unsafe ATL.lb* ConstructLb(ATL.lb* a, sbyte* A_0)
    {
        return a;
    }

    internal static unsafe ATL.ld* ConstructLd(ATL.ld* a, sbyte* A_0)
    {
        return a;
    }

    internal static unsafe ATL.lf* ConstructLf(ATL.lf* a, sbyte* A_0)
    {
        return a;
    }

    internal static void ThrowIfFailed(int hr)
    {
        // Success codes return; an out-of-memory HRESULT raises the memory exception; any other
        // failure code raises an OLE exception.
        if (hr >= 0)
        {
            return;
        }

        if (hr == -2147024882)
        {
            AfxThrowMemoryException();
        }

        AfxThrowOleException(hr);
    }

    /// <summary>
    /// This does nothing; the section is deleted only through DestroyCriticalSection.
    /// </summary>
    internal static unsafe void ReleaseCriticalSection(ATL.CComCriticalSection* a)
    {
    }

    internal static unsafe int InitCriticalSection(ATL.CComCriticalSection* a)
    {
        // Starts as success, so only the failing branch changes what is returned.
        int result = 0;
        // The call's result is checked for zero; in that case the last Win32 error is mapped to an
        // HRESULT the same way as in HRESULT_FROM_WIN32.
        if (iqy((_RTL_CRITICAL_SECTION*)a, 0, 0) == 0)
        {
            var error = GetLastError();
            result = (int)(((int)error <= 0) ? error : (error & 0xFFFF | 0x80070000));
        }

        return result;
    }

    internal static unsafe int DestroyCriticalSection(ATL.CComCriticalSection* a)
    {
        // This always reports success. The section must have been set up by InitCriticalSection
        // and must not be entered again afterwards.
        DeleteCriticalSection((_RTL_CRITICAL_SECTION*)a);
        return 0;
    }

    internal static unsafe char* CopyBstr(ATL.CComBSTR* a)
    {
        // The first 8 bytes of the CComBSTR hold the BSTR pointer; zero means no string.
        var v = *(ulong*)a;
        // A null BSTR copies to null rather than to an empty string.
        if (v == 0)
        {
            return null;
        }

        if (v != 0)
        {
            // The copy is made by byte length, so embedded nulls and odd byte counts are kept.
            return SysAllocStringByteLen((sbyte*)(*(ulong*)a), SysStringByteLen((long)v));
        }

        return SysAllocStringByteLen(null, 0);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsBstrEmpty(ATL.CComBSTR* a)
    {
        // Only a null pointer counts as empty, so a non-null BSTR of length zero returns false.
        return (*(ulong*)a == (ulong)0) ? true : false;
    }

    internal static unsafe int CopyVariant(ATL.CComVariant* a, tagVARIANT* pSrc)
    {
        // The HRESULT from VariantCopy is passed back unchanged, so a caller can hand it to
        // ThrowIfFailed.
        return VariantCopy((tagVARIANT*)a, pSrc);
    }

    /// <summary>
    /// The manager pointer is stored in the first slot with no reference taken on it.
    /// </summary>
    internal static unsafe void SetNilStringManager(ATL.CNilStringData* a, ATL.IAtlStringMgr* pMgr)
    {
        *(ulong*)a = (ulong)pMgr;
    }

    /// <summary>
    /// Copies the 8-byte span value and returns the target so assignments can chain.
    /// </summary>
    [SpecialName]
    internal static unsafe ATL.CFileTimeSpan* AssignFileTimeSpan(ATL.CFileTimeSpan* a, ATL.CFileTimeSpan* span)
    {
        *(ulong*)a = *(ulong*)span;
        return a;
    }

    internal static int _AfxInitManaged()
    {
        return 0;
    }

    /// <summary>
    /// Copies nothing and returns the target unchanged, so the target keeps its own state.
    /// </summary>
    [SpecialName]
    internal static unsafe CDumpContext* AssignDumpContext(CDumpContext* a, CDumpContext* dcSrc)
    {
        return a;
    }

    /// <summary>
    /// Because the source value is saved before the source is cleared, moving a handle onto itself
    /// keeps it: o is read, h is zeroed, then o is written back to the same slot.
    /// </summary>
    [SpecialName]
    internal static unsafe ATL.CHandle* MoveAssignHandle(ATL.CHandle* a, ATL.CHandle* h)
    {
        // Clears the source before storing into the target, so only the target holds the handle;
        // any handle the target held before is overwritten without being closed.
        var o = *(ulong*)h;
        *(ulong*)h = 0;
        *(ulong*)a = o;
        return a;
    }

    /// <summary>
    /// Overwrites the slot directly, so as in MoveAssignHandle any earlier handle is replaced
    /// without being closed.
    /// </summary>
    internal static unsafe void SetHandle(ATL.CHandle* a, void* h)
    {
        *(ulong*)a = (ulong)h;
    }

    /// <summary>
    /// The caller takes ownership of the returned value. Because the slot is zeroed, a second
    /// detach returns null.
    /// </summary>
    internal static unsafe void* DetachHandle(ATL.CHandle* a)
    {
        var result = *(ulong*)a;
        *(ulong*)a = 0;
        return (void*)result;
    }

    internal static unsafe ATL.CAtlReleaseManagedClassFactories* PassThroughReleaseFactories(ATL.CAtlReleaseManagedClassFactories* a)
    {
        return a;
    }

    internal static unsafe void RegisterAtexitRelease()
    {
        _atexit_m(&ghu);
    }

    internal static unsafe ATL.IAtlStringMgr* AsStringManager(ATL.CAtlStringMgr* a)
    {
        return (ATL.IAtlStringMgr*)a;
    }

    internal static unsafe ATL.ATLImplementationDetails.CAtlStringMgrStaticInitializer* InitStaticInitializer(ATL.ATLImplementationDetails.CAtlStringMgrStaticInitializer* a)
    {
        gic();
        return a;
    }

    internal static unsafe void* GetStaticInitializerPointer(ATL.ATLImplementationDetails.CAtlStringMgrStaticInitializer* a)
    {
        return a;
    }

    /// <summary>
    /// Makes the same gic call as InitStaticInitializer, but has no object to return.
    /// </summary>
    internal static unsafe void InitStaticInitializerNow()
    {
        gic();
    }
}

internal unsafe partial class Module1
{
    /// <summary>
    /// The wrapper's first slot takes the native path pointer; whatever pointer it held before is
    /// overwritten, not freed.
    /// </summary>
    internal static unsafe void SetGraphicsPathNative(Gdiplus.GraphicsPath* a, Gdiplus.GpPath* nativePathArg)
    {
        *(ulong*)a = (ulong)nativePathArg;
    }
}

internal unsafe partial class Module1
{
    internal static unsafe void DestroyExceptionPtr(exception_ptr* a)
    {
        __ExceptionPtrDestroy((void*)a);
    }

    internal static unsafe void ReleaseContainerProxy(_Container_base0* a, _Container_base0* A_0)
    {
    }

    internal static unsafe void ReleaseContainerAllocator(_Container_base0* a, _Fake_allocator* A_0)
    {
    }

    /// <summary>
    /// Only the first 8 bytes are copied, so both iterators then refer to the same place.
    /// </summary>
    internal static unsafe _Iterator_base12* CopyIteratorBase(_Iterator_base12* a, _Iterator_base12* _Right)
    {
        *(ulong*)a = *(ulong*)_Right;
        return a;
    }

    /// <summary>
    /// The 16-bit result of gnj is stored in the half's storage, and z is a default-initialised
    /// value passed along with it.
    /// </summary>
    internal static unsafe half_float.half* ConvertFloatToHalf(half_float.half* a, float rhs)
    {
        var z = default(NativeLayouts.cb);
        *(ushort*)a = gnj(rhs, z);
        return a;
    }

    internal static void ResetCxi()
    {
        // Sets cxi back to whatever cxm holds at the time of the call.
        cxi = cxm;
    }
}

internal unsafe partial class Module1
{
    /// <summary>
    /// This is a shallow copy of the 8-byte handle, so both handles refer to the same value
    /// afterwards.
    /// </summary>
    [SpecialName]
    internal static unsafe XML.XMLHandle* AssignXmlHandle(XML.XMLHandle* a, XML.XMLHandle* @ref)
    {
        *(ulong*)a = *(ulong*)@ref;
        return a;
    }

    [SpecialName]
    internal static unsafe XML.XMLConstHandle* AssignXmlConstHandle(XML.XMLConstHandle* a, XML.XMLConstHandle* @ref)
    {
        *(ulong*)a = *(ulong*)@ref;
        return a;
    }
}

internal unsafe partial class Module1
{
    /// <summary>
    /// AssignFo, AssignOe, AssignOi and AssignOj all pass through to fwr on the fb view of the
    /// objects, so they share one copy behaviour.
    /// </summary>
    [SpecialName]
    internal static unsafe fo* AssignFo(fo* a, fo* A_0)
    {
        fwr((fb*)a, (fb*)A_0);
        return a;
    }

    internal static unsafe void DestroyOe(oe* a)
    {
        fws((fb*)a);
    }

    [SpecialName]
    internal static unsafe oe* AssignOe(oe* a, oe* A_0)
    {
        fwr((fb*)a, (fb*)A_0);
        return a;
    }

    [SpecialName]
    internal static unsafe oi* AssignOi(oi* a, oi* A_0)
    {
        fwr((fb*)a, (fb*)A_0);
        return a;
    }

    [SpecialName]
    internal static unsafe oj* AssignOj(oj* a, oj* A_0)
    {
        fwr((fb*)a, (fb*)A_0);
        return a;
    }

    internal static unsafe int AddUlongChecked(ulong* ptResult, ulong tLeft, ulong tRight)
    {
        int result;
        // Compares against the remaining headroom instead of adding, so the check itself cannot
        // wrap.
        if (ulong.MaxValue - tLeft < tRight)
        {
            result = -2147024362;
        }
        else
        {
            *(ulong*)ptResult = tLeft + tRight;
            result = 0;
        }

        return result;
    }

    /// <summary>
    /// Zero is handled first because the overflow test divides by tLeft. For example, 2^32 * 2^32:
    /// ulong.MaxValue / 2^32 is 4294967295, which is below 4294967296, so the overflow code is
    /// returned.
    /// </summary>
    internal static unsafe int MultiplyUlongChecked(ulong* ptResult, ulong tLeft, ulong tRight)
    {
        int result;
        if (tLeft == 0)
        {
            *(ulong*)ptResult = (ulong)0;
            result = 0;
        }
        else if (ulong.MaxValue / tLeft < tRight)
        {
            result = -2147024362;
        }
        else
        {
            *(ulong*)ptResult = tLeft * tRight;
            result = 0;
        }

        return result;
    }

    /// <summary>
    /// For example, 2147483000 + 1000: int.MaxValue - 1000 is 2147482647, and tLeft is above that,
    /// so the overflow code is returned. A tRight of zero passes both tests and writes tLeft.
    /// </summary>
    internal static unsafe int AddIntChecked(int* ptResult, int tLeft, int tRight)
    {
        int result;
        // Compares against the headroom on the side of tRight's sign, so the check itself cannot
        // wrap and both positive and negative overflow are caught.
        if ((tRight > 0 && tLeft > int.MaxValue - tRight) || (tRight < 0 && tLeft < int.MinValue - tRight))
        {
            result = -2147024362;
        }
        else
        {
            *(int*)ptResult = tLeft + tRight;
            result = 0;
        }

        return result;
    }

    /// <summary>
    /// nAlign must be a power of two; for example n=13 with nAlign=8 gives 16, and exact multiples
    /// are left unchanged.
    /// </summary>
    internal static int AlignUp(int n, uint nAlign)
    {
        // Addition binds tighter than &, so this is (n + nAlign - 1) masked by ~(nAlign - 1). For
        // example, 16 with nAlign 8 becomes 23, which masks to 16.
        var aligned = n + (int)nAlign - 1 & ~((int)nAlign - 1);
        return aligned;
    }

    internal static unsafe int AddUintChecked(uint* ptResult, uint tLeft, uint tRight)
    {
        int result;
        // For example, 4294967290 + 10: the headroom is 5, which is less than 10, so the overflow
        // code is returned and nothing is written.
        if (uint.MaxValue - tLeft < tRight)
        {
            result = -2147024362;
        }
        else
        {
            *(uint*)ptResult = tLeft + tRight;
            result = 0;
        }

        return result;
    }

    /// <summary>
    /// Makes the same gnj call as ConvertFloatToHalf but returns the 16 bits instead of storing
    /// them.
    /// </summary>
    internal static ushort ConvertFloatToHalfValue(float value)
    {
        var z = default(NativeLayouts.cb);
        return gnj(value, z);
    }

    internal static unsafe void DestroyPk(ATL.pk* a)
    {
        gmy(a);
    }

    /// <summary>
    /// a is returned on every path, so a faulted copy is told apart from an empty source only by
    /// the caller reading a zero slot.
    /// </summary>
    [SpecialName]
    [HandleProcessCorruptedStateExceptions]
    internal static unsafe sb* AssignSb(sb* a, sb* v)
    {
        try
        {
            // Calls irh on the source pointer before copying it; a fault zeroes the target.
            var w = *(ulong*)v;
            if (w != 0)
            {
                irh(w);
            }

            *(ulong*)a = *(ulong*)v;
        }
        catch
        {
            *(ulong*)a = 0;
        }

        return a;
    }
}
