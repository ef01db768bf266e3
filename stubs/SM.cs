// Stand-in for the native core's sensor models (SM): the SAR sensor, the video frame sensor and
// the rational polynomial camera. The managed wrappers only pass their addresses on, and the
// photogrammetry behind them is not rebuilt, so they are opaque blocks the engine hands out.
using System.Runtime.InteropServices;

namespace Elnovex.XDL.SM
{
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    public struct XSarSensor
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 8)]
    public struct XFrameSensor
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 8)]
    public struct XRpc
    {
    }
}
