/*
 * Wraps a native planet video layer for the designer toolbox. The constructor builds the native
 * object the same way the on-screen variant does. Each property forwards to the matching native
 * getter or setter through the typed pointer. When that pointer is null, getters return a fallback
 * value and setters do nothing.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Elnovex.NXDL.NGR;
namespace Elnovex.NXDL.NXVideo
{
	[ToolboxItem(true)]
	public class NXPlanetLayerVideo : NXPlanetLayerVideoBase
	{
		private unsafe Elnovex.XDL.VD.XPlanetLayerVideo* m_pNativeLayer = null;

		public unsafe NXPlanetLayerVideo()
		{
			// In design mode no native object is created, so m_pNativeLayer stays null and every
			// property below uses its fallback.
			if (!DesignHelper.DesignMode)
			{
				Elnovex.XDL.VD.XPlanetLayerVideo* pNativeLayer;
				Elnovex.XDL.VD.XPlanetLayerVideo* layerPtr = (Elnovex.XDL.VD.XPlanetLayerVideo*)Module1.@new(6288UL);
				if (layerPtr != null)
				{
					pNativeLayer = Elnovex.XDL.VD.XPlanetLayerVideo.Create(layerPtr);
				}
				else
					pNativeLayer = null;
				this.m_pNativeLayer = pNativeLayer;
				if (pNativeLayer == null)
					throw new OutOfMemoryException();

				this.m_pLayer = new IntPtr(pNativeLayer);
				this.LayerVisible = true;
				// Alpha 255 makes the default blend fully opaque white.
				this.m_BlendColor = Color.FromArgb(255, 255, 255, 255);
				this.InitLayer(this.m_pLayer);
			}
		}
		/// <summary>
		/// There is no extra setup to do, so this simply reports success.
		/// </summary>
		public override bool Initialize()
		{
			return true;
		}

		public unsafe bool ShowSensorBound
		{
			get
			{
				bool val = false;
				if (this.m_pNativeLayer != null)
					val = Elnovex.XDL.VD.XPlanetLayerVideo.get_ShowSensorBound(this.m_pNativeLayer);

				// KeepAlive keeps this wrapper reachable until the native call has returned, so it
				// cannot be collected while its pointer is still in use.
				GC.KeepAlive(this);
				return val;
			}
			set
			{
				if (this.m_pNativeLayer != null)
					Elnovex.XDL.VD.XPlanetLayerVideo.set_ShowSensorBound(this.m_pNativeLayer, value);

				GC.KeepAlive(this);
			}
		}
		public unsafe float Height2D
		{
			get
			{
				float val = 0;
				if (this.m_pNativeLayer != null)
					val = Elnovex.XDL.VD.XPlanetLayerVideo.get_Height2D(this.m_pNativeLayer);

				GC.KeepAlive(this);
				return val;
			}
			set
			{
				if (this.m_pNativeLayer != null)
					Elnovex.XDL.VD.XPlanetLayerVideo.set_Height2D(this.m_pNativeLayer, value);

				GC.KeepAlive(this);
			}
		}
		public unsafe int GridCount
		{
			get
			{
				int val = 0;
				if (this.m_pNativeLayer != null)
					val = Elnovex.XDL.VD.XPlanetLayerVideo.get_GridCount(this.m_pNativeLayer);

				GC.KeepAlive(this);
				return val;
			}
			set
			{
				if (this.m_pNativeLayer != null)
					Elnovex.XDL.VD.XPlanetLayerVideo.set_GridCount(this.m_pNativeLayer, value);

				GC.KeepAlive(this);
			}
		}
		public unsafe float MaxRange
		{
			get
			{
				// With no native layer, MaxRange reports 100000 rather than 0, unlike the other
				// getters.
				float val = 100000F;
				if (this.m_pNativeLayer != null)
					val = Elnovex.XDL.VD.XPlanetLayerVideo.get_MaxRange(this.m_pNativeLayer);

				GC.KeepAlive(this);
				return val;
			}
			set
			{
				if (this.m_pNativeLayer != null)
					Elnovex.XDL.VD.XPlanetLayerVideo.set_MaxRange(this.m_pNativeLayer, value);

				GC.KeepAlive(this);
			}
		}
	}
}
