using System;

namespace Elnovex.NXDL.NSM
{
	/// <summary>
	/// A sensor model handed out by the engine (a SAR sensor, a video frame's sensor, an RPC).
	/// The wrapper only refers to the native model, which stays with its owner.
	/// </summary>
	public abstract class XSensorModel
	{
		internal unsafe void* m_pSensorModel;

		protected unsafe XSensorModel(IntPtr pSensorModel)
		{
			this.m_pSensorModel = pSensorModel.ToPointer();
		}

		public unsafe IntPtr GetNativePtr()
		{
			IntPtr p = new IntPtr(this.m_pSensorModel);
			GC.KeepAlive(this);
			return p;
		}
	}

	/// <summary>
	/// A SAR sensor (native Elnovex.XDL.SM.XSarSensor).
	/// </summary>
	public class XSarSensor : XSensorModel
	{
		public XSarSensor(IntPtr pSensor) : base(pSensor)
		{
		}
	}

	/// <summary>
	/// The sensor of one video frame (native Elnovex.XDL.SM.XFrameSensor).
	/// </summary>
	public class XFrameSensor : XSensorModel
	{
		public XFrameSensor(IntPtr pSensor) : base(pSensor)
		{
		}
	}

	/// <summary>
	/// A rational polynomial camera model (native Elnovex.XDL.SM.XRpc).
	/// </summary>
	public class XRpc : XSensorModel
	{
		public XRpc(IntPtr pRpc) : base(pRpc)
		{
		}
	}
}
