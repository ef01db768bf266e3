/*
 * Maintains a measure-point annotation: a point marker, plus a text label that shows the point's
 * coordinates. The point child holds the position. Moving, scaling, normalizing, repositioning and
 * loading all call ChangeTextPosition. It converts that position through the spatial reference SR
 * into a label string in the format chosen by CoordType, and can also move the label box to just
 * above and right of the point. Style setters forward to the child that draws that style, and
 * CalcRange merges the extents of both children. The object is saved to and loaded from one XML
 * element holding draw properties, the projection WKT, the position, the label's own element, the
 * coordinate format, the point type and the point size.
 */
using System;
using System.Globalization;
using System.Xml;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows;
using Elnovex.NXDL.NCC;

namespace Elnovex.NXDL.NXAnnotation.NAnnotation
{

    public class NanMeasurePoint : NanObj
    {
        public eCoordinateType CoordType { get; set; } = eCoordinateType.COORDTYPE_DEGREE;

        /// <summary>
        /// Child that owns the measured position; ChangeTextPosition reads NPoint.Position to build
        /// the label.
        /// </summary>
        internal NanPoint NPoint = new NanPoint();
        /// <summary>
        /// Label child whose text and box ChangeTextPosition rewrites; it can be hit on its own and
        /// is then returned from HitTest.
        /// </summary>
        internal NanFigureText NText = new NanFigureText(eFigureTextType.Rect);
        /// <summary>
        /// Spatial reference of the stored position; it starts as geographic WGS84 and is replaced
        /// by the WKT read in LoadObjFromXMLElem.
        /// </summary>
        public XSpatialReference SR = new XSpatialReference();

        public NanMeasurePoint()
        {
            _type = eAnnType.MeasurePoint;
            _name = "MeasurePoint";

            CoordType = eCoordinateType.COORDTYPE_DEGREE;

            SR.SetWellKnownGeogCS("WGS84");

            //  measure point boundary
            NPoint.Name = "MeasurePoint Boundary";
            NPoint.SetRotatable(false);
            NPoint.SetLineColor(Colors.Yellow);
            NPoint.SetLineStyle(eLineStyle.Solid);
            NPoint.SetLineThick(1);

            //  measure text
            NText.IsMeasureText = true;
            NText.Name = "MeasureText";
            NText.SetRotatable(false);
            // The label points back to this object; Clone sets the same link on each copy.
            NText.ParentObj = this;
            NText.SetScalable(false);
            NText.IsEditable = false;

            NText.SetLineColor(Colors.Yellow);
            NText.SetLineThick(1);
            NText.SetLineStyle(eLineStyle.Solid);
            NText.SetForeColor(Colors.White);
            NText.SetFillStyle(eFillStyle.Solid);
            NText.SetSelectionFontSize(10, 10, 1);
            NText.SetSelectionFontFamily(new FontFamily("궁서"));
            NText.SetSelectionFontSolidColor(Colors.Blue);
            NText.SetSelectionHAlignment(TextAlignment.Center);

            //  measure point 
            SetRotatable(false);
            SetScalable(false);
        }

        private bool _disposed = false;

        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                _disposed = true;
            }

            base.Dispose(disposing);
        }

        protected override NanObj CreateClone()
        {
            return new NanMeasurePoint();
        }

        public static string ToObjectString()
        {
            return "NanMeasurePoint";
        }

        //  method for visitor pattern
        internal void SetAllObjProperties(Action<NanObj> action)
        {
            if (action == null)
                return;

            // The label is visited before the point; a null action returns at once with nothing
            // visited.
            action(NText); 
            action(NPoint);
        }

        public override object Clone()
        {
            // base.Clone is taken to build the copy through CreateClone, which is then cast back;
            // the children and SR are copied below so that the copy does not share them with this
            // object.
            NanMeasurePoint anObj = (NanMeasurePoint)base.Clone();
            anObj.NPoint = (NanPoint)NPoint.Clone();
            anObj.NText = (NanFigureText)NText.Clone();
            // Links the copied label to the copy as its parent, not to this object.
            anObj.NText.ParentObj = anObj;
            anObj.CoordType = CoordType;
            anObj.SR = SR.Clone();
            return anObj;
        }

        public override void SetTextColor(Color br)
        {
            base.SetTextColor(br);

            // Text color goes to the label; the line setters below go only to the point marker.
            NText.SetTextColor(br);
        }

        public void SetPointSize(int val)
        { 
            NPoint.SetPointSize(val);
        }

        public int GetPointSize()
        { 
            return (int)NPoint.GetPointSize();
        }

        public void SetPointType(ePointType type)
        {
            NPoint.SetPointType(type);
        }

        public ePointType GetPointType()
        {
            return NPoint.GetPointType();
        }

        public override void SetLineColor(Color br)
        {
            base.SetLineColor(br);

            NPoint.SetLineColor(br);
        }

        public override void SetLineStyle(eLineStyle ls, DoubleCollection userDashStyle = null)
        {
            base.SetLineStyle(ls, userDashStyle);

            NPoint.SetLineStyle(ls, userDashStyle);
        }

        public override void SetLineThick(double thick)
        {
            base.SetLineThick(thick);

            NPoint.SetLineThick(thick);
        }

        public override void SetThickUnit(bool useSizeUnit, double defaultSize, double wpy)
        {
            base.SetThickUnit(useSizeUnit, defaultSize, wpy);

            // The thickness unit reaches the base object and the label; the point's size unit is
            // set apart through SetPointSizeUnit.
            NText.SetThickUnit(useSizeUnit, defaultSize, wpy);
        }

        public virtual void SetTextSizeUnit(bool useSizeUnit, double defaultTextSizeUnit, double wpy)
        {
            NText.SetTextSizeUnit(useSizeUnit, defaultTextSizeUnit, wpy);
        }

        public virtual void SetPointSizeUnit(bool useSizeUnit, double defaultSize, double wpy)
        {
            // The point size unit is stored as the point child's thickness unit.
            NPoint.SetThickUnit(useSizeUnit, defaultSize, wpy);
        }

        internal override void MoveObject(double dx, double dy, double dz = 0, int hitIndex = -1)
        {
            // A zero displacement changes nothing, so the label and range are not rebuilt.
            if (dx == 0.0 && dy == 0.0)
                return;

            // Both children shift by the same delta, so the label keeps its offset from the point;
            // passing false below refreshes only the label string and keeps the moved box.
            NPoint.MoveObject(dx, dy, dz, -1);
            NText.MoveObject(dx, dy, dz, -1);
            ChangeTextPosition(false);

            CalcRange();
        }

        internal override void MoveScaleInGroup(XVertex3d vBasePoint, double scaleX, double scaleY, double changeCx, double changeCy, bool isSameRatio = false)
        {
            if (vBasePoint == null || (scaleX == 1.0 && scaleY == 1.0))
                return;

            // Only the point is scaled; the label is then placed again beside the new point
            // position rather than scaled.
            NPoint.MoveScaleInGroup(vBasePoint, scaleX, scaleY, changeCx, changeCy, isSameRatio);
            ChangeTextPosition();

            CalcRange();
        }

        internal override void MoveScaleInGroup(double sfx0, double sfx1, double sfy0, double sfy1)
        {
            double obj_sfx0, obj_sfx1, obj_sfy0, obj_sfy1, obj_changedCx, obj_changedCy;
            // The group scale factors are first turned into factors for this object, and those are
            // applied to the point before the label is placed again.
            CalcObjectScale(sfx0, sfx1, sfy0, sfy1, out obj_sfx0, out obj_sfx1, out obj_sfy0, out obj_sfy1, out obj_changedCx, out obj_changedCy);
            NPoint.MoveScaleInGroup(obj_sfx0, obj_sfx1, obj_sfy0, obj_sfy1);
            CalcRange();
            ChangeTextPosition();
        }

        internal override NanObj HitTest(XVertex3d vt, double wpp, ref XHitFlag hit)
        {
            // A hidden annotation clears the hit flag and index and is never hit.
            if (Hide == true)
            {
                hit.Flag = eHitFlag.None;
                hit.Index = -1;
                return null;
            }
            // The label is tested first, so where the label overlaps the marker the label child is
            // returned; a hit on the marker returns this annotation.
            NText.HitTest(vt, wpp, ref hit);
            if (hit.Flag != eHitFlag.None)
            {
                return NText;
            }

            NPoint.HitTest(vt, wpp, ref hit);
            if (hit.Flag != eHitFlag.None)
            {
                return this;
            }
            return null;
        }

        /// <summary>
        /// Fills the four corners of _bound from the point's range alone, leaving out the label:
        /// (MinX,MaxY), (MaxX,MaxY), (MaxX,MinY), then (MinX,MinY).
        /// </summary>
        private void CalcBound()
        {
            NPoint.CalcRange(); //  local range
            _bound[0].x = NPoint.MinX;
            _bound[0].y = NPoint.MaxY;
            _bound[0].z = 0;

            _bound[1].x = NPoint.MaxX;
            _bound[1].y = NPoint.MaxY;
            _bound[1].z = 0;

            _bound[2].x = NPoint.MaxX;
            _bound[2].y = NPoint.MinY;
            _bound[2].z = 0;

            _bound[3].x = NPoint.MinX;
            _bound[3].y = NPoint.MinY;
            _bound[3].z = 0;
        }

        public override void CalcRange()
        {
            // The extremes are reset before the children are measured; the lines below then take
            // the smaller minimum and the larger maximum of the point and the label on each axis.
            MinX = MinY = MinZ = double.MaxValue;
            MaxX = MaxY = MaxZ = double.MinValue;

            NPoint.CalcRange();

            NText.CalcRange();

            MinX = NPoint.MinX < NText.MinX ? NPoint.MinX : NText.MinX;
            MinY = NPoint.MinY < NText.MinY ? NPoint.MinY : NText.MinY;
            MinZ = NPoint.MinZ < NText.MinZ ? NPoint.MinZ : NText.MinZ;
            MaxX = NPoint.MaxX > NText.MaxX ? NPoint.MaxX : NText.MaxX;
            MaxY = NPoint.MaxY > NText.MaxY ? NPoint.MaxY : NText.MaxY;
            MaxZ = NPoint.MaxZ > NText.MaxZ ? NPoint.MaxZ : NText.MaxZ;

            CalcBound();
        }

        public void SetPosition(XVertex3d pos)
        {
            if (pos == null)
                return;

            SetPosition(pos.x, pos.y, pos.z);
        }

        public void SetPosition(double x, double y, double z)
        {
            NPoint.SetPosition(x, y, z);
            // Setting the position rewrites the label text and moves the label box beside the new
            // point before the range is recomputed.
            ChangeTextPosition();

            CalcRange();
        }

        /// <summary>
        /// Turns the point position into label text and, when bResetTextPos is true, moves the
        /// label box to an offset from the point and sizes it to fit the text. With false, only the
        /// string changes.
        /// </summary>
        public void ChangeTextPosition(bool bResetTextPos = true)
        {
            XVertex3d pos = NPoint.Position;
            if (pos == null)
                return;

            string text = string.Empty;

            double xx = pos.x;
            double yy = pos.y;

            // A reference that is not geographic has the position converted to WGS84 longitude and
            // latitude in xx and yy; otherwise xx and yy keep the raw position.
            if (SR.IsGeographic() == false)
            {
                XSpatialReference sr = new XSpatialReference();
                sr.SetWellKnownGeogCS("WGS84");

                XCoordinateTransformation crt = new XCoordinateTransformation();
                crt.CreateCoordinateTransform(ref SR, ref sr);
                if (crt != null)
                {
                    crt.TransformPt(pos.x, pos.y, ref xx, ref yy);
                    crt.Dispose();
                    crt = null;
                }
            }

            if (SR.CoordType == eCoordType.COORDTYPE_GEOGRAPHIC)
            {
                // The hemisphere letters carry the sign, so the DMS and DM branches format
                // absolute values; for example, xx = -70.5 gives W with 70°30'.
                string ew = "E";
                string ns = "N";
                if (xx < 0)
                    ew = "W";
                if (yy < 0)
                    ns = "S";

                if (CoordType == eCoordinateType.COORDTYPE_MGRS)
                {
                    XAngle lat = new XAngle();
                    XAngle lon = new XAngle();
                    lat.deg = yy;
                    lon.deg = xx;
                    // MGRS output comes from Xcc.WGP2MGRS, given longitude and latitude in
                    // degrees.
                    Xcc.WGP2MGRS(lon, lat, ref text);
                    text = string.Format("{0}", text);
                }
                else if (CoordType == eCoordinateType.COORDTYPE_DEGREE)
                {
                    // Latitude is printed first with eight decimals each, for example "37.51250000
                    // N 127.25000000 E".
                    text = string.Format("{0:f8} {1} {2:f8} {3}", yy, ns, xx, ew);
                }
                else if (CoordType == eCoordinateType.COORDTYPE_DMS)
                {
                    int degX = 0, minX = 0, degY = 0, minY = 0;
                    double secX = 0, secY = 0;
                    double dlon = xx;
                    double dlat = yy;
                    if (dlon < 0)
                        dlon = Math.Abs(dlon);
                    if (dlat < 0)
                        dlat = Math.Abs(dlat);

                    // For 127.5125 the degrees are 127, the minutes 0.5125*60 = 30.75, giving 30,
                    // and the seconds 0.75*60 = 45.00; it prints as 127˚30'45.00"E, with longitude
                    // padded to three digits and latitude to two.
                    DegToDms(dlon, ref degX, ref minX, ref secX);
                    DegToDms(dlat, ref degY, ref minY, ref secY);
                    var strX = string.Format("{0:d3}˚{1:d2}'{2:f2}\"{3}", degX, minX, secX, ew);
                    var strY = string.Format("{0:d2}˚{1:d2}'{2:f2}\"{3}", degY, minY, secY, ns);
                    text = string.Format("{0}  {1}", strY, strX);
                }
                else if (CoordType == eCoordinateType.COORDTYPE_DM)
                {
                    int degX = 0, degY = 0;
                    double minX = 0, minY = 0;
                    double dlon = xx;
                    double dlat = yy;
                    if (dlon < 0)
                        dlon = Math.Abs(dlon);
                    if (dlat < 0)
                        dlat = Math.Abs(dlat);

                    // For 127.25 the degrees are 127 and the minutes 0.25*60 = 15, printed as
                    // 127˚15.0000'E with four decimal places.
                    DegToDm(dlon, ref degX, ref minX);
                    DegToDm(dlat, ref degY, ref minY);
                    var strX = string.Format("{0:d3}˚{1:f4}'{2}", degX, minX, ew);
                    var strY = string.Format("{0:d2}˚{1:f4}'{2}", degY, minY, ns);
                    text = string.Format("{0}  {1}", strY, strX);
                }
            }
            else
            {
                // A reference whose CoordType is not geographic shows the raw stored coordinates,
                // x then y, in default number format.
                double dlon = pos.x;
                double dlat = pos.y;
                text = string.Format("{0}  {1}", dlon, dlat);
            }

            NText.SetText(text);

            if (bResetTextPos == true)
            {
                // The offset of 5 is used as it is, or divided by 108000 when the reference is
                // geographic and its CoordType is geographic.
                double off = 5;
                if (SR.CoordType == eCoordType.COORDTYPE_GEOGRAPHIC)
                {
                    if (SR.IsGeographic() == true)//경도, 위도 타입
                    {
                        off /= 108000.0;
                    }
                }
                double x0 = pos.x + off;
                double y0 = pos.y + off;
                double x1 = 0, y1 = 0;
                // The auto-fit text size is converted to a figure width and scaled by WPP into
                // world units, then added to the offset corner. For example, point (100,200),
                // offset 5, a size of 80 by 20 and a WPP of 0.5 give the box (105,205)-(145,215).
                NText.GetTextCtrlAutoSize(ref x1, ref y1);
                x1 = NText.GetFigureWidthByRichTextBoxWidth(x1);

                x1 *= NText.WPP;
                y1 *= NText.WPP; 

                x1 += x0;
                y1 += y0;

                NText.Set(x0, y0, 0, x1, y1, 0);
            }
        }

        /// <summary>
        /// Splits a decimal degree value into whole degrees, whole minutes and fractional seconds.
        /// For a negative input the sign is put on the first part that is not zero.
        /// </summary>
        private void DegToDms(double deg, ref int Deg, ref int Min, ref double Sec)
        {
            double fd = Math.Abs(deg);
            Deg = (int)fd;
            fd = (fd - Deg) * 60.0;
            Min = (int)fd;
            Sec = (fd - Min) * 60.0;

            if (deg < 0)
            {
                if (Deg != 0)
                {
                    Deg = -Deg;
                }
                else if (Min != 0)
                {
                    Min = -Min;
                }
                else if (Sec != 0)
                {
                    Sec = -Sec;
                }
            }
        }

        /// <summary>
        /// Rebuilds decimal degrees from the absolute parts; a minus sign on the degrees, minutes
        /// or seconds, checked in that order, makes the result negative.
        /// </summary>
        private void DmsToDeg(int Deg, int Min, double Sec, ref double deg)
        {
            deg = Math.Abs(Deg) + Math.Abs(Min) / 60.0 + Math.Abs(Sec) / 3600.0;
            if (Deg < 0)
            {
                deg = -deg;
            }
            else if (Min < 0)
            {
                deg = -deg;
            }
            else if (Sec < 0)
            {
                deg = -deg;
            }
        }

        /// <summary>
        /// Like DegToDms, but it keeps fractional minutes and has no seconds part.
        /// </summary>
        private void DegToDm(double deg, ref int Deg, ref double Min)
        {
            double fd = Math.Abs(deg);
            Deg = (int)fd;
            fd = (fd - Deg) * 60.0;
            Min = fd;

            if (deg < 0)
            {
                if (Deg != 0)
                {
                    Deg = -Deg;
                }
                else if (Min != 0)
                {
                    Min = -Min;
                }
            }
        }

        private void DmToDeg(int Deg, double Min, ref double deg)
        {
            deg = Math.Abs(Deg) + Math.Abs(Min) / 60.0;
            if (Deg < 0)
            {
                deg = -deg;
            }
            else if (Min < 0)
            {
                deg = -deg;
            }
        }

        internal override void Normalize(double sfX0, double sfX1, double sfY0, double sfY1)
        {
            base.Normalize(sfX0, sfX1, sfY0, sfY1);

            NPoint.Normalize(sfX0, sfX1, sfY0, sfY1);

            // The label's world-per-pixel factor is scaled by sfX1 so that the label box, placed
            // again just below, keeps its size on screen.
            NText.WPP *= sfX1;

            ChangeTextPosition();
        }

        internal void ReCalcMeasureTextBoundAfterNormalize(double wpy, double sfX0, double sfX1, double sfY0, double sfY1)
        {
            NText.ReCalcAutoSizeTextBoundAfterNormalize(wpy, sfX0, sfX1, sfY0, sfY1);
        }

        internal override void GetResources(ref List<string> resList)
        {
            NText.GetResources(ref resList);
        }

        /// <summary>
        /// Accepts either the DrawProperties element itself or a parent that contains it, and
        /// returns false when neither is found.
        /// </summary>
        internal protected override bool LoadDrawInfoFromXMLElem(XmlElement elem)
        {
            if (elem == null)
                return false;

            if (elem.Name != "DrawProperties")
            {
                elem = elem.SelectSingleNode("DrawProperties") as XmlElement;
                if (elem == null)
                    return false;
            }

            base.LoadDrawInfoFromXMLElem(elem);

            // The loaded line settings are passed through the overriding setters so that the point
            // marker gets them too.
            SetLineColor(LineColor);

            SetLineStyle(LineStyle);

            SetLineThick(LineThick);

            // The point's thickness unit is set from ThickUnit with a wpy of 1.
            NPoint.SetThickUnit(true, ThickUnit, 1);

            return true;
        }

        internal override XmlElement GenerateObjXMLElem(XmlDocument doc)
        {
            if (doc == null)
                return null;

            // The element name equals ToObjectString, which LoadObjFromXMLElem checks before
            // reading anything.
            XmlElement anObj = doc.CreateElement(ToObjectString());
            SetBasicInfoXMLAttribute(anObj);

            XmlElement drawInfo = GenerateDrawInfoXMLElem(doc);
            if (drawInfo != null)
            {
                anObj.AppendChild(drawInfo);
            }

            string strObjectProjection = string.Empty;
            XmlElement objProjection = doc.CreateElement("ObjectProjectionWKT");
            if (objProjection != null)
            {
                string wkt = "";
                SR.exportToWkt(ref wkt);
                objProjection.InnerText = wkt;
                anObj.AppendChild(objProjection);
            }
            XmlElement position = doc.CreateElement("Position");
            if (position != null)
            {
                // The position is written with the invariant culture, twelve decimals and commas
                // between the parts, the form that Nan.GetPosFromString reads back.
                strObjectProjection = string.Format(CultureInfo.InvariantCulture, "{0:f12},{1:f12},{2:f12}", NPoint.Position.x, NPoint.Position.y, NPoint.Position.z);
                position.InnerText = strObjectProjection;
                anObj.AppendChild(position);
            }
            XmlElement measureText = doc.CreateElement("MeasureText");
            if (measureText != null)
            {
                // The label writes its own element, nested inside MeasureText; loading reads that
                // element back as the first child.
                XmlElement aText = NText.GenerateObjXMLElem(doc);
                if (aText != null)
                    measureText.AppendChild(aText);

                anObj.AppendChild(measureText);
            }
            XmlElement pointCoordType = doc.CreateElement("MeasureUnitType");
            if (pointCoordType != null)
            {
                // The coordinate format is stored by enum name; loading parses it back with
                // Enum.Parse, which throws on an unknown name.
                strObjectProjection = CoordType.ToString();
                pointCoordType.InnerText = strObjectProjection;
                anObj.AppendChild(pointCoordType);
            }
            XmlElement pointType = doc.CreateElement("PointType");
            if (pointType != null)
            {
                strObjectProjection = NPoint.GetPointType().ToString();
                pointType.InnerText = strObjectProjection;
                anObj.AppendChild(pointType);
            }
            XmlElement pointSize = doc.CreateElement("PointSize");
            if (pointSize != null)
            {
                var val = NPoint.GetPointSize();
                strObjectProjection = string.Format("{0}", val);
                pointSize.InnerText = strObjectProjection;
                anObj.AppendChild(pointSize);
            }
            
            return anObj;
        }

        /// <summary>
        /// Fails fast when the element is null or has another name. Each child element that is
        /// missing leaves its current value.
        /// </summary>
        internal override bool LoadObjFromXMLElem(XmlElement elem)
        {
            if (elem == null)
                return false;

            if (elem.Name != ToObjectString())
                return false;

            GetBasicInfoXMLAttribute(elem);

            LoadDrawInfoFromXMLElem(elem);

            double x, y, z;
            x = y = z = 0;
            string strInfo = string.Empty;
            XmlElement wkt = elem.SelectSingleNode("ObjectProjectionWKT") as XmlElement;
            if (wkt != null)
            {
                strInfo = wkt.InnerText;
                // The reference is imported before the label is rebuilt at the end, because
                // ChangeTextPosition depends on SR.
                SR.importFromWkt(strInfo);
            }
            XmlElement position = elem.SelectSingleNode("Position") as XmlElement;
            if (position != null)
            {
                strInfo = position.InnerText;
                if (Nan.GetPosFromString(strInfo, ref x, ref y, ref z))
                {
                    // The position is set on the point child directly, so the label box loaded
                    // just below is not moved.
                    NPoint.SetPosition(x, y, z);
                }
            }
            XmlElement measureText = elem.SelectSingleNode("MeasureText") as XmlElement;
            if (measureText != null)
            {
                XmlElement aText = measureText.FirstChild as XmlElement;
                if (aText != null)
                    NText.LoadObjFromXMLElem(aText);
            }
            XmlElement pointCoordType = elem.SelectSingleNode("MeasureUnitType") as XmlElement;
            if (pointCoordType != null)
            {
                strInfo = pointCoordType.InnerText;
                CoordType = (eCoordinateType)Enum.Parse(typeof(eCoordinateType), strInfo);
            }
            XmlElement pointType = elem.SelectSingleNode("PointType") as XmlElement;
            if (pointType != null)
            {
                strInfo = pointType.InnerText;
                ePointType type = (ePointType)Enum.Parse(typeof(ePointType), strInfo);
                SetPointType(type);
            }
            XmlElement pointSize = elem.SelectSingleNode("PointSize") as XmlElement;
            if (pointSize != null)
            {
                strInfo = pointSize.InnerText;
                // Convert.ToInt32 needs integer text here and throws on anything else.
                var size = Convert.ToInt32(strInfo);
                SetPointSize(size);
            }

            // false keeps the label geometry loaded from MeasureText and only rebuilds the text
            // from the loaded position, reference and coordinate format.
            ChangeTextPosition(false);
            return true;
        }
    }

}
