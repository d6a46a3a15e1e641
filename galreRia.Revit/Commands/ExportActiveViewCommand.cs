using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace galreRia.Revit.Commands
{
    /// <summary>
    /// Runs the export in Revit's API context when its external event is raised; it exports
    /// only the active view's elements.
    /// </summary>
    public class ExportActiveViewCommand : IExternalEventHandler
    {
        public void Execute(UIApplication app)
        {
            var doc = app.ActiveUIDocument.Document;
            try
            {
                State.Session.ExportResult = Core.Export(doc, doc.ActiveView.Id);
            }
            catch
            {
                // An upload refused by the server has already put its message in ErrorMessage.
                State.Session.ExportResult = Result.Failed;
            }
        }

        public string GetName() => "Export active view to galreRia";
    }
}
