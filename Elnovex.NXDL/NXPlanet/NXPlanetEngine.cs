using System;
using System.Collections;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Elnovex.XDL.PLANET;

namespace Elnovex.NXDL.NXPlanet
{
    /// <summary>
    /// The engine the planet views share (NXPlanetView.m_PlanetEngine), with the message filter
    /// that hands it wheel and key messages. It gives each view its native view area.
    /// </summary>
    public class NXPlanetEngine : IDisposable
    {
        private unsafe XPlanetEngine* m_pEngine;

        private NXPlanetMessageFilter m_MessageFilter;

        private readonly ArrayList m_Views = new ArrayList();

        private readonly bool DesignMode;

        public unsafe NXPlanetEngine()
        {
            DesignMode = Xfn.DesignMode;
            if (!DesignMode)
            {
                m_pEngine = Module1.CreatePlanetEngine();
                m_MessageFilter = new NXPlanetMessageFilter();
            }
        }

        /// <summary>
        /// A native view area for the view, in the view's earth mode, drawing on its window
        /// (bWindowMode) or for its frame capture; false for a view that has one already.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool AttachViewArea(ref NXPlanetView view, bool bWindowMode)
        {
            if (DesignMode)
                return true;
            if (m_pEngine == null || view == null || m_Views.Contains(view))
                return false;

            XPlanetViewArea* pArea = Module1.PlanetEngineAttach(m_pEngine, view, view.EarthMode == NXPlanetView.eEarthMode.Planet3D, bWindowMode);
            if (pArea == null)
                return false;
            view.NativePtr = new IntPtr(pArea);
            m_Views.Add(view);
            return true;
        }

        /// <summary>
        /// Frees the view's native view area; false for a view the engine does not hold.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool DetachViewArea(ref NXPlanetView view)
        {
            if (m_pEngine == null || !m_Views.Contains(view))
                return false;
            if (!Module1.PlanetEngineDetach(m_pEngine, (XPlanetViewArea*)view.NativePtr.ToPointer()))
                return false;
            m_Views.Remove(view);
            return true;
        }

        public unsafe void OnSize(IntPtr hWnd, int width, int height)
        {
            if (m_pEngine != null)
                Module1.PlanetEngineOnSize(m_pEngine, hWnd, width, height);
        }

        /// <summary>
        /// Tells the native engine which earth modes its views now use.
        /// </summary>
        public unsafe void ResetSupportPlanetMode()
        {
            if (m_pEngine == null)
                return;
            NXPlanetView[] views = m_Views.Cast<NXPlanetView>().ToArray();
            Module1.PlanetEngineSupportModes(m_pEngine, views.Any(v => v.EarthMode == NXPlanetView.eEarthMode.Planet2D), views.Any(v => v.EarthMode == NXPlanetView.eEarthMode.Planet3D));
        }

        /// <summary>
        /// The native engine sees a message first: wheel and key messages for one of its views go
        /// to the view's bridges. True when the message is done with and goes no further.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool PreTranslateMessage(ref Message msg)
        {
            if (m_pEngine == null)
                return false;
            bool ret = Module1.PlanetEnginePreTranslateMessage(m_pEngine, (NativeWindowHandle*)msg.HWnd.ToPointer(),
                (uint)msg.Msg, (ulong)msg.WParam.ToInt64(), msg.LParam.ToInt64());
            GC.KeepAlive(this);
            return ret;
        }

        /// <summary>
        /// Forgets the views: their view areas are already gone or are freed with the native
        /// engine when Dispose deletes it.
        /// </summary>
        public void Release()
        {
            m_Views.Clear();
        }

        public unsafe void Dispose()
        {
            if (m_MessageFilter != null)
            {
                m_MessageFilter.Dispose();
                m_MessageFilter = null;
            }
            if (m_pEngine != null)
            {
                Module1.DeletePlanetEngine(m_pEngine);
                m_pEngine = null;
            }
            GC.SuppressFinalize(this);
        }
    }
}
