// Stand-in for the native core's allocator (also under 005's name AllocateMemory), progress
// thread and warp coefficients that 002 calls through Module1. The progress thread is a block
// that native processes report their percent into; the managed XThread runs the work on real
// threads. Warp coefficients are two polynomials in image x and y, terms 1, x, y, x^2, xy,
// y^2, ...
using System;
using System.Runtime.InteropServices;
using Elnovex.XDL;

namespace Elnovex.XDL
{
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    public struct XThread
    {
        public int Percent;
        public int Priority;
        public int Running;
        public int Stop;
    }

    [StructLayout(LayoutKind.Sequential, Size = 216)]
    public unsafe struct XWarpCoeff
    {
        public int Order;
        public int Reserved;
        public fixed double X[13];
        public fixed double Y[13];
    }
}

internal unsafe partial class Module1
{
    internal static void* @new(ulong size)
    {
        return NativeHeap.Allocate(size);
    }

    /// <summary>
    /// The same allocation under the name the raster parts use.
    /// </summary>
    internal static void* AllocateMemory(ulong size)
    {
        return @new(size);
    }

    internal static void delete(void* p, ulong size)
    {
        NativeHeap.Free(p);
    }

    internal static bool ResumeThread(XThread* p)
    {
        p->Stop = 0;
        p->Running = 1;
        return true;
    }

    internal static bool StopThread(XThread* p)
    {
        p->Stop = 1;
        p->Running = 0;
        return true;
    }

    internal static void SetThreadPriority(XThread* p, int priority)
    {
        p->Priority = priority;
    }

    internal static int GetThreadPercent(XThread* p)
    {
        return p->Percent;
    }

    /// <summary>
    /// The identity: x' = x, y' = y.
    /// </summary>
    internal static XWarpCoeff* ConstructWarpCoeff(XWarpCoeff* p)
    {
        *p = default(XWarpCoeff);
        p->Order = 1;
        p->X[1] = 1.0;
        p->Y[2] = 1.0;
        return p;
    }

    internal static void CopyWarpCoeff(XWarpCoeff* dst, XWarpCoeff* src)
    {
        *dst = *src;
    }

    /// <summary>
    /// Rotation by angle radians, counter-clockwise, about (centerX, centerY).
    /// </summary>
    internal static void CreateWarpRotation(XWarpCoeff* p, double angle, double centerX, double centerY)
    {
        double cos = Math.Cos(angle);
        double sin = Math.Sin(angle);
        ConstructWarpCoeff(p);
        p->X[0] = centerX - centerX * cos + centerY * sin;
        p->X[1] = cos;
        p->X[2] = -sin;
        p->Y[0] = centerY - centerX * sin - centerY * cos;
        p->Y[1] = sin;
        p->Y[2] = cos;
    }
}
