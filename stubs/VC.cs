// Stand-in for the native core's 2-D vector objects (Elnovex.XDL.Xvc*: point, line, polyline,
// polygon, rectangle, text, text box and the distance, area, angle and point measurements) and
// their call surface NativeMethods, declared inside Elnovex.NXDL.NVC because a framework type of
// that name is in scope there. Each object keeps its vertices, corners, rotation, label font
// style and spatial reference as a Shape (stubs/SCENE.cs) in NativeHeap's table; a measurement's
// result is its Shape's Length, Area or point, in the object's own coordinates.
using System.Runtime.InteropServices;
using Elnovex.XDL;
using Elnovex.XDL.CC;

namespace Elnovex.XDL
{
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    public struct XvcObj { public long Reserved; }

    [StructLayout(LayoutKind.Sequential, Size = 0x548)]
    public struct XvcPoint { public long Reserved; }

    [StructLayout(LayoutKind.Sequential, Size = 0x3a0)]
    public struct XvcLine { public long Reserved; }

    [StructLayout(LayoutKind.Sequential, Size = 0x360)]
    public struct XvcPolyline { public long Reserved; }

    [StructLayout(LayoutKind.Sequential, Size = 0x3b8)]
    public struct XvcPolygon { public long Reserved; }

    [StructLayout(LayoutKind.Sequential, Size = 0x3a0)]
    public struct XvcRectangle { public long Reserved; }

    [StructLayout(LayoutKind.Sequential, Size = 0x3d8)]
    public struct XvcText { public long Reserved; }

    [StructLayout(LayoutKind.Sequential, Size = 0x460)]
    public struct XvcTextBox { public long Reserved; }

    [StructLayout(LayoutKind.Sequential, Size = 0x3d8)]
    public struct XvcMeasureDist { public long Reserved; }

    [StructLayout(LayoutKind.Sequential, Size = 0x3e8)]
    public struct XvcMeasureArea { public long Reserved; }

    [StructLayout(LayoutKind.Sequential, Size = 0x410)]
    public struct XvcMeasureAngle { public long Reserved; }

    [StructLayout(LayoutKind.Sequential, Size = 0x3b8)]
    public struct XvcMeasurePoint { public long Reserved; }
}

namespace Elnovex.NXDL.NVC
{
    internal static unsafe class NativeMethods
    {
        internal static void* operator_new(ulong size)
        {
            return global::Module1.@new(size);
        }

        internal static void operator_delete(void* p, ulong size)
        {
            global::Module1.delete(p, size);
        }

        /// <summary>
        /// Frees a vector object that a wrapper registered, with the spatial reference it keeps.
        /// </summary>
        internal static void XvcObj_Delete(XDL.XvcObj* p)
        {
            if (p != null)
            {
                NativeHeap.Free(Shape.Of(p).Get<System.IntPtr>("SR").ToPointer());
            }
            NativeHeap.Free(p);
        }

        // Label font style.
        internal static bool XvcObj_NameBold(XDL.XvcObj* p) { return Shape.Of(p).Get<bool>("NameBold"); }

        internal static void XvcObj_set_NameBold(XDL.XvcObj* p, bool v) { Shape.Of(p).Style["NameBold"] = v; }

        internal static bool XvcObj_NameItalic(XDL.XvcObj* p) { return Shape.Of(p).Get<bool>("NameItalic"); }

        internal static void XvcObj_set_NameItalic(XDL.XvcObj* p, bool v) { Shape.Of(p).Style["NameItalic"] = v; }

        internal static bool XvcObj_NameUnderline(XDL.XvcObj* p) { return Shape.Of(p).Get<bool>("NameUnderline"); }

        internal static void XvcObj_set_NameUnderline(XDL.XvcObj* p, bool v) { Shape.Of(p).Style["NameUnderline"] = v; }

        internal static bool XvcObj_NameStrikeOut(XDL.XvcObj* p) { return Shape.Of(p).Get<bool>("NameStrikeOut"); }

        internal static void XvcObj_set_NameStrikeOut(XDL.XvcObj* p, bool v) { Shape.Of(p).Style["NameStrikeOut"] = v; }

        internal static void XvcObj_set_NameFontSize(XDL.XvcObj* p, int v) { Shape.Of(p).Style["NameFontSize"] = v; }

        /// <summary>
        /// Stand-in objects are given no properties.
        /// </summary>
        internal static int XvcObj_NumProperties(XDL.XvcObj* p) { return 0; }

        // Point, line, rectangle, text.
        internal static XDL.XvcPoint* XvcPoint_XvcPoint(XDL.XvcPoint* p) { return Shape.Make(p); }

        internal static void XvcPoint_SetVertex(XDL.XvcPoint* p, double x, double y, double z) { Shape.Of(p).Place(x, y, z); }

        internal static XDL.XvcLine* XvcLine_XvcLine(XDL.XvcLine* p) { return Shape.Make(p); }

        internal static void XvcLine_SetVertices(XDL.XvcLine* p, double x1, double y1, double z1, double x2, double y2, double z2)
        {
            Shape.Of(p).Place(x1, y1, z1);
            Shape.Of(p).Add(x2, y2, z2);
        }

        internal static XDL.XvcRectangle* XvcRectangle_XvcRectangle(XDL.XvcRectangle* p) { return Shape.Make(p); }

        internal static void XvcRectangle_SetRect(XDL.XvcRectangle* p, double x1, double y1, double z1, double x2, double y2, double z2)
        {
            Shape.Of(p).Place(x1, y1, z1);
            Shape.Of(p).Add(x2, y2, z2);
        }

        internal static void XvcRectangle_set_RotAngle(XDL.XvcRectangle* p, double v) { Shape.Of(p).Style["RotAngle"] = v; }

        internal static XDL.XvcText* XvcText_XvcText(XDL.XvcText* p) { return Shape.Make(p); }

        internal static XDL.XvcTextBox* XvcTextBox_XvcTextBox(XDL.XvcTextBox* p) { return Shape.Make(p); }

        // Polyline and polygon: vertex lists; Add gives the new vertex's index.
        internal static XDL.XvcPolyline* XvcPolyline_XvcPolyline(XDL.XvcPolyline* p) { return Shape.Make(p); }

        internal static int XvcPolyline_Add(XDL.XvcPolyline* p, double x, double y, double z) { return Shape.Of(p).Add(x, y, z); }

        internal static int XvcPolyline_GetSize(XDL.XvcPolyline* p) { return Shape.Of(p).Points.Count; }

        internal static void XvcPolyline_InsertAt(XDL.XvcPolyline* p, int i, double x, double y, double z) { Shape.Of(p).InsertAt(i, x, y, z); }

        internal static void XvcPolyline_RemoveAt(XDL.XvcPolyline* p, int i) { Shape.Of(p).RemoveAt(i); }

        internal static void XvcPolyline_RemoveAll(XDL.XvcPolyline* p) { Shape.Of(p).RemoveAll(); }

        internal static void XvcPolyline_SetAt(XDL.XvcPolyline* p, int i, double x, double y, double z) { Shape.Of(p).SetAt(i, x, y, z); }

        internal static XDL.XvcPolygon* XvcPolygon_XvcPolygon(XDL.XvcPolygon* p) { return Shape.Make(p); }

        internal static int XvcPolygon_Add(XDL.XvcPolygon* p, double x, double y, double z) { return Shape.Of(p).Add(x, y, z); }

        internal static int XvcPolygon_GetSize(XDL.XvcPolygon* p) { return Shape.Of(p).Points.Count; }

        internal static void XvcPolygon_InsertAt(XDL.XvcPolygon* p, int i, double x, double y, double z) { Shape.Of(p).InsertAt(i, x, y, z); }

        internal static void XvcPolygon_RemoveAt(XDL.XvcPolygon* p, int i) { Shape.Of(p).RemoveAt(i); }

        internal static void XvcPolygon_RemoveAll(XDL.XvcPolygon* p) { Shape.Of(p).RemoveAll(); }

        internal static void XvcPolygon_SetAt(XDL.XvcPolygon* p, int i, double x, double y, double z) { Shape.Of(p).SetAt(i, x, y, z); }

        /// <summary>
        /// Triangles are for the renderer, which is not here.
        /// </summary>
        internal static void XvcPolygon_DoTriangulation(XDL.XvcPolygon* p) { }

        // Measurements.
        internal static XDL.XvcMeasureDist* XvcMeasureDist_XvcMeasureDist(XDL.XvcMeasureDist* p) { return Shape.Make(p); }

        internal static int XvcMeasureDist_Add(XDL.XvcMeasureDist* p, double x, double y, double z) { return Shape.Of(p).Add(x, y, z); }

        internal static int XvcMeasureDist_GetSize(XDL.XvcMeasureDist* p) { return Shape.Of(p).Points.Count; }

        internal static void XvcMeasureDist_InsertAt(XDL.XvcMeasureDist* p, int i, double x, double y, double z) { Shape.Of(p).InsertAt(i, x, y, z); }

        internal static void XvcMeasureDist_RemoveAt(XDL.XvcMeasureDist* p, int i) { Shape.Of(p).RemoveAt(i); }

        internal static void XvcMeasureDist_RemoveAll(XDL.XvcMeasureDist* p) { Shape.Of(p).RemoveAll(); }

        internal static void XvcMeasureDist_SetAt(XDL.XvcMeasureDist* p, int i, double x, double y, double z) { Shape.Of(p).SetAt(i, x, y, z); }

        internal static XDL.XvcMeasureArea* XvcMeasureArea_XvcMeasureArea(XDL.XvcMeasureArea* p) { return Shape.Make(p); }

        internal static int XvcMeasureArea_Add(XDL.XvcMeasureArea* p, double x, double y, double z) { return Shape.Of(p).Add(x, y, z); }

        internal static int XvcMeasureArea_GetSize(XDL.XvcMeasureArea* p) { return Shape.Of(p).Points.Count; }

        internal static void XvcMeasureArea_RemoveAt(XDL.XvcMeasureArea* p, int i) { Shape.Of(p).RemoveAt(i); }

        internal static void XvcMeasureArea_RemoveAll(XDL.XvcMeasureArea* p) { Shape.Of(p).RemoveAll(); }

        internal static XDL.XvcMeasureAngle* XvcMeasureAngle_XvcMeasureAngle(XDL.XvcMeasureAngle* p) { return Shape.Make(p); }

        /// <summary>
        /// Keeps its own copy of the spatial reference, freed with the object.
        /// </summary>
        internal static void XvcMeasureAngle_SetSR(XDL.XvcMeasureAngle* p, XSpatialReference* sr)
        {
            Shape s = Shape.Of(p);
            XSpatialReference* own = (XSpatialReference*)s.Get<System.IntPtr>("SR").ToPointer();
            if (own == null)
            {
                own = (XSpatialReference*)NativeHeap.Allocate((ulong)sizeof(XSpatialReference));
                s.Style["SR"] = (System.IntPtr)own;
            }
            CcNative.SRCopy(own, sr);
        }

        internal static void XvcMeasureAngle_set_FontSize(XDL.XvcMeasureAngle* p, double v) { Shape.Of(p).Style["FontSize"] = v; }

        internal static XDL.XvcMeasurePoint* XvcMeasurePoint_XvcMeasurePoint(XDL.XvcMeasurePoint* p) { return Shape.Make(p); }

        internal static void XvcMeasurePoint_SetVertex(XDL.XvcMeasurePoint* p, double x, double y, double z) { Shape.Of(p).Place(x, y, z); }
    }
}
