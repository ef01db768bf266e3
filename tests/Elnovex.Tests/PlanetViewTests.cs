using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Elnovex.NXDL.NGR;
using Elnovex.NXDL.NXPlanet;
using Elnovex.NXDL.NXUSpace;
using Xunit;

namespace Elnovex.Tests
{
    /// <summary>
    /// Parts 012 and 013: planet views on host forms, their shared engine, camera, settings,
    /// capture and message filters. Each view is 200 x 100 pixels.
    /// </summary>
    public class PlanetViewTests : IDisposable
    {
        private static readonly Color Earth = Color.FromArgb(0, 64, 160);

        private readonly System.Collections.Generic.List<Form> m_forms = new System.Collections.Generic.List<Form>();

        public void Dispose()
        {
            m_forms.ForEach(ImageViewTests.Close);
            NXUspaceView.m_pEngine?.Dispose();
            NXUspaceView.m_pEngine = null;
        }

        /// <summary>
        /// A host form showing the views side by side.
        /// </summary>
        private Form Show(params NXPlanetView[] views)
        {
            Form form = new Form();
            form.StartPosition = FormStartPosition.Manual;
            form.Location = new Point(20, 20);
            form.ClientSize = new Size(200 * views.Length, 100);
            for (int i = 0; i < views.Length; i++)
            {
                views[i].SetBounds(200 * i, 0, 200, 100);
                form.Controls.Add(views[i]);
            }
            m_forms.Add(form);
            form.Show();
            Application.DoEvents();
            return form;
        }

        private static Message Wheel(NXPlanetView view, int x, int y, int delta)
        {
            Point p = view.PointToScreen(new Point(x, y));
            return Message.Create(view.Handle, 0x020A, (IntPtr)(delta << 16), (IntPtr)((p.Y << 16) | p.X));
        }

        [Fact]
        public void TheEngineIsMadeOnceCountedPerViewAndReleasedWithTheLastView()
        {
            Assert.Null(NXPlanetView.m_PlanetEngine);
            NXPlanetView flat = new NXPlanetView(null, false), globe = new NXPlanetView(null, true);
            NXPlanetEngine engine = NXPlanetView.m_PlanetEngine;
            Assert.NotNull(engine);
            Form first = Show(flat, globe);
            // The parameterless view gets its view area from the engine when its window is made.
            // A layer child of it is added then; any other child is taken off.
            NXPlanetView later = new NXPlanetView();
            NXPlanetLayer layer = new NXPlanetLayer();
            Button button = new Button();
            later.Controls.Add(layer);
            later.Controls.Add(button);
            Assert.Equal(IntPtr.Zero, later.NativePtr);
            Form second = Show(later);
            Assert.NotEqual(IntPtr.Zero, later.NativePtr);
            Assert.Same(layer, later.GetLayer(layer.GetLayerID()));
            Assert.Equal(new Control[] { layer }, later.Controls.Cast<Control>().ToArray());
            button.Dispose();
            Assert.Same(engine, NXPlanetView.m_PlanetEngine);
            Assert.Equal(new[] { NXPlanetView.eEarthMode.Planet2D, NXPlanetView.eEarthMode.Planet3D, NXPlanetView.eEarthMode.Planet2D },
                new[] { flat.EarthMode, globe.EarthMode, later.EarthMode });
            Assert.True(new[] { flat, globe, later }.All(v => v.RefreshScreen()));

            ImageViewTests.Close(first);
            Assert.Same(engine, NXPlanetView.m_PlanetEngine);
            Assert.False(flat.RefreshScreen());
            ImageViewTests.Close(second);
            Assert.Null(NXPlanetView.m_PlanetEngine);
            // The released engine's filter no longer takes the view's wheel messages.
            Message wheel = Message.Create(IntPtr.Zero, 0x020A, (IntPtr)(120 << 16), IntPtr.Zero);
            Assert.False(Application.FilterMessage(ref wheel));

            // A view made and disposed without a window is counted out too.
            new NXPlanetView(null, true).Dispose();
            Assert.Null(NXPlanetView.m_PlanetEngine);
        }

        /// <summary>
        /// A host's layer drawing the meridian at lon from latitude -10 to 10.
        /// </summary>
        private static NXPlanetLayer Meridian(Func<double> lon)
        {
            NXPlanetLayer layer = new NXPlanetLayer();
            layer.OnRender += (sender, args) =>
            {
                Assert.Equal(eDrawArgsType.DAT_Planet, args.Type);
                args.Graphics.xglVertex3d(lon(), -10, 0);
                args.Graphics.xglVertex3d(new Elnovex.NXDL.XVertex3d(lon(), 10, 0));
                return true;
            };
            return layer;
        }

        private static bool IsYellowNear(Bitmap shot, int x, int y)
        {
            return Enumerable.Range(x - 1, 3).Any(i => shot.GetPixel(i, y).ToArgb() == Color.Yellow.ToArgb());
        }

        [Fact]
        public void CameraAndDisplaySettingsAreKeptAndScreenAndGeoPointsAgreeWithTheCamera()
        {
            NXPlanetView view = new NXPlanetView(null, false);
            Show(view);
            view.ShowGrid = false;
            view.GridType = NXPlanetView.eGridType.GridGARS;
            view.DisplayMode = NXPlanetView.eDisplayMode.DisplayGrayscale;
            view.Brightness = 0.5f;
            view.HeightFactor = 2f;
            view.InverseMouseButton = true;
            view.AutoFocus = true;
            view.ForceDraw = true;
            view.SingleBaseMap = true;
            view.ToolboxMode = NXPlanetView.eToolboxMode.AreaMeasurer;
            view.ToolboxDistUnit = NXPlanetView.eToolboxDistUnit.NauticalMile;
            view.ToolboxAreaUnit = NXPlanetView.eToolboxAreaUnit.SquareYard;
            view.SetIndexMapMode(true);
            view.SetFreezeViewArea(true);
            Assert.Equal(NXPlanetView.eGridType.GridGARS, view.GridType);
            Assert.Equal(NXPlanetView.eDisplayMode.DisplayGrayscale, view.DisplayMode);
            Assert.Equal(0.5f, view.Brightness);
            Assert.Equal(2f, view.HeightFactor);
            Assert.True(!view.ShowGrid && view.InverseMouseButton && view.AutoFocus && view.ForceDraw && view.SingleBaseMap && view.GetIndexMapMode() && view.GetFreezeViewArea());
            Assert.Equal(NXPlanetView.eToolboxMode.AreaMeasurer, view.ToolboxMode);
            Assert.Equal(NXPlanetView.eToolboxDistUnit.NauticalMile, view.ToolboxDistUnit);
            Assert.Equal(NXPlanetView.eToolboxAreaUnit.SquareYard, view.ToolboxAreaUnit);

            // The camera comes down to the highest altitude allowed; the scale is read from it.
            Assert.True(view.MaxZoomOut(true, 5e6));
            int scale = view.CalculateScale();
            Assert.Equal(5e6, view.GetMapAltitude(scale), 0);

            // A meridian 50 window pixels right of the centre, at the scale's 96 pixels an inch.
            double lon = 50 * (scale * 0.0254 / 96) / 111319.49;
            NXRenderLayer layer = Meridian(() => lon);
            Assert.True(view.AddRenderLayer(ref layer));
            using (Bitmap shot = view.CaptureScreen())
            {
                Assert.True(IsYellowNear(shot, 150, 50));
                Assert.Equal(Earth.ToArgb(), shot.GetPixel(140, 50).ToArgb());
            }

            // The wheel zooms in about the mouse: the meridian stays under it, the scale halves.
            view.OnMouseWheel += (v, e) => true;
            Message wheel = Wheel(view, 150, 50, 120);
            Assert.True(Application.FilterMessage(ref wheel));
            Assert.InRange(view.CalculateScale(), scale / 2 - 1, scale / 2 + 1);
            using (Bitmap shot = view.CaptureScreen())
            {
                Assert.True(IsYellowNear(shot, 150, 50));
                Assert.False(IsYellowNear(shot, 100, 50));
            }
            Assert.True(view.MaxZoomIn(true, 5e6));
            Assert.Equal(scale, view.CalculateScale());

            // In 3-D, from higher up, the globe of the earth's radius in pixels lies under the
            // camera, which the wheel left halfway to the meridian; a meridian 20 pixels right of
            // the globe's centre stays under the mouse as the wheel zooms in.
            view.EarthMode = NXPlanetView.eEarthMode.Planet3D;
            Assert.True(view.MaxZoomOut(false, 0) && view.MaxZoomIn(true, 2e7) && view.MaxZoomIn(false, 0));
            double metres = view.CalculateScale() * 0.0254 / 96;
            lon = lon / 2 + Math.Asin(20 * metres / 6378137.0) * 180 / Math.PI;
            Assert.True(view.RefreshScreen());
            double radius = 6378137.0 / metres;
            using (Bitmap shot = view.CaptureScreen())
            {
                Assert.True(IsYellowNear(shot, 120, 50));
                Assert.Equal(Earth.ToArgb(), shot.GetPixel(100 + (int)radius - 2, 50).ToArgb());
                Assert.Equal(Color.Black.ToArgb(), shot.GetPixel(100 + (int)radius + 2, 50).ToArgb());
            }
            wheel = Wheel(view, 120, 50, 120);
            Assert.True(Application.FilterMessage(ref wheel));
            using (Bitmap shot = view.CaptureScreen())
            {
                Assert.True(IsYellowNear(shot, 120, 50));
                Assert.False(IsYellowNear(shot, 110, 50));
            }
            Assert.True(view.RemoveRenderLayer(ref layer));
            Assert.False(view.RemoveRenderLayer(ref layer));
            layer.Dispose();
        }

        [Fact]
        public void TheScreenCaptureIsAnImageOfTheViewsSize()
        {
            NXPlanetView view = new NXPlanetView();
            view.EarthMode = NXPlanetView.eEarthMode.Planet3D;
            Show(view);
            Assert.True(view.RefreshScreen());
            using (Bitmap shot = view.CaptureScreen())
            {
                Assert.Equal(view.Size, shot.Size);
                Assert.Equal(Earth.ToArgb(), shot.GetPixel(100, 50).ToArgb());
                Assert.Equal(Color.Black.ToArgb(), shot.GetPixel(2, 2).ToArgb());
            }
        }

        [Fact]
        public void ThePlanetAndUspaceFiltersPassWheelAndKeyMessagesToTheirEngines()
        {
            NXPlanetView view = new NXPlanetView(null, true);
            Show(view);
            int wheels = 0;
            Keys down = Keys.None, up = Keys.None;
            view.OnMouseWheel += (v, e) => { wheels++; Assert.Same(view, v); return false; };
            view.OnKeyDown += (v, e) => { down = e.KeyCode; return false; };
            view.OnKeyUp += (v, e) => { up = e.KeyCode; return true; };
            int scale = view.CalculateScale();

            // The engine takes a wheel message; a handler answering false keeps the camera.
            Message wheel = Wheel(view, 100, 50, 120);
            Assert.True(Application.FilterMessage(ref wheel));
            Assert.Equal(1, wheels);
            Assert.Equal(scale, view.CalculateScale());
            // A key goes on to the window only when the host's handler lets it.
            Message keyDown = Message.Create(view.Handle, 0x0100, (IntPtr)(int)Keys.A, IntPtr.Zero);
            Message keyUp = Message.Create(view.Handle, 0x0101, (IntPtr)(int)Keys.B, IntPtr.Zero);
            Assert.True(Application.FilterMessage(ref keyDown));
            Assert.False(Application.FilterMessage(ref keyUp));
            Assert.Equal(Keys.A, down);
            Assert.Equal(Keys.B, up);
            // Other messages pass the filter and never reach the view's events.
            Message move = Message.Create(view.Handle, 0x0200, IntPtr.Zero, IntPtr.Zero);
            Assert.False(Application.FilterMessage(ref move));
            Message wheelElsewhere = Message.Create(IntPtr.Zero, 0x020A, (IntPtr)(120 << 16), IntPtr.Zero);
            Assert.False(Application.FilterMessage(ref wheelElsewhere));
            Assert.Equal(1, wheels);

            // The USpace filter asks the USpace views' engine, once there is one; its engine holds
            // no view on this window, so the message goes on.
            using (NXUspaceMessageFilter filter = new NXUspaceMessageFilter())
            {
                Assert.False(filter.PreFilterMessage(ref keyDown));
                NXUspaceView.m_pEngine = new NXUspaceEngine();
                Assert.False(filter.PreFilterMessage(ref keyDown));
                Assert.False(filter.PreFilterMessage(ref move));
            }
            Assert.Equal(Keys.A, down);
        }
    }
}
