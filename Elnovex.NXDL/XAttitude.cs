/*
 * Holds an orientation as three XAngle values for yaw, pitch and roll, each readable and
 * replaceable through its property. Disposal walks the three angles and disposes whichever of them
 * implement IDisposable, and both values of the disposing flag lead to that same routine.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;

namespace Elnovex.NXDL
{
	public class XAttitude : IDisposable
	{

		private XAngle m_yaw;
		private XAngle m_pitch;
		private XAngle m_roll;

		public XAngle yaw
		{
			get
			{
				return this.m_yaw;
			}
			set
			{
				this.m_yaw = value;
			}
		}

		public XAngle pitch
		{
			get
			{
				return this.m_pitch;
			}
			set
			{
				this.m_pitch = value;
			}
		}

		public XAngle roll
		{
			get
			{
				return this.m_roll;
			}
			set
			{
				this.m_roll = value;
			}
		}

		/// <summary>
		/// Builds new angles from the radians of the arguments, so later changes to y, p or r do
		/// not reach this attitude.
		/// </summary>
		public XAttitude(XAngle y, XAngle p, XAngle r)
		{
			this.m_yaw = new XAngle(y.rad);
			this.m_pitch = new XAngle(p.rad);
			this.m_roll = new XAngle(r.rad);
		}

		public XAttitude()
		{
			this.m_yaw = new XAngle();
			this.m_pitch = new XAngle();
			this.m_roll = new XAngle();
		}

		private void m_vDispose()
		{
			this.m_vDisposeUnmanaged();
		}

		private void m_vDisposeUnmanaged()
		{
			// The as-casts let any angle that does not implement IDisposable be skipped rather
			// than throw.
			IDisposable mYaw = this.m_yaw as IDisposable;
			if (mYaw != null)
			{
				mYaw.Dispose();
			}
			IDisposable mPitch = this.m_pitch as IDisposable;
			if (mPitch != null)
			{
				mPitch.Dispose();
			}
			IDisposable mRoll = this.m_roll as IDisposable;
			if (mRoll != null)
			{
				mRoll.Dispose();
			}
			GC.KeepAlive(this);
		}

		[HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				this.m_vDisposeUnmanaged();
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
