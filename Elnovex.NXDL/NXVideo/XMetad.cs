/*
 * Holds managed wrappers for video metadata. XMISBVersions exposes version numbers as public
 * static fields. XFrameMetad owns a 336-byte native metadata frame and keeps decoded values in
 * managed fields, which its getters turn into angles, geographic points and corner copies,
 * returning null for unset values. Decoding runs either through a supplied local-set decoder or
 * through the parameterless Decode. XMetadItemTypeInfo describes one item's value type, length,
 * range and unit, with a unit-to-label mapping. XUASDatalinkLocalSetInfo classifies value types by
 * enum range and wraps a native info pointer with the usual dispose pattern.
 */
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using Elnovex.XDL;
using Elnovex.XDL.VD;
using NativeUASLocalSetDecoder = Elnovex.XDL.VD.XUASLocalSetDecoder;

namespace Elnovex.NXDL.NXVideo
{
    /// <summary>
    /// The fields are static but not readonly, so assigning one changes the value seen by every
    /// reader in the process.
    /// </summary>
    public class XMISBVersions
    {
        public static int ValidUASDatalinkLSVer = 19;
        public static int CurrentSTANAG4609Ed = 5;
        public static int CurrentSTANAG4609UASDatalinkLSVer = 14;
        public static int CurrentSTANAG4609VMTILSVer = 4;
        public static int DefaultUASDatalinkLSVer = 14;
        public static int DefaultVMTILSVer = 6;
    }

    public partial class XFrameMetad : IDisposable
    {
        /// <summary>
        /// Raw metadata bytes, null until something assigns them.
        /// </summary>
        protected byte[] m_arrMeta;

        protected long m_nPts;
        protected ulong m_nTimestamp;
        protected int m_nFrameWidth;
        protected int m_nFrameHeight;

        protected int m_nStreamID;
        protected eMetadataType m_type;
        protected bool m_bDecoded;

        protected double m_hFov;
        protected double m_vFov;
        protected XVertex3d m_pos;
        protected XVertex3d m_attSensor;
        protected XVertex3d m_attPlatform;
        protected XVertex3d m_posCenter;
        protected XVertex2d[] m_arrCornerPos;
        protected double m_slantRange;
        protected double m_targetWidth;

        protected bool m_bDataSettable = false;

        private unsafe XMetadFrame* m_pFrame;

        /// <summary>
        /// Sets sentinels for unset values: PTS is long.MinValue, Timestamp is ulong.MaxValue, and
        /// slant range and target width are -1. FOV fields stay 0, which the FOV getters report as
        /// null.
        /// </summary>
        protected unsafe XFrameMetad()
        {
            m_nPts = long.MinValue;
            m_nTimestamp = ulong.MaxValue;
            m_nFrameWidth = 0;
            m_nFrameHeight = 0;
            m_arrMeta = null;

            XMetadFrame* ptr = null;
            try
            {
                // The same size is passed to delete on failure, so the two must stay in step.
                ptr = (XMetadFrame*)Module1.@new(336);
                if( ptr != null )
                    m_pFrame = ptr->MakeClone();
                else
                    m_pFrame = null;
            }
            catch
            {
                if(ptr!=null)
                    Module1.delete(ptr, 336);
                throw;
            }

            m_nStreamID = 0;
            m_type = eMetadataType.Unknown;
            m_bDecoded = false;
            m_slantRange = -1;
            m_targetWidth = -1;
        }
        ~XFrameMetad()
        {
            Dispose(false);
        }
        #region Properties
        public long PTS { get { return m_nPts; } }
        public ulong Timestamp { get { return m_nTimestamp; } }
        public int StreamID { get { return m_nStreamID; } }
        public int FrameWidth { get { return m_nFrameWidth; } }
        public int FrameHeight { get { return m_nFrameHeight; } }
        internal bool DataSettable { get; set; }
        /// <summary>
        /// Returns true at once if the metadata is already decoded. A null decoder falls back to
        /// the parameterless Decode. Otherwise the native frame decodes with the decoder's native
        /// object and Update runs on success. A null native decoder or a failed decode gives false.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool Decode(XUASLocalSetDecoder decoder)
        {
            bool res = m_bDecoded;
            if (!res)
            {
                if (decoder == null)
                    res = Decode();
                else
                {
                    NativeUASLocalSetDecoder* pDecoder = null;
                    IntPtr pRaw = decoder.GetNativeDecoder();
                    pDecoder = (NativeUASLocalSetDecoder*)pRaw.ToPointer();
                    if (pDecoder != null && this.m_pFrame->decodeLocalSet(pDecoder) )
                    {
                        Update();
                        res = true;
                    }
                }
            }
            return res;
        }
        public bool Decoded { [return: MarshalAs(UnmanagedType.U1)] get { return m_bDecoded; } }
        public eMetadataType DataType { get { return m_type; } }
        /// <summary>
        /// The stored value goes through FromDegree despite the local's name, so m_hFov holds
        /// degrees. An exact 0 reads as absent, so a true zero FOV cannot be reported.
        /// </summary>
        public XAngle HorizontalFOV
        {
            get
            {
                double radian = m_hFov;
                var ret = radian != 0 ? XAngle.FromDegree(radian) : null;
                GC.KeepAlive(this);
                return ret;
            }
        }
        public XAngle VerticalFOV
        {
            get
            {
                double radian = m_vFov;
                var ret = radian != 0 ? XAngle.FromDegree(radian) : null;
                GC.KeepAlive(this);
                return ret;
            }
        }
        /// <summary>
        /// Heading, pitch and roll come from the x, y and z of the platform attitude; all three are
        /// null while it is unset.
        /// </summary>
        public XAngle PlatformHeading
        {
            get
            {
                XVertex3d att = m_attPlatform;
                var ret = att != null ? XAngle.FromDegree(att.x) : null;
                GC.KeepAlive(this);
                return ret;
            }
        }
        public XAngle PlatformPitch
        {
            get
            {
                XVertex3d att = m_attPlatform;
                var ret = att != null ? XAngle.FromDegree(att.y) : null;
                GC.KeepAlive(this);
                return ret;
            }
        }
        public XAngle PlatformRoll
        {
            get
            {
                XVertex3d att = m_attPlatform;
                var ret = att != null ? XAngle.FromDegree(att.z) : null;
                GC.KeepAlive(this);
                return ret;
            }
        }
        /// <summary>
        /// Passes x, y and z to FromDegree in that order; it is null when no sensor position is
        /// stored.
        /// </summary>
        public XGeoPoint SensorPosition
        {
            get
            {
                XVertex3d pos = m_pos;
                var ret = pos != null ? XGeoPoint.FromDegree(pos.x, pos.y, pos.z) : null;
                GC.KeepAlive(this);
                return ret;
            }
        }
        /// <summary>
        /// Relative azimuth, elevation and roll use x, y and z of the sensor attitude, the same way
        /// the platform angles use theirs.
        /// </summary>
        public XAngle RelativeAzimuth
        {
            get
            {
                XVertex3d att = m_attSensor;
                var ret = att != null ? XAngle.FromDegree(att.x): null;
                GC.KeepAlive(this);
                return ret;
            }
        }
        public XAngle RelativeElevation
        {
            get
            {
                XVertex3d att = m_attSensor;
                var ret = att != null ? XAngle.FromDegree(att.y) : null;
                GC.KeepAlive(this);
                return ret;
            }
        }
        public XAngle RelativeRoll
        {
            get
            {
                XVertex3d att = m_attSensor;
                var ret = att != null ? XAngle.FromDegree(att.z) : null;
                GC.KeepAlive(this);
                return ret;
            }
        }
        public XGeoPoint FrameCenterPosition
        {
            get
            {
                XVertex3d pos = m_posCenter;
                var ret = pos != null ? XGeoPoint.FromDegree(pos.x, pos.y, pos.z) : null;
                GC.KeepAlive(this);
                return ret;
            }
        }
        /// <summary>
        /// Returns a fresh copy so callers cannot change the stored corner. A non-null array needs
        /// at least four entries, or the higher corners throw.
        /// </summary>
        public XVertex2d CornerLocation1 { get { XVertex2d ret, pos = m_arrCornerPos == null ? null : m_arrCornerPos[0]; ret = pos != null ? new XVertex2d(pos.x, pos.y) : null; return ret; } }
        public XVertex2d CornerLocation2 { get { XVertex2d ret, pos = m_arrCornerPos == null ? null : m_arrCornerPos[1]; ret = pos != null ? new XVertex2d(pos.x, pos.y) : null; return ret; } }
        public XVertex2d CornerLocation3 { get { XVertex2d ret, pos = m_arrCornerPos == null ? null : m_arrCornerPos[2]; ret = pos != null ? new XVertex2d(pos.x, pos.y) : null; return ret; } }
        public XVertex2d CornerLocation4 { get { XVertex2d ret, pos = m_arrCornerPos == null ? null : m_arrCornerPos[3]; ret = pos != null ? new XVertex2d(pos.x, pos.y) : null; return ret; } }
        /// <summary>
        /// Both values are -1 until set, as assigned in the constructor.
        /// </summary>
        public double SlantRange { get { return m_slantRange; } }
        public double TargetWidth { get { return m_targetWidth; } }
        #endregion

        #region Internal functions
        /// <summary>
        /// Passes this object's native frame with the flag true to the two-argument constructor.
        /// </summary>
        public unsafe XFrameMetad MakeClone()
        {
            return new XFrameMetad(this.m_pFrame, true);
        }
        public unsafe XMetadFrame* GetFrame()
        {
            return m_pFrame;
        }
        #endregion

        #region IDisposable Support

        private void Destroy()
        {
            ReleaseNative();
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                Destroy();
            }
            else
            {
                ReleaseNative();
            }
        }

        /// <summary>
        /// Suppressing finalization after Dispose(true) keeps ReleaseNative from running again in
        /// the finalizer.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }
        #endregion
    }

    public struct XMetadItemTypeInfo
    {
        public eMetadValType valType;
        public int maxLength;
        public double min;
        public double max;
        public eMetadUnit unit;
        /// <summary>
        /// Maps a unit to its short label, for example MbarA to "mbar" and DegreePerSec to "deg/s";
        /// any unlisted unit gives an empty string.
        /// </summary>
        public static string GetUnitString(eMetadUnit unit)
        {
            switch(unit)
            {
                case eMetadUnit.US:
                    return "us";
                case eMetadUnit.MS:
                    return "ms";
                case eMetadUnit.S:
                    return "s";
                case eMetadUnit.Degree:
                    return "deg";
                case eMetadUnit.DegreePerSec:
                    return "deg/s";
                case eMetadUnit.M:
                    return "m";
                case eMetadUnit.KM:
                    return "km";
                case eMetadUnit.MPS:
                    return "m/s";
                case eMetadUnit.MbarA:
                    return "mbar";
                case eMetadUnit.Celsium:
                    return "C";
                case eMetadUnit.Pixel:
                    return "px";
                case eMetadUnit.Percent:
                    return "%";
                case eMetadUnit.RPM:
                    return "rpm";
                case eMetadUnit.MHz:
                    return "MHz";
                case eMetadUnit.GB:
                    return "GB";
                default:
                    return string.Empty;
            }
        }
    };
    public partial class XUASDatalinkLocalSetInfo : IDisposable
    {
        /// <summary>
        /// These range checks rely on the declaration order of eMetadValType: S8 through U64 count
        /// as integers, Real16 through Real64 as reals, and S8 through Real64 as numeric.
        /// </summary>
        public static bool IsNumeric(eMetadValType valType)
        {
            if( valType < eMetadValType.S8 || valType > eMetadValType.Real64 )
                return false;
            return true;
        }
        /// <summary>
        /// The tag overloads look up the tag's value type with GetValueType, then apply the static
        /// check.
        /// </summary>
        public bool IsNumeric(int nTag)
        {
            return IsNumeric( GetValueType(nTag) );
        }
        public static bool IsInteger(eMetadValType valType)
        {
            if( valType < eMetadValType.S8 || valType > eMetadValType.U64 )
                return false;
            return true;
        }
        public bool IsInteger(int nTag)
        {
            return IsInteger( GetValueType(nTag) );
        }
        public static bool IsReal(eMetadValType valType)
        {
            if( valType < eMetadValType.Real16 || valType > eMetadValType.Real64 )
                return false;
            return true;
        }
        public bool IsReal(int nTag)
        {
            return IsReal( GetValueType(nTag) );
        }
        /// <summary>
        /// Only UTF8 counts as a string; other text-like types give false.
        /// </summary>
        public static bool IsString(eMetadValType valType)
        {
            return valType == eMetadValType.UTF8;
        }
        public bool IsString(int nTag)
        {
            return IsString( GetValueType(nTag) );
        }
        /// <summary>
        /// Returns false when there is no native info pointer; otherwise the native object decides.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool IsTimeStamp(int nTag)
        {
            bool ret = false;
            if (m_nativePtr != null)
                ret = m_nativePtr->isTimeStamp(nTag);
            GC.KeepAlive(this);
            return ret;
        }

        #region Internal functions
        public unsafe XUASDatalinkLSInfo* GetNativePtr()
        {
            return m_nativePtr;
        }
        private unsafe XUASDatalinkLSInfo* m_nativePtr;
        Dictionary<int, string> m_dict;
        int m_nLSVersion;
        bool m_hasOwnPtr = false;
        #endregion

        #region IDisposable Support
        ~XUASDatalinkLocalSetInfo()
        {
            Dispose(false);
        }

        /// <summary>
        /// Both branches call ReleaseNative, so finalization releases the native info exactly as
        /// Dispose does.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                ReleaseNative();
            }
            else
            {
                ReleaseNative();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }
        #endregion

    }

}
