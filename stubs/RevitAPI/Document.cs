// Stand-in for Autodesk Revit's API (not Autodesk's code): the document, its journal, and fitting creation.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;

namespace Autodesk.Revit.DB
{
    /// <summary>A model: live elements by id, the open transaction and its undo journal, the pre-selection.</summary>
    public class Document
    {
        readonly SortedDictionary<int, Element> elements = new SortedDictionary<int, Element>();
        int nextId = 100000;
        internal readonly string Guid = System.Guid.NewGuid().ToString();
        internal readonly List<Action> UndoLog = new List<Action>();
        bool replaying;
        internal Transaction OpenTransaction;
        internal readonly List<SubTransaction> OpenSubs = new List<SubTransaction>();
        internal readonly List<ElementId> Selected = new List<ElementId>();

        /// <summary>An empty document whose ActiveView is a floor plan (origin 0,0,0, view direction 0,0,1).</summary>
        public Document() { Create = new Creation.Document(this); }
        public View ActiveView { get; set; } = new View();
        public Creation.Document Create { get; }
        /// <summary>
        /// In this stub the document always reports true, unlike Revit, where a closed document is
        /// no longer valid.
        /// </summary>
        public bool IsValidObject => true;
        /// <summary>True while a transaction is open.</summary>
        public bool IsModifiable => OpenTransaction != null;

        public Element GetElement(ElementId id) => id != null && elements.TryGetValue(id.IntegerValue, out var e) ? e : null;
        public Element GetElement(Reference reference) => reference == null ? null : GetElement(reference.ElementId);
        public Element GetElement(string uniqueId) => elements.Values.FirstOrDefault(e => e.UniqueId == uniqueId);

        /// <summary>Disconnects the element from everything joined to it and invalidates it; joined elements stay.</summary>
        public ICollection<ElementId> Delete(ElementId elementId) => Delete(new List<ElementId> { elementId });
        public ICollection<ElementId> Delete(ICollection<ElementId> elementIds)
        {
            if (elementIds == null) throw new Exceptions.ArgumentNullException("elementIds");
            var list = elementIds.Distinct().Select(id => GetElement(id)
                ?? throw new Exceptions.ArgumentException("The element " + id + " does not exist in the document (or was deleted).")).ToList();
            foreach (Element e in list)
            {
                foreach (Connector c in e.Connectors)
                    foreach (Connector r in c.Refs.ToList()) Unlink(c, r);
                elements.Remove(e.Id.IntegerValue);
                e.IsValidObject = false;
                Selected.Remove(e.Id);
                Journal(() => { elements[e.Id.IntegerValue] = e; e.IsValidObject = true; });
            }
            return list.Select(e => e.Id).ToList();
        }
        /// <summary>
        /// In this stub Regenerate does nothing, unlike Revit, where it updates element geometry
        /// and connector positions after changes.
        /// </summary>
        public void Regenerate() { }

        internal IList<Element> LiveElements() => elements.Values.ToList();
        internal T AddNew<T>(T e) where T : Element
        {
            e.Id = new ElementId(nextId++);
            e.IsValidObject = true;
            elements[e.Id.IntegerValue] = e;
            Journal(() => { elements.Remove(e.Id.IntegerValue); e.IsValidObject = false; });
            return e;
        }
        internal void Link(Connector a, Connector b)
        {
            a.Refs.Add(b); b.Refs.Add(a);
            Journal(() => { a.Refs.Remove(b); b.Refs.Remove(a); });
        }
        internal void Unlink(Connector a, Connector b)
        {
            a.Refs.Remove(b); b.Refs.Remove(a);
            Journal(() => { a.Refs.Add(b); b.Refs.Add(a); });
        }
        /// <summary>Records how to undo a change, while a transaction is open.</summary>
        internal void Journal(Action undo)
        {
            if (OpenTransaction != null && !replaying) UndoLog.Add(undo);
        }
        /// <summary>Undoes the journalled changes after mark, newest first.</summary>
        internal void Undo(int mark)
        {
            replaying = true;
            try
            {
                for (int i = UndoLog.Count - 1; i >= mark; i--) UndoLog[i]();
                UndoLog.RemoveRange(mark, UndoLog.Count - mark);
            }
            finally { replaying = false; }
        }
    }
}

namespace Autodesk.Revit.Creation
{
    using Autodesk.Revit.DB;

    /// <summary>Document.Create: makes fittings joined to the given connectors (it never moves or trims the curves).</summary>
    public class Document
    {
        readonly DB.Document doc;
        internal Document(DB.Document document) { doc = document; }

        public FamilyInstance NewElbowFitting(Connector connector1, Connector connector2) =>
            Make(PartType.Elbow, "弯头", connector1, connector2);
        public FamilyInstance NewTeeFitting(Connector connector1, Connector connector2, Connector connector3) =>
            Make(PartType.Tee, "三通", connector1, connector2, connector3);
        public FamilyInstance NewCrossFitting(Connector connector1, Connector connector2, Connector connector3, Connector connector4) =>
            Make(PartType.Cross, "四通", connector1, connector2, connector3, connector4);
        public FamilyInstance NewTransitionFitting(Connector connector1, Connector connector2) =>
            Make(PartType.Transition, "过渡件", connector1, connector2);
        public FamilyInstance NewUnionFitting(Connector connector1, Connector connector2) =>
            Make(PartType.Union, "活接头", connector1, connector2);

        FamilyInstance Make(PartType part, string name, params Connector[] connectors)
        {
            for (int i = 0; i < connectors.Length; i++)
            {
                Connector c = connectors[i];
                string what = "Failed to insert " + name + ": connector " + (i + 1);
                if (c == null) throw new Exceptions.InvalidOperationException(what + " is null.");
                if (!c.IsValidObject) throw new Exceptions.InvalidOperationException(what + " belongs to a deleted element.");
                if (c.Owner.Document != doc) throw new Exceptions.InvalidOperationException(what + " belongs to another document.");
                if (c.IsConnected) throw new Exceptions.InvalidOperationException(what + " is already connected.");
                if (Array.IndexOf(connectors, c) < i) throw new Exceptions.InvalidOperationException(what + " is given twice.");
            }
            BuiltInCategory category;
            switch (connectors[0].Owner)
            {
                case Duct _: category = BuiltInCategory.OST_DuctFitting; break;
                case Conduit _: category = BuiltInCategory.OST_ConduitFitting; break;
                case CableTray _: category = BuiltInCategory.OST_CableTrayFitting; break;
                case FamilyInstance f: category = f.Category.BuiltInCategory; break;
                default: category = BuiltInCategory.OST_PipeFitting; break;
            }
            FamilyInstance fi = doc.AddNew(FamilyInstance.NewFitting(doc, category, name, part, connectors));
            ConnectorSetIterator it = fi.MEPModel.ConnectorManager.Connectors.ForwardIterator();
            foreach (Connector c in connectors)
            {
                it.MoveNext();
                doc.Link((Connector)it.Current, c);
            }
            return fi;
        }
    }
}
