/*
 * Provides a hidden, bordered placeholder control that shows only a centered label, together with
 * a public native layer pointer and a reference to its NXVideoView. The constructor leaves both
 * references null. SetVideoView stores the view and GetVidView returns it, with no check or native
 * call. Disposal on either path disposes the designer component container before handing over to
 * the base control.
 */
using System.ComponentModel;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;
using Elnovex.XDL;
using Elnovex.XDL.VD;
using Elnovex.NXDL;
using Elnovex.NXDL.NGR;
using Elnovex.NXDL.NSM;

namespace Elnovex.NXDL.NXVideo
{
    /// <summary>
    /// Summary description for NXVideoLayer.
    /// </summary>
    [ToolboxItem(false)]
    public class NXVideoLayer : UserControl
    {
        protected NXVideoView m_VidView;

        public unsafe XVideoLayer* m_pLayerBase;

        protected System.Windows.Forms.Label lblName;

        protected System.ComponentModel.Container components;

        #region Constructor/Destructor

        public unsafe NXVideoLayer()
        {
            // If InitializeComponent throws, fatalError stays true and the base control is
            // disposed in finally.
            bool fatalError = true;

            try
            {
                m_pLayerBase = null;
                m_VidView = null;
    
                InitializeComponent();
                fatalError = false;
            }
            finally
            {
                if (fatalError)
                    base.Dispose(true);
            }
        }

        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose( bool disposing )
        {
            // Both branches dispose the components container. On either path the base Dispose runs
            // in finally even if that throws.
            if (disposing)
            {
                try
                {
                    DisposeManaged();
                }
                finally
                {
                    base.Dispose(true );
                }
            }
            else
            {
                try
                {
                    DisposeComponents();
                }
                finally
                {
                    base.Dispose(false );
                }
            }
           
        }

        private void DisposeManaged()
        {
            DisposeComponents();
        }

        private void DisposeComponents()
        {
            // Clearing components after disposal makes a repeated call do nothing.
            IContainer container = components;
            if (container != null)
            {
                container.Dispose();
                components = null;
            }
        }
        #endregion

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        protected void InitializeComponent()
        {
            lblName = new Label();
            SuspendLayout();
            lblName.Dock = DockStyle.Fill;
            lblName.Location = new Point(0, 0);
            lblName.Name = "lblName";
            lblName.Size = new Size(145, 30);
            lblName.TabIndex = 0;
            lblName.Text = "XVideoView Layer";
            lblName.TextAlign = ContentAlignment.MiddleCenter;
            base.AutoScaleDimensions = new SizeF(7f, 12f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.BorderStyle = BorderStyle.FixedSingle;
            base.Controls.Add(lblName);
            base.Name = "NXVideoLayer";
            base.Size = new Size(145, 30);
            ResumeLayout(false);
            base.Visible = false;
        }
        #endregion

        /// <summary>
        /// Only stores the reference; m_pLayerBase is not changed here.
        /// </summary>
        public virtual void SetVideoView(NXVideoView view)
        {
            m_VidView = view;
        }

        public virtual NXVideoView GetVidView()
        {
            return m_VidView;
        }
    }

}
