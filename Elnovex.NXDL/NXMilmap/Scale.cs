/*
 * Defines the MilmapScale entries that NXMilmapConfig keeps: a base class whose public fields hold
 * ID, name, type, texture filter, level, CADRG scale, pixel size and a list of data sources, and
 * three subclasses for file-based, FDB and PBP scales. Each subclass adds its own settings as
 * properties and sets their defaults in its constructor, calling the base Dispose and rethrowing
 * if that setup throws. MilmapScaleFDB turns its settings into a Scale element through
 * GetXMLString, which NXMilmapConfig concatenates into its document. Dispose chains from each
 * subclass to the base with the same flag.
 */
using System;
using System.Collections;
using System.Drawing;

namespace Elnovex.NXDL.NXMilmap
{
    public partial class MilmapScale : IDisposable
    {
        /// <summary>
        /// Stays -1 until assigned; the FDB serializer writes it as the ID attribute of the Scale
        /// element.
        /// </summary>
        public int ID;
        public string Name;
        
        /// <summary>
        /// The FDB serializer writes only the first entry, through ToString, and writes nothing at
        /// all for the scale when the list is empty.
        /// </summary>
        public ArrayList arrDataSrc;
        /// <summary>
        /// Defaults to RPF. NXMilmapConfig files a scale under PBP only when this is PBP, so any
        /// other value places the scale in the map list.
        /// </summary>
        public eMilmapScaleSourceType Type;
        public NGR.eTexFilterType TexFilterType;
        public int Level;
        /// <summary>
        /// Null until set; the FDB serializer escapes it into the CADRGScale attribute, and a null
        /// value leaves that attribute empty.
        /// </summary>
        public string CADRGScale;
        public string PixelSize;
        public MilmapScale()
        {
            this.Name = "MilmapScale";
            
            this.arrDataSrc = new ArrayList();
            this.Type = eMilmapScaleSourceType.RPF;
            
            this.TexFilterType = NGR.eTexFilterType.eBilinear;
            this.ID = -1;
            this.Level = -1;
            this.CADRGScale = null;
            this.PixelSize = null;
        }

        ~MilmapScale()
        {
            this.Dispose(false);
        }
        private void ReleaseResources()
        {
            IDisposable disposable = this.arrDataSrc as IDisposable;
            disposable?.Dispose();
            GC.KeepAlive(this);
        }
        /// <summary>
        /// Both branches release the same way, and Dispose() then suppresses the finalizer so the
        /// release is not run a second time.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.ReleaseResources();
            }
            else
            {
                this.ReleaseResources();
            }
        }
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }
    }
    public partial class MilmapScaleFiles : MilmapScale
    {
        
        private string m_Extension;
        private string m_Mode;
        private bool m_StretchByFile;
        private string m_CutType;
        private string m_StretchType;
        private string m_ColorTable;
        private string m_BandIndex;
        private string m_CutMin;
        private string m_CutMax;
        private string m_NullValue;
        
        public string FileExtension
        {
            get
            {
                return m_Extension;
            }
            set
            {
                m_Extension = value;
            }
        }
        public string Mode
        {
            get
            {
                return m_Mode;
            }
            set
            {
                m_Mode = value;
            }
        }
        public bool StretchByFile
        {
            get
            {
                return m_StretchByFile;
            }
            set
            {
                m_StretchByFile = value;
            }
        }
        public string CutType
        {
            get
            {
                return m_CutType;
            }
            set
            {
                m_CutType = value;
            }
        }
        public string StretchType
        {
            get
            {
                return m_StretchType;
            }
            set
            {
                m_StretchType = value;
            }
        }
        public string ColorTable
        {
            get
            {
                return m_ColorTable;
            }
            set
            {
                m_ColorTable = value;
            }
        }
        public string BandIndex
        {
            get
            {
                return m_BandIndex;
            }
            set
            {
                m_BandIndex = value;
            }
        }
        public string CutMin
        {
            get
            {
                return m_CutMin;
            }
            set
            {
                m_CutMin = value;
            }
        }
        public string CutMax
        {
            get
            {
                return m_CutMax;
            }
            set
            {
                m_CutMax = value;
            }
        }
        public string NullValue
        {
            get
            {
                return m_NullValue;
            }
            set
            {
                m_NullValue = value;
            }
        }
        /// <summary>
        /// Only Name changes from the base defaults: every setting starts null and StretchByFile
        /// false, and Type stays RPF from the base constructor.
        /// </summary>
        public MilmapScaleFiles()
        {
            try
            {
                this.m_Extension = null;
                this.Name = "Files";
                this.m_Mode = null;
                this.m_StretchByFile = false;
                this.m_CutType = null;
                this.m_StretchType = null;
                this.m_ColorTable = null;
                this.m_BandIndex = null;
                this.m_CutMin = null;
                this.m_CutMax = null;
                this.m_NullValue = null;
            }
            catch
            {
                base.Dispose(true);
                throw;
            }
        }

        ~MilmapScaleFiles()
        {
            this.Dispose(false);
        }
        private void ReleaseFileResources()
        {
            GC.KeepAlive(this);
        }
        /// <summary>
        /// Runs its own release and then reaches base.Dispose with the same flag through finally,
        /// so the base release stays in the chain even if this step throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    this.ReleaseFileResources();
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                try
                {
                    this.ReleaseFileResources();
                }
                finally
                {
                    base.Dispose(false);
                }
            }
        }
        
        
    }
    public class MilmapScaleFDB : MilmapScale
    {
        
        private string m_GeoNamePath;
        private string m_RoadNamePath;
        private string MapLayerDefinitionKeyword;
        /// <summary>
        /// Cell depth chooses which attributes GetXMLString writes: 0 writes none, 1 writes
        /// CellDepth, and 2 writes CellDepth and SubCellNumber. The sub-cell count defaults to 16
        /// and appears only at depth 2.
        /// </summary>
        private int m_Depth;
        private int m_maxSubCell;
        
        public string GeoNamePath
        {
            get
            {
                return m_GeoNamePath;
            }
            set
            {
                m_GeoNamePath = value;
            }
        }
        public string RoadNamePath
        {
            get
            {
                return m_RoadNamePath;
            }
            set
            {
                m_RoadNamePath = value;
            }
        }
        public string MapLayerDefinition
        {
            get
            {
                return MapLayerDefinitionKeyword;
            }
            set
            {
                MapLayerDefinitionKeyword = value;
            }
        }
        public int CellDepth
        {
            get
            {
                return m_Depth;
            }
            set
            {
                m_Depth = value;
            }
        }
        public int SubCellNumber
        {
            get
            {
                return m_maxSubCell;
            }
            set
            {
                m_maxSubCell = value;
            }
        }
        public MilmapScaleFDB()
        {
            try
            {
                this.m_GeoNamePath = "";
                this.m_RoadNamePath = "";
                this.MapLayerDefinitionKeyword = "";
                this.m_Depth = 0;
                this.m_maxSubCell = 16;
            }
            catch
            {
                base.Dispose(true);
                throw;
            }
        }
        ~MilmapScaleFDB()
        {
            this.Dispose(false);
        }
        /// <summary>
        /// Returns an empty string when there is no data source. Example with ID 5, Name "Files",
        /// CADRGScale null, depth 2, 16 sub-cells, empty paths and the data source "data1": a Scale
        /// element with ID="5" Type="FDB" Name="Files" CADRGScale="" CellDepth="2"
        /// SubCellNumber="16", empty GeoNamePath, RoadNamePath and MapLayerDefinition attributes,
        /// and DataSource text data1.
        /// </summary>
        public override string GetXMLString()
        {
            object[] args;
            if (this.arrDataSrc.Count == 0)
            {
                
                GC.KeepAlive(this);
                return "";
            }
            string cellDepth = "";
            // Any depth other than 0, 1 or 2 matches no case and writes no depth attributes, the
            // same as 0.
            switch (this.m_Depth)
            {
                case 0:
                    break;
                case 1:
                    cellDepth = $" CellDepth=\"{1}\" ";
                    break;
                case 2:
                    {
                        int maxSubCell = this.m_maxSubCell;
                        cellDepth = $" CellDepth=\"{2}\" SubCellNumber=\"{maxSubCell}\" ";
                        break;
                    }
            }
            string keyword = this.MapLayerDefinitionKeyword;
            string roadNamePath = this.m_RoadNamePath;
            string geoNamePath = this.m_GeoNamePath;
            // Values are XML-escaped before insertion, so a quote or '<' in a path or keyword
            // stays inside its attribute.
            string top = $" GeoNamePath=\"{System.Security.SecurityElement.Escape(geoNamePath)}\" RoadNamePath=\"{System.Security.SecurityElement.Escape(roadNamePath)}\" MapLayerDefinition=\"{System.Security.SecurityElement.Escape(keyword)}\" ";
            // args[4] is the raw ID, so the header order is ID, Type, Name, CADRGScale, the depth
            // attributes and then the path attributes. Type is always written as FDB, whatever the
            // Type field holds.
            args = new object[5] { System.Security.SecurityElement.Escape(this.Name), System.Security.SecurityElement.Escape(this.CADRGScale), cellDepth, top, this.ID };
            string xmlScaleHeader = $" ID=\"{args[4]}\" Type=\"FDB\" Name=\"{args[0]}\" CADRGScale=\"{args[1]}\" {args[2]} {args[3]} ";
            // The first data source is converted with ToString and then escaped, so a null first
            // entry gives an empty DataSource element.
            string s = $"<Scale {xmlScaleHeader}><DataSource>{System.Security.SecurityElement.Escape(this.arrDataSrc[0]?.ToString())}</DataSource></Scale>";
            GC.KeepAlive(this);
            return s;
        }
        /// <summary>
        /// Has nothing of its own to release, so both branches only pass the flag on to the base
        /// Dispose.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {

                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                try
                {

                }
                finally
                {
                    base.Dispose(false);
                }
            }
        }
    }
    /// <summary>
    /// A pin-board overlay scale. Its Type is PBP, so NXMilmapConfig sorts it into the PBP list.
    /// </summary>
    public partial class MilmapScalePBP : MilmapScale
    {
        
        /// <summary>
        /// Holds a boxed Color, opaque white by default, typed as ValueType, so a reader must unbox
        /// it as Color; the setter accepts any value type.
        /// </summary>
        private System.ValueType m_TextColor;
        private int m_TextFontSize;
        private int m_MinLevel;
        private int m_MaxLevel;
        
        private string PinToGeoKeyword;
        
        public ValueType RenderColor
        {
            get
            {
                return m_TextColor;
            }
            set
            {
                m_TextColor = value;
            }
        }
        public int FontSize
        {
            get
            {
                return m_TextFontSize;
            }
            set
            {
                m_TextFontSize = value;
            }
        }
        public int MinLevel
        {
            get
            {
                return m_MinLevel;
            }
            set
            {
                m_MinLevel = value;
            }
        }
        public int MaxLevel
        {
            get
            {
                return m_MaxLevel;
            }
            set
            {
                m_MaxLevel = value;
            }
        }
        public string PinTo
        {
            get
            {
                return PinToGeoKeyword;
            }
            set
            {
                PinToGeoKeyword = value;
            }
        }

        /// <summary>
        /// Type must be PBP before the scale is passed to NXMilmapConfig.Add, because Add reads it
        /// then; changing it afterwards makes Remove and GetIdx search the map list. The other
        /// defaults are Name "Files", an empty PinTo, both levels at -1 and FontSize 10.
        /// </summary>
        public MilmapScalePBP()
        {
            try
            {
                this.Name = "Files";
                this.Type = eMilmapScaleSourceType.PBP;
                {
                    string text = "";
                    PinToGeoKeyword = text;
                }
                {
                    this.m_MinLevel = -1;
                    this.m_MaxLevel = -1;
                    ValueType textColor = Color.FromArgb(255, 255, 255, 255);
                    m_TextColor = textColor;
                }
                this.m_TextFontSize = 10;
            }
            catch
            {
                base.Dispose(true);
                throw;
            }
        }
        
        
    }
}
