namespace Elnovex.NXDL.NIO
{
    /// <summary>
    /// Whether XRasterIO.LoadFile makes the overview (.xld) file beside a raster. Overviews are
    /// not made in this build, so only that is named.
    /// </summary>
    public enum eIOCreateXLDMode
    {
        None = 0
    }
}
