namespace Elnovex.NXDL.NVC
{
    /// <summary>
    /// A vector data set, as XVectorIO.LoadFile returns it.
    /// </summary>
    public partial class XvcBase
    {
    }
}
