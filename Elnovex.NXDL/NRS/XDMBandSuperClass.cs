/*
 * Defines the parameters and the native wrapper for a supervised classification.
 * XBandParamSuperClass holds the method, null value, signature set and band list, and its
 * constructor fills them with defaults through CopyParam(null). Each subclass runs that base
 * constructor first, then overwrites Method with its own choice and sets its extra options.
 * XDMBandSuperClass allocates a native band in its constructor and keeps whichever parameter
 * object is passed to SetInputParam via BindInputParam. Every Dispose here only passes its flag to
 * its base.
 */
using System;

using Elnovex.XDL.RS;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace Elnovex.NXDL.NRS
{
    public class XBandParamSuperClass : XBandParamBase
    {
        private System.Collections.ArrayList m_BandList;

        /// <summary>
        /// Starts from the defaults: an empty band list and signature set.
        /// </summary>
        public XBandParamSuperClass()
        {
            // Runs before any subclass constructor body, so a subclass starts with Method already
            // set to MinDist, a fresh band list and a fresh signature set, and then overwrites
            // Method.
            CopyParam(null);
        }

        /// <summary>
        /// With null it resets every field to its default. Otherwise it copies Method and NullValue
        /// and takes over the other object's band list reference, so both objects then share one
        /// ArrayList and bands added through either one show in both.
        /// </summary>
        protected void CopyParam(XBandParamSuperClass param)
        {
            if (param == null)
            {
                Method = eSuperClassMethod.MinDist;
                // The minimum-distance and Mahalanobis subclasses use the same default for
                // MaximumDist.
                NullValue = 1.7e+308;  
                m_BandList = new System.Collections.ArrayList();
                m_SigSet = new XSIGSet();
            }
            else
            {
                Method = param.Method;
                NullValue = param.NullValue;
                // SigSet is assigned from the source object rather than rebuilt.
                m_SigSet = param.m_SigSet;
                m_BandList = param.m_BandList;
            }
        }

        private eSuperClassMethod m_Method;
        private double m_dNullValue;
        private XSIGSet m_SigSet;
        
        public eSuperClassMethod Method
        {
            get
            {
                return m_Method;
            }
            set
            {
                m_Method=value;
            }
        }

        public double NullValue
        {
            get
            {
                return m_dNullValue;
            }
            set
            {
                m_dNullValue=value;
            }
        }

        public XSIGSet SigSet
        {
            get
            {
                return m_SigSet;
            }
            set
            {
                m_SigSet=value;
            }
        }

        /// <summary>
        /// Getter only: the list itself can be replaced only through CopyParam, but its contents
        /// can be changed through the returned reference.
        /// </summary>
        public System.Collections.ArrayList ArrBandList
        {
            get
            {
                return m_BandList;
            }
        }

        /// <summary>
        /// The band list and signature set are not cleared here; the flag goes straight to
        /// XBandParamBase.Dispose.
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

    //* XBandParamSuperClass 를 상속 받았다.
    public class XBandParamSuperClassMinDist : XBandParamSuperClass
    {
        /// <summary>
        /// Stored only; nothing ties it to NullValue or to any range.
        /// </summary>
        private double m_dMaximumDist;

        /// <summary>
        /// Default constructor
        /// </summary>
        public XBandParamSuperClassMinDist()
        {
            try
            {
                // Setting Method again here keeps this class independent of the default chosen in
                // CopyParam.
                Method = eSuperClassMethod.MinDist;
                m_dMaximumDist=1.7e+308;
            }
            catch
            {
                // If an assignment throws, the partly built object is disposed and the exception
                // is rethrown unchanged, so the caller never receives the object.
                Dispose(true);
                throw;
            }
        }
        
        public double MaximumDist
        {
            get
            {
                return m_dMaximumDist;
            }
            set
            {
                m_dMaximumDist=value;
            }
        }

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

    //* XBandParamSuperClass 를 상속 받았다.
    public class XBandParamSuperClassParallel : XBandParamSuperClass
    {
        private double m_dRange;
        private bool m_bUseMinDist;

        /// <summary>
        /// Default constructor
        /// </summary>
        public XBandParamSuperClassParallel()
        {
            try
            {
                // Overwrites the MinDist default from CopyParam; Range starts at 2 and UseMinDist
                // starts off.
                Method = eSuperClassMethod.ParallelPiped;
                m_dRange=2;
                m_bUseMinDist=false;
            }
            catch
            {
                Dispose(true);
                throw;
            }
        }
        
        /// <summary>
        /// Read and written without validation, so a zero or negative Range is kept as set.
        /// </summary>
        public double Range
        {
            get
            {
                return m_dRange;
            }
            set
            {
                m_dRange=value;
            }
        }

        public bool UseMinDist
        {
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
            get
            {
                return m_bUseMinDist;
            }
            [param: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
            set
            {
                m_bUseMinDist=value;
            }
        }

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

    //* XBandParamSuperClass 를 상속 받았다.
    public class XBandParamSuperClassMahalanobis : XBandParamSuperClass
    {
        private double m_dMaximumDist;

        /// <summary>
        /// Default constructor
        /// </summary>
        public XBandParamSuperClassMahalanobis()
        {
            try
            {
                // Replaces the base default with MahalaDist and gives MaximumDist the same
                // starting value as the base NullValue.
                Method = eSuperClassMethod.MahalaDist;
                m_dMaximumDist = 1.7e+308;
            }
            catch
            {
                Dispose(true);
                throw;
            }
        }

        public double MaximumDist
        {
            get
            {
                return m_dMaximumDist;
            }
            set
            {
                m_dMaximumDist = value;
            }
        }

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

    //* XBandParamSuperClass 를 상속 받았다.
    public class XBandParamSuperClassMaxLike : XBandParamSuperClass
    {
        private System.Collections.ArrayList m_arrPriorProbability;

        /// <summary>
        /// Default constructor
        /// </summary>
        public XBandParamSuperClassMaxLike()
        {
            try
            {
                Method = eSuperClassMethod.MaxLike;
                // The list starts empty and can be reached only through the getter-only
                // PriorProbability, so callers fill it in place; nothing checks its length against
                // the signature set or that its values sum to one.
                m_arrPriorProbability = new System.Collections.ArrayList();
            }
            catch
            {
                Dispose(true);
                throw;
            }
        }

        public System.Collections.ArrayList PriorProbability
        {
            get
            {
                return m_arrPriorProbability;
            }
        }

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

    //* XBandParamSuperClass 를 상속 받았다.
    public class XBandParamSuperClassSpecAngle : XBandParamSuperClass
    {
        private XAngle m_MaxSpecAngle;

        /// <summary>
        /// Default constructor
        /// </summary>
        public XBandParamSuperClassSpecAngle()
        {
            try
            {
                Method = eSuperClassMethod.SpecAngle;
                // MaxSpecAngle starts at 0 degrees.
                m_MaxSpecAngle = XAngle.FromDegree(0.0);
                // Keeps the object reachable until the assignments above have finished.
                GC.KeepAlive(this);
            }
            catch
            {
                // Same cleanup as the other subclass constructors: dispose, then rethrow the
                // original exception.
                Dispose(true);
                throw;
            }
        }
        
        /// <summary>
        /// Stored as given; no range is enforced on the angle.
        /// </summary>
        public XAngle MaxSpecAngle
        {
            get
            {
                return m_MaxSpecAngle;
            }
            set
            {
                m_MaxSpecAngle=value;
            }
        }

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

    //* Super classification 을 위한 클래스
    public class XDMBandSuperClass : XDMBand
    {

        /// <summary>
        /// Set by SetInputParam.
        /// </summary>
        private XBandParamSuperClass m_InputParam;

        /// <summary>
        /// Follows the same allocate, clone and register sequence as the other band wrappers;
        /// m_InputParam stays null until SetInputParam is called.
        /// </summary>
        public unsafe XDMBandSuperClass()
        {
            bool bConstructed = false;
            try
            {
                // 9688 bytes are requested, and the same count is passed to Module1.delete below
                // if CloneSuperClass throws.
                XDL.RS.XDMBandSuperClass* pAlloc = (XDL.RS.XDMBandSuperClass*)Module1.AllocateMemory(9688ul);
                XDL.RS.XDMBandSuperClass* pBand = null;
                bool bCreated = false;
                try
                {
                    // A null allocation skips CloneSuperClass and leaves m_pBand null without
                    // throwing.
                    if (pAlloc != null)
                        pBand = Module1.CloneSuperClass(pAlloc);
                    bCreated = true;
                }
                finally
                {
                    if (!bCreated)
                        Module1.delete(pAlloc, 9688ul);
                }
                m_pBand = (XDL.RS.XDMBand*)pBand;
                RegisterUnmanedObj();
                bConstructed = true;
            }
            finally
            {
                // Base Dispose(true) runs only when a step above threw, and it runs before the
                // exception leaves the constructor.
                if (!bConstructed)
                    base.Dispose(true);
            }
        }

        /// <summary>
        /// Accepts any subclass of XBandParamSuperClass through the base type, so the stored
        /// parameter keeps its runtime type; the ref argument itself is not reassigned.
        /// </summary>
        public bool SetInputParam(ref XBandParamSuperClass param)
        {
            return BindInputParam(param, ref m_InputParam);
        }

        /// <summary>
        /// Returns the object stored by SetInputParam, or null before that call; a caller can test
        /// it with "is XBandParamSuperClassMaxLike" to reach the subclass options.
        /// </summary>
        public XBandParamSuperClass GetInputParam()
        {
            return this.m_InputParam;
        }

        /// <summary>
        /// Passes the flag to XDMBand.Dispose; the stored parameter object is not disposed here.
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
