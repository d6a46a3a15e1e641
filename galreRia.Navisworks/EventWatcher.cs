/*
 * Keeps Session.IsActiveView3D in step with the active document. Each active-document change
 * subscribes to that document's model collection, and each change to that collection works out
 * again whether the active sheet is a 3D view. On unloading, the handler is removed from the
 * current document and the application event is detached.
 */
using System;
using Autodesk.Navisworks.Api;
using Autodesk.Navisworks.Api.Plugins;
using galreRia.Navisworks.GalreRiaApi.ViewModels;

namespace galreRia.Navisworks
{
    [Plugin("EventWatcher", "galreRia")]
    public class EventWatcher : EventWatcherPlugin
    {
        public override void OnLoaded()
        {
            Autodesk.Navisworks.Api.Application.ActiveDocumentChanged += ApplicationOnActiveDocumentChanged;
        }

        private void ApplicationOnActiveDocumentChanged(object sender, EventArgs e)
        {
            if (Autodesk.Navisworks.Api.Application.ActiveDocument != null)
                Autodesk.Navisworks.Api.Application.ActiveDocument.Models.CollectionChanged += ModelsOnCollectionChanged;
        }

        private void ModelsOnCollectionChanged(object sender, EventArgs e)
        {
            // Gives false when no document is open or the active sheet is not a 3D view.
            State.Session.IsActiveView3D = Autodesk.Navisworks.Api.Application.ActiveDocument?.ActiveSheetType == SheetType.Sheet3dView;
        }

        public override void OnUnloading()
        {
            if (Autodesk.Navisworks.Api.Application.ActiveDocument != null)
                Autodesk.Navisworks.Api.Application.ActiveDocument.Models.CollectionChanged -= ModelsOnCollectionChanged;

            Autodesk.Navisworks.Api.Application.ActiveDocumentChanged -= ApplicationOnActiveDocumentChanged;
        }
    }
}
