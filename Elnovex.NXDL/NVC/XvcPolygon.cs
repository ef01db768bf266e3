/*
 * Managed wrapper around a native XvcPolygon object with an ordered list of 3D vertices and a
 * triangulation step. Construction either adopts a supplied native pointer or allocates a new
 * native object in place and registers it with XvcObj. Vertex editing and GetSize cast m_pObj
 * straight to the native type. DoTriangulation first checks m_pObj for null. Disposal is inherited
 * from XvcObj unchanged.
 */
using System;
using System.Runtime.ExceptionServices;
using Elnovex.NXDL.NCC;

namespace Elnovex.NXDL.NVC
{
    public class XvcPolygon : XvcObj
    {
        /// <summary>
        /// Adopts an existing native object. The pointer is only cast, so it must refer to a native
        /// XvcPolygon.
        /// </summary>
        public unsafe XvcPolygon(IntPtr obj)
        {
            // If registration throws, finobj_1 stays false and XvcObj's Dispose(true) releases
            // whatever was set up.
            var finobj_1 = false;
            try
            {
                RegisterUnmanedObj(((XDL.XvcObj*)obj.ToPointer()));
                GC.KeepAlive(this);
                finobj_1 = true;
            }

            finally
            {
                if (!finobj_1)
                {
                    base.Dispose(true);
                }
            }
        }


        public unsafe XvcPolygon()
        {
            var finobj_2 = false;
            try
            {
                // Raw memory is allocated first and the native constructor then runs in it. The
                // byte count must match the one given to operator_delete.
                var lnewmem_5 = ((XDL.XvcPolygon*)(NativeMethods.operator_new(0x3b8ul)));
                var finmem_7 = false;
                XDL.XvcPolygon* lret_11;
                try
                {
                    if (lnewmem_5 != null)
                    {
                        lret_11 = NativeMethods.XvcPolygon_XvcPolygon(lnewmem_5);
                    }
                    else
                    {
                        lret_11 = null;
                    }

                    finmem_7 = true;
                }

                finally
                {
                    // Frees the raw block only if the native constructor threw.
                    if (!finmem_7)
                    {
                        NativeMethods.operator_delete(lnewmem_5, 0x3b8ul);
                    }
                }

                RegisterUnmanedObj(((XDL.XvcObj*)lret_11));
                GC.KeepAlive(this);
                finobj_2 = true;
            }

            finally
            {
                if (!finobj_2)
                {
                    base.Dispose(true);
                }
            }
        }


        /// <summary>
        /// Forwards the coordinates and returns the int the native Add reports.
        /// </summary>
        public unsafe int Add(double x, double y, double z)
        {
            int result = NativeMethods.XvcPolygon_Add(((XDL.XvcPolygon*)m_pObj), x, y, z);
            GC.KeepAlive(this);
            return result;
        }


        /// <summary>
        /// Same native call as the coordinate overload, with the vertex split into x, y and z.
        /// </summary>
        public unsafe int Add(XVertex3d vt)
        {
            int result = NativeMethods.XvcPolygon_Add(((XDL.XvcPolygon*)m_pObj), vt.x, vt.y, vt.z);
            GC.KeepAlive(this);
            return result;
        }


        public unsafe int GetSize()
        {
            int result = NativeMethods.XvcPolygon_GetSize(((XDL.XvcPolygon*)m_pObj));
            GC.KeepAlive(this);
            return result;
        }


        /// <summary>
        /// nIndex and the vertex components go to native code unchanged. No range check is made
        /// against GetSize on the managed side.
        /// </summary>
        public unsafe void InsertAt(int nIndex, XVertex3d vt)
        {
            NativeMethods.XvcPolygon_InsertAt(((XDL.XvcPolygon*)m_pObj), nIndex, vt.x, vt.y, vt.z);
            GC.KeepAlive(this);
        }


        public unsafe void RemoveAt(int nIndex)
        {
            NativeMethods.XvcPolygon_RemoveAt(((XDL.XvcPolygon*)m_pObj), nIndex);
            GC.KeepAlive(this);
        }


        public unsafe void RemoveAll()
        {
            NativeMethods.XvcPolygon_RemoveAll(((XDL.XvcPolygon*)m_pObj));
            GC.KeepAlive(this);
        }


        /// <summary>
        /// Overwrites the vertex at nIndex. SetAt(2, (7, 8, 9)) sends 2, 7, 8, 9.
        /// </summary>
        public unsafe void SetAt(int nIndex, XVertex3d vt)
        {
            NativeMethods.XvcPolygon_SetAt(((XDL.XvcPolygon*)m_pObj), nIndex, vt.x, vt.y, vt.z);
            GC.KeepAlive(this);
        }


        /// <summary>
        /// This is the only member of the class that tests m_pObj. With no native object attached
        /// it returns without doing anything.
        /// </summary>
        public unsafe void DoTriangulation()
        {
            var pObj = m_pObj;
            if (pObj == null) { return; }
            NativeMethods.XvcPolygon_DoTriangulation(((XDL.XvcPolygon*)pObj));
            GC.KeepAlive(this);
        }

    }

}
