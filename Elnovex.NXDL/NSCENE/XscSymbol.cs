/*
 * Wraps a native symbol object. It exposes text alignment, text offsets, frame fill and two
 * display flags as properties, plus positioning and an update call. Every accessor checks m_pObj
 * and IsAvailable() inside a try, forwards to the native symbol and writes any exception to the
 * console. Getters then return a fallback (the zero alignment value, 0 or false), and setters
 * return normally. RotatableAzimuth and Draw3DInOrtho have no getter, so their current values
 * cannot be read back from this class.
 */
using System;
using System.Runtime.ExceptionServices;
using Elnovex.NXDL.NGR;

namespace Elnovex.NXDL.NSCENE
{
    public class XscSymbol : XscObj
    {
        #region Constructor and Destructor

        /// <summary>
        /// Adopts an existing native symbol pointer and registers it after the base constructor.
        /// </summary>
        public XscSymbol(IntPtr obj) : base()
        {
            RegisterUnmanedObj(obj);
        }

        public XscSymbol()
            : base()
        {
            unsafe
            {
                // Creates a new native symbol and registers its pointer the same way as an adopted
                // one.
                IntPtr o = (IntPtr)Elnovex.XDL.SCENE.XscSymbol.CreateUnmanageObj();
                RegisterUnmanedObj(o);
                GC.KeepAlive(this); // For a safe clean-up by Garbage Collector.
            }
        }

        #endregion

        /// <summary>
        /// The getter reads through the pointer that GetTextAlignV returns and casts that number to
        /// eTextAlignV. On a missing object or an exception it returns default(eTextAlignV), the
        /// enum's zero value, which looks the same as a real zero alignment.
        /// </summary>
        public eTextAlignV TextAlignV
        {
            [HandleProcessCorruptedStateExceptions]
            get
            {
                unsafe
                {
                    try
                    {
                        if (m_pObj != null && IsAvailable())
                        {
                            return (eTextAlignV)(*((Elnovex.XDL.SCENE.XscSymbol*)m_pObj)->GetTextAlignV());
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("   [XDL exception] XscSymbol::TextAlignV::get()");
                    }
                    return default(eTextAlignV);
                }
            }

            // Passes the managed alignment value straight to the native setter, with no conversion
            // or range check here.
            [HandleProcessCorruptedStateExceptions]
            set
            {
                unsafe
                {
                    try
                    {
                        if (m_pObj != null && IsAvailable())
                        {
                            ((Elnovex.XDL.SCENE.XscSymbol*)m_pObj)->SetTextAlignV(value);
                            GC.KeepAlive(this);
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("   [XDL exception] XscSymbol::TextAlignV::set()");
                    }
                }
            }
        }

        /// <summary>
        /// Write-only flag forwarded to the native SetRotateAzimuth. Without a getter, callers must
        /// track the value they set.
        /// </summary>
        public Boolean RotatableAzimuth
        {
            [HandleProcessCorruptedStateExceptions]
            set
            {
                unsafe
                {
                    try
                    {
                        if (m_pObj != null && IsAvailable())
                        {
                            ((Elnovex.XDL.SCENE.XscSymbol*)m_pObj)->SetRotateAzimuth(value);
                            GC.KeepAlive(this);
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("   [XDL exception] XscSymbol::RotatableAzimuth::set()");
                    }
                }
            }
        }

        /// <summary>
        /// Returns the native horizontal text offset, or 0 when the object is unavailable or
        /// throws. A real offset of 0 therefore looks the same as a failure.
        /// </summary>
        public int TextOffsetX
        {
            [HandleProcessCorruptedStateExceptions]
            get
            {
                unsafe
                {
                    try
                    {
                        if (m_pObj != null && IsAvailable())
                        {
                            int retCode = ((Elnovex.XDL.SCENE.XscSymbol*)m_pObj)->GetTextOffsetX();
                            GC.KeepAlive(this);
                            return retCode;
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("   [XDL exception] XscSymbol::TextOffsetX::get()");
                    }
                    return 0;
                }

            }

            // GC.KeepAlive sits after the try/catch here, so it runs whether the native call ran,
            // was skipped or threw.
            [HandleProcessCorruptedStateExceptions]
            set
            {
                unsafe
                {
                    try
                    {
                        if (m_pObj != null && IsAvailable())
                        {
                            ((Elnovex.XDL.SCENE.XscSymbol*)m_pObj)->SetTextOffsetX(value);
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("   [XDL exception] XscSymbol::TextOffsetX::set()");
                    }
                    GC.KeepAlive(this);
                }

            }
        }

        /// <summary>
        /// The vertical offset uses the same pattern as TextOffsetX. The getter falls back to 0,
        /// and the setter keeps the wrapper alive after the try/catch.
        /// </summary>
        public int TextOffsetY
        {
            [HandleProcessCorruptedStateExceptions]
            get
            {
                unsafe
                {
                    try
                    {
                        if (m_pObj != null && IsAvailable())
                        {
                            int retCode = ((Elnovex.XDL.SCENE.XscSymbol*)m_pObj)->GetTextOffsetY();
                            GC.KeepAlive(this);
                            return retCode;
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("   [XDL exception] XscSymbol::TextOffsetY::get()");
                    }
                    return 0;
                }

            }

            [HandleProcessCorruptedStateExceptions]
            set
            {
                unsafe
                {
                    try
                    {
                        if (m_pObj != null && IsAvailable())
                        {
                            ((Elnovex.XDL.SCENE.XscSymbol*)m_pObj)->SetTextOffsetY(value);
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("   [XDL exception] XscSymbol::TextOffsetY::set()");
                    }
                    GC.KeepAlive(this);
                }

            }
        }

        /// <summary>
        /// Write-only flag forwarded to the native SetDraw3DInOrtho. It keeps the wrapper alive
        /// after the try/catch, like the offset setters.
        /// </summary>
        public Boolean Draw3DInOrtho
        {
            [HandleProcessCorruptedStateExceptions]
            set
            {
                unsafe
                {
                    try
                    {
                        if (m_pObj != null && IsAvailable())
                        {
                            ((Elnovex.XDL.SCENE.XscSymbol*)m_pObj)->SetDraw3DInOrtho(value);
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("   [XDL exception] XscSymbol::DrawInOrtho::set()");
                    }
                    GC.KeepAlive(this);
                }
            }
        }

        /// <summary>
        /// The getter reads through the pointer that GetFillTextFrame returns. Any nonzero value
        /// becomes true, and false is also the fallback when the object is unavailable or throws.
        /// </summary>
        public Boolean FillTextFrame
        {
            [HandleProcessCorruptedStateExceptions]
            get
            {
                unsafe
                {
                    try
                    {
                        if (m_pObj != null && IsAvailable())
                        {
                            Boolean retCode = *((Elnovex.XDL.SCENE.XscSymbol*)m_pObj)->GetFillTextFrame() != 0 ? true : false;
                            GC.KeepAlive(this);
                            return retCode;
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("   [XDL exception] XscSymbol::FillTextFrame::get()");
                    }
                    return false;
                }
            }

            // Forwards the Boolean straight to the native SetFillTextFrame. This setter has no
            // GC.KeepAlive call.
            [HandleProcessCorruptedStateExceptions]
            set
            {
                unsafe
                {
                    try
                    {
                        if (m_pObj != null && IsAvailable())
                        {
                            ((Elnovex.XDL.SCENE.XscSymbol*)m_pObj)->SetFillTextFrame(value);
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("   [XDL exception] XscSymbol::FillTextFrame::set()");
                    }
                }
            }
        }

        /// <summary>
        /// Forwards a parameterless update to the native symbol, with the same availability guard
        /// and console logging as the property accessors.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        public void UpdateSymbol()
        {
            unsafe
            {
                try
                {
                    if (m_pObj != null && IsAvailable())
                    {
                        ((Elnovex.XDL.SCENE.XscSymbol*)m_pObj)->UpdateSymbol();
                        GC.KeepAlive(this);
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("   [XDL exception] XscSymbol::UpdateSymbol()");
                }
            }
        }

        /// <summary>
        /// Copies pt.x, pt.y and pt.z into the three-value native SetPoint. A null pt throws
        /// NullReferenceException inside the try, which is caught and logged, so the symbol's point
        /// stays unchanged.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        public void SetPoint(XscCoord pt)
        {
            unsafe
            {
                try
                {
                    if (m_pObj != null && IsAvailable())
                    {
                        ((Elnovex.XDL.SCENE.XscSymbol*)m_pObj)->SetPoint(pt.x, pt.y, pt.z);
                        GC.KeepAlive(this);
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("   [XDL exception] XscSymbol::SetPoint(XscCoord^ pt)");
                }
            }
        }

        /// <summary>
        /// Passes the three coordinates to the native SetPoint unchanged. Failures only produce a
        /// console line.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        public void SetPoint(double x, double y, double z)
        {
            unsafe
            {
                try
                {
                    if (m_pObj != null && IsAvailable())
                    {
                        ((Elnovex.XDL.SCENE.XscSymbol*)m_pObj)->SetPoint(x, y, z);
                        GC.KeepAlive(this);
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("   [XDL exception] XscSymbol::SetPoint()");
                }

            }
        }

        /// <summary>
        /// Each branch forwards A_0 to the base Dispose from a finally block, so the base clean-up
        /// is reached whatever the empty try does.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose(bool A_0)
        {
            if (A_0)
            {
                try
                {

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

                }
                finally
                {
                    base.Dispose(false);
                }
            }

        }
    }
}
