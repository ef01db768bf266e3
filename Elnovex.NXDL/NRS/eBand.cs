namespace Elnovex.NXDL.NRS
{
	/// <summary>
	/// How an output pixel takes its value from the source: the nearest source pixel, or a mean of
	/// the neighbours weighted by distance (two by two, or four by four).
	/// </summary>
	public enum eResampleMethod
	{
		NearestNeighbor = 0,
		Bilinear = 1,
		CubicConvolution = 2
	}

	public enum eFlipDirection
	{
		/// <summary>Left and right change places.</summary>
		Horizontal = 0,
		/// <summary>Top and bottom change places.</summary>
		Vertical = 1,
		Both = 2
	}

	/// <summary>
	/// How values come into the new data type's range: cut to it, or stretched from the source's
	/// range (DataRangeMin..DataRangeMax, or the band's min..max) onto it.
	/// </summary>
	public enum eConvDataType
	{
		Clip = 0,
		LinearDataRange = 1,
		LinearMinMax = 2
	}

	/// <summary>
	/// What a complex band gives: its real part, imaginary part, magnitude, phase (radians) or power.
	/// </summary>
	public enum eComplexOutType
	{
		Real = 0,
		Imaginary = 1,
		Magnitude = 2,
		Phase = 3,
		Power = 4
	}

	/// <summary>
	/// 3 x 3 filters: mean, median, the largest or smallest neighbour, Laplacian, Sobel gradient,
	/// high pass, or the user's kernel (KernelValue, row by row).
	/// </summary>
	public enum eSpatialFilterMethod
	{
		Mean = 0,
		Median = 1,
		Max = 2,
		Min = 3,
		Laplacian = 4,
		Sobel = 5,
		HighPass = 6,
		UserKernel = 7
	}

	/// <summary>
	/// Whether the masked area is inside the polygons (kept outside) or outside them.
	/// </summary>
	public enum eMaskPolygonMode
	{
		MaskInside = 0,
		MaskOutside = 1
	}

	/// <summary>
	/// Normalised differences of two of the file's bands: NDVI (near infrared band 3, red band 2),
	/// NDWI (green band 1, near infrared band 3), and the ratio near infrared / red.
	/// </summary>
	public enum eIndexTransMethod
	{
		NDVI = 0,
		NDWI = 1,
		RatioVegetation = 2
	}

	/// <summary>
	/// Pan fusion of a multispectral band with a high-resolution band.
	/// </summary>
	public enum eFusionType
	{
		Brovey = 0,
		Multiplicative = 1,
		Average = 2
	}

	public enum eImageSharpenType
	{
		Brovey = 0,
		IHS = 1,
		PCA = 2
	}

	public enum eHDRCType
	{
		PlateauEqualization = 0,
		MultiScaleTone = 1
	}

	/// <summary>
	/// Shading of a terrain band by the sun: Lambert's cosine, or the slope alone.
	/// </summary>
	public enum eTopoModelType
	{
		ShadedRelief = 0,
		Slope = 1
	}

	/// <summary>
	/// Land cover from the colour of three bands: vegetation (green strongest), water (blue
	/// strongest), bare ground (red strongest).
	/// </summary>
	public enum eLandCoverType
	{
		Vegetation = 0,
		Water = 1,
		BareSoil = 2
	}

	/// <summary>
	/// Change between two bands: the difference, the ratio, or the spectral angle.
	/// </summary>
	public enum eChangeDetectType
	{
		Difference = 0,
		Ratio = 1,
		SpectralAngle = 2
	}

	/// <summary>
	/// Colour tables of a classified or change band; numbered as the native _XCOLORTABLE.
	/// </summary>
	public enum eColorTable
	{
		Gray = 0,
		Rainbow = 1,
		RedBlue = 2
	}

	public enum eSuperClassMethod
	{
		MinDist = 0,
		ParallelPiped = 1,
		MahalaDist = 2,
		MaxLike = 3,
		SpecAngle = 4
	}

	public enum eUnSuperClassMethod
	{
		Sequential = 0,
		KMeans = 1,
		Isodata = 2,
		Fuzzy = 3
	}

	/// <summary>
	/// The satellite a SAR image comes from (SarProcessor.CalcBackscatterCoefficient).
	/// </summary>
	public enum eSarSensor
	{
		Generic = 1,
		Kompsat5 = 2,
		Sentinel1 = 3
	}
}
