using System.Runtime.InteropServices;

namespace Elnovex.NXDL.NRS
{
    public partial class XOrbit
    {
        /// <summary>
        /// Position, velocity and acceleration at time t. With bSetKLOKHI the state vectors around
        /// t are looked up first (SetKLOKHI); without, those found by the last SetKLOKHI are used.
        /// False, with zero vectors, when t is outside the orbit or nothing was looked up.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool GetState(double t, out XVertex3d pos, out XVertex3d vel, out XVertex3d acc, bool bSetKLOKHI)
        {
            double* state = stackalloc double[9];
            bool ok = m_pOrbit != null && (!bSetKLOKHI || SetKLOKHI(t)) && Module1.GetOrbitState(m_pOrbit, t, state);
            pos = ok ? new XVertex3d(state[0], state[1], state[2]) : new XVertex3d();
            vel = ok ? new XVertex3d(state[3], state[4], state[5]) : new XVertex3d();
            acc = ok ? new XVertex3d(state[6], state[7], state[8]) : new XVertex3d();
            return ok;
        }
    }
}
