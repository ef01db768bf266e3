/*
 * Pairs a plain holder of region-generation settings with a wrapper that owns a native
 * region-generation operator. The wrapper's constructor allocates a native block, passes it to
 * CloneRegionGen, stores the returned pointer as the base band pointer and then registers it.
 * SetInputParam hands the settings and the stored field to the base's BindInputParam, and
 * GetInputParam reads that field back. GenerateRegions runs the native operation at a given level,
 * with an optional thread object for progress. Every Dispose here only forwards its flag to the
 * base class.
 */
using System;
using System.Drawing;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using Elnovex.XDL.RS;
namespace Elnovex.NXDL.NRS
{
    /// <summary>
    /// Input settings for region generation; the fields are plain storage with no range checks.
    /// </summary>
    public class XBandParamRegionGen : XBandParamBase
    {
        private System.Collections.ArrayList m_arrIntervalInfo;

        /// <summary>
        /// Held by reference. The setter neither copies nor checks the band, so one band object can
        /// be shared by several settings objects.
        /// </summary>
        private XDMBand m_SrcBand;
        private double m_dValidAreaMin;
        private double m_dValidAreaMax;
        /// <summary>
        /// Color is a struct, so the getter hands out a copy. Changing that copy does not alter
        /// this field; the whole value must be set again.
        /// </summary>
        private Color m_ValidAreaColor;
        private int m_nNumErode;
        private int m_nNumDilate;
        private int m_nFilterAreaMin;
        private int m_nFilterAreaMax;
        private int m_nFilterRatioAreaToBound;
        private int m_nFilterRatioAreaAspect;
        
        public XDMBand SrcBand
        {
            get
            {
                return m_SrcBand;
            }
            set
            {
                m_SrcBand=value;
            }
        }
        public double ValidAreaMin
        {
            get
            {
                return m_dValidAreaMin;
            }
            set
            {
                m_dValidAreaMin=value;
            }
        }

        public double ValidAreaMax
        {
            get
            {
                return m_dValidAreaMax;
            }
            set
            {
                m_dValidAreaMax=value;
            }
        }

        public Color ValidAreaColor
        {
            get
            {
                return m_ValidAreaColor;
            }
            set
            {
                m_ValidAreaColor=value;
            }
        }

        public int NumErode
        {
            get
            {
                return m_nNumErode;
            }
            set
            {
                m_nNumErode=value;
            }
        }

        public int NumDilate
        {
            get
            {
                return m_nNumDilate;
            }
            set
            {
                m_nNumDilate=value;
            }
        }

        public int FilterAreaMin
        {
            get
            {
                return m_nFilterAreaMin;
            }
            set
            {
                m_nFilterAreaMin=value;
            }
        }

        public int FilterAreaMax
        {
            get
            {
                return m_nFilterAreaMax;
            }
            set
            {
                m_nFilterAreaMax=value;
            }
        }

        public int FilterRatioAreaToBound
        {
            get
            {
                return m_nFilterRatioAreaToBound;
            }
            set
            {
                m_nFilterRatioAreaToBound=value;
            }
        }

        public int FilterRatioAreaAspect
        {
            get
            {
                return m_nFilterRatioAreaAspect;
            }
            set
            {
                m_nFilterRatioAreaAspect=value;
            }
        }

        /// <summary>
        /// The try blocks are empty, so each branch just calls the base with the flag it received.
        /// The whole effect is base.Dispose(bDispose).
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool bDispose)
        {
            if (bDispose)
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

    //* Region im 생성을 위한 클래스
    public class XDMBandRegionGen : XDMBand
    {
        /// <summary>
        /// Set by SetInputParam.
        /// </summary>
        private XBandParamRegionGen m_InputParam = null;

        /// <summary>
        /// Construction uses two flags. bCreated guards only the raw native block and frees it if
        /// the clone throws. bConstructed guards the later steps and disposes the base if assigning
        /// or registering the band throws after the clone succeeded.
        /// </summary>
        public unsafe XDMBandRegionGen()
        {
            bool bConstructed = false;
            try
            {
                // Size here and in delete below must be the same value.
                XDL.RS.XDMBandRegionGen* pAlloc = (XDL.RS.XDMBandRegionGen*)Module1.AllocateMemory(9072ul);
                // Starts null, so a null allocation skips the clone and leaves the band pointer
                // null instead of pointing at unbuilt memory.
                XDL.RS.XDMBandRegionGen* pBand = null;
                bool bCreated = false;
                try
                {
                    if (pAlloc != null)
                        pBand = Module1.CloneRegionGen(pAlloc);
                    // Marks success only after the clone call returns, so the finally frees the
                    // allocation only on failure.
                    bCreated = true;
                }
                finally
                {
                    if (!bCreated)
                        Module1.delete(pAlloc, 9072ul);
                }
                // Set before RegisterUnmanedObj so registration sees the new pointer, which is
                // null when allocation failed.
                m_pBand = (XDL.RS.XDMBand*)pBand;
                RegisterUnmanedObj();

                m_InputParam = null;
                bConstructed = true;
            }
            finally
            {
                // Releases whatever was registered if construction did not finish.
                if (!bConstructed)
                    base.Dispose(true);
            }
        }

        /// <summary>
        /// The ref on param is only read. The field m_InputParam is what goes by reference, so any
        /// value the base assigns while binding stays in this wrapper. The base's result is
        /// returned unchanged.
        /// </summary>
        public bool SetInputParam(ref XBandParamRegionGen param)
        {
            return BindInputParam(param, ref m_InputParam);
        }

        /// <summary>
        /// Returns the stored settings as they are: null until the field is assigned through
        /// SetInputParam.
        /// </summary>
        public unsafe XBandParamRegionGen GetInputParam()
        {
            return this.m_InputParam;
        }

        /// <summary>
        /// Runs region generation on the native operator; does nothing when the native band was
        /// never created.
        /// </summary>
        public unsafe void GenerateRegions(int nLevel, XThread thd)
        {            
            // Reads the band pointer once for the null check. When it is null the call returns
            // with no error and no work done.
            XDL.RS.XDMBand* pBand = m_pBand;

            if (pBand != null)
            {
                // With no thread object a null progress pointer is passed to the native call.
                if (thd == null)
                {
                    // nLevel goes to the native call unchanged; nothing here checks its range.
                    Module1.RunRegionGen((XDL.RS.XDMBandRegionGen*)pBand, nLevel, null);                   
                }

                else
                {
                    // The native call reports progress through the pointer taken from the thread
                    // object.
                    IntPtr threadPtr = thd.GetPercentThread();
                    // ToPointer on the returned IntPtr gives the raw thread pointer. If
                    // GetPercentThread returns IntPtr.Zero, the native call gets the same null
                    // pointer as the no-thread branch.
                    Module1.RunRegionGen((XDL.RS.XDMBandRegionGen*)m_pBand, nLevel, (XDL.XThread*)threadPtr.ToPointer());
                }

                                
                // Keeps this wrapper, and so its native band, alive until the native call has
                // returned.
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// As in the settings class, both branches reduce to calling the base with the received
        /// flag.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool bDispose)
        {
            if (bDispose)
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
