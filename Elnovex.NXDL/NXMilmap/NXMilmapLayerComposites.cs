/*
 * Wraps a native composites layer as a render layer. Initialize allocates 832 bytes, constructs
 * the native layer in place, keeps it both as the m_pLayer handle and the typed m_pLayer2 pointer,
 * and wraps its composite manager; until then the other public methods return false or null.
 * Adding and hit-testing composites go through that manager, and disposal drops only its reference
 * before the base class runs.
 */
using System;
using Elnovex.NXDL.NGR;
using Elnovex.NXDL.NRS;
using Elnovex.XDL.MILMAP;

namespace Elnovex.NXDL.NXMilmap
{
public class NXMilmapLayerComposites : NXRenderLayer
{
	public unsafe NXMilmapLayerComposites()
	{
		m_pLayer = new IntPtr(0);
		m_pLayer2 = null;
		m_XDMCompManager = null;
	}

	private void ReleaseManaged()
	{
		ReleaseCompManager();
	}

	private void ReleaseCompManager()
	{
		m_XDMCompManager = null;
	}

	public override unsafe bool Initialize()
	{
		// In design mode nothing native is created, so m_pLayer2 stays null.
		if (Xfn.DesignMode)
		{
			GC.KeepAlive(this);
			return false;
		}
		XMilmapLayerComposites* p;
		XMilmapLayerComposites* memory = (XMilmapLayerComposites*)NativeMethods.New(832);
		bool constructed = false;
		try
		{
			if (memory != null)
			{
				p = XMilmapLayerComposites.ConstructInPlace(memory);
			}
			else
			{
				p = null;
			}
			constructed = true;
		}
		finally
		{
			// If construction throws, constructed stays false and the 832 bytes are freed before
			// the exception propagates.
			if (!constructed)
			{
				NativeMethods.Delete(memory, 832);
			}
		}
		m_pLayer2 = p;
		m_pLayer = new IntPtr(p);
		m_XDMCompManager = new XDMCompManager(new IntPtr(m_pLayer2->GetCompManager()));
		GC.KeepAlive(this);
		return true;
	}

	public unsafe bool AddXDMComposite(ref XDMComposite pComposite)
	{
		if (m_pLayer2 == null)
		{
			return false;
		}
		bool result = GetXDMCompManager().AddXDMComposite(ref pComposite);
		GC.KeepAlive(this);
		return result;
	}

	public unsafe XDMCompManager GetXDMCompManager()
	{
		if (m_pLayer2 == null)
		{
			return null;
		}
		return m_XDMCompManager;
	}

	public unsafe bool Invalidate()
	{
		XMilmapLayerComposites* p = m_pLayer2;
		if (p == null)
		{
			return false;
		}
		bool result = p->Invalidate();
		GC.KeepAlive(this);
		return result;
	}

	public unsafe bool EnableShaderAlgorithm(bool bEnable)
	{
		XMilmapLayerComposites* p = m_pLayer2;
		if (p == null)
		{
			return false;
		}
		bool result = p->EnableShaderAlgorithm(bEnable);
		GC.KeepAlive(this);
		return result;
	}

	public unsafe bool HitTest(XVertex2d vWorld, ref XDMComposite pHitComp)
	{
		// With no layer or a null vWorld, pHitComp is left as it was; otherwise it is overwritten,
		// with null on a miss.
		if (m_pLayer2 != null && vWorld != null)
		{
			XDMComposite value = GetXDMCompManager().HitTest(vWorld.x, vWorld.y);
			pHitComp = value;
			if (value == null)
			{
				GC.KeepAlive(this);
				return false;
			}
			return true;
		}
		return false;
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing)
		{
			try
			{
				ReleaseManaged();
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
				ReleaseCompManager();
			}
			finally
			{
				base.Dispose(false);
			}
		}
	}

	private XDMCompManager m_XDMCompManager;
	protected unsafe XMilmapLayerComposites* m_pLayer2;
}

}
