/*
 * Models a compass graphic as open polylines and closed polygons of 3D vertices, turns them into
 * WPF geometry through a projection the caller supplies, and saves and loads them as XML.
 * CompassParts owns the two part lists. GetParts asks each part for a PathFigure and puts polygon
 * figures into one PathGeometry and polyline figures into another, with flags choosing which kinds
 * appear. Saving nests each part's element under a CompassParts element. Loading walks those
 * elements back into new part objects and appends them to the existing lists.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Windows;
using System.Windows.Media;

namespace Elnovex.NXDL.NXAnnotation.NAnnotation
{
    /// <summary>
    /// The section of a polyline.
    /// </summary>
    class PolylinePart : ICloneable
    {
        /// <summary>
        /// Vertices in drawing order; the list is created once and filled in place, so loading and
        /// cloning add to it rather than replace it.
        /// </summary>
        public List<XVertex3d> Vertices { get; } = new List<XVertex3d>();

        /// <summary>
        /// Returns null for a missing transform or fewer than two vertices. Otherwise the figure
        /// starts at the first projected vertex and gets a stroked line segment to every vertex in
        /// turn, the first included, and is left open; three vertices give three segments.
        /// </summary>
        public PathFigure GetPathFigure(Func<XVertex3d, Point> transform)
        {
            if (transform == null || this.Vertices.Count < 2)
                return null;

            var p = new PathFigure();
            p.StartPoint = transform(this.Vertices[0]);
            foreach (var point in this.Vertices)
            {
                p.Segments.Add(new LineSegment(transform(point), true));
            }
            p.IsClosed = false;
            return p;
        }

        /// <summary>
        /// Builds a new part and adds a new XVertex3d made from each vertex, in the same order.
        /// </summary>
        public object Clone()
        {
            var clonedPart = new PolylinePart();
            foreach (var point in this.Vertices)
                clonedPart.Vertices.Add(new XVertex3d(point));

            return clonedPart;
        }

        #region Load and Save

        /// <summary>
        /// Returns the object name of PolylinePart as an XML element.
        /// </summary>
        /// <returns>System.String.</returns>
        public static string ToObjectString()
        {
            return "PolylinePart";
        }

        /// <summary>
        /// Generates the object element of PolylinePart for XML.
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        public XmlElement GenerateObjXMLElem(XmlDocument doc)
        {
            if (doc == null)
            {
                return null;
            }

            // The element name comes from ToObjectString, which is the name LoadObjFromXMLElem
            // checks, so what is written here is accepted there.
            var root = doc.CreateElement(PolylinePart.ToObjectString());

            // Vertices
            var vertices = doc.CreateElement("Vertices");
            if (vertices != null)
            {
                foreach (var v in this.Vertices)
                {
                    var elem = doc.CreateElement("Vertex");
                    if (elem != null)
                    {
                        // Each vertex is written as "x,y,z" with twelve decimals in the invariant
                        // culture, whatever the machine's locale; (1, 2.5, 0) becomes
                        // "1.000000000000,2.500000000000,0.000000000000".
                        string value = string.Format(CultureInfo.InvariantCulture, "{0:f12},{1:f12},{2:f12}", v.x, v.y, v.z);
                        elem.InnerText = value;
                        vertices.AppendChild(elem);
                    }
                }

                root.AppendChild(vertices);
            }

            return root;
        }

        /// <summary>
        /// Loads the attributes of a PolylinePart instance from an XmlElement instance.
        /// </summary>
        /// <param name="elem">The system.xml.XmlElement instance containing the attribute information.</param>
        /// <returns>false: Fail to do; true: Success.</returns>
        public bool LoadObjFromXMLElem(XmlElement elem)
        {
            if (elem == null)
            {
                return false;
            }

            // Rejects elements of any other part type, so a PolygonPart element can't be read as a
            // polyline.
            if (elem.Name != PolylinePart.ToObjectString())
            {
                return false;
            }

            // vertices
            var vertices = elem.SelectSingleNode("Vertices") as XmlElement;
            if (vertices == null)
            {
                return false;
            }

            double x = 0, y = 0, z = 0;
            // Starts at the first Vertex child and follows NextSibling while it is an element, so
            // a non-element node ends the loop. Text that Nan.GetPosFromString rejects is skipped,
            // and accepted vertices are appended after any already held. An empty Vertices element
            // still returns true.
            for (var tmp = vertices.SelectSingleNode("Vertex") as XmlElement; tmp != null;
                tmp = tmp.NextSibling as XmlElement)
            {
                if (Nan.GetPosFromString(tmp.InnerText, ref x, ref y, ref z))
                {
                    this.Vertices.Add(new XVertex3d(x, y, z));
                }
            }

            return true;
        }

        #endregion
    }

    /// <summary>
    /// Closed polygon part; besides its vertices it carries a flag that decides which ePart
    /// selection bit in CompassParts.GetParts includes it.
    /// </summary>
    class PolygonPart : ICloneable
    {
        public List<XVertex3d> Vertices { get; } = new List<XVertex3d>();

        /// <summary>
        /// The polygon should be painted with secondary color.
        /// For instance, main color self cross, secondary color not.
        /// </summary>
        public bool IsSecondColorPart;

        /// <summary>
        /// Same null and two-vertex rules as PolylinePart. Here all projected vertices, the first
        /// included, go into one PolyLineSegment, and IsClosed joins the last back to the first, so
        /// three vertices give a closed triangle outline.
        /// </summary>
        public PathFigure GetPathFigure(Func<XVertex3d, Point> transform)
        {
            if (transform == null || this.Vertices.Count < 2)
                return null;

            var p = new PathFigure();
            List<Point> points = new List<Point>();
            p.StartPoint = transform(this.Vertices[0]);
            foreach (var point in this.Vertices)
            {
                points.Add(transform(point));
            }
            p.Segments.Add(new PolyLineSegment(points, true));
            p.IsClosed = true;
            return p;
        }

        public object Clone()
        {
            var clonedPart = new PolygonPart();
            foreach (var point in this.Vertices)
                clonedPart.Vertices.Add(new XVertex3d(point));

            // The colour flag is copied along with the vertices, so the clone is picked by the
            // same ePart bit.
            clonedPart.IsSecondColorPart = this.IsSecondColorPart;

            return clonedPart;
        }

        #region Load and Save

        /// <summary>
        /// Returns the object name of PolygonPart as an XML element.
        /// </summary>
        /// <returns>System.String.</returns>
        public static string ToObjectString()
        {
            return "PolygonPart";
        }

        /// <summary>
        /// Generates the object element of PolygonPart for XML.
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        public XmlElement GenerateObjXMLElem(XmlDocument doc)
        {
            if (doc == null)
            {
                return null;
            }

            var root = doc.CreateElement(PolygonPart.ToObjectString());
            // bool.ToString writes "True" or "False", which Convert.ToBoolean reads back on load.
            root.SetAttribute("IsSecondColorPart", this.IsSecondColorPart.ToString());

            // Vertices
            var vertices = doc.CreateElement("Vertices");
            if (vertices != null)
            {
                foreach (var v in this.Vertices)
                {
                    var elem = doc.CreateElement("Vertex");
                    if (elem != null)
                    {
                        string value = string.Format(CultureInfo.InvariantCulture, "{0:f12},{1:f12},{2:f12}", v.x, v.y, v.z);
                        elem.InnerText = value;
                        vertices.AppendChild(elem);
                    }
                }

                root.AppendChild(vertices);
            }

            return root;
        }

        /// <summary>
        /// Loads the attributes of a PolygonPart instance from an XmlElement instance.
        /// </summary>
        /// <param name="elem">The system.xml.XmlElement instance containing the attribute information.</param>
        /// <returns>false: Fail to do; true: Success.</returns>
        public bool LoadObjFromXMLElem(XmlElement elem)
        {
            if (elem == null)
            {
                return false;
            }

            if (elem.Name != PolygonPart.ToObjectString())
            {
                return false;
            }

            // IsSecondColorPart
            var ics = elem.GetAttribute("IsSecondColorPart");
            // A missing or blank attribute counts as false, and other text that isn't a boolean
            // makes Convert.ToBoolean throw FormatException. The flag is set before the Vertices
            // check, so it stays set even when the method then returns false.
            this.IsSecondColorPart = Convert.ToBoolean(string.IsNullOrWhiteSpace(ics) ? bool.FalseString : ics);

            // vertices
            var vertices = elem.SelectSingleNode("Vertices") as XmlElement;
            if (vertices == null)
            {
                return false;
            }

            double x = 0, y = 0, z = 0;
            // Same sibling walk as PolylinePart: a non-element node ends it, unparseable vertices
            // are skipped, and new vertices go after any already held.
            for (var tmp = vertices.SelectSingleNode("Vertex") as XmlElement; tmp != null;
                tmp = tmp.NextSibling as XmlElement)
            {
                if (Nan.GetPosFromString(tmp.InnerText, ref x, ref y, ref z))
                {
                    this.Vertices.Add(new XVertex3d(x, y, z));
                }
            }

            return true;
        }

        #endregion
    }

    /// <summary>
    /// Represent the parts of a compass.
    /// </summary>
    class CompassParts : IEnumerable<XVertex3d>, ICloneable
    {
        /// <summary>
        /// Open lines of the compass; with Polygons these public lists are the only state, read by
        /// GetParts, the enumerator, Clone and the XML methods.
        /// </summary>
        public List<PolylinePart> Polylines = new List<PolylinePart>();
        public List<PolygonPart> Polygons = new List<PolygonPart>();

        /// <summary>
        /// Bit flags, so GetParts can take several kinds at once; MainColorPolygon | Polyline is 3.
        /// </summary>
        [Flags]
        public enum ePart
        {
            MainColorPolygon = 1,
            Polyline = 2,
            SecondaryColorPolygon = 4,
        }

        /// <summary>
        /// Returns null when there is no transform or no part at all. Otherwise the group always
        /// has two PathGeometry children, which may be empty. The first holds polygon figures, with
        /// main-colour ones added before secondary-colour ones, and the second holds polyline
        /// figures. With partSelection 3, the first child gets only non-secondary polygons, the
        /// second gets polylines, and secondary polygons are left out.
        /// </summary>
        public GeometryGroup GetParts(Func<XVertex3d, Point> transform, ePart partSelection)
        {
            if (transform == null)
                return null;

            if (this.Polylines.Count < 1 && this.Polygons.Count < 1)
                return null;

            GeometryGroup c = new GeometryGroup();

            PathGeometry g1 = new PathGeometry();
            PathGeometry g2 = new PathGeometry();
            c.Children.Add(g1);
            c.Children.Add(g2);

            if ((partSelection & ePart.MainColorPolygon) > 0)
                foreach (var p in this.Polygons)
                {
                    if (!p.IsSecondColorPart)
                        AddFigure(g1, p.GetPathFigure(transform));
                }
            if ((partSelection & ePart.Polyline) > 0)
                foreach (var p in this.Polylines)
                {
                    AddFigure(g2, p.GetPathFigure(transform));
                }
            if ((partSelection & ePart.SecondaryColorPolygon) > 0)
                foreach (var p in this.Polygons)
                {
                    if (p.IsSecondColorPart)
                        AddFigure(g1, p.GetPathFigure(transform));

                }

            return c;
        }

        /// <summary>
        /// Parts with a missing transform or too few vertices return a null figure, which is
        /// dropped here instead of being added to the geometry.
        /// </summary>
        private static void AddFigure(PathGeometry g, PathFigure f)
        {
            if (f != null)
                g.Figures.Add(f);
        }

        /// <summary>
        /// Yields every polyline vertex, then every polygon vertex, in list order; these are the
        /// stored vertex objects themselves.
        /// </summary>
        public IEnumerator<XVertex3d> GetEnumerator()
        {
            foreach (var line in this.Polylines)
            {
                foreach (var v in line.Vertices)
                    yield return v;
            }
            foreach (var polygon in this.Polygons)
            {
                foreach (var v in polygon.Vertices)
                    yield return v;
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        /// <summary>
        /// Copies polygons and polylines through their own Clone methods, so the new lists hold new
        /// part objects in the same order.
        /// </summary>
        public object Clone()
        {
            var clonedParts = new CompassParts();
            foreach (var polygon in this.Polygons)
            {
                clonedParts.Polygons.Add((PolygonPart)polygon.Clone());
            }
            foreach (var polygon in this.Polylines)
            {
                clonedParts.Polylines.Add((PolylinePart)polygon.Clone());
            }
            return clonedParts;
        }

        #region Load and Save

        /// <summary>
        /// Returns the object name of CompassParts as an XML element.
        /// </summary>
        /// <returns>System.String.</returns>
        public static string ToObjectString()
        {
            return "CompassParts";
        }

        /// <summary>
        /// Generates the object element of CompassParts for XML.
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        public XmlElement GenerateObjXMLElem(XmlDocument doc)
        {
            if (doc == null)
            {
                return null;
            }

            var root = doc.CreateElement(CompassParts.ToObjectString());

            // Polygons
            foreach (var p in this.Polygons)
            {
                root.AppendChild(p.GenerateObjXMLElem(doc));
            }
            // Polylines
            foreach (var p in this.Polylines)
            {
                root.AppendChild(p.GenerateObjXMLElem(doc));
            }

            return root;
        }

        /// <summary>
        /// Loads the attributes of a CompassParts instance from an XmlElement instance.
        /// </summary>
        /// <param name="elem">The system.xml.XmlElement instance containing the attribute information.</param>
        /// <returns>false: Fail to do; true: Success.</returns>
        public bool LoadObjFromXMLElem(XmlElement elem)
        {
            if (elem == null)
            {
                return false;
            }

            if (elem.Name != CompassParts.ToObjectString())
            {
                return false;
            }

            // load Polygons
            var polygonElements = elem.GetElementsByTagName(PolygonPart.ToObjectString());
            foreach (XmlNode node in polygonElements)
            {
                var el = node as XmlElement;
                if (el != null)
                {
                    var polygon = new PolygonPart();
                    if (polygon.LoadObjFromXMLElem(el))
                    {
                        this.Polygons.Add(polygon);
                    }
                }
            }
            // load polylines
            var polylineElements = elem.GetElementsByTagName(PolylinePart.ToObjectString());
            foreach (XmlNode node in polylineElements)
            {
                var el = node as XmlElement;
                if (el != null)
                {
                    var polyline = new PolylinePart();
                    if (polyline.LoadObjFromXMLElem(el))
                    {
                        this.Polylines.Add(polyline);
                    }
                }
            }

            return true;
        }

        #endregion
    }
}
