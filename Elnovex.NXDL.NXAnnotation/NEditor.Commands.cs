/*
 * Exposes the editor's notification events and its editing commands, and wires them to keyboard,
 * menu and rich-text context-menu input. Most commands hand the current selection, SelectedObjs,
 * to ObjectManager, which performs the copy, paste, delete, grouping, z-order, move, undo and
 * property changes. The text context-menu handlers bracket in-place text editing with
 * ObjectManager's StartModify, Register and EndModify calls, using each text object's PrevText as
 * the baseline for deciding whether anything changed. Formatting handlers act only when exactly
 * one FigureText or ExplainLineTextBox object is selected. CreateContextMenuBase assembles menus
 * from shared resource controls, detaching them from any previous menu first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Elnovex.NXDL.NXAnnotation.NAnnotation;
using Color = System.Windows.Media.Color;
using Point = System.Windows.Point;
using Rectangle = System.Windows.Shapes.Rectangle;

namespace Elnovex.NXDL.NXAnnotation
{
    /// <summary>
    /// Editor Control for annotation
    /// </summary>
    public partial class NEditor : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// the event triggered when view mode is changed
        /// </summary>
        public event EventHandler ViewModeChanged;

        /// <summary>
        /// the event triggered when an object is added
        /// </summary>
        /// <remarks>
        /// It is invoked after Mouse.Up
        /// </remarks>
        public event EventHandler CreatedStartNewObj;
        /// <summary>
        /// the event triggered when an object is created
        /// </summary>
        /// <remarks>
        /// It is invoked after Mouse.Up
        /// </remarks>
		public event EventHandler CreatedEndNewObj;
        /// <summary>
        /// the event invoked after Draw()
        /// </summary>
        public event EventHandler DrawEnd;

        /// <summary>
        /// ViewModeChangedイベントの送信
        /// </summary>
        /// <param name="prevMode"></param>
        /// <param name="currMode"></param>
        protected void SendEventViewModeChanged(eCanvasMode prevMode, eCanvasMode currMode)
        {
            // The event is raised only when it has subscribers; handlers receive an
            // NCanvasModeChangedEventArgs typed as EventArgs and must cast it to read PrevMode and
            // CurrMode.
            if (ViewModeChanged != null)
            {
                var e = new NCanvasModeChangedEventArgs();
                e.PrevMode = prevMode;
                e.CurrMode = currMode;
                ViewModeChanged(this, e);
            }
        }

        /// <summary>
        /// send event of added a new object
        /// </summary>
        /// <param name="obj"></param>
		protected void SendEventCreatedStartNewObj(NanObj obj)
		{
			// Subscribers get an NCreatedNewObjEventArgs whose Obj is the object passed in, which
			// may be null if the caller passes null.
			if (CreatedStartNewObj != null) {
				var e = new NCreatedNewObjEventArgs();
				e.Obj = obj;
				CreatedStartNewObj(this, e);
			}
		}

        /// <summary>
        /// send event of created a new object
        /// </summary>
        /// <param name="obj"></param>
		protected void SendEventCreatedEndNewObj(NanObj obj)
		{
			// Same pattern as the start event, with its own event, so listeners can tell the start
			// of creation from its end.
			if (CreatedEndNewObj != null) {
				var e = new NCreatedNewObjEventArgs();
				e.Obj = obj;
				CreatedEndNewObj(this, e);
			}
		}

        /// <summary>
        /// send event DrawEnd
        /// </summary>
		protected void SendEventDrawEnd()
		{
			// DrawEnd carries no data, so a fresh empty EventArgs is sent.
			if (DrawEnd != null) {
				DrawEnd(this, new EventArgs());
			}
		}

        /// <summary>
        /// コピー
        /// </summary>
        public void Copy()
        {
            // ObjectManager.Copy is only reached with at least one selected object, so an empty
            // selection makes Copy a no-op here.
            if (SelectedObjs.Count > 0)
                ObjectManager.Copy(SelectedObjs);
        }

        /// <summary>
        /// 切り取り
        /// </summary>
        public void Cut()
        {
            // Unlike Copy, Cut has no count guard and passes the selection as is, leaving the
            // empty case to ObjectManager.Cut.
            ObjectManager.Cut(SelectedObjs);
        }

        /// <summary>
        /// 貼り付け
        /// </summary>
        public void Paste()
        {
            //選択を解除
            this.SelectNone();

            // The selection was cleared just above, and that same SelectedObjs list is handed to
            // ObjectManager.Paste below.
            if (ObjectManager.ClipboardObj.Count > 0)
            {
                double x, y;
                //開始座標
                x = y = 0;
                // Two screen points 10 pixels apart on each axis are mapped to world coordinates,
                // so the paste offset is 10 screen pixels expressed in world units at the current
                // zoom.
                CanvasArgs.ScreenToWorld(ref x, ref y);

                //終了座標
                double x1, y1;
                x1 = y1 = 10;
                CanvasArgs.ScreenToWorld(ref x1, ref y1);

                double moveX = x1 - x;
                // The Y difference is taken in the opposite order (y - y1) from the X difference
                // (x1 - x); reversing either one flips the direction of the paste offset on that
                // axis.
                double moveY = y - y1;

                ObjectManager.Paste(moveX, moveY, SelectedObjs, this.EditLayer);
            }
        }

        /// <summary>
        /// 削除
        /// </summary>
        public void Delete()
        {
            NList<NanObj> nanObjSelected = SelectedObjs;    //Copy value
            // Passing the local by ref means any reassignment ObjectManager.Delete makes lands in
            // nanObjSelected, not in SelectedObjs itself.
            ObjectManager.Delete(ref nanObjSelected);
        }

        /// <summary>
        /// グループ化
        /// </summary>
        public void Group()
        {
            ObjectManager.Group(SelectedObjs);
        }

        /// <summary>
        /// グループ解除
        /// </summary>
        public bool UnGroup()
        {
            // The success flag from ObjectManager.UnGroup is passed back to the caller; the
            // context-menu handler below ignores it.
            return ObjectManager.UnGroup(SelectedObjs);
        }

        /// <summary>
        /// 最前面へ移動
        /// </summary>
        public void MoveToFrontmost()
        {
            // The four z-order commands all pass the whole selection and differ only in which
            // ObjectManager method they call.
            ObjectManager.MoveToFrontmost(SelectedObjs);
        }

        /// <summary>
        /// 前面へ移動
        /// </summary>
        public void MoveToFront()
        {
            ObjectManager.MoveToFront(SelectedObjs);
        }

        /// <summary>
        /// ――最背面へ移動
        /// </summary>
        public void MoveToRearmost()
        {
            ObjectManager.MoveToRearmost(SelectedObjs);
        }

        /// <summary>
        /// ――背面へ移動
        /// </summary>
        public void MoveToRear()
        {
            ObjectManager.MoveToRear(SelectedObjs);
        }

        /// <summary>
        /// 左へ移動
        /// </summary>
        public void Left()
        {
            // MoveFactor is a step in screen pixels. Holding Ctrl alone divides it by 5 for a
            // finer nudge; the test is an exact match, so Ctrl+Shift keeps the full step. For
            // example, MoveFactor 10 with Ctrl gives 2 pixels, which at 0.5 world units per pixel
            // becomes 1 world unit.
            double moveFactor = MoveFactor;
            if (System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Control)
            {
                moveFactor = moveFactor / 5;
            }

            // The horizontal world-per-screen factor is used for every direction, including Up and
            // Down.
            moveFactor = moveFactor * CanvasArgs.GetWorldPerScreenX();

            if (SelectedObjs.Count > 0)
            {
                // The order is: shift the selected objects, recompute the edit layer's range from
                // their new positions, report the move to ObjectManager, then redraw only the
                // selection.
                SelectedObjs.Left(moveFactor);
                EditLayer.CalcRange();
                // ObjectManager.MoveObjs gets +moveFactor on X here, while Right passes
                // -moveFactor, Up passes -moveFactor on Y and Down passes +moveFactor on Y; keep
                // these signs paired with the SelectedObjs call in each method.
                ObjectManager.MoveObjs(SelectedObjs, moveFactor, 0);

                CanvasDrawing.DrawChild(SelectedObjs);
            }
        }

        /// <summary>
        /// 右へ移動
        /// </summary>
        public void Right()
        {
            // Same step computation as Left, with Ctrl reducing it to a fifth.
            double moveFactor = MoveFactor;
            if (System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Control)
            {
                moveFactor = moveFactor / 5;
            }

            moveFactor = moveFactor * CanvasArgs.GetWorldPerScreenX();

            if (SelectedObjs.Count > 0)
            {
                SelectedObjs.Right(moveFactor);
                EditLayer.CalcRange();
                ObjectManager.MoveObjs(SelectedObjs, -moveFactor, 0);

                CanvasDrawing.DrawChild(SelectedObjs);
            }
        }

        /// <summary>
        /// 上へ移動
        /// </summary>
        public void Up()
        {
            // Same step computation as Left, still scaled by the horizontal world-per-screen
            // factor.
            double moveFactor = MoveFactor;
            if (System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Control)
            {
                moveFactor = moveFactor / 5;
            }

            moveFactor = moveFactor * CanvasArgs.GetWorldPerScreenX();

            if (SelectedObjs.Count > 0)
            {
                SelectedObjs.Up(moveFactor);
                EditLayer.CalcRange();
                ObjectManager.MoveObjs(SelectedObjs, 0, -moveFactor);

                CanvasDrawing.DrawChild(SelectedObjs);
            }
        }

        /// <summary>
        /// 下へ移動
        /// </summary>
        public void Down()
        {
            // Same step computation as Left, still scaled by the horizontal world-per-screen
            // factor.
            double moveFactor = MoveFactor;
            if (System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Control)
            {
                moveFactor = moveFactor / 5;
            }

            moveFactor = moveFactor * CanvasArgs.GetWorldPerScreenX();

            if (SelectedObjs.Count > 0)
            {
                SelectedObjs.Down(moveFactor);
                EditLayer.CalcRange();
                ObjectManager.MoveObjs(SelectedObjs, 0, moveFactor);

                CanvasDrawing.DrawChild(SelectedObjs);
            }
        }

        /// <summary>
        /// 取り消し処理
        /// </summary>
        public void Undo()
        {
            NList<NanObj> nanObjSelected = SelectedObjs;    //Copy value
            // As in Delete, a reassignment made by ObjectManager.Undo through the ref parameter
            // only affects this local.
            ObjectManager.Undo(ref nanObjSelected);
        }

        /// <summary>
        /// やり直し処理
        /// </summary>
        public void Redo()
        {
            NList<NanObj> nanObjSelected = SelectedObjs;    //Copy value
            // As in Undo, ObjectManager.Redo works through a ref to a local rather than to
            // SelectedObjs.
            ObjectManager.Redo(ref nanObjSelected);
        }

        private void RtbTextBox_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            RichTextBox rtb = sender as RichTextBox;
            if (rtb == null)
            {
                return;
            }

            if (rtb.Tag == null)
                return;
            // The check compares the runtime type's simple name, so a subclass of NShapeTag with a
            // different name is rejected here.
            if (rtb.Tag.GetType().Name != "NShapeTag")
                return;

            Elnovex.NXDL.NXAnnotation.NAnnotation.NanObj nanObj = ((NShapeTag)rtb.Tag).parent;
            if (nanObj == null)
                return;

            if (nanObj.Type != Elnovex.NXDL.NXAnnotation.NAnnotation.eAnnType.FigureText)
                return;

            // For explanation-line text, the undo record is registered against the owning parent
            // object instead of the text itself.
            NanObj parentObj = null;
            if (Nan.IsExplainLineText(nanObj))
            {
                parentObj = ((NanFigureText)nanObj).ParentObj;
            }
            // This closes the modify session that RtbTextBox_ContextMenuClosing opens. If the text
            // still equals PrevText, the before-state registration is withdrawn; otherwise the
            // after-state is registered. With no CommandSet, the whole step is skipped.
            if (ObjectManager.CommandSet != null)
            {
                if (((NanFigureText)nanObj).GetText() == ((NanFigureText)nanObj).PrevText)
                {
                    ObjectManager.UnRegisterObjBeforeModify();
                }
                else
                {
                    if (parentObj == null)
                    {
                        ObjectManager.RegisterObjAfterModify(nanObj);
                    }
                    else
                    {
                        ObjectManager.RegisterObjAfterModify(parentObj);
                    }
                }
                // The session is ended before any menu work, so it is ended even if the method
                // returns early below because the selection end is missing.
                ObjectManager.EndModify();
            }

            // get a menu
            System.Windows.Controls.ContextMenu cm = rtb.ContextMenu;
            // The menu is placed relative to the text box, with its offsets computed from the
            // selection end below.
            cm.PlacementTarget = rtb;
            cm.Placement = System.Windows.Controls.Primitives.PlacementMode.RelativePoint;

            // ビュー座標を取得
            TextPointer end = rtb.Selection.End;
            if (end == null)
                return;
            Rect rectEnd = end.GetCharacterRect(LogicalDirection.Forward);
            // ビュー座標フォント終了座標とコンテキストメニューの座標を調整する
            cm.HorizontalOffset = rectEnd.X - e.CursorLeft;
            // Offsets are the selection end's character rectangle minus the cursor position; for
            // example, a selection end at X 120 with the cursor at X 40 gives a HorizontalOffset
            // of 80.
            cm.VerticalOffset = rectEnd.Y - e.CursorTop;

            // items of the menu in their fixed order
            MenuItem menuBold = cm.Items[0] as MenuItem;
            // The menu layout must keep these exact positions (indices 4 and 8 are not read);
            // moving an item makes its 'as' cast yield null, and the property assignments below
            // would then throw.
            MenuItem menuItalic = cm.Items[1] as MenuItem;
            MenuItem menuUnderline = cm.Items[2] as MenuItem;
            MenuItem menuStrikethrough = cm.Items[3] as MenuItem;
            MenuItem menuAlignLeft = cm.Items[5] as MenuItem;
            MenuItem menuAlignCenter = cm.Items[6] as MenuItem;
            MenuItem menuAlignRight = cm.Items[7] as MenuItem;
            ComboBox cmbFontName = cm.Items[9] as ComboBox;
            ComboBox cmbFontSizeList = cm.Items[10] as ComboBox;
            Button btnFontColor = cm.Items[11] as Button;
            ComboBox cmbOpacity = cm.Items[12] as ComboBox;
            MenuItem menuPattern = cm.Items[13] as MenuItem;
            Button btnPatternForeColor = menuPattern.Items[0] as Button;
            Button btnPatternBackColor = menuPattern.Items[1] as Button;

            // The font list is reassigned on every opening, so changes to _fontNames appear the
            // next time the menu opens.
            cmbFontName.ItemsSource = _fontNames;
            // Type was already required to be FigureText above, so this block always runs. The
            // 'as' cast returns without opening the menu if the parent is not a NanFigureText.
            if (nanObj.Type == Elnovex.NXDL.NXAnnotation.NAnnotation.eAnnType.FigureText)
            {
                NanFigureText nanFigureText = ((NShapeTag)rtb.Tag).parent as NanFigureText;
                if (nanFigureText == null)
                    return;

                var fontFamilyName = nanFigureText.GetSelectionFontFamilyName();
                if (!string.IsNullOrEmpty(fontFamilyName))
                {
                    cmbFontName.SelectedItem = fontFamilyName;
                }
                else
                {
                    // A null or empty family name clears the combo with index -1 rather than
                    // leaving the previous opening's value selected.
                    cmbFontName.SelectedIndex = -1;
                }

                ComboSizeSelect(cmbFontSizeList, _fontSizes, nanFigureText.GetSelectionFontSize(), true);

                double prevAlpha = 0.0;
                bool ret = nanFigureText.GetSelectionFontSolidOpacity(out prevAlpha);
                // The stored opacity is a fraction and the combo lists percentages, so it is
                // scaled by 100 and rounded; for example, 0.456 becomes 45.6 and then 46. ret
                // tells ComboSizeSelect whether the value was obtained at all.
                prevAlpha = Math.Round(prevAlpha * 100);

                ComboSizeSelect(cmbOpacity, _opacities, prevAlpha, ret);

                Color fontColor;
                if (nanFigureText.GetSelectionFontColor(out fontColor))
                {
                    // Swatches are forced to alpha 255 so the button shows the pure color, since
                    // opacity is shown separately in its combo. One font color fills both the font
                    // color and pattern foreground buttons.
                    btnFontColor.Background = new SolidColorBrush(Color.FromArgb(255, fontColor.R, fontColor.G, fontColor.B));
                    btnPatternForeColor.Background = new SolidColorBrush(Color.FromArgb(255, fontColor.R, fontColor.G, fontColor.B));
                }
                // If a getter reports failure, the corresponding button keeps whatever background
                // it had from before.
                if (nanFigureText.GetSelectionFontPatternBackColor(out fontColor))
                {
                    btnPatternBackColor.Background = new SolidColorBrush(Color.FromArgb(255, fontColor.R, fontColor.G, fontColor.B));
                }

                // Check marks mirror the current selection's formatting and paragraph alignment
                // each time the menu opens.
                menuBold.IsChecked = nanFigureText.SelectionIsBold();
                menuItalic.IsChecked = nanFigureText.SelectionIsItalic();
                menuUnderline.IsChecked = nanFigureText.SelectionIsUnderline();
                menuStrikethrough.IsChecked = nanFigureText.SelectionIsStrikethrough();
                menuAlignLeft.IsChecked = nanFigureText.ParagraphIsLeft();
                menuAlignCenter.IsChecked = nanFigureText.ParagraphIsCenter();
                menuAlignRight.IsChecked = nanFigureText.ParagraphIsRight();
            }

            // Make context nav visible
            cm.IsOpen = true;

        }

        private void RtbTextBox_ContextMenuClosing(object sender, ContextMenuEventArgs e)
        {
            // The match holds only while the sender's ToString returns exactly this full type
            // name.
            if (sender != null && sender.ToString() == "Elnovex.NXDL.NXAnnotation.NAnnotation.NRichEditCtrl")
            {
                NanFigureText nanText = null;

                if (((NRichEditCtrl)sender).Tag != null)
                {
                    NShapeTag shapeTag = ((NRichEditCtrl)sender).Tag as NShapeTag;
                    if (shapeTag != null)
                    {
                        nanText = shapeTag.parent as NanFigureText;
                    }
                }
                // Without a text object there is no session to manage; the close is still marked
                // handled.
                if (nanText == null)
                {
                    e.Handled = true;
                    return;
                }

				NanObj parentObj = null;
				if (Nan.IsExplainLineText(nanText))
				{
					parentObj = nanText.ParentObj;
				}
				// With a CommandSet, the session is closed the same way the opening handler closes
				// it, and a new one is started right away. This leaves a session open after every
				// close, for the next opening to finish.
				if (ObjectManager.CommandSet != null)
				{
					if (nanText.PrevText == nanText.GetText())
					{
						ObjectManager.UnRegisterObjBeforeModify();
					}
					else
					{
						if (parentObj == null)
						{
							ObjectManager.RegisterObjAfterModify(nanText);
						}
						else
						{
							ObjectManager.RegisterObjAfterModify(parentObj);
						}
					}
					ObjectManager.EndModify();

					ObjectManager.StartModify();
					if (parentObj == null)
						ObjectManager.RegisterObjBeforeModify(nanText);
					else
						ObjectManager.RegisterObjBeforeModify(parentObj);
					// PrevText is reset to the current text so the next comparison only counts
					// edits made after this menu closed.
					nanText.PrevText = nanText.GetText();
				}
				else
				{
					// Without a CommandSet, only a new session is started; there is no open one to
					// close.
					ObjectManager.StartModify();
					if (parentObj == null)
					{
						ObjectManager.RegisterObjBeforeModify(nanText);
					}
					else
					{
						ObjectManager.RegisterObjBeforeModify(parentObj);
					}
					nanText.PrevText = nanText.GetText();
				}
			}
            // Every path through this method marks the closing event handled.
            e.Handled = true;
        }

        /// <summary>
        ///  Menu bold , italic ,underline Event Handling
        ///  menu align left , center , right Event Handling
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void menuItemClick(object sender, RoutedEventArgs e)
        {
            // Formatting applies only when a single object of one of the two text types is
            // selected; otherwise the click does nothing.
            if (SelectedObjs.Count == 1 && (SelectedObjs[0].Type == Elnovex.NXDL.NXAnnotation.NAnnotation.eAnnType.FigureText || SelectedObjs[0].Type == Elnovex.NXDL.NXAnnotation.NAnnotation.eAnnType.ExplainLineTextBox))
            {
                var mbi = e.Source as MenuItem;


                // Branches match the clicked item's Name, so renaming a menu item silently
                // disables its action; each call passes 0 as the value argument.
                if (mbi.Name == "menuBold")
                {
                    ObjectManager.ChangePropertyDirect(SelectedObjs, ePropertyType.PROPERTY_BOLD, 0);
                }
                else if (mbi.Name == "menuItalic")
                {
                    ObjectManager.ChangePropertyDirect(SelectedObjs, ePropertyType.PROPERTY_ITALIC, 0);
                }
                else if (mbi.Name == "menuUnderline")
                {
                    ObjectManager.ChangePropertyDirect(SelectedObjs, ePropertyType.PROPERTY_UNDERLINE, 0);
                }
                else if (mbi.Name == "menuStrikethrough")
                {
                    ObjectManager.ChangePropertyDirect(SelectedObjs, ePropertyType.PROPERTY_STRIKETHROUGH, 0);
                }
                else if (mbi.Name == "menuAlignLeft")
                {
                    ObjectManager.ChangePropertyDirect(SelectedObjs, ePropertyType.PROPERTY_HLEFT, 0);
                }
                else if (mbi.Name == "menuAlignCenter")
                {
                    ObjectManager.ChangePropertyDirect(SelectedObjs, ePropertyType.PROPERTY_HCENTER, 0);
                }
                else if (mbi.Name == "menuAlignRight")
                {
                    ObjectManager.ChangePropertyDirect(SelectedObjs, ePropertyType.PROPERTY_HRIGHT, 0);
                }
            }
        }

        /// <summary>
        ///  Menu fontchange
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cmbFont_DropDownClosed(object sender, EventArgs e)
        {
            ComboBox combobox = sender as ComboBox;
            // The font is applied when the drop-down closes, not on each selection change; closing
            // with nothing selected changes nothing.
            if (combobox == null || combobox.SelectedItem == null)
                return;
            if (SelectedObjs.Count == 1 && (SelectedObjs[0].Type == Elnovex.NXDL.NXAnnotation.NAnnotation.eAnnType.FigureText || SelectedObjs[0].Type == Elnovex.NXDL.NXAnnotation.NAnnotation.eAnnType.ExplainLineTextBox))
            {
                // The selected item is passed as it is, which is an entry from _fontNames.
                ObjectManager.ChangePropertyDirect(SelectedObjs, ePropertyType.PROPERTY_FONTFACE, combobox.SelectedItem);
            }
        }

        /// <summary>
        /// Menu Font Input Change at key return run
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cmbFontSize_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Keys rejected by ValidateTextInputAtSizeComboBox are swallowed before they reach the
            // combo's text.
            if (!ValidateTextInputAtSizeComboBox(e.Key))
            {
                e.Handled = true;
                return;
            }

            if (e.Key == Key.Return)
            {
                var combobox = sender as ComboBox;
                if (combobox != null)
                {
                    double fsize;
                    // Text that is not a number, or is zero or negative, is ignored, and the typed
                    // text stays in the combo.
                    if (!double.TryParse(combobox.Text, out fsize) || fsize <= 0)
                        return;

                    var fsizes = _fontSizes.ToList();
                    // A size not already in the list is inserted and the list re-sorted; for
                    // example, typing 11 into 8, 10, 12 gives 8, 10, 11, 12. The comparison is
                    // exact, so 11 and 11.0 count as the same size.
                    if (!fsizes.Any(s => s == fsize))
                    {
                        fsizes.Add(fsize);
                        _fontSizes = fsizes.OrderBy(s => s).ToArray();
                        combobox.ItemsSource = _fontSizes;
                    }

					// The list is updated even when no matching text object is selected; only the
					// property change depends on the selection.
					if (SelectedObjs.Count == 1 && (SelectedObjs[0].Type == Elnovex.NXDL.NXAnnotation.NAnnotation.eAnnType.FigureText || SelectedObjs[0].Type == Elnovex.NXDL.NXAnnotation.NAnnotation.eAnnType.ExplainLineTextBox))
                    {
						ObjectManager.ChangePropertyDirect(SelectedObjs, ePropertyType.PROPERTY_FONTSIZE, fsize);
					}
                }
            }
        }

        /// <summary>
        /// Menu Font Size change at Selection Changed run
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cmbFontSize_DropDownClosed(object sender, EventArgs e)
        {
            var combobox = sender as ComboBox;
            if (combobox == null || combobox.SelectedItem == null)
                return;

            if (SelectedObjs.Count == 1 && (SelectedObjs[0].Type == Elnovex.NXDL.NXAnnotation.NAnnotation.eAnnType.FigureText ||
									        SelectedObjs[0].Type == Elnovex.NXDL.NXAnnotation.NAnnotation.eAnnType.ExplainLineTextBox)
                                            )
            {
                // Fallbacks: a value of zero or less becomes 1, and an item that cannot convert to
                // double becomes 10.
                double fsize = 1;
                try
                {
                    fsize = Convert.ToDouble(combobox.SelectedItem);
                    if (fsize <= 0)
                        fsize = 1;
                }
                catch (Exception)
                {
                    fsize = 10;
                }
				ObjectManager.ChangePropertyDirect(SelectedObjs, ePropertyType.PROPERTY_FONTSIZE, fsize);
			}
        }

        #region Menu Color Pallet
        /// <summary>
        /// Menu Color Pallet
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnRichTextBoxColor_Click(object sender, RoutedEventArgs e)
        {
            // The check returns early unless exactly one FigureText or ExplainLineTextBox is
            // selected, the same guard the other handlers apply inline.
            if (SelectedObjs.Count != 1 || (SelectedObjs[0].Type != Elnovex.NXDL.NXAnnotation.NAnnotation.eAnnType.FigureText && SelectedObjs[0].Type != Elnovex.NXDL.NXAnnotation.NAnnotation.eAnnType.ExplainLineTextBox))
                return;

            Button btn;
            if (sender != null)
            {
                btn = sender as Button;
                if (btn == null)
                    return;
            }
            else
            {
                return;
            }


            //掴んだColorを取り出し
            SolidColorBrush colorbrush = btn.Background as SolidColorBrush;
            if (colorbrush == null)
            {
                return;
            }

			// A WinForms ColorDialog is used, so colors are converted between the
			// System.Windows.Media and System.Drawing types on the way in and out.
			using (var dlg = new System.Windows.Forms.ColorDialog())
			{
				dlg.Color = NStaticFun.ConvertToDrawingColor(colorbrush.Color);
				dlg.FullOpen = true;
				if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
				{
					System.Windows.Media.Color changedColor = NStaticFun.ConvertToMediaColor(dlg.Color);
					// The button's Name selects the property; a button with any other name opens
					// the dialog but applies nothing. The button's own background is not changed
					// here.
					switch (btn.Name)
					{
						case "btnFontColor":
							ObjectManager.ChangePropertyDirect(SelectedObjs, ePropertyType.PROPERTY_FONTCOLOR, changedColor);
							break;
						case "btnPatternForeColor":
							ObjectManager.ChangePropertyDirect(SelectedObjs, ePropertyType.PROPERTY_FONTPATTERN_FORECOLOR, changedColor);
							break;
						case "btnPatternBackColor":
							ObjectManager.ChangePropertyDirect(SelectedObjs, ePropertyType.PROPERTY_FONTPATTERN_BACKCOLOR, changedColor);
							break;
					}
				}
			}
        }
        #endregion

        /// <summary>
        /// 波線塗りつぶしスタイル
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void menuItem_TextFillStyle_Click(object sender, RoutedEventArgs e)
        {
            if (SelectedObjs.Count == 1 && (SelectedObjs[0].Type == Elnovex.NXDL.NXAnnotation.NAnnotation.eAnnType.FigureText || SelectedObjs[0].Type == Elnovex.NXDL.NXAnnotation.NAnnotation.eAnnType.ExplainLineTextBox))
            {
				// Any item whose Name is not listed below falls through to the Solid fill style.
				eFillStyle fillStyle = eFillStyle.Solid;
				string sname = (e.Source as MenuItem).Name;
				if (sname == "menuItem_FBDiagonal")
				{
					fillStyle = eFillStyle.BDiagonal;
				}
				else if (sname == "menuItem_FCross")
				{
					fillStyle = eFillStyle.Cross;
				}
				else if (sname == "menuItem_FDiagCross")
				{
					fillStyle = eFillStyle.DiagCross;
				}
				else if (sname == "menuItem_FFDiagonal")
				{
					fillStyle = eFillStyle.FDiagonal;
				}
				else if (sname == "menuItem_FHorizontal")
				{
					fillStyle = eFillStyle.Horizontal;
				}
				else if (sname == "menuItem_FVertical")
				{
					fillStyle = eFillStyle.Vertical;
				}
				// The fill style is applied and then the selection is redrawn; the existing note
				// says the redraw is what makes the change show.
				ObjectManager.ChangePropertyDirect(SelectedObjs, ePropertyType.PROPERTY_FONTPATTERN_FILLSTYLE, fillStyle);
                //反映するには以下を行う
                CanvasDrawing.DrawChild(SelectedObjs);
            }
        }

        /// <summary>
        ///  Menu Opacity Input Change at key return run
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void menuItem_Opacity_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (!ValidateTextInputAtSizeComboBox(e.Key))
            {
                e.Handled = true;
                return;
            }

            // The numeric keypad's decimal key is blocked so opacity is entered as a whole
            // percent.
            if (e.Key == Key.Decimal)
            {
                e.Handled = true;
                return;
            }

            if (e.Key == Key.Return)
            {
                var combobox = sender as ComboBox;
                if (combobox != null)
                {
                    double percent = 0;
                    // Text is clamped to 1 through 100 and written back to the combo. For example,
                    // 150 or non-numeric text become 100, and 0.5 becomes 1.
                    if (!double.TryParse(combobox.Text, out percent) || percent > 100)
                    {
                        combobox.Text = "100";
                        percent = 100;
                    }
                    else if (percent < 1)
                    {
                        combobox.Text = "1";
                        percent = 1;
                    }

                    float opacity = 100;
                    try
                    {
                        // The value sent is re-read from the combo text and clamped again, so it
                        // is a percentage in 1 through 100, passed as a float.
                        opacity = Convert.ToSingle(combobox.Text);
                        if (opacity < 1)
                            opacity = 1;
                        else if (opacity > 100)
                            opacity = 100;
                    }
                    catch (Exception)
                    {
                        opacity = 100;
                    }
					// The text is normalised even when no matching text object is selected; only
					// the property change depends on the selection.
					if (SelectedObjs.Count == 1 && (SelectedObjs[0].Type == Elnovex.NXDL.NXAnnotation.NAnnotation.eAnnType.FigureText || SelectedObjs[0].Type == Elnovex.NXDL.NXAnnotation.NAnnotation.eAnnType.ExplainLineTextBox))
                    {
						ObjectManager.ChangePropertyDirect(SelectedObjs, ePropertyType.PROPERTY_FONTCOLOROPACITY, opacity);
                        //反映するには以下を行う
                        CanvasDrawing.DrawChild(SelectedObjs);
					}
                }

            }
        }

        /// <summary>
        /// Menu OpacityChange at DropDownClosed run
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void menuItem_Opacity_DropDownClosed(object sender, EventArgs e)
        {
            ComboBox combobox = sender as ComboBox;
            if (combobox == null || combobox.SelectedItem == null)
                return;

            double percent = 100;
            try
            {
                // An item that cannot convert to double falls back to 100 percent.
                percent = Convert.ToDouble(combobox.SelectedItem);
            }
            catch (Exception)
            {
                percent = 100;
            }

            // The same 1 through 100 clamp as the key handler, written back to the combo text.
            if (percent > 100)
            {
                combobox.Text = "100";
                percent = 100;
            }
            else if (percent < 1)
            {
                combobox.Text = "1";
                percent = 1;
            }

            float opacity = 100;
            try
            {
                // As in the key handler, the applied value comes from the combo text, not from the
                // selected item.
                opacity = Convert.ToSingle(combobox.Text);
                if (opacity < 1)
                    opacity = 1;
                else if (opacity > 100)
                    opacity = 100;
            }
            catch (Exception)
            {
                opacity = 100;
            }

            if (SelectedObjs.Count == 1 && (SelectedObjs[0].Type == Elnovex.NXDL.NXAnnotation.NAnnotation.eAnnType.FigureText || SelectedObjs[0].Type == Elnovex.NXDL.NXAnnotation.NAnnotation.eAnnType.ExplainLineTextBox))
            {
                ObjectManager.ChangePropertyDirect(SelectedObjs, ePropertyType.PROPERTY_FONTCOLOROPACITY, opacity);
                //反映するには以下を行う
                CanvasDrawing.DrawChild(SelectedObjs);
            }
        }

        /// <summary>
        /// index return Color in comboBox
        /// </summary>
        /// <param name="combo"></param>
        /// <param name="br"></param>
        private int GetSelectedColorIndexInComboBox(System.Windows.Controls.ComboBox combo, Color br)
        {
            // A linear search over ItemsSource, where each item must be a System.Drawing.Color for
            // the cast to succeed. The index starts at -1 and is incremented before each
            // comparison, so the first item is 0; returns -1 when there is no ItemsSource or no
            // match.
            int index = -1;
            var select = NStaticFun.ConvertToDrawingColor(br);
            if (combo.ItemsSource == null)
                return -1;

            foreach (var c in combo.ItemsSource)
            {
                index++;
                System.Drawing.Color pc = (System.Drawing.Color)c;
                // Alpha is ignored, so two colors that differ only in transparency count as the
                // same entry.
                if (NStaticFun.IsSameExceptAlpha(pc, select))
                {
                    return index;
                }
            }
            return -1;
        }

        /// <summary>
        ///  キーダウンイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void canvasCtrl_KeyDown(object sender, KeyEventArgs e)
        {
            // Shortcuts act only when the canvas control itself has focus; keys pressed while a
            // child such as a text box has focus are left alone.
            if (!this.canvasCtrl.IsFocused)
            {
                return;
            }

            // Modifier tests are exact, so Ctrl+Shift+C, Z or any other letter here triggers
            // nothing.
            if ((e.Key == Key.C) && (Keyboard.Modifiers == ModifierKeys.Control))
            {
                Copy();
            }
            else if ((e.Key == Key.V) && (Keyboard.Modifiers == ModifierKeys.Control))
            {
                Paste();
            }
            else if ((e.Key == Key.X) && (Keyboard.Modifiers == ModifierKeys.Control))
            {
                Cut();
            }
            else if ((e.Key == Key.Z) && (Keyboard.Modifiers == ModifierKeys.Control))
            {
                Undo();
            }
            else if ((e.Key == Key.Y) && (Keyboard.Modifiers == ModifierKeys.Control))
            {
                Redo();
            }
            else if ((e.Key == Key.A) && (Keyboard.Modifiers == ModifierKeys.Control))
            {
                SelectAll();
            }
            else if (e.Key == Key.Delete)
            {
                // Delete fires regardless of modifier keys and, like the Ctrl shortcuts, is not
                // marked handled.
                Delete();
            }
            else if (e.Key == Key.Left)
            {
                Left();
                // Arrow keys are marked handled so they don't also move focus or scroll; Ctrl with
                // an arrow still reaches Left(), which reads the modifier and takes a finer step.
                e.Handled = true;
            }
            else if (e.Key == Key.Right)
            {
                Right();
                e.Handled = true;
            }
            else if (e.Key == Key.Up)
            {
                Up();
                e.Handled = true;
            }
            else if (e.Key == Key.Down)
            {
                Down();
                e.Handled = true;
            }
        }

        void contextMenu_Annotation_Opened(object sender, RoutedEventArgs e)
        {
        }

        void contextMenu_Annotation_Closed(object sender, RoutedEventArgs e)
        {
        }

        void menuItem_First_Click(object sender, RoutedEventArgs e)
        {
            MoveToFrontmost();
        }

        void menuItem_Last_Click(object sender, RoutedEventArgs e)
        {
            MoveToRearmost();
        }

        void menuItem_Front_Click(object sender, RoutedEventArgs e)
        {
            MoveToFront();
        }

        void menuItem_Back_Click(object sender, RoutedEventArgs e)
        {
            MoveToRear();
        }

        void menuItem_Group_Click(object sender, RoutedEventArgs e)
        {
            Group();
        }

        void menuItem_UnGroup_Click(object sender, RoutedEventArgs e)
        {
            // The result of UnGroup is discarded here.
            UnGroup();
        }

		ContextMenu CreateContextMenuBase(IEnumerable<eEditableProperty> props)
		{
			// Returns null for a null or empty property list, so callers must handle the null
			// case.
			if (props == null || props.Count() < 1)
				return null;

			NanObj nanObj = null;
			if (SelectedObjs.Count == 1)
			{
				nanObj = SelectedObjs[0];
			}
			ContextMenu cm = new ContextMenu();
			foreach (var prop in props)
			{
				Control con = null;
				if (prop == eEditableProperty.Separator)
				{
					con = new Separator();
				}
				else
				{
					// A single selected measurement text never gets the bold, italic, underline or
					// strikethrough items.
					if (nanObj != null &&
						nanObj.Type == eAnnType.FigureText &&
						((NanFigureText)nanObj).IsMeasureText == true)
					{
						switch (prop)
						{
							case eEditableProperty.BoldA:
							case eEditableProperty.ItalicA:
							case eEditableProperty.UnderlineA:
							case eEditableProperty.StrikethroughA:
								continue;
						}
					}
					try
					{
						// Items are shared resource controls looked up by prefix plus enum name; a
						// missing key throws in FindResource, which is caught here so the item is
						// simply left out.
						con = this.FindResource($"{_contextMenuItemKeyPrefix}{prop}") as Control;
					}
					catch
					{
						con = null;
					}
				}
				if (con != null)
				{
					// A control can have only one logical parent, so if the shared item still sits
					// in an earlier menu, that whole menu's item list is cleared before reuse.
					ContextMenu pcm = System.Windows.LogicalTreeHelper.GetParent(con) as ContextMenu;
					if (pcm != null)
					{
						pcm.Items.Clear();
					}
					// Separators are created fresh for each call, while every other item is a
					// shared resource instance.
					cm.Items.Add(con);
				}
			}
			// Unlike the item lookups, this lookup has no catch, so a missing "ContextMenuStyle"
			// resource throws out of this method.
			cm.Style = this.FindResource("ContextMenuStyle") as Style;
			cm.Closed += (s, e) =>
			{
				// Clearing on close releases the shared items so the next menu built here can
				// adopt them.
				cm.Items.Clear();
			};
			return cm;
		}
	}
}
