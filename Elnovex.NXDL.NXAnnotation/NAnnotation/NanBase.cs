/*
 * Holds an ordered list of annotation layers together with their combined 3D extent, a spatial
 * reference, three size units and optional image-enhancement settings, and saves or loads the
 * whole set as a zip package. Layers added through the Add, Set and Insert methods get this object
 * as their ParentBase, and the remove methods clear it. CalcRange asks each layer to recompute its
 * extent and folds the results into the min/max fields, and HitTest and Save call it first so they
 * work on current extents. Save writes Contents.nvml, an optional Enhance.xml and copies of the
 * referenced files into a temporary folder and zips it. Load extracts such a package into a new
 * temporary folder, resets state and rebuilds the layers from the XML.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Xml;

using Elnovex.NXDL.NCC;
using Elnovex.NXDL.NXAnnotation.NIO;

namespace Elnovex.NXDL.NXAnnotation.NAnnotation
{
    /// <summary>
    /// Index 0 is the head and the last index is the tail; HitTest checks from the tail toward the
    /// head, so a later layer wins when several layers hit.
    /// </summary>
    public class NanBase : NList<NanLayer>, IDisposable
    {
        /// <summary>
        /// Load first resets this to "NanBase", then overwrites it with the root's name attribute,
        /// which is an empty string when the attribute is missing.
        /// </summary>
        protected string _name;
        /// <summary>
        /// Extent over all layers. The constructor and CalcRange start the mins at double.MaxValue
        /// and the maxes at -double.MaxValue, so the first layer's values always replace them; with
        /// no layers they stay that way.
        /// </summary>
        protected double _minx;
        protected double _miny;
        protected double _minz;
        protected double _maxx;
        protected double _maxy;
        protected double _maxz;
        /// <summary>
        /// Load sets this field directly without touching the layers; only the Hide setter pushes
        /// the value down to each layer.
        /// </summary>
        protected bool _hide;

        /// <summary>
        /// Optional. Save writes Enhance.xml only when this is non-null, and Load replaces it only
        /// when the package contains Enhance.xml, so otherwise the previous value is kept.
        /// </summary>
        protected NCanvasFileImageEnhance _enhance;

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
        /// <summary>
        /// Outside assemblies can read these but not set them, and CalcRange overwrites all six
        /// from the layers anyway.
        /// </summary>
        public double Minx { get { return _minx; } internal set { _minx = value; } }
        public double Miny { get { return _miny; } internal set { _miny = value; } }
        public double Minz { get { return _minz; } internal set { _minz = value; } }
        public double Maxx { get { return _maxx; } internal set { _maxx = value; } }
        public double Maxy { get { return _maxy; } internal set { _maxy = value; } }
        public double Maxz { get { return _maxz; } internal set { _maxz = value; } }
        /// <summary>
        /// Saved with four decimals as the thickUnit, textSizeUnit and PointSIzeUnit elements; Load
        /// resets them to 0 and leaves 0 when an element is absent.
        /// </summary>
        public double ThickUnit { get; set; }
        public double TextSizeUnit { get; set; }
        public double PointSizeUnit { get; set; }
        public bool Hide
        {
            get { return _hide; }
            set
            {
                // Setting Hide copies the value to every layer, overriding whatever hide state
                // each layer had.
                _hide = value;
                NanLayer layer = null;
                for (int i = 0; i < this.Count; i++)
                {
                    layer = this[i] as NanLayer;
                    if (layer == null)
                        continue;

                    layer.Hide = _hide;
                }
            }
        }

        /// <summary>
        /// Dispose disposes this and sets it to null, so Save and Load must not be called after
        /// Dispose.
        /// </summary>
        protected XSpatialReference _sr = new XSpatialReference();
        public XSpatialReference Sr
        {
            get { return _sr; }
            set { _sr = value; }
        }

        public NCanvasFileImageEnhance ImageEnhance
        {
            get { return _enhance; }
            set { _enhance = value; }
        }

        /// <summary>
        /// Path of Contents.nvml inside the folder the last Load extracted to; the next Load and
        /// the finalizer delete that folder.
        /// </summary>
        private string _xmlFilePath = string.Empty;

        public NanBase()
        {
            _minx = _miny = _minz = double.MaxValue;
            _maxx = _maxy = _maxz = -double.MaxValue;

            _hide = false;
        }

        /// <summary>
        /// Dispose suppresses this finalizer, so the folder cleanup here happens only for instances
        /// that were never disposed.
        /// </summary>
        ~NanBase()
        {
            RemoveLayerAll();

            if (!string.IsNullOrEmpty(_xmlFilePath))
            {
                string strPathFolder = Path.GetDirectoryName(_xmlFilePath);
                DirectoryInfo diPathFolder = new DirectoryInfo(strPathFolder);
                if (diPathFolder.Exists)
                {
                    Nan.RemoveTemporaryFolder(strPathFolder);
                }
            }

            // With disposing false, Dispose only marks the object disposed; Sr and the list are
            // not touched from the finalizer.
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private bool _disposed = false;
        protected virtual void Dispose(bool disposing)
        {
            // The _disposed flag turns repeated calls into no-ops.
            if (!_disposed)
            {
                if (disposing)
                {
                    if (Sr != null)
                    {
                        Sr.Dispose();
                        Sr = null;
                    }

                    this.Clear();
                }

                _disposed = true;
            }
        }

        public void AddHead(NanLayer layer)
        {
            // A null layer is ignored, so none of the Add, Set or Insert methods puts null into
            // the list.
            if (layer == null) return;

            layer.ParentBase = this;
            this.Insert(0, layer);
        }

        public void AddTail(NanLayer layer)
        {
            if (layer == null) return;

            layer.ParentBase = this;
            this.Add(layer);
        }

        public void SetAt(int nIndex, NanLayer layer)
        {
            // An out-of-range index or a null layer returns without any change; the replaced layer
            // keeps its ParentBase pointing here.
            if (nIndex < 0 || nIndex >= this.Count) return;
            if (layer == null) return;
            layer.ParentBase = this;

            this[nIndex] = layer;
        }

        public void InsertLayer(int nIndex, NanLayer layer)
        {
            // Unlike SetAt, nIndex may equal Count, which appends: with 3 layers, indexes 0
            // through 3 are accepted.
            if (nIndex < 0 || nIndex > this.Count) return;
            if (layer == null) return;
            layer.ParentBase = this;
            this.Insert(nIndex, layer);
        }

        public void RemoveLayerAll()
        {
            NanLayer layer = null;
            // Every layer's ParentBase is cleared before the list is emptied; Load and the
            // finalizer rely on this.
            for (int i = this.Count - 1; i >= 0; i--)
            {
                layer = this[i] as NanLayer;
                if (layer == null) continue;

                layer.ParentBase = null;
            }
            this.Clear();
        }

        public bool RemoveLayer(NanLayer layer)
        {
            if (layer == null) return false;
            layer.ParentBase = null;
            // Returns the result of List.Remove, which is false when the layer was not in the
            // list.
            return this.Remove(layer);

        }

        public void RemoveLayer(int nIndex)
        {
            // An out-of-range index is ignored without any error.
            if (nIndex < 0 || nIndex >= this.Count) return;
            this[nIndex].ParentBase = null;
            this.RemoveAt(nIndex);
        }

        /// <summary>
        /// Uses the stored extents as they are, without calling CalcRange. For example, x from 10
        /// to 30 gives cx 20; with no layers after CalcRange the sentinels give (MaxValue +
        /// -MaxValue) / 2 = 0.
        /// </summary>
        public void GetCenter(ref double cx, ref double cy, ref double cz)
        {
            cx = (_minx + _maxx) / 2.0;
            cy = (_miny + _maxy) / 2.0;
            cz = (_minz + _maxz) / 2.0;
        }

        public void CalcRange()
        {
            // For example, layers with x ranges 5..8 and 2..6 give Minx 2 and Maxx 8.
            _minx = _miny = _minz = double.MaxValue;
            _maxx = _maxy = _maxz = -double.MaxValue;

            NanLayer layer = null;
            for (int i = 0; i < this.Count; i++)
            {
                layer = this[i] as NanLayer;
                if (layer == null) continue;
                layer.CalcRange();

                _minx = _minx < layer.Minx ? _minx : layer.Minx;
                _miny = _miny < layer.Miny ? _miny : layer.Miny;
                _minz = _minz < layer.Minz ? _minz : layer.Minz;
                _maxx = _maxx > layer.Maxx ? _maxx : layer.Maxx;
                _maxy = _maxy > layer.Maxy ? _maxy : layer.Maxy;
                _maxz = _maxz > layer.Maxz ? _maxz : layer.Maxz;
            }
        }

        public NanObj HitTest(XVertex3d vt, double wpp, ref XHitFlag hit)
        {
            // When hidden, hit is set to no-hit and null is returned without asking any layer.
            if (_hide)
            {
                hit.Flag = eHitFlag.NVC2_HIT_NONE;
                hit.Index = -1;

                return null;
            }

            // Extents, including each layer's, are recomputed before the layers are tested; hit is
            // passed through to each layer, so its final content comes from the layers.
            CalcRange();

            NanObj obj = null;
            //descending
            for (int i = this.Count - 1; i >= 0; i--)
            {
                obj = this[i].HitTest(vt, wpp, ref hit);
                if (obj != null)
                {
                    return obj;
                }
            }

            return null;
        }
        public void Normalize(double sfX0, double sfX1, double sfY0, double sfY1)
        {
            // Passes the four values to every layer; this object's own extents stay unchanged
            // until the next CalcRange.
            for (int i = this.Count - 1; i >= 0; i--)
            {
                this[i].Normalize(sfX0, sfX1, sfY0, sfY1);
            }
        }

        /// <summary>
        /// NVML 파일 내에서 참조하는 파일들만 추출함.
        /// </summary>
        private void GetResources(ref List<string> resList)
        {
            NanLayer layer = null;
            NanObj obj = null;

            // Every object of every layer appends to resList; entries are not de-duplicated here.
            for (int i = 0; i < this.Count; i++)
            {
                layer = this[i] as NanLayer;
                if (layer == null) continue;

                for (int j = 0; j < layer.Count; j++)
                {
                    obj = layer[j] as NanObj;
                    if (obj == null) continue;
                    obj.GetResources(ref resList);
                }
            }
        }

        /// <summary>
        /// Used as the XML root element name and as the name Load starts from.
        /// </summary>
        public static string ToObjectString()
        {
            return "NanBase";
        }

        /// <summary>
        /// Returns false with strError set when a resource copy or the zip step fails; errors from
        /// writing the XML or creating folders are not caught here.
        /// </summary>
        public bool Save(string strFilePath, ref string strError)
        {
            CalcRange();
            XmlDocument doc = new XmlDocument();
            XmlElement elemRoot = doc.CreateElement(ToObjectString());
            elemRoot.SetAttribute("Version", "NVC2.0");
            elemRoot.SetAttribute("name", _name);
            elemRoot.SetAttribute("Hide", _hide.ToString());

            string strTemp = string.Empty;

            // Geographic degrees get twelve decimals and other units get four: 127.5 is written as
            // 127.500000000000 or 127.5000. Only x and y are written, and Load recomputes the
            // extents with CalcRange anyway.
            if (_sr.IsGeographic())
            {
                strTemp = string.Format("{0:f12}", _minx);
                elemRoot.SetAttribute("minx", strTemp);

                strTemp = string.Format("{0:f12}", _maxx);
                elemRoot.SetAttribute("maxx", strTemp);

                strTemp = string.Format("{0:f12}", _miny);
                elemRoot.SetAttribute("miny", strTemp);

                strTemp = string.Format("{0:f12}", _maxy);
                elemRoot.SetAttribute("maxy", strTemp);
            }
            else
            {
                strTemp = string.Format("{0:f4}", _minx);
                elemRoot.SetAttribute("minx", strTemp);

                strTemp = string.Format("{0:f4}", _maxx);
                elemRoot.SetAttribute("maxx", strTemp);

                strTemp = string.Format("{0:f4}", _miny);
                elemRoot.SetAttribute("miny", strTemp);

                strTemp = string.Format("{0:f4}", _maxy);
                elemRoot.SetAttribute("maxy", strTemp);
            }

            XmlElement elemSpatial = doc.CreateElement("ProjectionWKT");
            string strWKT = "";
            // Load imports this text, or sets the coordinate type to unknown when the element is
            // missing or empty.
            _sr.exportToWkt(ref strWKT);
            elemSpatial.InnerText = strWKT;
            elemRoot.AppendChild(elemSpatial);
            XmlElement elemThickUnit = doc.CreateElement("thickUnit");
            strTemp = string.Format("{0:f4}", ThickUnit);
            elemThickUnit.InnerText = strTemp;
            elemRoot.AppendChild(elemThickUnit);

            XmlElement elemTextSizeUnit = doc.CreateElement("textSizeUnit");
            strTemp = string.Format("{0:f4}", TextSizeUnit);
            elemTextSizeUnit.InnerText = strTemp;
            elemRoot.AppendChild(elemTextSizeUnit);

            // The element name PointSIzeUnit must match exactly what Load selects.
            XmlElement elemPointSizeUnit = doc.CreateElement("PointSIzeUnit");
            strTemp = string.Format("{0:f4}", PointSizeUnit);
            elemPointSizeUnit.InnerText = strTemp;
            elemRoot.AppendChild(elemPointSizeUnit);
            NanLayer layer = null;
            for (int i = 0; i < this.Count; i++)
            {
                layer = this[i] as NanLayer;
                if (layer == null) continue;
                XmlElement elemLayer = layer.GenerateXMLElem(doc);
                // Layers that produce no element are left out of the file.
                if (elemLayer != null) elemRoot.AppendChild(elemLayer);
            }

            doc.AppendChild(elemRoot);
            XmlDeclaration xmldecl = doc.CreateXmlDeclaration("1.0", "UTF-8", null);
            doc.InsertBefore(xmldecl, elemRoot);

            string strError2 = string.Empty;
            // The folder is named after the target file plus a timestamp, e.g. map.nvmz gives
            // map_<timestamp> under the temp path; any leftover folder with that name is deleted
            // first, so the package holds only this save's files.
            string strSuffix = DateTime.Now.ToString("yyyyMMddhhmmss");
            string strTempPath = Xfn.GetTempPathA();
            string strFileName = Path.GetFileNameWithoutExtension(strFilePath) + "_" + strSuffix;
            string strResDataFolderPath = Path.Combine(strTempPath, strFileName);
            string strXMLPath = Path.Combine(strResDataFolderPath, "Contents.nvml");
            DirectoryInfo diTempPath = new DirectoryInfo(strResDataFolderPath);

            Nan.RemoveTemporaryFolder(strResDataFolderPath);
            if (!diTempPath.Exists)
            {
                diTempPath.Create();
            }

            // Contents.nvml and Enhance.xml sit at the folder root, which is where DecompressNVMZ
            // expects them after extraction.
            doc.Save(strXMLPath);
            if (ImageEnhance != null)
            {
                ImageEnhance.WriteXML(Path.Combine(strResDataFolderPath, "Enhance.xml"), ref strError);
            }

            List<string> resList = new List<string>();
            GetResources(ref resList);
            string strDataFolderPath = Path.Combine(strResDataFolderPath, "Datas");
            DirectoryInfo diDataFolder = new DirectoryInfo(strDataFolderPath);
            Nan.RemoveTemporaryFolder(strDataFolderPath);
            if (!diDataFolder.Exists)
            {
                diDataFolder.Create();
            }

            // Each resource is copied into Datas under its file name only, so Datas stays flat;
            // the first failed copy stops Save and leaves the temporary folder in place.
            for (int i = 0; i < resList.Count; i++)
            {
                string strPathOut = Path.Combine(strDataFolderPath, Path.GetFileName(resList[i]));
                if (!Nan.FileCopy(resList[i], strPathOut, ref strError2))
                {
                    strError = string.Format("Can't copy file {0} to {1}\r\n{2}", resList[i], strPathOut, strError2);
                    return false;
                }
            }

            // An existing file at strFilePath is replaced, and any exception message is returned
            // in strError.
            bool bRet = this.CompressToNVMZ(strResDataFolderPath, strFilePath, ref strError);
            // The temporary folder is removed only after the zip step succeeds.
            if (bRet)
            {
                Nan.RemoveTemporaryFolder(strResDataFolderPath);
            }

            return bRet;
        }

        /// <summary>
        /// Returns false when extraction fails, the root element is missing or the Version differs;
        /// parse errors from XmlDocument.Load or Convert propagate as exceptions.
        /// </summary>
        public bool Load(string strFilePath, ref string strError)
        {
            // Both paths are replaced by DecompressNVMZ with locations inside the extraction
            // folder.
            string strPathOfXMLFile = strFilePath;
            string strPathOfEnhanceXMLFile = strFilePath;
            if (!DecompressNVMZ(strFilePath, ref strPathOfXMLFile, ref strPathOfEnhanceXMLFile, ref strError))
            {
                return false;
            }

            // Each Load extracts into a new folder, so the folder from the previous load is
            // removed once the new package has been extracted.
            if (!string.IsNullOrEmpty(_xmlFilePath))
            {
                string strPathFolder = Path.GetDirectoryName(_xmlFilePath);
                DirectoryInfo diPathFolder = new DirectoryInfo(strPathFolder);
                if (diPathFolder.Exists)
                {
                    Nan.RemoveTemporaryFolder(strPathFolder);
                }
            }

            if (!string.IsNullOrEmpty(strPathOfEnhanceXMLFile))
            {
                ImageEnhance = NCanvasFileImageEnhance.ReadXML(strPathOfEnhanceXMLFile, ref strError);
            }

            _xmlFilePath = strPathOfXMLFile;

            //Delete elements in the internal buffer.
            RemoveLayerAll();

            //Delete the info of the document object.
            _sr.CoordType = eCoordType.NC_GCS_UNKNOWN;
            // CalcRange at the end replaces these extents once the layers are read; an early
            // return leaves them as set here.
            _minx = _miny = _minz = double.MinValue;
            _maxx = _maxy = _maxz = double.MaxValue;
            _hide = false;

            _name = ToObjectString();
            ThickUnit = 0;
            TextSizeUnit = 0;
            PointSizeUnit = 0;

            //All XML info is stored in the buffer of the XMLDOM object.
            NXmlDocument doc = new NXmlDocument();
            // With XmlResolver set to null, the document resolves no external resources such as
            // DTDs while loading.
            doc.XmlResolver = null;

            doc.Load(strPathOfXMLFile);
            doc.FilePath = strPathOfXMLFile;
            // Called on the document node, this finds the root only if it is named NanBase.
            XmlElement elemRoot = doc.SelectSingleNode(ToObjectString()) as XmlElement;
            if (elemRoot == null) return false;

            string strTemp = string.Empty;
            if (elemRoot.GetAttribute("Version") != "NVC2.0")
            {
                strError = "NVML file version is not valid.";
                return false;
            }

            _name = elemRoot.GetAttribute("name");

            strTemp = elemRoot.GetAttribute("Hide");
            // Accepts True or False in any letter case, as written by bool.ToString in Save; a
            // missing attribute gives an empty string, which makes Convert.ToBoolean throw
            // FormatException.
            _hide = System.Convert.ToBoolean(strTemp);

            XmlElement elemSpatial = elemRoot.SelectSingleNode("ProjectionWKT") as XmlElement;
            if (elemSpatial == null)
            {
                _sr.CoordType = eCoordType.NC_GCS_UNKNOWN;
            }
            else
            {
                string wkt = elemSpatial.InnerText;
                if (string.IsNullOrEmpty(wkt))
                {
                    _sr.CoordType = eCoordType.NC_GCS_UNKNOWN;
                }
                else
                {
                    _sr.importFromWkt(wkt);
                }
            }

            XmlElement elemThickUnit = elemRoot.SelectSingleNode("thickUnit") as XmlElement;
            if (elemThickUnit != null)
            {
                strTemp = elemThickUnit.InnerText;
                ThickUnit = System.Convert.ToDouble(strTemp);
            }

            XmlElement elemTextSizeUnit = elemRoot.SelectSingleNode("textSizeUnit") as XmlElement;
            if (elemTextSizeUnit != null)
            {
                strTemp = elemTextSizeUnit.InnerText;
                TextSizeUnit = System.Convert.ToDouble(strTemp);
            }

            XmlElement elemPointSizeUnit = elemRoot.SelectSingleNode("PointSIzeUnit") as XmlElement;
            if (elemPointSizeUnit != null)
            {
                strTemp = elemPointSizeUnit.InnerText;
                PointSizeUnit = System.Convert.ToDouble(strTemp);
            }

            // Only direct children named after NanLayer.ToObjectString are read, in document
            // order, so the layer order matches Save. A layer whose LoadFromXMLElem fails is
            // skipped and the rest still load.
            XmlNodeList listLayer = elemRoot.SelectNodes(NanLayer.ToObjectString());
            XmlElement elemLayer = null;

            for (int i = 0; i < listLayer.Count; i++)
            {
                elemLayer = listLayer[i] as XmlElement;
                if (elemLayer == null) continue;

                NanLayer layer = new NanLayer();
                if (layer != null)
                {
                    if (!layer.LoadFromXMLElem(elemLayer))
                    {
                        layer = null;
                    }

                    if (layer != null)
                    {
                        AddTail(layer);
                    }
                }
            }

            // The final extents come from the loaded layers, not from the minx and maxx
            // attributes.
            CalcRange();

            return true;
        }

        /// <summary>
        /// folder to zip
        /// </summary>
        private bool CompressToNVMZ(string strDataFolder, string strZipFile, ref string strError)
        {
            try
            {
                if (File.Exists(strZipFile))
                {
                    File.Delete(strZipFile);
                }
                // CreateFromDirectory stores the folder's contents at the archive root without the
                // folder itself, giving entries such as Contents.nvml and Datas/...; it throws if
                // the target exists, which is why the file is deleted first.
                ZipFile.CreateFromDirectory(strDataFolder, strZipFile);
            }
            catch (Exception ex)
            {
                strError = ex.Message;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Extracts into a new folder under the temp path named after the zip plus a timestamp down
        /// to fractions of a second, and returns the expected paths of Contents.nvml and
        /// Enhance.xml in it; these output paths are assigned even when extraction then fails.
        /// </summary>
        private bool DecompressNVMZ(string strZIPFile, ref string strXMLPathOut, ref string strEnhanceXMLPathOut, ref string strError)
        {
            string strTempPath = Xfn.GetTempPathA();
            string strSuffix = DateTime.Now.ToString("yyyyMMddhhmmssffff");
            string strFileName = Path.GetFileNameWithoutExtension(strZIPFile) + "_" + strSuffix;
            string strResDataFolderPath = Path.Combine(strTempPath, strFileName);
            strXMLPathOut = Path.Combine(strResDataFolderPath, "Contents.nvml");
            strEnhanceXMLPathOut = Path.Combine(strResDataFolderPath, "Enhance.xml");

            try
            {
                ZipFile.ExtractToDirectory(strZIPFile, strResDataFolderPath);
                // A missing Enhance.xml is reported as an empty path, which Load uses to skip
                // reading enhancement settings. Contents.nvml is not checked here, so a missing
                // one fails later in XmlDocument.Load.
                if (!File.Exists(strEnhanceXMLPathOut))
                {
                    strEnhanceXMLPathOut = string.Empty;
                }
            }
            catch (Exception ex)
            {
                strError = ex.Message;
                return false;
            }

            return true;
        }
    }
}
