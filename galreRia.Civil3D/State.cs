/*
 * Process-wide values shared by the palette, export code and API client; the pane id is new on
 * each load, and the API URL comes from settings.
 */
using System;
using galreRia.Civil3D.GalreRiaApi.ViewModels;

namespace galreRia.Civil3D
{
    static class State
    {
        public static Guid GalreRiaDockablePaneId { get; set; } = Guid.NewGuid();

        public static string ApiUrl => Properties.Settings.Default.ApiUrl;

        public static string PortalUrl => "https://portal.example";

        public static SessionViewModel Session { get; set; } = new SessionViewModel();
    }
}
