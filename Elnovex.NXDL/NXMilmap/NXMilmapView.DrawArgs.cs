using System;
using System.Runtime.InteropServices;

namespace Elnovex.NXDL.NXMilmap
{
    public partial class NXMilmapView
    {
        /// <summary>
        /// The view's draw args (its scale index, centre, drawing ratio and colour settings); null
        /// with no native view.
        /// </summary>
        public unsafe NXMilmapDrawArgs GetDrawArgs()
        {
            if (m_pMilmapView == null) return null;
            NXMilmapDrawArgs args = new NXMilmapDrawArgs();
            args.SetPtr(new IntPtr(Xfn.XMilmapView_GetDrawArgs_NEX(m_pMilmapView)));
            GC.KeepAlive(this);
            return args;
        }

        /// <summary>
        /// Shows the map at the scale index with the geographic point (x longitude, y latitude) at
        /// the window's centre. False with no native view or for a scale the view does not have.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool SetGeoToCenter(int scaleIndex, XVertex2d cenPt)
        {
            if (m_pMilmapView == null || cenPt == null) return false;
            bool bRes = Xfn.XMilmapView_SetGeoToCenter_NEX(m_pMilmapView, scaleIndex, cenPt.x, cenPt.y);
            GC.KeepAlive(this);
            return bRes;
        }
    }
}
