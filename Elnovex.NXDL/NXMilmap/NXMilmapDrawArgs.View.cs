using System;

namespace Elnovex.NXDL.NXMilmap
{
    public partial class NXMilmapDrawArgs
    {
        /// <summary>
        /// The draw args of the view area that is rendering with this ID; unbound when no view
        /// area of that ID renders.
        /// </summary>
        public unsafe NXMilmapDrawArgs(int nViewAreaID)
        {
            SetPtr(new IntPtr(Xfn.XMilmapDrawArgs_Of(nViewAreaID)));
        }

        /// <summary>
        /// The scale index the view shows; -1 while unbound.
        /// </summary>
        public unsafe int ScaleIndex
        {
            get
            {
                Elnovex.XDL.MILMAP.XMilmapDrawArgs* pNtv = (Elnovex.XDL.MILMAP.XMilmapDrawArgs*)m_pNative.ToPointer();
                int index = (pNtv == null) ? -1 : pNtv->View->ScaleIndex;
                GC.KeepAlive(this);
                return index;
            }
        }

        /// <summary>
        /// The geographic point at the view's centre (x longitude, y latitude); (0, 0) while
        /// unbound.
        /// </summary>
        public unsafe XVertex2d CenterPos
        {
            get
            {
                Elnovex.XDL.MILMAP.XMilmapDrawArgs* pNtv = (Elnovex.XDL.MILMAP.XMilmapDrawArgs*)m_pNative.ToPointer();
                XVertex2d cen = (pNtv == null) ? new XVertex2d(0.0, 0.0) : new XVertex2d(pNtv->View->CenterX, pNtv->View->CenterY);
                GC.KeepAlive(this);
                return cen;
            }
        }
    }
}
