/*
 * Builds and fills in right-click menus for annotation objects in the editor, and handles the
 * clicks and selections made in those menus. A multi-object selection gets a fixed list of
 * ordering and grouping entries. A single object gets the entries mapped to its type, and
 * SetContextMenuStatus then matches each item's Name against a prefix plus an eEditableProperty
 * value to load the object's current colors, opacities, sizes and fonts and to enable or disable
 * items. ComboSizeSelect is the shared helper that puts a numeric list into a combo box and
 * selects the current value. The click handlers apply the chosen value to the selected objects
 * through ObjectManager.ChangePropertyDirect, and most of them then redraw those objects with
 * CanvasDrawing.DrawChild.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Elnovex.NXDL.NXAnnotation;
using System.Windows.Input;

namespace Elnovex.NXDL.NXAnnotation
{
    public partial class NEditor : UserControl
    {
        #region ContextMenu

        /// <summary>
        /// Menu for a multi-object selection: only the count matters here, not which objects are in
        /// the list, and no per-object status is loaded. A null or empty list returns null, so no
        /// menu is produced.
        /// </summary>
        private ContextMenu CreateContextMenu(NList<NAnnotation.NanObj> objs)
        {
            if (objs == null || objs.Count < 1)
            {
                return null;
            }

            // The entries are handed to CreateContextMenuBase in this exact order, with a
            // separator between the ordering entries and the group/ungroup entries.
            List<eEditableProperty> menuNames = new List<eEditableProperty>()
            {
                eEditableProperty.First, eEditableProperty.Last, eEditableProperty.Front, eEditableProperty.Back, eEditableProperty.Separator,  eEditableProperty.Group, eEditableProperty.UnGroup
            };
            return CreateContextMenuBase(menuNames);
        }

        /// <summary>
        /// Menu for a single object: the entry list comes from _objMenuDic by object type, and the
        /// built controls are then filled with that object's current values. It returns null for a
        /// null object or for a type with no entry in the map.
        /// </summary>
        private ContextMenu CreateContextMenu(NAnnotation.NanObj obj)
        {
            if (obj == null)
            {
                return null;
            }

            // Guards the indexer on the next line, so an unmapped type yields null instead of a
            // failed lookup.
            if(!_objMenuDic.ContainsKey(obj.Type))
            {
                return null;
            }

            var menuNames = _objMenuDic[obj.Type];
            ContextMenu cm = CreateContextMenuBase(menuNames);

            // Status is filled only after the base menu is built, because SetContextMenuStatus
            // finds the controls by walking cm.Items.
            SetContextMenuStatus(obj, cm);
           
            // For a group flagged IsEMF, the last two entries of the built menu are dropped. The
            // cast to NanGroup is reached only when Type is Group, because && short-circuits. The
            // code assumes the menu has at least two items.
            if(obj.Type == NAnnotation.eAnnType.Group && ((NAnnotation.NanGroup)obj).IsEMF)
            {
                // Both controls are fetched before either is removed, so the two indexes still
                // refer to the original last two entries rather than shifted ones.
                Control control1 = cm.Items[cm.Items.Count - 2] as Control;
                Control control2 = cm.Items[cm.Items.Count - 1] as Control;
                cm.Items.Remove(control1);
                cm.Items.Remove(control2);
            }

            return cm;
        }

        /// <summary>
        /// Walks the top-level menu items and, for each one whose Name equals the prefix plus an
        /// eEditableProperty name, loads the object's current value into it. For example, with a
        /// prefix P, eEditableProperty.LineColor formats as P followed by "LineColor", because
        /// enums format as their member name. Only the FontPattern item's children are visited
        /// below the top level. Items whose names match nothing are left as built.
        /// </summary>
        private void SetContextMenuStatus(NAnnotation.NanObj obj, ContextMenu cm)
        {
            if (obj == null || cm == null)
            {
                return;
            }

            // Paints a color button with the given color forced to full alpha (255), so the button
            // shows only the hue and the separate opacity combo shows the alpha. When isValid is
            // false, the button keeps its existing background. menuItem_Color_Click later reads
            // this background brush as the dialog's starting color.
            Action<Control, Color, bool> checkColor = new Action<Control, Color, bool>((c, color, isValid) =>
            {
                if (c == null || (c is Button) == false)
                {
                    return;
                }

                Button btn = c as Button;

                if (isValid)
                {
                    btn.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, color.R, color.G, color.B));
                }
            });

            // Fills a font combo with _fontNames only when it has no ItemsSource yet, so repeated
            // calls keep the same list. A null or empty font name leaves the current selection
            // unchanged.
            Action<Control, String> setFont = new Action<Control, string>((c, fontName) =>
            {

                if (c == null || (c is ComboBox) == false)
                {
                    return;
                }
                ComboBox cmbFont = c as ComboBox;

                if (cmbFont.ItemsSource == null)
                {
                    cmbFont.ItemsSource = _fontNames;
                }

                if (string.IsNullOrEmpty(fontName))
                {
                    return;
                }

                cmbFont.SelectedItem = fontName;
            });

            // The foreach casts each item to Control, so every entry in the menu, separators
            // included, must be a Control or the cast throws.
            foreach (Control c in cm.Items)
            {
                if (c == null)
                {
                    continue;
                }

                // Border-related items always show the current value but are enabled only while
                // the object draws its border, so a disabled item still displays the stored line
                // color.
                if (c.Name == string.Format("{0}{1}", _contextMenuItemNamePrefix, eEditableProperty.LineColor))
                {
                    checkColor(c, obj.LineColor, true);

                    if (obj.IsDrawBorder)
                    {
                        c.IsEnabled = true;
                    }
                    else
                    {
                        c.IsEnabled = false;
                    }
                }

                if (c.Name == string.Format("{0}{1}", _contextMenuItemNamePrefix, eEditableProperty.LineOpacity))
                {
                    // The opacity shown is ScA scaled to a percentage and rounded. For example,
                    // ScA 0.5 gives 50, and ScA 0.333 gives 33, which ComboSizeSelect inserts into
                    // the list if it is missing.
                    ComboSizeSelect(c, _opacities, Math.Round(obj.LineColor.ScA * 100), true);

                    if (obj.IsDrawBorder)
                    {
                        c.IsEnabled = true;
                    }
                    else
                    {
                        c.IsEnabled = false;
                    }
                }

                if (c.Name == string.Format("{0}{1}", _contextMenuItemNamePrefix, eEditableProperty.LineThick))
                {
                    ComboSizeSelect(c, _lineThicks, obj.LineThick, true);
                    if (obj.IsDrawBorder)
                    {
                        c.IsEnabled = true;
                    }
                    else
                    {
                        c.IsEnabled = false;
                    }
                }

                // The NoLine check mark mirrors the border flag: it is checked exactly when no
                // border is drawn. menu_NoLine_Click sends back the negation of this state.
                if (c.Name == string.Format("{0}{1}", _contextMenuItemNamePrefix, eEditableProperty.NoLine))
                {
                    MenuItem mi2 = c as MenuItem;
                    if (mi2 != null)
                    {
                        mi2.IsChecked = !obj.IsDrawBorder;
                    }
                }

                // Start-shape ratio applies only to NanLine. A StartShapeID of 0 disables the
                // combo, although its ratio is still loaded.
                if (c.Name == string.Format("{0}{1}", _contextMenuItemNamePrefix, eEditableProperty.StartShapeRatio))
                {
                    NAnnotation.NanLine objLine = obj as NAnnotation.NanLine;
                    if (objLine != null)
                    {
                        ComboSizeSelect(c, _lineShapeRatio, objLine.StartShapeRatio, true);
                        if (objLine.StartShapeID == 0)
                        {
                            c.IsEnabled = false;
                        }
                        else
                        {
                            c.IsEnabled = true;
                        }
                    }
                }

                // End-shape ratio is read from NanLine first, then from NanMeasureAngle. Any other
                // type leaves the combo as it was built. An EndShapeID of 0 disables the combo in
                // either case.
                if (c.Name == string.Format("{0}{1}", _contextMenuItemNamePrefix, eEditableProperty.EndShapeRatio))
                {
                    NAnnotation.NanLine objLine = obj as NAnnotation.NanLine;
                    if (objLine != null)
                    {
                        ComboSizeSelect(c, _lineShapeRatio, objLine.EndShapeRatio, true);
                        if (objLine.EndShapeID == 0)
                        {
                            c.IsEnabled = false;
                        }
                        else
                        {
                            c.IsEnabled = true;
                        }
                    }
                    else
                    {
                        NAnnotation.NanMeasureAngle objMeasAngle = obj as NAnnotation.NanMeasureAngle;
                        if (objMeasAngle != null)
                        {
                            ComboSizeSelect(c, _lineShapeRatio, objMeasAngle.EndShapeRatio, true);
                            if (objMeasAngle.EndShapeID == 0)
                            {
                                c.IsEnabled = false;
                            }
                            else
                            {
                                c.IsEnabled = true;
                            }
                        }
                    }
                }

                if (c.Name == string.Format("{0}{1}", _contextMenuItemNamePrefix, eEditableProperty.ForeColor))
                {
                    checkColor(c, obj.ForeColor, true);

                    // Fore color is enabled only when fill is drawn and either the object is a
                    // Compass or its fill style is neither NoFill nor Screen. For example,
                    // IsDrawFill with Solid enables it, Screen on a non-Compass disables it, and a
                    // Compass enables it whatever its style.
                    if (obj.IsDrawFill && (obj.Type == NAnnotation.eAnnType.Compass || (obj.FillStyle != NAnnotation.eFillStyle.NoFill && obj.FillStyle != NAnnotation.eFillStyle.Screen)))
                    {
                        c.IsEnabled = true;
                    }
                    else
                    {
                        c.IsEnabled = false;
                    }
                }

                if (c.Name == string.Format("{0}{1}", _contextMenuItemNamePrefix, eEditableProperty.ForeColorOpacity))
                {
                    ComboSizeSelect(c, _opacities, Math.Round(obj.ForeColor.ScA * 100), true);

                    if (obj.IsDrawFill && (obj.Type == NAnnotation.eAnnType.Compass || (obj.FillStyle != NAnnotation.eFillStyle.NoFill && obj.FillStyle != NAnnotation.eFillStyle.Screen)))
                    {
                        c.IsEnabled = true;
                    }
                    else
                    {
                        c.IsEnabled = false;
                    }
                }

                if (c.Name == string.Format("{0}{1}", _contextMenuItemNamePrefix, eEditableProperty.BackColor))
                {
                    // Back color and its opacity depend only on IsDrawFill, unlike fore color,
                    // which also checks the fill style.
                    checkColor(c, obj.BackColor, true);

                    if (obj.IsDrawFill)
                    {
                        c.IsEnabled = true;
                    }
                    else
                    {
                        c.IsEnabled = false;
                    }
                }

                if (c.Name == string.Format("{0}{1}", _contextMenuItemNamePrefix, eEditableProperty.NoFill))
                {
                    MenuItem mi = c as MenuItem;
                    if(mi != null)
                    {
                        mi.IsChecked = !obj.IsDrawFill;
                    }
                }

                if (c.Name == string.Format("{0}{1}", _contextMenuItemNamePrefix, eEditableProperty.BackColorOpacity))
                {
                    ComboSizeSelect(c, _opacities, Math.Round(obj.BackColor.ScA * 100), true);
                    if (obj.IsDrawFill)
                    {
                        c.IsEnabled = true;
                    }
                    else
                    {
                        c.IsEnabled = false;
                    }
                }

                // The font name comes from the first type that matches: NanFigureText, then
                // NanExplainLineTextBox, then NanScaleBar. For any other type setFont is not
                // called, so the combo is not even given the font list.
                if (c.Name == string.Format("{0}{1}", _contextMenuItemNamePrefix, eEditableProperty.FontA))
                {
                    NAnnotation.NanFigureText figureText = obj as NAnnotation.NanFigureText;

                    if (figureText != null)
                    {
                        setFont(c, figureText.GetSelectionFontFamilyName());

                    }
                    else
                    {
                        NAnnotation.NanExplainLineTextBox explainLineTextBox = obj as NAnnotation.NanExplainLineTextBox;
                        if (explainLineTextBox != null)
                        {
                            setFont(c, explainLineTextBox.GetSelectionFontFamilyName());
                        }
                        else 
                        {
                            NAnnotation.NanScaleBar scalebar = obj as NAnnotation.NanScaleBar;
                            if (scalebar != null)
                            {
                                setFont(c, scalebar.GetFontName());
                            }
                        }
                    }
                }

                // Font size follows the same type chain and is put into the _fontSizes list by
                // ComboSizeSelect.
                if (c.Name == string.Format("{0}{1}", _contextMenuItemNamePrefix, eEditableProperty.FontSizeA))
                {
                    NAnnotation.NanFigureText figureText = obj as NAnnotation.NanFigureText;
                    
                    if (figureText != null)
                    {
                        ComboSizeSelect(c, _fontSizes, figureText.GetSelectionFontSize(), true);
                    }
                    else
                    {
                        NAnnotation.NanExplainLineTextBox explainLineTextBox = obj as NAnnotation.NanExplainLineTextBox;
                        if (explainLineTextBox != null)
                        {
                            ComboSizeSelect(c, _fontSizes, explainLineTextBox.GetSelectionFontSize(), true);
                        }
                        else
                        {
                            NAnnotation.NanScaleBar scalebar = obj as NAnnotation.NanScaleBar;
                            if (scalebar != null)
                            {
                                ComboSizeSelect(c, _fontSizes, scalebar.GetFontSize(), true);
                            }
                        }
                    }
                }

                // The color defaults to Blue with isValid false. If no type matches, or the getter
                // reports false, checkColor leaves the button's background untouched.
                if (c.Name == string.Format("{0}{1}", _contextMenuItemNamePrefix, eEditableProperty.FontColorA))
                {
                    Color cl = Colors.Blue;
                    bool isValid = false;

                    NAnnotation.NanFigureText figureText = obj as NAnnotation.NanFigureText;
                    if (figureText != null)
                    {
                        isValid = figureText.GetSelectionFontColor(out cl);
                    }
                    else
                    {
                        NAnnotation.NanExplainLineTextBox explainLineTextBox = obj as NAnnotation.NanExplainLineTextBox;
                        if (explainLineTextBox != null)
                        {
                            isValid = explainLineTextBox.GetSelectionFontColor(out cl);
                        }
                        else
                        {
                            NAnnotation.NanScaleBar scalebar = obj as NAnnotation.NanScaleBar;
                            if (scalebar != null)
                            {
                                isValid = scalebar.GetSelectionFontColor(out cl);
                            }
                        }
                    }
                    checkColor(c, cl, isValid);
                }

                // When no value is available, opaAlpha stays 0 and isValid stays false.
                // ComboSizeSelect still loads the list, turns 0 into 1 (adding 1 if it is
                // missing), and clears the selection instead of selecting it.
                if (c.Name == string.Format("{0}{1}", _contextMenuItemNamePrefix, eEditableProperty.FontColorOpacityA))
                {
                    bool isValid = false;
                    double opaAlpha = 0;
                
                    NAnnotation.NanFigureText figureText = obj as NAnnotation.NanFigureText;
                    if (figureText != null)
                    {
                        isValid = figureText.GetSelectionFontSolidOpacity(out opaAlpha);
                    }
                    else
                    {
                        NAnnotation.NanExplainLineTextBox explainLineTextBox = obj as NAnnotation.NanExplainLineTextBox;
                        if (explainLineTextBox != null)
                        {
                            isValid = explainLineTextBox.GetSelectionFontSolidOpacity(out opaAlpha);
                        }
                        else
                        {
                            NAnnotation.NanScaleBar scalebar = obj as NAnnotation.NanScaleBar;
                            if (scalebar != null)
                            {
                                isValid = scalebar.GetSelectionFontSolidOpacity(out opaAlpha);
                            }
                        }
                    }
                    ComboSizeSelect(c, _opacities, Math.Round(opaAlpha * 100), isValid);
                }

                // This item must be a MenuItem whose children are all Controls. Only its sub-items
                // are updated; the item itself gets no value.
                if (c.Name == string.Format("{0}{1}", _contextMenuItemNamePrefix, eEditableProperty.FontPatternA))
                {
                    MenuItem mi = c as MenuItem;
                    foreach (Control subControl in mi.Items)
                    {
                        // The pattern fore color button shows the same value as FontColorA, read
                        // through GetSelectionFontColor on the same type chain.
                        if (subControl.Name == string.Format("{0}{1}", _contextMenuItemNamePrefix, eEditableProperty.PatternForeColorA))
                        {
                            Color cl = Colors.Blue;
                            bool isValid = false;

                            NAnnotation.NanFigureText figureText = obj as NAnnotation.NanFigureText;
                            if (figureText != null)
                            {
                                isValid = figureText.GetSelectionFontColor(out cl);
                            }
                            else
                            {
                                NAnnotation.NanExplainLineTextBox explainLineTextBox = obj as NAnnotation.NanExplainLineTextBox;
                                if (explainLineTextBox != null)
                                {
                                    isValid = explainLineTextBox.GetSelectionFontColor(out cl);
                                }
                                else
                                {
                                    NAnnotation.NanScaleBar scalebar = obj as NAnnotation.NanScaleBar;
                                    if (scalebar != null)
                                    {
                                        isValid = scalebar.GetSelectionFontColor(out cl);
                                    }
                                }
                            }
                            checkColor(subControl, cl, isValid);
                        }

                        // The pattern back color defaults to White and uses its own getter. As
                        // above, an invalid result leaves the button's background as it was.
                        if (subControl.Name == string.Format("{0}{1}", _contextMenuItemNamePrefix, eEditableProperty.PatternBackColorA))
                        {
                            Color cl = Colors.White;
                            bool isValid = false;

                            NAnnotation.NanFigureText figureText = obj as NAnnotation.NanFigureText;
                            if (figureText != null)
                            {
                                isValid = figureText.GetSelectionFontPatternBackColor(out cl);
                            }
                            else
                            {
                                NAnnotation.NanExplainLineTextBox explainLineTextBox = obj as NAnnotation.NanExplainLineTextBox;
                                if (explainLineTextBox != null)
                                {
                                    isValid = explainLineTextBox.GetSelectionFontPatternBackColor(out cl);
                                }
                                else
                                {
                                    NAnnotation.NanScaleBar scalebar = obj as NAnnotation.NanScaleBar;
                                    if (scalebar != null)
                                    {
                                        isValid = scalebar.GetSelectionFontPatternBackColor(out cl);
                                    }
                                }
                            }
                            checkColor(subControl, cl, isValid);
                        }

                    }
                }

                // Point size reuses the line-thickness list. For a NanMeasurePoint, the size is
                // read from its inner NPoint.
                if (c.Name == string.Format("{0}{1}", _contextMenuItemNamePrefix, eEditableProperty.PointSize))
                {
                    NAnnotation.NanPoint objPoint = obj as NAnnotation.NanPoint;
                    if (objPoint != null)
                    {
                        ComboSizeSelect(c, _lineThicks, objPoint.GetPointSize(), true);
                    }
                    else
                    {
                        NAnnotation.NanMeasurePoint objMeasPoint = obj as NAnnotation.NanMeasurePoint;
                        if (objMeasPoint != null)
                        {
                            ComboSizeSelect(c, _lineThicks, objMeasPoint.NPoint.GetPointSize(), true);
                        }
                    }
                }

                // Bitmap opacity is scaled to a percentage but not rounded. For example, 0.255
                // gives 25.5, which is added to the list as its own entry.
                if (c.Name == string.Format("{0}{1}", _contextMenuItemNamePrefix, eEditableProperty.BitmapOpacity))
                {
                    NAnnotation.NanBitmap objBitmap = obj as NAnnotation.NanBitmap;
                    if (objBitmap != null)
                    {
                        ComboSizeSelect(c, _opacities, objBitmap.ImageCtrl.Opacity * 100, true);
                    }
                }

                // The index-map entry is shown only for bitmaps where IsIndexMap is true. For
                // non-bitmap objects its visibility is left as built.
                if (c.Name == string.Format("{0}{1}", _contextMenuItemNamePrefix, eEditableProperty.IndexmapType))
                {
                    NAnnotation.NanBitmap objBitmap = obj as NAnnotation.NanBitmap;
                    if (objBitmap != null)
                    {
                        if (objBitmap.IsIndexMap() == false)
                        {
                            c.Visibility = Visibility.Collapsed;
                        }
                        else
                        {
                            c.Visibility = Visibility.Visible;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds a combo's items so the current value is always selectable, then selects it or
        /// clears the selection. The source array is copied to a list, so the shared arrays such as
        /// _opacities are never modified. For example, with source {1, 2, 4} and num 3, the combo
        /// gets {1, 2, 3, 4} with 3 selected. A control that is not a ComboBox is ignored.
        /// </summary>
        private void ComboSizeSelect(Control c, double[] numericSource, double num, bool isValid)
        {
            if(c == null || numericSource == null)
            {
                return;
            }

            // Zero or negative values are shown as 1. This is how a missing font opacity of 0
            // becomes 1.
            if(num <= 0)
            {
                num = 1;
            }

            ComboBox cmb = c as ComboBox;
            if (cmb != null)
            {               
                var linelist = numericSource.ToList();
                // Matching uses exact double equality, so 33.0 matches an entry of 33 but 33.4 is
                // inserted and sorted in as a new entry.
                if (!linelist.Any(n => n == num))
                {
                    linelist.Add(num);
                    linelist = linelist.OrderBy(n => n).ToList();
                }
                // ItemsSource is replaced with a new array on every call, so an inserted value
                // does not carry over to the next menu.
                cmb.ItemsSource = linelist.ToArray();

                if (!isValid)
                {
                    cmb.SelectedIndex = -1;
                }
                else
                {
                    cmb.SelectedItem = num;
                }
            }
        }

        /// <summary>
        /// Marks a mouse-up as handled when it lands inside the combo but outside its rightmost 20
        /// units. Later handlers along the route then see it only if they are registered for
        /// handled events, while clicks in that right strip pass through. For example, with
        /// ActualWidth 120, clicks at x below 100 are handled and a click at x 110 is not.
        /// </summary>
        private void Combo_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            ComboBox cbo = sender as ComboBox;
            if (cbo == null)
                return;
            Point clickPoint = e.GetPosition(cbo); Rect rcLineCombo = new Rect(0, 0, cbo.ActualWidth - 20, cbo.ActualHeight);
            if (rcLineCombo.Contains(clickPoint))
            {
                e.Handled = true;
            }
        }
        #endregion

        #region Menu Click

        /// <summary>
        /// Opens a WinForms color dialog seeded with the button's current background, which
        /// SetContextMenuStatus set through checkColor. On OK it applies the new color to the
        /// selected objects, choosing the property from the button's Name. The handler needs a
        /// non-empty selection and a Button sender with a SolidColorBrush background; otherwise it
        /// returns before showing the dialog.
        /// </summary>
        private void menuItem_Color_Click(object sender, RoutedEventArgs e)
        {
            if (SelectedObjs.Count == 0)
            {
                return;               
            }
            if(sender == null || (sender is Button) == false)
            {
                return;
            }

            Button mItem = sender as Button;

            System.Windows.Media.SolidColorBrush brush = mItem.Background as System.Windows.Media.SolidColorBrush;
            if(brush == null)
            {
                return;
            }

            var dlg = new System.Windows.Forms.ColorDialog();
            // NStaticFun converts between the WPF and WinForms color types, because the dialog
            // works with System.Drawing colors.
            dlg.Color = NStaticFun.ConvertToDrawingColor(brush.Color);
            dlg.FullOpen = true;
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                System.Windows.Media.Color clNew = NStaticFun.ConvertToMediaColor(dlg.Color);
                if (mItem.Name == "menuItem_LineColor")
                {               
                    this.ObjectManager.ChangePropertyDirect(this.SelectedObjs, ePropertyType.PROPERTY_LINECOLOR, clNew );
                }
                else if (mItem.Name == "menuItem_ForeColor")
                {
                    this.ObjectManager.ChangePropertyDirect(this.SelectedObjs, ePropertyType.PROPERTY_FORECOLOR, clNew );
                }
                else if (mItem.Name == "menuItem_BackColor")
                {
                    this.ObjectManager.ChangePropertyDirect(this.SelectedObjs, ePropertyType.PROPERTY_BACKCOLOR, clNew);
                }
                else if (mItem.Name == "menuItem_FontColorA")
                {
                    this.ObjectManager.ChangePropertyDirect(this.SelectedObjs, ePropertyType.PROPERTY_FONTCOLOR, clNew);
                }
                else if (mItem.Name == "menuItem_PatternForeColorA")
                {
                    this.ObjectManager.ChangePropertyDirect(this.SelectedObjs, ePropertyType.PROPERTY_FONTPATTERN_FORECOLOR, clNew);
                }
                else if (mItem.Name == "menuItem_PatternBackColorA")
                {
                    this.ObjectManager.ChangePropertyDirect(this.SelectedObjs, ePropertyType.PROPERTY_FONTPATTERN_BACKCOLOR, clNew);
                }

                // The redraw runs after any OK result, even when the button's Name matches none of
                // the listed names and no property was changed.
                this.CanvasDrawing.DrawChild(this.SelectedObjs );
            }
        }

        /// <summary>
        /// Sends the negation of the item's IsChecked, as read when the click arrives, as the
        /// NOLINE value, then redraws. This handler does not check for an empty selection.
        /// </summary>
        private void menu_NoLine_Click(object sender, RoutedEventArgs e)
        {
            MenuItem mItem = sender as MenuItem;
            if (mItem == null)
                return;

            this.ObjectManager.ChangePropertyDirect(this.SelectedObjs, ePropertyType.PROPERTY_NOLINE, !mItem.IsChecked);

            this.CanvasDrawing.DrawChild(this.SelectedObjs);
        }

        /// <summary>
        /// Uses e.Source rather than sender, so one handler attached higher in the menu can serve
        /// every style item below it. e.Source must be a MenuItem or reading Name throws. An
        /// unrecognized name falls back to Solid.
        /// </summary>
        private void menuItem_LineStyle_Click(object sender, RoutedEventArgs e)
        {
            NAnnotation.eLineStyle lineStyle = NAnnotation.eLineStyle.Solid;
            MenuItem mi = e.Source as MenuItem;

            if (mi.Name == "menuItem_Solid") lineStyle = NAnnotation.eLineStyle.Solid;
            else if (mi.Name == "menuItem_Dash") lineStyle = NAnnotation.eLineStyle.Dash;
            else if (mi.Name == "menuItem_Dot") lineStyle = NAnnotation.eLineStyle.Dot;
            else if (mi.Name == "menuItem_DashDot") lineStyle = NAnnotation.eLineStyle.DashDot;
            else if (mi.Name == "menuItem_DashDotDot") lineStyle = NAnnotation.eLineStyle.DashDotDot;

            this.ObjectManager.ChangePropertyDirect(this.SelectedObjs, ePropertyType.PROPERTY_LINESTYLE, lineStyle);

            this.CanvasDrawing.DrawChild(this.SelectedObjs);
        }

        /// <summary>
        /// Works the same way as the line-style handler, mapping item names to guide-line styles.
        /// An unrecognized name falls back to Default.
        /// </summary>
        private void menuItem_GuideLineStyle_Click(object sender, RoutedEventArgs e)
        {
            NAnnotation.eGuideLineStyle eStyle= NAnnotation.eGuideLineStyle.Default;
            MenuItem mi = e.Source as MenuItem;

            if (mi.Name == "menuItem_DrawGuideLine") eStyle = NAnnotation.eGuideLineStyle.Default;
            else if (mi.Name == "menuItem_DrawLine1") eStyle = NAnnotation.eGuideLineStyle.Line1;
            else if (mi.Name == "menuItem_DrawLine2") eStyle = NAnnotation.eGuideLineStyle.Line2;
            else if (mi.Name == "menuItem_NoGuideLine") eStyle = NAnnotation.eGuideLineStyle.NoLine;

            this.ObjectManager.ChangePropertyDirect(this.SelectedObjs, ePropertyType.PROPERTY_GUIDELINETYPE, eStyle);

            this.CanvasDrawing.DrawChild(this.SelectedObjs);
        }

        /// <summary>
        /// Text-format and alignment items all pass 0 as the value, so the property type alone
        /// selects the action. Unlike the other handlers, this one does not redraw, and an
        /// unrecognized name does nothing.
        /// </summary>
        private void menuItemAClick(object sender, RoutedEventArgs e)
        {
            if (this.SelectedObjs.Count == 0)
            {
                return;
            }
            MenuItem mi = e.Source as MenuItem;

            if (mi.Name == "menuItem_BoldA") this.ObjectManager.ChangePropertyDirect(this.SelectedObjs, ePropertyType.PROPERTY_BOLD, 0);
            else if (mi.Name == "menuItem_ItalicA") this.ObjectManager.ChangePropertyDirect(this.SelectedObjs, ePropertyType.PROPERTY_ITALIC, 0);
            else if (mi.Name == "menuItem_UnderlineA") this.ObjectManager.ChangePropertyDirect(this.SelectedObjs, ePropertyType.PROPERTY_UNDERLINE, 0);
            else if (mi.Name == "menuItem_StrikethroughA") this.ObjectManager.ChangePropertyDirect(this.SelectedObjs, ePropertyType.PROPERTY_STRIKETHROUGH, 0);
            else if (mi.Name == "menuItem_HAlignLeftA") this.ObjectManager.ChangePropertyDirect(this.SelectedObjs, ePropertyType.PROPERTY_HLEFT, 0);
            else if (mi.Name == "menuItem_HAlignCenterA") this.ObjectManager.ChangePropertyDirect(this.SelectedObjs, ePropertyType.PROPERTY_HCENTER, 0);
            else if (mi.Name == "menuItem_HAlignRightA") this.ObjectManager.ChangePropertyDirect(this.SelectedObjs, ePropertyType.PROPERTY_HRIGHT, 0);
            else if (mi.Name == "menuItem_VAlignTopA") this.ObjectManager.ChangePropertyDirect(this.SelectedObjs, ePropertyType.PROPERTY_VTOP, 0);
            else if (mi.Name == "menuItem_VAlignCenterA") this.ObjectManager.ChangePropertyDirect(this.SelectedObjs, ePropertyType.PROPERTY_VCENTER, 0);
            else if (mi.Name == "menuItem_VAlignBottomA") this.ObjectManager.ChangePropertyDirect(this.SelectedObjs, ePropertyType.PROPERTY_VBOTTOM, 0);
        }

        /// <summary>
        /// Sends the negation of IsChecked as the NOFILL value, matching SetContextMenuStatus,
        /// which checks the item when fill is not drawn.
        /// </summary>
        private void menu_NoFill_Click(object sender, RoutedEventArgs e)
        {
            MenuItem mItem = sender as MenuItem;
            if (mItem == null)
                return;

            this.ObjectManager.ChangePropertyDirect(this.SelectedObjs, ePropertyType.PROPERTY_NOFILL, !mItem.IsChecked);            

            this.CanvasDrawing.DrawChild(this.SelectedObjs);
        }

        /// <summary>
        /// Only Solid and the hatch styles can be chosen here; NoFill and Screen are not reachable.
        /// An unrecognized name falls back to Solid.
        /// </summary>
        private void menuItem_FillStyle_Click(object sender, RoutedEventArgs e)
        {
            NAnnotation.eFillStyle fillStyle = NAnnotation.eFillStyle.Solid;
            string tag = (e.Source as MenuItem).Name;

            if (tag == "menuItem_FSolid") fillStyle = NAnnotation.eFillStyle.Solid;
            else if (tag == "menuItem_FBDiagonal") fillStyle = NAnnotation.eFillStyle.BDiagonal;
            else if (tag == "menuItem_FCross") fillStyle = NAnnotation.eFillStyle.Cross;
            else if (tag == "menuItem_FDiagCross") fillStyle = NAnnotation.eFillStyle.DiagCross;
            else if (tag == "menuItem_FFDiagonal") fillStyle = NAnnotation.eFillStyle.FDiagonal;
            else if (tag == "menuItem_FHorizontal") fillStyle = NAnnotation.eFillStyle.Horizontal;
            else if (tag == "menuItem_FVertical") fillStyle = NAnnotation.eFillStyle.Vertical;

            this.ObjectManager.ChangePropertyDirect(this.SelectedObjs , ePropertyType.PROPERTY_FILLSTYLE, fillStyle);

            this.CanvasDrawing.DrawChild(this.SelectedObjs);
        }

        /// <summary>
        /// The font is applied when the drop-down closes, not on each selection change. Closing
        /// with nothing selected, or with an empty selection, changes nothing. The selected item is
        /// passed through as-is, and no redraw follows here.
        /// </summary>
        private void cmbFontA_DropDownClosed(object sender, EventArgs e)
        {
            ComboBox cmbFont = sender as ComboBox;
            if (cmbFont == null || cmbFont.SelectedItem == null)
            {
                return;
            }

            if (this.SelectedObjs.Count > 0)
            {
                this.ObjectManager.ChangePropertyDirect(this.SelectedObjs, ePropertyType.PROPERTY_FONTFACE, cmbFont.SelectedItem);
            }
        }
        #endregion  
    }
}
