/*
 * Builds a magnifier annotation out of four child annotations. It has a transparent rectangle that
 * marks the source region, a bitmap that shows an enlarged image of that region, and two guide
 * lines joining them. Hit testing checks the bitmap first and then the rectangle, and writes which
 * one was hit into the hit index. MoveObject and both MoveScale overloads read that index to
 * decide which child changes. They then fetch a new image through the delegate when the rectangle
 * moved and re-anchor the lines with SetLines. CalcRange unites the extents of the visible
 * children, and styling setters pass their values down to the children.
 */
using System;
using System.Linq;
using System.Windows;
using System.IO.Compression;
using System.Xml;
using System.Windows.Media;
using Elnovex.NXDL.NXAnnotation;

namespace Elnovex.NXDL.NXAnnotation.NAnnotation
{
  public class NanMagnifier : NanObj
  {
    // 4 subobjects
    // One transparment rectangle
    // One enlarged bitmap
    // Two lines

    public static readonly int HitFlagOffset = 10; // To distingush between rectangle and normal objects
    /// <summary>
    /// Written into the hit index when the bitmap's interior is hit; MoveObject compares hitIndex
    /// against it to move only the bitmap.
    /// </summary>
    public static readonly int HitFlagBitmapInsideIndex = -2;
    /// <summary>
    /// Written into the hit index when the rectangle's interior is hit; MoveObject then moves the
    /// rectangle and fetches a new image for the new region.
    /// </summary>
    public static readonly int HitFlagRectangleInsideIndex = -3;

    /// <summary>
    /// Names given to the children in the constructor.
    /// </summary>
    public static readonly string RectangleName = "MagnifyBoundary";
    public static readonly string BitmapName = "MagnifiedImage";
    public static readonly string Line1Name = "MagnifierLine1";
    public static readonly string Line2Name = "MagnifierLine2";

    internal NanRectangle NRectangle;
    internal NanBitmap NBitmap;
    internal NanLine NLine1;
    internal NanLine NLine2;

    /// <summary>
    /// Supplies the enlarged image for a region; while it is null, SetMagnifiedImage leaves the
    /// bitmap unchanged.
    /// </summary>
    private DelegateGetMangnifiedImage _getImage = null;

    public NanMagnifier()
    {
      _type = eAnnType.Magnifier;
      _name = "Magnifier";
      // Starting at inverted extremes lets the first Math.Min/Math.Max in CalcRange take a child's
      // value outright; CalcRange later resets only X and Y, so the Z extremes keep these values.
      MinY = MinZ = MinX = double.MaxValue;
      MaxY = MaxZ = MaxX = double.MinValue;

      NRectangle = new NanRectangle();
      NBitmap = new NanBitmap();
      NLine1 = new NanLine();
      NLine2 = new NanLine();

      NRectangle.Name = RectangleName;
      NBitmap.Name = BitmapName;

      // The rectangle is filled and bordered in transparent colour and cannot rotate; the
      // Set*Color overrides skip it, so it keeps these colours.
      NRectangle.SetForeColor(Colors.Transparent);
      NRectangle.SetBackColor(Colors.Transparent);
      NRectangle.SetIsDrawFill(true);
      NRectangle.SetIsDrawBorder(true);
      NRectangle.SetRotatable(false);

      NBitmap.SetBackColor(Colors.Black);
      NBitmap.SetIsDrawFill(true);
      NBitmap.SetIsDrawBorder(true);
      NBitmap.SetRotatable(false);

      NLine1.Name = Line1Name;
      NLine2.Name = Line2Name;
    }

    /// <summary>
    /// Element name written by GenerateObjXMLElem and required by LoadObjFromXMLElem.
    /// </summary>
    public static string ToObjectString()
    {
      return "NanMagnifier";
    }

    // Work all children, no matter how condition applies
    private void DoNanObjWorkAllComponents(Action<NanObj> work, bool applyNRectangle = true, bool applyNBitmap = true, bool applyNLine1 = true, bool applyNLine2 = true)
    {
      if (work == null) return;
      if (applyNRectangle) work(NRectangle);
      if (applyNBitmap) work(NBitmap);
      if (applyNLine1) work(NLine1);
      if (applyNLine2) work(NLine2);
    }

    public override void CalcRange()
    {
      MinX = MinY = double.MaxValue;
      MaxX = MaxY = double.MinValue;

      // Let children calc ranges first
      DoNanObjWorkAllComponents((NanObj obj) => {
        if (obj != null) {
          // Children recompute their own ranges first, so the union below uses current values.
          obj.CalcRange();
        }
      });

      // Use all children's range to calc the magnifier's range
      DoNanObjWorkAllComponents((NanObj obj) => {
        if (obj == null) return;
        // Hidden children add nothing; if all four are hidden, MinX/MinY stay at double.MaxValue
        // and MaxX/MaxY at double.MinValue.
        if (obj.Hide) return;

        // Example: rectangle x 100..120 and bitmap x 50..90 give MinX 50 and MaxX 120.
        MinX = Math.Min(MinX, obj.MinX);
        MinY = Math.Min(MinY, obj.MinY);
        MaxX = Math.Max(MaxX, obj.MaxX);
        MaxY = Math.Max(MaxY, obj.MaxY);
      });

      CalcBound();
    }

    private void CalcBound()
    {
      // Corners go clockwise in a y-up frame: 0 top-left, 1 top-right, 2 bottom-right, 3
      // bottom-left; MoveScaleInGroup reads the centre from these values.
      _bound[0].x = MinX;
      _bound[0].y = MaxY;
      _bound[1].x = MaxX;
      _bound[1].y = MaxY;
      _bound[2].x = MaxX;
      _bound[2].y = MinY;
      _bound[3].x = MinX;
      _bound[3].y = MinY;
    }

    public override object Clone()
    {
      // The children are replaced by their own clones, so edits to the copy's parts don't reach
      // this magnifier's children. The image delegate is shared, and the copy fetches its own
      // image and range.
      NanMagnifier obj = (NanMagnifier)base.Clone();
      obj.NRectangle = (NanRectangle)NRectangle.Clone();
      obj.NBitmap = (NanBitmap)NBitmap.Clone();
      obj.NLine1 = (NanLine)NLine1.Clone();
      obj.NLine2 = (NanLine)NLine2.Clone();
      obj.SetMagnifiedImageDelegate(_getImage);
      obj.SetMagnifiedImage();

      obj.CalcRange();
      return obj;
    }

    protected override NanObj CreateClone()
    {
      // The fresh instance comes with its own default children, which Clone then replaces.
      return new NanMagnifier();
    }

    internal override System.Xml.XmlElement GenerateObjXMLElem(System.Xml.XmlDocument doc)
    {
      // A null document gives no element.
      if (doc == null) return null;

      System.Xml.XmlElement pElemObj = doc.CreateElement(ToObjectString());
      SetBasicInfoXMLAttribute(pElemObj);

      System.Xml.XmlElement pElemDrawInfo = GenerateDrawInfoXMLElem(doc);
      if (pElemDrawInfo != null) pElemObj.AppendChild(pElemDrawInfo);

      // Save from top to bottom. i.e., Bitmap -> Rectangle; Bitmap -> Line
      XmlElement pElemBitmap = NBitmap.GenerateObjXMLElem(doc);
      if (pElemBitmap != null) pElemObj.AppendChild(pElemBitmap);

      XmlElement pElemRectangle = NRectangle.GenerateObjXMLElem(doc);
      if (pElemRectangle != null) pElemObj.AppendChild(pElemRectangle);

      System.Xml.XmlElement pElemLines = doc.CreateElement("MagnifierLines");

      System.Xml.XmlElement pElemLine1 = NLine1.GenerateObjXMLElem(doc);
      if (pElemLine1 != null) pElemLines.AppendChild(pElemLine1);

      System.Xml.XmlElement pElemLine2 = NLine2.GenerateObjXMLElem(doc);
      if (pElemLine2 != null) pElemLines.AppendChild(pElemLine2);

      pElemObj.AppendChild(pElemLines);
      return pElemObj;
    }

    internal override bool LoadObjFromXMLElem(System.Xml.XmlElement elem)
    {
      if (elem == null) return false;
      // Only an element with the magnifier's own name is accepted; otherwise nothing is read and
      // false is returned.
      if (elem.Name != ToObjectString()) return false;
      GetBasicInfoXMLAttribute(elem);
      LoadDrawInfoFromXMLElem(elem);

      // Children are found by their element names among the direct children, so the order they
      // were saved in doesn't matter here.
      System.Xml.XmlElement pElemBitmap = elem.SelectSingleNode(NanBitmap.ToObjectString()) as System.Xml.XmlElement;
      NBitmap.LoadObjFromXMLElem(pElemBitmap);

      System.Xml.XmlElement pElemRectangle = elem.SelectSingleNode(NanRectangle.ToObjectString()) as System.Xml.XmlElement;
      NRectangle.LoadObjFromXMLElem(pElemRectangle);

      // A missing container or an empty one leaves both lines as they were; the method still
      // returns true whether or not the children were found.
      System.Xml.XmlElement pElemLines = elem.SelectSingleNode("MagnifierLines")?.FirstChild as System.Xml.XmlElement;
      if (pElemLines != null) {
        NLine1.LoadObjFromXMLElem(pElemLines);
        NLine2.LoadObjFromXMLElem(pElemLines.NextSibling as System.Xml.XmlElement);
      }
      return true;
    }

    public void Set(double x1, double y1, double z1, double x2, double y2, double z2)
    {
      // Draging pointer sets the bound of rectangle
      NRectangle.Set(x1, y1, z1, x2, y2, z2);
    }

    public void SetMagnifiedImageDelegate(DelegateGetMangnifiedImage getImage)
    {
      _getImage = getImage;
    }

    public void SetMagnifiedImage()
    {
      if (_getImage == null) return;

      // The magnifier's back colour and the rectangle's opposite corners Bound[3] and Bound[1]
      // describe the region to enlarge.
      ImageSource pImage = _getImage(this.BackColor, NRectangle.Bound[3].x, NRectangle.Bound[3].y, NRectangle.Bound[1].x, NRectangle.Bound[1].y);
      if (pImage == null) {
        // Return when control hasn't loaded
        pImage = NanBitmap.GetDummyImage();
        NBitmap.SetImage(pImage);
        NBitmap.ImageCtrl.Width = pImage.Width;
        NBitmap.ImageCtrl.Height = pImage.Height;
        return;
      }
      NBitmap.SetImage(pImage);
    }

    internal void SetDefaultMagnifiedImageSizePos()
    {
      // Example: rectangle Bound[0] (100,50), width 20, height 10 gives a bitmap from (50,55) to
      // (90,35). That is twice the size, vertically centred on the rectangle (both centred at y
      // 45), with its right edge half a rectangle width left of the rectangle.
      double factor = 2; //Default 2 times

      double defaultX1 = NRectangle.Bound[0].x - NRectangle.Width * (factor + 0.5);
      double defaultY1 = NRectangle.Bound[0].y + NRectangle.Height * (factor - 1) / 2;
      double defaultX2 = defaultX1 + NRectangle.Width * factor;
      double defaultY2 = defaultY1 - NRectangle.Height * factor;

      NBitmap.SetPosition(defaultX1, defaultY1, defaultX2, defaultY2);
      // Line ends depend on where the bitmap now sits, so they are recomputed after placing it.
      SetLines();
    }

    private void SetLines()
    {
      // Centre of the bitmap, taken from its Bound[3] corner plus half its size.
      XVertex3d center = new XVertex3d(NBitmap.Bound[3].x + NBitmap.Width / 2, NBitmap.Bound[3].y + NBitmap.Height / 2, 0);

      // k1 and k2 are the slope of two diagonals of rectangle
      double k1 = (NRectangle.Bound[2].y - NRectangle.Bound[0].y) / (NRectangle.Bound[2].x - NRectangle.Bound[0].x);
      // k1 is the slope of the 0→2 diagonal and k2 of the 3→1 diagonal; y1 and y2 are where those
      // diagonals, extended, cross the vertical through the bitmap centre.
      double k2 = (NRectangle.Bound[1].y - NRectangle.Bound[3].y) / (NRectangle.Bound[1].x - NRectangle.Bound[3].x);
      // Calculate two diagnals' intersection point with the vertical line of bitmap, x = center.x
      double y1 = k1 * (center.x - NRectangle.Bound[2].x) + NRectangle.Bound[2].y; // 3->1 intersection point
      double y2 = k2 * (center.x - NRectangle.Bound[1].x) + NRectangle.Bound[1].y; // 2->0 intersection point

      int sp1, sp2, sp3, sp4;
      sp1 = 0; sp2 = 3; sp3 = 1; sp4 = 2;
      // Comparing y1 and y2 with the centre shows which of the four regions cut by the diagonals
      // holds the bitmap. Left gives rectangle corners 0 and 3 to bitmap corners 1 and 2. Above
      // gives 0 and 1 to 3 and 2. Right gives 1 and 2 to 0 and 3. Below gives 3 and 2 to 0 and 1.
      if (y1 >= center.y && y2 <= center.y) {
        sp1 = 0; sp2 = 3; sp3 = 1; sp4 = 2;
      }
      else if (y1 < center.y && y2 < center.y) {
        sp1 = 0; sp2 = 1; sp3 = 3; sp4 = 2;
      }
      else if (y1 <= center.y && y2 >= center.y) {
        sp1 = 1; sp2 = 2; sp3 = 0; sp4 = 3;
      }
      else {
        sp1 = 3; sp2 = 2; sp3 = 0; sp4 = 1;
      }

      // Set two lines' start and end vertices accordingly
      NLine1.SetStartVertex(NRectangle.Bound[sp1]);
      NLine1.SetEndVertex(NBitmap.Bound[sp3]);
      NLine2.SetStartVertex(NRectangle.Bound[sp2]);
      NLine2.SetEndVertex(NBitmap.Bound[sp4]);

      // Ajust two lines' range
      NLine1.CalcRange();
      NLine2.CalcRange();
    }

    internal override NanObj HitTest(XVertex3d vt, double wpp, ref XHitFlag hit)
    {
      // A hidden magnifier reports no hit, with index -1.
      if (Hide) {
        hit.Flag = eHitFlag.NoHit;
        hit.Index = -1;
        return null;
      }

      // Interior hits (FlagInside or Polly) get a negative sentinel index. Corner-scale hits on
      // the rectangle are raised by HitFlagOffset (e.g. index 1 becomes 11). This lets MoveObject
      // and MoveScale tell which child was hit.
      Action<XHitFlag, bool> addHitOffset = (XHitFlag hFlag, bool isRectangle) => {
        if (hFlag.Flag == eHitFlag.FlagInside || hFlag.Flag == eHitFlag.Polly) {
          if (isRectangle) {
            hFlag.Index = HitFlagRectangleInsideIndex;
          }
          else {
            hFlag.Index = HitFlagBitmapInsideIndex;
          }
          return;
        }

        if (hFlag.Flag == eHitFlag.FlagScale_TL || hFlag.Flag == eHitFlag.FlagScale_TR ||
          hFlag.Flag == eHitFlag.FlagScale_BL || hFlag.Flag == eHitFlag.FlagScale_BR) {
          if (isRectangle) {
            hFlag.Index += HitFlagOffset;
          }
        }
      };

      // The bitmap is tested first, so it wins where the two overlap; the lines are never tested.
      // A hit returns the magnifier itself, not the child.
      NBitmap.HitTest(vt, wpp, ref hit);
      if (hit.Flag != eHitFlag.NoHit) {
        addHitOffset(hit, false);
        return this;
      }

      NRectangle.HitTest(vt, wpp, ref hit);
      if (hit.Flag != eHitFlag.NoHit) {
        addHitOffset(hit, true);
        return this;
      }
      return null;
    }

    internal override void MoveObject(double dx, double dy, double dz = 0, int hitIndex = -1)
    {
      // A zero move returns before anything changes, including the range.
      if (dx == 0 && dy == 0) {
        return; // Speed up
      }

      if (hitIndex == HitFlagBitmapInsideIndex) {
        // Moving the bitmap alone keeps the rectangle and its image; only the lines follow.
        NBitmap.MoveObject(dx, dy, dz);
        SetLines();
      }
      else if (hitIndex == HitFlagRectangleInsideIndex) {
        // Move the rectangle and magnified image together
        NRectangle.MoveObject(dx, dy, dz);
        SetMagnifiedImage();
        SetLines();
      }
      else {
        // When hit NBitmap or NRectangle, move them separately. When hit NLine1 or NLine2, move them all.
        NBitmap.MoveObject(dx, dy, dz);
        NRectangle.MoveObject(dx, dy, dz);
        NLine1.MoveObject(dx, dy, dz);
        NLine2.MoveObject(dx, dy, dz);
        SetMagnifiedImage();
      }

      CalcRange();
    }

    internal override void MoveScale(int nFlag, double dx, double dy, double dz = 0, double cx = 0, double cy = 0, double cz = 0, bool setCenter = false, bool isSame = false)
    {
      bool isMagnifierRectangle = false;
      // Plain corner flags scale the bitmap. Flags raised by HitFlagOffset are lowered again and
      // scale the rectangle. Any other flag scales nothing, but the lines are still re-anchored.
      switch (nFlag) {
      case (int)eHitFlag.FlagScale_TL:
      case (int)eHitFlag.FlagScale_TR:
      case (int)eHitFlag.FlagScale_BL:
      case (int)eHitFlag.FlagScale_BR:
        NBitmap.MoveScale(nFlag, dx, dy, dz, cx, cy, cz, setCenter, isSame);
        break;
      default:
        if (nFlag == (int)eHitFlag.FlagScale_TL + HitFlagOffset ||
          nFlag == (int)eHitFlag.FlagScale_TR + HitFlagOffset ||
          nFlag == (int)eHitFlag.FlagScale_BL + HitFlagOffset ||
          nFlag == (int)eHitFlag.FlagScale_BR + HitFlagOffset ) {
          NRectangle.MoveScale(nFlag - HitFlagOffset, dx, dy, dz, cx, cy, cz, setCenter, isSame);
          isMagnifierRectangle = true;
        }
        break;
      }

      // Only a rectangle change alters the region shown, so only then is the image fetched again.
      if (isMagnifierRectangle) SetMagnifiedImage();
      SetLines();
    }

    internal override void MoveScale(XVertex3d vBasePoint, double scaleX, double scaleY, bool isSameRatio = false, int nFlag = -1, double dx = 0, double dy = 0, bool isInGroup = false)
    {
      // Outside a group, a magnifier that isn't scalable ignores the request.
      if (!IsScalable && !isInGroup) {
        return;
      }

      bool isMagnifierRectangle = false;
      switch (nFlag) {
      case (int)eHitFlag.FlagScale_TL:
      case (int)eHitFlag.FlagScale_TR:
      case (int)eHitFlag.FlagScale_BL:
      case (int)eHitFlag.FlagScale_BR:
        XVertex3d anchorBitmap = new XVertex3d(0, 0, 0);
        // The factors come from the child's GetMoveScaleFactor for nFlag, dx and dy, and are
        // applied about the anchor it returns; a null result skips scaling.
        var vBitmap = NBitmap.GetMoveScaleFactor(out anchorBitmap, nFlag, dx, dy);
        if (vBitmap != null) {
          NBitmap.MoveScale(anchorBitmap, vBitmap.x, vBitmap.y, isSameRatio);
        }
        break;
      default:
        if (nFlag == (int)eHitFlag.FlagScale_TL + HitFlagOffset ||
            nFlag == (int)eHitFlag.FlagScale_TR + HitFlagOffset ||
            nFlag == (int)eHitFlag.FlagScale_BL + HitFlagOffset ||
            nFlag == (int)eHitFlag.FlagScale_BR + HitFlagOffset) {
          XVertex3d anchorRectangle = new XVertex3d(0, 0, 0);
          var vRectangle = NRectangle.GetMoveScaleFactor(out anchorRectangle, nFlag - HitFlagOffset, dx, dy);
          if (vRectangle != null) {
            NRectangle.MoveScale(anchorRectangle, vRectangle.x, vRectangle.y, isSameRatio);
            isMagnifierRectangle = true;
          }
        }
        break;
      }

      if (isMagnifierRectangle) SetMagnifiedImage();
      SetLines();
      CalcRange();
    }

    internal void MoveScaleInMultiSelected(XVertex3d vBasePoint, double scaleX, double scaleY, bool isSameRatio = false)
    {
      if (!IsScalable) {
        return;
      }

      // A null base point or a 1×1 scale changes nothing.
      if (vBasePoint == null || (scaleX == 1 && scaleY == 1)) {
        return;
      }

      // ChangeScale may adjust both factors in place. Bitmap and rectangle are then scaled about
      // the same base point, and the lines are re-anchored rather than scaled.
      ChangeScale(ref scaleX, ref scaleY, isSameRatio);
      NBitmap.MoveScale(vBasePoint, scaleX, scaleY, isSameRatio);
      NRectangle.MoveScale(vBasePoint, scaleX, scaleY, isSameRatio);
      SetMagnifiedImage();
      SetLines();
      CalcRange();
    }

    internal override void MoveScaleInGroup(XVertex3d vBasePoint, double scaleX, double scaleY, double changeCx, double changeCy, bool isSameRatio = false)
    {
      NRectangle.MoveScale(vBasePoint, scaleX, scaleY, isSameRatio, isInGroup: true);
      NBitmap.MoveScale(vBasePoint, scaleX, scaleY, isSameRatio, isInGroup: true);
      SetMagnifiedImage();
      SetLines();
      CalcRange();
    }

    internal override void MoveScaleInGroup(double sfx0, double sfx1, double sfy0, double sfy1)
    {
      CalcObjectScale(sfx0, sfx1, sfy0, sfy1, out double dx0, out double dx1, out double dy0, out double dy1, out double  dcx, out double dcy);

      // The centre of this magnifier's bound is the shared scale centre for both children, so
      // _bound must be current from the last CalcRange.
      var minX = _bound.Min(t => t.x);
      var maxX = _bound.Max(t => t.x);
      var minY = _bound.Min(t => t.y);
      var maxY = _bound.Max(t => t.y);

      var cx = (minX + maxX) / 2;
      var cy = (minY + maxY) / 2;

      NBitmap.ApplyScale(dx0, dx1, dy0, dy1, cx, cy, dcx, dcy);
      NRectangle.ApplyScale(dx0, dx1, dy0, dy1, cx, cy, dcx, dcy);
      SetMagnifiedImage();
      SetLines();
    }

    internal override void Normalize(double sfX0, double sfX1, double sfY0, double sfY1)
    {
      // All four children are normalized, and then the image is fetched for the rectangle's new
      // extent.
      NBitmap.Normalize(sfX0, sfX1, sfY0, sfY1);
      NRectangle.Normalize(sfX0, sfX1, sfY0, sfY1);
      NLine1.Normalize(sfX0, sfX1, sfY0, sfY1);
      NLine2.Normalize(sfX0, sfX1, sfY0, sfY1);
      SetMagnifiedImage();
    }

    public override void SetForeColor(Color br)
    {
      base.SetForeColor(br);
      // The bitmap and both lines take the colour; the rectangle is skipped.
      DoNanObjWorkAllComponents((NanObj w) => {
        w.SetForeColor(br);
      }, false); // Don't set the color of the NRectangle
    }

    public override void SetBackColor(Color br)
    {
      base.SetBackColor(br);
      DoNanObjWorkAllComponents((NanObj w) => {
        w.SetBackColor(br);
      }, false); // Don't set the color of the NRectangle
    }

    /// <summary>
    /// Line visibility is stored only as each line's IsDrawBorder; any style other than Default,
    /// Line1 or Line2 hides both.
    /// </summary>
    public void SetGuideLineType(eGuideLineStyle type)
    {
      if (type == eGuideLineStyle.Default) {
        NLine1.SetIsDrawBorder(true);
        NLine2.SetIsDrawBorder(true);
      }
      else if (type == eGuideLineStyle.Line1) {
        NLine1.SetIsDrawBorder(true);
        NLine2.SetIsDrawBorder(false);
      }
      else if (type == eGuideLineStyle.Line2) {
        NLine1.SetIsDrawBorder(false);
        NLine2.SetIsDrawBorder(true);
      }
      else { // Disable both
        NLine1.SetIsDrawBorder(false);
        NLine2.SetIsDrawBorder(false);
      }
    }

    /// <summary>
    /// Reads the style back from the two border flags, so any style that hid both lines reads back
    /// as NoLine.
    /// </summary>
    public eGuideLineStyle GetGuideLineType()
    {
      if (NLine1.IsDrawBorder && NLine2.IsDrawBorder) {
        return eGuideLineStyle.Default;
      }
      else if (NLine1.IsDrawBorder && !NLine2.IsDrawBorder) {
        return eGuideLineStyle.Line1;
      }
      else if (!NLine1.IsDrawBorder && NLine2.IsDrawBorder) {
        return eGuideLineStyle.Line2;
      }
      else {
        return eGuideLineStyle.NoLine;
      }
    }

    public override void SetLineColor(Color br)
    {
      base.SetLineColor(br);
      // Line styling reaches all four children, including the rectangle.
      DoNanObjWorkAllComponents((NanObj w) => {
        w.SetLineColor(br); // Set the color of all lines within the group
      });
    }

    internal override void SetLineJoin(PenLineJoin type)
    {
      base.SetLineJoin(type);
      DoNanObjWorkAllComponents((NanObj w) => {
        w.SetLineJoin(type);
      });
    }

    public override void SetLineStyle(eLineStyle ls, DoubleCollection userDashStyle = null)
    {
      base.SetLineStyle(ls, userDashStyle);
      DoNanObjWorkAllComponents((NanObj w) => {
        w.SetLineStyle(ls, userDashStyle);
      });
    }

    public override void SetLineThick(double thick)
    {
      base.SetLineThick(thick);
      // Thickness and its unit also reach all four children, so the rectangle border, bitmap
      // border and guide lines stay the same width.
      DoNanObjWorkAllComponents((NanObj w) => {
        w.SetLineThick(thick);
      });
    }

    public override void SetThickUnit(bool useSizeUnit, double defaultSize, double wpy)
    {
      base.SetThickUnit(useSizeUnit, defaultSize, wpy);
      DoNanObjWorkAllComponents((NanObj w) => {
        w.SetThickUnit(useSizeUnit, defaultSize, wpy);
      });
    }
  }
}
