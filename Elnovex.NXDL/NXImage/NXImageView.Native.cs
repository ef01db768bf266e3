using System;
using System.Collections;
using System.Runtime.InteropServices;
using Elnovex.NXDL.NRS;

namespace Elnovex.NXDL.NXImage
{
    public partial class NXImageView
    {
        /// <summary>
        /// The first view makes the shared engine; the engine then gives each view its native
        /// view on the view's window. A designer gets neither.
        /// </summary>
        public unsafe NXImageView()
        {
            bool bConstructed = false;
            try
            {
                m_pImageView = null;
                Layers = new ArrayList();
                OnLayerMoveEvent = new EventHandler(this.OnLayerMove);
                OnLayerResizeEvent = new EventHandler(this.OnLayerResize);
                OnRenderInner = new NXImageView_Event_Render(this.OnRenderEvent);
                OnRenderEndInner = new NXImageView_Event_Render(this.raise_OnRenderEnd);

                InitializeComponent();

                if (!DesignContext.DesignMode)
                {
                    if (m_ImageEngine == null)
                    {
                        m_ImageEngine = new NXImageEngine();
                        Xfn.AddToGCArray(m_ImageEngine);
                    }

                    NXImageView temp = this;
                    m_ImageEngine.AddImageView(ref temp);
                }
                bConstructed = true;
            }
            finally
            {
                if (!bConstructed)
                {
                    base.Dispose(true);
                }
            }
        }

        /// <summary>
        /// Every channel of every composite the manager shows gets the cut, stretch and coverage.
        /// False for no manager or one that shows no composite.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        protected unsafe bool SetCompManagerEnhanceCutStretch(XDMCompManager compM, eCompStretchCoverage coverage, eCompCutType cutType, eCompStretchType stretchType)
        {
            if (compM == null || compM.m_pManager == null)
                return false;

            bool ret = Module1.SetCompManagerCutStretch(compM.m_pManager, (int)coverage, (int)cutType, (int)stretchType);
            GC.KeepAlive(compM);
            return ret;
        }
    }
}
