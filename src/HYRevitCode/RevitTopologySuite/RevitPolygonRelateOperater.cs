/*
 * Classifies how two planar polygons relate by projecting both onto the plane of the first
 * polygon's outer loop and comparing them as NetTopologySuite polygons. TryGetPolygonRelate
 * derives that plane's normal from the first outer loop and builds two in-plane axes.
 * CreatePolygon then turns each bean's outer and inner loops into rounded 2D rings. GetLoopPoints
 * supplies the vertices for both steps. Any offset of the second polygon along the normal is
 * dropped by the projection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using HYCodeBase.TopologySuite;
using NetTopologySuite.Geometries;

namespace HYRevitCode.RevitTopologySuite
{
    /// <summary>
    /// 求两个多边形的拓扑关系
    /// </summary>
    public class RevitPolygonRelateOperater
    {
        /// <summary>
        /// 求两个多边形的关系，多边形无法构造时返回 false。
        /// 重合为 Relateless，一个在另一个之内（不论先后）为 Contains，部分重叠为 Crosses，相离或相接为 Disjoint
        /// </summary>
        public bool TryGetPolygonRelate(RevitPolygonDataBean first, RevitPolygonDataBean second,
            ref TopologyRelateKindEnum relate)
        {
            try
            {
                // 两个轮廓都按第一个外轮廓所在平面取二维坐标
                List<XYZ> lstPoints = GetLoopPoints(first.OuterLoop);
                XYZ vtNormal = XYZ.Zero;
                for (int i = 0; i < lstPoints.Count; i++)
                {
                    XYZ ptA = lstPoints[i];
                    XYZ ptB = lstPoints[(i + 1) % lstPoints.Count];
                    // Newell's method: summing these terms over every edge gives a vector along
                    // the loop normal, twice the enclosed area long, even for non-convex loops.
                    // For the unit square (0,0,0),(1,0,0),(1,1,0),(0,1,0) only the Z term is
                    // non-zero, and it sums to 2.
                    vtNormal += new XYZ((ptA.Y - ptB.Y) * (ptA.Z + ptB.Z), (ptA.Z - ptB.Z) * (ptA.X + ptB.X),
                        (ptA.X - ptB.X) * (ptA.Y + ptB.Y));
                }

                // A loop with fewer than three vertices, or with all points collinear, sums to
                // zero and has no defined plane.
                if (vtNormal.GetLength() < 1e-9)
                {
                    return false;
                }

                vtNormal = vtNormal.Normalize();
                // BasisZ is used unless the normal is nearly vertical, which keeps the cross
                // product away from zero. For a normal (0,0,1), BasisX gives vtU (0,1,0) and vtV
                // (-1,0,0), an orthonormal pair in the plane.
                XYZ vtU = vtNormal.CrossProduct(Math.Abs(vtNormal.Z) < 0.9 ? XYZ.BasisZ : XYZ.BasisX).Normalize();
                XYZ vtV = vtNormal.CrossProduct(vtU);

                Polygon polygonOne = CreatePolygon(first, vtU, vtV);
                Polygon polygonTwo = CreatePolygon(second, vtU, vtV);
                if (polygonOne == null || polygonTwo == null)
                {
                    return false;
                }

                // Identical outlines also contain each other, so the equality test must come first
                // or they would be reported as Contains.
                if (polygonOne.EqualsTopologically(polygonTwo))
                {
                    relate = TopologyRelateKindEnum.Relateless;
                }
                else if (polygonOne.Contains(polygonTwo) || polygonTwo.Contains(polygonOne))
                {
                    relate = TopologyRelateKindEnum.Contains;
                }
                else if (polygonOne.Overlaps(polygonTwo))
                {
                    relate = TopologyRelateKindEnum.Crosses;
                }
                else
                {
                    // This branch is also reached for polygons that only touch along edges or at
                    // points, since Overlaps needs shared interior with neither polygon containing
                    // the other.
                    relate = TopologyRelateKindEnum.Disjoint;
                }

                return true;
            }
            catch (Exception)
            {
                // Any exception thrown while building or comparing the polygons becomes a false
                // return.
                return false;
            }
        }

        /// <summary>
        /// 由轮廓数据构造二维多边形，坐标按小数位数取整；无法构造时为 null
        /// </summary>
        private static Polygon CreatePolygon(RevitPolygonDataBean bean, XYZ vtU, XYZ vtV)
        {
            GeometryFactory factory = new GeometryFactory();
            Func<CurveLoop, LinearRing> toRing = loop =>
            {
                // Rounding to bean.Decimals snaps nearly equal coordinates together. For example,
                // with 3 decimals both 1.00049 and 0.99951 become 1, so tiny drift does not break
                // the equality test.
                List<Coordinate> lstCoords = GetLoopPoints(loop).Select(pt => new Coordinate(
                    Math.Round(pt.DotProduct(vtU), bean.Decimals), Math.Round(pt.DotProduct(vtV), bean.Decimals))).ToList();
                // Repeating the first coordinate closes the ring, because GetLoopPoints returns
                // the vertices without that duplicate.
                lstCoords.Add(lstCoords[0]);
                return factory.CreateLinearRing(lstCoords.ToArray());
            };

            Polygon polygon = factory.CreatePolygon(toRing(bean.OuterLoop), bean.InnerLoops.Select(toRing).ToArray());
            // A self-intersecting or zero-area result gives null, which the caller turns into a
            // false return.
            return polygon.IsValid && polygon.Area > 0 ? polygon : null;
        }

        /// <summary>
        /// 轮廓上的点（圆弧离散），首尾不重复
        /// </summary>
        private static List<XYZ> GetLoopPoints(CurveLoop loop)
        {
            List<XYZ> lstPoints = new List<XYZ>();
            foreach (Curve curve in loop)
            {
                IList<XYZ> lstCurvePts = curve.Tessellate();
                // Each curve's last tessellation point is dropped because in a connected loop it
                // equals the next curve's first point.
                lstPoints.AddRange(lstCurvePts.Take(lstCurvePts.Count - 1));
            }

            // 未闭合的轮廓补上末端点
            XYZ ptLast = loop.Last().GetEndPoint(1);
            // For a closed loop the final end point matches the first vertex and is not added
            // again; for an open loop it is appended.
            if (lstPoints.Count > 0 && !ptLast.IsAlmostEqualTo(lstPoints[0]))
            {
                lstPoints.Add(ptLast);
            }

            return lstPoints;
        }
    }
}
