/*
 * Holds a canvas file's size, origin, pixel-size and coordinate-reference values, and moves them
 * to and from an XML file through XMLSerializerEx. The spatial reference SR is not serialized
 * itself. Projection turns SR into a string on write and rebuilds SR from that string on read, so
 * SR must exist before Projection is assigned.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using Elnovex.NXDL.NCC;

namespace Elnovex.NXDL.NXAnnotation.NIO
{
    [TypeConverter(typeof(ClassConverter))]
    public class NCanvasFileHeader : ICloneable
    {
        /// <summary>
        /// ReadOnly and DisplayName only change how the value is shown in a property grid; code can
        /// still set it.
        /// </summary>
        [DisplayName("NX")]
        [ReadOnly(true)]
        [XmlElement("NX")]
        public int NX { get; set; }

        [DisplayName("NY")]
        [ReadOnly(true)]
        [XmlElement("NY")]
        public int NY { get; set; }

        [DisplayName("좌상단 이미지 좌표(X)")]
        [ReadOnly(true)]
        [XmlElement("ULX")]
        public double ULX { get; set; }

        [DisplayName("좌상단 이미지 좌표(Y)")]
        [ReadOnly(true)]
        [XmlElement("ULY")]
        public double ULY { get; set; }

        [DisplayName("픽셀 사이즈(X)")]
        [ReadOnly(true)]
        [XmlElement("XPixelSize")]
        public double XPixelSize { get; set; }

        [DisplayName("픽셀 사이즈(Y)")]
        [ReadOnly(true)]
        [XmlElement("YPixelSize")]
        public double YPixelSize { get; set; }

        /// <summary>
        /// The serialized text for SR is the enum name PIXEL, GEO or PROJ, or WKT text when the
        /// type is OTHERS. A null SR or any other coordinate type reads as PIXEL.
        /// </summary>
        [Browsable(false)]
        [XmlElement("Projection")]
        public string Projection
        {
            get
            {
                if (null == SR)
                    return nameof(eCoordType.PIXEL);

                if (SR.CoordType == eCoordType.GEO)
                    return nameof(eCoordType.GEO);
                else if (SR.CoordType == eCoordType.PROJ)
                    return nameof(eCoordType.PROJ);
                else if (SR.CoordType == eCoordType.OTHERS)
                {
                    String strWkt = string.Empty;
                    SR.exportToWkt(ref strWkt);
                    return strWkt;
                }
                else
                    return nameof(eCoordType.PIXEL);
            }
            set
            {
                // Only the three plain names map to enum values; any other text is treated as WKT
                // and handed to SR. For example, "GEO" sets CoordType to GEO, while a WKT string
                // sets OTHERS and imports it.
                if (value == nameof(eCoordType.PIXEL) ||
                    value == nameof(eCoordType.GEO) ||
                    value == nameof(eCoordType.PROJ))
                {
                    SR.CoordType = (eCoordType)Enum.Parse(typeof(eCoordType), value);
                }
                else
                {
                    SR.CoordType = eCoordType.OTHERS;
                    SR.importFromWkt(value);
                }
            }
        }

        [Browsable(false)]
        [XmlIgnore]
        public XSpatialReference SR { get; set; }

        [Browsable(false)]
        [XmlElement("FileVersion")]
        public int FileVersion { get; set; }

        /// <summary>
        /// Creating SR here gives the Projection setter an instance to write into on a freshly
        /// built header.
        /// </summary>
        public NCanvasFileHeader()
        {
            FileVersion = 0;
            SR = new XSpatialReference();
        }

        object ICloneable.Clone() => Clone();
        public NCanvasFileHeader Clone()
        {
            var copyHeader = (NCanvasFileHeader)MemberwiseClone();
            foreach (var mem in copyHeader.GetType().GetProperties())
            {
                // MemberwiseClone left reference members shared, so values are read from the
                // source header and replaced on the copy. Arrays get their own copy, and the
                // spatial reference is cloned so the copy does not share SR with the original.
                // Reading Projection here runs its getter, which may export WKT, but its string
                // result stays as MemberwiseClone copied it.
                var value = mem.GetValue(this);

                if (value is Array arrCopy)
                {
                    var cloned = arrCopy.Clone() as Array;
                    mem.SetValue(copyHeader, cloned);
                }
                else if (value is XSpatialReference)
                {
                    var cloned = ((XSpatialReference)value).Clone();
                    mem.SetValue(copyHeader, cloned);
                }
            }
            return copyHeader;
        }

        internal static NCanvasFileHeader ReadXML(String filePath, ref String strError)
        {
            return XMLSerializerEx<NCanvasFileHeader>.DeserializeFromFile(filePath, ref strError);
        }

        internal void WriteXML(String filePath, ref String strError)
        {
            XMLSerializerEx<NCanvasFileHeader>.SerializeToFile(filePath, this, ref strError);
        }
    }
}
