/*
 * Abstract base for a frame filter that a native video channel calls back into. The native side
 * calls FilterProcess_Inner and CleanUp_Inner, and these pass the call on to the FilterProcess and
 * CleanUp that a subclass writes. SetVideoChannel attaches m_pNative to the native channel, and
 * all processing is tied to whichever channel is current. Bypass reads and writes state through
 * m_pNative, which CleanUp_Inner can clear.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;


namespace Elnovex.NXDL.NXVideo
{
	public abstract partial class XVideoFrameFilter : System.IDisposable
	{
		protected unsafe Elnovex.XDL.VD.XVideoFrameFilter* m_pNative;

		[return: MarshalAsAttribute(UnmanagedType.U1)]
		public abstract bool FilterProcess(IntPtr queueFrameIn, IntPtr queueFrameOut, int finalQueueSize);

		public abstract void CleanUp();

		[return: MarshalAsAttribute(UnmanagedType.U1)]
		private unsafe bool FilterProcess_Inner(Elnovex.XDL.VD.XVideoChannel* pChannel, Elnovex.XDL.ez* pQueueIn, Elnovex.XDL.ez* pQueueOut, int nFinalQueueSize)
		{
			// A call is only passed on when pChannel is the native pointer of the current channel.
			// After SetVideoChannel moves from channel A to B, a call that still comes from A
			// returns false and never reaches FilterProcess.
			XVideoChannel videoChannel = m_videoChannel;
			if (videoChannel != null)
			{
				Elnovex.XDL.VD.XVideoChannel* nativeChannel = videoChannel.GetNativeChannel();
				if (nativeChannel == pChannel)
				{
					bool result = FilterProcess(new IntPtr((void*)pQueueIn), new IntPtr((void*)pQueueOut), nFinalQueueSize);
					GC.KeepAlive(this);
					return result;
				}
			}
			return false;
		}

		private unsafe void CleanUp_Inner([MarshalAsAttribute(UnmanagedType.U1)] bool bDeleted)
		{
			// CleanUp always runs. m_pNative is cleared only when bDeleted is true, and after that
			// Bypass returns false and its setter does nothing.
			CleanUp();
			if (bDeleted)
			{
				m_pNative = null;
			}
		}

		private XVideoFrameFilter_ProcessInner _ProcessInner;

		private GCHandle gchProcessInner;

		private XVideoFrameFilter_CleanUpInner _CleanUpInner;

		private GCHandle gchCleanUpInner;

		public unsafe void SetVideoChannel(XVideoChannel channel)
		{
			XVideoChannel videoChannel;
			// Setting the current channel again does nothing. A new channel first detaches
			// m_pNative from the old native channel and then attaches it to the new one. Passing
			// null detaches it and clears m_videoChannel.
			if (channel != null)
			{
				videoChannel = m_videoChannel;
				if (videoChannel != channel)
				{
					if (videoChannel != null)
					{
						Elnovex.XDL.VD.XVideoChannel* val = videoChannel.GetNativeChannel();
						if (val != null)
						{
							global::Module1.iie(val, m_pNative);
						}
					}
					m_videoChannel = channel;
					Elnovex.XDL.VD.XVideoChannel* nativeChannel = channel.GetNativeChannel();
					if (nativeChannel != null)
					{
						global::Module1.ilg(nativeChannel, m_pNative);
					}
				}
				return;
			}
			videoChannel = m_videoChannel;
			if (videoChannel != null)
			{
				Elnovex.XDL.VD.XVideoChannel* nativeChannel2 = videoChannel.GetNativeChannel();
				if (nativeChannel2 != null)
				{
					global::Module1.iie(nativeChannel2, m_pNative);
				}
				m_videoChannel = null;
			}
		}

		protected XVideoChannel m_videoChannel;

		public unsafe bool Bypass
		{
			[return: MarshalAsAttribute(UnmanagedType.U1)]
			get
			{
				bool result = false;
				Elnovex.XDL.VD.XVideoFrameFilter* pNative = m_pNative;
				// A null m_pNative makes the getter return false without calling into native code.
				result = (pNative != null) && global::Module1.jaa(pNative);
				GC.KeepAlive(this);
				return result;
			}
			[param: MarshalAsAttribute(UnmanagedType.U1)]
			set
			{
				Elnovex.XDL.VD.XVideoFrameFilter* pNative = m_pNative;
				if (pNative != null)
				{
					global::Module1.izz(pNative, value);
				}
				GC.KeepAlive(this);
			}
		}

		[HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose([MarshalAsAttribute(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				DisposeManaged();
			}
			else
			{
				DisposeNative();
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
			GC.KeepAlive(this);
		}

		private void DisposeManaged()
		{
			DisposeNative();
		}

		/// <summary>
		/// Matches FilterProcess_Inner and CleanUp_Inner below, with both bool values marshalled as
		/// one byte.
		/// </summary>
		[return: MarshalAsAttribute(UnmanagedType.U1)]
		private unsafe delegate bool XVideoFrameFilter_ProcessInner(Elnovex.XDL.VD.XVideoChannel* pChannel, Elnovex.XDL.ez* pQueueIn, Elnovex.XDL.ez* pQueueOut, int nFinalQueueSize);

		private delegate void XVideoFrameFilter_CleanUpInner([MarshalAsAttribute(UnmanagedType.U1)] bool bDeleted);
	}
}
