// Stand-in for the native core's SAR parameters and orbit (Elnovex.XDL.RS.XSarParameters,
// XOrbit): the parameters are a block of numbers kept as given; the orbit is a list of timed
// state vectors (position and velocity) whose state at any time between them is a Lagrange
// polynomial through the nearest DegreeOfModeling + 1 of them. Both are bound to a file and
// saved with it (RS.File.cs).
using System;
using System.Runtime.InteropServices;
using Elnovex.XDL.RS;

namespace Elnovex.XDL.RS
{
    [StructLayout(LayoutKind.Sequential, Size = 2792)]
    public unsafe struct XSarParameters
    {
        public const int Count = 349;
        public fixed double Values[Count];
    }

    /// <summary>
    /// Count state vectors: Time[i] with Position and Velocity [3 i .. 3 i + 2] (x, y, z). Klo and
    /// Khi bracket the time SetKLOKHI was last given.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 222040)]
    public unsafe struct XOrbit
    {
        public const int MaxCount = 3964;
        public int Count;
        public int Degree;
        public int Klo;
        public int Khi;
        public fixed double Time[MaxCount];
        public fixed double Position[3 * MaxCount];
        public fixed double Velocity[3 * MaxCount];
    }
}

internal unsafe partial class Module1
{
    internal static XSarParameters* CloneSarParameters(XSarParameters* p)
    {
        *p = default(XSarParameters);
        return p;
    }

    /// <summary>
    /// Copies src into dst: the managed code copies parameters with this.
    /// </summary>
    internal static void CopySarParameters(XSarParameters* dst, XSarParameters* src)
    {
        if (dst != null && src != null)
        {
            *dst = *src;
        }
    }

    internal static void ResetSarParameters(XSarParameters* p)
    {
        *p = default(XSarParameters);
    }

    internal static XOrbit* CloneOrbit(XOrbit* p)
    {
        ResetOrbit(p);
        return p;
    }

    internal static void CopyOrbit(XOrbit* dst, XOrbit* src)
    {
        if (dst != null && src != null)
        {
            *dst = *src;
        }
    }

    /// <summary>
    /// No state vectors; cubic modelling.
    /// </summary>
    internal static void ResetOrbit(XOrbit* p)
    {
        *p = default(XOrbit);
        p->Degree = 3;
    }

    // XOrbit.DegreeOfModeling reads and sets the degree through these two.
    internal static int GetOrbitDegree(XOrbit* p) => p->Degree;

    internal static bool SetOrbitDegree(XOrbit* p, int degree)
    {
        if (degree < 1)
        {
            return false;
        }
        p->Degree = degree;
        return true;
    }

    /// <summary>
    /// XOrbit.SetKLOKHI: brackets t between two state vectors; false when t is outside them.
    /// </summary>
    internal static bool IsOrbitTimeValid(XOrbit* p, double t)
    {
        if (p->Count < 2 || t < p->Time[0] || t > p->Time[p->Count - 1])
        {
            return false;
        }
        int klo = 0;
        while (klo < p->Count - 2 && p->Time[klo + 1] <= t)
        {
            klo++;
        }
        p->Klo = klo;
        p->Khi = klo + 1;
        return true;
    }

    /// <summary>
    /// Position, velocity and acceleration (9 values) at t, from the Degree + 1 state vectors
    /// around the bracket set last; the acceleration is the velocity polynomial's derivative.
    /// </summary>
    internal static bool GetOrbitState(XOrbit* p, double t, double* state)
    {
        if (p->Count < 2 || p->Khi != p->Klo + 1)
        {
            return false;
        }
        int n = Math.Min(p->Degree + 1, p->Count);
        int lo = Math.Max(0, Math.Min(p->Klo - (n - 1) / 2, p->Count - n));
        for (int k = 0; k < 9; k++)
        {
            state[k] = 0.0;
        }
        for (int j = lo; j < lo + n; j++)
        {
            double w = 1.0;
            double dw = 0.0;
            for (int i = lo; i < lo + n; i++)
            {
                if (i == j)
                {
                    continue;
                }
                w *= (t - p->Time[i]) / (p->Time[j] - p->Time[i]);
                double d = 1.0 / (p->Time[j] - p->Time[i]);
                for (int m = lo; m < lo + n; m++)
                {
                    d *= (m == i || m == j) ? 1.0 : (t - p->Time[m]) / (p->Time[j] - p->Time[m]);
                }
                dw += d;
            }
            for (int k = 0; k < 3; k++)
            {
                state[k] += w * p->Position[3 * j + k];
                state[3 + k] += w * p->Velocity[3 * j + k];
                state[6 + k] += dw * p->Velocity[3 * j + k];
            }
        }
        return true;
    }
}
