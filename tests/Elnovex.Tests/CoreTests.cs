/*
 * Checks the managed wrappers in Elnovex.NXDL against fixed expected numbers: angles, vectors,
 * geodetic points, quaternions, colour tables, grids, matrices, a weighted graph, warp
 * coefficients and the licence and scale helpers. Several tests cast a wrapper's NativePtr to its
 * Elnovex.XDL struct to read or write native memory directly, which is why they are unsafe. The
 * two job tests share RunJob, which attaches the completion handlers before calling Resume and
 * then blocks until one of them fires.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using Elnovex.NXDL;
using Xunit;

// Mono 6.8 crashed now and then in its class loader when test classes were first compiled on
// several threads at once: the test classes run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Elnovex.Tests
{
    /// <summary>
    /// Part 002: the core value types, containers and the background job.
    /// </summary>
    public class CoreTests
    {
        [Fact]
        public void AngleConvertsBetweenUnitsAndKeepsTheSignAndCarryInDms()
        {
            // Ten degrees and thirty minutes is 10 + 30/60 = 10.5 degrees.
            Assert.Equal(10.5, XAngle.FromDms(10, 30, 0).deg, 9);
            // 0.5125 of a degree is 30.75 minutes, and 0.75 of a minute is 45 seconds.
            Assert.Equal("30°30'45.000\"", XAngle.FromDegree(30.5125).GetDmsString());
            // The minus sign is kept even though the whole-degree part is zero.
            Assert.Equal("-0°30'0.000\"", XAngle.FromDegree(-0.5).GetDmsString());
            Assert.Equal("10°12'0.000\"", XAngle.FromDegree(10.2).GetDmsString());
            // For a negative angle the minutes come from the magnitude: 0.8 of a degree is 48
            // minutes.
            Assert.Equal("-33°48'0.000\"", XAngle.FromDegree(-33.8).GetDmsString());
            // 0.9999999 degree is 59.999994 minutes, so 59 minutes and 59.99964 seconds; that
            // rounds to 60.000 at three places and carries up through the minutes to a whole 60
            // degrees.
            Assert.Equal("60°0'0.000\"", XAngle.FromDegree(59.9999999).GetDmsString());
            // π/6 radian is 30 degrees, so the sum is 90.
            XAngle sum = XAngle.FromDegree(60) + XAngle.FromRadian(Math.PI / 6);
            Assert.Equal(90.0, sum.deg, 9);
            Assert.True(XAngle.FromDegree(10) < XAngle.FromDegree(20));
            XAngle big = XAngle.FromDegree(370);
            big.Normalize();
            Assert.Equal(10.0, big.deg, 9);
        }

        [Fact]
        public void VectorsDoTheirMaths()
        {
            // A 3-4-5 triangle, so the norm is 5.
            Assert.Equal(5.0, new XVertex2d(3, 4).norm(), 12);
            Assert.Equal(new XVertex3d(0, 0, 1), XVertex3d.crossProduct(new XVertex3d(1, 0, 0), new XVertex3d(0, 1, 0)));
            // 1·4 + 2·5 + 3·6 = 32.
            Assert.Equal(32.0, XVertex3d.dotProduct(new XVertex3d(1, 2, 3), new XVertex3d(4, 5, 6)));
            XVertex3d v = new XVertex3d(3, 0, 4);
            Assert.Equal(5.0, v.Length);
            // Normalize works in place: (3, 0, 4) divided by its length 5 is (0.6, 0, 0.8).
            v.Normalize();
            Assert.True(v == new XVertex3d(0.6, 0, 0.8));
            // The equality operators must accept a null operand on either side without throwing.
            XVertex3d nothing = null;
            Assert.True(nothing == null);
            Assert.True(v != null);
            // 2·(v − v/2) is v again, and adding −v leaves the zero vector.
            Assert.True(2.0 * (v - v / 2.0) + (-v) == new XVertex3d(0, 0, 0));
        }

        [Fact]
        public void GeoPointConvertsToEcrEecAndWebMercatorAndBack()
        {
            XGeoPoint origin = XGeoPoint.FromDegree(0, 0, 0);
            // The equator point lies at x = 6378137 m, the WGS84 equatorial radius, and the north
            // pole at z = 6356752.314 m, the polar radius.
            Assert.Equal(6378137.0, origin.EcrCoord.x, 3);
            Assert.Equal(6356752.314, XGeoPoint.FromDegree(0, 90, 0).EcrCoord.z, 3);
            // Web Mercator x at 180 degrees is π × 6378137, about 20037508.34 m.
            Assert.Equal(20037508.34, XGeoPoint.FromDegree(180, 0, 0).WmCoord.x, 2);

            XGeoPoint seoul = XGeoPoint.FromDegree(126.978, 37.566, 120.0);
            // Each coordinate system must give back the same latitude and longitude; the height
            // only has to survive to four places.
            XGeoPoint fromEcr = XGeoPoint.FromEcr(seoul.EcrCoord.x, seoul.EcrCoord.y, seoul.EcrCoord.z);
            Assert.Equal(126.978, fromEcr.LongitudeDegrees, 9);
            Assert.Equal(37.566, fromEcr.LatitudeDegrees, 9);
            Assert.Equal(120.0, fromEcr.Height, 4);
            // FromWM takes its vertex by ref, so the property value goes into a local first.
            XVertex3d wm = seoul.WmCoord;
            Assert.Equal(37.566, XGeoPoint.FromWM(ref wm).LatitudeDegrees, 9);
            Assert.Equal(37.566, XGeoPoint.FromEec(seoul.EecCoord.x, seoul.EecCoord.y, 0).LatitudeDegrees, 9);
            Assert.True(new XGeoPoint(seoul).IsEqual(seoul));
        }

        [Fact]
        public void QuaternionRotatesAxesAndComposes()
        {
            // From a fresh quaternion, a 90-degree turn about z maps the x axis onto y.
            XQuaternion q = new XQuaternion();
            q.Rotate(new XVertex3d(0, 0, 1), XAngle.FromDegree(90));
            XVertex3d axis = new XVertex3d(1, 0, 0);
            q.ConvAxis(ref axis);
            Assert.Equal(0.0, axis.x, 12);
            Assert.Equal(1.0, axis.y, 12);
            // Composing the turn with itself gives 180 degrees about z: w = cos 90° = 0 and z =
            // sin 90° = 1.
            XQuaternion half = q * q;
            Assert.Equal(0.0, half.w, 12);
            Assert.Equal(1.0, half.z, 12);

            XAngle yaw = XAngle.FromDegree(30);
            XAttitude att = new XAttitude(yaw, new XAngle(), new XAngle());
            // Clearing yaw after the attitude is built must leave the attitude at 30 degrees, so
            // XAttitude has to hold its own copy of the angle.
            yaw.rad = 0;
            Assert.Equal(30.0, att.yaw.deg, 9);
        }

        [Fact]
        public void ColorTableKeepsEntriesAndReadsWhiteOutOfRange()
        {
            XColorTable table = new XColorTable();
            table.SetCLT(7, 10, 20, 30);
            // Index 300 falls outside the table; reading it back yields white, whatever was set
            // there.
            table.SetCLT(300, 1, 1, 1);
            byte r = 0, g = 0, b = 0;
            table.GetCLT(7, ref r, ref g, ref b);
            Assert.Equal(new byte[] { 10, 20, 30 }, new[] { r, g, b });
            table.GetCLT(300, ref r, ref g, ref b);
            Assert.Equal(new byte[] { 255, 255, 255 }, new[] { r, g, b });
        }

        [Fact]
        public unsafe void GridSubsetsFlipsAndFills()
        {
            // Two rows of three REAL64 values, stored row by row: row 0 is 1, 2, 3 and row 1 is 4,
            // 5, 6.
            double[] pixels = { 1, 2, 3, 4, 5, 6 };
            GCHandle pin = GCHandle.Alloc(pixels, GCHandleType.Pinned);
            XGrid grid = new XGrid(2, 3, eDataType.REAL64, pin.AddrOfPinnedObject());
            // The pin is released right after construction, so every read below relies on the grid
            // having taken its own copy of the six values.
            pin.Free();

            // Rows 0 to 1 and columns 1 to 2, both ends included, give the 2 × 2 block 2, 3, 5, 6.
            Assert.True(grid.Subset(out XGrid sub, 0, 1, 1, 2));
            Elnovex.XDL.XGrid* s = (Elnovex.XDL.XGrid*)sub.NativePtr;
            Assert.Equal(2, s->Rows);
            Assert.Equal(2, s->Cols);
            Assert.Equal(new[] { 2.0, 3.0, 5.0, 6.0 }, new[] { s->GetValue(0, 0), s->GetValue(0, 1), s->GetValue(1, 0), s->GetValue(1, 1) });

            // A vertical flip puts row 1 on top, so (0, 0) reads 4; a horizontal flip puts column
            // 2 first, so (0, 0) reads 3.
            Assert.True(grid.FlipVert(out XGrid vert));
            Assert.Equal(4.0, ((Elnovex.XDL.XGrid*)vert.NativePtr)->GetValue(0, 0));
            Assert.True(grid.FlipHorz(out XGrid horz));
            Assert.Equal(3.0, ((Elnovex.XDL.XGrid*)horz.NativePtr)->GetValue(0, 0));

            // A two-row grid has no row 2, so this subset fails; its out grid is still disposed.
            Assert.False(grid.Subset(out XGrid outside, 0, 2, 0, 0));
            outside.Dispose();

            grid.FillValue(9);
            Assert.Equal(9.0, ((Elnovex.XDL.XGrid*)grid.NativePtr)->GetValue(1, 2));
            // Reform grows the grid to 4 × 4, and the new cell (3, 3) reads 0 rather than the
            // filled 9.
            Assert.True(grid.Reform(4, 4));
            Assert.Equal(0.0, ((Elnovex.XDL.XGrid*)grid.NativePtr)->GetValue(3, 3));
            // Each grid is disposed twice, so a second Dispose must not throw.
            foreach (XGrid g in new[] { grid, sub, vert, horz })
            {
                g.Dispose();
                g.Dispose();
            }
        }

        /// <summary>
        /// Allocates the matrix and writes the values straight into its native buffer in storage
        /// order; callers pass at most rows × cols values.
        /// </summary>
        private static unsafe XMatREAL64 Matrix(int rows, int cols, params double[] values)
        {
            XMatREAL64 m = new XMatREAL64();
            Assert.True(m.Alloc(rows, cols));
            Elnovex.XDL.MatrixHandle* h = (Elnovex.XDL.MatrixHandle*)m.GetNativeMatrix();
            for (int i = 0; i < values.Length; i++)
            {
                h->Data[i] = values[i];
            }
            return m;
        }

        /// <summary>
        /// Copies RowSize × ColumnSize doubles out of the native buffer, in storage order.
        /// </summary>
        private static unsafe double[] Values(XMatREAL64 m)
        {
            Elnovex.XDL.MatrixHandle* h = (Elnovex.XDL.MatrixHandle*)m.GetNativeMatrix();
            double[] v = new double[m.RowSize * m.ColumnSize];
            Marshal.Copy((IntPtr)h->Data, v, 0, v.Length);
            return v;
        }

        [Fact]
        public void MatrixTransposesAndInverts()
        {
            XMatREAL64 m = Matrix(2, 3, 1, 2, 3, 4, 5, 6);
            // Transposing [1 2 3; 4 5 6] gives the 3 × 2 matrix [1 4; 2 5; 3 6].
            m.Transpose();
            Assert.Equal(3, m.RowSize);
            Assert.Equal(new double[] { 1, 4, 2, 5, 3, 6 }, Values(m));

            XMatREAL64 sq = Matrix(2, 2, 4, 7, 2, 6);
            // Inverse returns the determinant, 4·6 − 7·2 = 10, and replaces the matrix with
            // (1/10)[6 −7; −2 4].
            Assert.Equal(10.0, sq.Inverse(), 9);
            double[] inv = Values(sq);
            Assert.Equal(0.6, inv[0], 12);
            Assert.Equal(-0.7, inv[1], 12);
            Assert.Equal(-0.2, inv[2], 12);
            Assert.Equal(0.4, inv[3], 12);

            // m is 3 × 2 at this point, so the InverseL result comes out 2 × 3.
            XMatREAL64 copy = new XMatREAL64();
            Assert.True(copy.Copy(m));
            Assert.True(copy.InverseL());
            Assert.Equal(2, copy.RowSize);
            Assert.Equal(3, copy.ColumnSize);

            XMatREAL64 singular = Matrix(2, 2, 1, 2, 2, 4);
            // Here 1·4 − 2·2 = 0, so Inverse returns 0 and the values stay as they were.
            Assert.Equal(0.0, singular.Inverse());
            Assert.Equal(new double[] { 1, 2, 2, 4 }, Values(singular));

            m.Dispose();
            // After Dispose the matrix refuses a new Alloc, and Inverse returns 1.7E+308 instead
            // of a determinant.
            Assert.False(m.Alloc(2, 2));
            Assert.Equal(1.7E+308, m.Inverse());
        }

        [Fact]
        public void GraphFindsShortestPaths()
        {
            using (XGraph graph = new XGraph())
            {
                Assert.True(graph.SetNumNodes(4));
                // The direct edge 0→1 costs 5, but 0→2→1 costs 1 + 1 = 2; node 9 is past the four
                // nodes, so that edge is refused.
                Assert.True(graph.AddEdge(0, 1, 5));
                Assert.True(graph.AddEdge(0, 2, 1));
                Assert.True(graph.AddEdge(2, 1, 1));
                Assert.False(graph.AddEdge(0, 9, 1));
                Assert.True(graph.Dijkstra(0));
                Assert.Equal(2.0, graph.GetCost(1));
                // Node 3 has no incoming edge, so its cost stays at 1.7E+308.
                Assert.Equal(1.7E+308, graph.GetCost(3));
                // Without 2→1 only the direct edge is left, so node 1 costs 5; start node 4 is out
                // of range.
                Assert.True(graph.RemoveEdge(2, 1));
                Assert.True(graph.Dijkstra(0));
                Assert.Equal(5.0, graph.GetCost(1));
                Assert.False(graph.Dijkstra(4));
            }
        }

        /// <summary>
        /// Runs one job to its end and returns whether OnSuccess fired rather than OnFail. The
        /// handlers are attached before Resume so the completion event cannot be missed, and the
        /// wait gives up after ten seconds.
        /// </summary>
        private static bool RunJob(XThread thd, XThreadProcess process)
        {
            bool succeeded = false;
            ManualResetEventSlim done = new ManualResetEventSlim();
            thd.OnSuccess += t => { succeeded = true; done.Set(); };
            thd.OnFail += t => done.Set();
            if (process != null)
            {
                thd.OnProcess += process;
            }
            Assert.Equal(1u, thd.Resume());
            Assert.True(done.Wait(10000));
            return succeeded;
        }

        [Fact]
        public unsafe void BackgroundJobReportsPercentAndSuccess()
        {
            using (XThread thd = new XThread())
            {
                int reported = -1;
                ManualResetEventSlim seen = new ManualResetEventSlim();
                thd.OnPercent += (t, percent) => { reported = percent; seen.Set(); };
                // The job writes 40 to the native percent field and only returns true once
                // OnPercent has fired, so the percent is reported while the job is still running.
                Assert.True(RunJob(thd, t =>
                {
                    ((Elnovex.XDL.XThread*)t.GetPercentThread())->Percent = 40;
                    return seen.Wait(10000);
                }));
                Assert.Equal(40, reported);
            }
        }

        [Fact]
        public void BackgroundJobReportsFailure()
        {
            using (XThread thd = new XThread())
            {
                // A process that returns false ends in OnFail, and so does a job with no process
                // attached.
                Assert.False(RunJob(thd, t => false));
            }
            using (XThread idle = new XThread())
            {
                Assert.False(RunJob(idle, null));
            }
        }

        [Fact]
        public unsafe void WarpRotationAndControlPointsCopy()
        {
            XWarpCoeff warp = new XWarpCoeff();
            // A quarter turn about (10, 0); X and Y hold the constant, x and y coefficients of
            // each output coordinate.
            warp.CreateRotation(Math.PI / 2, 10, 0);
            // The coefficients are read through a second wrapper made by the copy constructor.
            Elnovex.XDL.XWarpCoeff copy = *(Elnovex.XDL.XWarpCoeff*)new XWarpCoeff(warp).NativePtr;
            // (11, 0) turns a quarter about (10, 0) to (10, 1).
            Assert.Equal(10.0, copy.X[0] + copy.X[1] * 11 + copy.X[2] * 0, 12);
            Assert.Equal(1.0, copy.Y[0] + copy.Y[1] * 11 + copy.Y[2] * 0, 12);
            warp.Dispose();
            // Dispose sets NativePtr back to zero.
            Assert.Equal(IntPtr.Zero, warp.NativePtr);

            GroundControlPoint gcp = new GroundControlPoint();
            gcp.imgCoord = new XVertex2d(1, 2);
            gcp.refCoord = new XVertex3d(3, 4, 5);
            // Both the copy constructor and op_Assign have to copy the coordinates, because gcp is
            // changed afterwards and the copies must keep the old values.
            GroundControlPoint other = new GroundControlPoint(gcp);
            GroundControlPoint assigned = new GroundControlPoint().op_Assign(gcp);
            gcp.imgCoord.x = 100;
            gcp.refCoord.z = 100;
            Assert.Equal(1.0, other.imgCoord.x);
            Assert.Equal(5.0, other.refCoord.z);
            Assert.Equal(5.0, assigned.refCoord.z);
        }

        [Fact]
        public void LicenceCheckRefuses()
        {
            eLicenseType type = eLicenseType.Trial;
            string app = "", expire = "", company = "";
            // With empty strings the check fails and sets the type to Error.
            Assert.False(Xfn.IsValidLicense(ref type, ref app, ref expire, ref company));
            Assert.Equal(eLicenseType.Error, type);
        }

        [Fact]
        public void ScaleFactorMapsOneRangeOntoAnother()
        {
            double scale = 0, shift = 0;
            // Mapping [0, 1] onto [10, 30] gives scale 20 and shift 10, so 0.5 maps to 20.
            Xfn.GetScaleFactor(0, 1, 10, 30, ref scale, ref shift);
            Assert.Equal(20.0, 0.5 * scale + shift);
            // An empty source range [5, 5] must still map its one value onto the target's start,
            // 7.
            Xfn.GetScaleFactor(5, 5, 7, 9, ref scale, ref shift);
            Assert.Equal(7.0, 5 * scale + shift);
        }
    }
}
