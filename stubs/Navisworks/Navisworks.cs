// Stand-in for the Navisworks host (a design review program that can't run here): plug-in
// registration and a plain in-memory document with only the members galreRia.Navisworks calls.
// A document's models are named items; saving writes one line per item to the file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Autodesk.Navisworks.Api.Data;
using Autodesk.Navisworks.Api.DocumentParts;
using Autodesk.Navisworks.Api.Plugins;

namespace Autodesk.Navisworks.Api
{
    public static class Application
    {
        private static Document _activeDocument;

        public static ApplicationPlugins Plugins { get; } = new ApplicationPlugins();

        public static event EventHandler<EventArgs> ActiveDocumentChanged;

        /// <summary>Setting it makes that document active, as opening a file does.</summary>
        public static Document ActiveDocument
        {
            get => _activeDocument;
            set
            {
                _activeDocument = value;
                ActiveDocumentChanged?.Invoke(null, EventArgs.Empty);
            }
        }
    }

    public enum SheetType
    {
        Unknown,
        Sheet2d,
        Sheet3dView
    }

    public class ModelItem
    {
        public ModelItem(string displayName) => DisplayName = displayName;
        public string DisplayName { get; }
    }

    public class ModelItemCollection : List<ModelItem>
    {
        public bool IsEmpty => Count == 0;
        public void CopyFrom(IEnumerable<ModelItem> items) => AddRange(items.ToList());
    }

    public class Document
    {
        public Document(string fileName) => FileName = fileName;

        public string FileName { get; }
        public SheetType ActiveSheetType { get; set; } = SheetType.Sheet3dView;
        public DocumentDatabase Database { get; } = new DocumentDatabase();
        public DocumentModels Models { get; } = new DocumentModels();
        public DocumentCurrentSelection CurrentSelection { get; } = new DocumentCurrentSelection();

        /// <summary>Appends a model file; the document then holds it as one item.</summary>
        public ModelItem AppendFile(string fileName)
        {
            // Records only the file name and never reads the file. Navisworks instead loads the
            // model and fails on a file it cannot open.
            var item = new ModelItem(Path.GetFileName(fileName));
            Models.Add(item);
            return item;
        }

        /// <summary>
        /// Writes one display name per line, unlike Navisworks, which saves a Navisworks file.
        /// </summary>
        public void SaveFile(string fileName) => File.WriteAllLines(fileName, Models.RootItems.Select(i => i.DisplayName));

        public void CloseFileHandles()
        {
        }
    }
}

namespace Autodesk.Navisworks.Api.DocumentParts
{
    public class DocumentModels
    {
        public ModelItemCollection RootItems { get; } = new ModelItemCollection();

        public event EventHandler<EventArgs> CollectionChanged;

        /// <summary>The document's own items: what is copied into it becomes part of the document.</summary>
        public ModelItemCollection CreateCollection() => RootItems;

        internal void Add(ModelItem item)
        {
            RootItems.Add(item);
            CollectionChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public class DocumentCurrentSelection
    {
        public ModelItemCollection SelectedItems { get; } = new ModelItemCollection();
    }
}

namespace Autodesk.Navisworks.Api.Data
{
    public enum DatabaseChangedAction
    {
        Reset
    }

    public class DocumentDatabase
    {
        public NavisworksTransaction BeginTransaction(DatabaseChangedAction action) => new NavisworksTransaction();
    }

    public class NavisworksTransaction : IDisposable
    {
        /// <summary>
        /// Undoes nothing, unlike Navisworks, where a rolled-back transaction discards its changes.
        /// </summary>
        public void Rollback()
        {
        }

        public void Dispose()
        {
        }
    }
}

namespace Autodesk.Navisworks.Api.Controls
{
    public class DocumentControl : IDisposable
    {
        public Document Document { get; } = new Document("");

        public void Dispose()
        {
        }
    }
}

namespace Autodesk.Navisworks.Api.Plugins
{
    [Flags]
    public enum PluginOptions
    {
        None = 0
    }

    public enum AddInLocation
    {
        None,
        AddIn
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class PluginAttribute : Attribute
    {
        public PluginAttribute(string name, string developerId)
        {
            Name = name;
            DeveloperId = developerId;
        }

        public string Name { get; }
        public string DeveloperId { get; }
        public string DisplayName { get; set; }
        public PluginOptions Options { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class AddInPluginAttribute : Attribute
    {
        public AddInPluginAttribute(AddInLocation location) => Location = location;
        public AddInLocation Location { get; }
        public string Icon { get; set; }
        public string LargeIcon { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class DockPanePluginAttribute : Attribute
    {
        public DockPanePluginAttribute(int preferredWidth, int preferredHeight)
        {
        }

        public int MinimumWidth { get; set; }
        public bool AutoScroll { get; set; }
        public bool FixedSize { get; set; }
    }

    public abstract class Plugin
    {
    }

    public abstract class AddInPlugin : Plugin
    {
        public abstract int Execute(params string[] parameters);
    }

    public abstract class DockPanePlugin : Plugin
    {
        public bool Visible { get; set; }
        public abstract System.Windows.Forms.Control CreateControlPane();
        public abstract void DestroyControlPane(System.Windows.Forms.Control pane);
    }

    public abstract class EventWatcherPlugin : Plugin
    {
        public abstract void OnLoaded();
        public abstract void OnUnloading();
    }

    /// <summary>A plug-in class found by its id, "name.developerId" of its Plugin attribute.</summary>
    public class PluginRecord
    {
        private readonly Type _type;
        internal PluginRecord(Type type) => _type = type;

        public bool IsLoaded => LoadedPlugin != null;
        public Plugin LoadedPlugin { get; private set; }

        public Plugin LoadPlugin() => LoadedPlugin ??= (Plugin)Activator.CreateInstance(_type);
    }

    public class ApplicationPlugins
    {
        private readonly Dictionary<string, PluginRecord> _records = new Dictionary<string, PluginRecord>();

        /// <summary>Looks the id up among the plug-in classes of the loaded assemblies; null when none has it.</summary>
        public PluginRecord FindPlugin(string pluginId)
        {
            if (_records.TryGetValue(pluginId, out var record)) return record;

            var type = AppDomain.CurrentDomain.GetAssemblies().SelectMany(LoadableTypes).FirstOrDefault(t =>
                typeof(Plugin).IsAssignableFrom(t) && t.GetCustomAttribute<PluginAttribute>() is { } a &&
                $"{a.Name}.{a.DeveloperId}" == pluginId);
            return type == null ? null : _records[pluginId] = new PluginRecord(type);
        }

        private static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
        }
    }
}
