using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace galreRia.Revit.Commands
{
    /// <summary>
    /// Runs the export in Revit's API context when its external event is raised; it exports
    /// the whole model.
    /// </summary>
    public class ExportWholeModelCommand : IExternalEventHandler
    {
        public void Execute(UIApplication app)
        {
            var doc = app.ActiveUIDocument.Document;
            try
            {
                State.Session.ExportResult = Core.Export(doc, ElementId.InvalidElementId);
            }
            catch
            {
                // An upload refused by the server has already put its message in ErrorMessage.
                State.Session.ExportResult = Result.Failed;
            }
        }

        public string GetName() => "Export whole model to galreRia";
    }
}
