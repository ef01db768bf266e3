using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Elnovex.XDL.PLANET;

namespace Elnovex.NXDL.NXUSpace
{
    /// <summary>
    /// The USpace view only as far as its message filter reaches it: the engine its views share.
    /// </summary>
    public class NXUspaceView : Panel
    {
        public static NXUspaceEngine m_pEngine = null;
    }

    /// <summary>
    /// The USpace engine on the native planet engine, with the message filter that hands it
    /// wheel and key messages.
    /// </summary>
    public class NXUspaceEngine : IDisposable
    {
        private unsafe XPlanetEngine* m_pEngine;

        private NXUspaceMessageFilter m_MessageFilter;

        public unsafe NXUspaceEngine()
        {
            if (!Xfn.DesignMode)
            {
                m_pEngine = Module1.CreatePlanetEngine();
                m_MessageFilter = new NXUspaceMessageFilter();
            }
        }

        /// <summary>
        /// True when the native engine is done with the message and it goes no further.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool PreTranslateMessage(ref Message msg)
        {
            return m_pEngine != null && Module1.PlanetEnginePreTranslateMessage(m_pEngine, (NativeWindowHandle*)msg.HWnd.ToPointer(),
                (uint)msg.Msg, (ulong)msg.WParam.ToInt64(), msg.LParam.ToInt64());
        }

        public unsafe void Dispose()
        {
            m_MessageFilter?.Dispose();
            m_MessageFilter = null;
            if (m_pEngine != null)
            {
                Module1.DeletePlanetEngine(m_pEngine);
                m_pEngine = null;
            }
        }
    }
}
