/*
 * An XmlDocument that adds only a public FilePath string, which starts empty.
 */
using System.Xml;

namespace Elnovex.NXDL.NXAnnotation.NAnnotation
{
    internal class NXmlDocument : XmlDocument
    {
        public string FilePath = string.Empty;

        public NXmlDocument()
        {
        }
    }
}
