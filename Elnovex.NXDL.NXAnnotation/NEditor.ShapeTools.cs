// Elnovex.NXDL.NXAnnotation.NEditor.cs
// ver 3.0.0.1
using Elnovex.NXDL.NXAnnotation.NAnnotation;
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using IO = System.IO;

namespace Elnovex.NXDL.NXAnnotation
{
    /// <summary>
    /// Interaction logic for NEditor.xaml
    /// </summary>
    public partial class NEditor : UserControl
    {
		#region Member Functions
		/// <summary>
		/// Handles a tool where a single left press both creates and finishes the object, a
		/// measure-height or a measure-angle, so mouse move and mouse up need no branch of their
		/// own. Every event that does not return early, whatever its type, still ends in
		/// HandleMousePostGeneralMessage.
		/// </summary>
		private void HandleMouseMeasureAngleMessage(MouseEventArgs e)
		{
			// _currentPt and _currentGp are fields shared by all the handlers in this class, so
			// they always hold the latest pointer position in both screen and world coordinates.
			_currentPt = e.GetPosition(canvasBack);
			_currentGp = CanvasArgs.ScreenToWorld(_currentPt);

			//////////////////////////////////////////////////////////////////////////
			if (e.RoutedEvent.Name == "PreviewMouseDown")
			{
				// Runs on a press of any button, before the left-button check, so a right or
				// middle click also passes through here.
				TextEndEditMode();

				// The cast holds because WPF raises PreviewMouseDown with MouseButtonEventArgs.
				if (((MouseButtonEventArgs)e).ChangedButton == MouseButton.Left)
				{
					SelectNone();

					#region CNewPoly 생성
					if (CreateNewItem == null)
					{
						NanObj obj = null;

						// Any mode that reaches this handler other than MeasureHeight creates a
						// measure-angle object.
						if (_canvasMode == eCanvasMode.MeasureHeight)
						{
							obj = ObjectManager.CreateNewMeasureHeight(0);

							((NanMeasureHeight)obj).SR = CanvasArgs.SR.Clone();
						}
						else
						{
							obj = ObjectManager.CreateNewMeasureAngle();
						}

						// A failed creation returns at once, which also skips
						// HandleMousePostGeneralMessage for this press.
						if (obj == null) { return; }

						SendEventCreatedStartNewObj(obj);

						CanvasDrawing.AddChild(obj);

						// The fixed offsets below are multiplied by this factor, so the default
						// shape keeps the same screen size at any zoom. The X factor is used for
						// the Y offsets as well.
						double pixelOffset = CanvasArgs.GetWorldPerScreenX();

						// B and C get only x and y; z keeps its default.
						XVertex3d B = new XVertex3d();
						XVertex3d C = new XVertex3d();

						B.x = _currentGp.x;
						// Worked example: a click at world (10, 20) with pixelOffset 0.5 gives B =
						// (10, 70) for both tools.
						B.y = (_currentGp.y + (pixelOffset * 100));

						if (_canvasMode == eCanvasMode.MeasureHeight)
						{
							// With the same numbers, the height tool's C is (22.5, 25), a short
							// offset up and to the side.
							C.x = (_currentGp.x + (pixelOffset * 25));
							C.y = (_currentGp.y + (pixelOffset * 10));

						}
						else
						{
							// The angle tool's C is (60, 20), level with the click, so B, the
							// click and C start as a right angle at the clicked point.
							C.x = (_currentGp.x + (pixelOffset * 100));
							C.y = _currentGp.y;
						}

						// Vertices are set only when this press is not at the same screen point as
						// _prevPt. That point is the one saved by the last finished creation, so a
						// click on exactly the same pixel leaves the object without these
						// vertices.
						if (_prevPt.X != _currentPt.X || _prevPt.Y != _currentPt.Y)
						{
							if (_canvasMode == eCanvasMode.MeasureHeight)
							{
								((NanMeasureHeight)obj).SetVertices(B, _currentGp, C);
							}
							else
							{
								((NanMeasureAngle)obj).SetVertices(B, _currentGp, C);
							}
						}

						// This assignment is what makes the finish block below run on the same
						// press.
						CreateNewItem = obj;
					}

					// Reached with CreateNewItem still null only when the creation branch was
					// skipped and nothing was pending. If an item was already pending on entry,
					// that item is the one finished here.
					if (CreateNewItem == null) { return; }

					#endregion

					#region CNewPoly 생성 완료
					// Finishing order: select the item, push the insert command for EditLayer,
					// finish it, switch to Select, send the end event, clear CreateNewItem, then
					// report the mode change.
					SelectedObjs.AddTail(CreateNewItem);

					ObjectManager.PushCommandSetInsert(EditLayer, CreateNewItem);

					FinishObjCreating(CreateNewItem);

					// The old mode is kept before _canvasMode is overwritten so the mode-change
					// event can report which tool was active.
					eCanvasMode oldMode = _canvasMode;

					// The tool is single-shot: after one object, the canvas goes back to Select.
					_canvasMode = eCanvasMode.Select;

					SendEventCreatedEndNewObj(CreateNewItem);

					// CreateNewItem is cleared only after the end event has been sent with it.
					CreateNewItem = null;

					SendEventViewModeChanged(oldMode, eCanvasMode.Select);

					// The saved point feeds the same-point comparison on the next creation. Only x
					// and y of _prevGp are copied.
					_prevPt.X = _currentPt.X;
					_prevPt.Y = _currentPt.Y;
					_prevGp.x = _currentGp.x;
					_prevGp.y = _currentGp.y;
					#endregion
				}
			}
			//////////////////////////////////////////////////////////////////////////

			HandleMousePostGeneralMessage(e);
		}
		/// <summary>
		/// Creates shapes by dragging: the press places a zero-size object at the click, each move
		/// resizes it from the anchor _prevGp to the pointer, and the release sets the final corner
		/// and finishes it. Parallelogram and Trapezoid both use NanTrapezoid and differ only by
		/// the final bool passed to Set.
		/// </summary>
		private void HandleMouseRectangleMessage(MouseEventArgs e)
		{
			_currentPt = e.GetPosition(canvasBack);
			_currentGp = CanvasArgs.ScreenToWorld(_currentPt);

			//////////////////////////////////////////////////////////////////////////
			if (e.RoutedEvent.Name == "PreviewMouseDown")
			{
				TextEndEditMode();

				if (((MouseButtonEventArgs)e).ChangedButton == MouseButton.Left)
				{
					SelectNone();

					#region CNewRectangle, CNewTrapezoid, CNewDiamond, 생성
					if (CreateNewItem == null)
					{
						NanObj obj = null;

						#region CNewRectangle, CNewTrapezoid, CNewDiamond, 생성
						// Any mode not matched in this chain falls to the rectangle. The casts
						// below rely on the same chain, so a new mode must be added to every chain
						// in this method.
						if (_canvasMode == eCanvasMode.Diamond)
						{
							obj = ObjectManager.CreateNewDiamond();
						}
						else if (_canvasMode == eCanvasMode.Parallelogram || _canvasMode == eCanvasMode.Trapezoid)
						{
							obj = ObjectManager.CreateNewTrapezoid();
						}
						else if (_canvasMode == eCanvasMode.ExplainLineTextBox)
						{
							obj = ObjectManager.CreateNewExplainLineTextBox();
						}
						else if (_canvasMode == eCanvasMode.Magnifier)
						{
							obj = ObjectManager.CreateNewMagnifier();
						}
						else if (_canvasMode == eCanvasMode.Arc)
						{
							obj = ObjectManager.CreateNewArc();
						}
						else
						{
							obj = ObjectManager.CreateNewRectangle();
						}
						#endregion

						// A null object returns before the post-general step.
						if (obj == null) { return; }

						////////////////////////////////////////////////////////////////////////////
						SendEventCreatedStartNewObj(obj);


						// Both corners start at the click, so the shape has zero size until the
						// first move.
						if (_prevPt.X != _currentPt.X || _prevPt.Y != _currentPt.Y)
						{
							#region CNewRectangle, CNewTrapezoid, CNewDiamond Setting
							if (_canvasMode == eCanvasMode.Diamond)
							{
								((NanDiamond)obj).Set(_currentGp.x, _currentGp.y, _currentGp.z, _currentGp.x, _currentGp.y, _currentGp.z);
							}
							else if (_canvasMode == eCanvasMode.Parallelogram)
							{
								((NanTrapezoid)obj).Set(_currentGp.x, _currentGp.y, _currentGp.z, _currentGp.x, _currentGp.y, _currentGp.z, true);
							}
							else if (_canvasMode == eCanvasMode.Trapezoid)
							{
								((NanTrapezoid)obj).Set(_currentGp.x, _currentGp.y, _currentGp.z, _currentGp.x, _currentGp.y, _currentGp.z, false);
							}
							else if (_canvasMode == eCanvasMode.ExplainLineTextBox)
							{
								((NanExplainLineTextBox)obj).Set(_currentGp.x, _currentGp.y, _currentGp.z, _currentGp.x, _currentGp.y, _currentGp.z);
							}
							else if (_canvasMode == eCanvasMode.Magnifier)
							{
								((NanMagnifier)obj).Set(_currentGp.x, _currentGp.y, _currentGp.z, _currentGp.x, _currentGp.y, _currentGp.z);
							}
							else if (_canvasMode == eCanvasMode.Arc)
							{
								((NanArc)obj).Set(_currentGp.x, _currentGp.y, _currentGp.z, _currentGp.x, _currentGp.y, _currentGp.z);
							}
							else
							{
								((NanRectangle)obj).Set(_currentGp.x, _currentGp.y, _currentGp.z, _currentGp.x, _currentGp.y, _currentGp.z);
							}
							#endregion
						}

						#region Common Processing
						// The object is added to the canvas even when the initial Set was skipped
						// because the click matched _prevPt.
						CanvasDrawing.AddChild(obj);

						CreateNewItem = obj;
						#endregion
					}

					// _prevGp becomes the fixed anchor corner for the whole drag. Only x and y are
					// copied, while the Set calls below also pass _prevGp.z.
					_prevPt.X = _currentPt.X;
					_prevPt.Y = _currentPt.Y;
					_prevGp.x = _currentGp.x;
					_prevGp.y = _currentGp.y;
					#endregion
				}
			}
			else if (e.RoutedEvent.Name == "PreviewMouseMove")
			{
				#region CNewRectangle, CNewTrapezoid, CNewDiamond Setting
				// Moves with no pending item, such as hovering before a press, change nothing
				// here.
				if (CreateNewItem != null)
				{
					// The test needs exact equality, so Shift held together with Ctrl or Alt does
					// not count. _currentGp is passed by ref and may be changed by the call, and
					// the result is kept in _endShiftGp for the release.
					if (Keyboard.Modifiers == ModifierKeys.Shift)
					{
						_endShiftGp = GetShiftKeyCurrentPosition(_prevGp, ref _currentGp);
					}

					if (_canvasMode == eCanvasMode.Diamond)
					{
						((NanDiamond)CreateNewItem).Set(_prevGp.x, _prevGp.y, _prevGp.z, _currentGp.x, _currentGp.y, _currentGp.z);
					}
					else if (_canvasMode == eCanvasMode.Parallelogram)
					{
						((NanTrapezoid)CreateNewItem).Set(_prevGp.x, _prevGp.y, _prevGp.z, _currentGp.x, _currentGp.y, _currentGp.z, true);
					}
					else if (_canvasMode == eCanvasMode.Trapezoid)
					{
						((NanTrapezoid)CreateNewItem).Set(_prevGp.x, _prevGp.y, _prevGp.z, _currentGp.x, _currentGp.y, _currentGp.z, false);
					}
					else if (_canvasMode == eCanvasMode.ExplainLineTextBox)
					{
						((NanExplainLineTextBox)CreateNewItem).Set(_prevGp.x, _prevGp.y, _prevGp.z, _currentGp.x, _currentGp.y, _currentGp.z);
					}
					else if (_canvasMode == eCanvasMode.Magnifier)
					{
						((NanMagnifier)CreateNewItem).Set(_prevGp.x, _prevGp.y, _prevGp.z, _currentGp.x, _currentGp.y, _currentGp.z);
					}
					else if (_canvasMode == eCanvasMode.Arc)
					{
						((NanArc)CreateNewItem).Set(_prevGp.x, _prevGp.y, _prevGp.z, _currentGp.x, _currentGp.y, _currentGp.z);
					}
					else
					{
						((NanRectangle)CreateNewItem).Set(_prevGp.x, _prevGp.y, _prevGp.z, _currentGp.x, _currentGp.y, _currentGp.z);
					}

					// Redraws only the pending item, once per move.
					CanvasDrawing.DrawChild(CreateNewItem);
				}
				#endregion
			}
			else if (e.RoutedEvent.Name == "PreviewMouseUp")
			{
				#region CNewRectangle, CNewTrapezoid, CNewDiamond, CNewDiamond
				if (CreateNewItem != null)
				{
					#region Set Shift key & current position
					// With Shift held on release, the corner comes from _endShiftGp, set by the
					// last Shift-held move, not from the release position. If no such move
					// happened during this drag, _endShiftGp keeps its earlier value.
					if (Keyboard.Modifiers == ModifierKeys.Shift)
					{
						if (_canvasMode == eCanvasMode.Diamond)
						{
							((NanDiamond)CreateNewItem).Set(_prevGp.x, _prevGp.y, _prevGp.z, _endShiftGp.x, _endShiftGp.y, _endShiftGp.z);
						}
						else if (_canvasMode == eCanvasMode.Parallelogram)
						{
							((NanTrapezoid)CreateNewItem).Set(_prevGp.x, _prevGp.y, _prevGp.z, _endShiftGp.x, _endShiftGp.y, _endShiftGp.z, true);
						}
						else if (_canvasMode == eCanvasMode.Trapezoid)
						{
							((NanTrapezoid)CreateNewItem).Set(_prevGp.x, _prevGp.y, _prevGp.z, _endShiftGp.x, _endShiftGp.y, _endShiftGp.z, false);
						}
						else if (_canvasMode == eCanvasMode.ExplainLineTextBox)
						{
							((NanExplainLineTextBox)CreateNewItem).Set(_prevGp.x, _prevGp.y, _prevGp.z, _endShiftGp.x, _endShiftGp.y, _endShiftGp.z);
						}
						else if (_canvasMode == eCanvasMode.Magnifier)
						{
							((NanMagnifier)CreateNewItem).Set(_prevGp.x, _prevGp.y, _prevGp.z, _endShiftGp.x, _endShiftGp.y, _endShiftGp.z);
						}
						else if (_canvasMode == eCanvasMode.Arc)
						{
							((NanArc)CreateNewItem).Set(_prevGp.x, _prevGp.y, _prevGp.z, _endShiftGp.x, _endShiftGp.y, _endShiftGp.z);
						}
						else
						{
							((NanRectangle)CreateNewItem).Set(_prevGp.x, _prevGp.y, _prevGp.z, _endShiftGp.x, _endShiftGp.y, _endShiftGp.z);
						}
					}
					else
					{
						// Without Shift, the release position itself is the final corner.
						if (_canvasMode == eCanvasMode.Diamond)
						{
							((NanDiamond)CreateNewItem).Set(_prevGp.x, _prevGp.y, _prevGp.z, _currentGp.x, _currentGp.y, _currentGp.z);
						}
						else if (_canvasMode == eCanvasMode.Parallelogram)
						{
							((NanTrapezoid)CreateNewItem).Set(_prevGp.x, _prevGp.y, _prevGp.z, _currentGp.x, _currentGp.y, _currentGp.z, true);
						}
						else if (_canvasMode == eCanvasMode.Trapezoid)
						{
							((NanTrapezoid)CreateNewItem).Set(_prevGp.x, _prevGp.y, _prevGp.z, _currentGp.x, _currentGp.y, _currentGp.z, false);
						}
						else if (_canvasMode == eCanvasMode.ExplainLineTextBox)
						{
							((NanExplainLineTextBox)CreateNewItem).Set(_prevGp.x, _prevGp.y, _prevGp.z, _currentGp.x, _currentGp.y, _currentGp.z);
						}
						else if (_canvasMode == eCanvasMode.Magnifier)
						{
							((NanMagnifier)CreateNewItem).Set(_prevGp.x, _prevGp.y, _prevGp.z, _currentGp.x, _currentGp.y, _currentGp.z);
						}
						else if (_canvasMode == eCanvasMode.Arc)
						{
							((NanArc)CreateNewItem).Set(_prevGp.x, _prevGp.y, _prevGp.z, _currentGp.x, _currentGp.y, _currentGp.z);
						}
						else
						{
							((NanRectangle)CreateNewItem).Set(_prevGp.x, _prevGp.y, _prevGp.z, _currentGp.x, _currentGp.y, _currentGp.z);
						}
					}
					#endregion

					#region Process Magnifier Type
					// The magnifier gets its image delegate and default image size and position
					// only after its geometry is final, then fills its image.
					if (_canvasMode == eCanvasMode.Magnifier)
					{
						((NanMagnifier)CreateNewItem).SetMagnifiedImageDelegate(GetMagnifiedImage);
						((NanMagnifier)CreateNewItem).SetDefaultMagnifiedImageSizePos();
						((NanMagnifier)CreateNewItem).SetMagnifiedImage();
					}
					#endregion

					// The final geometry is drawn before selection and finishing.
					CanvasDrawing.DrawChild(CreateNewItem);

					#region 생성 완료
					// Same finishing order as in the single-click tools.
					SelectedObjs.AddTail(CreateNewItem);

					ObjectManager.PushCommandSetInsert(EditLayer, CreateNewItem);

					FinishObjCreating(CreateNewItem);

					// oldMode is also needed after the switch, to decide whether text editing
					// starts.
					eCanvasMode oldMode = _canvasMode;

					_canvasMode = eCanvasMode.Select;

					SendEventCreatedEndNewObj(CreateNewItem);

					CreateNewItem = null;

					SendEventViewModeChanged(oldMode, eCanvasMode.Select);

					// Explain Line Text Box Type 처리
					if (oldMode == eCanvasMode.ExplainLineTextBox)
					{
						// Only an explain-line text box goes straight into text editing once it is
						// created.
						TextBeginEditMode();
					}
					#endregion
				}
				else
				{
					// A release with no pending item returns without
					// HandleMousePostGeneralMessage.
					return;
				}
				#endregion
			}
			//////////////////////////////////////////////////////////////////////////

			HandleMousePostGeneralMessage(e);
		}
		/// <summary>
		/// Creates text-in-figure objects. Modes ending in A get a fixed default size at the click
		/// and ignore dragging, the other figure modes (Secret and Title included) are sized by
		/// dragging, and each finished object opens text editing.
		/// </summary>
		private void HandleMouseFigureTextMessage(MouseEventArgs e)
		{
			_currentPt = e.GetPosition(canvasBack);
			_currentGp = CanvasArgs.ScreenToWorld(_currentPt);

			//////////////////////////////////////////////////////////////////////////
			if (e.RoutedEvent.Name == "PreviewMouseDown")
			{
				TextEndEditMode();

				if (((MouseButtonEventArgs)e).ChangedButton == MouseButton.Left)
				{
					SelectNone();

					#region CNewFigureText 생성
					if (CreateNewItem == null)
					{
						NanFigureText obj = null;

						// figType stays Rect for every mode not matched below, including Secret
						// and Title.
						eFigureTextType figType = eFigureTextType.Rect;

						if (_canvasMode == eCanvasMode.FigureTextEllipse || _canvasMode == eCanvasMode.FigureTextEllipseA)
						{
							figType = eFigureTextType.Ellipse;
						}
						else if (_canvasMode == eCanvasMode.FigureTextParallelogram || _canvasMode == eCanvasMode.FigureTextParallelogramA)
						{
							figType = eFigureTextType.Parallelogram;
						}
						else if (_canvasMode == eCanvasMode.FigureTextTrapezoid || _canvasMode == eCanvasMode.FigureTextTrapezoidA)
						{
							figType = eFigureTextType.Trapezoid;
						}
						else if (_canvasMode == eCanvasMode.FigureTextDiamond || _canvasMode == eCanvasMode.FigureTextDiamondA)
						{
							figType = eFigureTextType.Diamond;
						}

						// A mode outside every group here leaves obj null, and the handler returns
						// below.
						if (_canvasMode == eCanvasMode.FigureTextRect ||
							_canvasMode == eCanvasMode.FigureTextEllipse ||
							_canvasMode == eCanvasMode.FigureTextParallelogram ||
							_canvasMode == eCanvasMode.FigureTextTrapezoid ||
							_canvasMode == eCanvasMode.FigureTextDiamond)
						{
							obj = ObjectManager.CreateNewFigureText(figType);
						}
						else if (_canvasMode == eCanvasMode.FigureTextRectA ||
							_canvasMode == eCanvasMode.FigureTextEllipseA ||
							_canvasMode == eCanvasMode.FigureTextParallelogramA ||
							_canvasMode == eCanvasMode.FigureTextTrapezoidA ||
							_canvasMode == eCanvasMode.FigureTextDiamondA)
						{
							obj = ObjectManager.CreateNewFigureTextA(figType);
						}
						else if (_canvasMode == eCanvasMode.FigureTextSecret)
						{
							obj = ObjectManager.CreateNewFigureTextSecret();
						}
						else if (_canvasMode == eCanvasMode.FigureTextTitle)
						{
							obj = ObjectManager.CreateNewFigureTextTitle();
						}

						if (obj == null) { return; }

						////////////////////////////////////////////////////////////////////////////
						SendEventCreatedStartNewObj(obj);


						if (_prevPt.X != _currentPt.X || _prevPt.Y != _currentPt.Y)
						{
							#region CNewFigureText Setting
							if (_canvasMode == eCanvasMode.FigureTextRectA ||
								_canvasMode == eCanvasMode.FigureTextEllipseA ||
								_canvasMode == eCanvasMode.FigureTextParallelogramA ||
								_canvasMode == eCanvasMode.FigureTextTrapezoidA ||
								_canvasMode == eCanvasMode.FigureTextDiamondA)
							{
								// The far corner is worked out in screen space and then converted,
								// so the default size is in screen pixels at any zoom. Example: a
								// click at (100, 50) with a DefaultWidth of 80 and a DefaultHeight
								// of 30 gives p2 = (180, 80).
								Point p2 = new Point();
								p2.X = _currentPt.X + obj.DefaultWidth;
								p2.Y = _currentPt.Y + obj.DefaultHeight;
								XVertex3d end = CanvasArgs.ScreenToWorld(p2);

								obj.Set(_currentGp.x, _currentGp.y, _currentGp.z, end.x, end.y, end.z);
							}
							else
							{
								// Drag modes start at zero size, as in the rectangle handler.
								obj.Set(_currentGp.x, _currentGp.y, _currentGp.z, _currentGp.x, _currentGp.y, _currentGp.z);
							}
							#endregion
						}

						#region Common Processing
						CanvasDrawing.AddChild(obj);

						CreateNewItem = obj;
						#endregion
					}

					// Saves the anchor for the drag. A-mode objects also finish with it on
					// release.
					_prevPt.X = _currentPt.X;
					_prevPt.Y = _currentPt.Y;
					_prevGp.x = _currentGp.x;
					_prevGp.y = _currentGp.y;
					#endregion
				}
			}
			else if (e.RoutedEvent.Name == "PreviewMouseMove")
			{
				#region CNewFigureText  Setting
				// A-mode objects keep their default size, so moves leave them untouched.
				if (CreateNewItem != null && _canvasMode != eCanvasMode.FigureTextRectA &&
					_canvasMode != eCanvasMode.FigureTextEllipseA &&
					_canvasMode != eCanvasMode.FigureTextParallelogramA &&
					_canvasMode != eCanvasMode.FigureTextTrapezoidA &&
					_canvasMode != eCanvasMode.FigureTextDiamondA)
				{
					if (Keyboard.Modifiers == ModifierKeys.Shift)
					{
						_endShiftGp = GetShiftKeyCurrentPosition(_prevGp, ref _currentGp);
					}

					((NanFigureText)CreateNewItem).Set(_prevGp.x, _prevGp.y, _prevGp.z, _currentGp.x, _currentGp.y, _currentGp.z);

					CanvasDrawing.DrawChild(CreateNewItem);
				}
				#endregion
			}
			else if (e.RoutedEvent.Name == "PreviewMouseUp")
			{
				#region CNewFigureText 생성 완료
				if (CreateNewItem != null)
				{
					// On release, A-mode objects skip Set and keep the size from the press. Drag
					// modes take the Shift or plain end corner as in the rectangle handler.
					if (_canvasMode != eCanvasMode.FigureTextRectA &&
						_canvasMode != eCanvasMode.FigureTextEllipseA &&
						_canvasMode != eCanvasMode.FigureTextParallelogramA &&
						_canvasMode != eCanvasMode.FigureTextTrapezoidA &&
						_canvasMode != eCanvasMode.FigureTextDiamondA)
					{
						#region Set Shift key & current position
						if (Keyboard.Modifiers == ModifierKeys.Shift)
						{
							((NanFigureText)CreateNewItem).Set(_prevGp.x, _prevGp.y, _prevGp.z, _endShiftGp.x, _endShiftGp.y, _endShiftGp.z);
						}
						else
						{
							((NanFigureText)CreateNewItem).Set(_prevGp.x, _prevGp.y, _prevGp.z, _currentGp.x, _currentGp.y, _currentGp.z);
						}
						#endregion
					}

					// Every figure type is redrawn before finishing, whichever branch ran above.
					CanvasDrawing.DrawChild(CreateNewItem);

					#region 생성 완료
					SelectedObjs.AddTail(CreateNewItem);

					ObjectManager.PushCommandSetInsert(EditLayer, CreateNewItem);

					FinishObjCreating(CreateNewItem);

					eCanvasMode oldMode = _canvasMode;

					_canvasMode = eCanvasMode.Select;

					SendEventCreatedEndNewObj(CreateNewItem);

					CreateNewItem = null;

					SendEventViewModeChanged(oldMode, eCanvasMode.Select);

					// Unlike the other handlers, every figure-text object opens text editing right
					// after creation.
					TextBeginEditMode();
					#endregion
				}
				else
				{
					// A release with no pending item skips the post-general step.
					return;
				}
				#endregion
			}
			//////////////////////////////////////////////////////////////////////////

			HandleMousePostGeneralMessage(e);
		}
		/// <summary>
		/// Creates an ellipse or a radius measure by dragging from the press point to the release
		/// point. CalcRange runs after every Set so the derived values match the corners before
		/// each redraw.
		/// </summary>
		private void HandleMouseEllipseMessage(MouseEventArgs e)
		{
			_currentPt = e.GetPosition(canvasBack);
			_currentGp = CanvasArgs.ScreenToWorld(_currentPt);

			//////////////////////////////////////////////////////////////////////////
			if (e.RoutedEvent.Name == "PreviewMouseDown")
			{
				TextEndEditMode();

				if (((MouseButtonEventArgs)e).ChangedButton == MouseButton.Left)
				{
					SelectNone();

					#region CNewEllipse 생성
					if (CreateNewItem == null)
					{
						NanObj obj = null;

						// Any mode other than MeasureRadius creates a plain ellipse.
						if (_canvasMode == eCanvasMode.MeasureRadius)
						{
							obj = ObjectManager.CreateNewMeasureRadius();
						}
						else
						{
							obj = ObjectManager.CreateNewEllipse();
						}

						if (obj == null) { return; }

						SendEventCreatedStartNewObj(obj);

						// The object starts at zero size unless the click repeats _prevPt.
						if (_prevPt.X != _currentPt.X || _prevPt.Y != _currentPt.Y)
						{
							if (_canvasMode == eCanvasMode.MeasureRadius)
							{
								((NanMeasureRadius)obj).Set(_currentGp.x, _currentGp.y, _currentGp.z, _currentGp.x, _currentGp.y, _currentGp.z);
							}
							else
							{
								((NanEllipse)obj).Set(_currentGp.x, _currentGp.y, _currentGp.z, _currentGp.x, _currentGp.y, _currentGp.z);
							}
						}

						CanvasDrawing.AddChild(obj);

						CreateNewItem = obj;
					}

					// Anchor for the drag, as in the rectangle handler.
					_prevPt.X = _currentPt.X;
					_prevPt.Y = _currentPt.Y;
					_prevGp.x = _currentGp.x;
					_prevGp.y = _currentGp.y;
					#endregion
				}
			}
			else if (e.RoutedEvent.Name == "PreviewMouseMove")
			{
				#region CNewEllipse Setting
				// Moves before a press do nothing.
				if (CreateNewItem != null)
				{

					// The Shift result is kept for the release, and _currentGp may be adjusted by
					// the ref call.
					if (Keyboard.Modifiers == ModifierKeys.Shift)
					{
						_endShiftGp = GetShiftKeyCurrentPosition(_prevGp, ref _currentGp);
					}

					if (_canvasMode == eCanvasMode.MeasureRadius)
					{
						// MeasureRadius 타입으로 설정
						((NanMeasureRadius)CreateNewItem).Set(_prevGp.x, _prevGp.y, _prevGp.z, _currentGp.x, _currentGp.y, _currentGp.z);
					}
					else
					{
						// CNewEllipse 타입으로 설정
						((NanEllipse)CreateNewItem).Set(_prevGp.x, _prevGp.y, _prevGp.z, _currentGp.x, _currentGp.y, _currentGp.z);
					}

					// Da, Db, a, C, *r, theta 값 설정
					CreateNewItem.CalcRange();

					CanvasDrawing.DrawChild(CreateNewItem);
				}
				#endregion
			}
			else if (e.RoutedEvent.Name == "PreviewMouseUp")
			{
				#region CNewEllipse 생성 완룐
				if (CreateNewItem != null)
				{
					#region Set Shift key & current position
					if (Keyboard.Modifiers == ModifierKeys.Shift)
					{
						if (_canvasMode == eCanvasMode.MeasureRadius)
						{
							// MeasureRadius 타입으로 설정
							((NanMeasureRadius)CreateNewItem).Set(_prevGp.x, _prevGp.y, _prevGp.z, _endShiftGp.x, _endShiftGp.y, _endShiftGp.z);
						}
						else
						{
							// CNewEllipse 타입으로 설정
							((NanEllipse)CreateNewItem).Set(_prevGp.x, _prevGp.y, _prevGp.z, _endShiftGp.x, _endShiftGp.y, _endShiftGp.z);
						}
					}
					else
					{
						if (_canvasMode == eCanvasMode.MeasureRadius)
						{
							// MeasureRadius 타입으로 설정
							((NanMeasureRadius)CreateNewItem).Set(_prevGp.x, _prevGp.y, _prevGp.z, _currentGp.x, _currentGp.y, _currentGp.z);
						}
						else
						{
							// CNewEllipse 타입으로 설정
							((NanEllipse)CreateNewItem).Set(_prevGp.x, _prevGp.y, _prevGp.z, _currentGp.x, _currentGp.y, _currentGp.z);
						}
					}
					#endregion

					// CalcRange runs again after the final corner is set, so the drawn and stored
					// values match the release position, or the Shift position if Shift is held.
					CreateNewItem.CalcRange();

					CanvasDrawing.DrawChild(CreateNewItem);

					#region 생성 완룐
					// Same finishing order as the other handlers, with no text editing afterwards.
					SelectedObjs.AddTail(CreateNewItem);

					ObjectManager.PushCommandSetInsert(EditLayer, CreateNewItem);

					FinishObjCreating(CreateNewItem);

					eCanvasMode oldMode = _canvasMode;

					_canvasMode = eCanvasMode.Select;

					SendEventCreatedEndNewObj(CreateNewItem);

					CreateNewItem = null;

					SendEventViewModeChanged(oldMode, eCanvasMode.Select);
					#endregion
				}
				else
				{
					// A release without a pending item returns early.
					return;
				}
				#endregion
			}
			//////////////////////////////////////////////////////////////////////////

			HandleMousePostGeneralMessage(e);
		}
		/// <summary>
		/// Places a symbol bitmap with a single left press and finishes it at once, like the
		/// measure-angle tool. The "SYMBOL" string and other arguments go to the object manager
		/// unchanged.
		/// </summary>
		private void HandleMouseSymbolMessage(MouseEventArgs e)
		{
			_currentPt = e.GetPosition(canvasBack);
			_currentGp = CanvasArgs.ScreenToWorld(_currentPt);

			//////////////////////////////////////////////////////////////////////////
			if (e.RoutedEvent.Name == "PreviewMouseDown")
			{
				TextEndEditMode();

				if (((MouseButtonEventArgs)e).ChangedButton == MouseButton.Left)
				{
					SelectNone();

					#region CNewBitmap 생성
					if (CreateNewItem == null)
					{
						// A null result returns before the post-general step.
						NanBitmap obj = ObjectManager.CreateNewBitmap("SYMBOL", "", 0);

						if (obj == null) { return; }

						SendEventCreatedStartNewObj(obj);

						// Position and image are set only when this press differs from _prevPt, as
						// in the other tools.
						if (_prevPt.X != _currentPt.X || _prevPt.Y != _currentPt.Y)
						{
							#region CNewBitmap setting
							// 이미지가 빈 경우, Point 객체로 설정한다.
							obj.SetCenterPosition(_currentGp.x, _currentGp.y, 1, 1);
							// A placeholder image is attached so the object can be drawn before
							// any real image is given.
							obj.SetImage(NanBitmap.GetDummyImage());
							#endregion
						}

						#region Common Processing
						CanvasDrawing.AddChild(obj);

						CreateNewItem = obj;
						#endregion
					}

					// An item already pending on entry is finished instead of a new one.
					if (CreateNewItem == null) { return; }

					#endregion

					#region CNewBitmap 생성 완료
					SelectedObjs.AddTail(CreateNewItem);

					ObjectManager.PushCommandSetInsert(EditLayer, CreateNewItem);

					FinishObjCreating(CreateNewItem);

					// No old mode is captured here; the event below reports Symbol as the previous
					// mode whatever _canvasMode held.
					_canvasMode = eCanvasMode.Select;

					SendEventCreatedEndNewObj(CreateNewItem);

					CreateNewItem = null;

					SendEventViewModeChanged(eCanvasMode.Symbol, eCanvasMode.Select);

					// Saved after finishing, for the next press's same-point comparison.
					_prevPt.X = _currentPt.X;
					_prevPt.Y = _currentPt.Y;
					_prevGp.x = _currentGp.x;
					_prevGp.y = _currentGp.y;
					#endregion
				}
			}
			//////////////////////////////////////////////////////////////////////////

			HandleMousePostGeneralMessage(e);
		}
		#endregion
    }
}
