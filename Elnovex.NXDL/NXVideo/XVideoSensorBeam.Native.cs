/*
 * Allocates two native blocks sized to the native XVideoSensorBeam and xl structs, and
 * ReleaseUnmanaged, reached through ReleaseAll, deletes each with that same size.
 */
namespace Elnovex.NXDL.NXVideo
{
    public partial class XVideoSensorBeam
    {
        public unsafe XVideoSensorBeam()
        {
            m_pVTC = (Elnovex.XDL.VD.XVideoSensorBeam*)global::Module1.@new((ulong)sizeof(Elnovex.XDL.VD.XVideoSensorBeam));
            m_pResult = (Elnovex.XDL.xl*)global::Module1.@new((ulong)sizeof(Elnovex.XDL.xl));
        }

        private void ReleaseAll()
        {
            ReleaseUnmanaged();
        }

        private unsafe void ReleaseUnmanaged()
        {
            global::Module1.delete(m_pVTC, (ulong)sizeof(Elnovex.XDL.VD.XVideoSensorBeam));
            global::Module1.delete(m_pResult, (ulong)sizeof(Elnovex.XDL.xl));
            // Clearing the fields leaves no pointers to freed memory.
            m_pVTC = null;
            m_pResult = null;
        }
    }
}
