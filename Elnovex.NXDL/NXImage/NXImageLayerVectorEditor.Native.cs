/*
 * Builds the managed side of a native vector-editor layer and bridges its objects and callbacks.
 * The constructor allocates and constructs the native layer, then hands it managed delegates that
 * turn native object pointers into XvcObj wrappers and raise the layer's events. InsertNewOBJ and
 * CreateNewOBJ flatten a list of XVertex3d into x,y,z triples, pass them pinned to the native
 * editor and wrap the result. Wrap is shared by both creators and by every callback.
 */
using System;
using System.Collections;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Elnovex.NXDL.NVC;
using Elnovex.XDL.VCE;
using static Module1;

namespace Elnovex.NXDL.NXImage
{
    public partial class NXImageLayerVectorEditor
    {
        /// <summary>
        /// The native editor layer hands its objects and messages to the Inner callbacks, which
        /// raise the layer's events with the objects as XvcObj.
        /// </summary>
        public unsafe NXImageLayerVectorEditor()
        {
            bool flag = false;
            try
            {
                lblName.Text = "VectorEditor Layer";
                this.Name = "NXImageLayerVectorEditor";
                InitEventInner();
                if (!DesignContext.DesignMode)
                {
                    // Raw memory of the native type's size is allocated first and constructed in
                    // place on the next lines; a null allocation leaves m_pNativeLayer null.
                    XImageLayerVectorEditor* ptr = (XImageLayerVectorEditor*)Module1.@new((ulong)sizeof(XImageLayerVectorEditor));
                    bool flag2 = false;
                    try
                    {
                        m_pNativeLayer = (ptr != null) ? XImageLayerVectorEditor_New(ptr) : null;
                        flag2 = true;
                    }
                    finally
                    {
                        // If the native constructor throws, the raw block would otherwise leak, so
                        // it is freed here with the same size.
                        if (!flag2)
                        {
                            Module1.delete(ptr, (ulong)sizeof(XImageLayerVectorEditor));
                        }
                    }
                    // The same native object is also kept as its base layer type for code that
                    // works on any image layer.
                    m_pLayerBase = (XDL.IMAGE.XImageLayerBase*)m_pNativeLayer;
                    // The delegates are held in fields of this layer, which keeps them reachable
                    // for as long as the layer is, while native code calls them.
                    OnObjectEditStart_Inner = new NXvcObjEditEventInner(this.ObjectEditStart);
                    OnObjectEditOver_Inner = new NXvcObjEditOverEventInner(this.ObjectEditOver);
                    OnObjectCreated_Inner = new NXvcObjEditEventInner(this.ObjectCreated);
                    OnPreTranslateMessage_Inner = new NXvcObjEditEventInner_MSG(this.PreTranslateMessage);
                    OnCreateBoundEnd_Inner = new NXvcCreateBoundEndInner(this.CreateBoundEnd);
                    XImageLayerVectorEditor_SetEvents(m_pNativeLayer, OnObjectEditStart_Inner, OnObjectEditOver_Inner, OnObjectCreated_Inner, OnPreTranslateMessage_Inner, OnCreateBoundEnd_Inner);
                }
                GC.KeepAlive(this);
                flag = true;
            }
            finally
            {
                // Any exception during construction releases the control base before it
                // propagates.
                if (!flag)
                {
                    base.Dispose(true);
                }
            }
        }

        /// <summary>
        /// A new object of the kind through the vertices (XVertex3d), put on top of the layer:
        /// undoable when bAddCommand, the selection when bSelect. The layer owns it.
        /// </summary>
        public unsafe XvcObj InsertNewOBJ(eXvcObjType type, ArrayList vertexList, [MarshalAs(UnmanagedType.U1)] bool bAddCommand, [MarshalAs(UnmanagedType.U1)] bool bSelect)
        {
            // With no native layer (design mode or a failed allocation) nothing is created and the
            // caller gets null.
            if (m_pNativeLayer == null)
            {
                return null;
            }
            // Vertices come out as x,y,z triples, so the count passed on is the length divided by
            // three: two vertices (1,2,3) and (4,5,6) give [1,2,3,4,5,6] and a count of 2.
            double[] v = Vertices(vertexList);
            // Pinning keeps the array in place while native code reads it; an empty array yields a
            // null pointer with a count of 0.
            fixed (double* p = v)
            {
                XvcObj obj = Wrap(XImageLayerVectorEditor_InsertNewOBJ((XVectorEditor*)m_pNativeLayer, type, p, v.Length / 3, bAddCommand, bSelect));
                GC.KeepAlive(this);
                return obj;
            }
        }

        /// <summary>
        /// A new object of the kind through the vertices, in no layer: the caller owns it.
        /// </summary>
        public unsafe XvcObj CreateNewOBJ(eXvcObjType type, ArrayList vertexList, [MarshalAs(UnmanagedType.U1)] bool bSelect)
        {
            if (m_pNativeLayer == null)
            {
                return null;
            }
            double[] v = Vertices(vertexList);
            fixed (double* p = v)
            {
                XvcObj obj = Wrap(XImageLayerVectorEditor_CreateNewOBJ((XVectorEditor*)m_pNativeLayer, type, p, v.Length / 3, bSelect));
                GC.KeepAlive(this);
                return obj;
            }
        }

        private static double[] Vertices(ArrayList vertexList)
        {
            // A null list gives no vertices; an element that is not an XVertex3d makes Cast throw
            // an InvalidCastException.
            return vertexList == null ? new double[0] : vertexList.Cast<XVertex3d>().SelectMany(v => new[] { v.x, v.y, v.z }).ToArray();
        }

        /// <summary>
        /// The managed object of the native object's kind.
        /// </summary>
        private static unsafe XvcObj Wrap(XDL.XvcObj* pObj)
        {
            // A null native object maps to null, so callbacks can raise events with a null XvcObj.
            if (pObj == null)
            {
                return null;
            }
            IntPtr obj = new IntPtr(pObj);
            switch (XImageLayerVectorEditor_GetObjType(pObj))
            {
                case eXvcObjType.Point: return new XvcPoint(obj);
                case eXvcObjType.Line: return new XvcLine(obj);
                case eXvcObjType.Polyline: return new XvcPolyline(obj);
                case eXvcObjType.Polygon: return new XvcPolygon(obj);
                case eXvcObjType.Rectangle: return new XvcRectangle(obj);
                case eXvcObjType.Text: return new XvcText(obj);
                case eXvcObjType.TextBox: return new XvcTextBox(obj);
                case eXvcObjType.MeasureDist: return new XvcMeasureDist(obj);
                case eXvcObjType.MeasureArea: return new XvcMeasureArea(obj);
                case eXvcObjType.MeasureAngle: return new XvcMeasureAngle(obj);
                // MeasurePoint and any type value not listed above both fall through to a
                // measure-point wrapper.
                default: return new XvcMeasurePoint(obj);
            }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        protected unsafe bool ObjectEditStart(XDL.XvcObj* pObj)
        {
            // Whatever the event handler returns is passed straight back to the native layer as
            // the callback's result.
            return raise_OnObjectEditStart(Wrap(pObj));
        }

        [return: MarshalAs(UnmanagedType.U1)]
        protected unsafe bool ObjectEditOver(XDL.XvcObj* pObj, [MarshalAs(UnmanagedType.U1)] bool value)
        {
            return raise_OnObjectEditOver(Wrap(pObj), value);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        protected unsafe bool ObjectCreated(XDL.XvcObj* pObj)
        {
            return raise_OnObjectCreated(Wrap(pObj));
        }

        [return: MarshalAs(UnmanagedType.U1)]
        protected bool PreTranslateMessage(ref Message msg)
        {
            return raise_OnPreTranslateMessage(this, ref msg);
        }
    }
}
