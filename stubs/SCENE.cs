// Stand-in for the native core's scene objects (Elnovex.XDL.SCENE.*: the scene, its points,
// lines, polygons, solids, text, symbols, radar coverage, measurements, coordinates, attribute
// sets and patterns) and the scene functions on Module1 that 008 calls by their three-letter
// names. Each object keeps what it is given (points, radius, axes, heights, text placement and
// frame, coverage sections) as a Shape in NativeHeap's table; Shape also serves the vector
// objects (stubs/VC.cs). Measurements are computed in the object's own coordinates: length along
// the points, area of the polygon they enclose (in its own plane).
// There is no renderer: drawing and triangulation keep nothing.
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Elnovex.XDL;
using Elnovex.XDL.SCENE;

namespace Elnovex.XDL
{
    /// <summary>
    /// A scene or vector object's state: its points (x, y, z, or x, y, min and max height), the
    /// sizes and style it is given, and what it measures from its points.
    /// </summary>
    internal sealed unsafe class Shape
    {
        internal readonly List<double[]> Points = new List<double[]>();
        internal readonly Dictionary<string, object> Style = new Dictionary<string, object>();
        internal double Radius;
        internal double Radius2;
        /// <summary>
        /// A scene's nodes, in the order they were handed out, and the next ID.
        /// </summary>
        internal readonly List<int> Nodes = new List<int>();
        internal int NextID = 1;
        internal int Sections;

        internal static Shape Of(void* p)
        {
            return NativeHeap.State<Shape>(p);
        }

        /// <summary>
        /// The state of the native struct that self is (a struct method's this).
        /// </summary>
        internal static Shape Of<T>(ref T self) where T : unmanaged
        {
            fixed (T* p = &self)
            {
                return Of(p);
            }
        }

        internal static T* Make<T>(T* p) where T : unmanaged
        {
            Of(p);
            return p;
        }

        internal T Get<T>(string name)
        {
            object v;
            return Style.TryGetValue(name, out v) ? (T)v : default(T);
        }

        internal int Add(params double[] v)
        {
            Points.Add(v);
            return Points.Count - 1;
        }

        internal void InsertAt(int i, params double[] v)
        {
            if (i >= 0 && i <= Points.Count)
            {
                Points.Insert(i, v);
            }
        }

        internal void SetAt(int i, params double[] v)
        {
            if (i >= 0 && i < Points.Count)
            {
                Points[i] = v;
            }
        }

        internal void RemoveAt(int i)
        {
            if (i >= 0 && i < Points.Count)
            {
                Points.RemoveAt(i);
            }
        }

        internal void RemoveAll()
        {
            Points.Clear();
        }

        /// <summary>
        /// The one position of a point, circle, solid or text.
        /// </summary>
        internal void Place(params double[] v)
        {
            RemoveAll();
            Add(v);
        }

        private static NXDL.XVertex3d V(double[] a)
        {
            return new NXDL.XVertex3d(a[0], a[1], a[2]);
        }

        /// <summary>
        /// The length along the points, in their units.
        /// </summary>
        internal double Length
        {
            get
            {
                double sum = 0.0;
                for (int i = 1; i < Points.Count; i++)
                {
                    sum += (V(Points[i]) - V(Points[i - 1])).Length;
                }
                return sum;
            }
        }

        /// <summary>
        /// The area the points enclose, closed back to the first, in the plane they lie in
        /// (half the length of Newell's normal); 0 for fewer than 3 points.
        /// </summary>
        internal double Area
        {
            get
            {
                NXDL.XVertex3d n = new NXDL.XVertex3d(0.0, 0.0, 0.0);
                for (int i = 0; i < Points.Count; i++)
                {
                    double[] a = Points[i];
                    double[] b = Points[(i + 1) % Points.Count];
                    n.x += (a[1] - b[1]) * (a[2] + b[2]);
                    n.y += (a[2] - b[2]) * (a[0] + b[0]);
                    n.z += (a[0] - b[0]) * (a[1] + b[1]);
                }
                return Points.Count < 3 ? 0.0 : n.Length / 2.0;
            }
        }
    }
}

namespace Elnovex.XDL.SCENE
{
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    public struct XscObj
    {
        public long Reserved;

        /// <summary>
        /// Frees a scene object that a wrapper registered, whatever made it.
        /// </summary>
        internal static unsafe void DeleteUnmanageObj(XscObj* p)
        {
            NativeHeap.Free(p);
        }
    }

    /// <summary>
    /// A coordinate: x, y and z first, as the managed wrapper reads them.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 120)]
    public struct XscCoord
    {
        public double X;
        public double Y;
        public double Z;
    }

    /// <summary>
    /// The attribute set: ShowName is its first byte.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 80)]
    public struct XscAttrSet
    {
        public byte ShowName;
    }

    /// <summary>
    /// The line pattern: the pattern type is its first int.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 24)]
    public struct XscLinePattern
    {
        public int Pattern;
    }

    [StructLayout(LayoutKind.Sequential, Size = 136)]
    public struct XscFillPattern
    {
        public int Pattern;
    }

    [StructLayout(LayoutKind.Sequential, Size = 1016)]
    public struct XscPoint { public long Reserved; }

    [StructLayout(LayoutKind.Sequential, Size = 1216)]
    public struct XscPointEx { public long Reserved; }

    [StructLayout(LayoutKind.Sequential, Size = 1232)]
    public struct XscCircle { public long Reserved; }

    [StructLayout(LayoutKind.Sequential, Size = 1248)]
    public struct XscEllipse { public long Reserved; }

    [StructLayout(LayoutKind.Sequential, Size = 1128)]
    public struct XscRectangle { public long Reserved; }

    [StructLayout(LayoutKind.Sequential, Size = 1064)]
    public struct XscCube { public long Reserved; }

    [StructLayout(LayoutKind.Sequential, Size = 1240)]
    public struct XscCone { public long Reserved; }

    [StructLayout(LayoutKind.Sequential, Size = 1672)]
    public struct XscCylinder { public long Reserved; }

    [StructLayout(LayoutKind.Sequential, Size = 1048)]
    public struct XscSphere { public long Reserved; }

    [StructLayout(LayoutKind.Sequential, Size = 960)]
    public struct XscPolyLine { public long Reserved; }

    [StructLayout(LayoutKind.Sequential, Size = 1112)]
    public struct XscPolyLineEx { public long Reserved; }

    [StructLayout(LayoutKind.Sequential, Size = 1368)]
    public struct XscRadarCoverage { public long Reserved; }

    [StructLayout(LayoutKind.Sequential, Size = 1072)]
    public struct XscText { public long Reserved; }

    [StructLayout(LayoutKind.Sequential, Size = 1024)]
    public struct XscModel
    {
        public long Reserved;

        internal static unsafe XscModel* CreateUnmanageObj()
        {
            return Shape.Make((XscModel*)NativeHeap.Allocate(1024));
        }
    }

    /// <summary>
    /// A scene: it hands out node IDs from 1 up, never twice; a node exists from the ID being
    /// handed out until it is removed. The display order is kept as set.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 1024)]
    public unsafe struct XScene
    {
        public int DisplayOrder;

        public enum SCENE_DISPLAY_ORDER
        {
            OrderNone,
            OrderByAddSequence,
            OrderByUserSequence
        }

        internal static XScene* CreateUnmanageObj()
        {
            return Shape.Make((XScene*)NativeHeap.Allocate(1024));
        }

        private Shape State => Shape.Of(ref this);

        public int GetNextID()
        {
            Shape s = State;
            s.Nodes.Add(s.NextID);
            return s.NextID++;
        }

        public bool IsNodeExist(int nID)
        {
            return State.Nodes.Contains(nID);
        }

        public bool RemoveNode(int nID)
        {
            return State.Nodes.Remove(nID);
        }

        public void RemoveAllNode()
        {
            State.Nodes.Clear();
        }

        public SCENE_DISPLAY_ORDER GetDisplayOrder()
        {
            return (SCENE_DISPLAY_ORDER)DisplayOrder;
        }

        public void SetDisplayOrder(SCENE_DISPLAY_ORDER order)
        {
            DisplayOrder = (int)order;
        }
    }

    /// <summary>
    /// A polygon: its points, x, y and z.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 1024)]
    public unsafe struct XscPolygon
    {
        public long Reserved;

        internal static XscPolygon* CreateUnmanageObj()
        {
            return Shape.Make((XscPolygon*)NativeHeap.Allocate(1024));
        }

        internal Shape State => Shape.Of(ref this);

        public void AddPoint(double x, double y, double z) { State.Add(x, y, z); }

        public void SetPoint(int index, double x, double y, double z) { State.SetAt(index, x, y, z); }

        public void RemovePointAt(int index) { State.RemoveAt(index); }

        public void RemoveAll() { State.RemoveAll(); }

        public void InsertPointAt(int index, double x, double y, double z) { State.InsertAt(index, x, y, z); }

        /// <summary>
        /// Triangles are for the renderer, which is not here.
        /// </summary>
        public void DoTriangulate() { }
    }

    /// <summary>
    /// A prism: its footprint points, each x, y, min height, max height.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 1024)]
    public unsafe struct XscPrism
    {
        public long Reserved;

        internal static XscPrism* CreateUnmanageObj()
        {
            return Shape.Make((XscPrism*)NativeHeap.Allocate(1024));
        }

        private Shape State => Shape.Of(ref this);

        public void AddPoint(double x, double y, double minH, double maxH) { State.Add(x, y, minH, maxH); }

        public void SetPoint(int index, double x, double y, double minH, double maxH) { State.SetAt(index, x, y, minH, maxH); }

        public void RemovePointAt(int index) { State.RemoveAt(index); }

        public void RemoveAll() { State.RemoveAll(); }

        public void InsertPointAt(int index, double x, double y, double minH, double maxH) { State.InsertAt(index, x, y, minH, maxH); }
    }

    /// <summary>
    /// A symbol: its position and the placement and frame of its label, kept in the block.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 1024)]
    public unsafe struct XscSymbol
    {
        public NXDL.NGR.eTextAlignV TextAlignV;
        public int TextOffsetX;
        public int TextOffsetY;
        public int FillTextFrame;
        public byte RotateAzimuth;
        public byte Draw3DInOrtho;

        internal static XscSymbol* CreateUnmanageObj()
        {
            return Shape.Make((XscSymbol*)NativeHeap.Allocate(1024));
        }

        public NXDL.NGR.eTextAlignV* GetTextAlignV()
        {
            fixed (NXDL.NGR.eTextAlignV* p = &TextAlignV)
            {
                return p;
            }
        }

        public void SetTextAlignV(NXDL.NGR.eTextAlignV value) { TextAlignV = value; }

        public void SetRotateAzimuth(bool value) { RotateAzimuth = (byte)(value ? 1 : 0); }

        public int GetTextOffsetX() { return TextOffsetX; }

        public void SetTextOffsetX(int value) { TextOffsetX = value; }

        public int GetTextOffsetY() { return TextOffsetY; }

        public void SetTextOffsetY(int value) { TextOffsetY = value; }

        public void SetDraw3DInOrtho(bool value) { Draw3DInOrtho = (byte)(value ? 1 : 0); }

        public int* GetFillTextFrame()
        {
            fixed (int* p = &FillTextFrame)
            {
                return p;
            }
        }

        public void SetFillTextFrame(bool value) { FillTextFrame = value ? 1 : 0; }

        /// <summary>
        /// The symbol's picture is the renderer's, which is not here.
        /// </summary>
        public void UpdateSymbol() { }

        public void SetPoint(double x, double y, double z)
        {
            Shape.Of(ref this).Place(x, y, z);
        }
    }

    /// <summary>
    /// An area measurement: a polygon that gives the area of its points.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 1024)]
    public unsafe struct XscMeasureArea
    {
        public long Reserved;

        internal static XscMeasureArea* CreateUnmanageObj()
        {
            return Shape.Make((XscMeasureArea*)NativeHeap.Allocate(1024));
        }

        /// <summary>
        /// Computed from the points on each call, whatever bCalc asks.
        /// </summary>
        public double GetResultArea(bool bCalc)
        {
            return Shape.Of(ref this).Area;
        }
    }

    /// <summary>
    /// A distance measurement: a polyline that gives its length.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 1024)]
    public unsafe struct XscMeasureDist
    {
        public long Reserved;

        internal static XscMeasureDist* CreateUnmanageObj()
        {
            return Shape.Make((XscMeasureDist*)NativeHeap.Allocate(1024));
        }

        /// <summary>
        /// Computed from the points on each call, whatever bCalc asks.
        /// </summary>
        public double GetResultDistance(bool bCalc)
        {
            return Shape.Of(ref this).Length;
        }
    }
}

/// <summary>
/// The scene functions by the names 008 calls: constructors (which take the block the caller
/// allocated), setters and getters. An ellipse is a circle with two axes and a rectangle a
/// polygon, so the circle's and polygon's functions serve them too.
/// </summary>
internal unsafe partial class Module1
{
    // Coordinates, attribute sets and patterns: plain blocks.
    internal static XscCoord* eye(XscCoord* p) { return p; }

    internal static XscCoord* eye(XscCoord* p, double x, double y, double z)
    {
        p->X = x;
        p->Y = y;
        p->Z = z;
        return p;
    }

    internal static XscCoord* eye(XscCoord* p, XscCoord* src)
    {
        *p = *src;
        return p;
    }

    internal static XscAttrSet* exp(XscAttrSet* p) { return p; }

    internal static void exo(XscAttrSet* p) { }

    internal static XscLinePattern* ezf(XscLinePattern* p) { return p; }

    internal static void eze(XscLinePattern* p) { }

    internal static XscFillPattern* ezd(XscFillPattern* p) { return p; }

    internal static void ezc(XscFillPattern* p) { }

    /// <summary>
    /// NumProperties: stand-in objects are given no properties.
    /// </summary>
    internal static int ezo(XscObj* p) { return 0; }

    // Points and text: one position.
    internal static XscPoint* ezs(XscPoint* p) { return Shape.Make(p); }

    internal static void ezr(XscPoint* p, double x, double y, double z) { Shape.Of(p).Place(x, y, z); }

    internal static XscPointEx* ezp(XscPointEx* p) { return Shape.Make(p); }

    internal static XscText* fbi(XscText* p) { return Shape.Make(p); }

    internal static void fbh(XscText* p, double x, double y, double z) { Shape.Of(p).Place(x, y, z); }

    // Circle and ellipse: centre, radius, axes.
    internal static XscCircle* ext(XscCircle* p) { return Shape.Make(p); }

    internal static void exs(XscCircle* p, double x, double y, double z) { Shape.Of(p).Place(x, y, z); }

    internal static double exq(XscCircle* p) { return Shape.Of(p).Radius; }

    internal static XscEllipse* ezb(XscEllipse* p) { return Shape.Make(p); }

    internal static void eza(XscEllipse* p, double axis1, double axis2)
    {
        Shape s = Shape.Of(p);
        s.Radius = axis1;
        s.Radius2 = axis2;
    }

    // Rectangle: its four corners at height hgt, as a polygon.
    internal static XscRectangle* fbf(XscRectangle* p) { return Shape.Make(p); }

    internal static void fbe(XscRectangle* p, double x1, double y1, double x2, double y2, double hgt)
    {
        Shape s = Shape.Of(p);
        s.RemoveAll();
        s.Add(x1, y1, hgt);
        s.Add(x2, y1, hgt);
        s.Add(x2, y2, hgt);
        s.Add(x1, y2, hgt);
    }

    internal static void ezt(XscPolygon* p) { p->DoTriangulate(); }

    // Solids: position and radius; a cylinder stands on x, y from min to max height.
    internal static XscCube* eyh(XscCube* p) { return Shape.Make(p); }

    internal static void eyg(XscCube* p, double x, double y, double z) { Shape.Of(p).Place(x, y, z); }

    internal static XscCone* exy(XscCone* p) { return Shape.Make(p); }

    internal static void exx(XscCone* p, double x, double y, double z) { Shape.Of(p).Place(x, y, z); }

    internal static double exu(XscCone* p) { return Shape.Of(p).Radius; }

    internal static void exv(XscCone* p, double r) { Shape.Of(p).Radius = r; }

    internal static XscCylinder* eym(XscCylinder* p) { return Shape.Make(p); }

    internal static void eyl(XscCylinder* p, double x, double y, double minH, double maxH) { Shape.Of(p).Place(x, y, minH, maxH); }

    internal static double eyi(XscCylinder* p) { return Shape.Of(p).Radius; }

    internal static void eyj(XscCylinder* p, double r) { Shape.Of(p).Radius = r; }

    internal static XscSphere* fbn(XscSphere* p) { return Shape.Make(p); }

    internal static void fbm(XscSphere* p, double x, double y, double z) { Shape.Of(p).Place(x, y, z); }

    internal static double fbj(XscSphere* p) { return Shape.Of(p).Radius; }

    internal static void fbk(XscSphere* p, double r) { Shape.Of(p).Radius = r; }

    // Polylines: x, y, z points; the Ex form x, y, min and max height.
    internal static XscPolyLine* fah(XscPolyLine* p) { return Shape.Make(p); }

    internal static void fae(XscPolyLine* p, double x, double y, double z) { Shape.Of(p).Add(x, y, z); }

    internal static void faf(XscPolyLine* p, int i, double x, double y, double z) { Shape.Of(p).SetAt(i, x, y, z); }

    internal static void fac(XscPolyLine* p, int i) { Shape.Of(p).RemoveAt(i); }

    internal static void fab(XscPolyLine* p) { Shape.Of(p).RemoveAll(); }

    internal static void fag(XscPolyLine* p, int i, double x, double y, double z) { Shape.Of(p).InsertAt(i, x, y, z); }

    internal static XscPolyLineEx* fao(XscPolyLineEx* p) { return Shape.Make(p); }

    internal static void fan(XscPolyLineEx* p, double x, double y, double minH, double maxH) { Shape.Of(p).Add(x, y, minH, maxH); }

    internal static void fai(XscPolyLineEx* p, int i, double x, double y, double minH, double maxH) { Shape.Of(p).SetAt(i, x, y, minH, maxH); }

    internal static void fal(XscPolyLineEx* p, int i) { Shape.Of(p).RemoveAt(i); }

    internal static void fak(XscPolyLineEx* p) { Shape.Of(p).RemoveAll(); }

    internal static void faj(XscPolyLineEx* p, int i, double x, double y, double minH, double maxH) { Shape.Of(p).InsertAt(i, x, y, minH, maxH); }

    // Radar coverage: its position and coverage sections (one per grid added).
    internal static XscRadarCoverage* fbc(XscRadarCoverage* p) { return Shape.Make(p); }

    internal static void fbb(XscRadarCoverage* p, double x, double y, double z) { Shape.Of(p).Place(x, y, z); }

    /// <summary>
    /// RemoveAllMajorColor: the colours of the sections are the renderer's.
    /// </summary>
    internal static void faw(XscRadarCoverage* p) { }

    internal static bool fay(XscRadarCoverage* p, XGrid* grid, double angStart, double angWidth, double pixelsize)
    {
        if (grid == null)
        {
            return false;
        }
        Shape.Of(p).Sections++;
        return true;
    }

    internal static void fax(XscRadarCoverage* p) { Shape.Of(p).Sections = 0; }

    internal static int faz(XscRadarCoverage* p) { return Shape.Of(p).Sections; }
}
