/*
 * Holds annotation style defaults (colours, line, fill and text styles, font, alignment, size
 * units, point options) as a plain object that round-trips through XML via XMLSerializerEx and
 * shows read-only in a property grid. WriteXML and ReadXML validate the path and extension before
 * handing off to the serializer and report problems through a ref error string. ToARGB turns a WPF
 * Color into a comma-separated string. ClassConverter lets a property grid expand the object into
 * its properties.
 */
namespace Elnovex.NXDL.NXAnnotation
{
    using System;
    using System.ComponentModel;
    using System.IO;
    using System.Reflection;
    using System.Windows.Media;
    using System.Xml.Serialization;
    using Elnovex.NXDL.NXAnnotation.NIO;

    /// <summary>
    /// ClassConverter makes the object expandable in a property grid; every property also carries
    /// ReadOnly(true), so values show there but cannot be edited.
    /// </summary>
    [TypeConverter(typeof(ClassConverter))]
    public class NAnnoationConfig : System.ICloneable
    {
        [DisplayName("LineColor")]
        [ReadOnly(true)]
        [XmlElement("LineColor")]
        public string LineColor { get; set; }

        [DisplayName("ForeColor")]
        [ReadOnly(true)]
        [XmlElement("ForeColor")]
        public string ForeColor { get; set; }

        [DisplayName("BackColor")]
        [ReadOnly(true)]
        [XmlElement("BackColor")]
        public string BackColor { get; set; }

        [DisplayName("TextColor")]
        [ReadOnly(true)]
        [XmlElement("TextColor")]
        public string TextColor { get; set; }

        [DisplayName("TextBackColor")]
        [ReadOnly(true)]
        [XmlElement("TextBackColor")]
        public string TextBackColor { get; set; }

        [DisplayName("LineStyle")]
        [ReadOnly(true)]
        [XmlElement("LineStyle")]
        public string LineStyle { get; set; }

        [DisplayName("FillStyle")]
        [ReadOnly(true)]
        [XmlElement("FillStyle")]
        public string FillStyle { get; set; }

        [DisplayName("TextStyle")]
        [ReadOnly(true)]
        [XmlElement("TextStyle")]
        public string TextStyle { get; set; }

        /// <summary>
        /// Each XmlElement name sets the tag written and read. IsDrawBorder, IsDrawFill, IsBold,
        /// IsItalic, IsUnderline and IsStrikethrough are stored without the Is prefix. Renaming a
        /// property keeps old files readable only if its XmlElement name stays the same.
        /// </summary>
        [DisplayName("DrawBorder")]
        [ReadOnly(true)]
        [XmlElement("DrawBorder")]
        public bool IsDrawBorder { get; set; }

        [DisplayName("DrawFill")]
        [ReadOnly(true)]
        [XmlElement("DrawFill")]
        public bool IsDrawFill { get; set;}

        [DisplayName("LineThick")]
        [ReadOnly(true)]
        [XmlElement("LineThick")]
        public double LineThick { get; set; }

        [DisplayName("DefaultFontSize")]
        [ReadOnly(true)]
        [XmlElement("DefaultFontSize")]
        public double DefaultFontSize { get; set; }

        [DisplayName("DefaultFontFamily")]
        [ReadOnly(true)]
        [XmlElement("DefaultFontFamily")]
        public string DefaultFontFamily { get; set; }

        [DisplayName("Bold")]
        [ReadOnly(true)]
        [XmlElement("Bold")]
        public bool IsBold { get; set; }

        [DisplayName("Italic")]
        [ReadOnly(true)]
        [XmlElement("Italic")]
        public bool IsItalic { get; set; }

        [DisplayName("Underline")]
        [ReadOnly(true)]
        [XmlElement("Underline")] 
        public bool IsUnderline { get; set; }

        [DisplayName("Strikethrough")]
        [ReadOnly(true)]
        [XmlElement("Strikethrough")]
        public bool IsStrikethrough { get; set; }

        [DisplayName("HorizontalAlignment")]
        [ReadOnly(true)]
        [XmlElement("HorizontalAlignment")]
        public string HorizontalAlignment { get; set; }

        [DisplayName("VerticalAlignment")]
        [ReadOnly(true)]
        [XmlElement("VerticalAlignment")]
        public string VerticalAlignment { get; set; }

        [DisplayName("UseSizeUnit")]
        [ReadOnly(true)]
        [XmlElement("UseSizeUnit")]
        public bool UseSizeUnit { get; set; }

        [DisplayName("TextSizeUnit")]
        [ReadOnly(true)]
        [XmlElement("TextSizeUnit")]
        public double TextSizeUnit { get; set; }

        [DisplayName("ThickUnit")]
        [ReadOnly(true)]
        [XmlElement("ThickUnit")]
        public double ThickUnit { get; set; }

        [DisplayName("PointSizeUnit")]
        [ReadOnly(true)]
        [XmlElement("PointSizeUnit")]
        public double PointSizeUnit { get; set; }

        [DisplayName("IndexMapColor")]
        [ReadOnly(true)]
        [XmlElement("IndexMapColor")]
        public string IndexMapColor { get; set; }

        [DisplayName("PointType")]
        [ReadOnly(true)]
        [XmlElement("PointType")]
        public string PointType { get; set; }

        [DisplayName("PointSize")]
        [ReadOnly(true)]
        [XmlElement("PointSize")]
        public int PointSize { get; set; }

        [DisplayName("ArmyMarkPath")]
        [ReadOnly(true)]
        [XmlElement("ArmyMarkPath")]
        public string ArmyMarkPath { get; set; }

        object System.ICloneable.Clone()
        {
            return Clone();
        }

        /// <summary>
        /// MemberwiseClone copies every property value. The loop then replaces any array-valued
        /// property with a copy of the array so the two objects do not share it. All properties
        /// shown are strings or value types, so the memberwise copy alone already separates them.
        /// </summary>
        public NAnnoationConfig Clone()
        {
            NAnnoationConfig self = (NAnnoationConfig)this.MemberwiseClone();

            foreach (var prop in self.GetType().GetProperties())
            {
                var val = prop.GetValue(this);
                if (val is Array)
                {
                    var clone = (val as Array).Clone() as Array;
                    prop.SetValue(self, clone);
                }
            }
            return self;
        }

        /// <summary>
        /// Checks run in order: empty path, null config, then extension. The first failure sets
        /// strError and returns false before any file is written. The extension test ignores case,
        /// so .xml and .Xml pass and a path with no extension fails.
        /// </summary>
        public static bool WriteXML(NAnnoationConfig annConfig, string filePath, ref string strError)
        {
            strError = string.Empty;

            if (string.IsNullOrEmpty(filePath))
            {
                strError = ("Input file error.");
                return false;
            }

            if (annConfig == null)
            {
                strError = ("메타정보 입력 오류");
                return false;
            }

            string extension = System.IO.Path.GetExtension(filePath);
            if (extension.ToUpper().CompareTo(".XML") != 0)
            {
                strError = "XML 파일을 입력하세요.";
                return false;
            }

            // Success is decided only by strError still being empty after this call; strError was
            // reset to empty at the start, so any message the serializer leaves means failure.
            XMLSerializerEx<NAnnoationConfig>.SerializeToFile(filePath, annConfig, ref strError);

            if (strError == string.Empty)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Returns null with a message for a non-.xml extension (any case) or a missing file, and
        /// otherwise returns what the deserializer gives; strError keeps its incoming value unless
        /// one of these checks or the deserializer sets it.
        /// </summary>
        public static NAnnoationConfig ReadXML(string filePath, ref string strError)
        {

            string extension = System.IO.Path.GetExtension(filePath);
            if (extension.ToUpper().CompareTo(".XML") != 0)
            {
                strError = ("XML 포맷이 아닙니다.");
                return null;
            }

            if(!File.Exists(filePath))
            {
                strError = ("XML 이 없습니다.");
                return null;
            }

            return XMLSerializerEx<NAnnoationConfig>.DeserializeFromFile(filePath, ref strError);
        }

        /// <summary>
        /// Output order is R,G,B,A. An opacity in [0, 1) replaces the alpha: R=10, G=20, B=30 with
        /// opacity 0.5 gives A=(byte)127.5=127, so "10,20,30,127". The default -1, or any value of
        /// 1 or more, keeps the colour's own alpha.
        /// </summary>
        public static string ToARGB(Color clr, double opacity = -1)
        {
            byte A = clr.A, R = clr.R, G = clr.G, B = clr.B;

            if ((opacity >= 0) && (opacity < 1))
            {
                A = (byte)(opacity * 255);
            }

            return R.ToString() + "," + G.ToString() + "," + B.ToString() + "," + A.ToString();
        }
    }

    /// <summary>
    /// Reporting GetPropertiesSupported as true and returning the value's own descriptors, filtered
    /// by the given attributes, lets a property grid show the object as an expandable node.
    /// </summary>
    class ClassConverter : TypeConverter
    {
        public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, System.Attribute[] filter)
        {
            return TypeDescriptor.GetProperties(value, filter);
        }

        public override bool GetPropertiesSupported(ITypeDescriptorContext context)
        {
            return true;
        }
    }
}
