// Stand-in for Autodesk Revit's API (not Autodesk's code): geometry, in feet and radians.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using RvtArgument = Autodesk.Revit.Exceptions.ArgumentException;

namespace Autodesk.Revit.DB
{
    /// <summary>An immutable point or vector.</summary>
    public class XYZ
    {
        public XYZ() { }
        public XYZ(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        public static XYZ Zero { get; } = new XYZ(0, 0, 0);
        public static XYZ BasisX { get; } = new XYZ(1, 0, 0);
        public static XYZ BasisY { get; } = new XYZ(0, 1, 0);
        public static XYZ BasisZ { get; } = new XYZ(0, 0, 1);

        public XYZ Add(XYZ source) => new XYZ(X + source.X, Y + source.Y, Z + source.Z);
        public XYZ Subtract(XYZ source) => new XYZ(X - source.X, Y - source.Y, Z - source.Z);
        public XYZ Multiply(double value) => new XYZ(X * value, Y * value, Z * value);
        public XYZ Divide(double value) => new XYZ(X / value, Y / value, Z / value);
        public XYZ Negate() => new XYZ(-X, -Y, -Z);
        public double DotProduct(XYZ source) => X * source.X + Y * source.Y + Z * source.Z;
        public XYZ CrossProduct(XYZ s) => new XYZ(Y * s.Z - Z * s.Y, Z * s.X - X * s.Z, X * s.Y - Y * s.X);
        public double TripleProduct(XYZ middle, XYZ right) => DotProduct(middle.CrossProduct(right));
        public double GetLength() => Math.Sqrt(X * X + Y * Y + Z * Z);
        public double DistanceTo(XYZ source) => Subtract(source).GetLength();
        /// <summary>The unit vector; a zero vector stays zero.</summary>
        public XYZ Normalize() { double l = GetLength(); return l < 1e-15 ? new XYZ(0, 0, 0) : Divide(l); }
        public bool IsZeroLength() => GetLength() < 1e-9;
        public bool IsUnitLength() => Math.Abs(GetLength() - 1) < 1e-9;
        public bool IsAlmostEqualTo(XYZ source) => IsAlmostEqualTo(source, 1e-9);
        public bool IsAlmostEqualTo(XYZ source, double tolerance) =>
            Math.Abs(X - source.X) <= tolerance && Math.Abs(Y - source.Y) <= tolerance && Math.Abs(Z - source.Z) <= tolerance;
        /// <summary>Angle in [0, π].</summary>
        public double AngleTo(XYZ source) => Math.Atan2(CrossProduct(source).GetLength(), DotProduct(source));
        /// <summary>Angle from this to right, both projected on the plane of normal, counterclockwise about it, in [0, 2π).</summary>
        public double AngleOnPlaneTo(XYZ right, XYZ normal)
        {
            XYZ n = normal.Normalize(), a = this - n * DotProduct(n), b = right - n * right.DotProduct(n);
            double ang = Math.Atan2(n.DotProduct(a.CrossProduct(b)), a.DotProduct(b));
            return ang < 0 ? ang + 2 * Math.PI : ang;
        }

        public static XYZ operator +(XYZ left, XYZ right) => left.Add(right);
        public static XYZ operator -(XYZ left, XYZ right) => left.Subtract(right);
        public static XYZ operator -(XYZ source) => source.Negate();
        public static XYZ operator *(XYZ left, double value) => left.Multiply(value);
        public static XYZ operator *(double value, XYZ right) => right.Multiply(value);
        public static XYZ operator /(XYZ left, double value) => left.Divide(value);
        public override string ToString() =>
            string.Format(CultureInfo.InvariantCulture, "({0:F9}, {1:F9}, {2:F9})", X, Y, Z);
    }

    /// <summary>A 2D parameter pair.</summary>
    public class UV
    {
        public UV() { }
        public UV(double u, double v) { U = u; V = v; }
        public double U { get; }
        public double V { get; }
    }

    /// <summary>An affine transform: Origin plus three basis columns.</summary>
    public class Transform
    {
        public Transform(Transform source)
        {
            Origin = source.Origin; BasisX = source.BasisX; BasisY = source.BasisY; BasisZ = source.BasisZ;
        }
        Transform() { }
        internal static Transform Create(XYZ origin, XYZ x, XYZ y, XYZ z) =>
            new Transform { Origin = origin, BasisX = x, BasisY = y, BasisZ = z };
        public XYZ Origin { get; set; }
        public XYZ BasisX { get; set; }
        public XYZ BasisY { get; set; }
        public XYZ BasisZ { get; set; }
        public static Transform Identity =>
            new Transform { Origin = XYZ.Zero, BasisX = XYZ.BasisX, BasisY = XYZ.BasisY, BasisZ = XYZ.BasisZ };
        public double Determinant => BasisX.TripleProduct(BasisY, BasisZ);

        static Transform Linear(Func<XYZ, XYZ> f, XYZ origin) =>
            new Transform { Origin = origin, BasisX = f(XYZ.BasisX), BasisY = f(XYZ.BasisY), BasisZ = f(XYZ.BasisZ) };
        public static Transform CreateTranslation(XYZ vector) => Linear(v => v, vector);
        public static Transform CreateRotation(XYZ axis, double angle) => CreateRotationAtPoint(axis, angle, XYZ.Zero);
        /// <summary>Right-handed rotation about the axis through origin.</summary>
        public static Transform CreateRotationAtPoint(XYZ axis, double angle, XYZ origin)
        {
            if (axis == null || axis.IsZeroLength()) throw new RvtArgument("The rotation axis has zero length.");
            XYZ k = axis.Normalize();
            double c = Math.Cos(angle), s = Math.Sin(angle);
            Transform t = Linear(v => v * c + k.CrossProduct(v) * s + k * (k.DotProduct(v) * (1 - c)), XYZ.Zero);
            t.Origin = origin - t.OfVector(origin);
            return t;
        }
        /// <summary>Mirror in the plane.</summary>
        public static Transform CreateReflection(Plane plane)
        {
            XYZ n = plane.Normal;
            return Linear(v => v - n * (2 * n.DotProduct(v)), n * (2 * n.DotProduct(plane.Origin)));
        }
        public XYZ OfVector(XYZ v) => BasisX * v.X + BasisY * v.Y + BasisZ * v.Z;
        public XYZ OfPoint(XYZ p) => Origin + OfVector(p);
        /// <summary>this ∘ right: applies right first.</summary>
        public Transform Multiply(Transform right) => new Transform
        {
            Origin = OfPoint(right.Origin), BasisX = OfVector(right.BasisX),
            BasisY = OfVector(right.BasisY), BasisZ = OfVector(right.BasisZ)
        };
        public static Transform operator *(Transform left, Transform right) => left.Multiply(right);
        public Transform Inverse
        {
            get
            {
                double det = Determinant;
                XYZ r0 = BasisY.CrossProduct(BasisZ) / det, r1 = BasisZ.CrossProduct(BasisX) / det, r2 = BasisX.CrossProduct(BasisY) / det;
                Func<XYZ, XYZ> inv = v => new XYZ(r0.DotProduct(v), r1.DotProduct(v), r2.DotProduct(v));
                return Linear(inv, -inv(Origin));
            }
        }
    }

    /// <summary>A plane: origin, unit normal and in-plane unit axes.</summary>
    public class Plane
    {
        Plane() { }
        public XYZ Origin { get; private set; }
        public XYZ Normal { get; private set; }
        public XYZ XVec { get; private set; }
        public XYZ YVec { get; private set; }
        public static Plane CreateByNormalAndOrigin(XYZ normal, XYZ origin)
        {
            if (normal == null || normal.IsZeroLength()) throw new RvtArgument("The normal has zero length.");
            XYZ n = normal.Normalize();
            XYZ x = (Math.Abs(n.Z) < 0.9 ? XYZ.BasisZ.CrossProduct(n) : XYZ.BasisY.CrossProduct(n)).Normalize();
            return new Plane { Origin = origin, Normal = n, XVec = x, YVec = n.CrossProduct(x) };
        }
        public static Plane CreateByOriginAndBasis(XYZ origin, XYZ basisX, XYZ basisY)
        {
            if (!basisX.IsUnitLength() || !basisY.IsUnitLength() || Math.Abs(basisX.DotProduct(basisY)) > 1e-9)
                throw new RvtArgument("basisX and basisY must be unit length and perpendicular.");
            return new Plane { Origin = origin, Normal = basisX.CrossProduct(basisY), XVec = basisX, YVec = basisY };
        }
    }

    public enum SetComparisonResult { LeftEmpty, RightEmpty, BothEmpty, Disjoint, Overlap, Subset, Superset, Equal }

    /// <summary>A point found by a projection or an intersection.</summary>
    public class IntersectionResult
    {
        internal IntersectionResult(XYZ point, double parameter, double distance, UV uv = null)
        {
            XYZPoint = point; Parameter = parameter; Distance = distance; UVPoint = uv;
        }
        public XYZ XYZPoint { get; }
        public double Parameter { get; }
        public double Distance { get; }
        public UV UVPoint { get; }
    }

    /// <summary>Results of Curve.Intersect.</summary>
    public class IntersectionResultArray : IEnumerable
    {
        readonly List<IntersectionResult> items = new List<IntersectionResult>();
        public int Size => items.Count;
        public bool IsEmpty => items.Count == 0;
        [IndexerName("ItemAt")]
        public IntersectionResult this[int index] { get => items[index]; set => items[index] = value; }
        /// <summary>The accessor form of the real Item indexer.</summary>
        public IntersectionResult get_Item(int index) => items[index];
        public void Append(IntersectionResult item) => items.Add(item);
        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }

    /// <summary>Base of geometry objects.</summary>
    public abstract class GeometryObject { }

    /// <summary>A curve; Line is the only kind the stand-in builds.</summary>
    public abstract class Curve : GeometryObject
    {
        internal Curve() { }
        public abstract bool IsBound { get; }
        public abstract XYZ GetEndPoint(int index);
        public abstract double GetEndParameter(int index);
        public abstract double Length { get; }
        public double ApproximateLength => Length;
        public abstract XYZ Evaluate(double parameter, bool normalized);
        public abstract IntersectionResult Project(XYZ point);
        public double Distance(XYZ point) => Project(point).Distance;
        public SetComparisonResult Intersect(Curve curve) => Intersect(curve, out _);
        public abstract SetComparisonResult Intersect(Curve curve, out IntersectionResultArray resultArray);
        public abstract void MakeUnbound();
        public abstract void MakeBound(double startParameter, double endParameter);
        public abstract Curve Clone();
        public abstract Curve CreateReversed();
        public abstract Curve CreateTransformed(Transform transform);
        public IList<XYZ> Tessellate() => new List<XYZ> { GetEndPoint(0), GetEndPoint(1) };
    }

    /// <summary>Exists for `curve is Arc`; the stand-in never makes one.</summary>
    public class Arc : Curve
    {
        Arc() { }
        /// <summary>
        /// Every member throws NotSupportedException, and nothing calls the private constructor, so
        /// a `curve is Arc` check is always false here; Revit's Arc is a working curve.
        /// </summary>
        static Exception No() => new NotSupportedException("The Revit stand-in does not model arcs.");
        public override bool IsBound => throw No();
        public override XYZ GetEndPoint(int index) => throw No();
        public override double GetEndParameter(int index) => throw No();
        public override double Length => throw No();
        public override XYZ Evaluate(double parameter, bool normalized) => throw No();
        public override IntersectionResult Project(XYZ point) => throw No();
        public override SetComparisonResult Intersect(Curve curve, out IntersectionResultArray resultArray) => throw No();
        public override void MakeUnbound() => throw No();
        public override void MakeBound(double startParameter, double endParameter) => throw No();
        public override Curve Clone() => throw No();
        public override Curve CreateReversed() => throw No();
        public override Curve CreateTransformed(Transform transform) => throw No();
    }

    /// <summary>A straight line, bound (two ends) or unbound; raw parameter = distance from the origin along Direction.</summary>
    public class Line : Curve
    {
        internal const double ShortCurveTolerance = 0.00256026; // Revit's short curve tolerance, feet
        const double Tol = 1e-6;
        XYZ o, d, e0, e1; // origin, unit direction, end points (bound only)
        double t0, t1;
        bool bound;
        Line() { }

        public static Line CreateBound(XYZ endpoint1, XYZ endpoint2)
        {
            if (endpoint1 == null || endpoint2 == null) throw new Exceptions.ArgumentNullException("endpoint");
            if (endpoint1.DistanceTo(endpoint2) < ShortCurveTolerance)
                throw new Exceptions.ArgumentsInconsistentException("Curve length is too small for Revit's tolerance (as identified by Application.ShortCurveTolerance).");
            return Make(endpoint1, endpoint2);
        }
        /// <summary>A bound line without the length check (face edges of small boxes).</summary>
        internal static Line Make(XYZ a, XYZ b)
        {
            double len = a.DistanceTo(b);
            return new Line { o = a, d = len > 0 ? (b - a) / len : XYZ.BasisX, t0 = 0, t1 = len, e0 = a, e1 = b, bound = true };
        }
        public static Line CreateUnbound(XYZ origin, XYZ direction)
        {
            if (direction == null || direction.IsZeroLength()) throw new RvtArgument("The direction has zero length.");
            return new Line { o = origin, d = direction.Normalize() };
        }

        public XYZ Origin => bound ? e0 : o;
        public XYZ Direction => d;
        public override bool IsBound => bound;
        public override double Length => bound ? t1 - t0 : double.PositiveInfinity;
        public override XYZ GetEndPoint(int index)
        {
            CheckEnd(index);
            return index == 0 ? e0 : e1;
        }
        public override double GetEndParameter(int index)
        {
            CheckEnd(index);
            return index == 0 ? t0 : t1;
        }
        void CheckEnd(int index)
        {
            if (!bound) throw new Exceptions.InvalidOperationException("The curve is unbound.");
            if (index != 0 && index != 1) throw new Exceptions.ArgumentOutOfRangeException("index must be 0 or 1.");
        }
        public override XYZ Evaluate(double parameter, bool normalized) =>
            normalized && bound ? e0 + (e1 - e0) * parameter : o + d * parameter;
        /// <summary>Nearest point of the line (within its bounds).</summary>
        public override IntersectionResult Project(XYZ point)
        {
            double t = (point - o).DotProduct(d);
            XYZ q;
            if (bound && t <= t0) { t = t0; q = e0; }
            else if (bound && t >= t1) { t = t1; q = e1; }
            else q = o + d * t;
            return new IntersectionResult(q, t, point.DistanceTo(q));
        }
        /// <summary>Overlap with one result where two lines meet inside their bounds; relations for collinear ones.</summary>
        public override SetComparisonResult Intersect(Curve curve, out IntersectionResultArray resultArray)
        {
            resultArray = null;
            // Any curve other than a Line throws NotSupportedException here, while Revit also
            // intersects arcs and other kinds of curve.
            if (!(curve is Line l)) throw new NotSupportedException("Only lines are modelled.");
            if (d.CrossProduct(l.d).GetLength() < 1e-9)
            {
                if ((l.o - o).CrossProduct(d).GetLength() > Tol) return SetComparisonResult.Disjoint;
                if (!bound) return l.bound ? SetComparisonResult.Superset : SetComparisonResult.Equal;
                if (!l.bound) return SetComparisonResult.Subset;
                double b0 = (l.e0 - o).DotProduct(d), b1 = (l.e1 - o).DotProduct(d);
                if (b0 > b1) { double x = b0; b0 = b1; b1 = x; }
                double lo = Math.Max(t0, b0), hi = Math.Min(t1, b1);
                if (hi < lo - Tol) return SetComparisonResult.Disjoint;
                if (hi - lo <= Tol)
                {
                    bool atStart = Math.Abs(lo - t0) <= Tol;
                    resultArray = One(atStart ? e0 : e1, atStart ? t0 : t1, 0);
                    return SetComparisonResult.Overlap;
                }
                bool aInB = t0 >= b0 - Tol && t1 <= b1 + Tol, bInA = b0 >= t0 - Tol && b1 <= t1 + Tol;
                return aInB && bInA ? SetComparisonResult.Equal : aInB ? SetComparisonResult.Subset
                    : bInA ? SetComparisonResult.Superset : SetComparisonResult.Overlap;
            }
            XYZ w = o - l.o;
            double b = d.DotProduct(l.d), dw = d.DotProduct(w), ew = l.d.DotProduct(w), den = 1 - b * b;
            double s = (b * ew - dw) / den, t = (ew - b * dw) / den;
            XYZ p = o + d * s;
            if (p.DistanceTo(l.o + l.d * t) > Tol) return SetComparisonResult.Disjoint;
            if (bound && (s < t0 - Tol || s > t1 + Tol)) return SetComparisonResult.Disjoint;
            if (l.bound && (t < l.t0 - Tol || t > l.t1 + Tol)) return SetComparisonResult.Disjoint;
            if (bound && Math.Abs(s - t0) < 1e-9) p = e0;
            else if (bound && Math.Abs(s - t1) < 1e-9) p = e1;
            resultArray = One(p, s, t);
            return SetComparisonResult.Overlap;
        }
        static IntersectionResultArray One(XYZ p, double s, double t)
        {
            var arr = new IntersectionResultArray();
            arr.Append(new IntersectionResult(p, s, 0, new UV(s, t)));
            return arr;
        }
        public override void MakeUnbound() => bound = false;
        public override void MakeBound(double startParameter, double endParameter)
        {
            if (endParameter - startParameter < ShortCurveTolerance)
                throw new Exceptions.ArgumentsInconsistentException("The parameters give a curve too short or reversed.");
            t0 = startParameter; t1 = endParameter; e0 = o + d * t0; e1 = o + d * t1; bound = true;
        }
        public override Curve Clone() => (Line)MemberwiseClone();
        public override Curve CreateReversed() => bound ? Make(e1, e0) : new Line { o = o, d = -d };
        public override Curve CreateTransformed(Transform transform)
        {
            var l = (Line)MemberwiseClone();
            l.o = transform.OfPoint(o); l.d = transform.OfVector(d).Normalize();
            if (bound) { l.e0 = transform.OfPoint(e0); l.e1 = transform.OfPoint(e1); }
            return l;
        }
    }

    /// <summary>A chain of curves, each starting where the previous one ends.</summary>
    public class CurveLoop : IEnumerable<Curve>
    {
        readonly List<Curve> curves = new List<Curve>();
        public static CurveLoop Create(IList<Curve> curves)
        {
            var loop = new CurveLoop();
            foreach (Curve c in curves) loop.Append(c);
            return loop;
        }
        /// <summary>Throws ArgumentException when the curve does not start at the previous curve's end.</summary>
        public void Append(Curve curve)
        {
            if (curve == null) throw new Exceptions.ArgumentNullException("curve");
            if (!curve.IsBound) throw new RvtArgument("The curve is unbound.");
            if (curves.Count > 0 && curves[curves.Count - 1].GetEndPoint(1).DistanceTo(curve.GetEndPoint(0)) > 1e-6)
                throw new RvtArgument("The curves are not contiguous: the curve does not start where the previous one ends.");
            curves.Add(curve.Clone());
        }
        public bool IsOpen() =>
            curves.Count == 0 || curves[curves.Count - 1].GetEndPoint(1).DistanceTo(curves[0].GetEndPoint(0)) > 1e-6;
        public int NumberOfCurves() => curves.Count;
        public double GetExactLength() => curves.Sum(c => c.Length);
        public IEnumerator<Curve> GetEnumerator() => curves.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>Base of the API's simple arrays.</summary>
    public abstract class GeometryArray<T> : IEnumerable
    {
        internal readonly List<T> Items = new List<T>();
        public int Size => Items.Count;
        public bool IsEmpty => Items.Count == 0;
        public T this[int index] => Items[index];
        public IEnumerator GetEnumerator() => Items.GetEnumerator();
    }
    public class EdgeArray : GeometryArray<Edge> { }
    public class EdgeArrayArray : GeometryArray<EdgeArray> { }
    public class FaceArray : GeometryArray<Face> { }

    /// <summary>Geometry of an element.</summary>
    public class GeometryElement : GeometryObject, IEnumerable<GeometryObject>
    {
        readonly List<GeometryObject> items;
        internal GeometryElement(params GeometryObject[] objects) { items = objects.ToList(); }
        public IEnumerator<GeometryObject> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>A family instance's geometry (identity transform here).</summary>
    public class GeometryInstance : GeometryObject
    {
        readonly GeometryElement symbol;
        internal GeometryInstance(GeometryElement symbolGeometry) { symbol = symbolGeometry; }
        /// <summary>
        /// Returns the box already placed in model coordinates. Revit's symbol geometry is in the
        /// family's own coordinates and needs the instance's Transform to place it.
        /// </summary>
        public GeometryElement GetSymbolGeometry() => symbol;
    }

    /// <summary>A solid; the stand-in builds boxes of six planar faces.</summary>
    public class Solid : GeometryObject
    {
        public FaceArray Faces { get; } = new FaceArray();
        public double Volume { get; private set; }

        /// <summary>Box around center with right-handed unit axes a[i] and half sizes h[i].</summary>
        internal static Solid Box(XYZ center, XYZ[] a, double[] h)
        {
            var s = new Solid { Volume = 8 * h[0] * h[1] * h[2] };
            for (int i = 0; i < 3; i++)
                for (int sg = 1; sg >= -1; sg -= 2)
                {
                    int j = (i + 1) % 3, k = (i + 2) % 3;
                    if (sg < 0) { int x = j; j = k; k = x; }
                    s.Faces.Items.Add(new PlanarFace(center + a[i] * (sg * h[i]), a[i] * sg, a[j], a[k], h[j], h[k]));
                }
            return s;
        }
    }

    /// <summary>A face of a solid.</summary>
    public abstract class Face : GeometryObject
    {
        public EdgeArrayArray EdgeLoops { get; } = new EdgeArrayArray();
        public double Area { get; protected set; }
        public abstract IntersectionResult Project(XYZ point);
    }

    /// <summary>A rectangular planar face; its edge loop runs counterclockwise about the outward normal.</summary>
    public class PlanarFace : Face
    {
        internal PlanarFace(XYZ center, XYZ normal, XYZ u, XYZ v, double hu, double hv)
        {
            Origin = center; FaceNormal = normal; XVector = u; YVector = v; Area = 4 * hu * hv;
            var c = new[] { center - u * hu - v * hv, center + u * hu - v * hv, center + u * hu + v * hv, center - u * hu + v * hv };
            var loop = new EdgeArray();
            for (int i = 0; i < 4; i++) loop.Items.Add(new Edge(Line.Make(c[i], c[(i + 1) % 4])));
            EdgeLoops.Items.Add(loop);
        }
        public XYZ FaceNormal { get; }
        public XYZ Origin { get; }
        public XYZ XVector { get; }
        public XYZ YVector { get; }
        /// <summary>Projection onto the face's plane (not clipped to the face).</summary>
        public override IntersectionResult Project(XYZ point)
        {
            XYZ q = point - FaceNormal * (point - Origin).DotProduct(FaceNormal), r = q - Origin;
            return new IntersectionResult(q, 0, point.DistanceTo(q), new UV(r.DotProduct(XVector), r.DotProduct(YVector)));
        }
    }

    /// <summary>An edge of a face.</summary>
    public class Edge : GeometryObject
    {
        readonly Curve curve;
        internal Edge(Curve curve) { this.curve = curve; }
        public Curve AsCurve() => curve.Clone();
    }

    /// <summary>Options for get_Geometry.</summary>
    public class Options
    {
        /// <summary>
        /// FamilyInstance.get_Geometry ignores its options, so this flag changes nothing here; in
        /// Revit it makes the returned geometry objects carry references.
        /// </summary>
        public bool ComputeReferences { get; set; }
    }

    /// <summary>An axis-aligned box.</summary>
    public class BoundingBoxXYZ
    {
        public XYZ Min { get; set; }
        public XYZ Max { get; set; }
        public bool Enabled { get; set; } = true;
    }
}
