namespace Elnovex.NXDL.NRS
{
	public partial class XRas2Vec
	{
		/// <summary>
		/// Frees the native converter; a second call does nothing.
		/// </summary>
		private unsafe void ReleaseNative()
		{
			if (m_pRas2Vec != null)
			{
				global::Module1.DeleteRas2Vec(m_pRas2Vec);
			}
			m_pRas2Vec = null;
		}
	}

	public partial class XDMBandMask
	{
		/// <summary>
		/// Frees the band's mask; the band itself goes with the base Dispose.
		/// </summary>
		private unsafe void Release()
		{
			if (m_pMask != null)
			{
				global::Module1.delete(m_pMask, 0x98);
			}
			m_pMask = null;
		}
	}
}
