/*
 * Implements the property-editing controls of the annotation editor's context menu, plus its
 * resize handling. Each click handler maps the clicked menu item's Name to an enum value. Each key
 * or drop-down handler turns a ComboBox entry into a number held to a range. Both kinds apply the
 * value to every object in SelectedObjs through ObjectManager.ChangePropertyDirect and then redraw
 * those objects with CanvasDrawing.DrawChild. Several ComboBox handlers share one pair of helpers,
 * so they decide which property to change by comparing the control's Name with
 * _contextMenuItemNamePrefix followed by an eEditableProperty name.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Elnovex.NXDL.NXAnnotation.NAnnotation;

namespace Elnovex.NXDL.NXAnnotation
{
    public partial class NEditor : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Returns whether or not the valid key is pressed in the ComboBox of the size.
        /// </summary>
        /// <param name="key">The <see cref="Key"/> for validation.</param>
        /// <returns>If available key is pressed, returns <see langword="true"/>; otherwise returns <see langword="false"/>.</returns>
        private bool ValidateTextInputAtSizeComboBox(Key key)
        {
            // Accepts top-row and numpad digits, the numpad decimal key and the editing and
            // navigation keys; the main-keyboard period key is not in this list, so it is
            // rejected.
            if ((key >= Key.D0 && key <= Key.D9) ||
                (key >= Key.NumPad0 && key <= Key.NumPad9) ||
                key == Key.Return || key == Key.Escape || key == Key.Decimal
                || key == Key.Back || key == Key.Left || key == Key.Right
                || key == Key.Up || key == Key.Down) return true;

            // Ctrl+A, Ctrl+Z and Ctrl+Y pass only when Control is the sole modifier held, because
            // Modifiers is compared for equality rather than tested as a flag.
            if ((key == Key.A || key == Key.Z || key == Key.Y) &&
                Keyboard.Modifiers == ModifierKeys.Control) return true;

            return false;
        }

        /// <summary>
        /// when [key down] on the font size ComboBox.
        /// </summary>
        private void cmbFontSizeA_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Marking a rejected key as handled in the preview phase stops the ComboBox from ever
            // receiving it, so non-numeric characters cannot be typed into the box.
            if (ValidateTextInputAtSizeComboBox(e.Key) == false)
            {
                e.Handled = true;
                return;
            }

            // Only Return commits the typed text; every other accepted key is left to the ComboBox
            // for normal editing.
            if (e.Key == Key.Return)
            {
                ComboBox cmbFontSize = sender as ComboBox;
                if (cmbFontSize != null)
                {
                    double val;
                    // Text that does not parse, or that parses to zero or less, is dropped without
                    // changing anything. For example, "12" applies 12, while "0" or "" leaves the
                    // font size as it was.
                    if (double.TryParse(cmbFontSize.Text, out val) == false || val <= 0)
                        return;

                    if (SelectedObjs.Count > 0)
                    {
                        // The font size is written to all selected objects, which are then
                        // redrawn; the control points are redrawn afterwards so they match the new
                        // text bounds.
                        ObjectManager.ChangePropertyDirect(SelectedObjs, ePropertyType.PROPERTY_FONTSIZE, val);
                        CanvasDrawing.DrawChild(SelectedObjs);
                        SelectedObjs.DrawCtrlPoints(false);
                    }
                }
            }
        }

        /// <summary>
        /// When [a font size value becomes selected] on the font size ComboBox.
        /// </summary>
        private void cmbFontSizeA_DropDownClosed(object sender, EventArgs e)
        {
            // Closing the drop-down without picking an item leaves SelectedItem null, so nothing
            // is applied.
            var comboBox = sender as ComboBox;
            if (comboBox == null || comboBox.SelectedItem == null)
                return;

            if (SelectedObjs.Count > 0)
            {
                double newValue = 1;
                try
                {
                    // A selected value of zero or less is replaced by 1, while an item that cannot
                    // be converted to a number falls back to 10.
                    newValue = Convert.ToDouble(comboBox.SelectedItem);
                    if (newValue <= 0)
                        newValue = 1;
                }
                catch (Exception)
                {
                    newValue = 10;
                }

                ObjectManager.ChangePropertyDirect(SelectedObjs, ePropertyType.PROPERTY_FONTSIZE, newValue);
                CanvasDrawing.DrawChild(SelectedObjs);
                SelectedObjs.DrawCtrlPoints(false);
            }
        }

        private void menuItem_TextFillStyleA_Click(object sender, RoutedEventArgs e)
        {
            if (SelectedObjs.Count > 0)
            {
                eFillStyle fillstyle = eFillStyle.Solid;
                // The fill style is chosen from the clicked item's Name, and any name not listed
                // below maps to Solid.
                string name = (e.Source as System.Windows.Controls.MenuItem).Name;

                if (name == "menuItem_FBDiagonal") fillstyle = eFillStyle.BDiagonal;
                else if (name == "menuItem_FCross") fillstyle = eFillStyle.Cross;
                else if (name == "menuItem_FDiagCross") fillstyle = eFillStyle.DiagCross;
                else if (name == "menuItem_FFDiagonal") fillstyle = eFillStyle.FDiagonal;
                else if (name == "menuItem_FHorizontal") fillstyle = eFillStyle.Horizontal;
                else if (name == "menuItem_FVertical") fillstyle = eFillStyle.Vertical;
                else fillstyle = eFillStyle.Solid;

                ObjectManager.ChangePropertyDirect(SelectedObjs, ePropertyType.PROPERTY_FONTPATTERN_FILLSTYLE, fillstyle);
                CanvasDrawing.DrawChild(SelectedObjs);
            }
        }

        private void menuItem_PointType_Click(object sender, RoutedEventArgs e)
        {
            // Circle is the starting value, so an item whose name matches none of the branches
            // applies Circle.
            ePointType type = ePointType.Circle;
            MenuItem menuItem = e.Source as System.Windows.Controls.MenuItem;
            if (menuItem.Name == "menuItem_Rect") type = ePointType.Rect;
            else if (menuItem.Name == "menuItem_Cross") type = ePointType.Cross;
            else if (menuItem.Name == "menuItem_X") type = ePointType.X;
            else if (menuItem.Name == "menuItem_Circle") type = ePointType.Circle;
            else if (menuItem.Name == "menuItem_CrossHair") type = ePointType.CrossHair;
            else if (menuItem.Name == "menuItem_CrossX") type = ePointType.CrossX;
            else if (menuItem.Name == "menuItem_CirclePoint") type = ePointType.CirclePoint;

            // Unlike the text fill handler, this one does not check SelectedObjs.Count before
            // applying the change.
            ObjectManager.ChangePropertyDirect(SelectedObjs, ePropertyType.PROPERTY_POINTTYPE, type);
            CanvasDrawing.DrawChild(SelectedObjs);
        }

        /// <summary>
        /// when [key down] on the size ComboBox.
        /// </summary>
        private void cmbPointSize_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (ValidateTextInputAtSizeComboBox(e.Key) == false)
            {
                e.Handled = true;
                return;
            }

            var cmbSize = sender as ComboBox;
            if (cmbSize == null)
            {
                e.Handled = true;
                return;
            }

            // The decimal key is blocked only in the point-size box, so point size accepts whole
            // numbers while line thickness still accepts values such as 1.5.
            if (e.Key == Key.Decimal && cmbSize.Name == $"{_contextMenuItemNamePrefix}{eEditableProperty.PointSize}")
            {
                e.Handled = true;
                return;
            }

            if (e.Key == Key.Return)
            {
                double val;
                // As with font size, unparsable or non-positive text is ignored, and nothing is
                // applied until Return is pressed.
                if (double.TryParse(cmbSize.Text, out val) == false || val <= 0)
                    return;

                if (SelectedObjs.Count > 0)
                    ChangePropertySize(cmbSize, val);
            }
        }

        /// <summary>
        /// When [a size value becomes selected] on the size ComboBox.
        /// </summary>
        private void menuItem_PointSize_DropDownClosed(object sender, EventArgs e)
        {
            var comboBox = sender as ComboBox;
            if (comboBox == null || comboBox.SelectedItem == null)
                return;

            if (SelectedObjs.Count > 0)
            {
                double newValue = 1;
                try
                {
                    // A non-positive or unconvertible selection becomes 1, so the size passed on
                    // is always at least 1.
                    newValue = Convert.ToDouble(comboBox.SelectedItem);
                    if (newValue <= 0)
                        newValue = 1;
                }
                catch (Exception)
                {
                    newValue = 1;
                }

                ChangePropertySize(comboBox, newValue);
            }
        }

        /// <summary>
        /// Chaneg the size of the selected annotation.
        /// </summary>
        /// <param name="cmbSize">A ComboBox that includes value of the size.</param>
        /// <param name="size">The approperate value to be changed to.</param>
        private void ChangePropertySize(ComboBox cmbSize, double size)
        {
            // This is shared by the line-thickness box and the point-size box; a box with any
            // other Name changes nothing, but the selection is still redrawn.
            if (cmbSize.Name == $"{_contextMenuItemNamePrefix}{eEditableProperty.LineThick}")
                ObjectManager.ChangePropertyDirect(SelectedObjs, ePropertyType.PROPERTY_LINETHICK, size);
            else if (cmbSize.Name == $"{_contextMenuItemNamePrefix}{eEditableProperty.PointSize}")
                ObjectManager.ChangePropertyDirect(SelectedObjs, ePropertyType.PROPERTY_POINTSIZE, size);

            CanvasDrawing.DrawChild(SelectedObjs);
        }

        private void menuItem_StartShape_Click(object sender, RoutedEventArgs e)
        {
            // Null is the default, so an unmatched item name removes the start shape.
            eShapeType type = eShapeType.Null;
            MenuItem menuItem = e.Source as System.Windows.Controls.MenuItem;
            if (menuItem.Name == "menuItem_StartNull") type = eShapeType.Null;
            else if (menuItem.Name == "menuItem_StartTriangle") type = eShapeType.Triangle;
            else if (menuItem.Name == "menuItem_StartArrow") type = eShapeType.Arrow;
            else if (menuItem.Name == "menuItem_StartArrow2") type = eShapeType.Arrow2;
            else if (menuItem.Name == "menuItem_StartRect") type = eShapeType.Rect;
            else if (menuItem.Name == "menuItem_StartCircle") type = eShapeType.Circle;

            // Start and end shapes are set independently through separate property types, so a
            // line can carry different decorations at each end.
            ObjectManager.ChangePropertyDirect(SelectedObjs, ePropertyType.PROPERTY_LINESTARTSHAPE, type);
            CanvasDrawing.DrawChild(SelectedObjs);
        }

        private void menuItem_EndShape_Click(object sender, RoutedEventArgs e)
        {
            // Null is the default, so an unmatched item name removes the end shape.
            eShapeType type = eShapeType.Null;
            MenuItem menuItem = e.Source as System.Windows.Controls.MenuItem;
            if (menuItem.Name == "menuItem_EndNull") type = eShapeType.Null;
            else if (menuItem.Name == "menuItem_EndTriangle") type = eShapeType.Triangle;
            else if (menuItem.Name == "menuItem_EndArrow") type = eShapeType.Arrow;
            else if (menuItem.Name == "menuItem_EndArrow2") type = eShapeType.Arrow2;
            else if (menuItem.Name == "menuItem_EndRect") type = eShapeType.Rect;
            else if (menuItem.Name == "menuItem_EndCircle") type = eShapeType.Circle;

            ObjectManager.ChangePropertyDirect(SelectedObjs, ePropertyType.PROPERTY_LINEENDSHAPE, type);
            CanvasDrawing.DrawChild(SelectedObjs);
        }

        private void menuItem_ScaleBarType_Click(object sender, RoutedEventArgs e)
        {
            eScaleBarType type = eScaleBarType.Type0;
            MenuItem menuItem = e.Source as System.Windows.Controls.MenuItem;
            // Only two scale bar item names are recognised; any other name applies Type0.
            if (menuItem.Name == "menuItem_ScaleBarType0") type = eScaleBarType.Type0;
            else if (menuItem.Name == "menuItem_ScaleBarType1") type = eScaleBarType.Type1;
            ObjectManager.ChangePropertyDirect(SelectedObjs, ePropertyType.PROPERTY_SCALEBARTYPE, type);
            CanvasDrawing.DrawChild(SelectedObjs);
        }

        private void menuItem_CompassType_Click(object sender, RoutedEventArgs e)
        {
            eCompassType type = eCompassType.Type0;
            MenuItem menuItem = e.Source as System.Windows.Controls.MenuItem;
            if (menuItem.Name == "menuItem_CompassType0") type = eCompassType.Type0;
            else if (menuItem.Name == "menuItem_CompassType1") type = eCompassType.Type1;
            else if (menuItem.Name == "menuItem_CompassType2") type = eCompassType.Type2;
            else if (menuItem.Name == "menuItem_CompassType3") type = eCompassType.Type3;
            else if (menuItem.Name == "menuItem_CompassType4") type = eCompassType.Type4;
            else if (menuItem.Name == "menuItem_CompassType5") type = eCompassType.Type5;
            else if (menuItem.Name == "menuItem_CompassType6") type = eCompassType.Type6;
            else if (menuItem.Name == "menuItem_CompassType7") type = eCompassType.Type7;
            ObjectManager.ChangePropertyDirect(SelectedObjs, ePropertyType.PROPERTY_COMPASSTYPE, type);
            CanvasDrawing.DrawChild(SelectedObjs);
            // After the redraw, Update is also called on the selection, which the other shape
            // handlers do not do.
            SelectedObjs.Update();
        }

        private void menuItem_IndexmapType_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = e.Source as System.Windows.Controls.MenuItem;
            // Index map menu items are named by position, prefix plus "Indexmap_" plus an index,
            // so item i applies LoadedIndexmaps[i]. If no name matches, nothing changes.
            for (int i = 0; i < ObjectManager.LoadedIndexmapCount; i++)
            {
                if (menuItem.Name == $"{_contextMenuItemNamePrefix}Indexmap_{i}")
                {
                    ObjectManager.ChangePropertyDirect(SelectedObjs, ePropertyType.PROPERTY_INDEXMAPTYPE, ObjectManager.LoadedIndexmaps[i]);
                    CanvasDrawing.DrawChild(SelectedObjs);
                    SelectedObjs.Update();
                    // The loop stops at the first match, so at most one index map is applied per
                    // click.
                    break;
                }
            }
        }

        /// <summary>
        /// Called when it changes the size of an element
        /// </summary>
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Resize receives the new width and height first, and the flag records that the view
            // size has changed.
            Resize(e.NewSize.Width, e.NewSize.Height);
            _isViewSizeChanged = true;

            // Sets watermarks at the bottom center of the NEditor.
            if (_isValidLicense == false || _licenseType == eLicenseType.Error)
            {
                textWatermark1.Visibility = Visibility.Visible;
                // The watermark is measured with unbounded space so that DesiredSize gives its
                // natural size, which the centring below needs before the element is laid out.
                textWatermark1.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                Size textDesiredSize1 = textWatermark1.DesiredSize;
                // For example, with an 800×600 canvas and a 200×20 text, x1 is (800-200)/2 = 300
                // and y1 is 600-20-65 = 515, which places the text 65 units above the bottom edge.
                double x1 = (canvasRect.ActualWidth - textDesiredSize1.Width) / 2;
                double y1 = canvasRect.ActualHeight - textDesiredSize1.Height - 65;
                Canvas.SetLeft(textWatermark1, x1);
                Canvas.SetTop(textWatermark1, y1);

                textWatermark2.Visibility = Visibility.Visible;
                textWatermark2.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                Size textDesiredSize2 = textWatermark2.DesiredSize;
                // sets text position to the center of window.
                double x2 = (canvasRect.ActualWidth - textDesiredSize2.Width) / 2;
                // textWatermark2 is placed below textWatermark1.
                double y2 = y1 + textDesiredSize1.Height + 5;
                Canvas.SetLeft(textWatermark2, x2);
                Canvas.SetTop(textWatermark2, y2);
            }
        }

        private void menuItem_OpacityA_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (ValidateTextInputAtSizeComboBox(e.Key) == false)
            {
                e.Handled = true;
                return;
            }

            // Opacity is a whole-number percentage, so the decimal key is blocked here.
            if (e.Key == Key.Decimal)
            {
                e.Handled = true;
                return;
            }

            if (e.Key == Key.Return)
            {
                ComboBox cmbColorOpacity = sender as ComboBox;
                if (cmbColorOpacity != null)
                {
                    double val;
                    // Text that does not parse, or that parses above 100, is reset to "100", and
                    // text below 1 is reset to "1". This rewrites the box so that the Text parsed
                    // next is always in the range 1 to 100.
                    if (double.TryParse(cmbColorOpacity.Text, out val) == false || val > 100)
                    {
                        cmbColorOpacity.Text = "100";
                        val = 100;
                    }
                    if (val < 1)
                    {
                        cmbColorOpacity.Text = "1";
                        val = 1;
                    }

                    float newValue = 100f;
                    try
                    {
                        // The value sent on is parsed again from the Text as a float, clamped to 1
                        // to 100, and falls back to 100 if conversion fails.
                        newValue = Convert.ToSingle(cmbColorOpacity.Text);
                        if (newValue < 1)
                            newValue = 1;
                        else if (newValue > 100)
                            newValue = 100;
                    }
                    catch (Exception)
                    {
                        newValue = 100;
                    }

                    // The opacity is applied only when something is selected, but the box's Text
                    // has already been rewritten to the clamped value either way.
                    if (SelectedObjs.Count > 0)
                        ChangePropertyOpacity(cmbColorOpacity, newValue);
                }
            }
        }

        private void menuItem_OpacityA_DropDownClosed(object sender, EventArgs e)
        {
            ComboBox cmbColorOpacity = sender as ComboBox;
            if (cmbColorOpacity == null || cmbColorOpacity.SelectedItem == null)
                return;

            double val = 100;
            try
            {
                // The selected item is converted to a number and the box's Text is forced to "100"
                // or "1" if the value is out of range; an item that cannot be converted counts as
                // 100.
                val = Convert.ToDouble(cmbColorOpacity.SelectedItem);
            }
            catch (Exception)
            {
                val = 100;
            }

            if (val > 100)
            {
                cmbColorOpacity.Text = "100";
                val = 100;
            }
            else if (val < 1)
            {
                cmbColorOpacity.Text = "1";
                val = 1;
            }

            float newValue = 100f;
            try
            {
                // As in the key handler, the opacity passed on comes from the Text, clamped to 1
                // to 100, with 100 as the fallback.
                newValue = Convert.ToSingle(cmbColorOpacity.Text);
                if (newValue < 1)
                    newValue = 1;
                else if (newValue > 100)
                    newValue = 100;
            }
            catch (Exception)
            {
                newValue = 100;
            }

            if (SelectedObjs.Count > 0)
                ChangePropertyOpacity(cmbColorOpacity, newValue);
        }
        /// <summary>
        /// Changes the opacity of the selected annotation.
        /// </summary>
        /// <param name="cmbColorOpacity">A ComboBox that includes value of the opacity.</param>
        /// <param name="opacity">The approperate value to be changed to.</param>
        private void ChangePropertyOpacity(ComboBox cmbColorOpacity, float opacity)
        {
            // The box's Name selects one of five colour-opacity properties; any other name changes
            // nothing, but the selection is still redrawn.
            if (cmbColorOpacity.Name == $"{_contextMenuItemNamePrefix}{eEditableProperty.LineOpacity}")
                ObjectManager.ChangePropertyDirect(SelectedObjs, ePropertyType.PROPERTY_LINECOLOROPACITY, opacity);
            else if (cmbColorOpacity.Name == $"{_contextMenuItemNamePrefix}{eEditableProperty.ForeColorOpacity}")
                ObjectManager.ChangePropertyDirect(SelectedObjs, ePropertyType.PROPERTY_FORECOLOROPACITY, opacity);
            else if (cmbColorOpacity.Name == $"{_contextMenuItemNamePrefix}{eEditableProperty.BackColorOpacity}")
                ObjectManager.ChangePropertyDirect(SelectedObjs, ePropertyType.PROPERTY_BACKCOLOROPACITY, opacity);
            else if (cmbColorOpacity.Name == $"{_contextMenuItemNamePrefix}{eEditableProperty.FontColorOpacityA}")
                ObjectManager.ChangePropertyDirect(SelectedObjs, ePropertyType.PROPERTY_FONTCOLOROPACITY, opacity);
            else if (cmbColorOpacity.Name == $"{_contextMenuItemNamePrefix}{eEditableProperty.BitmapOpacity}")
                ObjectManager.ChangePropertyDirect(SelectedObjs, ePropertyType.PROPERTY_BITMAPOPACITY, opacity);

            CanvasDrawing.DrawChild(SelectedObjs);
        }

        /// <summary>
        /// Change a coordination type of the 'NanMeasurePoint'.
        /// </summary>
        private void menuItem_MeasurePointCoordType_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = e.Source as System.Windows.Controls.MenuItem;
            if (menuItem == null) return;

            NanMeasurePoint mpAnn;
            // The coordinate type is changed only when exactly one object is selected and it is a
            // NanMeasurePoint; any other selection is ignored.
            if (SelectedObjs.Count == 1 && SelectedObjs[0] is NanMeasurePoint)
                mpAnn = SelectedObjs[0] as NanMeasurePoint;
            else
                return;

            // An unmatched item name leaves CoordType unchanged.
            if (menuItem.Name == "menuItem_Degree") mpAnn.CoordType = eCoordinateType.COORDTYPE_DEGREE;
            else if (menuItem.Name == "menuItem_MGRS") mpAnn.CoordType = eCoordinateType.COORDTYPE_MGRS;
            else if (menuItem.Name == "menuItem_DMS") mpAnn.CoordType = eCoordinateType.COORDTYPE_DMS;
            else if (menuItem.Name == "menuItem_DM") mpAnn.CoordType = eCoordinateType.COORDTYPE_DM;

            // The label position is recomputed before drawing, because a different coordinate
            // format changes the label text; only this one annotation is redrawn.
            mpAnn.ChangeTextPosition(false);
            CanvasDrawing.DrawChild(mpAnn);
        }

        private void menuItem_LineShapeRatio_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (ValidateTextInputAtSizeComboBox(e.Key) == false)
            {
                e.Handled = true;
                return;
            }

            // Shape ratios are whole numbers, so the decimal key is blocked here.
            if (e.Key == Key.Decimal)
            {
                e.Handled = true;
                return;
            }

            if (e.Key == Key.Return)
            {
                ComboBox cmb = sender as ComboBox;
                if (cmb != null)
                {
                    double val = 3;
                    // Unparsable text is reset to "3" and values below 1 are raised to "1", so a
                    // ratio applied from here is always at least 1.
                    if (double.TryParse(cmb.Text, out val) == false)
                    {
                        cmb.Text = "3";
                        val = 3;
                    }

                    if (val < 1)
                    {
                        cmb.Text = "1";
                        val = 1;
                    }

                    // The box's Name selects the start ratio or the end ratio, and any other name
                    // changes nothing. No redraw follows, unlike the other handlers in this class.
                    if (SelectedObjs.Count > 0)
                    {
                        if (cmb.Name == $"{_contextMenuItemNamePrefix}{eEditableProperty.StartShapeRatio}")
                            ObjectManager.ChangePropertyDirect(SelectedObjs, ePropertyType.PROPERTY_LINESTARTSHAPERATIO, val);
                        else if (cmb.Name == $"{_contextMenuItemNamePrefix}{eEditableProperty.EndShapeRatio}")
                            ObjectManager.ChangePropertyDirect(SelectedObjs, ePropertyType.PROPERTY_LINEENDSHAPERATIO, val);
                    }
                }
            }
        }

        private void menuItem_LineShapeRatio_DropDownClosed(object sender, EventArgs e)
        {
            ComboBox cmb = sender as ComboBox;
            if (cmb == null || cmb.SelectedItem == null)
                return;

            double val = 3;
            try
            {
                // A selected item that cannot be converted resets the box to "3"; a value below 1
                // then resets it to "1".
                val = Convert.ToDouble(cmb.SelectedItem);
            }
            catch (Exception)
            {
                cmb.Text = "3";
                val = 3;
            }

            // Values of 1 or more pass through as they are; for example, a selection of 5 applies
            // 5.
            if (val < 1)
            {
                cmb.Text = "1";
                val = 1;
            }

            if (SelectedObjs.Count > 0)
            {
                if (cmb.Name == $"{_contextMenuItemNamePrefix}{eEditableProperty.StartShapeRatio}")
                    ObjectManager.ChangePropertyDirect(SelectedObjs, ePropertyType.PROPERTY_LINESTARTSHAPERATIO, val);
                else if (cmb.Name == $"{_contextMenuItemNamePrefix}{eEditableProperty.EndShapeRatio}")
                    ObjectManager.ChangePropertyDirect(SelectedObjs, ePropertyType.PROPERTY_LINEENDSHAPERATIO, val);
            }
        }

        /// <summary>
        /// '_objMenuDic' collects availble properties.
        /// Private method to avoid creating a PropertyCollections w/o a disired order.
        /// </summary>
        private void SetEditablePropertyCollection(NAnnotation.eAnnType type, params eEditableProperty[] properties)
        {
            // A null or empty property list adds nothing, so a type is registered only when it has
            // at least one editable property.
            if ((properties?.Length ?? 0) > 0)
            {
                // The properties are copied into a new list in the order they were given and
                // wrapped as read-only, so the menu for this annotation type keeps that order and
                // callers cannot change it.
                _objMenuDic.Add(type, (new List<eEditableProperty>(properties)).AsReadOnly());
            }
        }
    }
}
