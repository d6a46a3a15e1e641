// Stand-in for Revit's UI API (a BIM program that can't run here): one running session
// (UIApplication.Host) that holds the open document and the registered panes, plain ribbon and
// pane records, and external events that run their handler at once, as Revit does when idle.
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI
{
    public enum Result
    {
        Failed = -1,
        Succeeded = 0,
        Cancelled = 1
    }

    public interface IExternalApplication
    {
        Result OnStartup(UIControlledApplication application);
        Result OnShutdown(UIControlledApplication application);
    }

    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    public interface IExternalEventHandler
    {
        void Execute(UIApplication app);
        string GetName();
    }

    public interface IDockablePaneProvider
    {
        void SetupDockablePane(DockablePaneProviderData data);
    }

    public class DockablePaneProviderData
    {
        public System.Windows.FrameworkElement FrameworkElement { get; set; }
    }

    public class DockablePaneId
    {
        public DockablePaneId(Guid guid) => Guid = guid;
        public Guid Guid { get; }
    }

    public class DockablePane
    {
        private bool _shown;

        public bool IsShown() => _shown;
        public void Show() => _shown = true;
        public void Hide() => _shown = false;
    }

    public class UIDocument
    {
        public UIDocument(Document document) => Document = document;
        public Document Document { get; }
    }

    public class UIApplication
    {
        /// <summary>The running Revit session, which external events and commands are handed.</summary>
        public static UIApplication Host { get; } = new UIApplication();

        internal readonly Dictionary<Guid, DockablePane> Panes = new Dictionary<Guid, DockablePane>();

        public UIDocument ActiveUIDocument { get; set; }

        public DockablePane GetDockablePane(DockablePaneId id) => Panes[id.Guid];
    }

    public class ExternalCommandData
    {
        public UIApplication Application { get; set; }
    }

    public class ExternalEvent
    {
        private readonly IExternalEventHandler _handler;
        private ExternalEvent(IExternalEventHandler handler) => _handler = handler;

        public static ExternalEvent Create(IExternalEventHandler handler) => new ExternalEvent(handler);

        public void Raise() => _handler.Execute(UIApplication.Host);
    }

    public class RibbonItemData
    {
    }

    public class PushButtonData : RibbonItemData
    {
        /// <summary>
        /// Name and text are dropped, unlike Revit, where the button keeps them.
        /// </summary>
        public PushButtonData(string name, string text, string assemblyName, string className)
        {
            AssemblyName = assemblyName;
            ClassName = className;
        }

        public string AssemblyName { get; }
        public string ClassName { get; }
    }

    public class RibbonPanel
    {
        private readonly List<RibbonItemData> _items = new List<RibbonItemData>();

        public RibbonItemData AddItem(RibbonItemData item)
        {
            _items.Add(item);
            return item;
        }

        public IList<RibbonItemData> GetItems() => _items;
    }

    public class UIControlledApplication
    {
        private readonly List<RibbonPanel> _panels = new List<RibbonPanel>();

        /// <summary>No view is ever activated in this stand-in.</summary>
        public event EventHandler<Events.ViewActivatedEventArgs> ViewActivated
        {
            add { }
            remove { }
        }

        public RibbonPanel CreateRibbonPanel(string panelName)
        {
            var panel = new RibbonPanel();
            _panels.Add(panel);
            return panel;
        }

        public List<RibbonPanel> GetRibbonPanels() => _panels;

        /// <summary>Records the pane with the session, hidden; the provider's page is WPF and isn't built here.</summary>
        public void RegisterDockablePane(DockablePaneId id, string title, IDockablePaneProvider provider) =>
            UIApplication.Host.Panes[id.Guid] = new DockablePane();
    }

    public static class TaskDialog
    {
        /// <summary>
        /// Prints and returns at once, unlike Revit, which shows a dialog and waits for it to
        /// close.
        /// </summary>
        public static Result Show(string title, string mainInstruction)
        {
            Console.Error.WriteLine($"{title}: {mainInstruction}");
            return Result.Succeeded;
        }
    }
}

namespace Autodesk.Revit.UI.Events
{
    public class ViewActivatedEventArgs : EventArgs
    {
        public Document Document { get; set; }
    }
}
