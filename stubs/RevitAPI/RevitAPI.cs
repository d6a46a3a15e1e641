// Stand-in for Revit's database API (a BIM program that can't run here): a plain in-memory
// document whose elements are named and seen in views; an IFC export writes one line per element.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class ElementId
    {
        public ElementId(long value) => Value = value;

        public static ElementId InvalidElementId { get; } = new ElementId(-1);
        public long Value { get; }

        public override bool Equals(object obj) => obj is ElementId other && other.Value == Value;
        public override int GetHashCode() => Value.GetHashCode();
    }

    public enum ViewType
    {
        FloorPlan = 1,
        ThreeD = 4
    }

    public class View
    {
        public View(long id, ViewType viewType)
        {
            Id = new ElementId(id);
            ViewType = viewType;
        }

        public ElementId Id { get; }
        public ViewType ViewType { get; }
    }

    /// <summary>A model element, seen in the given views.</summary>
    public class Element
    {
        public Element(string name, params View[] views)
        {
            Name = name;
            Views = views;
        }

        public string Name { get; }
        public View[] Views { get; }
    }

    public enum IFCVersion
    {
        Default = 0
    }

    public class IFCExportOptions
    {
        public IFCVersion FileVersion { get; set; }
        public ElementId FilterViewId { get; set; } = ElementId.InvalidElementId;
    }

    public class ElementSet
    {
    }

    public class Document
    {
        public Document(string pathName, View activeView)
        {
            PathName = pathName;
            ActiveView = activeView;
        }

        public string PathName { get; }
        public View ActiveView { get; }
        public List<Element> Elements { get; } = new List<Element>();

        /// <summary>Writes the elements, only those seen in the filter view when one is set, to folder/name.</summary>
        public bool Export(string folder, string name, IFCExportOptions options)
        {
            var elements = Elements.Where(e => options.FilterViewId.Equals(ElementId.InvalidElementId) ||
                                               e.Views.Any(v => v.Id.Equals(options.FilterViewId)));
            File.WriteAllLines(Path.Combine(folder, name), elements.Select(e => e.Name));
            return true;
        }
    }
}

namespace Autodesk.Revit.Attributes
{
    public enum TransactionMode
    {
        Manual = 1,
        ReadOnly = 2
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class TransactionAttribute : Attribute
    {
        public TransactionAttribute(TransactionMode mode) => Mode = mode;
        public TransactionMode Mode { get; }
    }
}
