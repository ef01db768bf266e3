/*
 * Measures a circle's radius and area with four child objects: a circumference ellipse, a radius
 * line from the center, and two text boxes, one for the radius and one for the area. Set squares
 * the dragged box, builds the ellipse, draws the line to the 45° point on the circle, then calls
 * ChangeTextPosition and CalcRange. ChangeTextPosition computes the text strings from the line's
 * length, using a geodetic distance when SR is geographic. HitTest shifts the line and ellipse hit
 * indexes by fixed offsets, and MoveVertex decodes them to resize or move the measurement. XML
 * save and load write the children and the projection WKT, then refresh the text.
 */
using System;
using System.Xml;
using System.Windows.Media;
using System.Windows;
using System.Collections.Generic;
using Elnovex.NXDL.NCC;
using System.Windows.Controls;
using System.Linq;
namespace Elnovex.NXDL.NXAnnotation.NAnnotation
{
	#region NanMeasureRadius Class

	public class NanMeasureRadius : NanObj
	{
		
		#region Member Variables

		/// <summary>
		/// Added to the line's hit index so MoveVertex can tell a line hit apart. A line index of 1
		/// becomes 102 and decodes back to 1.
		/// </summary>
		const int					NLineHitOffset					= 101;
		/// <summary>
		/// Added to ellipse hit indexes. MoveVertex only handles indexes from 100 to 199, so
		/// results at 201 and above make it return null.
		/// </summary>
		const int					NEllipseHitOffset				= 201;
		const string				NTextAreaName					= "MeasureTextArea";
		const string				NTextRadiusName					= "MeasureTextRadius";
		const string				NLineName						= "RadiusLine";
		const string				NEllipseName					= "CircumferenceEllipse";
		
		internal NanEllipse			NEllipse				= new NanEllipse();
		internal NanLine			NLine					= new NanLine();
		internal NanFigureText		NTextArea				= new NanFigureText(eFigureTextType.Rect);
		internal NanFigureText		NTextRadius				= new NanFigureText(eFigureTextType.Rect);
		/// <summary>
		/// Projection of the coordinates. It decides between geodetic and planar measurement and
		/// unit formatting, and is saved as WKT in the XML.
		/// </summary>
		public XSpatialReference	SR						= new XSpatialReference();
		#endregion.

		#region Constructor / Destructor

		public NanMeasureRadius()
        {
			_name	= "MeasureRadius";
			_type	= eAnnType.MeasureRadius;	
			// Makes every child object non-rotatable. The text boxes are set the same way again in
			// InitTextBox.
			SetAllObjProperties(obj =>
			{
				obj.SetRotatable(false);

			});
			NEllipse.Name = NEllipseName;
			NLine.Name = NLineName;

			InitTextBox(NTextArea, NTextAreaName);
			InitTextBox(NTextRadius, NTextRadiusName);
        }

        /// <summary>
        /// Styles a measurement text box as a read-only, non-rotatable, non-scalable
        /// yellow-bordered label. ParentObj links it back to this annotation.
        /// </summary>
        private void InitTextBox(NanFigureText objText, string name)
        {
			objText.IsMeasureText = true;
			objText.Name = name;
			objText.ParentObj = this;
			objText.SetRotatable(false);
			objText.SetScalable(false);
			objText.SetIsDrawBorder(true);
			objText.SetIsDrawFill(true);
			objText.IsEditable = false;
			objText.SetSelectionHAlignment(TextAlignment.Center);
			objText.SetLineColor(Colors.Yellow);
			objText.SetLineThick(1);
			objText.SetLineStyle(eLineStyle.Solid);
			objText.SetForeColor(Colors.White);
			objText.SetFillStyle(eFillStyle.Solid);
			objText.SetSelectionFontSize(10, 10, 1);
			objText.SetSelectionFontFamily(new FontFamily("돋움"));
			objText.SetSelectionFontSolidColor(Colors.Blue);
		}
		#endregion

		#region  XML Parsing
		
		internal override XmlElement GenerateObjXMLElem(XmlDocument doc)
		{
			if (doc == null)
				return null;

			// The two text boxes share one element name. Each one gets a "name" attribute below so
			// LoadObjFromXMLElem can tell them apart.
			XmlElement objElem = doc.CreateElement(ToObjectString());
			SetBasicInfoXMLAttribute(objElem);

			XmlElement drawInfo = GenerateDrawInfoXMLElem(doc);
			if (drawInfo != null)
				objElem.AppendChild(drawInfo);

			XmlElement wkt = doc.CreateElement("ObjectProjectionWKT");
			if (wkt != null)
			{
				string srWKT = "";
				// The SR projection is stored as WKT text. LoadObjFromXMLElem reads it back before
				// the children, so the text refresh at the end of loading measures in the right
				// system.
				SR.exportToWkt(ref srWKT);
				wkt.InnerText = srWKT;
				objElem.AppendChild(wkt);
			}

			XmlElement nanEllipseElem = NEllipse.GenerateObjXMLElem(doc);
			if (nanEllipseElem != null)
				objElem.AppendChild(nanEllipseElem);

			XmlElement nanLineElem = NLine.GenerateObjXMLElem(doc);
			if (nanLineElem != null)
				objElem.AppendChild(nanLineElem);

			XmlElement nanFigTextElem = NTextArea.GenerateObjXMLElem(doc);
			if (nanFigTextElem != null)
			{
				nanFigTextElem.SetAttribute("name", NTextArea.Name);
				objElem.AppendChild(nanFigTextElem);
			}

			XmlElement nanFigTextRadiusElem = NTextRadius.GenerateObjXMLElem(doc);
			if (nanFigTextRadiusElem != null)
			{
				nanFigTextRadiusElem.SetAttribute("name", NTextRadius.Name);
				objElem.AppendChild(nanFigTextRadiusElem);
			}

			return objElem;
		}

		internal override bool LoadObjFromXMLElem(XmlElement elem)
		{
			if (elem == null)
				return false;
			// Only an element named by ToObjectString is accepted. Any other element returns false
			// without changing anything.
			if (elem.Name != ToObjectString())
				return false;

			GetBasicInfoXMLAttribute(elem);
			LoadDrawInfoFromXMLElem(elem);

			XmlElement wkt = elem.SelectSingleNode("ObjectProjectionWKT") as XmlElement;
			if (wkt != null)
			{
				SR.importFromWkt(wkt.InnerText??"");
			}

			XmlElement nanEllipseElem = elem.SelectSingleNode(NanEllipse.ToObjectString()) as XmlElement;
			if (nanEllipseElem != null)
			{
				NEllipse.LoadObjFromXMLElem(nanEllipseElem);
			}

			XmlElement nanLineElem = elem.SelectSingleNode(NanLine.ToObjectString()) as XmlElement;
			if (nanLineElem != null)
			{
				NLine.LoadObjFromXMLElem(nanLineElem);
			}

			// A text element is applied only when its name attribute matches one of the two fixed
			// names. Any other text element is ignored.
			XmlNodeList nanFigTextElements = elem.SelectNodes (NanFigureText.ToObjectString());
			if (nanFigTextElements != null)
			{
				foreach (XmlElement nanFigTextElem in nanFigTextElements)
				{
					if (nanFigTextElem.GetAttribute("name") == NTextAreaName)
					{
						NTextArea.LoadObjFromXMLElem(nanFigTextElem);
					}
					else if (nanFigTextElem.GetAttribute("name") == NTextRadiusName)
					{
						NTextRadius.LoadObjFromXMLElem(nanFigTextElem);
					}
				}
			}


			// Recomputes the radius and area strings from the loaded line. Passing false keeps the
			// text box positions that were read from the XML.
			ChangeTextPosition(false);

			return true;
		}

		protected internal override XmlElement GenerateDrawInfoXMLElem(XmlDocument doc)
		{
			return base.GenerateDrawInfoXMLElem(doc);
		}

		protected internal override bool LoadDrawInfoFromXMLElem(XmlElement elem)
		{
			return base.LoadDrawInfoFromXMLElem(elem);
		}

		#endregion

		#region Member Functions
		/// <summary>
		/// Applies one action to all four children in a fixed order: ellipse, line, area text,
		/// radius text. The constructor, MoveObject and CalcRange all rely on it.
		/// </summary>
		internal void SetAllObjProperties(Action<NanObj> action)
		{
			if (action == null)
				return;

			action(NEllipse);
			action(NLine);
			action(NTextArea);
			action(NTextRadius);
		}

		internal void SetAllTextSizeUnit(Action<NanFigureText> action)
		{
			if (action == null)
				return;

			action(NTextArea);
			action(NTextRadius);
		}
		#endregion

		///////////////////////////////////
		///복제
		///////////////////////////////////
		#region CreateClone
		protected override NanObj CreateClone()
		{
			return new NanMeasureRadius();
		}

		
		public static string ToObjectString()
		{
			return "NanMeasureRadius";
		}
		#endregion

		/// <summary>
		/// Only the text colour reaches the text boxes. The other style setters below change the
		/// ellipse and/or line, then this object.
		/// </summary>
		public override void SetTextColor(Color br)
		{
			base.SetTextColor(br);
			NTextArea.SetTextColor(br);
			NTextRadius.SetTextColor(br);
		}

		public override void SetLineColor(Color br)
		{
			NEllipse.SetLineColor(br);
			NLine.SetLineColor(br);
			base.SetLineColor(br);
		}

		public override void SetForeColor(Color br)
		{
			NEllipse.SetForeColor(br);
			base.SetForeColor(br);
		}

		public override void SetBackColor(Color br)
		{
			NEllipse.SetBackColor(br);
			base.SetBackColor(br);
		}

		public override void SetLineStyle(eLineStyle ls, System.Windows.Media.DoubleCollection userDashStyle = null)
		{
			NEllipse.SetLineStyle(ls, userDashStyle);
			NLine.SetLineStyle(ls, userDashStyle);
			
			base.SetLineStyle(ls, userDashStyle);
		}

		public override void SetFillStyle(eFillStyle fs)
		{
			NEllipse.SetFillStyle(fs);
			base.SetFillStyle(fs);
		}

		public override void SetLineThick(double thick)
		{
			NEllipse.SetLineThick(thick);
			NLine.SetLineThick(thick);
			base.SetLineThick(thick);
		}

		public override void SetThickUnit(bool useSizeUnit, double defaultSize, double wpy)
		{
			base.SetThickUnit(useSizeUnit, defaultSize, wpy);
			NEllipse.SetThickUnit(useSizeUnit, defaultSize, wpy);
			NLine.SetThickUnit(useSizeUnit, defaultSize, wpy);

			NTextArea.SetThickUnit(useSizeUnit, defaultSize, wpy);
			NTextRadius.SetThickUnit(useSizeUnit, defaultSize, wpy);
		}

		/// <summary>
		/// Passes the text size unit only to the two text boxes; this object's own base setting is
		/// not changed.
		/// </summary>
		public virtual void SetTextSizeUnit(bool useSizeUnit, double defaultTextSizeUnit, double wpy)
		{
			NTextArea.SetTextSizeUnit(useSizeUnit, defaultTextSizeUnit, wpy);
			NTextRadius.SetTextSizeUnit(useSizeUnit, defaultTextSizeUnit, wpy);
		}

		public override void SetIsDrawBorder(bool draw)
		{
			NEllipse.SetIsDrawBorder(draw);
			NLine.SetIsDrawBorder(draw);

			base.SetIsDrawBorder(draw);

		}

		public override void SetIsDrawFill(bool draw)
		{
			NEllipse.SetIsDrawFill(draw);
			NLine.SetIsDrawFill(draw);

			base.SetIsDrawFill(draw);
		}

		/// <summary>
		/// Deep-copies the children and SR. Each text box's ParentObj is pointed at the new clone
		/// so it does not refer back to the source.
		/// </summary>
		public override object Clone()
		{
			var clone = (NanMeasureRadius)base.Clone();
			clone.NEllipse			= (NanEllipse)NEllipse.Clone();
			clone.NLine				= (NanLine)NLine.Clone();
			clone.NTextArea			= (NanFigureText)NTextArea.Clone();
			clone.NTextArea.ParentObj = clone;
			clone.NTextRadius		= (NanFigureText)NTextRadius.Clone();
			clone.NTextRadius.ParentObj = clone;
			clone.SR				= SR.Clone();

			return clone;
		}

		internal override void GetResources(ref List<string> resList)
		{
			NTextArea.GetResources( ref resList);
			NTextRadius.GetResources(ref resList);
		}

		///////////////////////////////////////////////////////////////////
		///변경
		/// ///////////////////////////////////////////////////////////////
		public void Set(double x1, double y1, double z1, double x2, double y2, double z2)
		{
			// Turns the drag box into a square so the ellipse becomes a circle. The larger of the
			// |dx| and |dy| differences is used for both sides, keeping the drag direction. For
			// example, first (0,0) and end (10,4) give (10,10), and end (-3,-8) gives (-8,-8). Z
			// is left as given.
			XVertex3d firstPoint = new XVertex3d(x1, y1, z1);
			XVertex3d endPoint = new XVertex3d(x2, y2, z2);

			XVertex3d diff = endPoint - firstPoint;
			diff.x = Math.Abs(diff.x);
			diff.y = Math.Abs(diff.y);

			if (endPoint.x >= firstPoint.x && endPoint.y >= firstPoint.y)
			{
				if (diff.x >= diff.y)
				{
					endPoint.y = firstPoint.y + diff.x;
				}
                else
                {
					endPoint.x = firstPoint.x + diff.y;

				}
			}
			else if (endPoint.x < firstPoint.x && endPoint.y >= firstPoint.y)
			{
				if (diff.x >= diff.y)
				{
					endPoint.y = firstPoint.y + diff.x;
				}
				else
				{
					endPoint.x = firstPoint.x - diff.y;
				}
			}
			else if (endPoint.x < firstPoint.x && endPoint.y < firstPoint.y)
			{
				if (diff.x >= diff.y)
				{
					endPoint.y = firstPoint.y - diff.x;
				}
				else
				{
					endPoint.x = firstPoint.x - diff.y;
				}
			}
			else
			{
				if (diff.x >= diff.y)
				{
					endPoint.y = firstPoint.y - diff.x;
				}
				else
				{
					endPoint.x = firstPoint.x + diff.y;
				}
			}

			
			NEllipse.Set(firstPoint.x, firstPoint.y, firstPoint.z, endPoint.x, endPoint.y, endPoint.z);
			// The midpoint of the squared box is the circle's center. The radius line runs from
			// there to the 45° point.
			XVertex3d middlePoint = (firstPoint + endPoint) / 2;
			XVertex3d radiusPoint = GetCoordInCircle(45);

			NLine.SetStartVertex(middlePoint);
			NLine.SetEndVertex(radiusPoint);

			ChangeTextPosition(true);
			// Runs after the text is placed, so the object's extents include the text boxes.
			CalcRange();
		}


		/// <summary>
		/// Radius is the length of NLine. Area is π·r². When SR is geographic, the line ends are
		/// first converted to EPSG:4326 if SR differs from it, then measured geodetically.
		/// </summary>
		public void ChangeTextPosition(bool bResetTextPos = true)
        {
			double dRadius = 0, dArea = 0;
			var lineStartPoint = NLine.GetStartVertex();
			var lineEndPoint = NLine.GetEndVertex();

			string strRadius = string.Empty;
			string strArea = string.Empty;

			if (SR.IsGeographic())
			{
				XSpatialReference sr4326 = new XSpatialReference();
				sr4326.importFromEPSG(4326);
				XVertex3d startGeo = new XVertex3d(lineStartPoint);
				XVertex3d endGeo = new XVertex3d(lineEndPoint);
				if (SR.IsSame(sr4326) == false)
				{
					XCoordinateTransformation cst = new XCoordinateTransformation();
					cst.CreateCoordinateTransform(ref SR, ref sr4326);
					cst.TransformPt(ref startGeo.x, ref startGeo.y);
					cst.TransformPt(ref endGeo.x, ref endGeo.y);
				}
				dRadius = Xcc.CalcGeodeticDistance(XAngle.FromDegree(startGeo.x), XAngle.FromDegree(startGeo.y), XAngle.FromDegree(endGeo.x), XAngle.FromDegree(endGeo.y));
				dArea = Math.PI * Math.Pow(dRadius, 2);
			}
			else
			{
				dRadius = (lineEndPoint - lineStartPoint).Length;
				dArea = Math.PI * Math.Pow(dRadius, 2);
			}

			// Units are added only for geographic coordinates. A radius of 1500 shows "1.50 km".
			// The area π·1500² ≈ 7,068,583 is at least 1000², so it shows "7.0686 ㎢". Planar
			// coordinates show bare numbers.
			if (SR.CoordType == eCoordType.eCT_Geographic)
            {
				if (dRadius >= 1000)
                {
					strRadius = string.Format("{0:F2} km", dRadius /= 1000);
				}
				else
                {
					strRadius = string.Format("{0:F2} m", dRadius);
                }
				if (dArea >= Math.Pow(1000, 2))
				{
					strArea = string.Format("{0:F4} ㎢", dArea /= Math.Pow(1000, 2));
				}
				else
				{
					strArea = string.Format("{0:F4} ㎡", dArea);
				}
			}
            else
            {
				strRadius = string.Format("{0:F2}", dRadius);
				strArea   = string.Format("{0:F4}", dArea);
			}

			NTextRadius.SetText(strRadius);
			NTextArea.SetText(strArea);

			if (bResetTextPos)
			{
				// Both boxes are offset along x by fractions of the line length. For a length of
				// 10, the radius text starts at end.x+1 and the area text at start.x+11, each at
				// its point's y.
				XVertex3d diff = lineEndPoint - lineStartPoint;
				SetTextPosition(NTextRadius, lineEndPoint.x + (diff.Length * 0.1), lineEndPoint.y);
				SetTextPosition(NTextArea, lineStartPoint.x + (diff.Length * 1.1), lineStartPoint.y);
			}
		}

		/// <summary>
		/// Sizes the box from its auto-sized text control. The width is converted to figure width,
		/// and both sides are multiplied by the box's WPP. The box then spans from the start point
		/// to that size in +x and +y.
		/// </summary>
		private void SetTextPosition(NanFigureText textBox, double startX, double startY)
        {

			double textSizeX = 0;
			double textSizeY = 0;
			textBox.GetTextCtrlAutoSize(ref textSizeX, ref textSizeY, -1);
			textSizeX = textBox.GetFigureWidthByRichTextBoxWidth(textSizeX);
			textSizeX *= textBox.WPP;
			textSizeY *= textBox.WPP;

			var endX = startX + textSizeX;
			var endY = startY + textSizeY;

			textBox.Set(startX, startY, 0, endX, endY, 0);
		}

		/// <summary>
		/// Returns the point at the given angle on the circle. The center is taken as the midpoint
		/// of ellipse Bound[1] and Bound[3], and the radius as half the ellipse width. With radius
		/// 5 at 45°, the offset is about (3.54, 3.54).
		/// </summary>
		private XVertex3d GetCoordInCircle(double angle)
		{
			XVertex3d center = (NEllipse.Bound[1] + NEllipse.Bound[3]) / 2;
			double width = NEllipse.Width / 2;

			double rad = angle * Math.PI / 180;

			return (new XVertex3d(width * Math.Cos(rad), width * Math.Sin(rad), 0)) + center;
		}

		///////////////////////////////////////////////////////////////////
		///이동
		/// ///////////////////////////////////////////////////////////////
		internal override void MoveObject	(double dx, double dy, double dz = 0, int hitIndex = -1)
		{
			// Nothing moves when dx and dy are both zero, even if dz is not.
			if (dx == 0 && dy == 0)
				return;

			SetAllObjProperties(obj =>
			{
				obj.MoveObject(dx, dy, dz, hitIndex);
			});

			CalcRange();
		}

		///////////////////////////////////////////////////////////////////
		///HitTest
		/// ///////////////////////////////////////////////////////////////
		internal override NanObj HitTest (XVertex3d vt, double wpp, ref XHitFlag hit)
		{
			if (Hide)
            {
				hit.Flag = eHitFlag.eHF_None;
				hit.Index = -1;
				return null;
			}

			// Widens the bounding box check by the hit tolerance plus half the scaled line
			// thickness, so hits on a thick border still count.
			double offset = (wpp * Nan.XVCOBJ_HITTEST_WIDTH) + (ThickUnit * (LineThick * 0.5));
			if (vt.x < MinX - offset || vt.x > MaxX + offset ||
				vt.y < MinY - offset || vt.y > MaxY + offset)
			{
				hit.Flag = eHitFlag.eHF_None;
				hit.Index = -1;
				return null;
			}

			// Text boxes are checked first and returned themselves. Line and ellipse hits return
			// this annotation with an offset index.
			NTextRadius.HitTest(vt, wpp, ref hit);
			if (hit.Flag != eHitFlag.eHF_None)
			{
				return NTextRadius;
			}

			NTextArea.HitTest(vt, wpp, ref hit);
			if (hit.Flag != eHitFlag.eHF_None)
			{
				return NTextArea;
			}

			NLine.HitTest(vt, wpp, ref hit);
			if (hit.Flag != eHitFlag.eHF_None)
			{
				hit.Index += NLineHitOffset;
				return this;
			}
			NEllipse.HitTest(vt, wpp, ref hit);
			if (hit.Flag != eHitFlag.eHF_None)
			{
				hit.Index += NEllipseHitOffset;
				return this;
			}

			hit.Flag = eHitFlag.eHF_None;
			hit.Index = -1;
			return null;
		}

		///////////////////////////////////////////////////////////////////
		///MoveVertex
		/// ///////////////////////////////////////////////////////////////
		internal override XVertex3d MoveVertex(int nIndex, double dx, double dy, double dz = 0)
		{
			// A line hit index that decodes to 1 drags the line's end point. The circle is rebuilt
			// as a square box around the line start, with half-width equal to the new line length.
			// Other line indexes move the whole measurement.
			if (nIndex >= 100 && nIndex < 200)
			{
				nIndex -= NLineHitOffset;
				if (nIndex == 1)
				{
					var startPoint = NLine.GetStartVertex();
					var endPoint = NLine.GetEndVertex();

					endPoint.x += dx;
					endPoint.y += dy;

					XVertex3d diff = endPoint - startPoint;
					// The line keeps its own start and old end here. The returned endPoint and the
					// new circle size are based on the moved end.
					NEllipse.Set(startPoint.x - diff.Length, startPoint.y - diff.Length, 0, startPoint.x + diff.Length, startPoint.y + diff.Length, 0);

					ChangeTextPosition(true);
					CalcRange();

					return endPoint;
				}
				else
				{
					MoveObject(dx, dy, dz);
					CalcRange();
					return NLine.GetStartVertex();
				}
			}
			return null;
		}

		///////////////////////////////////////////////////////////////////
		///리사이징
		/// ///////////////////////////////////////////////////////////////
		internal override void MoveScaleInGroup (XVertex3d vBasePoint, double scaleX, double scaleY, double changeCx, double changeCy, bool isSameRatio = false)
		{
			// Skipped on a null base point or with no scaling in either axis.
			if (vBasePoint == null || (scaleX == 1 && scaleY == 1 ))
				return;

			ChangeScale(ref scaleX, ref scaleY, isSameRatio);

			double cx = (Bound.Min(t => t.x) + Bound.Max(t => t.x)) / 2;
			double cy = (Bound.Min(t => t.y) + Bound.Max(t => t.y)) / 2;

			XVertex3d sPoint = NLine.GetStartVertex();
			XVertex3d ePoint = NLine.GetEndVertex();

			// Both line ends are scaled around the base point. The new radius is their distance
			// apart. The center is then moved to (changeCx, changeCy) and the line is redrawn to
			// the 45° point.
			sPoint = Nan.CalcScalingVertex(sPoint, vBasePoint, scaleX, scaleY, cx, cy, RotateAngle);
			ePoint = Nan.CalcScalingVertex(ePoint, vBasePoint, scaleX, scaleY, cx, cy, RotateAngle);

			var diff = (sPoint - ePoint).Length;

			double changeCxDiff = changeCx - sPoint.x;
			double changeCyDiff = changeCy - sPoint.y;

			sPoint.x += changeCxDiff;
			sPoint.y += changeCyDiff;

			NEllipse.Set(sPoint.x - diff, sPoint.y - diff, 0, sPoint.x + diff, sPoint.y + diff, 0);
			XVertex3d radiusPoint = GetCoordInCircle(45);

			NLine.SetStartVertex(sPoint);
			NLine.SetEndVertex(radiusPoint);

			ChangeTextPosition(true);
			CalcRange();
		}

		internal override void MoveScaleInGroup (double sfx0, double sfx1, double sfy0, double sfy1)
		{
			double obj_sfx0, obj_sfx1, obj_sfy0, obj_sfy1, obj_changedCx, obj_changedCy;
			// CalcObjectScale turns the group factors into factors for this object. The ellipse
			// and line apply them separately; the text boxes are then repositioned from the scaled
			// line.
			CalcObjectScale(sfx0, sfx1, sfy0, sfy1, out obj_sfx0, out obj_sfx1, out obj_sfy0, out obj_sfy1, out obj_changedCx, out obj_changedCy);

			double cx = (_bound.Min(t => t.x) + _bound.Max(t => t.x)) / 2;
			double cy = (_bound.Min(t => t.y) + _bound.Max(t => t.y)) / 2;

			NEllipse.ApplyScale(obj_sfx0, obj_sfx1, obj_sfy0, obj_sfy1, cx, cy, obj_changedCx, obj_changedCy);
			NLine.ApplyScale(obj_sfx0, obj_sfx1, obj_sfy0, obj_sfy1);
			

			CalcRange();
			ChangeTextPosition(true);
		}

		///////////////////////////////////////////////////////////////////
		///Range 계산
		/// ///////////////////////////////////////////////////////////////
		public override void CalcRange()
		{
			// Children are recalculated first so the union below uses current extents. MinX and
			// MinY start at double.MaxValue and MaxX and MaxY start at double.MinValue, so the
			// first child always replaces them.
			SetAllObjProperties(obj =>
			{
				obj.CalcRange();
			});

			MinX = MinY = double.MaxValue;
			MaxX = MaxY = double.MinValue;
			SetAllObjProperties(obj =>
			{
				MinX = Math.Min(MinX, obj.MinX);
				MinY = Math.Min(MinY, obj.MinY);
				MaxX = Math.Max(MaxX, obj.MaxX);
				MaxY = Math.Max(MaxY, obj.MaxY);
			});

			// _bound holds only the ellipse corners: top-left, top-right, bottom-right and
			// bottom-left. MinX, MaxX, MinY and MaxY also include the line and the text boxes.
			_bound[0].x = NEllipse.MinX;
			_bound[0].y = NEllipse.MaxY;
			_bound[1].x = NEllipse.MaxX;
			_bound[1].y = NEllipse.MaxY;
			_bound[2].x = NEllipse.MaxX;
			_bound[2].y = NEllipse.MinY;
			_bound[3].x = NEllipse.MinX;
			_bound[3].y = NEllipse.MinY;
		}

        #region Normalization
        internal override void Normalize(double sfX0, double sfX1, double sfY0, double sfY1)
		{
			// Only the line is normalized. The circle is rebuilt around the line start, using the
			// line length as its radius.
			NLine.Normalize(sfX0, sfX1, sfY0, sfY1);
			NLine.CalcRange();
			var startPoint = NLine.GetStartVertex();
			var endPoint = NLine.GetEndVertex();
			var diff = (startPoint - endPoint).Length;
			NEllipse.Set(startPoint.x - diff, startPoint.y - diff, 0, startPoint.x + diff, startPoint.y + diff, 0);

			// Text scale follows the x factor sfX1 only.
			NTextArea.WPP = NTextArea.WPP * sfX1;
			NTextRadius.WPP = NTextRadius.WPP * sfX1;

			ChangeTextPosition(true);			
		}

		/// <summary>
		/// Passes the post-normalize bound update to each text box, since their sizes depend on
		/// their own auto-sized text.
		/// </summary>
		internal void ReCalcMeasureTextBoundAfterNormalize(double wpy, double sfX0, double sfX1, double sfY0, double sfY1)
        {
			NTextArea.ReCalcAutoSizeTextBoundAfterNormalize(wpy, sfX0, sfX1, sfY0, sfY1);
			NTextRadius.ReCalcAutoSizeTextBoundAfterNormalize(wpy, sfX0, sfX1, sfY0, sfY1);
		}
        #endregion
    }
	#endregion

	#region NShapeTag class

	/// <summary>
	/// 도형을 팝업 메뉴 에서 매핑할 태그 객체
	/// </summary>
	class NShapeTag
	{
		#region Member Variables
		/// <summary>
		/// The shape this tag refers to; the constructor leaves it null.
		/// </summary>
		public NanObj				parent;
		#endregion
		public NShapeTag()
		{
		}
	}
	#endregion
}
