namespace Elnovex.NXDL
{
    /// <summary>
    /// Pixel types of a grid or band, one for each range in XDataRange.
    /// </summary>
    public enum eDataType
    {
        UNKNOWN = 0,
        UINT08 = 1,
        SINT08 = 2,
        UINT16 = 3,
        SINT16 = 4,
        UINT32 = 5,
        SINT32 = 6,
        REAL32 = 7,
        REAL64 = 8
    }

    /// <summary>
    /// What a hit test found; XHitFlag stores the value as an int.
    /// </summary>
    public enum eHitFlag
    {
        None = 0
    }

    /// <summary>
    /// Thread priorities in the native thread's numbering.
    /// </summary>
    public enum eThreadPriority
    {
        Idle = -15,
        Lowest = -2,
        BelowNormal = -1,
        Normal = 0,
        AboveNormal = 1,
        Highest = 2,
        TimeCritical = 15
    }

    public delegate void XThreadMessagePercent(XThread thd, int percent);

    public delegate void XThreadMessageSuccess(XThread thd);

    public delegate void XThreadMessageFail(XThread thd);

    public delegate bool XThreadProcess(XThread thd);
}
