namespace Elnovex.NXDL.NCC
{
	/// <summary>
	/// The kind of coordinates a spatial reference gives. The parts spell each kind several ways;
	/// the spellings are aliases. PIXEL, GEO and PROJ, the names canvas headers save, come first
	/// in their groups; ToString of an aliased value may still give another alias, so the headers
	/// write them with nameof.
	/// </summary>
	public enum eCoordType
	{
		/// <summary>Image pixel coordinates: no coordinate system. A new reference starts here.</summary>
		PIXEL = 0,
		_xCOORD_IMAGE = PIXEL,

		/// <summary>Geographic longitude and latitude in degrees.</summary>
		GEO = 1,
		GEOGRAPHIC = GEO,
		COORD_TYPE_GCS = GEO,
		COORDTYPE_GEOGRAPHIC = GEO,
		COORDINATE_GEOGRAPHIC = GEO,
		eCT_Geographic = GEO,
		STANDARD = GEO,

		/// <summary>Projected (planar) map coordinates.</summary>
		PROJ = 2,
		PROJECTED = PROJ,
		PRJCS = PROJ,
		Planar = PROJ,
		_xCOORD_PROJECTION = PROJ,
		eCT_Projected = PROJ,

		/// <summary>Any other or unknown system; canvas headers save these as WKT.</summary>
		OTHERS = 3,
		NC_GCS_UNKNOWN = OTHERS,
		COORDINATE_LOCAL = OTHERS,
	}
}
