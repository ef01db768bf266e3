namespace Elnovex.NXDL.NGR
{
    /// <summary>
    /// Base of the graphics resources that wrap a native object; Release frees what the wrapper
    /// owns.
    /// </summary>
    public abstract class XResourceObject
    {
        public abstract void Release();
    }
}
