/*
 * Reads and writes line thickness, font size and mode on the native toolbox of a milmap view. Each
 * accessor fetches the view's native pointer afresh, then its toolbox, and stops at the first
 * null: getters fall back to 1, 12 or None, and setters do nothing. GetToolbox is called again for
 * each use rather than cached.
 */
using System;
using Elnovex.XDL.MILMAP;

namespace Elnovex.NXDL.NXMilmap
{
public class NXMilmapToolBox
{
	public NXMilmapToolBox(NXMilmapView va)
	{
		viewarea = va;
	}

	public unsafe double LineThick
	{
		get
		{
			if (viewarea == null)
			{
				return 1;
			}
			XMilmapView* p = (XMilmapView*)viewarea.GetNativePtr().ToPointer();
			if (p == null)
			{
				GC.KeepAlive(this);
				return 1;
			}
			// Like ToolboxMode, this tests GetToolbox() for null before dereferencing
			// it.
			double result = p->GetToolbox() == null ? 1 : p->GetToolbox()->LineThick();
			GC.KeepAlive(this);
			return result;
		}
		set
		{
			if (viewarea == null)
			{
				return;
			}
			XMilmapView* p = (XMilmapView*)viewarea.GetNativePtr().ToPointer();
			if (p == null)
			{
				GC.KeepAlive(this);
				return;
			}
			if (p->GetToolbox() != null)
			{
				p->GetToolbox()->LineThick(value);
			}
			GC.KeepAlive(this);
			return;
		}
	}

	public unsafe int FontSize
	{
		get
		{
			if (viewarea == null)
			{
				return 12;
			}
			XMilmapView* p = (XMilmapView*)viewarea.GetNativePtr().ToPointer();
			if (p == null)
			{
				GC.KeepAlive(this);
				return 12;
			}
			// Without a toolbox the default 12 is returned, the same as when there is no view.
			int result = p->GetToolbox() == null ? 12 : p->GetToolbox()->FontSize();
			GC.KeepAlive(this);
			return result;
		}
		set
		{
			if (viewarea == null)
			{
				return;
			}
			XMilmapView* p = (XMilmapView*)viewarea.GetNativePtr().ToPointer();
			if (p == null)
			{
				GC.KeepAlive(this);
				return;
			}
			if (p->GetToolbox() != null)
			{
				p->GetToolbox()->FontSize(value);
			}
			GC.KeepAlive(this);
			return;
		}
	}

	public unsafe NXMilmapView.eToolboxMode ToolboxMode
	{
		get
		{
			if (viewarea == null)
			{
				return NXMilmapView.eToolboxMode.None;
			}
			XMilmapView* p = (XMilmapView*)viewarea.GetNativePtr().ToPointer();
			if (p == null)
			{
				GC.KeepAlive(this);
				return NXMilmapView.eToolboxMode.None;
			}
			if (p->GetToolbox() == null)
			{
				GC.KeepAlive(this);
				return NXMilmapView.eToolboxMode.None;
			}
			// The native mode is cast straight to the managed enum, so both enums must keep
			// matching numeric values; an unmatched value passes through unchecked.
			XMilmapToolbox.eMode result = (XMilmapToolbox.eMode)p->GetToolbox()->GetMode();
			GC.KeepAlive(this);
			return (NXMilmapView.eToolboxMode)result;
		}
		set
		{
			if (viewarea == null)
			{
				return;
			}
			XMilmapView* p = (XMilmapView*)viewarea.GetNativePtr().ToPointer();
			if (p == null)
			{
				GC.KeepAlive(this);
			}
			else
			{
				if (p->GetToolbox() == null)
				{
					GC.KeepAlive(this);
				}
				else
				{
					// The managed value is cast to the native enum with no range check.
					p->GetToolbox()->SetMode((XMilmapToolbox.eMode)value);
					GC.KeepAlive(this);
				}
			}
		}
	}

	/// <summary>
	/// The view every call reads; it is assigned only by the constructor and may be null.
	/// </summary>
	private NXMilmapView viewarea;
}

}
