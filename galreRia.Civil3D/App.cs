/*
 * Registers a command that builds a docked palette hosting a WPF page on its first run and toggles
 * the palette's visibility on every run. It also keeps the session's 3D flag updated as documents
 * become current.
 */
using System.Drawing;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Windows;
using galreRia.Civil3D.UI;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using Size = System.Drawing.Size;

namespace galreRia.Civil3D
{
    public class App
    {
        private static PaletteSet _paletteSet;

        [CommandMethod("VGISINIT", CommandFlags.Session)]
        public static void Start()
        {
            // The palette and the document event handler are set up only once; later runs go
            // straight to the visibility toggle.
            if (_paletteSet == null)
            {
                Core.TryAuthorize();

                Application.DocumentManager.DocumentBecameCurrent += DocumentManagerOnDocumentBecameCurrent;

                _paletteSet = new PaletteSet("Publish to galreRia", State.GalreRiaDockablePaneId);
                _paletteSet.MinimumSize = new Size(350, 800);
                _paletteSet.DockEnabled = DockSides.Left | DockSides.Right;
                _paletteSet.Dock = DockSides.Right;
                _paletteSet.Style = PaletteSetStyles.Snappable | PaletteSetStyles.ShowPropertiesMenu | PaletteSetStyles.ShowAutoHideButton | PaletteSetStyles.ShowCloseButton;

                var elmHost = new System.Windows.Forms.Integration.ElementHost();

                elmHost.AutoSize = true;
                elmHost.Dock = System.Windows.Forms.DockStyle.Fill;
                elmHost.Anchor = System.Windows.Forms.AnchorStyles.Right;

                elmHost.Child = new GalreRiaPage();

                _paletteSet.Add("galreRiaPage", elmHost);
            }

            _paletteSet.KeepFocus = true;
            // Because the current value is flipped, running the command again hides an open
            // palette.
            _paletteSet.Visible = !_paletteSet.Visible;

        }

        private static void DocumentManagerOnDocumentBecameCurrent(object sender, DocumentCollectionEventArgs e)
        {
            var next = e.Document;
            if (!next.IsActive)
            {
                return;
            }

            // True only when the upper Z of the drawing's extents is above the global point
            // tolerance, so a drawing lying flat at Z 0 counts as not 3D.
            State.Session.IsActiveView3D = next.Database.Extmax.Z > Autodesk.AutoCAD.Geometry.Tolerance.Global.EqualPoint;
        }
    }
}
