// Stand-in for Autodesk Revit's API (not Autodesk's code): elements, ids, categories, parameters, filters.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using RvtArgument = Autodesk.Revit.Exceptions.ArgumentException;

namespace Autodesk.Revit.DB
{
    /// <summary>Built-in categories, with Revit's integer values.</summary>
    public enum BuiltInCategory
    {
        INVALID = -1,
        OST_PipeCurves = -2008044, OST_DuctCurves = -2008000, OST_CableTray = -2008130, OST_Conduit = -2008132,
        OST_PipeFitting = -2008049, OST_DuctFitting = -2008010, OST_CableTrayFitting = -2008126, OST_ConduitFitting = -2008128,
        OST_Levels = -2000240, OST_Columns = -2000100, OST_StructuralColumns = -2001330,
        OST_StructuralFraming = -2001320, OST_GenericModel = -2000151,
    }

    /// <summary>Built-in parameters the stand-in answers.</summary>
    public enum BuiltInParameter
    {
        INVALID = -1,
        RBS_PIPE_DIAMETER_PARAM, RBS_CURVE_DIAMETER_PARAM, RBS_CONDUIT_DIAMETER_PARAM,
        RBS_CURVE_WIDTH_PARAM, RBS_CURVE_HEIGHT_PARAM, RBS_CABLETRAY_WIDTH_PARAM, RBS_CABLETRAY_HEIGHT_PARAM,
        CURVE_ELEM_LENGTH, LEVEL_ELEV,
    }

    /// <summary>Identifies an element (or a built-in category by its negative value).</summary>
    public class ElementId : IEquatable<ElementId>, IComparable<ElementId>
    {
        public ElementId(int id) { IntegerValue = id; }
        /// <summary>
        /// Casts the long to int, so an id outside the int range wraps here; Revit's 64-bit
        /// ElementId keeps the full value. Value then returns the wrapped number.
        /// </summary>
        public ElementId(long id) : this((int)id) { }
        public ElementId(BuiltInCategory id) : this((int)id) { }
        public int IntegerValue { get; }
        public long Value => IntegerValue;
        public static ElementId InvalidElementId { get; } = new ElementId(-1);
        public bool Equals(ElementId other) => !(other is null) && other.IntegerValue == IntegerValue;
        public override bool Equals(object obj) => Equals(obj as ElementId);
        public override int GetHashCode() => IntegerValue;
        public int CompareTo(ElementId other) => IntegerValue.CompareTo(other.IntegerValue);
        public static bool operator ==(ElementId a, ElementId b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(ElementId a, ElementId b) => !(a == b);
        public override string ToString() => IntegerValue.ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>An element category (names as in a Chinese Revit).</summary>
    public class Category
    {
        static readonly Dictionary<BuiltInCategory, Category> All = new Dictionary<BuiltInCategory, Category>();
        static readonly Dictionary<BuiltInCategory, string> Names = new Dictionary<BuiltInCategory, string>
        {
            { BuiltInCategory.OST_PipeCurves, "管道" }, { BuiltInCategory.OST_DuctCurves, "风管" },
            { BuiltInCategory.OST_CableTray, "电缆桥架" }, { BuiltInCategory.OST_Conduit, "线管" },
            { BuiltInCategory.OST_PipeFitting, "管件" }, { BuiltInCategory.OST_DuctFitting, "风管管件" },
            { BuiltInCategory.OST_CableTrayFitting, "电缆桥架配件" }, { BuiltInCategory.OST_ConduitFitting, "线管配件" },
            { BuiltInCategory.OST_Levels, "标高" }, { BuiltInCategory.OST_Columns, "柱" },
            { BuiltInCategory.OST_StructuralColumns, "结构柱" }, { BuiltInCategory.OST_StructuralFraming, "结构框架" },
            { BuiltInCategory.OST_GenericModel, "常规模型" },
        };
        Category(BuiltInCategory bic) { BuiltInCategory = bic; Id = new ElementId(bic); Name = Names.TryGetValue(bic, out var n) ? n : bic.ToString(); }
        public ElementId Id { get; }
        public string Name { get; }
        public BuiltInCategory BuiltInCategory { get; }
        /// <summary>
        /// The document argument is ignored. One Category object per built-in category is shared by
        /// every document in this stub, unlike Revit, where categories belong to a document.
        /// </summary>
        public static Category GetCategory(Document document, BuiltInCategory categoryId) => Of(categoryId);
        internal static Category Of(BuiltInCategory bic)
        {
            lock (All)
            {
                if (!All.TryGetValue(bic, out var c)) All[bic] = c = new Category(bic);
                return c;
            }
        }
    }

    /// <summary>A parameter's name.</summary>
    public class Definition
    {
        internal Definition(string name) { Name = name; }
        public string Name { get; }
    }

    /// <summary>A length parameter (internal value in feet, value string in millimetres).</summary>
    public class Parameter
    {
        readonly Func<double> get;
        readonly Action<double> set;
        internal readonly BuiltInParameter[] Ids;
        internal Parameter(string name, Func<double> get, Action<double> set, params BuiltInParameter[] ids)
        {
            Definition = new Definition(name); this.get = get; this.set = set; Ids = ids;
        }
        public Definition Definition { get; }
        /// <summary>
        /// Always true here; in Revit HasValue is false for a parameter that has not been given a
        /// value.
        /// </summary>
        public bool HasValue => true;
        public bool IsReadOnly => set == null;
        public double AsDouble() => get();
        public string AsString() => null;
        /// <summary>Millimetres, at most one decimal, no unit (as a metric project shows it).</summary>
        public string AsValueString() => Math.Round(get() * 304.8, 1).ToString("0.#", CultureInfo.CurrentCulture);
        public bool Set(double value)
        {
            if (set == null) throw new Exceptions.InvalidOperationException("The parameter is read-only.");
            set(value);
            return true;
        }
    }

    /// <summary>Base of all model elements.</summary>
    public class Element
    {
        string name;
        internal Element(Document document, BuiltInCategory category, string name)
        {
            Document = document ?? throw new Exceptions.ArgumentNullException("document");
            Category = Category.Of(category); this.name = name;
        }
        public Document Document { get; }
        public ElementId Id { get; internal set; }
        public string UniqueId => Document.Guid + "-" + Id.IntegerValue.ToString("x8");
        public bool IsValidObject { get; internal set; }
        public Category Category { get; }
        public virtual Location Location => null;
        public string Name
        {
            get => name;
            // Any string is accepted, including a name another level already uses; Revit throws
            // when a level is given a name that is already taken.
            set { string old = name; name = value; Document.Journal(() => name = old); }
        }
        public Parameter LookupParameter(string name) => Params().FirstOrDefault(p => p.Definition.Name == name);
        public Parameter get_Parameter(BuiltInParameter parameterId) => Params().FirstOrDefault(p => p.Ids.Contains(parameterId));
        public virtual GeometryElement get_Geometry(Options options) => null;
        /// <summary>
        /// The view argument is ignored, so every view gets the same model box; Revit returns a
        /// view-specific box when a view is passed.
        /// </summary>
        public BoundingBoxXYZ get_BoundingBox(View view) => IsValidObject ? Box() : null;

        internal virtual IEnumerable<Parameter> Params() => Enumerable.Empty<Parameter>();
        internal virtual BoundingBoxXYZ Box() => null;
        internal virtual IEnumerable<Connector> Connectors => Enumerable.Empty<Connector>();
        /// <summary>An unregistered copy moved by translation.</summary>
        internal virtual Element CopyTo(XYZ translation) => throw new Exceptions.InvalidOperationException("This element cannot be copied.");
        /// <summary>Moves or turns the element (journalled).</summary>
        internal virtual void Apply(Transform transform) { }
        internal void CheckValid() { if (!IsValidObject) throw new Exceptions.InvalidObjectException(); }

        internal static BoundingBoxXYZ BoxOf(IEnumerable<XYZ> points, double grow)
        {
            var p = points.ToList();
            return new BoundingBoxXYZ
            {
                Min = new XYZ(p.Min(q => q.X) - grow, p.Min(q => q.Y) - grow, p.Min(q => q.Z) - grow),
                Max = new XYZ(p.Max(q => q.X) + grow, p.Max(q => q.Y) + grow, p.Max(q => q.Z) + grow)
            };
        }
    }

    /// <summary>Where an element is.</summary>
    public class Location
    {
        internal Element Owner;
        public bool Move(XYZ translation) { Owner.Apply(Transform.CreateTranslation(translation)); return true; }
        public bool Rotate(Line axis, double angle)
        {
            Owner.Apply(Transform.CreateRotationAtPoint(axis.Direction, angle, axis.Origin));
            return true;
        }
    }

    /// <summary>The location line of an MEP curve; setting Curve moves the element and its end connectors.</summary>
    public class LocationCurve : Location
    {
        internal LocationCurve(MEPCurve owner) { Owner = owner; }
        public Curve Curve
        {
            get => ((MEPCurve)Owner).Line.Clone();
            set => ((MEPCurve)Owner).SetLine(value);
        }
    }

    /// <summary>The location point of a family instance.</summary>
    public class LocationPoint : Location
    {
        internal XYZ P;
        internal LocationPoint(Element owner, XYZ point) { Owner = owner; P = point; }
        public XYZ Point
        {
            get => P;
            set => Owner.Apply(Transform.CreateTranslation(value - P));
        }
        /// <summary>
        /// Always 0 in this stub, even after Location.Rotate or ElementTransformUtils.RotateElement
        /// has turned the fitting's point and connectors; Revit reports the instance's actual
        /// rotation.
        /// </summary>
        public double Rotation => 0;
    }

    /// <summary>A level.</summary>
    public class Level : Element
    {
        double elevation;
        Level(Document document, double elevation, string name) : base(document, BuiltInCategory.OST_Levels, name) { this.elevation = elevation; }
        /// <summary>Creates a level named "标高 n" (n = number of levels after this one is added).</summary>
        public static Level Create(Document document, double elevation)
        {
            int n = document.LiveElements().OfType<Level>().Count() + 1;
            return document.AddNew(new Level(document, elevation, "标高 " + n));
        }
        public double Elevation
        {
            get => elevation;
            set { double old = elevation; elevation = value; Document.Journal(() => elevation = old); }
        }
        public double ProjectElevation => Elevation;
        internal override IEnumerable<Parameter> Params()
        {
            yield return new Parameter("立面", () => Elevation, v => Elevation = v, BuiltInParameter.LEVEL_ELEV);
        }
        internal override Element CopyTo(XYZ translation)
        {
            var l = (Level)MemberwiseClone();
            l.elevation += translation.Z;
            return l;
        }
        internal override void Apply(Transform transform) => Elevation = transform.OfPoint(new XYZ(0, 0, elevation)).Z;
    }

    public enum PartType { Undefined, Normal, Elbow, Tee, Cross, Transition, Union, Cap }

    /// <summary>The MEP part of a family instance.</summary>
    public abstract class MEPModel
    {
        internal MEPModel(ConnectorManager manager) { ConnectorManager = manager; }
        public ConnectorManager ConnectorManager { get; }
    }

    /// <summary>The MEP model of a fitting; PartType tells elbow, tee, cross or transition apart.</summary>
    public class MechanicalFitting : MEPModel
    {
        internal MechanicalFitting(ConnectorManager manager, PartType partType) : base(manager) { PartType = partType; }
        public PartType PartType { get; }
    }

    /// <summary>A family instance; here only fittings made by Document.Create.New…Fitting.</summary>
    public class FamilyInstance : Element
    {
        List<Connector> cons;
        LocationPoint location;
        FamilyInstance(Document document, BuiltInCategory category, string name) : base(document, category, name) { }

        internal static FamilyInstance NewFitting(Document document, BuiltInCategory category, string name, PartType part, IList<Connector> joined)
        {
            var fi = new FamilyInstance(document, category, name);
            fi.Init(joined.Select((c, i) => new Connector(fi, i + 1, c.Origin, -c.CoordinateSystem.BasisZ,
                c.CoordinateSystem.BasisX, c.Shape, c.Width, c.Height)).ToList(), part, joined[0].Origin);
            return fi;
        }
        void Init(List<Connector> connectors, PartType part, XYZ point)
        {
            cons = connectors;
            location = new LocationPoint(this, point);
            MEPModel = new MechanicalFitting(new ConnectorManager(this, cons), part);
        }
        /// <summary>
        /// Always null here; in Revit a hosted family instance returns its host element.
        /// </summary>
        public Element Host => null;
        public MEPModel MEPModel { get; private set; }
        public override Location Location { get { CheckValid(); return location; } }
        internal override IEnumerable<Connector> Connectors => cons;
        internal override BoundingBoxXYZ Box() => BoxOf(cons.Select(c => c.Origin), cons.Max(c => Math.Max(c.Width, c.Height)) / 2);
        /// <summary>
        /// Ignores options and returns one axis-aligned box around the connector origins, grown by
        /// half the largest connector width or height and wrapped in a GeometryInstance; Revit
        /// gives the family's real solids.
        /// </summary>
        public override GeometryElement get_Geometry(Options options)
        {
            CheckValid();
            var b = Box();
            XYZ h = (b.Max - b.Min) / 2;
            return new GeometryElement(new GeometryInstance(new GeometryElement(
                Solid.Box((b.Min + b.Max) / 2, new[] { XYZ.BasisX, XYZ.BasisY, XYZ.BasisZ }, new[] { h.X, h.Y, h.Z }))));
        }
        internal override Element CopyTo(XYZ translation)
        {
            var fi = (FamilyInstance)MemberwiseClone();
            fi.Init(cons.Select(c => new Connector(fi, c.Id, c.Origin + translation, c.CoordinateSystem.BasisZ,
                c.CoordinateSystem.BasisX, c.Shape, c.Width, c.Height)).ToList(),
                ((MechanicalFitting)MEPModel).PartType, location.P + translation);
            return fi;
        }
        internal override void Apply(Transform transform)
        {
            XYZ oldPoint = location.P;
            var old = cons.Select(c => c.Frame()).ToList();
            location.P = transform.OfPoint(oldPoint);
            foreach (Connector c in cons) c.Apply(transform);
            Document.Journal(() =>
            {
                location.P = oldPoint;
                for (int i = 0; i < cons.Count; i++) cons[i].Restore(old[i]);
            });
        }
    }

    public enum ViewType
    {
        Undefined = 0, FloorPlan = 1, CeilingPlan = 2, Elevation = 3, ThreeD = 4, Schedule = 5, DrawingSheet = 6,
        ProjectBrowser = 7, Report = 8, DraftingView = 10, Legend = 11, SystemBrowser = 12, AreaPlan = 116, Section = 117, Detail = 118,
    }

    /// <summary>A view; public constructor and setters for tests (not an element here).</summary>
    public class View
    {
        public View() { }
        public View(ViewType viewType) { ViewType = viewType; }
        public string Name { get; set; } = "标高 1";
        public ViewType ViewType { get; set; } = ViewType.FloorPlan;
        public XYZ Origin { get; set; } = XYZ.Zero;
        public XYZ ViewDirection { get; set; } = XYZ.BasisZ;
        public XYZ UpDirection { get; set; } = XYZ.BasisY;
        public XYZ RightDirection { get; set; } = XYZ.BasisX;
    }

    /// <summary>A reference to an element, as a pick returns it.</summary>
    public class Reference
    {
        public Reference(Element element) { ElementId = element.Id; }
        /// <summary>Stand-in extra: a reference with the picked point.</summary>
        public Reference(Element element, XYZ globalPoint) : this(element) { GlobalPoint = globalPoint; }
        public ElementId ElementId { get; }
        public XYZ GlobalPoint { get; }
    }

    /// <summary>A set of elements.</summary>
    public class ElementSet : IEnumerable
    {
        readonly List<Element> items = new List<Element>();
        public int Size => items.Count;
        public bool IsEmpty => items.Count == 0;
        public bool Insert(Element element)
        {
            if (items.Contains(element)) return false;
            items.Add(element);
            return true;
        }
        public bool Contains(Element element) => items.Contains(element);
        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }

    /// <summary>Base of element filters.</summary>
    public abstract class ElementFilter
    {
        internal ElementFilter() { }
        public bool PassesFilter(Element element) => Passes(element);
        internal abstract bool Passes(Element element);
    }

    /// <summary>Passes other elements whose bounding boxes overlap the element's.</summary>
    public class ElementIntersectsElementFilter : ElementFilter
    {
        readonly Element target;
        readonly bool inverted;
        public ElementIntersectsElementFilter(Element element) : this(element, false) { }
        public ElementIntersectsElementFilter(Element element, bool inverted)
        {
            target = element ?? throw new Exceptions.ArgumentNullException("element");
            this.inverted = inverted;
        }
        public ElementId GetElementId() => target.Id;
        /// <summary>
        /// Only bounding boxes are compared, with a 1e-6 ft tolerance. Revit's filter tests the
        /// elements' solid geometry, so two diagonal pipes whose boxes overlap pass here even
        /// though their solids may not touch.
        /// </summary>
        internal override bool Passes(Element e)
        {
            if (e == target) return false;
            BoundingBoxXYZ a = target.get_BoundingBox(null), b = e.get_BoundingBox(null);
            const double t = 1e-6;
            bool hit = a != null && b != null
                && a.Min.X <= b.Max.X + t && b.Min.X <= a.Max.X + t
                && a.Min.Y <= b.Max.Y + t && b.Min.Y <= a.Max.Y + t
                && a.Min.Z <= b.Max.Z + t && b.Min.Z <= a.Max.Z + t;
            return hit != inverted;
        }
    }

    /// <summary>Finds the document's live elements; as in Revit, at least one filter must be applied before iterating.</summary>
    public class FilteredElementCollector : IEnumerable<Element>
    {
        readonly Document doc;
        readonly HashSet<ElementId> ids;
        readonly List<Func<Element, bool>> tests = new List<Func<Element, bool>>();
        public FilteredElementCollector(Document document)
        {
            doc = document ?? throw new Exceptions.ArgumentNullException("document");
        }
        public FilteredElementCollector(Document document, ICollection<ElementId> elementIds) : this(document)
        {
            if (elementIds == null || elementIds.Count == 0) throw new RvtArgument("The input element id set is empty.");
            ids = new HashSet<ElementId>(elementIds);
        }
        FilteredElementCollector Add(Func<Element, bool> test) { tests.Add(test); return this; }
        public FilteredElementCollector OfClass(Type type) => Add(type.IsInstanceOfType);
        public FilteredElementCollector OfCategory(BuiltInCategory category) => Add(e => e.Category?.BuiltInCategory == category);
        public FilteredElementCollector OfCategoryId(ElementId categoryId) => Add(e => e.Category?.Id == categoryId);
        /// <summary>
        /// No element types exist in this stub, so this test passes every element and
        /// WhereElementIsElementType passes none; in Revit these split instances from types.
        /// </summary>
        public FilteredElementCollector WhereElementIsNotElementType() => Add(e => true);
        public FilteredElementCollector WhereElementIsElementType() => Add(e => false);
        public FilteredElementCollector WherePasses(ElementFilter filter) => Add(filter.Passes);
        public FilteredElementCollector Excluding(ICollection<ElementId> idsToExclude) => Add(e => !idsToExclude.Contains(e.Id));
        public IList<Element> ToElements() => this.ToList();
        public ICollection<ElementId> ToElementIds() => this.Select(e => e.Id).ToList();
        public Element FirstElement() => this.FirstOrDefault();
        public ElementId FirstElementId() => FirstElement()?.Id ?? ElementId.InvalidElementId;
        public int GetElementCount() => this.Count();
        public IEnumerator<Element> GetEnumerator()
        {
            if (tests.Count == 0)
                throw new Exceptions.InvalidOperationException("The collector does not have a filter applied. Extraction or iteration of elements is not permitted without a filter.");
            return doc.LiveElements().Where(e => (ids == null || ids.Contains(e.Id)) && tests.All(t => t(e))).GetEnumerator();
        }
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>Copy, move and rotate elements.</summary>
    public static class ElementTransformUtils
    {
        /// <summary>A copy of the same class, size and type, unconnected, moved by translation.</summary>
        public static ICollection<ElementId> CopyElement(Document document, ElementId elementToCopy, XYZ translation) =>
            new List<ElementId> { document.AddNew(Get(document, elementToCopy).CopyTo(translation)).Id };
        public static ICollection<ElementId> CopyElements(Document document, ICollection<ElementId> elementsToCopy, XYZ translation) =>
            elementsToCopy.SelectMany(id => CopyElement(document, id, translation)).ToList();
        public static void MoveElement(Document document, ElementId elementToMove, XYZ translation) =>
            Get(document, elementToMove).Apply(Transform.CreateTranslation(translation));
        /// <summary>Turns the element's location about the axis (right-handed about axis.Direction).</summary>
        public static void RotateElement(Document document, ElementId elementToRotate, Line axis, double angle) =>
            Get(document, elementToRotate).Apply(Transform.CreateRotationAtPoint(axis.Direction, angle, axis.Origin));
        static Element Get(Document document, ElementId id) =>
            document.GetElement(id) ?? throw new RvtArgument("The element does not exist in the document.");
    }
}
