// Stand-in for the AutoCAD/Civil 3D host (a CAD program that can't run here): a plain in-memory
// drawing with only the members galreRia.Civil3D calls. A drawing is a list of object ids; saving
// writes one line per object to the file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.ApplicationServices
{
    public class Document
    {
        public Document(string name)
        {
            Name = name;
            Database = new Database(true, false);
            Editor = new Editor(Database);
        }

        public string Name { get; }
        public bool IsActive => Core.Application.DocumentManager.MdiActiveDocument == this;
        public Database Database { get; }
        public Editor Editor { get; }
        /// <summary>
        /// Locks nothing, unlike AutoCAD, where the lock must be held to change a document from
        /// outside a command.
        /// </summary>
        public DocumentLock LockDocument() => new DocumentLock();
    }

    public class DocumentLock : IDisposable
    {
        public void Dispose()
        {
        }
    }

    public class DocumentCollectionEventArgs : EventArgs
    {
        public DocumentCollectionEventArgs(Document document) => Document = document;
        public Document Document { get; }
    }

    public delegate void DocumentCollectionEventHandler(object sender, DocumentCollectionEventArgs e);

    public class DocumentCollection
    {
        private Document _active = new Document("Drawing1.dwg");

        public event DocumentCollectionEventHandler DocumentBecameCurrent;

        /// <summary>Setting it makes that drawing current, as switching drawing tabs does.</summary>
        public Document MdiActiveDocument
        {
            get => _active;
            set
            {
                _active = value;
                DocumentBecameCurrent?.Invoke(this, new DocumentCollectionEventArgs(value));
            }
        }
    }
}

namespace Autodesk.AutoCAD.ApplicationServices.Core
{
    public static class Application
    {
        public static DocumentCollection DocumentManager { get; } = new DocumentCollection();

        /// <summary>
        /// Prints to standard error, unlike AutoCAD, which shows a modal alert box.
        /// </summary>
        public static void ShowAlertDialog(string message) => Console.Error.WriteLine(message);

        public static void SetSystemVariable(string name, object value)
        {
        }
    }
}

namespace Autodesk.AutoCAD.DatabaseServices
{
    public struct ObjectId
    {
        public ObjectId(long handle) => Handle = handle;
        public long Handle { get; }
        public override string ToString() => Handle.ToString();
    }

    public class ObjectIdCollection : List<ObjectId>
    {
    }

    public enum DuplicateRecordCloning
    {
        Ignore = 1
    }

    public enum DwgVersion
    {
        Current = 33
    }

    public static class HostApplicationServices
    {
        public static Database WorkingDatabase { get; set; }
    }

    public class ViewTableRecord
    {
    }

    public class Transaction : IDisposable
    {
        public void Commit()
        {
        }

        /// <summary>
        /// Undoes nothing, unlike AutoCAD's Abort, which rolls back what the transaction changed.
        /// </summary>
        public void Abort()
        {
        }

        public void Dispose()
        {
        }
    }

    public class TransactionManager
    {
        public Transaction StartTransaction() => new Transaction();
    }

    public class Database : IDisposable
    {
        /// <summary>
        /// Shared by every database, unlike AutoCAD, where handles are numbered per database.
        /// </summary>
        private static long _lastHandle;

        public Database(bool buildDefaultDrawing, bool noDocument)
        {
        }

        public List<ObjectId> Objects { get; } = new List<ObjectId>();
        public Point3d Extmax { get; set; }
        public DwgVersion OriginalFileVersion => DwgVersion.Current;
        public TransactionManager TransactionManager { get; } = new TransactionManager();

        /// <summary>Adds a new object to the drawing and returns its id.</summary>
        public ObjectId Add()
        {
            var id = new ObjectId(++_lastHandle);
            Objects.Add(id);
            return id;
        }

        public void Wblock(Database target, ObjectIdCollection ids, Point3d basePoint, DuplicateRecordCloning cloning)
        {
            // Adds the same ids to the target and ignores the base point and cloning mode. AutoCAD
            // instead clones the objects into the target database under new ids.
            target.Objects.AddRange(ids.Where(id => !target.Objects.Contains(id)));
        }

        public void SaveAs(string fileName, DwgVersion version)
        {
            // Writes each handle as a text line and ignores the version, unlike AutoCAD, which
            // writes a DWG file.
            File.WriteAllLines(fileName, Objects.Select(id => id.ToString()));
        }

        public void Dispose()
        {
        }
    }
}

namespace Autodesk.AutoCAD.EditorInput
{
    public enum PromptStatus
    {
        Error = -5002,
        OK = 5100
    }

    public class SelectionSet
    {
        private readonly ObjectId[] _ids;
        public SelectionSet(ObjectId[] ids) => _ids = ids;
        public ObjectId[] GetObjectIds() => _ids;
    }

    public class PromptSelectionResult
    {
        public PromptSelectionResult(ObjectId[] ids)
        {
            Status = ids.Length > 0 ? PromptStatus.OK : PromptStatus.Error;
            Value = ids.Length > 0 ? new SelectionSet(ids) : null;
        }

        public PromptStatus Status { get; }
        public SelectionSet Value { get; }
    }

    public class Editor
    {
        private readonly Database _database;
        private ObjectId[] _implied = Array.Empty<ObjectId>();

        public Editor(Database database) => _database = database;

        public PromptSelectionResult SelectImplied() => new PromptSelectionResult(_implied);
        public PromptSelectionResult SelectAll() => new PromptSelectionResult(_database.Objects.ToArray());
        public void SetImpliedSelection(ObjectId[] ids) => _implied = ids;
        public ViewTableRecord GetCurrentView() => new ViewTableRecord();

        public void SetCurrentView(ViewTableRecord view)
        {
        }

        public void Regen()
        {
        }
    }
}

namespace Autodesk.AutoCAD.Geometry
{
    public struct Point3d
    {
        /// <summary>
        /// Keeps only Z and drops X and Y, unlike AutoCAD's Point3d.
        /// </summary>
        public Point3d(double x, double y, double z) => Z = z;

        public static Point3d Origin => new Point3d(0, 0, 0);
        public double Z { get; }
    }

    public class Tolerance
    {
        public static Tolerance Global { get; } = new Tolerance();
        public double EqualPoint => 1e-10;
    }
}

namespace Autodesk.AutoCAD.Runtime
{
    [Flags]
    public enum CommandFlags
    {
        Modal = 0,
        Session = 0x200000
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class CommandMethodAttribute : Attribute
    {
        public CommandMethodAttribute(string globalName, CommandFlags flags)
        {
            GlobalName = globalName;
            Flags = flags;
        }

        public string GlobalName { get; }
        public CommandFlags Flags { get; }
    }
}

namespace Autodesk.AutoCAD.Windows
{
    [Flags]
    public enum DockSides
    {
        None = 0,
        Left = 0x1000,
        Right = 0x2000
    }

    [Flags]
    public enum PaletteSetStyles
    {
        ShowPropertiesMenu = 0x2,
        ShowAutoHideButton = 0x4,
        ShowCloseButton = 0x8,
        Snappable = 0x20
    }

    /// <summary>A plain holder of the palette's settings; nothing is drawn.</summary>
    public class PaletteSet
    {
        public PaletteSet(string name, Guid id)
        {
        }

        public System.Drawing.Size MinimumSize { get; set; }
        public DockSides DockEnabled { get; set; }
        public DockSides Dock { get; set; }
        public PaletteSetStyles Style { get; set; }
        public bool KeepFocus { get; set; }
        public bool Visible { get; set; }

        public void Add(string name, System.Windows.Forms.Control control)
        {
        }
    }
}

namespace Autodesk.Windows
{
    public class TaskDialog
    {
        public string WindowTitle { get; set; }
        public string ContentText { get; set; }

        public void Show() => Console.Error.WriteLine($"{WindowTitle}: {ContentText}");
    }
}
