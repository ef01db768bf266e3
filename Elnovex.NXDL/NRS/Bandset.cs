/*
 * Wraps native raster band objects and the settings objects that feed them. Each band constructor
 * allocates a fixed-size native block, hands it to a Module1 routine, stores the result in m_pBand
 * and registers it. If any step throws, the constructor cleans up before the exception leaves. A
 * settings object reaches a band through SetInputParam, which hands it to the base BindInputParam
 * with m_InputParam as the target, and GetInputParam reads it back. The epipolar, epipolar DEM and
 * HDRC bands add native calls that first check m_pBand for null and end with GC.KeepAlive. Every
 * Dispose override only forwards its flag to the base class.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using Elnovex.NXDL.NSM;

namespace Elnovex.NXDL.NRS
{
	/// <summary>
	/// Band built from an XBandParamData2GIS; apart from binding and returning that parameter
	/// object it has no operations of its own.
	/// </summary>
	public class XDMBandData2GIS : XDMBand
	{
		/// <summary>
		/// Holds whatever BindInputParam stored; null until then, and the constructor also sets it
		/// to null explicitly.
		/// </summary>
		private XBandParamData2GIS m_InputParam;

		/// <summary>
		/// Two nested guards cover two failure points: the inner one frees the raw block if the
		/// Module1 call throws, and the outer one disposes the base if anything after that throws.
		/// </summary>
		public unsafe XDMBandData2GIS()
		{
			bool constructed = false;
			try
			{
				// The size given to AllocateMemory must match the size given to delete in the
				// finally below, so the two numbers change together.
				Elnovex.XDL.RS.XDMBandData2GIS* memory = (Elnovex.XDL.RS.XDMBandData2GIS*)Module1.AllocateMemory(9152ul);
				bool created = false;
				Elnovex.XDL.RS.XDMBandData2GIS* native;
				try
				{
					// When allocation returns null the Module1 call is skipped and native is null,
					// but created is still set, so nothing is deleted and m_pBand ends up null.
					native = ((memory != null) ? Module1.CloneGisData(memory) : null);
					created = true;
				}
				finally
				{
					// created is false only when CloneGisData threw; the block is then freed and
					// the exception carries on out of the constructor.
					if (!created)
					{
						Module1.delete(memory, 9152ul);
					}
				}
				// The typed native pointer is stored through the base band type; methods in the
				// other band classes cast m_pBand back to their own native type.
				m_pBand = (Elnovex.XDL.RS.XDMBand*)native;
				RegisterUnmanedObj();
				m_InputParam = null;
				constructed = true;
			}
			finally
			{
				// constructed is false here only if something above threw, for example
				// RegisterUnmanedObj, so base.Dispose(true) runs before the exception leaves.
				if (!constructed)
				{
					base.Dispose(true);
				}
			}
		}

		/// <summary>
		/// Returns BindInputParam's result unchanged; whether m_InputParam is replaced is decided
		/// there. param is passed on by value, so this method never reassigns the caller's
		/// variable.
		/// </summary>
		public bool SetInputParam(ref XBandParamData2GIS param)
		{
			return BindInputParam(param, ref m_InputParam);
		}

		public XBandParamData2GIS GetInputParam()
		{
			return m_InputParam;
		}

		/// <summary>
		/// Both branches only pass the flag to the base class; the empty try blocks leave each base
		/// call inside a finally.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool A_0)
		{
			if (A_0)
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
	/// <summary>
	/// Settings holder for XDMBandEnhance; every setter stores its value as given, with no range or
	/// order checks, so for example a CutMin above CutMax is accepted here.
	/// </summary>
	public class XBandParamEnhance : XBandParamBase
	{
		private XDMBand m_SrcBand;

		private eCompCutType m_eCutType;

		private double m_dCutMin;

		private double m_dCutMax;

		private eCompStretchType m_eStretchType;

		/// <summary>
		/// Byte fields, so both end intensities are limited to 0 through 255 by their type alone.
		/// </summary>
		private byte m_nIntensity000;

		private byte m_nIntensity255;

		private double m_dGamma;

		private int m_nBrightness;

		private int m_nContrast;

		private int m_nColorBalance;

		private eDataType m_eDataType;

		public XDMBand SrcBand
		{
			get
			{
				return m_SrcBand;
			}
			set
			{
				m_SrcBand = value;
			}
		}

		public eCompCutType CutType
		{
			get
			{
				return m_eCutType;
			}
			set
			{
				m_eCutType = value;
			}
		}

		public double CutMin
		{
			get
			{
				return m_dCutMin;
			}
			set
			{
				m_dCutMin = value;
			}
		}

		public double CutMax
		{
			get
			{
				return m_dCutMax;
			}
			set
			{
				m_dCutMax = value;
			}
		}

		public eCompStretchType StretchType
		{
			get
			{
				return m_eStretchType;
			}
			set
			{
				m_eStretchType = value;
			}
		}

		public byte Intensity000
		{
			get
			{
				return m_nIntensity000;
			}
			set
			{
				m_nIntensity000 = value;
			}
		}

		public byte Intensity255
		{
			get
			{
				return m_nIntensity255;
			}
			set
			{
				m_nIntensity255 = value;
			}
		}

		public double Gamma
		{
			get
			{
				return m_dGamma;
			}
			set
			{
				m_dGamma = value;
			}
		}

		public int ValueBrightness
		{
			get
			{
				return m_nBrightness;
			}
			set
			{
				m_nBrightness = value;
			}
		}

		public int ValueContrast
		{
			get
			{
				return m_nContrast;
			}
			set
			{
				m_nContrast = value;
			}
		}

		public int ColorBalance
		{
			get
			{
				return m_nColorBalance;
			}
			set
			{
				m_nColorBalance = value;
			}
		}

		/// <summary>
		/// Read-only from outside, unlike the other settings of this class.
		/// </summary>
		public eDataType DataType => m_eDataType;

		[HandleProcessCorruptedStateExceptions]
		protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool A_0)
		{
			if (A_0)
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
	/// <summary>
	/// Band that takes an XBandParamEnhance; it is built like XDMBandData2GIS, but with a 9408-byte
	/// block and CloneEnhance.
	/// </summary>
	public class XDMBandEnhance : XDMBand
	{
		private XBandParamEnhance m_InputParam;

		public unsafe XDMBandEnhance()
		{
			bool constructed = false;
			try
			{
				Elnovex.XDL.RS.XDMBandEnhance* memory = (Elnovex.XDL.RS.XDMBandEnhance*)Module1.AllocateMemory(9408ul);
				bool created = false;
				Elnovex.XDL.RS.XDMBandEnhance* native;
				try
				{
					native = ((memory != null) ? Module1.CloneEnhance(memory) : null);
					created = true;
				}
				finally
				{
					if (!created)
					{
						Module1.delete(memory, 9408ul);
					}
				}
				// Unlike XDMBandData2GIS, m_InputParam is not assigned here and keeps its default
				// of null.
				m_pBand = (Elnovex.XDL.RS.XDMBand*)native;
				RegisterUnmanedObj();
				constructed = true;
			}
			finally
			{
				if (!constructed)
				{
					base.Dispose(true);
				}
			}
		}

		public bool SetInputParam(ref XBandParamEnhance param)
		{
			return BindInputParam(param, ref m_InputParam);
		}

		/// <summary>
		/// The parameters last given to SetInputParam, null before.
		/// </summary>
		public XBandParamEnhance GetInputParam()
		{
			return m_InputParam;
		}

		[HandleProcessCorruptedStateExceptions]
		protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool A_0)
		{
			if (A_0)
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
	/// <summary>
	/// Settings for an epipolar band: two source bands, each with its own sensor model, a height
	/// range, a resample method and a flag. All values are stored without checks.
	/// </summary>
	public class XBandParamEpipolar : XBandParamBase
	{
		private XDMBand m_SrcBandL;

		private XDMBand m_SrcBandR;

		private XSensorModel m_SMModelL;

		private XSensorModel m_SMModelR;

		private double m_dMinHeight;

		private double m_dMaxHeight;

		private eResampleMethod m_eResampleMethod;

		private bool m_bLeftImgFlag;

		public XDMBand SrcBandL
		{
			get
			{
				return m_SrcBandL;
			}
			set
			{
				m_SrcBandL = value;
			}
		}

		public XDMBand SrcBandR
		{
			get
			{
				return m_SrcBandR;
			}
			set
			{
				m_SrcBandR = value;
			}
		}

		public XSensorModel SensorModelL
		{
			get
			{
				return m_SMModelL;
			}
			set
			{
				m_SMModelL = value;
			}
		}

		public XSensorModel SensorModelR
		{
			get
			{
				return m_SMModelR;
			}
			set
			{
				m_SMModelR = value;
			}
		}

		public double HeightMin
		{
			get
			{
				return m_dMinHeight;
			}
			set
			{
				m_dMinHeight = value;
			}
		}

		public double HeightMax
		{
			get
			{
				return m_dMaxHeight;
			}
			set
			{
				m_dMaxHeight = value;
			}
		}

		public eResampleMethod ResampleMethod
		{
			get
			{
				return m_eResampleMethod;
			}
			set
			{
				m_eResampleMethod = value;
			}
		}

		/// <summary>
		/// Marshalled as a one-byte bool for both get and set.
		/// </summary>
		public bool LeftImageFlag
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return m_bLeftImgFlag;
			}
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				m_bLeftImgFlag = value;
			}
		}

		[HandleProcessCorruptedStateExceptions]
		protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool A_0)
		{
			if (A_0)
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
	/// <summary>
	/// Epipolar band with an 11744-byte native block; besides binding parameters, it exposes two
	/// XRpc objects read from the native band.
	/// </summary>
	public class XDMBandEpipolar : XDMBand
	{
		private XBandParamEpipolar m_InputParam;

		public unsafe XDMBandEpipolar()
		{
			bool constructed = false;
			try
			{
				Elnovex.XDL.RS.XDMBandEpipolar* memory = (Elnovex.XDL.RS.XDMBandEpipolar*)Module1.AllocateMemory(11744ul);
				bool created = false;
				Elnovex.XDL.RS.XDMBandEpipolar* native;
				try
				{
					native = ((memory != null) ? Module1.CloneEpipolar(memory) : null);
					created = true;
				}
				finally
				{
					if (!created)
					{
						Module1.delete(memory, 11744ul);
					}
				}
				m_pBand = (Elnovex.XDL.RS.XDMBand*)native;
				RegisterUnmanedObj();
				constructed = true;
			}
			finally
			{
				if (!constructed)
				{
					base.Dispose(true);
				}
			}
		}

		public bool SetInputParam(ref XBandParamEpipolar param)
		{
			return BindInputParam(param, ref m_InputParam);
		}

		public XBandParamEpipolar GetInputParam()
		{
			return m_InputParam;
		}

		/// <summary>
		/// Casts m_pBand back to the epipolar native type and asks Module1.GetEpipolarSensor for an
		/// XRpc pointer. Returns null when either the band or that pointer is null, otherwise wraps
		/// the pointer in a new XRpc. GC.KeepAlive stops this object from being finalized, and its
		/// band released, before the native call returns.
		/// </summary>
		public unsafe XRpc GetRPCModelA()
		{
			Elnovex.XDL.SM.XRpc* rpc;
			Elnovex.XDL.RS.XDMBand* pBand = m_pBand;
			if (pBand == null)
			{
				return null;
			}
			rpc = Module1.GetEpipolarSensor((Elnovex.XDL.RS.XDMBandEpipolar*)pBand);
			if (rpc == null)
			{
				GC.KeepAlive(this);
				return null;
			}
			IntPtr ptr = new IntPtr(rpc);
			XRpc result = new XRpc(ptr);
			GC.KeepAlive(this);
			return result;
		}

		/// <summary>
		/// Same steps as GetRPCModelA, but the pointer comes from Module1.GetEpipolarRpc.
		/// </summary>
		public unsafe XRpc GetRPCModelB()
		{
			Elnovex.XDL.SM.XRpc* rpc;
			Elnovex.XDL.RS.XDMBand* pBand = m_pBand;
			if (pBand == null)
			{
				return null;
			}
			rpc = Module1.GetEpipolarRpc((Elnovex.XDL.RS.XDMBandEpipolar*)pBand);
			if (rpc == null)
			{
				GC.KeepAlive(this);
				return null;
			}
			IntPtr ptr = new IntPtr(rpc);
			XRpc result = new XRpc(ptr);
			GC.KeepAlive(this);
			return result;
		}

		[HandleProcessCorruptedStateExceptions]
		protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool A_0)
		{
			if (A_0)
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
	/// <summary>
	/// Settings for an epipolar DEM band. Two properties have names that differ from their fields:
	/// BlankValue reads and writes m_dPredefinedHeight, and RadiusP2G reads and writes
	/// m_nReduceDemRadius.
	/// </summary>
	public class XBandParamEpipolarDEM : XBandParamBase
	{
		private XDMBand m_SrcBandL;

		private XDMBand m_SrcBandR;

		private XSensorModel m_SMModelL;

		private XSensorModel m_SMModelR;

		private int m_nKernelW;

		private int m_nKernelH;

		private bool m_bUseCrossHairTool;

		private double m_dCorrThreshold;

		private int m_nMaxParallaxX;

		private int m_nMaxParallaxY;

		private double m_dPredefinedHeight;

		private int m_nReduceDemRadius;

		public XDMBand SrcBandL
		{
			get
			{
				return m_SrcBandL;
			}
			set
			{
				m_SrcBandL = value;
			}
		}

		public XDMBand SrcBandR
		{
			get
			{
				return m_SrcBandR;
			}
			set
			{
				m_SrcBandR = value;
			}
		}

		public XSensorModel SensorModelL
		{
			get
			{
				return m_SMModelL;
			}
			set
			{
				m_SMModelL = value;
			}
		}

		public XSensorModel SensorModelR
		{
			get
			{
				return m_SMModelR;
			}
			set
			{
				m_SMModelR = value;
			}
		}

		public int KernelW
		{
			get
			{
				return m_nKernelW;
			}
			set
			{
				m_nKernelW = value;
			}
		}

		public int KernelH
		{
			get
			{
				return m_nKernelH;
			}
			set
			{
				m_nKernelH = value;
			}
		}

		public bool ApplyCrossHair
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return m_bUseCrossHairTool;
			}
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				m_bUseCrossHairTool = value;
			}
		}

		public double CorrThreshold
		{
			get
			{
				return m_dCorrThreshold;
			}
			set
			{
				m_dCorrThreshold = value;
			}
		}

		public int MaxParallaxX
		{
			get
			{
				return m_nMaxParallaxX;
			}
			set
			{
				m_nMaxParallaxX = value;
			}
		}

		public int MaxParallaxY
		{
			get
			{
				return m_nMaxParallaxY;
			}
			set
			{
				m_nMaxParallaxY = value;
			}
		}

		public double BlankValue
		{
			get
			{
				return m_dPredefinedHeight;
			}
			set
			{
				m_dPredefinedHeight = value;
			}
		}

		public int RadiusP2G
		{
			get
			{
				return m_nReduceDemRadius;
			}
			set
			{
				m_nReduceDemRadius = value;
			}
		}

		[HandleProcessCorruptedStateExceptions]
		protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool A_0)
		{
			if (A_0)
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
	/// <summary>
	/// Epipolar DEM band with a 12064-byte native block created through CloneEpipolarDem; Generate
	/// is its only native operation.
	/// </summary>
	public class XDMBandEpipolarDEM : XDMBand
	{
		private XBandParamEpipolarDEM m_InputParam;

		public unsafe XDMBandEpipolarDEM()
		{
			bool constructed = false;
			try
			{
				Elnovex.XDL.RS.XDMBandEpipolarDEM* memory = (Elnovex.XDL.RS.XDMBandEpipolarDEM*)Module1.AllocateMemory(12064ul);
				bool created = false;
				Elnovex.XDL.RS.XDMBandEpipolarDEM* native;
				try
				{
					native = ((memory != null) ? Module1.CloneEpipolarDem(memory) : null);
					created = true;
				}
				finally
				{
					if (!created)
					{
						Module1.delete(memory, 12064ul);
					}
				}
				m_pBand = (Elnovex.XDL.RS.XDMBand*)native;
				RegisterUnmanedObj();
				constructed = true;
			}
			finally
			{
				if (!constructed)
				{
					base.Dispose(true);
				}
			}
		}

		public bool SetInputParam(ref XBandParamEpipolarDEM param)
		{
			return BindInputParam(param, ref m_InputParam);
		}

		public XBandParamEpipolarDEM GetInputParam()
		{
			return m_InputParam;
		}

		/// <summary>
		/// Passes all eight arguments unchanged to Module1.ComputeEpipolarDem and returns its
		/// result; no ranges or pixel sizes are checked here. Returns false without any native call
		/// when m_pBand is null.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool Generate(int nSkipLevel, int X1LZ, int X2LZ, int Y1LZ, int Y2LZ, double psx, double psy, XThread thd)
		{
			Elnovex.XDL.RS.XDMBand* pBand = m_pBand;
			if (pBand == null)
			{
				return false;
			}
			// A null thd sends a null thread pointer, otherwise the pointer from
			// thd.GetPercentThread() is passed.
			if (thd != null)
			{
				bool generated = Module1.ComputeEpipolarDem((Elnovex.XDL.RS.XDMBandEpipolarDEM*)m_pBand, nSkipLevel, X1LZ, X2LZ, Y1LZ, Y2LZ, psx, psy, (Elnovex.XDL.XThread*)thd.GetPercentThread().ToPointer());
				// Keeps this object reachable until the native call has returned, so the finalizer
				// cannot release the band during it.
				GC.KeepAlive(this);
				return generated;
			}
			bool result = Module1.ComputeEpipolarDem((Elnovex.XDL.RS.XDMBandEpipolarDEM*)pBand, nSkipLevel, X1LZ, X2LZ, Y1LZ, Y2LZ, psx, psy, (Elnovex.XDL.XThread*)null);
			GC.KeepAlive(this);
			return result;
		}

		[HandleProcessCorruptedStateExceptions]
		protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool A_0)
		{
			if (A_0)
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
	/// <summary>
	/// Settings for an HDRC band. XDMBandHDRC.PreProcessPlateaueq reads DrcPeConstrast from it.
	/// </summary>
	public class XBandParamHDRC : XBandParamBase
	{
		private XDMBand m_SrcBand;

		private eHDRCType m_eHDRCType;

		private float m_fDrcPeConstrast;

		private float m_fDrcMtConstrast;

		private float m_fDrcMtDetail;

		private int m_nProcessBlockSize;

		public XDMBand SrcBand
		{
			get
			{
				return m_SrcBand;
			}
			set
			{
				m_SrcBand = value;
			}
		}

		public eHDRCType HdrcType
		{
			get
			{
				return m_eHDRCType;
			}
			set
			{
				m_eHDRCType = value;
			}
		}

		public float DrcPeConstrast
		{
			get
			{
				return m_fDrcPeConstrast;
			}
			set
			{
				m_fDrcPeConstrast = value;
			}
		}

		public float DrcMtConstrast
		{
			get
			{
				return m_fDrcMtConstrast;
			}
			set
			{
				m_fDrcMtConstrast = value;
			}
		}

		public float DrcMtDetail
		{
			get
			{
				return m_fDrcMtDetail;
			}
			set
			{
				m_fDrcMtDetail = value;
			}
		}

		public int ProcessBlockSize
		{
			get
			{
				return m_nProcessBlockSize;
			}
			set
			{
				m_nProcessBlockSize = value;
			}
		}

		[HandleProcessCorruptedStateExceptions]
		protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool A_0)
		{
			if (A_0)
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
	/// <summary>
	/// HDRC band with a 9744-byte block created through CloneHdr; m_InputParam is set to null
	/// explicitly, as in XDMBandData2GIS.
	/// </summary>
	public class XDMBandHDRC : XDMBand
	{
		private XBandParamHDRC m_InputParam;

		public unsafe XDMBandHDRC()
		{
			bool constructed = false;
			try
			{
				Elnovex.XDL.RS.XDMBandHDRC* memory = (Elnovex.XDL.RS.XDMBandHDRC*)Module1.AllocateMemory(9744ul);
				bool created = false;
				Elnovex.XDL.RS.XDMBandHDRC* native;
				try
				{
					native = ((memory != null) ? Module1.CloneHdr(memory) : null);
					created = true;
				}
				finally
				{
					if (!created)
					{
						Module1.delete(memory, 9744ul);
					}
				}
				m_pBand = (Elnovex.XDL.RS.XDMBand*)native;
				RegisterUnmanedObj();
				m_InputParam = null;
				constructed = true;
			}
			finally
			{
				if (!constructed)
				{
					base.Dispose(true);
				}
			}
		}

		public bool SetInputParam(ref XBandParamHDRC param)
		{
			return BindInputParam(param, ref m_InputParam);
		}

		public XBandParamHDRC GetInputParam()
		{
			return m_InputParam;
		}

		/// <summary>
		/// Returns true only when Module1.IsHdrReady returns true for this band, and false when
		/// m_pBand is null. It reads no input parameters, so it does not depend on SetInputParam.
		/// thd is passed as its GetPercentThread pointer, or as null.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool DoHDRC(XThread thd)
		{
			bool expected = true;
			Elnovex.XDL.RS.XDMBand* pBand = m_pBand;
			if (pBand == null)
			{
				return false;
			}
			if (thd != null)
			{
				bool ready = Module1.IsHdrReady((Elnovex.XDL.RS.XDMBandHDRC*)m_pBand, (Elnovex.XDL.XThread*)thd.GetPercentThread().ToPointer()) == expected;
				GC.KeepAlive(this);
				return ready;
			}
			bool result = Module1.IsHdrReady((Elnovex.XDL.RS.XDMBandHDRC*)pBand, (Elnovex.XDL.XThread*)null) == expected;
			GC.KeepAlive(this);
			return result;
		}

		/// <summary>
		/// Needs both the native band and the input parameters. If either is missing it returns
		/// false, so SetInputParam must come first.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool PreProcessPlateaueq(XThread thd)
		{
			bool expected = true;
			if (m_pBand != null)
			{
				XBandParamHDRC inputParam = m_InputParam;
				if (inputParam != null)
				{
					if (thd != null)
					{
						// Only DrcPeConstrast is passed on from the parameters; as in DoHDRC, the
						// native result is compared with true.
						bool processed = Module1.RunHdrCompression((Elnovex.XDL.RS.XDMBandHDRC*)m_pBand, m_InputParam.DrcPeConstrast, (Elnovex.XDL.XThread*)thd.GetPercentThread().ToPointer()) == expected;
						GC.KeepAlive(this);
						return processed;
					}
					bool result = Module1.RunHdrCompression((Elnovex.XDL.RS.XDMBandHDRC*)m_pBand, inputParam.DrcPeConstrast, (Elnovex.XDL.XThread*)null) == expected;
					GC.KeepAlive(this);
					return result;
				}
			}
			return false;
		}

		[HandleProcessCorruptedStateExceptions]
		protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool A_0)
		{
			if (A_0)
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
	/// <summary>
	/// Settings for histogram matching: a source band, a reference band and an output range from
	/// MinOut to MaxOut, all stored as given.
	/// </summary>
	public class XBandParamHM : XBandParamBase
	{
		private XDMBand m_SrcBand;

		private XDMBand m_RefBand;

		private double m_fMinOut;

		private double m_fMaxOut;

		public XDMBand SrcBand
		{
			get
			{
				return m_SrcBand;
			}
			set
			{
				m_SrcBand = value;
			}
		}

		public XDMBand RefBand
		{
			get
			{
				return m_RefBand;
			}
			set
			{
				m_RefBand = value;
			}
		}

		public double MinOut
		{
			get
			{
				return m_fMinOut;
			}
			set
			{
				m_fMinOut = value;
			}
		}

		public double MaxOut
		{
			get
			{
				return m_fMaxOut;
			}
			set
			{
				m_fMaxOut = value;
			}
		}

		[HandleProcessCorruptedStateExceptions]
		protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool A_0)
		{
			if (A_0)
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
	/// <summary>
	/// Histogram-matching band with an 11096-byte block created through CloneHistogramMatching;
	/// here it only binds and returns its parameters.
	/// </summary>
	public class XDMBandHistogramMatching : XDMBand
	{
		private XBandParamHM m_InputParam;

		public unsafe XDMBandHistogramMatching()
		{
			bool constructed = false;
			try
			{
				Elnovex.XDL.RS.XDMBandHistogramMatching* memory = (Elnovex.XDL.RS.XDMBandHistogramMatching*)Module1.AllocateMemory(11096ul);
				bool created = false;
				Elnovex.XDL.RS.XDMBandHistogramMatching* native;
				try
				{
					native = ((memory != null) ? Module1.CloneHistogramMatching(memory) : null);
					created = true;
				}
				finally
				{
					if (!created)
					{
						Module1.delete(memory, 11096ul);
					}
				}
				m_pBand = (Elnovex.XDL.RS.XDMBand*)native;
				RegisterUnmanedObj();
				constructed = true;
			}
			finally
			{
				if (!constructed)
				{
					base.Dispose(true);
				}
			}
		}

		public bool SetInputParam(ref XBandParamHM param)
		{
			return BindInputParam(param, ref m_InputParam);
		}

		public XBandParamHM GetInputParam()
		{
			return m_InputParam;
		}

		[HandleProcessCorruptedStateExceptions]
		protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool A_0)
		{
			if (A_0)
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
