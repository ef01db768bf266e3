/*
 * Wrappers around single native pointer slots, each of which reads, stores or releases the 8-byte
 * pointer at the start of a holder. The release and assign methods run inside try/catch blocks
 * marked HandleProcessCorruptedStateExceptions, so an exception from the native call, including a
 * corrupted-state one, is caught and the slot is set to zero. When the call succeeds, the release
 * methods leave the slot's value unchanged. The assign methods pass the incoming pointer to
 * ReleaseVdObject or ijr before storing it, and overwrite the previous value without any call on
 * it.
 */
using System.Windows.Forms;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using Elnovex.XDL;
using VD = Elnovex.XDL.VD;
using MT = Elnovex.XDL.MT;

internal unsafe partial class Module1
{
    /// <summary>
    /// Skips the call when the slot already holds zero.
    /// </summary>
    [HandleProcessCorruptedStateExceptions]
    internal static unsafe void ReleaseAndClearPointer(fd* a)
    {
        try
        {
            var v = *(ulong*)a;
            if (v != 0)
            {
                // If ReleaseVdObjectHandle throws, the catch zeroes the slot instead of
                // rethrowing.
                ReleaseVdObjectHandle((VD.XvdObject*)v);
            }
        }
        catch
        {
            *(ulong*)a = 0;
        }
    }

    /// <summary>
    /// Calls ReleaseVdObject on the pointer held by v, then copies that pointer into a; if either
    /// step throws, a ends up zero. Example: v holds P, so ReleaseVdObject(P) runs and a becomes P.
    /// </summary>
    [HandleProcessCorruptedStateExceptions]
    internal static unsafe fd* AssignPointer(fd* a, fd* v)
    {
        try
        {
            var w = *(ulong*)v;
            if (w != 0)
            {
                ReleaseVdObject((VD.XvdObject*)w);
            }

            *(ulong*)a = *(ulong*)v;
        }
        catch
        {
            *(ulong*)a = 0;
        }

        return a;
    }

    /// <summary>
    /// Same as the previous overload but takes the mosaic pointer directly; null is stored without
    /// a call.
    /// </summary>
    [HandleProcessCorruptedStateExceptions]
    internal static unsafe fd* AssignPointer(fd* a, VD.XVideoMosaic* pData)
    {
        try
        {
            if (pData != null)
            {
                ReleaseVdObject((VD.XvdObject*)pData);
            }

            *(ulong*)a = (ulong)pData;
        }
        catch
        {
            *(ulong*)a = 0;
        }

        return a;
    }
}

internal unsafe partial class Module1
{
    /// <summary>
    /// Reinterprets the holder's leading word as a pointer to float data.
    /// </summary>
    internal static unsafe float* GetPointer(fa* a)
    {
        return (float*)*(ulong*)a;
    }
}

internal unsafe partial class Module1
{
    internal static unsafe void delete(void* A_0, void* A_1, o.__clr_placement_new_t A_2)
    {
    }

    internal static unsafe void* PlacementNew(ulong __unnamed000, void* _Where, o.__clr_placement_new_t __unnamed002)
    {
        return _Where;
    }
}

internal unsafe partial class Module1
{
    internal static unsafe void ReleaseAngle(XAngle* a)
    {
    }
}

internal unsafe partial class Module1
{
    internal static unsafe void ReleaseGeoPoint(XGeoPoint* a)
    {
    }
}

internal unsafe partial class Module1
{
    /// <summary>
    /// ReleaseFeHolder casts its holder to fa and calls the same fvm path.
    /// </summary>
    internal static unsafe void ReleaseFaHolder(fa* a)
    {
        fvm(a);
    }
}

internal unsafe partial class Module1
{
    internal static unsafe void ReleaseFeHolder(fe* a)
    {
        fvm((fa*)a);
    }
}

internal unsafe partial class Module1
{
    /// <summary>
    /// Sets the stored double to 0.0 and returns the angle for chaining.
    /// </summary>
    internal static unsafe XAngle* ZeroAngle(XAngle* a)
    {
        *(double*)a = 0;
        return a;
    }

    internal static unsafe XAngle* CopyAngle(XAngle* b, XAngle* a)
    {
        *(double*)b = *(double*)a;
        return b;
    }

    internal static unsafe void delete(void* A_0, void* A_1, k.__clr_placement_new_t A_2)
    {
    }

    internal static unsafe void* PlacementNew(ulong __unnamed000, void* _Where, k.__clr_placement_new_t __unnamed002)
    {
        return _Where;
    }
}

internal unsafe partial class Module1
{
    /// <summary>
    /// Releases the engine handle first, then frees the 8-byte holder only when bit 0 of the flags
    /// is set. Flags of 1 free it, while 0 or 2 leave the memory in place. The same address is
    /// returned either way, so a caller must not use it after a free.
    /// </summary>
    internal static unsafe void* ReleaseAndFree(fm* a, uint A_0)
    {
        ReleaseEngineHandle(a);
        if ((A_0 & 1) != 0)
        {
            delete((void*)a, (ulong)8);
        }

        return (void*)a;
    }

    internal static unsafe VD.XVideoEngine* GetVideoEngine(fm* a)
    {
        return (VD.XVideoEngine*)*(ulong*)a;
    }

    /// <summary>
    /// Passes a non-zero engine pointer to ijs; if ijs throws, the slot is zeroed, and on success
    /// it is left unchanged.
    /// </summary>
    [HandleProcessCorruptedStateExceptions]
    internal static unsafe void ReleaseEngineHandle(fm* a)
    {
        try
        {
            var v = *(ulong*)a;
            if (v != 0)
            {
                ijs(v);
            }
        }
        catch
        {
            *(ulong*)a = 0;
        }
    }

    /// <summary>
    /// Passes the pointer held by v to ijr before copying it into a; if either step throws, a ends
    /// up zero.
    /// </summary>
    [SpecialName]
    [HandleProcessCorruptedStateExceptions]
    internal static unsafe fm* AssignEngineHandle(fm* a, fm* v)
    {
        try
        {
            var w = *(ulong*)v;
            if (w != 0)
            {
                ijr(w);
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

internal unsafe partial class Module1
{
    /// <summary>
    /// Reads the context pointer from the holder's first word without changing ownership.
    /// </summary>
    internal static unsafe VD.XVideoFrameMatchContext* GetFrameMatchContext(NativeHandle2* a)
    {
        return (VD.XVideoFrameMatchContext*)*(ulong*)a;
    }

    [HandleProcessCorruptedStateExceptions]
    internal static unsafe void ReleaseFnHandle(NativeHandle2* a)
    {
        try
        {
            var v = *(ulong*)a;
            if (v != 0)
            {
                ReleaseVdObjectHandle((VD.XvdObject*)v);
            }
        }
        catch
        {
            *(ulong*)a = 0;
        }
    }

    /// <summary>
    /// Same sequence as AssignPointer for the fd holder; CopyFnHandle has an identical body.
    /// </summary>
    [HandleProcessCorruptedStateExceptions]
    internal static unsafe NativeHandle2* AssignFnPointer(NativeHandle2* a, NativeHandle2* v)
    {
        try
        {
            var w = *(ulong*)v;
            if (w != 0)
            {
                ReleaseVdObject((VD.XvdObject*)w);
            }

            *(ulong*)a = *(ulong*)v;
        }
        catch
        {
            *(ulong*)a = 0;
        }

        return a;
    }

    [SpecialName]
    [HandleProcessCorruptedStateExceptions]
    internal static unsafe NativeHandle2* CopyFnHandle(NativeHandle2* a, NativeHandle2* v)
    {
        try
        {
            var w = *(ulong*)v;
            if (w != 0)
            {
                ReleaseVdObject((VD.XvdObject*)w);
            }

            *(ulong*)a = *(ulong*)v;
        }
        catch
        {
            *(ulong*)a = 0;
        }

        return a;
    }

    /// <summary>
    /// Takes the context pointer directly: null is stored without a call, and any other value is
    /// passed to ReleaseVdObject first.
    /// </summary>
    [HandleProcessCorruptedStateExceptions]
    internal static unsafe NativeHandle2* AssignFrameMatchContext(NativeHandle2* a, VD.XVideoFrameMatchContext* pData)
    {
        try
        {
            if (pData != null)
            {
                ReleaseVdObject((VD.XvdObject*)pData);
            }

            *(ulong*)a = (ulong)pData;
        }
        catch
        {
            *(ulong*)a = 0;
        }

        return a;
    }
}

internal unsafe partial class Module1
{
    /// <summary>
    /// Each entry is 16 bytes past the base pointer stored in the holder; i = 2 gives base + 32.
    /// </summary>
    internal static unsafe ff* GetEntryAt(fc* a, int i)
    {
        return (ff*)((ulong)i * (ulong)16 + *(ulong*)a);
    }
}

internal unsafe partial class Module1
{
    internal static unsafe double* GetDoublePointer(fb* a)
    {
        return (double*)*(ulong*)a;
    }
}

internal unsafe partial class Module1
{
    internal static unsafe void delete(void* A_0, void* A_1, q.__clr_placement_new_t A_2)
    {
    }

    internal static unsafe void* PlacementNew(ulong __unnamed000, void* _Where, q.__clr_placement_new_t __unnamed002)
    {
        return _Where;
    }
}

internal unsafe partial class Module1
{
    /// <summary>
    /// DestroyFo and DestroyHomography cast their holders and call fws in the same way.
    /// </summary>
    internal static unsafe void DestroyFb(fb* a)
    {
        fws(a);
    }
}

internal unsafe partial class Module1
{
    internal static unsafe void DestroyFo(fo* a)
    {
        fws((fb*)a);
    }
}

internal unsafe partial class Module1
{
    internal static unsafe void DestroyHomography(MT.XHomography* a)
    {
        fws((fb*)a);
    }
}

internal unsafe partial class Module1
{
    /// <summary>
    /// Returns the manager from the MFC call AfxGetStringManager unchanged.
    /// </summary>
    internal static unsafe ATL.IAtlStringMgr* GetStringManager()
    {
        return AfxGetStringManager();
    }
}

internal unsafe partial class Module1
{
    /// <summary>
    /// Runs no per-element cleanup for the audio parameters, whatever nCount is;
    /// ReleaseMetadataParams is also empty.
    /// </summary>
    internal static unsafe void ReleaseAudioParams(VD.XEncodeAudioParam* pElements, ulong nCount)
    {
    }
}

internal unsafe partial class Module1
{
    internal static unsafe void ReleaseMetadataParams(VD.XEncodeMetadParam* pElements, ulong nCount)
    {
    }
}
