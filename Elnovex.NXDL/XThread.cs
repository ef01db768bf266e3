/*
 * Runs a job on two managed threads around a 16-byte native block through which native code
 * reports progress. Resume starts a check thread, which polls the block every 10 milliseconds and
 * raises OnPercent on each change, and a process thread, which runs Process: it asks the OnProcess
 * handler for a result, raises OnSuccess or OnFail, then calls Terminate. m_bTerminated is shared
 * by both threads and is the check loop's run condition. Terminate and disposal stop the native
 * side first and then the managed threads, and disposal also frees the block.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace Elnovex.NXDL
{
	public partial class XThread : IDisposable
	{

		protected Thread m_CheckThread;
		protected Thread m_ProcessThread;

		/// <summary>
		/// Last percent raised; it starts at 0, so a first native reading of 0 raises no event.
		/// </summary>
		protected int m_nPercent;
		protected unsafe Elnovex.XDL.XThread* m_pPercentThread;

		private bool m_bTerminated;

		private XThreadMessagePercent m_OnPercentEvent;

		private XThreadMessageSuccess m_OnSuccessEvent;

		private XThreadMessageFail m_OnFailEvent;

		private XThreadProcess m_OnProcessEvent;

		public bool Terminated
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return this.m_bTerminated;
			}
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				this.m_bTerminated = value;
			}
		}

		/// <summary>
		/// Allocates the native percent block, 16 bytes, that native processes report into.
		/// </summary>
		public unsafe XThread()
		{
			this.m_pPercentThread = (Elnovex.XDL.XThread*)Module1.@new(16ul);
			// Starting as terminated keeps CheckProcess from looping before Resume clears the
			// flag.
			this.m_bTerminated = true;
		}

		private void m_vDispose()
		{
			this.m_vDisposeUnmanaged();
		}

		/// <summary>
		/// Stops the threads, then frees the native block once.
		/// </summary>
		private unsafe void m_vDisposeUnmanaged()
		{
			Elnovex.XDL.XThread* _pPercentThread = this.m_pPercentThread;
			if (_pPercentThread != null)
			{
				// Both threads are read before Terminate, which sets these fields to null.
				Thread process = this.m_ProcessThread;
				Thread check = this.m_CheckThread;
				this.Terminate();
				// The threads read and write the block until they end: free it only after.
				if (process != null && process != Thread.CurrentThread)
				{
					process.Join();
				}
				if (check != null && check != Thread.CurrentThread)
				{
					check.Join();
				}
				Module1.delete((void*)_pPercentThread, 16ul);
			}
			// Clearing the pointer makes CheckProcess, Resume, Terminate, SetThreadStop and
			// Priority find no block and skip their native calls.
			this.m_pPercentThread = null;
		}

		/// <summary>
		/// Runs on the check thread until the job is terminated: raises OnPercent each time the
		/// native percent changes.
		/// </summary>
		protected unsafe void CheckProcess()
		{
			while (!this.m_bTerminated)
			{
				Elnovex.XDL.XThread* _pPercentThread = this.m_pPercentThread;
				if (_pPercentThread == null)
				{
					break;
				}
				int percent = Module1.GetThreadPercent(_pPercentThread);
				if (percent != this.m_nPercent)
				{
					this.m_nPercent = percent;
					this.raise_OnPercent(this, percent);
				}
				// The 10 ms sleep sets the polling rate; a change that comes and goes within one
				// interval is not reported.
				Thread.Sleep(10);
			}
		}

		public unsafe uint Resume()
		{
			Thread thread;
			Thread mCheckThread;
			Elnovex.XDL.XThread* _pPercentThread = this.m_pPercentThread;
			if (_pPercentThread == null)
			{
				// Without a block nothing starts and 0 is returned.
				this.m_bTerminated = true;
				return 0;
			}
			// The flag must be cleared before the check thread starts, or CheckProcess would see
			// it set and return at once.
			this.m_bTerminated = false;
			bool resumed = Module1.ResumeThread(_pPercentThread);
			mCheckThread = this.m_CheckThread;
			// Any threads left from an earlier run are aborted and replaced, so each Resume runs
			// with one fresh pair.
			if (mCheckThread != null && mCheckThread.IsAlive)
			{
				mCheckThread.Abort();
			}
			this.m_CheckThread = null;
			thread = this.m_ProcessThread;
			if (thread != null && thread.IsAlive)
			{
				thread.Abort();
			}
			this.m_ProcessThread = null;
			if (this.m_CheckThread == null)
			{
				Thread mCheckThread1 = new Thread(new ThreadStart(this.CheckProcess));
				this.m_CheckThread = mCheckThread1;
				mCheckThread1.Start();
			}
			if (this.m_ProcessThread == null)
			{
				Thread mProcessThread1 = new Thread(new ThreadStart(this.Process));
				this.m_ProcessThread = mProcessThread1;
				mProcessThread1.Start();
			}
			GC.KeepAlive(this);
			// The threads start whatever the native resume reported; only the return value carries
			// that result, 1 for success and 0 otherwise.
			return resumed ? 1u : 0u;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool Terminate()
		{
			Thread mProcessThread;
			Thread thread;
			Elnovex.XDL.XThread* _pPercentThread = this.m_pPercentThread;
			// When there is no block or the native stop fails, the flag and both threads are left
			// as they were and false is returned.
			if (_pPercentThread == null || !Module1.StopThread(_pPercentThread))
			{
				return false;
			}
			else
			{
				this.m_bTerminated = true;
				thread = this.m_CheckThread;
				if (thread != null && thread.IsAlive)
				{
					thread.Abort();
				}
				this.m_CheckThread = null;
				mProcessThread = this.m_ProcessThread;
				// Process calls this when it ends; the process thread then ends by itself rather
				// than aborting itself.
				if (mProcessThread != null && mProcessThread.IsAlive && mProcessThread != Thread.CurrentThread)
				{
					mProcessThread.Abort();
				}
				this.m_ProcessThread = null;
				return true;
			}
		}

		public unsafe void SetThreadStop()
		{
			Elnovex.XDL.XThread* _pPercentThread = this.m_pPercentThread;
			if (_pPercentThread != null)
			{
				// Only the native side is asked to stop; the result is ignored, and the managed
				// threads and the flag are untouched.
				Module1.StopThread(_pPercentThread);
			}
			GC.KeepAlive(this);
		}

		public uint GetThreadID()
		{
			Thread mProcessThread = this.m_ProcessThread;
			if (mProcessThread == null)
			{
				GC.KeepAlive(this);
				return 0;
			}
			int managedThreadId = mProcessThread.ManagedThreadId;
			// This is the managed thread id of the process thread, not an operating-system id; 0
			// means there is no process thread.
			uint threadId = (uint)managedThreadId;
			GC.KeepAlive(this);
			return threadId;
		}

		public unsafe IntPtr GetPercentThread()
		{
			// Exposes the block's address for native callers; it is IntPtr.Zero once disposal has
			// cleared it.
			IntPtr intPtr = new IntPtr((void*)this.m_pPercentThread);
			IntPtr pPercentThread = intPtr;
			GC.KeepAlive(this);
			return pPercentThread;
		}

		public virtual void Process()
		{
			XThreadMessageFail mOnFailEvent;
			// With no OnProcess handler the result is false, so the job reports failure.
			if (this.raise_OnProcess(this))
			{
				XThreadMessageSuccess mOnSuccessEvent = this.m_OnSuccessEvent;
				if (mOnSuccessEvent != null)
				{
					mOnSuccessEvent(this);
				}
			}
			else
			{
				mOnFailEvent = this.m_OnFailEvent;
				if (mOnFailEvent != null)
				{
					mOnFailEvent(this);
				}
			}
			// When the native stop succeeds, Terminate ends the check thread and clears both
			// thread fields, closing the job.
			this.Terminate();
		}

		/// <summary>
		/// Raises OnSuccess on the caller's thread, outside the process flow.
		/// </summary>
		public void SendMessageSuccess()
		{
			XThreadMessageSuccess mOnSuccessEvent = this.m_OnSuccessEvent;
			if (mOnSuccessEvent != null)
			{
				mOnSuccessEvent(this);
			}
		}

		public void SendMessageFail()
		{
			XThreadMessageFail mOnFailEvent = this.m_OnFailEvent;
			if (mOnFailEvent != null)
			{
				mOnFailEvent(this);
			}
		}

		public event XThreadMessagePercent OnPercent
		{
			// The synchronized accessors lock the instance, so concurrent subscriptions cannot
			// lose one another's handlers.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				this.m_OnPercentEvent = (XThreadMessagePercent)Delegate.Combine(this.m_OnPercentEvent, value);
				GC.KeepAlive(this);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				this.m_OnPercentEvent = (XThreadMessagePercent)Delegate.Remove(this.m_OnPercentEvent, value);
				GC.KeepAlive(this);
			}
		}

		[SpecialName]
		protected void raise_OnPercent(XThread value0, int value1)
		{
			// Copying the delegate to a local keeps a concurrent remove from nulling it between
			// the check and the call.
			XThreadMessagePercent mOnPercentEvent = this.m_OnPercentEvent;
			if (mOnPercentEvent != null)
			{
				mOnPercentEvent(value0, value1);
			}
		}

		public event XThreadMessageSuccess OnSuccess
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				this.m_OnSuccessEvent = (XThreadMessageSuccess)Delegate.Combine(this.m_OnSuccessEvent, value);
				GC.KeepAlive(this);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				this.m_OnSuccessEvent = (XThreadMessageSuccess)Delegate.Remove(this.m_OnSuccessEvent, value);
				GC.KeepAlive(this);
			}
		}

		[SpecialName]
		protected void raise_OnSuccess(XThread value0)
		{
			XThreadMessageSuccess mOnSuccessEvent = this.m_OnSuccessEvent;
			if (mOnSuccessEvent != null)
			{
				mOnSuccessEvent(value0);
			}
		}

		public event XThreadMessageFail OnFail
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				this.m_OnFailEvent = (XThreadMessageFail)Delegate.Combine(this.m_OnFailEvent, value);
				GC.KeepAlive(this);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				this.m_OnFailEvent = (XThreadMessageFail)Delegate.Remove(this.m_OnFailEvent, value);
				GC.KeepAlive(this);
			}
		}

		[SpecialName]
		protected void raise_OnFail(XThread value0)
		{
			XThreadMessageFail mOnFailEvent = this.m_OnFailEvent;
			if (mOnFailEvent != null)
			{
				mOnFailEvent(value0);
			}
		}

		public event XThreadProcess OnProcess
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				this.m_OnProcessEvent = (XThreadProcess)Delegate.Combine(this.m_OnProcessEvent, value);
				GC.KeepAlive(this);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				this.m_OnProcessEvent = (XThreadProcess)Delegate.Remove(this.m_OnProcessEvent, value);
				GC.KeepAlive(this);
			}
		}

		[SpecialName]
		[return: MarshalAs(UnmanagedType.U1)]
		protected bool raise_OnProcess(XThread value0)
		{
			XThreadProcess mOnProcessEvent = this.m_OnProcessEvent;
			if (mOnProcessEvent == null)
			{
				GC.KeepAlive(this);
				return false;
			}
			// With several handlers, the delegate call returns the last handler's result.
			bool flag = mOnProcessEvent(value0);
			GC.KeepAlive(this);
			return flag;
		}

		public unsafe eThreadPriority Priority
		{
			set
			{
				Elnovex.XDL.XThread* nums = this.m_pPercentThread;
				Elnovex.XDL.XThread* nums1 = nums;
				if (nums != null)
				{
					// The enum is passed as its integer value; when there is no block, setting it
					// has no effect.
					Module1.SetThreadPriority(nums1, (int)value);
				}
				GC.KeepAlive(this);
			}
		}

		[HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				// Both branches end in m_vDisposeUnmanaged, since m_vDispose only forwards to it.
				this.m_vDispose();
			}
			else
			{
				this.m_vDisposeUnmanaged();
			}
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
			GC.KeepAlive(this);
		}
	}
}
