/*
 * Keeps the leader line and the text box as one annotation. Each move, scale or normalize call
 * goes to both parts, and then CalcRange rebuilds this object's extent as the union of theirs.
 * Line style, colour and thickness setters update this object and both parts alike, while text
 * formatting calls go to NText alone. The text box holds this object as its ParentObj, a link that
 * the constructor, Clone and loading each set. Saving writes the parts under Text and Line child
 * elements, and loading needs both back.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Xml;

namespace Elnovex.NXDL.NXAnnotation.NAnnotation
{
    /// <summary>
    /// A text box with a leader line: NPolyline runs from the point explained (vertex 0) to the
    /// text box NText (vertex 1), which sizes itself to its text. The editor draws, edits and
    /// styles the two parts; this object moves, scales and saves them together. It does not
    /// rotate.
    /// </summary>
    public class NanExplainLineTextBox : NanObj
    {
        /// <summary>
        /// Its ParentObj must point back at this object, so code that replaces NText has to set it,
        /// as Clone and LoadObjFromXMLElem do.
        /// </summary>
        public NanFigureText NText;
        /// <summary>
        /// The last vertex is the one the text box follows in MoveVertex.
        /// </summary>
        public NanPolyline NPolyline;

        public NanExplainLineTextBox()
        {
            _type = eAnnType.ExplainLineTextBox;
            _name = "ExplainLineTextBox";
            NText = new NanFigureText(eFigureTextType.Rect);
            NText.ParentObj = this;
            NPolyline = new NanPolyline();
            SetRotatable(false);
        }

        protected override NanObj CreateClone() { return new NanExplainLineTextBox(); }

        /// <summary>
        /// The XML element name: GenerateObjXMLElem writes it and LoadObjFromXMLElem rejects any
        /// other name, so changing it stops saved boxes from loading.
        /// </summary>
        public static string ToObjectString()
        {
            return "NanExplainLineTextBox";
        }

        public override object Clone()
        {
            // The parts are cloned and replaced so that the copy edits its own line and box. The
            // new box's ParentObj is moved to the copy; otherwise it would still point at this
            // object.
            NanExplainLineTextBox box = (NanExplainLineTextBox)base.Clone();
            box.NText = (NanFigureText)NText.Clone();
            box.NText.ParentObj = box;
            box.NPolyline = (NanPolyline)NPolyline.Clone();
            return box;
        }

        /// <summary>
        /// The leader line from (x1, y1, z1) to (x2, y2, z2); the text box starts at the end.
        /// </summary>
        public void Set(double x1, double y1, double z1, double x2, double y2, double z2)
        {
            // Clearing first leaves exactly two vertices: the explained point and the box anchor.
            NPolyline.RemoveVertexAll();
            NPolyline.AddVertex(x1, y1, z1);
            NPolyline.AddVertex(x2, y2, z2);
            // Both corners at the end point, so the box starts with no size at the line's end.
            NText.Set(x2, y2, z2, x2, y2, z2);
            // Computed after both parts are set, since the range is the union of theirs.
            CalcRange();
        }

        public eTextVerticalAlignment VAlign
        {
            get { return NText.VAlign; }
            set { NText.VAlign = value; }
        }

        public override void SetThickUnit(bool useSizeUnit, double defaultSize, double wpy)
        {
            // Each part gets the same unit, so the frame and the leader match in thickness.
            base.SetThickUnit(useSizeUnit, defaultSize, wpy);
            NText.SetThickUnit(useSizeUnit, defaultSize, wpy);
            NPolyline.SetThickUnit(useSizeUnit, defaultSize, wpy);
        }

        public void SetTextSizeUnit(bool useSizeUnit, double defaultTextSizeUnit, double wpy)
        {
            // Only the text has a size; the line carries none.
            NText.SetTextSizeUnit(useSizeUnit, defaultTextSizeUnit, wpy);
        }

        /// <summary>
        /// Like SetLineStyle and SetLineThick below, this changes the base value, the box frame and
        /// the leader together, so red turns both the frame and the line red.
        /// </summary>
        public override void SetLineColor(Color br)
        {
            base.SetLineColor(br);
            NText.SetLineColor(br);
            NPolyline.SetLineColor(br);
        }

        public override void SetLineStyle(eLineStyle ls, DoubleCollection userDashStyle = null)
        {
            base.SetLineStyle(ls, userDashStyle);
            NText.SetLineStyle(ls, userDashStyle);
            NPolyline.SetLineStyle(ls, userDashStyle);
        }

        public override void SetLineThick(double thick)
        {
            base.SetLineThick(thick);
            NText.SetLineThick(thick);
            NPolyline.SetLineThick(thick);
        }

        /// <summary>
        /// Text formatting acts on the box's current selection only; the line has no text to
        /// format.
        /// </summary>
        public void SetSelectionBold() { NText.SetSelectionBold(); }
        public void SetSelectionItalic() { NText.SetSelectionItalic(); }
        public void SetSelectionUnderline() { NText.SetSelectionUnderline(); }
        public void SetSelectionStrikethrough() { NText.SetSelectionStrikethrough(); }
        public bool ParagraphIsLeft() { return NText.ParagraphIsLeft(); }
        public bool ParagraphIsCenter() { return NText.ParagraphIsCenter(); }
        public bool ParagraphIsRight() { return NText.ParagraphIsRight(); }
        public void SetSelectionHAlignment(TextAlignment hAlign) { NText.SetSelectionHAlignment(hAlign); }
        public string GetSelectionFontFamilyName() { return NText.GetSelectionFontFamilyName(); }
        public void SetSelectionFontFamilyName(string fontName) { NText.SetSelectionFontFamilyName(fontName); }
        public double GetSelectionFontSize() { return NText.GetSelectionFontSize(); }
        public void SetSelectionFontSize(double fontCount, double realFontSize, double wpp) { NText.SetSelectionFontSize(fontCount, realFontSize, wpp); }
        public bool GetSelectionFontColor(out Color clr) { return NText.GetSelectionFontColor(out clr); }
        public void SetSelectionFontSolidColor(Color clr) { NText.SetSelectionFontSolidColor(clr); }
        public bool GetSelectionFontSolidOpacity(out double op) { return NText.GetSelectionFontSolidOpacity(out op); }
        public void SetSelectionFontSolidOpacity(double val) { NText.SetSelectionFontSolidOpacity(val); }
        public void SetSelectionFontPatternForeColor(Color clr) { NText.SetSelectionFontPatternForeColor(clr); }
        public bool GetSelectionFontPatternBackColor(out Color clr) { return NText.GetSelectionFontPatternBackColor(out clr); }
        public void SetSelectionFontPatternBackColor(Color clr) { NText.SetSelectionFontPatternBackColor(clr); }
        public bool GetSelectionFontPatternFillStyle(out eFillStyle style) { return NText.GetSelectionFontPatternFillStyle(out style); }
        public void SetSelectionFontPatternFillStyle(eFillStyle style) { NText.SetSelectionFontPatternFillStyle(style); }

        /// <summary>
        /// The scale handles are hit first, then the text box, then the line. A hit on a corner of
        /// the box counts as a hit inside it, since only the line's vertices can be dragged.
        /// </summary>
        internal override NanObj HitTest(XVertex3d vt, double wpp, ref XHitFlag hit)
        {
            // A hidden object is never hit, and the flag and index are cleared for the caller.
            if (Hide)
            {
                hit.Flag = eHitFlag.None;
                hit.Index = -1;
                return null;
            }
            // Handles come first, so a press on a handle that overlaps the box scales instead of
            // moving. Tag holds the handle's eHitFlag, and Index gets its number.
            for (int i = 0; i < CtrlScale.Count; i++)
            {
                if (CtrlScale[i] != null && CtrlScale[i].IsMouseOver && CtrlScale[i].Tag != null)
                {
                    hit.Flag = (eHitFlag)CtrlScale[i].Tag;
                    hit.Index = (int)hit.Flag;
                    return this;
                }
            }
            if (NText.HitTest(vt, wpp, ref hit) != null)
            {
                if (hit.Flag == eHitFlag.IsVertex)
                {
                    // Index -1 stops a box corner number from being read as a vertex of NPolyline,
                    // which is how MoveVertex reads an index.
                    hit.Flag = eHitFlag.INSIDE;
                    hit.Index = -1;
                }
                return this;
            }
            // The line's own flag and index pass through, so a vertex hit gives the NPolyline
            // vertex that MoveVertex then drags.
            if (NPolyline.HitTest(vt, wpp, ref hit) != null)
                return this;
            hit.Flag = eHitFlag.None;
            hit.Index = -1;
            return null;
        }

        internal override void MoveObject(double dx, double dy, double dz = 0, int hitIndex = -1)
        {
            // hitIndex is not used: the whole object moves, both parts by the same amount.
            NPolyline.MoveObject(dx, dy, dz);
            NText.MoveObject(dx, dy, dz);
            CalcRange();
        }

        /// <summary>
        /// Moves a vertex of the line; the text box goes with the vertex it hangs on.
        /// </summary>
        internal override XVertex3d MoveVertex(int nIndex, double dx, double dy, double dz = 0)
        {
            // An index outside the line's vertices moves nothing and returns null.
            if (nIndex < 0 || nIndex >= NPolyline.Vertices.Count)
                return null;
            NPolyline.MoveVertex(nIndex, dx, dy, dz);
            // With two vertices, moving index 1 by (5, 0) shifts the box by (5, 0) too, while
            // moving index 0 changes only the line's start.
            if (nIndex == NPolyline.Vertices.Count - 1)
                NText.MoveObject(dx, dy, dz);
            CalcRange();
            return NPolyline.Vertices[nIndex];
        }

        internal override void MoveScale(XVertex3d vBasePoint, double scaleX, double scaleY, bool isSameRatio = false, int nFlag = -1, double dx = 0, double dy = 0, bool isInGroup = false)
        {
            // A lone object that cannot scale is left as it is, but a group may still scale it.
            if (!IsScalable && !isInGroup)
                return;
            // Passing true as isInGroup scales each part as a member of this object, about the
            // same base point and by the same factors.
            NPolyline.MoveScale(vBasePoint, scaleX, scaleY, isSameRatio, nFlag, dx, dy, true);
            NText.MoveScale(vBasePoint, scaleX, scaleY, isSameRatio, nFlag, dx, dy, true);
            CalcRange();
        }

        internal override void MoveScaleInGroup(double sfx0, double sfx1, double sfy0, double sfy1)
        {
            NPolyline.MoveScaleInGroup(sfx0, sfx1, sfy0, sfy1);
            NText.MoveScaleInGroup(sfx0, sfx1, sfy0, sfy1);
            CalcRange();
        }

        internal override void Normalize(double sfX0, double sfX1, double sfY0, double sfY1)
        {
            // Font scaling stays on for a plain normalize.
            NormalizeBase(sfX0, sfX1, sfY0, sfY1);
        }

        internal void NormalizeBase(double sfX0, double sfX1, double sfY0, double sfY1, bool useFontScale = true)
        {
            // useFontScale goes to the text only; the line has no font.
            NPolyline.Normalize(sfX0, sfX1, sfY0, sfY1);
            NText.NormalizeBase(sfX0, sfX1, sfY0, sfY1, useFontScale);
            CalcRange();
        }

        /// <summary>
        /// The range and the bound cover the line and the text box.
        /// </summary>
        public override void CalcRange()
        {
            // Parts first, so the union below uses fresh ranges: a line from (0, 0) to (10, 5) and
            // a box from (10, 5) to (30, 15) give Min (0, 0) and Max (30, 15).
            NPolyline.CalcRange();
            NText.CalcRange();
            MinX = System.Math.Min(NPolyline.MinX, NText.MinX);
            MinY = System.Math.Min(NPolyline.MinY, NText.MinY);
            MinZ = System.Math.Min(NPolyline.MinZ, NText.MinZ);
            MaxX = System.Math.Max(NPolyline.MaxX, NText.MaxX);
            MaxY = System.Math.Max(NPolyline.MaxY, NText.MaxY);
            MaxZ = System.Math.Max(NPolyline.MaxZ, NText.MaxZ);
            // Corners in the order left top, right top, right bottom, left bottom, at z 0, the
            // order the scale corners use.
            _bound[0] = new XVertex3d(MinX, MaxY, 0);
            _bound[1] = new XVertex3d(MaxX, MaxY, 0);
            _bound[2] = new XVertex3d(MaxX, MinY, 0);
            _bound[3] = new XVertex3d(MinX, MinY, 0);
        }

        internal override void GetResources(ref List<string> resList)
        {
            // Only the text box is asked for resources; the line adds none.
            NText.GetResources(ref resList);
        }

        internal override XmlElement GenerateObjXMLElem(XmlDocument doc)
        {
            // Without a document nothing is written and null comes back.
            if (doc == null)
                return null;
            XmlElement objElem = doc.CreateElement(ToObjectString());
            SetBasicInfoXMLAttribute(objElem);
            XmlElement drawInfoElem = GenerateDrawInfoXMLElem(doc);
            if (drawInfoElem != null)
                objElem.AppendChild(drawInfoElem);
            // Each part goes inside its own wrapper element, Text then Line; loading finds the
            // wrappers by name and takes the first child of each.
            XmlElement elemText = doc.CreateElement("Text");
            elemText.AppendChild(NText.GenerateObjXMLElem(doc));
            objElem.AppendChild(elemText);
            XmlElement elemLine = doc.CreateElement("Line");
            elemLine.AppendChild(NPolyline.GenerateObjXMLElem(doc));
            objElem.AppendChild(elemLine);
            return objElem;
        }

        internal override bool LoadObjFromXMLElem(XmlElement elem)
        {
            if (elem == null || elem.Name != ToObjectString())
                return false;
            GetBasicInfoXMLAttribute(elem);
            LoadDrawInfoFromXMLElem(elem);
            // A missing wrapper gives null through ?., and a first child that is not an element
            // fails the cast, so either case makes the load return false.
            XmlElement elemText = elem.SelectSingleNode("Text")?.FirstChild as XmlElement;
            XmlElement elemLine = elem.SelectSingleNode("Line")?.FirstChild as XmlElement;
            if (elemText == null || elemLine == null)
                return false;
            if (!NText.LoadObjFromXMLElem(elemText) || !NPolyline.LoadObjFromXMLElem(elemLine))
                return false;
            // The link back is set again once the text has loaded, before the range is rebuilt
            // from the loaded parts.
            NText.ParentObj = this;
            CalcRange();
            return true;
        }
    }
}
