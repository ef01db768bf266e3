using System;
using Elnovex.NXDL;
using Elnovex.NXDL.NCC;
using Elnovex.NXDL.NGR;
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
    /// (Shape); Shape.Live counts the scene and vector objects not yet freed.
    /// </summary>
    public unsafe class SceneVectorTests : IDisposable
    {
        // The temp folder the vector file is written to.
        private readonly RasterTests m_files = new RasterTests();

        public void Dispose()
        {
            m_files.Dispose();
        }

        private static double[] At(XscObj obj, int i)
        {
            return Shape.Of(obj.m_pObj).Points[i];
        }

        private static double[] At(XvcObj obj, int i)
        {
            return Shape.Of(obj.GetNativePtr().ToPointer()).Points[i];
        }

        [Fact]
        public void SceneObjectsKeepTheirGeometryAndStyle()
        {
            int live = Shape.Live;
            XscPoint point = new XscPoint();
            XscCoord pos = new XscCoord(1, 2, 3);
            XscCoord copy = new XscCoord(ref pos);
            point.SetPoint(copy);
            Assert.Equal(new[] { 1.0, 2.0, 3.0 }, At(point, 0));

            XscText text = new XscText();
            text.SetPoint(4, 5, 6);
            Assert.Equal(new[] { 4.0, 5.0, 6.0 }, At(text, 0));

            // The ellipse takes its centre through the circle's function.
            XscEllipse ellipse = new XscEllipse();
            ellipse.SetPoint(7, 8, 9);
            ellipse.SetAxis(3, 2);
            Assert.Equal(new[] { 7.0, 8.0, 9.0 }, At(ellipse, 0));
            Assert.Equal(2.0, Shape.Of(ellipse.m_pObj).Radius2);

            XscRectangle rect = new XscRectangle();
            rect.Set(0, 0, 4, 3, 10);
            rect.DoTriangulate();
            Assert.Equal(new[] { 4.0, 3.0, 10.0 }, At(rect, 2));

            XscCone cone = new XscCone();
            cone.Radius = 2.5;
            XscCylinder cylinder = new XscCylinder();
            cylinder.SetPoint(1, 1, 0, 20);
            cylinder.Radius = 4;
            XscSphere sphere = new XscSphere();
            sphere.Radius = 6;
            Assert.Equal(2.5, cone.Radius);
            Assert.Equal(4.0, cylinder.Radius);
            Assert.Equal(6.0, sphere.Radius);
            Assert.Equal(new[] { 1.0, 1.0, 0.0, 20.0 }, At(cylinder, 0));

            XscPolyLineEx wall = new XscPolyLineEx();
            wall.AddPoint(0, 0, 0, 5);
            wall.AddPoint(1, 0, 0, 5);
            wall.InsertPointAt(1, 0.5, 0.5, 1, 6);
            wall.RemovePointAt(0);
            Assert.Equal(new[] { 0.5, 0.5, 1.0, 6.0 }, At(wall, 0));

            XscSymbol symbol = new XscSymbol();
            symbol.TextAlignV = eTextAlignV.Bottom;
            symbol.TextOffsetX = -3;
            symbol.TextOffsetY = 7;
            symbol.FillTextFrame = true;
            Assert.Equal(eTextAlignV.Bottom, symbol.TextAlignV);
            Assert.Equal(-3, symbol.TextOffsetX);
            Assert.Equal(7, symbol.TextOffsetY);
            Assert.True(symbol.FillTextFrame);

            XscLinePattern line = new XscLinePattern();
            line.LinePattern = XscLinePattern.eLinePatternType.DashDot;
            Assert.Equal(XscLinePattern.eLinePatternType.DashDot, line.LinePattern);
            XscAttrSet attr = new XscAttrSet();
            attr.ShowName = true;
            Assert.True(attr.ShowName);

            XscRadarCoverage radar = new XscRadarCoverage();
            XGrid grid = new XGrid(2, 2, eDataType.REAL64);
            Assert.True(radar.AddCoverageData(grid, 0, 90, 1));
            Assert.True(radar.AddCoverageData(grid, 90, 90, 1));
            Assert.Equal(2, radar.GetNumberOfSection());
            radar.RemoveAllCoverageData();
            Assert.Equal(0, radar.GetNumberOfSection());

            foreach (IDisposable d in new IDisposable[] { point, pos, copy, text, ellipse, rect, cone, cylinder, sphere, wall, symbol, line, attr, radar, grid })
            {
                d.Dispose();
            }
            Assert.Equal(live, Shape.Live);
            // A disposed object ignores calls and gives the failure values.
            cone.Radius = 9;
            Assert.Equal(1.0, cone.Radius);
            Assert.Equal(eTextAlignV.Top, symbol.TextAlignV);
            Assert.False(attr.ShowName);
        }

        [Fact]
        public void SceneHandsOutNodeIdsAndKeepsItsDisplayOrder()
        {
            XScene scene = new XScene();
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
            Assert.Equal(-1, scene.GetNextID());
        }

        [Fact]
        public void SceneMeasurementsGiveDistanceAndAreaAndOwnOneObject()
        {
            int live = Shape.Live;
            XscMeasureDist dist = new XscMeasureDist();
            XscMeasureArea area = new XscMeasureArea();
            Assert.Equal(live + 2, Shape.Live);

            dist.AddPoint(0, 0, 0);
            dist.AddPoint(3, 4, 0);
            dist.AddPoint(3, 4, 12);
            Assert.Equal(17.0, dist.GetResultDistance(), 9);
            dist.SetPoint(2, 3, 4, 5);
            dist.InsertPointAt(1, 0, 0, 1);
            dist.RemovePointAt(0);
            Assert.Equal(Math.Sqrt(26) + 5.0, dist.GetResultDistance(), 9);

            // A 4 x 3 rectangle standing in the x-z plane.
            area.AddPoint(0, 0, 0);
            area.AddPoint(4, 0, 0);
            area.AddPoint(4, 0, 3);
            area.AddPoint(0, 0, 3);
            Assert.Equal(12.0, area.GetResultArea(), 9);
            area.RemoveAll();
            Assert.Equal(0.0, area.GetResultArea());

            dist.Dispose();
            area.Dispose();
            Assert.Equal(live, Shape.Live);
            Assert.Equal(1.7e+308, dist.GetResultDistance());
        }

        [Fact]
        public void VectorLinesAndPolygonsEditTheirVertices()
        {
            int live = Shape.Live;
            XvcPolyline line = new XvcPolyline();
            Assert.Equal(0, line.Add(0, 0, 0));
            Assert.Equal(1, line.Add(new XVertex3d(1, 1, 1)));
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
            polygon.SetAt(2, new XVertex3d(2, 2, 0));
            polygon.RemoveAt(0);
            polygon.DoTriangulation();
            Assert.Equal(2, polygon.GetSize());
            Assert.Equal(new[] { 2.0, 2.0, 0.0 }, At(polygon, 1));

            // The line keeps the heights of its ends.
            XvcLine seg = new XvcLine();
            seg.SetVertices(new XVertex3d(0, 0, 1), new XVertex3d(3, 4, 2));
            Assert.Equal(new[] { 3.0, 4.0, 2.0 }, At(seg, 1));

            seg.NameBold = true;
            Assert.True(seg.NameBold);
            Assert.False(seg.NameItalic);

            line.Dispose();
            polygon.Dispose();
            seg.Dispose();
            Assert.Equal(live, Shape.Live);
            Assert.False(seg.NameBold);
        }

        [Fact]
        public void VectorMeasurementsGiveKnownResults()
        {
            XvcMeasureDist dist = new XvcMeasureDist();
            dist.Add(new XVertex3d(0, 0, 0));
            dist.Add(new XVertex3d(3, 4, 0));
            dist.Add(new XVertex3d(3, 4, 12));
            Assert.Equal(17.0, Shape.Of(dist.GetNativePtr().ToPointer()).Length, 9);

            XvcMeasureArea area = new XvcMeasureArea();
            area.Add(new XVertex3d(0, 0, 0));
            area.Add(new XVertex3d(4, 0, 0));
            area.Add(new XVertex3d(4, 3, 0));
            area.Add(new XVertex3d(0, 3, 0));
            area.Add(new XVertex3d(-2, 1.5, 0));
            area.RemoveAt(4);
            Assert.Equal(12.0, Shape.Of(area.GetNativePtr().ToPointer()).Area, 9);

            // The angle's three vertices come from the native editor that makes it (part 010, not
            // in the build). At 60 degrees north a degree of longitude is half one of latitude.
            XvcMeasureAngle angle = new XvcMeasureAngle();
            XSpatialReference sr = new XSpatialReference();
            sr.importFromEPSG(4326);
            angle.SetSR(ref sr);
            Shape a = Shape.Of(angle.GetNativePtr().ToPointer());
            a.Add(1, 60.5, 0);
            a.Add(0, 60, 0);
            a.Add(0, 61, 0);
            Assert.Equal(45.0, a.Angle, 9);

            XvcMeasurePoint point = new XvcMeasurePoint();
            point.SetVertex(new XVertex3d(5, 6, 7));
            Assert.Equal(new[] { 5.0, 6.0, 7.0 }, At(point, 0));

            dist.Dispose();
            area.Dispose();
            angle.Dispose();
            point.Dispose();
            sr.Dispose();
        }

        [Fact]
        public void VectorFileLoadsIntoObjectsWithItsSpatialReference()
        {
            string path = m_files.PathOf("square.shp");
            XSpatialReference wgs84 = new XSpatialReference();
            wgs84.importFromEPSG(4326);
            string wkt = string.Empty;
            wgs84.exportToWkt(ref wkt);
            GeometryFactory f = new GeometryFactory();
            Polygon square = f.CreatePolygon(new[] { new Coordinate(129, 35), new Coordinate(129, 36), new Coordinate(130, 36), new Coordinate(130, 35), new Coordinate(129, 35) });
            Shapefile.WriteAllFeatures(new[] { new Feature(square, new AttributesTable()) }, path, wkt);

            XVectorIO io = new XVectorIO();
            string error;
            XSpatialReference sr = null;
            XvcBase vc = io.LoadFile(path, out error, ref sr);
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
            vc = io.LoadFile(path, out error, ref utm, out transformed, true);
            Assert.True(transformed);
            double[] v = At(vc.GetAt(0), 0);
            Assert.InRange(v[0], 166000.0, 834000.0);
            Assert.InRange(v[1], 3800000.0, 3900000.0);
            vc.Dispose();

            Assert.Null(io.LoadFile(path + ".missing.shp", out error, ref utm));
            Assert.NotEqual(string.Empty, error);
            io.Dispose();
            utm.Dispose();
            wgs84.Dispose();
        }
    }
}
