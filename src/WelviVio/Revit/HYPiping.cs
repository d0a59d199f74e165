/*
 * Wraps one MEP curve of type T, with an optional picked point, and compares it with another
 * curve: axis relations, nearest ends, section size, and which connectors face each other. Most
 * geometry goes through a fresh HYLine built from the location curve on each call, and connector
 * searches go through RiserAutoConnectUtil. Only Combine and Separate change the model. Combine
 * stretches the wrapped curve over a collinear neighbour, deletes the neighbour and reconnects its
 * far fitting. Separate splits the curve at a point. The wrapped curve is set at construction and
 * never reassigned.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using WelviVio.HVAC.RiserAutoConnectUtils;

namespace WelviVio.Revit
{
    /// <summary>
    /// 管线封装
    /// </summary>
    public class HYPiping<T> where T : MEPCurve
    {
        /// <summary>
        /// 管线
        /// </summary>
        private T m_piping;

        /// <summary>
        /// 点选位置
        /// </summary>
        private XYZ m_ptGlobal;

        /// <summary>
        /// 构造
        /// </summary>
        public HYPiping(T piping)
        {
            m_piping = piping;
        }

        /// <summary>
        /// 构造，带点选位置
        /// </summary>
        public HYPiping(T piping, XYZ globalPoint)
        {
            m_piping = piping;
            m_ptGlobal = globalPoint;
        }

        /// <summary>
        /// 管线
        /// </summary>
        public T Piping
        {
            get { return m_piping; }
        }

        /// <summary>
        /// 点选位置
        /// </summary>
        public XYZ GlobalPoint
        {
            get { return m_ptGlobal; }
        }

        #region 几何

        /// <summary>
        /// 定位线
        /// </summary>
        public Curve GetLocationCurve()
        {
            // The element must have a LocationCurve; otherwise as yields null and reading Curve
            // throws.
            return (m_piping.Location as LocationCurve).Curve;
        }

        /// <summary>
        /// 定位线的直线封装
        /// </summary>
        private HYLine GetHYLine()
        {
            // A location curve that is not a Line gives null to HYLine.
            return new HYLine(GetLocationCurve() as Line);
        }

        /// <summary>
        /// 另一管线的定位直线
        /// </summary>
        private static Line GetLine(MEPCurve other)
        {
            return (other.Location as LocationCurve).Curve as Line;
        }

        /// <summary>
        /// 是否竖直（立管）
        /// </summary>
        public bool IsZAxis()
        {
            // Performs the same check as IsRiserMepCurve.
            return RiserAutoConnectUtil.IsRiserMepCurve(m_piping);
        }

        /// <summary>
        /// 是否立管
        /// </summary>
        public bool IsRiserMepCurve()
        {
            return RiserAutoConnectUtil.IsRiserMepCurve(m_piping);
        }

        /// <summary>
        /// 是否非竖直管
        /// </summary>
        public bool IsHoriMepCurve()
        {
            return RiserAutoConnectUtil.IsHoriMepCurve(m_piping);
        }

        /// <summary>
        /// 两管轴线平行（含共线）
        /// </summary>
        public bool IsParallel(MEPCurve other)
        {
            // Uses the XYZ.IsParallelTo extension, which compares the cross product with 1e-6
            // times the vector lengths. Opposite directions and collinear curves therefore also
            // count as parallel.
            return GetHYLine().LineVector.IsParallelTo(GetLine(other).Direction);
        }

        /// <summary>
        /// 两管轴线在平面投影上平行，竖直管为 false
        /// </summary>
        public bool IsXYParallel(MEPCurve other)
        {
            XYZ vtOne = GetHYLine().LineVector;
            XYZ vtTwo = GetLine(other).Direction;
            // Dropping Z compares plan projections. Example: directions (1,0,1) and (1,0,0) both
            // project to (1,0,0), so they count as parallel in plan even though they are not
            // parallel in 3D.
            vtOne = new XYZ(vtOne.X, vtOne.Y, 0);
            vtTwo = new XYZ(vtTwo.X, vtTwo.Y, 0);
            // A vertical curve projects to a zero vector. Without this guard, the cross product
            // test would give 0 <= 0 and report true.
            if (vtOne.GetLength() < 1e-6 || vtTwo.GetLength() < 1e-6)
            {
                return false;
            }

            return vtOne.IsParallelTo(vtTwo);
        }

        /// <summary>
        /// 两管共线
        /// </summary>
        public bool IsPipingOnLine(MEPCurve other)
        {
            return RiserAutoConnectUtil.IsTwoPipeOnSameLine(new List<MEPCurve>() { m_piping, other });
        }

        /// <summary>
        /// 两管无限长轴线相交于一点
        /// </summary>
        public bool IsIntersection(MEPCurve other)
        {
            return IntersectionPoint(other) != null;
        }

        /// <summary>
        /// 两管无限长轴线的交点，无则为 null
        /// </summary>
        public XYZ IntersectionPoint(MEPCurve other)
        {
            return IntersectionPoint(other, 0.001);
        }

        /// <summary>
        /// 两管无限长轴线在容差内的交点
        /// </summary>
        public XYZ IntersectionPoint(MEPCurve other, double tolerance)
        {
            return GetHYLine().IntersectionPoint(GetLine(other), tolerance);
        }

        /// <summary>
        /// 本管轴线上离另一管轴线最近的点（公垂线垂足），平行时为 null
        /// </summary>
        public XYZ GetDefPlaneInterPoint(MEPCurve other)
        {
            return IntersectionPoint(other, double.MaxValue);
        }

        /// <summary>
        /// 点在管线定位线上（含端点）
        /// </summary>
        public bool IsPointOnPipingCurve(XYZ point)
        {
            return GetHYLine().IsPointOnLine(point);
        }

        /// <summary>
        /// 点在管线的延长线上
        /// </summary>
        public bool IsPointOnPipingCurveExtension(XYZ point)
        {
            return GetHYLine().IsPointOnLineExtension(point);
        }

        /// <summary>
        /// 点在无限长轴线上的投影
        /// </summary>
        public XYZ GetLineProject(XYZ point)
        {
            // A fresh HYLine is made unbound here, so the change cannot affect other queries, each
            // of which builds its own.
            HYLine hyLine = GetHYLine();
            hyLine.MakeUnBound();
            return hyLine.GetProject(point);
        }

        /// <summary>
        /// 离点较远的端点
        /// </summary>
        public XYZ GetDistancePoint(XYZ point)
        {
            return GetHYLine().GetDistantPoint(point);
        }

        /// <summary>
        /// 本管离另一管最近的端点
        /// </summary>
        public XYZ GetPipeClosedEndPoint(MEPCurve other)
        {
            Curve curve = GetLocationCurve();
            Curve curveOther = GetLine(other);
            // Curve.Distance measures to the other curve's bounded line, not its infinite axis. On
            // a tie, end 0 is returned.
            return curveOther.Distance(curve.GetEndPoint(0)) <= curveOther.Distance(curve.GetEndPoint(1))
                ? curve.GetEndPoint(0)
                : curve.GetEndPoint(1);
        }

        #endregion

        #region 尺寸

        /// <summary>
        /// 是否圆形截面
        /// </summary>
        private bool IsRound()
        {
            // Only the first connector's Shape is read, because the loop returns on its first
            // pass. A curve with no connectors gives false, so the size getters then read Width
            // and Height.
            foreach (Connector con in m_piping.ConnectorManager.Connectors)
            {
                return con.Shape == ConnectorProfileType.Round;
            }

            return false;
        }

        /// <summary>
        /// 是否矩形截面
        /// </summary>
        public bool IsRect()
        {
            // Like IsRound, this reads only the first connector and returns false when there are
            // no connectors.
            foreach (Connector con in m_piping.ConnectorManager.Connectors)
            {
                return con.Shape == ConnectorProfileType.Rectangular;
            }

            return false;
        }

        /// <summary>
        /// 管径
        /// </summary>
        public double GetDiameter()
        {
            return m_piping.Diameter;
        }

        /// <summary>
        /// 宽度或管径
        /// </summary>
        public double GetWeightOrDiameter()
        {
            // Example: a round pipe returns Diameter here and in GetHeightOrDiameter, so
            // IsSameSize compares its diameter twice. Oval and rectangular curves use Width.
            return IsRound() ? m_piping.Diameter : m_piping.Width;
        }

        /// <summary>
        /// 高度或管径
        /// </summary>
        public double GetHeightOrDiameter()
        {
            return IsRound() ? m_piping.Diameter : m_piping.Height;
        }

        #endregion

        #region 连接件

        /// <summary>
        /// 离点最近的端部连接件
        /// </summary>
        public Connector GetNearConnectorToPoint(XYZ point)
        {
            double dDis;
            // The distance output is discarded.
            return RiserAutoConnectUtil.GetNearPointConnector(m_piping, point, out dDis);
        }

        /// <summary>
        /// 离点最近的端部连接件（三通主管在交点处的连接件）
        /// </summary>
        public Connector GetAppropriateConnector(XYZ point)
        {
            // Same result as GetNearConnectorToPoint.
            return GetNearConnectorToPoint(point);
        }

        /// <summary>
        /// 离点最近的端部连接件，bFlag 不起作用
        /// </summary>
        public Connector GetCloseConnector(XYZ point, bool bFlag)
        {
            return GetNearConnectorToPoint(point);
        }

        /// <summary>
        /// 两管相对的一对连接件：[0] 本管，[1] 另一管
        /// </summary>
        public IList<Connector> GetAppropriateConnector(MEPCurve other)
        {
            // Checks every connector of this curve against every connector of the other. Strict <
            // keeps the first pair found on ties. If either curve has no connectors, both entries
            // are null. Example in feet: A with ends at 0 and 10 on X and B with ends at 12 and 20
            // give A's 10 and B's 12, which are 2 ft apart.
            Connector conOne = null;
            Connector conTwo = null;
            double dMinDis = double.MaxValue;
            foreach (Connector con in m_piping.ConnectorManager.Connectors)
            {
                foreach (Connector conOther in other.ConnectorManager.Connectors)
                {
                    double dDis = con.Origin.DistanceTo(conOther.Origin);
                    if (dDis < dMinDis)
                    {
                        dMinDis = dDis;
                        conOne = con;
                        conTwo = conOther;
                    }
                }
            }

            return new List<Connector>() { conOne, conTwo };
        }

        /// <summary>
        /// 点选处的连接件：[0] 本管离其点选位置最近的端（无点选位置时取离 globalPoint 最近的端），
        /// [1] 另一管离 globalPoint 最近的端
        /// </summary>
        public List<Connector> GetNearConnector(MEPCurve other, XYZ globalPoint)
        {
            double dDis;
            // When the wrapper was built without a picked point, globalPoint is used for both
            // curves.
            return new List<Connector>()
            {
                GetNearConnectorToPoint(m_ptGlobal ?? globalPoint),
                RiserAutoConnectUtil.GetNearPointConnector(other, globalPoint, out dDis)
            };
        }

        #endregion

        #region 合并与打断

        /// <summary>
        /// 合并两根共线管：本管从自身远端拉伸到另一管远端（保持起终方向），
        /// 另一管远端的管件改接到本管，删除另一管。不共线时不做任何修改
        /// </summary>
        public void Combine(T other)
        {
            if (!IsPipingOnLine(other))
            {
                // Returns before any change when the curves are not collinear. HYMepConnect.Merge
                // relies on this, reading the still-valid other curve as failure.
                return;
            }

            // 共线两管最近一对端点之外的即两个远端
            XYZ ptNear, ptNearOther, ptFar, ptFarOther;
            // Of the four outputs, only ptFarOther is used below.
            new RiserAutoConnectUtil(new List<MEPCurve>() { m_piping, other }).FindTwoMepCurveCloseEndPoint(
                m_piping, other, out ptNear, out ptNearOther, out ptFar, out ptFarOther);

            double dValue;
            // The fitting attached at the other curve's far end is read before the delete, because
            // deletion disconnects the other curve's connectors. It is null when that end is free.
            Connector conFarRef = RiserAutoConnectUtil.GetOnlyRefCon(
                RiserAutoConnectUtil.GetNearPointConnector(other, ptFarOther, out dValue));
            Document doc = m_piping.Document;
            // Deleting here removes the other curve before this curve is stretched over its span.
            doc.Delete(other.Id);

            // ExtendMepToPoint takes a ref, so a local copy is passed and the m_piping field
            // itself is never reassigned.
            MEPCurve mepCurve = m_piping;
            // Example: this curve (0,0)-(5,0) and the other (6,0)-(10,0) give ptFarOther (10,0),
            // so this curve becomes (0,0)-(10,0) and keeps its own far end.
            RiserAutoConnectUtil.ExtendMepToPoint(ptFarOther, ref mepCurve);
            // Regenerate updates connector origins so the search below finds the end that is now
            // at ptFarOther.
            doc.Regenerate();
            if (conFarRef != null)
            {
                // Reattaches the far fitting to the merged curve. This is skipped when the other
                // curve's far end was free.
                GetNearConnectorToPoint(ptFarOther).ConnectTo(conFarRef);
            }
        }

        /// <summary>
        /// 在点处打断，返回 [原管, 新管]；打断失败时只含原管
        /// </summary>
        public List<T> Separate(XYZ point)
        {
            // The original curve is always first, so the list is never empty.
            List<T> lstResult = new List<T>() { m_piping };
            MEPCurve mepSplitOne = null;
            MEPCurve mepSplitTwo = null;
            // A throwaway list receives the split connectors, which are not used.
            if (HYDuctConnect.SplitMepAtPoint(m_piping, point, new List<Connector>(), ref mepSplitOne, ref mepSplitTwo))
            {
                // The second entry is mepSplitOne cast with as, which gives null if it is not a T.
                lstResult.Add(mepSplitOne as T);
            }

            return lstResult;
        }

        #endregion
    }
}
