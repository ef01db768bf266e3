/*
 * Wraps a native on-screen planet layer for the designer toolbox. Outside design mode, the
 * constructor allocates and builds the native object. It keeps the pointer both typed and as the
 * base class's IntPtr, then hands it to InitLayer.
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
	public class NXPlanetLayerOnScreenVideo : NXPlanetLayerVideoBase
	{
		private unsafe Elnovex.XDL.VD.XPlanetLayerOnScreenVideo* m_pNativeLayer = null;

		public unsafe NXPlanetLayerOnScreenVideo()
		{
			if (!DesignHelper.DesignMode)
			{
				Elnovex.XDL.VD.XPlanetLayerOnScreenVideo* pNativeLayer;
				Elnovex.XDL.VD.XPlanetLayerOnScreenVideo* layerPtr = (Elnovex.XDL.VD.XPlanetLayerOnScreenVideo*)Module1.@new(6240UL);
				if (layerPtr != null)
				{
					pNativeLayer = Elnovex.XDL.VD.XPlanetLayerOnScreenVideo.Create(layerPtr);
				}
				else
					pNativeLayer = null;
				this.m_pNativeLayer = pNativeLayer;
				// A null here covers both a failed allocation and a failed Create, and both are
				// reported as OutOfMemoryException.
				if (pNativeLayer == null)
					throw new OutOfMemoryException();

				this.m_pLayer = new IntPtr(pNativeLayer);
				this.LayerVisible = true;
				// Alpha 204 of 255 gives a blend of about 80% opaque white, while
				// NXPlanetLayerVideo uses a fully opaque blend.
				this.m_BlendColor = Color.FromArgb(204, 255, 255, 255);
				this.InitLayer(this.m_pLayer);
			}
		}

		public override bool Initialize()
		{
			return true;
		}
	}
}
