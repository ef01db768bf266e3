/*
 * Wraps a native mosaic image layer and forwards its settings and mosaic setup to it, doing
 * nothing when there is no native layer. The XVideoMosaic wrapper is created on first need, by
 * SetMosaicImage or by the MosaicProcessor getter, and is then cached in m_Mosaic. Native render
 * callbacks arrive at Bridge_OnRenderFrame. It wraps each non-null native frame pointer in a
 * managed object and raises OnRenderFrame with this layer as sender. Disposal frees the inner
 * callback handle, if one is allocated, before the base layer disposes itself.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using Elnovex.NXDL.NXImage;
namespace Elnovex.NXDL.NXVideo
{
	[ToolboxItem(true)]
	public partial class NXImageLayerVideoMosaic : NXImageLayer
	{
		/// <summary>
		/// Every member reaches the native layer through this pointer and checks it for null first.
		/// With no layer, setters and methods do nothing and the bool getters report false.
		/// </summary>
		private unsafe Elnovex.XDL.VD.XImageLayerVideoMosaic* m_pNativeLayer;

		private XVideoChannel m_VideoChannel;

		private XVideoMosaic m_Mosaic;

		/// <summary>
		/// Reset to false whenever SetMosaicImage creates a new mosaic wrapper.
		/// </summary>
		private bool m_bFilterAdded;

		private Color m_BlendColor;

		/// <summary>
		/// Both branches call base.Dispose in a finally, so the base layer is disposed even if
		/// releasing the callback handle throws. The managed branch reaches the same DisposeNative
		/// through DisposeManaged.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		protected override void Dispose(bool A_0)
		{
			if (A_0)
			{
				try
				{
					DisposeManaged();
				}
				finally
				{
					base.Dispose(A_0);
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
					base.Dispose(A_0);
				}
			}
		}

		private void DisposeManaged()
		{
			DisposeNative();
		}

		private unsafe XVideoPlaybackLayer_Event_OnRenderFrame m_OnRenderFrame;

		private unsafe XVideoPlaybackLayer_Event_OnRenderFrame_Inner OnRenderFrame_Inner;

		/// <summary>
		/// DisposeNative frees this handle only while IsAllocated, so a second disposal does not
		/// throw from GCHandle.Free.
		/// </summary>
		private unsafe GCHandle gchRenderFrameInner;

		private void DisposeNative()
		{
			if (gchRenderFrameInner.IsAllocated)
				gchRenderFrameInner.Free();
			GC.KeepAlive(this);
		}

		/// <summary>
		///     Set mosaic texture image
		/// </summary>
		public unsafe void SetMosaicImage(int width, int height, int maxInputSize, int interval)
		{
			// Negative sizes clamp to zero: width -5 and height 480 become 0 and 480. maxInputSize
			// and interval pass through unchecked.
			int num = width;
			if (width < 0)
			{
				num = 0;
			}

			width = num;
			int num2 = height;
			if (height < 0)
			{
				num2 = 0;
			}

			height = num2;
			Elnovex.XDL.VD.XVideoMosaic* ptr = null;
			Elnovex.XDL.VD.XImageLayerVideoMosaic* pNativeLayer = this.m_pNativeLayer;
			if (pNativeLayer != null)
			{
				Module1.iic(pNativeLayer, width, height, maxInputSize, interval);
				// An existing wrapper is kept, so repeated calls only reconfigure the native
				// layer. If the native side returns null, m_Mosaic stays null and the next call or
				// a MosaicProcessor read tries again.
				if (this.m_Mosaic == null)
				{
					ptr = Module1.iib(this.m_pNativeLayer);
					if (ptr != null)
					{
						this.m_Mosaic = new XVideoMosaic(ptr);
						m_bFilterAdded = false;
					}
				}
			}
		}

		/// <summary>
		///     Set input trim path
		/// </summary>
		public unsafe void SetInputTrim(uint left, uint right, uint top, uint bottom)
		{
			Elnovex.XDL.VD.XImageLayerVideoMosaic* pNativeLayer = this.m_pNativeLayer;
			if (pNativeLayer != null)
			{
				// Each unsigned margin is cast to int for the native call; values up to
				// int.MaxValue pass unchanged.
				Module1.ihz(pNativeLayer, (int)left, (int)right, (int)top, (int)bottom);
			}

			GC.KeepAlive(this);
		}

		/// <summary>
		///     True to use sensor model at mosaic transform.
		/// </summary>
		public unsafe bool UseSensorModel
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				// False is also the answer when there is no native layer, so a false result does
				// not show whether a layer exists.
				bool result = false;
				Elnovex.XDL.VD.XImageLayerVideoMosaic* pNativeLayer = this.m_pNativeLayer;
				if (pNativeLayer != null)
				{
					result = Module1.ihy(pNativeLayer);
				}

				GC.KeepAlive(this);
				return result;
			}
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				Elnovex.XDL.VD.XImageLayerVideoMosaic* pNativeLayer = this.m_pNativeLayer;
				if (pNativeLayer != null)
				{
					Module1.ihx(pNativeLayer, value);
				}

				GC.KeepAlive(this);
			}
		}

		/// <summary>
		///     True to calculate Mosaic at Set/Reset
		/// </summary>
		public unsafe bool CalcMosaicParams
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				bool result = false;
				Elnovex.XDL.VD.XImageLayerVideoMosaic* pNativeLayer = this.m_pNativeLayer;
				if (pNativeLayer != null)
				{
					result = Module1.ihw(pNativeLayer);
				}

				GC.KeepAlive(this);
				return result;
			}
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				Elnovex.XDL.VD.XImageLayerVideoMosaic* pNativeLayer = this.m_pNativeLayer;
				if (pNativeLayer != null)
				{
					Module1.ihv(pNativeLayer, value);
				}

				GC.KeepAlive(this);
			}
		}

		/// <summary>
		///     Mosaic processor
		/// </summary>
		public unsafe XVideoMosaic MosaicProcessor
		{
			get
			{
				// Creates and caches the wrapper lazily. It returns null while there is no native
				// layer or the native side has no mosaic, and retries on the next read. Unlike
				// SetMosaicImage, it leaves m_bFilterAdded untouched.
				if (this.m_Mosaic == null)
				{
					Elnovex.XDL.VD.XVideoMosaic* ptr = null;
					Elnovex.XDL.VD.XImageLayerVideoMosaic* pNativeLayer = this.m_pNativeLayer;
					if (pNativeLayer != null)
					{
						ptr = Module1.iib(pNativeLayer);
						if (ptr != null)
						{
							this.m_Mosaic = new XVideoMosaic(ptr);
						}
					}
				}

				return this.m_Mosaic;
			}
		}

		public event XVideoPlaybackLayer_Event_OnRenderFrame OnRenderFrame
		{
			// Synchronized locks on this instance, so concurrent add and remove calls cannot lose
			// a subscriber during Combine or Remove.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				m_OnRenderFrame = (XVideoPlaybackLayer_Event_OnRenderFrame)Delegate.Combine(m_OnRenderFrame, value);
				GC.KeepAlive(this);
			}

			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				m_OnRenderFrame = (XVideoPlaybackLayer_Event_OnRenderFrame)Delegate.Remove(m_OnRenderFrame, value);
				GC.KeepAlive(this);
			}
		}

		[SpecialName]
		protected void raise_OnRenderFrame(object value0, XFramePicture value1, Elnovex.NXDL.NSM.XFrameSensor value2, XFrameMetad value3, Elnovex.NXDL.NGR.XFrameCaptureBuffer value4)
		{
			// Reading the field once into a local means a handler removed on another thread after
			// the null check cannot turn into a call on null.
			XVideoPlaybackLayer_Event_OnRenderFrame xvideoPlaybackLayer_Event_OnRenderFrame = m_OnRenderFrame;
			if (xvideoPlaybackLayer_Event_OnRenderFrame != null)
			{
				xvideoPlaybackLayer_Event_OnRenderFrame(value0, value1, value2, value3, value4);
			}
		}

		/// <summary>
		/// Each native pointer is wrapped only when non-null, so handlers get null for any part the
		/// frame does not carry. New wrappers are created on every call.
		/// </summary>
		private unsafe void Bridge_OnRenderFrame(Elnovex.XDL.VD.XVideoPlaybackLayerBase* pLayer, Elnovex.XDL.VD.XFramePicture* pFrame, Elnovex.XDL.SM.XFrameSensor* pFrameSensor, Elnovex.XDL.VD.XMetadFrame* pMetad, Elnovex.XDL.GR.XFrameCaptureBuffer* pCapture)
		{
			Elnovex.NXDL.NGR.XFrameCaptureBuffer capture;
			XFrameMetad metad;
			Elnovex.NXDL.NSM.XFrameSensor sensor;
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
				IntPtr pSensorHandle = new IntPtr(pFrameSensor);
				sensor = new Elnovex.NXDL.NSM.XFrameSensor(pSensorHandle);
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
				IntPtr pCaptureHandle = new IntPtr(pCapture);
				capture = new Elnovex.NXDL.NGR.XFrameCaptureBuffer(pCaptureHandle);
			}
			else
			{
				capture = null;
			}

			// The sender is always this managed layer, not the native layer pointer passed in.
			this.raise_OnRenderFrame(this, picture, sensor, metad, capture);
		}
	}
}
