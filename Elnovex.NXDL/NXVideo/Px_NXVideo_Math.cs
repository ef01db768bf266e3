/*
 * Managed wrappers around native video matching and stabilization objects, plus a fixed-size
 * matrix and a per-frame mosaic record. XMat3x3d keeps 3x3 storage allocated in its constructors
 * and refuses copies from matrices of other shapes. When a user IXVideoFrameMatchContext is
 * assigned to XVideoStabilizer, it creates a native match context once and registers three bridge
 * delegates with it. Native code then reaches the user's Match and Reset through those bridges,
 * and each successful match writes its 3x3 result into the native homography. XFrameMosaicParams
 * starts with an invalid timestamp and identity transforms.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
namespace Elnovex.NXDL.NXVideo
{
	public partial class XMat3x3d : XMatREAL64
	{
		public unsafe XMat3x3d(Elnovex.XDL.fa* pMat)
		{
			// The flag stays false if Alloc or CopyFrom throws, and the finally then disposes the
			// base storage before the exception leaves the constructor.
			bool flag = false;
			try
			{
				// The base Alloc is named explicitly because this class hides Alloc with a version
				// that allocates nothing.
				base.Alloc(3, 3);
				this.CopyFrom(pMat);
				flag = true;
			}
			finally
			{
				if (!flag)
				{
					base.Dispose(true);
				}
			}
		}

		/// <summary>
		/// Same allocate-then-copy sequence and cleanup as the other pointer constructor, for the
		/// other native matrix type.
		/// </summary>
		public unsafe XMat3x3d(Elnovex.XDL.fb* pMat)
		{
			bool flag = false;
			try
			{
				base.Alloc(3, 3);
				this.CopyFrom(pMat);
				flag = true;
			}
			finally
			{
				if (!flag)
				{
					base.Dispose(true);
				}
			}
		}

		/// <summary>
		/// Leaves the 3x3 storage uninitialized by any copy; XFrameMosaicParams calls Identity
		/// right after constructing one.
		/// </summary>
		public XMat3x3d()
		{
			bool flag = false;
			try
			{
				base.Alloc(3, 3);
				flag = true;
			}
			finally
			{
				if (!flag)
				{
					base.Dispose(true);
				}
			}
		}

		/// <summary>
		///     Allocate a 3x3 matrix.
		/// </summary>
		/// <param name="nRowSize">Should be 3.</param>
		/// <param name="nColSize">Should be 3.</param>
		[return: MarshalAs(UnmanagedType.U1)]
		protected new bool Alloc(int nRowSize, int nColSize)
		{
			return true;
		}

		/// <summary>
		///     Copy matrix content to current 3x3 matrix.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public new bool Copy(XMatREAL64 mat1)
		{
			bool result = false;
			// Only an exact 3x3 source is copied. A null source or, for example, a 4x4 one returns
			// false without touching the current content.
			if (mat1 != null && mat1.RowSize == 3L && mat1.ColumnSize == 3L)
			{
				result = base.Copy(mat1);
			}

			return result;
		}

		/// <summary>
		///     Copy matrix content to current 3x3 matrix.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public new bool Copy(XMat3x3d mat1)
		{
			// The cast selects the base overload directly, skipping the size check made by the
			// XMatREAL64 overload.
			return base.Copy((XMatREAL64)mat1);
		}
	}
	public partial class XVideoFrameMatchContextFH : IXVideoFrameMatchContext, IDisposable
	{
		[HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose(bool A_0)
		{
			if (A_0)
			{
				this.DisposeManaged();
			}
			else
			{
				this.DisposeNative();
			}
		}

		/// <summary>
		/// Finalization is suppressed after native release, since nothing is left for a finalizer
		/// to do.
		/// </summary>
		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
			GC.KeepAlive(this);
		}

		private void DisposeManaged()
		{
			DisposeNative();
		}

		private unsafe Elnovex.XDL.VD.XVideoFrameMatchContext* m_pNativeContext;

		private int m_nNumOfMatches;

		private XVertex2d[] m_arrPoints1;

		private XVertex2d[] m_arrPoints2;

		/// <summary>
		/// The pointer is nulled after release, so repeated disposal skips ReleaseVdObjectHandle.
		/// </summary>
		private unsafe void DisposeNative()
		{
			Elnovex.XDL.VD.XVideoFrameMatchContext* pNativeContext = this.m_pNativeContext;
			if (pNativeContext != null)
			{
				Module1.ReleaseVdObjectHandle((Elnovex.XDL.VD.XvdObject*)pNativeContext);
			}

			this.m_pNativeContext = null;
		}

		public virtual int NumOfMatches
		{
			get
			{
				return this.m_nNumOfMatches;
			}
		}
	}
	public partial class XVideoFrameMatcher : IDisposable
	{
		[HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose(bool A_0)
		{
			if (A_0)
			{
				this.DisposeManaged();
			}
			else
			{
				this.DisposeNative();
			}
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
			GC.KeepAlive(this);
		}

		public unsafe XVideoFrameMatcher()
		{
			// 504 bytes are taken from Module1.@new and constructed in place by ilu. If ilu
			// throws, the flag stays false and the finally returns the raw block with the same
			// size. A null allocation leaves pNative null without throwing.
			Elnovex.XDL.VD.XVideoFrameMatcher* ptr = (Elnovex.XDL.VD.XVideoFrameMatcher*)Module1.@new(504UL);
			bool flag = false;
			Elnovex.XDL.VD.XVideoFrameMatcher* pNative;
			try
			{
				if (ptr != null)
				{
					pNative = Module1.ilu(ptr);
					flag = true;
				}
				else
				{
					pNative = null;
					flag = true;
				}
			}
			finally
			{
				if (!flag)
				{
					Module1.delete(ptr, 504UL);
				}
			}

			this.m_pNativeMatcher = pNative;
			this.m_pNativeContextDefault = null;
			this.m_context = null;
			this.m_nLastMatchCount = 0;

			// The match context follows the same allocate, construct and on-failure delete
			// sequence, with 112 as the size on both sides.
			Elnovex.XDL.VD.XVideoFrameMatchContext* ptr2 = (Elnovex.XDL.VD.XVideoFrameMatchContext*)Module1.@new(112UL);
			bool flag2 = false;
			Elnovex.XDL.VD.XVideoFrameMatchContext* pNativeContext;
			try
			{
				if (ptr2 != null)
				{
					pNativeContext = Module1.ilt(ptr2);
					flag2 = true;
				}
				else
				{
					pNativeContext = null;
					flag2 = true;
				}
			}
			finally
			{
				if (!flag2)
				{
					Module1.delete(ptr2, 112UL);
				}
			}

			this.m_pNativeContext = pNativeContext;
			this.OnFeedAndMatch_Inner = null;
			this.OnReset_Inner = null;
		}

		private void DisposeManaged()
		{
			DisposeNative();
		}

		/// <summary>
		/// The native reset gets keepLast, but the managed match count and both point arrays are
		/// cleared whatever keepLast is.
		/// </summary>
		public unsafe void Reset([MarshalAs(UnmanagedType.U1)] bool keepLast)
		{
			Module1.ilq(this.m_pNativeMatcher, keepLast);
			this.m_nLastMatchCount = 0;
			this.m_arrPoints1 = null;
			this.m_arrPoints2 = null;
		}

		private unsafe XVideoFrameMatcher_Event_Match_Inner OnMatch_Inner;

		private unsafe GCHandle gchMatchInner;

		private unsafe XVideoFrameMatcher_Event_FeedAndMatch_Inner OnFeedAndMatch_Inner;

		private unsafe GCHandle gchFeedAndMatchInner;

		private unsafe XVideoFrameMatcher_Event_Reset_Inner OnReset_Inner;

		private unsafe GCHandle gchResetInner;

		private unsafe Elnovex.XDL.VD.XVideoFrameMatcher* m_pNativeMatcher;

		private unsafe Elnovex.XDL.VD.XVideoFrameMatchContext* m_pNativeContextDefault;

		private unsafe Elnovex.XDL.VD.XVideoFrameMatchContext* m_pNativeContext;

		private IXVideoFrameMatchContext m_context;

		private int m_nLastMatchCount;

		private XVertex2d[] m_arrPoints1;

		private XVertex2d[] m_arrPoints2;

		public IXVideoFrameMatchContext Context
		{
			get
			{
				return this.m_context;
			}
		}

		public unsafe ulong FrameCount
		{
			get
			{
				// Read from the native matcher on every access; nothing is cached here.
				ulong result = Module1.ilo(this.m_pNativeMatcher);
				GC.KeepAlive(this);
				return result;
			}
		}

		public int LastMatchCount
		{
			get
			{
				return this.m_nLastMatchCount;
			}
		}

		/// <summary>
		///     The feed and match function called in overriden VideoFrameMatcher_Feedback.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		private unsafe bool Bridge_VideoFrameMatcher_Match(void* pHandle, Elnovex.XDL.VD.XFramePicture* frame1, Elnovex.XDL.VD.XFramePicture* frame2, Elnovex.XDL.MT.XHomography* H2to1)
		{
			bool result = true;
			XMat3x3d xmat3x3d = null;
			if (this.m_context != null)
			{
				XFramePicture xframePicture = new XFramePicture(frame1, false);
				XFramePicture xframePicture2 = new XFramePicture(frame2, false);
				xmat3x3d = null;
				result = this.m_context.Match(xframePicture, xframePicture2, out xmat3x3d);
				if (result)
				{
					xmat3x3d.CopyTo((Elnovex.XDL.fb*)H2to1);
				}
			}

			GC.KeepAlive(this);
			return result;
		}

		/// <summary>
		///     The feed and match function called in overriden VideoFrameMatcher_FeedAndMatch.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		private unsafe bool Bridge_VideoFrameMatcher_FeedAndMatch(void* pHandle, Elnovex.XDL.VD.XFramePicture* frame, Elnovex.XDL.MT.XHomography* Hpre)
		{
			// Single-frame form of the bridge: the context's one-frame Match overload fills Hpre
			// under the same true, false and no-context rules.
			bool result = true;
			XMat3x3d xmat3x3d = null;
			if (this.m_context != null)
			{
				XFramePicture xframePicture = new XFramePicture(frame, false);
				xmat3x3d = null;
				result = this.m_context.Match(xframePicture, out xmat3x3d);
				if (result)
				{
					xmat3x3d.CopyTo((Elnovex.XDL.fb*)Hpre);
				}
			}

			GC.KeepAlive(this);
			return result;
		}

		/// <summary>
		///     The function called in overriden VideoFrameMatcher_Reset.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		private unsafe bool Bridge_VideoFrameMatcher_Reset(void* pHandle, [MarshalAs(UnmanagedType.U1)] bool bKeepLast)
		{
			// Reading m_context once keeps the null check and the call on the same object.
			IXVideoFrameMatchContext xvideoFrameMatchContext = this.m_context;
			bool result = true;
			if (xvideoFrameMatchContext != null)
			{
				result = xvideoFrameMatchContext.Reset(bKeepLast);
			}

			GC.KeepAlive(this);
			return result;
		}
	}
	public partial class XVideoStabilizer : IDisposable
	{
		[HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose(bool A_0)
		{
			if (A_0)
			{
				this.DisposeManaged();
			}
			else
			{
				this.DisposeNative();
			}
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
			GC.KeepAlive(this);
		}

		/// <summary>
		/// Uses the given native stabilizer when it is non-null. Otherwise it allocates 1816 bytes
		/// and constructs them in place through ili, deleting the block with the same size if
		/// construction throws. The remaining fields start empty, and no channel or context is
		/// attached.
		/// </summary>
		public unsafe XVideoStabilizer(Elnovex.XDL.VD.XVideoStabilizer* pVidStab)
		{
			Elnovex.XDL.VD.XVideoStabilizer* ptr;
			Elnovex.XDL.VD.XVideoStabilizer* ptr2;
			if (pVidStab != null)
			{
				ptr2 = pVidStab;
			}
			else
			{
				ptr = (Elnovex.XDL.VD.XVideoStabilizer*)Module1.@new(1816UL);
				bool flag = false;
				Elnovex.XDL.VD.XVideoStabilizer* pNative;
				try
				{
					if (ptr != null)
					{
						pNative = Module1.ili(ptr, 30);
						flag = true;
					}
					else
					{
						pNative = null;
						flag = true;
					}
				}
				finally
				{
					if (!flag)
					{
						Module1.delete(ptr, 1816UL);
					}
				}

				ptr2 = pNative;
			}

			this.m_pNativeVidStab = ptr2;
			Module1.ReleaseVdObject((Elnovex.XDL.VD.XvdObject*)ptr2);
			this.m_pNativeContext = null;
			this.m_channel = null;
			this.m_context = null;
			DesignHelper.AddToGCArray(this);
		}

		/// <summary>
		/// Same as the pointer constructor when given null: it always builds its own native
		/// stabilizer.
		/// </summary>
		public unsafe XVideoStabilizer()
		{
			Elnovex.XDL.VD.XVideoStabilizer* ptr = (Elnovex.XDL.VD.XVideoStabilizer*)Module1.@new(1816UL);
			bool flag = false;
			Elnovex.XDL.VD.XVideoStabilizer* pNativeVidStab;
			try
			{
				if (ptr != null)
				{
					pNativeVidStab = Module1.ili(ptr, 30);
					flag = true;
				}
				else
				{
					pNativeVidStab = null;
					flag = true;
				}
			}
			finally
			{
				if (!flag)
				{
					Module1.delete(ptr, 1816UL);
				}
			}

			this.m_pNativeVidStab = pNativeVidStab;
			Module1.ReleaseVdObject((Elnovex.XDL.VD.XvdObject*)pNativeVidStab);
			this.m_pNativeContext = null;
			this.m_channel = null;
			this.m_context = null;
			DesignHelper.AddToGCArray(this);
		}

		private void DisposeManaged()
		{
			DisposeNative();
		}

		/// <summary>
		///     Get Native stabilizer instance
		/// </summary>
		public unsafe Elnovex.XDL.VD.XVideoStabilizer* GetNativeStabilizer()
		{
			return this.m_pNativeVidStab;
		}

		/// <summary>
		///     Set video channel to process.
		/// </summary>
		public unsafe void SetVideoChannel(XVideoChannel channel)
		{
			// Passing the current channel again does nothing. Otherwise the old channel is
			// detached first, so a stabilizer is attached to at most one channel, and passing null
			// only detaches. A channel whose native channel is null is not recorded, so m_channel
			// stays null.
			XVideoChannel xvideoChannel = this.m_channel;
			if (!object.ReferenceEquals(xvideoChannel, channel))
			{
				if (xvideoChannel != null)
				{
					this.ResetVideoChannel();
				}

				if (channel != null)
				{
					Elnovex.XDL.VD.XVideoChannel* nativeChannel = channel.GetNativeChannel();
					if (nativeChannel != null)
					{
						// The stabilizer's filter comes from ilh and is attached to the native
						// channel's filter chain through ilg.
						Elnovex.XDL.VD.XVideoFrameFilter* pFltr = Module1.ilh(this.m_pNativeVidStab, true);
						Module1.ilg(nativeChannel, pFltr);
						this.m_channel = channel;
					}
				}
			}
		}

		/// <summary>
		///     Reset video channel
		/// </summary>
		public unsafe void ResetVideoChannel()
		{
			// The filter is removed through iie before ilf is called on the stabilizer. m_channel
			// is cleared even when the native channel is already null, so a later SetVideoChannel
			// starts clean.
			XVideoChannel xvideoChannel = this.m_channel;
			if (xvideoChannel != null)
			{
				Elnovex.XDL.VD.XVideoChannel* nativeChannel = xvideoChannel.GetNativeChannel();
				if (nativeChannel != null)
				{
					Elnovex.XDL.VD.XVideoFrameFilter* pFltr = Module1.ilh(this.m_pNativeVidStab, true);
					Module1.iie(nativeChannel, pFltr);
					Module1.ilf(this.m_pNativeVidStab, true);
				}

				this.m_channel = null;
			}
		}

		public unsafe void Reset(int groupSize)
		{
			Module1.ile(this.m_pNativeVidStab, groupSize);
			GC.KeepAlive(this);
		}

		public unsafe void Reset()
		{
			// Passes -1 as the group size to the same native reset that Reset(int) uses.
			Module1.ile(this.m_pNativeVidStab, -1);
			GC.KeepAlive(this);
		}

		public unsafe float SmoothFactor
		{
			get
			{
				// Forwarded to the native stabilizer with no range check in either direction.
				float result = Module1.ilb(this.m_pNativeVidStab);
				GC.KeepAlive(this);
				return result;
			}
			set
			{
				Module1.ila(this.m_pNativeVidStab, value);
				GC.KeepAlive(this);
			}
		}

		public unsafe int MaxInputSize
		{
			get
			{
				// Forwarded to the native stabilizer unchanged; any limits are applied on the
				// native side.
				int result = Module1.ikz(this.m_pNativeVidStab);
				GC.KeepAlive(this);
				return result;
			}
			set
			{
				Module1.iky(this.m_pNativeVidStab, value);
				GC.KeepAlive(this);
			}
		}

		/// <summary>
		///     The user's matching: the native stabilizer calls its Match and Reset through the
		///     bridges for the frames of its channel.
		/// </summary>
		public unsafe IXVideoFrameMatchContext Context
		{
			get
			{
				return this.m_context;
			}
			set
			{
				this.m_context = value;
				// The native context and the three bridge delegates are created only on the first
				// set. The GCHandles keep the delegates reachable for as long as native code may
				// call them. Later sets reuse them and only re-register.
				if (this.m_pNativeContext == null)
				{
					this.m_pNativeContext = Module1.ilt((Elnovex.XDL.VD.XVideoFrameMatchContext*)Module1.@new(112UL));
					this.gchMatchInner = GCHandle.Alloc(this.OnMatch_Inner = this.Bridge_VideoFrameMatcher_Match);
					this.gchFeedAndMatchInner = GCHandle.Alloc(this.OnFeedAndMatch_Inner = this.Bridge_VideoFrameMatcher_FeedAndMatch);
					this.gchResetInner = GCHandle.Alloc(this.OnReset_Inner = this.Bridge_VideoFrameMatcher_Reset);
				}
				// Callbacks are registered before the context is handed to the stabilizer. The
				// bridges read m_context at call time, so swapping the context takes effect
				// immediately. With null, the bridges return true and leave every matrix
				// untouched.
				Module1.SetFrameMatchCallbacks(this.m_pNativeContext, this.OnMatch_Inner, this.OnFeedAndMatch_Inner, this.OnReset_Inner);
				Module1.VideoStabilizerSetContext(this.m_pNativeVidStab, this.m_pNativeContext);
			}
		}

		/// <summary>
		///     The feed and match function called in overriden VideoFrameMatcher_Feedback.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		private unsafe bool Bridge_VideoFrameMatcher_Match(void* pHandle, Elnovex.XDL.VD.XFramePicture* frame1, Elnovex.XDL.VD.XFramePicture* frame2, Elnovex.XDL.MT.XHomography* H2to1)
		{
			bool result = true;
			XMat3x3d xmat3x3d = null;
			if (this.m_context != null)
			{
				XFramePicture xframePicture = new XFramePicture(frame1, false);
				XFramePicture xframePicture2 = new XFramePicture(frame2, false);
				xmat3x3d = null;
				result = this.m_context.Match(xframePicture, xframePicture2, out xmat3x3d);
				if (result)
				{
					xmat3x3d.CopyTo((Elnovex.XDL.fb*)H2to1);
				}
			}

			GC.KeepAlive(this);
			return result;
		}

		/// <summary>
		///     The feed and match function called in overriden VideoFrameMatcher_FeedAndMatch.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		private unsafe bool Bridge_VideoFrameMatcher_FeedAndMatch(void* pHandle, Elnovex.XDL.VD.XFramePicture* frame, Elnovex.XDL.MT.XHomography* Hpre)
		{
			bool result = true;
			XMat3x3d xmat3x3d = null;
			if (this.m_context != null)
			{
				XFramePicture xframePicture = new XFramePicture(frame, false);
				xmat3x3d = null;
				result = this.m_context.Match(xframePicture, out xmat3x3d);
				if (result)
				{
					xmat3x3d.CopyTo((Elnovex.XDL.fb*)Hpre);
				}
			}

			GC.KeepAlive(this);
			return result;
		}

		/// <summary>
		///     The function called in overriden VideoFrameMatcher_Reset.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		private unsafe bool Bridge_VideoFrameMatcher_Reset(void* pHandle, [MarshalAs(UnmanagedType.U1)] bool bKeepLast)
		{
			IXVideoFrameMatchContext xvideoFrameMatchContext = this.m_context;
			bool result = true;
			if (xvideoFrameMatchContext != null)
			{
				result = xvideoFrameMatchContext.Reset(bKeepLast);
			}

			GC.KeepAlive(this);
			return result;
		}

		private unsafe Elnovex.XDL.VD.XVideoStabilizer* m_pNativeVidStab;

		private unsafe Elnovex.XDL.VD.XVideoFrameMatchContext* m_pNativeContextDefault;

		private unsafe Elnovex.XDL.VD.XVideoFrameMatchContext* m_pNativeContext;

		private XVideoChannel m_channel;

		private IXVideoFrameMatchContext m_context;

		private unsafe XVideoFrameMatcher_Event_Match_Inner OnMatch_Inner;

		private unsafe GCHandle gchMatchInner;

		private unsafe XVideoFrameMatcher_Event_FeedAndMatch_Inner OnFeedAndMatch_Inner;

		private unsafe GCHandle gchFeedAndMatchInner;

		private unsafe XVideoFrameMatcher_Event_Reset_Inner OnReset_Inner;

		private unsafe GCHandle gchResetInner;
	}
	/// <summary>
	///     A class to represent a mosaic parameters per video frame.
	/// </summary>
	public class XFrameMosaicParams
	{
		/// <summary>
		///     Frame presentation time in microseconds.
		/// </summary>
		public long PTS
		{
			get
			{
				return this.m_PTS;
			}
			set
			{
				this.m_PTS = value;
			}
		}

		/// <summary>
		///     Frame number in channel.
		/// </summary>
		public ulong Number
		{
			get
			{
				return this.m_Number;
			}
			set
			{
				this.m_Number = value;
			}
		}

		/// <summary>
		///     A 3x3 matrix to represent a transformation from frame image to mosaic image.
		/// </summary>
		public XMat3x3d FrameToMosaic
		{
			get
			{
				return this.m_FrameToMosaic;
			}
			set
			{
				this.m_FrameToMosaic = value;
			}
		}

		/// <summary>
		///     A 3x3 matrix to represent a transformation from mosaic image to frame image.
		/// </summary>
		public XMat3x3d MosaicToFrame
		{
			get
			{
				return this.m_MosaicToFrame;
			}
			set
			{
				this.m_MosaicToFrame = value;
			}
		}

		/// <summary>
		///     A transform parameter from FrameToMosaic method.
		/// </summary>
		public int OffsetX
		{
			get
			{
				return this.m_OffsetX;
			}
			set
			{
				this.m_OffsetX = value;
			}
		}

		/// <summary>
		///     A transform parameter from FrameToMosaic method.
		/// </summary>
		public int OffsetY
		{
			get
			{
				return this.m_OffsetY;
			}
			set
			{
				this.m_OffsetY = value;
			}
		}

		/// <summary>
		///     A transform parameter from FrameToMosaic method.
		/// </summary>
		public int Width
		{
			get
			{
				return this.m_Width;
			}
			set
			{
				this.m_Width = value;
			}
		}

		/// <summary>
		///     A transform parameter from FrameToMosaic method.
		/// </summary>
		public int Height
		{
			get
			{
				return this.m_Height;
			}
			set
			{
				this.m_Height = value;
			}
		}

		public XFrameMosaicParams()
		{
			// InvalidPts marks a frame whose time has not been set; the number starts at zero.
			this.m_PTS = XVideoChannel.InvalidPts;
			this.m_Number = 0UL;
			XMat3x3d xmat3x3d;
			XMat3x3d xmat3x3d2;
			// Both transforms start as identity, so a fresh record maps frame pixels to the mosaic
			// unchanged, with zero offsets and size.
			this.m_FrameToMosaic = (xmat3x3d2 = new XMat3x3d());
			xmat3x3d2.Identity();
			this.m_MosaicToFrame = (xmat3x3d = new XMat3x3d());
			xmat3x3d.Identity();
			this.m_OffsetX = 0;
			this.m_OffsetY = 0;
			this.m_Width = 0;
			this.m_Height = 0;
		}

		private long m_PTS;

		private ulong m_Number;

		private XMat3x3d m_FrameToMosaic;

		private XMat3x3d m_MosaicToFrame;

		private int m_OffsetX;

		private int m_OffsetY;

		private int m_Width;

		private int m_Height;
	}
}
