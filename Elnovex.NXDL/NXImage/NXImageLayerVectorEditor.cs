/*
 * Wraps a native vector-editor layer in a managed image-layer control. Most editing commands
 * (undo/redo, clipboard, grouping, stacking order, selection, lock, end of editing) check the
 * native pointer m_pNativeLayer and, if it is set, forward to a native function. When the pointer
 * is null, void commands do nothing and bool queries return false, so they can be called safely
 * before a native layer exists. Five events are exposed through synchronized add/remove accessors.
 * Protected raise_ methods invoke those events and pass the handler's result back, or false when
 * no one has subscribed. Dispose resets the protected inner callback fields and then hands off to
 * the base layer.
 */
using System ;
using System.Collections ;
using System.ComponentModel ;
using System.Runtime.InteropServices ;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Security.Permissions ;
using System.Windows.Forms;

using Elnovex.NXDL.NVC;
using Elnovex.XDL.VCE;
using static Module1;

namespace Elnovex.NXDL.NXImage
{
	[ToolboxItem(true)]
	public partial class	NXImageLayerVectorEditor : NXImageLayer
	{
        /// <summary>
        /// Native layer pointer, null by default. Every method below that uses it tests it against
        /// null first. Lock and UnLock pass it with its own type; all other calls cast it to
        /// XVectorEditor*.
        /// </summary>
        protected unsafe XImageLayerVectorEditor	*m_pNativeLayer = default(XImageLayerVectorEditor*);

        /// <summary>
        /// Passes the flag straight to the native editor. With no native layer the call is skipped
        /// silently.
        /// </summary>
        public unsafe void EnableAttrSet([MarshalAs(UnmanagedType.U1)] bool bEnable)
        {
            if (m_pNativeLayer != null)
            {
        XImageLayerVectorEditor_EnableAttrSet((XVectorEditor*)m_pNativeLayer, bEnable);
            }
        }

        /// <summary>
        /// Reports false both when there is nothing to undo and when no native layer exists, so
        /// callers cannot tell these two cases apart.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool CanUndo()
        {
            if (m_pNativeLayer == null)
            {
                return false;
            }
            bool result = XImageLayerVectorEditor_CanUndo((XVectorEditor*)m_pNativeLayer);
            // GC.KeepAlive(this) keeps this wrapper reachable until after the native call returns,
            // so it cannot be collected while the call still uses m_pNativeLayer. The same pattern
            // follows the native calls throughout the class.
            GC.KeepAlive(this);
            return result;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool CanRedo()
        {
            if (m_pNativeLayer == null)
            {
                return false;
            }
            bool result = XImageLayerVectorEditor_CanRedo((XVectorEditor*)m_pNativeLayer);
            GC.KeepAlive(this);
            return result;
        }

        /// <summary>
        /// Like CanUndo and CanRedo, a missing native layer reads as "nothing to paste".
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool CanPaste()
        {
            if (m_pNativeLayer == null)
            {
                return false;
            }
            bool result = XImageLayerVectorEditor_CanPaste((XVectorEditor*)m_pNativeLayer);
            GC.KeepAlive(this);
            return result;
        }

        public unsafe void Undo()
        {
            if (m_pNativeLayer != null)
            {
        XImageLayerVectorEditor_Undo((XVectorEditor*)m_pNativeLayer);
                GC.KeepAlive(this);
            }
        }

        public unsafe void Redo()
        {
            if (m_pNativeLayer != null)
            {
        XImageLayerVectorEditor_Redo((XVectorEditor*)m_pNativeLayer);
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Copy and Paste go through the native editor. Whatever clipboard or buffer they use is
        /// handled there, not in this class.
        /// </summary>
        public unsafe void Copy()
        {
            if (m_pNativeLayer != null)
            {
        XImageLayerVectorEditor_Copy((XVectorEditor*)m_pNativeLayer);
                GC.KeepAlive(this);
            }
        }

        public void Cut()
        {
        }

        public unsafe void Paste()
        {
            if (m_pNativeLayer != null)
            {
        XImageLayerVectorEditor_Paste((XVectorEditor*)m_pNativeLayer);
                GC.KeepAlive(this);
            }
        }

        public unsafe void Delete()
        {
            if (m_pNativeLayer != null)
            {
        XImageLayerVectorEditor_Delete((XVectorEditor*)m_pNativeLayer);
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Group and UnGroup return the native result. With no native layer they return false
        /// without touching anything.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool Group()
        {
            if (m_pNativeLayer == null)
            {
                return false;
            }
            bool result = XImageLayerVectorEditor_Group((XVectorEditor*)m_pNativeLayer);
            GC.KeepAlive(this);
            return result;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool UnGroup()
        {
            if (m_pNativeLayer == null)
            {
                return false;
            }
            bool result = XImageLayerVectorEditor_UnGroup((XVectorEditor*)m_pNativeLayer);
            GC.KeepAlive(this);
            return result;
        }

        /// <summary>
        /// MoveToFirst, MoveToFront, MoveToLast and MoveToBack all use one native call. They differ
        /// only in the XVectorEditor.eXvcObjMoveType value they pass.
        /// </summary>
        public unsafe void MoveToFirst()
        {
            if (m_pNativeLayer != null)
            {
        XImageLayerVectorEditor_MoveIndex((XVectorEditor*)m_pNativeLayer, XVectorEditor.eXvcObjMoveType.First);
                GC.KeepAlive(this);
            }
        }

        public unsafe void MoveToFront()
        {
            if (m_pNativeLayer != null)
            {
        XImageLayerVectorEditor_MoveIndex((XVectorEditor*)m_pNativeLayer, XVectorEditor.eXvcObjMoveType.Front);
                GC.KeepAlive(this);
            }
        }

        public unsafe void MoveToLast()
        {
            if (m_pNativeLayer != null)
            {
        XImageLayerVectorEditor_MoveIndex((XVectorEditor*)m_pNativeLayer, XVectorEditor.eXvcObjMoveType.Last);
                GC.KeepAlive(this);
            }
        }

        public unsafe void MoveToBack()
        {
            if (m_pNativeLayer != null)
            {
        XImageLayerVectorEditor_MoveIndex((XVectorEditor*)m_pNativeLayer, XVectorEditor.eXvcObjMoveType.Back);
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Calls the four-argument overload with bAddCommand passed through and the last argument
        /// fixed to false.
        /// </summary>
        public XvcObj InsertNewOBJ(eXvcObjType type, ArrayList vertexList, [MarshalAs(UnmanagedType.U1)] bool bAddCommand)
        {
            return InsertNewOBJ(type, vertexList, bAddCommand, false);
        }

        /// <summary>
        /// Calls the three-argument overload with the last argument fixed to false.
        /// </summary>
        public XvcObj CreateNewOBJ(eXvcObjType type, ArrayList vertexList)
        {
            return CreateNewOBJ(type, vertexList, false);
        }

        /// <summary>
        /// Unlike SelectAll, this returns nothing, so callers get no feedback when no native layer
        /// exists.
        /// </summary>
        public unsafe void SelectNone()
        {
            if (m_pNativeLayer != null)
            {
        XImageLayerVectorEditor_SelectNone((XVectorEditor*)m_pNativeLayer);
            }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool SelectAll()
        {
            if (m_pNativeLayer == null)
            {
                return false;
            }
            bool result = XImageLayerVectorEditor_SelectAll((XVectorEditor*)m_pNativeLayer);
            GC.KeepAlive(this);
            return result;
        }

        public unsafe void ClearLayer()
        {
            if (m_pNativeLayer != null)
            {
        XImageLayerVectorEditor_ClearLayer((XVectorEditor*)m_pNativeLayer);
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Lock and UnLock call functions that take the XImageLayerVectorEditor* directly instead
        /// of the XVectorEditor* cast used elsewhere. They return false when no native layer
        /// exists.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool Lock()
        {
            if (m_pNativeLayer == null)
            {
                return false;
            }
            bool result = XImageLayerVectorEditor_Lock((XImageLayerVectorEditor*)m_pNativeLayer);
            GC.KeepAlive(this);
            return result;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool UnLock()
        {
            if (m_pNativeLayer == null)
            {
                return false;
            }
            bool result = XImageLayerVectorEditor_UnLock((XImageLayerVectorEditor*)m_pNativeLayer);
            GC.KeepAlive(this);
            return result;
        }

        public unsafe void EndEditing()
        {
            if (m_pNativeLayer != null)
            {
        XImageLayerVectorEditor_EndEditing((XVectorEditor*)m_pNativeLayer);
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Backing delegate for OnObjectEditStart. It stays null until a handler is added, and
        /// becomes null again once the last handler is removed.
        /// </summary>
        private NXImageLayerVectorEditor_Event_Edit OnObjectEditStartEvent;
        public event NXImageLayerVectorEditor_Event_Edit OnObjectEditStart
        {
            // Synchronized locks on this instance for the duration of the accessor. Concurrent
            // add/remove calls therefore cannot overwrite each other's Delegate.Combine/Remove
            // result.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                // Delegate.Combine with a null first argument returns value itself, so the first
                // subscription needs no special case.
                OnObjectEditStartEvent = (NXImageLayerVectorEditor_Event_Edit)Delegate.Combine(OnObjectEditStartEvent, value);
                GC.KeepAlive(this);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                OnObjectEditStartEvent = (NXImageLayerVectorEditor_Event_Edit)Delegate.Remove(OnObjectEditStartEvent, value);
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// With several handlers, the multicast call returns only the last handler's bool. For
        /// example, handlers returning true then false yield false. With no handlers the result is
        /// false.
        /// </summary>
        [SpecialName]
        [return: MarshalAs(UnmanagedType.U1)]
        protected bool raise_OnObjectEditStart(XvcObj value0)
        {
            if (OnObjectEditStartEvent != null)
            {
                bool result = OnObjectEditStartEvent(value0);
                GC.KeepAlive(this);
                return result;
            }
            GC.KeepAlive(this);
            return false;
        }

        /// <summary>
        /// Backing delegate for OnObjectEditOver. Its handlers receive the object and an extra
        /// bool, value1, which raise_OnObjectEditOver forwards unchanged.
        /// </summary>
        private NXImageLayerVectorEditor_Event_EditOver OnObjectEditOverEvent;
        public event NXImageLayerVectorEditor_Event_EditOver OnObjectEditOver
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                OnObjectEditOverEvent = (NXImageLayerVectorEditor_Event_EditOver)Delegate.Combine(OnObjectEditOverEvent, value);
                GC.KeepAlive(this);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                OnObjectEditOverEvent = (NXImageLayerVectorEditor_Event_EditOver)Delegate.Remove(OnObjectEditOverEvent, value);
                GC.KeepAlive(this);
            }
        }

        [SpecialName]
        [return: MarshalAs(UnmanagedType.U1)]
        protected bool raise_OnObjectEditOver(XvcObj value0, [MarshalAs(UnmanagedType.U1)] bool value1)
        {
            if (OnObjectEditOverEvent != null)
            {
                bool result = OnObjectEditOverEvent(value0, value1);
                GC.KeepAlive(this);
                return result;
            }
            GC.KeepAlive(this);
            return false;
        }

        /// <summary>
        /// Backing delegate for OnObjectCreated. It shares the NXImageLayerVectorEditor_Event_Edit
        /// delegate type with OnObjectEditStart.
        /// </summary>
        private NXImageLayerVectorEditor_Event_Edit OnObjectCreatedEvent;
        public event NXImageLayerVectorEditor_Event_Edit OnObjectCreated
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                OnObjectCreatedEvent = (NXImageLayerVectorEditor_Event_Edit)Delegate.Combine(OnObjectCreatedEvent, value);
                GC.KeepAlive(this);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                OnObjectCreatedEvent = (NXImageLayerVectorEditor_Event_Edit)Delegate.Remove(OnObjectCreatedEvent, value);
                GC.KeepAlive(this);
            }
        }

        [SpecialName]
        [return: MarshalAs(UnmanagedType.U1)]
        protected bool raise_OnObjectCreated(XvcObj value0)
        {
            if (OnObjectCreatedEvent != null)
            {
                bool result = OnObjectCreatedEvent(value0);
                GC.KeepAlive(this);
                return result;
            }
            GC.KeepAlive(this);
            return false;
        }

        /// <summary>
        /// Backing delegate for OnPreTranslateMessage. Its handlers receive the editor and the
        /// window message by reference.
        /// </summary>
        private NXImageLayerVectorEditor_Event_MSG OnPreTranslateMessageEvent;
        public event NXImageLayerVectorEditor_Event_MSG OnPreTranslateMessage
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                OnPreTranslateMessageEvent = (NXImageLayerVectorEditor_Event_MSG)Delegate.Combine(OnPreTranslateMessageEvent, value);
                GC.KeepAlive(this);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                OnPreTranslateMessageEvent = (NXImageLayerVectorEditor_Event_MSG)Delegate.Remove(OnPreTranslateMessageEvent, value);
                GC.KeepAlive(this);
            }
        }

        [SpecialName]
        [return: MarshalAs(UnmanagedType.U1)]
        protected bool raise_OnPreTranslateMessage(NXImageLayerVectorEditor value0, ref Message value1)
        {
            if (OnPreTranslateMessageEvent != null)
            {
                bool result = OnPreTranslateMessageEvent(value0, ref value1);
                GC.KeepAlive(this);
                return result;
            }
            GC.KeepAlive(this);
            return false;
        }

        /// <summary>
        /// Backing delegate for OnCreateBoundEnd. It is raised with four doubles; see
        /// CreateBoundEnd for their order.
        /// </summary>
        private NXImageLayerVectorEditor_Event_CreateBoundEnd OnCreateBoundEndEvent;
        public event NXImageLayerVectorEditor_Event_CreateBoundEnd OnCreateBoundEnd
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                OnCreateBoundEndEvent = (NXImageLayerVectorEditor_Event_CreateBoundEnd)Delegate.Combine(OnCreateBoundEndEvent, value);
                GC.KeepAlive(this);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                OnCreateBoundEndEvent = (NXImageLayerVectorEditor_Event_CreateBoundEnd)Delegate.Remove(OnCreateBoundEndEvent, value);
                GC.KeepAlive(this);
            }
        }

        [SpecialName]
        [return: MarshalAs(UnmanagedType.U1)]
        protected bool raise_OnCreateBoundEnd(double value0, double value1, double value2, double value3)
        {
            if (OnCreateBoundEndEvent != null)
            {
                bool result = OnCreateBoundEndEvent(value0, value1, value2, value3);
                GC.KeepAlive(this);
                return result;
            }
            GC.KeepAlive(this);
            return false;
        }

        /// <summary>
        /// Write-only property. The value goes to the native editor with no range check here. When
        /// no native layer exists it is dropped, and nothing stores it for later.
        /// </summary>
        public unsafe int MaxCommandNum
        {
            set
            {
                if (m_pNativeLayer != null)
                {
        XImageLayerVectorEditor_SetMaxCommandNum((XVectorEditor*)m_pNativeLayer, value);
                    GC.KeepAlive(this);
                }
            }
        }

        /// <summary>
        /// Protected delegate slots for inner callbacks, separate from the public events above.
        /// InitEventInner sets the ones it lists back to null.
        /// </summary>
        protected NXvcObjEditEventInner OnObjectEditStart_Inner;
        protected NXvcObjEditOverEventInner OnObjectEditOver_Inner;
        protected NXvcObjEditEventInner OnObjectCreated_Inner;
        protected NXvcObjEditEventInner_MSG OnPreTranslateMessage_Inner;
        protected NXvcTextBoxEditEventInner OnObjectRichTextBoxEdit_Inner;
        protected NXvcTextBoxEditEventInner OnObjectRichTextBoxRendering_Inner;
        protected NXvcCreateBoundEndInner OnCreateBoundEnd_Inner;
        /// <summary>
        /// Delegates to InitEventInner, so both branches of Dispose perform the same reset.
        /// </summary>
        private void DisposeEventInner()
        {
            InitEventInner();
        }

        private void InitEventInner()
        {
            OnObjectEditStart_Inner = null;
            OnObjectEditOver_Inner = null;
            OnObjectCreated_Inner = null;
            OnPreTranslateMessage_Inner = null;
            OnObjectRichTextBoxEdit_Inner = null;
        }

        /// <summary>
        /// Raises OnCreateBoundEnd with the corner coordinates in min-then-max order. It ignores
        /// the handler's answer and returns true even when no handler is attached.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        protected bool CreateBoundEnd(double minx, double miny, double maxx, double maxy)
        {
            raise_OnCreateBoundEnd(minx, miny, maxx, maxy);
            return true;
        }

        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool A_0)
        {
            // The try/finally makes base.Dispose run even if resetting the inner fields throws.
            try
            {
                // Both branches clear the same fields, because DisposeEventInner only calls
                // InitEventInner. A_0 does not change what this class resets.
                if (A_0)
                {
                    DisposeEventInner();
                }
                else
                {
                    InitEventInner();
                }
            }
            finally
            {
                // The same A_0 flag is passed on, so the base layer decides its own cleanup for
                // that case.
                base.Dispose(A_0);
            }
        }
	}
}
