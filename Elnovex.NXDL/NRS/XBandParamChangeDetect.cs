/*
 * Holds the inputs for change detection between two source bands: the two bands, the detection
 * type, a binary output flag, a no-change angle range, a darkness level and a color table choice.
 * No setter checks its value or relates it to another; for example, a min angle of 30 and a max of
 * 10 are both stored as they are. Dispose calls an empty hook and then the base Dispose.
 */
using Elnovex.NXDL;
using Elnovex.XDL.RS;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace Elnovex.NXDL.NRS
{
	public class XBandParamChangeDetect : XBandParamBase
	{
		private XDMBand			m_SrcBand1;
		private XDMBand			m_SrcBand2;		
		private eChangeDetectType m_eType;				
		private bool			m_bBinaryFlag;		// Binary
		private double			m_dblAngleNoChangeMin;		// no-change angle region(degree) : min
		private double			m_dblAngleNoChangeMax;		// no-change angle region(degree) : max			    
		private eColorTable		m_ColorTable;
		private double			m_dblDarknessLevel;

		#region "Event Handler"
		
		private void OnGarbageCollected()
		{
		}
		
		private void OnDisposeCalled()
		{
		}

		#endregion

		#region "public Properties"

		public XDMBand SrcBand1
		{
			get {
				return m_SrcBand1;
			}
			set{
				m_SrcBand1 = value;
			}
		}		

		public XDMBand SrcBand2
		{
			get {
				return m_SrcBand2;
			}
			set{
				m_SrcBand2 = value;
			}
		}			

		public eChangeDetectType ChangeDetectType
		{
			get {				
				return m_eType;
			}
			set{
				m_eType = value;
			}
		}		

		/// <summary>
		/// MarshalAs U1 passes the flag as one byte when it crosses a native call.
		/// </summary>
		public bool BinaryFlag
		{			
			[return: MarshalAs(UnmanagedType.U1)]
            get {				
				return m_bBinaryFlag;
			}
			[param: MarshalAs(UnmanagedType.U1)]
			set{
				m_bBinaryFlag = value;
			}
		}	
		
		public double AngleUnchangeMin
		{
			get { return m_dblAngleNoChangeMin; }
			set { m_dblAngleNoChangeMin = value; }
		}
		
		public double AngleUnchangeMax
		{
			get { return m_dblAngleNoChangeMax; }
			set { m_dblAngleNoChangeMax = value; }
		}

		/// <summary>
		/// There is only a getter, and nothing in this class assigns m_ColorTable, so reads return
		/// the enum's zero value.
		/// </summary>
		public eColorTable ColorIndex 
		{
			get {
				return m_ColorTable;
			}
		}

		public double DarknessLevel
		{
			get { return m_dblDarknessLevel; }
			set { m_dblDarknessLevel = value; }
		}

		#endregion
		
		#region "protected ,override  -- Dispose() "

		/// <summary>
		/// The finally blocks make sure base.Dispose runs, with true for an explicit dispose or
		/// false for the finalizer path, even if the hook throws.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool bDisposing)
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
