/*
 * Starts the Revit add-in. It registers the publishing dockable pane under the GUID held in State,
 * tracks whether each newly activated view is 3D, and tries to sign in with the saved token. Any
 * startup exception is shown in a dialog, and Succeeded is still returned.
 */
using System;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using galreRia.Revit.UI;

namespace galreRia.Revit
{
    internal class App : IExternalApplication
    {
        public Result OnStartup(UIControlledApplication a)
        {
            try
            {
                GalreRiaUi.Initialize(a);

                var id = new DockablePaneId(State.GalreRiaDockablePaneId);
                a.RegisterDockablePane(id, "Publish to galreRia", new GalreRiaPage());

                a.ViewActivated += OnViewActivated;

                Core.TryAuthorize();
            }
            catch (Exception e)
            {
                TaskDialog.Show("Unable to initialize galreRia add-in", e.Message);
            }

            return Result.Succeeded;
        }

        private void OnViewActivated(object sender, ViewActivatedEventArgs e)
        {
            // A null document or view compares unequal to ThreeD, so the flag becomes false.
            State.Session.IsActiveView3D = e.Document?.ActiveView?.ViewType == Autodesk.Revit.DB.ViewType.ThreeD;
        }

        public Result OnShutdown(UIControlledApplication a)
        {
            return Result.Succeeded;
        }
    }
}
