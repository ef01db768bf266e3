/*
 * Draws vertices for a video overlay: both vertex overloads end in OpenGL's glVertex3d via
 * Module1. The NXVideoDrawArgs it holds is released on disposal.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;

namespace Elnovex.NXDL.NXVideo
{
	public class XVidGraphics : NGR.XGraphics
	{
		public XVidGraphics(NXVideoDrawArgs args) : base()
		{
			this.m_DrawArgs = args;
		}

		private NXVideoDrawArgs m_DrawArgs;

		/// <summary>
		/// Both disposal paths only drop the draw-args reference; finally makes sure base disposal
		/// still runs if that step throws.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		protected override void Dispose(bool bDisposing)
		{
			if (bDisposing)
			{
				try
				{
					this.DisposeManaged();
				}
				finally { base.Dispose(true); }
			}
			else
			{
				try
				{
					this.DisposeUnmanaged();
				}
				finally { base.Dispose(false); }
			}
		}

		private void DisposeManaged()
		{
			this.DisposeUnmanaged();
		}

		private void DisposeUnmanaged()
		{
			this.m_DrawArgs = null;
		}

		public override void xglVertex3d(double x, double y, double z)
		{
			// Packing the coordinates into an XVertex3d routes this overload through the virtual
			// struct overload, so overriding that one covers both.
			this.xglVertex3d(new XVertex3d(x, y, z));
		}

		public override void xglVertex3d(XVertex3d v)
		{
			Module1.glVertex3d(v.x, v.y, v.z);
			GC.KeepAlive(this);
		}
	}
}
