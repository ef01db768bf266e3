using System;
using System.Drawing;

namespace Elnovex.NXDL.NXMilmap
{
    public partial class MilmapScale
    {
        /// <summary>
        /// The scale as one Scale element of the viewer's configuration, each data source written
        /// with its ToString() value. Empty when there is no data source, which leaves the scale
        /// out of the configuration.
        /// </summary>
        public virtual string GetXMLString()
        {
            return GetXMLString("");
        }

        /// <summary>
        /// The Scale element with the scale's own attributes after the common ones. The name and
        /// data sources are XML-escaped, as the FDB scale does.
        /// </summary>
        protected string GetXMLString(string attributes)
        {
            if (this.arrDataSrc.Count == 0)
            {
                GC.KeepAlive(this);
                return "";
            }
            string s = $"<Scale ID=\"{this.ID}\" Type=\"{this.Type}\" Name=\"{System.Security.SecurityElement.Escape(this.Name)}\" Level=\"{this.Level}\" CADRGScale=\"{this.CADRGScale}\" PixelSize=\"{this.PixelSize}\" TexFilterType=\"{this.TexFilterType}\"{attributes}>";
            foreach (object src in this.arrDataSrc)
            {
                s += $"<DataSource>{System.Security.SecurityElement.Escape(src?.ToString())}</DataSource>";
            }
            GC.KeepAlive(this);
            return s + "</Scale>";
        }
    }

    public partial class MilmapScaleFiles
    {
        public override string GetXMLString()
        {
            return GetXMLString($" FileExtension=\"{m_Extension}\" Mode=\"{m_Mode}\" StretchByFile=\"{m_StretchByFile}\" CutType=\"{m_CutType}\" StretchType=\"{m_StretchType}\" ColorTable=\"{m_ColorTable}\" BandIndex=\"{m_BandIndex}\" CutMin=\"{m_CutMin}\" CutMax=\"{m_CutMax}\" NullValue=\"{m_NullValue}\"");
        }
    }

    public partial class MilmapScalePBP
    {
        /// <summary>
        /// The text colour is written as its ARGB value in hexadecimal.
        /// </summary>
        public override string GetXMLString()
        {
            string color = (m_TextColor is Color c) ? c.ToArgb().ToString("X8") : "";
            return GetXMLString($" RenderColor=\"{color}\" FontSize=\"{m_TextFontSize}\" MinLevel=\"{m_MinLevel}\" MaxLevel=\"{m_MaxLevel}\" PinTo=\"{System.Security.SecurityElement.Escape(PinToGeoKeyword)}\"");
        }
    }
}
