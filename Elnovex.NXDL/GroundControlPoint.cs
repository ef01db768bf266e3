/*
 * Holds one ground control point: a 2D image-space coordinate tied to a 3D reference-space
 * coordinate, with a used flag and an integer ID. The copy constructor builds new vertex objects
 * from the source. op_Assign copies the source's values field by field into the point's existing
 * vertices and returns the point, so calls can be chained. Disposal runs empty hooks and holds no
 * native state.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;

namespace Elnovex.NXDL
{
	/// <summary>
	/// A pair of image-space and reference-space coordinates. New points are marked as used, with
	/// ID 0.
	/// </summary>
	public class GroundControlPoint : IDisposable
	{

		private XVertex2d m_imgCoord;
		private XVertex3d m_refCoord;
		private bool m_bUsed;
		private int m_nID;

		/// <summary>
		/// The coordinate fields are copies of the source's vertices.
		/// </summary>
		public GroundControlPoint(GroundControlPoint a)
		{
			// A null source throws NullReferenceException here, while op_Assign treats null as a
			// no-op.
			this.m_nID = a.m_nID;
			this.m_imgCoord = new XVertex2d(a.m_imgCoord);
			this.m_refCoord = new XVertex3d(a.m_refCoord);
			this.m_bUsed = a.m_bUsed;
			GC.KeepAlive(this);
		}

		public GroundControlPoint()
		{
			this.m_bUsed = true;
			this.m_nID = 0;
			this.m_imgCoord = new XVertex2d();
			this.m_refCoord = new XVertex3d();
		}

		private void m_vDispose()
		{
		}

		private void m_vDisposeUnmanaged()
		{
		}

		[SpecialName]
		public GroundControlPoint op_Assign(GroundControlPoint a)
		{
			// Assigning from null leaves this point unchanged and returns it.
			if (a == null)
			{
				return this;
			}
			this.m_nID = a.m_nID;
			// Writes the x and y (and x, y, z below) components into this point's current vertex
			// objects instead of replacing them, so any holder of those vertices sees the new
			// values.
			this.m_imgCoord.x = a.m_imgCoord.x;
			this.m_imgCoord.y = a.m_imgCoord.y;
			this.m_refCoord.x = a.m_refCoord.x;
			this.m_refCoord.y = a.m_refCoord.y;
			this.m_refCoord.z = a.m_refCoord.z;
			this.m_bUsed = a.m_bUsed;
			GC.KeepAlive(this);
			return this;
		}

		public XVertex2d imgCoord
		{
			get
			{
				return this.m_imgCoord;
			}
			set
			{
				this.m_imgCoord = value;
			}
		}

		public XVertex3d refCoord
		{
			get
			{
				return this.m_refCoord;
			}
			set
			{
				this.m_refCoord = value;
			}
		}

		public bool Used
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return this.m_bUsed;
			}
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				this.m_bUsed = value;
			}
		}

		public int ID
		{
			get
			{
				return this.m_nID;
			}
			set
			{
				this.m_nID = value;
			}
		}

		[HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			// Both branches call hooks with empty bodies, so Dispose only suppresses finalization.
			if (disposing)
			{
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
