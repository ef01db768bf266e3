using System.Drawing;

namespace Elnovex.NXDL.NRS
{
	/// <summary>
	/// Class to establish a level to extract contours
	/// </summary>
	public class XParamRas2VecLevel : System.IDisposable
	{
        /// <summary>
        /// contour function
        /// </summary>
        /// <param name="val">Value of the level</param>
        /// <param name="col">Color of the level</param>
		public XParamRas2VecLevel(double val, Color col)
		{
			this.levelValue = val;
			// Color is a struct, so the level holds its own copy of the caller's colour.
			this.levelColor = col;
		}

        /// <summary>
        /// Get or set the value
        /// </summary>
		public double LevelValue
		{
			get
			{
				return this.levelValue;
			}
			set
			{
				this.levelValue = value;
			}
		}

        /// <summary>
        /// Get or set the color
        /// </summary>
		public Color LevelColor
		{
			get
			{
				return this.levelColor;
			}
			set
			{
				this.levelColor = value;
			}
		}

        /// <summary>
        /// Releases the object
        /// </summary>
        /// <param name="disposing">Whether the call comes from Dispose</param>
		protected virtual void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
		{
		}

        /// <summary>
        /// Releases the object
        /// </summary>
		public void Dispose()
		{
			// The base override releases nothing, so true only matters to derived classes that
			// free their own resources.
			this.Dispose(true);
			System.GC.SuppressFinalize(this);
			// Keeps this object reachable until SuppressFinalize has returned, so a finalizer
			// cannot run partway through Dispose.
			System.GC.KeepAlive(this);
		}

		double levelValue;

		Color levelColor;
	}
}
