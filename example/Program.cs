using System;
using System.Windows.Forms;
using Elnovex.NXDL.NIO;
using Elnovex.NXDL.NRS;
using Elnovex.NXDL.NXImage;
using Elnovex.NXDL.NXMilmap;
using Elnovex.NXDL.NXPlanet;
using Elnovex.NXDL.NXVideo;

namespace Elnovex.Example
{
    /// <summary>
    /// Hosts the SDK's view controls, one tab each, as a host program would.
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Form form = new Form();
            form.Text = "Elnovex NXDL SDK";
            form.Width = 1024;
            form.Height = 768;
            TabControl tabs = new TabControl();
            tabs.Dock = DockStyle.Fill;
            form.Controls.Add(tabs);

            // The image view, showing the raster file named on the command line.
            TabPage imageTab = new TabPage("Image");
            NXImageView imageView = new NXImageView();
            imageView.Dock = DockStyle.Fill;
            imageTab.Controls.Add(imageView);
            tabs.TabPages.Add(imageTab);

            NXImageLayer layer = (args.Length > 0) ? CompositesOf(args[0]) : null;
            form.Shown += (sender, e) =>
            {
                if (layer != null && imageView.AddImageLayer(ref layer))
                    imageView.ZoomFit();
            };

            // The map view.
            TabPage mapTab = new TabPage("Map");
            NXMilmapView mapView = new NXMilmapView();
            mapView.Dock = DockStyle.Fill;
            mapTab.Controls.Add(mapView);
            tabs.TabPages.Add(mapTab);

            // The planet view, showing the globe.
            TabPage planetTab = new TabPage("Planet");
            NXPlanetView planetView = new NXPlanetView();
            planetView.EarthMode = NXPlanetView.eEarthMode.Planet3D;
            planetView.Dock = DockStyle.Fill;
            planetTab.Controls.Add(planetView);
            tabs.TabPages.Add(planetTab);

            // The video view, playing the video file named second on the command line.
            TabPage videoTab = new TabPage("Video");
            NXVideoView videoView = new NXVideoView();
            videoView.Dock = DockStyle.Fill;
            videoTab.Controls.Add(videoView);
            tabs.TabPages.Add(videoTab);

            XVideoChannel channel = new XVideoChannel();
            Timer playback = new Timer();
            playback.Interval = 40;
            playback.Tick += (sender, e) =>
            {
                if (!channel.NextFrame())
                    playback.Stop();
            };
            if (args.Length > 1 && channel.Open(args[1]))
            {
                videoView.SetVideoChannelFuse(channel, false);
                playback.Start();
            }

            Application.Run(form);
        }

        /// <summary>
        /// A composites layer showing the file's first three bands as red, green and blue, or its
        /// one band in gray, each stretched from its lowest to its highest value.
        /// </summary>
        private static NXImageLayerComposites CompositesOf(string path)
        {
            string error;
            XRSLoadFile file = new XRasterIO().LoadFile(path, out error, false, eIOCreateXLDMode.None);
            if (file == null)
            {
                Console.Error.WriteLine(error);
                return null;
            }
            bool rgb = file.NumBand >= 3;
            XDMComposite comp = new XDMComposite();
            comp.Mode = rgb ? eCompMode.COMP_RGB : eCompMode.COMP_GRAY;
            for (int i = 0; i < (rgb ? 3 : 1); i++)
            {
                XDMBand band = file.GetBandAt(i);
                int channel = rgb ? 2 - i : 0;
                comp.SetBand(ref band, channel);
                comp.SetCutType(eCompCutType.eMinMax, channel);
            }
            NXImageLayerComposites layer = new NXImageLayerComposites();
            layer.GetXDMCompManager().AddXDMComposite(ref comp);
            return layer;
        }
    }
}
