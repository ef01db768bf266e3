/*
 * Puts an image view on a real 200 x 100 form that is shown on screen, and checks what it draws by
 * copying its window's pixels from the screen. ShowRaster and RasterLayer build the usual setup: a
 * gray composites layer over a TIFF written by the shared RasterTests helper, fitted to the
 * window. Every screen check traces a window pixel back to a world x through the view's centre and
 * its metres per pixel, and from there to a raster column. Dispose must run in order: the form
 * first, then the view, the layer and the files.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using BitMiracle.LibTiff.Classic;
using Elnovex.NXDL;
using Elnovex.NXDL.NCC;
using Elnovex.NXDL.NRS;
using Elnovex.NXDL.NVC;
using Elnovex.NXDL.NXImage;
using Xunit;

namespace Elnovex.Tests
{
    /// <summary>
    /// Part 010: the image view on a host form, its layers, camera, events and settings, and the
    /// library's start-up. The raster is a 4 x 3 file placed with 10 m pixels from (100, 200) to
    /// (140, 230), its columns 100, 150, 200 and 250; the view is 200 x 100 pixels, so ZoomFit
    /// gives 0.3 m a pixel and puts (120, 215) at (100, 50).
    /// </summary>
    public class ImageViewTests : IDisposable
    {
        /// <summary>
        /// The helper writes and loads the TIFFs, and the bands the layers show come from those
        /// files, so Dispose releases it only after the form, view and layer that use them.
        /// </summary>
        private readonly RasterTests m_files = new RasterTests();
        /// <summary>
        /// These fields hold whatever the test created, so that Dispose can free it even after a
        /// failed assert; any of them can be null.
        /// </summary>
        private Form m_form;
        private NXImageView m_view;
        private NXImageLayer m_layer;

        /// <summary>
        /// Closing the form disposes its child controls first; the null-conditional calls then
        /// cover a view or layer that never got a form.
        /// </summary>
        public void Dispose()
        {
            Close(m_form);
            m_view?.Dispose();
            m_layer?.Dispose();
            m_files.Dispose();
        }

        internal static void Close(Form form)
        {
            // A form that is null or already disposed is skipped, so calling Close twice is
            // harmless.
            if (form != null && !form.IsDisposed)
            {
                form.Close();
                form.Dispose();
                // Handles the messages that closing the form queues before the next test opens a
                // window.
                Application.DoEvents();
            }
        }

        /// <summary>
        /// A 200 x 100 host form showing the view with the children.
        /// </summary>
        internal static Form Host(Control view, params Control[] children)
        {
            Form form = new Form();
            form.ClientSize = new Size(200, 100);
            // A manual position puts the form at a known place on the screen, and CopyFromScreen
            // in Screen reads pixels from exactly that place.
            form.StartPosition = FormStartPosition.Manual;
            form.Location = new Point(20, 20);
            view.Dock = DockStyle.Fill;
            form.Controls.Add(view);
            view.Controls.AddRange(children);
            form.Show();
            // Lets the form paint once before returning, so the first screen capture sees the
            // view's drawing.
            Application.DoEvents();
            return form;
        }

        /// <summary>
        /// A host form showing an image view with the layers as its children.
        /// </summary>
        private T Show<T>(T view, params NXImageLayer[] children) where T : NXImageView
        {
            // The view is stored before the form is built, so Dispose still frees it if Host
            // throws.
            m_view = view;
            m_form = Host(view, children);
            return view;
        }

        /// <summary>
        /// A composites layer showing the raster's band in gray, loaded as a host does; another
        /// name gives a raster of the same place whose columns are 50 darker.
        /// </summary>
        private NXImageLayerComposites RasterLayer(string name = "image.tif")
        {
            // The default file gives columns 100, 150, 200 and 250, and any other name gives 50,
            // 100, 150 and 200; the byte is first + 50 x.
            int first = name == "image.tif" ? 100 : 50;
            XRSLoadFile file = m_files.Load(m_files.WriteTiff(name, 1, 8, SampleFormat.UINT, (b, x, y) => first + 50 * x));
            XDMBand band = file.GetBandAt(0);
            // Places the band over x 100 to 140 and y 200 to 230 with its 4 x 3 pixels, which
            // gives the 10 m pixels every traced example here relies on.
            band.SetBoundRect(100, 140, 200, 230, 4, 3);
            XDMComposite comp = CompositeTests.GrayOf(band);
            NXImageLayerComposites layer = new NXImageLayerComposites();
            // Adding the composite must succeed, or the layer would draw nothing and the screen
            // checks would fail for an unrelated reason.
            Assert.True(layer.GetXDMCompManager().AddXDMComposite(ref comp));
            return layer;
        }

        private NXImageView ShowRaster()
        {
            m_layer = RasterLayer();
            NXImageView view = Show(new NXImageView());
            Assert.True(view.AddImageLayer(ref m_layer));
            // Fitting 40 m x 30 m into 200 x 100 pixels needs 0.3 m a pixel, because of the height
            // (40 / 200 = 0.2 is smaller); the later traces start from this.
            Assert.True(view.ZoomFit());
            return view;
        }

        /// <summary>
        /// The gray the window shows at the pixels of its middle row: which raster column (0 for
        /// none) lies under each.
        /// </summary>
        private static int[] Row(NXImageView view, params int[] xs)
        {
            using (Bitmap shot = Screen(view))
            {
                // The layer is gray, so the red byte stands for all three channels; row 50 is the
                // window's middle row, which maps to world y 215.
                return xs.Select(x => (int)shot.GetPixel(x, 50).R).ToArray();
            }
        }

        /// <summary>
        /// What the view's window shows on the screen.
        /// </summary>
        internal static Bitmap Screen(Control view)
        {
            // A 24-bit format drops alpha, so ToArgb comparisons against opaque colours match what
            // the screen shows.
            Bitmap shot = new Bitmap(view.Width, view.Height, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            using (Graphics g = Graphics.FromImage(shot))
            {
                // CopyFromScreen reads the real screen, so the form must be visible and not
                // covered by another window at capture time.
                g.CopyFromScreen(view.PointToScreen(Point.Empty), Point.Empty, shot.Size);
            }
            return shot;
        }

        [Fact]
        public void HostFormShowsTheRasterOfItsCompositesLayer()
        {
            NXImageView view = ShowRaster();
            NXImageLayerComposites layer = (NXImageLayerComposites)view.Layers[0];
            int updates = 0;
            // Counts back-buffer redraws, which shows that RefreshScreen actually reached the
            // composites layer.
            layer.OnUpdateBackBufferEnd += () => updates++;

            Assert.True(view.RefreshScreen());
            Application.DoEvents();

            Assert.True(updates > 0);
            using (Bitmap shot = Screen(view))
            {
                // Outside the raster, then a left and a right column of it.
                Assert.Equal(Color.FromArgb(0, 0, 0).ToArgb(), shot.GetPixel(10, 50).ToArgb());
                // Pixel 60 is world x 120 + (60 - 100) x 0.3 = 108, which is in column 0, so it
                // reads 100; pixel 150 is x 135, which is in column 3, so it reads 250; pixel 10
                // is x 93, off the raster, so it stays black.
                Assert.Equal(Color.FromArgb(100, 100, 100).ToArgb(), shot.GetPixel(60, 50).ToArgb());
                Assert.Equal(Color.FromArgb(250, 250, 250).ToArgb(), shot.GetPixel(150, 50).ToArgb());
            }
        }

        /// <summary>
        /// A host's view that stretches its layers as the chevron menu does.
        /// </summary>
        private class EnhancingView : NXImageView
        {
            public bool Enhance(eCompCutType cut)
            {
                // Stretches every layer's composites over all their pixels with the given cut and
                // a linear stretch.
                return ApplyEnhance(eCompStretchCoverage.eAll, cut, eCompStretchType.eLinear);
            }
        }

        [Fact]
        public void EnhanceStretchesTheCompositesOfTheViewsLayers()
        {
            EnhancingView view = Show(new EnhancingView(), new NXImageLayerGrid());
            // With only a grid layer there is no composite to stretch, so Enhance reports false.
            Assert.False(view.Enhance(eCompCutType.eMinMax));
            NXImageLayer layer = RasterLayer();
            // The layer becomes a child control like a designer's layer and is also registered,
            // which matches how the layer test stacks its children.
            view.Controls.Add(layer);
            Assert.True(view.AddImageLayer(ref layer));
            Assert.True(view.ZoomFit());

            // The cut 100..250 stretched linearly: the left columns black, the right ones white.
            Assert.True(view.Enhance(eCompCutType.eMinMax));
            using (Bitmap shot = Screen(view))
            {
                // A min-max cut of 100 to 250 maps column 0 (100) to 0 and column 3 (250) to 255.
                Assert.Equal(Color.FromArgb(0, 0, 0).ToArgb(), shot.GetPixel(60, 50).ToArgb());
                Assert.Equal(Color.FromArgb(255, 255, 255).ToArgb(), shot.GetPixel(150, 50).ToArgb());
            }
        }

        [Fact]
        public void ZoomAndPanMoveTheWorldUnderTheWindow()
        {
            NXImageView view = ShowRaster();
            // Pixels 20, 50, 90 and 150 map to world x 96, 105, 117 and 135 at 0.3 m a pixel: off
            // the raster, then columns 0, 1 and 3.
            Assert.Equal(new[] { 0, 100, 150, 250 }, Row(view, 20, 50, 90, 150));

            // Each zoom step is a factor of 2: at 0.15 m the same pixels map to x 108, 112.5,
            // 118.5 and 127.5, which gives columns 0, 1, 1 and 2.
            Assert.True(view.Zoom(1));
            Assert.Equal(new[] { 100, 150, 150, 200 }, Row(view, 20, 50, 90, 150));
            // Two steps out from 0.15 gives 0.6 m: x 72, 90, 114 and 150, so only pixel 90 (column
            // 1) is still on the raster.
            Assert.True(view.Zoom(-2));
            Assert.Equal(new[] { 0, 0, 150, 0 }, Row(view, 20, 50, 90, 150));
            // A zero step changes nothing and reports false.
            Assert.False(view.Zoom(0));

            Assert.True(view.ZoomFit());
            // With x 110 at pixel 100 and 0.3 m a pixel, the pixels map to x 86, 95, 107 and 125:
            // off, off, column 0 and column 2.
            Assert.True(view.SetWorldToCenter(110, 215));
            Assert.Equal(new[] { 0, 0, 100, 200 }, Row(view, 20, 50, 90, 150));
        }

        [Fact]
        public void LayersOfEachKindAreStackedAddedRemovedAndOrderedAndAGridStays()
        {
            // The Tops are 35 apart, and the asserts below expect the stack to be re-laid with the
            // same spacing starting at 40.
            NXImageLayer grid = new NXImageLayerGrid { Top = 110 };
            NXImageLayer box = new NXImageLayerBoundBox { Top = 40 };
            NXImageLayer comp = RasterLayer();
            comp.Top = 75;
            NXImageLayer link = new NXImageLayerCompLink { Top = 145 };
            NXImageLayer stereo = new NXImageLayerStereoComposites { Top = 180 };
            NXImageLayer ui = new NXImageLayerUI { Top = 215 };
            NXImageLayer editor = new NXImageLayerVectorEditor { Top = 250 };

            // Children stack with a larger Top at a lower index, as a designer adds them.
            NXImageView view = Show(new NXImageView(), editor, ui, stereo, link, grid, comp, box);

            // The form's window registers the children from the bottom of the stack up.
            Assert.Equal(new object[] { editor, ui, stereo, link, grid, comp, box }, view.Layers.Cast<object>().ToArray());
            // The grid is a layer, so it stays among the view's controls.
            Assert.Contains(grid, view.Controls.Cast<Control>());
            Button button = new Button();
            view.Controls.Add(button);
            // The view does not keep a control that is not a layer.
            Assert.DoesNotContain(button, view.Controls.Cast<Control>());
            button.Dispose();

            // Dragging the box below the grid puts it there and closes the stack up.
            box.Top = 120;
            // The box, set to 120, now lies between the grid (110) and the link (145), and the
            // whole stack is re-spaced to 40, 75, 110 and so on.
            Assert.Equal(new[] { 40, 75, 110, 145, 180, 215, 250 }, new[] { comp, grid, box, link, stereo, ui, editor }.Select(l => l.Top).ToArray());
            // Dragging the bottom layer up between the box and the link puts it there.
            editor.Top = 130;
            Assert.Equal(new[] { 40, 75, 110, 145, 180, 215, 250 }, new[] { comp, grid, box, editor, link, stereo, ui }.Select(l => l.Top).ToArray());

            // A second remove finds nothing and returns false; re-adding puts the layer at the end
            // of Layers, whatever its Top.
            Assert.True(view.RemoveImageLayer(grid));
            Assert.False(view.RemoveImageLayer(grid));
            Assert.DoesNotContain(grid, view.Layers.Cast<object>());
            Assert.True(view.AddImageLayer(ref grid));
            Assert.Equal(grid, view.Layers[view.Layers.Count - 1]);
        }

        [Fact]
        public void ADraggedLayerIsPaintedInItsNewPlaceInTheStack()
        {
            NXImageLayer bright = RasterLayer();
            bright.Top = 75;
            NXImageLayer dark = RasterLayer("dark.tif");
            dark.Top = 40;
            NXImageView view = Show(new NXImageView(), bright, dark);
            Assert.True(view.ZoomFit());
            // Row 20 lies above the layers' buttons.
            using (Bitmap shot = Screen(view))
            {
                // Pixel (60, 20) is world (108, 224), which lies in column 0: the dark layer (Top
                // 40) is on top, so it reads 50 rather than 100.
                Assert.Equal(50, shot.GetPixel(60, 20).R);
            }

            // Dragging the top layer's button below the other one puts that one on top.
            dark.Top = 100;
            // The paint that follows the reorder must run before the next capture.
            Application.DoEvents();
            using (Bitmap shot = Screen(view))
            {
                Assert.Equal(100, shot.GetPixel(60, 20).R);
            }
        }

        [Fact]
        public void ALayerAddedOrRemovedShowsWithoutAnotherCall()
        {
            NXImageView view = Show(new NXImageView());
            // The view is placed by hand at the same centre and scale that ZoomFit would give, so
            // pixel 60 again maps to column 0.
            Assert.True(view.SetWorldToCenter(120, 215));
            Assert.True(view.SetWorldPerScreen(0.3, 0.3));
            m_layer = RasterLayer();
            Assert.True(view.AddImageLayer(ref m_layer));
            // No explicit refresh is called, so the value 100 proves that adding the layer
            // repainted the view, and the 0 after removal proves the same for removing it.
            Assert.Equal(new[] { 100 }, Row(view, 60));
            Assert.True(view.RemoveImageLayer(m_layer));
            Assert.Equal(new[] { 0 }, Row(view, 60));
        }

        /// <summary>
        /// A square from window pixel (70, 30) to (130, 70), as a polygon's four vertices (its left
        /// side closing it) or a rectangle's two corners, is drawn as its four sides over the image,
        /// with no diagonal through (100, 50).
        /// </summary>
        [Theory]
        [InlineData(eXvcObjType.Polygon)]
        [InlineData(eXvcObjType.Rectangle)]
        public void APolygonOrRectangleInTheVectorEditorIsDrawnAsItsClosedOutlineOverTheImage(eXvcObjType type)
        {
            NXImageView view = ShowRaster();
            NXImageLayer layer = new NXImageLayerVectorEditor();
            Assert.True(view.AddImageLayer(ref layer));
            NXImageLayerVectorEditor editor = (NXImageLayerVectorEditor)layer;

            // At 0.3 m a pixel around (120, 215), x 111 and 129 map to pixels 70 and 130, and y
            // 221 and 209 map to rows 30 and 70.
            ArrayList vertices = type == eXvcObjType.Polygon
                ? new ArrayList { new XVertex3d(111, 221, 0), new XVertex3d(129, 221, 0), new XVertex3d(129, 209, 0), new XVertex3d(111, 209, 0) }
                : new ArrayList { new XVertex3d(111, 221, 0), new XVertex3d(129, 209, 0) };
            editor.InsertNewOBJ(type, vertices, true);
            Assert.True(view.RefreshScreen());
            using (Bitmap shot = Screen(view))
            {
                foreach (Point p in new[] { new Point(100, 30), new Point(130, 50), new Point(100, 70), new Point(70, 50) })
                {
                    Color c = shot.GetPixel(p.X, p.Y);
                    // The outline's colour is judged as yellowish (red and green well above blue)
                    // rather than matched exactly, and the label names the failing point.
                    Assert.True(c.R > c.B + 50 && c.G > c.B + 50, p + " " + c);
                }
                // The centre is world (120, 215) in column 2, so it shows the plain gray 200,
                // which rules out a drawn diagonal.
                Assert.Equal(Color.FromArgb(200, 200, 200).ToArgb(), shot.GetPixel(100, 50).ToArgb());
            }
        }

        [Fact]
        public void AnObjectTheVectorEditorPutsInItsLayerReachesTheHostsCreatedHandler()
        {
            NXImageLayer layer = new NXImageLayerVectorEditor();
            m_layer = layer;
            NXImageView view = Show(new NXImageView());
            Assert.True(view.AddImageLayer(ref layer));
            NXImageLayerVectorEditor editor = (NXImageLayerVectorEditor)layer;
            XvcObj created = null;
            // Returning true from the handler accepts the object; the handler stores it so the
            // test can check what was passed.
            editor.OnObjectCreated += obj => { created = obj; return true; };

            XvcObj inserted = editor.InsertNewOBJ(eXvcObjType.Polygon, new ArrayList { new XVertex3d(0, 0, 0), new XVertex3d(4, 0, 0), new XVertex3d(4, 3, 0) }, true);

            // Three vertices make a polygon of size 3, and the handler and the return value both
            // see it as a polygon.
            XvcPolygon polygon = Assert.IsType<XvcPolygon>(created);
            Assert.Equal(3, polygon.GetSize());
            Assert.IsType<XvcPolygon>(inserted);
        }

        [Fact]
        public void WheelKeyAndRenderEventsReachTheHostAndFalseStopsTheDefault()
        {
            NXImageView view = ShowRaster();
            bool allow = false;
            int wheels = 0;
            view.OnMouseWheel += (v, e) => { wheels++; Assert.Same(view, v); Assert.Equal(120, e.Delta); return allow; };
            Point centre = view.PointToScreen(new Point(100, 50));
            // The wheel message carries a delta of 120 in the high word of wParam and packs the
            // screen point as y high and x low in lParam; the point is the window centre.
            Message wheel = Message.Create(view.Handle, 0x020A, (IntPtr)(120 << 16), (IntPtr)((centre.Y << 16) | centre.X));

            // The handler returned false, so the filter consumes the message and the view keeps
            // its fit: pixel 20 is still x 96, off the raster.
            Assert.True(Application.FilterMessage(ref wheel));
            Assert.Equal(new[] { 0 }, Row(view, 20));
            allow = true;
            Assert.True(Application.FilterMessage(ref wheel));
            // An allowed wheel zooms in once to 0.15 m, so pixel 20 maps to x 108, in column 0.
            Assert.Equal(new[] { 100 }, Row(view, 20));
            // A wheel message for another window goes to the view the mouse is over.
            Message elsewhere = Message.Create(IntPtr.Zero, 0x020A, (IntPtr)(120 << 16), wheel.LParam);
            // A message aimed at no window is passed on, and the handler is not called, until the
            // view is marked as under the mouse.
            Assert.False(Application.FilterMessage(ref elsewhere));
            view.SetUnderMouse(true);
            Assert.True(Application.FilterMessage(ref elsewhere));
            // A second zoom in gives 0.075 m: x 120 - 80 x 0.075 = 114, which is in column 1.
            Assert.Equal(new[] { 150 }, Row(view, 20));
            // The handler ran three times: two direct wheels and the redirected one, but not the
            // one that was passed on.
            Assert.Equal(3, wheels);

            Keys down = Keys.None, up = Keys.None;
            view.OnKeyDown += (v, e) => { down = e.KeyCode; return false; };
            view.OnKeyUp += (v, e) => { up = e.KeyCode; return true; };
            // These are the key-down and key-up messages for A sent to the view's own window.
            Message keyDown = Message.Create(view.Handle, 0x0100, (IntPtr)(int)Keys.A, IntPtr.Zero);
            Message keyUp = Message.Create(view.Handle, 0x0101, (IntPtr)(int)Keys.A, IntPtr.Zero);
            // The key-down handler returns false, so the message is filtered; the key-up handler
            // returns true, so the message goes on.
            Assert.True(Application.FilterMessage(ref keyDown));
            Assert.False(Application.FilterMessage(ref keyUp));
            Assert.Equal(Keys.A, down);
            Assert.Equal(Keys.A, up);

            // The host draws a line across the window's middle row while the view renders.
            Assert.True(view.ZoomFit());
            int renders = 0, ends = 0;
            view.OnRender += () =>
            {
                renders++;
                // The graphics draw into the view's current render, so the line appears in the
                // same frame as the layers.
                using (XImageGraphics g = new XImageGraphics(new NXImageViewDrawArgs()))
                {
                    g.xglVertex3d(0, 50, 0);
                    g.xglVertex3d(new XVertex3d(200, 50, 0));
                }
            };
            view.OnRenderEnd += () => ends++;
            Assert.True(view.RefreshScreen());
            // One refresh raises each render event exactly once.
            Assert.Equal(1, renders);
            Assert.Equal(1, ends);
            using (Bitmap shot = Screen(view))
            {
                Color line = shot.GetPixel(100, 50);
                Assert.True(line.R > line.B + 50 && line.G > line.B + 50, line.ToString());
                // Pixel (60, 40) is world (108, 218), in column 0 away from the line, so the
                // raster still shows under the host's drawing.
                Assert.Equal(Color.FromArgb(100, 100, 100).ToArgb(), shot.GetPixel(60, 40).ToArgb());
            }
        }

        [Fact]
        public void StereoBackgroundMapAndSpatialReferenceSettingsAreKept()
        {
            m_view = new NXImageView();
            NXImageView view = m_view;
            view.StereoViewType = eStereoType.eAnaglyph;
            view.StereoPixelOffsetX = 2.5;
            view.StereoPixelOffsetY = -1;
            view.StereoColorMaskL = eStereoColorMask.eGreen;
            view.StereoColorMaskR = eStereoColorMask.eCyan;
            view.StereoFirstLineAsLeft = true;
            view.StereoSwap = true;
            view.BackgroundMapVisible = true;
            view.BackgroundMapAlpha = 0.5f;
            view.BackgroundMapContrast = 1.5f;
            view.BackgroundMapBrightness = 0.8f;
            view.BackgroundMapSaturation = 0.2f;
            view.BackgroundMapInterpolPixel = true;
            view.SetBackgroundMapStretchType(eCompStretchType.eEqualize);
            view.SetBackgroundMapStretchCoverage(eCompStretchCoverage.eVisible);
            XSpatialReference utm = new XSpatialReference();
            // importFromEPSG returns 0 when the code imports; the reference then serves as the
            // background map's origin.
            Assert.Equal(0, utm.importFromEPSG(32652));
            view.SpatialReference = utm;

            Assert.Equal(eStereoType.eAnaglyph, view.StereoViewType);
            Assert.Equal(2.5, view.StereoPixelOffsetX);
            Assert.Equal(-1, view.StereoPixelOffsetY);
            Assert.Equal(eStereoColorMask.eGreen, view.StereoColorMaskL);
            Assert.Equal(eStereoColorMask.eCyan, view.StereoColorMaskR);
            Assert.True(view.StereoFirstLineAsLeft && view.StereoSwap && view.BackgroundMapVisible && view.BackgroundMapInterpolPixel);
            Assert.Equal(new[] { 0.5f, 1.5f, 0.8f, 0.2f }, new[] { view.BackgroundMapAlpha, view.BackgroundMapContrast, view.BackgroundMapBrightness, view.BackgroundMapSaturation });
            Assert.Equal(eCompStretchType.eEqualize, view.GetBackgroundMapStretchType());
            Assert.Equal(eCompStretchCoverage.eVisible, view.GetBackgroundMapStretchCoverage());
            string wkt = null, back = null;
            utm.exportToWkt(ref wkt);
            // The origin reference is compared through its WKT, so the check is that the view
            // keeps the same reference rather than the same object.
            view.BackgroundMapOriginSR.exportToWkt(ref back);
            Assert.Equal(wkt, back);

            // A view whose window is gone has no native view: it keeps nothing and reads defaults.
            view.Dispose();
            // After Dispose the properties read their defaults and the calls report false; the
            // grid was never added, so the test frees it itself.
            Assert.Equal(eStereoType.eNone, view.StereoViewType);
            Assert.False(view.ZoomFit());
            NXImageLayer grid = new NXImageLayerGrid();
            Assert.False(view.AddImageLayer(ref grid));
            grid.Dispose();
        }

        [Fact]
        public unsafe void StartUpCodeRanOnceWhenTheLibraryLoaded()
        {
            // These check the library's load-time state as it stands: the counter is 1, the
            // start-up state is initialized, the two flags are set and one exit handler is
            // registered.
            Assert.Equal(1, Module1.del);
            Assert.Equal(__scrt_native_startup_state.initialized, Module1.__scrt_current_native_startup_state);
            Assert.True(Module1.den && Module1.deq && Module1.AtExitRegistered == 1);
            // OnDomainUnload, and nothing else, waits for the unload.
            Assert.Equal(1, c.ModuleUninitializer._ModuleUninitializer.Count);
        }
    }
}
