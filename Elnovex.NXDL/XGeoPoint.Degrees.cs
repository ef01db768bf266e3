namespace Elnovex.NXDL
{
	public partial class XGeoPoint
	{
		/// <summary>
		/// Short names of the degree and height accessors, as the annotation measures write them.
		/// </summary>
		public double lond
		{
			get { return this.LongitudeDegrees; }
			set { this.LongitudeDegrees = value; }
		}

		public double latd
		{
			get { return this.LatitudeDegrees; }
			set { this.LatitudeDegrees = value; }
		}

		public double hgt
		{
			get { return this.Height; }
			set { this.Height = value; }
		}
	}
}
