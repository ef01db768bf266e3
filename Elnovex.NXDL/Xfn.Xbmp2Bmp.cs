using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace Elnovex.NXDL
{
    public static partial class Xfn
    {
        /// <summary>
        /// Native bitmaps as System.Drawing bitmaps.
        /// </summary>
        public static class Xbmp2Bmp
        {
            /// <summary>
            /// A copy of the native bitmap that its owner may free; null for none or an empty one.
            /// </summary>
            internal static unsafe Bitmap cs_Xbmp2Bmp(XDL.XBitmap* p)
            {
                if (p == null || p->Bits == null || p->Width <= 0 || p->Height <= 0)
                    return null;
                using (Bitmap native = new Bitmap(p->Width, p->Height, 4 * p->Width, PixelFormat.Format32bppArgb, (IntPtr)p->Bits))
                {
                    return new Bitmap(native);
                }
            }
        }
    }
}
