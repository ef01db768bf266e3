using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Elnovex.NXDL.NXImage
{
    /// <summary>
    /// The base of the layers an NXImageView shows: a 145 x 30 control naming the layer, which
    /// the view stacks at its left, and the native layer. While m_bAutoDelete is set the layer
    /// deletes its native layer when disposed; a view that takes the layer clears it.
    /// </summary>
    [ToolboxItem(false)]
    public class NXImageLayer : UserControl
    {
        internal unsafe Elnovex.XDL.IMAGE.XImageLayerBase* m_pLayerBase;

        internal bool m_bAutoDelete = true;

        protected Label lblName;

        public NXImageLayer()
        {
            lblName = new Label();
            SuspendLayout();
            lblName.Dock = DockStyle.Fill;
            lblName.Name = "lblName";
            lblName.Size = new Size(145, 30);
            lblName.Text = "Image Layer";
            lblName.TextAlign = ContentAlignment.MiddleCenter;
            BorderStyle = BorderStyle.FixedSingle;
            Controls.Add(lblName);
            Name = "NXImageLayer";
            Size = new Size(145, 30);
            ResumeLayout(false);
        }

        public unsafe IntPtr GetNativePtr()
        {
            return new IntPtr(m_pLayerBase);
        }

        protected override unsafe void Dispose(bool disposing)
        {
            try
            {
                if (m_bAutoDelete && m_pLayerBase != null)
                {
                    Module1.DeleteImageLayer(m_pLayerBase);
                }
                m_pLayerBase = null;
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
}
