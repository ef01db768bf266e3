/*
 * Holds the inputs for spectral angle change detection: two band lists, a binary flag, a cut angle
 * range, a color table choice and two darkness levels. Unlike the signature parameters, both lists
 * start null and have setters, so a caller must assign lists before anything reads them. No
 * property validates its value, and Dispose calls an empty hook and then the base Dispose.
 */
using System.Runtime.InteropServices;
using System.Collections;

namespace Elnovex.NXDL.NRS
{
	public class XBandParamChangeDetectSpecAng : XBandParamBase
	{
		/// <summary>
		/// Both lists are null until assigned. The caller's own list object is stored, so later
		/// changes to it show through these properties.
		/// </summary>
		private ArrayList	m_arrBandList1;
		private ArrayList	m_arrBandList2;		
		private bool		m_bBinaryFlag;		// Binary
		private double		m_dblCutMinAngle;		// Min-Max의 각도가 서로 다른 경우 무시됨.
		private double		m_dblCutMaxAngle;		// Min-Max의 각도가 서로 다른 경우 무시됨.
		private eColorTable m_ColorTable;
		private double		m_dblDarkness1;		// 색상 테이블의 밝기값 0 ~ 1.    min-min angle.
		private double		m_dblDarkness2;		// 색상 테이블의 밝기값 0 ~ 1.	max-max angle.

		#region "Event Handler"
		
		void OnGarbageCollected()
		{
		}
		
		void OnDisposeCalled()
		{
		}
		
		#endregion

		#region "public Properties"		

		public System.Collections.ArrayList ArrBandList1
		{
			get{
				return m_arrBandList1;
			}
			set{
				m_arrBandList1 = value;
			}
		}			

		public System.Collections.ArrayList ArrBandList2
		{
			get{
				return m_arrBandList2;
			}
			set{
				m_arrBandList2 = value;
			}
		}

		/// <summary>
		/// MarshalAs U1 makes the flag a single byte across native calls.
		/// </summary>
		public bool BinaryFlag
		{
			[return: MarshalAs(UnmanagedType.U1)]
            get{
				return m_bBinaryFlag;
			}
			[param: MarshalAs(UnmanagedType.U1)]
			set{
				m_bBinaryFlag = value;
			}
		}
		
		/// <summary>
		/// Nothing ties CutMinAnlge to CutMaxAngle; each value is stored on its own with no
		/// ordering check.
		/// </summary>
		public double CutMinAnlge
		{
			get { return m_dblCutMinAngle; }
			set{m_dblCutMinAngle = value;}
		}
		
		public double CutMaxAngle
		{
			get { return m_dblCutMaxAngle; }
			set { m_dblCutMaxAngle = value; }
		}

		/// <summary>
		/// Read only, and no code in this class assigns m_ColorTable, so it returns the enum's zero
		/// value.
		/// </summary>
		public eColorTable ColorIndex 
		{
			get {
				return m_ColorTable;
			}
		}
		
		/// <summary>
		/// There is no range check here; a value such as 1.5 is stored unchanged, and
		/// DarknessLevel2 behaves the same way.
		/// </summary>
		public double DarknessLevel1
		{
			get { return m_dblDarkness1; }
			set { m_dblDarkness1 = value; }
		}

		public double DarknessLevel2
		{
			get { return m_dblDarkness2; }
			set { m_dblDarkness2= value; }
		}	

		#endregion
		
		#region "protected ,override  -- Dispose() "

		/// <summary>
		/// The base Dispose runs in finally on both the explicit and the finalizer path, even if
		/// the hook throws.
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
