/*
 * Keeps a measured path length and shows it as a text label on the map: a polyline holds the
 * measured vertices and a figure text shows the formatted length. Every vertex change goes through
 * ChangeTextPosition, which sums the segment lengths, writes ResultDistance, sets the label text
 * and can place the label again. The spatial reference SR decides how segments are measured:
 * geodesically for WGS 84 coordinates, in a UTM zone for other geographic systems, or as plain
 * planar lengths. Style setters, moves, scaling, cloning and XML save/load all forward to the two
 * child objects so they stay in step with the parent.
 */
using Elnovex.NXDL.NCC;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Xml;

namespace Elnovex.NXDL.NXAnnotation.NAnnotation
{
	public class NanMeasureDist : NanObj
	{
		bool _disposed;

		/// <summary>
		/// Total length from the last ChangeTextPosition; it is set to 0 at the start of each run
		/// and keeps its old value while there are fewer than two vertices.
		/// </summary>
		public double ResultDistance { get; internal set; } = 0;
		public eMeasureDistUnit UnitType { get; set; }

		/// <summary>
		/// Child shapes owned by this object; Clone replaces both with deep copies, and NText
		/// points back to its owner through ParentObj.
		/// </summary>
		internal NanPolyline NPolyline = new NanPolyline();
		internal NanFigureText NText = new NanFigureText(eFigureTextType.Rect); // measureText
		/// <summary>
		/// Starts as PROJECTED, so lengths are planar sums in the reference's own units until SR is
		/// changed or loaded from XML.
		/// </summary>
		public XSpatialReference SR = new XSpatialReference();

		public NanMeasureDist()
		{
			_type = eAnnType.MeasureDist;
			_name = "MeasureDist";

			SR.CoordType = eCoordType.PROJECTED;

			NPolyline.Name = "MeasureDist Boundary";
			NPolyline.SetRotatable(false);
			NPolyline.SetLineColor(Colors.Yellow);
			NPolyline.SetLineStyle(eLineStyle.Solid);
			NPolyline.SetLineThick(1);

			NText.IsMeasureText = true;
			NText.Name = "MeasureText";
			NText.SetRotatable(false);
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

			SetRotatable(false);
			SetScalable(false);
		}

		/// <summary>
		/// Only sets the flag; the child shapes are not disposed here before the base call.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (!_disposed)
			{
				_disposed = true;
			}

			// call base class
			base.Dispose(disposing);
		}

		protected override NanObj CreateClone() => new NanMeasureDist();

		/// <summary>
		/// Runs the action on the text and then the polyline, but not on this object; a null action
		/// does nothing.
		/// </summary>
		internal void SetAllObjProperties(Action<NanObj> action)
		{
			if (action==null) return;

			action(NText);
			action(NPolyline);
		}

		public override object Clone()
		{
			// base.Clone returns the copy, then the child shapes are cloned separately so the copy
			// shares no polyline, text or spatial reference with the source. ParentObj is pointed
			// at the copy because the cloned text would still refer to the original.
			NanMeasureDist sp = (NanMeasureDist)base.Clone();

			sp.NPolyline = (NanPolyline)NPolyline.Clone();
			sp.NText = (NanFigureText)NText.Clone();
			sp.NText.ParentObj = sp;

			sp.ResultDistance = ResultDistance;
			sp.UnitType = UnitType;
			sp.SR = SR.Clone();

			return sp;
		}

		public override void SetThickUnit(bool useSizeUnit, double defaultSize, double wpy)
		{
			base.SetThickUnit(useSizeUnit, defaultSize, wpy);
			NText.SetThickUnit(useSizeUnit, defaultSize, wpy);
			NPolyline.SetThickUnit(useSizeUnit, defaultSize, wpy);
		}

		public virtual void SetTextSizeUnit(bool useSizeUnit, double defaultTextSizeUnit, double wpy)
		{
			NText.SetTextSizeUnit(useSizeUnit, defaultTextSizeUnit, wpy);
		}

		public override void SetTextColor(Color br)
		{
			base.SetTextColor(br);
			NText.SetSelectionFontSolidColor(br);
		}

		/// <summary>
		/// Line colour, style and thickness go to the polyline only; the label keeps its own border
		/// settings from the constructor.
		/// </summary>
		public override void SetLineColor(Color br)
		{
			base.SetLineColor(br);
			NPolyline.SetLineColor(br);
		}

		public override void SetLineStyle(eLineStyle ls, DoubleCollection userDashStyle = null)
		{
			base.SetLineStyle(ls, userDashStyle);
			NPolyline.SetLineStyle(ls, userDashStyle);
		}

		public override void SetLineThick(double thick)
		{
			base.SetLineThick(thick);
			NPolyline.SetLineThick(thick);
		}

		/// <summary>
		/// Each vertex edit recalculates the length and places the label again at the midpoint of
		/// the first two vertices.
		/// </summary>
		public void AddVertex(XVertex3d vt)
		{
			NPolyline.AddVertex(vt);
			ChangeTextPosition();
		}
        public void SetVertex(int nIndex, XVertex3d vt)
        {
            NPolyline.SetVertex(nIndex, vt);
			ChangeTextPosition();
		}
        public void RemoveVertexAt(int nIndex)
        {
            NPolyline.RemoveVertexAt(nIndex);
			ChangeTextPosition();
		}
 
		internal override void MoveObject(double dx, double dy, double dz = 0.0, int hitIndex = -1)
		{
			// A move with dz only and no dx or dy returns early. Text and polyline shift together,
			// so the label keeps its offset and needs no recalculation.
			if(dx == 0.0 && dy == 0.0)				return;

			NPolyline.MoveObject(dx, dy, dz);
			NText.MoveObject(dx, dy, dz);
			CalcRange();
		}

		internal override XVertex3d MoveVertex(int nIndex, double dx, double dy, double dz = 0)
		{
			// Passing false updates the distance text but leaves the label box where it is.
			NPolyline.MoveVertex(nIndex, dx, dy, dz);
			CalcRange();
			ChangeTextPosition(false);
			return NPolyline.Vertices[nIndex];
		}

		internal override void MoveScaleInGroup(XVertex3d vBasePoint, double scaleX, double scaleY, double changeCx, double changeCy, bool isSameRatio = false)
		{
			// A null base point or a scale of exactly 1 on both axes is a no-op.
			if (vBasePoint == null || (scaleX == 1 && scaleY == 1))				return;
			NPolyline.MoveScaleInGroup(vBasePoint, scaleX, scaleY, changeCx, changeCy, isSameRatio);
			CalcRange();
			ChangeTextPosition();

		}

        internal override void MoveScaleInGroup(double sfx0, double sfx1, double sfy0, double sfy1)
        {
			double obj_sfx0, obj_sfx1, obj_sfy0, obj_sfy1, obj_changedCx, obj_changedCy;
			CalcObjectScale( sfx0,  sfx1,  sfy0,  sfy1,out  obj_sfx0, out  obj_sfx1, out  obj_sfy0, out  obj_sfy1, out  obj_changedCx, out  obj_changedCy);
			// The scale centre comes from _bound as it was before scaling, so _bound must be
			// current from an earlier CalcRange. For example, bounds x 10..30 give dTempCX = 20.
			double dTempCX = (_bound.Min(t => t.x) + _bound.Max(t => t.x)) / 2d;
            double dTempCY = (_bound.Min(t => t.y) + _bound.Max(t => t.y)) / 2d;
			NPolyline.ApplyScale(obj_sfx0, obj_sfx1, obj_sfy0, obj_sfy1, dTempCX, dTempCY, obj_changedCx, obj_changedCy);
			CalcRange();
			ChangeTextPosition();

		}

		internal override NanObj HitTest(XVertex3d vt, double wpp, ref XHitFlag hit)
		{
			// A hidden object clears the hit record so callers do not read a stale flag or index.
			if(Hide)
			{
				hit.Flag = eHitFlag.None;
				hit.Index = -1;
				return null;
			}

			//	find text
			NText.HitTest(vt, wpp, ref hit);
			// The text is tested first, so where it overlaps the line the label wins. The child
			// text is returned rather than this object.
			if (hit.Flag != eHitFlag.None)
				return NText;

            // Find the vertices
            NPolyline.HitTest(vt, wpp, ref hit);
            if (hit.Flag != eHitFlag.None)
                return this;

            return null;
		}

		/// <summary>
		/// Corners run clockwise from top-left: (MinX,MaxY), (MaxX,MaxY), (MaxX,MinY), (MinX,MinY).
		/// They cover the polyline only, not the label, and z is flattened to 0.
		/// </summary>
		private void CalcBound()
		{
			NPolyline.CalcRange();
            _bound[0].x = NPolyline.MinX;
			_bound[0].y = NPolyline.MaxY;
			_bound[0].z = 0;
			_bound[1].x = NPolyline.MaxX;
			_bound[1].y = NPolyline.MaxY;
			_bound[1].z = 0;
			_bound[2].x = NPolyline.MaxX;
			_bound[2].y = NPolyline.MinY;
			_bound[2].z = 0;
			_bound[3].x = NPolyline.MinX;
			_bound[3].y = NPolyline.MinY;
			_bound[3].z = 0;
		}

		public override void CalcRange()
		{
			// Reset to the extreme opposite values, then overwritten below by the union of the
			// line and text ranges.
			MinY = MinZ = MinX = double.MaxValue;
			MaxY = MaxZ = MaxX = double.MinValue;

			//	line
			NPolyline.CalcRange();
            //	text
            NText.CalcRange();

			MinX = NPolyline.MinX < NText.MinX ? NPolyline.MinX : NText.MinX;
			MinY = NPolyline.MinY < NText.MinY ? NPolyline.MinY : NText.MinY;
			MinZ = NPolyline.MinZ < NText.MinZ ? NPolyline.MinZ : NText.MinZ;

			MaxX = NPolyline.MaxX > NText.MaxX ? NPolyline.MaxX : NText.MaxX;
			MaxY = NPolyline.MaxY > NText.MaxY ? NPolyline.MaxY : NText.MaxY;
			MaxZ = NPolyline.MaxZ > NText.MaxZ ? NPolyline.MaxZ : NText.MaxZ;

			CalcBound();
		}

		public void ChangeTextPosition(bool bResetTextPos = true)
		{
			// With fewer than two vertices there is no segment, so ResultDistance, the label text
			// and its position are left unchanged.
			if(NPolyline.Vertices.Count < 2)	return;

			XVertex3d vBeginPos = NPolyline.Vertices[0];
			XVertex3d vEndPos = NPolyline.Vertices[1];
			ResultDistance = 0.0;

			string strDistance;
			// EPSG 4326 is WGS 84. For exactly that reference, each segment is measured
			// geodesically on degrees; any other geographic reference is projected to UTM below.
			if(SR.CoordType == eCoordType.GEOGRAPHIC)
			{
				XSpatialReference srWGS = new XSpatialReference();
				srWGS.importFromEPSG(4326);
				if(SR.IsSame(srWGS))
				{
					double dLon2, dLat2, dLon1, dLat1, dDist, dCalcDist;
					XVertex3d vtPt = NPolyline.Vertices[0];
					dLon1 = vtPt.x;
					dLat1 = vtPt.y;
					dDist = 0.0;
					dCalcDist = 0.0;
					for (int i = 1; i < NPolyline.Vertices.Count; i++)
					{
						vtPt = NPolyline.Vertices[i];
						// A null vertex is skipped, and the previous longitude/latitude are kept,
						// so the next segment runs from the last non-null vertex.
						if (vtPt == null) continue;
						dLon2 = vtPt.x;
						dLat2 = vtPt.y;

						XAngle lon2 = XAngle.FromDegree(dLon1);
						XAngle lat2 = XAngle.FromDegree(dLat1);
						XAngle lon1 = XAngle.FromDegree(dLon2);
						XAngle lat1 = XAngle.FromDegree(dLat2);
						dCalcDist = Xcc.CalcGeodeticDistance(lon2, lat2, lon1, lat1);

						dDist += dCalcDist;
						dLon1 = dLon2;
						dLat1 = dLat2;
					}
					ResultDistance = dDist;

					// ResultDistance is taken as metres here. In FEET_MILE mode, lengths under one
					// mile show in feet with 2 decimals, and longer ones in miles with 4.
					// Otherwise 850 gives "850.00 m" and 1534.2 gives "1.5342 km".
					if (UnitType == eMeasureDistUnit.FEET_MILE)
					{
						double ft = ResultDistance * Nan.FEET_PER_METER;
						if (ft < Nan.FEET_PER_MILE)
							strDistance = string.Format("{0:f2} ft", ft);
						else
							strDistance = string.Format("{0:f4} mi", ft / Nan.FEET_PER_MILE);
					}
					else
					{
						if (dDist < 1000)
							strDistance = string.Format("{0:f2} m", ResultDistance);
						else
							strDistance = string.Format("{0:f4} km", ResultDistance / 1000);
					}
					NText.SetText(strDistance);
				}
				else
				{
					// Only the first vertex is converted to WGS 84, to choose the UTM zone. All
					// vertices are then projected into that single zone, even if the path crosses
					// zone borders.
					XCoordinateTransformation mGTrans = new XCoordinateTransformation();
					mGTrans.CreateCoordinateTransform(ref SR, ref srWGS);
					double dX=0.0, dY=0.0;
					mGTrans.TransformPt(vBeginPos.x, vBeginPos.y, ref dX, ref dY);
					mGTrans.Dispose();
					mGTrans = null;
					// Standard 6-degree zoning: longitude 127 gives (127+186)/6 = 52.16, truncated
					// to zone 52. A latitude of exactly 0 counts as southern, so the code is
					// 32700+zone instead of 32600+zone.
					int nSZone = (int)((dX + 6 + 180) / 6);
					int nHemisphere;
					if (dY > 0)
						nHemisphere = 0;
					else
						nHemisphere = 100;
					XSpatialReference srUtm = new XSpatialReference();
					srUtm.importFromEPSG(32600 + nSZone + nHemisphere);

					mGTrans = new XCoordinateTransformation();
					mGTrans.CreateCoordinateTransform(ref SR, ref srUtm);
					double dOX, dOY;
					double dDX, dDY, dDist;
					XVertex3d vtPt = NPolyline.Vertices[0];
					dOX = vtPt.x;
					dOY = vtPt.y;
					if (mGTrans != null)
					{
						mGTrans.TransformPt(vtPt.x, vtPt.y, ref dOX, ref dOY);
					}
					double dLength = 0;
					for (int i = 1; i < NPolyline.Vertices.Count; i++)
					{
						vtPt = NPolyline.Vertices[i];
						dDX = vtPt.x;
						dDY = vtPt.y;
						if (mGTrans != null)
						{
							mGTrans.TransformPt(vtPt.x, vtPt.y, ref dDX, ref dDY);
						}
						// Segment lengths are planar distances in UTM metres, summed from vertex
						// to vertex.
						dDist = Math.Sqrt((dOX - dDX) * (dOX - dDX) + (dOY - dDY) * (dOY - dDY));
						dLength += dDist;
						dOX = dDX;
						dOY = dDY;
					}
					ResultDistance = dLength;

					if (UnitType == eMeasureDistUnit.FEET_MILE)
					{
						double ft = ResultDistance * Nan.FEET_PER_METER;
						if (ft < Nan.FEET_PER_MILE)
							strDistance = string.Format("{0:f2} ft", ft);
						else
							strDistance = string.Format("{0:f4} mi", ft / Nan.FEET_PER_MILE);
					}
					else
					{
						if (dLength < 1000)
							strDistance = string.Format("{0:f2} m", ResultDistance);
						else
							strDistance = string.Format("{0:f4} km", ResultDistance / 1000);
					}
					NText.SetText(strDistance);

					if (mGTrans != null)
						mGTrans.Dispose();
					mGTrans = null;
				}
			}
			else
			{
				// Planar case: lengths are in SR's own units and are formatted with no unit
				// suffix, using the current culture.
				XVertex3d vtPt = NPolyline.Vertices[0];
				double dOX = vtPt.x, dOY = vtPt.y;
				double dDX, dDY;
				double dDist;
				double dLength = 0;
                for (int i = 1; i < NPolyline.Vertices.Count; i++)
                {
                    vtPt = NPolyline.Vertices[i];
					dDX = vtPt.x;
					dDY = vtPt.y;
					dDist = Math.Sqrt((dOX - dDX) * (dOX - dDX) + (dOY - dDY) * (dOY - dDY));
					dLength += dDist;
					dOX = dDX;
					dOY = dDY;
                }
				ResultDistance = dLength;
				strDistance = string.Format("{0:f2}", ResultDistance);
				NText.SetText(strDistance);
			}

			if (bResetTextPos)
			{
				// The label is anchored at the midpoint of the first two vertices only, not of the
				// whole path. Its far corner is the midpoint plus the auto-sized text extent
				// converted to world units by WPP.
				XVertex3d ptMiddle = (vBeginPos + vEndPos) / 2;
				XVertex3d ptMoveTo = new XVertex3d();
				
				double dWidth = 0, dHeight =0; // figuareText bounds width
				NText.GetTextCtrlAutoSize(ref dWidth, ref dHeight,-1);
				
				dWidth = NText.GetFigureWidthByRichTextBoxWidth(dWidth);
				
				//MeaseurText Bound Corrected by WPP
				dWidth = dWidth * NText.WPP;
				dHeight = dHeight * NText.WPP;

				ptMoveTo.x = ptMiddle.x + dWidth;
				ptMoveTo.y = ptMiddle.y + dHeight;

				NText.Set(ptMiddle.x, ptMiddle.y, 0, ptMoveTo.x, ptMoveTo.y, 0);
			}
		}

		internal override void Normalize(double sfX0, double sfX1, double sfY0, double sfY1)
		{
            base.Normalize(sfX0, sfX1, sfY0, sfY1);
            NPolyline.Normalize(sfX0, sfX1, sfY0, sfY1);
            
			// The label's world-per-pixel factor follows the x scale, so the label box stays the
			// same size on screen after normalising. The position is then recomputed from the
			// normalised vertices.
			NText.WPP = NText.WPP * sfX1;
            
			ChangeTextPosition();
		}
        internal void ReCalcMeasureTextBoundAfterNormalize(double wpy, double sfX0, double sfX1, double sfY0, double sfY1)
		{
			NText.ReCalcAutoSizeTextBoundAfterNormalize(wpy, sfX0, sfX1, sfY0, sfY1);
		}

		/// <summary>
		/// Only the label contributes resources; the polyline adds none.
		/// </summary>
		internal override void GetResources(ref List<string> resList)
		{
			NText.GetResources(ref resList);
		}

        public static string ToObjectString()
        {
            return "NanMeasureDist";
        }

		protected internal override bool LoadDrawInfoFromXMLElem(XmlElement elem)
        {
            if (elem == null)
                return false;
            // Accepts either the DrawProperties element itself or a parent that contains one.
            if (elem.Name != "DrawProperties")
            {
                elem = elem.SelectSingleNode("DrawProperties") as XmlElement;
                if (elem == null)
                    return false;
            }
            base.LoadDrawInfoFromXMLElem(elem);
            // The base loads the style values into this object. Setting them again pushes them
            // into the polyline through the overrides above, and the polyline's thickness unit is
            // set with a wpy of 1.
            SetLineColor(LineColor);
            SetLineStyle(LineStyle);
            SetLineThick(LineThick);
            NPolyline.SetThickUnit(true, ThickUnit, 1d);
            return true;
        }

        internal override XmlElement GenerateObjXMLElem(XmlDocument doc)
        {
            if (doc == null)
                   return null;
            // Writes the draw info, ObjectProjectionWKT, the Vertices list, MeasureText wrapping
            // the label object, and MeasureUnitType as the enum name. LoadObjFromXMLElem reads
            // these same element names back.
            XmlElement objElem = doc.CreateElement(ToObjectString());
            SetBasicInfoXMLAttribute(objElem);
            XmlElement drawInfoElem = GenerateDrawInfoXMLElem(doc);
            if (drawInfoElem != null)
                objElem.AppendChild(drawInfoElem);
            string strLog = string.Empty;

			XmlElement elemObjectProjectionWKT = doc.CreateElement("ObjectProjectionWKT");
			if (elemObjectProjectionWKT != null)
            {              
                string projectionWKT = "";
                SR.exportToWkt(ref projectionWKT);
                elemObjectProjectionWKT.InnerText = projectionWKT;
                objElem.AppendChild(elemObjectProjectionWKT);
            }
			XmlElement elemVertices = doc.CreateElement("Vertices");
            if (elemVertices != null)
            {
                for (int i = 0; i < NPolyline.Vertices.Count; ++i)
                {
                    XVertex3d vt = NPolyline.Vertices[i];
                    XmlElement elemVt = doc.CreateElement("Vertex");
                    if (elemVt != null)
                    {
                        // Invariant culture and 12 decimals give an "x,y,z" text that reads back
                        // the same on any locale through Nan.GetPosFromString.
                        strLog = string.Format(CultureInfo.InvariantCulture, "{0:f12},{1:f12},{2:f12}", vt.x, vt.y, vt.z);
                        elemVt.InnerText = strLog;
                        elemVertices.AppendChild(elemVt);
                    }
                }
                objElem.AppendChild(elemVertices);
            }

            XmlElement elemMeasureText = doc.CreateElement("MeasureText");
            if (elemMeasureText != null)
            {
                XmlElement elemMeasureTextObj = NText.GenerateObjXMLElem(doc);
                if (elemMeasureTextObj != null)
                    elemMeasureText.AppendChild(elemMeasureTextObj);
                objElem.AppendChild(elemMeasureText);
            }

            XmlElement elemMUType = doc.CreateElement("MeasureUnitType");
            if (elemMUType != null)
            {

                strLog = UnitType.ToString();
                elemMUType.InnerText = strLog;
                objElem.AppendChild(elemMUType);
            }
            return objElem;
        }

        internal override bool LoadObjFromXMLElem(XmlElement elem)
        {
            if (elem == null) return false;
            if (elem.Name != ToObjectString()) return false;
            GetBasicInfoXMLAttribute(elem);
            LoadDrawInfoFromXMLElem(elem);
            double dX = 0, dY = 0, dZ = 0;
            string strLog = string.Empty;

			// SR is loaded before the vertices so that each AddVertex below measures in the saved
			// reference. Draw info and SR are already applied if the method later returns false
			// for missing Vertices.
			XmlElement elemProjectionWKT = elem.SelectSingleNode("ObjectProjectionWKT") as XmlElement;
			if (elemProjectionWKT != null)
			{
				strLog = elemProjectionWKT.InnerText;
				SR.importFromWkt(strLog);
			}

			XmlElement elemVertices = elem.SelectSingleNode("Vertices") as XmlElement;
            if (elemVertices == null) return false;

            XmlElement elemVertex = elemVertices.SelectSingleNode("Vertex") as XmlElement;
            // Walks sibling elements from the first Vertex; a sibling that is not an XmlElement
            // ends the loop. Text that fails to parse skips that vertex.
            while (elemVertex != null)
            {
                strLog = elemVertex.InnerText;
                if (Nan.GetPosFromString(strLog, ref dX, ref dY, ref dZ))
                    AddVertex(new XVertex3d(dX, dY, dZ));
                elemVertex = elemVertex.NextSibling as XmlElement;
            }

            XmlElement elemText = elem.SelectSingleNode("MeasureText") as XmlElement;
            if (elemText != null)
            {
                // The saved label replaces the box placed by the AddVertex calls, so the final
                // recalculation below passes false to keep it.
                XmlElement elemT = elemText.FirstChild as XmlElement;
                if (elemT != null)
                    NText.LoadObjFromXMLElem(elemT);
            }

			XmlElement elemUnit = elem.SelectSingleNode("MeasureUnitType") as XmlElement;
            if (elemUnit != null)
            {
                strLog = elemUnit.InnerText;
                // Enum.Parse throws for a name that is not an eMeasureDistUnit member. Until this
                // line the vertices were measured with the default unit, and the call below
                // rewrites the text in the saved unit.
                UnitType = (eMeasureDistUnit)Enum.Parse(typeof(eMeasureDistUnit), strLog);
            }
			ChangeTextPosition(false);
			return true;
        }        
    }
}
