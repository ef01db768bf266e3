using System.Linq;
using Elnovex.NXDL;
using Xunit;

namespace Elnovex.Tests
{
    /// <summary>
    /// Part 001 (WPF, not run here): the hit flags its shapes set are read by the selection, the
    /// object manager and the editor under their own names.
    /// </summary>
    public class AnnotationTests
    {
        /// <summary>
        /// Corner k of a shape's bound: the value NanObj.GetMoveScaleFactor scales from, the tag
        /// NSelectedObj gives its scale thumb, the object manager's and the cursor's names, then
        /// the names the shapes set when that corner (or the edge they map onto it) is hit.
        /// </summary>
        [Theory]
        [InlineData(4, eHitFlag.LeftTop, eHitFlag.LEFTTOP, eHitFlag.eFlagCtrlPoint1, eHitFlag.HIT_SCALE_4, eHitFlag.EDGE0_SKEW,
            eHitFlag.LINE_LEFT, eHitFlag.LEFT_TOP, eHitFlag.TopLeft, eHitFlag.FlagScale_TL, eHitFlag.VERTEX_FIRST, eHitFlag.HIT_WLINETOP,
            eHitFlag.HIT_SE, eHitFlag.NANHT_TOP)]
        [InlineData(6, eHitFlag.RightTop, eHitFlag.RIGHTTOP, eHitFlag.eFlagCtrlPoint2, eHitFlag.HIT_SCALE_6, eHitFlag.EDGE2_SKEW,
            eHitFlag.LINE_DOWN, eHitFlag.RIGHT_TOP, eHitFlag.TopRight, eHitFlag.FlagScale_TR, eHitFlag.VERTEX_THIRD, eHitFlag.HIT_WLINERIGHT,
            eHitFlag.HIT_NE, eHitFlag.NANHT_BOTTOM)]
        [InlineData(7, eHitFlag.RightBottom, eHitFlag.RIGHTBOTTOM, eHitFlag.eFlagCtrlPoint3, eHitFlag.HIT_SCALE_7, eHitFlag.EDGE1_SKEW,
            eHitFlag.LINE_RIGHT, eHitFlag.RIGHT_BOTTOM, eHitFlag.BottomRight, eHitFlag.FlagScale_BR, eHitFlag.VERTEX_FOURTH, eHitFlag.HIT_WLINEBOTTOM,
            eHitFlag.HIT_SW, eHitFlag.NANHT_LEFT)]
        [InlineData(5, eHitFlag.LeftBottom, eHitFlag.LEFTBOTTOM, eHitFlag.eFlagCtrlPoint4, eHitFlag.HIT_SCALE_5, eHitFlag.EDGE3_SKEW,
            eHitFlag.LINE_UP, eHitFlag.LEFT_BOTTOM, eHitFlag.BottomLeft, eHitFlag.FlagScale_BL, eHitFlag.VERTEX_SECOND, eHitFlag.HIT_WLINELEFT,
            eHitFlag.HIT_NW, eHitFlag.NANHT_RIGHT)]
        public void ACornerHitIsReadAsTheSelectionsScaleCorner(int scaleFlag, eHitFlag thumbTag, params eHitFlag[] setByShapes)
        {
            Assert.Equal(scaleFlag, (int)thumbTag);
            foreach (eHitFlag name in setByShapes)
            {
                using (XHitFlag hit = new XHitFlag())
                {
                    hit.Flag = name;
                    Assert.Equal(thumbTag, hit.Flag);
                }
            }
        }

        /// <summary>
        /// The other hits: none, a vertex (Nan.IsPtOnPoly's 1), a line (its 2), the inside of a
        /// shape (the text box body that a double click edits) and the rotate handle.
        /// </summary>
        [Theory]
        [InlineData(eHitFlag.None, eHitFlag.e0_None, eHitFlag.NOHIT, eHitFlag.IsUnknown, eHitFlag.HIT_NONE, eHitFlag.NANHT_NONE,
            eHitFlag.NotHitted, eHitFlag.H_NONE, eHitFlag.NoHit, eHitFlag.NO_HIT, eHitFlag.eHF_None, eHitFlag.eHitFlag_None, eHitFlag.eHitNull)]
        [InlineData(eHitFlag.IsVertex, eHitFlag.e1_Vertex, eHitFlag.VERTEX, eHitFlag.HIT_VERTEX, eHitFlag.NANHT_VERTEX,
            eHitFlag.eHitFlag_Vertex, eHitFlag.OnVertexPoint, eHitFlag.VERTEX_HIT, eHitFlag.H_INBOUNDARY, eHitFlag.Interior, eHitFlag.eHitBody)]
        [InlineData(eHitFlag.LINE, eHitFlag.e2_Line, eHitFlag.POLYLINE, eHitFlag.HIT_LINE, eHitFlag.HIT_SIDE, eHitFlag.OnEdge,
            eHitFlag.H_ONBOUNDARY, eHitFlag.BORDER, eHitFlag.BORDER_HIT, eHitFlag.Boundary, eHitFlag.eHitSegment, eHitFlag.LineSegment)]
        [InlineData(eHitFlag.INSIDE, eHitFlag.FLAG_RECT_IN, eHitFlag.eFlagMove, eHitFlag.HIT_INSIDE, eHitFlag.HIT_CENTER,
            eHitFlag.HIT_MOVE, eHitFlag.InsideOfObject, eHitFlag.eHitFlag_Region, eHitFlag.AREA, eHitFlag.POLY, eHitFlag.Self)]
        [InlineData(eHitFlag.IsRotate, eHitFlag.ROTATE, eHitFlag.FLAG_ROT_CENT, eHitFlag.eFlagRotation, eHitFlag.HIT_ROTATE,
            eHitFlag.NANHT_ROTATE, eHitFlag.eHitFlag_Rotator, eHitFlag.OnRotatePoint, eHitFlag.eHitRotate, eHitFlag.OBJROTATE_CTRL, eHitFlag.Rotate)]
        public void OtherHitsAreReadUnderTheReadersNames(eHitFlag readAs, params eHitFlag[] setByShapes)
        {
            foreach (eHitFlag name in setByShapes)
                Assert.Equal(readAs, name);
        }

        [Fact]
        public void DifferentHitsStayApart()
        {
            eHitFlag[] hits =
            {
                eHitFlag.None, eHitFlag.IsVertex, eHitFlag.LINE, eHitFlag.INSIDE, eHitFlag.LeftTop,
                eHitFlag.RightTop, eHitFlag.RightBottom, eHitFlag.LeftBottom, eHitFlag.IsRotate
            };
            Assert.Equal(hits.Length, hits.Distinct().Count());
            Assert.Equal(hits.Length, System.Enum.GetValues(typeof(eHitFlag)).Cast<eHitFlag>().Distinct().Count());
        }
    }
}
