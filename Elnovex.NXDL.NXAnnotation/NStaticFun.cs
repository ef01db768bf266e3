using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media;
using Elnovex.NXDL.NCC;
using Elnovex.NXDL.NXAnnotation.NAnnotation;

namespace Elnovex.NXDL.NXAnnotation
{
    /// <summary>
    /// Helpers the editor shares: colour conversion, dash patterns, world sizes, rotation angles
    /// and the scale corners (corner k of NanObj.Bound: 0 left top, 1 right top, 2 right bottom,
    /// 3 left bottom).
    /// </summary>
    internal static class NStaticFun
    {
        private static readonly eHitFlag[] s_cornerFlags = { eHitFlag.LeftTop, eHitFlag.RightTop, eHitFlag.RightBottom, eHitFlag.LeftBottom };

        internal static System.Drawing.Color ConvertToDrawingColor(Color clr)
        {
            return System.Drawing.Color.FromArgb(clr.A, clr.R, clr.G, clr.B);
        }

        internal static Color ConvertToMediaColor(System.Drawing.Color clr)
        {
            return Color.FromArgb(clr.A, clr.R, clr.G, clr.B);
        }

        internal static bool IsSameExceptAlpha(System.Drawing.Color a, System.Drawing.Color b)
        {
            return a.R == b.R && a.G == b.G && a.B == b.B;
        }

        /// <summary>
        /// A size given in millimetres as world units, unit being the world units of 1 mm.
        /// </summary>
        internal static double GetWorldSize(double size, double unit, XSpatialReference sr)
        {
            return size * unit;
        }

        /// <summary>
        /// The dash pattern of a preset line style, in line thicknesses (WPF's DashStyles);
        /// solid lines get an empty pattern.
        /// </summary>
        internal static DoubleCollection GetDashesOfLineStyle(eLineStyle style)
        {
            return new DoubleCollection(GetDashesOfLineStyle2(style));
        }

        internal static double[] GetDashesOfLineStyle2(eLineStyle style)
        {
            DashStyle dash;
            switch (style)
            {
                case eLineStyle.Dash:
                case eLineStyle.UserDash:
                    dash = DashStyles.Dash;
                    break;
                case eLineStyle.Dot:
                    dash = DashStyles.Dot;
                    break;
                case eLineStyle.DashDot:
                    dash = DashStyles.DashDot;
                    break;
                case eLineStyle.DashDotDot:
                    dash = DashStyles.DashDotDot;
                    break;
                default:
                    dash = DashStyles.Solid;
                    break;
            }
            return dash.Dashes.ToArray();
        }

        /// <summary>
        /// The value's [Description], or its name when it has none.
        /// </summary>
        internal static string GetEnumDescription(Enum value)
        {
            string name = value.ToString();
            var field = value.GetType().GetField(name);
            var attr = field == null ? null : (DescriptionAttribute)Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute));
            return attr == null ? name : attr.Description;
        }

        /// <summary>
        /// The angle in degrees, counter-clockwise, that turns start into end about center.
        /// </summary>
        internal static double CalculateRotateAngle(XVertex3d start, XVertex3d end, XVertex3d center)
        {
            double x1 = start.x - center.x, y1 = start.y - center.y;
            double x2 = end.x - center.x, y2 = end.y - center.y;
            return Math.Atan2(x1 * y2 - y1 * x2, x1 * x2 + y1 * y2) * 180.0 / Math.PI;
        }

        /// <summary>
        /// The corner a scale flag drags, or -1 for any other flag.
        /// </summary>
        internal static int ConvHitFlagToIndex(eHitFlag flag)
        {
            return Array.IndexOf(s_cornerFlags, flag);
        }

        internal static eHitFlag ConvIndexToHitFlag(int index)
        {
            return index >= 0 && index < s_cornerFlags.Length ? s_cornerFlags[index] : eHitFlag.IsUnknown;
        }

        /// <summary>
        /// The corner of obj that lies, from obj's centre, most in the direction that corner
        /// index of hitObj lies from hitObj's centre; -1 when either has no four corners.
        /// </summary>
        internal static int GetObjScaleControlIndex(int index, NanObj hitObj, NanObj obj)
        {
            XVertex3d[] src = hitObj.Bound, dst = obj.Bound;
            if (index < 0 || src == null || dst == null || src.Length < 4 || dst.Length < 4 || src.Contains(null) || dst.Contains(null))
                return -1;
            double dx = src[index].x - src.Average(t => t.x);
            double dy = src[index].y - src.Average(t => t.y);
            double cx = dst.Average(t => t.x), cy = dst.Average(t => t.y);
            int best = -1;
            double bestDot = double.MinValue;
            for (int k = 0; k < 4; k++)
            {
                double dot = (dst[k].x - cx) * dx + (dst[k].y - cy) * dy;
                if (dot > bestDot)
                {
                    bestDot = dot;
                    best = k;
                }
            }
            return best;
        }
    }
}
