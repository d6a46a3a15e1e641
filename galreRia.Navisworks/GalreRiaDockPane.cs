/*
 * Provides the dock pane: a WPF GalreRiaPage inside a WinForms ElementHost. Creating the pane
 * first tries to sign in with the saved token, so the session may already be authorized when the
 * page is built. Its plugin id is the one App's button looks up to toggle it.
 */
using Autodesk.Navisworks.Api.Plugins;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using galreRia.Navisworks.UI;

namespace galreRia.Navisworks
{
    [Plugin("galreRia.Page", "galreRia.Page", DisplayName = "Publish to galreRia")]
    [DockPanePlugin(250, 800, MinimumWidth = 250, AutoScroll = false, FixedSize = false)]
    public class GalreRiaDockPane : DockPanePlugin
    {
        public override Control CreateControlPane()
        {
            // The pane starts hidden, and App's button toggles Visible.
            Visible = false;
            Core.TryAuthorize();
            var galreriaPage = new GalreRiaPage();
            var host = new ElementHost
            {
                Dock = DockStyle.Right,
                Anchor = AnchorStyles.Right,
                AutoSize = true,
                Child = galreriaPage
            };
            host.CreateControl();
            return host;
        }

        public override void DestroyControlPane(Control pane)
        {
            pane.Dispose();
        }
    }
}
