/*
 * Carries image enhancement settings as strings, most of them comma-separated lists of three
 * values, and reads or writes them as XML through XMLSerializerEx. GetColorBalanceValue and
 * GetHistogramValue parse those strings into typed values, writing into the ref parameters and
 * into the arrays the caller passes in. Both methods read only the first three entries of each
 * list, so extra entries are ignored.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Xml.Serialization;
using Elnovex.NXDL.NRS;

namespace Elnovex.NXDL.NXAnnotation.NIO
{
    [TypeConverter(typeof(ClassConverter))]
    public class NCanvasFileImageEnhance
    {
        [DisplayName("Brightness")]
        [ReadOnly(true)]
        [XmlElement("Brightness")]
        public int Brightness { get; set; }

        [DisplayName("Contrast")]
        [ReadOnly(true)]
        [XmlElement("Contrast")]
        public int Contrast { get; set; }

        [DisplayName("ColorBalance")]
        [ReadOnly(true)]
        [XmlElement("ColorBalance")]
        public String ColorBalance { get; set; }

        [DisplayName("StretchType")]
        [ReadOnly(true)]
        [XmlElement("StretchType")]
        public String StretchType { get; set; }

        [DisplayName("CutMin")]
        [ReadOnly(true)]
        [XmlElement("CutMin")]
        public string CutMin { get; set; }

        [DisplayName("CutMax")]
        [ReadOnly(true)]
        [XmlElement("CutMax")]
        public string CutMax { get; set; }

        [DisplayName("CutType")]
        [ReadOnly(true)]
        [XmlElement("CutType")]
        public string CutType { get; set; }

        [DisplayName("IntensityMin")]
        [ReadOnly(true)]
        [XmlElement("IntensityMin")]
        public string IntensityMin { get; set; }

        [DisplayName("IntensityMax")]
        [ReadOnly(true)]
        [XmlElement("IntensityMax")]
        public string IntensityMax { get; set; }

        [DisplayName("Coverage")]
        [ReadOnly(true)]
        [XmlElement("Coverage")]
        public String Coverage { get; set; }

        internal static NCanvasFileImageEnhance ReadXML(String filePath, ref String strError)
        {
            return XMLSerializerEx<NCanvasFileImageEnhance>.DeserializeFromFile(filePath, ref strError);
        }

        internal void WriteXML(String filePath, ref String strError)
        {
            XMLSerializerEx<NCanvasFileImageEnhance>.SerializeToFile(filePath, this, ref strError);
        }

        /// <summary>
        /// Parses the first three comma-separated integers of ColorBalance in red, green, blue
        /// order, trimming spaces around each one. For example, "10, -5, 0" gives red 10, green -5
        /// and blue 0. Fewer than three entries throws IndexOutOfRangeException.
        /// </summary>
        public void GetColorBalanceValue(ref int red, ref int green, ref int blue)
        {
            string[] data = ColorBalance.Split(',');

            var index = 0;
            red = int.Parse(data[index++].Trim());
            green = int.Parse(data[index++].Trim());
            blue = int.Parse(data[index++].Trim());
        }

        /// <summary>
        /// Fills slots 0 to 2 of each caller-supplied array from the matching comma list, so every
        /// array must already hold at least three elements. The array references themselves are
        /// never replaced.
        /// </summary>
        public void GetHistogramValue(ref eCompStretchCoverage coverage,
                                      ref eCompCutType[] cutType,
                                      ref eCompStretchType[] stretchType,
                                      ref double[] cutMin,
                                      ref double[] cutMax,
                                      ref byte[] intensity000,
                                      ref byte[] intensity255)
        {
            var index = 0;
            // Enum.Parse matches the stored text against the enum's member names or a numeric
            // value, and throws ArgumentException when nothing matches.
            coverage = (eCompStretchCoverage)Enum.Parse(typeof(eCompStretchCoverage), Coverage);
            var value = CutType.Split(',');

            // C# evaluates the target cutType[index] before the right side's index++, so each line
            // writes slot n from entry n and then advances. For example, with index 0 this line
            // fills cutType[0] from value[0] and leaves index at 1.
            cutType[index] = (eCompCutType)Enum.Parse(typeof(eCompCutType), value[index++]);
            cutType[index] = (eCompCutType)Enum.Parse(typeof(eCompCutType), value[index++]);
            cutType[index] = (eCompCutType)Enum.Parse(typeof(eCompCutType), value[index++]);

            // index is reset before every list because each block starts again at entry 0 of a new
            // split.
            index = 0;
            value = StretchType.Split(',');
            stretchType[index] = (eCompStretchType)Enum.Parse(typeof(eCompStretchType), value[index++]);
            stretchType[index] = (eCompStretchType)Enum.Parse(typeof(eCompStretchType), value[index++]);
            stretchType[index] = (eCompStretchType)Enum.Parse(typeof(eCompStretchType), value[index++]);

            index = 0;
            value = CutMin.Split(',');
            // double.Parse uses the invariant culture, so the decimal separator is always a dot and
            // never clashes with the comma list separator.
            cutMin[index] = double.Parse(value[index++], CultureInfo.InvariantCulture);
            cutMin[index] = double.Parse(value[index++], CultureInfo.InvariantCulture);
            cutMin[index] = double.Parse(value[index++], CultureInfo.InvariantCulture);

            index = 0;
            value = CutMax.Split(',');
            cutMax[index] = double.Parse(value[index++], CultureInfo.InvariantCulture);
            cutMax[index] = double.Parse(value[index++], CultureInfo.InvariantCulture);
            cutMax[index] = double.Parse(value[index++], CultureInfo.InvariantCulture);

            index = 0;
            value = IntensityMin.Split(',');
            // byte.Parse accepts only 0 to 255 and throws OverflowException outside that range. An
            // entry such as 256 therefore stops the method with the earlier arrays already filled.
            intensity000[index] = byte.Parse(value[index++]);
            intensity000[index] = byte.Parse(value[index++]);
            intensity000[index] = byte.Parse(value[index++]);

            index = 0;
            value = IntensityMax.Split(',');
            intensity255[index] = byte.Parse(value[index++]);
            intensity255[index] = byte.Parse(value[index++]);
            intensity255[index] = byte.Parse(value[index++]);
        }
    }
}
