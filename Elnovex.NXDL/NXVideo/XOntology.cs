/*
 * Holds ontology data as plain managed objects: XOntologyItem describes one entity by a numeric
 * ID, an ontology IRI, an entity IRI and an optional label, and XOntologyPool keeps a list of
 * ontology IRIs plus a dictionary of items keyed by ulong ID. The UAS decoder exposes a pool
 * through its Ontology property and refreshes it with UpdateFrom after each Decode, but only while
 * its native pool pointer is non-null.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Elnovex.NXDL.NXVideo
{
    /// <summary>
    /// Ontology Entity Information
    /// </summary>
    public class XOntologyItem
    {
        ulong m_nOntologyID;	   // User-defined(class) ID
        string m_strOntologyIRI;   // Class reference
        string m_strEntityIRI;     // Entity reference
        string m_strlabel;
        /// <summary>
        /// Kept apart from m_strlabel, so a label string can be present while this flag stays
        /// false; the constructor starts it at false.
        /// </summary>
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

        public string OntologyIRI
        {
            get
            {
                return m_strOntologyIRI;
            }
            set
            {
                m_strOntologyIRI = value;
            }
        }

        public string EntityIRI
        {
            get
            {
                return m_strEntityIRI;
            }
            set
            {
                m_strEntityIRI = value;
            }
        }

        public string Label
        {
            get
            {
                return m_strlabel;
            }
            set
            {
                m_strlabel = value;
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

        public XOntologyItem()
        {
            m_nOntologyID = 0;
            m_strOntologyIRI = null;
            m_strEntityIRI = null;
            m_strlabel = null;
            m_bSetLabel = false;
        }
    }

    /// <summary>
    /// Ontology Information
    /// </summary>
    public partial class XOntologyPool
    {
        string[] m_strIRIs;                                     // Ontologies
        /// <summary>
        /// Keys are ulong IDs; nothing in this class ties a key to the OntologyID of the item
        /// stored under it.
        /// </summary>
        Dictionary<ulong, XOntologyItem> m_Entities;        // Entity map

        public string[] OntologyIRIs
        {
            get
            {
                return m_strIRIs;
            }
            set
            {
                m_strIRIs = value;
            }
        }

        public Dictionary<ulong, XOntologyItem> Entities
        {
            get
            {
                return m_Entities;
            }
            set
            {
                m_Entities = value;
            }
        }

        /// <summary>
        /// Starts with an empty array and an empty dictionary rather than null, so readers can use
        /// Length and Count at once; the setters still accept null.
        /// </summary>
        public XOntologyPool()
        {
            string[] iris = new string[0];

            m_strIRIs = iris;
            m_Entities = new Dictionary<ulong, XOntologyItem>();

        }
    }
}
