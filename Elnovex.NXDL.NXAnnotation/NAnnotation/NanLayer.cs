/*
 * Holds an ordered list of annotation objects and keeps each member's ParentLayer pointing at this
 * layer when it is added, clearing it when removed through the layer's own remove methods.
 * CalcRange caches two sets of extents, and HitTest reads both for a quick rejection before asking
 * members from the last entry back to the first. Normalize converts member coordinates and must
 * come before AdjustObjectAfterNormalize, which rescales thickness, point and text sizes by type
 * and recurses into groups. GenerateXMLElem and LoadFromXMLElem save and restore the name, the
 * hide flag and each member as a child element.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace Elnovex.NXDL.NXAnnotation.NAnnotation
{
    /// <summary>
    /// a layer of primitives
    /// </summary>
    public class NanLayer : NList<NanObj>, IDisposable
    {
        protected string _name;
        protected NanBase _parentBase; //the NanBase parent of this layer, could be NXAnnotation(top layers), NanGroup, NanFigureText, NanFtextBg

        /// <summary>
        /// Extents taken from each member's MinX..MaxZ. They start at MaxValue/MinValue, so the
        /// first member always replaces them, and an empty layer keeps these sentinels.
        /// </summary>
        protected double _minx, _miny, _minz;
        protected double _maxx, _maxy, _maxz;
        /// <summary>
        /// Extents from members' Bound vertices and text boxes. Their start values come only from
        /// these initializers and CalcRange never resets them, so they only ever widen across
        /// calls.
        /// </summary>
        private double BoundMinx { get; set; } = double.MaxValue;
        private double BoundMiny { get; set; } = double.MaxValue;
        private double BoundMinz { get; set; } = double.MaxValue;
        private double BoundMaxx { get; set; } = double.MinValue;
        private double BoundMaxy { get; set; } = double.MinValue;
        private double BoundMaxz { get; set; } = double.MinValue;

        protected bool _hide;
        protected bool _hitTestable;

        public string Name { get { return _name; } set { _name = value; } }

        public NanBase ParentBase { get { return _parentBase; } set { _parentBase = value; } }

        public double Minx { get { return _minx; } internal set { _minx = value; } }

        public double Miny { get { return _miny; } internal set { _miny = value; } }

        public double Minz { get { return _minz; } internal set { _minz = value; } }

        public double Maxx { get { return _maxx; } internal set { _maxx = value; } }

        public double Maxy { get { return _maxy; } internal set { _maxy = value; } }

        public double Maxz { get { return _maxz; } internal set { _maxz = value; } }


        public bool Hide
        {
            get { return _hide; }
            // Setting the flag also pushes it to every non-null member through SetHideFlag.
            set {
                _hide = value;
                NanObj obj = null;
                for (int i = 0; i < Count; i++) {
                    obj = this[i];
                    if (obj == null) {
                        continue;
                    }
                    obj.SetHideFlag(_hide);
                }
            }
        }
        public bool HitTestable { get { return _hitTestable; } set { _hitTestable = value; } }

        private bool _disposed = false; // To detect redundant calls

        /// <summary>
        /// Hide = false here loops over zero members, so it only sets the field.
        /// </summary>
        public NanLayer()
        {
            ParentBase = null;
            Miny = Minz = Minx = Double.MaxValue;
            Maxy = Maxz = Maxx = Double.MinValue;

            Hide = false;
            HitTestable = true;
        }

        /// <summary>
        /// The finalizer detaches all members, then Dispose(false) only marks the layer disposed.
        /// </summary>
        ~NanLayer()
        {
            this.RemoveObjAll();

            Dispose(false);
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Runs its body once, guarded by _disposed. Disposing clears the list but, unlike
        /// RemoveObjAll, leaves each member's ParentLayer as it was.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed) {
                if (disposing) {
                    // Free any managed objects here. 
                    ParentBase = null;

                    Clear();
                }
                _disposed = true;
            }
        }

        /// <summary>
        /// A null object is ignored silently. Otherwise it becomes the first entry, so HitTest
        /// checks it last.
        /// </summary>
        public void AddHead(NanObj obj)
        {
            if (obj == null) {
                return;
            }
            obj.ParentLayer = this;
            Insert(0, obj);
        }

        public void AddTail(NanObj obj)
        {
            if (obj == null) {
                return;
            }
            obj.ParentLayer = this;
            this.Add(obj);
        }

        /// <summary>
        /// Out-of-range indexes and null are ignored. The object being replaced keeps its
        /// ParentLayer.
        /// </summary>
        public void SetAt(int nIndex, NanObj obj)
        {
            if (nIndex < 0 || nIndex >= Count) {
                return;
            }
            if (obj == null) {
                return;
            }

            obj.ParentLayer = this;
            this[nIndex] = obj;
        }

        /// <summary>
        /// nIndex may equal Count, which appends: with 3 members, index 3 puts the object at the
        /// end.
        /// </summary>
        public void InsertObj(int nIndex, NanObj obj)
        {
            if (nIndex < 0 || nIndex > Count) {
                return;
            }
            if (obj == null) {
                return;
            }
            obj.ParentLayer = this;
            Insert(nIndex, obj);
        }

        //remove all objects
        public void RemoveObjAll()
        {
            NanObj obj = null;
            for (int i = Count - 1; i >= 0; i--) {
                obj = this[i];
                if (obj != null) {
                    obj.ParentLayer = null;
                }
            }
            Clear();
        }

        /// <summary>
        /// ParentLayer is cleared before Remove, so an object not in this layer is still detached,
        /// and the method returns false.
        /// </summary>
        public bool RemoveObj(NanObj obj)
        {
            if (obj == null) {
                return false;
            }
            obj.ParentLayer = null;
            return Remove(obj);
        }

        public void RemoveObj(int nIndex)
        {
            if (nIndex < 0 || nIndex >= Count) {
                return;
            }
            this[nIndex].ParentLayer = null;
            RemoveAt(nIndex);
        }

        /// <summary>
        /// calculate object min max range
        /// </summary>
        public void CalcRange()
        {
            NanObj obj = null;

            // Restores the sentinels so Min/Max reflect only the current members.
            Miny = Minz = Minx = Double.MaxValue;
            Maxy = Maxz = Maxx = Double.MinValue;

            obj = null;
            for (int i = 0; i < Count; i++) {
                obj = this[i];
                // Each member recomputes its own range before its extents are read.
                obj.CalcRange();
                // Keeps the smaller value. With Minx at MaxValue and obj.MinX = 5, Minx becomes 5.
                Minx = Minx < obj.MinX ? Minx : obj.MinX;
                Miny = Miny < obj.MinY ? Miny : obj.MinY;
                Minz = Minz < obj.MinZ ? Minz : obj.MinZ;
                Maxx = Maxx > obj.MaxX ? Maxx : obj.MaxX;
                Maxy = Maxy > obj.MaxY ? Maxy : obj.MaxY;
                Maxz = Maxz > obj.MaxZ ? Maxz : obj.MaxZ;

                for (int j = 0; j < obj.Bound.Length; j++) {
                    XVertex3d vt = obj.Bound[j];
                    if (vt == null) {
                        continue;
                    }
                    BoundMinx = BoundMinx < vt.x ? BoundMinx : vt.x;
                    BoundMiny = BoundMiny < vt.y ? BoundMiny : vt.y;
                    BoundMinz = BoundMinz < vt.z ? BoundMinz : vt.z;
                    BoundMaxx = BoundMaxx > vt.x ? BoundMaxx : vt.x;
                    BoundMaxy = BoundMaxy > vt.y ? BoundMaxy : vt.y;
                    BoundMaxz = BoundMaxz > vt.z ? BoundMaxz : vt.z;
                }

                // Text-bearing objects first recompute their text bounds, then fold TotalMin/Max
                // into the Bound extents, for x and y only.
                if (obj.Type == eAnnType.FigureText || obj.Type == eAnnType.ExplainLineTextBox) {
                    if (obj.Type == eAnnType.FigureText) {
                        ((NanFigureText)obj).CalcTextBound();
                    }
                    else {
                        ((NanExplainLineTextBox)obj).NText.CalcTextBound();
                    }
                    BoundMinx = BoundMinx < obj.TotalMinX ? BoundMinx : obj.TotalMinX;
                    BoundMiny = BoundMiny < obj.TotalMinY ? BoundMiny : obj.TotalMinY;
                    BoundMaxx = BoundMaxx > obj.TotalMaxX ? BoundMaxx : obj.TotalMaxX;
                    BoundMaxy = BoundMaxy > obj.TotalMaxY ? BoundMaxy : obj.TotalMaxY;
                }
            }
        }

        /// <summary>
        /// gotta object that has been hit by given XVertex3d
        /// </summary>
        public NanObj HitTest(XVertex3d vt, double wpp, ref XHitFlag hit)
        {
            // A hidden or non-hit-testable layer reports HitNothing with Index -1.
            if (Hide || !HitTestable) {
                hit.Flag = eHitFlag.HitNothing;
                hit.Index = -1;
                return null;
            }
            // Tolerance in world units: the hit width scaled by wpp, plus room for the largest
            // point (35 × 1.2 = 42 pixels). With wpp = 0.5, maxPointDis is 21.
            double dis = wpp * Nan.XVCOBJ_HITTEST_WIDTH;
            double maxPointDis = wpp * 35.0 * 1.2; //use the maximum point size
            // The rejection box is the union of both extent sets, in x and y only.
            double minx = Minx < BoundMinx ? Minx : BoundMinx;
            double miny = Miny < BoundMiny ? Miny : BoundMiny;
            double maxx = Maxx > BoundMaxx ? Maxx : BoundMaxx;
            double maxy = Maxy > BoundMaxy ? Maxy : BoundMaxy;
            if (vt.x < minx - dis - maxPointDis ||
                vt.x > maxx + dis + maxPointDis ||
                vt.y < miny - dis - maxPointDis ||
                vt.y > maxy + dis + maxPointDis) {
                hit.Flag = eHitFlag.HitNothing;
                hit.Index = -1;
                return null;
            }

            NanObj hitObj = null;
            // Searches from the last entry back to the first. The first member that returns an
            // object wins, and that member fills hit.
            for (int i = this.Count - 1; i >= 0; i--) {
                hitObj = this[i].HitTest(vt, wpp, ref hit);
                if (hitObj != null) {
                    return hitObj;
                }
            }
            return null;
        }

        /// <summary>
        /// // Object Coordinates to World Coodrinates
        /// </summary>
        public void Normalize(double sfX0, double sfX1, double sfY0, double sfY1)
        {
            // Passes the same scale factors to every member.
            for (int i = 0; i < Count; i++) {
                this[i].Normalize(sfX0, sfX1, sfY0, sfY1);
            }
        }

        /// <summary>
        /// adjust object thickness in units.
        /// this operation must be done after Normalize()
        /// </summary>
        public void AdjustObjectAfterNormalize(bool useSizeUnit, double textSizeUnit, double thickUnit, double pointSizeUnit, double wpy, double sfX0, double sfX1, double sfY0, double sfY1)
        {
            // Works on the inner list so the static overload can also be called on a group's
            // member list.
            AdjustObjectAfterNormalize(this.InnerList, useSizeUnit, textSizeUnit, thickUnit, pointSizeUnit, wpy, sfX0, sfX1, sfY0, sfY1);
        }

        /// <summary>
        /// Walks members in reverse and skips nulls. Every object first gets the generic thickness
        /// unit, and then a type-specific step: points are set again with pointSizeUnit, and
        /// measurement types set text size and then recompute their text bounds. FigureText
        /// recomputes its bound only when IsAutoSize is set.
        /// </summary>
        internal static void AdjustObjectAfterNormalize(List<NanObj> objList, bool useSizeUnit, double textSizeUnit, double thickUnit, double pointSizeUnit, double wpy, double sfX0, double sfX1, double sfY0, double sfY1)
        {
            NanObj tmpObj = null;
            for (int i = objList.Count - 1; i >= 0; i--) {
                tmpObj = objList[i];
                if (tmpObj == null) {
                    continue;
                }
                tmpObj.SetThickUnit(useSizeUnit, thickUnit, wpy);
                if (tmpObj.Type == eAnnType.Point) {
                    ((NanPoint)tmpObj).SetThickUnit(useSizeUnit, pointSizeUnit, wpy);
                }
                else if (tmpObj.Type == eAnnType.FigureText) {
                    ((NanFigureText)tmpObj).SetTextSizeUnit(useSizeUnit, textSizeUnit, wpy);
                    if (((NanFigureText)tmpObj).IsAutoSize) {
                        ((NanFigureText)tmpObj).ReCalcAutoSizeTextBoundAfterNormalize(wpy, sfX0, sfX1, sfY0, sfY1);
                    }
                }
                else if (tmpObj.Type == eAnnType.ExplainLineTextBox) {
                    ((NanExplainLineTextBox)tmpObj).SetTextSizeUnit(useSizeUnit, textSizeUnit, wpy);
                }
                else if (tmpObj.Type == eAnnType.MeasureAngle) {
                    ((NanMeasureAngle)tmpObj).SetTextSizeUnit(useSizeUnit, textSizeUnit, wpy);
                    ((NanMeasureAngle)tmpObj).ReCalcMeasureTextBoundAfterNormalize(wpy, sfX0, sfX1, sfY0, sfY1);
                }
                else if (tmpObj.Type == eAnnType.MeasureArea) {
                    ((NanMeasureArea)tmpObj).SetTextSizeUnit(useSizeUnit, textSizeUnit, wpy);
                    ((NanMeasureArea)tmpObj).ReCalcMeasureTextBoundAfterNormalize(wpy, sfX0, sfX1, sfY0, sfY1);
                }
                else if (tmpObj.Type == eAnnType.MeasureDist) {
                    ((NanMeasureDist)tmpObj).SetTextSizeUnit(useSizeUnit, textSizeUnit, wpy);
                    ((NanMeasureDist)tmpObj).ReCalcMeasureTextBoundAfterNormalize(wpy, sfX0, sfX1, sfY0, sfY1);
                }
                else if (tmpObj.Type == eAnnType.MeasureHeight) {
                    ((NanMeasureHeight)tmpObj).SetTextSizeUnit(useSizeUnit, textSizeUnit, wpy);
                    ((NanMeasureHeight)tmpObj).ReCalcMeasureTextBoundAfterNormalize(wpy, sfX0, sfX1, sfY0, sfY1);
                }
                else if (tmpObj.Type == eAnnType.MeasurePoint) {
                    ((NanMeasurePoint)tmpObj).SetTextSizeUnit(useSizeUnit, textSizeUnit, wpy);
                    ((NanMeasurePoint)tmpObj).SetPointSizeUnit(useSizeUnit, thickUnit, wpy);
                    ((NanMeasurePoint)tmpObj).ReCalcMeasureTextBoundAfterNormalize(wpy, sfX0, sfX1, sfY0, sfY1);
                }
                else if (tmpObj.Type == eAnnType.MeasureRadius) {
                    ((NanMeasureRadius)tmpObj).SetTextSizeUnit(useSizeUnit, textSizeUnit, wpy);
                    ((NanMeasureRadius)tmpObj).ReCalcMeasureTextBoundAfterNormalize(wpy, sfX0, sfX1, sfY0, sfY1);
                }
                else if (tmpObj.Type == eAnnType.ScaleBar) {
                    ((NanScaleBar)tmpObj).SetTextSizeUnit(useSizeUnit, textSizeUnit, wpy);
                    ((NanScaleBar)tmpObj).ReCalcMeasureTextBoundAfterNormalize(wpy, sfX0, sfX1, sfY0, sfY1);
                }else if (tmpObj.Type == eAnnType.Group && !((NanGroup)tmpObj).IsEMF) {
                    // Non-EMF groups recurse into their members. EMF groups get only the generic
                    // thickness call above.
                    AdjustObjectAfterNormalize(((NanGroup)tmpObj).ArrObj, useSizeUnit, textSizeUnit, thickUnit, pointSizeUnit, wpy, sfX0, sfX1, sfY0, sfY1);
                }
            }
        }

        /// <summary>
        /// Also the XML element name for a layer, shared by save and load.
        /// </summary>
        public static string ToObjectString()
        {
            return "NanLayer";
        }

        internal XmlElement GenerateXMLElem(XmlDocument doc)
        {
            if (doc == null) {
                return null;
            }
            XmlElement layerElem = doc.CreateElement(NanLayer.ToObjectString());

            // bool.ToString writes "True" or "False", which Convert.ToBoolean reads back in
            // LoadFromXMLElem.
            layerElem.SetAttribute("name", _name);
            layerElem.SetAttribute("Hide", _hide.ToString());

            XmlElement singleObjElem = null;
            for (int i = 0; i < Count; i++) {
                NanObj singleObj = this[i];
                if (singleObj == null) {
                    continue;
                }
                // Members that produce no element are left out of the saved layer.
                singleObjElem = singleObj.GenerateObjXMLElem(doc);
                if (singleObjElem == null) {
                    continue;
                }
                layerElem.AppendChild(singleObjElem);
            }
            return layerElem;
        }

        internal bool LoadFromXMLElem(XmlElement elem)
        {
            if (elem == null) {
                return false;
            }

            // GetAttribute returns an empty string for a missing attribute, and Convert.ToBoolean
            // then throws FormatException on a missing "Hide".
            this._name = elem.GetAttribute("name");
            string val = elem.GetAttribute("Hide");
            // Writes the field directly, so unlike the Hide setter the flag is not pushed to
            // members.
            this._hide = Convert.ToBoolean(val);

            // Iterates child elements in order. A non-element node such as a comment makes the
            // cast yield null and ends the loop early.
            for (XmlElement singleObjElem = elem.FirstChild as XmlElement;
               singleObjElem != null;
               singleObjElem = singleObjElem.NextSibling as XmlElement) {
                string elemName = singleObjElem.Name;
                // The element name selects the object type. An unknown name or a failed load drops
                // that child, and the method still returns true.
                NanObj singleObj = NanObj.CreateNewObj(elemName);
                if (singleObj != null && singleObj.LoadObjFromXMLElem(singleObjElem) == false) {
                    singleObj = null;
                }

                if (singleObj != null) {
                    // Appends after any existing members, so loading does not replace the current
                    // contents, and AddTail sets ParentLayer.
                    AddTail(singleObj);
                }
            }
            return true;
        }
    }
}
