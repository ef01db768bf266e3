/*
 * Wraps a pointer to a native tag-value set: Wrap stores it, GetNativeSet hands it back, and
 * CopyTo copies its contents into another wrapper through that wrapper's CopyFrom. The decoders
 * create one with a null set and re-point it after each Decode.
 */
using System;
using System.Runtime.InteropServices;

namespace Elnovex.NXDL.NXVideo
{
    //////////////////////////////////////////////////////////////////////////
    // XTagValueSet
    // <nointernal/>
	public unsafe partial class XTagValueSet : IDisposable
    {
        private XDL.XTagValueSet* m_pMap;
        private XDL.XTagValueBuffer* m_pBuffer;

        private Boolean m_bAlloc;

        ~XTagValueSet()
        {
            Dispose(false);
        }

        private void DisposeManaged()
        {
            DisposeNative();
        }

        /// <summary>
        /// Only replaces the pointer; the previous set is not released here.
        /// </summary>
        public void Wrap(XDL.XTagValueSet* pMap)
        {
            m_pMap = pMap;
        }

        /// <summary>
        /// A null target is ignored and nothing is copied.
        /// </summary>
        public void CopyTo([Out] XTagValueSet set)
        {
            if (null != set)
                set.CopyFrom(m_pMap);

            GC.KeepAlive(this);
        }

        public XDL.XTagValueSet* GetNativeSet()
        {
            return (m_pMap);
        }

        /// <summary>
        /// Both branches end in DisposeNative, since DisposeManaged only forwards to it.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] Boolean bDestructor)
        {
            if (bDestructor)
            {
                DisposeManaged();
            }
            else
            {
                DisposeNative();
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
