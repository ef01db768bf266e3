/*
 * Small helpers over raw native memory layouts. Most of them treat the first 8-byte slot of a
 * structure as a pointer or handle, and read, write, swap or compare it. Byte allocations are
 * routed by size: zero gives null, 4096 bytes and above go to gbj, and smaller requests go to
 * @new. The 48-byte array allocator uses the same split after a count limit. Tree iterators are
 * single pointer slots: Init* stores a node, Reset* zeroes it, Equals* compares two slots, and the
 * head-node getters step 32 bytes into the node pointed at. Holders are released through
 * ReleaseXObject, and XString contents are decoded as UTF-8 into managed strings. Many members are
 * identities, casts or empty bodies.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using Elnovex.XDL;
using Elnovex.XDL.GR;
using Elnovex.XDL.IO;
using Elnovex.XDL.VD;
using NativeLayouts;

internal unsafe partial class Module1
{
    /// <summary>
    /// Copies the 8-byte handle slot from source into target, first passing any non-zero handle to
    /// irh. If either step throws, target is set to zero instead. The attribute lets this catch
    /// also see process-corrupted-state exceptions. Target is returned so calls can chain.
    /// </summary>
    [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
    internal static Elnovex.XDL.SharedHandleSc* AssignSharedHandleSc(Elnovex.XDL.SharedHandleSc* target, Elnovex.XDL.SharedHandleSc* source)
    {
        try
        {
            // The handle is read as a signed 64-bit value and reinterpreted as unsigned. Only zero
            // skips irh, so every other bit pattern, negative ones included, reaches it.
            ulong handle = (ulong)(*(long*)source);
            if (handle != 0ul)
            {
                // irh runs before the copy, so if it throws, target ends up zero rather than
                // holding the source handle.
                irh(handle);
            }
            *(long*)target = *(long*)source;
        }
        catch
        {
            *(long*)target = 0L;
        }
        return target;
    }

    /// <summary>
    /// Same steps as AssignSharedHandleSc for the Sd layout: a non-zero source handle goes to irh,
    /// then the slot is copied, and any exception leaves target zero.
    /// </summary>
    [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
    internal static Elnovex.XDL.SharedHandleSd* AssignSharedHandleSd(Elnovex.XDL.SharedHandleSd* target, Elnovex.XDL.SharedHandleSd* source)
    {
        try
        {
            ulong handle = (ulong)(*(long*)source);
            if (handle != 0ul)
            {
                irh(handle);
            }
            *(long*)target = *(long*)source;
        }
        catch
        {
            *(long*)target = 0L;
        }
        return target;
    }

    /// <summary>
    /// Same irh-then-copy pattern for the Se layout, with target zeroed on any exception.
    /// </summary>
    [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
    internal static Elnovex.XDL.SharedHandleSe* AssignSharedHandleSe(Elnovex.XDL.SharedHandleSe* target, Elnovex.XDL.SharedHandleSe* source)
    {
        try
        {
            ulong handle = (ulong)(*(long*)source);
            if (handle != 0ul)
            {
                irh(handle);
            }
            *(long*)target = *(long*)source;
        }
        catch
        {
            *(long*)target = 0L;
        }
        return target;
    }

    /// <summary>
    /// Same irh-then-copy pattern for the Sf layout, with target zeroed on any exception.
    /// </summary>
    [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
    internal static Elnovex.XDL.SharedHandleSf* AssignSharedHandleSf(Elnovex.XDL.SharedHandleSf* target, Elnovex.XDL.SharedHandleSf* source)
    {
        try
        {
            ulong handle = (ulong)(*(long*)source);
            if (handle != 0ul)
            {
                irh(handle);
            }
            *(long*)target = *(long*)source;
        }
        catch
        {
            *(long*)target = 0L;
        }
        return target;
    }

    /// <summary>
    /// Empty body: nothing is released for the arena handle here.
    /// </summary>
    internal static void DestroyArenaHandle(NativeLayouts.ArenaHandle* handle)
    {
    }

    internal static void DestroyArenaNode(NativeLayouts.ArenaNode* node)
    {
    }

    internal static void DestroyLevelInfoArray(Elnovex.XDL.IO.XPBILevelInfo** elements, ulong count)
    {
    }

    internal static NativeLayouts.AllocatorBase* IdentityAllocator(NativeLayouts.AllocatorBase* allocator)
    {
        return allocator;
    }

    internal static void DestroyArenaNodeValue(NativeLayouts.ArenaNode.ArenaNodeValue* value)
    {
    }

    /// <summary>
    /// The second allocator is ignored; the first is always returned.
    /// </summary>
    internal static NativeLayouts.AllocatorBase* SelectAllocator(NativeLayouts.AllocatorBase* allocator, NativeLayouts.AllocatorBase* other)
    {
        return allocator;
    }

    /// <summary>
    /// Reinterprets the sentinel address as an allocator with no offset, so the allocator view
    /// starts at the sentinel's first byte.
    /// </summary>
    internal static NativeLayouts.AllocatorBase* CastSentinelToAllocator(NativeLayouts.NodeSentinel* sentinel)
    {
        return (NativeLayouts.AllocatorBase*)sentinel;
    }

    internal static NativeLayouts.AllocatorBase* ConvertSentinelToAllocator(NativeLayouts.NodeSentinel* sentinel)
    {
        return (NativeLayouts.AllocatorBase*)sentinel;
    }

    /// <summary>
    /// Passes the protocol to goi, then frees its 56-byte block only when bit 0 of flags is set.
    /// For example, flags 1 or 3 free it and flags 0 or 2 do not. The same address is returned in
    /// both cases.
    /// </summary>
    internal static void* DeleteDataSourceProtocol(Elnovex.XDL.GR.XPBTDataSourceProtocol* protocol, uint flags)
    {
        goi(protocol);
        if ((flags & 1u) != 0u)
        {
            delete((void*)protocol, 56ul);
        }
        return (void*)protocol;
    }

    internal static NativeLayouts.AllocatorBase* SelectAllocatorFirst(NativeLayouts.AllocatorBase* allocator, NativeLayouts.AllocatorBase* other)
    {
        return allocator;
    }

    internal static NativeLayouts.AllocatorBase* IdentityAllocatorArg(NativeLayouts.AllocatorBase* allocator)
    {
        return allocator;
    }

    /// <summary>
    /// Allocates one byte more than *capacity but leaves *capacity at its old value on return. For
    /// a capacity of 15, AllocateBytes receives 16 and *capacity reads 15 again afterwards.
    /// </summary>
    internal static sbyte* AllocateWithCountIncrement(NativeLayouts.AllocatorBase* allocator, ulong* capacity)
    {
        *capacity = *capacity + 1ul;
        // Between the increment and the decrement, *capacity holds the larger value.
        sbyte* buffer = AllocateBytes(allocator, *capacity);
        *capacity = *capacity - 1ul;
        return buffer;
    }

    internal static void AssignCharPtr(sbyte** target, sbyte** source)
    {
        *target = *source;
    }

    internal static sbyte* IdentityCharPtr(sbyte* pointer)
    {
        return pointer;
    }

    internal static NativeLayouts.ArenaNode* IdentityArenaNode(NativeLayouts.ArenaNode* node)
    {
        return node;
    }

    internal static void AssignCharPtrCopy(sbyte** target, sbyte** source)
    {
        *target = *source;
    }

    internal static NativeLayouts.AllocatorBase* CastArenaHandleToAllocator(NativeLayouts.ArenaHandle* handle)
    {
        return (NativeLayouts.AllocatorBase*)handle;
    }

    internal static NativeLayouts.AllocatorBase* ConvertArenaHandleToAllocator(NativeLayouts.ArenaHandle* handle)
    {
        return (NativeLayouts.AllocatorBase*)handle;
    }

    internal static void DestroyArenaValuePair(NativeLayouts.ArenaNode.ArenaNodeValue* value)
    {
    }

    internal static void DestroyArenaNodeRef(NativeLayouts.ArenaNode* node)
    {
    }

    /// <summary>
    /// Returns whichever pointer refers to the larger value. On a tie (both 7, say) left wins
    /// because the test is &gt;=.
    /// </summary>
    internal static ulong* SelectMaxUlongPointer(ulong* left, ulong* right)
    {
        ulong* larger;
        if (*left >= *right)
        {
            larger = left;
        }
        else
        {
            larger = right;
        }
        return larger;
    }

    internal static void DestroySentinelPair(NativeLayouts.NodeSentinel* sentinel, NativeLayouts.NodeSentinel* other)
    {
    }

    /// <summary>
    /// Fixed limit equal to long.MaxValue (2^63 − 1), independent of the sentinel passed in.
    /// </summary>
    internal static ulong SentinelMaxSize(NativeLayouts.NodeSentinel* sentinel)
    {
        return 9223372036854775807ul;
    }

    internal static void CopyByte(sbyte* target, sbyte* source)
    {
        *target = *source;
    }

    /// <summary>
    /// Reads the count through the pointer and defers to AllocateBytes, so the same zero and
    /// 4096-byte rules apply.
    /// </summary>
    internal static sbyte* AllocateByCount(NativeLayouts.AllocatorBase* allocator, ulong* count)
    {
        return AllocateBytes(allocator, *count);
    }

    internal static sbyte** ReturnCharPtrPtr(sbyte** value)
    {
        return value;
    }

    internal static sbyte** PassCharPtrPtr(sbyte** value)
    {
        return value;
    }

    internal static sbyte** PassCharPtrPtrRef(sbyte** value)
    {
        return value;
    }

    internal static void NoOpCharPtrPtr(sbyte** value)
    {
    }

    /// <summary>
    /// Unlike SentinelMaxSize, this reports the full unsigned 64-bit range.
    /// </summary>
    internal static ulong AllocatorMaxSize(NativeLayouts.AllocatorBase* allocator)
    {
        return ulong.MaxValue;
    }

    /// <summary>
    /// The allocator argument is not used; only count decides which path is taken.
    /// </summary>
    internal static sbyte* AllocateBytes(NativeLayouts.AllocatorBase* allocator, ulong count)
    {
        void* buffer;
        // A zero count yields null without calling either allocation routine.
        if (count == 0ul)
        {
            buffer = null;
        }
        else if (count >= 4096ul)
        {
            // Requests of 4096 bytes or more come here: 4095 bytes still goes to @new, 4096 goes
            // to gbj.
            buffer = gbj(count);
        }
        else
        {
            buffer = @new(count);
        }
        return (sbyte*)buffer;
    }

    internal static ulong CountIdentity(ulong count)
    {
        return count;
    }

    /// <summary>
    /// Reads the holder's first pointer slot and returns it typed as an ExHandle.
    /// </summary>
    internal static Elnovex.XDL.ExHandle* GetExFromCdd(Elnovex.XDL.CddHolder* holder)
    {
        return *(Elnovex.XDL.ExHandle**)holder;
    }

    /// <summary>
    /// Releases the object in the holder's first slot through ReleaseXObject when that slot is
    /// non-null. On success the slot keeps its value; it is overwritten with zero only when the
    /// release throws.
    /// </summary>
    [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
    internal static void ReleaseCdd(Elnovex.XDL.CddHolder* holder)
    {
        try
        {
            Elnovex.XDL.XObject* instance = *(Elnovex.XDL.XObject**)holder;
            if (instance != null)
            {
                ReleaseXObject(instance);
            }
        }
        catch
        {
            *(long*)holder = 0L;
        }
    }

    /// <summary>
    /// Same release pattern as ReleaseCdd, applied to a BcqHolder.
    /// </summary>
    [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
    internal static void ReleaseBcq(Elnovex.XDL.BcqHolder* holder)
    {
        try
        {
            Elnovex.XDL.XObject* instance = *(Elnovex.XDL.XObject**)holder;
            if (instance != null)
            {
                ReleaseXObject(instance);
            }
        }
        catch
        {
            *(long*)holder = 0L;
        }
    }

    /// <summary>
    /// Same release pattern as ReleaseCdd, applied to a BcpHolder.
    /// </summary>
    [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
    internal static void ReleaseBcp(Elnovex.XDL.BcpHolder* holder)
    {
        try
        {
            Elnovex.XDL.XObject* instance = *(Elnovex.XDL.XObject**)holder;
            if (instance != null)
            {
                ReleaseXObject(instance);
            }
        }
        catch
        {
            *(long*)holder = 0L;
        }
    }

    internal static void DestroyUlongArray(ulong* elements, ulong count)
    {
    }

    /// <summary>
    /// Treats the first 8 bytes of the angle as a double and multiplies it by XConstants.Rad2Deg.
    /// </summary>
    internal static double AngleToDegrees(Elnovex.XDL.XAngle* angle)
    {
        return *(double*)angle * Elnovex.NXDL.XConstants.Rad2Deg;
    }

    /// <summary>
    /// Delegates to gqt with both pointers reinterpreted as FaHandle, then returns target for
    /// chaining.
    /// </summary>
    internal static Elnovex.XDL.FeHandle* AssignFe(Elnovex.XDL.FeHandle* target, Elnovex.XDL.FeHandle* source)
    {
        gqt((Elnovex.XDL.FaHandle*)target, (Elnovex.XDL.FaHandle*)source);
        return target;
    }

    internal static void ResetCdk(NativeLayouts.NativeBlock16Part123* block)
    {
        // Passes the block's address to gsb viewed as a CdjBase; no offset is applied.
        gsb((NativeLayouts.CdjBase*)block);
    }

    internal static Elnovex.XDL.XString* CastBksToXString(NativeLayouts.NativeBlock117* value)
    {
        return (Elnovex.XDL.XString*)value;
    }

    internal static void AssignAtlPtr(NativeLayouts.NativeBlock48Part23** target, NativeLayouts.NativeBlock48Part23** source)
    {
        *target = *source;
    }

    internal static NativeLayouts.NativeBlock48Part23** PassAtlPtrPtr(NativeLayouts.NativeBlock48Part23** value)
    {
        return value;
    }

    /// <summary>
    /// Replaces the pointer in *value with the one stored at *newValue and returns the pointer that
    /// was there before, so the caller receives the old one.
    /// </summary>
    internal static NativeLayouts.NativeBlock48Part23* SwapAtlPointer(NativeLayouts.NativeBlock48Part23** value, void** newValue)
    {
        NativeLayouts.NativeBlock48Part23* previous = *value;
        *value = *(NativeLayouts.NativeBlock48Part23**)newValue;
        return previous;
    }

    internal static NativeLayouts.AexHandle* CastSkToAex(NativeLayouts.SkBase* value)
    {
        return (NativeLayouts.AexHandle*)value;
    }

    internal static NativeLayouts.AgyHandle* CastSkToAgy(NativeLayouts.SkBase* value)
    {
        return (NativeLayouts.AgyHandle*)value;
    }

    /// <summary>
    /// The largest count for which count × 48 still fits in a ulong: 384307168202282325 × 48 =
    /// 18446744073709551600, just under 2^64 − 1. AeyMaxSize reports the same value, and
    /// AllocateAtlArray checks against it.
    /// </summary>
    internal static ulong SkMaxSize(NativeLayouts.SkBase* value)
    {
        return 384307168202282325ul;
    }

    internal static NativeLayouts.NativeBlock48Part23** ReturnAtlPtrPtr(NativeLayouts.NativeBlock48Part23** value)
    {
        return value;
    }

    internal static NativeLayouts.AexHandle* IdentityAex(NativeLayouts.AexHandle* value)
    {
        return value;
    }

    internal static NativeLayouts.AgyHandle* CastAveToAgy(NativeLayouts.AveHandle* value)
    {
        return (NativeLayouts.AgyHandle*)value;
    }

    internal static ulong AeyMaxSize(NativeLayouts.AeyHandle* value)
    {
        return 384307168202282325ul;
    }

    internal static NativeLayouts.AeyHandle* CastSkToAey(NativeLayouts.SkBase* value)
    {
        return (NativeLayouts.AeyHandle*)value;
    }

    internal static NativeLayouts.AeyHandle* CastBcaToAey(NativeLayouts.BcaHandle* value)
    {
        return (NativeLayouts.AeyHandle*)value;
    }

    internal static NativeLayouts.NativeBlock8Slot08* IdentityBle(NativeLayouts.NativeBlock8Slot08* value)
    {
        return value;
    }

    /// <summary>
    /// Reads the string pointer stored in the tuple's first slot; the Set/Init/Assign helpers below
    /// write that same slot.
    /// </summary>
    internal static Elnovex.XDL.XString* GetXStringFromBle(NativeLayouts.NativeBlock8Slot08* tuple)
    {
        return *(Elnovex.XDL.XString**)tuple;
    }

    internal static NativeLayouts.NativeBlock48Part23* AllocateAtlArray(NativeLayouts.AeyHandle* allocator, ulong count)
    {
        // Counts above the SkMaxSize limit go to gbi first, since a larger count would make count
        // × 48 wrap around.
        if (count > 384307168202282325ul)
        {
            gbi();
        }
        // For example, 100 elements give 4800 bytes and take the gbj path; 85 elements give 4080
        // bytes and take @new.
        ulong size = count * 48ul;
        void* buffer;
        if (size == 0ul)
        {
            buffer = null;
        }
        else if (size >= 4096ul)
        {
            buffer = gbj(size);
        }
        else
        {
            buffer = @new(size);
        }
        return (NativeLayouts.NativeBlock48Part23*)buffer;
    }

    internal static NativeLayouts.NativeBlock48Part23** IdentityAtlPtrPtr(NativeLayouts.NativeBlock48Part23** value)
    {
        return value;
    }

    internal static void DestroyFramePictures(Elnovex.XDL.VD.XFramePicture** elements, ulong count)
    {
    }

    internal static void DestroyAtlPtr(NativeLayouts.NativeBlock48Part23** value)
    {
    }

    internal static NativeLayouts.NativeBlock117* IdentityBks(NativeLayouts.NativeBlock117* value)
    {
        return value;
    }

    internal static NativeLayouts.NativeBlock8Slot08* ReturnBle(NativeLayouts.NativeBlock8Slot08* value)
    {
        return value;
    }

    internal static NativeLayouts.NativeBlock48Part23** ReturnAtlPtrPtrArg(NativeLayouts.NativeBlock48Part23** value)
    {
        return value;
    }

    /// <summary>
    /// The comparer argument is ignored; equality is whatever isb reports for the two strings.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool EqualsXString(NativeLayouts.AgyHandle* comparer, Elnovex.XDL.XString* left, Elnovex.XDL.XString* right)
    {
        return isb(left, right);
    }

    internal static NativeLayouts.AeyHandle* ConvertBcaToAey(NativeLayouts.BcaHandle* value)
    {
        return (NativeLayouts.AeyHandle*)value;
    }

    internal static NativeLayouts.AeyHandle* ConvertSkToAey(NativeLayouts.SkBase* value)
    {
        return (NativeLayouts.AeyHandle*)value;
    }

    /// <summary>
    /// Stores the string pointer in the wrapper's first slot, overwriting what was there, and
    /// returns the wrapper.
    /// </summary>
    internal static NativeLayouts.BruWrapper* SetBruFromXString(NativeLayouts.BruWrapper* wrapper, Elnovex.XDL.XString* text)
    {
        *(Elnovex.XDL.XString**)wrapper = text;
        return wrapper;
    }

    /// <summary>
    /// The tag parameter only selects this overload; the tuple receives just the string pointer.
    /// </summary>
    internal static NativeLayouts.NativeBlock8Slot08* InitBleFromXString(NativeLayouts.NativeBlock8Slot08* tuple, NativeLayouts._Exact_args_t tag, Elnovex.XDL.XString* text)
    {
        *(Elnovex.XDL.XString**)tuple = text;
        return tuple;
    }

    internal static NativeLayouts.NativeBlock8Slot08* AssignBleXString(NativeLayouts.NativeBlock8Slot08* tuple, Elnovex.XDL.XString* text)
    {
        *(Elnovex.XDL.XString**)tuple = text;
        return tuple;
    }

    internal static Elnovex.XDL.XString* IdentityXString(Elnovex.XDL.XString* text)
    {
        return text;
    }

    internal static NativeLayouts.NativeBlock8Slot08* SetBleXString(NativeLayouts.NativeBlock8Slot08* tuple, Elnovex.XDL.XString* text)
    {
        *(Elnovex.XDL.XString**)tuple = text;
        return tuple;
    }

    internal static NativeLayouts.AexHandle* ReturnAex(NativeLayouts.AexHandle* value)
    {
        return value;
    }

    internal static NativeLayouts.AexHandle* ConvertSkToAex(NativeLayouts.SkBase* value)
    {
        return (NativeLayouts.AexHandle*)value;
    }

    /// <summary>
    /// Exposes the record's storage as raw bytes starting at its first byte.
    /// </summary>
    internal static byte* CastKlvToBytePtr(Elnovex.XDL.VD.KlvRecord* record)
    {
        return (byte*)record;
    }

    internal static void DestroyTlvArray(Elnovex.XDL.VD.TlvRecord** elements, ulong count)
    {
    }

    /// <summary>
    /// Writes the tag into the record's first four bytes; GetTlvTag reads the same four bytes back.
    /// </summary>
    internal static void SetTlvTag(Elnovex.XDL.VD.TlvRecord* record, int tag)
    {
        *(int*)record = tag;
    }

    internal static int GetTlvTag(Elnovex.XDL.VD.TlvRecord* record)
    {
        return *(int*)record;
    }

    /// <summary>
    /// When iyd reports true for the string, the result is an empty string. Otherwise iyc supplies
    /// the byte count and nok the start address, and exactly those bytes are decoded as UTF-8.
    /// </summary>
    internal static string XStringToManaged(Elnovex.XDL.XString* text)
    {
        string result;
        if (iyd(text))
        {
            result = "";
        }
        else
        {
            // Bytes are copied into a managed array first because Encoding.GetString here works on
            // a managed byte array.
            byte[] bytes = new byte[iyc(text)];
            Marshal.Copy((IntPtr)(void*)nok(text), bytes, 0, bytes.Length);
            result = Encoding.UTF8.GetString(bytes);
        }
        return result;
    }

    /// <summary>
    /// Returns null when buffer is null or length is negative, and an empty string for length zero.
    /// Otherwise it decodes exactly length bytes as UTF-8. No terminator is searched for, so
    /// embedded zero bytes become characters.
    /// </summary>
    internal static string Utf8BytesToString(byte* buffer, int length)
    {
        byte[] bytes;
        string result = null;
        if (buffer != null && length >= 0)
        {
            if (length == 0)
            {
                result = string.Empty;
            }
            else
            {
                bytes = new byte[length];
                Marshal.Copy((IntPtr)(void*)buffer, bytes, 0, bytes.Length);
                result = Encoding.UTF8.GetString(bytes);
            }
        }
        return result;
    }

    /// <summary>
    /// Reads the holder's first pointer slot typed as a BilHandle; ReleaseBcp releases the same
    /// slot.
    /// </summary>
    internal static Elnovex.XDL.BilHandle* GetBilFromBcp(Elnovex.XDL.BcpHolder* holder)
    {
        return *(Elnovex.XDL.BilHandle**)holder;
    }

    internal static Elnovex.XDL.XjHandle* GetXjFromBcq(Elnovex.XDL.BcqHolder* holder)
    {
        return *(Elnovex.XDL.XjHandle**)holder;
    }

    internal static byte* GetBytePtrFromEy(Elnovex.XDL.EyHandle* holder)
    {
        return *(byte**)holder;
    }

    /// <summary>
    /// Each Reset* helper zeroes the iterator's single 8-byte node slot, leaving it pointing at no
    /// node.
    /// </summary>
    internal static NativeLayouts.Slot8Block097* ResetCbr(NativeLayouts.Slot8Block097* iterator)
    {
        *(long*)iterator = 0L;
        return iterator;
    }

    internal static NativeLayouts.NativeBlock859* ResetCdz(NativeLayouts.NativeBlock859* iterator)
    {
        *(long*)iterator = 0L;
        return iterator;
    }

    internal static NativeLayouts.Slot8Block038* ResetGv(NativeLayouts.Slot8Block038* iterator)
    {
        *(long*)iterator = 0L;
        return iterator;
    }

    internal static NativeLayouts.NativeBlock807* ResetCea(NativeLayouts.NativeBlock807* iterator)
    {
        *(long*)iterator = 0L;
        return iterator;
    }

    internal static NativeLayouts.CecTree* ResetCec(NativeLayouts.CecTree* iterator)
    {
        *(long*)iterator = 0L;
        return iterator;
    }

    /// <summary>
    /// Passes the iterator's address to hbx viewed as a CecTree, the same call ClearCecTree makes.
    /// </summary>
    internal static NativeLayouts.Slot8Block097* ClearCbrTree(NativeLayouts.Slot8Block097* iterator)
    {
        hbx((NativeLayouts.CecTree*)iterator);
        return iterator;
    }

    /// <summary>
    /// Follows the node pointer held in the iterator and steps 32 bytes into that node. A zeroed
    /// iterator would yield address 32, so the slot must hold a node first.
    /// </summary>
    internal static NativeLayouts.NativeBlock482* GetCbrHeadNode(NativeLayouts.Slot8Block097* iterator)
    {
        return (NativeLayouts.NativeBlock482*)(*(byte**)iterator + 32);
    }

    /// <summary>
    /// Two iterators are equal exactly when their node slots hold the same pointer; the nodes'
    /// contents are not compared.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool EqualsCdz(NativeLayouts.NativeBlock859* left, NativeLayouts.NativeBlock859* right)
    {
        return *(long*)left == *(long*)right;
    }

    /// <summary>
    /// Copies the container's first 8-byte slot into the result iterator.
    /// </summary>
    internal static NativeLayouts.Slot8Block097* AssignCbrFromAkq(NativeLayouts.NativeBlock1666* container, NativeLayouts.Slot8Block097* result)
    {
        *(long*)result = *(long*)container;
        return result;
    }

    internal static NativeLayouts.CdsTree* ResetCds(NativeLayouts.CdsTree* iterator)
    {
        *(long*)iterator = 0L;
        return iterator;
    }

    /// <summary>
    /// Passes the iterator's address to hch viewed as a CdsTree, the same call ClearCeaTree makes.
    /// </summary>
    internal static NativeLayouts.Slot8Block038* ClearGvTree(NativeLayouts.Slot8Block038* iterator)
    {
        hch((NativeLayouts.CdsTree*)iterator);
        return iterator;
    }

    internal static NativeLayouts.NativeBlock24Slot01* GetGvHeadNode(NativeLayouts.Slot8Block038* iterator)
    {
        return (NativeLayouts.NativeBlock24Slot01*)(*(byte**)iterator + 32);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool EqualsCea(NativeLayouts.NativeBlock807* left, NativeLayouts.NativeBlock807* right)
    {
        return *(long*)left == *(long*)right;
    }

    /// <summary>
    /// Stores the pointer returned by gym for the given key into the iterator's slot.
    /// </summary>
    internal static NativeLayouts.Slot8Block038* AssignGvFromKey(NativeLayouts.NativeBlock1607* tree, NativeLayouts.Slot8Block038* result, int* key)
    {
        *(long*)result = (long)gym(tree, key);
        return result;
    }

    internal static NativeLayouts.Slot8Block038* AssignGvFromGd(NativeLayouts.NativeBlock1607* tree, NativeLayouts.Slot8Block038* result)
    {
        *(long*)result = *(long*)tree;
        return result;
    }

    /// <summary>
    /// The list argument is not used: the iterator only records the node pointer, as in the other
    /// Init* helpers.
    /// </summary>
    internal static NativeLayouts.Slot8Block038* InitGv(NativeLayouts.Slot8Block038* iterator, NativeLayouts.NativeBlock56Part37* node, NativeLayouts.GcList* list)
    {
        *(NativeLayouts.NativeBlock56Part37**)iterator = node;
        return iterator;
    }

    internal static NativeLayouts.Slot8Block097* InitCbr(NativeLayouts.Slot8Block097* iterator, NativeLayouts.NativeBlock80Part96* node, NativeLayouts.AwmList* list)
    {
        *(NativeLayouts.NativeBlock80Part96**)iterator = node;
        return iterator;
    }

    internal static NativeLayouts.NativeBlock807* InitCea(NativeLayouts.NativeBlock807* iterator, NativeLayouts.NativeBlock56Part37* node, NativeLayouts.GcList* list)
    {
        *(NativeLayouts.NativeBlock56Part37**)iterator = node;
        return iterator;
    }

    internal static NativeLayouts.NativeBlock859* InitCdz(NativeLayouts.NativeBlock859* iterator, NativeLayouts.NativeBlock80Part96* node, NativeLayouts.AwmList* list)
    {
        *(NativeLayouts.NativeBlock80Part96**)iterator = node;
        return iterator;
    }

    internal static NativeLayouts.NativeBlock24Slot01* IdentityGe(NativeLayouts.NativeBlock24Slot01* value)
    {
        return value;
    }

    internal static NativeLayouts.NativeBlock482* IdentityBqf(NativeLayouts.NativeBlock482* value)
    {
        return value;
    }

    /// <summary>
    /// Calls hax with the container's own address viewed as an AwlAllocator and stores the result
    /// in the container's first slot, overwriting whatever that slot held.
    /// </summary>
    internal static void InitFromAwl(NativeLayouts.NativeBlock1659* container)
    {
        *(long*)container = (long)hax((NativeLayouts.AwlAllocator*)container);
    }

    internal static NativeLayouts.CecTree* InitCec(NativeLayouts.CecTree* iterator, NativeLayouts.NativeBlock80Part96* node, NativeLayouts.AwmList* list)
    {
        *(NativeLayouts.NativeBlock80Part96**)iterator = node;
        return iterator;
    }

    internal static NativeLayouts.NativeBlock482* GetBqfFromCbr(NativeLayouts.Slot8Block097* iterator)
    {
        return (NativeLayouts.NativeBlock482*)(*(byte**)iterator + 32);
    }

    internal static NativeLayouts.NativeBlock859* ClearCecTree(NativeLayouts.NativeBlock859* iterator)
    {
        hbx((NativeLayouts.CecTree*)iterator);
        return iterator;
    }

    internal static void NoOpAwmPtr(NativeLayouts.AwmList* list, NativeLayouts.NativeBlock80Part96* node)
    {
    }

    internal static NativeLayouts.AwmList* CastAkqToAwm(NativeLayouts.NativeBlock1666* container)
    {
        return (NativeLayouts.AwmList*)container;
    }

    /// <summary>
    /// Same self-initialising pattern as InitFromAwl, with hbb on the AwnAllocator view.
    /// </summary>
    internal static void InitAkqFromAwn(NativeLayouts.NativeBlock1666* container)
    {
        *(long*)container = (long)hbb((NativeLayouts.AwnAllocator*)container);
    }

    /// <summary>
    /// Same self-initialising pattern, with hbd on the GmAllocator view.
    /// </summary>
    internal static void InitGqFromGm(NativeLayouts.NativeBlock1651* container)
    {
        *(long*)container = (long)hbd((NativeLayouts.GmAllocator*)container);
    }

    internal static NativeLayouts.CdsTree* InitCds(NativeLayouts.CdsTree* iterator, NativeLayouts.NativeBlock56Part37* node, NativeLayouts.GcList* list)
    {
        *(NativeLayouts.NativeBlock56Part37**)iterator = node;
        return iterator;
    }

    /// <summary>
    /// Copies the node slot so the Ceo iterator refers to the same node as the source.
    /// </summary>
    internal static NativeLayouts.CeoIterator* AssignCeoFromGv(NativeLayouts.Slot8Block038* source, NativeLayouts.CeoIterator* result)
    {
        *(long*)result = *(long*)source;
        return result;
    }

    internal static NativeLayouts.NativeBlock24Slot01* GetGeFromGv(NativeLayouts.Slot8Block038* iterator)
    {
        return (NativeLayouts.NativeBlock24Slot01*)(*(byte**)iterator + 32);
    }

    /// <summary>
    /// Passes the iterator's address to hch as a CdsTree, matching ClearGvTree.
    /// </summary>
    internal static NativeLayouts.NativeBlock807* ClearCeaTree(NativeLayouts.NativeBlock807* iterator)
    {
        hch((NativeLayouts.CdsTree*)iterator);
        return iterator;
    }

    internal static void NoOpGcPtr(NativeLayouts.GcList* list, NativeLayouts.NativeBlock56Part37* node)
    {
    }

    internal static NativeLayouts.GcList* CastGdToGc(NativeLayouts.NativeBlock1607* tree)
    {
        return (NativeLayouts.GcList*)tree;
    }

    /// <summary>
    /// Same self-initialising pattern, with hbh on the GgAllocator view of the tree.
    /// </summary>
    internal static void InitGdFromGg(NativeLayouts.NativeBlock1607* tree)
    {
        *(long*)tree = (long)hbh((NativeLayouts.GgAllocator*)tree);
    }

    internal static NativeLayouts.CeoIterator* InitCeo(NativeLayouts.CeoIterator* iterator, NativeLayouts.NativeBlock56Part37* node, NativeLayouts.GcList* list)
    {
        *(NativeLayouts.NativeBlock56Part37**)iterator = node;
        return iterator;
    }

    /// <summary>
    /// Reinterprets the value's address as a pointer to an iterator pointer; no data is read or
    /// moved.
    /// </summary>
    internal static NativeLayouts.Slot8Block097** CastAknToCbrPtr(NativeLayouts.NativeBlock16Slot47* value)
    {
        return (NativeLayouts.Slot8Block097**)value;
    }

    internal static NativeLayouts.Slot8Block038** CastGkToGvPtr(NativeLayouts.NativeBlock16Slot39* value)
    {
        return (NativeLayouts.Slot8Block038**)value;
    }

    /// <summary>
    /// Always returns null.
    /// </summary>
    internal static NativeLayouts.NativeBlock8Slot15* dummyPlaceholderGuard() { return null; }
}
