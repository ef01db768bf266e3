/*
 * Holds the settings for a rotation and wraps a native rotation operator. The wrapper's
 * constructor allocates a native block, passes it to CloneRotate, stores the returned pointer as
 * the base band pointer and registers it. SetInputParam passes the settings and the stored field
 * to the base's BindInputParam, and GetInputParam returns that field. Each Dispose only forwards
 * its flag to the base.
 */
using System.Drawing;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using Elnovex.XDL.RS;

namespace Elnovex.NXDL.NRS
{
    /// <summary>
    /// Input settings for rotation: angle, center, offset, resampling method and fill value.
    /// </summary>
    public class XBandParamRotate : XBandParamBase
    {
        /// <summary>
        /// Held by reference only. The setter does not copy or check it, so the same band may be
        /// shared with other settings.
        /// </summary>
        private XDMBand m_SrcBand;
        /// <summary>
        /// Value written where the rotated output has no source pixel.
        /// </summary>
        private double m_dBlankValue;
        private eResampleMethod m_eResampleMethod;
        /// <summary>
        /// Point is a struct of int coordinates, so the getter returns a copy. Changing X or Y on
        /// that copy does not reach this field.
        /// </summary>
        private Point m_ptCenterPos;
        private XVertex2d m_ptOffset;
        private XAngle m_RotateAngle;
        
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

        public double BlankValue
        {
            get
            {
                return m_dBlankValue;
            }
            set
            {
                m_dBlankValue=value;
            }
        }

        /// <summary>
        /// Spelled Resamplemethod, unlike ResampleMethod on the resize settings, so code written
        /// against one class does not compile against the other.
        /// </summary>
        public eResampleMethod Resamplemethod
        {
            get
            {
                return m_eResampleMethod;
            }
            set
            {
                m_eResampleMethod=value;
            }
        }

        public Point CenterPos
        {
            get
            {
                return m_ptCenterPos;
            }
            set
            {
                m_ptCenterPos=value;
            }
        }

        public XVertex2d Offset
        {
            get
            {
                return m_ptOffset;
            }
            set
            {
                m_ptOffset=value;
            }
        }

        public XAngle RotateAngle
        {
            get
            {
                return m_RotateAngle;
            }
            set
            {
                m_RotateAngle=value;
            }
        }

        /// <summary>
        /// The try blocks are empty, so both branches just call the base with the received flag.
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

    //* Rotate 를 위한 클래스
    public class XDMBandRotate : XDMBand
    {

        /// <summary>
        /// Set by SetInputParam.
        /// </summary>
        private XBandParamRotate m_InputParam;

        /// <summary>
        /// This constructor never assigns m_InputParam. It stays null because the field has no
        /// initializer.
        /// </summary>
        public unsafe XDMBandRotate()
        {
            bool bConstructed = false;
            try
            {
                // Size must match the one given to delete below.
                XDL.RS.XDMBandRotate* pAlloc = (XDL.RS.XDMBandRotate*)Module1.AllocateMemory(9080ul);
                // Stays null when the allocation is null, so no clone runs and the band pointer
                // becomes null.
                XDL.RS.XDMBandRotate* pBand = null;
                bool bCreated = false;
                try
                {
                    if (pAlloc != null)
                        pBand = Module1.CloneRotate(pAlloc);
                    // Set after the clone returns; on an exception the finally frees the raw
                    // allocation.
                    bCreated = true;
                }
                finally
                {
                    // Only an exception from CloneRotate reaches here with bCreated false. What is
                    // freed is the raw allocation, never a registered band.
                    if (!bCreated)
                        Module1.delete(pAlloc, 9080ul);
                }

                m_pBand = (XDL.RS.XDMBand*)pBand;
                // Runs after m_pBand is set, so the base registers the new pointer, which may be
                // null.
                RegisterUnmanedObj();
                bConstructed = true;
            }
            finally
            {
                // Releases the base if construction did not complete.
                if (!bConstructed)
                    base.Dispose(true);
            }
        }

        /// <summary>
        /// Passes the settings by value and the field by reference, so whatever the base assigns to
        /// the field stays with this wrapper. The base's result is returned.
        /// </summary>
        public bool SetInputParam(ref XBandParamRotate param)
        {
            return BindInputParam(param, ref m_InputParam);
        }

        /// <summary>
        /// Returns the stored field as it is: null until it is assigned.
        /// </summary>
        public unsafe XBandParamRotate GetInputParam()
        {
            return this.m_InputParam;
        }

        /// <summary>
        /// The effect is base.Dispose with the received flag.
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
