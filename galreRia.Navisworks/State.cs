/*
 * Gives static access to the API URL from the settings, the portal base URL, and one shared
 * SessionViewModel that Core, the API client, the event watcher and the pane all use.
 */
using System;
using galreRia.Navisworks.GalreRiaApi.ViewModels;

namespace galreRia.Navisworks
{
    static internal class State
    {
        public static string ApiUrl => Properties.Settings.Default.ApiUrl;

        public static string PortalUrl => "https://geoportal.example";

        public static Guid GalreRiaDockablePaneId { get; set; } = Guid.NewGuid();

        public static SessionViewModel Session { get; set; } = new ();
    }
}
