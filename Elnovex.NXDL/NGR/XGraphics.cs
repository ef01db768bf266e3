using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Elnovex.NXDL.NGR
{
    /// <summary>
    /// Drawing tools a view hands to its render callbacks through NXDrawArgs.Graphics; each view
    /// sends the vertices on in its own way.
    /// </summary>
    public abstract class XGraphics : IDisposable
    {
        public abstract void xglVertex3d(double x, double y, double z);

        public abstract void xglVertex3d(XVertex3d v);

        /// <summary>
        /// Delaunay triangulation of the vertices' x and y (Bowyer-Watson); null and repeated
        /// vertices are left out. Each triangle comes back as a vertex whose x, y and z are indices
        /// into vertices, and wkt gets the triangles as a WKT MULTIPOLYGON. False when the vertices
        /// make no triangle (fewer than three, or all on one line).
        /// </summary>
        public static bool TriangulateDelaunay(XVertex3d[] vertices, ref XVertex3d[] triangles, ref string wkt)
        {
            int n = vertices == null ? 0 : vertices.Length;
            XVertex3d[] p = new XVertex3d[n + 3];
            double minX = double.MaxValue, minY = double.MaxValue, maxX = double.MinValue, maxY = double.MinValue;
            for (int i = 0; i < n; i++)
            {
                p[i] = vertices[i];
                if (p[i] != null)
                {
                    minX = Math.Min(minX, p[i].x);
                    minY = Math.Min(minY, p[i].y);
                    maxX = Math.Max(maxX, p[i].x);
                    maxY = Math.Max(maxY, p[i].y);
                }
            }
            List<int[]> tris = new List<int[]>();
            if (p.Count(v => v != null) >= 3)
            {
                // A triangle far around all vertices to start from; it goes at the end.
                double d = Math.Max(Math.Max(maxX - minX, maxY - minY), 1e-9) * 100;
                double cx = (minX + maxX) / 2, cy = (minY + maxY) / 2;
                p[n] = new XVertex3d(cx - d, cy - d, 0);
                p[n + 1] = new XVertex3d(cx + d, cy - d, 0);
                p[n + 2] = new XVertex3d(cx, cy + d, 0);
                tris.Add(new[] { n, n + 1, n + 2 });
                for (int i = 0; i < n; i++)
                {
                    if (p[i] == null)
                    {
                        continue;
                    }
                    List<int[]> bad = tris.FindAll(t => InCircle(p[t[0]], p[t[1]], p[t[2]], p[i]));
                    List<int[]> edges = bad.SelectMany(t => new[] { new[] { t[0], t[1] }, new[] { t[1], t[2] }, new[] { t[2], t[0] } }).ToList();
                    tris.RemoveAll(bad.Contains);
                    foreach (int[] e in edges)
                    {
                        if (edges.Count(o => Math.Min(o[0], o[1]) == Math.Min(e[0], e[1]) && Math.Max(o[0], o[1]) == Math.Max(e[0], e[1])) == 1)
                        {
                            tris.Add(new[] { e[0], e[1], i });
                        }
                    }
                }
                tris.RemoveAll(t => t.Max() >= n);
            }
            triangles = tris.Select(t => new XVertex3d(t[0], t[1], t[2])).ToArray();
            Func<int, string> xy = k => string.Format(CultureInfo.InvariantCulture, "{0} {1}", p[k].x, p[k].y);
            IEnumerable<string> rings = tris.Select(t => "((" + xy(t[0]) + ", " + xy(t[1]) + ", " + xy(t[2]) + ", " + xy(t[0]) + "))");
            wkt = tris.Count == 0 ? "MULTIPOLYGON EMPTY" : "MULTIPOLYGON (" + string.Join(", ", rings) + ")";
            return tris.Count > 0;
        }

        /// <summary>
        /// True when v lies strictly inside the circle through a, b and c.
        /// </summary>
        private static bool InCircle(XVertex3d a, XVertex3d b, XVertex3d c, XVertex3d v)
        {
            double ax = a.x - v.x, ay = a.y - v.y, bx = b.x - v.x, by = b.y - v.y, cx = c.x - v.x, cy = c.y - v.y;
            double det = (ax * ax + ay * ay) * (bx * cy - cx * by) - (bx * bx + by * by) * (ax * cy - cx * ay) + (cx * cx + cy * cy) * (ax * by - bx * ay);
            double turn = (b.x - a.x) * (c.y - a.y) - (b.y - a.y) * (c.x - a.x);
            return turn > 0 ? det > 0 : det < 0;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
