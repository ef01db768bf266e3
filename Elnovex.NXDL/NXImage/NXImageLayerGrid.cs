/*
 * Wraps a native grid image layer in a control that the designer can place. Outside design mode,
 * the constructor allocates 1032 bytes through Module1 and initializes them with Module1.efu. It
 * stores the result both as the typed pointer and as the base-layer pointer of the parent class.
 * GeoGrid and ResetProperty forward to the native layer and do nothing when it is null, as in
 * design mode.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace Elnovex.NXDL.NXImage;

[ToolboxItem(true)]
public class NXImageLayerGrid : NXImageLayer
{
    internal unsafe Elnovex.XDL.IMAGE.XImageLayerGrid* m_pNativeLayer;

    public unsafe NXImageLayerGrid()
    {
        // Each branch sets this only at its end; an exception before that makes the finally block
        // dispose the base control.
        bool flag = false;
        try
        {
            lblName.Text = "Grid Layer";
            this.Name = "NXImageLayerGrid";
            if (DesignContext.DesignMode)
            {
                GC.KeepAlive(this);
                flag = true;
            }
            else
            {
                Elnovex.XDL.IMAGE.XImageLayerGrid* ptr = (Elnovex.XDL.IMAGE.XImageLayerGrid*)Module1.@new(1032uL);
                // If Module1.efu throws, this stays false and the raw block is freed with its
                // 1032-byte allocation size.
                bool flag2 = false;
                Elnovex.XDL.IMAGE.XImageLayerGrid* result;
                try
                {
                    if (ptr != null)
                    {
                        result = Module1.efu(ptr);
                        flag2 = true;
                    }
                    else
                    {
                        result = null;
                        flag2 = true;
                    }
                }
                finally
                {
                    if (!flag2)
                    {
                        Module1.delete(ptr, 1032uL);
                    }
                }
                // Stored after the try, so the pointers are only published once initialization has
                // returned; a null allocation leaves both null.
                m_pNativeLayer = result;
                m_pLayerBase = (Elnovex.XDL.IMAGE.XImageLayerBase*)result;
                flag = true;
            }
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
    /// Write-only; the value is marshalled as a one-byte boolean and ignored without a native
    /// layer.
    /// </summary>
    public unsafe bool GeoGrid
    {
        [param: MarshalAs(UnmanagedType.U1)]
        set
        {
            Elnovex.XDL.IMAGE.XImageLayerGrid* ptr = m_pNativeLayer;
            if (ptr != null)
            {
                Module1.eft(ptr, value);
            }
        }
    }

    /// <summary>
    /// Does nothing when the native layer is absent.
    /// </summary>
    public unsafe void ResetProperty()
    {
        Elnovex.XDL.IMAGE.XImageLayerGrid* ptr = m_pNativeLayer;
        if (ptr != null)
        {
            Module1.efs(ptr);
            GC.KeepAlive(this);
        }
    }

    private void Cleanup()
    {
    }

    /// <summary>
    /// Cleanup runs only on explicit disposal, and the base is disposed on both paths, even if
    /// Cleanup throws.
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
