/*
 * A WinForms panel that fronts a native image view held in m_pImageView and stacks image layer
 * controls over it. Child controls added later that are not recognised layer types are removed
 * again at once. Recognised layers are laid out in a vertical column and, once the parent's window
 * handle exists, registered with the native view starting from the one lowest on screen. Zoom,
 * stereo, background map and enhancement settings are forwarded to the native view, and most
 * forwarding members return a fixed default when m_pImageView is null. Mouse wheel and key input
 * reaches subscribers through the Bridge methods, and window messages go through the shared static
 * engine before the base panel handles them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Collections;
using Elnovex.NXDL.NCC;
using Elnovex.NXDL.NRS;

using Elnovex.NXDL.NGR;


//////////////////////////////////////////////////////
namespace Elnovex.NXDL.NXImage
{
    public partial class NXImageView : Panel
    {

        /// <summary>
        /// Set true on MouseEnter and false on MouseLeave. SetUnderMouse can overwrite it by hand,
        /// and IsUnderMouse reports whichever value was written last.
        /// </summary>
        private bool m_bUnderMouse;

        /// <summary>
        /// Gates the chevron menu: buttonChevron_Click and every menu item handler do nothing while
        /// this is false, even if the button happens to be visible. SetEnableChevronMenu writes
        /// this flag and the button visibility together.
        /// </summary>
        private bool m_bEnableChevronMenu;

        /// <summary>
        /// Static, so one engine is shared by every view in the process. WndProc hands messages to
        /// it and OnDestory asks it to destroy this view; both skip the call while it is null.
        /// </summary>
        public static NXImageEngine m_ImageEngine = null;
        
        /// <summary>
        /// Set after the first ParentChanged hooks the parent's handle and focus events, so those
        /// handlers are attached at most once, to the first parent seen.
        /// </summary>
        private bool m_bParentHandleEventAdded;

        /// <summary>
        /// Becomes true once ParentForm_HandleCreated has registered the child layers with the
        /// native view, so a later handle creation on the parent does not register them a second
        /// time.
        /// </summary>
        private bool m_bLayerAdded;

        /// <summary>
        /// Delegate attached to each layer's Resize. The field is used for every += and -= in this
        /// class, so the unsubscriptions in SortControl and OnLayerResize match what OnControlAdded
        /// attached.
        /// </summary>
        private EventHandler OnLayerResizeEvent;

        /// <summary>
        /// Delegate attached to each layer's Move. SortControl detaches it while repositioning
        /// layers, because setting Left or Top raises Move and would re-enter SortControl.
        /// </summary>
        private EventHandler OnLayerMoveEvent;
        
        // Mouse Wheel Event, Keyboard Event from outside
        public new event NXImageView_Event_Mouse OnMouseWheel;
		/// <summary>
		/// The new modifier hides the inherited Control members of the same names. Unlike the base
		/// input events, these handlers return a bool, which the Bridge methods pass back to their
		/// caller.
		/// </summary>
		public new event NXImageView_Event_Keyboard OnKeyDown;
		public new event NXImageView_Event_Keyboard OnKeyUp;

        /// Bridge of events from the native view
        /// 
        /// e.OnMouseWheel(e) - Bridge Form. It will call raise_ function
        /// 
        /// Relevant to C# NXImageView use
        /// - NXImageView::OnMouseWheelBridge
        /// - NXImageView::OnKeyDownBridge
        /// - NXImageView::OnKeyUpBridge

        /// <summary>
        /// OnMouseWheel
        /// </summary>
        /// <param name="e"></param>
        /// <returns>true:: Evt Is Allowed Route False : Not</returns>
        public bool OnMouseWheelBridge(MouseEventArgs e)
        {
            // Returns false when nobody subscribes to OnMouseWheel, otherwise the subscriber's
            // result. With several subscribers the multicast delegate yields only the last
            // handler's return value.
            return raise_OnMouseWheel(this, e);
        }
        
        /// <summary>
        /// OnKeyDown
        /// </summary>
        /// <param name="e"></param>
        /// <returns>true:: Evt Is Allowed Route False : Not</returns>
        public bool OnKeyDownBridge(KeyEventArgs e)
        {
            // Same routing as OnMouseWheelBridge for key-down: false with no subscriber, otherwise
            // the handler's result.
            return raise_OnKeyDown(this, e);
        }

        /// <summary>
        /// OnKeyUp
        /// </summary>
        /// <param name="e"></param>
        /// <returns>true:: Evt Is Allowed Route False : Not</returns>
        public bool OnKeyUpBridge(KeyEventArgs e)
        {
            // Key-up counterpart; also false when OnKeyUp has no subscriber.
            return raise_OnKeyUp(this, e);
        }

        /// <summary>
        /// Plain public delegate fields rather than events, so any code holding the view can
        /// assign, replace or invoke them directly.
        /// </summary>
        public NXImageView_Event_Render OnRenderInner;
        public NXImageView_Event_Render OnRenderEndInner;

        /// <summary>
        /// Public entry for raising OnRender from outside the class. OnRenderEnd has no public
        /// counterpart here and is raised through the protected raise_OnRenderEnd.
        /// </summary>
        public void OnRenderEvent()
        {
            raise_OnRender();
        }
                
        /// <summary>
        /// Parameterless notifications: subscribers receive no arguments and return nothing.
        /// </summary>
        public event NXImageView_Event_Render OnRender;
        
        public event NXImageView_Event_Render OnRenderEnd;

        protected void raise_OnRender()
        {
            // Copying the event into a local before the null test means a subscriber removed on
            // another thread between the test and the call cannot cause a null invocation.
            NXImageView_Event_Render handler = OnRender;
            if (handler != null)
                handler();
        }

        protected void raise_OnRenderEnd()
        {
            // Same copy-then-test pattern as raise_OnRender.
            NXImageView_Event_Render handler = OnRenderEnd;
            if (handler != null)
                handler();
        }

        /// <summary>
        /// Raises OnMouseWheel with the given view as sender and returns the handler's result
        /// unchanged; with no subscriber the result is false.
        /// </summary>
        protected bool raise_OnMouseWheel(NXImageView view, MouseEventArgs e)
        {
            NXImageView_Event_Mouse handler = OnMouseWheel;
            if (handler != null)
            {
                bool ret = handler(view, e);
                // GC.KeepAlive keeps this view reachable until the handler has returned, so the
                // view cannot be collected and finalized while the call is still running.
                GC.KeepAlive(this);
                return ret;
            }
            GC.KeepAlive(this);
            return false;
        }

        /// <summary>
        /// Same contract as raise_OnMouseWheel, for key-down.
        /// </summary>
        protected bool raise_OnKeyDown(NXImageView view, KeyEventArgs e)
        {
            NXImageView_Event_Keyboard handler = OnKeyDown;
            if (handler != null)
            {
                bool ret = handler(view, e);
                GC.KeepAlive(this);
                return ret;
            }
            GC.KeepAlive(this);
            return false;
        }

        /// <summary>
        /// Same contract as raise_OnMouseWheel, for key-up.
        /// </summary>
        protected bool raise_OnKeyUp(NXImageView view, KeyEventArgs e)
        {
            NXImageView_Event_Keyboard handler = OnKeyUp;
            if (handler != null)
            {
                bool ret = handler(view, e);
                GC.KeepAlive(this);
                return ret;
            }
            GC.KeepAlive(this);
            return false;
        }

        /// <summary>
        /// Raw pointer to the native view object. Each call through it in this class is preceded by
        /// a null test, and null is treated as having no native view: members then return a default
        /// or do nothing.
        /// </summary>
        internal unsafe Elnovex.XDL.IMAGE.XImageView* m_pImageView;

        /// <summary>
        /// Managed list of the layers handed to AddImageLayer. RemoveImageLayer drops an entry only
        /// after the native view accepts the removal, while ClearLayer and CleanDispose empty the
        /// list without any native call.
        /// </summary>
        public System.Collections.ArrayList Layers;

        // Forcedly Delete Registered Control Event Handler
        private void OnLayerResize(object sender, EventArgs e)
        {
            // The cast holds because this handler is attached only to child controls' Resize
            // events.
            Control ctrl = (Control)sender;

            // A layer that has moved to another parent still carries this handler, so it detaches
            // itself on its first Resize there instead of resizing a control this view no longer
            // contains.
            if (ctrl.Parent != this)
            {
                ctrl.Resize -= this.OnLayerResizeEvent;
                GC.KeepAlive(this);
                return;
            }

            // Each layer parented here is forced back to 145 by 30 pixels whenever it is resized,
            // so size changes made by callers do not persist. The 30-pixel height is what
            // SortControl's column spacing works with.
            ctrl.Width = 145;
            ctrl.Height = 30;

            GC.KeepAlive(this);
        }

        private void OnLayerMove(object sender, EventArgs e)
        {
            // Move counterpart of OnLayerResize: a layer that has left this panel detaches the
            // handler; otherwise any move re-sorts and re-lays out all layers.
            Control ctrl = (Control)sender;

            if (ctrl.Parent != this)
            {
                ctrl.Move -= this.OnLayerMoveEvent;
                GC.KeepAlive(this);
                return;
            }

            SortControl(ctrl);
        }

        /// <summary>
        /// Moves the given control in the child index order according to its Top, then stacks every
        /// image layer in a column at Left 20 starting at Top 40, walking from the highest child
        /// index down to 0. Example: three layers each 30 pixels high get Tops 40, 75 and 110, the
        /// one at the highest index on top. Because the layout rewrites every Top, a dragged layer
        /// ends in a slot of the column rather than where it was dropped.
        /// </summary>
        public void SortControl(Control control)
        {
            // upperCnt stays 0 when no other child sits lower on screen, which moves the control
            // to index 0, the slot that receives the largest Top in the layout below.
            int upperCnt = 0;
            for (int k = 0; k < this.Controls.Count; k++)
            {
                if (this.Controls[k] == control)
                    continue;

                // Every control lower on screen (larger Top) must stay at a lower index. upperCnt
                // ends one past the last such control, counted after the moved control is taken
                // out of the list, so the moved control lands just above it.
                if (control.Top < this.Controls[k].Top)
                {
                    // Example: children at indexes 0, 1, 2 with Tops 100, 80, 70, and the child at
                    // index 2 moved to Top 90. Only index 0 (Top 100) is lower; 0 is not past 2,
                    // so upperCnt becomes 1 and the control moves to index 1, just above that
                    // child, with the Top 80 child sliding to index 2.
                    upperCnt = (k > this.Controls.GetChildIndex(control)) ? k : k + 1;
                }
            }

            // Example of the case where k is past the control: the child at index 0 moved to Top
            // 75, with index 1 at Top 80 and index 2 at Top 70, gives upperCnt 1. Once the control
            // is taken out, the Top 80 child slides to index 0 and the control is reinserted at 1,
            // between the two.
            this.Controls.SetChildIndex(control, upperCnt);

            // The column begins 40 pixels down, below the 23-pixel-high chevron button at (0, 0).
            int newT = 40;

            for (int j = this.Controls.Count - 1; j >= 0; j--)
            {
                // Only recognised layer types are placed. Other children, such as the chevron
                // button, keep their position but still occupy indexes in this walk.
                if (IsImageLayer(this.Controls[j]) == true)
                {
                    // The Move and Resize handlers are detached before Left and Top are set,
                    // because those assignments raise Move and would call SortControl again from
                    // inside this loop.
                    EventHandler delegateMv = this.OnLayerMoveEvent;
                    this.Controls[j].Move -= delegateMv;

                    EventHandler delegateRs = this.OnLayerResizeEvent;
                    this.Controls[j].Resize -= delegateRs; // Avoid duplicated event call
                    this.Controls[j].Left = 20;
                    this.Controls[j].Top = newT;

                    // Reattached after positioning, so later moves of this layer by the user
                    // trigger re-sorting again.
                    EventHandler delegateMv2 = this.OnLayerMoveEvent;
                    this.Controls[j].Move += delegateMv2;

                    EventHandler delegateRs2 = this.OnLayerResizeEvent;
                    this.Controls[j].Resize += delegateRs2;

                    // Each next layer sits 5 pixels below the previous one; with the 30-pixel
                    // height forced by OnLayerResize the step is 35.
                    newT += this.Controls[j].Height + 5;
                }
            }

            // Invalidating the panel leads to OnPaint, which outside design mode calls
            // RefreshScreen on the native view.
            Invalidate();
        }


        /// <summary>
        /// Dispose
        /// </summary>
        /// <param name="disposing"></param>
        /// <remarks></remarks>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected override void Dispose(bool disposing)
        {
            // Both branches run CleanDispose first and then base.Dispose with the same flag. The
            // finally block makes the base panel's disposal run even when CleanDispose throws.
            if (disposing)
            {
                try
                {
                    CleanDispose();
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
                    CleanDispose();
                }
                finally
                {
                    base.Dispose(false);
                }
            }
        }
        /// <summary>
        /// Outside design mode, empties the Layers list and disposes the components container that
        /// owns contextMenuStripChevron. No native call is made here.
        /// </summary>
        private void CleanDispose()
        {

            if (!this.DesignMode)
            {
                if (this.Layers != null)
                {
                    this.Layers.Clear();
                }

                // components is created in InitializeComponent and is null if that never ran,
                // hence the test.
                System.ComponentModel.IContainer pComp = this.components;
                if (pComp != null)
                {
                    pComp.Dispose();
                }

                GC.KeepAlive(this);
            }

        }

        /// <summary>
        /// Clears only the managed Layers list; layers already registered with the native view
        /// remain registered there. In design mode the list is left untouched.
        /// </summary>
        public void ClearLayer()
        {
            if (!this.DesignMode)
            {
                Layers.Clear();
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Reading Handle creates the window handle if it does not exist yet.
        /// </summary>
        public IntPtr GetHandle()
        {
            return this.Handle;
        }

        /// <summary>
        /// Designer-created menu and button. contextMenuStripChevron is owned by components, so
        /// disposing components in CleanDispose disposes the menu as well.
        /// </summary>
        private ContextMenuStrip contextMenuStripChevron;
        private ToolStripMenuItem zoomInToolStripMenuItem;
        private Button buttonChevron;
        private ToolStripMenuItem zoomOutToolStripMenuItem;
        private ToolStripMenuItem zoom11ToolStripMenuItem;
        private ToolStripMenuItem zoomFitToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripMenuItem enhanceBandToolStripMenuItem;
        private ToolStripMenuItem enhanceBandMinMaxLinearToolStripMenuItem;
        private ToolStripMenuItem enhanceBandMinMaxEqualizeToolStripMenuItem;
        private ToolStripMenuItem enhanceBandMinMaxSquareRootToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripMenuItem enhanceBandGaussian98LinearToolStripMenuItem;
        private ToolStripMenuItem enhanceBandGaussian98EqualizeToolStripMenuItem;
        private ToolStripMenuItem enhanceBandGaussian98SquareRootToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator3;
        private ToolStripMenuItem enhanceBandGaussian95LinearToolStripMenuItem;
        private ToolStripMenuItem enhanceBandGaussian95EqualizeToolStripMenuItem;
        private ToolStripMenuItem enhanceBandGaussian95SquareRootToolStripMenuItem;
        private ToolStripMenuItem enhanceVisibleEnhanceVisibleAreaToolStripMenuItem;
        private ToolStripMenuItem enhanceVisibleMinMaxLinearToolStripMenuItem;
        private ToolStripMenuItem enhanceVisibleMinMaxEqualizeToolStripMenuItem;
        private ToolStripMenuItem enhanceVisibleMinMaxSquareRootToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator5;
        private ToolStripMenuItem enhanceVisibleGaussian98LinearToolStripMenuItem;
        private ToolStripMenuItem enhanceVisibleGaussian98EqualizeToolStripMenuItem;
        private ToolStripMenuItem enhanceVisibleGaussian98SquareRootToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator6;
        private ToolStripMenuItem enhanceVisibleGaussian95LinearToolStripMenuItem;
        private ToolStripMenuItem enhanceVisibleGaussian95EqualizeToolStripMenuItem;
        private ToolStripMenuItem enhanceVisibleGaussian95SquareRootToolStripMenuItem;
        private IContainer components;

        /// <summary>
        /// InitializeComponent
        /// </summary>
        /// <remarks></remarks>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.contextMenuStripChevron = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.zoomInToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.zoomOutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.zoom11ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.zoomFitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.enhanceBandToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.enhanceBandMinMaxLinearToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.enhanceBandMinMaxEqualizeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.enhanceBandMinMaxSquareRootToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.enhanceBandGaussian98LinearToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.enhanceBandGaussian98EqualizeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.enhanceBandGaussian98SquareRootToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.enhanceBandGaussian95LinearToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.enhanceBandGaussian95EqualizeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.enhanceBandGaussian95SquareRootToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.enhanceVisibleEnhanceVisibleAreaToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.enhanceVisibleMinMaxLinearToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.enhanceVisibleMinMaxEqualizeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.enhanceVisibleMinMaxSquareRootToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
            this.enhanceVisibleGaussian98LinearToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.enhanceVisibleGaussian98EqualizeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.enhanceVisibleGaussian98SquareRootToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator6 = new System.Windows.Forms.ToolStripSeparator();
            this.enhanceVisibleGaussian95LinearToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.enhanceVisibleGaussian95EqualizeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.enhanceVisibleGaussian95SquareRootToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.buttonChevron = new System.Windows.Forms.Button();
            this.contextMenuStripChevron.SuspendLayout();
            this.SuspendLayout();
            // 
            // contextMenuStripChevron
            // 
            this.contextMenuStripChevron.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.zoomInToolStripMenuItem,
            this.zoomOutToolStripMenuItem,
            this.zoom11ToolStripMenuItem,
            this.zoomFitToolStripMenuItem,
            this.toolStripSeparator1,
            this.enhanceBandToolStripMenuItem,
            this.enhanceVisibleEnhanceVisibleAreaToolStripMenuItem});
            this.contextMenuStripChevron.Name = "contextMenuStripChevron";
            this.contextMenuStripChevron.Size = new System.Drawing.Size(204, 164);
            // 
            // zoomInToolStripMenuItem
            // 
            this.zoomInToolStripMenuItem.Name = "zoomInToolStripMenuItem";
            this.zoomInToolStripMenuItem.Size = new System.Drawing.Size(203, 22);
            this.zoomInToolStripMenuItem.Text = "Zoom In";
            this.zoomInToolStripMenuItem.Click += new System.EventHandler(this.zoomInToolStripMenuItem_Click);
            // 
            // zoomOutToolStripMenuItem
            // 
            this.zoomOutToolStripMenuItem.Name = "zoomOutToolStripMenuItem";
            this.zoomOutToolStripMenuItem.Size = new System.Drawing.Size(203, 22);
            this.zoomOutToolStripMenuItem.Text = "Zoom Out";
            this.zoomOutToolStripMenuItem.Click += new System.EventHandler(this.zoomOutToolStripMenuItem_Click);
            // 
            // zoom11ToolStripMenuItem
            // 
            this.zoom11ToolStripMenuItem.Name = "zoom11ToolStripMenuItem";
            this.zoom11ToolStripMenuItem.Size = new System.Drawing.Size(203, 22);
            this.zoom11ToolStripMenuItem.Text = "Zoom 1:1";
            this.zoom11ToolStripMenuItem.Click += new System.EventHandler(this.zoom11ToolStripMenuItem_Click);
            // 
            // zoomFitToolStripMenuItem
            // 
            this.zoomFitToolStripMenuItem.Name = "zoomFitToolStripMenuItem";
            this.zoomFitToolStripMenuItem.Size = new System.Drawing.Size(203, 22);
            this.zoomFitToolStripMenuItem.Text = "Zoom Fit";
            this.zoomFitToolStripMenuItem.Click += new System.EventHandler(this.zoomFitToolStripMenuItem_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(200, 6);
            // 
            // enhanceBandToolStripMenuItem
            // 
            this.enhanceBandToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.enhanceBandMinMaxLinearToolStripMenuItem,
            this.enhanceBandMinMaxEqualizeToolStripMenuItem,
            this.enhanceBandMinMaxSquareRootToolStripMenuItem,
            this.toolStripSeparator2,
            this.enhanceBandGaussian98LinearToolStripMenuItem,
            this.enhanceBandGaussian98EqualizeToolStripMenuItem,
            this.enhanceBandGaussian98SquareRootToolStripMenuItem,
            this.toolStripSeparator3,
            this.enhanceBandGaussian95LinearToolStripMenuItem,
            this.enhanceBandGaussian95EqualizeToolStripMenuItem,
            this.enhanceBandGaussian95SquareRootToolStripMenuItem});
            this.enhanceBandToolStripMenuItem.Name = "enhanceBandToolStripMenuItem";
            this.enhanceBandToolStripMenuItem.Size = new System.Drawing.Size(203, 22);
            this.enhanceBandToolStripMenuItem.Text = "Enhance : Whole region";
            // 
            // enhanceBandMinMaxLinearToolStripMenuItem
            // 
            this.enhanceBandMinMaxLinearToolStripMenuItem.Name = "enhanceBandMinMaxLinearToolStripMenuItem";
            this.enhanceBandMinMaxLinearToolStripMenuItem.Size = new System.Drawing.Size(224, 22);
            this.enhanceBandMinMaxLinearToolStripMenuItem.Text = "MinMax - Linear";
            this.enhanceBandMinMaxLinearToolStripMenuItem.Click += new System.EventHandler(this.enhanceBandMinMaxLinearToolStripMenuItem_Click);
            // 
            // enhanceBandMinMaxEqualizeToolStripMenuItem
            // 
            this.enhanceBandMinMaxEqualizeToolStripMenuItem.Name = "enhanceBandMinMaxEqualizeToolStripMenuItem";
            this.enhanceBandMinMaxEqualizeToolStripMenuItem.Size = new System.Drawing.Size(224, 22);
            this.enhanceBandMinMaxEqualizeToolStripMenuItem.Text = "MinMax - Equalize";
            this.enhanceBandMinMaxEqualizeToolStripMenuItem.Click += new System.EventHandler(this.enhanceBandMinMaxEqualizeToolStripMenuItem_Click);
            // 
            // enhanceBandMinMaxSquareRootToolStripMenuItem
            // 
            this.enhanceBandMinMaxSquareRootToolStripMenuItem.Name = "enhanceBandMinMaxSquareRootToolStripMenuItem";
            this.enhanceBandMinMaxSquareRootToolStripMenuItem.Size = new System.Drawing.Size(224, 22);
            this.enhanceBandMinMaxSquareRootToolStripMenuItem.Text = "MinMax - SquareRoot";
            this.enhanceBandMinMaxSquareRootToolStripMenuItem.Click += new System.EventHandler(this.enhanceBandMinMaxSquareRootToolStripMenuItem_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(221, 6);
            // 
            // enhanceBandGaussian98LinearToolStripMenuItem
            // 
            this.enhanceBandGaussian98LinearToolStripMenuItem.Name = "enhanceBandGaussian98LinearToolStripMenuItem";
            this.enhanceBandGaussian98LinearToolStripMenuItem.Size = new System.Drawing.Size(224, 22);
            this.enhanceBandGaussian98LinearToolStripMenuItem.Text = "Gaussian 98% - Linear";
            this.enhanceBandGaussian98LinearToolStripMenuItem.Click += new System.EventHandler(this.enhanceBandGaussian98LinearToolStripMenuItem_Click);
            // 
            // enhanceBandGaussian98EqualizeToolStripMenuItem
            // 
            this.enhanceBandGaussian98EqualizeToolStripMenuItem.Name = "enhanceBandGaussian98EqualizeToolStripMenuItem";
            this.enhanceBandGaussian98EqualizeToolStripMenuItem.Size = new System.Drawing.Size(224, 22);
            this.enhanceBandGaussian98EqualizeToolStripMenuItem.Text = "Gaussian 98% - Equalize";
            this.enhanceBandGaussian98EqualizeToolStripMenuItem.Click += new System.EventHandler(this.enhanceBandGaussian98EqualizeToolStripMenuItem_Click);
            // 
            // enhanceBandGaussian98SquareRootToolStripMenuItem
            // 
            this.enhanceBandGaussian98SquareRootToolStripMenuItem.Name = "enhanceBandGaussian98SquareRootToolStripMenuItem";
            this.enhanceBandGaussian98SquareRootToolStripMenuItem.Size = new System.Drawing.Size(224, 22);
            this.enhanceBandGaussian98SquareRootToolStripMenuItem.Text = "Gaussian 98% - SquareRoot";
            this.enhanceBandGaussian98SquareRootToolStripMenuItem.Click += new System.EventHandler(this.enhanceBandGaussian98SquareRootToolStripMenuItem_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(221, 6);
            // 
            // enhanceBandGaussian95LinearToolStripMenuItem
            // 
            this.enhanceBandGaussian95LinearToolStripMenuItem.Name = "enhanceBandGaussian95LinearToolStripMenuItem";
            this.enhanceBandGaussian95LinearToolStripMenuItem.Size = new System.Drawing.Size(224, 22);
            this.enhanceBandGaussian95LinearToolStripMenuItem.Text = "Gaussian 95% - Linear";
            this.enhanceBandGaussian95LinearToolStripMenuItem.Click += new System.EventHandler(this.enhanceBandGaussian95LinearToolStripMenuItem_Click);
            // 
            // enhanceBandGaussian95EqualizeToolStripMenuItem
            // 
            this.enhanceBandGaussian95EqualizeToolStripMenuItem.Name = "enhanceBandGaussian95EqualizeToolStripMenuItem";
            this.enhanceBandGaussian95EqualizeToolStripMenuItem.Size = new System.Drawing.Size(224, 22);
            this.enhanceBandGaussian95EqualizeToolStripMenuItem.Text = "Gaussian 95% - Equalize";
            this.enhanceBandGaussian95EqualizeToolStripMenuItem.Click += new System.EventHandler(this.enhanceBandGaussian95EqualizeToolStripMenuItem_Click);
            // 
            // enhanceBandGaussian95SquareRootToolStripMenuItem
            // 
            this.enhanceBandGaussian95SquareRootToolStripMenuItem.Name = "enhanceBandGaussian95SquareRootToolStripMenuItem";
            this.enhanceBandGaussian95SquareRootToolStripMenuItem.Size = new System.Drawing.Size(224, 22);
            this.enhanceBandGaussian95SquareRootToolStripMenuItem.Text = "Gaussian 95% - SquareRoot";
            this.enhanceBandGaussian95SquareRootToolStripMenuItem.Click += new System.EventHandler(this.enhanceBandGaussian95SquareRootToolStripMenuItem_Click);
            // 
            // enhanceVisibleEnhanceVisibleAreaToolStripMenuItem
            // 
            this.enhanceVisibleEnhanceVisibleAreaToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.enhanceVisibleMinMaxLinearToolStripMenuItem,
            this.enhanceVisibleMinMaxEqualizeToolStripMenuItem,
            this.enhanceVisibleMinMaxSquareRootToolStripMenuItem,
            this.toolStripSeparator5,
            this.enhanceVisibleGaussian98LinearToolStripMenuItem,
            this.enhanceVisibleGaussian98EqualizeToolStripMenuItem,
            this.enhanceVisibleGaussian98SquareRootToolStripMenuItem,
            this.toolStripSeparator6,
            this.enhanceVisibleGaussian95LinearToolStripMenuItem,
            this.enhanceVisibleGaussian95EqualizeToolStripMenuItem,
            this.enhanceVisibleGaussian95SquareRootToolStripMenuItem});
            this.enhanceVisibleEnhanceVisibleAreaToolStripMenuItem.Name = "enhanceVisibleEnhanceVisibleAreaToolStripMenuItem";
            this.enhanceVisibleEnhanceVisibleAreaToolStripMenuItem.Size = new System.Drawing.Size(203, 22);
            this.enhanceVisibleEnhanceVisibleAreaToolStripMenuItem.Text = "Enhance : Visible region";
            // 
            // enhanceVisibleMinMaxLinearToolStripMenuItem
            // 
            this.enhanceVisibleMinMaxLinearToolStripMenuItem.Name = "enhanceVisibleMinMaxLinearToolStripMenuItem";
            this.enhanceVisibleMinMaxLinearToolStripMenuItem.Size = new System.Drawing.Size(224, 22);
            this.enhanceVisibleMinMaxLinearToolStripMenuItem.Text = "MinMax - Linear";
            this.enhanceVisibleMinMaxLinearToolStripMenuItem.Click += new System.EventHandler(this.enhanceVisibleMinMaxLinearToolStripMenuItem_Click);
            // 
            // enhanceVisibleMinMaxEqualizeToolStripMenuItem
            // 
            this.enhanceVisibleMinMaxEqualizeToolStripMenuItem.Name = "enhanceVisibleMinMaxEqualizeToolStripMenuItem";
            this.enhanceVisibleMinMaxEqualizeToolStripMenuItem.Size = new System.Drawing.Size(224, 22);
            this.enhanceVisibleMinMaxEqualizeToolStripMenuItem.Text = "MinMax - Equalize";
            this.enhanceVisibleMinMaxEqualizeToolStripMenuItem.Click += new System.EventHandler(this.enhanceVisibleMinMaxEqualizeToolStripMenuItem_Click);
            // 
            // enhanceVisibleMinMaxSquareRootToolStripMenuItem
            // 
            this.enhanceVisibleMinMaxSquareRootToolStripMenuItem.Name = "enhanceVisibleMinMaxSquareRootToolStripMenuItem";
            this.enhanceVisibleMinMaxSquareRootToolStripMenuItem.Size = new System.Drawing.Size(224, 22);
            this.enhanceVisibleMinMaxSquareRootToolStripMenuItem.Text = "MinMax - SquareRoot";
            this.enhanceVisibleMinMaxSquareRootToolStripMenuItem.Click += new System.EventHandler(this.enhanceVisibleMinMaxSquareRootToolStripMenuItem_Click);
            // 
            // toolStripSeparator5
            // 
            this.toolStripSeparator5.Name = "toolStripSeparator5";
            this.toolStripSeparator5.Size = new System.Drawing.Size(221, 6);
            // 
            // enhanceVisibleGaussian98LinearToolStripMenuItem
            // 
            this.enhanceVisibleGaussian98LinearToolStripMenuItem.Name = "enhanceVisibleGaussian98LinearToolStripMenuItem";
            this.enhanceVisibleGaussian98LinearToolStripMenuItem.Size = new System.Drawing.Size(224, 22);
            this.enhanceVisibleGaussian98LinearToolStripMenuItem.Text = "Gaussian 98% - Linear";
            this.enhanceVisibleGaussian98LinearToolStripMenuItem.Click += new System.EventHandler(this.enhanceVisibleGaussian98LinearToolStripMenuItem_Click);
            // 
            // enhanceVisibleGaussian98EqualizeToolStripMenuItem
            // 
            this.enhanceVisibleGaussian98EqualizeToolStripMenuItem.Name = "enhanceVisibleGaussian98EqualizeToolStripMenuItem";
            this.enhanceVisibleGaussian98EqualizeToolStripMenuItem.Size = new System.Drawing.Size(224, 22);
            this.enhanceVisibleGaussian98EqualizeToolStripMenuItem.Text = "Gaussian 98% - Equalize";
            this.enhanceVisibleGaussian98EqualizeToolStripMenuItem.Click += new System.EventHandler(this.enhanceVisibleGaussian98EqualizeToolStripMenuItem_Click);
            // 
            // enhanceVisibleGaussian98SquareRootToolStripMenuItem
            // 
            this.enhanceVisibleGaussian98SquareRootToolStripMenuItem.Name = "enhanceVisibleGaussian98SquareRootToolStripMenuItem";
            this.enhanceVisibleGaussian98SquareRootToolStripMenuItem.Size = new System.Drawing.Size(224, 22);
            this.enhanceVisibleGaussian98SquareRootToolStripMenuItem.Text = "Gaussian 98% - SquareRoot";
            this.enhanceVisibleGaussian98SquareRootToolStripMenuItem.Click += new System.EventHandler(this.enhanceVisibleGaussian98SquareRootToolStripMenuItem_Click);
            // 
            // toolStripSeparator6
            // 
            this.toolStripSeparator6.Name = "toolStripSeparator6";
            this.toolStripSeparator6.Size = new System.Drawing.Size(221, 6);
            // 
            // enhanceVisibleGaussian95LinearToolStripMenuItem
            // 
            this.enhanceVisibleGaussian95LinearToolStripMenuItem.Name = "enhanceVisibleGaussian95LinearToolStripMenuItem";
            this.enhanceVisibleGaussian95LinearToolStripMenuItem.Size = new System.Drawing.Size(224, 22);
            this.enhanceVisibleGaussian95LinearToolStripMenuItem.Text = "Gaussian 95% - Linear";
            this.enhanceVisibleGaussian95LinearToolStripMenuItem.Click += new System.EventHandler(this.enhanceVisibleGaussian95LinearToolStripMenuItem_Click);
            // 
            // enhanceVisibleGaussian95EqualizeToolStripMenuItem
            // 
            this.enhanceVisibleGaussian95EqualizeToolStripMenuItem.Name = "enhanceVisibleGaussian95EqualizeToolStripMenuItem";
            this.enhanceVisibleGaussian95EqualizeToolStripMenuItem.Size = new System.Drawing.Size(224, 22);
            this.enhanceVisibleGaussian95EqualizeToolStripMenuItem.Text = "Gaussian 95% - Equalize";
            this.enhanceVisibleGaussian95EqualizeToolStripMenuItem.Click += new System.EventHandler(this.enhanceVisibleGaussian95EqualizeToolStripMenuItem_Click);
            // 
            // enhanceVisibleGaussian95SquareRootToolStripMenuItem
            // 
            this.enhanceVisibleGaussian95SquareRootToolStripMenuItem.Name = "enhanceVisibleGaussian95SquareRootToolStripMenuItem";
            this.enhanceVisibleGaussian95SquareRootToolStripMenuItem.Size = new System.Drawing.Size(224, 22);
            this.enhanceVisibleGaussian95SquareRootToolStripMenuItem.Text = "Gaussian 95% - SquareRoot";
            this.enhanceVisibleGaussian95SquareRootToolStripMenuItem.Click += new System.EventHandler(this.enhanceVisibleGaussian95SquareRootToolStripMenuItem_Click);
            // 
            // buttonChevron
            // 
            this.buttonChevron.BackColor = System.Drawing.Color.Black;
            this.buttonChevron.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.buttonChevron.Font = new System.Drawing.Font("휴먼중간팸체", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(129)));
            this.buttonChevron.ForeColor = System.Drawing.Color.White;
            this.buttonChevron.Location = new System.Drawing.Point(0, 0);
            this.buttonChevron.Margin = new System.Windows.Forms.Padding(0);
            this.buttonChevron.Name = "buttonChevron";
            this.buttonChevron.Size = new System.Drawing.Size(21, 23);
            this.buttonChevron.TabIndex = 1;
            this.buttonChevron.Text = "≫";
            this.buttonChevron.UseVisualStyleBackColor = true;
            this.buttonChevron.Visible = false;
            this.buttonChevron.Click += new System.EventHandler(this.buttonChevron_Click);
            // 
            // NXImageView
            // 
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Controls.Add(this.buttonChevron);
            this.ForeColor = System.Drawing.SystemColors.ControlText;
            this.Name = "NXImageView";
            this.Size = new System.Drawing.Size(476, 341);
            this.ControlAdded += new System.Windows.Forms.ControlEventHandler(this.OnControlAdded);
            this.HandleDestroyed += new System.EventHandler(this.OnDestory);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.OnPaint);
            this.MouseEnter += new System.EventHandler(this.OnMouseEnter);
            this.MouseLeave += new System.EventHandler(this.OnMouseLeave);
            this.ParentChanged += new System.EventHandler(this.OnParentChanged);
            this.contextMenuStripChevron.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        // Custom function for QA team's convenience.
        public void SetUnderMouse(bool bUnderMouse)
        {
            // Overrides the flag maintained by MouseEnter and MouseLeave; the next real enter or
            // leave overwrites it again.
            m_bUnderMouse = bUnderMouse;
        }

        public bool IsUnderMouse()
        {
            return m_bUnderMouse;
        }

        /// <summary>
        /// Visibility of the chevron button and the gate checked by its click and menu handlers are
        /// written together, so enabling shows the button and makes its menu work.
        /// </summary>
        public void SetEnableChevronMenu(bool enable)
        {
            m_bEnableChevronMenu = enable;
            if (enable == true)
            {
                this.buttonChevron.Show();
            }
            else
            {
                this.buttonChevron.Hide();
            }
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Add an image layer
        /// </summary>
        /// <param name="layer"></param>
        /// <returns></returns>
        unsafe public bool AddImageLayer(ref NXImageLayer layer)
        {
            // Registers a layer with the native view. Returns false with no side effect in design
            // mode, with no native view, with a null layer, or when the layer has no native
            // object. Otherwise the native result is returned, while the layer is appended to
            // Layers and its m_bAutoDelete cleared whatever that result was. The parameter is
            // passed by ref but is not reassigned here.
            if (this.DesignMode)
                return false;

            if (m_pImageView == null)   // ImageView already destoryed
                return false;

            // Local copy used only for the null test; it refers to the same object as layer.
            NXImageLayer l = layer;
            if (l == null) return false;

            if (l.GetNativePtr().ToPointer() == null)
            {
                GC.KeepAlive(this);
                return false;
            }

            // The native view receives the layer's native object through GetNativePtr. Layers
            // receives the managed wrapper even when ret is false, so the list can hold a layer
            // the native view did not accept.
            bool ret = m_pImageView->AddImageLayer((Elnovex.XDL.IMAGE.XImageLayerBase*)layer.GetNativePtr().ToPointer());
            Layers.Add(layer);

            // Cleared for each layer that reaches this point, including ones the native call
            // returned false for.
            layer.m_bAutoDelete = false;

            // Keeps this view reachable until here, so its finalizer cannot run while m_pImageView
            // is still in use by the native call above.
            GC.KeepAlive(this);

            return ret;
        }
        /// <summary>
        /// Remove an image layer
        /// </summary>
        /// <param name="layer"></param>
        /// <returns></returns>
        unsafe public bool RemoveImageLayer(NXImageLayer layer)
        {
            // Same guards as AddImageLayer. The managed entry is removed only when the native view
            // reports success; a false native result leaves Layers untouched and returns false.
            if (this.DesignMode)
                return false;

            if (m_pImageView == null)   // ImageView already destoryed
                return false;

            if (layer == null) return false;

            if (layer.GetNativePtr().ToPointer() == null)
            {
                GC.KeepAlive(this);
                return false;
            }

            if (m_pImageView->RemoveImageLayer((Elnovex.XDL.IMAGE.XImageLayerBase*)layer.GetNativePtr().ToPointer()) == false)
            {
                GC.KeepAlive(this);
                return false;
            }

            // ArrayList.Remove drops the first matching entry and does nothing if the layer is not
            // in the list.
            Layers.Remove(layer);

            GC.KeepAlive(this);

            return true;
        }

        /// <summary>
        /// HandleDestroyed handler: passes this view to the shared engine's DestoryView when both a
        /// native view and an engine exist. The ref local is only the argument; its value
        /// afterwards is not read here.
        /// </summary>
        unsafe private void OnDestory(object sender, System.EventArgs e)
        {
            if (this.DesignMode)
                return;

            NXImageView thisView = null;

            if (m_pImageView != null && m_ImageEngine != null)
            {
                thisView = this;
                m_ImageEngine.DestoryView(ref thisView);
            }

            GC.KeepAlive(this);
        }

        private void OnMouseEnter(object sender, System.EventArgs e)
        {
            m_bUnderMouse = true;
        }

        private void OnMouseLeave(object sender, System.EventArgs e)
        {
            m_bUnderMouse = false;
        }

        /// <summary>
        /// Keeps this panel limited to recognised layer types: any other control is removed again
        /// right after being added. buttonChevron stays because InitializeComponent adds it before
        /// subscribing this handler. Layers get the Move and Resize handlers that drive SortControl
        /// and the fixed size.
        /// </summary>
        private void OnControlAdded(object sender, ControlEventArgs e)
        {
            if (IsImageLayer(e.Control) == false)
            {
                this.Controls.Remove(e.Control);
            }
            else
            {
                EventHandler delegate1 = this.OnLayerMoveEvent;
                e.Control.Move += delegate1;
                EventHandler delegate2 = this.OnLayerResizeEvent;
                e.Control.Resize += delegate2;
            }
            // The panel is repainted whether the control was kept or removed.
            Invalidate();
        }

        /// <summary>
        /// In design mode draws a light gray strip with a caption and returns. This test reads
        /// DesignContext.DesignMode, not the control's own DesignMode property. Outside design mode
        /// painting is handed to RefreshScreen, which invalidates the native view.
        /// </summary>
        private void OnPaint(object sender, PaintEventArgs e)
        {
            if (DesignContext.DesignMode == true)
            {
                Font font = this.Font;
                SolidBrush brush = new SolidBrush(this.ForeColor);
                float h = font.Height;
                RectangleF layoutRectangle = new RectangleF(10f, 10f, 200, h);

                SolidBrush brush2 = new SolidBrush(Color.LightGray);
                e.Graphics.FillRectangle(brush2, 0, 5, this.Width, 20);

                string text = "XDL ImageView";

                e.Graphics.DrawString(text, font, brush, layoutRectangle);
                return;
            }

            RefreshScreen();
        }

        // Added for multithreaded control
        private void OnParentChanged(object sender, EventArgs e)
        {
            // Hooks the parent's handle and focus events on the first ParentChanged only; later
            // parent changes do not move these subscriptions to a new parent.
            if (m_bParentHandleEventAdded == false)
            {
                this.Parent.HandleCreated += new EventHandler(this.ParentForm_HandleCreated);
        	    this.Parent.HandleDestroyed += new EventHandler(this.ParentForm_HandleDestroyed);
        	    this.Parent.GotFocus += new EventHandler(this.ParentForm_GotFocus);
        	    this.Parent.LostFocus += new EventHandler(this.ParentForm_LostFocus);
    
                m_bParentHandleEventAdded = true;
            }
        }

		/// <summary>
		/// A focus change on the parent repaints the native view.
		/// </summary>
		private void ParentForm_GotFocus(Object sender, System.EventArgs e)
        {
            RefreshScreen();
        }
		/// <summary>
		/// Losing focus repaints the same way as gaining it.
		/// </summary>
		private void ParentForm_LostFocus(Object sender, System.EventArgs e)
        {
            RefreshScreen();
        }
        
        // Default Layer Added when parent has allocated windows handle
        unsafe private void ParentForm_HandleCreated(object sender, System.EventArgs e)
        {
            // Registers existing child layers with the native view once the parent's window handle
            // exists, provided m_pImageView is set and this has not been done before. Children are
            // taken in order of decreasing Top, so the layer lowest on screen is registered first.
            // Example: layers at Tops 110, 75 and 40 are added in that order.
            ArrayList imageLayerList;
            Control maxControl;
            
            // sender is the parent whose handle was just created.
            this.Parent = (Control)sender;

            if (DesignContext.DesignMode == true)
            {
                GC.KeepAlive(this);
                return;
            }

            if (m_pImageView != null && m_bLayerAdded == false)
            {

                /* Sort by position, from bottom to top */
            	imageLayerList = new ArrayList();

                // The working copy includes every child, the chevron button too; non-layers are
                // dropped from the copy without being registered.
                for( int i=0; i < this.Controls.Count; i++)
                {
                    imageLayerList.Add(this.Controls[i]);
                }


                /* Add Images */
                if (imageLayerList.Count > 0)
                {
                    do
                    {
                        maxControl = null;
                        // A start value below any usual Top, so the first non-null control wins
                        // the first comparison. Because the test is strict, the earliest index
                        // wins among equal Tops. A control with Top at or below -1000 is never
                        // chosen; once only such controls remain, maxControl stays null and the
                        // loop breaks.
                        int maxTop = -1000; // Panel's top is 0.
                        for(int i=0; i < imageLayerList.Count; i++)
                        {
                            Control control = (Control)imageLayerList[i];

                            if( control != null && control.Top > maxTop)
                            {
                                maxControl = control;
                                maxTop = control.Top;
                            }
                        }

                        if (maxControl == null)
                                break;

                            imageLayerList.Remove(maxControl);
                            // Only recognised layer types are registered, and the cast requires
                            // the control to be an NXImageLayer.
                            if (IsImageLayer(maxControl) == true)
                            {
                                NXImageLayer layer = (NXImageLayer)maxControl;
                                AddImageLayer(ref layer);
                            }
                    }
                        while(imageLayerList.Count > 0);
                }

                // Set even when some AddImageLayer calls returned false, so a failed registration
                // is not repeated by this handler.
                m_bLayerAdded = true;
            }
        }

        /// <summary>
        /// Setting Parent to null removes this view from the parent's Controls. That raises
        /// ParentChanged, and OnParentChanged then does nothing because its flag is already set.
        /// </summary>
        private void ParentForm_HandleDestroyed(object sender, System.EventArgs e)
        {
            this.Parent = null;
        }

        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)]
        unsafe protected bool IsImageLayer(object obj)
        {
            if (obj == null)
                return false;

            try
            {
                if (obj.GetType().FullName == "Elnovex.NXDL.NXImage.NXImageLayerAnnotation" ||
                    (obj.GetType().FullName == "Elnovex::NXDL::NXImage::NXImageLayerAnnotation") ||
                    (obj.GetType().FullName == "Elnovex.NXDL.NXImage.NXImageLayerComposites") ||
                    (obj.GetType().FullName == "Elnovex::NXDL::NXImage::NXImageLayerComposites") ||
                    (obj.GetType().FullName == "Elnovex.NXDL.NXImage.NXImageLayerGrid") ||
                    (obj.GetType().FullName == "Elnovex::NXDL::NXImage::NXImageLayerGrid") ||
                     (obj.GetType().FullName == "Elnovex.NXDL.NXImage.NXImageLayerCompLink") ||
                    (obj.GetType().FullName == "Elnovex::NXDL::NXImage::NXImageLayerCompLink") ||
                    (obj.GetType().FullName == "Elnovex.NXDL.NXImage.NXImageLayerUI") ||
                    (obj.GetType().FullName == "Elnovex::NXDL::NXImage::NXImageLayerUI") ||
                    (obj.GetType().FullName == "Elnovex.NXDL.NXImage.NXImageLayerGPU") ||
                    (obj.GetType().FullName == "Elnovex::NXDL::NXImage::NXImageLayerGPU") ||
                    (obj.GetType().FullName == "Elnovex.NXDL.NXImage.NXImageLayerBoundBox") ||
                    (obj.GetType().FullName == "Elnovex::NXDL::NXImage::NXImageLayerBoundBox") ||
                    (obj.GetType().FullName == "Elnovex.NXDL.NXImage.NXImageLayerStereoComposites") ||
                    (obj.GetType().FullName == "Elnovex::NXDL::NXImage::NXImageLayerStereoComposites") ||
                    (obj.GetType().FullName == "Elnovex.NXDL.NSCENE.NXImageLayerSceneEditor") ||
                    (obj.GetType().FullName == "Elnovex::NXDL::NSCENE::NXImageLayerSceneEditor") ||
                    (obj.GetType().FullName == "Elnovex.NXDL.NSCENE.NXImageLayerSceneDisplay") ||
                    (obj.GetType().FullName == "Elnovex::NXDL::NSCENE::NXImageLayerSceneDisplay") ||
                    (obj.GetType().FullName == "Elnovex.NXDL.NXImage.NXImageLayerVectorDisplay") ||
                    (obj.GetType().FullName == "Elnovex::NXDL::NXImage::NXImageLayerVectorDisplay") ||
                    (obj.GetType().FullName == "Elnovex.NXDL.NXImage.NXImageLayerVectorEditor") ||
                    (obj.GetType().FullName == "Elnovex::NXDL::NXImage::NXImageLayerVectorEditor") ||
                    (obj.GetType().FullName == "Elnovex.NXDL.NXImage.NXImageLayerStereoVectorEditor") ||
                    (obj.GetType().FullName == "Elnovex::NXDL::NXImage::NXImageLayerStereoVectorEditor") ||
                    (obj.GetType().FullName == "Elnovex.NXDL.NXVideo.NXImageLayerVideo") ||
                    (obj.GetType().FullName == "Elnovex::NXDL::NXVideo::NXImageLayerVideo") ||
                    (obj.GetType().FullName == "Elnovex.NXDL.NXVideo.NXImageLayerVideoMosaic") ||
                    (obj.GetType().FullName == "Elnovex::NXDL::NXVideo::NXImageLayerVideoMosaic")
                    )
                    return true;
                else
                    return false;
            }

            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// ApplyEnhance
        /// </summary>
        /// <param name="coverage"></param>
        /// <param name="cutType"></param>
        /// <param name="stretchType"></param>
        /// <returns></returns>
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)]
        unsafe protected bool ApplyEnhance(eCompStretchCoverage coverage, eCompCutType cutType, eCompStretchType stretchType)
        {
            // Applies one cut and stretch setting to each composite-type child, walking from the
            // last child index to the first. Plain composites have one comp manager; link and
            // stereo composites have two, and each is set separately. Returns true if at least one
            // manager accepted the setting, and invalidates the native view whether or not any
            // did.
            bool ret = false;

            for (int i = this.Controls.Count - 1; i >= 0; i--)
            {
                // Matched by exact type name, in the same way as IsImageLayer.
                if (this.Controls[i].GetType().FullName == "Elnovex.NXDL.NXImage.NXImageLayerComposites" ||
                   this.Controls[i].GetType().FullName == "Elnovex::NXDL::NXImage::NXImageLayerComposites")
                {
                    NXImageLayerComposites layerC = (NXImageLayerComposites)this.Controls[i];

                    XDMCompManager compM = layerC.GetXDMCompManager();

                    if (SetCompManagerEnhanceCutStretch(compM, coverage, cutType, stretchType) == true)
                    {
                        ret = true;
                        layerC.Invalidate();
                    }

                }

                else if (this.Controls[i].GetType().FullName == "Elnovex.NXDL.NXImage.NXImageLayerCompLink" ||
                       this.Controls[i].GetType().FullName == "Elnovex::NXDL::NXImage::NXImageLayerCompLink")
                {
                    NXImageLayerCompLink layerCL = (NXImageLayerCompLink)this.Controls[i];

                    XDMCompManager compM1 = (XDMCompManager)(layerCL.GetXDLCompManager1());
                    XDMCompManager compM2 = (XDMCompManager)(layerCL.GetXDLCompManager2());

                    // ret carries over from earlier children, so once any earlier layer succeeded
                    // this layer is invalidated even when neither of its own managers accepted the
                    // setting.
                    if (SetCompManagerEnhanceCutStretch(compM1, coverage, cutType, stretchType) == true)
                        ret = true;

                    if (SetCompManagerEnhanceCutStretch(compM2, coverage, cutType, stretchType) == true)
                        ret = true;

                    if (ret == true)
                        layerCL.Invalidate();


                }

                else if (this.Controls[i].GetType().FullName == "Elnovex.NXDL.NXImage.NXImageLayerStereoComposites" ||
                       this.Controls[i].GetType().FullName == "Elnovex::NXDL::NXImage::NXImageLayerStereoComposites")
                {
                    NXImageLayerStereoComposites layerSC = (NXImageLayerStereoComposites)this.Controls[i];

                    XDMCompManager compM1 = (XDMCompManager)(layerSC.GetXDMCompManagerL());
                    XDMCompManager compM2 = (XDMCompManager)(layerSC.GetXDMCompManagerR());

                    // Left and right managers are set independently; one can accept while the
                    // other does not.
                    if (SetCompManagerEnhanceCutStretch(compM1, coverage, cutType, stretchType) == true)
                    {
                        ret = true;
                    }
                    if (SetCompManagerEnhanceCutStretch(compM2, coverage, cutType, stretchType) == true)
                    {
                        ret = true;
                    }

                    if (ret == true)
                        layerSC.Invalidate();

                }

                else
                {
                    continue;
                }


            }

            // Refreshes the native view after all layers have been handled, and only when it
            // exists.
            if (m_pImageView != null)
            {
                m_pImageView->Invalidate();
                Console.WriteLine("ImageView->Invalidate with apply enhance");
            }

            GC.KeepAlive(this);

            return ret;
        }

        /// <summary>
        /// Opens the menu anchored at the button's top-right corner, dropping below and to the
        /// right. Example: with the 21 by 23 button, the anchor is (21, 0) in button coordinates.
        /// </summary>
        private void buttonChevron_Click(object sender, EventArgs e)
        {
            if (m_bEnableChevronMenu == true)
            {
                Rectangle rect = this.buttonChevron.ClientRectangle;
                int x = rect.Left + rect.Width;
                int y = rect.Top;

                Point p = new Point(x, y);
                Console.WriteLine("## Relative X : {0} Y : {1}", p.X, p.Y);

                contextMenuStripChevron.Show(buttonChevron, p, ToolStripDropDownDirection.BelowRight);
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Passes 1 straight to the native zoom; unlike the public Zoom, no zero check or
        /// RefreshScreen follows.
        /// </summary>
        unsafe private void zoomInToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (m_bEnableChevronMenu == true && m_pImageView != null)
            {
                m_pImageView->Zoom(1);
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Passes -1 straight to the native zoom, again without RefreshScreen.
        /// </summary>
        unsafe private void zoomOutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (m_bEnableChevronMenu == true && m_pImageView != null)
            {
                m_pImageView->Zoom(-1);
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Calls the native ZoomOneToOne directly; the public ZoomOneToOne additionally refreshes
        /// the screen.
        /// </summary>
        unsafe private void zoom11ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (m_bEnableChevronMenu == true && m_pImageView != null)
            {
                m_pImageView->ZoomOneToOne();
                GC.KeepAlive(this);
            }

        }

        /// <summary>
        /// Calls the native ZoomFit directly, without the RefreshScreen that the public ZoomFit
        /// adds.
        /// </summary>
        unsafe private void zoomFitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (m_bEnableChevronMenu == true && m_pImageView != null)
            {
                m_pImageView->ZoomFit();
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// The "Whole region" items pass eAll coverage. Each item differs only in the cut and
        /// stretch pair handed to ApplyEnhance, and its result is ignored.
        /// </summary>
        unsafe private void enhanceBandMinMaxLinearToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (m_bEnableChevronMenu == true && m_pImageView != null)
            {
                ApplyEnhance(eCompStretchCoverage.eAll,
                             eCompCutType.eMinMax,
                             eCompStretchType.eLinear);
            }
        }

        unsafe private void enhanceBandMinMaxEqualizeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (m_bEnableChevronMenu == true && m_pImageView != null)
            {
                ApplyEnhance(eCompStretchCoverage.eAll,
                             eCompCutType.eMinMax,
                             eCompStretchType.eEqualize);
            }
        }

        unsafe private void enhanceBandMinMaxSquareRootToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (m_bEnableChevronMenu == true && m_pImageView != null)
            {
                ApplyEnhance(eCompStretchCoverage.eAll,
                             eCompCutType.eMinMax,
                             eCompStretchType.eSquareRoot);
            }
        }

        /// <summary>
        /// Same as the MinMax items but with the Gaussian 98 cut.
        /// </summary>
        unsafe private void enhanceBandGaussian98LinearToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (m_bEnableChevronMenu == true && m_pImageView != null)
            {
                ApplyEnhance(eCompStretchCoverage.eAll,
                            eCompCutType.eGaussian98,
                            eCompStretchType.eLinear);
            }
        }

        unsafe private void enhanceBandGaussian98EqualizeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (m_bEnableChevronMenu == true && m_pImageView != null)
            {
                ApplyEnhance(eCompStretchCoverage.eAll,
                            eCompCutType.eGaussian98,
                            eCompStretchType.eEqualize);
            }
        }

        unsafe private void enhanceBandGaussian98SquareRootToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (m_bEnableChevronMenu == true && m_pImageView != null)
            {
                ApplyEnhance(eCompStretchCoverage.eAll,
                            eCompCutType.eGaussian98,
                            eCompStretchType.eSquareRoot);
            }
        }

        /// <summary>
        /// Same as the MinMax items but with the Gaussian 95 cut.
        /// </summary>
        unsafe private void enhanceBandGaussian95LinearToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (m_bEnableChevronMenu == true && m_pImageView != null)
            {
                ApplyEnhance(eCompStretchCoverage.eAll,
                            eCompCutType.eGaussian95,
                            eCompStretchType.eLinear);
            }
        }

        unsafe private void enhanceBandGaussian95EqualizeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (m_bEnableChevronMenu == true && m_pImageView != null)
            {
                ApplyEnhance(eCompStretchCoverage.eAll,
                            eCompCutType.eGaussian95,
                            eCompStretchType.eEqualize);
            }
        }

        unsafe private void enhanceBandGaussian95SquareRootToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (m_bEnableChevronMenu == true && m_pImageView != null)
            {
                ApplyEnhance(eCompStretchCoverage.eAll,
                            eCompCutType.eGaussian95,
                            eCompStretchType.eSquareRoot);
            }
        }
        /// <summary>
        /// The "Visible region" items pass eVisible coverage, with the same nine cut and stretch
        /// pairs as the whole-region items.
        /// </summary>
        unsafe private void enhanceVisibleMinMaxLinearToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (m_bEnableChevronMenu == true && m_pImageView != null)
            {
                ApplyEnhance(eCompStretchCoverage.eVisible,
                             eCompCutType.eMinMax,
                             eCompStretchType.eLinear);
            }
        }

        unsafe private void enhanceVisibleMinMaxEqualizeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (m_bEnableChevronMenu == true && m_pImageView != null)
            {
                ApplyEnhance(eCompStretchCoverage.eVisible,
                             eCompCutType.eMinMax,
                             eCompStretchType.eEqualize);
            }
        }

        unsafe private void enhanceVisibleMinMaxSquareRootToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (m_bEnableChevronMenu == true && m_pImageView != null)
            {
                ApplyEnhance(eCompStretchCoverage.eVisible,
                             eCompCutType.eMinMax,
                             eCompStretchType.eSquareRoot);
            }
        }

        unsafe private void enhanceVisibleGaussian98LinearToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (m_bEnableChevronMenu == true && m_pImageView != null)
            {
                ApplyEnhance(eCompStretchCoverage.eVisible,
                            eCompCutType.eGaussian98,
                            eCompStretchType.eLinear);
            }
        }

        unsafe private void enhanceVisibleGaussian98EqualizeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (m_bEnableChevronMenu == true && m_pImageView != null)
            {
                ApplyEnhance(eCompStretchCoverage.eVisible,
                            eCompCutType.eGaussian98,
                            eCompStretchType.eEqualize);
            }
        }

        unsafe private void enhanceVisibleGaussian98SquareRootToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (m_bEnableChevronMenu == true && m_pImageView != null)
            {
                ApplyEnhance(eCompStretchCoverage.eVisible,
                            eCompCutType.eGaussian98,
                            eCompStretchType.eSquareRoot);
            }
        }

        unsafe private void enhanceVisibleGaussian95LinearToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (m_bEnableChevronMenu == true && m_pImageView != null)
            {
                ApplyEnhance(eCompStretchCoverage.eVisible,
                            eCompCutType.eGaussian95,
                            eCompStretchType.eLinear);
            }
        }

        unsafe private void enhanceVisibleGaussian95EqualizeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (m_bEnableChevronMenu == true && m_pImageView != null)
            {
                ApplyEnhance(eCompStretchCoverage.eVisible,
                            eCompCutType.eGaussian95,
                            eCompStretchType.eEqualize);
            }
        }

        unsafe private void enhanceVisibleGaussian95SquareRootToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (m_bEnableChevronMenu == true && m_pImageView != null)
            {
                ApplyEnhance(eCompStretchCoverage.eVisible,
                            eCompCutType.eGaussian95,
                            eCompStretchType.eSquareRoot);
            }
        }

        #region // View Properties

        /// <summary>
        /// Write-only. A null value or a missing native view is ignored; otherwise the native view
        /// receives value.NativePtr.
        /// </summary>
        unsafe public XSpatialReference SpatialReference
        {
            set
            {
                if (m_pImageView != null && value != null)
                {
                    m_pImageView->SetSR((Elnovex.XDL.CC.XSpatialReference*)value.NativePtr.ToPointer());
                    GC.KeepAlive(this);
                }
            }
        }

        /// <summary>
        /// The getter reads false without a native view, and the setter then does nothing, so a
        /// value set before a native view exists is not kept.
        /// </summary>
        unsafe public bool InverseMouseWheel
        {
            get
            {
                if (m_pImageView == null) return false;

                bool ret = m_pImageView->GetInverseMouseWheel();
                GC.KeepAlive(this);
                return ret;
            }
            set
            {
                if (m_pImageView == null) return;

                m_pImageView->SetInverseMouseWheel(value);
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Same pattern as InverseMouseWheel: false when unread, setter ignored without a native
        /// view.
        /// </summary>
        unsafe public bool InverseMouseButton
        {
            get
            {
                if (m_pImageView == null) return false;

                bool ret = m_pImageView->GetInverseMouseButton();
                GC.KeepAlive(this);
                return ret;
            }
            set
            {
                if (m_pImageView == null) return;

                m_pImageView->SetInverseMouseButton(value);
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Reads eNone without a native view. Values are cast between the managed enum and
        /// XSTEREO_TYPE by number, so both enums must keep matching values.
        /// </summary>
        unsafe public eStereoType StereoViewType
        {
            get
            {
                if (m_pImageView == null) return eStereoType.eNone;

                eStereoType eType = (eStereoType)m_pImageView->GetStereoViewType();
                GC.KeepAlive(this);
                return eType;
            }
            set
            {
                if (m_pImageView == null) return;

                m_pImageView->SetStereoViewType((Elnovex.XDL.GR.XSTEREO_TYPE)value);
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Reads 0.0 without a native view; the value is passed through unchanged.
        /// </summary>
        unsafe public double StereoPixelOffsetX
        {
            get
            {
                if (m_pImageView == null) return 0.0;

                double offset = m_pImageView->GetStereoPixelOffsetX();
                GC.KeepAlive(this);
                return offset;
            }
            set
            {
                if (m_pImageView == null) return;

                m_pImageView->SetStereoPixelOffsetX(value);
                GC.KeepAlive(this);
            }
        }

        unsafe public double StereoPixelOffsetY
        {
            get
            {
                if (m_pImageView == null) return 0.0;

                double offset = m_pImageView->GetStereoPixelOffsetY();
                GC.KeepAlive(this);
                return offset;
            }
            set
            {
                if (m_pImageView == null) return;

                m_pImageView->SetStereoPixelOffsetY(value);
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Reads eRed without a native view. The mask is cast by number to and from
        /// XSTEREO_COLORMASK.
        /// </summary>
        unsafe public eStereoColorMask StereoColorMaskL
        {
            get
            {
                if (m_pImageView == null) return eStereoColorMask.eRed;

                eStereoColorMask eMask = (eStereoColorMask)m_pImageView->GetStereoColorMaskL();
                GC.KeepAlive(this);
                return eMask;
            }
            set
            {
                if (m_pImageView == null) return;

                m_pImageView->SetStereoColorMaskL((Elnovex.XDL.GR.XSTEREO_COLORMASK)value);
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Right-eye counterpart of StereoColorMaskL, with the same eRed default.
        /// </summary>
        unsafe public eStereoColorMask StereoColorMaskR
        {
            get
            {
                if (m_pImageView == null) return eStereoColorMask.eRed;

                eStereoColorMask eMask = (eStereoColorMask)m_pImageView->GetStereoColorMaskR();
                GC.KeepAlive(this);
                return eMask;
            }
            set
            {
                if (m_pImageView == null) return;

                m_pImageView->SetStereoColorMaskR((Elnovex.XDL.GR.XSTEREO_COLORMASK)value);
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Reads false without a native view; setter ignored in that case.
        /// </summary>
        unsafe public bool StereoFirstLineAsLeft
        {
            get
            {
                if (m_pImageView == null) return false;

                bool ret = m_pImageView->GetStereoFirstLineAsLeft();
                GC.KeepAlive(this);
                return ret;
            }
            set
            {
                if (m_pImageView == null) return;

                m_pImageView->SetStereoFirstLineAsLeft(value);
                GC.KeepAlive(this);
            }
        }

        unsafe public bool StereoSwap
        {
            get
            {
                if (m_pImageView == null) return false;

                bool ret = m_pImageView->GetStereoSwap();
                GC.KeepAlive(this);
                return ret;
            }
            set
            {
                if (m_pImageView == null) return;

                m_pImageView->SetStereoSwap(value);
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Write-only. Ignored without a native view, for null, or for a layer without a native
        /// object; there is no check that the layer is in Layers.
        /// </summary>
        unsafe public NXImageLayer StereoFocusLayer
        {
            set
            {
                if (m_pImageView != null && value != null)
                {
                    if (value.GetNativePtr().ToPointer() == null)
                    {
                        GC.KeepAlive(this);
                        return;
                    }

                    m_pImageView->SetStereoFocusLayer((Elnovex.XDL.IMAGE.XImageLayerBase*)value.GetNativePtr().ToPointer());
                    GC.KeepAlive(this);
                }
            }
        }

        /// <summary>
        /// Reads false without a native view; the setter forwards the flag unchanged.
        /// </summary>
        unsafe public bool BackgroundMapVisible
        {
            get
            {
                if (m_pImageView == null) return false;

                bool ret = m_pImageView->GetBackgroundMapVisible();
                GC.KeepAlive(this);
                return ret;
            }
            set
            {
                if (m_pImageView == null) return;

                m_pImageView->SetBackgroundMapVisible(value);
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Alpha, contrast, brightness and saturation all read 1.0f without a native view. Setters
        /// pass values through with no range check in this class.
        /// </summary>
        unsafe public float BackgroundMapAlpha
        {
            get
            {
                if (m_pImageView == null) return 1.0f;

                float alpha = m_pImageView->GetBackgroundMapAlpha();
                GC.KeepAlive(this);
                return alpha;
            }
            set
            {
                if (m_pImageView == null) return;

                m_pImageView->SetBackgroundMapAlpha(value);
                GC.KeepAlive(this);
            }
        }

        unsafe public float BackgroundMapContrast
        {
            get
            {
                if (m_pImageView == null) return 1.0f;

                float contrast = m_pImageView->GetBackgroundMapContrast();
                GC.KeepAlive(this);
                return contrast;
            }
            set
            {
                if (m_pImageView == null) return;

                m_pImageView->SetBackgroundMapContrast(value);
                GC.KeepAlive(this);
            }
        }

        unsafe public float BackgroundMapBrightness
        {
            get
            {
                if (m_pImageView == null) return 1.0f;

                float brightness = m_pImageView->GetBackgroundMapBrightness();
                GC.KeepAlive(this);
                return brightness;
            }
            set
            {
                if (m_pImageView == null) return;

                m_pImageView->SetBackgroundMapBrightness(value);
                GC.KeepAlive(this);
            }
        }

        unsafe public float BackgroundMapSaturation
        {
            get
            {
                if (m_pImageView == null) return 1.0f;

                float saturation = m_pImageView->GetBackgroundMapSaturation();
                GC.KeepAlive(this);
                return saturation;
            }
            set
            {
                if (m_pImageView == null) return;

                m_pImageView->SetBackgroundMapSaturation(value);
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Reads false without a native view, like the other boolean settings.
        /// </summary>
        unsafe public bool BackgroundMapInterpolPixel
        {
            get
            {
                if (m_pImageView == null) return false;

                bool ret = m_pImageView->GetBackgroundMapInterpolPixel();
                GC.KeepAlive(this);
                return ret;
            }
            set
            {
                if (m_pImageView == null) return;

                m_pImageView->SetBackgroundMapInterpolPixel(value);
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Each read wraps the native pointer in a new XSpatialReference, so two reads give
        /// separate wrapper objects around the same pointer. The result is null without a native
        /// view or when the native side returns null.
        /// </summary>
        unsafe public XSpatialReference BackgroundMapOriginSR
        {
            get
            {
                XSpatialReference sr = null;

                if (m_pImageView != null)
                {
                    Elnovex.XDL.CC.XSpatialReference* pSR = m_pImageView->GetBackgroundMapOriginSR();
                    if (pSR != null)
                    {
                        sr = new XSpatialReference(new IntPtr((void*)pSR));
                    }
                }

                GC.KeepAlive(this);
                return sr;
            }
        }
        #endregion


        #region // View Control

        /// <summary>
        /// Returns true whenever a native view exists, even when the native zoom reports false;
        /// only a true native result triggers RefreshScreen.
        /// </summary>
        unsafe public bool ZoomFit()
        {
            if (m_pImageView == null) return false;

            if (m_pImageView->ZoomFit())
                RefreshScreen();
            return true;
        }

        /// <summary>
        /// Same result rule as ZoomFit: true with a native view, refresh only on native success.
        /// </summary>
        unsafe public bool ZoomOneToOne()
        {
            if (m_pImageView == null) return false;

            if (m_pImageView->ZoomOneToOne())
                RefreshScreen();
            return true;
        }

        /// <summary>
        /// A factor of exactly 0.0 is rejected before reaching the native view. Otherwise the same
        /// result rule as ZoomFit applies.
        /// </summary>
        unsafe public bool Zoom(double dFactor)
        {
            if (m_pImageView == null) return false;

            if (dFactor == 0.0) return false;

            if (m_pImageView->Zoom(dFactor))
                RefreshScreen();
            return true;
        }

        /// <summary>
        /// Corners are lower-left then upper-right and are passed unchanged; the same result rule
        /// as ZoomFit applies.
        /// </summary>
        unsafe public bool ZoomFitRect(double llx, double lly, double urx, double ury)
        {
            if (m_pImageView == null) return false;

            if (m_pImageView->ZoomFitRect(llx, lly, urx, ury))
                RefreshScreen();
            return true;
        }

        /// <summary>
        /// Passing null hands null to the native LinkCameraFrom. A non-null view without a native
        /// object returns false and leaves the current link. Otherwise this view is given the other
        /// view's camera state, cast to XCameraStateEarth.
        /// </summary>
        unsafe public bool LinkCameraFrom(NXImageView view)
        {
            if (m_pImageView == null) return false;

            if (view == null)
            {
                m_pImageView->LinkCameraFrom(null);
            }
            else
            {
                if (view.m_pImageView == null)
                {
                    GC.KeepAlive(this);
                    return false;
                }
                m_pImageView->LinkCameraFrom((Elnovex.XDL.GR.XCameraStateEarth*)view.m_pImageView->GetCameraState());
            }

            GC.KeepAlive(this);
            return true;
        }

        /// <summary>
        /// Invalidates the native view, not the panel, and returns false only when there is no
        /// native view. OnPaint, the parent focus handlers, WndProc and the zoom and centre methods
        /// all go through here.
        /// </summary>
        unsafe public bool RefreshScreen()
        {
            if (m_pImageView == null) return false;

            m_pImageView->Invalidate();
            GC.KeepAlive(this);
            return true;
        }

        /// <summary>
        /// Refreshes even when the native call returns false, and returns the native result.
        /// </summary>
        unsafe public bool SetWorldToCenter(double wcx, double wcy)
        {
            if (m_pImageView == null) return false;

            bool ret = m_pImageView->SetWorldToCenter(wcx, wcy);
            RefreshScreen();
            return ret;
        }

        /// <summary>
        /// Same refresh-then-return rule as SetWorldToCenter.
        /// </summary>
        unsafe public bool SetWorldPerScreen(double wpx, double wpy)
        {
            if (m_pImageView == null) return false;

            bool ret = m_pImageView->SetWorldPerScreen(wpx, wpy);
            RefreshScreen();
            return ret;
        }

        /// <summary>
        /// -1 marks a missing native view; otherwise the native view's value is returned as is.
        /// </summary>
        unsafe public int CalculateScale()
        {
            if (m_pImageView == null) return -1;

            int scale = m_pImageView->CalculateScale();
            GC.KeepAlive(this);
            return scale;
        }
        #endregion

        /// <summary>
        /// Set Resolution Threshold Min
        /// </summary>
        /// <param name="min"></param>
        unsafe public void SetResolutionThresholdMin(double min)
        {
            // Min and max are set separately and passed unchecked; nothing here compares one
            // against the other.
            if (m_pImageView == null) return;

            m_pImageView->SetResolutionThresholdMin(min);
            GC.KeepAlive(this);
        }

        unsafe public void SetResolutionThresholdMax(double max)
        {
            if (m_pImageView == null) return;

            m_pImageView->SetResolutionThresholdMax(max);
            GC.KeepAlive(this);
        }


        #region // Background Map Related

        /// <summary>
        /// The cut type is passed as its integer value together with cutmin and cutmax, so the
        /// managed enum must match the native numbering.
        /// </summary>
        unsafe public void SetBackgroundMapCutType(eCompCutType eCutType, double cutmin, double cutmax)
        {
            if (m_pImageView == null) return;

            m_pImageView->SetBackgroundMapCutType((int)eCutType, cutmin, cutmax);
            GC.KeepAlive(this);
        }

        unsafe public eCompStretchType GetBackgroundMapStretchType()
        {
            // Without a native view the enum default is returned. GetBackgroundMapStretchCoverage
            // is the same.
            if (m_pImageView == null) return default(eCompStretchType);

            eCompStretchType eType = (eCompStretchType)m_pImageView->GetBackgroundMapStretchType();
            GC.KeepAlive(this);
            return eType;
        }

        /// <summary>
        /// Passes the stretch type as an integer, like the cut type.
        /// </summary>
        unsafe public void SetBackgroundMapStretchType(eCompStretchType eStretchType)
        {
            if (m_pImageView == null) return;

            m_pImageView->SetBackgroundMapStretchType((int)eStretchType);
            GC.KeepAlive(this);
        }

        unsafe public eCompStretchCoverage GetBackgroundMapStretchCoverage()
        {
            if (m_pImageView == null) return default(eCompStretchCoverage);

            eCompStretchCoverage eCoverage = (eCompStretchCoverage)m_pImageView->GetBackgroundMapStretchCoverage();
            GC.KeepAlive(this);
            return eCoverage;
        }

        /// <summary>
        /// Coverage goes to the native view as its integer value.
        /// </summary>
        unsafe public void SetBackgroundMapStretchCoverage(eCompStretchCoverage eStretchCoverage)
        {
            if (m_pImageView == null) return;

            m_pImageView->SetBackgroundMapStretchCoverage((int)eStretchCoverage);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Invalidate background map
        /// </summary>
        /// <returns></returns>
        [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)]
        unsafe public bool BackgroundMapInvalidate()
        {
            // Returns false without a native view, otherwise the native result.
            if (m_pImageView == null) return false;
            return m_pImageView->BackgroundMapInvalidate() ? true : false;
        }
        #endregion


        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand, Flags = System.Security.Permissions.SecurityPermissionFlag.UnmanagedCode)]
        protected override unsafe void WndProc(ref Message m)
        {
            // In design mode every message goes straight to the base panel.
            if (this.DesignMode == true)
            {
                base.WndProc(ref m);
                return;
            }

            // Repaint
            if (m.Msg == XWndMsg.XWM_ERASEBKGND)
            {
                // The erase-background message triggers RefreshScreen and is not passed to the
                // base panel, so the default background erase does not run.
                RefreshScreen();
            }
            else
            {
                // Every other message is shown to the shared engine by reference first, so the
                // engine can act on it before the base panel handles it.
                if (m_ImageEngine != null) {
                    m_ImageEngine.PreTranslateMessage(ref m);
                }
                GC.KeepAlive(this);

                base.WndProc(ref m);
            }
        }
    }
}
