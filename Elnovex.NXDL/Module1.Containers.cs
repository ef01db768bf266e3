/*
 * Helpers that treat native structures as raw 8-byte pointer slots. They store, copy, swap and
 * compare the first 64-bit word of a block, reinterpret one block type as another, and size,
 * allocate and free arrays of 48-byte and 56-byte nodes. AllocateIaArray, AllocateHvArray and
 * AllocateBytes send counts over a bound to gbi and return null for zero bytes; they use gbj for
 * 4096 bytes or more and @new below that. The free paths pass the pointer and the fixed node size
 * to delete. Iterator helpers keep a node pointer in their first word and reach the node's 16-byte
 * payload at offset 32.
 */
using System.Windows.Forms;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Elnovex.XDL;
using NativeLayouts;
using VD = Elnovex.XDL.VD;

internal unsafe partial class Module1
{
    /// <summary>
    /// Overwrites the block's first 8 bytes with the value fyv computes from the same memory viewed
    /// as ib, so fyv reads the block before its leading word is replaced.
    /// </summary>
    internal static unsafe void InitializeHkFromIb(NativeBlock1661* a)
    {
        *(ulong*)a = fyv((ib*)a);
    }

    /// <summary>
    /// Same pattern as InitializeHkFromIb, using fyw on the hy view of the block.
    /// </summary>
    internal static unsafe void InitializeHmFromHy(NativeBlock1668* a)
    {
        *(ulong*)a = fyw((hy*)a);
    }

    internal static unsafe hl* PassThroughHl(hl* _Arg)
    {
        return _Arg;
    }

    internal static unsafe hn* PassThroughHn(hn* _Arg)
    {
        return _Arg;
    }

    internal static unsafe ulong* PassThroughUlongPointer(ulong* _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Stores the address b itself, not the value it points to, in the block's first word and
    /// returns the block for chaining.
    /// </summary>
    internal static unsafe NativeBlock8Slot16* SetHwFromPointer(NativeBlock8Slot16* a, ulong* b)
    {
        *(ulong*)a = (ulong)b;
        return a;
    }

    /// <summary>
    /// Hands the block to fzn under the ic view; DestroyIg does the same, so both types share one
    /// teardown path.
    /// </summary>
    internal static unsafe void DestroyHx(NativeBlock16Part118* a)
    {
        fzn((ic*)a);
    }

    internal static unsafe void DestroyIg(ig* a)
    {
        fzn((ic*)a);
    }

    /// <summary>
    /// Reinterprets the block so its leading word can be read or written as a ulong.
    /// </summary>
    internal static unsafe ulong* CastIiToUlongPointer(NativeBlock24Slot02* _Val)
    {
        return (ulong*)_Val;
    }

    internal static unsafe NativeBlock56Part98** PassThroughHvRef(NativeBlock56Part98** _Arg)
    {
        return _Arg;
    }

    internal static unsafe NativeBlock8Slot16* InitHwFromThisArg(NativeBlock8Slot16* a, ulong* _This_arg)
    {
        *(ulong*)a = (ulong)_This_arg;
        return a;
    }

    internal static unsafe NativeBlock8Slot16* PassThroughHw(NativeBlock8Slot16* _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Copies only the 8-byte pointer held in a into _Obj, so both slots then refer to the same
    /// node rather than to two copies.
    /// </summary>
    internal static unsafe void CopyHvRef(NativeBlock56Part98** _Obj, NativeBlock56Part98** a)
    {
        *(ulong*)_Obj = *(ulong*)a;
    }

    internal static unsafe NativeBlock56Part98** PassThroughHvPointer(NativeBlock56Part98** _Arg)
    {
        return _Arg;
    }

    internal static unsafe void CopyIaRef(NativeBlock48Part91** _Obj, NativeBlock48Part91** a)
    {
        *(ulong*)_Obj = *(ulong*)a;
    }

    internal static unsafe void CopyHvPointer(NativeBlock56Part98** _Obj, NativeBlock56Part98** a)
    {
        *(ulong*)_Obj = *(ulong*)a;
    }

    /// <summary>
    /// Stores the pointer found at _New_val and returns the previous one, which the caller then
    /// holds. Example: the slot holds P1 and _New_val holds P2, so the slot becomes P2 and P1 is
    /// returned.
    /// </summary>
    internal static unsafe NativeBlock56Part98* ExchangeHvPointer(NativeBlock56Part98** _Val, void** _New_val)
    {
        ulong result = *(ulong*)_Val;
        *(ulong*)_Val = *(ulong*)_New_val;
        return (NativeBlock56Part98*)result;
    }

    internal static unsafe NativeBlock48Part91* AllocateIaArray(ib* a, ulong _Count)
    {
        // Counts above this bound are passed to gbi before the multiply by 48.
        if (_Count > 384307168202282325)
        {
            gbi();
        }

        // Each node takes 48 bytes, so a count of 3 gives 144 bytes.
        var bytes = _Count * (ulong)48;
        void* result;
        // A zero count yields null without calling either allocator.
        if (bytes == 0)
        {
            result = null;
        }
        else if (bytes >= 4096)
        {
            result = gbj(bytes);
        }
        else
        {
            result = @new(bytes);
        }

        return (NativeBlock48Part91*)result;
    }

    internal static unsafe ib* PassThroughIb(ib* a)
    {
        return a;
    }

    internal static unsafe NativeBlock56Part98* AllocateHvArray(hy* a, ulong _Count)
    {
        if (_Count > 329406144173384850)
        {
            gbi();
        }

        var bytes = _Count * (ulong)56;
        void* result;
        if (bytes == 0)
        {
            result = null;
        }
        else if (bytes >= 4096)
        {
            result = gbj(bytes);
        }
        else
        {
            result = @new(bytes);
        }

        return (NativeBlock56Part98*)result;
    }

    internal static unsafe hy* PassThroughHy(hy* a)
    {
        return a;
    }

    internal static unsafe ie* CastHmToIe(NativeBlock1668* a)
    {
        return (ie*)a;
    }

    internal static unsafe hn* CastHmToHn(NativeBlock1668* a)
    {
        return (hn*)a;
    }

    /// <summary>
    /// Returns the same bound that AllocateHvArray and ComputeHvBytes check counts against; the
    /// block argument is not read.
    /// </summary>
    internal static unsafe ulong GetHyMaxSize(NativeBlock1668* a)
    {
        return 329406144173384850;
    }

    /// <summary>
    /// Compares the two 64-bit values the pointers refer to, not the pointers themselves; the hn
    /// argument is unused.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool CompareLessThan(hn* a, ulong* _Left, ulong* _Right)
    {
        return (*(ulong*)_Left < *(ulong*)_Right) ? true : false;
    }

    internal static unsafe NativeBlock8Slot16* InitHwExact(NativeBlock8Slot16* a, _Exact_args_t __unnamed000, ulong* _This_arg)
    {
        *(ulong*)a = (ulong)_This_arg;
        return a;
    }

    internal static unsafe NativeBlock56Part98** PassThroughHvSlot(NativeBlock56Part98** _Val)
    {
        return _Val;
    }

    internal static unsafe NativeBlock56Part98** PassThroughHvArg(NativeBlock56Part98** _Arg)
    {
        return _Arg;
    }

    internal static unsafe NativeBlock48Part91** PassThroughIaSlot(NativeBlock48Part91** _Val)
    {
        return _Val;
    }

    internal static unsafe NativeBlock48Part91** PassThroughIaArg(NativeBlock48Part91** _Arg)
    {
        return _Arg;
    }

    internal static unsafe ie* PassThroughIe(ie* _Val)
    {
        return _Val;
    }

    internal static unsafe hn* CastHpToHn(hp* a)
    {
        return (hn*)a;
    }

    /// <summary>
    /// Ignores its argument and returns the same bound as GetHyMaxSize.
    /// </summary>
    internal static unsafe ulong GetHyCapacity(hy* A_0)
    {
        return 329406144173384850;
    }

    internal static unsafe hy* CastHmToHy(NativeBlock1668* a)
    {
        return (hy*)a;
    }

    internal static unsafe il* SetIlFromPointer(il* a, ulong* _Arg)
    {
        *(ulong*)a = (ulong)_Arg;
        return a;
    }

    /// <summary>
    /// Reads back the pointer stored in the block's first word, the reverse of SetHwFromPointer.
    /// </summary>
    internal static unsafe ulong* GetHwPointer(NativeBlock8Slot16* _Tuple)
    {
        return *(ulong**)_Tuple;
    }

    internal static unsafe hy* CastHtToHy(ht* a)
    {
        return (hy*)a;
    }

    internal static unsafe NativeBlock8Slot16* PassThroughHwArg(NativeBlock8Slot16* _Arg)
    {
        return _Arg;
    }

    internal static unsafe hz* PassThroughHzExact(hz* a, _Exact_args_t A_0)
    {
        return a;
    }

    /// <summary>
    /// Obtains no memory and returns the given address, so construction happens in place; the size
    /// and tag arguments are ignored.
    /// </summary>
    internal static unsafe void* PlacementNew(ulong __unnamed000, void* _Where, an.__clr_placement_new_t __unnamed002)
    {
        return _Where;
    }

    internal static long GetLongMaxValue()
    {
        return long.MaxValue;
    }

    /// <summary>
    /// Returns _Left when the value at _Right is greater than or equal to the value at _Left,
    /// otherwise _Right. The pointer to the smaller value is returned, and a tie goes to _Left.
    /// Example: values 5 and 7 give _Left, while 9 and 7 give _Right.
    /// </summary>
    internal static unsafe ulong* MaxPointer(ulong* _Left, ulong* _Right)
    {
        ulong* result = (*(ulong*)_Right >= *(ulong*)_Left) ? _Left : _Right;
        return result;
    }

    /// <summary>
    /// Computes only the byte size, with the same bound check as AllocateHvArray; for example, 2
    /// nodes give 112 bytes.
    /// </summary>
    internal static ulong ComputeHvBytes(ulong _Count)
    {
        if (_Count > 329406144173384850)
        {
            gbi();
        }

        return _Count * (ulong)56;
    }

    /// <summary>
    /// The 48-byte counterpart of ComputeHvBytes; for example, 2 nodes give 96 bytes.
    /// </summary>
    internal static ulong ComputeIaBytes(ulong _Count)
    {
        if (_Count > 384307168202282325)
        {
            gbi();
        }

        return _Count * (ulong)48;
    }

    internal static unsafe void* AllocateRaw(ulong _Bytes)
    {
        return @new(_Bytes);
    }

    internal static unsafe void* AllocateBytes(ulong _Bytes)
    {
        if (_Bytes == 0)
        {
            return null;
        }

        if (_Bytes >= 4096)
        {
            return gbj(_Bytes);
        }

        return @new(_Bytes);
    }

    internal static unsafe void* PlacementNew(ulong _Size, void* _Where)
    {
        return _Where;
    }

    [SpecialName]
    internal static unsafe hz* AssignHz(hz* a, hz* A_0)
    {
        return a;
    }

    internal static unsafe piecewise_construct_t* PassThroughPiecewise(piecewise_construct_t* _Arg)
    {
        return _Arg;
    }

    internal static unsafe hz* PassThroughHz(hz* _Arg)
    {
        return _Arg;
    }

    internal static unsafe bool* PassThroughBool(bool* _Arg)
    {
        return _Arg;
    }

    internal static unsafe void ReleaseFakeProxy(_Fake_proxy_ptr_impl* a)
    {
    }

    internal static unsafe _Fake_proxy_ptr_impl* InitFakeProxy(_Fake_proxy_ptr_impl* a, _Fake_allocator* A_0, _Container_base0* A_1)
    {
        return a;
    }

    internal static unsafe hz* PassThroughHzPointer(hz* a)
    {
        return a;
    }

    internal static unsafe _Zero_then_variadic_args_t* PassThroughZeroArgs(_Zero_then_variadic_args_t* _Arg)
    {
        return _Arg;
    }

    internal static unsafe ie* PassThroughIeArg(ie* _Val)
    {
        return _Val;
    }

    internal static unsafe ie* CastHmToIeNode(NativeBlock1668* a)
    {
        return (ie*)a;
    }

    internal static unsafe void ReleaseIiNode(hy* __unnamed000, NativeBlock24Slot02* _Ptr)
    {
    }

    internal static unsafe NativeBlock24Slot02* PassThroughIi(NativeBlock24Slot02* _Val)
    {
        return _Val;
    }

    /// <summary>
    /// Frees one 56-byte node and does not read the allocator argument; FreeHvNode has the same
    /// body.
    /// </summary>
    internal static unsafe void DeallocateHv(hy* _Al, NativeBlock56Part98* _Ptr)
    {
        delete((void*)_Ptr, (ulong)56);
    }

    internal static unsafe NativeBlock56Part98* ExchangeHvSlot(NativeBlock56Part98** _Val, NativeBlock56Part98** _New_val)
    {
        ulong result = *(ulong*)_Val;
        *(ulong*)_Val = *(ulong*)_New_val;
        return (NativeBlock56Part98*)result;
    }

    internal static unsafe void ReleaseHvSlot(NativeBlock56Part98** _Obj)
    {
    }

    internal static unsafe void FreeHvNode(hy* _Al, NativeBlock56Part98* _Ptr)
    {
        delete((void*)_Ptr, (ulong)56);
    }

    internal static unsafe hy* CastHtToHyPointer(ht* a)
    {
        return (hy*)a;
    }

    internal static unsafe hy* CastHmToHyPointer(NativeBlock1668* a)
    {
        return (hy*)a;
    }

    /// <summary>
    /// Tears the block down through gcf, passing one address as both the ie and the hy view;
    /// DestroyHj casts and forwards here.
    /// </summary>
    internal static unsafe void DestroyHm(NativeBlock1668* a)
    {
        gcf((ie*)a, (hy*)a);
    }

    internal static unsafe void DestroyHj(NativeBlock82* a)
    {
        DestroyHm((NativeBlock1668*)a);
    }

    internal static unsafe void ReleaseContainerBase(_Container_base0* a)
    {
    }

    internal static unsafe void ReleaseIvNode(ib* __unnamed000, NativeBlock16Slot49* _Ptr)
    {
    }

    /// <summary>
    /// The 48-byte counterpart of DeallocateHv; FreeIaNode does the same.
    /// </summary>
    internal static unsafe void DeallocateIa(ib* _Al, NativeBlock48Part91* _Ptr)
    {
        delete((void*)_Ptr, (ulong)48);
    }

    internal static unsafe NativeBlock48Part91* ExchangeIaSlot(NativeBlock48Part91** _Val, NativeBlock48Part91** _New_val)
    {
        ulong result = *(ulong*)_Val;
        *(ulong*)_Val = *(ulong*)_New_val;
        return (NativeBlock48Part91*)result;
    }

    internal static unsafe void ReleaseIaSlot(NativeBlock48Part91** _Obj)
    {
    }

    internal static unsafe void FreeIaNode(ib* _Al, NativeBlock48Part91* _Ptr)
    {
        delete((void*)_Ptr, (ulong)48);
    }

    internal static unsafe ib* CastHsToIb(hs* a)
    {
        return (ib*)a;
    }

    internal static unsafe ib* CastHkToIb(NativeBlock1661* a)
    {
        return (ib*)a;
    }

    /// <summary>
    /// Passes the block to gcs as both the ik and the ib view; DestroyHi casts and forwards here.
    /// </summary>
    internal static unsafe void DestroyHk(NativeBlock1661* a)
    {
        gcs((ik*)a, (ib*)a);
    }

    internal static unsafe void DestroyHi(NativeBlock75* a)
    {
        DestroyHk((NativeBlock1661*)a);
    }

    /// <summary>
    /// Runs gcz on the iterator in place and returns it; ClearIxIterator does the same for the
    /// other iterator type.
    /// </summary>
    internal static unsafe NativeBlock855* ClearIzIterator(NativeBlock855* a)
    {
        gcz((iy*)a);
        return a;
    }

    internal static unsafe Slot8Block092* ClearIxIterator(Slot8Block092* a)
    {
        gcz((iy*)a);
        return a;
    }

    /// <summary>
    /// Two iterators count as equal when their stored node pointers match; the node contents are
    /// not compared.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsEqualIz(NativeBlock855* a, NativeBlock855* _Right)
    {
        return (*(ulong*)a == *(ulong*)_Right) ? true : false;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsNotEqualIz(NativeBlock855* a, NativeBlock855* _Right)
    {
        return (*(ulong*)a != *(ulong*)_Right) ? true : false;
    }

    internal static unsafe ik* PassThroughIk(ik* _Val)
    {
        return _Val;
    }

    internal static unsafe ik* CastHkToIk(NativeBlock1661* a)
    {
        return (ik*)a;
    }

    internal static unsafe void ReleaseIteratorBase(_Iterator_base0* a, void* A_0)
    {
    }

    /// <summary>
    /// Records only the node pointer in the iterator's first word; the list argument is not stored.
    /// </summary>
    internal static unsafe iy* InitIyFromNode(iy* a, NativeBlock48Part91* _Pnode, ik* _Plist)
    {
        *(ulong*)a = (ulong)_Pnode;
        return a;
    }

    internal static unsafe NativeBlock855* InitIzFromNode(NativeBlock855* a, NativeBlock48Part91* A_0, ik* A_1)
    {
        *(ulong*)a = (ulong)A_0;
        return a;
    }

    internal static unsafe Slot8Block092* InitIxFromNode(Slot8Block092* a, NativeBlock48Part91* A_0, ik* A_1)
    {
        *(ulong*)a = (ulong)A_0;
        return a;
    }

    /// <summary>
    /// Copies the block's leading word into the iterator, so the iterator starts at whatever node
    /// pointer the block holds there.
    /// </summary>
    internal static unsafe Slot8Block092* CopyHkToIx(NativeBlock1661* a, Slot8Block092* b)
    {
        *(ulong*)b = *(ulong*)a;
        return b;
    }

    internal static unsafe NativeBlock16Slot49* PassThroughIv(NativeBlock16Slot49* _Val)
    {
        return _Val;
    }

    internal static unsafe NativeBlock16Slot49* PassThroughIvPointer(NativeBlock16Slot49* _Val)
    {
        return _Val;
    }

    /// <summary>
    /// Adds 32 bytes to the stored node address to reach the 16-byte value inside the 48-byte node;
    /// a node at 0x1000 yields 0x1020. GetIxValuePointer and GetIxHeadPointer compute the same
    /// offset.
    /// </summary>
    internal static unsafe NativeBlock16Slot49* GetIzValuePointer(NativeBlock855* a)
    {
        return (NativeBlock16Slot49*)(*(ulong*)a + 32);
    }

    internal static unsafe NativeBlock16Slot49* GetIxValuePointer(Slot8Block092* a)
    {
        return (NativeBlock16Slot49*)(*(ulong*)a + 32);
    }

    internal static unsafe NativeBlock16Slot49* GetIxHeadPointer(Slot8Block092* a)
    {
        return (NativeBlock16Slot49*)(*(ulong*)a + 32);
    }
}

internal unsafe partial class Module1
{
    /// <summary>
    /// Copies the double held in the angle's first 8 bytes and returns the destination for
    /// chaining.
    /// </summary>
    [SpecialName]
    internal static unsafe XAngle* AssignAngle(XAngle* b, XAngle* a)
    {
        *(double*)b = *(double*)a;
        return b;
    }

    /// <summary>
    /// Writes the radian value directly into the angle's first 8 bytes, with no conversion or range
    /// check.
    /// </summary>
    internal static unsafe XAngle* SetAngleRadians(XAngle* a, double _rad)
    {
        *(double*)a = _rad;
        return a;
    }

    /// <summary>
    /// Placement-delete partner that does nothing, matching the PlacementNew below, which allocates
    /// nothing.
    /// </summary>
    internal static unsafe void delete(void* A_0, void* A_1, aa.__clr_placement_new_t A_2)
    {
    }

    internal static unsafe void* PlacementNew(ulong __unnamed000, void* _Where, aa.__clr_placement_new_t __unnamed002)
    {
        return _Where;
    }
}

internal unsafe partial class Module1
{
    /// <summary>
    /// Reads the channel pointer stored in the block's first word and leaves the block unchanged.
    /// </summary>
    internal static unsafe VD.XVideoChannel* GetVideoChannel(jk* a)
    {
        return (VD.XVideoChannel*)*(ulong*)a;
    }

    internal static unsafe void* PlacementNew(ulong __unnamed000, void* _Where, ab.__clr_placement_new_t __unnamed002)
    {
        return _Where;
    }

    internal static unsafe void delete(void* A_0, void* A_1, ab.__clr_placement_new_t A_2)
    {
    }
}
