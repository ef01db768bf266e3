/*
 * Holds the settings that turn one source band into a binary band: a valid data range, a
 * BoundaryZero flag and the color for valid data. Values are stored as given, with no check that
 * ValidDataMin is below ValidDataMax. XDMBandData2Binary.UpdateValidDataRange sends a range
 * straight to the native band without changing these fields, so the two can diverge.
 */
using Elnovex.NXDL;
using System.Runtime.InteropServices;
using System.Drawing;

namespace Elnovex.NXDL.NRS
{
    public class XBandParamData2Binary : XBandParamBase
    {
		#region "member"
		private XDMBand	m_SrcBand;
		private double	m_dblValidDataMin;
		private double	m_dblValidDataMax;
		private bool	m_bBoundaryZero;
		/// <summary>
		/// Color is a struct, so reads and writes copy the whole value, and the default is
		/// Color.Empty.
		/// </summary>
		private Color	m_ValidColor;
		#endregion

		#region "Event Handler"
		void OnGarbageCollected()
		{
		}
		
		void OnDisposeCalled()
		{
		}
		#endregion

		#region "public Properties"
		public XDMBand SrcBand
		{
			get{
				return m_SrcBand;
			}
			set{
				m_SrcBand = value;
			}
		}

		public double ValidDataMin
		{
			get{
				return m_dblValidDataMin;
			}
			set{
				m_dblValidDataMin = value;
			}
		}

		public double ValidDataMax
		{
			get{
				return m_dblValidDataMax;
			}
			set{
				m_dblValidDataMax = value;
			}
		}

		/// <summary>
		/// MarshalAs U1 passes this flag as one byte across native calls.
		/// </summary>
		public bool BoundaryZero
		{
			[return: MarshalAs(UnmanagedType.U1)]
            get { return m_bBoundaryZero; }
			[param: MarshalAs(UnmanagedType.U1)]
			set { m_bBoundaryZero = value; }
		}

		public Color ValidDataColor
		{
			get { return m_ValidColor; }
			set { m_ValidColor = value; }
		}	

		#endregion

		#region "protected ,override  -- Dispose() "
		/// <summary>
		/// The finally blocks run base.Dispose with the matching flag whether or not the hook
		/// throws.
		/// </summary>
		[global::System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
		protected override void Dispose([global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)] bool bDisposing)
		{
			if (bDisposing)
			{
				try
				{
					// Call event handler
					OnDisposeCalled();
									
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
					// Call event handler
					OnGarbageCollected();					
				}
				finally
				{
					base.Dispose(false);
				}
			}
		}

		#endregion
    }
}
