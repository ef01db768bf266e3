/*
 * Wraps a native bound-box image layer in a control that the designer can place. Outside design
 * mode, the constructor allocates 1064 bytes through Module1 and initializes them with
 * Module1.NewImageLayerBoundBox. It stores the result both as the typed pointer and as the
 * base-layer pointer the parent class works with. SetBoundBox forwards four coordinates to the
 * native layer. Bound-change notifications enter through BoundBoxInnerEvent, which passes the
 * coordinates by reference to OnBoundChangeEvent subscribers, so handlers can rewrite them and
 * return whether they acted.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace Elnovex.NXDL.NXImage;

[ToolboxItem(true)]
public class NXImageLayerBoundBox : NXImageLayer
{
    internal unsafe Elnovex.XDL.IMAGE.XImageLayerBoundBox* m_pNativeLayer;

    private NXImageLayerBoundBox_Event_Bound m_onBoundChangeHandler;

    protected NXImageLayerBoundBox_Event_BoundInner OnBoundChangeEventInner;

    public unsafe NXImageLayerBoundBox()
    {
        // Set only once the whole body has run; if anything throws first, the finally block
        // disposes the base control before the exception propagates.
        bool flag = false;
        try
        {
            lblName.Text = "BoundBox Layer";
            this.Name = "NXImageLayerBoundBox";
            if (!DesignContext.DesignMode)
            {
                Elnovex.XDL.IMAGE.XImageLayerBoundBox* ptr = (Elnovex.XDL.IMAGE.XImageLayerBoundBox*)Module1.@new(1064uL);
                // Stays false if NewImageLayerBoundBox throws, and then the raw block is freed
                // with the same 1064-byte size it was allocated with.
                bool flag2 = false;
                try
                {
                    // A failed allocation yields a null layer instead of an initializer call on a
                    // null pointer.
                    m_pNativeLayer = (ptr != null) ? Module1.NewImageLayerBoundBox(ptr) : null;
                    flag2 = true;
                }
                finally
                {
                    if (!flag2)
                    {
                        Module1.delete(ptr, 1064uL);
                    }
                }
                m_pLayerBase = (Elnovex.XDL.IMAGE.XImageLayerBase*)m_pNativeLayer;
            }
            // Keeps the wrapper reachable until the native calls above have returned.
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

    public event NXImageLayerBoundBox_Event_Bound OnBoundChangeEvent
    {
        // Synchronized locks on the instance, so concurrent add and remove calls cannot lose a
        // handler while the delegate is recombined.
        [MethodImplAttribute(MethodImplOptions.Synchronized)]
        add
        {
            m_onBoundChangeHandler = (NXImageLayerBoundBox_Event_Bound)Delegate.Combine((Delegate)m_onBoundChangeHandler, (Delegate)value);
            GC.KeepAlive(this);
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        remove
        {
            m_onBoundChangeHandler = (NXImageLayerBoundBox_Event_Bound)Delegate.Remove((Delegate)m_onBoundChangeHandler, (Delegate)value);
            GC.KeepAlive(this);
        }
    }
    [return: MarshalAs(UnmanagedType.U1)]
    [SpecialName]
    protected bool raise_OnBoundChangeEvent(ref double value0, ref double value1, ref double value2, ref double value3)
    {
        // Copies the delegate to a local so an unsubscribe between the null check and the call
        // cannot leave it null. With several handlers, only the last handler's return value is
        // returned; with none, the result is false.
        NXImageLayerBoundBox_Event_Bound onBoundChangeEvent = m_onBoundChangeHandler;
        if (onBoundChangeEvent != null)
        {
            bool result = onBoundChangeEvent(ref value0, ref value1, ref value2, ref value3);
            GC.KeepAlive(this);
            return result;
        }
        GC.KeepAlive(this);
        return false;
    }
    public unsafe void SetBoundBox(double minx, double maxx, double miny, double maxy)
    {
        Module1.eej(m_pNativeLayer, minx, maxx, miny, maxy);
        GC.KeepAlive(this);
    }

    private void Cleanup()
    {
    }

    /// <summary>
    /// Entry point for bound-change notifications; the four values stay by reference all the way to
    /// the subscribers.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    protected bool BoundBoxInnerEvent(ref double minx, ref double maxx, ref double miny, ref double maxy)
    {
        return raise_OnBoundChangeEvent(ref minx, ref maxx, ref miny, ref maxy);
    }

    /// <summary>
    /// Explicit disposal runs Cleanup and then disposes the base in finally, even if Cleanup
    /// throws; the finalizer path goes straight to the base.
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
            base.Dispose(false);
        }
    }
}
