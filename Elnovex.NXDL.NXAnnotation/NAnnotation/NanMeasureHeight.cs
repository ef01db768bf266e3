/*
 * Draws a height measurement as two connected lines and a read-only text label, where the height
 * is derived from the length of a shadow line and a sun angle. The vertical line runs from the
 * height end to a shared joint, and the shadow line runs from that joint to the shadow end. Every
 * geometry change (setting vertices, moving, scaling, normalizing) recomputes the label text and
 * position through ChangeTextPosition and refreshes the extents through CalcRange. The spatial
 * reference and the sun angle drive the numeric result, and the XML methods persist both together
 * with the three child objects.
 */
using Elnovex.NXDL.NCC;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Xml;

namespace Elnovex.NXDL.NXAnnotation.NAnnotation
{
    /// <summary>
    /// Composite annotation: style setters, hit testing and moves are forwarded to the child lines
    /// and text, while the parent keeps the combined extents and the four-corner bound.
    /// </summary>
    public class NanMeasureHeight : NanObj
    {
        /// <summary>
        /// These names are written as the "name" attribute of each line's XML element, and
        /// LoadObjFromXMLElem matches on them to tell the two lines apart.
        /// </summary>
        private readonly string NLineHeightName = "HeightLine";
        private readonly string NLineShadowName = "ShadowLine";

        /// <summary>
        /// Height line: its start vertex is the height end and its end vertex is the joint (see
        /// SetVertices).
        /// </summary>
        internal NanLine NLineHeight = new NanLine();
        /// <summary>
        /// Shadow line: it starts at the same joint and ends at the shadow end, so its length is
        /// the shadow distance used in the height calculation.
        /// </summary>
        internal NanLine NLineShadow = new NanLine();

        public eShapeType EndShapeID { get; internal set; } = eShapeType.Triangle;
        /// <summary>
        /// Sun angle in degrees; ChangeTextPosition hides the label when the value lies outside
        /// -90..90.
        /// </summary>
        public double SunAngle { get; set; } = 0;
        internal NanFigureText NText = new NanFigureText(eFigureTextType.Rect);
        /// <summary>
        /// With CoordType PROJECTED, which the constructor sets, the label gets no " m" suffix;
        /// only STANDARD adds one.
        /// </summary>
        public XSpatialReference SR = new XSpatialReference();

        public NanMeasureHeight()
        {
            _type = eAnnType.MeasureHeight;
            _name = "MeasureHeight";
            SR.CoordType = eCoordType.PROJECTED;

            NLineHeight.Name = NLineHeightName;
            NLineHeight.StartShapeID = eShapeType.Null;
            NLineHeight.EndShapeID = eShapeType.Rect;

            NLineShadow.Name = NLineShadowName;
            NLineShadow.StartShapeID = eShapeType.Null;
            NLineShadow.EndShapeID = eShapeType.Null;

            // These style calls pass applyText = false, so they style only the two lines; the
            // label gets its own colours and font below.
            SetLineColor(Colors.Yellow);
            SetLineStyle(eLineStyle.Solid);
            SetLineThick(1);
            // The end shape goes on the height line's start, which is the height end vertex, while
            // the line's far end at the joint keeps the Rect shape set above.
            SetEndShapeType(eShapeType.Triangle);

            NText.IsMeasureText = true;
            NText.Name = "MeasureText";
            NText.SetRotatable(false);
            // The parent link lets the label be traced back to this measurement when HitTest
            // returns NText on its own.
            NText.ParentObj = this;
            NText.SetScalable(false);
            NText.IsEditable = false;
            NText.SetLineColor(Colors.Yellow);
            NText.SetLineThick(1);
            NText.SetLineStyle(eLineStyle.Solid);
            NText.SetForeColor(Colors.White);
            NText.SetFillStyle(eFillStyle.Solid);
            NText.SetSelectionFontSize(10, 10, 1);
            NText.SetSelectionFontFamily(new FontFamily("돋움"));
            NText.SetSelectionFontSolidColor(Colors.Blue);
            NText.SetSelectionHAlignment(TextAlignment.Center);

            SetRotatable(false);
            SetScalable(false);
        }

        /// <summary>
        /// Visits text, height line and shadow line in that order; a null action does nothing.
        /// </summary>
        internal void SetAllObjProperties(Action<NanObj> action)
        {
            if (action == null)
            {
                return;
            }

            action.Invoke(NText);
            action.Invoke(NLineHeight);
            action.Invoke(NLineShadow);
        }

        public void SetEndShapeType(eShapeType type)
        {
            EndShapeID = type;
            NLineHeight.StartShapeID = type;
        }

        public static string ToObjectString()
        {
            return "NanMeasureHeight";
        }

        /// <summary>
        /// Visits height, shadow, then text. Each flag can leave one child out, as the style
        /// setters do with applyText = false. A null job does nothing.
        /// </summary>
        private void ApplyAllNanObjs(Action<NanObj> job, bool applyText = true,
            bool applyHeight = true, bool applyShadow = true)
        {
            if (job == null)
            {
                return;
            }

            if (applyHeight)
            {
                job.Invoke(NLineHeight);
            }

            if (applyShadow)
            {
                job.Invoke(NLineShadow);
            }

            if (applyText)
            {
                job.Invoke(NText);
            }
        }

        /// <summary>
        /// The overall Min/Max extents cover all three children, text included, while _bound covers
        /// only the two lines. So the label can sit outside the rectangle stored in _bound.
        /// </summary>
        public override void CalcRange()
        {
            double maxY = double.MinValue, maxX = double.MinValue, minY = double.MaxValue,
                minX = double.MaxValue;

            // Update NanObj in Nan implement
            ApplyAllNanObjs(obj => obj.CalcRange());

            // Nan implement
            ApplyAllNanObjs(obj =>
            {
                maxX = Math.Max(maxX, obj.MaxX);
                maxY = Math.Max(maxY, obj.MaxY);
                minX = Math.Min(minX, obj.MinX);
                minY = Math.Min(minY, obj.MinY);
            });

            MaxX = maxX;
            MaxY = maxY;
            MinX = minX;
            MinY = minY;

            maxY = double.MinValue; maxX = double.MinValue; minY = double.MaxValue; minX = double.MaxValue;

            // For example, a height line spanning x 0..0 and a shadow line spanning x 0..12 give
            // minX 0 and maxX 12 for the line-only bound.
            minX = NLineHeight.MinX < NLineShadow.MinX ? NLineHeight.MinX : NLineShadow.MinX;
            minY = NLineHeight.MinY < NLineShadow.MinY ? NLineHeight.MinY : NLineShadow.MinY;
            maxX = NLineHeight.MaxX > NLineShadow.MaxX ? NLineHeight.MaxX : NLineShadow.MaxX;
            maxY = NLineHeight.MaxY > NLineShadow.MaxY ? NLineHeight.MaxY : NLineShadow.MaxY;

            // Corners are stored clockwise from the top-left: (minX,maxY), (maxX,maxY),
            // (maxX,minY), (minX,minY), all with z = 0.
            _bound[0].x = minX;
            _bound[0].y = maxY;
            _bound[0].z = 0;
            _bound[1].x = maxX;
            _bound[1].y = maxY;
            _bound[1].z = 0;
            _bound[2].x = maxX;
            _bound[2].y = minY;
            _bound[2].z = 0;
            _bound[3].x = minX;
            _bound[3].y = minY;
            _bound[3].z = 0;
        }

        protected override NanObj CreateClone()
        {
            return new NanMeasureHeight();
        }

        /// <summary>
        /// The children are cloned rather than shared, so editing the copy's lines or text leaves
        /// the source untouched. The cloned text is pointed back at the new parent.
        /// </summary>
        public override object Clone()
        {
            NanMeasureHeight newObj = (NanMeasureHeight)base.Clone();
            newObj.NLineHeight = (NanLine)NLineHeight.Clone();
            newObj.NLineShadow = (NanLine)NLineShadow.Clone();
            newObj.NText = (NanFigureText)NText.Clone();
            newObj.NText.ParentObj = newObj;
            newObj.SR = SR.Clone();
            newObj.SunAngle = SunAngle;
            return newObj;
        }

        /// <summary>
        /// Adds the end shape name next to the base draw properties, and LoadDrawInfoFromXMLElem
        /// reads it back by the same element name.
        /// </summary>
        protected internal override XmlElement GenerateDrawInfoXMLElem(XmlDocument doc)
        {
            if (doc == null)
            {
                return null;
            }

            XmlElement root = base.GenerateDrawInfoXMLElem(doc);
            XmlElement measureStyle = doc.CreateElement("MeasureEndShapeStyle");

            if (measureStyle != null)
            {
                measureStyle.InnerText = EndShapeID.ToString();
                root.AppendChild(measureStyle);
            }

            return root;
        }

        internal override void GetResources(ref List<string> resList)
        {
            NText.GetResources(ref resList);
        }

        /// <summary>
        /// Accepts either the DrawProperties element itself or a parent that contains one. A parent
        /// without such a child gives false.
        /// </summary>
        protected internal override bool LoadDrawInfoFromXMLElem(XmlElement elem)
        {
            if (elem == null)
            {
                return false;
            }

            if (elem.Name != "DrawProperties")
            {
                if (!(elem.SelectSingleNode("DrawProperties") is XmlElement elemTemp))
                {
                    return false;
                }

                elem = elemTemp;
            }

            XmlElement measureStyle = elem.SelectSingleNode("MeasureEndShapeStyle") as XmlElement;
            if (measureStyle != null)
            {
                try
                {
                    // Enum.Parse throws on a name that is not an eShapeType member, and the catch
                    // then falls back to Null.
                    EndShapeID = (eShapeType)Enum.Parse(typeof(eShapeType), measureStyle.InnerText);
                }
                catch (Exception)
                {
                    EndShapeID = eShapeType.Null;
                }
            }

            base.LoadDrawInfoFromXMLElem(elem);

            return true;
        }

        /// <summary>
        /// Written order: basic attributes, draw info, projection WKT, sun angle, height line,
        /// shadow line, text. The loader finds each part by element name, not by position.
        /// </summary>
        internal override XmlElement GenerateObjXMLElem(XmlDocument doc)
        {
            if (doc == null)
            {
                return null;
            }

            XmlElement root = doc.CreateElement(ToObjectString());
            SetBasicInfoXMLAttribute(root);

            XmlElement elemDrawInfo = GenerateDrawInfoXMLElem(doc);
            if (elemDrawInfo != null)
            {
                root.AppendChild(elemDrawInfo);
            }

            XmlElement elemProj = doc.CreateElement("ObjectProjectionWKT");
            if (elemProj != null)
            {
                string strWkt = "";
                SR.exportToWkt(ref strWkt);
                elemProj.InnerText = strWkt;
                root.AppendChild(elemProj);
            }

            var elemSunAngle = doc.CreateElement("SunAngle");
            if (elemSunAngle != null)
            {
                // Eight fixed decimals, e.g. 35.5 is written as "35.50000000".
                var strSunAngle = string.Format("{0:f8}", SunAngle);
                elemSunAngle.InnerText = strSunAngle;
                root.AppendChild(elemSunAngle);
            }

            var elemNLineHeight = NLineHeight.GenerateObjXMLElem(doc);
            if (elemNLineHeight != null)
            {
                // The name attribute is what lets the loader map this element back to NLineHeight,
                // since both lines share the same element name.
                elemNLineHeight.SetAttribute("name", NLineHeight.Name);
                root.AppendChild(elemNLineHeight);
            }

            var elemNLineShadow = NLineShadow.GenerateObjXMLElem(doc);
            if (elemNLineShadow != null)
            {
                elemNLineShadow.SetAttribute("name", NLineShadow.Name);
                root.AppendChild(elemNLineShadow);
            }

            var elemNText = NText.GenerateObjXMLElem(doc);
            if (elemNText != null)
            {
                root.AppendChild(elemNText);
            }

            return root;
        }

        internal override bool LoadObjFromXMLElem(XmlElement elem)
        {
            if (elem == null)
            {
                return false;
            }

            if (elem.Name != ToObjectString())
            {
                return false;
            }

            GetBasicInfoXMLAttribute(elem);
            // The element passed here is the object root, so LoadDrawInfoFromXMLElem looks up its
            // DrawProperties child.
            LoadDrawInfoFromXMLElem(elem);

            var elemProj = elem.SelectSingleNode("ObjectProjectionWKT") as XmlElement;
            if (elemProj != null)
            {
                SR.importFromWkt(elemProj.InnerText ?? "");
            }

            var nSunAngle = elem.SelectSingleNode("SunAngle") as XmlElement;
            if (nSunAngle != null)
            {
                string temp = nSunAngle.InnerText;
                try
                {
                    // If the text cannot be converted, the exception is swallowed and SunAngle
                    // keeps the value it had before loading.
                    SunAngle = Convert.ToDouble(temp);
                }
                catch (Exception)
                {
                    // ignored
                }
            }

            var eLines = elem.SelectNodes(NanLine.ToObjectString());
            // Lines are read only when at least two line elements are present. Elements whose name
            // matches neither field are skipped.
            if (eLines != null && eLines.Count > 1)
            {
                foreach (XmlElement nLine in eLines)
                {
                    if (nLine.GetAttribute("name") == NLineHeightName)
                    {
                        NLineHeight.LoadObjFromXMLElem(nLine);
                    }
                    else if (nLine.GetAttribute("name") == NLineShadowName)
                    {
                        NLineShadow.LoadObjFromXMLElem(nLine);
                    }
                }
            }

            var elemText = elem.SelectSingleNode(NanFigureText.ToObjectString()) as XmlElement;
            if (elemText != null)
            {
                NText.LoadObjFromXMLElem(elemText);
            }
            return true;
        }

        /// <summary>
        /// Tests the text first, then the height line, then the shadow line, so an overlapping
        /// label wins. A text hit returns the text object, while a line hit returns this parent
        /// with a combined index.
        /// </summary>
        internal override NanObj HitTest(XVertex3d vt, double wpp, ref XHitFlag hit)
        {
            if (Hide)
            {
                hit.Flag = eHitFlag.NO_HIT;
                hit.Index = -1;
                return null;
            }

            // Line vertex and border indexes are shifted into the parent's index space used by
            // MoveVertex. Height vertex 0 becomes 4 and vertex 1 becomes 5, while shadow vertex 0
            // becomes 5 and vertex 1 becomes 6, so both lines' copies of the joint map to 5.
            Action<XHitFlag, int> adjustHitIndex = (hf, offset) =>
            {
                if (hf.Flag == eHitFlag.VERTEX_HIT || hf.Flag == eHitFlag.BORDER_HIT)
                {
                    hf.Index += offset;
                }
            };

            NText.HitTest(vt, wpp, ref hit);
            if (hit.Flag != eHitFlag.NO_HIT)
            {
                return NText;
            }

            NLineHeight.HitTest(vt, wpp, ref hit);
            if (hit.Flag != eHitFlag.NO_HIT)
            {
                adjustHitIndex(hit, 4);
                return this;
            }

            NLineShadow.HitTest(vt, wpp, ref hit);
            if (hit.Flag != eHitFlag.NO_HIT)
            {
                adjustHitIndex(hit, 5);
                return this;
            }

            hit.Flag = eHitFlag.NO_HIT;
            hit.Index = -1;
            return null;
        }

        /// <summary>
        /// Indexes 0 to 3 are handled by the text alone, so dragging the label moves only the
        /// label. Any other index, including -1, moves all three children together.
        /// </summary>
        internal override void MoveObject(double dx, double dy, double dz = 0, 
            int hitIndex = -1)
        {
            // A zero offset in x and y returns before any child moves or the range is
            // recalculated.
            if (dx == 0 && dy == 0)
            {
                return;
            }

            if (hitIndex >= 0 && hitIndex < 4)
            {
                NText.MoveObject(dx, dy, dz, hitIndex);
            }
            else
            {
                ApplyAllNanObjs(obj => obj.MoveObject(dx, dy, dz, hitIndex));
            }

            CalcRange();
        }

        /// <summary>
        /// The joint is written into both lines, which keeps them connected. The label text and
        /// position are recomputed before the extents so CalcRange sees the new label.
        /// </summary>
        public void SetVertices(XVertex3d vtEndHeight, XVertex3d vtJoint, XVertex3d vtEndShadow)
        {
            NLineHeight.SetStartVertex(vtEndHeight);
            NLineHeight.SetEndVertex(vtJoint);
            NLineShadow.SetStartVertex(vtJoint);
            NLineShadow.SetEndVertex(vtEndShadow);

            ChangeTextPosition();
            CalcRange();
        }

        /// <summary>
        /// The joint is read from the height line's end only, relying on SetVertices and MoveVertex
        /// keeping the shadow line's start equal to it.
        /// </summary>
        public void GetVertices(ref XVertex3d vtEndHeight, ref XVertex3d vtJoint,
            ref XVertex3d vtEndShadow)
        {
            vtEndHeight = NLineHeight.GetStartVertex();
            vtJoint = NLineHeight.GetEndVertex();
            vtEndShadow = NLineShadow.GetEndVertex();
        }

        /// <summary>
        /// The label shows |tan(SunAngle)| × shadow length. For example, SunAngle 45 and a shadow
        /// of 10 give tan 1 and "10.00". SunAngle 30 and a shadow of 20 give about 0.5774 × 20 =
        /// "11.55".
        /// </summary>
        public void ChangeTextPosition(bool bResetTextPos = true)
        {
            XVertex3d vtEndHeight = null, vtJoint = null, vtEndShadow = null;
            GetVertices(ref vtEndHeight, ref vtJoint, ref vtEndShadow);
            // A missing vertex or an angle beyond ±90 degrees hides the label and leaves its text
            // and position unchanged.
            if (vtEndHeight == null || vtJoint == null || vtEndShadow == null ||
                SunAngle < -90 || SunAngle > 90)
            {
                NText.SetHideFlag(true);
                return;
            }

            NText.SetHideFlag(false);
            double distance = 0;
            double tan = Math.Tan(SunAngle * Math.PI / 180);
            // Geographic coordinates are first brought into EPSG:4326 when they are in another
            // system, then measured as a geodetic distance with x and y passed as degrees. Other
            // coordinates use the plain Euclidean length of the shadow line.
            if (SR.IsGeographic())
            {
                // Copies are transformed so the stored line vertices are not altered in place.
                var vtJointTrans = new XVertex3d(vtJoint.x, vtJoint.y, vtJoint.z);
                var vtEndShadowTrans = new XVertex3d(vtEndShadow.x, vtEndShadow.y, vtEndShadow.z);
                var wgsSR = new XSpatialReference();
                wgsSR.importFromEPSG(4326);
                if (!SR.IsSame(wgsSR))
                {
                    var ct = new XCoordinateTransformation();
                    ct.CreateCoordinateTransform(ref SR, ref wgsSR);
                    ct.TransformPt(ref vtJointTrans.x, ref vtJointTrans.y);
                    ct.TransformPt(ref vtEndShadowTrans.x, ref vtEndShadowTrans.y);
                }

                distance = Xcc.CalcGeodeticDistance(XAngle.FromDegree(vtJointTrans.x), XAngle.FromDegree(vtJointTrans.y),
                    XAngle.FromDegree(vtEndShadowTrans.x), XAngle.FromDegree(vtEndShadowTrans.y));
            }
            else
            {
                distance = (vtEndShadow - vtJoint).Length;
            }

            // The tan variable is reused here to hold the computed height.
            tan = Math.Abs(tan) * distance;

            if (SR.CoordType == eCoordType.STANDARD)
            {
                NText.SetText(tan.ToString("F2") + " m");
            }
            else
            {
                NText.SetText(tan.ToString("F2"));
            }

            // With the reset, the box is sized from its auto-sized text control and placed so its
            // left edge is 0.3 of its width left of the joint and its top edge is half its height
            // below the joint. For example, a 10 × 4 box at joint (0,0) spans (-3,-2) to (7,-6).
            if (bResetTextPos)
            {
                double tbWidth = 0, tbHeight = 0;
                NText.GetTextCtrlAutoSize(ref tbWidth, ref tbHeight);
                tbWidth = NText.GetFigureWidthByRichTextBoxWidth(tbWidth);
                // The control size is multiplied by the label's WPP factor to get drawing units
                // before placement.
                tbWidth = tbWidth * NText.WPP;
                tbHeight = tbHeight * NText.WPP;
                var tempX1 = new XVertex3d(vtJoint.x - tbWidth * 0.3, vtJoint.y - tbHeight * 0.5, 0);

                NText.Set(tempX1.x, tempX1.y, tempX1.z, tempX1.x + tbWidth, tempX1.y - tbHeight, 0);
            }
            else
            {
                // Without the reset, the label keeps its position and only re-fits itself to the
                // current font size.
                NText.SetPositionByFontSize(NText.RtbTextBox._fontCount,
                    NText.RtbTextBox._fontsize_pixel, NText.WPP);
            }
        }

        /// <summary>
        /// Index 4 moves the height end, 5 moves the joint on both lines so they stay connected,
        /// and 6 moves the shadow end. The returned offset signals a handled vertex, and null means
        /// any other index.
        /// </summary>
        internal override XVertex3d MoveVertex(int nIndex, double dx, double dy, double dz = 0)
        {
            bool bVertexHit = true;

            if (nIndex == 4)
            {
                NLineHeight.MoveVertex(0, dx, dy, dz);
            }
            else if (nIndex == 5)
            {
                NLineHeight.MoveVertex(1, dx, dy, dz);
                NLineShadow.MoveVertex(0, dx, dy, dz);
            }
            else if (nIndex == 6)
            {
                NLineShadow.MoveVertex(1, dx, dy, dz);
            }
            else
            {
                bVertexHit = false;
            }

            // The label is refitted in place rather than repositioned, so a label the user placed
            // stays where it is while vertices are dragged.
            ChangeTextPosition(false);
            CalcRange();

            return bVertexHit ? new XVertex3d(dx, dy, dz) : null;
        }

        /// <summary>
        /// Scaling by 1 on both axes, or having no base point, changes nothing.
        /// </summary>
        internal override void MoveScaleInGroup(XVertex3d vBasePoint, double scaleX, double scaleY, 
            double changeCx, double changeCy, bool isSameRatio = false)
        {
            if (vBasePoint == null || (scaleX == 1 && scaleY == 1))
            {
                return;
            }

            ChangeScale(ref scaleX, ref scaleY, isSameRatio);
            // The current bound centre is passed to the scaling helper together with the rotation
            // angle.
            var cenX = ((from t in Bound select t.x).Min() + (from t in Bound select t.x).Max()) / 2.0;
            var cenY = ((from t in Bound select t.y).Min() + (from t in Bound select t.y).Max()) / 2.0;

            XVertex3d vtEndHeight = null,
                vtJoint = null,
                vtEndShadow = null;
            GetVertices(ref vtEndHeight, ref vtJoint, ref vtEndShadow);

            vtEndHeight = Nan.CalcScalingVertex(vtEndHeight, vBasePoint, scaleX, scaleY, cenX, cenY, RotateAngle);
            vtJoint = Nan.CalcScalingVertex(vtJoint, vBasePoint, scaleX, scaleY, cenX, cenY, RotateAngle);
            vtEndShadow = Nan.CalcScalingVertex(vtEndShadow, vBasePoint, scaleX, scaleY, cenX, cenY, RotateAngle);

            // calc bound
            var tminX = vtEndHeight.x < vtJoint.x ? vtEndHeight.x : vtJoint.x;
            var tminY = vtEndHeight.y < vtJoint.y ? vtEndHeight.y : vtJoint.y;
            var tmaxX = vtEndHeight.x > vtJoint.x ? vtEndHeight.x : vtJoint.x;
            var tmaxY = vtEndHeight.y > vtJoint.y ? vtEndHeight.y : vtJoint.y;

            tminX = tminX < vtEndShadow.x ? tminX : vtEndShadow.x;
            tminY = tminY < vtEndShadow.y ? tminY : vtEndShadow.y;
            tmaxX = tmaxX > vtEndShadow.x ? tmaxX : vtEndShadow.x;
            tmaxY = tmaxY > vtEndShadow.y ? tmaxY : vtEndShadow.y;

            // After scaling, the three vertices are translated so the centre of their box lands on
            // (changeCx, changeCy). For example, if scaled x spans 2..8 (centre 5) and changeCx is
            // 10, every x shifts by +5.
            cenX = (tminX + tmaxX) / 2;
            cenY = (tminY + tmaxY) / 2;
            var gapX = changeCx - cenX;
            var gapY = changeCy - cenY;

            vtEndHeight.x += gapX;
            vtEndHeight.y += gapY;
            vtJoint.x += gapX;
            vtJoint.y += gapY;
            vtEndShadow.x += gapX;
            vtEndShadow.y += gapY;

            SetVertices(vtEndHeight, vtJoint, vtEndShadow);
        }

        /// <summary>
        /// Only the lines are scaled. The label is not scaled but re-placed at the joint afterwards
        /// by ChangeTextPosition.
        /// </summary>
        internal override void MoveScaleInGroup(double sfx0, double sfx1, double sfy0, double sfy1)
        {
            double obj_sfx0, obj_sfx1,
                obj_sfy0, obj_sfy1,
                obj_changedCx, obj_changedCy;
            CalcObjectScale(sfx0, sfx1, sfy0, sfy1,
                out obj_sfx0, out obj_sfx1,
                out obj_sfy0, out obj_sfy1,
                out obj_changedCx, out obj_changedCy);

            NLineHeight.ApplyScale(obj_sfx0, obj_sfx1, obj_sfy0, obj_sfy1);
            NLineShadow.ApplyScale(obj_sfx0, obj_sfx1, obj_sfy0, obj_sfy1);
            CalcRange();
            ChangeTextPosition();
        }

        internal override void Normalize(double sfX0, double sfX1, double sfY0, double sfY1)
        {
            NLineHeight.Normalize(sfX0, sfX1, sfY0, sfY1);
            NLineShadow.Normalize(sfX0, sfX1, sfY0, sfY1);
            // The label's WPP factor is scaled by the x factor so its size in drawing units
            // follows the normalized coordinates.
            NText.WPP = NText.WPP * sfX1;

            base.Normalize(sfX0, sfX1, sfY0, sfY1);
            
            CalcRange();
            ChangeTextPosition();
        }

        internal void ReCalcMeasureTextBoundAfterNormalize(double wpy, double sfX0, double sfX1, double sfY0, double sfY1)
        {
            this.NText.ReCalcAutoSizeTextBoundAfterNormalize(wpy, sfX0, sfX1, sfY0, sfY1);
        }

        /// <summary>
        /// End caps go to the shadow line, whose end is the shadow end of the measurement.
        /// </summary>
        internal override void SetEndLineCap(PenLineCap type)
        {
            base.SetEndLineCap(type);
            NLineShadow.SetEndLineCap(type);
        }

        public override void SetThickUnit(bool useSizeUnit, double defaultSize, double wpy)
        {
            base.SetThickUnit(useSizeUnit, defaultSize, wpy);
            NText.SetThickUnit(useSizeUnit, defaultSize, wpy);
            NLineHeight.SetThickUnit(useSizeUnit, defaultSize, wpy);
            NLineShadow.SetThickUnit(useSizeUnit, defaultSize, wpy);
        }

        /// <summary>
        /// Text size units affect only the label; the lines have no text.
        /// </summary>
        public virtual void SetTextSizeUnit(bool useSizeUnit, double defaultTextSizeUnit, double wpy)
        {
            NText.SetTextSizeUnit(useSizeUnit, defaultTextSizeUnit, wpy);
        }

        public override void SetLineColor(Color br)
        {
            base.SetLineColor(br);
            ApplyAllNanObjs(obj => obj.SetLineColor(br), false);
        }

        public override void SetLineStyle(eLineStyle ls, DoubleCollection userDashStyle = null)
        {
            base.SetLineStyle(ls, userDashStyle);
            ApplyAllNanObjs(obj => obj.SetLineStyle(ls, userDashStyle), false);
        }

        public override void SetLineThick(double thick)
        {
            base.SetLineThick(thick);
            ApplyAllNanObjs(obj => obj.SetLineThick(thick), false);
        }

        /// <summary>
        /// Start caps go to the height line, whose start is the height end of the measurement.
        /// </summary>
        internal override void SetStartLineCap(PenLineCap type)
        {
            base.SetStartLineCap(type);
            NLineHeight.SetStartLineCap(type);
        }
        public override void SetTextColor(Color br)
        {
            base.SetTextColor(br);
            NText.SetTextColor(br);
        }
    }
}
