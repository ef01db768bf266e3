using System;
using System.Collections;
using XGCP = Elnovex.NXDL.GroundControlPoint;

namespace Elnovex.NXDL.NRS
{
	/// <summary>
	/// Polynomial warps of the first, second and third order.
	/// </summary>
	public enum eWarpMethod
	{
		Polynomial1 = 1,
		Polynomial2 = 2,
		Polynomial3 = 3
	}

	public enum eGCPSetType
	{
	}

	public enum eGCPSetRefType
	{
	}

	public partial class XGCPSets
	{
		/// <summary>
		/// Least-squares warp from image to reference coordinates over the used points, or null
		/// when they are too few for the method. errX and errY give each used point's residual,
		/// rmsX, rmsY and rms their root mean squares.
		/// </summary>
		public XWarpCoeff GetWarpCoeffImg2Map(eWarpMethod method, out double[] errX, out double[] errY, ref double rmsX, ref double rmsY, ref double rms)
		{
			return this.GetWarpCoeff(method, true, out errX, out errY, ref rmsX, ref rmsY, ref rms);
		}

		/// <summary>
		/// The same from reference to image coordinates.
		/// </summary>
		public XWarpCoeff GetWarpCoeffMap2Img(eWarpMethod method, out double[] errX, out double[] errY, ref double rmsX, ref double rmsY, ref double rms)
		{
			return this.GetWarpCoeff(method, false, out errX, out errY, ref rmsX, ref rmsY, ref rms);
		}

		private unsafe XWarpCoeff GetWarpCoeff(eWarpMethod method, bool bImg2Map, out double[] errX, out double[] errY, ref double rmsX, ref double rmsY, ref double rms)
		{
			errX = new double[0];
			errY = new double[0];
			if (m_arrGCP == null)
			{
				return null;
			}
			ArrayList used = new ArrayList();
			foreach (XGCP gcp in m_arrGCP)
			{
				if (gcp.Used)
				{
					used.Add(gcp);
				}
			}
			int n = used.Count;
			double[] sx = new double[n], sy = new double[n], tx = new double[n], ty = new double[n];
			for (int i = 0; i < n; i++)
			{
				XGCP gcp = (XGCP)used[i];
				sx[i] = bImg2Map ? gcp.imgCoord.x : gcp.refCoord.x;
				sy[i] = bImg2Map ? gcp.imgCoord.y : gcp.refCoord.y;
				tx[i] = bImg2Map ? gcp.refCoord.x : gcp.imgCoord.x;
				ty[i] = bImg2Map ? gcp.refCoord.y : gcp.imgCoord.y;
			}
			XWarpCoeff coeff = new XWarpCoeff();
			Elnovex.XDL.XWarpCoeff* pWC = (Elnovex.XDL.XWarpCoeff*)coeff.NativePtr.ToPointer();
			fixed (double* psx = sx, psy = sy, ptx = tx, pty = ty)
			{
				if (!global::Module1.FitWarpCoeff(pWC, (int)method, psx, psy, ptx, pty, n))
				{
					coeff.Dispose();
					return null;
				}
			}
			errX = new double[n];
			errY = new double[n];
			double sumX = 0.0, sumY = 0.0;
			for (int i = 0; i < n; i++)
			{
				double x, y;
				global::Module1.ApplyWarpCoeff(pWC, sx[i], sy[i], out x, out y);
				errX[i] = x - tx[i];
				errY[i] = y - ty[i];
				sumX += errX[i] * errX[i];
				sumY += errY[i] * errY[i];
			}
			rmsX = Math.Sqrt(sumX / n);
			rmsY = Math.Sqrt(sumY / n);
			rms = Math.Sqrt((sumX + sumY) / n);
			GC.KeepAlive(this);
			return coeff;
		}
	}

	public partial class XROI
	{
		private unsafe void OnFinalize()
		{
			if (m_pROI != null)
			{
				global::Module1.DeleteRoi(m_pROI);
				m_pROI = null;
			}
		}
	}

	public partial class XSIG
	{
		private unsafe void OnFinalize()
		{
			if (m_pSIG != null)
			{
				global::Module1.@delete(m_pSIG, 256uL);
				m_pSIG = null;
			}
			m_arrROI = null;
		}

		/// <summary>
		/// Computes the statistics of each of the signature's regions over the bands (XDMBand),
		/// band index i being bands[i]. False when there is no band, a band is null or a region
		/// covers no pixel.
		/// </summary>
		public unsafe bool CalcStatistics(ArrayList bands, XThread thd)
		{
			if (m_arrROI == null || bands == null || bands.Count == 0)
			{
				return false;
			}
			Elnovex.XDL.RS.XDMBand*[] pBands = new Elnovex.XDL.RS.XDMBand*[bands.Count];
			for (int i = 0; i < bands.Count; i++)
			{
				XDMBand band = bands[i] as XDMBand;
				if (band == null || band.GetNativePtr() == IntPtr.Zero)
				{
					return false;
				}
				pBands[i] = (Elnovex.XDL.RS.XDMBand*)band.GetNativePtr().ToPointer();
			}
			Elnovex.XDL.XThread* pThread = (thd != null) ? (Elnovex.XDL.XThread*)thd.GetPercentThread().ToPointer() : null;
			fixed (Elnovex.XDL.RS.XDMBand** ppBands = pBands)
			{
				foreach (XROI roi in m_arrROI)
				{
					if (roi != null && !global::Module1.CalcRoiStatistics((Elnovex.XDL.RS.XROI*)roi.GetUnmannedObj().ToPointer(), ppBands, bands.Count, pThread))
					{
						return false;
					}
				}
			}
			GC.KeepAlive(this);
			return true;
		}
	}

	public partial class XTINDataSet
	{
		private unsafe void OnFinalize()
		{
			if (m_pTinDataSet != null)
			{
				global::Module1.@delete(m_pTinDataSet, (ulong)sizeof(Elnovex.XDL.CG.tagXTINData));
				m_pTinDataSet = null;
			}
		}
	}
}
