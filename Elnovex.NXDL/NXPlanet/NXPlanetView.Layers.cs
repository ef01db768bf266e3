using System;
using System.Linq;
using System.Windows.Forms;
using Elnovex.NXDL.NGR;
using XRenderLayer = Elnovex.XDL.GR.XRenderLayer;
using XViewArea = Elnovex.XDL.GR.XViewArea;
using static Module1;

namespace Elnovex.NXDL.NXPlanet
{
    public partial class NXPlanetView
    {
        /// <summary>
        /// The library's native start-up already ran once when the library loaded
        /// (Module1.StartModule), so a view has nothing more to start.
        /// </summary>
        private void XDLInit()
        {
        }

        /// <summary>
        /// A view made without the capture-buffer constructor is loaded when its window is made:
        /// it is counted, the shared engine is made with the first view, the engine gives it a view
        /// area drawing on its window, and its layer children are added, the largest Top first.
        /// </summary>
        private unsafe void OnLoad(object sender, EventArgs e)
        {
            if (Xfn.DesignMode || m_bLoaded)
                return;

            ++m_nInstanceCount;
            if (m_PlanetEngine == null)
            {
                m_PlanetEngine = new NXPlanetEngine();
                Xfn.AddToGCArray(m_PlanetEngine, IntPtr.Zero, true);
            }
            NXPlanetView view = this;
            if (!m_PlanetEngine.AttachViewArea(ref view, m_bWindowMode))
            {
                --m_nInstanceCount;
                return;
            }
            if (!m_bLayerAdded)
            {
                foreach (Control c in Controls.Cast<Control>().OrderByDescending(c => c.Top).Where(IsPlanetLayer).ToArray())
                {
                    NXRenderLayer layer = (NXRenderLayer)c;
                    AddRenderLayer(ref layer);
                }
                m_bLayerAdded = true;
            }
            IndexMapMode(m_pViewArea, m_bIndexmapMode);
            ViewAreaFreezMode(m_pViewArea, m_bFreezViewArea);
            m_bLoaded = true;
            CalcSize();
        }

        /// <summary>
        /// The view renders the layer until it is removed; false without a view area, for a layer
        /// with no native layer, or one added already.
        /// </summary>
        public unsafe bool AddRenderLayer(ref NXRenderLayer layer)
        {
            if (Xfn.DesignMode)
                return true;
            if (layer == null || m_pViewArea == null || m_Layers.Contains(layer) || !layer.Initialize())
                return false;
            if (!XPlanetViewArea__AddRenderLayer(m_pViewArea, (XRenderLayer*)layer.GetLayerPtr().ToPointer()))
                return false;
            m_Layers.Add(layer);
            XPlanetViewArea__Refresh((XViewArea*)m_pViewArea);
            return true;
        }

        /// <summary>
        /// False for a layer the view does not hold; the view stops rendering it.
        /// </summary>
        public unsafe bool RemoveRenderLayer(ref NXRenderLayer layer)
        {
            if (Xfn.DesignMode)
                return true;
            if (layer == null || !m_Layers.Contains(layer))
                return false;
            m_Layers.Remove(layer);
            return m_pViewArea != null && XPlanetViewArea__RemoveRenderLayer(m_pViewArea, (XRenderLayer*)layer.GetLayerPtr().ToPointer());
        }

        /// <summary>
        /// A capture block by block needs the native renderer's off-screen frames, which this build
        /// does not have: it writes nothing and says so.
        /// </summary>
        public bool CaptureScreenByBlock(string outputPath, int nX1, int nX2, int nY1, int nY2, int nOutNX, int nOutNY, XFrameCaptureBuffer.eCaptureMode mode, NXPlanetView blockView, out string strErr, XThread thd, int nDelay)
        {
            strErr = "Block capture needs the native renderer, which this build does not have.";
            return false;
        }
    }
}
