using System;

namespace Elnovex.NXDL.NGR
{
    public unsafe partial class XTextPrinter
    {
        ~XTextPrinter()
        {
            Dispose(false);
        }

        /// <summary>
        /// Makes the native printer for the font's face, size and style, deleting any printer made
        /// before; bOutline asks for outline glyphs instead of bitmap ones. False for a null font.
        /// </summary>
        public bool Initialize(System.Drawing.Font font, bool bOutline)
        {
            Dispose_();
            if (font != null)
            {
                m_pPrinter = XDL.GR.Native.CreateXTextPrinter(font.Name, font.SizeInPoints, (int)font.Style, bOutline);
            }
            bool bret = m_pPrinter != null;
            GC.KeepAlive(this);
            return bret;
        }

        private void Dispose_()
        {
            if (m_pPrinter != null)
            {
                XDL.GR.Native.DeleteXTextPrinter(m_pPrinter);
                m_pPrinter = null;
            }
        }
    }
}
