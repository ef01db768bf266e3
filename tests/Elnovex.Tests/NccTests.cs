/*
 * Exercises the NCC spatial-reference layer end to end: references are built from EPSG codes, WKT
 * text or a well-known name, exported back to WKT and compared with IsSame, then paired in an
 * XCoordinateTransformation whose TransformPt results are checked against known UTM values. The
 * static Xcc helpers are checked separately for ellipsoidal distance and MGRS strings. Import and
 * export report success as 0 and failure as nonzero, while transform creation and point transforms
 * answer with bool.
 */
using System;
using Elnovex.NXDL;
using Elnovex.NXDL.NCC;
using Xunit;

namespace Elnovex.Tests
{
    /// <summary>
    /// Part 015: spatial references, coordinate transforms and WGS84 geodesy.
    /// </summary>
    public class NccTests
    {
        /// <summary>
        /// Spells out by hand the same system that EPSG 32652 gives: the WGS84 ellipsoid, central
        /// meridian 129, scale 0.9996 and false easting 500000. That is why the second test expects
        /// IsSame against importFromEPSG(32652).
        /// </summary>
        private const string Utm52N =
            "PROJCS[\"WGS 84 / UTM zone 52N\",GEOGCS[\"WGS 84\",DATUM[\"WGS_1984\",SPHEROID[\"WGS 84\",6378137,298.257223563]]," +
            "PRIMEM[\"Greenwich\",0],UNIT[\"degree\",0.0174532925199433]],PROJECTION[\"Transverse_Mercator\"]," +
            "PARAMETER[\"latitude_of_origin\",0],PARAMETER[\"central_meridian\",129],PARAMETER[\"scale_factor\",0.9996]," +
            "PARAMETER[\"false_easting\",500000],PARAMETER[\"false_northing\",0],UNIT[\"metre\",1]]";

        [Fact]
        public void ReferenceFromEpsgExportsWktThatDefinesTheSameSystem()
        {
            XSpatialReference sr = new XSpatialReference();
            // A projected code makes CoordType PROJ, so IsGeographic is false.
            Assert.Equal(0, sr.importFromEPSG(32652));
            Assert.Equal(eCoordType.PROJ, sr.CoordType);
            Assert.False(sr.IsGeographic());

            string wkt = string.Empty;
            Assert.Equal(0, sr.exportToWkt(ref wkt));
            Assert.StartsWith("PROJCS[", wkt);
            XSpatialReference back = new XSpatialReference();
            Assert.Equal(0, back.importFromWkt(wkt));
            // IsSame compares the systems rather than the text, so the reference read back from
            // exported WKT matches the one built from the code.
            Assert.True(back.IsSame(sr));

            // The WKT read back must also work in a transform: lon 129 is zone 52's central meridian.
            XSpatialReference wgs = new XSpatialReference();
            wgs.importFromEPSG(4326);
            XCoordinateTransformation ct = new XCoordinateTransformation();
            Assert.True(ct.CreateCoordinateTransform(ref wgs, ref back));
            // On the central meridian at the equator, the easting is just the false easting 500000
            // and the northing the false northing 0. This TransformPt overload overwrites x and y
            // in place.
            double x = 129.0, y = 0.0;
            Assert.True(ct.TransformPt(ref x, ref y));
            Assert.Equal(500000.0, x, 3);
            Assert.Equal(0.0, y, 3);
        }

        [Fact]
        public void ReferenceFromWktIsTheSystemItDescribesAndPrettyWktReadsBack()
        {
            XSpatialReference sr = new XSpatialReference();
            Assert.Equal(0, sr.importFromWkt(Utm52N));
            XSpatialReference epsg = new XSpatialReference();
            epsg.importFromEPSG(32652);
            Assert.True(sr.IsSame(epsg));

            string pretty = string.Empty;
            Assert.Equal(0, sr.exportToPrettyWkt(ref pretty));
            // Pretty output puts each nested node on its own line, indented four spaces, and
            // importFromWkt still accepts that layout.
            Assert.Contains("\n    GEOGCS[", pretty);
            XSpatialReference clone = new XSpatialReference();
            Assert.Equal(0, clone.importFromWkt(pretty));
            Assert.True(clone.IsSame(sr));
            Assert.True(sr.Clone().IsSame(sr));
        }

        [Fact]
        public void PointGoesFromWgs84ToUtmAndBack()
        {
            XSpatialReference wgs = new XSpatialReference();
            wgs.SetWellKnownGeogCS("WGS84");
            XSpatialReference utm = new XSpatialReference();
            // The expected values below put this zone's central meridian at 3 E, since lon 3 comes
            // out at easting 500000.
            utm.importFromEPSG(32631);
            XCoordinateTransformation toUtm = new XCoordinateTransformation();
            Assert.True(toUtm.CreateCoordinateTransform(ref wgs, ref utm));

            double e = 0, n = 0;
            // This overload reads the input pair by value and writes the result into e and n. Lon
            // 0 lies 3 degrees west of the central meridian, which on the equator lands at easting
            // 166021.443.
            Assert.True(toUtm.TransformPt(0.0, 0.0, ref e, ref n));
            Assert.Equal(166021.443, e, 3);
            Assert.Equal(0.0, n, 3);
            double x = 3.0, y = 45.0;
            toUtm.TransformPt(ref x, ref y);
            Assert.Equal(500000.0, x, 3);

            XCoordinateTransformation toWgs = new XCoordinateTransformation();
            Assert.True(toWgs.CreateCoordinateTransform(ref utm, ref wgs));
            // x and y now hold the UTM coordinates of (3, 45), and the reverse transform must
            // return them to within 1e-9 degrees.
            toWgs.TransformPt(ref x, ref y);
            Assert.Equal(3.0, x, 9);
            Assert.Equal(45.0, y, 9);
            toUtm.Dispose();
            toWgs.Dispose();
        }

        [Fact]
        public void GeodeticDistanceIsMeasuredOnTheWgs84Ellipsoid()
        {
            // Along the equator the distance is the equatorial radius times the angle; from the
            // equator to the pole it is the quarter meridian.
            Assert.Equal(6378137.0 * Math.PI / 180.0, Xcc.CalcGeodeticDistance(XAngle.FromDegree(0), XAngle.FromDegree(0), XAngle.FromDegree(1), XAngle.FromDegree(0)), 4);
            // Arguments run lon, lat, lon, lat. The call above moves one degree of longitude on
            // the equator, 6378137 × π / 180 ≈ 111319.49 m, while this one runs from lat 0 to lat
            // 90 along lon 10.
            Assert.Equal(10001965.729, Xcc.CalcGeodeticDistance(XAngle.FromDegree(10), XAngle.FromDegree(0), XAngle.FromDegree(10), XAngle.FromDegree(90)), 3);
            // Identical points must give exactly zero, compared here without a tolerance.
            Assert.Equal(0.0, Xcc.CalcGeodeticDistance(XAngle.FromDegree(127), XAngle.FromDegree(37), XAngle.FromDegree(127), XAngle.FromDegree(37)));
        }

        [Fact]
        public void MgrsGivesZoneBandSquareLettersAndDigits()
        {
            string text = string.Empty;
            Assert.True(Xcc.WGP2MGRS(XAngle.FromDegree(0), XAngle.FromDegree(0), ref text));
            // Zone 31, band N and square letters AA are followed by five easting digits and five
            // northing digits. Lon 0, lat 0 is 166021.443 E, 0 N in zone 31, so the digits are
            // 66021, the truncated remainder after 100000, and 00000.
            Assert.Equal("31NAA6602100000", text);
        }

        [Fact]
        public void MgrsLettersFollowTheZoneParityAndHemisphere()
        {
            string text = string.Empty;
            // Even zones start their rows at F; south of the equator the northing counts down
            // from 10,000 km, so the last row letter V comes first.
            Xcc.WGP2MGRS(XAngle.FromDegree(6.000001), XAngle.FromDegree(0), ref text);
            // Lon 6.000001 falls just inside zone 32, the same 166021 m from its own meridian, so
            // the digits repeat while the square letters change to JF.
            Assert.Equal("32NJF6602100000", text);
            Xcc.WGP2MGRS(XAngle.FromDegree(0.000001), XAngle.FromDegree(-0.000001), ref text);
            // Just south of the equator the northing is a hair under 10000000, which gives row V
            // and the truncated digits 99999.
            Assert.Equal("31MAV6602199999", text);
            // Southern Norway is zone 32 from 3E.
            Xcc.WGP2MGRS(XAngle.FromDegree(4), XAngle.FromDegree(60), ref text);
            Assert.StartsWith("32V", text);

            text = "unchanged";
            // 85 N is outside the latitudes the conversion accepts, so it returns false and leaves
            // text as it was.
            Assert.False(Xcc.WGP2MGRS(XAngle.FromDegree(0), XAngle.FromDegree(85), ref text));
            Assert.Equal("unchanged", text);
        }

        [Fact]
        public void UnknownEpsgCodesAndBadWktAreRefusedAndLeaveTheReferenceAsItWas()
        {
            XSpatialReference sr = new XSpatialReference();
            // Each import returns nonzero, and after all three CoordType is still the PIXEL that a
            // new reference starts with.
            Assert.NotEqual(0, sr.importFromEPSG(2097));
            Assert.NotEqual(0, sr.importFromEPSG(32661));
            Assert.NotEqual(0, sr.importFromWkt("GEOGCS[\"broken\""));
            Assert.Equal(eCoordType.PIXEL, sr.CoordType);

            string wkt = string.Empty;
            // A reference with no system cannot be exported, and the output string stays empty.
            Assert.NotEqual(0, sr.exportToWkt(ref wkt));
            Assert.Equal(string.Empty, wkt);

            XSpatialReference other = new XSpatialReference();
            XCoordinateTransformation ct = new XCoordinateTransformation();
            // A transform from an undefined source is not created; TransformPt on it then returns
            // false and leaves x and y unchanged.
            Assert.False(ct.CreateCoordinateTransform(ref sr, ref other));
            double x = 1, y = 2;
            Assert.False(ct.TransformPt(ref x, ref y));
            Assert.Equal(1.0, x);
            Assert.Equal(2.0, y);
        }

        [Fact]
        public void GeographicAndSameDependOnTheSystemNotOnTheTypeOrName()
        {
            XSpatialReference epsg = new XSpatialReference();
            epsg.importFromEPSG(4326);
            XSpatialReference named = new XSpatialReference();
            named.SetWellKnownGeogCS("WGS84");
            Assert.True(epsg.IsGeographic());
            Assert.Equal(eCoordType.GEO, epsg.CoordType);
            // A reference from code 4326 and one from the name WGS84 count as the same system.
            Assert.True(epsg.IsSame(named));

            XSpatialReference mercator = new XSpatialReference();
            mercator.importFromEPSG(3857);
            Assert.False(mercator.IsSame(epsg));

            // Setting the type does not make a system: an annotation marked geographic is still
            // not one until it is given a coordinate system.
            XSpatialReference marked = new XSpatialReference();
            marked.CoordType = eCoordType.COORDTYPE_GEOGRAPHIC;
            Assert.False(marked.IsGeographic());
            Assert.False(marked.IsSame(epsg));
        }
    }
}
