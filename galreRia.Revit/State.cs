/*
 * Gives process-wide access to the settings-backed API URL, the portal address, the dockable pane
 * id and the one shared session.
 */
using System;
using Autodesk.Revit.UI;
using galreRia.Revit.GalreRiaApi.ViewModels;

namespace galreRia.Revit
{
    static class State
    {
        public static string ApiUrl => Properties.Settings.Default.ApiUrl;

        public static string PortalUrl => "https://portal.mapsite.example";

        /// <summary>
        /// A new GUID is generated each time this type initializes.
        /// </summary>
        public static Guid GalreRiaDockablePaneId { get; set; } = Guid.NewGuid();

        public static SessionViewModel Session { get; set; } = new SessionViewModel();
    }
}
