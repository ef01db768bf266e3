/*
 * Wraps a native stereo-composites image layer in a control that the designer can place. Outside
 * design mode, the constructor allocates 4136 bytes and initializes them with
 * Module1.NewImageLayerStereoComposites. It shares the pointer with the base class and wraps the
 * left and right managers obtained from the native layer in XDMCompManager objects. Most members
 * forward to Module1 functions and become no-ops, returning 0.0 or true, when the native layer is
 * null. Cursor positions reach subscribers through StereoCursorInnerEvent and OnStereoCursorPos,
 * and both disposal paths drop the manager wrappers.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using Elnovex.NXDL;
using Elnovex.NXDL.NRS;
using Elnovex.XDL;
using Elnovex.XDL.IMAGE;

namespace Elnovex.NXDL.NXImage;

[ToolboxItem(true)]
public class NXImageLayerStereoComposites : NXImageLayer
{
    private unsafe XImageLayerStereoComposites* m_pNativeLayer;

    private bool m_bEvenLeft;

    /// <summary>
    /// Created in the constructor, null in design mode and again after disposal; GetXDMCompManagerL
    /// returns it as is.
    /// </summary>
    private XDMCompManager m_CompManagerL;

    private XDMCompManager m_CompManagerR;

    private NXImageLayerStereoComposites_Event_Cursor OnStereoCursorPosEvent;

    protected NXImageLayerStereoCompoistes_Event_CursorInner OnStereoCursorPosEventInner;

    public unsafe NXImageLayerStereoComposites()
    {
        // Set only at the end of the body; any earlier exception, including one from the manager
        // lookups, disposes the base control in the finally block.
        bool flag = false;
        try
        {
            lblName.Text = "StereoComposites Layer";
            this.Name = "NXImageLayerStereoComposites";
            if (!DesignContext.DesignMode)
            {
                XImageLayerStereoComposites* ptr = (XImageLayerStereoComposites*)Module1.@new(4136uL);
                // If initialization throws, the raw block is freed with its 4136-byte size and the
                // exception reaches the outer finally.
                bool flag2 = false;
                try
                {
                    m_pNativeLayer = (ptr != null) ? Module1.NewImageLayerStereoComposites(ptr) : null;
                    flag2 = true;
                }
                finally
                {
                    if (!flag2)
                    {
                        Module1.delete(ptr, 4136uL);
                    }
                }
                // Gives the base class the same native object under its base-layer type.
                m_pLayerBase = (XImageLayerBase*)m_pNativeLayer;
                // Wrappers of the two managers the native layer owns.
                m_CompManagerL = new XDMCompManager(new IntPtr(Module1.GetStereoCompManagerL(m_pNativeLayer)));
                m_CompManagerR = new XDMCompManager(new IntPtr(Module1.GetStereoCompManagerR(m_pNativeLayer)));
            }
            GC.KeepAlive(this);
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
    /// Reached only through explicit disposal; the finalizer path in Dispose calls
    /// ReleaseCompManagers directly.
    /// </summary>
    private void Cleanup()
    {
        ReleaseCompManagers();
    }

    /// <summary>
    /// Drops only the managed references, so both getters return null afterwards.
    /// </summary>
    private void ReleaseCompManagers()
    {
        m_CompManagerL = null;
        m_CompManagerR = null;
    }

    /// <summary>
    /// Returns null in design mode or after disposal.
    /// </summary>
    public XDMCompManager GetXDMCompManagerL()
    {
        return m_CompManagerL;
    }

    public XDMCompManager GetXDMCompManagerR()
    {
        return m_CompManagerR;
    }

    /// <summary>
    /// Reads 0.0 when no native layer exists, and writes are then ignored.
    /// </summary>
    public unsafe double CursorOffset
    {
        get
        {
            XImageLayerStereoComposites* ptr = m_pNativeLayer;
            if (ptr == null)
            {
                return 0.0;
            }
            double result = Module1.efz(ptr);
            GC.KeepAlive(this);
            return result;
        }
        set
        {
            XImageLayerStereoComposites* ptr = m_pNativeLayer;
            if (ptr != null)
            {
                Module1.ega(ptr, value);
                GC.KeepAlive(this);
            }
        }
    }

    /// <summary>
    /// Write-only, marshalled as a one-byte boolean; ignored without a native layer.
    /// </summary>
    public unsafe bool UseCustomCursorOffsetUnit
    {
        [param: MarshalAs(UnmanagedType.U1)]
        set
        {
            XImageLayerStereoComposites* ptr = m_pNativeLayer;
            if (ptr != null)
            {
                Module1.efy(ptr, value);
                GC.KeepAlive(this);
            }
        }
    }

    /// <summary>
    /// Write-only; ignored without a native layer.
    /// </summary>
    public unsafe double CustomCursorOffsetUnit
    {
        set
        {
            XImageLayerStereoComposites* ptr = m_pNativeLayer;
            if (ptr != null)
            {
                Module1.efx(ptr, value);
                GC.KeepAlive(this);
            }
        }
    }

    /// <summary>
    /// Both sizes go to Module1.ege without any check here.
    /// </summary>
    public unsafe void SetMatchKernelSize(int KernelX, int KernelY)
    {
        XImageLayerStereoComposites* ptr = m_pNativeLayer;
        if (ptr != null)
        {
            Module1.ege(ptr, KernelX, KernelY);
            GC.KeepAlive(this);
        }
    }

    /// <summary>
    /// Offsets are passed in their declared order: both X offsets first, then both Y offsets.
    /// </summary>
    public unsafe void SetSearchOffset(int Offset1X, int Offset2X, int Offset1Y, int Offset2Y)
    {
        XImageLayerStereoComposites* ptr = m_pNativeLayer;
        if (ptr != null)
        {
            Module1.egc(ptr, Offset1X, Offset2X, Offset1Y, Offset2Y);
            GC.KeepAlive(this);
        }
    }

    public unsafe void SyncStereoViewPixelOffset()
    {
        XImageLayerStereoComposites* ptr = m_pNativeLayer;
        if (ptr != null)
        {
            Module1.efw(ptr);
        }
    }

    /// <summary>
    /// With no native layer this returns true without a native call; otherwise it returns the
    /// native result.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public unsafe bool ZoomFit()
    {
        XImageLayerStereoComposites* ptr = m_pNativeLayer;
        if (ptr == null)
        {
            return true;
        }
        bool result = Module1.egk(ptr);
        GC.KeepAlive(this);
        return result;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public unsafe bool ZoomOneToOne()
    {
        XImageLayerStereoComposites* ptr = m_pNativeLayer;
        if (ptr == null)
        {
            return true;
        }
        bool result = Module1.egj(ptr);
        GC.KeepAlive(this);
        return result;
    }

    /// <summary>
    /// Same null handling as ZoomFit: true when the native layer is absent.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public unsafe bool Lock()
    {
        XImageLayerStereoComposites* ptr = m_pNativeLayer;
        if (ptr == null)
        {
            return true;
        }
        bool result = Module1.egi(ptr);
        GC.KeepAlive(this);
        return result;
    }

    /// <summary>
    /// Mirrors Lock, including returning true when no native layer exists.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public unsafe bool UnLock()
    {
        XImageLayerStereoComposites* ptr = m_pNativeLayer;
        if (ptr == null)
        {
            return true;
        }
        bool result = Module1.egh(ptr);
        GC.KeepAlive(this);
        return result;
    }

    public event NXImageLayerStereoComposites_Event_Cursor OnStereoCursorPos
    {
        [MethodImplAttribute(MethodImplOptions.Synchronized)]
        add
        {
            OnStereoCursorPosEvent = (NXImageLayerStereoComposites_Event_Cursor)Delegate.Combine((Delegate)OnStereoCursorPosEvent, (Delegate)value);
            GC.KeepAlive(this);
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        remove
        {
            OnStereoCursorPosEvent = (NXImageLayerStereoComposites_Event_Cursor)Delegate.Remove((Delegate)OnStereoCursorPosEvent, (Delegate)value);
            GC.KeepAlive(this);
        }
    }

    /// <summary>
    /// Handlers return nothing and receive copies of the coordinates; with no subscriber the call
    /// does nothing.
    /// </summary>
    [SpecialName]
    protected void raise_OnStereoCursorPos(double value0, double value1, double value2, double value3)
    {
        NXImageLayerStereoComposites_Event_Cursor onStereoCursorPosEvent = OnStereoCursorPosEvent;
        if (onStereoCursorPosEvent != null)
        {
            onStereoCursorPosEvent(value0, value1, value2, value3);
        }
    }

    public unsafe void SetYOffSetConst(double offset)
    {
        XImageLayerStereoComposites* ptr = m_pNativeLayer;
        if (ptr != null)
        {
            Module1.efv(ptr, offset);
        }
    }

    /// <summary>
    /// Takes the coordinates by reference but raises the event by value, so subscribers cannot
    /// change the caller's variables.
    /// </summary>
    protected void StereoCursorInnerEvent(ref double img1PosX, ref double img1PosY, ref double img2PosX, ref double img2PosY)
    {
        raise_OnStereoCursorPos(img1PosX, img1PosY, img2PosX, img2PosY);
    }

    /// <summary>
    /// Explicit disposal runs Cleanup and finalization calls ReleaseCompManagers directly; either
    /// way, the base is disposed in finally, even if the release throws.
    /// </summary>
    [HandleProcessCorruptedStateExceptions]
    protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
        if (disposing)
        {
            try
            {
                Cleanup();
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
                ReleaseCompManagers();
            }
            finally
            {
                base.Dispose(false);
            }
        }
    }
}
