// Stand-in for the native vector-editor layer of the image view (Elnovex.XDL.VCE:
// XImageLayerVectorEditor and its editor XVectorEditor) and the XImageLayerVectorEditor_*
// functions on Module1. A plain stand-in, with no mouse editing: the layer keeps the vector
// objects put in it (made as stubs/VC.cs makes them, with their vertices and kind) in drawing
// order and, as its view paints (stubs/IMAGE.cs), draws each at the view's zoom and pan, its
// vertices joined by lines (closed for a polygon or a rectangle, two corners spanning a box),
// the last one on top; a selection; the inserts it can undo and redo (no more than the command
// cap); the attribute-set flag; locks. Each object put in the layer goes to the layer's
// object-created callback. There is no clipboard and there are no groups; nothing is edited, so
// the edit, message and bound callbacks are kept and not called. Deleting the layer frees its
// objects.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Elnovex.NXDL.NXImage;
using Elnovex.XDL;
using Elnovex.XDL.GR;
using Elnovex.XDL.IMAGE;
using Elnovex.XDL.VCE;

namespace Elnovex.XDL.VCE
{
    public struct XVectorEditor
    {
        public enum eXvcObjMoveType
        {
            First,
            Front,
            Last,
            Back
        }

        public long Reserved;
    }

    public struct XImageLayerVectorEditor
    {
        public XImageLayerBase Base;
    }

    internal sealed class VectorEditorState : ImageLayerState
    {
        internal readonly List<IntPtr> Objects = new List<IntPtr>();
        internal List<IntPtr> Selected = new List<IntPtr>();
        /// <summary>
        /// Inserts that can be undone (objects in the layer), and undone ones that can be redone.
        /// </summary>
        internal readonly List<IntPtr> Undo = new List<IntPtr>();
        internal readonly List<IntPtr> Redo = new List<IntPtr>();
        internal int MaxCommandNum = int.MaxValue;
        internal bool AttrSet;
        internal NXvcObjEditEventInner EditStart, Created;
        internal NXvcObjEditOverEventInner EditOver;
        internal NXvcObjEditEventInner_MSG Message;
        internal NXvcCreateBoundEndInner CreateBoundEnd;

        internal static unsafe VectorEditorState Of(void* p)
        {
            return NativeHeap.State<VectorEditorState>(p);
        }

        internal void Trim()
        {
            Undo.RemoveRange(0, Math.Max(0, Undo.Count - Math.Max(0, MaxCommandNum)));
        }

        /// <summary>
        /// Undo takes the last insert out of the layer, to be redone; redo puts the last one undone
        /// back on top.
        /// </summary>
        internal void Step(bool redo)
        {
            List<IntPtr> from = redo ? Redo : Undo, to = redo ? Undo : Redo;
            if (from.Count > 0)
            {
                IntPtr obj = from[from.Count - 1];
                from.RemoveAt(from.Count - 1);
                to.Add(obj);
                Selected.Remove(obj);
                Objects.Remove(obj);
                if (redo)
                {
                    Objects.Add(obj);
                }
            }
        }

        /// <summary>
        /// Each object, bottom first: its vertices joined by lines, closed for a polygon or a
        /// rectangle; a rectangle set by two corners is the box they span.
        /// </summary>
        internal override unsafe void Draw(Graphics g, Func<double, double, PointF> place)
        {
            foreach (IntPtr o in Objects)
            {
                Shape s = Shape.Of((void*)o);
                eXvcObjType type = s.Get<eXvcObjType>("Type");
                List<double[]> points = s.Points;
                if (type == eXvcObjType.Rectangle && points.Count == 2)
                {
                    points = new List<double[]> { points[0], new[] { points[1][0], points[0][1] }, points[1], new[] { points[0][0], points[1][1] } };
                }
                ViewLines.Join(g, points.Select(v => place(v[0], v[1])).ToList(), type == eXvcObjType.Polygon || type == eXvcObjType.Rectangle);
            }
        }

        /// <summary>
        /// Frees the objects in the layer and those it could redo, then what every layer owns.
        /// </summary>
        internal override void Release()
        {
            Free(Objects.Concat(Redo));
            base.Release();
        }

        internal unsafe void Free(IEnumerable<IntPtr> objs)
        {
            foreach (IntPtr o in objs.ToArray())
            {
                Objects.Remove(o);
                Undo.Remove(o);
                Redo.Remove(o);
                Selected.Remove(o);
                Elnovex.NXDL.NVC.NativeMethods.XvcObj_Delete((XvcObj*)o);
            }
        }
    }
}

internal unsafe partial class Module1
{
    /// <summary>
    /// The sizes of the native objects, by eXvcObjType.
    /// </summary>
    private static readonly ulong[] s_XvcObjSizes =
    {
        (ulong)sizeof(XvcPoint), (ulong)sizeof(XvcLine), (ulong)sizeof(XvcPolyline), (ulong)sizeof(XvcPolygon),
        (ulong)sizeof(XvcRectangle), (ulong)sizeof(XvcText), (ulong)sizeof(XvcTextBox), (ulong)sizeof(XvcMeasureDist),
        (ulong)sizeof(XvcMeasureArea), (ulong)sizeof(XvcMeasureAngle), (ulong)sizeof(XvcMeasurePoint)
    };

    private static VectorEditorState Editor(void* p) => VectorEditorState.Of(p);

    internal static XImageLayerVectorEditor* XImageLayerVectorEditor_New(XImageLayerVectorEditor* p)
    {
        Editor(p);
        return p;
    }

    internal static void XImageLayerVectorEditor_SetEvents(XImageLayerVectorEditor* p, NXvcObjEditEventInner editStart, NXvcObjEditOverEventInner editOver,
        NXvcObjEditEventInner created, NXvcObjEditEventInner_MSG message, NXvcCreateBoundEndInner createBoundEnd)
    {
        VectorEditorState e = Editor(p);
        e.EditStart = editStart;
        e.EditOver = editOver;
        e.Created = created;
        e.Message = message;
        e.CreateBoundEnd = createBoundEnd;
    }

    /// <summary>
    /// A new object of the kind with the count vertices (x, y, z each), in no layer.
    /// </summary>
    internal static XvcObj* XImageLayerVectorEditor_CreateNewOBJ(XVectorEditor* p, eXvcObjType type, double* v, int count, bool bSelect)
    {
        XvcObj* obj = Shape.Make((XvcObj*)@new(s_XvcObjSizes[(int)type]));
        Shape s = Shape.Of(obj);
        s.Style["Type"] = type;
        for (int i = 0; i < count; i++)
        {
            s.Add(v[3 * i], v[3 * i + 1], v[3 * i + 2]);
        }
        return obj;
    }

    /// <summary>
    /// A new object put on top of the layer, as an insert that can be undone when bAddCommand
    /// (an insert clears what could be redone), the selection when bSelect.
    /// </summary>
    internal static XvcObj* XImageLayerVectorEditor_InsertNewOBJ(XVectorEditor* p, eXvcObjType type, double* v, int count, bool bAddCommand, bool bSelect)
    {
        VectorEditorState e = Editor(p);
        XvcObj* obj = XImageLayerVectorEditor_CreateNewOBJ(p, type, v, count, bSelect);
        e.Objects.Add((IntPtr)obj);
        if (bAddCommand)
        {
            e.Free(e.Redo);
            e.Undo.Add((IntPtr)obj);
            e.Trim();
        }
        if (bSelect)
        {
            e.Selected = new List<IntPtr> { (IntPtr)obj };
        }
        e.Created?.Invoke(obj);
        return obj;
    }

    internal static eXvcObjType XImageLayerVectorEditor_GetObjType(XvcObj* obj) => Shape.Of(obj).Get<eXvcObjType>("Type");

    internal static void XImageLayerVectorEditor_EnableAttrSet(XVectorEditor* p, bool bEnable) => Editor(p).AttrSet = bEnable;

    internal static void XImageLayerVectorEditor_SetMaxCommandNum(XVectorEditor* p, int value)
    {
        Editor(p).MaxCommandNum = value;
        Editor(p).Trim();
    }

    internal static bool XImageLayerVectorEditor_CanUndo(XVectorEditor* p) => Editor(p).Undo.Count > 0;

    internal static bool XImageLayerVectorEditor_CanRedo(XVectorEditor* p) => Editor(p).Redo.Count > 0;

    internal static bool XImageLayerVectorEditor_CanPaste(XVectorEditor* p) => false;

    internal static void XImageLayerVectorEditor_Undo(XVectorEditor* p) => Editor(p).Step(false);

    internal static void XImageLayerVectorEditor_Redo(XVectorEditor* p) => Editor(p).Step(true);

    internal static void XImageLayerVectorEditor_Copy(XVectorEditor* p) { }

    internal static void XImageLayerVectorEditor_Paste(XVectorEditor* p) { }

    internal static void XImageLayerVectorEditor_Delete(XVectorEditor* p) => Editor(p).Free(Editor(p).Selected);

    internal static bool XImageLayerVectorEditor_Group(XVectorEditor* p) => false;

    internal static bool XImageLayerVectorEditor_UnGroup(XVectorEditor* p) => false;

    /// <summary>
    /// The selected objects go on top (First) or to the bottom (Last) of the drawing order, or
    /// one step up (Front) or down (Back).
    /// </summary>
    internal static void XImageLayerVectorEditor_MoveIndex(XVectorEditor* p, XVectorEditor.eXvcObjMoveType type)
    {
        VectorEditorState e = Editor(p);
        List<IntPtr> o = e.Objects;
        bool up = type == XVectorEditor.eXvcObjMoveType.First || type == XVectorEditor.eXvcObjMoveType.Front;
        bool all = type == XVectorEditor.eXvcObjMoveType.First || type == XVectorEditor.eXvcObjMoveType.Last;
        for (int n = all ? o.Count : 1; n > 0; n--)
        {
            for (int k = 0; k < o.Count - 1; k++)
            {
                int i = up ? o.Count - 2 - k : k + 1, j = up ? i + 1 : i - 1;
                if (e.Selected.Contains(o[i]) && !e.Selected.Contains(o[j]))
                {
                    IntPtr t = o[i];
                    o[i] = o[j];
                    o[j] = t;
                }
            }
        }
    }

    internal static void XImageLayerVectorEditor_SelectNone(XVectorEditor* p) => Editor(p).Selected.Clear();

    internal static bool XImageLayerVectorEditor_SelectAll(XVectorEditor* p)
    {
        Editor(p).Selected = new List<IntPtr>(Editor(p).Objects);
        return Editor(p).Objects.Count > 0;
    }

    internal static void XImageLayerVectorEditor_ClearLayer(XVectorEditor* p) => Editor(p).Free(Editor(p).Objects);

    internal static bool XImageLayerVectorEditor_Lock(XImageLayerVectorEditor* p) => Editor(p).Lock();

    internal static bool XImageLayerVectorEditor_UnLock(XImageLayerVectorEditor* p) => Editor(p).UnLock();

    /// <summary>
    /// Nothing is being edited.
    /// </summary>
    internal static void XImageLayerVectorEditor_EndEditing(XVectorEditor* p) { }
}
