using System;
using Elnovex.NXDL.NCC;
using Elnovex.NXDL.NVC;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO.Esri;
using NetTopologySuite.IO.Esri.Shapefiles.Readers;

namespace Elnovex.NXDL.NIO
{
    public partial class XVectorIO
    {
        /// <summary>
        /// Reads the Esri shapefile strFileName (with its .shx, .dbf and, when there is one, .prj)
        /// through the NuGet package NetTopologySuite.IO.Esri.Shapefile: each point becomes an
        /// XvcPoint, each line an XvcPolyline, each polygon's outer ring an XvcPolygon. When pInSR
        /// is null it gets the file's spatial reference; when it is given and bTransform is set,
        /// the vertices are transformed from the file's reference into it and bTransformed is
        /// set. Null, with strError set, when the file is missing or unreadable.
        /// </summary>
        public XvcBase LoadFile(string strFileName, out string strError, ref XSpatialReference pInSR, out bool bTransformed, bool bTransform)
        {
            bTransformed = false;
            strError = string.Empty;
            XvcBase vcBase = new XvcBase();
            XSpatialReference fileSR = new XSpatialReference();
            XCoordinateTransformation ct = new XCoordinateTransformation();
            try
            {
                using (ShapefileReader reader = Shapefile.OpenRead(strFileName))
                {
                    if (!string.IsNullOrEmpty(reader.Projection))
                    {
                        fileSR.importFromWkt(reader.Projection);
                    }
                    if (pInSR == null)
                    {
                        pInSR = fileSR.Clone();
                    }
                    else if (bTransform)
                    {
                        bTransformed = ct.CreateCoordinateTransform(ref fileSR, ref pInSR);
                    }
                    while (reader.Read())
                    {
                        AddGeometry(vcBase, reader.Geometry, bTransformed ? ct : null);
                    }
                }
                return vcBase;
            }
            catch (Exception ex)
            {
                vcBase.Dispose();
                bTransformed = false;
                strError = ex.Message;
                return null;
            }
            finally
            {
                ct.Dispose();
                fileSR.Dispose();
            }
        }

        private static void AddGeometry(XvcBase vcBase, Geometry geometry, XCoordinateTransformation ct)
        {
            if (geometry is GeometryCollection)
            {
                for (int i = 0; i < geometry.NumGeometries; i++)
                {
                    AddGeometry(vcBase, geometry.GetGeometryN(i), ct);
                }
            }
            else if (geometry is Point)
            {
                XvcPoint point = new XvcPoint();
                point.SetVertex(ToVertex(geometry.Coordinate, ct));
                vcBase.Add(point);
            }
            else if (geometry is LineString)
            {
                XvcPolyline line = new XvcPolyline();
                foreach (Coordinate c in geometry.Coordinates)
                {
                    line.Add(ToVertex(c, ct));
                }
                vcBase.Add(line);
            }
            else if (geometry is Polygon)
            {
                // A shapefile ring ends on its first vertex; the polygon closes itself.
                Coordinate[] ring = ((Polygon)geometry).ExteriorRing.Coordinates;
                XvcPolygon polygon = new XvcPolygon();
                for (int i = 0; i < ring.Length - 1; i++)
                {
                    polygon.Add(ToVertex(ring[i], ct));
                }
                vcBase.Add(polygon);
            }
        }

        private static XVertex3d ToVertex(Coordinate c, XCoordinateTransformation ct)
        {
            double x = c.X;
            double y = c.Y;
            if (ct != null)
            {
                ct.TransformPt(ref x, ref y);
            }
            return new XVertex3d(x, y, double.IsNaN(c.Z) ? 0.0 : c.Z);
        }
    }
}
