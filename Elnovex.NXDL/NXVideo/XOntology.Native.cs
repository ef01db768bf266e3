using System.Collections.Generic;

namespace Elnovex.NXDL.NXVideo
{
    public partial class XOntologyPool
    {
        /// <summary>
        /// Takes the ontologies and entities of the native pool, in place of those it held.
        /// </summary>
        public unsafe void UpdateFrom(XDL.VD.XOntologyPool* pPool)
        {
            XDL.VD.XOntologyPool.State state = XDL.VD.XOntologyPool.Of(pPool);
            m_strIRIs = (string[])state.IRIs.Clone();
            m_Entities = new Dictionary<ulong, XOntologyItem>();
            foreach (KeyValuePair<ulong, string[]> e in state.Entities)
            {
                m_Entities[e.Key] = new XOntologyItem { OntologyID = e.Key, OntologyIRI = e.Value[0], EntityIRI = e.Value[1], Label = e.Value[2], SetLabel = e.Value[2] != null };
            }
        }
    }
}
