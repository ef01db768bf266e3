/*
 * Holds the Milmap configuration that is serialized to an XMilmap XML document. It keeps two
 * ordered lists of MilmapScale objects, one for PBP scales and one for every other scale type,
 * plus default dataset names, the FDB style and symbol paths, FACC show and hide strings, and a
 * keyword-to-file map of FDB layer definitions. Add, Remove and GetIdx choose the list from each
 * scale's Type, while the index-based methods address one list directly. GetXMLString builds the
 * document from the global FDB block, then each map scale's own XML, then each PBP scale's XML.
 * The constructor creates both lists and the dictionary and sets both defaults to empty strings.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Elnovex.NXDL.NXMilmap
{
    public   class NXMilmapConfig : IDisposable
    {
        

        private string m_FDBMapStyleFile;
        private string m_FDBMapSymbolPath;
        private string m_FDBFACCShow;
        private string m_FDBFACCHide;

        /// <summary>
        /// Default dataset names, written as the DefaultDataset attribute of the MapScales and
        /// PBPScales elements.
        /// </summary>
        private string defaultScalesMap;
        private string defaultScalesPBP;

        /// <summary>
        /// Scales in insertion order; that order is the index used by the ...At methods and by
        /// GetIdx, and it is the order in which the scales appear in the XML.
        /// </summary>
        private ArrayList arrScalesMap;
        private ArrayList arrScalesPBP;
        /// <summary>
        /// Maps a layer keyword to a file path. Each entry becomes a MapLayerDefinition element,
        /// and the dictionary being non-empty is what makes GetXMLStringGlobalFDB emit the Global
        /// FDB block at all.
        /// </summary>
        private Dictionary<string, string> dicFDBMapLayerDefinition;

        /// <summary>
        /// A PBP scale goes to the PBP list and any other type goes to the map list. No duplicate
        /// check is made, so adding the same scale twice lists it twice and serializes it twice.
        /// Returns false only for a null scale or a missing list.
        /// </summary>
        public bool Add(MilmapScale scale)
        {
            if (scale == null)
            {
                return false;
            }
            if (this.arrScalesPBP == null)
            {
                return false;
            }
            if (this.arrScalesMap == null)
            {
                return false;
            }
            if (scale.Type == eMilmapScaleSourceType.PBP)
            {
                this.arrScalesPBP.Add(scale);
            }
            else
            {
                this.arrScalesMap.Add(scale);
            }
            // Keeps this object reachable up to here so its finalizer cannot run while a list is
            // being changed; the same call ends the other methods for the same reason.
            GC.KeepAlive(this);
            return true;
        }
        /// <summary>
        /// Removes the first entry equal to scale from the list its Type selects, and returns true
        /// even when the scale was not in that list; call GetIdx first when the outcome matters. A
        /// scale whose Type changed after Add is searched for in the other list and is not found.
        /// </summary>
        public bool Remove(MilmapScale scale)
        {
            if (scale == null)
            {
                return false;
            }
            if (this.arrScalesPBP == null)
            {
                return false;
            }
            if (this.arrScalesMap == null)
            {
                return false;
            }
            if (scale.Type == eMilmapScaleSourceType.PBP)
            {
                this.arrScalesPBP.Remove(scale);
            }
            else
            {
                this.arrScalesMap.Remove(scale);
            }
            GC.KeepAlive(this);
            return true;
        }
        /// <summary>
        /// The index is bounds-checked: with 3 map scales, 0 to 2 removes the entry and shifts
        /// later ones down by one, while -1 or 3 returns false and leaves the list unchanged.
        /// </summary>
        public bool RemoveMapScaleAt(int nIdx)
        {
            if (this.arrScalesMap == null)
            {
                return false;
            }
            if (nIdx >= 0 && nIdx < this.arrScalesMap.Count)
            {
                this.arrScalesMap.RemoveAt(nIdx);
                GC.KeepAlive(this);
                return true;
            }
            else
            {
                GC.KeepAlive(this);
                return false;
            }
        }
        public bool RemovePBPScaleAt(int nIdx)
        {
            if (this.arrScalesPBP == null)
            {
                return false;
            }
            if (nIdx >= 0 && nIdx < this.arrScalesPBP.Count)
            {
                this.arrScalesPBP.RemoveAt(nIdx);
                GC.KeepAlive(this);
                return true;
            }
            else
            {
                GC.KeepAlive(this);
                return false;
            }
        }
        /// <summary>
        /// Returns null for an index outside 0 to Count-1 instead of throwing, so a null result
        /// means either out of range or no list.
        /// </summary>
        public MilmapScale GetMapScaleAt(int nIdx)
        {
            if (this.arrScalesMap == null)
            {
                return null;
            }
            if (nIdx >= 0 && nIdx < this.arrScalesMap.Count)
            {
                MilmapScale result = (MilmapScale)this.arrScalesMap[nIdx];
                GC.KeepAlive(this);
                return result;
            }
            else
            {
                GC.KeepAlive(this);
                return null;
            }
        }
        public MilmapScale GetPBPScaleAt(int nIdx)
        {
            if (this.arrScalesPBP == null)
            {
                return null;
            }
            if (nIdx >= 0 && nIdx < this.arrScalesPBP.Count)
            {
                MilmapScale result = (MilmapScale)this.arrScalesPBP[nIdx];
                GC.KeepAlive(this);
                return result;
            }
            else
            {
                GC.KeepAlive(this);
                return null;
            }
        }
        /// <summary>
        /// Returns the position within the list that the scale's Type selects, not a position
        /// across both lists, so a PBP scale at 0 and a map scale at 0 both give 0. The result -1
        /// means null or not found. Pair the result with GetMapScaleAt or GetPBPScaleAt according
        /// to the same Type.
        /// </summary>
        public int GetIdx(MilmapScale scale)
        {
            if (scale == null)
            {
                return -1;
            }
            if (scale.Type == eMilmapScaleSourceType.PBP)
            {
                int result = this.arrScalesPBP.IndexOf(scale);
                GC.KeepAlive(this);
                return result;
            }
            else
            {
                int result = this.arrScalesMap.IndexOf(scale);
                GC.KeepAlive(this);
                return result;
            }
        }
        public int GetNumOfMapScales()
        {
            if (this.arrScalesMap == null)
            {
                return 0;
            }
            int count = this.arrScalesMap.Count;
            GC.KeepAlive(this);
            return count;
        }
        public int GetNumOfPBPScales()
        {
            if (this.arrScalesPBP == null)
            {
                return 0;
            }
            int count = this.arrScalesPBP.Count;
            GC.KeepAlive(this);
            return count;
        }
        /// <summary>
        /// Counts map scales only; PBP scales are not included, and GetNumOfPBPScales reports
        /// those.
        /// </summary>
        public int Count
        {
            get
            {
                return GetNumOfMapScales();
            }
        }
        public string FDBMapStyleFile
        {
            get
            {
                return m_FDBMapStyleFile;
            }
            set
            {
                m_FDBMapStyleFile = value;
            }
        }
        public string FDBMapSymbolFolder
        {
            get
            {
                return m_FDBMapSymbolPath;
            }
            set
            {
                m_FDBMapSymbolPath = value;
            }
        }
        public string FDBFACCShow
        {
            get
            {
                return m_FDBFACCShow;
            }
            set
            {
                m_FDBFACCShow = value;
            }
        }
        public string FDBFACCHide
        {
            get
            {
                return m_FDBFACCHide;
            }
            set
            {
                m_FDBFACCHide = value;
            }
        }
       
        
        
        
        
        public string DefaultMapScales
        {
            get
            {
                return defaultScalesMap;
            }
            set
            {
                defaultScalesMap = value;
            }
        }
        public string DefaultPBPScales
        {
            get
            {
                return defaultScalesPBP;
            }
            set
            {
                defaultScalesPBP = value;
            }
        }
        public NXMilmapConfig()
        {
            this.arrScalesMap = new ArrayList();
            this.arrScalesPBP = new ArrayList();
            this.dicFDBMapLayerDefinition = new Dictionary<string, string>();
            this.defaultScalesMap = "";
            this.defaultScalesPBP = "";
        }
        ~NXMilmapConfig()
        {
            this.Dispose(false);
        }
        private void ReleaseResources()
        {
            IDisposable disposable = this.arrScalesMap as IDisposable;
            disposable?.Dispose();
            IDisposable disposable2 = this.arrScalesPBP as IDisposable;
            disposable2?.Dispose();
            GC.KeepAlive(this);
        }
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
        /// <summary>
        /// SuppressFinalize after the explicit release stops the finalizer from running
        /// Dispose(false) a second time.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }

        public int GetNumberOfFDBMapLayerDefinition()
        {
            if (this.dicFDBMapLayerDefinition == null)
            {
                return 0;
            }
            int count = this.dicFDBMapLayerDefinition.Count;
            GC.KeepAlive(this);
            return count;
        }
        /// <summary>
        /// Walks the dictionary in its enumeration order and returns the pair at position idx
        /// through the ref parameters; idx 1 yields the second pair enumerated. Each call is linear
        /// in idx. Out of range, including a negative idx, returns false and leaves keyword and
        /// filePath unchanged. Loop from 0 to GetNumberOfFDBMapLayerDefinition()-1 to read all
        /// entries.
        /// </summary>
        public bool GetFDBMapLayerDefinitionAt(int idx, ref string keyword, ref string filePath)
        {
            if (this.dicFDBMapLayerDefinition == null)
            {
                return false;
            }
            int index = 0;
            foreach (KeyValuePair<string, string> current in this.dicFDBMapLayerDefinition)
            {
                if (index == idx)
                {
                    keyword = current.Key;
                    filePath = current.Value;
                    GC.KeepAlive(this);
                    return true;
                }
                index++;
            }
            return false;
        }
        /// <summary>
        /// Dictionary.Add throws ArgumentException for a keyword already present and
        /// ArgumentNullException for a null keyword; a null filePath is accepted.
        /// </summary>
        public void AddFDBMapLayerDefinition(string keyword, string filePath)
        {
            if (this.dicFDBMapLayerDefinition != null)
            {
                this.dicFDBMapLayerDefinition.Add(keyword, filePath);
                GC.KeepAlive(this);
            }
        }
        
        /// <summary>
        /// Returns an empty string when there are no map scales, even if PBP scales or layer
        /// definitions exist. Otherwise it concatenates the XML declaration, the XMilmap root, the
        /// global FDB block, each map scale inside MapScales and each PBP scale inside PBPScales,
        /// all in list order.
        /// </summary>
        protected string GetXMLString()
        {
            if (this.arrScalesMap == null)
            {
                return "";
            }
            if (this.arrScalesMap.Count < 1)
            {
                GC.KeepAlive(this);
                return "";
            }
            string text = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?><XMilmap Version=\"3.0\">";
            text += GetXMLStringGlobalFDB();
            // SecurityElement.Escape turns ampersand, angle brackets and quotes into entities so
            // the default name stays inside its quoted attribute. Example with one map scale, no
            // PBP scales and empty defaults: MapScales DefaultDataset="" holds that one Scale
            // element, followed by an empty PBPScales DefaultDataset="" element and the closing
            // XMilmap tag.
            text = text + "<MapScales DefaultDataset=\"" + System.Security.SecurityElement.Escape(this.defaultScalesMap) + "\">";
            int num = 0;
            while (num < this.arrScalesMap.Count)
            {
                // Dispatches to the runtime type's GetXMLString, so an FDB scale writes its own
                // Scale element, and a scale whose override returns an empty string adds nothing.
                text += ((MilmapScale)this.arrScalesMap[num]).GetXMLString();
                num++;
            }
            text += "</MapScales>";
            text = text + "<PBPScales DefaultDataset=\"" + System.Security.SecurityElement.Escape(this.defaultScalesPBP) + "\">";
            int num2 = 0;
            while (num2 < this.arrScalesPBP.Count)
            {
                text += ((MilmapScale)this.arrScalesPBP[num2]).GetXMLString();
                num2++;
            }
            text += "</PBPScales></XMilmap>";
            GC.KeepAlive(this);
            return text;
        }
        /// <summary>
        /// Emits nothing unless at least one layer definition was added; once one exists, the style
        /// file and symbol path elements are written even if they were never set, and BoundGeo
        /// always carries the same fixed minimum and maximum. With the single definition ("roads",
        /// "r.xml"), MapLayerDefinitions holds one MapLayerDefinition with Keyword = "roads" and
        /// the text r.xml.
        /// </summary>
        protected string GetXMLStringGlobalFDB()
        {
            string text = "";
            if (this.dicFDBMapLayerDefinition != null && this.dicFDBMapLayerDefinition.Count > 0)
            {
                text = "<Global><FDB><BoundGeo><Min>124.0, 32.0</Min><Max>132.0, 44.0</Max></BoundGeo>";
                string arg = this.m_FDBMapStyleFile;
                string str = $"<MapStyleFile>{System.Security.SecurityElement.Escape(arg)}</MapStyleFile>";
                text += str;
                arg = this.m_FDBMapSymbolPath;
                str = $"<MapSymbolPath>{System.Security.SecurityElement.Escape(arg)}</MapSymbolPath>";
                text += str;
                text += "<MapLayerDefinitions>";
                foreach (KeyValuePair<string, string> current in this.dicFDBMapLayerDefinition)
                {
                    str = $"<MapLayerDefinition Keyword = \"{System.Security.SecurityElement.Escape(current.Key)}\">{System.Security.SecurityElement.Escape(current.Value)}</MapLayerDefinition>";
                    text += str;
                }
                text += "</MapLayerDefinitions>";
                text += "<FACCVisibility>";
                arg = this.m_FDBFACCShow;
                str = $"<Show>{arg}</Show>";
                text += str;
                arg = this.m_FDBFACCHide;
                str = $"<Hide>{arg}</Hide>";
                text += str;
                text += "</FACCVisibility>";
                text += "</FDB></Global>";
            }
            GC.KeepAlive(this);
            return text;
        }
    }
}
