/*
 * Holds a metafile's frame and bounds rectangles and resolution, plus two lookup tables: native
 * handles keyed by a 32-bit id, each paired with a 64-bit value and an object, and comment handles
 * keyed by byte.
 */
using System.Collections.Generic;
using System.Drawing;

namespace Elnovex.NXDL.NXAnnotation.EMF
{
    internal class MetaData
    {
        public Rectangle Frame = new Rectangle(0, 0, 0, 0);
        public Rectangle Bounds = new Rectangle(0, 0, 0, 0);
        public PointF Resolution = new PointF(0.0f, 0.0f);

        public Dictionary<System.UInt32, System.Tuple<System.UInt64, object>> NativeHandles = new Dictionary<System.UInt32, System.Tuple<System.UInt64, object>>();
        public Dictionary<System.Byte, System.Tuple<string /* type */, string /* desc */>> CommentHandles = new Dictionary<System.Byte, System.Tuple<string /* type */, string /* desc */>>();

        public MetaData()
        {
        }
    }
}
