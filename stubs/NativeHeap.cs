// Stand-in for the native core's memory: blocks come from the process heap, zero-filled, and the
// state a native struct can't hold (lists, tables, managed objects) lives in one table keyed by
// the block's address. Freeing a block drops its state.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Elnovex.XDL
{
    internal static unsafe class NativeHeap
    {
        private static readonly Dictionary<IntPtr, object> s_state = new Dictionary<IntPtr, object>();

        internal static void* Allocate(ulong size)
        {
            IntPtr p = Marshal.AllocHGlobal((IntPtr)(long)Math.Max(size, 1ul));
            for (ulong i = 0; i < size / 8; i++)
            {
                ((ulong*)p)[i] = 0;
            }
            for (ulong i = size & ~7ul; i < size; i++)
            {
                ((byte*)p)[i] = 0;
            }
            return p.ToPointer();
        }

        internal static void Free(void* p)
        {
            if (p == null)
            {
                return;
            }
            lock (s_state)
            {
                s_state.Remove((IntPtr)p);
            }
            Marshal.FreeHGlobal((IntPtr)p);
        }

        /// <summary>
        /// The managed state kept for the block at p, made on first use.
        /// </summary>
        internal static T State<T>(void* p) where T : class, new()
        {
            lock (s_state)
            {
                object o;
                if (!s_state.TryGetValue((IntPtr)p, out o) || !(o is T))
                {
                    o = new T();
                    s_state[(IntPtr)p] = o;
                }
                return (T)o;
            }
        }

        /// <summary>
        /// The managed state kept for the block at p if it is a T, else null (none is made).
        /// </summary>
        internal static T Find<T>(void* p) where T : class
        {
            lock (s_state)
            {
                object o;
                return s_state.TryGetValue((IntPtr)p, out o) ? o as T : null;
            }
        }

        /// <summary>
        /// The size bytes at p.
        /// </summary>
        internal static byte[] Bytes(byte* p, int size)
        {
            byte[] data = new byte[size];
            if (size > 0)
            {
                Marshal.Copy((IntPtr)p, data, 0, size);
            }
            return data;
        }

        /// <summary>
        /// A new block holding the bytes (an empty one for none).
        /// </summary>
        internal static byte* Copy(byte[] data)
        {
            byte* p = (byte*)Allocate(data != null ? (ulong)data.Length : 0);
            if (data != null && data.Length > 0)
            {
                Marshal.Copy(data, 0, (IntPtr)p, data.Length);
            }
            return p;
        }

        internal static void DropState(void* p)
        {
            lock (s_state)
            {
                s_state.Remove((IntPtr)p);
            }
        }
    }
}
