using System;
using System.Windows.Forms;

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
            Application.Run(form);
        }
    }
}
