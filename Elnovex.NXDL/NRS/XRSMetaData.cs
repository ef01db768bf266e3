/*
 * Manages three native objects: metadata, SAR parameters and an orbit. Each constructor allocates
 * a fixed-size block and passes it to a Module1 routine. The two IntPtr constructors then copy
 * from a given native object, but only when that pointer is non-zero. Both Dispose() and the
 * finalizer reach ReleaseNative, so the block is still freed if Dispose is never called, and
 * Dispose() suppresses the finalizer. XSarParameters and XOrbit release by resetting, deleting
 * with the allocation size and nulling the pointer, after which their members return zero, false
 * or do nothing.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using Elnovex.NXDL.NSM;

namespace Elnovex.NXDL.NRS
{
	public partial class XRSMetaData : IDisposable
	{
		/// <summary>
		/// Null when AllocateMemory returned null.
		/// </summary>
		internal unsafe Elnovex.XDL.RS.XRSMetaData* m_pMetaData;

		public unsafe XRSMetaData()
		{
			Elnovex.XDL.RS.XRSMetaData* memory = (Elnovex.XDL.RS.XRSMetaData*)Module1.AllocateMemory(144ul);
			bool created = false;
			Elnovex.XDL.RS.XRSMetaData* native;
			try
			{
				native = ((memory != null) ? Module1.CloneMetaData(memory) : null);
				created = true;
			}
			finally
			{
				if (!created)
				{
					Module1.delete(memory, 144ul);
				}
			}
			m_pMetaData = native;
			GC.KeepAlive(this);
		}

		~XRSMetaData()
		{
			Dispose(false);
		}

		private void DisposeCore()
		{
			ReleaseNative();
		}

		/// <summary>
		/// These three short forms pass "BASIC" as the extra argument to their fuller overloads, so
		/// all of them use that same value.
		/// </summary>
		public string[] GetKeyList()
		{
			return GetKeyList("BASIC");
		}

		public string GetValue(string strKey)
		{
			return GetValue(strKey, "BASIC");
		}

		public void SetValue(string strKey, string strValue)
		{
			SetValue(strKey, strValue, "BASIC");
		}

		/// <summary>
		/// Both paths end in ReleaseNative: true goes through DisposeCore, and false, which comes
		/// from the finalizer, calls it directly.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool A_0)
		{
			if (A_0)
			{
				DisposeCore();
				return;
			}
			ReleaseNative();
		}

		/// <summary>
		/// SuppressFinalize keeps the finalizer from running again after an explicit Dispose.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
			GC.KeepAlive(this);
		}
	}
	public class XSarParameters : IDisposable
	{
		internal unsafe Elnovex.XDL.RS.XSarParameters* m_pSarParameters;

		/// <summary>
		/// Builds a fresh native object. If the pointer passed in is not zero, CopySarParameters
		/// is then called with the new object and the pointed-to one. A zero pointer leaves the
		/// defaults in place.
		/// </summary>
		public unsafe XSarParameters(IntPtr sarParameters)
		{
			Elnovex.XDL.RS.XSarParameters* memory = (Elnovex.XDL.RS.XSarParameters*)Module1.AllocateMemory(2792ul);
			bool created = false;
			Elnovex.XDL.RS.XSarParameters* native;
			try
			{
				native = ((memory != null) ? Module1.CloneSarParameters(memory) : null);
				created = true;
			}
			finally
			{
				if (!created)
				{
					Module1.delete(memory, 2792ul);
				}
			}
			m_pSarParameters = native;
			if (sarParameters.ToPointer() != null)
			{
				Module1.CopySarParameters(m_pSarParameters, (Elnovex.XDL.RS.XSarParameters*)sarParameters.ToPointer());
			}
			GC.KeepAlive(this);
		}

		public unsafe XSarParameters()
		{
			Elnovex.XDL.RS.XSarParameters* memory = (Elnovex.XDL.RS.XSarParameters*)Module1.AllocateMemory(2792ul);
			bool created = false;
			Elnovex.XDL.RS.XSarParameters* native;
			try
			{
				native = ((memory != null) ? Module1.CloneSarParameters(memory) : null);
				created = true;
			}
			finally
			{
				if (!created)
				{
					Module1.delete(memory, 2792ul);
				}
			}
			m_pSarParameters = native;
			GC.KeepAlive(this);
		}

		~XSarParameters()
		{
			Dispose(false);
		}

		private void DisposeCore()
		{
			ReleaseNative();
		}

		/// <summary>
		/// Calls ResetSarParameters before delete, with the same 2792 used at allocation, then
		/// nulls the pointer, so a second Dispose or a later finalizer finds null and does nothing.
		/// </summary>
		private unsafe void ReleaseNative()
		{
			Elnovex.XDL.RS.XSarParameters* native;
			Elnovex.XDL.RS.XSarParameters* pSarParameters = m_pSarParameters;
			if (pSarParameters != null)
			{
				native = pSarParameters;
				Module1.ResetSarParameters(native);
				Module1.delete(native, 2792ul);
				m_pSarParameters = null;
			}
		}

		/// <summary>
		/// Zero once released or if allocation failed; passing that zero to XSarParameters(IntPtr)
		/// gives an object with defaults only, because a zero pointer skips the copy.
		/// </summary>
		public unsafe IntPtr DataPtr
		{
			get
			{
				IntPtr result = ((m_pSarParameters == null) ? new IntPtr(0) : new IntPtr(m_pSarParameters));
				GC.KeepAlive(this);
				return result;
			}
		}

		[HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool A_0)
		{
			if (A_0)
			{
				DisposeCore();
				return;
			}
			ReleaseNative();
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
			GC.KeepAlive(this);
		}
	}
	public partial class XOrbit : IDisposable
	{
		internal unsafe Elnovex.XDL.RS.XOrbit* m_pOrbit;

		/// <summary>
		/// Allocates 222040 bytes and calls CloneOrbit, then calls CopyOrbit from the given pointer
		/// only if it is non-zero, as the XSarParameters constructor does.
		/// </summary>
		public unsafe XOrbit(IntPtr orbit)
		{
			Elnovex.XDL.RS.XOrbit* memory = (Elnovex.XDL.RS.XOrbit*)Module1.AllocateMemory(222040ul);
			bool created = false;
			Elnovex.XDL.RS.XOrbit* native;
			try
			{
				native = ((memory != null) ? Module1.CloneOrbit(memory) : null);
				created = true;
			}
			finally
			{
				if (!created)
				{
					Module1.delete(memory, 222040ul);
				}
			}
			m_pOrbit = native;
			if (orbit.ToPointer() != null)
			{
				Module1.CopyOrbit(m_pOrbit, (Elnovex.XDL.RS.XOrbit*)orbit.ToPointer());
			}
			GC.KeepAlive(this);
		}

		public unsafe XOrbit()
		{
			Elnovex.XDL.RS.XOrbit* memory = (Elnovex.XDL.RS.XOrbit*)Module1.AllocateMemory(222040ul);
			bool created = false;
			Elnovex.XDL.RS.XOrbit* native;
			try
			{
				native = ((memory != null) ? Module1.CloneOrbit(memory) : null);
				created = true;
			}
			finally
			{
				if (!created)
				{
					Module1.delete(memory, 222040ul);
				}
			}
			m_pOrbit = native;
			GC.KeepAlive(this);
		}

		~XOrbit()
		{
			Dispose(false);
		}

		private void DisposeCore()
		{
			ReleaseNative();
		}

		private unsafe void ReleaseNative()
		{
			Elnovex.XDL.RS.XOrbit* native;
			Elnovex.XDL.RS.XOrbit* pOrbit = m_pOrbit;
			if (pOrbit != null)
			{
				native = pOrbit;
				Module1.ResetOrbit(native);
				Module1.delete(native, 222040ul);
				m_pOrbit = null;
			}
		}

		/// <summary>
		/// Forwards to the five-argument overload with true as the last argument.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool GetState(double t, out XVertex3d pos, out XVertex3d vel, out XVertex3d acc)
		{
			return GetState(t, out pos, out vel, out acc, true);
		}

		/// <summary>
		/// Returns whether Module1.IsOrbitTimeValid reports true for t, and false when there is no
		/// native orbit. Any exception, including the corrupted-state ones that
		/// HandleProcessCorruptedStateExceptions lets this catch see, is printed to the console and
		/// turned into false.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool SetKLOKHI(double t)
		{
			bool expected = true;
			Elnovex.XDL.RS.XOrbit* pOrbit = m_pOrbit;
			if (pOrbit == null)
			{
				return false;
			}
			try
			{
				return Module1.IsOrbitTimeValid(pOrbit, t) == expected;
			}
			catch
			{
				Console.WriteLine("   [XDL exception] XOrbit::SetKLOKHI()");
				return false;
			}
		}

		/// <summary>
		/// Reads 0 when there is no native orbit, and the setter then does nothing, so reading back
		/// after a set can still give 0.
		/// </summary>
		public unsafe int DegreeOfModeling
		{
			get
			{
				Elnovex.XDL.RS.XOrbit* pOrbit = m_pOrbit;
				if (pOrbit == null)
				{
					return 0;
				}
				int degree = Module1.GetOrbitDegree(pOrbit);
				GC.KeepAlive(this);
				return degree;
			}
			set
			{
				Elnovex.XDL.RS.XOrbit* pOrbit = m_pOrbit;
				if (pOrbit != null)
				{
					Module1.SetOrbitDegree(pOrbit, value);
					GC.KeepAlive(this);
				}
			}
		}

		public unsafe IntPtr DataPtr
		{
			get
			{
				IntPtr result = ((m_pOrbit == null) ? new IntPtr(0) : new IntPtr(m_pOrbit));
				GC.KeepAlive(this);
				return result;
			}
		}

		[HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool A_0)
		{
			if (A_0)
			{
				DisposeCore();
				return;
			}
			ReleaseNative();
		}

		/// <summary>
		/// Release happens once: ReleaseNative nulls m_pOrbit and SuppressFinalize stops the
		/// finalizer from repeating it.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
			GC.KeepAlive(this);
		}
	}
}
