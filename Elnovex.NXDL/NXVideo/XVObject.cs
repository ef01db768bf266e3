/*
 * Holds one object's attributes (ontology ID, confidence, label and a label flag); XVTarget keeps
 * one as Object and more in MoreObjects.
 */
using System;
using System.Runtime.InteropServices;

namespace Elnovex.NXDL.NXVideo
{
    /// <summary>
    /// Object information
    /// </summary>
    public class XVObject
    {
        ulong m_nOntologyID;
        float m_fConfidence;
        string m_strLabel;
        Boolean m_bSetLabel;

        public ulong OntologyID
        {
            get
            {
                return m_nOntologyID;
            }
            set
            {
                m_nOntologyID = value;
            }
        }

        public float Confidence
        {
            get
            {
                return m_fConfidence;
            }
            set
            {
                m_fConfidence = value;
            }
        }

        public string Label
        {
            get
            {
                return m_strLabel;
            }
            set
            {
                m_strLabel = value;
            }
        }

        public Boolean SetLabel
        {
            get
            {
                return m_bSetLabel;
            }

            // Marshals the bool as a single byte when crossing into native code.
            [param:MarshalAs(UnmanagedType.U1)]
            set
            {
                m_bSetLabel = value;
            }
        }

        /// <summary>
        /// Defaults to ID 0, confidence 0, a null label and the label flag false.
        /// </summary>
        public XVObject()
        {
            m_nOntologyID = 0;
            m_fConfidence = 0;
            m_strLabel = null;
            m_bSetLabel = false;
        }
    }
}
