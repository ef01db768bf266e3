using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;

namespace Elnovex.NXDL
{
    /// <summary>
    /// Licence kinds that IsValidLicense reports.
    /// </summary>
    public enum eLicenseType
    {
        Error = 0,
        Trial = 1
    }

    /// <summary>
    /// Library-wide helpers: the arrays that keep wrappers of native objects alive and known, the
    /// resource and temporary folders, and small maths. The native half is in stubs/.
    /// </summary>
    public static partial class Xfn
    {
        private static readonly ArrayList s_gcArray = new ArrayList();
        private static readonly HashSet<IntPtr> s_gcMapRS = new HashSet<IntPtr>();
        private static readonly HashSet<IntPtr> s_gcMapSC = new HashSet<IntPtr>();

        /// <summary>
        /// True while a designer hosts the controls: they then create no engine.
        /// </summary>
        public static bool DesignMode
        {
            get
            {
                return LicenseManager.UsageMode == LicenseUsageMode.Designtime;
            }
        }

        /// <summary>
        /// Keeps obj alive until RemoveFromGCArray, for objects that native code refers to.
        /// </summary>
        public static void AddToGCArray(object obj)
        {
            lock (s_gcArray)
            {
                if (obj != null && !s_gcArray.Contains(obj))
                {
                    s_gcArray.Add(obj);
                }
            }
        }

        /// <summary>
        /// The same for an object that a native owner at pOwner holds; the array keeps the object
        /// alive whoever owns it.
        /// </summary>
        public static void AddToGCArray(object obj, IntPtr pOwner, bool bAutoDelete)
        {
            AddToGCArray(obj);
        }

        /// <summary>
        /// True when obj was in the array.
        /// </summary>
        public static bool RemoveFromGCArray(object obj)
        {
            lock (s_gcArray)
            {
                bool had = s_gcArray.Contains(obj);
                s_gcArray.Remove(obj);
                return had;
            }
        }

        /// <summary>
        /// Records the address of a raster object handed to the native library.
        /// </summary>
        public static void AddToGCMapRS(IntPtr ptr)
        {
            lock (s_gcMapRS)
            {
                s_gcMapRS.Add(ptr);
            }
        }

        /// <summary>
        /// Records a scene object that its wrapper owns.
        /// </summary>
        public static void AddToGCMapSC(IntPtr ptr)
        {
            lock (s_gcMapSC)
            {
                s_gcMapSC.Add(ptr);
            }
        }

        /// <summary>
        /// Drops ptr from the scene map; true if it was there.
        /// </summary>
        public static bool RemoveFromGCMapSC(IntPtr ptr)
        {
            lock (s_gcMapSC)
            {
                return s_gcMapSC.Remove(ptr);
            }
        }

        /// <summary>
        /// True while the scene object at ptr is registered.
        /// </summary>
        public static bool LookupGCMapSC(IntPtr ptr)
        {
            lock (s_gcMapSC)
            {
                return ptr != IntPtr.Zero && s_gcMapSC.Contains(ptr);
            }
        }

        /// <summary>
        /// The Resources folder beside the library, without a trailing separator.
        /// </summary>
        public static string GetResourcePath()
        {
            return Path.Combine(Path.GetDirectoryName(typeof(Xfn).Assembly.Location), "Resources");
        }

        /// <summary>
        /// The user's temporary folder, with a trailing separator.
        /// </summary>
        public static string GetTempPathA()
        {
            return Path.GetTempPath();
        }

        /// <summary>
        /// The scale and shift that map src0..src1 onto dst0..dst1 as x * scale + shift. An empty
        /// source range keeps the scale at 1 and only shifts.
        /// </summary>
        public static void GetScaleFactor(double src0, double src1, double dst0, double dst1, ref double scale, ref double shift)
        {
            scale = (src1 != src0) ? (dst1 - dst0) / (src1 - src0) : 1.0;
            shift = dst0 - src0 * scale;
        }

        public static double DotProduct(XVertex3d v1, XVertex3d v2)
        {
            return XVertex3d.dotProduct(v1, v2);
        }

        /// <summary>
        /// Copies the point's earth-centred coordinates into ecr.
        /// </summary>
        public static void GeoToEcr(XGeoPoint geo, ref XVertex3d ecr)
        {
            ecr = new XVertex3d(geo.EcrCoord);
        }
    }
}
