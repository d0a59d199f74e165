// Stand-in for Autodesk Revit's API (not Autodesk's code): MEP curves (pipe, duct, conduit, cable tray) and connectors.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RvtArgument = Autodesk.Revit.Exceptions.ArgumentException;
using RvtInvalidOperation = Autodesk.Revit.Exceptions.InvalidOperationException;

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// Imitates Revit's MEP curves and their connectors. Each pipe, duct, conduit or cable tray
    /// owns two end connectors that read their position, frame and size live from the curve's line
    /// and size fields. Fitting ports keep their own stored frame. Connecting, disconnecting,
    /// resizing and moving all go through the owning document, and each change hands it a closure
    /// that restores the old value.
    /// </summary>
    public enum ConnectorType { End = 1, Curve = 2, Physical = 3, Logical = 4, Reference = 5, AnyEnd = 6, NodeReference = 7 }
    public enum ConnectorProfileType { Invalid = -1, Round = 0, Rectangular = 1, Oval = 2 }

    /// <summary>A connector: an end of an MEP curve (follows the curve) or a port of a fitting (fixed).</summary>
    public class Connector
    {
        internal readonly List<Connector> Refs = new List<Connector>();
        readonly MEPCurve curve; // set for curve ends
        readonly int end;
        XYZ origin, basisZ, basisX; // fitting ports
        readonly ConnectorProfileType shape;
        readonly double width, height;
        double angle;

        internal Connector(MEPCurve owner, int end) { Owner = owner; curve = owner; this.end = end; Id = end; }
        internal Connector(Element owner, int id, XYZ origin, XYZ basisZ, XYZ basisX, ConnectorProfileType shape, double width, double height)
        {
            Owner = owner; Id = id; this.origin = origin; this.basisZ = basisZ; this.basisX = basisX;
            this.shape = shape; this.width = width; this.height = height;
        }
        public Element Owner { get; }
        public int Id { get; }
        public bool IsValidObject => Owner.IsValidObject;
        /// <summary>
        /// This stub always reports End, whereas Revit reports each connector's own type.
        /// </summary>
        public ConnectorType ConnectorType => ConnectorType.End;
        public ConnectorManager ConnectorManager =>
            curve != null ? curve.ConnectorManager : ((FamilyInstance)Owner).MEPModel.ConnectorManager;
        public XYZ Origin
        {
            get { Owner.CheckValid(); return curve != null ? curve.Line.GetEndPoint(end) : origin; }
        }
        /// <summary>BasisZ points outward (for a curve end, along the curve away from it); BasisX is the width direction.</summary>
        public Transform CoordinateSystem
        {
            get
            {
                Owner.CheckValid();
                XYZ z = basisZ, x = basisX;
                if (curve != null) { z = end == 0 ? -curve.Line.Direction : curve.Line.Direction; x = curve.WidthAxis; }
                return Transform.Create(Origin, x, z.CrossProduct(x), z);
            }
        }
        public ConnectorProfileType Shape => curve != null ? curve.Profile : shape;
        /// <summary>Width (the diameter for a round connector).</summary>
        public double Width => curve != null ? curve.SizeW : width;
        /// <summary>Height (the diameter for a round connector).</summary>
        public double Height => curve != null ? curve.SizeH : height;
        public double Radius
        {
            get
            {
                if (Shape != ConnectorProfileType.Round) throw new RvtInvalidOperation("The connector's profile is not round.");
                return Width / 2;
            }
        }
        public double Angle
        {
            get => angle;
            set { double old = angle; angle = value; Owner.Document.Journal(() => angle = old); }
        }
        public bool IsConnected => Refs.Count > 0;
        /// <summary>The connectors joined to this one.</summary>
        public ConnectorSet AllRefs => new ConnectorSet(Refs);
        public bool IsConnectedTo(Connector other) => Refs.Contains(other);
        public void ConnectTo(Connector other)
        {
            if (other == null) throw new Exceptions.ArgumentNullException("connector");
            if (!IsValidObject || !other.IsValidObject) throw new Exceptions.InvalidObjectException();
            if (other.Owner == Owner) throw new RvtInvalidOperation("A connector cannot be connected to its own element.");
            if (!Refs.Contains(other)) Owner.Document.Link(this, other);
        }
        public void DisconnectFrom(Connector other)
        {
            if (other == null || !Refs.Contains(other)) throw new RvtInvalidOperation("The connectors are not connected.");
            Owner.Document.Unlink(this, other);
        }

        internal (XYZ, XYZ, XYZ) Frame() => (origin, basisZ, basisX);
        internal void Restore((XYZ, XYZ, XYZ) f) => (origin, basisZ, basisX) = f;
        internal void Apply(Transform t)
        {
            origin = t.OfPoint(origin); basisZ = t.OfVector(basisZ); basisX = t.OfVector(basisX);
        }
    }

    /// <summary>A set of connectors (a snapshot).</summary>
    public class ConnectorSet : IEnumerable
    {
        readonly List<Connector> items;
        public ConnectorSet() { items = new List<Connector>(); }
        internal ConnectorSet(IEnumerable<Connector> connectors) { items = connectors.ToList(); }
        public int Size => items.Count;
        public bool IsEmpty => items.Count == 0;
        public bool Insert(Connector item)
        {
            if (items.Contains(item)) return false;
            items.Add(item);
            return true;
        }
        public bool Contains(Connector item) => items.Contains(item);
        public ConnectorSetIterator ForwardIterator() => new ConnectorSetIterator(items);
        public IEnumerator GetEnumerator() => ForwardIterator();
    }

    /// <summary>Iterates a ConnectorSet.</summary>
    public class ConnectorSetIterator : IEnumerator
    {
        readonly List<Connector> items;
        int pos = -1;
        internal ConnectorSetIterator(IEnumerable<Connector> connectors) { items = connectors.ToList(); }
        public bool MoveNext() => ++pos < items.Count;
        public object Current => pos >= 0 && pos < items.Count ? items[pos] : null;
        public void Reset() => pos = -1;
    }

    /// <summary>The connectors of an element.</summary>
    public class ConnectorManager
    {
        readonly List<Connector> all;
        internal ConnectorManager(Element owner, List<Connector> connectors) { Owner = owner; all = connectors; }
        public Element Owner { get; }
        public ConnectorSet Connectors => new ConnectorSet(all);
        public ConnectorSet UnusedConnectors => new ConnectorSet(all.Where(c => !c.IsConnected));
        public Connector Lookup(int index) => all.FirstOrDefault(c => c.Id == index);
    }

    /// <summary>Base of pipes, ducts, conduits and cable trays: a bound Line with an end connector at each end (Id 0 at end 0, Id 1 at end 1).</summary>
    public class MEPCurve : Element
    {
        internal Line Line;
        internal ConnectorProfileType Profile;
        internal double SizeW, SizeH;
        Connector[] ends;
        LocationCurve location;
        ConnectorManager manager;

        internal MEPCurve(Document document, BuiltInCategory category, string name, XYZ start, XYZ end,
            ConnectorProfileType profile, double width, double height) : base(document, category, name)
        {
            if (!(width > 0) || !(height > 0)) throw new RvtArgument("The size must be positive.");
            Profile = profile; SizeW = width; SizeH = height;
            Init(Line.CreateBound(start, end));
        }
        void Init(Line line)
        {
            Line = line;
            ends = new[] { new Connector(this, 0), new Connector(this, 1) };
            location = new LocationCurve(this);
            manager = new ConnectorManager(this, ends.ToList());
        }

        public ConnectorManager ConnectorManager { get { CheckValid(); return manager; } }
        public override Location Location { get { CheckValid(); return location; } }
        public double Diameter
        {
            get
            {
                if (Profile != ConnectorProfileType.Round) throw new RvtInvalidOperation("The MEP curve is not round.");
                return SizeW;
            }
        }
        /// <summary>Width (the diameter for a round curve).</summary>
        public double Width => SizeW;
        /// <summary>Height (the diameter for a round curve).</summary>
        public double Height => SizeH;

        internal override IEnumerable<Connector> Connectors => ends;
        /// <summary>Horizontal across a non-vertical curve; BasisX for a vertical one.</summary>
        internal XYZ WidthAxis
        {
            get
            {
                XYZ d = Line.Direction;
                return Math.Abs(d.Z) > 1 - 1e-9 ? XYZ.BasisX : XYZ.BasisZ.CrossProduct(d).Normalize();
            }
        }
        internal void SetLine(Curve curve)
        {
            if (!(curve is Line l) || !l.IsBound) throw new RvtArgument("The location curve must be a bound line.");
            CheckValid();
            Line old = Line;
            Line = (Line)l.Clone();
            Document.Journal(() => Line = old);
        }
        void SetSize(double w, double h)
        {
            if (!(w > 0) || !(h > 0)) throw new RvtArgument("The size must be positive.");
            double ow = SizeW, oh = SizeH;
            SizeW = w; SizeH = h;
            Document.Journal(() => { SizeW = ow; SizeH = oh; });
        }
        internal override IEnumerable<Parameter> Params()
        {
            if (Profile == ConnectorProfileType.Round)
                yield return new Parameter("直径", () => SizeW, v => SetSize(v, v), BuiltInParameter.RBS_PIPE_DIAMETER_PARAM,
                    BuiltInParameter.RBS_CURVE_DIAMETER_PARAM, BuiltInParameter.RBS_CONDUIT_DIAMETER_PARAM);
            else
            {
                yield return new Parameter("宽度", () => SizeW, v => SetSize(v, SizeH),
                    BuiltInParameter.RBS_CURVE_WIDTH_PARAM, BuiltInParameter.RBS_CABLETRAY_WIDTH_PARAM);
                yield return new Parameter("高度", () => SizeH, v => SetSize(SizeW, v),
                    BuiltInParameter.RBS_CURVE_HEIGHT_PARAM, BuiltInParameter.RBS_CABLETRAY_HEIGHT_PARAM);
            }
            yield return new Parameter("长度", () => Line.Length, null, BuiltInParameter.CURVE_ELEM_LENGTH);
        }
        (XYZ, XYZ[], double[]) BoxFrame()
        {
            XYZ d = Line.Direction, w = WidthAxis;
            return ((Line.GetEndPoint(0) + Line.GetEndPoint(1)) / 2, new[] { d, w, d.CrossProduct(w) },
                new[] { Line.Length / 2, SizeW / 2, SizeH / 2 });
        }
        /// <summary>One box Solid along the curve (a round section is boxed by its diameter).</summary>
        public override GeometryElement get_Geometry(Options options)
        {
            // The options argument is ignored here, whereas Revit uses its detail level and view
            // to decide which geometry it returns.
            CheckValid();
            var (c, a, h) = BoxFrame();
            return new GeometryElement(Solid.Box(c, a, h));
        }
        internal override BoundingBoxXYZ Box()
        {
            var (c, a, h) = BoxFrame();
            Func<Func<XYZ, double>, double> ext = f => Enumerable.Range(0, 3).Sum(i => Math.Abs(f(a[i])) * h[i]);
            XYZ e = new XYZ(ext(v => v.X), ext(v => v.Y), ext(v => v.Z));
            return new BoundingBoxXYZ { Min = c - e, Max = c + e };
        }
        internal override Element CopyTo(XYZ translation)
        {
            var copy = (MEPCurve)MemberwiseClone();
            copy.Init((Line)Line.CreateTransformed(Transform.CreateTranslation(translation)));
            return copy;
        }
        internal override void Apply(Transform transform) => SetLine(Line.CreateTransformed(transform));
    }
}

namespace Autodesk.Revit.DB.Plumbing
{
    /// <summary>A round pipe.</summary>
    public class Pipe : MEPCurve
    {
        /// <summary>
        /// The pipe is built with a fixed type name and no system type or level. Revit's
        /// Pipe.Create takes system type, pipe type and level ids instead of a diameter.
        /// </summary>
        Pipe(Document d, XYZ s, XYZ e, double dia) : base(d, BuiltInCategory.OST_PipeCurves, "标准", s, e, ConnectorProfileType.Round, dia, dia) { }
        /// <summary>Stand-in creation: a pipe from start to end (feet) of the given diameter.</summary>
        public static Pipe Create(Document document, XYZ startPoint, XYZ endPoint, double diameter) =>
            document.AddNew(new Pipe(document, startPoint, endPoint, diameter));
    }
}

namespace Autodesk.Revit.DB.Mechanical
{
    /// <summary>A duct, rectangular or round.</summary>
    public class Duct : MEPCurve
    {
        /// <summary>
        /// Revit's Duct.Create takes mechanical system type, duct type and level ids rather than a
        /// size. Revit has no CreateRound; here the profile is chosen by which factory is called.
        /// </summary>
        Duct(Document d, XYZ s, XYZ e, ConnectorProfileType p, double w, double h, string name)
            : base(d, BuiltInCategory.OST_DuctCurves, name, s, e, p, w, h) { }
        /// <summary>Stand-in creation: a rectangular duct.</summary>
        public static Duct Create(Document document, XYZ startPoint, XYZ endPoint, double width, double height) =>
            document.AddNew(new Duct(document, startPoint, endPoint, ConnectorProfileType.Rectangular, width, height, "矩形风管"));
        /// <summary>Stand-in creation: a round duct.</summary>
        public static Duct CreateRound(Document document, XYZ startPoint, XYZ endPoint, double diameter) =>
            document.AddNew(new Duct(document, startPoint, endPoint, ConnectorProfileType.Round, diameter, diameter, "圆形风管"));
    }
}

namespace Autodesk.Revit.DB.Electrical
{
    /// <summary>A round conduit.</summary>
    public class Conduit : MEPCurve
    {
        /// <summary>
        /// Revit's Conduit.Create takes a conduit type id and a level id rather than a diameter.
        /// </summary>
        Conduit(Document d, XYZ s, XYZ e, double dia) : base(d, BuiltInCategory.OST_Conduit, "带配件的线管", s, e, ConnectorProfileType.Round, dia, dia) { }
        /// <summary>Stand-in creation: a conduit of the given diameter.</summary>
        public static Conduit Create(Document document, XYZ startPoint, XYZ endPoint, double diameter) =>
            document.AddNew(new Conduit(document, startPoint, endPoint, diameter));
    }

    /// <summary>A rectangular cable tray.</summary>
    public class CableTray : MEPCurve
    {
        /// <summary>
        /// Revit's CableTray.Create takes a cable tray type id and a level id rather than a width
        /// and height.
        /// </summary>
        CableTray(Document d, XYZ s, XYZ e, double w, double h) : base(d, BuiltInCategory.OST_CableTray, "带配件的电缆桥架", s, e, ConnectorProfileType.Rectangular, w, h) { }
        /// <summary>Stand-in creation: a cable tray of the given width and height.</summary>
        public static CableTray Create(Document document, XYZ startPoint, XYZ endPoint, double width, double height) =>
            document.AddNew(new CableTray(document, startPoint, endPoint, width, height));
    }
}
