using System;
using System.Runtime.InteropServices;

namespace Elnovex.NXDL.NXVideo
{
    /// <summary>
    /// The design-mode flag and the array that keeps wrappers of native objects alive, under the
    /// names the video classes use (Xfn holds them).
    /// </summary>
    internal static class DesignHelper
    {
        internal static bool DesignMode
        {
            get { return Xfn.DesignMode; }
        }

        internal static void AddToGCArray(object obj)
        {
            Xfn.AddToGCArray(obj);
        }

        internal static void AddToGCArray(object obj, IntPtr pOwner, bool bAutoDelete)
        {
            Xfn.AddToGCArray(obj, pOwner, bAutoDelete);
        }

        /// <summary>
        /// True when obj was in the array.
        /// </summary>
        internal static bool RemoveFromGCArray(object obj)
        {
            return Xfn.RemoveFromGCArray(obj);
        }

        /// <summary>
        /// Frees the handle once (the field itself, so a second call finds it free).
        /// </summary>
        internal static void Free(ref GCHandle h)
        {
            if (h.IsAllocated)
            {
                h.Free();
            }
        }
    }
}
