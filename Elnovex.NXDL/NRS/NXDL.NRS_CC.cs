/*
 * Wraps native raster band objects and a native XRas2Vec object behind managed classes, along with
 * the parameter objects they take. Each wrapper constructor allocates a fixed-size native block
 * and passes it to a Module1 routine. It keeps the pointer that routine returns, and band wrappers
 * then call RegisterUnmanedObj. Callers build a parameter object, attach it through SetInputParam,
 * and then run the operation: AddBand for tile merging, Clustering for the unsupervised
 * classifier. Results are read through getters that forward to native code. A null native pointer
 * makes these operations return false or zero instead of calling native code.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Security;
using System.Security.Permissions;
using System.Xml.Serialization;
using Elnovex.XDL;
using Elnovex.XDL.RS;

namespace Elnovex.NXDL.NRS
{
	/// <summary>
	/// Wraps the native tile-merge band. Each band passed to AddBand goes to the native object and
	/// is also recorded in the bound parameter's band list.
	/// </summary>
	public class XDMBandTileMerge : XDMBand
	{
		public unsafe XDMBandTileMerge()
		{
			// The 9184-byte size must match the size passed to delete in the finally block, so
			// change both together.
			Elnovex.XDL.RS.XDMBandTileMerge* ptr = (Elnovex.XDL.RS.XDMBandTileMerge*)Module1.AllocateMemory(9184UL);
			bool flag = false;
			Elnovex.XDL.RS.XDMBandTileMerge* m_pBand;
			try
			{
				// A failed allocation is not an error. The wrapper is built with a null native
				// pointer, and AddBand then does nothing.
				if (ptr != null)
				{
					m_pBand = Module1.CloneTileMerge(ptr);
					flag = true;
				}
				else
				{
					m_pBand = null;
					flag = true;
				}
			}
			finally
			{
				// flag is still false only if CloneTileMerge threw. In that case the raw block is
				// freed and the exception keeps propagating; on success the block is not freed
				// here.
				if (!flag)
				{
					Module1.delete((void*)ptr, 9184UL);
				}
			}
			this.m_pBand = (Elnovex.XDL.RS.XDMBand*)m_pBand;
			// Called only after m_pBand has been assigned its final value.
			base.RegisterUnmanedObj();
		}

		/// <summary>
		/// Returns whatever BindInputParam reports. param is passed on by value, so the caller's
		/// variable is never reassigned even though it is a ref parameter.
		/// </summary>
		public bool SetInputParam(ref XBandParamTileMerge param)
		{
			return BindInputParam(param, ref m_InputParam);
		}

		public XBandParamTileMerge GetInputParam()
		{
			return this.m_InputParam;
		}

		/// <summary>
		/// Ignores a null band, and ignores any band when the native object is missing. Otherwise
		/// the band's native pointer goes to RunTileMerge first, and only then is the managed band
		/// appended to the bound parameter's ArrBandList.
		/// </summary>
		public unsafe void AddBand(ref XDMBand band)
		{
			if (band != null)
			{
				if (this.m_pBand != null)
				{
					IntPtr nativePtr = band.GetNativePtr();
					Module1.RunTileMerge((Elnovex.XDL.RS.XDMBandTileMerge*)this.m_pBand, (Elnovex.XDL.RS.XDMBand*)nativePtr.ToPointer());
					this.m_InputParam.ArrBandList.Add(band);
					// Keeps this wrapper reachable until the native call has returned, so the
					// collector cannot treat it as dead while m_pBand is still in use.
					GC.KeepAlive(this);
				}
			}
		}

		/// <summary>
		/// Both branches pass the same flag to the base class, with the call placed in a finally
		/// block after an empty try. The other Dispose overrides in this file repeat this shape and
		/// hold nothing of their own to release.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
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

		private XBandParamTileMerge m_InputParam;
	}

	/// <summary>
	/// Property bag for the topo-model band: source band, model type, sun azimuth and elevation
	/// angles, and bMixOrg. No setter validates its value.
	/// </summary>
	public class XBandParamTopoModel : XBandParamBase
	{
		public XDMBand SrcBand
		{
			get
			{
				return this.m_SrcBand;
			}
			set
			{
				this.m_SrcBand = value;
			}
		}

		public eTopoModelType TopoModelType
		{
			get
			{
				return this.m_TopoModelType;
			}
			set
			{
				this.m_TopoModelType = value;
			}
		}

		public XAngle SunAzimuth
		{
			get
			{
				return this.m_SunAzimuth;
			}
			set
			{
				this.m_SunAzimuth = value;
			}
		}

		public XAngle SunElevation
		{
			get
			{
				return this.m_SunElevation;
			}
			set
			{
				this.m_SunElevation = value;
			}
		}

		/// <summary>
		/// MarshalAs U1 makes this bool cross to native code as a single byte rather than four.
		/// </summary>
		public bool bMixOrg
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return this.m_bMixOrg;
			}
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				this.m_bMixOrg = value;
			}
		}

		[HandleProcessCorruptedStateExceptions]
		protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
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

		private XDMBand m_SrcBand;

		private eTopoModelType m_TopoModelType;

		private XAngle m_SunAzimuth;

		private XAngle m_SunElevation;

		private bool m_bMixOrg;
	}

	/// <summary>
	/// Follows the tile-merge constructor pattern with a 9016-byte block. It exposes parameter
	/// binding but no run method.
	/// </summary>
	public class XDMBandTopoModel : XDMBand
	{
		public unsafe XDMBandTopoModel()
		{
			// 9016 must match the size passed to delete in the finally block.
			Elnovex.XDL.RS.XDMBandTopoModel* ptr = (Elnovex.XDL.RS.XDMBandTopoModel*)Module1.AllocateMemory(9016UL);
			bool flag = false;
			Elnovex.XDL.RS.XDMBandTopoModel* m_pBand;
			try
			{
				if (ptr != null)
				{
					m_pBand = Module1.CloneTopoModel(ptr);
					flag = true;
				}
				else
				{
					m_pBand = null;
					flag = true;
				}
			}
			finally
			{
				if (!flag)
				{
					Module1.delete((void*)ptr, 9016UL);
				}
			}
			this.m_pBand = (Elnovex.XDL.RS.XDMBand*)m_pBand;
			base.RegisterUnmanedObj();
			// Stays null until SetInputParam binds a parameter object, so GetInputParam can return
			// null.
			this.m_InputParam = null;
		}

		public bool SetInputParam(ref XBandParamTopoModel param)
		{
			return BindInputParam(param, ref m_InputParam);
		}

		public XBandParamTopoModel GetInputParam()
		{
			return this.m_InputParam;
		}

		[HandleProcessCorruptedStateExceptions]
		protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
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

		private XBandParamTopoModel m_InputParam;
	}

	/// <summary>
	/// Settings shared by all unsupervised classification methods. The Sequential, KMeans, Isodata
	/// and Fuzzy subclasses each set Method in their constructors and add their own defaults.
	/// </summary>
	public class XBandParamUnSuperClass : XBandParamBase
	{
		public eUnSuperClassMethod Method
		{
			get
			{
				return this.m_Method;
			}
			set
			{
				this.m_Method = value;
			}
		}

		public int MaxNumberCluster
		{
			get
			{
				return this.m_MaxNumberCluster;
			}
			set
			{
				this.m_MaxNumberCluster = value;
			}
		}

		public double MaxRadiusCluster
		{
			get
			{
				return this.m_MaxRadiusCluster;
			}
			set
			{
				this.m_MaxRadiusCluster = value;
			}
		}

		public double MinDistanceCluster
		{
			get
			{
				return this.m_MinDistanceCluster;
			}
			set
			{
				this.m_MinDistanceCluster = value;
			}
		}

		public int MinNumPixelsInCluster
		{
			get
			{
				return this.m_MinNumPixelsInCluster;
			}
			set
			{
				this.m_MinNumPixelsInCluster = value;
			}
		}

		public double NullValue
		{
			get
			{
				return this.m_NullValue;
			}
			set
			{
				this.m_NullValue = value;
			}
		}

		public int LevelC
		{
			get
			{
				return this.m_LevelC;
			}
			set
			{
				this.m_LevelC = value;
			}
		}

		public int X1C
		{
			get
			{
				return this.m_X1C;
			}
			set
			{
				this.m_X1C = value;
			}
		}

		public int Y1C
		{
			get
			{
				return this.m_Y1C;
			}
			set
			{
				this.m_Y1C = value;
			}
		}

		public int X2C
		{
			get
			{
				return this.m_X2C;
			}
			set
			{
				this.m_X2C = value;
			}
		}

		public int Y2C
		{
			get
			{
				return this.m_Y2C;
			}
			set
			{
				this.m_Y2C = value;
			}
		}

		/// <summary>
		/// Read-only reference, so callers add bands to this same list instance rather than
		/// replacing it.
		/// </summary>
		public ArrayList ArrBandList
		{
			get
			{
				return this.m_BandList;
			}
		}

		[HandleProcessCorruptedStateExceptions]
		protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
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

		/// <summary>
		/// Created during construction, so ArrBandList is never null.
		/// </summary>
		private ArrayList m_BandList = new ArrayList();

		private eUnSuperClassMethod m_Method;

		private int m_MaxNumberCluster;

		private double m_MaxRadiusCluster;

		private double m_MinDistanceCluster;

		private int m_MinNumPixelsInCluster;

		private double m_NullValue;

		private int m_LevelC;

		private int m_X1C;

		private int m_Y1C;

		private int m_X2C;

		private int m_Y2C;
	}

	public class XBandParamUnSuperClassSequential : XBandParamUnSuperClass
	{
		/// <summary>
		/// Sets Method to Sequential with a merge percent of 20. If either assignment throws, flag
		/// stays false and base.Dispose(true) runs before the exception leaves the constructor.
		/// </summary>
		public XBandParamUnSuperClassSequential()
		{
			bool flag = false;
			try
			{
				this.Method = eUnSuperClassMethod.Sequential;
				this.m_PercentForMerge = 20;
				flag = true;
			}
			finally
			{
				if (!flag)
				{
					base.Dispose(true);
				}
			}
		}

		public int PercentForMerge
		{
			get
			{
				return this.m_PercentForMerge;
			}
			set
			{
				this.m_PercentForMerge = value;
			}
		}

		[HandleProcessCorruptedStateExceptions]
		protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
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

		private int m_PercentForMerge;
	}

	public class XBandParamUnSuperClassKMeans : XBandParamUnSuperClass
	{
		/// <summary>
		/// Defaults to 10 iterations and an exit change percent of 0. It uses the same
		/// dispose-on-failure guard as the sequential constructor.
		/// </summary>
		public XBandParamUnSuperClassKMeans()
		{
			bool flag = false;
			try
			{
				this.Method = eUnSuperClassMethod.KMeans;
				this.m_MaxIteration = 10;
				this.m_ExitPercentOfChange = 0;
				flag = true;
			}
			finally
			{
				if (!flag)
				{
					base.Dispose(true);
				}
			}
		}

		public int MaxIteration
		{
			get
			{
				return this.m_MaxIteration;
			}
			set
			{
				this.m_MaxIteration = value;
			}
		}

		public int ExitPercentOfChange
		{
			get
			{
				return this.m_ExitPercentOfChange;
			}
			set
			{
				this.m_ExitPercentOfChange = value;
			}
		}

		[HandleProcessCorruptedStateExceptions]
		protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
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

		private int m_MaxIteration;

		private int m_ExitPercentOfChange;
	}

	public class XBandParamUnSuperClassIsodata : XBandParamUnSuperClass
	{
		/// <summary>
		/// Adds MaxStdDevCluster, default 10.0, to KMeans-like defaults. MaxIteration and
		/// ExitPercentOfChange are separate fields here rather than shared with the KMeans class,
		/// so code handling both types must read each one's own property.
		/// </summary>
		public XBandParamUnSuperClassIsodata()
		{
			bool flag = false;
			try
			{
				this.Method = eUnSuperClassMethod.Isodata;
				this.m_MaxIteration = 10;
				this.m_ExitPercentOfChange = 0;
				this.m_MaxStdDevCluster = 10.0;
				flag = true;
			}
			finally
			{
				if (!flag)
				{
					base.Dispose(true);
				}
			}
		}

		public int MaxIteration
		{
			get
			{
				return this.m_MaxIteration;
			}
			set
			{
				this.m_MaxIteration = value;
			}
		}

		public int ExitPercentOfChange
		{
			get
			{
				return this.m_ExitPercentOfChange;
			}
			set
			{
				this.m_ExitPercentOfChange = value;
			}
		}

		public double MaxStdDevCluster
		{
			get
			{
				return this.m_MaxStdDevCluster;
			}
			set
			{
				this.m_MaxStdDevCluster = value;
			}
		}

		[HandleProcessCorruptedStateExceptions]
		protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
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

		private int m_MaxIteration;

		private int m_ExitPercentOfChange;

		private double m_MaxStdDevCluster;
	}

	public class XBandParamUnSuperClassFuzzy : XBandParamUnSuperClass
	{
		public XBandParamUnSuperClassFuzzy()
		{
			bool flag = false;
			try
			{
				this.Method = eUnSuperClassMethod.Fuzzy;
				// Default stopping precision is 0.001.
				this.m_FuzzyPrecision = 0.001;
				flag = true;
			}
			finally
			{
				if (!flag)
				{
					base.Dispose(true);
				}
			}
		}

		public double FuzzyPrecision
		{
			get
			{
				return this.m_FuzzyPrecision;
			}
			set
			{
				this.m_FuzzyPrecision = value;
			}
		}

		[HandleProcessCorruptedStateExceptions]
		protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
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

		private double m_FuzzyPrecision;
	}

	/// <summary>
	/// Wraps the native unsupervised classification band. The order of use is: bind parameters,
	/// call Clustering, then query per-cluster results by index.
	/// </summary>
	public class XDMBandUnSuperClass : XDMBand
	{
		public unsafe XDMBandUnSuperClass()
		{
			// 50328 bytes, and the same number is passed to delete below.
			Elnovex.XDL.RS.XDMBandUnSuperClass* ptr = (Elnovex.XDL.RS.XDMBandUnSuperClass*)Module1.AllocateMemory(50328UL);
			bool flag = false;
			Elnovex.XDL.RS.XDMBandUnSuperClass* m_pBand;
			try
			{
				if (ptr != null)
				{
					m_pBand = Module1.CloneUnSuperClass(ptr);
					flag = true;
				}
				else
				{
					m_pBand = null;
					flag = true;
				}
			}
			finally
			{
				if (!flag)
				{
					Module1.delete((void*)ptr, 50328UL);
				}
			}
			this.m_pBand = (Elnovex.XDL.RS.XDMBand*)m_pBand;
			base.RegisterUnmanedObj();
		}

		public bool SetInputParam(ref XBandParamUnSuperClass param)
		{
			return BindInputParam(param, ref m_InputParam);
		}

		public XBandParamUnSuperClass GetInputParam()
		{
			return this.m_InputParam;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool Clustering(XThread thd)
		{
			// Returns false without touching native code if no parameter object is bound or the
			// native object is missing.
			if (this.m_InputParam == null)
			{
				return false;
			}
			if (this.m_pBand == null)
			{
				return false;
			}
			Elnovex.XDL.XThread* ptr = null;
			// A null thd passes a null progress pointer, so the native run goes ahead without one.
			// Otherwise the thread's percent-thread handle becomes a raw pointer.
			if (thd != null)
			{
				IntPtr percentThread = thd.GetPercentThread();
				ptr = (Elnovex.XDL.XThread*)percentThread.ToPointer();
			}
			bool result = Module1.RunUnSuperClass((Elnovex.XDL.RS.XDMBandUnSuperClass*)this.m_pBand, ptr);
			GC.KeepAlive(this);
			return result;
		}

		/// <summary>
		/// Returns 0 when the native object is missing, the same value as an empty cluster.
		/// nClusterIndex is passed to native code without any range check here.
		/// </summary>
		public unsafe int GetClusterPopulation(int nClusterIndex)
		{
			Elnovex.XDL.RS.XDMBand* ptr = this.m_pBand;
			if (ptr == null)
			{
				return 0;
			}
			int result = Module1.GetUnSuperClassCount((Elnovex.XDL.RS.XDMBandUnSuperClass*)ptr, nClusterIndex);
			GC.KeepAlive(this);
			return result;
		}

		/// <summary>
		/// Forwards to the native GetUnSuperClassDeviation for the given cluster and band, and
		/// returns 0.0 when the native object is missing.
		/// </summary>
		public unsafe double GetClusterSum(int nClusterIndex, int nBandIndex)
		{
			Elnovex.XDL.RS.XDMBand* ptr = this.m_pBand;
			if (ptr == null)
			{
				return 0.0;
			}
			double result = Module1.GetUnSuperClassDeviation((Elnovex.XDL.RS.XDMBandUnSuperClass*)ptr, nClusterIndex, nBandIndex);
			GC.KeepAlive(this);
			return result;
		}

		/// <summary>
		/// Forwards to the native GetUnSuperClassMean for the given cluster and band, and returns
		/// 0.0 when the native object is missing.
		/// </summary>
		public unsafe double GetClusterSum2(int nClusterIndex, int nBandIndex)
		{
			Elnovex.XDL.RS.XDMBand* ptr = this.m_pBand;
			if (ptr == null)
			{
				return 0.0;
			}
			double result = Module1.GetUnSuperClassMean((Elnovex.XDL.RS.XDMBandUnSuperClass*)ptr, nClusterIndex, nBandIndex);
			GC.KeepAlive(this);
			return result;
		}

		/// <summary>
		/// Forwards to the native GetUnSuperClassMax for the given cluster and band, and returns
		/// 0.0 when the native object is missing.
		/// </summary>
		public unsafe double GetClusterMean(int nClusterIndex, int nBandIndex)
		{
			Elnovex.XDL.RS.XDMBand* ptr = this.m_pBand;
			if (ptr == null)
			{
				return 0.0;
			}
			double result = Module1.GetUnSuperClassMax((Elnovex.XDL.RS.XDMBandUnSuperClass*)ptr, nClusterIndex, nBandIndex);
			GC.KeepAlive(this);
			return result;
		}

		/// <summary>
		/// Forwards to the native GetUnSuperClassMin for the given cluster and band, and returns
		/// 0.0 when the native object is missing.
		/// </summary>
		public unsafe double GetClusterVariance(int nClusterIndex, int nBandIndex)
		{
			Elnovex.XDL.RS.XDMBand* ptr = this.m_pBand;
			if (ptr == null)
			{
				return 0.0;
			}
			double result = Module1.GetUnSuperClassMin((Elnovex.XDL.RS.XDMBandUnSuperClass*)ptr, nClusterIndex, nBandIndex);
			GC.KeepAlive(this);
			return result;
		}

		/// <summary>
		/// Takes two cluster indexes and forwards them to the native GetUnSuperClassValue. With no
		/// native object it returns 0.0, the same value as two identical clusters might give.
		/// </summary>
		public unsafe double GetClusterDistance(int nClusterIndexA, int nClusterIndexB)
		{
			Elnovex.XDL.RS.XDMBand* ptr = this.m_pBand;
			if (ptr == null)
			{
				return 0.0;
			}
			double result = Module1.GetUnSuperClassValue((Elnovex.XDL.RS.XDMBandUnSuperClass*)ptr, nClusterIndexA, nClusterIndexB);
			GC.KeepAlive(this);
			return result;
		}

		[HandleProcessCorruptedStateExceptions]
		protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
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

		private XBandParamUnSuperClass m_InputParam;
	}

	/// <summary>
	/// Settings for raster-to-vector conversion: a level list, source rectangle bounds, image level
	/// and source band. Unlike the band parameter classes, it implements IDisposable directly.
	/// </summary>
	public class XParamRas2Vec : IDisposable
	{
		public XParamRas2Vec()
		{
			// ArrLevel starts as an empty list, but its setter accepts any list, including null.
			this.m_ArrLevel = new ArrayList();
			this.m_SrcBand = null;
		}

		public ArrayList ArrLevel
		{
			get
			{
				return this.m_ArrLevel;
			}
			set
			{
				this.m_ArrLevel = value;
			}
		}

		public int X1Src
		{
			get
			{
				return this.m_X1Src;
			}
			set
			{
				this.m_X1Src = value;
			}
		}

		public int X2Src
		{
			get
			{
				return this.m_X2Src;
			}
			set
			{
				this.m_X2Src = value;
			}
		}

		public int Y1Src
		{
			get
			{
				return this.m_Y1Src;
			}
			set
			{
				this.m_Y1Src = value;
			}
		}

		public int Y2Src
		{
			get
			{
				return this.m_Y2Src;
			}
			set
			{
				this.m_Y2Src = value;
			}
		}

		public int ImageLevel
		{
			get
			{
				return this.m_ImageLevel;
			}
			set
			{
				this.m_ImageLevel = value;
			}
		}

		public XDMBand SrcBand
		{
			get
			{
				return this.m_SrcBand;
			}
			set
			{
				this.m_SrcBand = value;
			}
		}

		/// <summary>
		/// Has nothing to release here; a subclass can override it to free its own resources.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
		}

		/// <summary>
		/// Calls Dispose(true) and then SuppressFinalize, so a finalizer declared by a subclass
		/// will not run afterwards.
		/// </summary>
		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
			GC.KeepAlive(this);
		}

		private ArrayList m_ArrLevel;

		private int m_X1Src;

		private int m_X2Src;

		private int m_Y1Src;

		private int m_Y2Src;

		private int m_ImageLevel;

		private XDMBand m_SrcBand;
	}

	public partial class XRas2Vec : IDisposable
	{
		/// <summary>
		/// Uses the same allocate-then-construct pattern with a 144-byte block. XRas2Vec is not an
		/// XDMBand, so it never calls RegisterUnmanedObj.
		/// </summary>
		public unsafe XRas2Vec()
		{
			Elnovex.XDL.RS.XRas2Vec* ptr = (Elnovex.XDL.RS.XRas2Vec*)Module1.AllocateMemory(144UL);
			bool flag = false;
			Elnovex.XDL.RS.XRas2Vec* m_pRas2Vec;
			try
			{
				if (ptr != null)
				{
					m_pRas2Vec = Module1.CloneRas2Vec(ptr);
					flag = true;
				}
				else
				{
					m_pRas2Vec = null;
					flag = true;
				}
			}
			finally
			{
				if (!flag)
				{
					Module1.delete((void*)ptr, 144UL);
				}
			}
			this.m_pRas2Vec = m_pRas2Vec;
			// GetInputParam returns null until m_InputParam is assigned.
			this.m_InputParam = null;
		}

		public XParamRas2Vec GetInputParam()
		{
			return this.m_InputParam;
		}

		/// <summary>
		/// Calls ReleaseNative whether disposing is true or false.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			this.ReleaseNative();
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
			GC.KeepAlive(this);
		}

		/// <summary>
		/// Null if the 144-byte allocation failed.
		/// </summary>
		private unsafe Elnovex.XDL.RS.XRas2Vec* m_pRas2Vec;

		private XParamRas2Vec m_InputParam;
	}
}
