namespace Elnovex.NXDL.NRS
{
	/// <summary>
	/// How XDMComposite shows its bands: three channels, or channel 0's band in all three.
	/// </summary>
	public enum eCompMode
	{
		COMP_RGB = 0,
		COMP_GRAY = 1,
	}

	/// <summary>
	/// Where a channel's cut (the values shown from black to white) comes from. The zero value
	/// takes SetCutMin/SetCutMax; the others come from the band's statistics over the coverage.
	/// </summary>
	public enum eCompCutType
	{
		CUT_DEFAULT = 0,
		/// <summary>The lowest and highest value.</summary>
		eMinMax = 1,
		/// <summary>The mean minus and plus 1.96 standard deviations.</summary>
		eGaussian95 = 2,
		/// <summary>The mean minus and plus 2.326 standard deviations.</summary>
		eGaussian98 = 3,
	}

	/// <summary>
	/// How the cut values become 0 to 255.
	/// </summary>
	public enum eCompStretchType
	{
		STRETCH_LINEAR = 0,
		eLinear = STRETCH_LINEAR,
		/// <summary>Histogram equalization: by the share of the coverage's values at or below.</summary>
		eEqualize = 1,
		eSquareRoot = 2,
	}

	/// <summary>
	/// Which pixels a channel's statistics come from: the whole of its own band, or the window
	/// that GetDIBits shows.
	/// </summary>
	public enum eCompStretchCoverage
	{
		STRETCH_BAND_INDEPENDENT = 0,
		eAll = STRETCH_BAND_INDEPENDENT,
		eVisible = 1,
	}
}
