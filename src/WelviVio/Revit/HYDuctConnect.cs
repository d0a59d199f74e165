/*
 * Duct connections on top of the inherited HYMepConnect logic, plus static helpers for splitting
 * curves and reattaching fittings. ConnectParallel sets bIsYZW and returns false, so the caller
 * chooses an offset fitting or a transition. SplitMepAtPoint cuts a curve at an interior point and
 * returns the connectors at the cut. GetSplitMepCurve picks, in plan, the curve whose interior
 * holds a point. ConnectToNewMep attaches free connectors whose positions match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using WelviVio.HVAC.RiserAutoConnectUtils;

namespace WelviVio.Revit
{
    /// <summary>
    /// 风管自动连接
    /// </summary>
    public class HYDuctConnect : HYMepConnect
    {
        /// <summary>
        /// 是否按矩形处理
        /// </summary>
        public bool bIsRect = false;

        /// <summary>
        /// 两风管平行，需乙字弯或变径
        /// </summary>
        public bool bIsYZW = false;

        /// <summary>
        /// 连接 2 至 4 根风管；两根平行不共线时只置 bIsYZW，由调用者处理
        /// </summary>
        public bool NewSomeConnect(List<Duct> ducts)
        {
            return Connect(ducts?.Cast<MEPCurve>().ToList());
        }

        /// <summary>
        /// 两风管的变径连接
        /// </summary>
        public bool NewTransitionFitting(List<Duct> ducts)
        {
            return ConnectTransition(ducts?.Cast<MEPCurve>().ToList());
        }

        /// <summary>
        /// 倾斜三通连接（bFlag 未用）
        /// </summary>
        public static bool ConnectInclinedMepTeeFitting(List<MEPCurve> mepCurves, double angle, Document doc, bool bFlag)
        {
            return RunInSubTransaction(doc, () => new RiserAutoConnectUtil(mepCurves).DealTwoIntersectionPipe());
        }

        /// <summary>
        /// 按角度的三通连接：一根风管在与另一根最近处穿过时打断它，否则不连接（bNonRight 未用）
        /// </summary>
        public bool ConnectMepTeeFittingForAngle(List<MEPCurve> mepCurves, double angle, Document doc, bool bNonRight)
        {
            // Either curve may be the one that passes the other's nearest point, so both orders
            // are tested before the angled connection is attempted.
            return RunInSubTransaction(doc, () =>
                (IsPassNearestPoint(mepCurves[0], mepCurves[1]) || IsPassNearestPoint(mepCurves[1], mepCurves[0]))
                && new RiserAutoConnectUtil(mepCurves).AutoConnectTwoMepWithAngle(mepCurves, angle));
        }

        /// <summary>
        /// 两根平行不共线的风管：不在此连接，置 bIsYZW 交给调用者做乙字弯或变径
        /// </summary>
        protected override bool ConnectParallel(MEPCurve mepOne, MEPCurve mepTwo)
        {
            // Returning false reports that no connection was made, and bIsYZW stays true for the
            // caller; nothing in this class sets it back to false.
            bIsYZW = true;
            return false;
        }

        /// <summary>
        /// 打断、接管的距离容差（英尺）
        /// </summary>
        private const double m_dTolerance = 0.001;

        /// <summary>
        /// 在点处打断管线
        /// </summary>
        public static bool SplitMepAtPoint(MEPCurve mepCurve, XYZ point, List<Connector> splitConnectors,
            ref MEPCurve splitOne, ref MEPCurve splitTwo)
        {
            // 点须严格在管段内部：原管保留起点一段，复制一根作为到终点的一段
            Line line = (mepCurve.Location as LocationCurve).Curve as Line;
            XYZ ptStart = line.GetEndPoint(0);
            XYZ ptEnd = line.GetEndPoint(1);
            // Points off the line, or within 0.001 ft of either end, are rejected. For a pipe from
            // (0,0,0) to (10,0,0), (0.0005,0,0) fails, while (4,0,0) splits it into 0–4 and 4–10.
            if (point == null || !new HYLine(line).IsPointOnLine(point) ||
                point.DistanceTo(ptStart) <= m_dTolerance || point.DistanceTo(ptEnd) <= m_dTolerance)
            {
                return false;
            }

            // Projecting snaps the split point onto the axis, since IsPointOnLine lets it lie up
            // to the tolerance away.
            XYZ ptSplit = line.Project(point).XYZPoint;
            Document doc = mepCurve.Document;
            double dDis;
            Connector conEnd = RiserAutoConnectUtil.GetNearPointConnector(mepCurve, ptEnd, out dDis);
            // The fitting at ptEnd is detached because after the reshape the original no longer
            // reaches that end. It is reattached to the copy, which takes over that half.
            Connector conEndRef = RiserAutoConnectUtil.GetOnlyRefCon(conEnd);
            if (conEndRef != null)
            {
                conEnd.DisconnectFrom(conEndRef);
            }

            // A zero-offset copy keeps the original's type, size and parameters; the copy then
            // takes the ptSplit-to-ptEnd half.
            MEPCurve mepNew = doc.GetElement(ElementTransformUtils.CopyElement(doc, mepCurve.Id, XYZ.Zero).First()) as MEPCurve;
            (mepCurve.Location as LocationCurve).Curve = Line.CreateBound(ptStart, ptSplit);
            (mepNew.Location as LocationCurve).Curve = Line.CreateBound(ptSplit, ptEnd);
            // Regenerating updates the connector positions that the nearest-connector lookups
            // below rely on.
            doc.Regenerate();

            // 远端的管件改接到新管
            if (conEndRef != null)
            {
                RiserAutoConnectUtil.GetNearPointConnector(mepNew, ptEnd, out dDis).ConnectTo(conEndRef);
            }

            // Connectors at the cut are appended original first, copy second. By contrast,
            // splitOne returns the copy and splitTwo the original.
            splitConnectors.Add(RiserAutoConnectUtil.GetNearPointConnector(mepCurve, ptSplit, out dDis));
            splitConnectors.Add(RiserAutoConnectUtil.GetNearPointConnector(mepNew, ptSplit, out dDis));
            splitOne = mepNew;
            splitTwo = mepCurve;
            return true;
        }

        /// <summary>
        /// 把原有的连接件接到新管上
        /// </summary>
        public static void ConnectToNewMep(List<Connector> refConnectors, MEPCurve newMep)
        {
            foreach (Connector conRef in refConnectors)
            {
                // 已连接（如打断时已改接）或已失效的跳过
                if (conRef == null || !conRef.IsValidObject || conRef.IsConnected)
                {
                    continue;
                }

                double dDis;
                Connector conNew = RiserAutoConnectUtil.GetNearPointConnector(newMep, conRef.Origin, out dDis);
                // Only a free connector of the new curve within 0.001 ft of the old connector's
                // origin is attached; other connectors stay as they are.
                if (conNew != null && dDis <= m_dTolerance && !conNew.IsConnected)
                {
                    conNew.ConnectTo(conRef);
                }
            }
        }

        /// <summary>
        /// 平面交点在其内部、需要打断的管线
        /// </summary>
        public static MEPCurve GetSplitMepCurve(List<MEPCurve> mepCurves, XYZ point, ref MEPCurve other)
        {
            // There are four outcomes. If the first curve is inside, it is returned, with other
            // set to the second curve, or to null when the point is inside both. If only the
            // second is inside, the second is returned with other set to the first. If neither is
            // inside, null is returned and other is left unchanged.
            bool bFirstInside = IsPlanPointInside(mepCurves[0], point);
            bool bSecondInside = IsPlanPointInside(mepCurves[1], point);
            if (bFirstInside)
            {
                other = bSecondInside ? null : mepCurves[1];
                return mepCurves[0];
            }

            if (bSecondInside)
            {
                other = mepCurves[0];
                return mepCurves[1];
            }

            return null;
        }

        /// <summary>
        /// 平面点在管线平面投影的内部（不含端点附近）
        /// </summary>
        private static bool IsPlanPointInside(MEPCurve mepCurve, XYZ point)
        {
            Curve curve = (mepCurve.Location as LocationCurve).Curve;
            // Z is dropped from both ends so the test works in plan; a vertical curve collapses to
            // one point and is rejected below.
            XYZ ptStart = new XYZ(curve.GetEndPoint(0).X, curve.GetEndPoint(0).Y, 0);
            XYZ ptEnd = new XYZ(curve.GetEndPoint(1).X, curve.GetEndPoint(1).Y, 0);
            if (ptStart.DistanceTo(ptEnd) <= m_dTolerance)
            {
                return false;
            }

            // Distances include the point's own Z, so it must lie near Z = 0. For a plan segment
            // (0,0)–(10,0), (5,0) passes, while (0.0005,0) and (10,0) fail.
            return new HYLine(Line.CreateBound(ptStart, ptEnd)).IsPointOnLine(point) &&
                   point.DistanceTo(ptStart) > m_dTolerance && point.DistanceTo(ptEnd) > m_dTolerance;
        }
    }
}
