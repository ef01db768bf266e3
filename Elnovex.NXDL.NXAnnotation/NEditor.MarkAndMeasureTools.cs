/*
 * Handles mouse input while the editor is drawing bitmaps, index-map bitmaps, scale bars,
 * compasses, B-splines, area measurements and point measurements. It also snaps points when Shift
 * is held and supplies images to magnifiers. Each handler first reads the pointer on canvasBack
 * and its ScreenToWorld value. A left press asks ObjectManager for a new object, adds it to
 * CanvasDrawing and keeps it in CreateNewItem; moves reshape it; a release, double-click or single
 * press (depending on the tool) commits or discards it. The handlers share _prevPt/_prevGp as the
 * anchor of the last press, _currentPt/_currentGp as the pointer, _endShiftGp as the last
 * Shift-snapped end, and _canvasMode, which the commit and cancel paths set back to Select.
 * Magnifiers found in EditLayer are given GetMagnifiedImage, which reads pixels from _composite
 * under LockCompositeChange.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Microsoft.Win32;
using Elnovex.NXDL.NCC;
using Elnovex.NXDL.NXAnnotation.NAnnotation;
using Elnovex.NXDL.NXAnnotation.NIO;
using Elnovex.NXDL.NRS;
using Image = System.Windows.Controls.Image;
using Path = System.Windows.Shapes.Path;

namespace Elnovex.NXDL.NXAnnotation
{
    public partial class NEditor : UserControl
    {
        #region 편집관련

        #region EVENT 처리
        /// <summary>
        /// Creates a bitmap annotation by dragging. A left press creates the object at the pointer,
        /// and moves stretch its rectangle from the press point. The release asks for an image
        /// file, except for the ARMYMARK variant, and then commits. Paths that do not return early
        /// end in HandleMousePostGeneralMessage.
        /// </summary>
        private void HandleMouseBitmapMessage(MouseEventArgs e)
        {
            // Both the screen point and its world value are refreshed first, because every case
            // below reads them.
            _currentPt = e.GetPosition(canvasBack);
            _currentGp = CanvasArgs.ScreenToWorld(_currentPt);

            switch (e.RoutedEvent.Name)
            {
                case "PreviewMouseDown":
                    {
                        // Text editing is ended on every press, before the left-button check, so a
                        // right or middle press also closes an open text edit.
                        TextEndEditMode();

                        if (((MouseButtonEventArgs)e).ChangedButton != MouseButton.Left) break;

                        SelectNone();

                        // A new object is made only when none is pending; a later press during an
                        // active creation only moves the anchor below.
                        if (CreateNewItem == null)
                        {
                            NanBitmap newObj;
                            // The ARMYMARK name is what the release step checks to skip the file
                            // dialog for this variant.
                            if (_canvasMode == eCanvasMode.ArmyMark)
                                // 결과영상 초기 상태(편집영상 없음)에서 비트맵 선택하면, armyMark 이미지 비트맵 형태로 올라간다.
                                newObj = ObjectManager.CreateNewBitmap("ARMYMARK", "", 0);
                            else
                                newObj = ObjectManager.CreateNewBitmap("", "", 0);

                            // With no object from ObjectManager, the handler returns without
                            // moving the anchor and without calling HandleMousePostGeneralMessage.
                            if (newObj == null) return;

                            SendEventCreatedStartNewObj(newObj);

                            // The rectangle is collapsed onto the press point only when this press
                            // lies at a different screen point than the stored anchor. Pressing
                            // again on exactly the same pixel keeps the position the object was
                            // created with.
                            if ((_prevPt.X != _currentPt.X) || (_prevPt.Y != _currentPt.Y))
                                newObj.SetPosition(_currentGp.x, _currentGp.y, _currentGp.x, _currentGp.y);

                            // 객체 추가...
                            CanvasDrawing.AddChild(newObj);
                            CreateNewItem = newObj;
                        }

                        // The press point becomes the fixed corner that every move and the release
                        // measure against. Only x and y are copied, so _prevGp.z keeps whatever
                        // value it held before.
                        _prevPt.X = _currentPt.X;
                        _prevPt.Y = _currentPt.Y;
                        _prevGp.x = _currentGp.x;
                        _prevGp.y = _currentGp.y;
                    }
                    break;

                case "PreviewMouseMove":
                    {
                        if (CreateNewItem == null) break;

                        // Snapping applies only when Shift is the sole modifier.
                        // GetShiftKeyCurrentPosition rewrites _currentGp through ref, and the same
                        // snapped point is kept in _endShiftGp for use on release.
                        if (Keyboard.Modifiers == ModifierKeys.Shift)
                        {
                            _endShiftGp = GetShiftKeyCurrentPosition(_prevGp, ref _currentGp);
                        }
                        
                        ((NanBitmap)CreateNewItem).SetPosition(_prevGp.x, _prevGp.y, _currentGp.x, _currentGp.y);
                        ((NanBitmap)CreateNewItem).CalcRange();

                        // The object is redrawn after every move so the rubber-band rectangle
                        // follows the pointer.
                        CanvasDrawing.DrawChild(CreateNewItem);
                    }
                    break;

                case "PreviewMouseUp":
                    {
                        // CreateNewItem 이 null 일 수 있다 시나리오 : Bitmap을 선택하고 출력 파일을 누르고, 재차 출력파일을 누를 경우...
                        if (CreateNewItem == null) return;

                        // Only bitmaps not named ARMYMARK need a file; the ARMYMARK bitmap goes
                        // straight to the commit steps below.
                        if (((NanBitmap) CreateNewItem).GetBitmapName() != "ARMYMARK")
                        {
                            #region 객체 생성
                            var openFileDlg = new OpenFileDialog();
                            openFileDlg.Filter =
                                "BMP|*.bmp" +
                                "|JPG|*.jpg" +
                                "|PNG|*.png" +
                                "|참조영상 포맷|*.bmp;*.jpg" +
                                "|모든파일|*.*";

                            // Accepting the dialog loads the chosen file. If SetImage fails, the
                            // pending object is removed from the canvas and cleared, and the
                            // handler returns with _canvasMode unchanged and no end or mode-change
                            // event sent.
                            if (openFileDlg.ShowDialog().Value)
                            {
                                var strErrorMsg = string.Empty;

                                if (((NanBitmap)CreateNewItem).SetImage(openFileDlg.FileName, ref strErrorMsg) == false)
                                {
                                    if (CreateNewItem != null)
                                    {
                                        CanvasDrawing.DeleteChild(CreateNewItem);
                                        CreateNewItem = null;
                                    }
                                    return;
                                }
                            }
                            else
                            {
                                // Cancelling the dialog discards the object. It is removed from
                                // the canvas, the editor returns to Select, the end event is sent
                                // with null instead of an object, and the mode change is reported
                                // from Bitmap to Select.
                                CanvasDrawing.DeleteChild(CreateNewItem);
                                _canvasMode = eCanvasMode.Select;
                                SendEventCreatedEndNewObj(null);
                                CreateNewItem = null;
                                SendEventViewModeChanged(eCanvasMode.Bitmap, eCanvasMode.Select);
                                return;
                            }
                            #endregion
                        }

                        // The end corner comes from _endShiftGp while Shift is held, otherwise
                        // from the raw pointer. _endShiftGp is refreshed only by moves made with
                        // Shift, so a release with Shift but no earlier Shift move reuses its
                        // previous value.
                        if (Keyboard.Modifiers == ModifierKeys.Shift)
                        {
                            ((NanBitmap)CreateNewItem).SetPosition(_prevGp.x, _prevGp.y, _endShiftGp.x, _endShiftGp.y);
                        }
                        else
                        {
                            ((NanBitmap)CreateNewItem).SetPosition(_prevGp.x, _prevGp.y, _currentGp.x, _currentGp.y);
                        }

                        // Commit sequence: redraw, append to SelectedObjs, record the insert
                        // command against EditLayer, finish creation, switch to Select and send
                        // the end event with the object. CreateNewItem is cleared only after all
                        // of these, because each call above reads it.
                        CanvasDrawing.DrawChild(CreateNewItem);
                        SelectedObjs.AddTail(CreateNewItem);
                        ObjectManager.PushCommandSetInsert(EditLayer, CreateNewItem);
                        FinishObjCreating((NanObj) CreateNewItem);
                        _canvasMode = eCanvasMode.Select;
                        SendEventCreatedEndNewObj(CreateNewItem);
                        CreateNewItem = null;

                        SendEventViewModeChanged(eCanvasMode.Bitmap, eCanvasMode.Select);
                    }
                    break;
                default:
                    break;
            }

            HandleMousePostGeneralMessage(e);
        }

        /// <summary>
        /// Follows the same press-drag-release flow as the bitmap handler, but creates an INDEXMAP
        /// bitmap and shows no file dialog. On release, the bitmap also receives the centre of the
        /// input image's extent through SetPosInIndexMap.
        /// </summary>
        private void HandleMouseIndexMapMessage(MouseEventArgs e)
        {
            _currentPt = e.GetPosition(canvasBack);
            _currentGp = CanvasArgs.ScreenToWorld(_currentPt);

            switch (e.RoutedEvent.Name)
            {
                case "PreviewMouseDown":
                    {
                        TextEndEditMode();

                        if (((MouseButtonEventArgs)e).ChangedButton != MouseButton.Left) break;

                        SelectNone();

                        if (CreateNewItem == null)
                        {
                            var newObj = ObjectManager.CreateNewBitmap("INDEXMAP", "", 0);
                            if (newObj == null) return;

                            SendEventCreatedStartNewObj(newObj);

                            // As in the other handlers, the collapsed start rectangle is set only
                            // when the press lands on a different screen point than the stored
                            // anchor.
                            if ((_prevPt.X != _currentPt.X) || (_prevPt.Y != _currentPt.Y))
                                newObj.SetPosition(_currentGp.x, _currentGp.y, _currentGp.x, _currentGp.y);

                            // 객체 추가...
                            CanvasDrawing.AddChild(newObj);
                            CreateNewItem = newObj;
                        }

                        _prevPt.X = _currentPt.X;
                        _prevPt.Y = _currentPt.Y;
                        _prevGp.x = _currentGp.x;
                        _prevGp.y = _currentGp.y;
                    }
                    break;

                case "PreviewMouseMove":
                    {
                        // Moves before any press has created an object are ignored here, but they
                        // still reach HandleMousePostGeneralMessage.
                        if (CreateNewItem == null) break;

                        if (Keyboard.Modifiers == ModifierKeys.Shift)
                        {
                            _endShiftGp = GetShiftKeyCurrentPosition(_prevGp, ref _currentGp);
                        }

                        ((NanBitmap)CreateNewItem).SetPosition(_prevGp.x, _prevGp.y, _currentGp.x, _currentGp.y);
                        ((NanBitmap)CreateNewItem).CalcRange();

                        CanvasDrawing.DrawChild(CreateNewItem);
                    }
                    break;

                case "PreviewMouseUp":
                    {
                        if (CreateNewItem == null) return;

                        // The centre stays at (0, 0) when there is no input file or image file.
                        double llx = 0, lly = 0, urx = 0, ury = 0;
                        double centerX = 0, centerY = 0;

                        //인덱스맵의 비트맵을 생성했을 때 해당 비트맵의 위치 설정
                        //비트맵이 그려지고 있는 위치의 지리적 중심점을 찾는다.
                        if (CanvasInputFile != null && CanvasInputFile.ImgFile != null)
                        {
                            // The arguments are passed in the order llx, urx, lly, ury, so the x
                            // pair comes before the y pair.
                            CanvasInputFile.ImgFile.GetBoundRect(ref llx, ref urx, ref lly, ref ury);

                            var src = CanvasInputFile.ImgFile.SR;
                            // For a projected, non-geographic reference, both corners are
                            // transformed into WGS84 geographic coordinates, so the centre is
                            // computed there. Every other coordinate type is averaged in its own
                            // units.
                            if ((src.CoordType == eCoordType.PRJCS) && (src.IsGeographic() == false))
                            { 
                                //원본이 PRJ좌표계일 경우 내부의 지리좌표계 및 투영법을 함께 넘겨줌. transformpt에 원본의 지리좌표계를 넘겨줘야 함
                                var dst = new XSpatialReference();
                                dst.SetWellKnownGeogCS("WGS84");
                                var tr = new XCoordinateTransformation();

                                tr.CreateCoordinateTransform(ref src, ref dst);

                                tr.TransformPt(ref llx, ref lly);
                                tr.TransformPt(ref urx, ref ury);
                                // The transformation is disposed once both corners have been
                                // converted; it is not kept between releases.
                                tr.Dispose();
                            }
                            
                      
                            // The centre is the midpoint of the bounds. For example, llx 126.0 and
                            // urx 128.0 give centerX 127.0, and lly 36.0 and ury 38.0 give centerY
                            // 37.0.
                            centerX = (llx + urx) / 2;
                            centerY = (lly + ury) / 2;
                        }
                        
                        ((NanBitmap)CreateNewItem).SetPosInIndexMap(centerX, centerY, 0);
                        // The end corner follows the same Shift rule as the bitmap handler, using
                        // _endShiftGp only while Shift is held.
                        if (Keyboard.Modifiers == ModifierKeys.Shift)
                        {
                            ((NanBitmap)CreateNewItem).SetPosition(_prevGp.x, _prevGp.y, _endShiftGp.x, _endShiftGp.y);
                        }
                        else
                        {
                            ((NanBitmap)CreateNewItem).SetPosition(_prevGp.x, _prevGp.y, _currentGp.x, _currentGp.y);
                        }

                        CanvasDrawing.DrawChild(CreateNewItem);
                        SelectedObjs.AddTail(CreateNewItem);
                        ObjectManager.PushCommandSetInsert(EditLayer, CreateNewItem);
                        FinishObjCreating(CreateNewItem);
                        _canvasMode = eCanvasMode.Select;
                        SendEventCreatedEndNewObj(CreateNewItem);
                        CreateNewItem = null;

                        // The mode change is reported from IndexMap to Select, so listeners see
                        // which tool ended.
                        SendEventViewModeChanged(eCanvasMode.IndexMap, eCanvasMode.Select);
                    }
                    break;
                default:
                    break;
            }

            HandleMousePostGeneralMessage(e);
        }

        /// <summary>
        /// Creates a scale bar or a compass by dragging. The choice is made by testing _canvasMode
        /// against Compass at press, at every move and at release, so the mode must stay the same
        /// for the whole drag.
        /// </summary>
        private void HandleMouseScaleBarMessage(MouseEventArgs e)
        {
            _currentPt = e.GetPosition(canvasBack);
            _currentGp = CanvasArgs.ScreenToWorld(_currentPt);

            switch (e.RoutedEvent.Name)
            {
                case "PreviewMouseDown":
                    {
                        TextEndEditMode();

                        if (((MouseButtonEventArgs)e).ChangedButton != MouseButton.Left) break;

                        SelectNone();

                        if (CreateNewItem == null)
                        {
                            NanObj newObj = null;
                            if (_canvasMode != eCanvasMode.Compass)
                            { newObj = ObjectManager.CreateNewScaleBar(); }
                            else
                            { newObj = ObjectManager.CreateNewCompass(); }

                            if (newObj == null) return;

                            SendEventCreatedStartNewObj(newObj);

                            // When the press moves the anchor, both ends of the new object are set
                            // to the press point, including _currentGp.z.
                            if ((_prevPt.X != _currentPt.X) || (_prevPt.Y != _currentPt.Y))
                            {
                                if (_canvasMode != eCanvasMode.Compass)
                                {
                                    ((NanScaleBar)newObj).Set(_currentGp.x, _currentGp.y, _currentGp.z,
                                                              _currentGp.x, _currentGp.y, _currentGp.z);
                                }
                                else
                                {
                                    ((NanCompass)newObj).Set(_currentGp.x, _currentGp.y, _currentGp.z,
                                                             _currentGp.x, _currentGp.y, _currentGp.z);
                                }
                            }

                            // 객체 추가...
                            CanvasDrawing.AddChild(newObj);
                            CreateNewItem = newObj;
                        }

                        _prevPt.X = _currentPt.X;
                        _prevPt.Y = _currentPt.Y;
                        _prevGp.x = _currentGp.x;
                        _prevGp.y = _currentGp.y;
                    }
                    break;

                case "PreviewMouseMove":
                    {
                        if (CreateNewItem == null) break;

                        if (Keyboard.Modifiers == ModifierKeys.Shift)
                        {
                            _endShiftGp = GetShiftKeyCurrentPosition(_prevGp, ref _currentGp);
                        }

                        // Both kinds are re-set from the anchor to the pointer, but only the scale
                        // bar recalculates its range during the drag.
                        if (_canvasMode != eCanvasMode.Compass)
                        {
                            ((NanScaleBar)CreateNewItem).Set(_prevGp.x, _prevGp.y, _prevGp.z,
                                                             _currentGp.x, _currentGp.y, _currentGp.z);
                            ((NanScaleBar)CreateNewItem).CalcRange();
                        }
                        else
                        {
                            ((NanCompass)CreateNewItem).Set(_prevGp.x, _prevGp.y, _prevGp.z,
                                                            _currentGp.x, _currentGp.y, _currentGp.z);
                        }

                        CanvasDrawing.DrawChild(CreateNewItem);
                    }
                    break;

                case "PreviewMouseUp":
                    {
                        // CreateNewItem 이 null 일 수 있다 시나리오 : Bitmap을 선택하고 출력 파일을 누르고, 재차 출력파일을 누를 경우...
                        if (CreateNewItem == null) return;

                        // On release the end point is _endShiftGp when Shift is held and the raw
                        // pointer otherwise, applied to whichever kind of object is pending.
                        if (Keyboard.Modifiers == ModifierKeys.Shift)
                        {
                            if (_canvasMode != eCanvasMode.Compass)
                            {
                                ((NanScaleBar)CreateNewItem).Set(_prevGp.x, _prevGp.y, _prevGp.z,
                                                                 _endShiftGp.x, _endShiftGp.y, _endShiftGp.z);
                            }
                            else
                            {
                                ((NanCompass)CreateNewItem).Set(_prevGp.x, _prevGp.y, _prevGp.z,
                                                                _endShiftGp.x, _endShiftGp.y, _endShiftGp.z);
                            }
                        }
                        else
                        {
                            if (_canvasMode != eCanvasMode.Compass)
                            {
                                ((NanScaleBar)CreateNewItem).Set(_prevGp.x, _prevGp.y, _prevGp.z,
                                                                 _currentGp.x, _currentGp.y, _currentGp.z);
                            }
                            else
                            {
                                ((NanCompass)CreateNewItem).Set(_prevGp.x, _prevGp.y, _prevGp.z,
                                                                _currentGp.x, _currentGp.y, _currentGp.z);
                            }
                        }

                        CanvasDrawing.DrawChild(CreateNewItem);
                        SelectedObjs.AddTail(CreateNewItem);
                        ObjectManager.PushCommandSetInsert(EditLayer, CreateNewItem);
                        FinishObjCreating(CreateNewItem);
                        // The mode is saved before switching to Select, so the mode-change event
                        // reports whether the scale bar tool or the compass tool ended.
                        var oldMode = _canvasMode;
                        _canvasMode = eCanvasMode.Select;
                        SendEventCreatedEndNewObj(CreateNewItem);
                        CreateNewItem = null;

                        SendEventViewModeChanged(oldMode, eCanvasMode.Select);
                    }
                    break;
                default:
                    break;
            }

            HandleMousePostGeneralMessage(e);
        }

        /// <summary>
        /// Builds a B-spline from successive left clicks. The last pole always follows the pointer,
        /// and a double-click finishes the curve. There is no release case, so all committing
        /// happens on a press.
        /// </summary>
        private void HandleMouseBsplineMessage(MouseEventArgs e)
        {
            _currentPt = e.GetPosition(canvasBack);
            _currentGp = CanvasArgs.ScreenToWorld(_currentPt);

            switch (e.RoutedEvent.Name)
            {
                case "PreviewMouseDown":
                    {
                        TextEndEditMode();

                        if (((MouseButtonEventArgs)e).ChangedButton != MouseButton.Left) break;

                        SelectNone();

                        if (CreateNewItem == null)
                        {
                            var newObj = ObjectManager.CreateNewBspline();
                            if (newObj == null) return;

                            SendEventCreatedStartNewObj(newObj);

                            // The first press adds two poles at the same point: the first stays
                            // fixed and the second is the trailing pole that moves drag.
                            if ((_prevPt.X != _currentPt.X) || (_prevPt.Y != _currentPt.Y))
                            {
                                newObj.AddPole(_currentGp);
                                newObj.AddPole(_currentGp);
                            }

                            // 객체 추가...
                            CanvasDrawing.AddChild(newObj);
                            CreateNewItem = newObj;
                        }
                        else if ((_prevPt.X != _currentPt.X) || (_prevPt.Y != _currentPt.Y))
                        {
                            ((NanBspline)CreateNewItem).AddPole(_currentGp);
                            // Each later press on a new screen point adds a pole there, which
                            // becomes the new trailing pole.
                            CanvasDrawing.DrawChild(CreateNewItem);
                        }

                        // Trace of a double-click: click at A gives poles A,A; moving to B gives
                        // A,B; clicking at B gives A,B,B; moving to C gives A,B,C. The
                        // double-click's first press at C adds C, giving A,B,C,C. Its second press
                        // lands on the same point, so nothing is added, and the trailing pole is
                        // removed here, leaving A,B,C.
                        if (CreateNewItem != null && ((MouseButtonEventArgs)e).ClickCount == 2)
                        {
                            if (CreateNewItem == null) return;
                            var nPoleLength = ((NanBspline) CreateNewItem).GetPoleSize();
                            ((NanBspline) CreateNewItem).RemovePoleAt(nPoleLength - 1);

                            // A curve left with fewer than two poles is discarded. It is removed
                            // from the canvas, the mode returns to Select and the end event
                            // carries null.
                            if (((NanBspline) CreateNewItem).GetPoleSize() < 2)
                            {
                                CanvasDrawing.DeleteChild(CreateNewItem);
                                _canvasMode = eCanvasMode.Select;
                                SendEventCreatedEndNewObj(null);
                                CreateNewItem = null;

                                SendEventViewModeChanged(eCanvasMode.Bspline, eCanvasMode.Select);
                                return;
                            }
                            // The B-spline is committed with the same sequence as the other tools,
                            // without a final redraw.
                            SelectedObjs.AddTail(CreateNewItem);
                            ObjectManager.PushCommandSetInsert(EditLayer, CreateNewItem);
                            FinishObjCreating(CreateNewItem);
                            _canvasMode = eCanvasMode.Select;
                            SendEventCreatedEndNewObj(CreateNewItem);
                            CreateNewItem = null;

                            SendEventViewModeChanged(eCanvasMode.Bspline, eCanvasMode.Select);
                        }

                        _prevPt.X = _currentPt.X;
                        _prevPt.Y = _currentPt.Y;
                        _prevGp.x = _currentGp.x;
                        _prevGp.y = _currentGp.y;
                    }
                    break;

                case "PreviewMouseMove":
                    if (CreateNewItem != null)
                    {
                        // Holding only Control locks the move to the dominant axis from the
                        // anchor. For example, a delta of (5, 2) keeps x and resets y to the
                        // anchor's y.
                        if (Keyboard.Modifiers == ModifierKeys.Control)
                        {
                            if (Math.Abs(_prevGp.x - _currentGp.x) > Math.Abs(_prevGp.y - _currentGp.y))
                                _currentGp.y = _prevGp.y;
                            else
                                _currentGp.x = _prevGp.x;
                        }

                        // The trailing pole, at index count minus one, is moved to the pointer on
                        // every move.
                        var nPoleLength = ((NanBspline)CreateNewItem).GetPoleSize();
                        ((NanBspline)CreateNewItem).SetPoleAt(nPoleLength - 1, _currentGp);

                        CanvasDrawing.DrawChild(CreateNewItem);
                    }
                    break;
            }

            HandleMousePostGeneralMessage(e);
        }

        /// <summary>
        /// Builds an area-measurement polygon by clicking. Vertices and their screen points are
        /// added in pairs, the last vertex follows the pointer, and a double-click finishes the
        /// shape when it has at least three vertices.
        /// </summary>
        private void HandleMouseMeasureAreaMessage(MouseEventArgs e)
        {
            _currentPt = e.GetPosition(canvasBack);
            _currentGp = CanvasArgs.ScreenToWorld(_currentPt);

            switch (e.RoutedEvent.Name)
            {
                case "PreviewMouseDown":
                    {
                        TextEndEditMode();

                        if (((MouseButtonEventArgs)e).ChangedButton != MouseButton.Left) break;

                        SelectNone();

                        if (CreateNewItem == null)
                        {
                            var newObj = ObjectManager.CreateNewMeasureArea();
                            if (newObj == null) return;

                            SendEventCreatedStartNewObj(newObj);

                            CanvasDrawing.AddChild(newObj);

                            // Like the B-spline, the first press adds two identical vertices, a
                            // fixed one and a trailing one. Each AddVertex is matched by an
                            // AddChildPoint, so vertex indices and canvas point indices stay
                            // aligned.
                            if ((_prevPt.X != _currentPt.X) || (_prevPt.Y != _currentPt.Y))
                            {
                                newObj.AddVertex(_currentGp);
                                CanvasDrawing.AddChildPoint( newObj, _currentPt );
                                newObj.AddVertex(_currentGp);
                                CanvasDrawing.AddChildPoint( newObj, _currentPt );
                                CanvasDrawing.DrawChild(newObj);
                            }

                            // 객체 추가...
                            CreateNewItem = newObj;
                        }
                        else if ((_prevPt.X != _currentPt.X) || (_prevPt.Y != _currentPt.Y))
                        {
                            ((NanMeasureArea)CreateNewItem).AddVertex(_currentGp);
                            CanvasDrawing.AddChildPoint( CreateNewItem, _currentPt );
                            CanvasDrawing.DrawChild(CreateNewItem);
                        }

                        if (CreateNewItem != null && ((MouseButtonEventArgs)e).ClickCount == 2)
                        {
                            if (CreateNewItem == null) return;
                            var nPoly = ((NanMeasureArea) CreateNewItem).NPolygon;

                            // The vertex count is read from the polygon shape's points and used to
                            // index Vertices, which relies on the pairing above. With fewer than
                            // two points the handler returns before the anchor update.
                            var nVertexCount = ((Polygon)nPoly.ShapeObj).Points.Count;
                            if (nVertexCount < 2) return;

                            var o1 = nPoly.Vertices[nVertexCount - 1];
                            var o2 = nPoly.Vertices[nVertexCount - 2];
                            if (o1 == null || o2 == null) return;

                            // The double-click's first press adds a vertex on the same world point
                            // as the trailing one. That duplicate is removed from both the vertex
                            // list and the canvas points.
                            if (o1.x == o2.x && o1.y == o2.y)
                            {
                                ((NanMeasureArea) CreateNewItem).RemoveVertexAt(nVertexCount - 1);
                                CanvasDrawing.RemoveChildPointAt( CreateNewItem, nVertexCount - 1 );
                            }

                            // A polygon with fewer than three vertices cannot enclose an area, so
                            // it is discarded and the end event carries null.
                            if (((NanMeasureArea) CreateNewItem).NPolygon.Vertices.Count < 3)
                            {
                                CanvasDrawing.DeleteChild(CreateNewItem);
                                _canvasMode = eCanvasMode.Select;
                                SendEventCreatedEndNewObj(null);
                                CreateNewItem = null;

                                SendEventViewModeChanged(eCanvasMode.MeasureArea, eCanvasMode.Select);
                                return;
                            }

                            SelectedObjs.AddTail(CreateNewItem);
                            ObjectManager.PushCommandSetInsert(EditLayer, CreateNewItem);
                            FinishObjCreating(CreateNewItem);
                            _canvasMode = eCanvasMode.Select;
                            SendEventCreatedEndNewObj(CreateNewItem);
                            CreateNewItem = null;

                            SendEventViewModeChanged(eCanvasMode.MeasureArea, eCanvasMode.Select);
                        }

                        _prevPt.X = _currentPt.X;
                        _prevPt.Y = _currentPt.Y;
                        _prevGp.x = _currentGp.x;
                        _prevGp.y = _currentGp.y;
                    }
                    break;

                case "PreviewMouseMove":
                    {
                        if (CreateNewItem == null) break;

                        // Holding only Shift locks the move to the dominant axis here, unlike the
                        // B-spline tool, which uses Control.
                        if (Keyboard.Modifiers == ModifierKeys.Shift)
                        {
                            if (Math.Abs(_prevGp.x - _currentGp.x) > Math.Abs(_prevGp.y - _currentGp.y))
                                _currentGp.y = _prevGp.y;
                            else
                                _currentGp.x = _prevGp.x;
                        }

                        // The trailing vertex is the last shape point. Both the world vertex and
                        // its screen point are updated, with the screen point recomputed from the
                        // possibly locked world value.
                        int nVertexCount = ((Polygon)((NanMeasureArea)CreateNewItem).NPolygon.ShapeObj).Points.Count;
                        if (nVertexCount > 0)
                        {
                            ((NanMeasureArea) CreateNewItem).SetVertex(nVertexCount - 1, _currentGp);

                            var vtx = CanvasArgs.WorldToScreen(_currentGp);
                            CanvasDrawing.SetChildPoint( CreateNewItem, nVertexCount - 1, vtx );
                            
                            // draw text...
                            CanvasDrawing.DrawChild(((NanMeasureArea)CreateNewItem).NText);
                            // Only the two text children are redrawn on each move; the polygon
                            // itself is updated through SetChildPoint.
                            CanvasDrawing.DrawChild(((NanMeasureArea)CreateNewItem).NTextDist);
                        }
                    }
                    break;
            }

            HandleMousePostGeneralMessage(e);
        }

        /// <summary>
        /// Places a measurement point with a single left press. The object is created and committed
        /// within the same press, so this tool has no move or release handling.
        /// </summary>
        private void HandleMouseMeasurePointMessage(MouseEventArgs e)
        {
            _currentPt = e.GetPosition(canvasBack);
            _currentGp = CanvasArgs.ScreenToWorld(_currentPt);

            switch (e.RoutedEvent.Name)
            {
                case "PreviewMouseDown":
                    {
                        TextEndEditMode();

                        if (((MouseButtonEventArgs)e).ChangedButton != MouseButton.Left) break;

                        SelectNone();

                        if (CreateNewItem == null)
                        {
                            var newObj = ObjectManager.CreateNewMeasurePoint();
                            if (newObj == null) return;

                            SendEventCreatedStartNewObj(newObj);
                            CanvasDrawing.AddChild(newObj);

                            // The point is moved to the press location only when this press
                            // differs from the stored anchor.
                            if ((_prevPt.X != _currentPt.X) || (_prevPt.Y != _currentPt.Y))
                                newObj.SetPosition(_currentGp);

                            // 객체 추가...
                            CreateNewItem = newObj;
                        }

                        // This check is reached only when a pending object exists, because a null
                        // result from ObjectManager already returned above.
                        if (CreateNewItem == null) return;
                        SelectedObjs.AddTail(CreateNewItem);
                        ObjectManager.PushCommandSetInsert(EditLayer, CreateNewItem);
                        FinishObjCreating(CreateNewItem);
                        _canvasMode = eCanvasMode.Select;
                        SendEventCreatedEndNewObj(CreateNewItem);
                        CreateNewItem = null;

                        SendEventViewModeChanged(eCanvasMode.MeasurePoint, eCanvasMode.Select);

                        _prevPt.X = _currentPt.X;
                        _prevPt.Y = _currentPt.Y;
                        _prevGp.x = _currentGp.x;
                        _prevGp.y = _currentGp.y;
                    }
                    break;
                default:
                    break;
            }

            HandleMousePostGeneralMessage(e);
        }

        /// <summary>
        /// 기준이 되는 pVt 객체에서 현재 위치의 cVt 오브젝트에 대해 가로(x)가 같고 세로(y)가 다를 경우는 세로(y)를 변경, 가로(x)가 다를 경우는 세로(y)가 같아지도록 변경
        /// 단여 1:1 비율을 유지. (가로 세로 길이가 같은 정사각형)
        /// </summary>
        /// <param name="pVt"></param>
        /// <param name="cVt"></param>
        /// <returns></returns>
        protected XVertex3d GetShiftKeyCurrentPosition(XVertex3d pVt, ref XVertex3d cVt)
        {
            // The deltas are packed into the vertex passed to ChangeEndPosByRatio, and the result
            // replaces cVt through ref as well as being returned.
            var deltaX = cVt.x - pVt.x;
            var deltaY = cVt.y - pVt.y;

            // The sign of the slope picks the diagonal. For example, a delta of (4, -2) gives a
            // ratio of -0.5, so dValue becomes -1; a delta of (3, 3) gives 1, so dValue stays 1.
            var dRatio = (cVt.y - pVt.y) / (cVt.x - pVt.x);
            double dValue = 1;
            if (dRatio < 0) dValue = -1 * dValue;

            cVt = NAnnotation.Nan.ChangeEndPosByRatio(pVt, cVt, dValue, new XVertex3d(deltaX, deltaY, 0));
            return cVt;
        }

        /// <summary>
        /// 기준이 되는 pVt 객체에서 현재 위치의 cVt 오브젝트를 가로(0, 180), 세로(-90,90), 대각선(-135,-45, 45,135)으로만 이동.
        /// </summary>
        /// <param name="pVt"></param>
        /// <param name="cVt"></param>
        /// <returns></returns>
        protected XVertex3d GetShiftKeyCurrentPositionLine(XVertex3d pVt, ref XVertex3d cVt)
        {
            // Snaps the end point to a horizontal, vertical or diagonal line from pVt. The result
            // is written into cVt through ref and also returned.
            var deltaX = cVt.x - pVt.x;
            var deltaY = cVt.y - pVt.y;

            // A zero delta on either axis is already on an axis line, and returning here also
            // avoids dividing by a zero x delta below.
            if (deltaX == 0 || deltaY == 0) return cVt;  // 가로, 세로 있는 경우는 변화 없이 반환.

            var dRatio = (cVt.y - pVt.y) / (cVt.x - pVt.x);
            double dValue = 1;
            if (dRatio < 0) dValue = -1 * dValue;

            var angle = NAnnotation.Nan.GetAngleBaseNorth(pVt, cVt); // 0(north)-90(east)-180(south)-270(west)-360(north)
            // The angle is folded into the range 0 to 180, so opposite directions share one band.
            // For example, 250 becomes 70.
            if (angle>=180.0)
                angle -= 180.0;

            // With a negative slope, 90 up to 112.5 snaps to horizontal, 112.5 up to 157.5 snaps
            // to the diagonal, and everything else snaps to vertical. With a positive slope, below
            // 22.5 snaps to vertical, 22.5 up to 67.5 snaps to the diagonal, and the rest snaps to
            // horizontal. For example, a folded angle of 70 with a positive slope sets cVt.y to
            // pVt.y.
            if (dRatio < 0)
            {
                if (angle >= 90 && angle < 112.50)
                    cVt.y = pVt.y;                   // 가로(90)를 기준으로
                else if (angle >= 112.50 && angle < 157.50)
                    // 대각선 -135도 (방향 북서쪽, dRatio가 -1일 때..) 
                    cVt = NAnnotation.Nan.ChangeEndPosByRatio(pVt, cVt, dValue, new XVertex3d(deltaX, deltaY, 0));
                else
                    cVt.x = pVt.x;                   // 세로(180)
            }
            else
            {
                if (angle >= 0 && angle < 22.50)
                    cVt.x = pVt.x;                   // 세로(0)
                else if (angle >= 22.50 && angle < 67.50)
                    // 대각선 45도 (방향 북동쪽, dRatio가 1일 때..) 
                    cVt = NAnnotation.Nan.ChangeEndPosByRatio(pVt, cVt, dValue, new XVertex3d(deltaX, deltaY, 0));
                else
                    cVt.y = pVt.y;                   // 가로(90)를 기준으로
            }

            return cVt;
        }

        //최초에 편집이 열릴 때와 추가적으로 돋보기가 그려질 때 해당 함수를 호출하여 돋보기에 편집화면을 입힌다.
        private void SetMagnifiedImageDelegate()
        {
            // Every magnifier in EditLayer gets GetMagnifiedImage as its image source and is
            // refreshed at once; null entries and other object types are skipped.
            if (EditLayer == null) return;
            NanObj nObj = null;
            for (var index = 0; index < EditLayer.Count; index++)
            {
                nObj = EditLayer[index];
                if (nObj == null) continue;

                if (nObj.Type == eAnnType.Magnifier)
                {
                    ((NanMagnifier)nObj).SetMagnifiedImageDelegate(GetMagnifiedImage);
                    ((NanMagnifier)nObj).SetMagnifiedImage();
                }
            }
        }

        //돋보기는 편집화면이 화면 크기 혹은 축적이 변경되어도 일정 크기로 실제 좌표계에서는 계산이 된다.
        //돋보기가 가리키는 대상지의 화면을 편집화면에서 가져오기 위한 함수
        //파라메터 중 clr은 돋보기의 중심 색상, llx 부터는 대상지의 실제 좌표계 정보
        public ImageSource GetMagnifiedImage(System.Windows.Media.Color clr, double llx, double lly, double urx, double ury)
        {
            // Returns an image of the composite over a world rectangle. The pixel size comes from
            // converting both corners with band 0, and null is returned when there is no
            // composite, no band 0 or no pixel data.
            var bpp = 0;
            double llx2 = llx, lly2 = lly, urx2 = urx, ury2 = ury;
            byte[] dibits = null;

            // The composite is read under LockCompositeChange, so its bands cannot be swapped
            // while the corners are converted and the bits are copied.
            lock (LockCompositeChange)
            {
                if (_composite == null || (_composite.GetBand(0) == null)) return null;

                // The pixel copies of the corners give the output size. For example, pixel x
                // values 100 and 350 produce a width of 250, and the absolute value keeps the size
                // positive when the y axis runs downward.
                _composite.GetBand(0).WorldToPixel(ref llx2, ref lly2);
                _composite.GetBand(0).WorldToPixel(ref urx2, ref ury2);
                dibits = _composite.GetDIBits(llx, lly, urx, ury,
                                              (int)Math.Abs(urx2 - llx2),
                                              (int)Math.Abs(ury2 - lly2),
                                              ref bpp,
                                              NStaticFun.ConvertToDrawingColor(clr));
            }
            // The raw bits are turned into a bitmap and then an ImageSource outside the lock,
            // using the same width and height that were passed to GetDIBits.
            if (dibits == null) return null;
            
            //받아온 편집화면을 bitmap rawimage로 변환
            var bitmap = MakeBitmap(dibits, (int)Math.Abs(urx2-llx2), (int)Math.Abs(ury2-lly2));
            return MakeBitmapImage(bitmap);
        }
        #endregion
        #endregion
    }
}
