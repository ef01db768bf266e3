/*
 * Handles mouse input on the annotation canvas, both for selecting and dragging existing objects
 * and for drawing new points, lines, polylines, polygons and distance measurements. Each handler
 * converts the cursor from canvasBack screen coordinates into _currentPt and the world point
 * _currentGp, branches on the routed event name, and normally ends by calling
 * HandleMousePostGeneralMessage. Several fields carry state between events: _prevPt/_prevGp hold
 * the last press point, CreateNewItem holds the object still being drawn, and SelectedObjs holds
 * the selection. A finished drawing always takes the same steps in the same order: add it to the
 * selection, push an insert command, call FinishObjCreating, switch to Select mode, send the end
 * event, clear CreateNewItem and report the mode change.
 */
using Microsoft.Win32;
using Elnovex.NXDL.NXAnnotation.NAnnotation;
using System;
using System.IO.Compression;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;

namespace Elnovex.NXDL.NXAnnotation
{
    /// <summary>
    /// NEditor.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class NEditor : UserControl
    {
        #region General Message Handler
        /// <summary>
        /// Select-mode handler. A press picks or extends the selection, then starts a drag capture
        /// or opens a context menu. A preview move drags the selection while canvasCtrl holds the
        /// mouse. A release either commits a drag through ObjectManager.MoveObjsEx or, when nothing
        /// is selected, selects every object inside the dragged rectangle.
        /// </summary>
        private void HandleMouseSelectMessage(MouseEventArgs e)
        {
            _currentPt = e.GetPosition(canvasBack);
            // All hit tests and moves below work in world coordinates; _currentPt is kept only for
            // the screen-side bookkeeping.
            _currentGp = CanvasArgs.ScreenToWorld(_currentPt);

            // The branch is chosen by event name, so one handler serves several routed events; the
            // MouseMove and MouseLeftButtonDown branches do nothing.
            if (e.RoutedEvent.Name == "PreviewMouseDown")
            {
                // This is set for any button, right included; the rubber-band selection on release
                // checks it.
                _isLButtonDown = true;

                _prevPt.X = _currentPt.X;
                _prevPt.Y = _currentPt.Y;
                // _prevGp becomes the base point for drag steps and the first corner of a
                // rubber-band rectangle; _startPt and _startGp record where the press began.
                _startPt = _currentPt;

                _prevGp.x = _currentGp.x;
                _prevGp.y = _currentGp.y;

                // The world-per-screen ratio in X, passed with the point to each EditLayer.HitTest
                // call made during this press.
                Double wppX = CanvasArgs.GetWorldPerScreenX();

                // While a single text object is selected, text editing ends if the click misses
                // the selection, or if it hits an object that sits later in EditLayer than the
                // text. For example, with the text at index 2, a hit at index 5 ends editing,
                // while a hit on the text itself (index 2) keeps it.
                if (SelectedObjs.Count == 1)    // Selection이 하나 일때
                {
                    if (SelectedObjs[0].Type == eAnnType.FigureText || SelectedObjs[0].Type == eAnnType.ExplainLineTextBox)
                    {
                        // A scratch flag, so this check does not overwrite _selHit or _hit, which
                        // the steps below rely on.
                        XHitFlag xhit = new XHitFlag();

                        if (SelectedObjs.HitTest(_currentGp, ref xhit) == null)
                        {
                            TextEndEditMode();
                        }
                        else
                        {
                            NanObj hitObj = EditLayer.HitTest(_currentGp, wppX, ref xhit);
                            if (hitObj != null)
                            {
                                int hitIndex = EditLayer.FindIndex(t => t == hitObj);
                                int selectIndex = EditLayer.FindIndex(t => t == SelectedObjs[0]);
                                if (hitIndex > selectIndex)
                                {
                                    TextEndEditMode();
                                }
                            }
                        }
                    }
                }

                if (EditLayer != null)
                    EditLayer.CalcRange();
                // Select 된 객체가 있는지 확인

                if (SelectedObjs.HitTest(_currentGp, ref _selHit) == null)  // Non Selected 상태인 경우 처리
                {
                    NanObj hitObj = EditLayer.HitTest(_currentGp, wppX, ref _hit);  // 자신이 선택된 곳을 갖고 옴
                    // The template boundary object is treated as empty space, so a click never
                    // selects it.
                    if (hitObj != null && hitObj.Name == TemplateBoundaryName)
                    {
                        hitObj = null;
                    }

                    if (hitObj != null)
                    {
                        // Modifiers is compared with ==, so Ctrl must be the only key held;
                        // Ctrl+Shift counts as a plain click that replaces the selection.
                        if (Keyboard.Modifiers == ModifierKeys.Control) // Ctrl 이면 추가 아니면 단일 선택되도록 처리 수정 
                        {
                            SelectedObjs.SelectObj(hitObj);

                        }
                        else    // 일반 클릭인 경우
                        {
                            SelectNone();
                            SelectedObjs.AddTail(hitObj);
                        }
                    }
                    else
                    {
                        SelectNone();
                    }
                }
                else    // 선택된 상태인 경우
                {
                    // The click landed on the current selection. The selection changes only if the
                    // layer hit is an object not already selected. Clicking a member of a
                    // multi-selection therefore keeps the whole group, so it can be dragged
                    // together.
                    NanObj hitObj = EditLayer.HitTest(_currentGp, wppX, ref _hit);

                    if (hitObj != null && SelectedObjs.FindIndex(t => t == hitObj) < 0)
                    {
                        if (Keyboard.Modifiers == ModifierKeys.Control) // Ctrl 이면 추가 아니면 단일 선택되도록 처리 수정 
                            SelectedObjs.SelectObj(hitObj);
                        else
                        {
                            SelectNone();
                            SelectedObjs.AddTail(hitObj);
                        }
                    }
                }

                // The cast to MouseButtonEventArgs holds because this branch runs only for
                // PreviewMouseDown.
                if (((MouseButtonEventArgs)e).ChangedButton == System.Windows.Input.MouseButton.Left)
                {
                    if (SelectedObjs.Count > 0)
                    {
                        // _startGp is recorded only when something is selected, and the release
                        // compares it with the end point to detect a real move.
                        _startGp.x = _currentGp.x;
                        _startGp.y = _currentGp.y;
                    }
                    // A double-click inside the rectangle (FLAG_RECT_IN) of a single selected text
                    // switches it into edit mode. Mouse capture is released first, so no drag
                    // follows.
                    if (((MouseButtonEventArgs)e).ClickCount == 2)
                    {
                        // 텍스트 ControlBox를 더블 클릭으로 edit Mode로 변경하기 위한 코드 
                        if (SelectedObjs.Count == 1 && (SelectedObjs[0].Type == eAnnType.FigureText
                                            || SelectedObjs[0].Type == eAnnType.ExplainLineTextBox)
                                            && _hit.Flag == eHitFlag.FLAG_RECT_IN)
                        {
                            if (canvasCtrl.IsMouseCaptured == true)
                            {
                                canvasCtrl.ReleaseMouseCapture();
                                Cursor = Cursors.Arrow;
                            }
                            TextBeginEditMode();
                        }
                    }
                    else if (SelectedObjs.Count > 0)
                    {
                        // A text already in edit mode must not move. For it, capture is released
                        // and no drag starts. Any other single object gets a cursor matching the
                        // hit part and canvasCtrl captures the mouse, so moves keep arriving
                        // outside the control.
                        if (SelectedObjs.Count == 1)
                        {
                            // 텍스트 입력상태에서 move처리가 되지 않도록 처리 
                            if (SelectedObjs[0].Type == eAnnType.FigureText && ((NanFigureText)SelectedObjs[0]).InEditMode == true
                                || SelectedObjs[0].Type == eAnnType.ExplainLineTextBox && ((NanExplainLineTextBox)SelectedObjs[0]).NText.InEditMode == true)
                            {
                                if (canvasCtrl.IsMouseCaptured == true)
                                {
                                    canvasCtrl.ReleaseMouseCapture();
                                    Cursor = Cursors.Arrow;
                                }
                            }
                            else
                            {
                                SetMouseCursor(_hit, true);
                                canvasCtrl.CaptureMouse();

                                // Holding only Shift on a line calls CalcDifferenceLineVertex on
                                // it before the drag begins.
                                if (SelectedObjs[0].Type == eAnnType.Line && Keyboard.Modifiers == ModifierKeys.Shift) // 시프트 키가 눌러진 경우 모션 벡터 설정
                                {
                                    ((NanLine)SelectedObjs[0]).CalcDifferenceLineVertex();
                                }    // 시프트 키가 눌러진 경우 모션 벡터 설정 끝
                            }
                        }
                        else
                        {
                            // With several objects selected, _selHitObj records which selected
                            // object was grabbed. MoveObjs receives it together with _selHit on
                            // every drag step.
                            _selHitObj = SelectedObjs.HitTest(_currentGp, ref _selHit);

                            this.Cursor = Cursors.SizeAll;
                            canvasCtrl.CaptureMouse();
                        }
                    }
                }
                else if (((MouseButtonEventArgs)e).ChangedButton == System.Windows.Input.MouseButton.Right)
                {
                    // The menu opens only if the press hits the selection as it stands after the
                    // updates above. One object and many objects use different CreateContextMenu
                    // overloads.
                    if (SelectedObjs.HitTest(_currentGp, ref _selHit) != null)
                    {
                        if (SelectedObjs.Count == 1)
                        {
                            ContextMenu cMenu = CreateContextMenu(SelectedObjs[0]);

                            if (cMenu != null)
                            {
                                cMenu.IsOpen = true;
                            }
                        }
                        else if (SelectedObjs.Count > 1)
                        {
                            ContextMenu cMenu = CreateContextMenu(SelectedObjs);

                            if (cMenu != null)
                            {
                                cMenu.IsOpen = true;
                            }
                        }
                    }
                }
            }
            else if (e.RoutedEvent.Name == "PreviewMouseMove")
            {
                // Hover feedback runs on every move, pressed or not, using a scratch flag. The
                // second argument is true only for a single selection.
                XHitFlag xhit = new XHitFlag();
                // Selection 중 Move Region에 있는지 검사

                SelectedObjs.HitTest(_currentGp, ref xhit);

                if (SelectedObjs.Count > 1)
                    SetMouseCursor(xhit, false);
                else
                    SetMouseCursor(xhit, true);

                // RotateCenterPoint를 움직이라고 제공하면 회전됨
                if (canvasCtrl.IsMouseCaptured == true && e.LeftButton == MouseButtonState.Pressed
                    && SelectedObjs.Count > 0 && canvasCtrl.IsFocused == true)
                {
                    // Moving 중인지 확인하여 Moving 중이 아니면 처리
                    if (SelectedObjs.IsClonedOriginObjs() == false)
                    {
                        // Originals are cloned on the first drag step only. The release uses them
                        // for MoveObjsEx and then clears them, so a press and release with no move
                        // in between commits nothing.
                        SelectedObjs.SetClonedOriginObjs();
                    }

                    // 선택 객체들 Move 처리
                    SelectedObjs.MoveObjs(_prevGp, _currentGp, _selHit, Keyboard.Modifiers, _selHitObj);

                    if (SelectedObjs.Count > 1)
                        SetMouseCursor(_selHit, false);
                    else
                        SetMouseCursor(_selHit, true);

                    _prevPt.X = _currentPt.X;
                    _prevPt.Y = _currentPt.Y;

                    _prevGp.x = _currentGp.x;
                    _prevGp.y = _currentGp.y;

                    // The layer range is recomputed and only the selected objects are redrawn
                    // after each step.
                    EditLayer.CalcRange();

                    CanvasDrawing.DrawChild(SelectedObjs);
                }
            }
            else if (e.RoutedEvent.Name == "MouseMove")
            {
            }
            else if (e.RoutedEvent.Name == "PreviewMouseUp")
            {
                if (EditLayer != null)
                    EditLayer.CalcRange();

                // The cast is valid because this branch runs only for PreviewMouseUp. Capture is
                // released on whichever of the three canvases holds it.
                if (((MouseButtonEventArgs)e).ChangedButton == System.Windows.Input.MouseButton.Left)
                {
                    if (canvasBack.IsMouseCaptured == true)
                    {
                        canvasBack.ReleaseMouseCapture();
                        Cursor = Cursors.Arrow;
                    }

                    if (canvasCtrl.IsMouseCaptured == true)
                    {
                        canvasCtrl.ReleaseMouseCapture();
                        Cursor = Cursors.Arrow;
                    }
                    if (canvasRect.IsMouseCaptured == true)
                    {
                        canvasRect.ReleaseMouseCapture();
                        Cursor = Cursors.Arrow;
                    }

                    if (SelectedObjs.Count > 0)
                    {
                        _endPt = _currentPt;

                        _endGp.x = _currentGp.x;
                        _endGp.y = _currentGp.y;

                        // Moving 중인지 확인하여 Moving 및 점 조정 중인 경우 연산 처리
                        if ((_startGp.x != _endGp.x || _startGp.y != _endGp.y) && (_startGp.x != 0 || _startGp.y != 0))
                        {
                            if (SelectedObjs.Count == 1)
                            {
                                // For a single object, a release on the rotation centre is
                                // committed only if the object is rotatable.
                                if (_selHit.Flag != eHitFlag.FLAG_ROT_CENT || SelectedObjs[0].IsRotatable == true)
                                {
                                    // Clones exist only if at least one drag step ran, so this
                                    // also filters out releases that never moved.
                                    if (SelectedObjs.IsClonedOriginObjs() == true)
                                    {
                                        ObjectManager.MoveObjsEx(SelectedObjs);
                                    }
                                }
                            }
                            else
                            {
                                if (SelectedObjs.IsClonedOriginObjs() == true)
                                {
                                    ObjectManager.MoveObjsEx(SelectedObjs);
                                }
                            }

                            EditLayer.CalcRange();

                            CanvasDrawing.DrawChild(SelectedObjs);
                            SelectedObjs.DrawCtrlPoints(true);
                        }
                    }

                    // Rubber-band selection: no selection, a press was seen, and the pointer
                    // moved. With nothing selected, no drag step runs, so _prevGp still holds the
                    // press point, and the rectangle spans from the press to the release.
                    if (SelectedObjs.Count == 0 && _currentGp != _prevGp && _isLButtonDown == true)
                    {
                        SelectNone();

                        if (EditLayer != null) // 이 부분은 RTree에 Search를 하여 최종적으로 obj들을 가지고 옴
                            SelectedObjs.ExtractObjInRect(EditLayer, _prevGp, _currentGp);
                    }
                }

                // (0,0) marks "no press in progress" for the start check above.
                _startGp.x = _startGp.y = 0;
                _endGp.x = _endGp.y = 0;

                // Moving 중인지 확인을 Fasle 로 설정
                SelectedObjs.ClearClonedOriginObjs();
                // Cleared for any button, so the next release sees only a fresh press.
                _isLButtonDown = false;
            }
            else if (e.RoutedEvent.Name == "MouseLeftButtonDown")
            {
            }
            // Runs for every event that reaches the end of the handler.
            HandleMousePostGeneralMessage(e);
        }

        /// <summary>
        /// Point tool: a single left press creates, places and finishes a point, then returns the
        /// canvas to Select mode.
        /// </summary>
        private void HandleMousePointMessage(MouseEventArgs e)
        {
            _currentPt = e.GetPosition(canvasBack);
            _currentGp = CanvasArgs.ScreenToWorld(_currentPt);

            if (e.RoutedEvent.Name == "PreviewMouseDown")
            {
                // Any press ends text editing, but only the left button does anything more.
                TextEndEditMode();

                if (((MouseButtonEventArgs)e).ChangedButton == System.Windows.Input.MouseButton.Left)
                {
                    SelectNone();

                    if (CreateNewItem == null)
                    {
                        NanPoint newPoint = ObjectManager.CreateNewPoint();
                        // Returning here also skips HandleMousePostGeneralMessage for this event.
                        if (newPoint == null) return;

                        SendEventCreatedStartNewObj(newPoint);

                        CanvasDrawing.AddChild(newPoint);

                        // The position is set only when the click's screen point differs from
                        // _prevPt, the last recorded press. A click on exactly the same pixel
                        // keeps the position CreateNewPoint gave.
                        if (_prevPt.X != _currentPt.X || _prevPt.Y != _currentPt.Y)
                            newPoint.SetPosition(_currentGp);

                        CreateNewItem = newPoint;
                    }

                    if (CreateNewItem == null) return;

                    SelectedObjs.AddTail(CreateNewItem);

                    ObjectManager.PushCommandSetInsert(EditLayer, CreateNewItem);

                    FinishObjCreating(CreateNewItem);

                    // The mode is switched before the end event is sent, and the mode-changed
                    // event comes last, after CreateNewItem is cleared.
                    _canvasMode = eCanvasMode.Select;

                    SendEventCreatedEndNewObj(CreateNewItem);

                    CreateNewItem = null;

                    SendEventViewModeChanged(eCanvasMode.Point, eCanvasMode.Select);

                    // The click becomes the reference for the next point's same-pixel check.
                    _prevPt.X = _currentPt.X;
                    _prevPt.Y = _currentPt.Y;

                    _prevGp.x = _currentGp.x;
                    _prevGp.y = _currentGp.y;
                }
            }
            HandleMousePostGeneralMessage(e);
        }

        /// <summary>
        /// Line tool: a press creates the line anchored at the press point, each move stretches its
        /// end to the cursor, and the release finishes it and returns to Select mode.
        /// </summary>
        private void HandleMouseLineMessage(MouseEventArgs e)
        {
            _currentPt = e.GetPosition(canvasBack);
            _currentGp = CanvasArgs.ScreenToWorld(_currentPt);

            if (e.RoutedEvent.Name == "PreviewMouseDown")
            {
                TextEndEditMode();

                if (((MouseButtonEventArgs)e).ChangedButton == System.Windows.Input.MouseButton.Left)
                {
                    SelectNone();

                    if (CreateNewItem == null)
                    {
                        NanLine newLine = null;
                        // ArrowLine mode gets the arrow variant; any other mode that reaches this
                        // handler gets a plain line.
                        if (_canvasMode == eCanvasMode.ArrowLine)
                        {
                            newLine = ObjectManager.CreateNewArrowLine();
                        }
                        else
                        {
                            newLine = ObjectManager.CreateNewLine();
                        }
                        if (newLine == null) return;

                        SendEventCreatedStartNewObj(newLine);

                        // Both ends start at the press point, so the line begins with zero length.
                        if (_prevPt.X != _currentPt.X || _prevPt.Y != _currentPt.Y)
                        {
                            newLine.SetStartVertex(_currentGp.x, _currentGp.y, _currentGp.z);
                            newLine.SetEndVertex(_currentGp.x, _currentGp.y, _currentGp.z);
                        }

                        CanvasDrawing.AddChild(newLine);

                        CreateNewItem = newLine;
                    }

                    // _prevGp stays fixed as the start vertex for every move and the release of
                    // this drag.
                    _prevPt.X = _currentPt.X;
                    _prevPt.Y = _currentPt.Y;

                    _prevGp.x = _currentGp.x;
                    _prevGp.y = _currentGp.y;
                }
            }
            else if (e.RoutedEvent.Name == "PreviewMouseMove")
            {
                if (CreateNewItem != null)
                {
                    // Shift Key 처리 
                    if (Keyboard.Modifiers == ModifierKeys.Shift) // 시프트 키가 눌러진 경우 모션 벡터 설정
                    {
                        // With only Shift held, GetShiftKeyCurrentPositionLine may adjust
                        // _currentGp through ref. Its result is saved in _endShiftGp, which the
                        // release uses.
                        _endShiftGp = GetShiftKeyCurrentPositionLine(_prevGp
                                                                        , ref _currentGp);
                    }    // 시프트 키가 눌러진 경우 모션 벡터 설정 끝

                    ((NanLine)CreateNewItem).SetStartVertex(_prevGp.x, _prevGp.y, _prevGp.z);
                    ((NanLine)CreateNewItem).SetEndVertex(_currentGp.x, _currentGp.y, _currentGp.z); 

                    ((NanLine)CreateNewItem).CalcRange();

                    // The range is recomputed before each redraw because the end vertex changed.
                    CanvasDrawing.DrawChild(CreateNewItem);
                }
            }
            else if (e.RoutedEvent.Name == "PreviewMouseUp")
            {
                // A release with no line in progress returns at once and skips
                // HandleMousePostGeneralMessage.
                if (CreateNewItem != null)
                {
                    // Shift Key 처리 
                    if (Keyboard.Modifiers == ModifierKeys.Shift) // 시프트 키가 눌러진 경우 모션 벡터 설정
                    {
                        ((NanLine)CreateNewItem).SetStartVertex(_prevGp.x, _prevGp.y, _prevGp.z);
                        ((NanLine)CreateNewItem).SetEndVertex(_endShiftGp.x, _endShiftGp.y, _endShiftGp.z);
                    }    // 시프트 키가 눌러진 경우 모션 벡터 설정 끝
                    else
                    {
                        ((NanLine)CreateNewItem).SetStartVertex(_prevGp.x, _prevGp.y, _prevGp.z);
                        ((NanLine)CreateNewItem).SetEndVertex(_currentGp.x, _currentGp.y, _currentGp.z);
                    }

                    CanvasDrawing.DrawChild(CreateNewItem);

                    SelectedObjs.AddTail(CreateNewItem);

                    ObjectManager.PushCommandSetInsert(EditLayer, CreateNewItem);

                    FinishObjCreating(CreateNewItem);

                    // The mode is saved first, so the mode-changed event reports whether the line
                    // came from ArrowLine or Line mode.
                    eCanvasMode tempMode = _canvasMode;

                    _canvasMode = eCanvasMode.Select;

                    SendEventCreatedEndNewObj(CreateNewItem);

                    CreateNewItem = null;

                    SendEventViewModeChanged(tempMode, eCanvasMode.Select);
                }

                else
                {
                    return;
                }
            }

            HandleMousePostGeneralMessage(e);
        }

        /// <summary>
        /// Polyline tool: each left press adds a vertex, moves drag the last vertex, and a
        /// double-click finishes the shape.
        /// </summary>
        private void HandleMousePolylineMessage(MouseEventArgs e)
        {
            _currentPt = e.GetPosition(canvasBack);
            _currentGp = CanvasArgs.ScreenToWorld(_currentPt);

            if (e.RoutedEvent.Name == "PreviewMouseDown")
            {
                TextEndEditMode();

                if (((MouseButtonEventArgs)e).ChangedButton == System.Windows.Input.MouseButton.Left)
                {
                    SelectNone();

                    if (CreateNewItem == null)
                    {
                        NanPolyline polyline = ObjectManager.CreateNewPolyline();
                        if (polyline == null) return;

                        SendEventCreatedStartNewObj(polyline);

                        CanvasDrawing.AddChild(polyline);

                        // The first click adds two vertices at the same point: one fixed, one that
                        // follows the cursor. Trace: a click at P gives [P,P], a move to Q gives
                        // [P,Q], a click at Q gives [P,Q,Q], and the double-click's second press
                        // on the same pixel adds nothing.
                        if (_prevPt.X != _currentPt.X || _prevPt.Y != _currentPt.Y)
                        {
                            polyline.AddVertex(_currentGp);
                            CanvasDrawing.AddChildPoint(polyline, _currentPt);

                            polyline.AddVertex(_currentGp);
                            CanvasDrawing.AddChildPoint(polyline, _currentPt);
                        }

                        CreateNewItem = polyline;
                    }
                    else
                    {
                        // The same-pixel check keeps the second press of a double-click from
                        // adding a vertex when the mouse has not moved.
                        if (_prevPt.X != _currentPt.X || _prevPt.Y != _currentPt.Y)
                        {
                            ((NanPolyline)CreateNewItem).AddVertex(_currentGp);
                            CanvasDrawing.AddChildPoint(CreateNewItem, _currentPt);
                        }
                    }

                    if (CreateNewItem != null && ((MouseButtonEventArgs)e).ClickCount == 2)
                    {
                        if (CreateNewItem == null) return;

                        // The count comes from the WPF Polyline's Points, which is used as the
                        // index into the model vertices as well, so both must stay in step.
                        int idx = ((Polyline)((NanPolyline)CreateNewItem).ShapeObj).Points.Count;

                        ((NanPolyline)CreateNewItem).RemoveVertexAt(idx - 1);
                        CanvasDrawing.RemoveChildPointAt(CreateNewItem, idx - 1);

                        // With fewer than two vertices, the shape is deleted, the end event
                        // carries null and the tool returns to Select.
                        if (((NanPolyline)CreateNewItem).Vertices.Count < 2)
                        {
                            CanvasDrawing.DeleteChild(CreateNewItem);
                            _canvasMode = eCanvasMode.Select;
                            SendEventCreatedEndNewObj(null);
                            CreateNewItem = null;
                            SendEventViewModeChanged(eCanvasMode.Polyline, eCanvasMode.Select);
                            return;
                        }

                        SelectedObjs.AddTail(CreateNewItem);

                        ObjectManager.PushCommandSetInsert(EditLayer, CreateNewItem);

                        FinishObjCreating(CreateNewItem);

                        _canvasMode = eCanvasMode.Select;

                        SendEventCreatedEndNewObj(CreateNewItem);

                        CreateNewItem = null;

                        SendEventViewModeChanged(eCanvasMode.Polyline, eCanvasMode.Select);
                    }

                    _prevPt.X = _currentPt.X;
                    _prevPt.Y = _currentPt.Y;

                    _prevGp.x = _currentGp.x;
                    _prevGp.y = _currentGp.y;
                }
            }
            else if (e.RoutedEvent.Name == "PreviewMouseMove")
            {
                if (CreateNewItem != null)
                {
                    // With only Ctrl held, the cursor snaps horizontal or vertical relative to the
                    // last click. For example, from (0,0) a cursor at (10,3) becomes (10,0); a tie
                    // such as (5,5) goes vertical, giving (0,5).
                    if (Keyboard.Modifiers == ModifierKeys.Control)
                    {
                        if (Math.Abs(_prevGp.x - _currentGp.x) > Math.Abs(_prevGp.y - _currentGp.y))
                            _currentGp.y = _prevGp.y;
                        else
                            _currentGp.x = _prevGp.x;
                    }

                    // Only the last vertex moves. The snapped world point is converted back to
                    // screen space for the drawn point.
                    int idx = ((Polyline)((NanPolyline)CreateNewItem).ShapeObj).Points.Count;
                    if (idx > 0)
                    {
                        ((NanPolyline)CreateNewItem).SetVertex(idx - 1, _currentGp);

                        Point p = CanvasArgs.WorldToScreen(_currentGp);
                        CanvasDrawing.SetChildPoint(CreateNewItem, idx - 1, p);
                    }
                }
            }

            HandleMousePostGeneralMessage(e);
        }

        /// <summary>
        /// Polygon tool: it follows the polyline pattern, but finishing needs at least three
        /// vertices, and the last vertex is dropped only if it repeats the one before it.
        /// </summary>
        private void HandleMousePolygonMessage(MouseEventArgs e)
        {
            _currentPt = e.GetPosition(canvasBack);
            _currentGp = CanvasArgs.ScreenToWorld(_currentPt);

            if (e.RoutedEvent.Name == "PreviewMouseDown")
            {
                TextEndEditMode();

                if (((MouseButtonEventArgs)e).ChangedButton == System.Windows.Input.MouseButton.Left)
                {
                    SelectNone();

                    if (CreateNewItem == null)
                    {
                        NanPolygon polygon = ObjectManager.CreateNewPolygon();
                        if (polygon == null) return;

                        SendEventCreatedStartNewObj(polygon);

                        CanvasDrawing.AddChild(polygon);

                        if (_prevPt.X != _currentPt.X || _prevPt.Y != _currentPt.Y)
                        {
                            polygon.AddVertex(_currentGp);
                            CanvasDrawing.AddChildPoint(polygon, _currentPt);

                            polygon.AddVertex(_currentGp);
                            CanvasDrawing.AddChildPoint(polygon, _currentPt);
                        }

                        // CreateNewItem keeps the polygon across clicks until it is finished or
                        // discarded.
                        CreateNewItem = polygon; // 처리된 객체 할당
                    }
                    else
                    {
                        if (_prevPt.X != _currentPt.X || _prevPt.Y != _currentPt.Y)
                        {
                            ((NanPolygon)CreateNewItem).AddVertex(_currentGp);
                            CanvasDrawing.AddChildPoint(CreateNewItem, _currentPt);
                        }
                    }

                    if (CreateNewItem != null && ((MouseButtonEventArgs)e).ClickCount == 2)
                    {
                        if (CreateNewItem == null) return;

                        // Fewer than two shape points means the double-click returns without
                        // finishing. The polygon stays in progress and
                        // HandleMousePostGeneralMessage is skipped.
                        int count = ((Polygon)((NanPolygon)CreateNewItem).ShapeObj).Points.Count;
                        if (count < 2)
                        {
                            return;
                        }

                        // prevVertex holds the last vertex and currVertex the one before it. Only
                        // x and y are compared.
                        XVertex3d prevVertex = ((NanPolygon)CreateNewItem).Vertices[count - 1];
                        XVertex3d currVertex = ((NanPolygon)CreateNewItem).Vertices[count - 2];

                        if (prevVertex == null || currVertex == null)
                        {
                            return;
                        }
                        // 마지막 지점의 값과 현재 지점의 값이 같으면 바로 마지막 지점의 값을 제거 처리
                        if (prevVertex.x == currVertex.x && prevVertex.y == currVertex.y)
                        {
                            ((NanPolygon)CreateNewItem).RemoveVertexAt(count - 1);
                            CanvasDrawing.RemoveChildPointAt(CreateNewItem, count - 1);
                        }

                        // A polygon left with fewer than three vertices is deleted instead of
                        // being inserted.
                        if (((NanPolygon)CreateNewItem).Vertices.Count < 3)
                        {
                            CanvasDrawing.DeleteChild(CreateNewItem);
                            _canvasMode = eCanvasMode.Select;
                            SendEventCreatedEndNewObj(null);
                            CreateNewItem = null;
                            SendEventViewModeChanged(eCanvasMode.Polygon, eCanvasMode.Select);
                            return;
                        }

                        SelectedObjs.AddTail(CreateNewItem);

                        ObjectManager.PushCommandSetInsert(EditLayer, CreateNewItem);

                        FinishObjCreating(CreateNewItem);

                        _canvasMode = eCanvasMode.Select;

                        SendEventCreatedEndNewObj(CreateNewItem);

                        CreateNewItem = null;

                        SendEventViewModeChanged(eCanvasMode.Polygon, eCanvasMode.Select);
                    }

                    _prevPt.X = _currentPt.X;
                    _prevPt.Y = _currentPt.Y;

                    _prevGp.x = _currentGp.x;
                    _prevGp.y = _currentGp.y;
                }
            }
            else if (e.RoutedEvent.Name == "PreviewMouseMove")
            {
                if (CreateNewItem != null)
                {
                    if (Keyboard.Modifiers == ModifierKeys.Control)
                    {
                        if (Math.Abs(_prevGp.x - _currentGp.x) > Math.Abs(_prevGp.y - _currentGp.y))
                            _currentGp.y = _prevGp.y;
                        else
                            _currentGp.x = _prevGp.x;
                    }

                    // As with the polyline, the last shape point doubles as the index of the
                    // vertex that tracks the cursor.
                    int count = ((Polygon)((NanPolygon)CreateNewItem).ShapeObj).Points.Count;
                    if (count > 0)
                    {
                        ((NanPolygon)CreateNewItem).SetVertex(count - 1, _currentGp);

                        Point p = CanvasArgs.WorldToScreen(_currentGp);
                        CanvasDrawing.SetChildPoint(CreateNewItem, count - 1, p);
                    }
                }
            }

            HandleMousePostGeneralMessage(e);
        }

        /// <summary>
        /// Distance-measure tool: it works like the polyline, but vertex counts come from its
        /// NPolyline, it redraws after the first two vertices, and each move also redraws its
        /// NText.
        /// </summary>
        private void HandleMouseMeasureDistMessage(MouseEventArgs e)
        {
            _currentPt = e.GetPosition(canvasBack);
            _currentGp = CanvasArgs.ScreenToWorld(_currentPt);

            if (e.RoutedEvent.Name == "PreviewMouseDown")
            {
                TextEndEditMode();

                if (((MouseButtonEventArgs)e).ChangedButton == System.Windows.Input.MouseButton.Left)
                {
                    SelectNone();

                    if (CreateNewItem == null)
                    {
                        NanMeasureDist polygon = ObjectManager.CreateNewMeasureDist();
                        if (polygon == null) return;

                        SendEventCreatedStartNewObj(polygon);

                        CanvasDrawing.AddChild(polygon);

                        if (_prevPt.X != _currentPt.X || _prevPt.Y != _currentPt.Y)
                        {
                            polygon.AddVertex(_currentGp);
                            CanvasDrawing.AddChildPoint(polygon, _currentPt);

                            polygon.AddVertex(_currentGp);
                            CanvasDrawing.AddChildPoint(polygon, _currentPt);

                            // A redraw right away shows the new measurement before any mouse move.
                            CanvasDrawing.DrawChild(polygon); 
                        }

                        CreateNewItem = polygon; // 처리된 객체 할당
                    }
                    else
                    {
                        if (_prevPt.X != _currentPt.X || _prevPt.Y != _currentPt.Y)
                        {
                            ((NanMeasureDist)CreateNewItem).AddVertex(_currentGp);
                            CanvasDrawing.AddChildPoint(CreateNewItem, _currentPt);
                        }
                    }

                    if (CreateNewItem != null && ((MouseButtonEventArgs)e).ClickCount == 2)
                    {
                        if (CreateNewItem == null) return;

                        // The count comes from the inner NPolyline's shape points, and the
                        // trailing cursor vertex is removed through the measure object.
                        int count = ((Polyline)((NanMeasureDist)CreateNewItem).NPolyline.ShapeObj).Points.Count;

                        ((NanMeasureDist)CreateNewItem).RemoveVertexAt(count - 1);
                        CanvasDrawing.RemoveChildPointAt(CreateNewItem, count - 1);

                        // A measurement left with fewer than two vertices is discarded and the
                        // tool returns to Select.
                        if (((NanMeasureDist)CreateNewItem).NPolyline.Vertices.Count < 2)
                        {
                            CanvasDrawing.DeleteChild(CreateNewItem);
                            _canvasMode = eCanvasMode.Select;
                            SendEventCreatedEndNewObj(null);
                            CreateNewItem = null;
                            SendEventViewModeChanged(eCanvasMode.MeasureDist, eCanvasMode.Select);
                            return;
                        }                        

                        SelectedObjs.AddTail(CreateNewItem);

                        ObjectManager.PushCommandSetInsert(EditLayer, CreateNewItem);

                        FinishObjCreating(CreateNewItem);

                        _canvasMode = eCanvasMode.Select;

                        SendEventCreatedEndNewObj(CreateNewItem);

                        CreateNewItem = null;

                        SendEventViewModeChanged(eCanvasMode.MeasureDist, eCanvasMode.Select);
                    }

                    _prevPt.X = _currentPt.X;
                    _prevPt.Y = _currentPt.Y;

                    _prevGp.x = _currentGp.x;
                    _prevGp.y = _currentGp.y;
                }
            }
            else if (e.RoutedEvent.Name == "PreviewMouseMove")
            {
                if (CreateNewItem != null)
                {
                    if (Keyboard.Modifiers == ModifierKeys.Control)
                    {
                        if (Math.Abs(_prevGp.x - _currentGp.x) > Math.Abs(_prevGp.y - _currentGp.y))
                            _currentGp.y = _prevGp.y;
                        else
                            _currentGp.x = _prevGp.x;
                    }

                    // Only the last vertex follows the cursor; the Ctrl snap above applies first.
                    int count = ((Polyline)((NanMeasureDist)CreateNewItem).NPolyline.ShapeObj).Points.Count;
                    if (count > 0)
                    {
                        ((NanMeasureDist)CreateNewItem).SetVertex(count - 1, _currentGp);

                        Point p = CanvasArgs.WorldToScreen(_currentGp);
                        CanvasDrawing.SetChildPoint(CreateNewItem, count - 1, p);

                        // The text is redrawn after each move, so the shown value follows the
                        // moving vertex.
                        CanvasDrawing.DrawChild((NanObj)((NanMeasureDist)CreateNewItem).NText);
                    }
                }
            }
            
            // As in the other tools, this is skipped whenever a branch above returns early.
            HandleMousePostGeneralMessage(e);
        }
        #endregion
    }
}
