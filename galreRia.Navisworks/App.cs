using Autodesk.Navisworks.Api.Plugins;

namespace galreRia.Navisworks
{
    [Plugin(
        "galreRia AP",
        "galreRia",
        DisplayName = "galreRia AP",
        Options = PluginOptions.None)]

    [AddInPlugin(AddInLocation.AddIn,
        Icon = "Content\\logo_16.png",
        LargeIcon = "Content\\logo_32.png")]
    public class App : AddInPlugin
    {
        public override int Execute(params string[] parameters)
        {
            // The lookup string is the plugin id of GalreRiaDockPane, its name followed by its
            // developer id; if either attribute value changes, this returns null and the button
            // does nothing.
            var registeredPlugin = Autodesk.Navisworks.Api.Application.Plugins.FindPlugin("galreRia.Page.galreRia.Page");
            if (registeredPlugin == null) return 0;

            // LoadedPlugin is only populated after loading, so load first and then toggle the
            // pane's visibility.
            if (!registeredPlugin.IsLoaded) registeredPlugin.LoadPlugin();
            if (registeredPlugin.LoadedPlugin is DockPanePlugin loadedPlugin)
                loadedPlugin.Visible = !loadedPlugin.Visible;
            return 0;
        }
    }
}
