/*
 * Drives NXMilmapView hosted on a real Windows Forms form: engine sharing, navigation and scale
 * choice, toolbox settings, render layers, wheel and key messages, and the XML that a map
 * configuration writes. Tests that need a visible window call Show, which stores the host form in
 * m_form; Dispose closes it and releases any view or layer kept in m_view or m_layer. Drawing is
 * checked by capturing the window and testing single pixels for the line colour, so every pixel
 * position follows from the 200 × 100 view and its centre at (100, 50).
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Elnovex.NXDL;
using Elnovex.NXDL.NGR;
using Elnovex.NXDL.NXMilmap;
using Xunit;

namespace Elnovex.Tests
{
    /// <summary>
    /// Part 011: the map view on a host form, its navigation, settings, render layers and
    /// messages, and the map configuration. The view is 200 x 100 pixels; the engine's scales are
    /// 1:5M (index 0) to 1:5K (index 9), 1:250K at index 4.
    /// </summary>
    public class MapViewTests : IDisposable
    {
        private Form m_form;
        /// <summary>
        /// Kept only so that Dispose releases them; each stays null unless a test assigns it.
        /// </summary>
        private NXMilmapView m_view;
        private NXMilmapLayer m_layer;

        /// <summary>
        /// Runs after each test; the null checks cover tests that never set m_view or m_layer.
        /// </summary>
        public void Dispose()
        {
            ImageViewTests.Close(m_form);
            m_view?.Dispose();
            m_layer?.Dispose();
        }

        private NXMilmapView Show(NXMilmapView view, params Control[] children)
        {
            m_form = ImageViewTests.Host(view, children);
            return view;
        }

        /// <summary>
        /// Whether the pixel shows a yellow line rather than the grey background.
        /// </summary>
        private static bool Line(Bitmap shot, int x, int y)
        {
            Color c = shot.GetPixel(x, y);
            // Grey has equal channels, so it cannot pass both R > 200 and B < 100.
            return c.R > 200 && c.G > 200 && c.B < 100;
        }

        [Fact]
        public void HostFormsViewsShareOneEngineAndAreReleasedOnClose()
        {
            NXMilmapView first = Show(new NXMilmapView());
            NXMilmapEngine engine = NXMilmapView.m_MapEngine;
            // Every view uses the static m_MapEngine, so a second view added straight to the form
            // registers with the same engine and gets a native view of its own.
            NXMilmapView second = new NXMilmapView();
            m_form.Controls.Add(second);

            Assert.Same(engine, NXMilmapView.m_MapEngine);
            Assert.Contains(first, engine.m_MapViews.Cast<object>());
            Assert.Contains(second, engine.m_MapViews.Cast<object>());
            Assert.NotEqual(IntPtr.Zero, second.GetNativePtr());

            // Closing the form must unregister both views and zero their native pointers; DoEvents
            // lets the pending close messages run first.
            m_form.Close();
            Application.DoEvents();
            Assert.DoesNotContain(first, engine.m_MapViews.Cast<object>());
            Assert.DoesNotContain(second, engine.m_MapViews.Cast<object>());
            Assert.Equal(IntPtr.Zero, first.GetNativePtr());
            Assert.Equal(IntPtr.Zero, second.GetNativePtr());
        }

        [Fact]
        public void NavigationSetsCentreAndScaleAndPlacesMapPointsInTheWindow()
        {
            NXMilmapView view = Show(new NXMilmapView());
            // Index 4 is 1:250K, so the CADRG scale reads 250000.
            Assert.True(view.SetGeoToCenter(4, new XVertex2d(127, 37)));
            NXMilmapDrawArgs args = view.GetDrawArgs();
            Assert.Equal(4, args.ScaleIndex);
            Assert.Equal(127, args.CenterPos.x);
            Assert.Equal(37, args.CenterPos.y);
            Assert.Equal(250000, view.CalculateCADRGScale());

            // Zoom in within the scale, then out: the nearest scale follows.
            Assert.True(view.Zoom(4, 2));
            // Factor 2 at 1:250K gives 1:125K, and the nearest engine scale is index 5.
            Assert.Equal(125000, view.CalculateCADRGScale());
            Assert.Equal(5, view.CalculateScale());
            // Factor 0.5 at index 5, 1:100K, gives 1:200K, which is nearest to index 4.
            Assert.True(view.Zoom(5, 0.5));
            Assert.Equal(4, view.CalculateScale());
            // Index 10 lies past the last scale, index 9.
            Assert.False(view.Zoom(10, 1));
            Assert.False(view.IsExistScale(10));

            // Two degrees by one fit the window at 0.01 degree a pixel, at the nearest scale.
            Assert.True(view.ZoomFitRect(9, 126, 36.5, 128, 37.5, true));
            // The nearest scale index is 0, and the centre moves to the rectangle's middle,
            // longitude 127.
            Assert.Equal(0, view.CalculateScale());
            Assert.Equal(127, view.GetDrawArgs().CenterPos.x);
            NXMilmapLayer layer = m_layer = new NXMilmapLayer();
            // A vertical line at longitude 127.5 from latitude 36.6 to 37.4: at 0.01 degree a
            // pixel it lies 50 pixels right of the centre, at x = 150, and spans rows 10 to 90.
            layer.OnRender += (s, a) =>
            {
                a.Graphics.xglVertex3d(127.5, 36.6, 0);
                a.Graphics.xglVertex3d(new XVertex3d(127.5, 37.4, 0));
                return true;
            };
            Assert.True(view.AddRenderLayer(ref layer));
            using (Bitmap shot = view.CaptureScreen())
            {
                Assert.True(Line(shot, 150, 50));
                Assert.False(Line(shot, 140, 50));
            }
        }

        [Fact]
        public void GridTypeAndToolboxModeAreKept()
        {
            // The view is never shown; these properties must hold without a window.
            m_view = new NXMilmapView();
            NXMilmapView view = m_view;
            view.GridType = NXMilmapView.eGridType.GridGARS;
            view.ShowGrid = true;
            view.ToolboxMode = NXMilmapView.eToolboxMode.DistanceMeasurer;
            view.ToolboxDistUnit = NXMilmapView.eToolboxDistUnit.NauticalMile;
            Assert.Equal(NXMilmapView.eGridType.GridGARS, view.GridType);
            Assert.True(view.ShowGrid);
            Assert.Equal(NXMilmapView.eToolboxMode.DistanceMeasurer, view.ToolboxMode);
            Assert.Equal(NXMilmapView.eToolboxDistUnit.NauticalMile, view.ToolboxDistUnit);

            // ToolboxSet shares state with the view, so changes made through it read back from the
            // view.
            NXMilmapToolBox toolbox = view.ToolboxSet;
            toolbox.ToolboxMode = NXMilmapView.eToolboxMode.AreaMeasurer;
            toolbox.LineThick = 2.5;
            Assert.Equal(NXMilmapView.eToolboxMode.AreaMeasurer, view.ToolboxMode);
            Assert.Equal(2.5, view.ToolboxSet.LineThick);
        }

        [Fact]
        public void RenderLayerChildDrawsOnEachPaintAndOnlyLayersStayChildren()
        {
            NXMilmapLayer layer = new NXMilmapLayer();
            NXMilmapLayerComposites composites = new NXMilmapLayerComposites();
            Button button = new Button();
            NXMilmapDrawArgs seen = null;
            int renders = 0;
            // The ortho handler draws in window pixels: a horizontal line across the full
            // 200-pixel width at row 20.
            layer.OnOrthoRender += (s, a) =>
            {
                renders++;
                seen = a;
                a.Graphics.xglVertex3d(0, 20, 0);
                a.Graphics.xglVertex3d(200, 20, 0);
                return true;
            };
            NXMilmapView view = Show(new NXMilmapView(), layer, composites, button);
            // Only the two layer controls stay in Controls and m_Layers; the button is left out,
            // so the test disposes it itself.
            Assert.Equal(new object[] { layer, composites }, view.Controls.Cast<object>().ToArray());
            Assert.Equal(new object[] { layer, composites }, view.m_Layers.Cast<object>().ToArray());
            button.Dispose();

            // Painting while the form was shown may already have called the handler, so the count
            // restarts before the explicit refresh.
            renders = 0;
            Assert.True(view.RefreshScreen());
            Assert.Equal(1, renders);
            Assert.Equal(eDrawArgsType.DAT_Milmap, seen.Type);
            // The layer controls (150 pixels wide) cover the window's left.
            using (Bitmap shot = ImageViewTests.Screen(view))
            {
                Assert.True(Line(shot, 180, 20));
                Assert.False(Line(shot, 180, 50));
            }

            // Once the layer is removed, a refresh no longer calls the handler, so the count stays
            // at 1.
            Assert.True(view.RemoveRenderLayer(layer));
            Assert.True(view.RefreshScreen());
            Assert.Equal(1, renders);
        }

        /// <summary>
        /// A host's configuration that reads its XML.
        /// </summary>
        private class XmlConfig : NXMilmapConfig
        {
            /// <summary>
            /// Parses GetXMLString so that the tests can query the written configuration with
            /// XPath.
            /// </summary>
            public XmlDocument Xml()
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(GetXMLString());
                return doc;
            }
        }

        [Fact]
        public void ConfigurationFilesMapAndPinBoardScalesAndWritesWhatWasSet()
        {
            XmlConfig config = new XmlConfig();
            MilmapScaleFDB fdb = new MilmapScaleFDB { ID = 1, CADRGScale = "50000", GeoNamePath = "geo", CellDepth = 1 };
            fdb.arrDataSrc.Add("fdb");
            MilmapScaleFiles files = new MilmapScaleFiles { ID = 2, Level = 3, PixelSize = "0.5", FileExtension = "tif", StretchByFile = true };
            files.arrDataSrc.Add("images");
            MilmapScalePBP pbp = new MilmapScalePBP { ID = 3, FontSize = 14, MinLevel = 2, PinTo = "Files" };
            pbp.arrDataSrc.Add("pins");
            // One FDB scale, one files scale and one PBP scale.
            Assert.True(config.Add(fdb) && config.Add(files) && config.Add(pbp));

            // Count and GetIdx cover only the map scales, because the PBP scale is kept in its own
            // list; that puts files at index 1.
            Assert.Equal(2, config.Count);
            Assert.Equal(1, config.GetNumOfPBPScales());
            Assert.Same(pbp, config.GetPBPScaleAt(0));
            Assert.Equal(1, config.GetIdx(files));

            XmlDocument doc = config.Xml();
            XmlElement f = (XmlElement)doc.SelectSingleNode("/XMilmap/MapScales/Scale[@ID='2']");
            // A files scale is written with Type RPF, and its source path becomes the element's
            // text.
            Assert.Equal(new[] { "RPF", "3", "0.5", "tif", "True", "images" }, new[] { f.GetAttribute("Type"), f.GetAttribute("Level"), f.GetAttribute("PixelSize"), f.GetAttribute("FileExtension"), f.GetAttribute("StretchByFile"), f.InnerText });
            XmlElement p = (XmlElement)doc.SelectSingleNode("/XMilmap/PBPScales/Scale");
            // MaxLevel and RenderColor were never set, so they are written as -1 and FFFFFFFF.
            Assert.Equal(new[] { "PBP", "14", "2", "-1", "Files", "FFFFFFFF", "pins" }, new[] { p.GetAttribute("Type"), p.GetAttribute("FontSize"), p.GetAttribute("MinLevel"), p.GetAttribute("MaxLevel"), p.GetAttribute("PinTo"), p.GetAttribute("RenderColor"), p.InnerText });
            Assert.Equal("FDB", ((XmlElement)doc.SelectSingleNode("/XMilmap/MapScales/Scale[@ID='1']")).GetAttribute("Type"));

            // Removing both leaves only the FDB scale; the removed scale's index reads -1 and no
            // PBP element remains.
            Assert.True(config.Remove(files) && config.Remove(pbp));
            Assert.Equal(1, config.Count);
            Assert.Equal(-1, config.GetIdx(files));
            Assert.Empty(config.Xml().SelectNodes("//PBPScales/Scale").Cast<XmlNode>());
        }

        [Fact]
        public void ConfigurationKeepsAnAmpersandInAPath()
        {
            XmlConfig config = new XmlConfig();
            // The ampersand must be escaped in the written XML or LoadXml in Xml() would throw;
            // reading the attribute and text back returns the raw characters.
            MilmapScaleFDB fdb = new MilmapScaleFDB { ID = 1, GeoNamePath = @"maps\geo & names" };
            fdb.arrDataSrc.Add(@"maps\roads & rivers");
            Assert.True(config.Add(fdb));

            XmlElement e = (XmlElement)config.Xml().SelectSingleNode("/XMilmap/MapScales/Scale");
            Assert.Equal(new[] { @"maps\geo & names", @"maps\roads & rivers" }, new[] { e.GetAttribute("GeoNamePath"), e.InnerText });
        }

        [Fact]
        public void MessageFilterHandsWheelAndKeysToTheViewAndLetsOthersThrough()
        {
            NXMilmapView view = Show(new NXMilmapView());
            Assert.True(view.SetGeoToCenter(4, new XVertex2d(127, 37)));
            bool allow = false;
            int wheels = 0;
            // The handler counts its calls and checks the delta; its return value decides whether
            // the zoom goes ahead.
            view.OnMouseWheel += (v, e) => { wheels++; Assert.Equal(120, e.Delta); return allow; };
            Point centre = view.PointToScreen(new Point(100, 50));
            // 0x020A is the Windows mouse-wheel message: wParam carries the delta, 120 for one
            // notch, in its high word, and lParam packs the screen point with y high and x low.
            Message wheel = Message.Create(view.Handle, 0x020A, (IntPtr)(120 << 16), (IntPtr)((centre.Y << 16) | centre.X));

            // The host's handler stops the zoom, then lets it: one scale in, then twice the factor.
            Assert.True(Application.FilterMessage(ref wheel));
            // FilterMessage returns true even though the handler refused, so the message is
            // consumed either way while the scale stays put.
            Assert.Equal(250000, view.CalculateCADRGScale());
            allow = true;
            Assert.True(Application.FilterMessage(ref wheel));
            // One notch by scale moves from 1:250K to 1:100K; by zoom factor the next notch goes
            // from 1:100K to 1:50K.
            Assert.Equal(100000, view.CalculateCADRGScale());
            view.WheelZoomAction = NXMilmapView.eWheelZoomAction.ByZoomFactor;
            Assert.True(Application.FilterMessage(ref wheel));
            Assert.Equal(50000, view.CalculateCADRGScale());
            Assert.Equal(3, wheels);

            Keys down = Keys.None;
            view.OnKeyDown += (v, e) => { down = e.KeyCode; return false; };
            // 0x0100 is the key-down message: it reaches OnKeyDown and is consumed although the
            // handler returns false, while 0x0200, a mouse move, passes through.
            Message key = Message.Create(view.Handle, 0x0100, (IntPtr)(int)Keys.A, IntPtr.Zero);
            Assert.True(Application.FilterMessage(ref key));
            Assert.Equal(Keys.A, down);
            Message move = Message.Create(view.Handle, 0x0200, IntPtr.Zero, IntPtr.Zero);
            Assert.False(Application.FilterMessage(ref move));
        }

        [Fact]
        public void AWheelStepAboutTheMouseKeepsTheMapPointUnderIt()
        {
            NXMilmapView view = Show(new NXMilmapView());
            Assert.True(view.SetGeoToCenter(4, new XVertex2d(127, 37)));
            view.OnMouseWheel += (v, e) => true;
            // At 1:250K a pixel is 250000 * 0.0254 / 96 m, a degree 111319.49 m: the mouse at
            // (150, 25) is over (lon, lat); a corner is drawn there, its arms 10 pixels long.
            double d = 250000 * 0.0254 / 96 / 111319.49, lon = 127 + 50 * d, lat = 37 + 25 * d;
            NXMilmapLayer layer = m_layer = new NXMilmapLayer();
            // The corner has one arm going up from (lon, lat) and one going right.
            layer.OnRender += (s, a) =>
            {
                a.Graphics.xglVertex3d(lon, lat + 10 * d, 0);
                a.Graphics.xglVertex3d(lon, lat, 0);
                a.Graphics.xglVertex3d(lon + 10 * d, lat, 0);
                return true;
            };
            Assert.True(view.AddRenderLayer(ref layer));
            Point mouse = view.PointToScreen(new Point(150, 25));
            Message wheel = Message.Create(view.Handle, 0x020A, (IntPtr)(120 << 16), (IntPtr)((mouse.Y << 16) | mouse.X));

            // One scale in (1:100K): the corner stays under the mouse, its arms 25 pixels long.
            Assert.Equal(NXMilmapView.eZoomType.MousePostion, view.ZoomType);
            Assert.True(Application.FilterMessage(ref wheel));
            // 1:250K to 1:100K is a factor of 2.5, so the arms grow from 10 to 25 pixels: the
            // vertical one covers rows 0 to 25 at x = 150, the horizontal one x = 150 to 175 at
            // row 25, and x = 140 lies left of the corner.
            Assert.Equal(100000, view.CalculateCADRGScale());
            using (Bitmap shot = view.CaptureScreen())
            {
                Assert.True(Line(shot, 150, 10));
                Assert.True(Line(shot, 170, 25));
                Assert.False(Line(shot, 140, 25));
            }
        }

        [Fact]
        public void AViewTheEngineRefusesHasNoNativeViewAndStillDisposes()
        {
            // The shared engine is saved and swapped for a disposed one; the finally block puts it
            // back so later tests find a working engine.
            NXMilmapEngine shared = NXMilmapView.m_MapEngine;
            NXMilmapView.m_MapEngine = new NXMilmapEngine();
            NXMilmapView.m_MapEngine.Dispose();
            try
            {
                // The disposed engine refuses the view, which leaves it with no native pointer and
                // makes RefreshScreen fail, yet Dispose still completes.
                NXMilmapView view = new NXMilmapView();
                Assert.Equal(IntPtr.Zero, view.GetNativePtr());
                Assert.False(view.RefreshScreen());
                view.Dispose();
            }
            finally
            {
                NXMilmapView.m_MapEngine = shared;
            }
        }
    }
}
