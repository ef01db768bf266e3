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
        /// Corner 0 of a shape's bound: the value NanObj.GetMoveScaleFactor scales from, the tag
        /// NSelectedObj gives its scale thumb, the object manager's and the cursor's names, then
        /// the names the shapes set when that corner (or the edge they map onto it) is hit.
        /// </summary>
        [Fact]
        public void ACornerHitIsReadAsTheSelectionsScaleCorner()
        {
            Assert.Equal(4, (int)eHitFlag.LeftTop);
            eHitFlag[] setByShapes =
            {
                eHitFlag.LEFTTOP, eHitFlag.eFlagCtrlPoint1, eHitFlag.HIT_SCALE_4, eHitFlag.EDGE0_SKEW, eHitFlag.LINE_LEFT,
                eHitFlag.LEFT_TOP, eHitFlag.TopLeft, eHitFlag.FlagScale_TL, eHitFlag.VERTEX_FIRST, eHitFlag.HIT_WLINETOP,
                eHitFlag.HIT_SE, eHitFlag.NANHT_TOP
            };
            foreach (eHitFlag name in setByShapes)
                Assert.Equal(eHitFlag.LeftTop, name);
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
