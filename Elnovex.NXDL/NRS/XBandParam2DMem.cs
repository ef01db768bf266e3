namespace Elnovex.NXDL.NRS
{
    /// <summary>
    /// The settings of an in-memory band (XDMBand2DMem.GetInputParam); it has none of its own yet.
    /// </summary>
    public class XBandParam2DMem : XBandParamBase
    {
    }
}
