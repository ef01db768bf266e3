using System;

namespace Elnovex.NXDL.NRS
{
	/// <summary>
	/// The composites a native layer shows; the layer owns the manager, this wrapper only uses it.
	/// </summary>
	public class XDMCompManager
	{
		internal unsafe Elnovex.XDL.RS.XDMCompManager* m_pManager;

		/// <summary>
		/// A zero IntPtr gives a manager that adds nothing and hits nothing.
		/// </summary>
		public unsafe XDMCompManager(IntPtr manager)
		{
			m_pManager = (Elnovex.XDL.RS.XDMCompManager*)manager.ToPointer();
		}

		/// <summary>
		/// The composite whose shown bands all hold the world point (x, y), the last added where
		/// several do; null where none does. The result wraps the composite and does not free it.
		/// </summary>
		public unsafe XDMComposite HitTest(double x, double y)
		{
			Elnovex.XDL.RS.XDMComposite* pComp = (m_pManager != null) ? Module1.HitTestCompManager(m_pManager, x, y) : null;
			GC.KeepAlive(this);
			return (pComp != null) ? new XDMComposite(new IntPtr((void*)pComp)) : null;
		}

		/// <summary>
		/// False for no manager or no composite. The composite is kept alive from then on, as the
		/// native layer holds it. The ref parameter is only read.
		/// </summary>
		public unsafe bool AddXDMComposite(ref XDMComposite pComposite)
		{
			if (m_pManager == null || pComposite == null || pComposite.m_pComp == null)
			{
				return false;
			}
			Module1.AddCompManagerComposite(m_pManager, pComposite.m_pComp);
			Xfn.AddToGCArray(pComposite, new IntPtr((void*)m_pManager), false);
			GC.KeepAlive(this);
			return true;
		}
	}
}
