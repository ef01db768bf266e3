/*
 * Presents a native video playback layer as an image layer and passes its per-frame render
 * callback on to managed subscribers. Bridge_OnRenderFrame takes the native frame pointers, wraps
 * each non-null one in its managed class and raises OnRenderFrame through raise_OnRenderFrame.
 * Subscribers are kept in m_OnRenderFrame, which the add and remove accessors rebuild under the
 * instance lock. The WorldToSpace and SpaceToWorld overloads check or fill in arguments and then
 * hand off to other overloads.
 */
using Elnovex.NXDL.NGR;
using Elnovex.NXDL.NSM;
using Elnovex.NXDL.NXImage;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace Elnovex.NXDL.NXVideo
{
	[ToolboxItem(true)]
	public partial class NXImageLayerVideo : NXImageLayer
	{
		private unsafe Elnovex.XDL.VD.XImageLayerVideo* m_pNativeLayer;

		private XVideoChannel m_VideoChannel;

		private Color m_BlendColor;

		private float[] m_Homography;

		private float[] m_InvH;

		private XVideoPlaybackLayer_Event_OnRenderFrame m_OnRenderFrame;

		[SpecialName]
		protected void raise_OnRenderFrame(object value0, XFramePicture value1, XFrameSensor value2, XFrameMetad value3, XFrameCaptureBuffer value4)
		{
			// The delegate is copied to a local first, so a handler removed on another thread
			// between the null check and the call cannot leave a null to invoke.
			XVideoPlaybackLayer_Event_OnRenderFrame onRenderFrame = m_OnRenderFrame;
			if (onRenderFrame != null)
			{
				onRenderFrame(value0, value1, value2, value3, value4);
			}
		}

		/// <summary>
		/// Each pointer is checked on its own, so a frame with no sensor, metadata or capture data
		/// still reaches subscribers with null in those arguments.
		/// </summary>
		private unsafe void Bridge_OnRenderFrame(Elnovex.XDL.VD.XVideoPlaybackLayerBase* pLayer, Elnovex.XDL.VD.XFramePicture* pFrame, Elnovex.XDL.SM.XFrameSensor* pFrameSensor, Elnovex.XDL.VD.XMetadFrame* pMetad, Elnovex.XDL.GR.XFrameCaptureBuffer* pCapture)
		{
			XFrameCaptureBuffer captureBuffer;
			XFrameMetad metad;
			XFrameSensor sensor;
			XFramePicture picture;
			if (pFrame != null)
			{
				picture = new XFramePicture(pFrame, false);
			}
			else
			{
				picture = null;
			}
			if (pFrameSensor != null)
			{
				sensor = new XFrameSensor(new IntPtr((void*)pFrameSensor));
			}
			else
			{
				sensor = null;
			}
			if (pMetad != null)
			{
				metad = new XFrameMetad(pMetad, false);
			}
			else
			{
				metad = null;
			}
			if (pCapture != null)
			{
				captureBuffer = new XFrameCaptureBuffer(new IntPtr((void*)pCapture));
			}
			else
			{
				captureBuffer = null;
			}
			raise_OnRenderFrame(this, picture, sensor, metad, captureBuffer);
		}

		private XVideoPlaybackLayer_Event_OnRenderFrame_Inner OnRenderFrame_Inner;

		private GCHandle gchRenderFrameInner;

		[HandleProcessCorruptedStateExceptions]
		protected override void Dispose([MarshalAsAttribute(UnmanagedType.U1)] bool disposing)
		{
			// In both branches, base.Dispose runs in a finally, so the base layer is released even
			// if freeing the handle throws.
			if (disposing)
			{
				try
				{
					DisposeManaged();
				}
				finally
				{
					base.Dispose(true);
				}
			}
			else
			{
				try
				{
					DisposeNative();
				}
				finally
				{
					base.Dispose(false);
				}
			}
		}

		private void DisposeManaged()
		{
			DisposeNative();
		}

		private void DisposeNative()
		{
			// Free is only called on an allocated handle, so a second Dispose, or a handle never
			// allocated, is skipped instead of failing.
			if(gchRenderFrameInner.IsAllocated)
			{
				gchRenderFrameInner.Free();
			}
			GC.KeepAlive(this);
		}

		public float[] Homography => m_Homography;

		public float[] InverseHomography => m_InvH;

		public Color BlendColor => m_BlendColor;

		[return: MarshalAsAttribute(UnmanagedType.U1)]
		public bool WorldToSpace(XVertex2d ptWorld, out XGeoPoint ptSpace)
		{
			// These four overloads forward to the matching overload that takes an extra double,
			// passing 0.0 for it.
			return WorldToSpace(ptWorld, 0.0, out ptSpace);
		}

		[return: MarshalAsAttribute(UnmanagedType.U1)]
		public bool WorldToSpace(XVertex2d ptWorld, out XVertex3d ptSpace)
		{
			return WorldToSpace(ptWorld, 0.0, out ptSpace);
		}

		[return: MarshalAsAttribute(UnmanagedType.U1)]
		public bool WorldToSpace(long nPts, XVertex2d ptWorld, out XGeoPoint ptSpace)
		{
			return WorldToSpace(nPts, ptWorld, 0.0, out ptSpace);
		}

		[return: MarshalAsAttribute(UnmanagedType.U1)]
		public bool WorldToSpace(long nPts, XVertex2d ptWorld, out XVertex3d ptSpace)
		{
			return WorldToSpace(nPts, ptWorld, 0.0, out ptSpace);
		}

		[return: MarshalAsAttribute(UnmanagedType.U1)]
		public bool SpaceToWorld(XGeoPoint ptSpace, out XVertex2d ptWorld)
		{
			// A null point gives false and a null output at once, without calling the overload
			// that takes ecr.
			if (ptSpace == null)
			{
				ptWorld = null;
				return false;
			}
			bool result = SpaceToWorld(ptSpace.ecr, out ptWorld);
			// KeepAlive keeps this instance reachable until the call has returned.
			GC.KeepAlive(this);
			return result;
		}

		[return: MarshalAsAttribute(UnmanagedType.U1)]
		public unsafe bool SpaceToWorld(long nPts, XGeoPoint ptSpace, out XVertex2d ptWorld)
		{
			if (ptSpace == null)
			{
				ptWorld = null;
				return false;
			}
			bool result = SpaceToWorld(nPts, ptSpace.ecr, out ptWorld);
			GC.KeepAlive(this);
			return result;
		}

		public event XVideoPlaybackLayer_Event_OnRenderFrame OnRenderFrame
		{
			// Synchronized locks on the instance. Combine and Remove each build a new delegate, so
			// a raise in progress keeps the list it already copied. Removing a handler that was
			// never added leaves the list as it is.
			[MethodImplAttribute(MethodImplOptions.Synchronized)]
			add
			{
				m_OnRenderFrame = (XVideoPlaybackLayer_Event_OnRenderFrame)Delegate.Combine(m_OnRenderFrame, value);
				GC.KeepAlive(this);
			}
			[MethodImplAttribute(MethodImplOptions.Synchronized)]
			remove
			{
				m_OnRenderFrame = (XVideoPlaybackLayer_Event_OnRenderFrame)Delegate.Remove(m_OnRenderFrame, value);
				GC.KeepAlive(this);
			}
		}
	}
}
