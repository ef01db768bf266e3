/*
 * Keeps the ordered list of selected annotation objects and drives their interactive editing on a
 * WPF canvas. Selection changes go through SelectObj, AddTail, InsertObj and the RemoveObj
 * methods. Each addition creates the object's handle thumbs and dashed guide lines on
 * CanvasDrawing.CanvasCtrl, and each removal clears them. Mouse drags arrive as world-space start
 * and end points plus the hit flag found by HitTest; MoveObjs clears all handles, then sends one
 * object to MoveObj and several to MoveObjsAll, which turn the flag into a vertex move, corner
 * scale, rotation or translation. Handles are placed from world coordinates through
 * CanvasDrawing.CanvasArgs, so CanvasDrawing and the thumb styles must be set before selecting or
 * drawing.
 */
using Elnovex.NXDL.NXAnnotation.NAnnotation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Elnovex.NXDL.NXAnnotation
{ 
    /// <summary>
    /// Derives from NList&lt;NanObj&gt;, so selection order is list order; the methods here read
    /// this[i] and Count directly and skip null entries instead of failing on them.
    /// </summary>
    public class NSelectedObj : NList<NanObj>
    {
        /// <summary>
        /// Owning drawing: its CanvasCtrl is the Canvas that receives every Thumb and Line created
        /// here, and its CanvasArgs converts world points to screen points. The constructor does
        /// not set it, so it must be assigned before HitTest or any handle method runs.
        /// </summary>
        internal NDrawing CanvasDrawing;
        /// <summary>
        /// Snapshot list filled only by SetClonedOriginObjs; it holds the Clone results, not the
        /// live selected objects.
        /// </summary>
        NList<NanObj> _clonedOriginObjs = new NList<NanObj>();
        /// <summary>
        /// Styles given to newly created rotate, scale and vertex thumbs; while a setter has not
        /// been called, new thumbs get a null Style.
        /// </summary>
        Style thumbRotateStyle = null;
        Style thumbScaleStyle = null;
        Style thumbVertexStyle = null;

        /// <summary>
        /// Replaces the snapshot with a Clone of each non-null selected object, in list order. Null
        /// entries are skipped, so a snapshot index matches a selection index only when the
        /// selection holds no nulls.
        /// </summary>
        internal void SetClonedOriginObjs()
        {
            // Clearing first makes each call a fresh snapshot instead of appending to an earlier
            // one.
            _clonedOriginObjs.Clear();
            for (int i = 0; i < this.Count; i++)
            {
                NanObj obj = this[i];
                if (obj != null)
                {
                    _clonedOriginObjs.Add((NanObj)obj.Clone());
                }
            }
        }

        internal void ClearClonedOriginObjs()
        {
            _clonedOriginObjs.Clear();
        }

        /// <summary>
        /// True once a snapshot exists; taking a snapshot of an empty selection leaves it false.
        /// </summary>
        internal bool IsClonedOriginObjs()
        {
            return _clonedOriginObjs.Count > 0;
        }

        internal int GetSizeClonedOriginObjs()
        {
            return _clonedOriginObjs.Count;
        }

        /// <summary>
        /// Out-of-range indices, including every index when no snapshot exists, yield null instead
        /// of throwing, so callers can loop up to GetSizeClonedOriginObjs without extra checks.
        /// </summary>
        internal NanObj GetClonedOriginObjsAt(int index)
        {
            if (index < 0 || index >= _clonedOriginObjs.Count)
                return null;

            return _clonedOriginObjs[index];
        }

        /// <summary>
        /// The style setters affect only thumbs created afterwards; existing thumbs keep their old
        /// Style until Update or DrawCtrlPoints(true) rebuilds them.
        /// </summary>
        internal void SetThumbRotateStyle(Style style) {
            this.thumbRotateStyle = style;
        }

        internal void SetThumbScaleStyle(Style style) {
            this.thumbScaleStyle = style;
        }

        internal void SetThumbVertexStyle(Style style) {
            this.thumbVertexStyle = style;
        }

        # region OVERRIDE
        /// <summary>
        /// Empty constructor: CanvasDrawing and the three thumb styles stay unset here.
        /// </summary>
        internal NSelectedObj()
        {

        }


        #endregion OVERRIDE

        #region PUBLIC FUNCTION
        /// <summary>
        /// Tests selected objects from the last entry back to the first and returns the first one
        /// whose own HitTest reports a hit, so later entries win where objects overlap. hitFlag is
        /// filled in by that object's HitTest; null comes back when nothing is hit.
        /// </summary>
        internal NanObj HitTest(XVertex3d pt, ref XHitFlag hitFlag)
        {
            NanObj hitObj = null;
            // World units per screen pixel along X for the current view, passed unchanged to every
            // object's HitTest.
            double dWorldPerScreen = this.CanvasDrawing.CanvasArgs.GetWorldPerScreenX();

            NanObj obj = null;
            for (int i = Count - 1; i >= 0; i--)
            {
                obj = this[i];
                if (obj == null)
                    continue;

                hitObj = obj.HitTest(pt, dWorldPerScreen, ref hitFlag);
                
                if (hitObj != null)
                    return hitObj;
            }

            // Reached only when nothing was hit or the list is empty, so the value returned here
            // is null.
            return hitObj;
        }

        /// <summary>
        /// Selected object of mouse click
        /// </summary>
        /// <param name="selectedObj"></param>
        internal void SelectObj(NanObj selectedObj)
        {
            // A null pick changes nothing.
            if (selectedObj == null)
                return;

            NanObj obj = null;
            bool bFind = false;
            int nIndex = 0, nSelIndex = 0;

            // A measure text is not added when its parent measure object is already selected;
            // otherwise the text itself is appended.
            if (Nan.IsMeasureText(selectedObj))
            {

                for (int i = 0; i < Count; i++)
                {
                    NanObj item = this[i];
                    // The parent comparison casts to NanFigureText only when the picked object's
                    // Type is FigureText; for any other measure-text type the test is false and
                    // the text is appended.
                    if (item != null && selectedObj.Type == eAnnType.FigureText && item == ((NanFigureText)selectedObj).ParentObj)
                    {
                        bFind = true;
                        break;
                    }
                }

                if (bFind)
                {
                    return;
                }
                else
                {
                    AddTail(selectedObj);
                }
            }
            else if (selectedObj.Type == eAnnType.MeasurePoint || selectedObj.Type == eAnnType.MeasureDist || selectedObj.Type == eAnnType.MeasureArea ||
                selectedObj.Type == eAnnType.MeasureAngle || selectedObj.Type == eAnnType.MeasureHeight || selectedObj.Type == eAnnType.MeasureRadius)
            {
                // Collects the label objects owned by the picked measure object: one label for
                // most measure types, two for MeasureArea and MeasureRadius. If one of those
                // labels is already selected, the measure object takes over that list position, so
                // the label is replaced instead of a second entry being added.
                NanFigureText nTextObj = null;
                NanFigureText nTextObj2 = null;
                if (selectedObj.Type == eAnnType.MeasurePoint)
                {
                    nTextObj = ((NanMeasurePoint)selectedObj).NText;
                }
                else if (selectedObj.Type == eAnnType.MeasureDist)
                {
                    nTextObj = ((NanMeasureDist)selectedObj).NText;
                }
                else if (selectedObj.Type == eAnnType.MeasureArea)
                {
                    nTextObj = ((NanMeasureArea)selectedObj).NText;
                    nTextObj2 = ((NanMeasureArea)selectedObj).NTextDist;
                }
                else if (selectedObj.Type == eAnnType.MeasureAngle)
                {
                    nTextObj = ((NanMeasureAngle)selectedObj).NText;
                }
                else if (selectedObj.Type == eAnnType.MeasureHeight)
                {
                    nTextObj = ((NanMeasureHeight)selectedObj).NText;
                }
                else if (selectedObj.Type == eAnnType.MeasureRadius)
                {
                    nTextObj = ((NanMeasureRadius)selectedObj).NTextArea;
                    nTextObj2 = ((NanMeasureRadius)selectedObj).NTextRadius;
                }

                if (nTextObj != null)
                {
                    for (int i = 0; i < Count; i++)
                    {
                        obj = this[i];
                        if (obj != null && obj == nTextObj)
                        {
                            // RemoveObjAt clears the label's handles before it leaves the list;
                            // InsertObj at the same index then creates handles for the measure
                            // object.
                            RemoveObjAt(i);
                            InsertObj(i, selectedObj);
                            bFind = true;
                            break;
                        }
                    }
                }
                // The second label is always removed if it is selected, but the measure object is
                // inserted here only when the first label was not found, so it is placed once.
                // Example: MeasureRadius with both labels selected at indices 2 and 5 ends with
                // the radius object at 2 and the second label removed.
                if (nTextObj2 != null)
                {
                    for (int i = 0; i < Count; i++)
                    {
                        obj = this[i];
                        if (obj != null && obj == nTextObj2)
                        {
                            RemoveObjAt(i);
                            if (!bFind)
                            {
                                InsertObj(i, selectedObj);
                            }
                            bFind = true;
                            break;
                        }
                    }
                }

                // No label was selected, so the measure object is appended at the end.
                if (bFind)
                {
                    return;
                }
                else
                {
                    AddTail(selectedObj);
                }
            }
            else
            {
                // Other objects toggle. If already selected, they are removed. Otherwise they go
                // in before the first selected object that sits later in the picked object's
                // layer, which keeps the selection in layer order. Example: layer order A, B, C
                // and selection [A, C]; picking B compares A (0) and C (2) with B (1) and inserts
                // B at 1, giving [A, B, C].
                nIndex = 0;
                nSelIndex = 0;
                for (int i = 0; i < Count; i++)
                {
                    obj = this[i];
                    if (obj == selectedObj)
                    {
                        RemoveObjAt(i);
                        bFind = true;
                        break;
                    }

                    // Layer positions come from the picked object's ParentLayer; without a layer
                    // no insertion happens inside the loop and the object is appended afterwards.
                    NanLayer layer = selectedObj.ParentLayer;
                    if (layer != null)
                    {
                        nIndex = layer.FindIndex(delegate (NanObj t) { return t == obj; });
                        nSelIndex = layer.FindIndex(delegate (NanObj t) { return t == selectedObj; });
                        if (nIndex > nSelIndex)
                        {
                            InsertObj(i, selectedObj);
                            bFind = true;
                            break;
                        }
                    }
                }

                // Not selected before and no later layer neighbour found: append, which also
                // creates its handles.
                if (!bFind)
                {
                    AddTail(selectedObj);
                }
            }
        }

        /// <summary>
        /// Move object
        /// </summary>
        /// <param name="vtStart"></param>
        /// <param name="vtEnd"></param>
        /// <param name="hitFlag"></param>
        /// <param name="keyState"></param>
        /// <param name="hitObj"></param>
        internal void MoveObjs(XVertex3d vtStart, XVertex3d vtEnd, XHitFlag hitFlag, ModifierKeys keyState, NanObj hitObj)
        {
            // Empty selection: nothing to move.
            if (this.Count < 1)
                return;

            // All handles are cleared before any geometry changes, and nothing in this method
            // recreates them. They stay absent until DrawCtrlPoints or Update rebuilds them.
            ClearAllController(this);

            // Several selected objects move together, led by hitObj; a single object goes through
            // MoveObj, where hitObj is not used.
            if (this.Count > 1)
                MoveObjsAll(hitObj, vtStart, vtEnd, hitFlag, keyState);
            else
            {
                NanObj obj = this[0];
                MoveObj(obj, vtStart, vtEnd, hitFlag, keyState);

            }
        }
        /// <summary>
        /// Applies a corner drag to one object. Shape types in the listed set scale when IsScalable
        /// and translate otherwise; Magnifier does the same but passes hitFlag.Index instead of the
        /// flag; other types just translate by the raw drag delta. Auto-sized FigureText ignores
        /// the supplied base point and factors and computes its own.
        /// </summary>
        internal void MoveScaleEx(NanObj obj, XVertex3d vtStart, XVertex3d vtEnd, XHitFlag hitFlag, XVertex3d vBasePoint, double scaleX, double scaleY, ModifierKeys keyState)
        {
            // Drag delta in world units; for auto-sized text it is reshaped below before use.
            double dX = vtEnd.x - vtStart.x;
            double dY = vtEnd.y - vtStart.y;
            bool bSameRatio = false;

            // Only Shift alone asks for same-ratio scaling; the comparison is exact, so Shift held
            // with another modifier does not count.
            if (keyState == ModifierKeys.Shift)
            {
                bSameRatio = true;
            }

            if (obj.Type == eAnnType.ExplainLineTextBox || obj.Type == eAnnType.Rectangle ||
                obj.Type == eAnnType.FigureText || obj.Type == eAnnType.Diamond || obj.Type == eAnnType.Trapezoid ||
                obj.Type == eAnnType.Polygon || obj.Type == eAnnType.Polyline || obj.Type == eAnnType.Bspline ||
                obj.Type == eAnnType.Bitmap || obj.Type == eAnnType.Ellipse || obj.Type == eAnnType.ScaleBar ||
                obj.Type == eAnnType.Compass || obj.Type == eAnnType.Arc || obj.Type == eAnnType.Group)
            {
                if (obj.IsScalable)
                {
                    // Auto-sized text keeps its aspect ratio. The current size is taken in world
                    // units, converted to pixels for GetFormattedTextSize to adjust, and converted
                    // back. The drag delta is then forced onto a line whose slope is based on that
                    // height over width.
                    if (obj.Type == eAnnType.FigureText && ((NanFigureText)obj).IsAutoSize)
                    {
                        NanFigureText nObj = obj as NanFigureText;
                        double height = nObj.Height;
                        double width = nObj.Width;

                        CanvasDrawing.CanvasArgs.ConvWorldToPixelLength(ref width, ref height);
                        nObj.GetFormattedTextSize(ref width, ref height);
                        CanvasDrawing.CanvasArgs.ConvPixelToWorldLength(ref width, ref height);

                        // For LeftTop and RightBottom the delta follows slope -height/width; for
                        // the other corners it follows +height/width. Example: width 100, height
                        // 50 and dX 10 give dY -5 on LeftTop and 5 on RightTop.
                        if (hitFlag.Flag == eHitFlag.LeftTop || hitFlag.Flag == eHitFlag.RightBottom)
                        {
                            // A rotated text first has its delta rotated by the negative angle
                            // into the text's own axes. The y part is recomputed from the x part
                            // there, and the result is rotated back. Angles 0 and 360 skip this
                            // because they line up with the canvas axes.
                            if (nObj.RotateAngle != 0.0 && nObj.RotateAngle != 360.0)
                            {
                                XVertex3d vtTmp = null;
                                vtTmp = Nan.RotatePoint(new XVertex3d(dX, dY, 0.0), 0.0, 0.0, -nObj.RotateAngle);
                                vtTmp.y = -vtTmp.x * height / width;
                                vtTmp = Nan.RotatePoint(new XVertex3d(vtTmp.x, vtTmp.y, 0.0), 0.0, 0.0, nObj.RotateAngle);
                                dX = vtTmp.x;
                                dY = vtTmp.y;
                            }
                            else
                            {
                                dY = -dX * height / width;
                            }
                        }
                        else
                        {
                            if (nObj.RotateAngle != 0.0 && nObj.RotateAngle != 360.0)
                            {
                                XVertex3d vtTmp = null;
                                vtTmp = Nan.RotatePoint(new XVertex3d(dX, dY, 0.0), 0.0, 0.0, -nObj.RotateAngle);
                                vtTmp.y = vtTmp.x * height / width;
                                vtTmp = Nan.RotatePoint(new XVertex3d(vtTmp.x, vtTmp.y, 0.0), 0.0, 0.0, nObj.RotateAngle);
                                dX = vtTmp.x;
                                dY = vtTmp.y;
                            }
                            else
                            {
                                dY = dX * height / width;
                            }
                        }
                        
                        XVertex3d vtBasePoint = null;
                        // The scale factor is recomputed from the reshaped delta instead of using
                        // the caller's scaleX and scaleY; a null result leaves the text unchanged.
                        XVertex3d s = obj.GetMoveScaleFactor(out vtBasePoint, (int)hitFlag.Flag, dX, dY, 0, 0, 0, 0);
                        if (s == null) return;

                        // Same-ratio is passed as false because the reshaped delta already carries
                        // the aspect ratio.
                        obj.MoveScale(vtBasePoint, s.x, s.y, false, (int)hitFlag.Flag, dX, dY);
                        
                        return;
                    }

                    // Scalable shapes other than auto-sized text use the caller's base point and
                    // factors, with bSameRatio true only for Shift alone.
                    obj.MoveScale(vBasePoint, scaleX, scaleY, bSameRatio, (int)hitFlag.Flag, dX, dY);
                }
                else
                {
                    // Non-scalable shapes follow the drag as a whole; -1 is the last argument used
                    // for every whole-object move here except magnifiers.
                    obj.MoveObject(dX, dY, 0, -1);
                }
            }
            else if (obj.Type == eAnnType.Magnifier)
            {
                if (obj.IsScalable)
                {
                    // Magnifier receives hitFlag.Index where the other scalable shapes receive the
                    // cast Flag.
                    obj.MoveScale(vBasePoint, scaleX, scaleY, bSameRatio, hitFlag.Index, dX, dY);
                }
                else
                {
                    obj.MoveObject(dX, dY, 0, -1);
                }
            }
            else
            {
                obj.MoveObject(dX, dY, 0, -1);
            }
            
        }

        /// <summary>
        /// Applies a drag to a single selected object according to the hit flag, then refreshes its
        /// range with CalcRange. A null scale factor on a corner drag returns early without
        /// CalcRange.
        /// </summary>
        internal void MoveObj(NanObj obj, XVertex3d vtStart, XVertex3d vtEnd, XHitFlag hitFlag, ModifierKeys keyState)
        {
            double dX = vtEnd.x - vtStart.x;
            double dY = vtEnd.y - vtStart.y;

            // Vertex drags: Ellipse, Point and MeasurePoint move as a whole; a Line can be
            // constrained with Shift; every other type moves the vertex at hitFlag.Index.
            if (hitFlag.Flag == eHitFlag.IsVertex)
            {
                if (obj.Type == eAnnType.Ellipse || obj.Type == eAnnType.Point || obj.Type == eAnnType.MeasurePoint)
                {
                    obj.MoveObject(dX, dY, 0, -1);
                }
                else if (obj.Type == eAnnType.Line)
                {
                    // With Shift alone, the drag end passes through GetEndPositionByRatio with the
                    // line's DiffVt, so the delta follows the DiffVt.y / DiffVt.x slope, or
                    // becomes purely vertical or horizontal when a component is zero.
                    if (keyState == ModifierKeys.Shift)
                    {
                        // The copy is adjusted so that the caller's vtEnd stays untouched.
                        XVertex3d vtEndTemp = new XVertex3d(vtEnd);
                        GetEndPositionByRatio(vtStart, ref vtEndTemp, ((NanLine)obj).DiffVt);
                        dX = vtEndTemp.x - vtStart.x;
                        dY = vtEndTemp.y - vtStart.y;
                    }
                    obj.MoveVertex(hitFlag.Index, dX, dY, 0);
                }
                else
                {
                    obj.MoveVertex(hitFlag.Index, dX, dY, 0);
                }


            }
            else if (hitFlag.Flag == eHitFlag.LeftBottom || hitFlag.Flag == eHitFlag.RightBottom ||
                hitFlag.Flag == eHitFlag.RightTop || hitFlag.Flag == eHitFlag.LeftTop)
            {
                // Corner thumbs: the object reports its base point and scale factor for this
                // corner and delta; null means it cannot be scaled, and it is left as it was.
                XVertex3d vBasePoint = new XVertex3d();
                XVertex3d vtScaleFactor = obj.GetMoveScaleFactor(out vBasePoint, (int)hitFlag.Flag, dX, dY, 0, 0, 0, 0);
                if (vtScaleFactor == null)
                    return;

                MoveScaleEx(obj, vtStart, vtEnd, hitFlag, vBasePoint, vtScaleFactor.x, vtScaleFactor.y, keyState);
            }
            else if (hitFlag.Flag == eHitFlag.IsRotate)
            {
                // Rotation is skipped for points, lines, all measure types, magnifiers, scale
                // bars, groups and any object that is not IsRotatable.
                if (obj.Type != eAnnType.Point && obj.Type != eAnnType.Line && obj.Type != eAnnType.MeasurePoint &&
                    obj.Type != eAnnType.MeasureDist && obj.Type != eAnnType.MeasureArea && obj.Type != eAnnType.MeasureAngle &&
                    obj.Type != eAnnType.MeasureHeight && obj.Type != eAnnType.MeasureRadius && obj.Type != eAnnType.Magnifier &&
                    obj.Type != eAnnType.ScaleBar && obj.Type != eAnnType.Group && obj.IsRotatable)
                {
                    // The pivot is the center of the box spanned by the min and max of the Bound
                    // corners, which stays well defined when the corners themselves are rotated.
                    double minX = obj.Bound.Min(t => t.x);
                    double maxX = obj.Bound.Max(t => t.x);
                    double minY = obj.Bound.Min(t => t.y);
                    double maxY = obj.Bound.Max(t => t.y);
                    XVertex3d middleCenter = new XVertex3d((minX + maxX) / 2.0, (minY + maxY) / 2.0, 0.0);

                    // All three points go to screen space and Y is flipped against CanvasHeight,
                    // since WPF screen Y grows downward, so the angle is measured in pixels with Y
                    // upward. Example: CanvasHeight 600 maps screen Y 100 to 500.
                    Point p1 = CanvasDrawing.CanvasArgs.WorldToScreen(vtStart);
                    Point p2 = CanvasDrawing.CanvasArgs.WorldToScreen(vtEnd);
                    Point p3 = CanvasDrawing.CanvasArgs.WorldToScreen(middleCenter);

                    p1.Y = CanvasDrawing.CanvasArgs.CanvasHeight - p1.Y;
                    p2.Y = CanvasDrawing.CanvasArgs.CanvasHeight - p2.Y;
                    p3.Y = CanvasDrawing.CanvasArgs.CanvasHeight - p3.Y;

                    double dRotateAngle = NStaticFun.CalculateRotateAngle(
                        new XVertex3d(p1.X, p1.Y, 0.0),
                        new XVertex3d(p2.X, p2.Y, 0.0),
                        new XVertex3d(p3.X, p3.Y, 0.0));
                    obj.RotateObject(dRotateAngle);
                }

            }
            else if (obj.Type == eAnnType.Magnifier)
            {
                // Other flags translate the object; a Magnifier receives hitFlag.Index where other
                // objects receive -1.
                obj.MoveObject(dX, dY, 0, hitFlag.Index);
            }
            else
            {
                obj.MoveObject(dX, dY, 0, -1);
            }

            // The range is recomputed after every change, so later code that reads MinX, MaxX and
            // similar values sees the moved geometry.
            obj.CalcRange();
        }

        /// <summary>
        /// Batch move objs
        /// </summary>
        /// <param name="hitObj"></param>
        /// <param name="vtStart"></param>
        /// <param name="vtEnd"></param>
        /// <param name="hitFlag"></param>
        /// <param name="keyState"></param>
        internal void MoveObjsAll(NanObj hitObj, XVertex3d vtStart, XVertex3d vtEnd, XHitFlag hitFlag, ModifierKeys keyState)
        {
            // Without a hit flag nothing moves.
            if (hitFlag == null) return;

            double dX = vtEnd.x - vtStart.x;
            double dY = vtEnd.y - vtStart.y;

            // A vertex drag on a multi-selection translates every object instead of editing a
            // single vertex.
            if (hitFlag.Flag == eHitFlag.IsVertex)
            {
                for (int i = 0; i < Count; i++)
                {
                    NanObj obj = this[i];
                    if (obj == null) continue;

                    obj.MoveObject(dX, dY, 0, -1);
                    obj.CalcRange();
                }
            }
            else if (hitFlag.Flag == eHitFlag.LeftBottom || hitFlag.Flag == eHitFlag.RightBottom ||
                hitFlag.Flag == eHitFlag.RightTop || hitFlag.Flag == eHitFlag.LeftTop)
            {
                // Corner drags need the grabbed object, because its corner and scale factor lead
                // the whole group. A flag that ConvHitFlagToIndex maps to -1 stops here.
                if (hitObj == null)
                    return;

                int nIndex = NStaticFun.ConvHitFlagToIndex(hitFlag.Flag);
                if (nIndex == -1)
                    return;

                XVertex3d vBasePoint = new XVertex3d();
                // One scale factor, computed from the grabbed object, is shared by all selected
                // objects; null aborts the whole drag.
                XVertex3d vtScaleFactor = hitObj.GetMoveScaleFactor(out vBasePoint, (int)hitFlag.Flag, dX, dY, 0, 0, 0, 0);
                if (vtScaleFactor == null)
                    return;

                double dScaleX = vtScaleFactor.x;
                double dScaleY = vtScaleFactor.y;
                double fX = 0.0;
                double fY = 0.0;

                // Shift alone: the factors are swapped when the grabbed object is turned roughly a
                // quarter turn and made uniform by ChangeScaleXY. The translation for non-scalable
                // objects becomes the shift of the grabbed object's center under that scale, not
                // the raw drag.
                if (keyState == ModifierKeys.Shift)
                {
                    // Normalises the angle into [0, 360) with its sign flipped: 90 becomes 270 and
                    // -100 becomes 100, both inside the 45–135 or 225–315 bands that trigger the
                    // swap, while 30 becomes 330 and does not.
                    double dRotateAngle = hitObj.RotateAngle % 360;
                    dRotateAngle *= -1;
                    if (dRotateAngle < 0)
                        dRotateAngle = dRotateAngle + 360;


                    if ((Math.Abs(dRotateAngle) >= 45.0 && Math.Abs(dRotateAngle) < 135.0) ||
                        (Math.Abs(dRotateAngle) >= 225.0 && Math.Abs(dRotateAngle) < 315.0))
                    {
                        dScaleX = vtScaleFactor.y;
                        dScaleY = vtScaleFactor.x;
                    }

                    NanObj.ChangeScaleXY(ref dScaleX, ref dScaleY, true);

                    // Center taken as the midpoint of Bound[0] and Bound[2], the diagonal corners.
                    // CalcScalingVertex gives where it lands after scaling about vBasePoint with
                    // the object's rotation, and the difference becomes fX, fY.
                    XVertex3d vt = (hitObj.Bound[0] + hitObj.Bound[2]) / 2.0;
                    XVertex3d vt2 = Nan.CalcScalingVertex(vt, vBasePoint, dScaleX, dScaleY, vt.x, vt.y, hitObj.RotateAngle);

                    fX = vt2.x - vt.x;
                    fY = vt2.y - vt.y;
                }
                else
                {
                    // Without Shift, non-scalable objects simply follow the raw drag.
                    fX = dX;
                    fY = dY;
                }
                
                int nObjIndex = 0;
                for (int i = 0; i < Count; i++)
                {
                    NanObj obj = this[i];
                    if (obj == null) continue;

                    // Each object starts from the shared factors, which may be swapped for it
                    // below.
                    double refScaleX = dScaleX;
                    double refScaleY = dScaleY;
                    XVertex3d vtBasePoint = null;
                    XHitFlag xHitFlag = null;
                    // The grabbed object keeps its own base point and original hit flag.
                    if (obj == hitObj)
                    {
                        vtBasePoint = vBasePoint;
                        xHitFlag = hitFlag;
                    }
                    else
                    {
                        // Other objects get the corner that corresponds to the grabbed corner,
                        // converted back to a hit flag. If that gives IsUnknown, the method
                        // returns and objects later in the list are left unchanged.
                        nObjIndex = NStaticFun.GetObjScaleControlIndex(nIndex, hitObj, obj);

                        xHitFlag = new XHitFlag();
                        xHitFlag.Index = hitFlag.Index;
                        xHitFlag.Flag = NStaticFun.ConvIndexToHitFlag(nObjIndex);
                        if (xHitFlag.Flag == eHitFlag.IsUnknown) return;

                        vtBasePoint = new XVertex3d();
                        // This call supplies the object's own base point for the mapped corner.
                        XVertex3d vt = obj.GetMoveScaleFactor(out vtBasePoint, (int)xHitFlag.Flag, dX, dY, 0, 0, 0, 0);
                        // Without Shift, the factors are swapped once if the grabbed object is
                        // near a quarter turn, and once more if this object is, so the two swaps
                        // cancel when both are. Example: grabbed at 90 and this one at 0 gives one
                        // swap; both at 90 gives none.
                        if (keyState != ModifierKeys.Shift)
                        {

                            // hit object flip
                            double dRotateAngle = hitObj.RotateAngle % 360;
                            dRotateAngle *= -1;
                            if (dRotateAngle < 0)
                                dRotateAngle = dRotateAngle + 360;

                            if ((Math.Abs(dRotateAngle) >= 45.0 && Math.Abs(dRotateAngle) < 135.0) ||
                                (Math.Abs(dRotateAngle) >= 225.0 && Math.Abs(dRotateAngle) < 315.0))
                            {
                                double tmp = refScaleX;
                                refScaleX = refScaleY;
                                refScaleY = tmp;
                            }

                            // object flip
                            double objRotateAngle = obj.RotateAngle % 360;
                            objRotateAngle *= -1;
                            if (objRotateAngle < 0)
                                objRotateAngle = objRotateAngle + 360;

                            if ((Math.Abs(objRotateAngle) >= 45.0 && Math.Abs(objRotateAngle) < 135.0) ||
                                (Math.Abs(objRotateAngle) >= 225.0 && Math.Abs(objRotateAngle) < 315.0))
                            {
                                double tmp = refScaleX;
                                refScaleX = refScaleY;
                                refScaleY = tmp;
                            }
                        }
                    }

                    // Scalable magnifiers use their own multi-selection scaling, told whether
                    // Shift alone is held.
                    if (obj.Type == eAnnType.Magnifier && obj.IsScalable)
                    {
                        ((NanMagnifier)obj).MoveScaleInMultiSelected(vtBasePoint, refScaleX, refScaleY, keyState == ModifierKeys.Shift);
                    }
                    else if (obj.Type == eAnnType.ExplainLineTextBox || obj.Type == eAnnType.Rectangle ||
                        obj.Type == eAnnType.FigureText || obj.Type == eAnnType.Diamond || obj.Type == eAnnType.Trapezoid ||
                        obj.Type == eAnnType.Polygon || obj.Type == eAnnType.Polyline || obj.Type == eAnnType.Bspline ||
                        obj.Type == eAnnType.Bitmap || obj.Type == eAnnType.Ellipse || obj.Type == eAnnType.ScaleBar ||
                        obj.Type == eAnnType.Compass || obj.Type == eAnnType.Arc || obj.Type == eAnnType.Group)
                    {
                        // Scalable shapes go through MoveScaleEx with their own base point, flag
                        // and factors; MoveScaleEx derives its delta again from vtStart and vtEnd.
                        if (obj.IsScalable)
                        {
                            this.MoveScaleEx(obj, vtStart, vtEnd, xHitFlag, vtBasePoint, refScaleX, refScaleY, keyState);
                            continue;
                        }
                        // Non-scalable shapes of the listed types, and all other types, translate
                        // by fX, fY.
                        obj.MoveObject(fX, fY, 0, -1);
                    }
                    else
                    {
                        obj.MoveObject(fX, fY, 0, -1);
                    }
                }
            }
            else if (hitFlag.Flag == eHitFlag.IsRotate)
            {
                // Rotation: one angle is computed by CalculateRotateAngle from drag start, drag
                // end and the grabbed object's bound-box center in Y-up screen pixels, then
                // applied to every eligible selected object.
                double minX = hitObj.Bound.Min(t => t.x);
                double maxX = hitObj.Bound.Max(t => t.x);
                double minY = hitObj.Bound.Min(t => t.y);
                double maxY = hitObj.Bound.Max(t => t.y);
                XVertex3d middleCenter = new XVertex3d((minX + maxX) / 2.0, (minY + maxY) / 2.0, 0.0);

                Point p1 = CanvasDrawing.CanvasArgs.WorldToScreen(vtStart);
                Point p2 = CanvasDrawing.CanvasArgs.WorldToScreen(vtEnd);
                Point p3 = CanvasDrawing.CanvasArgs.WorldToScreen(middleCenter);

                p1.Y = CanvasDrawing.CanvasArgs.CanvasHeight - p1.Y;
                p2.Y = CanvasDrawing.CanvasArgs.CanvasHeight - p2.Y;
                p3.Y = CanvasDrawing.CanvasArgs.CanvasHeight - p3.Y;

                double dRotateAngle = NStaticFun.CalculateRotateAngle(
                    new XVertex3d(p1.X, p1.Y, 0.0),
                    new XVertex3d(p2.X, p2.Y, 0.0),
                    new XVertex3d(p3.X, p3.Y, 0.0));

                for (int i = 0; i < Count; i++)
                {
                    NanObj anObj = this[i];
                    if (anObj == null) continue;
                    // Same exclusion list as single-object rotation; excluded objects keep their
                    // angle while the rest turn.
                    if (anObj.Type != eAnnType.Point && anObj.Type != eAnnType.Line && anObj.Type != eAnnType.MeasurePoint &&
                        anObj.Type != eAnnType.MeasureDist && anObj.Type != eAnnType.MeasureArea && anObj.Type != eAnnType.MeasureAngle &&
                        anObj.Type != eAnnType.MeasureHeight && anObj.Type != eAnnType.MeasureRadius && anObj.Type != eAnnType.Magnifier &&
                        anObj.Type != eAnnType.ScaleBar && anObj.Type != eAnnType.Group && anObj.IsRotatable)
                    {
                        anObj.RotateObject(dRotateAngle);
                        anObj.CalcRange();
                    }

                }
            }
            else
            {
                
                // Any other flag moves every object by the raw drag; magnifiers also receive
                // hitFlag.Index.
                for (int i = 0; i < Count; i++)
                {
                    NanObj obj = this[i];

                    if (obj == null) continue;

                    if (obj.Type == eAnnType.Magnifier)
                    {
                        obj.MoveObject(dX, dY, 0, hitFlag.Index);
                    }
                    else
                    {
                        obj.MoveObject(dX, dY, 0, -1);
                    }

                    obj.CalcRange();
                }
            }

        }



        /// <summary>
        /// Arrow left key event
        /// </summary>
        /// <param name="dFactor"></param>
        internal void Left(double dFactor)
        {
            // Nudges each non-null selected object by dFactor world units toward -X, refreshes its
            // range and moves its existing handles; an empty selection does nothing.
            if (Count < 1)
                return;

            NanObj obj = null;
            for (int i = 0; i < Count; i++)
            {
                obj = this[i];
                if (obj != null)
                {
                    obj.MoveObject(-dFactor, 0, 0, -1);
                    obj.CalcRange();
                    // MoveController only repositions thumbs that already exist; an object without
                    // handles gets none here.
                    MoveController(obj);
                }
            }
        }

        /// <summary>
        /// Arrow right key event
        /// </summary>
        /// <param name="dFactor"></param>
        internal void Right(double dFactor)
        {
            // Same as Left, toward +X.
            if (Count < 1)
                return;

            NanObj obj = null;
            for (int i = 0; i < Count; i++)
            {
                obj = this[i];
                if (obj != null)
                {
                    obj.MoveObject(dFactor, 0, 0, -1);
                    obj.CalcRange();
                    MoveController(obj);
                }
            }
        }
        /// <summary>
        /// Arrow up key event
        /// </summary>
        /// <param name="dFactor"></param>
        internal void Up(double dFactor)
        {
            // Same as Left, toward +Y in world units.
            if (Count < 1)
                return;

            NanObj obj = null;
            for (int i = 0; i < Count; i++)
            {
                obj = this[i];
                if (obj != null)
                {
                    obj.MoveObject(0.0, dFactor, 0, -1);
                    obj.CalcRange();
                    MoveController(obj);
                }
            }
        }
        /// <summary>
        /// Arrow down key event
        /// </summary>
        /// <param name="dFactor"></param>
        internal void Down(double dFactor)
        {
            // Same as Left, toward -Y in world units.
            if (Count < 1)
                return;

            NanObj obj = null;
            for (int i = 0; i < Count; i++)
            {
                obj = this[i];
                if (obj != null)
                {
                    obj.MoveObject(0.0, -dFactor, 0, -1);
                    obj.CalcRange();
                    MoveController(obj);
                }
            }
        }

        /// <summary>
        /// Keep end position with ratio when condition is line
        /// </summary>
        /// <param name="vtStart"></param>
        /// <param name="vtEnd"></param>
        /// <param name="vtDiff"></param>
        /// <returns></returns>
        protected XVertex3d GetEndPositionByRatio(XVertex3d vtStart, ref XVertex3d vtEnd, XVertex3d vtDiff)
        {
            // Zero x in vtDiff (which includes a zero vector) locks the end to the start's x,
            // giving a vertical drag. Zero y locks y for a horizontal drag. Otherwise
            // Nan.ChangeEndPosByRatio adjusts the end with slope vtDiff.y / vtDiff.x. Example:
            // vtDiff (0, 5), start (2, 3) and end (7, 9) give end (2, 9).
            if ((vtDiff.x == 0.0 && vtDiff.y == 0.0) || vtDiff.x == 0.0)
            {
                vtEnd.x = vtStart.x;
            }
            else if (vtDiff.y == 0.0)
            {
                vtEnd.y = vtStart.y;
            }
            else
            {
                double dRatio = vtDiff.y / vtDiff.x;
                vtEnd = Nan.ChangeEndPosByRatio(vtStart, vtEnd, dRatio, vtDiff);
            }
            // The adjusted point is both written through the ref parameter and returned.
            return vtEnd;

        }
        #endregion PUBLIC FUNCTION

        #region Controller
        /// <summary>
        /// Removes every canvas child whose ToString text equals that of the Thumb type, scanning
        /// backwards so removals do not shift indices still to be visited; Line children are left
        /// in place.
        /// </summary>
        void ClearAllThumbPoints()
        {
            Canvas canvas = CanvasDrawing.CanvasCtrl;
            for (int i = canvas.Children.Count - 1; i >= 0; i--)
            {
                if (canvas.Children[i].ToString() == typeof(Thumb).ToString())
                {
                    canvas.Children.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Clears handles of every entry in objList; null entries are passed on, and
        /// ClearController ignores them.
        /// </summary>
        void ClearAllController(NList<NanObj> objList)
        {
            if (objList == null)
                return;

            NanObj obj = null;
            for (int i = 0; i < objList.Count; i++)
            {
                obj = objList[i];
                ClearController(obj);

            }
        }

        #region CtrlVertex
        /// <summary>
        /// Detaches each vertex thumb that is still on the canvas, then empties the list, so a
        /// second call finds nothing to remove.
        /// </summary>
        void ClearCtrlVertex(NanObj obj)
        {
            if(obj == null) return;
            Canvas canvasCtrl = CanvasDrawing.CanvasCtrl;
            foreach (Thumb th in obj.CtrlVertex)
            {
                if (canvasCtrl.Children.IndexOf(th) >= 0)
                    canvasCtrl.Children.Remove(th);
            }
            obj.CtrlVertex.Clear();
        }

        /// <summary>
        /// Creates one IsVertex-tagged thumb per editable point, placed at the point's screen
        /// position, and stores the thumbs in CtrlVertex in point order; MoveCtrlVertex relies on
        /// that order and count. Old vertex thumbs are cleared first, so repeated calls do not
        /// stack.
        /// </summary>
        void CreateCtrlVertex(NanObj obj)
        {
            if(obj == null) return;

            Canvas canvasCtrl = CanvasDrawing.CanvasCtrl;
            NDrawArgs canvasArgs = CanvasDrawing.CanvasArgs;

            ClearCtrlVertex(obj);

            // A point has a single position and gets a single thumb.
            if (obj.Type == eAnnType.Point)
            {
                NanPoint p = (NanPoint)obj;
                XVertex3d vt = p.Position;
                Point pt = canvasArgs.WorldToScreen(vt);
                Thumb th = new Thumb();
                th.Style = thumbVertexStyle;
                th.Tag = eHitFlag.IsVertex;
                canvasCtrl.Children.Add(th);
                Canvas.SetLeft(th, pt.X);
                Canvas.SetTop(th, pt.Y);
                p.CtrlVertex.Add(th);
            }
            else if (obj.Type == eAnnType.Polyline)
            {
                // One thumb per polyline vertex, in vertex order; polygons below do the same.
                NanPolyline p = (NanPolyline)obj;
                for (int i = 0; i < p.Vertices.Count; i++)
                {
                    XVertex3d vt = p.Vertices[i];
                    Point pt = canvasArgs.WorldToScreen(vt);
                    Thumb th = new Thumb();
                    th.Style = thumbVertexStyle;
                    th.Tag = eHitFlag.IsVertex;
                    canvasCtrl.Children.Add(th);
                    Canvas.SetLeft(th, pt.X);
                    Canvas.SetTop(th, pt.Y);
                    p.CtrlVertex.Add(th);
                }
            }
            else if (obj.Type == eAnnType.Polygon)
            {
                NanPolygon p = (NanPolygon)obj;
                for (int i = 0; i < p.Vertices.Count; i++)
                {
                    XVertex3d vt = p.Vertices[i];
                    Point pt = canvasArgs.WorldToScreen(vt);
                    Thumb th = new Thumb();
                    th.Style = thumbVertexStyle;
                    th.Tag = eHitFlag.IsVertex;
                    canvasCtrl.Children.Add(th);
                    Canvas.SetLeft(th, pt.X);
                    Canvas.SetTop(th, pt.Y);
                    p.CtrlVertex.Add(th);
                }
            }
            else if (obj.Type == eAnnType.Trapezoid)
            {
                // A trapezoid gets a thumb for its first vertex only.
                NanTrapezoid trapezoidObj = (NanTrapezoid)obj;
                if (trapezoidObj.Vertices.Count > 0)
                {
                    XVertex3d vt = trapezoidObj.Vertices[0];
                    Point pt = canvasArgs.WorldToScreen(vt);
                    Thumb th = new Thumb();
                    th.Style = thumbVertexStyle;
                    th.Tag = eHitFlag.IsVertex;
                    canvasCtrl.Children.Add(th);
                    Canvas.SetLeft(th, pt.X);
                    Canvas.SetTop(th, pt.Y);
                    trapezoidObj.CtrlVertex.Add(th);
                }
            }
            else if (obj.Type == eAnnType.MeasurePoint)
            {
                // A MeasurePoint's thumb sits on the position of its inner point.
                NanMeasurePoint p = (NanMeasurePoint)obj;
                XVertex3d vt = p.NPoint.Position;
                Point pt = canvasArgs.WorldToScreen(vt);
                Thumb th = new Thumb();
                th.Style = thumbVertexStyle;
                th.Tag = eHitFlag.IsVertex;
                canvasCtrl.Children.Add(th);
                Canvas.SetLeft(th, pt.X);
                Canvas.SetTop(th, pt.Y);
                p.CtrlVertex.Add(th);
            }
            else if (obj.Type == eAnnType.MeasureDist)
            {
                // Distance measures take their thumbs from the vertices of their inner polyline.
                NanMeasureDist d = (NanMeasureDist)obj;
                for (int i = 0; i < d.NPolyline.Vertices.Count; i++)
                {
                    XVertex3d vt = d.NPolyline.Vertices[i];
                    Point pt = canvasArgs.WorldToScreen(vt);
                    Thumb th = new Thumb();
                    th.Style = thumbVertexStyle;
                    th.Tag = eHitFlag.IsVertex;
                    canvasCtrl.Children.Add(th);
                    Canvas.SetLeft(th, pt.X);
                    Canvas.SetTop(th, pt.Y);
                    d.CtrlVertex.Add(th);
                }
            }
            else if (obj.Type == eAnnType.MeasureAngle)
            {
                // Angle and height measures expose exactly three points through GetVertices, so
                // each gets three thumbs.
                NanMeasureAngle a = (NanMeasureAngle)obj;
                XVertex3d[] vt = new XVertex3d[3];
                a.GetVertices(ref vt[0], ref vt[1], ref vt[2]);
                for (int i = 0; i < vt.Length; i++)
                {
                    Point pt = canvasArgs.WorldToScreen(vt[i]);
                    Thumb th = new Thumb();
                    th.Style = thumbVertexStyle;
                    th.Tag = eHitFlag.IsVertex;
                    canvasCtrl.Children.Add(th);
                    Canvas.SetLeft(th, pt.X);
                    Canvas.SetTop(th, pt.Y);
                    a.CtrlVertex.Add(th);
                }
            }
            else if (obj.Type == eAnnType.MeasureHeight)
            {
                NanMeasureHeight a = (NanMeasureHeight)obj;
                XVertex3d[] vt = new XVertex3d[3];
                a.GetVertices(ref vt[0], ref vt[1], ref vt[2]);
                for (int i = 0; i < vt.Length; i++)
                {
                    Point pt = canvasArgs.WorldToScreen(vt[i]);
                    Thumb th = new Thumb();
                    th.Style = thumbVertexStyle;
                    th.Tag = eHitFlag.IsVertex;
                    canvasCtrl.Children.Add(th);
                    Canvas.SetLeft(th, pt.X);
                    Canvas.SetTop(th, pt.Y);
                    a.CtrlVertex.Add(th);
                }
            }
            else if (obj.Type == eAnnType.MeasureArea)
            {
                NanMeasureArea a = (NanMeasureArea)obj;
                for (int i = 0; i < a.NPolygon.Vertices.Count; i++)
                {
                    XVertex3d vt = a.NPolygon.Vertices[i];
                    Point pt = canvasArgs.WorldToScreen(vt);
                    Thumb th = new Thumb();
                    th.Style = thumbVertexStyle;
                    th.Tag = eHitFlag.IsVertex;
                    canvasCtrl.Children.Add(th);
                    Canvas.SetLeft(th, pt.X);
                    Canvas.SetTop(th, pt.Y);
                    a.CtrlVertex.Add(th);
                }
            }
            else if (obj.Type == eAnnType.Line)
            {
                // Line: thumbs at the start then the end, at indices 0 and 1.
                NanLine l = (NanLine)obj;
                List<XVertex3d> vts = new List<XVertex3d>();
                vts.Add(l.GetStartVertex());
                vts.Add(l.GetEndVertex());
                Point pt;
                Thumb th;
                XVertex3d vt;
                for (int i = 0; i < vts.Count; i++)
                {
                    vt = vts[i];
                    pt = canvasArgs.WorldToScreen(vt);
                    th = new Thumb();
                    th.Style = thumbVertexStyle;
                    th.Tag = eHitFlag.IsVertex;
                    canvasCtrl.Children.Add(th);
                    Canvas.SetLeft(th, pt.X);
                    Canvas.SetTop(th, pt.Y);
                    l.CtrlVertex.Add(th);
                }
            }
            else if (obj.Type == eAnnType.ExplainLineTextBox)
            {
                // The thumbs are created on the inner polyline's CtrlVertex, not on the text box
                // itself; ClearController and MoveCtrlVertex follow the same route.
                NanExplainLineTextBox lineTextObj = (NanExplainLineTextBox)obj;
                CreateCtrlVertex(lineTextObj.NPolyline);
            }
            else if (obj.Type == eAnnType.Bspline)
            {
                // B-spline thumbs sit on the poles returned by GetPoleAt, one per pole.
                NanBspline p = (NanBspline)obj;
                for (int i = 0; i < p.GetPoleSize(); i++)
                {
                    XVertex3d vt = p.GetPoleAt(i);
                    Point pt = canvasArgs.WorldToScreen(vt);
                    Thumb th = new Thumb();
                    th.Style = thumbVertexStyle;
                    th.Tag = eHitFlag.IsVertex;
                    canvasCtrl.Children.Add(th);
                    Canvas.SetLeft(th, pt.X);
                    Canvas.SetTop(th, pt.Y);
                    p.CtrlVertex.Add(th);
                }
            }
            else if (obj.Type == eAnnType.Arc)
            {
                // Arc: thumbs at the start point then the end point.
                NanArc arc = (NanArc)obj;
                Point pt = canvasArgs.WorldToScreen(arc.PointStart);
                Thumb th = new Thumb();
                th.Style = thumbVertexStyle;
                th.Tag = eHitFlag.IsVertex;
                canvasCtrl.Children.Add(th);
                Canvas.SetLeft(th, pt.X);
                Canvas.SetTop(th, pt.Y);
                arc.CtrlVertex.Add(th);

                pt = canvasArgs.WorldToScreen(arc.PointEnd);
                th = new Thumb();
                th.Style = thumbVertexStyle;
                th.Tag = eHitFlag.IsVertex;
                canvasCtrl.Children.Add(th);
                Canvas.SetLeft(th, pt.X);
                Canvas.SetTop(th, pt.Y);
                arc.CtrlVertex.Add(th);
            }
        }

        /// <summary>
        /// Moves existing vertex thumbs to the current screen positions of the same points
        /// CreateCtrlVertex used. Each branch returns without moving anything when the thumb count
        /// no longer matches the point count, for example after a vertex was added without
        /// rebuilding the handles.
        /// </summary>
        void MoveCtrlVertex(NanObj obj)
        {
            if (obj == null || obj.CtrlVertex == null)
                return;

            NDrawArgs canvasArgs = CanvasDrawing.CanvasArgs;



            if (obj.Type == eAnnType.Point)
            {
                NanPoint p = (NanPoint)obj;
                // Exactly one thumb is expected.
                if (p.CtrlVertex.Count != 1)
                    return;

                XVertex3d vt = p.Position;
                Point pt = canvasArgs.WorldToScreen(vt);
                Thumb th = p.CtrlVertex[0];
                Canvas.SetLeft(th, pt.X);
                Canvas.SetTop(th, pt.Y);
            }
            else if (obj.Type == eAnnType.ExplainLineTextBox)
            {
                NanExplainLineTextBox lineTextObj = (NanExplainLineTextBox)obj;
                MoveCtrlVertex(lineTextObj.NPolyline);
            }
            else if (obj.Type == eAnnType.Polyline)
            {
                NanPolyline p = (NanPolyline)obj;
                // Thumb i follows vertex i, so the counts must agree before any thumb moves.
                if (p.CtrlVertex.Count == 0 || p.Vertices.Count != p.CtrlVertex.Count)
                    return;

                for (int i = 0; i < p.Vertices.Count; i++)
                {
                    XVertex3d vt = p.Vertices[i];
                    Point pt = canvasArgs.WorldToScreen(vt);
                    Thumb th = p.CtrlVertex[i];
                    Canvas.SetLeft(th, pt.X);
                    Canvas.SetTop(th, pt.Y);
                }
            }
            else if (obj.Type == eAnnType.Polygon)
            {
                NanPolygon p = (NanPolygon)obj;
                if (p.CtrlVertex.Count == 0 || p.Vertices.Count != p.CtrlVertex.Count)
                    return;

                for (int i = 0; i < p.Vertices.Count; i++)
                {
                    XVertex3d vt = p.Vertices[i];
                    Point pt = canvasArgs.WorldToScreen(vt);
                    Thumb th = p.CtrlVertex[i];
                    Canvas.SetLeft(th, pt.X);
                    Canvas.SetTop(th, pt.Y);
                }
            }
            else if (obj.Type == eAnnType.Trapezoid)
            {
                NanTrapezoid trapezoidObj = (NanTrapezoid)obj;
                // Only the first vertex has a thumb, so a non-empty list is enough.
                if (trapezoidObj.CtrlVertex.Count == 0 || trapezoidObj.Vertices.Count == 0)
                    return;
                
                XVertex3d vt = trapezoidObj.Vertices[0];
                Point pt = canvasArgs.WorldToScreen(vt);
                Thumb th = trapezoidObj.CtrlVertex[0];
                Canvas.SetLeft(th, pt.X);
                Canvas.SetTop(th, pt.Y);
            }
            else if (obj.Type == eAnnType.MeasurePoint)
            {
                NanMeasurePoint p = (NanMeasurePoint)obj;
                if (p.CtrlVertex.Count != 1)
                    return;

                XVertex3d vt = p.NPoint.Position;
                Point pt = canvasArgs.WorldToScreen(vt);
                Thumb th = p.CtrlVertex[0];
                Canvas.SetLeft(th, pt.X);
                Canvas.SetTop(th, pt.Y);
            }
            else if (obj.Type == eAnnType.MeasureDist)
            {
                NanMeasureDist d = (NanMeasureDist)obj;
                if (d.CtrlVertex.Count == 0 || d.NPolyline.Vertices.Count != d.CtrlVertex.Count)
                    return;

                for (int i = 0; i < d.NPolyline.Vertices.Count; i++)
                {
                    XVertex3d vt = d.NPolyline.Vertices[i];
                    Point pt = canvasArgs.WorldToScreen(vt);
                    Thumb th = d.CtrlVertex[i];
                    Canvas.SetLeft(th, pt.X);
                    Canvas.SetTop(th, pt.Y);
                }
            }
            else if (obj.Type == eAnnType.MeasureAngle)
            {
                NanMeasureAngle a = (NanMeasureAngle)obj;
                // Equivalent to requiring exactly three thumbs, one for each point from
                // GetVertices.
                if (a.CtrlVertex.Count == 0 || a.CtrlVertex.Count != 3)
                    return;

                XVertex3d[] vt = new XVertex3d[3];
                a.GetVertices(ref vt[0], ref vt[1], ref vt[2]);
                for (int i = 0; i < vt.Length; i++)
                {
                    Point pt = canvasArgs.WorldToScreen(vt[i]);
                    Thumb th = a.CtrlVertex[i];
                    Canvas.SetLeft(th, pt.X);
                    Canvas.SetTop(th, pt.Y);
                }
            }
            else if (obj.Type == eAnnType.MeasureHeight)
            {
                NanMeasureHeight a = (NanMeasureHeight)obj;
                if (a.CtrlVertex.Count == 0 || a.CtrlVertex.Count != 3)
                    return;

                XVertex3d[] vt = new XVertex3d[3];
                a.GetVertices(ref vt[0], ref vt[1], ref vt[2]);
                for (int i = 0; i < vt.Length; i++)
                {
                    Point pt = canvasArgs.WorldToScreen(vt[i]);
                    Thumb th = a.CtrlVertex[i];
                    Canvas.SetLeft(th, pt.X);
                    Canvas.SetTop(th, pt.Y);
                }
            }
            else if (obj.Type == eAnnType.MeasureArea)
            {
                NanMeasureArea a = (NanMeasureArea)obj;
                if (a.CtrlVertex.Count == 0 || a.NPolygon.Vertices.Count != a.CtrlVertex.Count)
                    return;

                for (int i = 0; i < a.NPolygon.Vertices.Count; i++)
                {
                    XVertex3d vt = a.NPolygon.Vertices[i];
                    Point pt = canvasArgs.WorldToScreen(vt);
                    Thumb th = a.CtrlVertex[i];
                    Canvas.SetLeft(th, pt.X);
                    Canvas.SetTop(th, pt.Y);
                }
            }
            else if (obj.Type == eAnnType.Line)
            {
                NanLine l = (NanLine)obj;
                // Both the start and end thumbs are needed.
                if (l.CtrlVertex.Count != 2)
                {
                    return;
                }

                XVertex3d vtStart = l.GetStartVertex();
                XVertex3d vtEnd = l.GetEndVertex();
                Point ptStart = canvasArgs.WorldToScreen(vtStart);
                Point ptEnd = canvasArgs.WorldToScreen(vtEnd);
                Thumb thStart = l.CtrlVertex[0];
                Canvas.SetLeft(thStart, ptStart.X);
                Canvas.SetTop(thStart, ptStart.Y);
                Thumb thEnd = l.CtrlVertex[1];
                Canvas.SetLeft(thEnd, ptEnd.X);
                Canvas.SetTop(thEnd, ptEnd.Y);
            }
            else if (obj.Type == eAnnType.Bspline)
            {
                NanBspline p = (NanBspline)obj;
                // Pole count and thumb count must agree, as for polylines.
                if (p.CtrlVertex.Count == 0 || p.GetPoleSize() != p.CtrlVertex.Count)
                    return;

                for (int i = 0; i < p.GetPoleSize(); i++)
                {
                    XVertex3d vt = p.GetPoleAt(i);
                    Point pt = canvasArgs.WorldToScreen(vt);
                    Thumb th = p.CtrlVertex[i];
                    Canvas.SetLeft(th, pt.X);
                    Canvas.SetTop(th, pt.Y);
                }
            }
            else if (obj.Type == eAnnType.Arc)
            {
                NanArc arc = (NanArc)obj;
                // Both arc thumbs are needed.
                if (arc.CtrlVertex.Count != 2)
                    return;

                Point pt = canvasArgs.WorldToScreen(arc.PointStart);
                Thumb th = arc.CtrlVertex[0];

                Canvas.SetLeft(th, pt.X);
                Canvas.SetTop(th, pt.Y);

                pt = canvasArgs.WorldToScreen(arc.PointEnd);
                th = arc.CtrlVertex[1];
                Canvas.SetLeft(th, pt.X);
                Canvas.SetTop(th, pt.Y);
            }

        }
        #endregion CtrlVertex

        #region CtrlScale
        /// <summary>
        /// Detaches scale thumbs still on the canvas and empties CtrlScale.
        /// </summary>
        void ClearCtrlScale(NanObj obj)
        {
            if (obj == null) return;

            Canvas canvasCtrl = CanvasDrawing.CanvasCtrl;
            foreach (Thumb th in obj.CtrlScale) {
                if (canvasCtrl.Children.IndexOf(th) >= 0)
                    canvasCtrl.Children.Remove(th);
            }
            obj.CtrlScale.Clear();
        }

        /// <summary>
        /// Creates one scale thumb per Bound corner, tagged by position: index 0 LeftTop, 1
        /// RightTop, 2 RightBottom, and any later index LeftBottom. These eHitFlag tags match the
        /// corner cases in MoveObj and MoveObjsAll. Null corners get no thumb, which leaves
        /// CtrlScale shorter than Bound.
        /// </summary>
        void CreateCtrlScale(NanObj obj)
        {
            if (obj == null) return;

            Canvas canvasCtrl = CanvasDrawing.CanvasCtrl;
            NDrawArgs canvasArgs = CanvasDrawing.CanvasArgs;

            ClearCtrlScale(obj);


            XVertex3d vt = null;
            Point pt;
            Thumb th = null;
            for (int i = 0; i < obj.Bound.Length; i++)
            {
                vt = obj.Bound[i];
                if (vt == null) continue;

                pt = canvasArgs.WorldToScreen(vt);
                th = new Thumb();
                th.Style = thumbScaleStyle;

                if (i == 0)
                {
                    th.Tag = eHitFlag.LeftTop;
                }
                else if (i == 1)
                {
                    th.Tag = eHitFlag.RightTop;
                }
                else if (i == 2)
                {
                    th.Tag = eHitFlag.RightBottom;
                }
                else
                {
                    th.Tag = eHitFlag.LeftBottom;
                }

                canvasCtrl.Children.Add(th);
                Canvas.SetLeft(th, pt.X);
                Canvas.SetTop(th, pt.Y);
                obj.CtrlScale.Add(th);
            }
        }

        void MoveCtrlScale(NanObj obj)
        {
            if (obj == null) return;

            if (obj.CtrlScale == null)
                return;

            // A count that differs from Bound, as after a null corner was skipped at creation,
            // leaves the thumbs where they are.
            if (obj.CtrlScale.Count == 0 || obj.CtrlScale.Count != obj.Bound.Length)
                return;

            NDrawArgs canvasArgs = CanvasDrawing.CanvasArgs;
            for (int i = 0; i < obj.Bound.Length; i++)
            {
                XVertex3d vt = obj.Bound[i];
                // Thumb i is moved to corner i; a null corner leaves its thumb in place.
                if (vt == null) continue;

                Point pt = canvasArgs.WorldToScreen(vt);
                Thumb th = obj.CtrlScale[i];
                Canvas.SetLeft(th, pt.X);
                Canvas.SetTop(th, pt.Y);
            }

        }
        #endregion CtrlScale

        #region CtrlRotate
        /// <summary>
        /// Removes the single rotate thumb if it is on the canvas and drops the reference, so
        /// MoveCtrlRotate then does nothing for this object.
        /// </summary>
        void ClearCtrlRotate(NanObj obj)
        {
            if (obj == null) return;

            Canvas canvasCtrl = CanvasDrawing.CanvasCtrl;
            if (canvasCtrl.Children.IndexOf(obj.CtrlRotate) >= 0)
                canvasCtrl.Children.Remove(obj.CtrlRotate);
            obj.CtrlRotate = null;
        }

        /// <summary>
        /// Places one IsRotate thumb at the object's rotation control point, which depends on the
        /// current world-per-pixel value, and turns the thumb to match the object's angle.
        /// Non-rotatable objects end up without a rotate thumb.
        /// </summary>
        void CreateCtrlRotate(NanObj obj)
        {
            if (obj == null) return;

            Canvas canvasCtrl = CanvasDrawing.CanvasCtrl;
            NDrawArgs canvasArgs = CanvasDrawing.CanvasArgs;

            ClearCtrlRotate(obj);

            if (obj.IsRotatable)
            {
                double dWorldPerScreen = canvasArgs.GetWorldPerScreenX();
                XVertex3d vt = obj.GetRotationCtrlPoint(dWorldPerScreen);
                Point pt = canvasArgs.WorldToScreen(vt);
                obj.CtrlRotate = new Thumb();
                obj.CtrlRotate.Style = thumbRotateStyle;
                obj.CtrlRotate.Tag = eHitFlag.IsRotate;

                double dAngle = obj.RotateAngle;
                UIElement uie = obj.CtrlRotate;
                if (uie != null)
                {
                    uie.RenderTransform = new RotateTransform();
                    RotateTransform rt = uie.RenderTransform as RotateTransform;
                    // Both branches give the negated object angle (30 becomes -30, -30 becomes
                    // 30); WPF RotateTransform angles turn clockwise on screen.
                    if (dAngle >= 0)
                    {
                        rt.Angle = -dAngle;
                    }
                    else
                    {
                        rt.Angle = Math.Abs(dAngle);
                    }
                }

                canvasCtrl.Children.Add(obj.CtrlRotate);
                Canvas.SetLeft(obj.CtrlRotate, pt.X);
                Canvas.SetTop(obj.CtrlRotate, pt.Y);
            }

        }

        /// <summary>
        /// Moves and re-turns the existing rotate thumb to match the object's current angle and
        /// control point.
        /// </summary>
        void MoveCtrlRotate(NanObj obj)
        {
            if (obj == null) return;
            if (obj.CtrlRotate == null) return;

            // Scale thumbs matching Bound in count are also required, so an object whose scale
            // thumbs are missing or incomplete keeps its rotate thumb where it was.
            if (obj.CtrlScale.Count == 0 || obj.CtrlScale.Count != obj.Bound.Length)
                return;


            NDrawArgs canvasArgs = CanvasDrawing.CanvasArgs;
            if (obj.IsRotatable)
            {
                double dWorldPerScreen = canvasArgs.GetWorldPerScreenX();
                XVertex3d vt = obj.GetRotationCtrlPoint(dWorldPerScreen);
                Point pt = canvasArgs.WorldToScreen(vt);
                double dAngle = obj.RotateAngle;
                UIElement uie = obj.CtrlRotate;
                if (uie != null)
                {
                    // A new RotateTransform replaces the old one on each call instead of the old
                    // one being updated.
                    uie.RenderTransform = new RotateTransform();
                    RotateTransform rt = uie.RenderTransform as RotateTransform;
                    if (dAngle >= 0)
                    {
                        rt.Angle = -dAngle;
                    }
                    else
                    {
                        rt.Angle = Math.Abs(dAngle);
                    }

                    Canvas.SetLeft(obj.CtrlRotate, pt.X);
                    Canvas.SetTop(obj.CtrlRotate, pt.Y);
                }
            }
        }
        #endregion

        #region CtrlRotateLine
        /// <summary>
        /// Removes the dashed rotate guide lines still on the canvas and empties the list.
        /// </summary>
        void ClearCtrlRotateLine(NanObj obj)
        {
            if (obj == null) return;

            Canvas canvasCtrl = CanvasDrawing.CanvasCtrl;
            foreach (var line in obj.CtrlRotateLine) {
                if (canvasCtrl.Children.IndexOf(line) >= 0)
                    canvasCtrl.Children.Remove(line);
            }
            obj.CtrlRotateLine.Clear();
        }

        /// <summary>
        /// Updates the guide line by rebuilding it, but only when one already exists; an empty list
        /// means none was created, and none is added.
        /// </summary>
        void MoveCtrlRotateLine(NanObj obj)
        {
            if (obj == null) return;
            if (obj.CtrlRotateLine == null)
                return;
            if (obj.CtrlRotateLine.Count == 0)
                return;

            CreateCtrlRotateLine(obj);
        }

        /// <summary>
        /// Draws one dashed white line from the rotation control point to the midpoint of Bound[0]
        /// and Bound[1], the LeftTop and RightTop corners by the scale-thumb tags. The old line is
        /// cleared first. A NaN control point, or an exception while setting the line's properties,
        /// leaves no line.
        /// </summary>
        void CreateCtrlRotateLine(NanObj obj)
        {
             if (obj == null) return;

            ClearCtrlRotateLine(obj);

            Canvas canvasCtrl = CanvasDrawing.CanvasCtrl;
            NDrawArgs canvasArgs = CanvasDrawing.CanvasArgs;

            if (obj.IsRotatable)
            {
                double dWorldPerScreen = canvasArgs.GetWorldPerScreenX();

                XVertex3d vtC = obj.GetRotationCtrlPoint(dWorldPerScreen);
                if (double.IsNaN(vtC.x) || double.IsNaN(vtC.y))
                    return;

                Point ptC = canvasArgs.WorldToScreen(vtC);

                // Midpoint of the first two corners. Example: corners (0, 10) and (20, 10) give
                // (10, 10).
                XVertex3d vtR = new XVertex3d((obj.Bound[0].x + obj.Bound[1].x) / 2, (obj.Bound[0].y + obj.Bound[1].y) / 2, 0.0);
                Point ptR = canvasArgs.WorldToScreen(vtR);

                Line line = new Line();
                try
                {
                    line.X1 = ptC.X;
                    line.Y1 = ptC.Y;
                    line.X2 = ptR.X;
                    line.Y2 = ptR.Y;
                    line.Stroke = Brushes.White;
                    line.StrokeThickness = 1;
                    line.StrokeDashArray = new DoubleCollection() { 5, 3 };
                }
                catch
                {
                    return;
                }

                canvasCtrl.Children.Add(line);
                obj.CtrlRotateLine.Add(line);
            }
        }
        #endregion CtrlRotateLine

        #region CtrlScaleBoundary
        /// <summary>
        /// Removes the dashed bound edges still on the canvas and empties the list.
        /// </summary>
        void ClearCtrlScaleBoundary(NanObj obj)
        {
            if (obj == null) return;

            Canvas canvasCtrl = CanvasDrawing.CanvasCtrl;
            foreach (var p in obj.CtrlScaleBoundary) {
                if (canvasCtrl.Children.IndexOf(p) >= 0)
                    canvasCtrl.Children.Remove(p);
            }
            obj.CtrlScaleBoundary.Clear();
        }

        /// <summary>
        /// Draws the bound box as dashed white edges from each corner to the next, wrapping from
        /// index 3 back to 0, so four corners give edges 0-1, 1-2, 2-3 and 3-0. Edges with a null
        /// start corner or a NaN screen end are skipped.
        /// </summary>
        void CreateCtrlScaleBoundary(NanObj obj)
        {
            if (obj == null) return;

            Canvas canvasCtrl = CanvasDrawing.CanvasCtrl;
            NDrawArgs canvasArgs = CanvasDrawing.CanvasArgs;

            ClearCtrlScaleBoundary(obj);


            for (int i = 0; i < obj.Bound.Length; i++)
            {
                XVertex3d vtRef = obj.Bound[i];
                XVertex3d vt = new XVertex3d();
                if (i == 3)
                {
                    vt = obj.Bound[0];
                }
                else
                {
                    vt = obj.Bound[i + 1];
                }

                if (vtRef == null) continue;

                Point ptRef = canvasArgs.WorldToScreen(vtRef);
                Point pt = canvasArgs.WorldToScreen(vt);

                if (double.IsNaN(ptRef.X) || double.IsNaN(ptRef.Y) || double.IsNaN(pt.X) || double.IsNaN(pt.Y))
                {
                    continue;
                }

                Line vEdge = new Line();
                vEdge.X1 = ptRef.X;
                vEdge.Y1 = ptRef.Y;
                vEdge.X2 = pt.X;
                vEdge.Y2 = pt.Y;
                vEdge.Stroke = Brushes.White;
                vEdge.StrokeThickness = 1;
                vEdge.StrokeDashArray = new DoubleCollection() { 5, 3 };


                canvasCtrl.Children.Add(vEdge);
                obj.CtrlScaleBoundary.Add(vEdge);
            }
        }
        /// <summary>
        /// Rebuilds the edges only when all of them were drawn. If any edge was skipped at
        /// creation, the count differs from Bound and nothing is redrawn.
        /// </summary>
        void MoveCtrlScaleBoundary(NanObj obj)
        {
            if (obj == null) return;

            if (obj.CtrlScaleBoundary == null)
                return;


            if (obj.CtrlScaleBoundary.Count == 0 || obj.CtrlScaleBoundary.Count != obj.Bound.Length)
                return;

            CreateCtrlScaleBoundary(obj);
        }
        #endregion CtrlScaleBoundary

        /// <summary>
        /// Removes every kind of handle the object may own, plus those CreateController puts on
        /// sub-objects: the inner polyline of an explain text box, the rectangle and bitmap of a
        /// magnifier, and the line of a radius measure.
        /// </summary>
        internal void ClearController(NanObj obj)
        {
            if (obj == null) return;

            ClearCtrlScaleBoundary(obj);
            ClearCtrlVertex(obj);
            ClearCtrlScale(obj);
            ClearCtrlRotate(obj);
            ClearCtrlRotateLine(obj);

            if (obj.Type == eAnnType.ExplainLineTextBox)
            {
                NanExplainLineTextBox explainObj = (NanExplainLineTextBox)obj;
                ClearCtrlVertex(explainObj.NPolyline);
            }
            else if (obj.Type == eAnnType.Magnifier)
            {
                ClearCtrlScale(((NanMagnifier)obj).NRectangle);
                ClearCtrlScale(((NanMagnifier)obj).NBitmap);
            }
            else if (obj.Type == eAnnType.MeasureRadius)
            {
                ClearCtrlVertex(((NanMeasureRadius)obj).NLine);
            }
        }

        /// <summary>
        /// Chooses handles by type. Point-like and measure objects get vertex thumbs; ScaleBar gets
        /// only scale thumbs; Compass and Group get bound edges and scale thumbs; rectangles,
        /// square texts and bitmaps get the rotate line, rotate thumb and scale thumbs; curves and
        /// polygons get all of these plus vertex thumbs. Null, hidden and unlisted objects get
        /// nothing.
        /// </summary>
        internal void CreateController(NanObj obj)
        {
            if (obj == null || obj.Hide) return;

            if (obj.Type == eAnnType.Point || obj.Type == eAnnType.Line ||
                        obj.Type == eAnnType.MeasurePoint || obj.Type == eAnnType.MeasureDist ||
                        obj.Type == eAnnType.MeasureAngle || obj.Type == eAnnType.MeasureHeight ||
                        obj.Type == eAnnType.MeasureArea)
            {
                CreateCtrlVertex(obj);
            }
            else if (obj.Type == eAnnType.MeasureRadius)
            {
                // Radius measures get vertex thumbs on their inner line only.
                CreateCtrlVertex(((NanMeasureRadius)obj).NLine);
            }
            else if (obj.Type == eAnnType.ScaleBar)
            {
                CreateCtrlScale(obj);
            }
            else if (obj.Type == eAnnType.Compass || obj.Type == eAnnType.Group)
            {
                CreateCtrlScaleBoundary(obj);
                CreateCtrlScale(obj);
            }
            else if (obj.Type == eAnnType.Rectangle || (obj.Type == eAnnType.FigureText && ((NanFigureText)obj).FigType == eFigureTextType.Square))
            {
                CreateCtrlRotateLine(obj);
                CreateCtrlRotate(obj);
                CreateCtrlScale(obj);
            }
            else if (obj.Type == eAnnType.Bitmap)
            {
                CreateCtrlRotateLine(obj);
                CreateCtrlRotate(obj);
                CreateCtrlScale(obj);
            }
            else if (obj.Type == eAnnType.Ellipse || obj.Type == eAnnType.Diamond || (obj.Type == eAnnType.FigureText &&
                (((NanFigureText)obj).FigType == eFigureTextType.Ellipse || ((NanFigureText)obj).FigType == eFigureTextType.Diamond ||
                ((NanFigureText)obj).FigType == eFigureTextType.Trapezoid || ((NanFigureText)obj).FigType == eFigureTextType.Parallelogram)))
            {
                CreateCtrlScaleBoundary(obj);
                CreateCtrlRotateLine(obj);
                CreateCtrlRotate(obj);
                CreateCtrlScale(obj);
            }
            else if (obj.Type == eAnnType.Polyline || obj.Type == eAnnType.Polygon || obj.Type == eAnnType.Trapezoid ||
                obj.Type == eAnnType.ExplainLineTextBox || obj.Type == eAnnType.Bspline || obj.Type == eAnnType.Arc)
            {
                CreateCtrlScaleBoundary(obj);
                CreateCtrlRotateLine(obj);
                CreateCtrlRotate(obj);
                CreateCtrlScale(obj);
                CreateCtrlVertex(obj);
            }
            else if (obj.Type == eAnnType.Magnifier)
            {
                // Magnifier: scale thumbs on its rectangle and bitmap parts, none on the magnifier
                // itself.
                CreateCtrlScale(((NanMagnifier)obj).NRectangle);
                CreateCtrlScale(((NanMagnifier)obj).NBitmap);
            }
        }

        /// <summary>
        /// Repositions handles using the same type groups as CreateController, with one difference:
        /// trapezoid and parallelogram texts sit in the curve group here, but MoveCtrlVertex has no
        /// FigureText branch, so for them the result is the same.
        /// </summary>
        void MoveController(NanObj obj)
        {
            if (obj == null || obj.Hide)
                return;

            if (obj.Type == eAnnType.Point || obj.Type == eAnnType.Line || obj.Type == eAnnType.MeasurePoint ||
                obj.Type == eAnnType.MeasureDist || obj.Type == eAnnType.MeasureAngle || obj.Type == eAnnType.MeasureHeight ||
                obj.Type == eAnnType.MeasureArea)
            {
                MoveCtrlVertex(obj);
            }
            else if (obj.Type == eAnnType.MeasureRadius)
            {
                MoveCtrlVertex(((NanMeasureRadius)obj).NLine);
            }
            else if (obj.Type == eAnnType.ScaleBar)
            {
                MoveCtrlScale(obj);
            }
            else if (obj.Type == eAnnType.Compass || obj.Type == eAnnType.Group)
            {
                MoveCtrlScaleBoundary(obj);
                MoveCtrlScale(obj);
            }
            else if (obj.Type == eAnnType.Rectangle || (obj.Type == eAnnType.FigureText && ((NanFigureText)obj).FigType == eFigureTextType.Square) || obj.Type == eAnnType.Bitmap)
            {
                MoveCtrlRotateLine(obj);
                MoveCtrlRotate(obj);
                MoveCtrlScale(obj);
            }
            else if (obj.Type == eAnnType.Polyline || obj.Type == eAnnType.Polygon || obj.Type == eAnnType.Trapezoid ||
                obj.Type == eAnnType.ExplainLineTextBox || obj.Type == eAnnType.Bspline || obj.Type == eAnnType.Arc ||
                (obj.Type == eAnnType.FigureText && (((NanFigureText)obj).FigType == eFigureTextType.Trapezoid ||
                ((NanFigureText)obj).FigType == eFigureTextType.Parallelogram)))
            {
                MoveCtrlScaleBoundary(obj);
                MoveCtrlRotateLine(obj);
                MoveCtrlRotate(obj);
                MoveCtrlScale(obj);
                MoveCtrlVertex(obj);
            }
            else if (obj.Type == eAnnType.Ellipse || obj.Type == eAnnType.Diamond || (obj.Type == eAnnType.FigureText &&
                (((NanFigureText)obj).FigType == eFigureTextType.Ellipse || ((NanFigureText)obj).FigType == eFigureTextType.Diamond)))
            {
                MoveCtrlScaleBoundary(obj);
                MoveCtrlRotateLine(obj);
                MoveCtrlRotate(obj);
                MoveCtrlScale(obj);
            }
            else if (obj.Type == eAnnType.Magnifier)
            {
                MoveCtrlScale(((NanMagnifier)obj).NRectangle);
                MoveCtrlScale(((NanMagnifier)obj).NBitmap);
            }
        }
        /// <summary>
        /// With bDoClear, every handle is removed and rebuilt for the current selection. Without
        /// it, existing handles are only moved to the current screen positions, which adds none
        /// that are missing.
        /// </summary>
        internal void DrawCtrlPoints(bool bDoClear = true)
        {
            if (bDoClear)
            {
                ClearAllController(this);
            }

            NanObj obj = null;
            for (int i = 0; i < Count; i++)
            {
                obj = this[i];
                if (obj == null || obj.Hide)
                    continue;

                if (bDoClear)
                {
                    CreateController(obj);
                }
                else
                {
                    MoveController(obj);
                }
            }
        }

        /// <summary>
        /// Rebuilds all handles, equivalent to DrawCtrlPoints(true), because CreateController
        /// itself skips null and hidden entries.
        /// </summary>
        internal void Update()
        {
            ClearAllController(this);

            NanObj obj = null;
            for (int i = 0; i < Count; i++)
            {
                obj = this[i];
                CreateController(obj);
            }

        }
        #endregion Controller

        #region OBJECT MANIPULATIONS

        /// <summary>
        /// Extract all objects in the rectangle with its edge
        /// </summary>
        /// <param name="left"></param>
        /// <param name="top"></param>
        /// <param name="right"></param>
        /// <param name="bottom"></param>
        internal void ExtractObjInRect(NanLayer layer, double left, double top, double right, double bottom)
        {
            // Appends every visible layer object except the template boundary whose freshly
            // calculated range lies strictly inside the rectangle, so touching an edge excludes
            // it. Here top is the smaller Y value, since the check expects MinY > top and MaxY <
            // bottom.
            NanObj obj = null;
            for (int i = 0; i < layer.Count; i++)
            {
                obj = layer[i];
                if (obj != null && !obj.Hide && obj.Name != NEditor.TemplateBoundaryName)
                {
                    // The range is recalculated first so that the test uses current geometry.
                    obj.CalcRange();
                    if (obj.MinX > left && obj.MinY > top && obj.MaxX < right && obj.MaxY < bottom)
                        AddTail(obj);
                }
            }
        }

        /// <summary>
        /// Extract all objects in the rectangle with its edge
        /// </summary>
        /// <param name="pt1"></param>
        /// <param name="pt2"></param>
        internal void ExtractObjInRect(NanLayer layer, XVertex3d pt1, XVertex3d pt2)
        {
            // Normalises two drag corners into left, top, right and bottom, with left and top as
            // the smaller values, whichever way the drag went. Example: pt1 (10, 5) and pt2 (2, 8)
            // give left 2, top 5, right 10, bottom 8.
            double dWidth = 0.0;
            double dHeight = 0.0;
            double dLeft = 0.0;
            double dTop = 0.0;
            if (pt1.x < pt2.x)
            {
                dLeft = pt1.x;
                dWidth = pt2.x - pt1.x;
            }
            else
            {
                dLeft = pt2.x;
                dWidth = pt1.x - pt2.x;
            }
            if (pt1.y < pt2.y)
            {
                dTop = pt1.y;
                dHeight = pt2.y - pt1.y;
            }
            else
            {
                dTop = pt2.y;
                dHeight = pt1.y - pt2.y;
            }

            ExtractObjInRect(layer, dLeft, dTop, dLeft + dWidth, dTop + dHeight);
        }


        public void RemoveObjAt(int nIndex)
        {
            // Out-of-range indices are ignored. Handles are cleared before the entry leaves the
            // list, because after removal nothing here reaches them.
            if (nIndex < 0 || nIndex >= Count)
                return;

            NanObj obj = this[nIndex];
            ClearController(obj);

            RemoveAt(nIndex);
        }

        internal void RemoveObjAt(NanObj obj)
        {
            // Removes by identity through the index overload, so handles are cleared in the same
            // way.
            int nIndex = FindIndex(t => t == obj);
            RemoveObjAt(nIndex);
        }

        public void RemoveObjAll()
        {
            NanObj obj = null;
            // Walks backward so each removal does not shift entries still to be visited; Clear
            // afterwards makes sure the list ends empty.
            for (int i = Count - 1; i >= 0; i--)
            {
                obj = this[i];
                RemoveObjAt(obj);
            }
            Clear();
        }


        public void AddTail(NanObj obj)
        {
            // Null objects and the template boundary object are never added to the selection.
            if (obj == null)
                return;

            if (obj.Name == NEditor.TemplateBoundaryName)
                return;


            // For figure text, the current WActualH is stored in PrevWActualH at the moment of
            // selection.
            if (obj.Type == eAnnType.FigureText)
            {
                ((NanFigureText)obj).PrevWActualH = ((NanFigureText)obj).WActualH;
            }
            Add(obj);
            // Handles are created as soon as the object joins the list; hidden objects get none.
            CreateController(obj);
        }

        internal void InsertObj(int nIndex, NanObj obj)
        {
            // nIndex may equal Count, which appends; anything outside 0..Count is ignored.
            if (nIndex < 0 || nIndex > Count)
                return;

            Insert(nIndex, obj);
            // Creates handles for the inserted object; CreateController returns at once for null
            // or hidden objects.
            CreateController(obj);
        }


        #endregion
    }
}
