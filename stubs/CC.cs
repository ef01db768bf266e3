// Stand-in for the native core's coordinate systems (CC): a spatial reference holds its
// coordinate type in its block and a ProjNET coordinate system in NativeHeap's table; a
// coordinate transformation holds the ProjNET transform between two of them. EPSG codes are
// limited to WGS84 geographic (4326), WGS84 UTM (326xx north, 327xx south) and Web Mercator
// (3857). Also the WGS84 geodesy: Vincenty's ellipsoidal distance and lon/lat to MGRS.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using ProjNet.CoordinateSystems;
using ProjNet.CoordinateSystems.Transformations;

namespace Elnovex.XDL.CC
{
    /// <summary>
    /// The native spatial reference, 8 bytes: the coordinate type (eCoordType numbering).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    public struct XSpatialReference
    {
        public int CoordType;
    }

    [StructLayout(LayoutKind.Sequential, Size = 8)]
    public struct XCoordinateTransformation
    {
    }

    internal static unsafe class CcNative
    {
        internal const int ErrNone = 0;
        internal const int ErrCorruptData = 5;
        internal const int ErrUnsupportedSrs = 7;

        // eCoordType numbering
        internal const int TypePixel = 0;
        internal const int TypeGeographic = 1;
        internal const int TypeProjected = 2;
        internal const int TypeOthers = 3;

        private const double A = 6378137.0;
        private const double F = 1.0 / 298.257223563;

        private class SrState
        {
            public CoordinateSystem Cs;
        }

        private class CtState
        {
            public MathTransform Mt;
        }

        // ---- spatial reference (a zero-filled block: pixel coordinates, no system) ----

        internal static void SRCopy(XSpatialReference* dst, XSpatialReference* src)
        {
            if (dst == null || src == null || dst == src)
            {
                return;
            }
            *dst = *src;
            NativeHeap.State<SrState>(dst).Cs = Cs(src);
        }

        internal static int SRGetCoordType(XSpatialReference* p)
        {
            return p == null ? TypePixel : p->CoordType;
        }

        /// <summary>
        /// Sets the type only; the coordinate system stays as it is.
        /// </summary>
        internal static void SRSetCoordType(XSpatialReference* p, int type)
        {
            if (p != null)
            {
                p->CoordType = type;
            }
        }

        internal static bool SRIsGeographic(XSpatialReference* p)
        {
            return Cs(p) is GeographicCoordinateSystem;
        }

        /// <summary>
        /// True when both have equal coordinate system parameters (names aside), or neither has one.
        /// </summary>
        internal static bool SRIsSame(XSpatialReference* p, XSpatialReference* q)
        {
            CoordinateSystem a = Cs(p);
            CoordinateSystem b = Cs(q);
            if (a == null || b == null)
            {
                return a == b;
            }
            try
            {
                return a.EqualParams(b);
            }
            catch (NullReferenceException)
            {
                // ProjNET compares parts a system may lack (a datum, axes) without checking.
                return false;
            }
        }

        internal static int SRImportFromEPSG(XSpatialReference* p, int code)
        {
            CoordinateSystem cs = null;
            if (code == 4326)
            {
                cs = GeographicCoordinateSystem.WGS84;
            }
            else if (code == 3857)
            {
                cs = ProjectedCoordinateSystem.WebMercator;
            }
            else if ((code > 32600 && code <= 32660) || (code > 32700 && code <= 32760))
            {
                cs = Utm(code);
            }
            return Define(p, cs);
        }

        /// <summary>
        /// WGS84 / UTM from its EPSG code, with the projection named Transverse_Mercator so that
        /// its WKT reads back (ProjNET's own UTM helper writes a name its WKT reader refuses).
        /// </summary>
        private static ProjectedCoordinateSystem Utm(int code)
        {
            int zone = code % 100;
            bool north = code < 32700;
            CoordinateSystemFactory f = new CoordinateSystemFactory();
            List<ProjectionParameter> parameters = new List<ProjectionParameter>
            {
                new ProjectionParameter("latitude_of_origin", 0.0),
                new ProjectionParameter("central_meridian", zone * 6 - 183),
                new ProjectionParameter("scale_factor", 0.9996),
                new ProjectionParameter("false_easting", 500000.0),
                new ProjectionParameter("false_northing", north ? 0.0 : 10000000.0),
            };
            ProjectedCoordinateSystem cs = f.CreateProjectedCoordinateSystem(string.Format("WGS 84 / UTM zone {0}{1}", zone, north ? "N" : "S"),
                GeographicCoordinateSystem.WGS84, f.CreateProjection("Transverse_Mercator", "Transverse_Mercator", parameters), LinearUnit.Metre,
                new AxisInfo("Easting", AxisOrientationEnum.East), new AxisInfo("Northing", AxisOrientationEnum.North));
            cs.HorizontalDatum = GeographicCoordinateSystem.WGS84.HorizontalDatum;
            cs.Authority = "EPSG";
            cs.AuthorityCode = code;
            return cs;
        }

        internal static int SRSetWellKnownGeogCS(XSpatialReference* p, string name)
        {
            return Define(p, string.Equals(name, "WGS84", StringComparison.OrdinalIgnoreCase) ? GeographicCoordinateSystem.WGS84 : null);
        }

        internal static int SRImportFromWkt(XSpatialReference* p, string wkt)
        {
            if (p == null || string.IsNullOrWhiteSpace(wkt))
            {
                return ErrCorruptData;
            }
            try
            {
                return Define(p, new CoordinateSystemFactory().CreateFromWkt(wkt));
            }
            catch (Exception)
            {
                return ErrCorruptData;
            }
        }

        /// <summary>
        /// One-line WKT, or with pretty each nested element on its own line, indented by depth.
        /// wkt is left alone when there is no coordinate system.
        /// </summary>
        internal static int SRExportToWkt(XSpatialReference* p, ref string wkt, bool pretty)
        {
            CoordinateSystem cs = Cs(p);
            if (cs == null)
            {
                return ErrUnsupportedSrs;
            }
            string one = UnitAfterParameters(cs.WKT);
            wkt = pretty ? Indented(one) : one;
            return ErrNone;
        }

        /// <summary>
        /// ProjNET writes a projected system's UNIT before its PROJECTION, which its own reader
        /// refuses when nothing follows the parameters. This moves UNIT after the parameters,
        /// where the WKT standard has it.
        /// </summary>
        private static string UnitAfterParameters(string wkt)
        {
            if (!wkt.StartsWith("PROJCS[", StringComparison.Ordinal))
            {
                return wkt;
            }
            List<string> parts = new List<string>();
            int depth = 0;
            int start = 7;
            bool quoted = false;
            for (int i = start; i < wkt.Length - 1; i++)
            {
                char c = wkt[i];
                quoted ^= c == '"';
                if (!quoted)
                {
                    depth += c == '[' ? 1 : c == ']' ? -1 : 0;
                    if (c == ',' && depth == 0)
                    {
                        parts.Add(wkt.Substring(start, i - start).Trim());
                        start = i + 1;
                    }
                }
            }
            parts.Add(wkt.Substring(start, wkt.Length - 1 - start).Trim());
            int unit = parts.FindIndex(e => e.StartsWith("UNIT[", StringComparison.Ordinal));
            int last = parts.FindLastIndex(e => e.StartsWith("PARAMETER[", StringComparison.Ordinal) || e.StartsWith("PROJECTION[", StringComparison.Ordinal));
            if (unit < 0 || last < unit)
            {
                return wkt;
            }
            string u = parts[unit];
            parts.RemoveAt(unit);
            parts.Insert(last, u);
            return "PROJCS[" + string.Join(", ", parts) + "]";
        }

        /// <summary>
        /// Refuses a null or unknown system and leaves the reference as it was; otherwise the
        /// type follows the system.
        /// </summary>
        private static int Define(XSpatialReference* p, CoordinateSystem cs)
        {
            if (p == null || cs == null)
            {
                return ErrUnsupportedSrs;
            }
            NativeHeap.State<SrState>(p).Cs = cs;
            p->CoordType = cs is GeographicCoordinateSystem ? TypeGeographic : cs is ProjectedCoordinateSystem ? TypeProjected : TypeOthers;
            return ErrNone;
        }

        private static CoordinateSystem Cs(XSpatialReference* p)
        {
            return p == null ? null : NativeHeap.State<SrState>(p).Cs;
        }

        private static string Indented(string wkt)
        {
            StringBuilder sb = new StringBuilder();
            int depth = 0;
            bool quoted = false;
            for (int i = 0; i < wkt.Length; i++)
            {
                char c = wkt[i];
                if (c == '"')
                {
                    quoted = !quoted;
                }
                else if (!quoted && c == ',' && StartsElement(wkt, i + 1))
                {
                    sb.Append(",\n").Append(' ', 4 * depth);
                    while (wkt[i + 1] == ' ')
                    {
                        i++;
                    }
                    continue;
                }
                else if (!quoted)
                {
                    depth += c == '[' ? 1 : c == ']' ? -1 : 0;
                }
                sb.Append(c);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Whether a keyword and its opening bracket follow at i, spaces aside.
        /// </summary>
        private static bool StartsElement(string wkt, int i)
        {
            while (i < wkt.Length && wkt[i] == ' ')
            {
                i++;
            }
            int start = i;
            while (i < wkt.Length && (char.IsLetterOrDigit(wkt[i]) || wkt[i] == '_'))
            {
                i++;
            }
            return i > start && char.IsLetter(wkt[start]) && i < wkt.Length && wkt[i] == '[';
        }

        // ---- coordinate transformation ----

        /// <summary>
        /// False, with no transform kept, when either reference has no coordinate system or
        /// ProjNET has no way between them.
        /// </summary>
        internal static bool CTCreate(XCoordinateTransformation* p, XSpatialReference* src, XSpatialReference* dst)
        {
            if (p == null)
            {
                return false;
            }
            CtState st = NativeHeap.State<CtState>(p);
            st.Mt = null;
            CoordinateSystem a = Cs(src);
            CoordinateSystem b = Cs(dst);
            if (a == null || b == null)
            {
                return false;
            }
            try
            {
                st.Mt = new CoordinateTransformationFactory().CreateFromCoordinateSystems(a, b).MathTransform;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Transforms x, y in place; leaves them alone and returns false when there is no
        /// transform or the point has no image.
        /// </summary>
        internal static bool CTTransform(XCoordinateTransformation* p, ref double x, ref double y)
        {
            MathTransform mt = p == null ? null : NativeHeap.State<CtState>(p).Mt;
            if (mt == null)
            {
                return false;
            }
            double tx = x;
            double ty = y;
            try
            {
                mt.Transform(ref tx, ref ty);
            }
            catch (Exception)
            {
                return false;
            }
            if (double.IsNaN(tx) || double.IsNaN(ty) || double.IsInfinity(tx) || double.IsInfinity(ty))
            {
                return false;
            }
            x = tx;
            y = ty;
            return true;
        }

        // ---- geodesy ----

        /// <summary>
        /// Metres along the WGS84 ellipsoid between two points given in radians (Vincenty's
        /// inverse). For nearly antipodal points, where the iteration does not settle, the last
        /// iterate is used.
        /// </summary>
        internal static double GeodeticDistance(double lon1, double lat1, double lon2, double lat2)
        {
            double b = A * (1.0 - F);
            double l = Math.IEEERemainder(lon2 - lon1, 2.0 * Math.PI);
            double u1 = Math.Atan((1.0 - F) * Math.Tan(lat1));
            double u2 = Math.Atan((1.0 - F) * Math.Tan(lat2));
            double sinU1 = Math.Sin(u1), cosU1 = Math.Cos(u1);
            double sinU2 = Math.Sin(u2), cosU2 = Math.Cos(u2);
            double lambda = l;
            double sinSigma = 0, cosSigma = 0, sigma = 0, cos2Alpha = 0, cos2SigmaM = 0;
            for (int i = 0; i < 200; i++)
            {
                double sinLambda = Math.Sin(lambda), cosLambda = Math.Cos(lambda);
                double t = cosU1 * sinU2 - sinU1 * cosU2 * cosLambda;
                sinSigma = Math.Sqrt(cosU2 * sinLambda * cosU2 * sinLambda + t * t);
                if (sinSigma == 0.0)
                {
                    return 0.0;
                }
                cosSigma = sinU1 * sinU2 + cosU1 * cosU2 * cosLambda;
                sigma = Math.Atan2(sinSigma, cosSigma);
                double sinAlpha = cosU1 * cosU2 * sinLambda / sinSigma;
                cos2Alpha = 1.0 - sinAlpha * sinAlpha;
                cos2SigmaM = cos2Alpha == 0.0 ? 0.0 : cosSigma - 2.0 * sinU1 * sinU2 / cos2Alpha;
                double c = F / 16.0 * cos2Alpha * (4.0 + F * (4.0 - 3.0 * cos2Alpha));
                double previous = lambda;
                lambda = l + (1.0 - c) * F * sinAlpha * (sigma + c * sinSigma * (cos2SigmaM + c * cosSigma * (2.0 * cos2SigmaM * cos2SigmaM - 1.0)));
                if (Math.Abs(lambda - previous) < 1E-12)
                {
                    break;
                }
            }
            double uu = cos2Alpha * (A * A - b * b) / (b * b);
            double bigA = 1.0 + uu / 16384.0 * (4096.0 + uu * (-768.0 + uu * (320.0 - 175.0 * uu)));
            double bigB = uu / 1024.0 * (256.0 + uu * (-128.0 + uu * (74.0 - 47.0 * uu)));
            double dSigma = bigB * sinSigma * (cos2SigmaM + bigB / 4.0 * (cosSigma * (2.0 * cos2SigmaM * cos2SigmaM - 1.0)
                - bigB / 6.0 * cos2SigmaM * (4.0 * sinSigma * sinSigma - 3.0) * (4.0 * cos2SigmaM * cos2SigmaM - 3.0)));
            return b * bigA * (sigma - dSigma);
        }

        /// <summary>
        /// MGRS to 1 m: two-digit UTM zone, latitude band, 100 km square letters (the AA
        /// lettering of WGS84), five easting and five northing digits, e.g. "31NAA6602100000".
        /// False outside the UTM latitudes (80S to 84N), which MGRS covers with polar grids.
        /// </summary>
        internal static bool WgsToMgrs(double lonDeg, double latDeg, ref string mgrs)
        {
            if (double.IsNaN(lonDeg) || double.IsNaN(latDeg) || latDeg < -80.0 || latDeg >= 84.0)
            {
                return false;
            }
            double lon = lonDeg - 360.0 * Math.Floor((lonDeg + 180.0) / 360.0);
            int zone = Math.Min((int)Math.Floor((lon + 180.0) / 6.0) + 1, 60);
            int band = Math.Min((int)Math.Floor((latDeg + 80.0) / 8.0), 19);
            if (band == 17 && lon >= 3.0 && lon < 12.0)
            {
                zone = 32;
            }
            else if (band == 19 && lon >= 0.0 && lon < 42.0)
            {
                zone = lon < 9.0 ? 31 : lon < 21.0 ? 33 : lon < 33.0 ? 35 : 37;
            }
            double e = lon;
            double n = latDeg;
            ProjectedCoordinateSystem utm = Utm((latDeg >= 0.0 ? 32600 : 32700) + zone);
            new CoordinateTransformationFactory().CreateFromCoordinateSystems(GeographicCoordinateSystem.WGS84, utm).MathTransform.Transform(ref e, ref n);
            long east = (long)Math.Floor(e);
            long north = (long)Math.Floor(n);
            string columns = new[] { "ABCDEFGH", "JKLMNPQR", "STUVWXYZ" }[(zone - 1) % 3];
            const string rows = "ABCDEFGHJKLMNPQRSTUV";
            int column = (int)(east / 100000) - 1;
            if (column < 0 || column > 7)
            {
                return false;
            }
            int row = (int)((north / 100000 + (zone % 2 == 0 ? 5 : 0)) % 20);
            mgrs = string.Format("{0:D2}{1}{2}{3}{4:D5}{5:D5}", zone, "CDEFGHJKLMNPQRSTUVWX"[band], columns[column], rows[row], east % 100000, north % 100000);
            return true;
        }
    }
}
