// Stand-in for Autodesk Revit's API (not Autodesk's code): the UI side (command, UI document, selection).
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI
{
    public enum Result { Failed = -1, Succeeded = 0, Cancelled = 1 }

    /// <summary>An external command that Revit calls.</summary>
    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    /// <summary>What Revit hands a command; public constructor for the stand-in's host.</summary>
    public class ExternalCommandData
    {
        public ExternalCommandData(UIApplication application) { Application = application; }
        public UIApplication Application { get; set; }
    }

    /// <summary>The running application; public constructor for the stand-in's host.</summary>
    public class UIApplication
    {
        public UIApplication(UIDocument activeUIDocument) { ActiveUIDocument = activeUIDocument; }
        public UIDocument ActiveUIDocument { get; }
    }

    /// <summary>A document as the user sees it.</summary>
    public class UIDocument
    {
        public UIDocument(Document document)
        {
            Document = document;
            Selection = new Autodesk.Revit.UI.Selection.Selection(document);
        }
        public Document Document { get; }
        public Autodesk.Revit.UI.Selection.Selection Selection { get; }
        public View ActiveView => Document.ActiveView;
    }
}

namespace Autodesk.Revit.UI.Selection
{
    public enum ObjectType { Nothing, Element, PointOnElement, Edge, Face, LinkedElement, Subelement }

    /// <summary>Decides what a pick may select.</summary>
    public interface ISelectionFilter
    {
        bool AllowElement(Element elem);
        bool AllowReference(Reference reference, XYZ position);
    }

    /// <summary>The document's selection; a pick has no user here and throws OperationCanceledException, as Esc does.</summary>
    public class Selection
    {
        readonly Document doc;
        internal Selection(Document document) { doc = document; }
        public ICollection<ElementId> GetElementIds() => doc.Selected.Where(id => doc.GetElement(id) != null).ToList();
        public void SetElementIds(ICollection<ElementId> elementIds)
        {
            doc.Selected.Clear();
            doc.Selected.AddRange(elementIds.Distinct());
        }
        static Autodesk.Revit.Exceptions.OperationCanceledException Esc() => new Autodesk.Revit.Exceptions.OperationCanceledException();
        public Reference PickObject(ObjectType objectType) => throw Esc();
        public Reference PickObject(ObjectType objectType, string statusPrompt) => throw Esc();
        public Reference PickObject(ObjectType objectType, ISelectionFilter selectionFilter) => throw Esc();
        public Reference PickObject(ObjectType objectType, ISelectionFilter selectionFilter, string statusPrompt) => throw Esc();
        public IList<Reference> PickObjects(ObjectType objectType) => throw Esc();
        public IList<Reference> PickObjects(ObjectType objectType, string statusPrompt) => throw Esc();
        public IList<Reference> PickObjects(ObjectType objectType, ISelectionFilter selectionFilter) => throw Esc();
        public IList<Reference> PickObjects(ObjectType objectType, ISelectionFilter selectionFilter, string statusPrompt) => throw Esc();
        public IList<Element> PickElementsByRectangle() => throw Esc();
        public IList<Element> PickElementsByRectangle(string statusPrompt) => throw Esc();
        public IList<Element> PickElementsByRectangle(ISelectionFilter filter) => throw Esc();
        public IList<Element> PickElementsByRectangle(ISelectionFilter filter, string statusPrompt) => throw Esc();
    }
}
