/*
 * Connects two to four MEP curves (pipes, ducts, conduits or cable trays) inside a Revit
 * sub-transaction that is rolled back unless the work succeeds. Connect checks the input and then
 * dispatches by count. For two curves, collinear ones are merged or joined by a transition, ones
 * whose axes meet get an elbow, tee or cross, and parallel or skew ones go to overridable hooks.
 * For three or four curves, a collinear pair is found to act as the run. Before asking
 * Document.Create for a fitting, the builders either extend the curve ends to the junction or
 * split a curve there. IsInside decides the fitting kind: it treats a point as mid-curve only when
 * the point is more than 20 mm from the nearest end connector.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using WelviVio.HVAC.RiserAutoConnectUtils;

namespace WelviVio.Revit
{
    /// <summary>
    /// 管线自动连接的公共部分：水管、风管、线管、桥架共用的合并、变径、弯头、三通、四通与平行连接
    /// </summary>
    public class HYMepConnect
    {
        /// <summary>
        /// 连接角度（弧度）
        /// </summary>
        public double dAngle = Math.PI / 2;

        /// <summary>
        /// 端点距离量（20mm）：交点离最近端点更远时，视为在管的中间
        /// </summary>
        protected static readonly double m_dOffSet = 20 / 304.8;

        #region 连接入口

        /// <summary>
        /// 连接 2 至 4 根管线，失败时回滚，模型不变
        /// </summary>
        public bool Connect(IList<MEPCurve> lstMep)
        {
            // Rejects a null list, fewer than two or more than four curves, and any null or
            // deleted curve. This happens before lstMep[0].Document is read, so no sub-transaction
            // is opened on bad input.
            if (!IsUsable(lstMep, 2, 4))
            {
                return false;
            }

            // Every branch runs inside one sub-transaction, so curves that were extended, split or
            // merged on the way to a failed fitting are rolled back with it.
            return RunInSubTransaction(lstMep[0].Document, () =>
            {
                // After IsUsable the count is 2, 3 or 4, so default handles exactly four. The
                // three- and four-curve builders return null when no collinear pair is found,
                // which becomes false and a rollback.
                switch (lstMep.Count)
                {
                    case 2:
                        return ConnectTwo(lstMep[0], lstMep[1]);
                    case 3:
                        return ConnectThree(lstMep) != null;
                    default:
                        return ConnectFour(lstMep) != null;
                }
            });
        }

        /// <summary>
        /// 两根管最近的两端用变径连接，失败时回滚
        /// </summary>
        public bool ConnectTransition(IList<MEPCurve> lstMep)
        {
            // The && short-circuits, so invalid input returns false without opening a
            // sub-transaction. A null fitting from NewTransition rolls back.
            return IsUsable(lstMep, 2, 2) && RunInSubTransaction(lstMep[0].Document, () => NewTransition(lstMep[0], lstMep[1]) != null);
        }

        /// <summary>
        /// 在子事务中执行，返回 false 或出现异常时回滚
        /// </summary>
        protected static bool RunInSubTransaction(Document doc, Func<bool> funcConnect)
        {
            bool bResult = false;
            // A SubTransaction needs a transaction already open on doc. Start sits outside the
            // try, so a failure to start propagates to the caller instead of returning false.
            SubTransaction subTrans = new SubTransaction(doc);
            subTrans.Start();
            try
            {
                // Any exception thrown by funcConnect is caught below and turned into false.
                bResult = funcConnect();
                if (bResult)
                {
                    // Regenerate runs before Commit so geometry and connector positions are
                    // current in the committed state. On a false result nothing is committed and
                    // the status stays started.
                    doc.Regenerate();
                    subTrans.Commit();
                }
            }
            catch (Exception)
            {
                bResult = false;
            }
            finally
            {
                // Covers a false result, an exception, and a Commit that throws: each path that
                // did not commit ends in a rollback.
                if (subTrans.GetStatus() != TransactionStatus.Committed)
                {
                    subTrans.RollBack();
                }
            }

            return bResult;
        }

        /// <summary>
        /// 根数合适，且没有空的或已删除的管
        /// </summary>
        protected static bool IsUsable(IList<MEPCurve> lstMep, int nMin, int nMax)
        {
            // An empty list already fails the count test. IsValidObject is false for a curve
            // deleted earlier, for example the second curve of a previous Merge.
            return lstMep != null && lstMep.Count >= nMin && lstMep.Count <= nMax
                && lstMep.All(mep => mep != null && mep.IsValidObject);
        }

        #endregion

        #region 按位置分派

        /// <summary>
        /// 两根管：共线则合并或变径，轴线相交则弯头、三通或四通，平行则平行连接
        /// </summary>
        protected bool ConnectTwo(MEPCurve mepOne, MEPCurve mepTwo)
        {
            // Collinearity is tested first because collinear axes share every point rather than
            // meeting at one, so the junction logic below does not fit them.
            if (RiserAutoConnectUtil.IsTwoPipeOnSameLine(new List<MEPCurve>() { mepOne, mepTwo }))
            {
                // Example: two collinear pipes of 100 mm diameter merge into one, while a 100 mm
                // and an 80 mm pipe get a transition between their nearest connectors.
                return IsSameSize(mepOne, mepTwo) ? Merge(mepOne, mepTwo) : NewTransition(mepOne, mepTwo) != null;
            }

            // Null means the axes do not meet, which leaves the parallel and skew cases.
            XYZ ptInter = GetJunction(mepOne, mepTwo);
            if (ptInter != null)
            {
                return ConnectAtPoint(mepOne, mepTwo, ptInter) != null;
            }

            // Here parallel means parallel but not collinear, since collinear pairs have already
            // returned above.
            if (new HYPiping<MEPCurve>(mepOne).IsParallel(mepTwo))
            {
                return ConnectParallel(mepOne, mepTwo);
            }

            // Reached for non-parallel axes with no junction, that is skew lines. The base version
            // returns false, so Connect rolls back.
            return ConnectSkew(mepOne, mepTwo);
        }

        /// <summary>
        /// 两根平行不共线的管：按角度用两个弯头和一段斜管连接（风管等可改写）
        /// </summary>
        protected virtual bool ConnectParallel(MEPCurve mepOne, MEPCurve mepTwo)
        {
            // The helper receives both curves and the current dAngle. Its boolean result is what
            // Connect commits or rolls back.
            return RiserAutoConnectUtil.ConnectMepEblowFittingForAngle(new List<MEPCurve>() { mepOne, mepTwo }, dAngle, mepOne.Document);
        }

        /// <summary>
        /// 两根异面的管：默认不连接（线管等可改写）
        /// </summary>
        protected virtual bool ConnectSkew(MEPCurve mepOne, MEPCurve mepTwo)
        {
            return false;
        }

        /// <summary>
        /// 两管在交点处连接：交点在一根管中间则打断它用三通，在两根管中间则四通，否则弯头
        /// </summary>
        protected static FamilyInstance ConnectAtPoint(MEPCurve mepOne, MEPCurve mepTwo, XYZ ptInter)
        {
            // Example in feet: A runs (0,0,0)-(10,0,0) and B runs (5,1,0)-(5,5,0). The junction
            // (5,0,0) lies on A, 5 ft from its ends, so bInOne is true. It is off B's segment, so
            // bInTwo is false, and a tee is built with A split and B extended down to the
            // junction.
            bool bInOne = IsInside(mepOne, ptInter);
            bool bInTwo = IsInside(mepTwo, ptInter);
            if (bInOne && bInTwo)
            {
                // Passing each curve twice tells GetPairAtPoint to split both at the junction,
                // which gives the four connectors a cross needs.
                return NewCross(mepOne, mepOne, mepTwo, mepTwo);
            }

            if (bInOne || bInTwo)
            {
                // The curve holding the junction becomes the run and is split. The other becomes
                // the branch and is extended to the junction.
                return bInOne ? NewTee(mepOne, mepOne, mepTwo) : NewTee(mepTwo, mepTwo, mepOne);
            }

            // Neither curve's interior holds the junction: each either ends within 20 mm of it or
            // stops short of it. Both near ends are moved to the junction for an elbow.
            return NewElbow(mepOne, mepTwo);
        }

        /// <summary>
        /// 三根管：共线的两根为主管，第三根为支管；支管穿过交点时打断它用四通
        /// </summary>
        protected static FamilyInstance ConnectThree(IList<MEPCurve> lstMep)
        {
            // Each index is tried as the branch, from last to first. The first index whose other
            // two curves are collinear decides the result, and later indices are not tried even if
            // that fitting fails.
            for (int nBranch = 2; nBranch >= 0; nBranch--)
            {
                List<MEPCurve> lstRun = lstMep.Where((mep, n) => n != nBranch).ToList();
                MEPCurve mepBranch = lstMep[nBranch];
                if (RiserAutoConnectUtil.IsTwoPipeOnSameLine(lstRun))
                {
                    // The junction is taken from the first run curve only, because its collinear
                    // partner shares the same axis.
                    XYZ ptInter = GetJunction(lstRun[0], mepBranch);
                    // A branch that crosses the run with more than 20 mm on each side of the
                    // junction is split. The two run curves and the two branch halves then form a
                    // cross instead of a tee.
                    if (ptInter != null && IsInside(mepBranch, ptInter))
                    {
                        return NewCross(lstRun[0], lstRun[1], mepBranch, mepBranch);
                    }

                    return NewTee(lstRun[0], lstRun[1], mepBranch);
                }
            }

            // No two of the three curves are collinear. Connect turns this into false.
            return null;
        }

        /// <summary>
        /// 四根管：第一根与其共线的一根为一对，其余两根为另一对
        /// </summary>
        protected static FamilyInstance ConnectFour(IList<MEPCurve> lstMep)
        {
            // Only lstMep[0] is matched against the others, and the first collinear partner among
            // indices 1 to 3 fixes both pairs.
            for (int nIndex = 1; nIndex < 4; nIndex++)
            {
                if (RiserAutoConnectUtil.IsTwoPipeOnSameLine(new List<MEPCurve>() { lstMep[0], lstMep[nIndex] }))
                {
                    // The remaining two curves are not checked for collinearity here.
                    // GetPairAtPoint inside NewCross checks them and yields null if they are not.
                    List<MEPCurve> lstOther = lstMep.Where((mep, n) => n != 0 && n != nIndex).ToList();
                    return NewCross(lstMep[0], lstMep[nIndex], lstOther[0], lstOther[1]);
                }
            }

            // No curve is collinear with the first, so null is returned and Connect rolls back.
            return null;
        }

        #endregion

        #region 连接件

        /// <summary>
        /// 合并两根共线的管：第一根延伸到第二根的远端，第二根删除
        /// </summary>
        protected static bool Merge(MEPCurve mepOne, MEPCurve mepTwo)
        {
            // Combine returns nothing, so success is read from its side effect. It deletes mepTwo
            // only after confirming collinearity and leaves it valid otherwise.
            new HYPiping<MEPCurve>(mepOne).Combine(mepTwo);
            return !mepTwo.IsValidObject;
        }

        /// <summary>
        /// 两根管最近的两个连接件之间创建变径
        /// </summary>
        protected static FamilyInstance NewTransition(MEPCurve mepOne, MEPCurve mepTwo)
        {
            // Searches every connector pair of the two curves for the smallest origin distance,
            // with [0] on mepOne and [1] on mepTwo. Neither curve is moved, so the transition
            // spans the existing gap.
            IList<Connector> lstCons = new HYPiping<MEPCurve>(mepOne).GetAppropriateConnector(mepTwo);
            // If either curve has no connectors, both entries are null and the fitting call
            // throws. When reached through Connect, RunInSubTransaction turns that into false.
            return mepOne.Document.Create.NewTransitionFitting(lstCons[0], lstCons[1]);
        }

        /// <summary>
        /// 两根管的近端移到轴线交点，创建弯头
        /// </summary>
        protected static FamilyInstance NewElbow(MEPCurve mepOne, MEPCurve mepTwo)
        {
            // Returns null when the axes do not meet, before either curve is changed.
            XYZ ptInter = GetJunction(mepOne, mepTwo);
            if (ptInter == null)
            {
                return null;
            }

            // Each curve's nearer end is moved to the junction before its connector is read. Both
            // ends must sit at the junction before the elbow is created.
            Connector conOne = GetEndAtPoint(mepOne, ptInter);
            Connector conTwo = GetEndAtPoint(mepTwo, ptInter);
            return mepOne.Document.Create.NewElbowFitting(conOne, conTwo);
        }

        /// <summary>
        /// 三通：主管两段（同一根管传两次表示在交点打断它），支管延伸到交点
        /// </summary>
        protected static FamilyInstance NewTee(MEPCurve mepRunOne, MEPCurve mepRunTwo, MEPCurve mepBranch)
        {
            // The junction is taken on the first run curve. This works both when one curve is
            // split and when two collinear curves form the run, because they share one axis.
            XYZ ptInter = GetJunction(mepRunOne, mepBranch);
            // GetPairAtPoint may split mepRunOne. It runs before the branch is extended, so a null
            // result stops before the branch is touched.
            List<Connector> lstRun = ptInter == null ? null : GetPairAtPoint(mepRunOne, mepRunTwo, ptInter);
            if (lstRun == null)
            {
                return null;
            }

            // The run connectors go first and the branch connector last, which is the order
            // NewTeeFitting expects.
            Connector conBranch = GetEndAtPoint(mepBranch, ptInter);
            return mepBranch.Document.Create.NewTeeFitting(lstRun.First(), lstRun.Last(), conBranch);
        }

        /// <summary>
        /// 四通：平行的连接件成对传入，每对为同一根管（打断）或共线的两根管
        /// </summary>
        protected static FamilyInstance NewCross(MEPCurve mepA, MEPCurve mepAOther, MEPCurve mepB, MEPCurve mepBOther)
        {
            // lstPairB is computed only when lstPairA exists, so one null check covers a missing
            // junction, a failed first pair and a failed second pair. The first pair may already
            // be split when the second fails; a surrounding sub-transaction rolls that back.
            XYZ ptInter = GetJunction(mepA, mepB);
            List<Connector> lstPairA = ptInter == null ? null : GetPairAtPoint(mepA, mepAOther, ptInter);
            List<Connector> lstPairB = lstPairA == null ? null : GetPairAtPoint(mepB, mepBOther, ptInter);
            if (lstPairB == null)
            {
                return null;
            }

            // Connectors are passed as two opposite pairs: first and second, then third and
            // fourth.
            return mepA.Document.Create.NewCrossFitting(lstPairA.First(), lstPairA.Last(), lstPairB.First(), lstPairB.Last());
        }

        /// <summary>
        /// 交点处成对的两个连接件：同一根管在交点打断，共线的两根管延伸到交点；不能时返回 null
        /// </summary>
        protected static List<Connector> GetPairAtPoint(MEPCurve mepOne, MEPCurve mepTwo, XYZ ptInter)
        {
            // The same UniqueId means the caller passed one curve twice, which requests a split at
            // the junction.
            if (mepOne.UniqueId == mepTwo.UniqueId)
            {
                List<Connector> lstSplitCons = new List<Connector>();
                MEPCurve mepSplitOne = null;
                MEPCurve mepSplitTwo = null;
                // The junction must lie more than 20 mm inside the curve, otherwise && skips the
                // split. Any connector count other than two from SplitMepAtPoint gives null.
                bool bSplit = IsInside(mepOne, ptInter)
                    && HYDuctConnect.SplitMepAtPoint(mepOne, ptInter, lstSplitCons, ref mepSplitOne, ref mepSplitTwo);
                return bSplit && lstSplitCons.Count == 2 ? lstSplitCons : null;
            }

            // Two different curves must share one axis, as the run or as opposite arms of a cross;
            // otherwise no pair is formed.
            if (!RiserAutoConnectUtil.IsTwoPipeOnSameLine(new List<MEPCurve>() { mepOne, mepTwo }))
            {
                return null;
            }

            // Both curves are moved so their near ends meet at ptInter.
            return new List<Connector>() { GetEndAtPoint(mepOne, ptInter), GetEndAtPoint(mepTwo, ptInter) };
        }

        /// <summary>
        /// 把管的近端移到点上，返回该端的连接件
        /// </summary>
        protected static Connector GetEndAtPoint(MEPCurve mep, XYZ ptInter)
        {
            // ExtendMepToPoint takes the curve by ref, and the moved curve is then queried through
            // this local variable.
            RiserAutoConnectUtil.ExtendMepToPoint(ptInter, ref mep);
            // Regenerate updates connector origins after the move, so the nearest-connector search
            // below sees the end that is now at ptInter.
            mep.Document.Regenerate();
            double dDis = 0;
            return RiserAutoConnectUtil.GetNearPointConnector(mep, ptInter, out dDis);
        }

        #endregion

        #region 几何判断

        /// <summary>
        /// 两根管轴线（无限长）的交点，不相交时为 null
        /// </summary>
        protected static XYZ GetJunction(MEPCurve mepOne, MEPCurve mepTwo)
        {
            // Both axes come from GetLine, so a curve whose location is not a Line passes null to
            // HYLine. The value 0.001 is the tolerance handed to HYLine.IntersectionPoint.
            return new HYLine(GetLine(mepOne)).IntersectionPoint(GetLine(mepTwo), 0.001);
        }

        /// <summary>
        /// 点在管上，且离最近端点超过 20mm
        /// </summary>
        protected static bool IsInside(MEPCurve mep, XYZ point)
        {
            double dDis = 0;
            // Called only for its out value, the distance from point to the nearest end connector.
            RiserAutoConnectUtil.GetNearPointConnector(mep, point, out dDis);
            // Both tests must hold. Example: a point on the segment 10 mm from an end gives dDis
            // of about 0.033 ft, below m_dOffSet of about 0.066 ft. It therefore counts as an end,
            // and an elbow is built rather than a tee.
            return new HYLine(GetLine(mep)).IsPointOnLine(point) && dDis > m_dOffSet;
        }

        /// <summary>
        /// 管线在离另一根管轴线最近的点处穿过（该点在管内部），可在此打断
        /// </summary>
        protected static bool IsPassNearestPoint(MEPCurve mep, MEPCurve other)
        {
            // GetDefPlaneInterPoint calls IntersectionPoint with a tolerance of double.MaxValue,
            // unlike the 0.001 used by GetJunction.
            return IsInside(mep, new HYPiping<MEPCurve>(mep).GetDefPlaneInterPoint(other));
        }

        /// <summary>
        /// 两根管的截面尺寸相同
        /// </summary>
        protected static bool IsSameSize(MEPCurve mepOne, MEPCurve mepTwo)
        {
            HYPiping<MEPCurve> hyPipingOne = new HYPiping<MEPCurve>(mepOne);
            HYPiping<MEPCurve> hyPipingTwo = new HYPiping<MEPCurve>(mepTwo);
            // Round curves compare diameter in both tests, while other shapes compare Width and
            // then Height. The 1e-7 tolerance applies to each dimension separately.
            return HYRGeometry.Geometry.IsEqual(hyPipingOne.GetWeightOrDiameter(), hyPipingTwo.GetWeightOrDiameter(), 1e-7)
                && HYRGeometry.Geometry.IsEqual(hyPipingOne.GetHeightOrDiameter(), hyPipingTwo.GetHeightOrDiameter(), 1e-7);
        }

        /// <summary>
        /// 管的定位线
        /// </summary>
        protected static Line GetLine(MEPCurve mep)
        {
            // as yields null when the location is not a LocationCurve or the curve is not a Line.
            // In the first case, reading .Curve throws.
            return (mep.Location as LocationCurve).Curve as Line;
        }

        #endregion
    }
}
