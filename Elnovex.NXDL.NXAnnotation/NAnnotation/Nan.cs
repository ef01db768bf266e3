/*
 * Static helpers for annotation geometry and I/O. They cover angle and rotation math on 2D
 * coordinates, hit-testing a point against polylines and polygons, and even-odd point-in-polygon
 * tests. They also parse color and coordinate strings, copy files, remove folders, check
 * annotation object types and clamp text sizes. The hit-test overloads are built on
 * GetClosestPtOnLineSegment or GetDistPtToLineSegment, plus IsLeftSide. IsPtInPolyCN reduces to
 * the parity of GetCrossingNumber. XVertex3dToString and GetPosFromString share one
 * comma-separated, invariant-culture format, so a vertex written by one is read back by the other.
 * The class keeps no mutable state; the only shared data are the constants.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows;
using System.IO;
using System.Security.Principal;
using System.Globalization;
namespace Elnovex.NXDL.NXAnnotation.NAnnotation
{
    /// <summary>
    /// Every member is static or a constant, so nothing here depends on an instance, and calls can
    /// be made in any order.
    /// </summary>
    public class Nan
    {
        /// <summary>
        /// Length conversion factors: the number of feet in one meter and in one mile.
        /// </summary>
        public const double FEET_PER_METER = 3.28084;
        public const double FEET_PER_MILE = 5280.0000;
        #region 함수
        /** ****************************************
        내용 : Angle을 구한다.
        * ***************************************** */
        internal static double GetAngleOnScreenCoord(double startX, double startY, double endX, double endY)
        {
            // Math.Atan only returns -90..90 degrees, so the quadrant is restored afterwards: a
            // negative dX adds 180, and a negative dY with positive dX adds 360, giving a result
            // in [0,360). Example: (0,0) to (-1,-1) gives atan(1)=45, then 225; (0,0) to (1,-1)
            // gives -45, then 315. With dX of 0, dY/dX is an infinity, so a straight-down
            // direction gives -90+360=270. If both points coincide, 0/0 is NaN and so is the
            // result.
            double dX = endX - startX;
            double dY = endY - startY;
            double angle = Math.Atan(dY / dX) * 180 / Math.PI;
            if (dX < 0) angle += 180;
            else if (dY < 0) angle += 360;
            return angle;
        }
        /** ****************************************
        내용 : cx,cy 중심점에서  angle 만큼 회전한 vt의 좌표를 구한다.
        * ***************************************** */
        internal static XVertex3d RotatePoint(XVertex3d vt, double cx, double cy, double angle)
        {
            // A whole number of turns returns an exact copy, skipping the cos/sin rounding. This
            // shortcut keeps vt.z, whereas the rotated result below always has z set to 0.
            if (angle % 360 == 0)
                return new XVertex3d(vt);

            double ang = angle * Math.PI / 180.0;
            // Standard 2D rotation about (cx,cy), counterclockwise for positive angles when y
            // points up. Example: vt (2,0) about (0,0) by 90 gives approximately (0,2).
            double x = cx + ((vt.x - cx) * Math.Cos(ang) - (vt.y - cy) * Math.Sin(ang));
            double y = cy + ((vt.x - cx) * Math.Sin(ang) + (vt.y - cy) * Math.Cos(ang));
            return new XVertex3d(x, y, 0.0);
        }
        /** ****************************************
       내용 : 기존 사각형 좌표들을 기준으로 갖는 로테이션이 없는 사각형의 폭을 입력받아 스케일비를 구한다.
       * ***************************************** */
        internal static XVertex3d CalcScale(XVertex3d vSizeOgr, XVertex3d vSizeNow)
        {
            // Each axis starts at 1 so that a zero original size leaves that axis unscaled instead
            // of dividing by zero.
            XVertex3d vScale = new XVertex3d(1.0, 1.0, 1.0);

            if (vSizeOgr.x != 0.0)
                vScale.x = vSizeNow.x / vSizeOgr.x;
            if (vSizeOgr.y != 0.0)
                vScale.y = vSizeNow.y / vSizeOgr.y;
            if (vSizeOgr.z != 0.0)
                vScale.z = vSizeNow.z / vSizeOgr.z;

            // Zero or negative ratios, such as from a flipped or collapsed size, are also reset to
            // 1. Example: original (10,20,0) and new (15,-5,3) give (1.5, 1, 1): y is -0.25, so it
            // is reset, and z had a zero original.
            if (vScale.x <= 0.0)
                vScale.x = 1.0;
            if (vScale.y <= 0.0)
                vScale.y = 1.0;
            if (vScale.z <= 0.0)
                vScale.z = 1.0;

            return vScale;
        }
        /** ****************************************
        내용 : 히트되지 않으면 0, vt가 히트되면 1, 라인이 히트되면 2를 리턴동일한 점이 중복될 수 없게 했으니까 ...
        * ***************************************** */
        internal static XHitFlag IsPtOnPoly(XVertex3d vt, List<XVertex3d> vertices, double width, bool bClosed)
        {
            // The result is the first vertex within width on both axes (a square box, inclusive);
            // otherwise the first segment whose true distance is strictly under width; otherwise
            // none with Index -1. Because vertices are checked first, a click near a corner
            // reports the vertex, not the adjoining segment. With an empty list and bClosed set,
            // vertices[count - 1] throws, so a closed test needs at least one vertex.
            XHitFlag hitFlag = new XHitFlag();

            int count = vertices.Count;
            int i;
            XVertex3d tmpVt, tmpVt1;
            for (i = 0; i < count; i++)
            {
                tmpVt = (XVertex3d)vertices[i];
                if (Math.Abs(tmpVt.x - vt.x) <= width && Math.Abs(tmpVt.y - vt.y) <= width)
                {
                    hitFlag.Flag = eHitFlag.e1_Vertex;
                    hitFlag.Index = i;
                    return hitFlag;
                }
            }
            for (i = 0; i < count - 1; i++)
            {
                tmpVt = (XVertex3d)vertices[i];
                tmpVt1 = (XVertex3d)vertices[i + 1];
                if (GetDistPtToLineSegment(vt, tmpVt, tmpVt1) < width)
                {
                    hitFlag.Flag = eHitFlag.e2_Line;
                    hitFlag.Index = i;
                    return hitFlag;
                }
            }
            // The closing segment runs from the last vertex back to the first and is reported with
            // Index count-1, after the open segments 0..count-2.
            if (bClosed == true)
            {
                tmpVt = (XVertex3d)vertices[count - 1];
                tmpVt1 = (XVertex3d)vertices[0];
                if (GetDistPtToLineSegment(vt, tmpVt, tmpVt1) < width)
                {
                    hitFlag.Flag = eHitFlag.e2_Line;
                    hitFlag.Index = count - 1;
                    return hitFlag;
                }
            }
            hitFlag.Flag = eHitFlag.e0_None;
            hitFlag.Index = -1;
            return hitFlag;
        }
        /** ****************************************
        내용 : 히트되지 않으면 0,      VT가 히트되면 1,       라인이 히트되면 2를 리턴
        동일한 점이 중복될 수 없게 했으니까 ...
        * ***************************************** */
        internal static XHitFlag IsPtOnPoly(XVertex3d vt, List<XVertex3d> vertices, double width, double thick, bool bClosed, bool bCheckLeftSide = false)
        {
            // This overload has the same vertex pass as the simpler one, but segments use thick
            // and a per-axis box around the closest point (strict <), so a diagonal hit can reach
            // up to thick·√2 away. The first segment that passes decides the result: a left-side
            // point or a failed end-cap check returns none right away, without trying later
            // segments.
            XHitFlag hitFlag = new XHitFlag();

            int count = vertices.Count;
            int i;
            XVertex3d tmpVt, tmpVt1;
            for (i = 0; i < count; i++)
            {
                tmpVt = (XVertex3d)vertices[i];
                if (Math.Abs(Convert.ToDouble(tmpVt.x - vt.x)) <= Convert.ToDouble(width) && Math.Abs(Convert.ToDouble(tmpVt.y - vt.y)) <= Convert.ToDouble(width))
                {
                    hitFlag.Flag = eHitFlag.e1_Vertex;
                    hitFlag.Index = i;
                    return hitFlag;
                }
            }
            XVertex3d vtNearHitLine = null;
            XVertex3d vtInLine0 = null;
            XVertex3d vtClosest = null;
            for (i = 0; i < count - 1; i++)
            {
                tmpVt = (XVertex3d)vertices[i];
                tmpVt1 = (XVertex3d)vertices[i + 1];
                // When the projection falls outside the segment, GetClosestPtOnLineSegment returns
                // the very vt0 or vt1 instance. The reference comparisons below rely on this to
                // tell that the point lies past an endpoint.
                vtClosest = GetClosestPtOnLineSegment(vt, tmpVt, tmpVt1);

                if (Math.Abs(Convert.ToDouble(vtClosest.x - vt.x)) < Convert.ToDouble(thick)
                  && Math.Abs(Convert.ToDouble(vtClosest.y - vt.y)) < Convert.ToDouble(thick))
                {
                    // With bCheckLeftSide, a point near the segment but on its left side (positive
                    // cross product, as in IsLeftSide) is rejected. Only right-side or collinear
                    // points can hit.
                    if (bCheckLeftSide == true)
                    {
                        if (IsLeftSide(vt, tmpVt, tmpVt1) == true)
                        {
                            hitFlag.Flag = eHitFlag.e0_None;
                            hitFlag.Index = -1;
                            return hitFlag;
                        }
                    }
                    // Closed shapes have no free ends, so any segment within thick is a line hit
                    // with Index i.
                    if (bClosed == true)
                    {
                        hitFlag.Flag = eHitFlag.e2_Line;
                        hitFlag.Index = i;
                        return hitFlag;
                    }
                    else
                    {
                        // For an open polyline the two free ends are trimmed. A point beyond the
                        // start of segment 0, or beyond the end of the last segment, is rejected
                        // when its direction from that endpoint makes an angle strictly between 90
                        // and 180 degrees with the segment's inward direction.
                        vtNearHitLine = tmpVt1 - tmpVt;
                        vtNearHitLine.Normalize();
                        vtInLine0 = tmpVt - tmpVt1;
                        vtInLine0.Normalize();
                        double dAngle;
                        // The clamp to the start endpoint only matters on the first segment; on
                        // inner segments the else branch below counts it as a line hit. If the
                        // angle test does not reject, no result is returned here and the loop goes
                        // on to the next segment.
                        if ((object)vtClosest == (object)tmpVt && i == 0)
                        {
                            XVertex3d vtInput = vt - tmpVt;
                            vtInput.Normalize();
                            dAngle = Math.Acos(Xfn.DotProduct(vtNearHitLine, vtInput));
                            dAngle = dAngle * 180 / Math.PI;
                            if (dAngle > 90 && dAngle < 180)
                            {
                                hitFlag.Flag = eHitFlag.e0_None;
                                hitFlag.Index = -1;
                                return hitFlag;
                            }
                        }
                        else if ((object)vtClosest == (object)tmpVt1 && i == count - 2)
                        {
                            XVertex3d vtInput = vt - tmpVt1;
                            vtInput.Normalize();
                            dAngle = Math.Acos(Xfn.DotProduct(vtInLine0, vtInput));
                            dAngle = dAngle * 180 / Math.PI;
                            if (dAngle > 90 && dAngle < 180)
                            {
                                hitFlag.Flag = eHitFlag.e0_None;
                                hitFlag.Index = -1;
                                return hitFlag;
                            }
                        }
                        else
                        {
                            hitFlag.Flag = eHitFlag.e2_Line;
                            hitFlag.Index = i;
                            return hitFlag;
                        }
                    }
                }
            }
            // The closing segment gets the same thick and left-side tests, but no end-cap
            // trimming, and is reported with Index count-1.
            if (bClosed == true)
            {
                tmpVt = (XVertex3d)vertices[count - 1];
                tmpVt1 = (XVertex3d)vertices[0];
                vtClosest = GetClosestPtOnLineSegment(vt, tmpVt, tmpVt1);

                if (Math.Abs(Convert.ToDouble(vtClosest.x - vt.x)) < Convert.ToDouble(thick)
                    && Math.Abs(Convert.ToDouble(vtClosest.y - vt.y)) < Convert.ToDouble(thick))
                {
                    if (bCheckLeftSide == true)
                    {
                        if (IsLeftSide(vt, tmpVt, tmpVt1) == true)
                        {
                            hitFlag.Flag = eHitFlag.e0_None;
                            hitFlag.Index = -1;
                            return hitFlag;
                        }
                    }
                    hitFlag.Flag = eHitFlag.e2_Line;
                    hitFlag.Index = count - 1;
                    return hitFlag;
                }
            }
            hitFlag.Flag = eHitFlag.e0_None;
            hitFlag.Index = -1;
            return hitFlag;
        }
        /** ****************************************
        내용 : 히트되지 않으면 0,      VT가 히트되면 1,       라인이 히트되면 2를 리턴
        동일한 점이 중복될 수 없게 했으니까 ...
        * ***************************************** */
        internal static XHitFlag IsPtOnPoly(XVertex3d vt, XVertex3d[] vertices, double width, double thick, bool bClosed, bool bCheckLeftSide = false)
        {
            // This is the array form of the thick and left-side hit test. It follows the same
            // order: vertices by width, then segments by thick with end-cap trimming for open
            // shapes, then the closing segment.
            XHitFlag hitFlag = new XHitFlag();

            int count = vertices.Length;
            int i;
            XVertex3d tmpVt, tmpVt1;
            for (i = 0; i < count; i++)
            {
                tmpVt = vertices[i];
                if (Math.Abs(Convert.ToDouble(tmpVt.x - vt.x)) <= Convert.ToDouble(width) && Math.Abs(Convert.ToDouble(tmpVt.y - vt.y)) <= Convert.ToDouble(width))
                {
                    hitFlag.Flag = eHitFlag.e1_Vertex;
                    hitFlag.Index = i;
                    return hitFlag;
                }
            }
            XVertex3d vtNearHitLine = null;
            XVertex3d vtInLine0 = null;
            XVertex3d vtClosest = null;
            // As in the List overload, the first segment within thick decides the outcome,
            // including an early rejection by the left-side or end-cap checks.
            for (i = 0; i < count - 1; i++)
            {
                tmpVt = vertices[i];
                tmpVt1 = vertices[i + 1];
                vtClosest = GetClosestPtOnLineSegment(vt, tmpVt, tmpVt1);

                if (Math.Abs(Convert.ToDouble(vtClosest.x - vt.x)) < Convert.ToDouble(thick)
                  && Math.Abs(Convert.ToDouble(vtClosest.y - vt.y)) < Convert.ToDouble(thick))
                {
                    if (bCheckLeftSide == true)
                    {
                        if (IsLeftSide(vt, tmpVt, tmpVt1) == true)
                        {
                            hitFlag.Flag = eHitFlag.e0_None;
                            hitFlag.Index = -1;
                            return hitFlag;
                        }
                    }
                    if (bClosed == true)
                    {
                        hitFlag.Flag = eHitFlag.e2_Line;
                        hitFlag.Index = i;
                        return hitFlag;
                    }
                    else
                    {
                        vtNearHitLine = tmpVt1 - tmpVt;
                        vtNearHitLine.Normalize();
                        vtInLine0 = tmpVt - tmpVt1;
                        vtInLine0.Normalize();
                        double dAngle;
                        // Reference equality works only because GetClosestPtOnLineSegment hands
                        // back the endpoint object itself when it clamps.
                        if ((object)vtClosest == (object)tmpVt && i == 0)
                        {
                            XVertex3d vtInput = vt - tmpVt;
                            vtInput.Normalize();
                            dAngle = Math.Acos(Xfn.DotProduct(vtNearHitLine, vtInput));
                            dAngle = dAngle * 180 / Math.PI;
                            if (dAngle > 90 && dAngle < 180)
                            {
                                hitFlag.Flag = eHitFlag.e0_None;
                                hitFlag.Index = -1;
                                return hitFlag;
                            }
                        }
                        else if ((object)vtClosest == (object)tmpVt1 && i == count - 2)
                        {
                            XVertex3d vtInput = vt - tmpVt1;
                            vtInput.Normalize();
                            dAngle = Math.Acos(Xfn.DotProduct(vtInLine0, vtInput));
                            dAngle = dAngle * 180 / Math.PI;
                            if (dAngle > 90 && dAngle < 180)
                            {
                                hitFlag.Flag = eHitFlag.e0_None;
                                hitFlag.Index = -1;
                                return hitFlag;
                            }
                        }
                        else
                        {
                            hitFlag.Flag = eHitFlag.e2_Line;
                            hitFlag.Index = i;
                            return hitFlag;
                        }
                    }
                }
            }
            // The wrap-around segment from the last vertex to the first is tested only for closed
            // shapes and, when hit, is indexed count-1.
            if (bClosed == true)
            {
                tmpVt = vertices[count - 1];
                tmpVt1 = vertices[0];
                vtClosest = GetClosestPtOnLineSegment(vt, tmpVt, tmpVt1);

                if (Math.Abs(Convert.ToDouble(vtClosest.x - vt.x)) < Convert.ToDouble(thick)
                    && Math.Abs(Convert.ToDouble(vtClosest.y - vt.y)) < Convert.ToDouble(thick))
                {
                    if (bCheckLeftSide == true)
                    {
                        if (IsLeftSide(vt, tmpVt, tmpVt1) == true)
                        {
                            hitFlag.Flag = eHitFlag.e0_None;
                            hitFlag.Index = -1;
                            return hitFlag;
                        }
                    }
                    hitFlag.Flag = eHitFlag.e2_Line;
                    hitFlag.Index = count - 1;
                    return hitFlag;
                }
            }
            hitFlag.Flag = eHitFlag.e0_None;
            hitFlag.Index = -1;
            return hitFlag;
        }
        /** ****************************************
        내용 : vt0가 라인의 왼쪽에 있으면 true, 아니면 false
                vt1, vt2는 기준 라인이고 vt0은 기준점
        * ***************************************** */
        internal static bool IsLeftSide(XVertex3d vt0, XVertex3d vt1, XVertex3d vt2)
        {
            // vt0 is on the left when the cross product of the line direction (vt2-vt1) and the
            // offset (vt0-vt1) has positive z. Collinear points give 0 and so return false.
            // Example: line (0,0)-(1,0) and point (0,1) give +1, so the result is true.
            XVertex3d vt21 = vt2 - vt1;
            XVertex3d vt01 = vt0 - vt1;
            if (XVertex3d.crossProduct(vt21, vt01).z > 0)
                return true;

            return false;
        }
        /** ****************************************
        내용 : VT와 VT0-VT1 라인 세그먼트의 거리를 구한다.
        * ***************************************** */
        internal static double GetDistPtToLineSegment(XVertex3d vt, XVertex3d vt0, XVertex3d vt1)
        {
            // The point is projected onto the segment with parameter b = c1/c2. At or before vt0
            // (c1 <= 0) the distance is to vt0; at or past vt1 (c2 <= c1) it is to vt1; otherwise
            // it is to the foot of the perpendicular. Example: vt (1,1) and segment (0,0)-(2,0)
            // give c1=2 and c2=4, so b=0.5, the foot is (1,0) and the distance is 1. A zero-length
            // segment gives c1=0 and takes the first branch, so it never divides by zero. Only x
            // and y are used.
            double vt1Xyz_X0XYZ = vt1.x - vt0.x;
            double vt1Xyz_Y0XYZ = vt1.y - vt0.y;
            XVertex3d vt1Xyz = new XVertex3d(vt1Xyz_X0XYZ, vt1Xyz_Y0XYZ, 0);
            double vtXyz_X0XYZ = vt.x - vt0.x;
            double vtXyz_Y0XYZ = vt.y - vt0.y;
            XVertex3d vtXyz = new XVertex3d(vtXyz_X0XYZ, vtXyz_Y0XYZ, 0);
            double dDist = 0.0;
            double c1 = DotProduct(vtXyz, vt1Xyz);
            if (c1 <= 0)// this is before vt0
            {
                double vtXyz_X0XYZ0 = vt.x - vt0.x;
                double vtXyz_Y0XYZ0 = vt.y - vt0.y;
                dDist = Math.Abs(System.Math.Sqrt(vtXyz_X0XYZ0 * vtXyz_X0XYZ0 + vtXyz_Y0XYZ0 * vtXyz_Y0XYZ0));
                return dDist;
            }
            double c2 = DotProduct(vt1Xyz, vt1Xyz);
            if (c2 <= c1) // this is after vt1
            {
                double vtXyz_X1XYZ = vt.x - vt1.x;
                double vtXyz_Y1XYZ = vt.y - vt1.y;
                dDist = Math.Abs(System.Math.Sqrt(vtXyz_X1XYZ * vtXyz_X1XYZ + vtXyz_Y1XYZ * vtXyz_Y1XYZ));
                return dDist;
            }
            double b = c1 / c2;
            double pt3Xyz_X0XYZpb1XYZ = vt.x - (vt0.x + b * vt1Xyz.x);
            // dDist is reused here to hold the y offset from the foot point before the final
            // length is taken.
            dDist = vt.y - (vt0.y + b * vt1Xyz.y);
            return Math.Abs(System.Math.Sqrt(pt3Xyz_X0XYZpb1XYZ * pt3Xyz_X0XYZpb1XYZ + dDist * dDist));
        }
        /** ****************************************
        return : v1,v2의 내적의 값을 리턴
        함수명 : Dot
        * ***************************************** */
        internal static double DotProduct(XVertex3d v1, XVertex3d v2)
        {
            // Only x and y take part, so every projection and angle built on this ignores z and
            // works in the plane.
            return v1.x * v2.x + v1.y * v2.y;
        }
        /** ****************************************
        인자 : vt , 폴리곤
        return : 폴리곤안에 vt가 포함되어있으면 true
        함수명 : IsPtInPolyCN
        * ***************************************** */
        internal static bool IsPtInPolyCN(XVertex3d vt, XVertex3d[] arr)
        {
            // Even-odd rule: an odd number of ray crossings means inside. An empty array has zero
            // crossings and so counts as outside.
            if ((GetCrossingNumber(vt, arr) % 2) == 0)
                return false;
            return true;
        }
        /** ****************************************
        인자 : vt , 폴리곤
        return : 폴리곤안에 vt가 포함되어있으면 true
        함수명 : IsPtInPolyCN
        * ***************************************** */
        internal static bool IsPtInPolyCN(XVertex3d vt, List<XVertex3d> arr)
        {
            if ((GetCrossingNumber(vt, arr) % 2) == 0)
                return false;
            return true;
        }
        /** ****************************************
        내용 : VT가 poly안에 있는지 판단
                WN  (Wine-Nine Algorithm) = 굉장히 느리다.
                CN  (Cross-Detection Algorithm) = 비교적 빠르다.
        * ***************************************** */
        internal static int GetCrossingNumber(XVertex3d vt, XVertex3d[] arr)
        {
            // A ray is cast from vt toward +x, and polygon edges (including the last-to-first
            // edge) are counted where they cross it. The half-open test (one end <= vt.y, the
            // other > vt.y) counts a vertex lying on the ray once across its two edges. It also
            // skips horizontal edges, so nx never divides by zero. Example: square
            // (0,0),(2,0),(2,2),(0,2) and vt (1,1): only the edge at x=2 lies to the right, so the
            // count is 1, which means inside.
            int i;
            int cs = 0;
            {
                XVertex3d tmpvt, tmpvt1; /// 가면서 체크할 변수들
                double nx;
                int count = arr.Length;
                for (i = 0; i < count; i++)
                {
                    tmpvt = arr[i];
                    if (i == count - 1) tmpvt1 = arr[0];
                    else tmpvt1 = arr[i + 1];
                    if (((tmpvt.y <= vt.y) && (tmpvt1.y > vt.y))
                        || ((tmpvt.y > vt.y) && (tmpvt1.y <= vt.y))) {
                        // nx is the fraction along the edge where it reaches vt.y; the crossing
                        // counts only if that x is strictly to the right of vt.
                        nx = (vt.y - tmpvt.y) / (tmpvt1.y - tmpvt.y);
                        if (vt.x < tmpvt.x + (nx * (tmpvt1.x - tmpvt.x)))
                            cs++;
                    }
                }
            }
            return cs;
        }
        /** ****************************************
        내용 : VT가 poly안에 있는지 판단
                WN  (Wine-Nine Algorithm) = 굉장히 느리다.
                CN  (Cross-Detection Algorithm) = 비교적 빠르다.
        * ***************************************** */
        internal static int GetCrossingNumber(XVertex3d vt, List<XVertex3d> arr)
        {
            // This is the List form of the crossing count, with the same half-open rule and
            // wrap-around edge.
            int i;
            int cs = 0;
            {
                XVertex3d tmpvt, tmpvt1; /// 가면서 체크할 변수들
                double nx;
                int count = arr.Count;
                for (i = 0; i < count; i++)
                {
                    tmpvt =(XVertex3d) arr[i];
                    if (i == count - 1) tmpvt1 = (XVertex3d)arr[0];
                    else tmpvt1 = (XVertex3d)arr[i + 1];
                    if (((tmpvt.y <= vt.y) && (tmpvt1.y > vt.y))
                        || ((tmpvt.y > vt.y) && (tmpvt1.y <= vt.y)))
                    {
                        nx = (vt.y - tmpvt.y) / (tmpvt1.y - tmpvt.y);
                        if (vt.x < tmpvt.x + (nx * (tmpvt1.x - tmpvt.x)))
                            cs++;
                    }
                }
            }
            return cs;
        }
        /** ****************************************
        내용 : VT0-VT1 라인 세그먼트에서 가장 가까운 점을 구한다.
        * ***************************************** */
        internal static XVertex3d GetClosestPtOnLineSegment(XVertex3d vt, XVertex3d vt0, XVertex3d vt1)
        {
            // This uses the same projection as GetDistPtToLineSegment but returns the point. When
            // clamped it returns the vt0 or vt1 instance itself, not a copy; the hit tests compare
            // references on this. A zero-length segment returns vt0.
            XVertex3d vt10 = vt1 - vt0;
            double c1 = DotProduct(vt - vt0, vt10);
            if (c1 <= 0) return vt0;
            double c2 = DotProduct(vt10, vt10);
            if (c2 <= c1) return vt1;
            double b = c1 / c2;
            return vt0 + b * vt10;
        }
        /** ****************************************
        인자 : Color clr, ref byt r,g,b,a
        내용 : Color에서 r,g,b,a를 얻는다.
        * ***************************************** */
        internal static void GetColorValue(System.Windows.Media.Color clr, ref byte r, ref byte g, ref byte b, ref byte a)
        {
            r = clr.R;
            g = clr.G;
            b = clr.B;
            a = clr.A;
        }
        /** ****************************************
        인자 : string strColor ("r,g,b,a"), Color defaultColor, Is Use Alpha
        내용 : strColor -> Color
        * ***************************************** */
        internal static Color ConvStringColorToColor(string strColor, Color defaultColor, bool isUseAlpha = true)
        {
            // The expected text is "r,g,b,a" with exactly four tokens, and alpha comes last. Any
            // other token count, or a token that is not a number within 0..255, returns
            // defaultColor. Example: "255,0,0,128" gives red with A=128.
            if (string.IsNullOrEmpty(strColor))
                return defaultColor;

            string[] strToken;
            byte r, g, b;
            strToken = strColor.Split(',');
            if (strToken.Length != 4)
                return defaultColor;
            try
            {
                r = Convert.ToByte(strToken[0]);
                g = Convert.ToByte(strToken[1]);
                b = Convert.ToByte(strToken[2]);
                Color clr = new Color();


                // Color.FromArgb takes alpha first, so token 3 is passed ahead of r, g and b.
                clr = Color.FromArgb(Convert.ToByte(strToken[3]), r, g, b);




                // With isUseAlpha false, the parsed alpha is discarded and the color is made fully
                // opaque, so "255,0,0,128" comes back with A=255.
                if (isUseAlpha == false)
                    clr.A = 255;
                return clr;
            }
            catch (Exception)
            {
                return defaultColor;
            }
        }
        /** ****************************************
        인자 : color의 문자열
        내용 : strColor -> Alpha
        * ***************************************** */
        internal static double GetAlphaInStringColor(string strColor)
        {
            // ScA is alpha on a 0..1 scale; for example "0,0,0,128" gives about 0.502. Unparsable
            // text falls back to opaque white, which gives 1.0.
            Color clr = ConvStringColorToColor(strColor, Colors.White, true);
            return clr.ScA;
        }
        /** ****************************************
        인자 : string strPos(x,y,z) 형태
        내용 : strPos를 Double형 x,y,z로 변환
        * ***************************************** */
        internal static bool GetPosFromString(String strPos, ref double x, ref double y, ref double z)
        {
            // All outputs are zeroed first, so a false return from an empty string or a wrong
            // token count leaves 0,0,0. If a later token fails to parse, earlier outputs keep the
            // values already parsed.
            x = y = z = 0;
            if (string.IsNullOrEmpty(strPos))
                return false;

            String[] strToken;
            strToken = strPos.Split(',');
            if (strToken.Length != 3)
                return false;

            try
            {
                // The invariant culture means '.' is the decimal separator, which matches the text
                // written by XVertex3dToString; a comma separator would also clash with the ','
                // split.
                x = Convert.ToDouble(strToken[0], CultureInfo.InvariantCulture);
                y = Convert.ToDouble(strToken[1], CultureInfo.InvariantCulture);
                z = Convert.ToDouble(strToken[2], CultureInfo.InvariantCulture);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /** ****************************************
        인자 : string strPos(x,y,z,z) 형태
        내용 : strPos를 Double형 x,y,z,z로 변환
        * ***************************************** */
        internal static bool GetPosFromString(String strPos, ref double x, ref double y, ref double z, ref double z2)
        {
            // This has the same rules as the three-value form but requires exactly four tokens; z2
            // receives the fourth value.
            x = y = z = z2 = 0;
            if (string.IsNullOrEmpty(strPos))
                return false;

            String[] strToken;
            strToken = strPos.Split(',');
            if (strToken.Length != 4)
                return false;

            try
            {
                x = Convert.ToDouble(strToken[0], CultureInfo.InvariantCulture);
                y = Convert.ToDouble(strToken[1], CultureInfo.InvariantCulture);
                z = Convert.ToDouble(strToken[2], CultureInfo.InvariantCulture);
                z2 = Convert.ToDouble(strToken[3], CultureInfo.InvariantCulture);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /** ****************************************
        인자 : XVertex3d
        내용 : XVertex3d를 문자열로 변환
        * ***************************************** */
        internal static String XVertex3dToString(XVertex3d vt)
        {
            // All three coordinates are written. Example: (1.5, -2, 0) becomes
            // "1.500000000000,-2.000000000000,0.000000000000", which the three-value
            // GetPosFromString reads back.
            double x = vt.x;
            double y = vt.y;
            double z = vt.z;
            // Twelve fixed decimals keep enough precision for coordinates. The text uses the
            // invariant culture's decimal separator, so it splits back cleanly at ',' in
            // GetPosFromString.
            return x.ToString("F12", CultureInfo.InvariantCulture) + ","
                    + y.ToString("F12", CultureInfo.InvariantCulture) + ","
                    + z.ToString("F12", CultureInfo.InvariantCulture);
        }
        /** ****************************************
        내용 : 파일 복사
        인자 : String strSrcFilePath : 소스 파일 패스
                String strDesFilePath : 목적지 파일 패스
                String strError : 에러 메시지
        return : 성공 여부
        함수명 : FileCopy
        * ***************************************** */
        internal static bool FileCopy(string strSrcFilePath, string strDesFilePath, ref string strError)
        {
            // Only empty strings are caught here; in that case a fixed message is set and no file
            // work happens.
            if (strSrcFilePath == string.Empty || strDesFilePath == string.Empty)
            {
                strError = "서버 경로 생성 에러";
                return false;
            }

            // The destination file path is wrapped in a DirectoryInfo only to reach its Parent.
            // The parent folder is created when missing so that File.Copy has a target folder.
            var fileInfo = new DirectoryInfo(strDesFilePath);
            if (!fileInfo.Parent.Exists)
            {
                try
                {
                    fileInfo.Parent.Create();
                }
                catch (Exception ex)
                {
                    strError = ex.Message;
                    return false;
                }
            }

            try
            {
                // The overwrite flag set to true means an existing destination file is replaced.
                // Any failure is reported through strError with the exception message, and
                // strError is left untouched on success.
                File.Copy(strSrcFilePath, strDesFilePath, true);
            }
            catch (Exception ex)
            {
                strError = ex.Message;
                return false;
            }
            return true;
        }

        /** ****************************************
        내용 : 임시 폴더 삭제 (하위 폴더 파일의 읽기 전용 속성 해제 후 삭제)
        인자 : String strPath : 삭제할 폴더 패스
        return : 없음
        함수명 : RemoveTemporaryFolder
        * ***************************************** */
        public static void RemoveTemporaryFolder(String strPath)
        {
            // Files in the immediate subfolders have their ReadOnly flag cleared before the
            // recursive delete. Files directly in strPath and in deeper levels are not touched.
            // Setting Normal also drops every other attribute on those files. Any exception is
            // written to the console and swallowed, so the caller gets no signal of failure.
            try
            {
                var tempDir = new DirectoryInfo(strPath);

                if (tempDir.Exists)
                {
                    foreach (DirectoryInfo subDir in tempDir.GetDirectories())
                    {
                        foreach (FileInfo file in subDir.GetFiles())
                        {
                            if (((int)file.Attributes & (int)FileAttributes.ReadOnly) > 0)
                            {
                                file.Attributes = FileAttributes.Normal;
                            }
                        }
                    }
                    tempDir.Delete(true);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }


        /// <summary>
        /// To determine if the specified nanObj is MeasureText
        /// </summary>
        /// <param name="obj">NanObj</param>
        /// <returns>if it's MeasureText return true</returns>
        public static bool IsMeasureText(NanObj obj)
        {
            // The cast to NanFigureText only runs after the Type check confirms FigureText; a null
            // object returns false.
            if (obj == null)
                return false;

            if (obj.Type == eAnnType.FigureText &&
                ((NanFigureText)obj).IsMeasureText)
                return true;
            return false;
        }
        /// <summary>
        /// To determine if the specified nanObj is ExplainLineText
        /// </summary>
        /// <param name="obj">NanObj</param>
        /// <returns>if it's ExplainLineText return true</returns>
        public static bool IsExplainLineText(NanObj obj)
        {
            // The result is true only for a FigureText whose parent object is of type
            // ExplainLineTextBox; a null object or any other parent gives false.
            if (obj == null)
                return false;

            // if it's child of ExplainLineTextBox is ok.
            if (obj.Type == eAnnType.FigureText &&
                ((NanFigureText)obj).ParentObj != null)
            {
                if (((NanFigureText)obj).ParentObj.Type == eAnnType.ExplainLineTextBox)
                    return true;
                return false;
            }
            return false;
        }



        /// <summary>
        /// This counts occurrences of Environment.NewLine by searching from just past each match.
        /// Example: "a\r\nb\r\n" gives 2. An empty string skips the loop and returns 0.
        /// </summary>
        internal static int GetNewLineCountInText(string strText)
        {
            int nRet = 0;
            int nCnt = 0;
            while (nRet < strText.Length)
            {
                nRet = strText.IndexOf(Environment.NewLine, nRet);
                if (nRet >= 0)
                {
                    nCnt++;
                    nRet += 2;  // (Length of "\r\n") = 2
                }
                else
                    break;
            }

            return nCnt;
        }

        internal static double GetValidLineHeight(double lineHeight)
        {
            // The line height is clamped to [FIG_TEXT_LINEHEIGHT_MIN, FIG_TEXT_LINEHEIGHT_MAX]. A
            // NaN fails both comparisons and is returned unchanged.
            if (lineHeight < Nan.FIG_TEXT_LINEHEIGHT_MIN)
                lineHeight = Nan.FIG_TEXT_LINEHEIGHT_MIN;
            else if (lineHeight > Nan.FIG_TEXT_LINEHEIGHT_MAX)
                lineHeight = Nan.FIG_TEXT_LINEHEIGHT_MAX;
            return lineHeight;
        }
        internal static double GetValidFontSize(double fontSize)
        {
            // The font size is clamped to [FIG_TEXT_FONTSIZE_MIN, FIG_TEXT_FONTSIZE_MAX], with the
            // same NaN pass-through as GetValidLineHeight.
            if (fontSize < Nan.FIG_TEXT_FONTSIZE_MIN)
                fontSize = Nan.FIG_TEXT_FONTSIZE_MIN;
            else if (fontSize > Nan.FIG_TEXT_FONTSIZE_MAX)
                fontSize = Nan.FIG_TEXT_FONTSIZE_MAX;
            return fontSize;
        }
        internal static bool IsSameMediaColor(Color a, Color b)
        {
            // if same r,g,b then return true.ignore opacity or alpha
            if (a.R == b.R && a.G == b.G && a.B == b.B)
                return true;
            return false;
        }



        /// <summary>
        /// The end point is moved so that the segment from vtStart has slope ratioY (dy/dx),
        /// changing only one coordinate. When |vtLength.x| &lt; |vtLength.y|, y is kept and x
        /// becomes start.x + (end.y-start.y)/ratioY; otherwise x is kept and y becomes start.y +
        /// (end.x-start.x)*ratioY. Example: start (0,0), end (4,10), ratio 2 and length (4,10) give
        /// (5,10). A ratioY of 0 makes invratioY infinite, which affects only the first branch.
        /// </summary>
        internal static XVertex3d ChangeEndPosByRatio(XVertex3d vtStart, XVertex3d vtEnd, double ratioY, XVertex3d vtLength)
        {
            XVertex3d end = new XVertex3d(vtEnd);
            double invratioY = 1 / ratioY;

            if (Math.Abs(vtLength.x) < Math.Abs(vtLength.y))
            {
                end.x = vtStart.x - (vtStart.y * invratioY) + (vtEnd.y * invratioY);
            }
            else
            {
                end.y = vtStart.y - (vtStart.x * ratioY) + (vtEnd.x * ratioY);
            }

            return end;
        }


        /// <summary>
        /// This returns the clockwise bearing from north (+y) to the start-to-end direction, in
        /// degrees within [0,360). northAngle is always π/2, so readAngle is π/2 minus the
        /// direction's angle. Example: due east gives 90, due west gives 270 and due north gives 0.
        /// Coincident points give atan2(0,0)=0 and thus 90.
        /// </summary>
        internal static double GetAngleBaseNorth(XVertex3d vtStart, XVertex3d vtEnd)
        {
            XVertex3d vtNorthPos = new XVertex3d(vtStart.x, vtStart.y + 1, vtStart.z);
            XVertex3d vtStartPos = new XVertex3d(vtStart);
            XVertex3d vtEndPos = new XVertex3d(vtEnd);

            double north_y = vtNorthPos.y;
            double north_x = vtNorthPos.x;

            double start_x = vtStartPos.x;
            double start_y = vtStartPos.y;

            double end_x = vtEndPos.x;
            double end_y = vtEndPos.y;

            double northAngle = Math.Atan2(north_y - start_y, north_x - start_x);
            double measureAngle = Math.Atan2(end_y - start_y, end_x - start_x);

            double readAngle = northAngle - measureAngle;
            if (readAngle < 0)
                readAngle += Math.PI * 2;
            if (readAngle > Math.PI * 2)
                readAngle -= Math.PI * 2;
            readAngle = (readAngle * 180) / Math.PI;

            return readAngle;
        }

        /// <summary>
        /// Scaling is applied along the shape's own axes. The point is first rotated by -angle
        /// about (cx,cy) into the unrotated frame, then scaled about vBasePoint, then rotated back.
        /// vBasePoint is therefore used in the unrotated frame. Example: angle 0, base (0,0), vt
        /// (2,3) and scale (2,0.5) give (4,1.5). z is left unscaled, but RotatePoint sets it to 0
        /// whenever a rotation is applied.
        /// </summary>
        internal static XVertex3d CalcScalingVertex(XVertex3d vt, XVertex3d vBasePoint, double scaleX, double scaleY, double cx, double cy, double angle)
        {
            angle = angle % 360;
            //rotation  0 degree

            XVertex3d pos = null;
            if (angle != 0 && angle != 360)
                pos = RotatePoint(vt, cx, cy, -angle);
            else
                pos = new XVertex3d(vt);

            XVertex3d vt1 = pos - vBasePoint;
            vt1.x = vt1.x * scaleX; vt1.y = vt1.y * scaleY; vt1.z = vt1.z * 1.0;
            pos = vt1 + vBasePoint;

            XVertex3d pos1 = null;
            if (angle != 0 && angle != 360)
                pos1 = RotatePoint(pos, cx, cy, angle);
            else
                pos1 = new XVertex3d(pos);
            return pos1;
        }

        /// <summary>
        /// Tolerances and limits shared by callers. The FIG_TEXT min/max pairs are the clamp bounds
        /// used by GetValidFontSize and GetValidLineHeight.
        /// </summary>
        internal const int XVCOBJ_HITTEST_WIDTH = 4;
        internal const int XVCOBJ_HITTEST_ROTATE = 35;
        internal const double BSPLINE_TENSION = .5;
        internal const double FIG_RICHTEXTBOX_SCALE1 = .7;
        internal const double FIG_RICHTEXTBOX_SCALE2 = .6;
        internal const double FIG_TEXT_FONTSIZE_MIN = 0.0034d;
        internal const double FIG_TEXT_FONTSIZE_MAX = 35791d;
        internal const double FIG_TEXT_LINEHEIGHT_MIN = 0.0034d;
        internal const double FIG_TEXT_LINEHEIGHT_MAX = 160000d;
        #endregion
    }
}
