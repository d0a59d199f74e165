/*
 * Wraps a Revit Line for intersection, collinearity and on-line tests, using a fixed 0.001 ft
 * tolerance unless a tolerance is passed in. The constructor clones the line and keeps its
 * original end points, so MakeUnBound changes only the clone while the end-point methods still use
 * the original segment. For an unbound input the stored end points stay null, so
 * IsPointOnLineExtension, IsNearEndPoint and GetDistantPoint need a bound line.
 */
using System;
using Autodesk.Revit.DB;

namespace WelviVio.Revit
{
    /// <summary>
    /// 直线封装
    /// </summary>
    public class HYLine
    {
        /// <summary>
        /// 默认容差（英尺）
        /// </summary>
        private const double m_dTolerance = 0.001;

        /// <summary>
        /// 当前直线（克隆，MakeUnBound 只改它）
        /// </summary>
        private Line m_line;

        /// <summary>
        /// 原始起点、终点，无限长后仍可用
        /// </summary>
        private XYZ m_ptStart;
        private XYZ m_ptEnd;

        /// <summary>
        /// 构造
        /// </summary>
        public HYLine(Line line)
        {
            m_line = line.Clone() as Line;
            if (line.IsBound)
            {
                m_ptStart = line.GetEndPoint(0);
                m_ptEnd = line.GetEndPoint(1);
            }
        }

        /// <summary>
        /// 当前直线
        /// </summary>
        public Line Line
        {
            get { return m_line; }
        }

        /// <summary>
        /// 单位方向
        /// </summary>
        public XYZ LineVector
        {
            // Normalizing keeps the dot and cross products below measured against a unit vector.
            get { return m_line.Direction.Normalize(); }
        }

        /// <summary>
        /// 变为无限长
        /// </summary>
        public void MakeUnBound()
        {
            m_line.MakeUnbound();
        }

        /// <summary>
        /// 两线共线（方向平行且另一线的点在本线的无限长线上）
        /// </summary>
        public bool IsLineOnLine(Line line)
        {
            // GetDisToUnbound measures the other line's origin against this line extended
            // infinitely, so two collinear segments that do not overlap still count.
            return LineVector.IsParallelTo(line.Direction) && GetDisToUnbound(line.Origin) <= m_dTolerance;
        }

        /// <summary>
        /// 两线交点（按两线当前的有限或无限状态），无唯一交点时为 null
        /// </summary>
        public XYZ IntersectionPoint(Line line)
        {
            // Parallel lines are rejected first, because even collinear overlapping ones have no
            // single intersection point.
            if (LineVector.IsParallelTo(line.Direction))
            {
                return null;
            }

            IntersectionResultArray resultArray = null;
            // While the clone is bound, the point must lie on this segment as well as on the given
            // line; call MakeUnBound first to extend this line.
            if (m_line.Intersect(line, out resultArray) == SetComparisonResult.Overlap &&
                resultArray != null && resultArray.Size == 1)
            {
                return resultArray.get_Item(0).XYZPoint;
            }

            return null;
        }

        /// <summary>
        /// 两无限长线在容差内的交点：两线最近处本线上的点，平行或相距超过容差时为 null
        /// </summary>
        public XYZ IntersectionPoint(Line line, double tolerance)
        {
            XYZ vtOne = LineVector;
            XYZ vtTwo = line.Direction.Normalize();
            double dDot = vtOne.DotProduct(vtTwo);
            // dDenom is 1 − cos², the squared sine of the angle between the lines, which is zero
            // for parallel lines.
            double dDenom = 1 - dDot * dDot;
            if (dDenom < 1e-9)
            {
                return null;
            }

            // 两无限长线的公垂线垂足
            XYZ vtW = m_line.Origin - line.Origin;
            double dD = vtOne.DotProduct(vtW);
            double dE = vtTwo.DotProduct(vtW);
            // Example: the X axis through (0,0,0) and a line along Y through (0,0,1) give dDot 0,
            // ptOne (0,0,0) and ptTwo (0,0,1). They are 1 ft apart, so the result is null unless
            // tolerance ≥ 1.
            XYZ ptOne = m_line.Origin + vtOne * ((dDot * dE - dD) / dDenom);
            XYZ ptTwo = line.Origin + vtTwo * ((dE - dDot * dD) / dDenom);
            return ptOne.DistanceTo(ptTwo) <= tolerance ? ptOne : null;
        }

        /// <summary>
        /// 点在线上（有限长时含端点）
        /// </summary>
        public bool IsPointOnLine(XYZ point)
        {
            // The clone's current state is used: a bound line measures to the segment, so points
            // past the ends fail, while after MakeUnBound any point on the axis passes.
            return point != null && m_line.Distance(point) <= m_dTolerance;
        }

        /// <summary>
        /// 点在原线段之外的延长线上，端点也算
        /// </summary>
        public bool IsPointOnLineExtension(XYZ point)
        {
            if (point == null || GetDisToUnbound(point) > m_dTolerance)
            {
                return false;
            }

            // dParam is the signed distance from the original start along the direction. For a
            // segment (0,0,0)–(10,0,0), (-2,0,0) gives -2 and (12,0,0) gives 12, both true, while
            // (5,0,0) gives 5 and is false.
            double dParam = (point - m_ptStart).DotProduct(LineVector);
            return dParam <= m_dTolerance || dParam >= m_ptStart.DistanceTo(m_ptEnd) - m_dTolerance;
        }

        /// <summary>
        /// 两线垂直
        /// </summary>
        public bool IsVertical(Line line)
        {
            // The cosine is compared with 0.001, so lines within about 0.06° of perpendicular
            // count.
            return Math.Abs(LineVector.DotProduct(line.Direction.Normalize())) <= m_dTolerance;
        }

        /// <summary>
        /// 点靠近原线段的某个端点
        /// </summary>
        public bool IsNearEndPoint(XYZ point, double tolerance)
        {
            return point.DistanceTo(m_ptStart) <= tolerance || point.DistanceTo(m_ptEnd) <= tolerance;
        }

        /// <summary>
        /// 点在当前直线上的投影
        /// </summary>
        public XYZ GetProject(XYZ point)
        {
            return m_line.Project(point).XYZPoint;
        }

        /// <summary>
        /// 原线段中离点较远的端点
        /// </summary>
        public XYZ GetDistantPoint(XYZ point)
        {
            // On equal distances the start point is returned.
            return point.DistanceTo(m_ptStart) >= point.DistanceTo(m_ptEnd) ? m_ptStart : m_ptEnd;
        }

        /// <summary>
        /// 点到本线所在无限长线的距离
        /// </summary>
        private double GetDisToUnbound(XYZ point)
        {
            // The cross product's length with the unit direction is the perpendicular distance to
            // the infinite line, whatever the clone's bound state.
            return (point - m_line.Origin).CrossProduct(LineVector).GetLength();
        }
    }
}
