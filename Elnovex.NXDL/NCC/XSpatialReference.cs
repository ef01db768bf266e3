using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using Elnovex.XDL;
using Elnovex.XDL.CC;

namespace Elnovex.NXDL.NCC
{
	/// <summary>
	/// A spatial reference: its coordinate type and, once defined from an EPSG code, WKT or a
	/// well-known name, the coordinate system that transforms use. The import and export methods
	/// return 0 on success and a non-zero error otherwise, leaving the reference as it was.
	/// </summary>
	public class XSpatialReference : IDisposable
	{
		/// <summary>
		/// The native block; freed on Dispose only while this wrapper owns it (see SetSR).
		/// </summary>
		internal unsafe Elnovex.XDL.CC.XSpatialReference* nativePointer;

		private bool m_bOwner;

		/// <summary>
		/// An empty reference: PIXEL, no coordinate system.
		/// </summary>
		public unsafe XSpatialReference()
		{
			this.nativePointer = (Elnovex.XDL.CC.XSpatialReference*)XdlNative.Allocate(8ul);
			this.m_bOwner = true;
			GC.KeepAlive(this);
		}

		/// <summary>
		/// A copy of the native reference at pSR, which stays with its owner.
		/// </summary>
		public unsafe XSpatialReference(IntPtr pSR) : this()
		{
			CcNative.SRCopy(this.nativePointer, (Elnovex.XDL.CC.XSpatialReference*)pSR.ToPointer());
			GC.KeepAlive(this);
		}

		~XSpatialReference()
		{
			this.Dispose(false);
		}

		public XSpatialReference Clone()
		{
			XSpatialReference sr = new XSpatialReference(this.NativePtr);
			GC.KeepAlive(this);
			return sr;
		}

		/// <summary>
		/// Points this wrapper at the native reference pSR, which stays with its owner: later
		/// changes through either side are seen by both. A block this wrapper owned is freed.
		/// </summary>
		public unsafe void SetSR(IntPtr pSR)
		{
			this.m_vDisposeUnmanaged();
			this.nativePointer = (Elnovex.XDL.CC.XSpatialReference*)pSR.ToPointer();
			GC.KeepAlive(this);
		}

		/// <summary>
		/// Set by the imports from the system they define; setting it changes only the type.
		/// </summary>
		public unsafe eCoordType CoordType
		{
			get
			{
				eCoordType type = (eCoordType)CcNative.SRGetCoordType(this.nativePointer);
				GC.KeepAlive(this);
				return type;
			}
			set
			{
				CcNative.SRSetCoordType(this.nativePointer, (int)value);
				GC.KeepAlive(this);
			}
		}

		/// <summary>
		/// Whether the coordinate system is geographic, whatever CoordType says.
		/// </summary>
		public unsafe bool IsGeographic()
		{
			bool geographic = CcNative.SRIsGeographic(this.nativePointer);
			GC.KeepAlive(this);
			return geographic;
		}

		/// <summary>
		/// Whether both have the same coordinate system parameters; names are not compared.
		/// </summary>
		public unsafe bool IsSame(XSpatialReference other)
		{
			bool same = other != null && CcNative.SRIsSame(this.nativePointer, other.nativePointer);
			GC.KeepAlive(other);
			GC.KeepAlive(this);
			return same;
		}

		/// <summary>
		/// "WGS84" only.
		/// </summary>
		public unsafe int SetWellKnownGeogCS(string name)
		{
			int err = CcNative.SRSetWellKnownGeogCS(this.nativePointer, name);
			GC.KeepAlive(this);
			return err;
		}

		/// <summary>
		/// 4326 (WGS84), 326xx and 327xx (WGS84 UTM north and south) and 3857 (Web Mercator);
		/// other codes are refused.
		/// </summary>
		public unsafe int importFromEPSG(int code)
		{
			int err = CcNative.SRImportFromEPSG(this.nativePointer, code);
			GC.KeepAlive(this);
			return err;
		}

		public unsafe int importFromWkt(string wkt)
		{
			int err = CcNative.SRImportFromWkt(this.nativePointer, wkt);
			GC.KeepAlive(this);
			return err;
		}

		/// <summary>
		/// One-line WKT into wkt; with no coordinate system wkt is left as it was.
		/// </summary>
		public unsafe int exportToWkt(ref string wkt)
		{
			int err = CcNative.SRExportToWkt(this.nativePointer, ref wkt, false);
			GC.KeepAlive(this);
			return err;
		}

		/// <summary>
		/// As exportToWkt, with each nested element on its own indented line.
		/// </summary>
		public unsafe int exportToPrettyWkt(ref string wkt)
		{
			int err = CcNative.SRExportToWkt(this.nativePointer, ref wkt, true);
			GC.KeepAlive(this);
			return err;
		}

		public unsafe IntPtr NativePtr
		{
			get
			{
				IntPtr p = new IntPtr((void*)this.nativePointer);
				GC.KeepAlive(this);
				return p;
			}
		}

		private unsafe void m_vDisposeUnmanaged()
		{
			if (this.m_bOwner)
			{
				XdlNative.Free(this.nativePointer, 8ul);
			}
			this.nativePointer = null;
			this.m_bOwner = false;
		}

		[HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			this.m_vDisposeUnmanaged();
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
			GC.KeepAlive(this);
		}
	}
}
