/*
 * Holds the inputs for a complex-data band: the source band and the output type to produce. Both
 * properties store values without any check. Dispose calls an empty hook and then the base Dispose
 * with the same flag.
 */
using Elnovex.NXDL;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using Elnovex.XDL.RS;

namespace Elnovex.NXDL.NRS
{
    public class XBandParamComplex : XBandParamBase
    {
		#region "member"

		private XDMBand			m_SrcBand;
		private eComplexOutType m_eOutputType;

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
			get 
			{
				return m_SrcBand;
			}
			set
			{
				m_SrcBand = value;
			}			
		}

		public eComplexOutType OutputType
		{
			get { return m_eOutputType;}			
			set { m_eOutputType = value;}			
		}		

		#endregion

        #region "protected ,override  -- Dispose() "

		/// <summary>
		/// Placing base.Dispose in finally means the base cleanup runs even if the hook throws,
		/// with true when called explicitly and false from the finalizer.
		/// </summary>
		[ global::System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions ]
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
