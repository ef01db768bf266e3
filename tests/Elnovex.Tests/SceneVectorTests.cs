/*
 * Tests cover scene node ids and display order, distance and area measurement, vertex editing on
 * vector objects, and loading a shapefile into vector objects with its spatial reference. The
 * vector test writes its shapefile into the temp folder of the RasterTests instance held in
 * m_files, and Dispose releases that folder. At reads a vertex straight from the native object,
 * because the wrappers give no getter for their points. Each test also checks what a wrapper still
 * returns after it has been disposed.
 */
using System;
using Elnovex.NXDL;
using Elnovex.NXDL.NCC;
using Elnovex.NXDL.NIO;
using Elnovex.NXDL.NSCENE;
using Elnovex.NXDL.NVC;
using NetTopologySuite.Features;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO.Esri;
using Xunit;
using Shape = Elnovex.XDL.Shape;

namespace Elnovex.Tests
{
    /// <summary>
    /// Parts 008 and 009: scene and vector objects and their measurements, and vector files
    /// (004). Where a wrapper has no getter, what the native object keeps is read from it
    /// (Shape).
    /// </summary>
    public unsafe class SceneVectorTests : IDisposable
    {
        // The temp folder the vector file is written to.
        private readonly RasterTests m_files = new RasterTests();

        /// <summary>
        /// xUnit creates a new instance of this class for each test and disposes it afterwards, so
        /// each test gets its own RasterTests folder.
        /// </summary>
        public void Dispose()
        {
            m_files.Dispose();
        }

        /// <summary>
        /// Points[i] on the native shape gives the vertex as a double array. The tests compare it
        /// with { x, y, z }.
        /// </summary>
        private static double[] At(XvcObj obj, int i)
        {
            return Shape.Of(obj.GetNativePtr().ToPointer()).Points[i];
        }

        [Fact]
        public void SceneHandsOutNodeIdsAndKeepsItsDisplayOrder()
        {
            XScene scene = new XScene();
            // Each call allocates a fresh id, and the allocated id counts as an existing node.
            int first = scene.GetNextID();
            int second = scene.GetNextID();
            Assert.NotEqual(first, second);
            Assert.True(scene.IsNodeExist(first));
            Assert.True(scene.RemoveNode(first));
            Assert.False(scene.IsNodeExist(first));
            Assert.False(scene.RemoveNode(first));
            Assert.NotEqual(first, scene.GetNextID());
            scene.RemoveAllNode();
            Assert.False(scene.IsNodeExist(second));

            Assert.Equal(XScene.eDisplayOrder.OrderNone, scene.DisplayOrder);
            scene.DisplayOrder = XScene.eDisplayOrder.OrderByUserSequence;
            Assert.Equal(XScene.eDisplayOrder.OrderByUserSequence, scene.DisplayOrder);
            scene.Dispose();
            // Once the scene is disposed, GetNextID returns -1.
            Assert.Equal(-1, scene.GetNextID());
        }

        [Fact]
        public void SceneMeasurementsGiveDistanceAndArea()
        {
            XscMeasureDist dist = new XscMeasureDist();
            XscMeasureArea area = new XscMeasureArea();

            dist.AddPoint(0, 0, 0);
            dist.AddPoint(3, 4, 0);
            dist.AddPoint(3, 4, 12);
            // The path (0,0,0) to (3,4,0) is 5 long and (3,4,0) to (3,4,12) is 12, giving 17,
            // checked to 9 decimal places.
            Assert.Equal(17.0, dist.GetResultDistance(), 9);
            // SetPoint gives (0,0,0),(3,4,0),(3,4,5). InsertPointAt gives
            // (0,0,0),(0,0,1),(3,4,0),(3,4,5). RemovePointAt(0) leaves (0,0,1),(3,4,0),(3,4,5),
            // which is √26 + 5 long.
            dist.SetPoint(2, 3, 4, 5);
            dist.InsertPointAt(1, 0, 0, 1);
            dist.RemovePointAt(0);
            Assert.Equal(Math.Sqrt(26) + 5.0, dist.GetResultDistance(), 9);

            // A 4 x 3 rectangle standing in the x-z plane.
            area.AddPoint(0, 0, 0);
            area.AddPoint(4, 0, 0);
            area.AddPoint(4, 0, 3);
            area.AddPoint(0, 0, 3);
            // Area is measured in the plane of the points, not in x-y: the projection of this
            // rectangle onto x-y has no area, yet 12 comes back.
            Assert.Equal(12.0, area.GetResultArea(), 9);
            area.RemoveAll();
            // With no points, the area is exactly zero.
            Assert.Equal(0.0, area.GetResultArea());

            dist.Dispose();
            area.Dispose();
            // A disposed measurement returns 1.7e+308 for the distance.
            Assert.Equal(1.7e+308, dist.GetResultDistance());
        }

        [Fact]
        public void VectorLinesAndPolygonsEditTheirVertices()
        {
            XvcPolyline line = new XvcPolyline();
            // Add returns the index of the new vertex.
            Assert.Equal(0, line.Add(0, 0, 0));
            Assert.Equal(1, line.Add(new XVertex3d(1, 1, 1)));
            // InsertAt gives (0),(5),(1), SetAt(2) gives (0),(5),(2), and RemoveAt(0) leaves
            // (5),(2), each vertex written as its repeated coordinate.
            line.InsertAt(1, new XVertex3d(5, 5, 5));
            line.SetAt(2, new XVertex3d(2, 2, 2));
            line.RemoveAt(0);
            Assert.Equal(2, line.GetSize());
            Assert.Equal(new[] { 5.0, 5.0, 5.0 }, At(line, 0));
            Assert.Equal(new[] { 2.0, 2.0, 2.0 }, At(line, 1));
            line.RemoveAll();
            Assert.Equal(0, line.GetSize());

            XvcPolygon polygon = new XvcPolygon();
            polygon.Add(0, 0, 0);
            polygon.Add(1, 0, 0);
            polygon.Add(1, 1, 0);
            // The polygon becomes (1,0,0),(2,2,0) after SetAt and RemoveAt. DoTriangulation on
            // these two vertices leaves their count and order unchanged.
            polygon.SetAt(2, new XVertex3d(2, 2, 0));
            polygon.RemoveAt(0);
            polygon.DoTriangulation();
            Assert.Equal(2, polygon.GetSize());
            Assert.Equal(new[] { 2.0, 2.0, 0.0 }, At(polygon, 1));

            // The line keeps the heights of its ends.
            XvcLine seg = new XvcLine();
            // Vertex 1 is the second end passed to SetVertices.
            seg.SetVertices(new XVertex3d(0, 0, 1), new XVertex3d(3, 4, 2));
            Assert.Equal(new[] { 3.0, 4.0, 2.0 }, At(seg, 1));

            // NameBold round-trips, and NameItalic starts false.
            seg.NameBold = true;
            Assert.True(seg.NameBold);
            Assert.False(seg.NameItalic);

            line.Dispose();
            polygon.Dispose();
            seg.Dispose();
            // A disposed line reads NameBold as false.
            Assert.False(seg.NameBold);
        }

        [Fact]
        public void VectorFileLoadsIntoObjectsWithItsSpatialReference()
        {
            string path = m_files.PathOf("square.shp");
            XSpatialReference wgs84 = new XSpatialReference();
            // The EPSG 4326 WKT is passed to Shapefile.WriteAllFeatures as the projection written
            // with the file.
            wgs84.importFromEPSG(4326);
            string wkt = string.Empty;
            wgs84.exportToWkt(ref wkt);
            GeometryFactory f = new GeometryFactory();
            // The ring is closed by repeating its first coordinate, but the loaded polygon has 4
            // vertices with z 0.
            Polygon square = f.CreatePolygon(new[] { new Coordinate(129, 35), new Coordinate(129, 36), new Coordinate(130, 36), new Coordinate(130, 35), new Coordinate(129, 35) });
            Shapefile.WriteAllFeatures(new[] { new Feature(square, new AttributesTable()) }, path, wkt);

            XVectorIO io = new XVectorIO();
            string error;
            XSpatialReference sr = null;
            XvcBase vc = io.LoadFile(path, out error, ref sr);
            // A successful load leaves the error string empty.
            Assert.Equal(string.Empty, error);
            Assert.Equal(1, vc.GetSize());
            XvcPolygon first = Assert.IsType<XvcPolygon>(vc.GetAt(0));
            Assert.Equal(4, first.GetSize());
            Assert.Equal(new[] { 129.0, 35.0, 0.0 }, At(first, 0));
            Assert.True(sr.IsGeographic());
            vc.Dispose();
            sr.Dispose();

            // Into WGS84 / UTM zone 52N: eastings of the zone, northings of the latitudes.
            XSpatialReference utm = new XSpatialReference();
            utm.importFromEPSG(32652);
            bool transformed;
            // Passing a target reference and true makes LoadFile reproject, and transformed
            // reports it. Vertex 0 is (129, 35), on zone 52's central meridian 129°E, so its
            // easting is near 500000 and its northing just under 3.9 million.
            vc = io.LoadFile(path, out error, ref utm, out transformed, true);
            Assert.True(transformed);
            double[] v = At(vc.GetAt(0), 0);
            Assert.InRange(v[0], 166000.0, 834000.0);
            Assert.InRange(v[1], 3800000.0, 3900000.0);
            vc.Dispose();

            // A missing file gives null and a non-empty error.
            Assert.Null(io.LoadFile(path + ".missing.shp", out error, ref utm));
            Assert.NotEqual(string.Empty, error);
            io.Dispose();
            utm.Dispose();
            wgs84.Dispose();
        }
    }
}
