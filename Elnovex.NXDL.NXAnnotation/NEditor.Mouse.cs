/*
 * Routes the editor's mouse input and screen refreshes. Handlers on canvasCtrl, canvasRect and
 * canvasBack all funnel into HandleMouseMessage, which dispatches on _canvasMode to per-mode
 * handlers; HandleMousePostGeneralMessage adds right-button panning and a left-drag rubber-band
 * rectangle. Text editing switches input between the overlay canvases and the text object's
 * RichTextBox, and wraps each edit in ObjectManager StartModify/EndModify so one undo step records
 * it. Image refreshes and enhancement refreshes add numbered NDrawTask entries to two separate
 * queues; starting one worker path first aborts the other. Cursor helpers pick resize, move or
 * rotate cursors from the hit flag and the object's rotation angle.
 */
using System;
using System.Linq;
using System.Collections.Concurrent;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.IO;
using Elnovex.NXDL.NXAnnotation.NIO;
using Elnovex.NXDL.NXAnnotation.NAnnotation;

namespace Elnovex.NXDL.NXAnnotation
{
    /// <summary>
    /// 標註編輯器
    /// </summary>
    public partial class NEditor : UserControl
    {
        /// <summary>
        /// 啟動文字編輯模式
        /// </summary>
        private void TextBeginEditMode()
        {
            bool bFinish = false;
            // Text editing only starts with exactly one selected object; with zero or several
            // selected, bFinish stays false and the overlays stay active.
            if (this.SelectedObjs.Count == 1)
            {
                NanObj pObj = this.SelectedObjs[0];
                NanObj pParentObj = null;
                // An ExplainLineTextBox holds its text in NText, so editing targets that inner
                // text while the outer object is kept as the parent for undo.
                if (pObj != null && pObj.Type == eAnnType.ExplainLineTextBox)
                {
                    pObj = ((NanExplainLineTextBox)pObj).NText;
                    pParentObj = this.SelectedObjs[0];
                }
                // Any other object type, or an ExplainLineTextBox whose NText is not FigureText,
                // leaves bFinish false and falls through to normal operation.
                if (pObj != null && pObj.Type == eAnnType.FigureText)
                {
                    if (((NanFigureText)pObj).IsEditable == true)
                    {
                        // 啟動文字編輯功能
                        bFinish = true;
                        // bFinish is already true here, so a text object that is already in edit
                        // mode still gets the overlays hidden below, but no second undo snapshot
                        // is taken.
                        if (((NanFigureText)pObj).InEditMode == false)
                        {
                            // The snapshot is taken before BeginEditMode so it holds the text as
                            // it was; for an ExplainLineTextBox the whole parent is recorded so
                            // undo restores the compound object.
                            this.ObjectManager.StartModify();
                            if (pParentObj == null)
                                this.ObjectManager.RegisterObjBeforeModify(pObj);
                            else
                                this.ObjectManager.RegisterObjBeforeModify(pParentObj);

                            ((NanFigureText)pObj).PrevText = ((NanFigureText)pObj).GetText();
                            ((NanFigureText)pObj).BeginEditMode();
                            // The null check on ContextMenu means the menu and its Opening/Closing
                            // handlers are attached at most once per text box, so repeated edit
                            // sessions do not subscribe the handlers again. Auto-size text gets no
                            // custom menu.
                            if (((NanFigureText)pObj).IsAutoSize == false &&
                                ((NanFigureText)pObj).RtbTextBox.ContextMenu == null)
                            {
                                ((NanFigureText)pObj).RtbTextBox.ContextMenu = _contextMenuRTB;
                                ((NanFigureText)pObj).RtbTextBox.ContextMenuOpening +=
                                    new ContextMenuEventHandler(RtbTextBox_ContextMenuOpening);
                                ((NanFigureText)pObj).RtbTextBox.ContextMenuClosing +=
                                    new ContextMenuEventHandler(RtbTextBox_ContextMenuClosing);
                            }
                        }
                    }
                }
            }

            // Focusable is set before Focus because WPF only moves keyboard focus to a visible,
            // focusable element; the overlays must be visible first for the focus call to succeed.
            if (bFinish == false)
            {
                // 啟動一般操作功能
                this.canvasCtrl.Visibility = Visibility.Visible;
                this.canvasCtrl.Focusable = true;
                this.canvasCtrl.Focus();
                this.canvasRect.Visibility = Visibility.Visible;
                this.canvasRect.Focusable = true;
            }
            else
            {
                // 結束一般操作功能
                this.canvasCtrl.Focusable = false;
                // Hiding and unfocusing both overlay canvases stops them from taking mouse and
                // keyboard input meant for the RichTextBox during editing.
                this.canvasCtrl.Visibility = Visibility.Hidden;
                this.canvasRect.Focusable = false;
                this.canvasRect.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// 結束文字編輯模式
        /// </summary>
        private void TextEndEditMode()
        {
            // 啟動一般操作功能
            this.canvasCtrl.Visibility = Visibility.Visible;
            // The overlays are restored before the text object is closed, so normal mouse handling
            // is back even when no text object was in edit mode.
            this.canvasCtrl.Focusable = true;
            this.canvasCtrl.Focus();
            this.canvasRect.Visibility = Visibility.Visible;
            this.canvasRect.Focusable = true;

            // 結束文字編輯功能
            if (this.SelectedObjs.Count == 1)
            {
                // The same unwrapping as in TextBeginEditMode is needed so the end step matches
                // the object and parent that were registered at the start.
                NanObj pObj = this.SelectedObjs[0];
                NanObj pParentObj = null;
                if (pObj != null && pObj.Type == eAnnType.ExplainLineTextBox)
                {
                    pObj = ((NanExplainLineTextBox)pObj).NText;
                    pParentObj = this.SelectedObjs[0];
                }
                if (pObj != null && pObj.Type == eAnnType.FigureText)
                {
                    if (((NanFigureText)pObj).IsEditable == true &&
                        ((NanFigureText)pObj).InEditMode == true)
                    {
                        // Auto-size text recalculates its bounds from the edited content before
                        // EndEditMode, so the object's frame fits the new text.
                        if (((NanFigureText)pObj).IsAutoSize == true)
                            ((NanFigureText)pObj).CalcBoundAutoSize();

                        ((NanFigureText)pObj).EndEditMode();

                        if (this.ObjectManager.CommandSet != null)
                        {
                            // When the text did not change, the pending snapshot is dropped, so no
                            // empty undo step is recorded; otherwise the after-state is registered
                            // against the same object that got the before-state.
                            if (((NanFigureText)pObj).PrevText == ((NanFigureText)pObj).GetText())
                                this.ObjectManager.UnRegisterObjBeforeModify();
                            else if (pParentObj == null)
                                this.ObjectManager.RegisterObjAfterModify(pObj);
                            else
                                this.ObjectManager.RegisterObjAfterModify(pParentObj);

                            // EndModify closes the block opened by StartModify and is only reached
                            // when CommandSet is not null.
                            this.ObjectManager.EndModify();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Unselect all of objects
        /// </summary>
        public void SelectNone()
        {
            this.SelectedObjs.RemoveObjAll();
        }

        /// <summary>
        /// Select all of objects
        /// </summary>
        public void SelectAll()
        {
            // In None mode there is nothing to act on, so the call leaves the current selection
            // unchanged.
            if (this._canvasMode == eCanvasMode.None) return;

            // Clearing first means each object is added once, even if some were already selected.
            this.SelectedObjs.RemoveObjAll();
            for (int i = 0; i < this.EditLayer.Count; i++)
            {
                NanObj pObj = this.EditLayer[i];
                // Null entries and the object named TemplateBoundaryName are skipped, so the
                // template boundary is never part of a select-all.
                if (pObj is null || pObj.Name == TemplateBoundaryName)
                    continue;

                this.SelectedObjs.AddTail(pObj);
            }
        }

        /// <summary>
        /// 畫面更新
        /// </summary>
        private void RefreshVector(bool bDoClear = true)
        {
            // With bDoClear true the whole drawing is rebuilt through Update; with false only the
            // EditLayer children are redrawn onto the current drawing, which is the cheaper path
            // used while panning.
            if (bDoClear)
                this.CanvasDrawing.Update();
            else
                this.CanvasDrawing.DrawChild(this.EditLayer);
            this.SelectedObjs.DrawCtrlPoints(bDoClear);
        }

        /// <summary>
        /// 強迫訊息
        /// </summary>
        private void RefreshImage()
        {
            // Without an input image there is nothing to render, so no thread is started and no
            // task is queued.
            if (this.CanvasInputFile is null) return;
            if (CanvasInputFile.ImgFile is null) return;

            // The image path and the enhancement path do not run together: starting the image
            // thread first aborts the enhancement thread.
            if (this._isStartThread == false)
            {
                this.AbortThreadBCC();
                this.StartThread();
            }

            // Each request gets the current _taskID and the counter then advances, so IDs rise in
            // queue order; for example _taskID 7 queues task 7 and leaves the field at 8.
            NDrawTask pTask = new NDrawTask();
            pTask.ID = this._taskID;
            this._taskID++;
            this._queueTask.Enqueue(pTask);
        }

        /// <summary>
        /// 畫面更新(影像+向量)
        /// </summary>
        private void RefreshScreen()
        {
            this.RefreshImage();
            // false redraws the vector layer without a full clear, after the image request has
            // been queued.
            this.RefreshVector(false);
        }

        /// <summary>
        /// 更新 Enhance
        /// </summary>
        public void UpdateImageEnhance()
        {
            if (this.CanvasInputFile is null) return;
            if (CanvasInputFile.ImgFile is null) return;

            // Mirror of RefreshImage with its own flag, queue and counter; here the image thread
            // is aborted so enhancement work takes priority.
            if (this._isStartThreadBCC == false)
            {
                // Enhance 優先：先中斷影像執行緒
                this.AbortThread();
                this.StartThreadBCC();
            }

            NDrawTask pTask = new NDrawTask();
            pTask.ID = this._taskIDBCC;
            this._taskIDBCC++;
            this._queueTaskBCC.Enqueue(pTask);
        }

        /// <summary>
        /// 更新向量
        /// </summary>
        public void UpdateVector()
        {
            // Unlike RefreshVector, this always rebuilds the drawing and calls Update on the
            // selection rather than redrawing its control points.
            this.CanvasDrawing.Update();
            this.SelectedObjs.Update();
        }

        /// <summary>
        /// 更新影像
        /// </summary>
        public void UpdateImage()
        {
            this.RefreshImage();
        }

        /// <summary>
        /// 更新 影像＋向量
        /// </summary>
        public void UpdateCanvas()
        {
            // The image request is queued before the vector layer is rebuilt.
            this.UpdateImage();
            this.UpdateVector();
        }

        /// <summary>
        /// 更新 選取的物件
        /// </summary>
        public void UpdateSelectedObjs()
        {
            // Only the selected objects are redrawn, followed by their control points, which
            // avoids a full layer rebuild after a change limited to the selection.
            this.CanvasDrawing.DrawChild(this.SelectedObjs);
            this.SelectedObjs.DrawCtrlPoints(true);
        }

        /// <summary>
        /// After a new object is finished, only that object is drawn onto the current drawing and
        /// the selection's control points are refreshed.
        /// </summary>
        private void FinishObjCreating(NanObj obj)
        {
            this.CanvasDrawing.DrawChild(obj);
            this.SelectedObjs.DrawCtrlPoints(true);
        }

        /// <summary>
        /// isOne chooses between two cursor tables; in the isOne table a move hit shows a cross
        /// cursor, while in the other table a move hit shows the four-way cursor like the bound
        /// hits.
        /// </summary>
        private void SetMouseCursor(XHitFlag hit, bool isOne)
        {
            if (!isOne)
            {
                if (hit.Flag == eHitFlag.eFlagRotation)
                {
                    // Control-point hits get a cursor oriented to the object's rotation, worked
                    // out in SetScaleCursor.
                    this.SetRotationCursor(hit);
                }
                else if (hit.Flag == eHitFlag.eFlagCtrlPoint1 ||
                         hit.Flag == eHitFlag.eFlagCtrlPoint2 ||
                         hit.Flag == eHitFlag.eFlagCtrlPoint3 ||
                         hit.Flag == eHitFlag.eFlagCtrlPoint4)
                {
                    this.SetScaleCursor(hit, isOne);
                }
                else if (hit.Flag == eHitFlag.eFlagMove ||
                         hit.Flag == eHitFlag.eFlagBound1 ||
                         hit.Flag == eHitFlag.eFlagBound2)
                {
                    this.Cursor = Cursors.SizeAll;
                }
                else
                {
                    this.Cursor = Cursors.Arrow;
                }
            }
            else
            {
                if (hit.Flag == eHitFlag.eFlagMove)
                {
                    this.Cursor = Cursors.Cross;
                }
                else if (hit.Flag == eHitFlag.eFlagRotation)
                {
                    this.SetRotationCursor(hit);
                }
                else if (hit.Flag == eHitFlag.eFlagCtrlPoint1 ||
                         hit.Flag == eHitFlag.eFlagCtrlPoint2 ||
                         hit.Flag == eHitFlag.eFlagCtrlPoint3 ||
                         hit.Flag == eHitFlag.eFlagCtrlPoint4)
                {
                    this.SetScaleCursor(hit, isOne);
                }
                else if (hit.Flag == eHitFlag.eFlagBound1 ||
                         hit.Flag == eHitFlag.eFlagBound2)
                {
                    this.Cursor = Cursors.SizeAll;
                }
                else
                {
                    this.Cursor = Cursors.Arrow;
                }
            }
        }

        /// <summary>
        /// Any flag other than rotation falls back to the arrow, so the method is safe to call with
        /// any hit.
        /// </summary>
        private void SetRotationCursor(XHitFlag hitFlag)
        {
            if (hitFlag.Flag != eHitFlag.eFlagRotation)
            {
                this.Cursor = Cursors.Arrow;
            }
            else
            {
                // The rotation cursor is loaded from a .cur file under the resource path on each
                // call.
                string path = System.IO.Path.Combine(Xfn.GetResourcePath(), @"Canvas\HoverRotation.cur");
                try
                {
                    // The Cursor constructor throws if the file is missing or unreadable; the
                    // catch keeps the arrow instead of letting the exception escape mouse
                    // handling.
                    this.Cursor = new Cursor(path);
                }
                catch (Exception)
                {
                    this.Cursor = Cursors.Arrow;
                }
            }
        }

        private void SetScaleCursor(XHitFlag hitFlag, bool isOne)
        {
            // The check on Count keeps the SelectedObjs[0] access below in range; a hit that is
            // not a control point also gets the arrow.
            if (this.SelectedObjs.Count < 1 ||
                (hitFlag.Flag != eHitFlag.eFlagCtrlPoint1 &&
                 hitFlag.Flag != eHitFlag.eFlagCtrlPoint2 &&
                 hitFlag.Flag != eHitFlag.eFlagCtrlPoint3 &&
                 hitFlag.Flag != eHitFlag.eFlagCtrlPoint4))
            {
                this.Cursor = Cursors.Arrow;
            }
            else
            {
                // Each resize cursor covers a 45-degree band centred on a multiple of 45 degrees,
                // that is, 22.5 degrees on each side.
                double dEpsLimit = 45.0 / 2.0;  // eps limit: -22.5 ~ 22.5
                double dAngle = this.SelectedObjs[0].RotateAngle;
                // When isOne is false and an object was hit, that object's angle is used instead
                // of the first selected object's angle.
                if (isOne == false && this._selHitObj != null)
                {
                    dAngle = this._selHitObj.RotateAngle;
                }
                double dAbsAngle = Math.Abs(dAngle);
                // A zero angle goes to the fixed unrotated mapping below; any other angle is
                // reduced to [0, 360) after taking the absolute value, so 370 and -10 both become
                // 10.
                if (dAbsAngle != 0)
                {
                    dAbsAngle %= 360;

                    // Bands near 0, 180 and 360 (below 22.5, 157.5 to 202.5, and 337.5 up to 360)
                    // keep the unrotated diagonal cursors. Together with the three branches below,
                    // the bands cover the whole range from 0 to 360.
                    if ((0.0 <= dAbsAngle && dAbsAngle < 0 + dEpsLimit) ||
                        (315.0 + dEpsLimit <= dAbsAngle && dAbsAngle < 360.0) ||
                        (180.0 - dEpsLimit <= dAbsAngle && dAbsAngle < 180.0 + dEpsLimit))
                    {
                        if (hitFlag.Flag == eHitFlag.eFlagCtrlPoint3 ||
                            hitFlag.Flag == eHitFlag.eFlagCtrlPoint1)
                        {
                            this.Cursor = Cursors.SizeNWSE;
                        }
                        else if (hitFlag.Flag == eHitFlag.eFlagCtrlPoint4 ||
                                 hitFlag.Flag == eHitFlag.eFlagCtrlPoint2)
                        {
                            this.Cursor = Cursors.SizeNESW;
                        }
                    }
                    else if ((45.0 - dEpsLimit <= dAbsAngle && dAbsAngle < 45.0 + dEpsLimit) ||
                             (225.0 - dEpsLimit <= dAbsAngle && dAbsAngle < 225.0 + dEpsLimit))
                    {
                        if (hitFlag.Flag == eHitFlag.eFlagCtrlPoint3 ||
                            hitFlag.Flag == eHitFlag.eFlagCtrlPoint1)
                        {
                            if (dAngle > 0)
                                this.Cursor = Cursors.SizeWE;
                            else
                                this.Cursor = Cursors.SizeNS;
                        }
                        else if (hitFlag.Flag == eHitFlag.eFlagCtrlPoint4 ||
                                 hitFlag.Flag == eHitFlag.eFlagCtrlPoint2)
                        {
                            if (dAngle > 0)
                                this.Cursor = Cursors.SizeNS;
                            else
                                this.Cursor = Cursors.SizeWE;
                        }
                    }
                    else if ((90.0 - dEpsLimit <= dAbsAngle && dAbsAngle < 90.0 + dEpsLimit) ||
                             (270.0 - dEpsLimit <= dAbsAngle && dAbsAngle < 270.0 + dEpsLimit))
                    {
                        if (hitFlag.Flag == eHitFlag.eFlagCtrlPoint3 ||
                            hitFlag.Flag == eHitFlag.eFlagCtrlPoint1)
                        {
                            this.Cursor = Cursors.SizeNESW;
                        }
                        else if (hitFlag.Flag == eHitFlag.eFlagCtrlPoint4 ||
                                 hitFlag.Flag == eHitFlag.eFlagCtrlPoint2)
                        {
                            this.Cursor = Cursors.SizeNWSE;
                        }
                    }
                    else if ((135.0 - dEpsLimit <= dAbsAngle && dAbsAngle < 135.0 + dEpsLimit) ||
                             (315.0 - dEpsLimit <= dAbsAngle && dAbsAngle < 315.0 + dEpsLimit))
                    {
                        if (hitFlag.Flag == eHitFlag.eFlagCtrlPoint3 ||
                            hitFlag.Flag == eHitFlag.eFlagCtrlPoint1)
                        {
                            if (dAngle > 0)
                                this.Cursor = Cursors.SizeNS;
                            else
                                this.Cursor = Cursors.SizeWE;
                        }
                        else if (hitFlag.Flag == eHitFlag.eFlagCtrlPoint4 ||
                                 hitFlag.Flag == eHitFlag.eFlagCtrlPoint2)
                        {
                            if (dAngle > 0)
                                this.Cursor = Cursors.SizeWE;
                            else
                                this.Cursor = Cursors.SizeNS;
                        }
                    }
                }
                else
                {
                    // With no rotation, points 1 and 3 lie on one diagonal (NWSE) and points 2 and
                    // 4 on the other (NESW).
                    if (hitFlag.Flag == eHitFlag.eFlagCtrlPoint3)
                    {
                        this.Cursor = Cursors.SizeNWSE;
                    }
                    else if (hitFlag.Flag == eHitFlag.eFlagCtrlPoint2)
                    {
                        this.Cursor = Cursors.SizeNESW;
                    }
                    else if (hitFlag.Flag == eHitFlag.eFlagCtrlPoint4)
                    {
                        this.Cursor = Cursors.SizeNESW;
                    }
                    else if (hitFlag.Flag == eHitFlag.eFlagCtrlPoint1)
                    {
                        this.Cursor = Cursors.SizeNWSE;
                    }
                }
            }
        }

        private void HandleMouseMessage(MouseEventArgs e)
        {
            // Several modes share one handler, such as all the rectangle-like shapes or all
            // figure-text variants. A mode that is not listed leaves the event unhandled.
            switch (this._canvasMode)
            {
                case eCanvasMode.None:
                    this.HandleMouseNoneMessage(e);
                    break;
                case eCanvasMode.Select:
                    this.HandleMouseSelectMessage(e);
                    break;
                case eCanvasMode.Point:
                    this.HandleMousePointMessage(e);
                    break;
                case eCanvasMode.Polyline:
                    this.HandleMousePolylineMessage(e);
                    break;
                case eCanvasMode.Polygon:
                    this.HandleMousePolygonMessage(e);
                    break;
                case eCanvasMode.MeasurePoint:
                    this.HandleMouseMeasurePointMessage(e);
                    break;
                case eCanvasMode.MeasureDist:
                    this.HandleMouseMeasureDistMessage(e);
                    break;
                case eCanvasMode.MeasureAngle:
                case eCanvasMode.MeasureHeight:
                    this.HandleMouseMeasureAngleMessage(e);
                    break;
                case eCanvasMode.MeasureArea:
                    this.HandleMouseMeasureAreaMessage(e);
                    break;
                case eCanvasMode.Line:
                case eCanvasMode.ArrowLine:
                    this.HandleMouseLineMessage(e);
                    break;
                case eCanvasMode.Rectangle:
                case eCanvasMode.Parallelogram:
                case eCanvasMode.Trapezoid:
                case eCanvasMode.Diamond:
                case eCanvasMode.Magnifier:
                case eCanvasMode.ExplainLineTextBox:
                case eCanvasMode.Arc:
                    this.HandleMouseRectangleMessage(e);
                    break;
                case eCanvasMode.Ellipse:
                case eCanvasMode.MeasureRadius:
                    this.HandleMouseEllipseMessage(e);
                    break;
                case eCanvasMode.Symbol:
                    this.HandleMouseSymbolMessage(e);
                    break;
                case eCanvasMode.Bitmap:
                case eCanvasMode.ArmyMark:
                    this.HandleMouseBitmapMessage(e);
                    break;
                case eCanvasMode.IndexMap:
                    this.HandleMouseIndexMapMessage(e);
                    break;
                case eCanvasMode.ScaleBar:
                case eCanvasMode.Compass:
                    this.HandleMouseScaleBarMessage(e);
                    break;
                case eCanvasMode.Bspline:
                    this.HandleMouseBsplineMessage(e);
                    break;
                case eCanvasMode.FigureTextRect:
                case eCanvasMode.FigureTextEllipse:
                case eCanvasMode.FigureTextParallelogram:
                case eCanvasMode.FigureTextTrapezoid:
                case eCanvasMode.FigureTextDiamond:
                case eCanvasMode.FigureTextRectA:
                case eCanvasMode.FigureTextEllipseA:
                case eCanvasMode.FigureTextParallelogramA:
                case eCanvasMode.FigureTextTrapezoidA:
                case eCanvasMode.FigureTextDiamondA:
                case eCanvasMode.FigureTextSecret:
                case eCanvasMode.FigureTextTitle:
                    this.HandleMouseFigureTextMessage(e);
                    break;
            }
        }

        private void canvasCtrl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // With AutoFocus off, the canvas takes keyboard focus only when clicked; canvasRect is
            // made focusable at the same time.
            if (this.AutoFocus == false && this.canvasCtrl.IsFocused == false)
            {
                this.canvasCtrl.Focusable = true;
                this.canvasCtrl.Focus();
                this.canvasRect.Focusable = true;
            }
            // Every handler passes its event through the same dispatcher; the receiving handler
            // tells the events apart by RoutedEvent.Name.
            this.HandleMouseMessage(e);
        }

        private void canvasCtrl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.HandleMouseMessage(e);
        }

        private void canvasCtrl_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (this.AutoFocus == false && this.canvasCtrl.IsFocused == false)
            {
                this.canvasCtrl.Focusable = true;
                this.canvasCtrl.Focus();
                this.canvasRect.Focusable = true;
            }
            // Right-button down is forwarded so that HandleMousePostGeneralMessage can start a
            // pan.
            this.HandleMouseMessage(e);
        }

        private void canvasCtrl_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.HandleMouseMessage(e);
        }

        private void canvasCtrl_MouseMove(object sender, MouseEventArgs e)
        {
            // With AutoFocus on, the canvas takes focus as soon as the mouse moves over it, with
            // no click needed.
            if (this.AutoFocus == true && this.canvasCtrl.IsFocused == false)
            {
                this.canvasCtrl.Focusable = true;
                this.canvasCtrl.Focus();
                this.canvasRect.Focusable = true;
            }
            this.HandleMouseMessage(e);
        }

        private void canvasCtrl_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Preview events reach this handler before the bubbling button and move events, so a
            // mode handler can see both for one gesture.
            this.HandleMouseMessage(e);
        }

        private void canvasCtrl_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            this.HandleMouseMessage(e);
        }

        private void canvasCtrl_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            this.HandleMouseMessage(e);
        }
        private void canvasBack_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only left presses on the background are forwarded.
            if (e.ChangedButton == MouseButton.Left)
                this.HandleMouseMessage(e);
        }
        private void canvasCtrl_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this._canvasMode == eCanvasMode.None)
            {
                if (this.canvasRect.Children.Count > 0)
                {
                    var item = this.canvasRect.Children[0];
                }
            }
            return;
        }

        private void canvasRect_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // On canvasRect only left presses are forwarded, and moves below only while the left
            // button is held, which limits it to rubber-band drags; button-up is always forwarded
            // so the capture can be released.
            if (e.ChangedButton == MouseButton.Left)
                this.HandleMouseMessage(e);
        }
        private void canvasRect_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
                this.HandleMouseMessage(e);
        }
        private void canvasRect_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            this.HandleMouseMessage(e);
        }

        private void HandleMouseNoneMessage(MouseEventArgs e)
        {
            // Without the background or control canvas there is no frame for the point conversion,
            // so the event is ignored.
            if (this.canvasBack is null || this.canvasCtrl is null) return;

            this._currentPt = e.GetPosition(this.canvasBack);
            this._currentGp = this.CanvasArgs.ScreenToWorld(this._currentPt);
            // Any input in None mode clears an existing selection before the general handling
            // runs.
            if (this.SelectedObjs.Count > 0) this.SelectNone();

            this.HandleMousePostGeneralMessage(e);
        }

        private void HandleMousePostGeneralMessage(MouseEventArgs e)
        {
            if (this.canvasBack is null || this.canvasCtrl is null) return;

            // _currentPt is in canvasBack screen coordinates and _currentGp is the same point
            // converted to world coordinates through CanvasArgs.
            this._currentPt = e.GetPosition(this.canvasBack);
            this._currentGp = this.CanvasArgs.ScreenToWorld(this._currentPt);

            // Events are told apart by routed event name, so the names compared here must match
            // the events routed through HandleMouseMessage.
            if (e.RoutedEvent.Name == "MouseRightButtonDown")
            {
                // show hand cursor
                this._startPt = this._currentPt;
                this._prevPt = this._currentPt;
                this.Cursor = Cursors.Hand;
                // Capturing the mouse keeps move events coming while a pan drags outside the
                // control, and the capture is what the move branch checks.
                this.canvasCtrl.CaptureMouse();
            }
            else if (e.RoutedEvent.Name == "MouseMove")
            {
                // Each move pans by the offset since the last move, not since the start: prev
                // (100,50) and current (110,45) shift the vectors, the image and the temporary
                // image by (10,-5).
                if (this.canvasCtrl.IsMouseCaptured &&
                    e.RightButton == MouseButtonState.Pressed)
                {
                    // Pan 向量管線
                    this.PanScreen(this._currentPt.X - this._prevPt.X, this._currentPt.Y - this._prevPt.Y);
                    // Pan 影像
                    TranslateTransform tImg = GetTranslateTransform(this.imgCtrlImage);
                    // The image is only translated on screen during the drag; it is re-rendered at
                    // the new position when the right button is released.
                    tImg.X += (this._currentPt.X - this._prevPt.X);
                    tImg.Y += (this._currentPt.Y - this._prevPt.Y);
                    // 暫存影像一起跟著平移
                    TranslateTransform tTmp = GetTranslateTransform(this.imgCtrlTemp);
                    tTmp.X += (this._currentPt.X - this._prevPt.X);
                    tTmp.Y += (this._currentPt.Y - this._prevPt.Y);
                    this.RefreshVector(false);
                    // Updating _prevPt after each step keeps the deltas additive, so the sum of
                    // all steps equals the whole drag.
                    this._prevPt = this._currentPt;
                }
            }
            else if (e.RoutedEvent.Name == "MouseRightButtonUp")
            {
                // show normal cursor
                this.canvasCtrl.ReleaseMouseCapture();
                this.Cursor = Cursors.Arrow;
                this._endPt = this._currentPt;
                if (this.CanvasInputFile is null) return;
                if (CanvasInputFile.ImgFile is null) return;
                // One image refresh after the drag replaces the translated bitmap with a render at
                // the final pan position.
                this.RefreshImage();
            }
            else if (e.RoutedEvent.Name == "PreviewMouseDown")
            {
                // The press point is the fixed corner of the rubber-band rectangle that the move
                // branch draws.
                this._startPt = this._currentPt;
            }
            else if (e.RoutedEvent.Name == "PreviewMouseMove")
            {
                // The rubber band is drawn only in None mode with nothing selected, a left drag in
                // progress, the point moved from where it started, _isLButtonDown set, and at
                // least one child on canvasRect.
                if (this._startPt != this._currentPt &&
                    e.LeftButton == MouseButtonState.Pressed &&
                    this._canvasMode == eCanvasMode.None &&
                    this.SelectedObjs.Count == 0 &&
                    this._isLButtonDown == true &&
                    this.canvasRect.Children.Count > 0)
                {
                    var child = this.canvasRect.Children[0];
                    // The first child of canvasRect is used as the rubber band, and only when it
                    // is a Rectangle.
                    if (child.GetType() == typeof(Rectangle))
                    {
                        // canvasRect captures the mouse so the drag keeps updating when the
                        // pointer leaves it.
                        if (this.canvasRect.IsMouseCaptured == false)
                            this.canvasRect.CaptureMouse();

                        // The corners are put in order so dragging in any direction gives a
                        // positive size: start (200,80) and current (150,120) give left 150, top
                        // 80, width 50, height 40.
                        double x1 = (this._currentPt.X < this._startPt.X) ? this._currentPt.X : this._startPt.X;
                        double y1 = (this._currentPt.Y < this._startPt.Y) ? this._currentPt.Y : this._startPt.Y;
                        double x2 = (this._currentPt.X > this._startPt.X) ? this._currentPt.X : this._startPt.X;
                        double y2 = (this._currentPt.Y > this._startPt.Y) ? this._currentPt.Y : this._startPt.Y;
                        double width = x2 - x1;
                        double height = y2 - y1;
                        if (width < 0) width = 0;
                        if (height < 0) height = 0;

                        (child as Rectangle).Visibility = Visibility.Visible;
                        // Left and top place the rectangle on canvasRect; width and height then
                        // set its size from that corner.
                        Canvas.SetLeft(child as Rectangle, x1);
                        Canvas.SetTop(child as Rectangle, y1);
                        (child as Rectangle).Width = width;
                        (child as Rectangle).Height = height;
                    }
                }
            }
            else if (e.RoutedEvent.Name == "PreviewMouseUp")
            {
                // On release in None mode the rubber band is hidden and canvasRect lets go of the
                // mouse capture so normal hit testing resumes.
                if (this._canvasMode == eCanvasMode.None &&
                    this.canvasRect.Children.Count > 0)
                {
                    this.canvasRect.Children[0].Visibility = Visibility.Hidden;
                    if (this.canvasRect.IsMouseCaptured == true)
                        this.canvasRect.ReleaseMouseCapture();
                }
            }
        }
    }
}
