using Autodesk.Revit.UI;
using galreRia.Revit.Commands;

namespace galreRia.Revit.UI
{
    public static class GalreRiaUi
    {
        /// <summary>
        /// Adds the galreRia ribbon panel with one button, which toggles the publishing pane.
        /// </summary>
        public static void Initialize(UIControlledApplication a)
        {
            var panel = a.CreateRibbonPanel("galreRia");
            panel.AddItem(new PushButtonData("galreRiaPane", "Publish to galreRia",
                typeof(GalreRiaUi).Assembly.Location, typeof(TogglePaneCommand).FullName));
        }
    }
}
