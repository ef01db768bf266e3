/*
 * Wraps a native video group, a small native target block and a native sensor beam in managed
 * classes that hold raw pointers. XVideoGroup builds its native object in the constructor and
 * forwards each control call and property through Module1 functions, each guarded by a null check
 * on the pointer. Native frame-filter callbacks reach managed subscribers through a delegate held
 * by a GCHandle. That delegate's function pointer is registered when a handler is added and
 * cleared when the last handler leaves. XVideoTarget exposes the first double of a 16-byte native
 * block, and XVideoSensorBeam forwards intrinsic sensor parameters. GC.KeepAlive calls keep each
 * wrapper reachable until its native call returns.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;
using System;

namespace Elnovex.NXDL.NXVideo
{
    public partial class XVideoGroup : IDisposable
    {
        /// <summary>
        /// Native group owned by this wrapper; it stays null if the allocation in the constructor
        /// returned null, and every member then falls back to its default result instead of calling
        /// native code.
        /// </summary>
        private unsafe Elnovex.XDL.VD.XVideoGroup* m_pVideoGroup;

        /// <summary>
        /// Unmanaged entry point for _GroupFrameFilterInner, passed to native code as a long; it
        /// stays callable only while that delegate is reachable, which the field below and
        /// gchFrameFilterInner ensure.
        /// </summary>
        private IntPtr m_pFrameFilterFunc;

        /// <summary>
        /// Keeps the inner filter delegate from being collected while native code may still call
        /// through m_pFrameFilterFunc.
        /// </summary>
        private GCHandle gchFrameFilterInner;

        private XVideoChannel m_refChannel;

        private XVideoChannel m_startChannel;

        /// <summary>
        /// Channel array exposed through Channels; null means no channels, and Count then reports
        /// 0.
        /// </summary>
        private XVideoChannel[] m_arrChannels;

        /// <summary>
        /// Set to -1 by both the constructor and Clear, marking that no reference index is chosen.
        /// </summary>
        private int m_nRefIdx;

        private XVideo_Event_TranscodeMetad _GroupMetadAdd;

        private XVideo_Event_TranscodeMetadUpdate _GroupMetadUpdate;

        private XVideoGroup_Event_FrameFilterInner _GroupFrameFilterInner;

        /// <summary>
        /// Managed subscribers of OnSyncFrameGroup, combined and removed by the event accessors and
        /// invoked by raise_OnSyncFrameGroup.
        /// </summary>
        private XVideoGroup_Event_FrameFilter _GroupFrameFilter;

        public unsafe XVideoGroup()
        {
            m_nRefIdx = -1;
            m_arrChannels = null;
            bool flag = false;
            // Raw 3096-byte block, which jbq then turns into the native group; flag records
            // whether that step finished.
            Elnovex.XDL.VD.XVideoGroup* pAlloc = (Elnovex.XDL.VD.XVideoGroup*)global::Module1.@new(3096uL);
            Elnovex.XDL.VD.XVideoGroup* ptr;
            try
            {
                if (pAlloc != null)
                {
                    ptr = global::Module1.jbq(pAlloc);
                    flag = true;
                }
                else
                {
                    ptr = (Elnovex.XDL.VD.XVideoGroup*)null;
                    flag = true;
                }
            }
            finally
            {
                // Reached only if jbq threw before flag was set, so the raw block is deleted here
                // rather than leaked; on success ownership passes to m_pVideoGroup.
                if (!flag)
                {
                    global::Module1.delete((void*)pAlloc, 3096uL);
                }
            }
            m_pVideoGroup = ptr;
            // Delegate creation, GCHandle and function pointer come in this order so the pointer
            // is taken from a delegate that is already held and cannot be collected.
            XVideoGroup_Event_FrameFilterInner xVideoGroup_Event_FrameFilterInner = new XVideoGroup_Event_FrameFilterInner(this.GroupFrameFilter_Inner);
            _GroupFrameFilterInner = xVideoGroup_Event_FrameFilterInner;

            gchFrameFilterInner = GCHandle.Alloc(xVideoGroup_Event_FrameFilterInner);

            m_pFrameFilterFunc = Marshal.GetFunctionPointerForDelegate(_GroupFrameFilterInner);
            IntPtr value = new IntPtr(m_pVideoGroup);
            DesignHelper.AddToGCArray(this, value, true);
            GC.KeepAlive(this);
        }

        private void ReleaseAll()
        {
            ReleaseUnmanaged();
        }

        /// <summary>
        /// Resets the index, calls jbm on the native group, and drops the channel array so Count
        /// becomes 0; ReferenceChannel and StartChannel keep their values.
        /// </summary>
        public unsafe void Clear()
        {
            m_nRefIdx = -1;

            Elnovex.XDL.VD.XVideoGroup* pVideoGroup = m_pVideoGroup;
            if (pVideoGroup != null)
            {
                global::Module1.jbm(pVideoGroup);
            }
            m_arrChannels = null;
        }

        public unsafe void Resume()
        {
            Elnovex.XDL.VD.XVideoGroup* pVideoGroup = m_pVideoGroup;
            if (pVideoGroup != null)
            {
                global::Module1.jbl(pVideoGroup);
            }
            GC.KeepAlive(this);
        }

        public unsafe void Pause()
        {
            Elnovex.XDL.VD.XVideoGroup* pVideoGroup = m_pVideoGroup;
            if (pVideoGroup != null)
            {
                global::Module1.jbk(pVideoGroup);
            }
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Returns XVideoChannel.InvalidPts when either the group or the channel is missing;
        /// otherwise jbj gets the channel's native pointer together with channelPts.
        /// </summary>
        public unsafe long GetRefPts(XVideoChannel channel, long channelPts)
        {
            long result = XVideoChannel.InvalidPts;
            if (m_pVideoGroup != null && channel != null)
            {
                Elnovex.XDL.VD.XVideoChannel* nativeChannel = channel.GetNativeChannel();
                result = global::Module1.jbj(m_pVideoGroup, nativeChannel, channelPts);
            }
            GC.KeepAlive(this);
            return result;
        }

        /// <summary>
        /// The fallback 1.7E+308 is a literal just below double.MaxValue (about 1.797E+308), so
        /// callers testing for "no result" must compare against this literal, not against
        /// double.MaxValue.
        /// </summary>
        public unsafe double GetRefStreamTime(XVideoChannel channel, long channelPts)
        {
            double result = 1.7E+308;
            if (m_pVideoGroup != null && channel != null)
            {
                Elnovex.XDL.VD.XVideoChannel* nativeChannel = channel.GetNativeChannel();
                result = global::Module1.jbi(m_pVideoGroup, nativeChannel, channelPts);
            }
            GC.KeepAlive(this);
            return result;
        }

        /// <summary>
        /// Falls back to XVideoChannel.InvalidTimestamp under the same missing-group or
        /// missing-channel conditions as GetRefPts.
        /// </summary>
        public unsafe ulong GetRecordTimestamp(XVideoChannel channel, long channelPts)
        {
            ulong result = XVideoChannel.InvalidTimestamp;
            if (m_pVideoGroup != null && channel != null)
            {
                Elnovex.XDL.VD.XVideoChannel* nativeChannel = channel.GetNativeChannel();
                result = global::Module1.jbh(m_pVideoGroup, nativeChannel, channelPts);
            }
            GC.KeepAlive(this);
            return result;
        }

        /// <summary>
        /// False comes back both when the group is missing and when jbf reports false, so a caller
        /// cannot tell the two cases apart; StopMuxing behaves the same with jbe.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool StartMuxing(long nPts)
        {
            bool result = false;

            Elnovex.XDL.VD.XVideoGroup* pVideoGroup;

            pVideoGroup = m_pVideoGroup;
            if (pVideoGroup != null)
            {
                result = global::Module1.jbf(pVideoGroup, nPts);
            }
            GC.KeepAlive(this);
            return result;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool StopMuxing(long nPts)
        {
            bool result = false;

            Elnovex.XDL.VD.XVideoGroup* pVideoGroup;

            pVideoGroup = m_pVideoGroup;
            if (pVideoGroup != null)
            {
                result = global::Module1.jbe(pVideoGroup, nPts);
            }
            GC.KeepAlive(this);
            return result;
        }

        public unsafe void CloseOutputUrl()
        {
            Elnovex.XDL.VD.XVideoGroup* pVideoGroup = m_pVideoGroup;
            if (pVideoGroup != null)
            {
                global::Module1.jbd(pVideoGroup);
            }
            GC.KeepAlive(this);
        }

        public int Count
        {
            get
            {
                // Reads the field once into a local so the null check and Length use the same
                // array even if Clear runs in between.
                XVideoChannel[] arrChannels = m_arrChannels;
                return (arrChannels != null) ? arrChannels.Length : 0;
            }
        }

        /// <summary>
        /// Hands out the stored array itself, not a copy, and may return null; writes into it
        /// change what the group holds.
        /// </summary>
        public XVideoChannel[] Channels
        {
            get
            {
                return m_arrChannels;
            }
        }

        public XVideoChannel ReferenceChannel
        {
            get
            {
                return m_refChannel;
            }
        }

        public XVideoChannel StartChannel
        {
            get
            {
                return m_startChannel;
            }
        }

        /// <summary>
        /// -1 comes back when no native group exists, and the setter then does nothing, so a
        /// missing group shows only as -1; MaxSyncSlack and MaxInputDelay follow the same pattern.
        /// </summary>
        public unsafe int SyncThreshold
        {
            get
            {
                int result = -1;

                Elnovex.XDL.VD.XVideoGroup* pVideoGroup = m_pVideoGroup;
                if (pVideoGroup != null)
                {
                    result = global::Module1.jbc(pVideoGroup);
                }
                GC.KeepAlive(this);
                return result;
            }
            set
            {
                Elnovex.XDL.VD.XVideoGroup* pVideoGroup = m_pVideoGroup;
                if (pVideoGroup != null)
                {
                    global::Module1.jbb(pVideoGroup, value);
                }
                GC.KeepAlive(this);
            }
        }

        public unsafe int MaxSyncSlack
        {
            get
            {
                int result = -1;

                Elnovex.XDL.VD.XVideoGroup* pVideoGroup = m_pVideoGroup;
                if (pVideoGroup != null)
                {
                    result = global::Module1.jba(pVideoGroup);
                }
                GC.KeepAlive(this);
                return result;
            }
            set
            {
                Elnovex.XDL.VD.XVideoGroup* pVideoGroup = m_pVideoGroup;
                if (pVideoGroup != null)
                {
                    global::Module1.jaz(pVideoGroup, value);
                }
                GC.KeepAlive(this);
            }
        }

        public unsafe int MaxInputDelay
        {
            get
            {
                int result = -1;

                Elnovex.XDL.VD.XVideoGroup* pVideoGroup = m_pVideoGroup;
                if (pVideoGroup != null)
                {
                    result = global::Module1.jay(pVideoGroup);
                }
                GC.KeepAlive(this);
                return result;
            }
            set
            {
                Elnovex.XDL.VD.XVideoGroup* pVideoGroup = m_pVideoGroup;
                if (pVideoGroup != null)
                {
                    global::Module1.jax(pVideoGroup, value);
                }
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Marshaled as a one-byte bool (U1) in both directions; false is also the fallback when
        /// the native group is missing, as in the two flags below.
        /// </summary>
        public unsafe bool AnalysisMode
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                bool result = false;

                Elnovex.XDL.VD.XVideoGroup* pVideoGroup = m_pVideoGroup;
                if (pVideoGroup != null)
                {
                    result = global::Module1.jaw(pVideoGroup);
                }
                GC.KeepAlive(this);
                return result;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                Elnovex.XDL.VD.XVideoGroup* pVideoGroup = m_pVideoGroup;
                if (pVideoGroup != null)
                {
                    global::Module1.jav(pVideoGroup, value);
                }
                GC.KeepAlive(this);
            }
        }

        public unsafe bool SyncGroupFilter
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                bool result = false;

                Elnovex.XDL.VD.XVideoGroup* pVideoGroup = m_pVideoGroup;
                if (pVideoGroup != null)
                {
                    result = global::Module1.jau(pVideoGroup);
                }
                GC.KeepAlive(this);
                return result;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                Elnovex.XDL.VD.XVideoGroup* pVideoGroup = m_pVideoGroup;
                if (pVideoGroup != null)
                {
                    global::Module1.jat(pVideoGroup, value);
                }
                GC.KeepAlive(this);
            }
        }

        public unsafe bool EnableVirtualMosaic
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                bool result = false;

                Elnovex.XDL.VD.XVideoGroup* pVideoGroup = m_pVideoGroup;
                if (pVideoGroup != null)
                {
                    result = global::Module1.jas(pVideoGroup);
                }
                GC.KeepAlive(this);
                return result;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                Elnovex.XDL.VD.XVideoGroup* pVideoGroup = m_pVideoGroup;
                if (pVideoGroup != null)
                {
                    global::Module1.jar(pVideoGroup, value);
                }
                GC.KeepAlive(this);
            }
        }

        public unsafe event XVideoGroup_Event_FrameFilter OnSyncFrameGroup
        {
            add
            {
                // Adding a handler also hands the native group its frame-filter callback.
                _GroupFrameFilter = (XVideoGroup_Event_FrameFilter)Delegate.Combine(_GroupFrameFilter, value);
                // The callback is registered again on every add, not only the first, with the
                // function pointer cast to long.
                if (m_pVideoGroup != null) global::Module1.jaq(m_pVideoGroup, (long)m_pFrameFilterFunc);
                GC.KeepAlive(this);
            }
            remove
            {
                Elnovex.XDL.VD.XVideoGroup* pVideoGroup;
                Delegate obj = Delegate.Remove(_GroupFrameFilter, value);
                _GroupFrameFilter = (XVideoGroup_Event_FrameFilter)obj;
                // Only after the last subscriber is removed does the native group get 0 instead of
                // the callback; removing a handler that was never added leaves the list unchanged
                // and, if it was already empty, sends 0 again.
                if ((MulticastDelegate)obj == null)
                {
                    pVideoGroup = m_pVideoGroup;
                    if (pVideoGroup != null)
                    {
                        global::Module1.jaq(pVideoGroup, 0L);
                    }
                }
                GC.KeepAlive(this);
            }
        }

        [SpecialName]
        public void raise_OnSyncFrameGroup(global::Elnovex.NXDL.NXVideo.XVideoGroup group, int count, global::Elnovex.NXDL.NXVideo.XVideoChannel[] channels, global::Elnovex.NXDL.NXVideo.XFramePicture[] frames, global::Elnovex.NXDL.NSM.XFrameSensor[] sensors, global::Elnovex.NXDL.NXVideo.XFrameMetad[] data)
        {
            // Copying to a local means a concurrent remove cannot null the delegate between the
            // check and the call; handlers run synchronously and their exceptions propagate to the
            // caller.
            XVideoGroup_Event_FrameFilter onSyncFrameGroup = this._GroupFrameFilter;
            if ((MulticastDelegate)onSyncFrameGroup != (Delegate)null)
            {
                onSyncFrameGroup(group, count, channels, frames, sensors, data);
            }
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Both branches call ReleaseUnmanaged, so explicit disposal and the non-disposing path
        /// release the same way; the attribute lets this method observe corrupted-state exceptions.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                ReleaseUnmanaged();
            }
            else
            {
                ReleaseUnmanaged();
            }
        }

        public void Dispose()
        {
            // SuppressFinalize follows the release so the finalizer does not run the release path
            // a second time.
            Dispose(true);
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }
    }

    public class XVideoTarget : IDisposable
    {
        /// <summary>
        /// Public raw pointer to a 16-byte native block allocated in the constructor and sized 16
        /// again when deleted.
        /// </summary>
        public unsafe Elnovex.XDL.VD.tagVTarget* m_pTarget;

        public unsafe XVideoTarget()
        {
            Elnovex.XDL.VD.tagVTarget* ptr = (Elnovex.XDL.VD.tagVTarget*)global::Module1.@new(16uL);
            m_pTarget = ptr;
            GC.KeepAlive(this);
        }

        private unsafe void ReleaseAll()
        {
            global::Module1.delete((void*)m_pTarget, 16uL);
            GC.KeepAlive(this);
        }

        private unsafe void ReleaseUnmanaged()
        {
            ReleaseAll();
        }

        /// <summary>
        /// Reads and writes the first 8 of the 16 bytes as a double; the remaining 8 bytes are not
        /// exposed by this class.
        /// </summary>
        public unsafe double X
        {
            get
            {
                return *(double*)m_pTarget;
            }
            set
            {
                *(double*)m_pTarget = value;
            }
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual unsafe void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // The explicit path deletes the block and nulls the pointer, while the other path
            // reaches the same 16-byte delete through ReleaseUnmanaged and ReleaseAll.
            if (disposing)
            {
                global::Module1.delete((void*)m_pTarget, 16uL);
                m_pTarget = null;
                GC.KeepAlive(this);
            }
            else
            {
                ReleaseUnmanaged();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }
    }

    public partial class XVideoSensorBeam : IDisposable
    {
        private unsafe Elnovex.XDL.VD.XVideoSensorBeam* m_pVTC;

        private unsafe Elnovex.XDL.xl* m_pResult;

        /// <summary>
        /// Passes every argument unchanged to jcp together with m_pVTC and returns its result;
        /// unlike XVideoGroup there is no null check, so m_pVTC must already point at a native
        /// object.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool SetSensorIntrinsicParams(double f, double xpo, double ypo, int nW, int nH, double psx, double psy, [MarshalAs(UnmanagedType.U1)] bool bTopStartY)
        {
            bool result = global::Module1.jcp(m_pVTC, f, xpo, ypo, nW, nH, psx, psy, bTopStartY);
            GC.KeepAlive(this);
            return result;
        }

        /// <summary>
        /// The disposing path calls ReleaseAll and the other path calls ReleaseUnmanaged.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                ReleaseAll();
            }
            else
            {
                ReleaseUnmanaged();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }
    }
}
