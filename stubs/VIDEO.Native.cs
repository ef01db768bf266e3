// Stand-in for the native core's layouts, the ATL/MFC/GDI+/STL helper types and the natives that
// the Module1 helpers of 014 (Module1.Containers.cs, Module1.Atl.cs, Module1.Trees.cs) call.
// The types are plain definitions sized from the code: a block is as large as its name or the
// offsets the helpers read say, a type only cast or passed on is empty. The natives do the obvious: the ordered trees
// (MSVC layout: left, parent, right, colour, is-nil, value at 32; a container's first word is
// its head node) buy their head nodes, step their iterators, find by an int key and free their
// nodes; an XString is its first word, a pointer to UTF-8 bytes ending in a zero; a native
// matrix (fb and the holders assigned through fwr) is XdlNative's MatrixHandle; a BSTR has its
// byte length in the 4 bytes before it; a critical section is a lock object in NativeHeap's
// table; a float becomes a half by rounding to the nearest even.
using System;
using System.Runtime.InteropServices;
using Elnovex.XDL;

namespace Elnovex.XDL
{
    [StructLayout(LayoutKind.Sequential, Size = 24)]
    public struct fb { }

    [StructLayout(LayoutKind.Sequential, Size = 24)]
    internal struct fo { }

    [StructLayout(LayoutKind.Sequential, Size = 24)]
    internal struct oe { }

    [StructLayout(LayoutKind.Sequential, Size = 24)]
    internal struct oi { }

    [StructLayout(LayoutKind.Sequential, Size = 24)]
    internal struct oj { }

    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct il { }

    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct iy { }

    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct jk { }

    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct sb { }

    internal struct aa { internal struct __clr_placement_new_t { } }
    internal struct ab { internal struct __clr_placement_new_t { } }
    internal struct an { internal struct __clr_placement_new_t { } }
    internal struct hl { }
    internal struct hn { }
    internal struct hp { }
    internal struct hs { }
    internal struct ht { }
    internal struct hy { }
    internal struct hz { }
    internal struct ib { }
    internal struct ic { }
    internal struct ie { }
    internal struct ig { }
    internal struct ik { }

    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct SharedHandleSc { }

    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct SharedHandleSd { }

    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct SharedHandleSe { }

    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct SharedHandleSf { }

    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct CddHolder { }

    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct BcqHolder { }

    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct BcpHolder { }

    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct EyHandle { }

    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct FaHandle { }

    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct FeHandle { }

    internal struct ExHandle { }
    internal struct XjHandle { }
    internal struct BilHandle { }
}

namespace Elnovex.XDL.IO
{
    internal struct XPBILevelInfo { }
}

namespace Elnovex.XDL.GR
{
    [StructLayout(LayoutKind.Sequential, Size = 56)]
    internal struct XPBTDataSourceProtocol { }
}

namespace Elnovex.XDL.XML
{
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct XMLHandle { }

    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct XMLConstHandle { }
}

namespace Elnovex.XDL.VD
{
    internal struct KlvRecord { }

    [StructLayout(LayoutKind.Sequential, Size = 4)]
    internal struct TlvRecord { }
}

namespace NativeLayouts
{
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct NativeBlock8Slot08 { }

    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct NativeBlock8Slot15 { }

    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct NativeBlock8Slot16 { }

    [StructLayout(LayoutKind.Sequential, Size = 16)]
    internal struct NativeBlock16Part118 { }

    [StructLayout(LayoutKind.Sequential, Size = 16)]
    internal struct NativeBlock16Part123 { }

    [StructLayout(LayoutKind.Sequential, Size = 16)]
    internal struct NativeBlock16Slot39 { }

    [StructLayout(LayoutKind.Sequential, Size = 16)]
    internal struct NativeBlock16Slot47 { }

    [StructLayout(LayoutKind.Sequential, Size = 16)]
    internal struct NativeBlock16Slot49 { }

    [StructLayout(LayoutKind.Sequential, Size = 24)]
    internal struct NativeBlock24Slot01 { }

    [StructLayout(LayoutKind.Sequential, Size = 24)]
    internal struct NativeBlock24Slot02 { }

    [StructLayout(LayoutKind.Sequential, Size = 48)]
    internal struct NativeBlock48Part23 { }

    [StructLayout(LayoutKind.Sequential, Size = 48)]
    internal struct NativeBlock48Part91 { }

    [StructLayout(LayoutKind.Sequential, Size = 56)]
    internal struct NativeBlock56Part37 { }

    [StructLayout(LayoutKind.Sequential, Size = 56)]
    internal struct NativeBlock56Part98 { }

    [StructLayout(LayoutKind.Sequential, Size = 80)]
    internal struct NativeBlock80Part96 { }

    // Iterators: the node pointer.
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct Slot8Block038 { }

    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct Slot8Block092 { }

    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct Slot8Block097 { }

    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct NativeBlock807 { }

    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct NativeBlock855 { }

    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct NativeBlock859 { }

    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct CecTree { }

    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct CdsTree { }

    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct CeoIterator { }

    // Tree containers: the head node and the size.
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    internal struct NativeBlock75 { }

    [StructLayout(LayoutKind.Sequential, Size = 16)]
    internal struct NativeBlock82 { }

    [StructLayout(LayoutKind.Sequential, Size = 16)]
    internal struct NativeBlock1607 { }

    [StructLayout(LayoutKind.Sequential, Size = 16)]
    internal struct NativeBlock1651 { }

    [StructLayout(LayoutKind.Sequential, Size = 16)]
    internal struct NativeBlock1659 { }

    [StructLayout(LayoutKind.Sequential, Size = 16)]
    internal struct NativeBlock1661 { }

    [StructLayout(LayoutKind.Sequential, Size = 16)]
    internal struct NativeBlock1666 { }

    [StructLayout(LayoutKind.Sequential, Size = 16)]
    internal struct NativeBlock1668 { }

    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct NativeBlock117 { }

    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct BruWrapper { }

    [StructLayout(LayoutKind.Sequential, Size = 16)]
    internal struct CdjBase { }

    internal struct NativeBlock482 { }
    internal struct AllocatorBase { }
    internal struct ArenaHandle { }
    internal struct ArenaNode { internal struct ArenaNodeValue { } }
    internal struct NodeSentinel { }
    internal struct SkBase { }
    internal struct AexHandle { }
    internal struct AeyHandle { }
    internal struct AgyHandle { }
    internal struct AveHandle { }
    internal struct BcaHandle { }
    internal struct GcList { }
    internal struct AwmList { }
    internal struct AwlAllocator { }
    internal struct AwnAllocator { }
    internal struct GgAllocator { }
    internal struct GmAllocator { }
    internal struct cb { }
    internal struct _Exact_args_t { }
    internal struct _Container_base0 { }
    internal struct _Iterator_base0 { }
    internal struct _Fake_allocator { }
    internal struct _Fake_proxy_ptr_impl { }
    internal struct _Zero_then_variadic_args_t { }
    internal struct piecewise_construct_t { }

    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct _Iterator_base12 { }
}

namespace ATL
{
    internal struct jn { }
    internal struct jp { }
    internal struct jr { }
    internal struct jt { }
    internal struct jv { }
    internal struct jx { }
    internal struct jz { }
    internal struct kb { }
    internal struct kd { }
    internal struct kf { }
    internal struct kh { }
    internal struct kj { }
    internal struct kl { }
    internal struct kn { }
    internal struct kp { }
    internal struct kr { }
    internal struct kt { }
    internal struct kv { }
    internal struct kx { }
    internal struct kz { }
    internal struct lb { }
    internal struct ld { }
    internal struct lf { }
    internal struct pk { }
    internal struct IAtlStringMgr { }
    internal struct CAtlStringMgr { }
    internal struct CAtlReleaseManagedClassFactories { }

    [StructLayout(LayoutKind.Sequential, Size = 40)]
    internal struct CComCriticalSection { }

    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct CComBSTR { }

    [StructLayout(LayoutKind.Sequential, Size = 24)]
    internal struct CComVariant { }

    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct CNilStringData { }

    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct CFileTimeSpan { }

    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct CHandle { }

    namespace ATLImplementationDetails
    {
        internal struct CAtlStringMgrStaticInitializer { }
    }
}

namespace Gdiplus
{
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct GraphicsPath { }

    internal struct GpPath { }
}

namespace half_float
{
    [StructLayout(LayoutKind.Sequential, Size = 2)]
    internal struct half { }
}

internal struct CDumpContext { }

[StructLayout(LayoutKind.Sequential, Size = 24)]
internal struct tagVARIANT { }

[StructLayout(LayoutKind.Sequential, Size = 40)]
internal struct _RTL_CRITICAL_SECTION { }

internal unsafe partial class Module1
{
    internal static void* cxi;
    internal static void* cxm;
    private static ATL.IAtlStringMgr* s_stringManager;

    /// <summary>
    /// The process's one string manager (a block made on first use).
    /// </summary>
    internal static ATL.IAtlStringMgr* AfxGetStringManager()
    {
        if (s_stringManager == null)
        {
            s_stringManager = (ATL.IAtlStringMgr*)NativeHeap.Allocate(8);
        }
        return s_stringManager;
    }

    // ---- allocation ----

    /// <summary>
    /// A count too large for its element size: the array can't be allocated.
    /// </summary>
    internal static void gbi()
    {
        throw new OutOfMemoryException();
    }

    /// <summary>
    /// The large-block allocation: the same heap as @new.
    /// </summary>
    internal static void* gbj(ulong size)
    {
        return @new(size);
    }

    internal static void ReleaseXObject(XObject* p)
    {
        ReleaseObject(p);
    }

    /// <summary>
    /// Adds f to the process exit list that _initatexit_m made: 0, or -1 when there is no list or
    /// it is full.
    /// </summary>
    internal static int _atexit_m(delegate*<void> f)
    {
        void** end = (void**)DecodePointer(dgy);
        if (dgu == null || (ulong)(end - (void**)DecodePointer(dgu)) >= dgv)
        {
            return -1;
        }
        *end = EncodePointer((void*)f);
        dgy = EncodePointer(end + 1);
        return 0;
    }

    /// <summary>
    /// The release of ATL's managed class factories at exit: there are none here.
    /// </summary>
    internal static void ghu()
    {
    }

    /// <summary>
    /// ATL's string manager needs no set-up here.
    /// </summary>
    internal static void gic()
    {
    }

    // ---- ordered trees ----

    private static byte* NewHeadNode(ulong nodeSize)
    {
        byte** head = (byte**)@new(nodeSize);
        head[0] = head[1] = head[2] = (byte*)head;
        ((byte*)head)[24] = 1;
        ((byte*)head)[25] = 1;
        return (byte*)head;
    }

    private static bool IsNil(byte* node)
    {
        return node[25] != 0;
    }

    /// <summary>
    /// The next node in order: the leftmost of the right subtree, else the first parent reached
    /// from its left.
    /// </summary>
    private static void StepIterator(void* iterator)
    {
        byte* node = *(byte**)iterator;
        byte* right = ((byte**)node)[2];
        if (!IsNil(right))
        {
            for (node = right; !IsNil(((byte**)node)[0]); node = ((byte**)node)[0])
            {
            }
        }
        else
        {
            byte* parent;
            while (!IsNil(parent = ((byte**)node)[1]) && node == ((byte**)parent)[2])
            {
                node = parent;
            }
            node = parent;
        }
        *(byte**)iterator = node;
    }

    private static void FreeSubtree(byte* node)
    {
        while (!IsNil(node))
        {
            FreeSubtree(((byte**)node)[2]);
            byte* left = ((byte**)node)[0];
            delete(node, 0);
            node = left;
        }
    }

    /// <summary>
    /// Frees every node and the head of the tree whose head the container's first word holds.
    /// </summary>
    private static void FreeTree(void* container)
    {
        byte* head = *(byte**)container;
        if (head != null)
        {
            FreeSubtree(((byte**)head)[1]);
            delete(head, 0);
        }
        ((long*)container)[0] = 0;
        ((long*)container)[1] = 0;
    }

    internal static ulong fyv(ib* al)
    {
        return (ulong)NewHeadNode(48);
    }

    internal static ulong fyw(hy* al)
    {
        return (ulong)NewHeadNode(56);
    }

    internal static void* hax(NativeLayouts.AwlAllocator* al)
    {
        return NewHeadNode(32);
    }

    internal static NativeLayouts.NativeBlock80Part96* hbb(NativeLayouts.AwnAllocator* al)
    {
        return (NativeLayouts.NativeBlock80Part96*)NewHeadNode(80);
    }

    internal static void* hbd(NativeLayouts.GmAllocator* al)
    {
        return NewHeadNode(32);
    }

    internal static NativeLayouts.NativeBlock56Part37* hbh(NativeLayouts.GgAllocator* al)
    {
        return (NativeLayouts.NativeBlock56Part37*)NewHeadNode(56);
    }

    internal static void gcz(iy* iterator)
    {
        StepIterator(iterator);
    }

    internal static void hbx(NativeLayouts.CecTree* iterator)
    {
        StepIterator(iterator);
    }

    internal static void hch(NativeLayouts.CdsTree* iterator)
    {
        StepIterator(iterator);
    }

    internal static void gcf(ie* tree, hy* al)
    {
        FreeTree(tree);
    }

    internal static void gcs(ik* tree, ib* al)
    {
        FreeTree(tree);
    }

    /// <summary>
    /// The node whose int key (the value's first 4 bytes) equals *key, or the head when there is
    /// none.
    /// </summary>
    internal static NativeLayouts.NativeBlock56Part37* gym(NativeLayouts.NativeBlock1607* tree, int* key)
    {
        byte* head = *(byte**)tree;
        byte* found = head;
        for (byte* node = ((byte**)head)[1]; !IsNil(node);)
        {
            if (*(int*)(node + 32) < *key)
            {
                node = ((byte**)node)[2];
            }
            else
            {
                found = node;
                node = ((byte**)node)[0];
            }
        }
        if (found != head && *key < *(int*)(found + 32))
        {
            found = head;
        }
        return (NativeLayouts.NativeBlock56Part37*)found;
    }

    // ---- holders ----

    internal static void fwr(fb* dst, fb* src)
    {
        XdlNative.MatrixCopy((MatrixHandle*)dst, (MatrixHandle*)src);
    }

    internal static void fws(fb* m)
    {
        XdlNative.MatrixFree((MatrixHandle*)m);
    }

    internal static void gqt(FaHandle* dst, FaHandle* src)
    {
        *(long*)dst = *(long*)src;
    }

    internal static void gsb(NativeLayouts.CdjBase* p)
    {
        ((long*)p)[0] = 0;
        ((long*)p)[1] = 0;
    }

    /// <summary>
    /// A shared handle's reference: the stand-in keeps no counts, nothing is freed by them.
    /// </summary>
    internal static void irh(ulong handle)
    {
    }

    /// <summary>
    /// These blocks hold nothing the stand-in made, so destroying them frees nothing.
    /// </summary>
    internal static void fzn(ic* p)
    {
    }

    internal static void gmy(ATL.pk* p)
    {
    }

    internal static void goi(Elnovex.XDL.GR.XPBTDataSourceProtocol* protocol)
    {
    }

    // ---- strings ----

    internal static sbyte* nok(XString* s)
    {
        return *(sbyte**)s;
    }

    internal static int iyc(XString* s)
    {
        sbyte* p = nok(s);
        int n = 0;
        while (p != null && p[n] != 0)
        {
            n++;
        }
        return n;
    }

    internal static bool iyd(XString* s)
    {
        return iyc(s) == 0;
    }

    internal static bool isb(XString* a, XString* b)
    {
        int n = iyc(a);
        if (n != iyc(b))
        {
            return false;
        }
        for (int i = 0; i < n; i++)
        {
            if (nok(a)[i] != nok(b)[i])
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// A BSTR of len bytes copied from psz (or zeros), with its length before it and two zero
    /// bytes after.
    /// </summary>
    internal static char* SysAllocStringByteLen(sbyte* psz, uint len)
    {
        byte* p = (byte*)@new((ulong)len + 6);
        *(uint*)p = len;
        if (psz != null)
        {
            Buffer.MemoryCopy(psz, p + 4, len, len);
        }
        return (char*)(p + 4);
    }

    internal static uint SysStringByteLen(long bstr)
    {
        return bstr == 0 ? 0u : *(uint*)(bstr - 4);
    }

    internal static int VariantCopy(tagVARIANT* dst, tagVARIANT* src)
    {
        Buffer.MemoryCopy(src, dst, 24, 24);
        return 0;
    }

    // ---- errors, locks ----

    internal static void AfxThrowMemoryException()
    {
        throw new OutOfMemoryException();
    }

    internal static void AfxThrowOleException(int hr)
    {
        throw new COMException(null, hr);
    }

    internal static uint GetLastError()
    {
        return (uint)Marshal.GetLastWin32Error();
    }

    internal static int iqy(_RTL_CRITICAL_SECTION* cs, uint spinCount, uint flags)
    {
        NativeHeap.State<object>(cs);
        return 1;
    }

    internal static void DeleteCriticalSection(_RTL_CRITICAL_SECTION* cs)
    {
        NativeHeap.DropState(cs);
    }

    // ---- half floats ----

    /// <summary>
    /// The IEEE half nearest to value, ties to even; too large gives infinity, NaN stays NaN.
    /// </summary>
    internal static ushort gnj(float value, NativeLayouts.cb roundStyle)
    {
        uint f = *(uint*)&value;
        uint sign = (f >> 16) & 0x8000;
        uint mant = f & 0x7FFFFF;
        int exp = (int)((f >> 23) & 0xFF) - 112;
        if (exp == 143)
        {
            return (ushort)(sign | 0x7C00 | (mant != 0 ? 0x200u : 0u));
        }
        if (exp >= 31)
        {
            return (ushort)(sign | 0x7C00);
        }
        int shift = 13;
        uint bits = sign | ((uint)exp << 10);
        if (exp <= 0)
        {
            if (exp < -10)
            {
                return (ushort)sign;
            }
            mant |= 0x800000;
            shift = 14 - exp;
            bits = sign;
        }
        uint rest = mant & ((1u << shift) - 1);
        uint halfway = 1u << (shift - 1);
        bits += mant >> shift;
        if (rest > halfway || (rest == halfway && (bits & 1) != 0))
        {
            bits++;
        }
        return (ushort)bits;
    }
}
