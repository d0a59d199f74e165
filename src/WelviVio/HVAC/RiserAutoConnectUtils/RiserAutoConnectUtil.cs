/*
 * Joins two, three or four selected MEP curves around a riser with Revit fittings (elbows, tees,
 * crosses and transitions), splitting, extending and copying curves where needed. AutoConnectRiser
 * is the entry point: it picks a group of strategies by how many curves there are and tries them
 * in a fixed order until one returns true. The strategies share the curve list m_lstPipe and the
 * flag m_bHasDone. Some set the flag before they finish and others run only while it is false, so
 * the call order decides which strategy handles a pair. The public angle field m_dAngle sets the
 * slope of the connecting pieces, and the static geometry and connector helpers are also callable
 * on their own; every call that edits the model needs an open Revit transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

using Autodesk.Revit.DB.Plumbing;
using WelviVio.Revit;
using HYCodeBase.TopologySuite;

namespace WelviVio.HVAC.RiserAutoConnectUtils
{
    /// <summary>
    /// An instance serves one connection attempt. Nothing resets m_bHasDone when AutoConnectRiser
    /// starts; only DealTwoIntersectionPipe ever sets it back to false. A second run on the same
    /// object can therefore skip every strategy that checks the flag.
    /// </summary>
    public class RiserAutoConnectUtil
    {
        /// <summary>
        /// doc
        /// </summary>
        private Document m_doc;

        /// <summary>
        /// 参与立管局部处理的管
        /// </summary>
        private List<MEPCurve> m_lstPipe = new List<MEPCurve>();

        /// <summary>
        /// 距离量
        /// </summary>
        private static double m_dOffSet = 20 / 304.8;

        /// <summary>
        /// 角度差
        /// </summary>
        private static double m_dAngleOffSet = 0.02;

        /// <summary>
        /// 操作的族
        /// </summary>
        private List<ElementId> m_lstFamilyID = new List<ElementId>();

        /// <summary>
        /// 是否执行过操作
        /// </summary>
        private bool m_bHasDone = false;

        /// <summary>
        /// Exposes m_bHasDone. It turns true as soon as a strategy accepts the curves, and several
        /// strategies set it before they create any fitting. A true value means a strategy took the
        /// input and may have changed the document. It does not prove that a fitting exists.
        /// </summary>
        public bool HasAction
        {
            get
            {
                // Read-only; the flag can only be changed through the strategy methods.
                return m_bHasDone;
            }
        }

        /// <summary>
        /// 设置要处理的相交角度
        /// </summary>
        public double m_dAngle = Math.PI / 2;

        /// <summary>
        /// 构造函数
        /// </summary>
        public RiserAutoConnectUtil(List<MEPCurve> lstPipe)
        {
            // The list is kept by reference, not copied. When ThreePipesConnectTwoSomeLinePipe
            // removes a merged curve from m_lstPipe, the caller's list shrinks as well.
            m_lstPipe = lstPipe;

            // First() throws on an empty list and a null list throws too, so the constructor needs
            // at least one curve. All fittings are created in this curve's document, so the other
            // curves are expected to belong to it.
            m_doc = lstPipe.First().Document;
        }

        /// <summary>
        /// 返回所有ID集合
        /// </summary>
        /// <returns></returns>
        public List<ElementId> GetUnionId()
        {
            // Returns the live list object itself, so a caller that changes it changes the field.
            return m_lstFamilyID;
        }

        /// <summary>
        /// 立管处理
        /// </summary>
        public bool AutoConnectRiser(bool IfSJPY = true)
        {
            // The number of curves alone chooses the strategy group. Fewer than two means there is
            // nothing to join, and the method returns before touching the document.
            int nCount = m_lstPipe.Count;
            if (nCount < 2)
            {
                // With more than four curves the switch below has no matching case, and the method
                // returns m_bHasDone unchanged.
                return false;
            }

            // Any exception thrown by a strategy or by the Revit API becomes a false return here.
            // Changes made before the throw are not undone at this level; that is left to the
            // caller's transaction.
            try
            {
                // With two curves, each strategy returns false when the geometry is not its case,
                // so the first one that matches does the work.
                switch (nCount)
                {
                    case 2:
                        // Strategy order for two curves: collinear risers, then non-collinear
                        // risers, then curves that meet in plan and in 3D, then sloped curves,
                        // then horizontal curves at different heights, then one riser with one
                        // horizontal curve. DealTwoRiserMepSameLine already sets m_bHasDone for
                        // any two risers, so for two risers that are not collinear the next call
                        // still goes ahead.
                        bool bSuccess = DealTwoRiserMepSameLine();
                        if (!bSuccess)
                        {
                            // Runs when both curves are vertical but not on one line. It joins
                            // them with a horizontal or sloped piece between their nearest ends.
                            bSuccess = DealTwoRiserMepDiffLine();
                        }

                        if (!bSuccess)
                        {
                            // Handles two curves whose lines meet within 0.001. It returns false
                            // when both curves only reach the point on their extensions.
                            bSuccess = DealTwoIntersectionPipe();
                        }

                        if (!bSuccess)
                        {
                            // Acts only while m_bHasDone is still false and at least one curve is
                            // sloped.
                            bSuccess = DealTwoInclinedPipe();
                        }
                        if (!bSuccess)
                        {
                            // Sets m_bHasDone on its own when either curve is vertical, so for a
                            // riser pair it declines and leaves the work to the next call.
                            bSuccess = DealHasLevelOffset();
                        }
                        if (!bSuccess)
                        {
                            // Unlike the calls above, this one does not check m_bHasDone, so it
                            // still runs after an earlier strategy has only marked the pair.
                            bSuccess = DealTwoPipeOneRiserMep();
                        }
                        if (!bSuccess)
                        {
                            // None of the six strategies recognised the pair.
                            return false;
                        }

                        // A strategy returned true; the result is taken from m_bHasDone below.
                        break;

                    case 3:
                        {
                            // First tries a shared junction that the three lines meet at. The flag
                            // is passed on and decides whether a pipe crossing the junction is
                            // split for a cross fitting.
                            bool bHoriSuccess = DealThreeRiserMepUseHoriMep(IfSJPY);
                            if (!bHoriSuccess)
                            {
                                // Used only when a sloped curve is present. It merges the
                                // collinear pair and then treats the rest as two sloped curves.
                                bHoriSuccess = DealThreeRiserMepDirVerify();
                            }

                            if (!bHoriSuccess)
                            {
                                // Used when the curves lie at different heights. It either merges
                                // the collinear pair or builds a tee with a sloped branch.
                                bHoriSuccess = DealThreePipesHasOffset();
                            }

                            if (!bHoriSuccess)
                            {
                                // None of the three strategies applied.
                                return false;
                            }
                            break;
                        }

                    case 4:
                        // The cross fitting's own result is not checked; success is read from
                        // m_bHasDone, which DealFourMepCross sets once four connectors are found.
                        DealFourMepCross();
                        break;
                }
            }
            catch (Exception)
            {
                return false;
            }

            // When the switch was left through a break, a strategy returned true. For four curves
            // the flag says whether a cross fitting was attempted.
            return m_bHasDone;
        }

        /// <summary>
        /// 处理四通
        /// </summary>
        public void DealFourMepCross()
        {
            // ElementAt throws when the list has fewer than four curves; AutoConnectRiser only
            // calls this with exactly four.
            MEPCurve pipeOne = m_lstPipe.ElementAt(0);
            MEPCurve pipeTwo = m_lstPipe.ElementAt(1);
            MEPCurve pipeThree = m_lstPipe.ElementAt(2);
            MEPCurve pipeFour = m_lstPipe.ElementAt(3);

            // 'as Line' gives null for a curve that is not a line, such as an arc. The HYLine
            // wrappers and intersection calls below then get a null.
            Line lineOne = (pipeOne.Location as LocationCurve).Curve as Line;
            Line lineTwo = (pipeTwo.Location as LocationCurve).Curve as Line;
            Line lineThree = (pipeThree.Location as LocationCurve).Curve as Line;
            Line lineFour = (pipeFour.Location as LocationCurve).Curve as Line;

            HYLine hyLineOne = new HYLine(lineOne);
            HYLine hyLineTwo = new HYLine(lineTwo);
            HYLine hyLineThree = new HYLine(lineThree);
            HYLine hyLineFour = new HYLine(lineFour);

            // Curve one is intersected with each of the other three using tolerance m_dOffSet (20
            // / 304.8, which is 20 mm in Revit's internal feet). Pairs with no intersection give
            // null and are left out.
            List<XYZ> lstInterPoint = new List<XYZ>();
            XYZ ptOne = hyLineOne.IntersectionPoint(lineTwo, m_dOffSet);
            XYZ ptTwo = hyLineOne.IntersectionPoint(lineThree, m_dOffSet);
            XYZ ptThree = hyLineOne.IntersectionPoint(lineFour, m_dOffSet);
            if (ptOne != null)
            {
                lstInterPoint.Add(ptOne);
            }

            if (ptTwo != null)
            {
                lstInterPoint.Add(ptTwo);
            }

            if (ptThree != null)
            {
                lstInterPoint.Add(ptThree);
            }

            // At least two hits are needed, and the first and last hit must lie within m_dOffSet
            // of each other. A middle hit is not compared. Example: hits at (0,0,0) and (0.03,0,0)
            // are 0.03 ft apart, less than about 0.0656 ft, so the first hit becomes the junction.
            if (lstInterPoint.Count > 1)
            {
                if (lstInterPoint.First().DistanceTo(lstInterPoint.Last()) < m_dOffSet)
                {
                    XYZ ptInter = lstInterPoint.First();
                    // The cross is built only when HYLine.IsPointOnLine reports the junction on
                    // none of the four lines.
                    if (!(hyLineOne.IsPointOnLine(ptInter) || hyLineTwo.IsPointOnLine(ptInter) || hyLineThree.IsPointOnLine(ptInter) || hyLineFour.IsPointOnLine(ptInter)))
                    {
                        // Only the connectors are used; the distance written to the out parameter
                        // is overwritten on each call and never read.
                        double distance = 0;

                        Connector conOne = GetNearPointConnector(pipeOne, ptInter, out distance);
                        Connector conTwo = GetNearPointConnector(pipeTwo, ptInter, out distance);
                        Connector conThree = GetNearPointConnector(pipeThree, ptInter, out distance);
                        Connector conFour = GetNearPointConnector(pipeFour, ptInter, out distance);

                        // GetNearPointConnector returns null only for a null input or for a curve
                        // with no connectors, so this normally passes.
                        if (conOne != null && conTwo != null && conThree != null && conFour != null)
                        {
                            // 成功
                            m_bHasDone = true;

                            // 十字连接时平行的两个连接件需要成对传入
                            Connector conA = conOne;
                            // Default pairing is one with two and three with four. It is used
                            // as-is when none of the checks below finds a curve parallel to curve
                            // one.
                            Connector conB = conTwo;
                            Connector conC = conThree;
                            Connector conD = conFour;
                            // NewCrossFitting takes its connectors as two collinear pairs. Curve
                            // one's connector axis is compared, either sign, within 0.02 with each
                            // of the others to find its partner, and the two left over become the
                            // second pair.
                            if (conOne.CoordinateSystem.BasisZ.IsAlmostEqualTo(conTwo.CoordinateSystem.BasisZ, m_dAngleOffSet)
                                || conOne.CoordinateSystem.BasisZ.IsAlmostEqualTo(-conTwo.CoordinateSystem.BasisZ, m_dAngleOffSet))
                            {
                                conA = conOne;
                                conB = conTwo;
                                conC = conThree;
                                conD = conFour;
                            }
                            else if (conOne.CoordinateSystem.BasisZ.IsAlmostEqualTo(conThree.CoordinateSystem.BasisZ, m_dAngleOffSet)
                                || conOne.CoordinateSystem.BasisZ.IsAlmostEqualTo(-conThree.CoordinateSystem.BasisZ, m_dAngleOffSet))
                            {
                                conA = conOne;
                                conB = conThree;
                                conC = conTwo;
                                conD = conFour;
                            }
                            else if (conOne.CoordinateSystem.BasisZ.IsAlmostEqualTo(conFour.CoordinateSystem.BasisZ, m_dAngleOffSet)
                                || conOne.CoordinateSystem.BasisZ.IsAlmostEqualTo(-conFour.CoordinateSystem.BasisZ, m_dAngleOffSet))
                            {
                                conA = conOne;
                                conB = conFour;
                                conC = conTwo;
                                conD = conThree;
                            }

                            // All four connectors must still be free. If any is already connected
                            // no fitting is made, although m_bHasDone is already true.
                            if (!conA.IsConnected && !conB.IsConnected && !conC.IsConnected && !conD.IsConnected)
                            {
                                // The fitting joins the four existing ends directly; no curve is
                                // split or extended first.
                                m_doc.Create.NewCrossFitting(conA, conB, conC, conD);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 处理三根管的四通或三通
        /// </summary>
        private bool DealThreeRiserMepUseHoriMep(bool IfSJPY = true)
        {
            // Stays null unless two intersection points are found close together below.
            XYZ ptInter = null;
            MEPCurve pipeOne = m_lstPipe.ElementAt(0);
            MEPCurve pipeTwo = m_lstPipe.ElementAt(1);
            MEPCurve pipeThree = m_lstPipe.ElementAt(2);
            Line lineOne = (pipeOne.Location as LocationCurve).Curve as Line;
            Line lineTwo = (pipeTwo.Location as LocationCurve).Curve as Line;
            Line lineThree = (pipeThree.Location as LocationCurve).Curve as Line;
            HYLine hyLineOne = new HYLine(lineOne);
            HYLine hyLineTwo = new HYLine(lineTwo);
            HYLine hyLineThree = new HYLine(lineThree);

            XYZ ptInter1 = null;
            XYZ ptInter2 = null;
            XYZ ptInter3 = null;
            // The two parallel curves form the run, and only the non-parallel pairings can meet.
            // Example: if one is parallel to two, the pairs two–three and three–one are
            // intersected. If no pair is parallel, all three points stay null and the method
            // returns false.
            if (IsPipeTwoMepApproach(pipeOne, pipeTwo, m_dAngleOffSet))
            {
                ptInter2 = hyLineTwo.IntersectionPoint(lineThree, m_dOffSet);
                ptInter3 = hyLineThree.IntersectionPoint(lineOne, m_dOffSet);
            }
            else if (IsPipeTwoMepApproach(pipeOne, pipeThree, m_dAngleOffSet))
            {
                ptInter1 = hyLineOne.IntersectionPoint(lineTwo, m_dOffSet);
                ptInter2 = hyLineTwo.IntersectionPoint(lineThree, m_dOffSet);
            }
            else if (IsPipeTwoMepApproach(pipeTwo, pipeThree, m_dAngleOffSet))
            {
                ptInter1 = hyLineOne.IntersectionPoint(lineTwo, m_dOffSet);
                ptInter3 = hyLineThree.IntersectionPoint(lineOne, m_dOffSet);
            }

            // The results are gathered in a fixed order; null intersections are left out.
            List<XYZ> lstInterPoint = new List<XYZ>();
            if (ptInter1 != null)
            {
                lstInterPoint.Add(ptInter1);
            }

            if (ptInter2 != null)
            {
                lstInterPoint.Add(ptInter2);
            }

            if (ptInter3 != null)
            {
                lstInterPoint.Add(ptInter3);
            }

            // Two hits are needed. They must lie closer than m_dAngleOffSet (0.02, used here as a
            // length) before the first is taken as the junction.
            if (lstInterPoint.Count > 1)
            {
                if (lstInterPoint.First().DistanceTo(lstInterPoint.Last()) < m_dAngleOffSet)
                {
                    ptInter = lstInterPoint.First();
                }
            }

            if (ptInter != null)
            {
                double dOne = 0;
                // The connector of each curve nearest the junction is the one a fitting would use.
                Connector conOne = GetNearPointConnector(pipeOne, ptInter, out dOne);
                Connector conTwo = GetNearPointConnector(pipeTwo, ptInter, out dOne);
                Connector conThree = GetNearPointConnector(pipeThree, ptInter, out dOne);

                // A distance above m_dOffSet means the junction is well inside that curve rather
                // than at one of its ends.
                double dDisOne = conOne.Origin.DistanceTo(ptInter);
                double dDisTwo = conTwo.Origin.DistanceTo(ptInter);
                double dDisThree = conThree.Origin.DistanceTo(ptInter);

                // Split branch: a curve passes through the junction away from its end, and the
                // flag passed in allows splitting. That curve is then cut and a cross fitting
                // joins its two halves with the other two curves.
                if (((hyLineOne.IsPointOnLine(ptInter) && dDisOne > m_dOffSet)
                    || (hyLineTwo.IsPointOnLine(ptInter) && dDisTwo > m_dOffSet)
                    || (hyLineThree.IsPointOnLine(ptInter) && dDisThree > m_dOffSet)) && IfSJPY)
                {
                    MEPCurve mepDeal = null;
                    Connector conFirst = null;
                    Connector conSecond = null;
                    // The first curve found to contain the junction is split, and the other two
                    // curves' connectors become the second pair of the cross.
                    if (hyLineOne.IsPointOnLine(ptInter))
                    {
                        mepDeal = pipeOne;
                        conFirst = conTwo;
                        conSecond = conThree;
                    }
                    else if (hyLineTwo.IsPointOnLine(ptInter))
                    {
                        mepDeal = pipeTwo;
                        conFirst = conOne;
                        conSecond = conThree;
                    }
                    else
                    {
                        mepDeal = pipeThree;
                        conFirst = conOne;
                        conSecond = conTwo;
                    }

                    // The neighbours attached to the curve's ends are recorded before the split.
                    // They are given, with the first piece, to HYDuctConnect.ConnectToNewMep once
                    // the fitting exists.
                    List<Connector> lstRefCons = GetRefCons(mepDeal);
                    List<Connector> lstSplitCons = new List<Connector>();
                    MEPCurve mepSplitOne = null;
                    MEPCurve mepSplitTwo = null;
                    HYDuctConnect.SplitMepAtPoint(mepDeal, ptInter, lstSplitCons, ref mepSplitOne, ref mepSplitTwo);
                    // The split must return exactly two connectors at the junction; otherwise
                    // nothing is created and the method falls through to return false.
                    if (lstSplitCons.Count == 2)
                    {
                        m_bHasDone = true;
                        // The two halves of the split curve are the first pair, so they form one
                        // straight run of the cross.
                        mepDeal.Document.Create.NewCrossFitting(lstSplitCons.First(), lstSplitCons.Last(), conFirst, conSecond);
                        HYDuctConnect.ConnectToNewMep(lstRefCons, mepSplitOne);
                        return true;
                    }
                }
                else
                {
                    // Tee branch: the parallel pair forms the run and the third curve is the
                    // branch. NewTeeFitting takes the two run connectors first and the branch
                    // last.
                    Connector conDeal = null;
                    Connector conFirst = null;
                    Connector conSecond = null;
                    if (IsPipeTwoMepApproach(pipeOne, pipeTwo, m_dAngleOffSet))
                    {
                        // One parallel to two: run one–two, branch three.
                        conDeal = conOne;
                        conFirst = conTwo;
                        conSecond = conThree;
                    }
                    else if (IsPipeTwoMepApproach(pipeOne, pipeThree, m_dAngleOffSet))
                    {
                        // One parallel to three: run one–three, branch two.
                        conDeal = conOne;
                        conFirst = conThree;
                        conSecond = conTwo;
                    }
                    else
                    {
                        // Remaining case, two parallel to three: run two–three, branch one.
                        conDeal = conTwo;
                        conFirst = conThree;
                        conSecond = conOne;
                    }
                    // 连接Tee操作
                    if (!conDeal.IsConnected && !conFirst.IsConnected && !conSecond.IsConnected)
                    {
                        // The angle between the run and the branch. For each parallel case the two
                        // lines compared are one line from the run and the branch line.
                        double dAngle = 0;
                        if (IsPipeTwoMepApproach(pipeOne, pipeTwo, m_dAngleOffSet))
                        {
                            dAngle = lineOne.Direction.AngleTo(lineThree.Direction);
                        }
                        else
                        {
                            dAngle = lineOne.Direction.AngleTo(lineTwo.Direction);
                        }

                        // Only an exact right angle, within 1e-9 radians, gets a tee here. Any
                        // other angle merges the collinear pair into one curve and hands the
                        // remaining two to DealTwoIntersectionPipe.
                        if (Math.Abs(dAngle - (Math.PI / 2)) > 1e-9)
                        {
                            // 进行下一步的处理
                            if (ThreePipesConnectTwoSomeLinePipe(ref m_lstPipe))
                            {
                                // The merge removed the deleted curve from m_lstPipe.
                                // DealTwoIntersectionPipe therefore reads the surviving two curves
                                // through First and Last.
                                return DealTwoIntersectionPipe();
                            }

                            return false;
                        }

                        // 调整管线的方向
                        ExtendMepToPoint(ptInter, ref pipeOne);
                        ExtendMepToPoint(ptInter, ref pipeTwo);
                        ExtendMepToPoint(ptInter, ref pipeThree);

                        // Created in the document of curve one; m_bHasDone is set only after the
                        // call returns.
                        pipeOne.Document.Create.NewTeeFitting(conDeal, conFirst, conSecond);
                        m_bHasDone = true;

                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// 三根管中两根在同一直线上时，先将这两根管连接为一根
        /// </summary>
        /// <param name="lstMepCurve"></param>
        /// <returns></returns>
        public bool ThreePipesConnectTwoSomeLinePipe(ref List<MEPCurve> lstMepCurve)
        {
            // Needs exactly three curves; any other count or a null list returns false without
            // changes.
            if(lstMepCurve == null || lstMepCurve.Count != 3)
            {
                return false;
            }

            // Pairs are tested in the order A–B, A–C, C–B, and the first collinear pair is merged.
            MEPCurve mepA = lstMepCurve[0];
            MEPCurve mepB = lstMepCurve[1];
            MEPCurve mepC = lstMepCurve[2];

            // 这里AB不区分先后顺序，因此需要判断两两情况
            List<Pipe> lstTwoPipe = null;
            if (IsTwoPipeOnSameLine(new List<MEPCurve>() { mepA, mepB }))
            {
                lstTwoPipe = new List<Pipe>() { mepA as Pipe, mepB as Pipe };
            }
            else if (IsTwoPipeOnSameLine(new List<MEPCurve>() { mepA, mepC }))
            {
                lstTwoPipe = new List<Pipe>() { mepA as Pipe, mepC as Pipe };
            }
            else if (IsTwoPipeOnSameLine(new List<MEPCurve>() { mepC, mepB }))
            {
                lstTwoPipe = new List<Pipe>() { mepC as Pipe, mepB as Pipe };
            }

            // No collinear pair means nothing to merge.
            if (lstTwoPipe == null)
            {
                return false;
            }

            // 两根管管径相同时才进行连接
            if (Math.Abs(lstTwoPipe[0].Diameter - lstTwoPipe[1].Diameter) < 1E-10)
            {
                // After NewSomeConnect returns, the code expects one curve of the pair to be gone
                // from the document. The IsValidObject checks below detect which one.
                new HYPipeConnect().NewSomeConnect(lstTwoPipe);
            }
            else
            {
                return false;
            }

            // 处理完毕移除掉一条在同一条直线上的管
            if (!mepA.IsValidObject)
            {
                lstMepCurve.RemoveAt(0);
            }
            else if (!mepB.IsValidObject)
            {
                lstMepCurve.RemoveAt(1);
            }
            else if (!mepC.IsValidObject)
            {
                lstMepCurve.RemoveAt(2);
            }

            return true;
        }

        /// <summary>
        /// 三根管中存在倾斜管的处理
        /// </summary>
        private bool DealThreeRiserMepDirVerify()
        {
            // Reads the first three curves only; AutoConnectRiser calls this with exactly three.
            MEPCurve pipeOne = m_lstPipe.ElementAt(0);
            MEPCurve pipeTwo = m_lstPipe.ElementAt(1);
            MEPCurve pipeThree = m_lstPipe.ElementAt(2);

            // Skipped when an earlier strategy has already marked the input as handled.
            if (!m_bHasDone)
            {
                // IsPipeHasOBBForZ is true only for a curve that changes both height and plan
                // position, that is a sloped curve.
                if (IsPipeHasOBBForZ(pipeOne) || IsPipeHasOBBForZ(pipeTwo) || IsPipeHasOBBForZ(pipeThree))
                {
                    // After the merge, m_lstPipe holds two curves, which is the shape
                    // DealTwoInclinedPipe expects.
                    if (ThreePipesConnectTwoSomeLinePipe(ref m_lstPipe))
                    {
                        return DealTwoInclinedPipe();
                    }

                    return false;
                }
            }

            return false;
        }

        /// <summary>
        /// 处理存在高差的三根管
        /// </summary>
        /// <returns></returns>
        private bool DealThreePipesHasOffset()
        {
            // Reads the first three curves; the offset value written below is not read afterwards.
            MEPCurve pipeOne = m_lstPipe.ElementAt(0);
            MEPCurve pipeTwo = m_lstPipe.ElementAt(1);
            MEPCurve pipeThree = m_lstPipe.ElementAt(2);

            double dOffset = 0;
            if (!m_bHasDone)
            {
                // Needs at least one curve that is not vertical. Only the pairs one–two and
                // two–three are tested for a height difference.
                if (IsHoriMepCurve(pipeOne) || IsHoriMepCurve(pipeTwo) || IsHoriMepCurve(pipeThree))
                {
                    if (IsTwoPipeHasLevelOffset(new List<MEPCurve>() { pipeOne, pipeTwo }, out dOffset) || IsTwoPipeHasLevelOffset(new List<MEPCurve>() { pipeTwo, pipeThree }, out dOffset))
                    {
                        // When a collinear pair merges, the two that remain are handled as two
                        // curves at different heights.
                        if (ThreePipesConnectTwoSomeLinePipe(ref m_lstPipe))
                        {
                            return DealHasLevelOffset();
                        }

                        // No collinear pair of equal diameter: the three curves are joined with a
                        // tee whose branch is sloped.
                        if (DealHasLevelOffsetThreePipes())
                        {
                            return true;
                        }

                        return false;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// 检查两根管是否平行
        /// </summary>
        /// <param name="mepCurveA"></param>
        /// <param name="mepCurveB"></param>
        /// <param name="dTolerance"></param>
        /// <returns></returns>
        private bool IsPipeTwoMepApproach(MEPCurve mepCurveA,MEPCurve mepCurveB, double dTolerance = 0)
        {
            // Two curves are parallel when their unit directions match, or are opposite, within
            // dTolerance. Non-line curves give false.
            Line lineA = (mepCurveA.Location as LocationCurve).Curve as Line;
            Line lineB = (mepCurveB.Location as LocationCurve).Curve as Line;
            if (null != lineA && null != lineB)
            {
                // Direction of a Revit Line is already a unit vector, so Normalize changes
                // nothing. The default tolerance of 0 accepts only an exact match.
                if (lineA.Direction.Normalize().IsAlmostEqualTo(lineB.Direction.Normalize(), dTolerance)
                         || lineA.Direction.Normalize().IsAlmostEqualTo(-lineB.Direction.Normalize(), dTolerance))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 处理一根立管与一根水平管的连接
        /// </summary>
        /// <returns></returns>
        private bool DealTwoPipeOneRiserMep()
        {
            // Any exception becomes false here, even after m_bHasDone has been set.
            try
            {
                MEPCurve mepA = m_lstPipe.First();
                MEPCurve mepB = m_lstPipe.Last();
                // IsRiserMepCurve is true when any connector axis is vertical. IsHoriMepCurve is
                // true when any connector axis is not vertical, so a sloped curve counts as
                // horizontal.
                if (IsRiserMepCurve(mepA) && IsHoriMepCurve(mepB) || IsRiserMepCurve(mepB) && IsHoriMepCurve(mepA))
                {
                    // Set before any geometry is checked. Once the pair qualifies the method
                    // returns true, even when no connection results, for example when the plane
                    // cannot be built or no single intersection exists.
                    m_bHasDone = true;

                    Curve curveA = (mepA.Location as LocationCurve).Curve;
                    HYLine hyLineA = new HYLine(curveA as Line);
                    Curve curveB = (mepB.Location as LocationCurve).Curve;
                    // The lines meet within 0.001, so the curves can be joined at that point with
                    // an elbow, tee or cross.
                    XYZ ptInter = hyLineA.IntersectionPoint(curveB as Line, 0.001);
                    if (ptInter != null)
                    {
                        ConnectRiserAndHoriAtPoint(mepA, mepB, curveA, curveB, ptInter);
                    }
                    else
                    {
                        Line lineA = curveA as Line;
                        Line lineB = curveB as Line;
                        // The lines do not meet. A plane is built through A's start, spanned by
                        // both directions, so it contains A and is parallel to B.
                        Plane plane = Assist.RevitVersionFuncs.CreatePlanByOriginAndBasis(lineA.GetEndPoint(0), lineA.Direction, lineB.Direction);
                        if (plane != null)
                        {
                            // 将第二根管投影到第一根管所在的平面上求交点
                            XYZ ptProjStart = CalcProjPointByPlane(lineB.GetEndPoint(0), plane);
                            XYZ ptProjEnd = CalcProjPointByPlane(lineB.GetEndPoint(1), plane);
                            Line lineProj = Line.CreateBound(ptProjStart, ptProjEnd);
                            lineProj.MakeUnbound();
                            Curve curveAUnbound = curveA.Clone();
                            curveAUnbound.MakeUnbound();

                            IntersectionResultArray resultArray = null;
                            curveAUnbound.Intersect(lineProj, out resultArray);
                            // A single intersection of unbounded A with projected B is the plan
                            // crossing of the two skew lines.
                            if (resultArray != null && resultArray.Size == 1)
                            {
                                XYZ ptProjInter = resultArray[0].XYZPoint;
                                Curve curveBUnbound = lineB.Clone();
                                curveBUnbound.MakeUnbound();
                                // Projecting that crossing back onto each unbounded line gives
                                // ptOnA and ptOnB. B was shifted along the plane normal, so the
                                // segment between them runs along that normal, which is the
                                // shortest link between the two lines.
                                XYZ ptOnA = curveAUnbound.Project(ptProjInter).XYZPoint;
                                XYZ ptOnB = curveBUnbound.Project(ptProjInter).XYZPoint;

                                double dDis = 0;
                                // The distances written to the out parameter are not used; the
                                // distances are measured again below from the connector origins.
                                Connector conA = GetNearPointConnector(mepA, ptOnA, out dDis);
                                Connector conB = GetNearPointConnector(mepB, ptOnB, out dDis);
                                double dDisA = conA.Origin.DistanceTo(ptOnA);
                                double dDisB = conB.Origin.DistanceTo(ptOnB);

                                // Points further than m_dOffSet from the nearest connector lie
                                // well inside a curve, which calls for a tee rather than an elbow.
                                HYLine hyLineOnA = new HYLine(lineA);
                                HYLine hyLineOnB = new HYLine(lineB);
                                bool bOnA = hyLineOnA.IsPointOnLine(ptOnA);
                                bool bOnB = hyLineOnB.IsPointOnLine(ptOnB);

                                // When m_dAngle is not a right angle, within 0.01 radians, ptOnB
                                // slides along B by the gap times tan(m_dAngle). Example: a 1 ft
                                // gap at 45° shifts it by 1 ft. The shift direction is negative
                                // when any component of B's direction is negative.
                                if (!HYRGeometry.Geometry.IsEqual(m_dAngle, Math.PI / 2, 0.01))
                                {
                                    double dShift = ptOnA.DistanceTo(ptOnB) * Math.Tan(m_dAngle);
                                    if (lineB.Direction.X < 0 || lineB.Direction.Y < 0 || lineB.Direction.Z < 0)
                                    {
                                        ptOnB -= dShift * lineB.Direction.Normalize();
                                    }
                                    else
                                    {
                                        ptOnB += dShift * lineB.Direction.Normalize();
                                    }
                                }

                                // Both points lie on their curves. If both are far from the curve
                                // ends, both curves are split and joined by tees through a new
                                // piece. If both are near the ends, a bridge with two elbows is
                                // used. In the mixed case one curve gets a tee and the other an
                                // elbow.
                                if (bOnA && bOnB)
                                {
                                    if (dDisA > m_dOffSet && dDisB > m_dOffSet)
                                    {
                                        LineTwoMepCurveOffsetElbowConnect(mepA, mepB, ptOnA, ptOnB);
                                    }
                                    else if (dDisB < m_dOffSet && dDisA < m_dOffSet)
                                    {
                                        ConnectTwoMepWithElbowBridge(ref mepA, ref mepB, ptOnA, ptOnB);
                                    }
                                    else
                                    {
                                        ConnectTwoMepWithTeeAndElbow(mepA, mepB, ptOnA, ptOnB, hyLineOnA);
                                    }
                                }
                                else if (!bOnA && !bOnB)
                                {
                                    ConnectTwoMepWithElbowBridge(ref mepA, ref mepB, ptOnA, ptOnB);
                                }
                                else if (bOnA && dDisA > m_dOffSet || bOnB && dDisB > m_dOffSet)
                                {
                                    ConnectTwoMepWithTeeAndElbow(mepA, mepB, ptOnA, ptOnB, hyLineOnA);
                                }
                                else
                                {
                                    // The one point that lies on its curve is near that curve's
                                    // end, so a plain elbow bridge is enough.
                                    ConnectTwoMepWithElbowBridge(ref mepA, ref mepB, ptOnA, ptOnB);
                                }
                            }
                        }
                    }

                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }

            return false;
        }

        /// <summary>
        /// 一根管打断后用三通连接，另一根管用弯头连接
        /// </summary>
        private double ConnectTwoMepWithTeeAndElbow(MEPCurve mepOne, MEPCurve mepTwo, XYZ ptOne, XYZ ptTwo, HYLine hyLineOne)
        {
            // The split point and extend point are recomputed with GetExtend3DMep at m_dAngle
            // instead of being taken from the arguments.
            double dDis;
            // The connecting piece is copied from the curve in m_lstPipe with the smallest
            // diameter.
            MEPCurve mepLess = GetLessDiaMepCurve(m_lstPipe);
            MEPCurve mepNotSplit = null;
            MEPCurve mepSplit = null;
            XYZ ptExtend = null;
            XYZ ptSplit = null;
            // The bare exception is caught by the caller's try block and turned into a false
            // result there.
            if (!GetExtend3DMep(new List<MEPCurve>() { mepOne, mepTwo }, m_dAngle, ref ptExtend, ref ptSplit, ref mepNotSplit, ref mepSplit))
            {
                throw new Exception();
            }

            // The new piece runs from the end of the curve that is not split to the split point on
            // the other curve.
            MEPCurve mepNew = CreateDirectionMepCurve(mepLess, ptExtend, ptSplit);
            // The curve that is not split is stretched so that its near end meets the new piece.
            ExtendMepToPoint(ptExtend, ref mepNotSplit);

            // Neighbours of the curve being split are recorded first, so they can be reattached to
            // the first piece after the tee is placed.
            List<Connector> lstRefCons = GetRefCons(mepSplit);
            List<Connector> lstSplitCons = new List<Connector>();
            MEPCurve mepSplitOne = null;
            MEPCurve mepSplitTwo = null;
            HYDuctConnect.SplitMepAtPoint(mepSplit, ptSplit, lstSplitCons, ref mepSplitOne, ref mepSplitTwo);

            Connector conBranch = GetNearPointConnector(mepNew, ptSplit, out dDis);
            // The tee is made only if the split produced both halves' connectors at the point.
            if (conBranch != null && lstSplitCons.Count == 2)
            {
                // The two halves form the tee's run and the new piece is its branch.
                m_doc.Create.NewTeeFitting(lstSplitCons.First(), lstSplitCons.Last(), conBranch);
                HYDuctConnect.ConnectToNewMep(lstRefCons, mepSplitOne);
            }

            Connector conNotSplit = GetNearPointConnector(mepNotSplit, ptExtend, out dDis);
            Connector conNewEnd = GetNearPointConnector(mepNew, ptExtend, out dDis);
            // The elbow joins the stretched curve to the far end of the new piece at ptExtend.
            if (conNotSplit != null && conNewEnd != null)
            {
                m_doc.Create.NewElbowFitting(conNotSplit, conNewEnd);
            }

            // Returns the distance from the last connector lookup, between the new piece's
            // connector and ptExtend.
            return dDis;
        }

        /// <summary>
        /// 按角度连接两根管
        /// </summary>
        public bool AutoConnectTwoMepWithAngle(List<MEPCurve> lstMepCv, double dAngle)
        {
            // A public form of the tee-plus-elbow join. The angle is a parameter, and the
            // connecting piece is copied from the curve being split rather than from the smallest
            // curve.
            try
            {
                XYZ ptExtend = null;
                XYZ ptSplit = null;
                MEPCurve mepNotSplit = null;
                MEPCurve mepSplit = null;
                if (!GetExtend3DMep(lstMepCv, dAngle, ref ptExtend, ref ptSplit, ref mepNotSplit, ref mepSplit))
                {
                    // Thrown when GetExtend3DMep rejects the geometry; the catch below turns it
                    // into false.
                    throw new Exception();
                }

                MEPCurve mepNew = CreateDirectionMepCurve(mepSplit, ptExtend, ptSplit);
                ExtendMepToPoint(ptExtend, ref mepNotSplit);

                List<Connector> lstRefCons = GetRefCons(mepSplit);
                List<Connector> lstSplitCons = new List<Connector>();
                MEPCurve mepSplitOne = null;
                MEPCurve mepSplitTwo = null;
                // The split happens after the new piece is created, so the copy comes from the
                // full original curve.
                HYDuctConnect.SplitMepAtPoint(mepSplit, ptSplit, lstSplitCons, ref mepSplitOne, ref mepSplitTwo);

                double dDis = 0;
                Connector conBranch = GetNearPointConnector(mepNew, ptSplit, out dDis);
                if (conBranch != null && lstSplitCons.Count == 2)
                {
                    m_doc.Create.NewTeeFitting(lstSplitCons.First(), lstSplitCons.Last(), conBranch);
                    HYDuctConnect.ConnectToNewMep(lstRefCons, mepSplitOne);
                }

                Connector conNotSplit = GetNearPointConnector(mepNotSplit, ptExtend, out dDis);
                Connector conNewEnd = GetNearPointConnector(mepNew, ptExtend, out dDis);
                if (conNotSplit != null && conNewEnd != null)
                {
                    m_doc.Create.NewElbowFitting(conNotSplit, conNewEnd);
                }

                // Regenerating makes the new fittings and moved curves report updated positions to
                // the caller.
                m_doc.Regenerate();
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 计算两根管按角度连接时的延伸点与打断点
        /// </summary>
        public static bool GetExtend3DMep(List<MEPCurve> lstMepCurve, double dCalcAngle, ref XYZ ptExtend, ref XYZ ptSplit, ref MEPCurve notSplitMep, ref MEPCurve splitMep)
        {
            // Only the first two entries of the list are used.
            XYZ vecDir = null;
            HYPiping<MEPCurve> hyPipingOne = new HYPiping<MEPCurve>(lstMepCurve[0]);
            HYPiping<MEPCurve> hyPipingTwo = new HYPiping<MEPCurve>(lstMepCurve[1]);
            MEPCurve mepOne = hyPipingOne.Piping;
            MEPCurve mepTwo = hyPipingTwo.Piping;
            HYLine hyLineOne = new HYLine((mepOne.Location as LocationCurve).Curve as Line);

            // Each wrapper computes a point from its own curve against the other curve. Whichever
            // point lies on curve one decides which curve is split.
            XYZ ptInterOne = hyPipingOne.GetDefPlaneInterPoint(mepTwo);
            XYZ ptInterTwo = hyPipingTwo.GetDefPlaneInterPoint(mepOne);
            // If curve one contains its point, curve one is split there and curve two is extended
            // to curve two's point; otherwise the roles swap.
            if (hyLineOne.IsPointOnLine(ptInterOne))
            {
                splitMep = mepOne;
                notSplitMep = mepTwo;
                ptExtend = ptInterTwo;
                ptSplit = ptInterOne;
            }
            else
            {
                splitMep = mepTwo;
                notSplitMep = mepOne;
                ptExtend = ptInterOne;
                ptSplit = ptInterTwo;
            }

            // The extend point moves along the curve that is not split by tan(90° − angle) times
            // the gap. Example: an angle of 60° and a gap of 2 ft give tan 30° × 2, about 1.155
            // ft. At 90° the shift is 0 and the link runs straight across.
            double dAngle = Math.PI / 2 - dCalcAngle;
            double dDistance = ptExtend.DistanceTo(ptSplit);
            double dOffset = Math.Tan(dAngle) * dDistance;

            // The shift points from ptExtend toward the near end of the curve that is not split.
            XYZ ptNearEnd = new HYPiping<MEPCurve>(notSplitMep).GetNearConnectorToPoint(ptExtend).Origin;
            vecDir = (ptNearEnd - ptExtend).Normalize();
            double dLength = (notSplitMep.Location as LocationCurve).Curve.ApproximateLength;
            // ptFar lies one curve length beyond that near end in the same direction. If the
            // shifted point passes ptFar, the direction to ptFar flips and the geometry is
            // rejected.
            XYZ ptFar = ptNearEnd + vecDir.Multiply(dLength);
            XYZ ptNewExtend = ptExtend + vecDir.Multiply(dOffset);
            XYZ vecCheck = (ptFar - ptNewExtend).Normalize();
            if (vecDir.IsAlmostEqualTo(vecCheck))
            {
                ptExtend = ptNewExtend;
            }
            else
            {
                // Rejected: false is returned, and ptExtend keeps the unshifted value while the
                // other outputs are already filled.
                return false;
            }

            // True only when ptExtend has moved to the angled position.
            return true;
        }

        /// <summary>
        /// 两根管之间创建一段连接管并用两个弯头连接
        /// </summary>
        private void ConnectTwoMepWithElbowBridge(ref MEPCurve mepOne, ref MEPCurve mepTwo, XYZ ptOne, XYZ ptTwo)
        {
            double dDis = 0;
            // The bridge takes its size from the smallest curve in m_lstPipe. An empty list gives
            // null and the method does nothing.
            MEPCurve mepLess = GetLessDiaMepCurve(m_lstPipe);
            if (mepLess != null)
            {
                Connector conOne = GetNearPointConnector(mepOne, ptOne, out dDis);
                Connector conTwo = GetNearPointConnector(mepTwo, ptTwo, out dDis);
                // Both chosen ends must be free; otherwise no change is made and no error is
                // raised.
                if (conOne != null && !conOne.IsConnected && conTwo != null && !conTwo.IsConnected)
                {
                    // Each curve is stretched so its near end lands on its point while its far end
                    // is kept.
                    ExtendMepToPoint(ptOne, ref mepOne);
                    ExtendMepToPoint(ptTwo, ref mepTwo);

                    // The connectors are looked up again because the curves' locations changed in
                    // the step above.
                    conOne = GetNearPointConnector(mepOne, ptOne, out dDis);
                    conTwo = GetNearPointConnector(mepTwo, ptTwo, out dDis);

                    // The bridge runs from ptOne to ptTwo, and an elbow is placed at each end.
                    MEPCurve mepNew = CreateDirectionMepCurve(mepLess, ptOne, ptTwo);
                    Connector conNewOne = GetNearPointConnector(mepNew, ptOne, out dDis);
                    if (conNewOne != null)
                    {
                        m_doc.Create.NewElbowFitting(conOne, conNewOne);
                    }

                    Connector conNewTwo = GetNearPointConnector(mepNew, ptTwo, out dDis);
                    if (conNewTwo != null)
                    {
                        m_doc.Create.NewElbowFitting(conTwo, conNewTwo);
                    }
                }
            }
        }

        /// <summary>
        /// 存在高差的两根管按角度创建斜管并用弯头连接
        /// </summary>
        private bool HandleVerticalSectionBoxAndCrossBox(ref MEPCurve mepOne, ref MEPCurve mepTwo, XYZ ptOne, XYZ ptTwo)
        {
            double dDis = 0;
            // Both curves are cast to Pipe for the wrappers, so this path is meant for pipes.
            HYPiping<Pipe> hyPipeOne = new HYPiping<Pipe>(mepOne as Pipe);
            HYPiping<Pipe> hyPipeTwo = new HYPiping<Pipe>(mepTwo as Pipe);
            // Each wrapper reports an end point relative to the other pipe, and the connectors
            // nearest those points are the ones that get elbows.
            XYZ ptCloseOne = hyPipeOne.GetPipeClosedEndPoint(hyPipeTwo.Piping);
            XYZ ptCloseTwo = hyPipeTwo.GetPipeClosedEndPoint(hyPipeOne.Piping);

            Connector conOne = GetNearPointConnector(mepOne, ptCloseOne, out dDis);
            Connector conTwo = GetNearPointConnector(mepTwo, ptCloseTwo, out dDis);
            // Both connectors must be free; otherwise false is returned with nothing changed.
            if (conOne != null && !conOne.IsConnected && conTwo != null && !conTwo.IsConnected)
            {
                // If pipe one's end is nearer pipe two's end than ptTwo, the slope is built from
                // pipe one's end. If not, it is built between the given points ptOne and ptTwo.
                if (ptCloseOne.DistanceTo(ptTwo) > ptCloseOne.DistanceTo(ptCloseTwo))
                {
                    // pipe two's line is made unbounded so that pipe one's end can be projected
                    // onto it even beyond the pipe.
                    HYLine hyLineTwo = new HYLine((mepTwo.Location as LocationCurve).Curve.Clone() as Line);
                    hyLineTwo.MakeUnBound();
                    XYZ ptProject = hyLineTwo.GetProject(ptCloseOne);
                    Line lineProject = Line.CreateBound(ptProject, ptCloseOne);
                    // The rotation axis is normal to the plane that holds pipe two and the
                    // perpendicular from pipe two to pipe one's end.
                    XYZ vecAxis = lineProject.Direction.Normalize().CrossProduct(hyLineTwo.LineVector);

                    // Pipe two is stretched to the foot of the perpendicular, and its line is
                    // rebuilt because the location has changed.
                    ExtendMepToPoint(ptProject, ref mepTwo);
                    hyLineTwo = new HYLine((mepTwo.Location as LocationCurve).Curve.Clone() as Line);

                    // The connecting piece is a copy of pipe two, so it has pipe two's type and
                    // size.
                    MEPCurve mepNew = m_doc.GetElement(ElementTransformUtils.CopyElement(m_doc, mepTwo.Id, XYZ.Zero).First()) as MEPCurve;
                    LocationCurve lcNew = mepNew.Location as LocationCurve;

                    Line lineRotate = Line.CreateUnbound(ptCloseOne, lineProject.Direction);
                    // Turning the perpendicular by −(90° − m_dAngle) about pipe one's end makes it
                    // meet pipe two at m_dAngle. Example: at 45° it turns by 45°; at 90° it does
                    // not turn.
                    lineRotate = lineRotate.CreateTransformed(Transform.CreateRotationAtPoint(vecAxis, -(Math.PI / 2 - m_dAngle), ptCloseOne)) as Line;

                    IntersectionResultArray resultArray;
                    // The turned line is intersected with pipe two's bounded line, so a hit beyond
                    // pipe two counts as no hit.
                    lineRotate.Intersect(hyLineTwo.Line, out resultArray);
                    XYZ ptInter;
                    if (resultArray != null && resultArray.Size == 1)
                    {
                        ptInter = resultArray[0].XYZPoint;
                        // Pipe two is stretched to the hit, which becomes the low end of the
                        // slope.
                        ExtendMepToPoint(ptInter, ref mepTwo);
                    }
                    else
                    {
                        // 反方向旋转再求一次交点
                        lineRotate = lineRotate.CreateTransformed(Transform.CreateRotationAtPoint(vecAxis, 2 * (Math.PI / 2 - m_dAngle), ptCloseOne)) as Line;
                        // The line was first turned by −(90° − m_dAngle); turning it by twice that
                        // amount lands it at +(90° − m_dAngle).
                        IntersectionResultArray resultArrayOther;
                        lineRotate.Intersect(hyLineTwo.Line, out resultArrayOther);
                        if (resultArrayOther != null && resultArrayOther.Size == 1)
                        {
                            ptInter = resultArrayOther[0].XYZPoint;
                            ExtendMepToPoint(ptInter, ref mepTwo);
                        }
                        else
                        {
                            // No hit either way: false is returned, and the stretched pipe two and
                            // the copied piece made earlier stay in the document.
                            return false;
                        }
                    }

                    // The copy is re-laid from pipe one's end to the hit, and an elbow is placed
                    // at each end.
                    lcNew.Curve = Line.CreateBound(ptCloseOne, ptInter);
                    Connector conNewOne = GetNearPointConnector(mepNew, ptCloseOne, out dDis);
                    if (conNewOne != null)
                    {
                        m_doc.Create.NewElbowFitting(conOne, conNewOne);
                    }

                    Connector conNewTwo = GetNearPointConnector(mepNew, ptInter, out dDis);
                    if (conNewTwo != null)
                    {
                        m_doc.Create.NewElbowFitting(conTwo, conNewTwo);
                    }
                }
                else
                {
                    // Pipe one is stretched to ptOne, then a bridge from ptOne to ptTwo is tilted
                    // to meet pipe two.
                    ExtendMepToPoint(ptOne, ref mepOne);

                    MEPCurve mepNew = m_doc.GetElement(ElementTransformUtils.CopyElement(m_doc, mepTwo.Id, XYZ.Zero).First()) as MEPCurve;
                    LocationCurve lcNew = mepNew.Location as LocationCurve;
                    Line lineBridge = Line.CreateBound(ptOne, ptTwo);

                    HYLine hyLineTwo = new HYLine((mepTwo.Location as LocationCurve).Curve.Clone() as Line);
                    // vecTwo points from pipe two's distant end toward ptTwo and, with the bridge
                    // direction, fixes the rotation axis.
                    XYZ ptDistantTwo = hyLineTwo.GetDistantPoint(ptTwo);
                    XYZ vecTwo = ptTwo.Subtract(ptDistantTwo).Normalize();
                    XYZ vecAxis = lineBridge.Direction.Normalize().CrossProduct(vecTwo).Normalize();

                    Line lineRotate = lineBridge.CreateTransformed(Transform.CreateRotationAtPoint(vecAxis, -(Math.PI / 2 - m_dAngle), ptOne)) as Line;
                    lineRotate.MakeUnbound();

                    IntersectionResultArray resultArray;
                    // The tilted line must hit the segment from pipe two's distant end to ptTwo; a
                    // miss returns false after the copy was made.
                    lineRotate.Intersect(Line.CreateBound(ptDistantTwo, ptTwo), out resultArray);
                    XYZ ptInter;
                    if (resultArray != null && resultArray.Size == 1)
                    {
                        ptInter = resultArray[0].XYZPoint;
                        ExtendMepToPoint(ptInter, ref mepTwo);
                    }
                    else
                    {
                        return false;
                    }

                    // The copy is re-laid from ptOne to the hit, and elbows join it to both pipes.
                    lcNew.Curve = Line.CreateBound(ptOne, ptInter);
                    Connector conNewOne = GetNearPointConnector(mepNew, ptOne, out dDis);
                    if (conNewOne != null)
                    {
                        m_doc.Create.NewElbowFitting(conOne, conNewOne);
                    }

                    Connector conNewTwo = GetNearPointConnector(mepNew, ptInter, out dDis);
                    if (conNewTwo != null)
                    {
                        m_doc.Create.NewElbowFitting(conTwo, conNewTwo);
                    }
                }

                // True means both elbows were attempted. A null connector only skips its own
                // elbow.
                return true;
            }

            // Reached when a connector is missing or already connected.
            return false;
        }

        /// <summary>
        /// 两根管各自打断，之间创建连接管并用三通连接
        /// </summary>
        private double LineTwoMepCurveOffsetElbowConnect(MEPCurve mepOne, MEPCurve mepTwo, XYZ ptOne, XYZ ptTwo)
        {
            double dDis = 0;
            // The link is sized from the smallest curve; with an empty m_lstPipe nothing is
            // created and 0 is returned.
            MEPCurve mepLess = GetLessDiaMepCurve(m_lstPipe);
            if (mepLess != null)
            {
                // The link is created before the splits, so it is copied from an unchanged curve.
                MEPCurve mepNew = CreateDirectionMepCurve(mepLess, ptOne, ptTwo);
                // Neighbours of both curves are recorded before splitting, so each set can be
                // reattached to its curve's first piece.
                List<Connector> lstRefOne = GetRefCons(mepOne);
                List<Connector> lstRefTwo = GetRefCons(mepTwo);

                List<Connector> lstSplitOne = new List<Connector>();
                MEPCurve mepOneSplitA = null;
                MEPCurve mepOneSplitB = null;
                // Each curve is split at its own point, ptOne on curve one and ptTwo on curve two.
                HYDuctConnect.SplitMepAtPoint(mepOne, ptOne, lstSplitOne, ref mepOneSplitA, ref mepOneSplitB);

                List<Connector> lstSplitTwo = new List<Connector>();
                MEPCurve mepTwoSplitA = null;
                MEPCurve mepTwoSplitB = null;
                HYDuctConnect.SplitMepAtPoint(mepTwo, ptTwo, lstSplitTwo, ref mepTwoSplitA, ref mepTwoSplitB);

                Connector conNewOne = GetNearPointConnector(mepNew, ptOne, out dDis);
                // A tee per curve: the two halves form the run and the link's matching end forms
                // the branch.
                if (conNewOne != null && lstSplitOne.Count == 2)
                {
                    m_doc.Create.NewTeeFitting(lstSplitOne.First(), lstSplitOne.Last(), conNewOne);
                    HYDuctConnect.ConnectToNewMep(lstRefOne, mepOneSplitA);
                }

                Connector conNewTwo = GetNearPointConnector(mepNew, ptTwo, out dDis);
                if (conNewTwo != null && lstSplitTwo.Count == 2)
                {
                    m_doc.Create.NewTeeFitting(lstSplitTwo.First(), lstSplitTwo.Last(), conNewTwo);
                    HYDuctConnect.ConnectToNewMep(lstRefTwo, mepTwoSplitA);
                }
            }

            // Returns the distance from the last lookup, between the link's connector and ptTwo.
            return dDis;
        }

        /// <summary>
        /// 复制一根管并设置为指定起止点
        /// </summary>
        public MEPCurve CreateDirectionMepCurve(MEPCurve mep, XYZ ptStart, XYZ ptEnd)
        {
            // CreateBound throws when the two points coincide, so the start and end must differ.
            Line lineNew = Line.CreateBound(ptStart, ptEnd);
            // Copying with a zero offset duplicates the element in place, with its type and
            // parameters. Its location is then replaced by the new line.
            MEPCurve mepNew = mep.Document.GetElement(ElementTransformUtils.CopyElement(mep.Document, mep.Id, XYZ.Zero).First()) as MEPCurve;
            (mepNew.Location as LocationCurve).Curve = lineNew;
            return mepNew;
        }

        /// <summary>
        /// 获取管径最小的管
        /// </summary>
        /// <param name="lstMep"></param>
        /// <returns></returns>
        public MEPCurve GetLessDiaMepCurve(List<MEPCurve> lstMep)
        {
            // A linear scan that keeps the first curve of the smallest diameter, because only a
            // strictly smaller one replaces it. An empty list returns null.
            MEPCurve leastMep = null;
            double temDia = double.MaxValue;

            foreach (MEPCurve mep in lstMep)
            {
                if (mep.Diameter < temDia)
                {
                    leastMep = mep;
                    temDia = mep.Diameter;
                }
            }
            return leastMep;
        }

        /// <summary>
        /// 计算点在平面上的投影点
        /// </summary>
        public static XYZ CalcProjPointByPlane(XYZ ptTest, Plane planeProj)
        {
            // Reflecting across the plane and averaging with the original point gives the foot of
            // the perpendicular. Example: for the plane z = 0 and the point (1,2,4), the mirror is
            // (1,2,−4) and the average is (1,2,0).
            return (Transform.CreateReflection(planeProj).OfPoint(ptTest) + ptTest) * 0.5;
        }

        /// <summary>
        /// 立管与水平管在交点处连接
        /// </summary>
        private void ConnectRiserAndHoriAtPoint(MEPCurve mepOne, MEPCurve mepTwo, Curve curveOne, Curve curveTwo, XYZ ptInter)
        {
            // The distances written to the out parameter are not used; the distances are measured
            // below from the connector origins.
            double dDis = 0;
            Connector conOne = GetNearPointConnector(mepOne, ptInter, out dDis);
            Connector conTwo = GetNearPointConnector(mepTwo, ptInter, out dDis);
            double dDisOne = conOne.Origin.DistanceTo(ptInter);
            double dDisTwo = conTwo.Origin.DistanceTo(ptInter);

            HYLine hyLineOne = new HYLine(curveOne as Line);
            HYLine hyLineTwo = new HYLine(curveTwo as Line);
            bool bOnOne = hyLineOne.IsPointOnLine(ptInter);
            bool bOnTwo = hyLineTwo.IsPointOnLine(ptInter);

            // Neither curve reaches the point, so both are extended to it and joined with an
            // elbow.
            if (!bOnOne && !bOnTwo)
            {
                ConnectTwoMepWithElbowAtPoint(mepOne, mepTwo, ptInter);
                return;
            }

            // The point lies on exactly one curve. If it lies more than m_dOffSet from that
            // curve's end, the curve is split for a tee. If not, an elbow is enough.
            if (bOnOne && !bOnTwo || !bOnOne && bOnTwo)
            {
                if (bOnOne && dDisOne > m_dOffSet || bOnTwo && dDisTwo > m_dOffSet)
                {
                    MEPCurve mepMain = null;
                    MEPCurve mepBranch = null;
                    if (bOnOne)
                    {
                        mepMain = mepOne;
                        mepBranch = mepTwo;
                    }
                    else
                    {
                        mepMain = mepTwo;
                        mepBranch = mepOne;
                    }

                    // Both curves are cast to Pipe before the call; TeeConnectForBranch itself
                    // takes MEPCurve.
                    TeeConnectForBranch(mepBranch as Pipe, mepMain as Pipe, ptInter);
                    return;
                }

                ConnectTwoMepWithElbowAtPoint(mepOne, mepTwo, ptInter);
                return;
            }

            // The point lies on both curves. Near both ends it gets an elbow, inside both curves
            // it gets a cross, and inside one curve it gets a tee.
            if (bOnOne && bOnTwo)
            {
                if (dDisOne < m_dOffSet && dDisTwo < m_dOffSet)
                {
                    ConnectTwoMepWithElbowAtPoint(mepOne, mepTwo, ptInter);
                    return;
                }

                // Both curves are split at the same point, and the cross joins the two pairs of
                // halves.
                if (dDisOne > m_dOffSet && dDisTwo > m_dOffSet)
                {
                    List<Connector> lstSplitOne = new List<Connector>();
                    List<Connector> lstSplitTwo = new List<Connector>();
                    MEPCurve mepOneSplitA = null;
                    MEPCurve mepOneSplitB = null;
                    MEPCurve mepTwoSplitA = null;
                    MEPCurve mepTwoSplitB = null;
                    List<Connector> lstRefOne = GetRefCons(mepOne);
                    List<Connector> lstRefTwo = GetRefCons(mepTwo);
                    HYDuctConnect.SplitMepAtPoint(mepOne, ptInter, lstSplitOne, ref mepOneSplitA, ref mepOneSplitB);
                    HYDuctConnect.SplitMepAtPoint(mepTwo, ptInter, lstSplitTwo, ref mepTwoSplitA, ref mepTwoSplitB);
                    // The cross is made only when both splits returned two connectors. Otherwise
                    // the curves stay split with no fitting.
                    if (lstSplitTwo.Count == 2 && lstSplitOne.Count == 2)
                    {
                        m_doc.Create.NewCrossFitting(lstSplitOne.First(), lstSplitOne.Last(), lstSplitTwo.First(), lstSplitTwo.Last());
                        HYDuctConnect.ConnectToNewMep(lstRefOne, mepOneSplitA);
                        HYDuctConnect.ConnectToNewMep(lstRefTwo, mepTwoSplitA);
                        return;
                    }
                }
                else if (dDisOne > m_dOffSet && dDisTwo < m_dOffSet || dDisOne < m_dOffSet && dDisTwo > m_dOffSet)
                {
                    MEPCurve mepMain = null;
                    MEPCurve mepBranch = null;
                    // The curve whose end is near the point is the branch; the other curve is
                    // split as the run.
                    if (dDisTwo < m_dOffSet)
                    {
                        mepMain = mepOne;
                        mepBranch = mepTwo;
                    }
                    else if (dDisOne < m_dOffSet)
                    {
                        mepMain = mepTwo;
                        mepBranch = mepOne;
                    }

                    TeeConnectForBranch(mepBranch, mepMain, ptInter);
                }
            }
        }

        /// <summary>
        /// 打断主管并用三通连接分支管
        /// </summary>
        private void TeeConnectForBranch(MEPCurve mepBranch, MEPCurve mepMain, XYZ ptInter)
        {
            // Neighbours of the run curve are recorded before splitting so they can be reattached
            // to its first piece.
            MEPCurve mepSplitOne = null;
            MEPCurve mepSplitTwo = null;
            List<Connector> lstRefCons = GetRefCons(mepMain);
            List<Connector> lstSplitCons = new List<Connector>();
            // When the split fails, nothing else happens: the branch is not extended and no tee is
            // made.
            if (HYDuctConnect.SplitMepAtPoint(mepMain, ptInter, lstSplitCons, ref mepSplitOne, ref mepSplitTwo))
            {
                // The branch is stretched to the split point so that its end connector sits where
                // the tee's branch opening will be.
                ExtendMepToPoint(ptInter, ref mepBranch);
                double dDis = 0;
                Connector conBranch = GetNearPointConnector(mepBranch, ptInter, out dDis);
                if (conBranch != null)
                {
                    m_doc.Create.NewTeeFitting(lstSplitCons.First(), lstSplitCons.Last(), conBranch);
                    HYDuctConnect.ConnectToNewMep(lstRefCons, mepSplitOne);
                }
            }
        }

        /// <summary>
        /// 将管延伸到指定点
        /// </summary>
        public static void ExtendMepToPoint(XYZ ptInter, ref MEPCurve mepNotSplit)
        {
            // The end farther from the target is kept and the nearer end moves onto it. Example:
            // for ends (0,0,0) and (10,0,0) and a target of (12,0,0), end 0 is farther (12 against
            // 2), so the new line runs from 0 to 12. The ref parameter is never reassigned.
            LocationCurve lc = mepNotSplit.Location as LocationCurve;
            XYZ ptStart = null;
            XYZ ptEnd = null;
            XYZ ptZero = lc.Curve.GetEndPoint(0);
            XYZ ptOne = lc.Curve.GetEndPoint(1);

            if (ptZero.DistanceTo(ptInter) > ptOne.DistanceTo(ptInter))
            {
                ptStart = ptZero;
                ptEnd = ptInter;
            }
            else
            {
                ptStart = ptOne;
                ptEnd = ptInter;
            }

            // SetMepLocation keeps the curve's original direction, so end 0 stays at the same
            // side.
            SetMepLocation(mepNotSplit, ptStart, ptEnd);
        }

        /// <summary>
        /// 两根管延伸到交点后用弯头连接
        /// </summary>
        private void ConnectTwoMepWithElbowAtPoint(MEPCurve mepOne, MEPCurve mepTwo, XYZ ptInter)
        {
            // The connectors nearest the point are the ends that will meet.
            double dDis = 0;
            Connector conOne = GetNearPointConnector(mepOne, ptInter, out dDis);
            Connector conTwo = GetNearPointConnector(mepTwo, ptInter, out dDis);
            // Goes ahead when at least one of the two connectors is free.
            if (!conOne.IsConnected || !conTwo.IsConnected)
            {
                // Each curve's chosen end is moved onto the point and its opposite end is kept.
                ChangePipeLocation(mepOne, ptInter, conOne);
                ChangePipeLocation(mepTwo, ptInter, conTwo);

                // Looked up again because the locations just changed.
                conOne = GetNearPointConnector(mepOne, ptInter, out dDis);
                conTwo = GetNearPointConnector(mepTwo, ptInter, out dDis);
                m_doc.Create.NewElbowFitting(conOne, conTwo);
            }
        }

        /// <summary>
        /// 修改管的位置，使其一端到达指定点
        /// </summary>
        public static void ChangePipeLocation(MEPCurve pipeF, XYZ ptInter, Connector connF)
        {
            // The opposite end is the first connector with a different Id; for a two-ended curve
            // that is the other end.
            Connector conOther = GetOtherCon(pipeF, connF);
            // The opposite end stays in place and the curve now ends at ptInter.
            SetMepLocation(pipeF, conOther.Origin, ptInter);
        }

        /// <summary>
        /// 设置管的定位线，保持原有方向
        /// </summary>
        private static void SetMepLocation(MEPCurve mep, XYZ ptStart, XYZ ptEnd)
        {
            // The current direction runs from end 0 to end 1.
            LocationCurve lc = mep.Location as LocationCurve;
            XYZ ptOrigin = lc.Curve.GetEndPoint(0);
            XYZ vecDir = (lc.Curve.GetEndPoint(1) - ptOrigin).Normalize();
            // If start-to-end roughly matches that direction, within m_dAngleOffSet, the points
            // are used in that order. Otherwise they are swapped, so end 0 does not flip to the
            // other side.
            if ((ptEnd - ptStart).Normalize().IsAlmostEqualTo(vecDir, m_dAngleOffSet))
            {
                lc.Curve = Line.CreateBound(ptStart, ptEnd);
            }
            else
            {
                lc.Curve = Line.CreateBound(ptEnd, ptStart);
            }
        }

        /// <summary>
        /// 两根有高差的水平管按角度用弯头连接
        /// </summary>
        public static bool ConnectMepElbowFittingForAngle(List<MEPCurve> lstMepCv, double dTeeAngle, Document doc, bool bCreateHoriMep = false)
        {
            // Any exception during the build becomes false. Changes already made remain for the
            // caller's transaction to keep or undo.
            try
            {
                MEPCurve mepFirst = lstMepCv.First();
                MEPCurve mepLast = lstMepCv.Last();
                XYZ ptInter = null;
                double dOffset = 0;
                // Needs two curves that are not vertical, that differ in height or slope, and
                // whose lines cross in plan.
                if (!(IsHoriMepCurve(mepFirst) && IsHoriMepCurve(mepLast) && IsTwoPipeHasLevelOffset(lstMepCv, out dOffset) && IsTwoPipeIntersection(lstMepCv, out ptInter)))
                {
                    return false;
                }

                // Curve one stays where it is. Curve two is shortened, and the slope rises or
                // falls from its end to curve one's height.
                MEPCurve mepFixed = lstMepCv[0];
                MEPCurve mepMove = lstMepCv[1];
                if (mepFixed == null || mepMove == null)
                {
                    return false;
                }

                // The fixed curve's height is taken from its start point.
                XYZ ptFixed = (mepFixed.Location as LocationCurve).Curve.GetEndPoint(0);
                LocationCurve lcMove = mepMove.Location as LocationCurve;
                XYZ ptMoveStart = lcMove.Curve.GetEndPoint(0);
                XYZ ptMoveEnd = lcMove.Curve.GetEndPoint(1);
                XYZ vecMove = (ptMoveEnd - ptMoveStart).Normalize();
                // ptInter comes from IsTwoPipeIntersection, whose lines lie in the z = 0 plane. It
                // is lifted here to the moving curve's height.
                XYZ ptProject = new XYZ(ptInter.X, ptInter.Y, ptMoveStart.Z);

                XYZ ptMoveFar = null;
                // The moving curve's end farther from the crossing is kept as its anchor.
                if (ptMoveStart.DistanceTo(ptProject) > ptMoveEnd.DistanceTo(ptProject))
                {
                    ptMoveFar = ptMoveStart;
                }
                else
                {
                    ptMoveFar = ptMoveEnd;
                }

                XYZ vecFar = (ptMoveFar - ptProject).Normalize();
                // ptStart and ptEnd are the vertical drop at the crossing, from the moving curve's
                // height to the fixed curve's height.
                XYZ ptStart = new XYZ(ptInter.X, ptInter.Y, ptMoveStart.Z);
                XYZ ptEnd = new XYZ(ptInter.X, ptInter.Y, ptFixed.Z);

                // The slope's run is tan(90° − angle) times the height. Example: 45° with a 3 ft
                // drop moves 3 ft along the moving curve; 90° moves 0 and gives a vertical piece.
                double dAngle = Math.PI / 2 - dTeeAngle;
                double dHeight = ptStart.DistanceTo(ptEnd);
                double dShift = Math.Tan(dAngle) * dHeight;
                XYZ ptShift = ptProject + vecFar.Multiply(dShift);
                XYZ vecCheck = (ptMoveFar - ptShift).Normalize();
                // A run that passes the far end would turn the direction around, so the method
                // returns false before any change is made.
                if (!vecFar.IsAlmostEqualTo(vecCheck))
                {
                    return false;
                }

                // The moving curve is re-laid from the shifted point to its far end, keeping its
                // original direction.
                if (vecCheck.IsAlmostEqualTo(vecMove, 0.001))
                {
                    lcMove.Curve = Line.CreateBound(ptShift, ptMoveFar);
                }
                else
                {
                    lcMove.Curve = Line.CreateBound(ptMoveFar, ptShift);
                }

                Line lineSlope = Line.CreateBound(ptStart, ptEnd);
                // This repeats the check above, which passed, so the slope runs from ptShift to
                // ptEnd.
                if (vecFar.IsAlmostEqualTo(vecCheck))
                {
                    lineSlope = Line.CreateBound(ptShift, ptEnd);
                    ptStart = ptShift;
                }

                // The slope piece is a copy of the moving curve, first laid horizontally from
                // ptEnd along vecFar at the copy's own length.
                MEPCurve mepSlope = doc.GetElement(ElementTransformUtils.CopyElement(doc, mepMove.Id, XYZ.Zero).First()) as MEPCurve;
                LocationCurve lcSlope = mepSlope.Location as LocationCurve;
                lcSlope.Curve = Line.CreateBound(ptEnd, ptEnd + vecFar.Multiply(lcSlope.Curve.Length));

                // vecUp points vertically from the fixed height toward the moving height.
                XYZ vecUp = (ptProject - ptEnd).Normalize();
                // Turning the horizontal copy 90° about the vertical gives a horizontal axis
                // across the run. The element is then rotated about that axis by the angle from
                // vecFar to vecUp.
                Transform transRotate = Transform.CreateRotationAtPoint(vecUp, Math.PI / 2, ptEnd);
                Line lineAxis = lcSlope.Curve.CreateTransformed(transRotate) as Line;
                double dRotate = vecFar.AngleOnPlaneTo(vecUp, lineAxis.Direction);
                ElementTransformUtils.RotateElement(doc, mepSlope.Id, lineAxis, dRotate);
                // After the rotation the copy takes its final sloped line.
                lcSlope.Curve = lineSlope;

                Connector conHoriStart = null;
                Connector conHoriEnd = null;
                if (bCreateHoriMep)
                {
                    HYPiping<MEPCurve> hyPiping = new HYPiping<MEPCurve>(mepFixed);
                    // The stub length is the sum of the two section sizes plus 200 mm. Example:
                    // sizes of 100 and 100 mm give 400 mm, raised to 500 mm for a duct. Sizes of
                    // 300 and 100 mm give 600 mm, doubled to 1200 mm for a cable tray, with a 1000
                    // mm minimum.
                    double dHoriLength = hyPiping.GetWeightOrDiameter() + hyPiping.GetHeightOrDiameter() + Assist.AssistFunc.mmToFeet(200.0);
                    double dMinLength = Assist.AssistFunc.mmToFeet(1000.0);
                    if (mepFixed is Autodesk.Revit.DB.Mechanical.Duct)
                    {
                        if (dHoriLength < dMinLength / 2)
                        {
                            dHoriLength = dMinLength / 2;
                        }
                    }
                    else if (mepFixed is Autodesk.Revit.DB.Electrical.CableTray)
                    {
                        dHoriLength *= 2;
                        if (dHoriLength < dMinLength)
                        {
                            dHoriLength = dMinLength;
                        }
                    }

                    // The stub, a copy of the moving curve, lies at the fixed height from the
                    // crossing along vecFar.
                    MEPCurve mepHori = doc.GetElement(ElementTransformUtils.CopyElement(doc, mepMove.Id, XYZ.Zero).First()) as MEPCurve;
                    LocationCurve lcHori = mepHori.Location as LocationCurve;
                    XYZ ptHoriStart = ptEnd;
                    XYZ ptHoriEnd = ptEnd + vecFar.Multiply(dHoriLength);
                    lcHori.Curve = Line.CreateBound(ptHoriStart, ptHoriEnd);

                    // The slope's upper end moves out by the stub length so the slope starts where
                    // the stub ends. The moving curve is trimmed to that new start.
                    ptStart += vecFar.Multiply(dHoriLength);
                    lcSlope.Curve = Line.CreateBound(ptStart, ptHoriEnd);
                    // The trimmed moving curve keeps its original direction.
                    if ((ptMoveFar - ptStart).Normalize().IsAlmostEqualTo(vecMove, 0.001))
                    {
                        lcMove.Curve = Line.CreateBound(ptStart, ptMoveFar);
                    }
                    else
                    {
                        lcMove.Curve = Line.CreateBound(ptMoveFar, ptStart);
                    }

                    double dHoriDis = 0;
                    conHoriStart = GetNearPointConnector(mepHori, ptHoriStart, out dHoriDis);
                    conHoriEnd = GetNearPointConnector(mepHori, ptHoriEnd, out dHoriDis);
                }

                double dDis = 0;
                // Connectors are looked up at the final points after every location change.
                Connector conSlopeStart = GetNearPointConnector(mepSlope, ptStart, out dDis);
                Connector conSlopeEnd = GetNearPointConnector(mepSlope, ptEnd, out dDis);
                Connector conMove = GetNearPointConnector(mepMove, ptStart, out dDis);
                if (conMove != null && conSlopeStart != null)
                {
                    // The elbow joins the moving curve's end with the slope's upper end.
                    doc.Create.NewElbowFitting(conMove, conSlopeStart);
                }

                if (conSlopeEnd != null)
                {
                    // Without a horizontal stub, the slope's end meets the fixed pipe directly.
                    if (bCreateHoriMep)
                    {
                        doc.Create.NewElbowFitting(conSlopeEnd, conHoriEnd);
                    }

                    // The fixed curve's connector is chosen nearest the crossing at the fixed
                    // height.
                    XYZ ptFixedInter = new XYZ(ptInter.X, ptInter.Y, ptFixed.Z);
                    Connector conFixed = GetNearPointConnector(mepFixed, ptFixedInter, out dDis);
                    // With a stub, the fixed curve joins the stub's start; otherwise it joins the
                    // slope's lower end.
                    doc.Create.NewElbowFitting(conFixed, conHoriStart ?? conSlopeEnd);
                }
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 两根平行管按角度用两个弯头连接
        /// </summary>
        public static bool ConnectMepEblowFittingForAngle(List<MEPCurve> lstMepCv, double dEblowAngle, Document doc)
        {
            try
            {
                // Only the first and last curves of the list are used.
                MEPCurve mepFirst = lstMepCv.First();
                MEPCurve mepLast = lstMepCv.Last();
                HYPiping<MEPCurve> hyPipingFirst = new HYPiping<MEPCurve>(mepFirst);
                HYPiping<MEPCurve> hyPipingLast = new HYPiping<MEPCurve>(mepLast);

                // The shorter curve receives the slope piece and the longer one is trimmed. With
                // equal lengths the first curve counts as the short one.
                MEPCurve mepShort = mepFirst;
                MEPCurve mepLong = mepLast;
                if (hyPipingFirst.GetLocationCurve().Length > hyPipingLast.GetLocationCurve().Length)
                {
                    mepShort = mepLast;
                    mepLong = mepFirst;
                }

                IList<Connector> lstCons = hyPipingFirst.GetAppropriateConnector(hyPipingLast.Piping);
                // ptMid, between the two connectors the wrapper returns, is the reference for
                // choosing which ends are joined.
                XYZ ptMid = (lstCons[0].Origin + lstCons[1].Origin) / 2;

                XYZ ptNear = null;
                XYZ ptProject = null;
                LocationCurve lcShort = mepShort.Location as LocationCurve;
                // lcLong is set to match mepLong using the same length comparison.
                LocationCurve lcLong = mepLast.Location as LocationCurve;
                if (hyPipingFirst.GetLocationCurve().Length > hyPipingLast.GetLocationCurve().Length)
                {
                    lcLong = mepFirst.Location as LocationCurve;
                }

                XYZ ptShortStart = lcShort.Curve.GetEndPoint(0);
                XYZ ptShortEnd = lcShort.Curve.GetEndPoint(1);
                double dDisStart = ptShortStart.DistanceTo(ptMid);
                double dDisEnd = ptShortEnd.DistanceTo(ptMid);
                // The short curve's end nearer ptMid is ptNear. ptProject is its projection onto
                // the long curve's line.
                if (dDisStart > dDisEnd)
                {
                    ptNear = ptShortEnd;
                    ptProject = hyPipingLast.GetLineProject(ptNear);
                    if (hyPipingFirst.GetLocationCurve().Length > hyPipingLast.GetLocationCurve().Length)
                    {
                        ptProject = hyPipingFirst.GetLineProject(ptNear);
                    }
                }
                else
                {
                    ptNear = ptShortStart;
                    ptProject = hyPipingLast.GetLineProject(ptNear);
                    if (hyPipingFirst.GetLocationCurve().Length > hyPipingLast.GetLocationCurve().Length)
                    {
                        ptProject = hyPipingFirst.GetLineProject(ptNear);
                    }
                }

                // The long curve's point returned by GetDistancePoint from ptProject is the far
                // anchor kept while the curve is trimmed.
                XYZ ptLongDistant = hyPipingLast.GetDistancePoint(ptProject);
                if (hyPipingFirst.GetLocationCurve().Length > hyPipingLast.GetLocationCurve().Length)
                {
                    ptLongDistant = hyPipingFirst.GetDistancePoint(ptProject);
                }

                XYZ ptBase = ptProject;
                XYZ vecLong = (ptLongDistant - ptBase).Normalize();
                XYZ vecProject = (ptProject - ptNear).Normalize();

                // The slope meets the long curve tan(90° − angle) times the gap past ptProject.
                // Example: 45° with a 2 ft gap gives 2 ft; 90° gives 0, a straight perpendicular
                // link.
                double dAngle = Math.PI / 2 - dEblowAngle;
                double dDistance = ptNear.DistanceTo(ptProject);
                double dShift = Math.Tan(dAngle) * dDistance;
                XYZ ptShift = ptBase + vecLong.Multiply(dShift);
                XYZ vecCheck = (ptLongDistant - ptShift).Normalize();
                // A shift that passes the far anchor reverses the direction, so false is returned
                // before anything is created.
                if (!vecLong.IsAlmostEqualTo(vecCheck))
                {
                    return false;
                }

                // The slope piece is a copy of the short curve, first laid from ptNear along
                // vecLong.
                MEPCurve mepSlope = doc.GetElement(ElementTransformUtils.CopyElement(doc, mepShort.Id, XYZ.Zero).First()) as MEPCurve;
                LocationCurve lcSlope = mepSlope.Location as LocationCurve;
                lcSlope.Curve = Line.CreateBound(ptNear, ptNear + vecLong.Multiply(lcSlope.Curve.Length));

                XYZ vecToProject = (ptProject - ptNear).Normalize();
                // The axis is perpendicular to both the long direction and the gap. Rotating by
                // the angle from vecLong to the gap direction turns the copy toward the long
                // curve.
                XYZ vecAxis = vecLong.CrossProduct(vecProject);
                Line lineAxis = Line.CreateBound(ptNear, ptNear + vecAxis.Multiply(0.5));
                double dRotate = vecLong.AngleOnPlaneTo(vecToProject, lineAxis.Direction);
                ElementTransformUtils.RotateElement(doc, mepSlope.Id, lineAxis, dRotate);
                // The copy's final line runs from the shifted point on the long curve back to
                // ptNear.
                lcSlope.Curve = Line.CreateBound(ptShift, ptNear);

                XYZ ptLongStart = lcLong.Curve.GetEndPoint(0);
                XYZ vecLongCurve = (lcLong.Curve.GetEndPoint(1) - ptLongStart).Normalize();
                XYZ vecShiftToDistant = (ptShift - ptLongDistant).Normalize();
                // The long curve is trimmed to start at the shifted point and keeps its original
                // direction.
                if (vecLongCurve.IsAlmostEqualTo(vecShiftToDistant, 0.001))
                {
                    lcLong.Curve = Line.CreateBound(ptLongDistant, ptShift);
                }
                else
                {
                    lcLong.Curve = Line.CreateBound(ptShift, ptLongDistant);
                }

                // Regenerating first makes the connector positions below reflect the new
                // locations.
                doc.Regenerate();

                double dDis = 0;
                // The ends nearest ptMid on the short and long curves are joined to the slope ends
                // nearest them.
                Connector conShort = GetNearPointConnector(mepShort, ptMid, out dDis);
                Connector conLong = GetNearPointConnector(mepLong, ptMid, out dDis);
                Connector conSlopeLong = GetNearPointConnector(mepSlope, conLong.Origin, out dDis);
                Connector conSlopeShort = GetNearPointConnector(mepSlope, conShort.Origin, out dDis);
                if (conSlopeLong != null && conLong != null)
                {
                    doc.Create.NewElbowFitting(conSlopeLong, conLong);
                }

                if (conShort != null && conSlopeShort != null)
                {
                    doc.Create.NewElbowFitting(conSlopeShort, conShort);
                }

                // Regenerates again so that the two new elbows are in place before returning.
                doc.Regenerate();
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 处理两根相交的管
        /// </summary>
        public bool DealTwoIntersectionPipe()
        {
            MEPCurve mepA = m_lstPipe.First();
            MEPCurve mepB = m_lstPipe.Last();
            // Collinear curves are left to the collinear strategies.
            if (IsTwoPipeOnSameLine(new List<MEPCurve>() { mepA, mepB }))
            {
                return false;
            }

            // Clones are used, so the later geometry calls cannot change the elements' own curves.
            Line lineA = (mepA.Location as LocationCurve).Curve.Clone() as Line;
            Line lineB = (mepB.Location as LocationCurve).Curve.Clone() as Line;
            HYLine hyLineA = new HYLine(lineA);
            HYLine hyLineB = new HYLine(lineB);
            // Gives null when the lines do not meet within 0.001, for example for skew lines at
            // different heights.
            XYZ ptInter = hyLineA.IntersectionPoint(lineB, 0.001);
            if (ptInter == null)
            {
                return false;
            }

            // When HYLine reports the point on both curves' extensions, neither curve reaches it,
            // and the case is left to later strategies.
            if (hyLineA.IsPointOnLineExtension(ptInter) && hyLineB.IsPointOnLineExtension(ptInter))
            {
                return false;
            }

            // Perpendicular curves go to NewSomeConnect. Its result overwrites m_bHasDone, so a
            // failure here also clears a flag set earlier.
            if (hyLineA.IsVertical(hyLineB.Line))
            {
                if (new HYPipeConnect().NewSomeConnect(new List<Pipe>() { mepA as Pipe, mepB as Pipe }))
                {
                    return m_bHasDone = true;
                }

                return m_bHasDone = false;
            }

            // The general angled case runs only if no earlier step claimed the pair.
            if (!m_bHasDone)
            {
                m_bHasDone = true;

                MEPCurve mepBranch = null;
                MEPCurve mepMain = null;
                XYZ ptSplit = ptInter;
                // The run is the curve that contains the point away from its ends, within 1e-6;
                // the other curve becomes the branch.
                if (hyLineA.IsPointOnLine(ptInter) && !hyLineA.IsNearEndPoint(ptInter, 1e-6))
                {
                    mepBranch = mepB;
                    mepMain = mepA;
                }
                else if (hyLineB.IsPointOnLine(ptInter) && !hyLineB.IsNearEndPoint(ptInter, 1e-6))
                {
                    mepBranch = mepA;
                    mepMain = mepB;
                }

                // The branch's end farther from the crossing is kept, and the other end is moved
                // onto the crossing.
                LocationCurve lcBranch = mepBranch.Location as LocationCurve;
                double dDisStart = ptInter.DistanceTo(lcBranch.Curve.GetEndPoint(0));
                double dDisEnd = ptInter.DistanceTo(lcBranch.Curve.GetEndPoint(1));
                XYZ ptFar = null;
                if (dDisStart < dDisEnd)
                {
                    ptFar = lcBranch.Curve.GetEndPoint(1);
                }
                else
                {
                    ptFar = lcBranch.Curve.GetEndPoint(0);
                }

                // 将分支管延伸到交点
                XYZ vecBranch = (lcBranch.Curve as Line).Direction.Normalize();
                XYZ vecToInter = Line.CreateBound(ptFar, ptInter).Direction.Normalize();
                if (vecBranch.IsAlmostEqualTo(vecToInter))
                {
                    lcBranch.Curve = Line.CreateBound(ptFar, ptInter);
                }
                else
                {
                    lcBranch.Curve = Line.CreateBound(ptInter, ptFar);
                }

                // 复制一个与主管垂直的辅助管用于创建三通
                MEPCurve mepAux = m_doc.GetElement(ElementTransformUtils.CopyElement(m_doc, mepBranch.Id, XYZ.Zero).First()) as MEPCurve;
                Line lineMain = (mepMain.Location as LocationCurve).Curve as Line;
                // The double cross product (m × b) × m equals b − m(m·b). That is the part of the
                // branch direction at right angles to the run, and it sets the temporary piece's
                // direction.
                XYZ vecPerp = lineMain.Direction.Normalize().CrossProduct(vecToInter).CrossProduct(lineMain.Direction.Normalize());
                Line lineAux = null;
                double dDot = vecPerp.DotProduct(vecToInter);
                double dConAngle = 0;
                if (dDot > Math.PI / 2)
                {
                    // The temporary piece is 10 internal units long and starts at the crossing.
                    lineAux = Line.CreateBound(ptInter, ptInter.Add(vecPerp.Multiply(10)));
                }
                else
                {
                    lineAux = Line.CreateBound(ptInter, ptInter.Add(vecPerp.Negate().Multiply(10)));
                }

                // dConAngle is the angle between the temporary direction and the branch direction,
                // less 90°. It is the correction later written to the tee's branch connector.
                dConAngle = Math.Acos(lineAux.Direction.Normalize().DotProduct(vecToInter)) - Math.PI / 2;
                (mepAux.Location as LocationCurve).Curve = lineAux;

                List<Connector> lstRefCons = GetRefCons(mepMain);
                List<Connector> lstSplitCons = new List<Connector>();
                MEPCurve mepSplitOne = null;
                MEPCurve mepSplitTwo = null;
                // The run is split at the crossing. If the split fails, nothing else is made and
                // the method ends with false.
                if (HYDuctConnect.SplitMepAtPoint(mepMain, ptSplit, lstSplitCons, ref mepSplitOne, ref mepSplitTwo))
                {
                    double dDis;
                    Connector conBranch = GetNearPointConnector(mepBranch, ptSplit, out dDis);
                    Connector conAux = GetNearPointConnector(mepAux, ptSplit, out dDis);
                    if (conBranch != null && conAux != null)
                    {
                        // The tee is made against the temporary piece. That piece's attached
                        // connector, which is the tee's branch opening, is recorded before the
                        // piece is deleted.
                        m_doc.Create.NewTeeFitting(lstSplitCons.First(), lstSplitCons.Last(), conAux);
                        List<Connector> lstAuxRefs = GetRefCons(mepAux);
                        RevitDocumentExtension.DeleteElement(m_doc, mepAux);

                        // 调整三通分支角度，取离分支管更近的方向
                        HYLine hyLineBranch = new HYLine(Line.CreateBound(ptFar, ptInter));
                        // Both candidate angles are applied in turn, with a regeneration after
                        // each. The distance from the moved opening to the branch line is measured
                        // for each.
                        lstAuxRefs.First().Angle = dConAngle;
                        m_doc.Regenerate();
                        XYZ ptTeeOne = lstAuxRefs.First().Origin;
                        double dDisOne = hyLineBranch.GetProject(ptTeeOne).DistanceTo(ptTeeOne);

                        lstAuxRefs.First().Angle = Math.PI - dConAngle;
                        m_doc.Regenerate();
                        XYZ ptTeeTwo = lstAuxRefs.First().Origin;
                        double dDisTwo = hyLineBranch.GetProject(ptTeeTwo).DistanceTo(ptTeeTwo);

                        // The angle that brings the opening closer to the branch line is kept, and
                        // the branch is connected to it.
                        if (dDisOne < dDisTwo)
                        {
                            lstAuxRefs.First().Angle = dConAngle;
                            conBranch.ConnectTo(lstAuxRefs.First());
                        }
                        else
                        {
                            lstAuxRefs.First().Angle = Math.PI - dConAngle;
                            conBranch.ConnectTo(lstAuxRefs.First());
                        }

                        // The run's old neighbours are reattached to its first piece.
                        HYDuctConnect.ConnectToNewMep(lstRefCons, mepSplitOne);
                        return true;
                    }

                    return false;
                }
            }

            return false;
        }

        /// <summary>
        /// 处理倾斜管
        /// </summary>
        public bool DealTwoInclinedPipe()
        {
            MEPCurve mepA = m_lstPipe.First();
            MEPCurve mepB = m_lstPipe.Last();
            XYZ ptInter = null;
            // Collinear curves are handled elsewhere.
            if (IsTwoPipeOnSameLine(new List<MEPCurve>() { mepA, mepB }))
            {
                return false;
            }

            Line lineA = (mepA.Location as LocationCurve).Curve.Clone() as Line;
            Line lineB = (mepB.Location as LocationCurve).Curve.Clone() as Line;
            // Null when the lines do not meet in 3D within 0.001; a non-null result picks the
            // direct-elbow path further down.
            XYZ ptLineInter = new HYLine(lineA).IntersectionPoint(lineB, 0.001);

            if (!m_bHasDone)
            {
                // The main path needs a sloped curve and a crossing in plan.
                if (IsPipeHasOBBForZ(mepA) || IsPipeHasOBBForZ(mepB))
                {
                    if (IsTwoPipeIntersection(m_lstPipe, out ptInter))
                    {
                        m_bHasDone = true;
                        MEPCurve mepC = null;

                        // GetSplitMepCurve returns the curve to split at the crossing and may set
                        // mepC to the other curve.
                        MEPCurve mepCurveSplit = HYDuctConnect.GetSplitMepCurve(m_lstPipe, ptInter, ref mepC);
                        if (mepCurveSplit != null)
                        {
                            Curve mepALocationLine = (mepA.Location as LocationCurve).Curve.Clone();
                            Curve mepBLocationLine = (mepB.Location as LocationCurve).Curve.Clone();

                            // The segment between the two start points serves the coplanarity test
                            // below.
                            Line lineNewCurveOne = Line.CreateBound(mepALocationLine.GetEndPoint(0), mepBLocationLine.GetEndPoint(0));

                            Line lineACopy = mepALocationLine as Line;
                            Line lineBCopy = mepBLocationLine as Line;

                            // 判断两根管是否共面
                            XYZ vecNormal = lineACopy.Direction.CrossProduct(lineBCopy.Direction);
                            double dPlaneDistance = double.MaxValue;
                            if (!vecNormal.IsZeroLength())
                            {
                                dPlaneDistance = Math.Abs(vecNormal.DotProduct(lineNewCurveOne.Direction)) / vecNormal.GetLength();
                            }

                            // Coplanar curves get a tee through NewTeeFitting. Any split curve
                            // found by GetPointOnPipe is added as a third entry; with fewer than
                            // three entries NewTeeFitting throws.
                            if (dPlaneDistance < 0.002)
                            {
                                HYPiping<Pipe> HYPipeA = new HYPiping<Pipe>(mepA as Pipe);
                                HYPiping<Pipe> HYPipeB = new HYPiping<Pipe>(mepB as Pipe);

                                IList<Pipe> Pipes = new List<Pipe>();
                                Pipes.Add(HYPipeA.Piping);
                                Pipes.Add(HYPipeB.Piping);
                                Pipe SplitPipe = HYPipeConnect.GetPointOnPipe(Pipes);
                                if (SplitPipe != null)
                                {
                                    Pipes.Add(SplitPipe);
                                }

                                NewTeeFitting(ref Pipes, true);
                                return true;
                            }

                            // No second curve was given back, so the two curves are bridged at the
                            // plan crossing, each at its own start height.
                            if (mepC == null)
                            {
                                Curve mepALocationCurve = (mepA.Location as LocationCurve).Curve;
                                Curve mepBLocationCurve = (mepB.Location as LocationCurve).Curve;

                                double dAZ = mepALocationCurve.GetEndPoint(0).Z;
                                double dBZ = mepBLocationCurve.GetEndPoint(0).Z;

                                XYZ pt = new XYZ(ptInter.X, ptInter.Y, dAZ);
                                XYZ pt2 = new XYZ(ptInter.X, ptInter.Y, dBZ);

                                // 连接两个管
                                LineTwoMepCurveOffsetElbowConnect(mepA, mepB, pt, pt2);

                                return true;
                            }

                            Curve mepCurveC = (mepC.Location as LocationCurve).Curve;
                            XYZ pointC = mepCurveC.GetEndPoint(0);
                            XYZ pointD = mepCurveC.GetEndPoint(1);

                            // A vertical line through the plan crossing meets the curve to split
                            // at pointSplit, the tee's position.
                            Line lineVertical = Line.CreateUnbound(ptInter, new XYZ(0, 0, 1));
                            lineVertical.MakeUnbound();
                            Line lineCUnbound = mepCurveC.Clone() as Line;
                            lineCUnbound.MakeUnbound();
                            Line lineSplit = (mepCurveSplit.Location as LocationCurve).Curve.Clone() as Line;

                            IntersectionResultArray resultArray;
                            lineVertical.Intersect(lineSplit, out resultArray);
                            if (resultArray == null || resultArray.Size != 1)
                            {
                                return false;
                            }

                            XYZ pointSplit = resultArray[0].XYZPoint;
                            // pointE is the foot of pointSplit on mepC's line, and pointFar is
                            // mepC's end farther from pointSplit.
                            XYZ pointE = lineCUnbound.Project(pointSplit).XYZPoint;
                            XYZ pointFar = null;
                            if (pointC.DistanceTo(pointSplit) > pointD.DistanceTo(pointSplit))
                            {
                                pointFar = pointC;
                            }
                            else
                            {
                                pointFar = pointD;
                            }

                            // If pointFar and pointE coincide there is no room for the slope, and
                            // false is returned before any split.
                            if (pointFar.IsAlmostEqualTo(pointE))
                            {
                                return false;
                            }

                            Line LineBisector = Line.CreateBound(pointFar, pointE);

                            List<Connector> lstRefCons = GetRefCons(mepCurveSplit);
                            List<Connector> lstSplitCons = new List<Connector>();
                            MEPCurve mepSplitOne = null;
                            MEPCurve mepSplitTwo = null;
                            // If the split fails, false is returned before any piece is created.
                            if (!HYDuctConnect.SplitMepAtPoint(mepCurveSplit, pointSplit, lstSplitCons, ref mepSplitOne, ref mepSplitTwo))
                            {
                                return false;
                            }

                            XYZ ptSlopeStart = pointSplit;
                            XYZ ptSlopeEnd = pointE;
                            Line lineSlope = Line.CreateBound(ptSlopeStart, ptSlopeEnd);
                            HYLine hyLineBisector = new HYLine(LineBisector.Clone() as Line);

                            // 按设置角度旋转斜管，求与辅助线的交点
                            double dRotate = Math.PI / 2 - m_dAngle;
                            Line lineRotate = lineSlope.CreateTransformed(Transform.CreateRotationAtPoint(lineSplit.Direction, dRotate, ptSlopeStart)) as Line;
                            lineRotate.MakeUnbound();
                            // The turned slope is intersected with mepC's line, from its far end
                            // to pointE; the hit becomes the slope's upper end.
                            XYZ ptRotateInter = hyLineBisector.IntersectionPoint(lineRotate);
                            if (ptRotateInter != null)
                            {
                                pointE = ptRotateInter;
                                ptSlopeEnd = ptRotateInter;
                            }
                            else
                            {
                                // With no hit, the slope is turned the other way from its original
                                // position, and that hit is used.
                                lineRotate = lineSlope.CreateTransformed(Transform.CreateRotationAtPoint(lineSplit.Direction, -dRotate, ptSlopeStart)) as Line;
                                lineRotate.MakeUnbound();
                                ptRotateInter = hyLineBisector.IntersectionPoint(lineRotate);
                                pointE = ptRotateInter;
                                ptSlopeEnd = ptRotateInter;
                            }

                            // 复制一个辅助线
                            MEPCurve mepCurve = m_doc.GetElement(ElementTransformUtils.CopyElement(m_doc, mepC.Id, XYZ.Zero).First()) as MEPCurve;
                            (mepCurve.Location as LocationCurve).Curve = Line.CreateBound(ptSlopeStart, ptSlopeEnd);

                            if (pointFar.IsAlmostEqualTo(pointE))
                            {
                                return false;
                            }

                            // mepC is trimmed to run from its far end to the new pointE and keeps
                            // its original direction.
                            XYZ vecDir = Line.CreateBound(pointFar, pointE).Direction.Normalize();
                            XYZ vec = ((mepC.Location as LocationCurve).Curve.Clone() as Line).Direction.Normalize();

                            if (vecDir.IsAlmostEqualTo(vec))
                            {
                                (mepC.Location as LocationCurve).Curve = Line.CreateBound(pointFar, pointE);
                            }
                            else
                            {
                                (mepC.Location as LocationCurve).Curve = Line.CreateBound(pointE, pointFar);
                            }

                            // 调节成功之后，再创建对应连接关系
                            double dDis = 0;
                            // An elbow joins mepC to the slope's upper end, and a tee joins the
                            // split halves to its lower end.
                            Connector conA = GetNearPointConnector(mepCurve, pointE, out dDis);
                            Connector conB = GetNearPointConnector(mepCurve, pointSplit, out dDis);
                            Connector conC = GetNearPointConnector(mepC, pointSplit, out dDis);

                            FamilyInstance fiA = null;
                            FamilyInstance fiB = null;

                            if (conC != null && conA != null)
                            {
                                fiA = m_doc.Create.NewElbowFitting(conC, conA);
                            }

                            if (conB != null)
                            {
                                fiB = m_doc.Create.NewTeeFitting(lstSplitCons.First(), lstSplitCons.Last(), conB);
                                HYDuctConnect.ConnectToNewMep(lstRefCons, mepSplitOne);
                            }

                            // false is returned when the filter over the two new fittings reports
                            // an intersection with fiA; the fittings are kept either way.
                            ICollection<ElementId> collection = new List<ElementId>();
                            if (fiA != null && fiB != null)
                            {
                                collection.Add(fiA.Id);
                                collection.Add(fiB.Id);
                            }

                            FilteredElementCollector fec = new FilteredElementCollector(m_doc, collection);

                            ElementIntersectsElementFilter eief = new ElementIntersectsElementFilter(fiA);
                            if (fec.WherePasses(eief).Count() > 0)
                            {
                                return false;
                            }
                            return true;
                        }

                        // The lines meet in 3D, so the two curves can meet at one point.
                        if (ptLineInter != null)
                        {
                            Curve mepALocationCurve = (mepA.Location as LocationCurve).Curve;
                            Curve mepBLocationCurve = (mepB.Location as LocationCurve).Curve;

                            double dAZ = mepALocationCurve.GetEndPoint(0).Z;
                            double dBZ = mepBLocationCurve.GetEndPoint(0).Z;

                            XYZ pt = new XYZ(ptInter.X, ptInter.Y, dAZ);
                            XYZ pt2 = new XYZ(ptInter.X, ptInter.Y, dBZ);

                            // If either curve is sloped, the nearest connectors get a direct
                            // elbow; otherwise HandleVerticalSectionBoxAndCrossBox builds an
                            // angled link.
                            if (!HYRGeometry.Geometry.IsEqual(mepALocationCurve.GetEndPoint(0).Z, mepALocationCurve.GetEndPoint(1).Z, 0.001) 
                                || !HYRGeometry.Geometry.IsEqual(mepBLocationCurve.GetEndPoint(0).Z, mepBLocationCurve.GetEndPoint(1).Z, 0.001))
                            {
                                double dTeeDis = 0;

                                Connector conA = GetNearPointConnector(mepA, ptInter, out dTeeDis);
                                Connector conB = GetNearPointConnector(mepB, ptInter, out dTeeDis);

                                if (conA != null && conB != null)
                                {
                                    m_doc.Create.NewElbowFitting(conB, conA);
                                    return true;
                                }

                                return false;
                            }

                            return HandleVerticalSectionBoxAndCrossBox(ref mepA, ref mepB, pt, pt2);
                        }

                        // With no single intersection and no split curve, the curves are linked at
                        // the vertical through the plan crossing.
                        m_bHasDone = true;

                        Curve curveA = (mepA.Location as LocationCurve).Curve;
                        Curve curveB = (mepB.Location as LocationCurve).Curve;
                        HYLine hyLineA = new HYLine(curveA.Clone() as Line);
                        HYLine hyLineB = new HYLine(curveB.Clone() as Line);
                        // ptVerticalA and ptVerticalB are where each unbounded line crosses that
                        // vertical.
                        Line lineVerticalInter = Line.CreateUnbound(ptInter, new XYZ(0, 0, 1));
                        hyLineA.MakeUnBound();
                        hyLineB.MakeUnBound();
                        XYZ ptVerticalA = hyLineA.IntersectionPoint(lineVerticalInter);
                        XYZ ptVerticalB = hyLineB.IntersectionPoint(lineVerticalInter);

                        // The sloped curve is passed second, because the helper tilts a link from
                        // the first curve onto the second curve's line.
                        if (IsPipeHasOBBForZ(mepB))
                        {
                            return HandleVerticalSectionBoxAndCrossBox(ref mepA, ref mepB, ptVerticalA, ptVerticalB);
                        }

                        if (IsPipeHasOBBForZ(mepA))
                        {
                            return HandleVerticalSectionBoxAndCrossBox(ref mepB, ref mepA, ptVerticalB, ptVerticalA);
                        }

                        return HandleVerticalSectionBoxAndCrossBox(ref mepA, ref mepB, ptVerticalA, ptVerticalB);
                    }
                }
            }

            // Fallback for sloped curves that did not match above, for example curves parallel in
            // plan: their closest ends are bridged.
            if (!m_bHasDone)
            {
                if (IsPipeHasOBBForZ(mepA) || IsPipeHasOBBForZ(mepB))
                {
                    m_bHasDone = true;

                    return VerifyMepNotHoriIsOverlap(mepA, mepB);
                }
            }

            return false;
        }

        /// <summary>
        /// 在两根管最近的端点之间创建连接管并用弯头连接
        /// </summary>
        private bool VerifyMepNotHoriIsOverlap(MEPCurve mepA, MEPCurve mepB)
        {
            // The four end-to-end distances are listed in the order 00, 11, 01, 10, and the first
            // index that holds the minimum picks the bridge.
            Curve curveA = (mepA.Location as LocationCurve).Curve;
            Curve curveB = (mepB.Location as LocationCurve).Curve;
            double dDis00 = curveA.GetEndPoint(0).DistanceTo(curveB.GetEndPoint(0));
            double dDis11 = curveA.GetEndPoint(1).DistanceTo(curveB.GetEndPoint(1));
            double dDis01 = curveA.GetEndPoint(0).DistanceTo(curveB.GetEndPoint(1));
            double dDis10 = curveA.GetEndPoint(1).DistanceTo(curveB.GetEndPoint(0));
            List<double> lstDis = new List<double>() { dDis00, dDis11, dDis01, dDis10 };
            double dMinDistance = lstDis.Min();
            // The minimum is taken from this same list, so the search matches an entry and the
            // default case is reached only if none does.
            int nIndex = lstDis.FindIndex(o => Math.Abs(dMinDistance - o) < 1e-10);

            Line lineConnect = null;
            switch (nIndex)
            {
                case 0:
                    lineConnect = Line.CreateBound(curveA.GetEndPoint(0), curveB.GetEndPoint(0));
                    break;
                case 1:
                    lineConnect = Line.CreateBound(curveA.GetEndPoint(1), curveB.GetEndPoint(1));
                    break;
                case 2:
                    lineConnect = Line.CreateBound(curveA.GetEndPoint(0), curveB.GetEndPoint(1));
                    break;
                case 3:
                    lineConnect = Line.CreateBound(curveA.GetEndPoint(1), curveB.GetEndPoint(0));
                    break;
                default:
                    return false;
            }

            // The bridge is a copy of curve B laid between the two closest ends.
            MEPCurve mepConnect = m_doc.GetElement(ElementTransformUtils.CopyElement(m_doc, mepB.Id, XYZ.Zero).First()) as MEPCurve;
            (mepConnect.Location as LocationCurve).Curve = lineConnect;

            double dDisStart;
            Connector conStart = GetNearPointConnector(mepConnect, lineConnect.GetEndPoint(0), out dDisStart);
            double dDisEnd;
            Connector conEnd = GetNearPointConnector(mepConnect, lineConnect.GetEndPoint(1), out dDisEnd);
            double dDisA;
            // Both curves' connectors are found nearest the bridge's start, which is an end of A.
            Connector conA = GetNearPointConnector(mepA, lineConnect.GetEndPoint(0), out dDisA);
            double dDisB;
            Connector conB = GetNearPointConnector(mepB, lineConnect.GetEndPoint(0), out dDisB);

            if (conA != null && conB != null && conEnd != null && conStart != null)
            {
                // Each elbow pairs a curve connector with whichever bridge end is closer to it.
                if (conA.Origin.DistanceTo(conStart.Origin) < conA.Origin.DistanceTo(conEnd.Origin))
                {
                    m_doc.Create.NewElbowFitting(conStart, conA);
                    m_doc.Create.NewElbowFitting(conEnd, conB);
                }
                else
                {
                    m_doc.Create.NewElbowFitting(conStart, conB);
                    m_doc.Create.NewElbowFitting(conEnd, conA);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// 查找两根管最近的端点和最远的端点
        /// </summary>
        public void FindTwoMepCurveCloseEndPoint(MEPCurve pipeOne, MEPCurve pipeTwo, out XYZ pipeOneNearEndPoint, out XYZ pipeTwoNearEndPoint, out XYZ pipeOneDistantEndPoint, out XYZ pipeTwoDistantEndPoint)
        {
            // Same closest-pair search as above, but only reports points. Example: for A from
            // (0,0,0) to (10,0,0) and B from (12,0,0) to (20,0,0), the distances are 12, 10, 20
            // and 2. Index 3 wins, so A's end 1 and B's end 0 are near and A's end 0 and B's end 1
            // are distant.
            Curve curveOne = (pipeOne.Location as LocationCurve).Curve;
            Curve curveTwo = (pipeTwo.Location as LocationCurve).Curve;
            double dDis00 = curveOne.GetEndPoint(0).DistanceTo(curveTwo.GetEndPoint(0));
            double dDis11 = curveOne.GetEndPoint(1).DistanceTo(curveTwo.GetEndPoint(1));
            double dDis01 = curveOne.GetEndPoint(0).DistanceTo(curveTwo.GetEndPoint(1));
            double dDis10 = curveOne.GetEndPoint(1).DistanceTo(curveTwo.GetEndPoint(0));
            List<double> lstDis = new List<double>() { dDis00, dDis11, dDis01, dDis10 };
            double dMinPairDistance = lstDis.Min();

            // Ties go to the first index in the list order 00, 11, 01, 10.
            switch (lstDis.FindIndex(o => Math.Abs(dMinPairDistance - o) < 1e-10))
            {
                case 0:
                    pipeOneNearEndPoint = curveOne.GetEndPoint(0);
                    pipeTwoNearEndPoint = curveTwo.GetEndPoint(0);
                    pipeOneDistantEndPoint = curveOne.GetEndPoint(1);
                    pipeTwoDistantEndPoint = curveTwo.GetEndPoint(1);
                    return;
                case 1:
                    pipeOneNearEndPoint = curveOne.GetEndPoint(1);
                    pipeTwoNearEndPoint = curveTwo.GetEndPoint(1);
                    pipeOneDistantEndPoint = curveOne.GetEndPoint(0);
                    pipeTwoDistantEndPoint = curveTwo.GetEndPoint(0);
                    return;
                case 2:
                    pipeOneNearEndPoint = curveOne.GetEndPoint(0);
                    pipeTwoNearEndPoint = curveTwo.GetEndPoint(1);
                    pipeOneDistantEndPoint = curveOne.GetEndPoint(1);
                    pipeTwoDistantEndPoint = curveTwo.GetEndPoint(0);
                    return;
                case 3:
                    pipeOneNearEndPoint = curveOne.GetEndPoint(1);
                    pipeTwoNearEndPoint = curveTwo.GetEndPoint(0);
                    pipeOneDistantEndPoint = curveOne.GetEndPoint(0);
                    pipeTwoDistantEndPoint = curveTwo.GetEndPoint(1);
                    return;
                default:
                    pipeOneNearEndPoint = null;
                    pipeTwoNearEndPoint = null;
                    pipeTwoDistantEndPoint = null;
                    pipeOneDistantEndPoint = null;
                    return;
            }
        }

        /// <summary>
        /// 处理两根有高差的水平管
        /// </summary>
        public bool DealHasLevelOffset()
        {
            MEPCurve mepA = m_lstPipe.First();
            MEPCurve mepB = m_lstPipe.Last();
            XYZ ptInter = null;
            double dOffset = 0;
            // A vertical curve marks the input as handled, which fails the test below. The pair is
            // then left to DealTwoPipeOneRiserMep, which does not check the flag.
            if (IsRiserMepCurve(mepA) || IsRiserMepCurve(mepB))
            {
                m_bHasDone = true;
            }

            // Needs two curves that are not vertical, that differ in height, and that cross in
            // plan. ptInter lies at z = 0.
            if (!m_bHasDone && IsHoriMepCurve(mepA) && IsHoriMepCurve(mepB) && IsTwoPipeHasLevelOffset(m_lstPipe, out dOffset) && IsTwoPipeIntersection(m_lstPipe, out ptInter))
            {
                m_bHasDone = true;
                MEPCurve mepC = null;
                MEPCurve mepCurveSplit = HYDuctConnect.GetSplitMepCurve(m_lstPipe, ptInter, ref mepC);
                if (mepCurveSplit != null)
                {
                    // The unbounded lines are intersected in 3D. A single hit together with a
                    // sloped curve sends the pair to NewTeeFitting.
                    Curve curveAUnbound = (mepA.Location as LocationCurve).Curve.Clone();
                    Curve curveBUnbound = (mepB.Location as LocationCurve).Curve.Clone();
                    curveAUnbound.MakeUnbound();
                    curveBUnbound.MakeUnbound();
                    IntersectionResultArray resultArray;
                    curveAUnbound.Intersect(curveBUnbound, out resultArray);
                    if (resultArray != null && resultArray.Size == 1)
                    {
                        Curve mepALocationCurve = (mepA.Location as LocationCurve).Curve;
                        Curve mepBLocationCurve = (mepB.Location as LocationCurve).Curve;
                        if (!HYRGeometry.Geometry.IsEqual(mepALocationCurve.GetEndPoint(0).Z, mepALocationCurve.GetEndPoint(1).Z, 0.001)
                            || !HYRGeometry.Geometry.IsEqual(mepBLocationCurve.GetEndPoint(0).Z, mepBLocationCurve.GetEndPoint(1).Z, 0.001))
                        {
                            HYPiping<Pipe> HYPipeA = new HYPiping<Pipe>(mepA as Pipe);
                            HYPiping<Pipe> HYPipeB = new HYPiping<Pipe>(mepB as Pipe);

                            IList<Pipe> Pipes = new List<Pipe>();
                            Pipes.Add(HYPipeA.Piping);
                            Pipes.Add(HYPipeB.Piping);
                            Pipe SplitPipe = HYPipeConnect.GetPointOnPipe(Pipes);
                            if (SplitPipe != null)
                            {
                                Pipes.Add(SplitPipe);
                            }

                            NewTeeFitting(ref Pipes, true);
                            return true;
                        }
                    }

                    // No second curve was given back: the curves are bridged at the plan crossing,
                    // each at its start height.
                    if (mepC == null)
                    {
                        Curve mepALocationCurve = (mepA.Location as LocationCurve).Curve;
                        Curve mepBLocationCurve = (mepB.Location as LocationCurve).Curve;

                        double dAZ = mepALocationCurve.GetEndPoint(0).Z;
                        double dBZ = mepBLocationCurve.GetEndPoint(0).Z;

                        XYZ pt = new XYZ(ptInter.X, ptInter.Y, dAZ);
                        XYZ pt2 = new XYZ(ptInter.X, ptInter.Y, dBZ);

                        LineTwoMepCurveOffsetElbowConnect(mepA, mepB, pt, pt2);
                        return true;
                    }

                    XYZ ptStart = null;
                    XYZ ptEnd = null;
                    Curve mepCurveC = (mepC.Location as LocationCurve).Curve;
                    XYZ pointC = mepCurveC.GetEndPoint(0);
                    XYZ pointD = mepCurveC.GetEndPoint(1);
                    // pointE is the plan crossing at mepC's start height. The end of mepC farther
                    // from it sets vecFar, the direction the slope may shift in.
                    XYZ pointE = new XYZ(ptInter.X, ptInter.Y, pointC.Z);
                    if (pointC.DistanceTo(pointE) > pointD.DistanceTo(pointE))
                    {
                        ptStart = pointC;
                        ptEnd = pointE;
                    }
                    else
                    {
                        ptStart = pointD;
                        ptEnd = pointE;
                    }

                    XYZ pointFar = ptStart;
                    XYZ vecFar = (ptStart - ptEnd).Normalize();

                    List<Connector> lstRefCons = GetRefCons(mepCurveSplit);
                    List<Connector> lstSplitCons = new List<Connector>();
                    MEPCurve mepSplitOne = null;
                    MEPCurve mepSplitTwo = null;
                    // The curve is split at the plan crossing. If the split fails, the method ends
                    // with false and no slope.
                    if (HYDuctConnect.SplitMepAtPoint(mepCurveSplit, ptInter, lstSplitCons, ref mepSplitOne, ref mepSplitTwo))
                    {
                        // The drop runs from mepC's height to the height of the split connectors.
                        ptStart = new XYZ(ptInter.X, ptInter.Y, pointC.Z);
                        ptEnd = new XYZ(ptInter.X, ptInter.Y, lstSplitCons.First().Origin.Z);

                        double dRotate = Math.PI / 2 - m_dAngle;
                        double dHeight = ptStart.DistanceTo(ptEnd);
                        // The slope's upper end moves tan(90° − m_dAngle) times the drop along
                        // vecFar. Example: 60° with a 2 ft drop gives about 1.155 ft. Here either
                        // sign of the direction is accepted.
                        double dShift = Math.Tan(dRotate) * dHeight;
                        XYZ pointF = pointE + vecFar.Multiply(dShift);
                        XYZ vecCheck = (pointFar - pointF).Normalize();

                        Line lineSlope = Line.CreateBound(ptStart, ptEnd);
                        if (vecFar.IsAlmostEqualTo(vecCheck) || vecFar.IsAlmostEqualTo(-vecCheck))
                        {
                            lineSlope = Line.CreateBound(pointF, ptEnd);
                            ptStart = pointF;
                        }

                        // The slope piece is a copy of mepC laid along the chosen line.
                        MEPCurve mepCurve = m_doc.GetElement(ElementTransformUtils.CopyElement(m_doc, mepC.Id, XYZ.Zero).First()) as MEPCurve;
                        (mepCurve.Location as LocationCurve).Curve = lineSlope;

                        double dDis = 0;
                        Connector conA = GetNearPointConnector(mepCurve, ptStart, out dDis);
                        Connector conB = GetNearPointConnector(mepCurve, ptEnd, out dDis);
                        // mepC's connector nearest pointE is joined to the slope's upper end.
                        Connector conC = GetNearPointConnector(mepC, pointE, out dDis);

                        FamilyInstance fiA = null;
                        FamilyInstance fiB = null;
                        if (conC != null && conA != null)
                        {
                            fiA = m_doc.Create.NewElbowFitting(conC, conA);
                        }

                        if (conB != null)
                        {
                            // The split halves form the tee's run and the slope's lower end is its
                            // branch; the old neighbours are then reattached.
                            fiB = m_doc.Create.NewTeeFitting(lstSplitCons.First(), lstSplitCons.Last(), conB);
                            HYDuctConnect.ConnectToNewMep(lstRefCons, mepSplitOne);
                        }

                        ICollection<ElementId> collection = new List<ElementId>();
                        if (fiA != null && fiB != null)
                        {
                            collection.Add(fiA.Id);
                            collection.Add(fiB.Id);
                        }

                        // false is returned when the filter over the two new fittings reports an
                        // intersection with fiA; the fittings stay.
                        FilteredElementCollector fec = new FilteredElementCollector(m_doc, collection);
                        ElementIntersectsElementFilter eief = new ElementIntersectsElementFilter(fiA);
                        if (fec.WherePasses(eief).Count() > 0)
                        {
                            return false;
                        }

                        return true;
                    }
                }
                else
                {
                    // No split curve: the plan crossing is used at each curve's own start height.
                    Curve mepALocationCurve = (mepA.Location as LocationCurve).Curve;
                    Curve mepBLocationCurve = (mepB.Location as LocationCurve).Curve;

                    double dAZ = mepALocationCurve.GetEndPoint(0).Z;
                    double dBZ = mepBLocationCurve.GetEndPoint(0).Z;

                    XYZ pt = new XYZ(ptInter.X, ptInter.Y, dAZ);
                    XYZ pt2 = new XYZ(ptInter.X, ptInter.Y, dBZ);

                    // If either curve is sloped, the nearest connectors are joined with one elbow.
                    if (!HYRGeometry.Geometry.IsEqual(mepALocationCurve.GetEndPoint(0).Z, mepALocationCurve.GetEndPoint(1).Z, 0.001)
                        || !HYRGeometry.Geometry.IsEqual(mepBLocationCurve.GetEndPoint(0).Z, mepBLocationCurve.GetEndPoint(1).Z, 0.001))
                    {
                        double dTeeDis = 0;
                        Connector conA = GetNearPointConnector(mepA, ptInter, out dTeeDis);
                        Connector conB = GetNearPointConnector(mepB, ptInter, out dTeeDis);
                        if (conA != null && conB != null)
                        {
                            m_doc.Create.NewElbowFitting(conB, conA);
                            return true;
                        }

                        return false;
                    }

                    // Otherwise an angled link is built between the two heights.
                    return HandleVerticalSectionBoxAndCrossBox(ref mepA, ref mepB, pt, pt2);
                }
            }

            return false;
        }

        /// <summary>
        /// 处理三根管中两根共线、一根有高差的情况
        /// </summary>
        public bool DealHasLevelOffsetThreePipes()
        {
            // Needs exactly three curves.
            if (m_lstPipe == null || m_lstPipe.Count != 3)
            {
                return false;
            }

            MEPCurve pipeOne = m_lstPipe.ElementAt(0);
            MEPCurve pipeTwo = m_lstPipe.ElementAt(1);
            MEPCurve pipeThree = m_lstPipe.ElementAt(2);
            MEPCurve mepBranch = null;
            XYZ ptInter = null;
            List<Pipe> lstSameLine = null;
            // The collinear pair is the run and the remaining curve is the branch.
            if (IsTwoPipeOnSameLine(new List<MEPCurve>() { pipeOne, pipeTwo }))
            {
                lstSameLine = new List<Pipe>() { pipeOne as Pipe, pipeTwo as Pipe };
                mepBranch = pipeThree;
            }
            else if (IsTwoPipeOnSameLine(new List<MEPCurve>() { pipeOne, pipeThree }))
            {
                lstSameLine = new List<Pipe>() { pipeOne as Pipe, pipeThree as Pipe };
                mepBranch = pipeTwo;
            }
            else if (IsTwoPipeOnSameLine(new List<MEPCurve>() { pipeThree, pipeTwo }))
            {
                lstSameLine = new List<Pipe>() { pipeThree as Pipe, pipeTwo as Pipe };
                mepBranch = pipeOne;
            }

            // The branch must cross the run in plan; ptInter lies at z = 0.
            if (!IsTwoPipeIntersection(new List<MEPCurve>() { lstSameLine[0], mepBranch }, out ptInter))
            {
                return false;
            }

            Curve curveMain = (lstSameLine[0].Location as LocationCurve).Curve;
            XYZ ptStart = null;
            XYZ ptEnd = null;
            Curve curveBranch = (mepBranch.Location as LocationCurve).Curve;
            XYZ pointC = curveBranch.GetEndPoint(0);
            XYZ pointD = curveBranch.GetEndPoint(1);
            // pointE is the crossing at the branch's height. The branch's far end sets vecFar.
            XYZ pointE = new XYZ(ptInter.X, ptInter.Y, pointC.Z);
            if (pointC.DistanceTo(pointE) > pointD.DistanceTo(pointE))
            {
                ptStart = pointC;
                ptEnd = pointE;
            }
            else
            {
                ptStart = pointD;
                ptEnd = pointE;
            }

            XYZ pointFar = ptStart;
            XYZ vecFar = (ptStart - ptEnd).Normalize();
            // The drop runs from the branch's height to the run's height, taken at the run's start
            // point.
            ptStart = new XYZ(ptInter.X, ptInter.Y, pointC.Z);
            ptEnd = new XYZ(ptInter.X, ptInter.Y, curveMain.GetEndPoint(0).Z);

            double dRotate = Math.PI / 2 - m_dAngle;
            double dHeight = ptStart.DistanceTo(ptEnd);
            // The slope's upper end shifts tan(90° − m_dAngle) times the drop along the branch.
            // Example: at 90° the shift is 0 and the piece is vertical.
            double dShift = Math.Tan(dRotate) * dHeight;
            XYZ pointF = pointE + vecFar.Multiply(dShift);
            XYZ vecCheck = (pointFar - pointF).Normalize();

            Line lineSlope = Line.CreateBound(ptStart, ptEnd);
            if (vecFar.IsAlmostEqualTo(vecCheck) || vecFar.IsAlmostEqualTo(-vecCheck))
            {
                lineSlope = Line.CreateBound(pointF, ptEnd);
                ptStart = pointF;
            }

            // The slope piece is a copy of the branch.
            MEPCurve mepCurve = m_doc.GetElement(ElementTransformUtils.CopyElement(m_doc, mepBranch.Id, XYZ.Zero).First()) as MEPCurve;
            (mepCurve.Location as LocationCurve).Curve = lineSlope;

            double dDis = 0;
            List<Connector> brotherCons = new List<Connector>();
            // The run's two connectors nearest the crossing become the tee's run pair. If either
            // is missing, the list stays empty.
            Connector conTemOne = GetNearPointConnector(lstSameLine[0], ptInter, out dDis);
            Connector conTemTwo = GetNearPointConnector(lstSameLine[1], ptInter, out dDis);
            if (conTemOne != null && conTemTwo != null)
            {
                brotherCons.Add(conTemOne);
                brotherCons.Add(conTemTwo);
            }

            Connector conA = GetNearPointConnector(mepCurve, ptStart, out dDis);
            Connector conB = GetNearPointConnector(mepCurve, ptEnd, out dDis);
            Connector conC = GetNearPointConnector(mepBranch, pointE, out dDis);

            FamilyInstance fiA = null;
            FamilyInstance fiB = null;
            if (conC != null && conA != null)
            {
                // An elbow joins the branch to the slope's upper end.
                fiA = m_doc.Create.NewElbowFitting(conC, conA);
            }

            if (conB != null)
            {
                // The tee uses the two collinear curves' ends as the run and the slope's lower end
                // as the branch. No curve is split.
                fiB = m_doc.Create.NewTeeFitting(brotherCons.First(), brotherCons.Last(), conB);
            }

            ICollection<ElementId> collection = new List<ElementId>();
            if (fiA != null && fiB != null)
            {
                collection.Add(fiA.Id);
                collection.Add(fiB.Id);
            }

            // false is returned when the filter over the two new fittings reports an intersection
            // with fiA.
            FilteredElementCollector fec = new FilteredElementCollector(m_doc, collection);
            ElementIntersectsElementFilter eief = new ElementIntersectsElementFilter(fiA);
            if (fec.WherePasses(eief).Count() > 0)
            {
                return false;
            }

            // The flag is set only after that check passes, unlike the two-curve strategies.
            m_bHasDone = true;
            return true;
        }

        /// <summary>
        /// 创建三通
        /// </summary>
        public bool NewTeeFitting(ref IList<Pipe> pipes, bool bRegenerate = true)
        {
            // The list is replaced with the three curves actually used, so the caller sees any new
            // piece.
            bool bResult = false;
            SubTransaction subTrans = null;
            try
            {
                // Fewer than three entries throws; the catch below turns this into a plain
                // Exception.
                if (pipes.Count < 3)
                {
                    throw new ArgumentNullException();
                }

                Document doc = pipes[0].Document;
                // After sorting, index 0 is the branch and indices 1 and 2 are the run.
                IList<Pipe> lstSorted = SortTeePipes(pipes);
                HYPiping<Pipe> hyPipeBranch = new HYPiping<Pipe>(lstSorted[0]);
                HYPiping<Pipe> hyPipeMainOne = new HYPiping<Pipe>(lstSorted[1]);
                HYPiping<Pipe> hyPipeMainTwo = new HYPiping<Pipe>(lstSorted[2]);
                HYPiping<Pipe> hyPipeOther = null;

                if (bRegenerate)
                {
                    // With bRegenerate, the work runs in a sub-transaction. If the commit is not
                    // reached, the finally block rolls back every change made here.
                    subTrans = new SubTransaction(doc);
                    subTrans.Start();
                }

                // The branch must meet the first run curve within 0.05.
                XYZ ptInter = hyPipeBranch.IntersectionPoint(hyPipeMainOne.Piping, 0.05);
                if (ptInter != null)
                {
                    // If the same pipe is listed for both run positions, it is separated at the
                    // crossing and the second piece becomes the other run curve.
                    if (hyPipeMainOne.Piping.UniqueId == hyPipeMainTwo.Piping.UniqueId)
                    {
                        hyPipeOther = new HYPiping<Pipe>(hyPipeMainOne.Separate(ptInter)[1]);
                    }
                    else if (hyPipeMainOne.IsPipingOnLine(hyPipeMainTwo.Piping))
                    {
                        hyPipeOther = new HYPiping<Pipe>(hyPipeMainTwo.Piping);
                    }

                    if (hyPipeOther != null)
                    {
                        // The branch's connector nearest the crossing is the one joined.
                        Connector conBranch = hyPipeBranch.GetCloseConnector(ptInter, false);
                        Connector conMainOne = null;
                        Connector conMainTwo = null;
                        // The larger pipe's connector comes first in the run pair.
                        GetTeeMainConnectors(hyPipeMainOne, hyPipeOther, ptInter, ref conMainOne, ref conMainTwo);
                        // A tee is made only if the branch end is still free; otherwise bResult
                        // stays false.
                        if (conBranch != null && !conBranch.IsConnected)
                        {
                            doc.Create.NewTeeFitting(conMainOne, conMainTwo, conBranch);
                            bResult = true;
                        }
                    }

                    pipes.Clear();
                    pipes.Add(hyPipeBranch.Piping);
                    pipes.Add(hyPipeMainOne.Piping);
                    pipes.Add(hyPipeOther.Piping);
                }

                if (bRegenerate)
                {
                    // The document is regenerated before the commit, so the fitting is fully
                    // placed.
                    doc.Regenerate();
                    subTrans.Commit();
                }

                return bResult;
            }
            catch (Exception)
            {
                // Any failure, including the count check, is rethrown as a plain Exception without
                // the original message.
                throw new Exception();
            }
            finally
            {
                if (subTrans != null)
                {
                    // Runs after both return and throw, so an uncommitted sub-transaction is
                    // always rolled back.
                    TransactionStatus status = subTrans.GetStatus();
                    if (status != TransactionStatus.Committed)
                    {
                        subTrans.RollBack();
                    }
                }
            }
        }

        /// <summary>
        /// 第一根管管径是否大于第二根
        /// </summary>
        private bool IsFirstPipeLarger(HYPiping<Pipe> hyPipeOne, HYPiping<Pipe> hyPipeTwo)
        {
            // Strict comparison: for equal diameters the second pipe counts as larger.
            return hyPipeOne.GetDiameter() > hyPipeTwo.GetDiameter();
        }

        /// <summary>
        /// 获取三通主管的两个连接件，大管在前
        /// </summary>
        private void GetTeeMainConnectors(HYPiping<Pipe> hyPipeOne, HYPiping<Pipe> hyPipeTwo, XYZ ptInter, ref Connector conFirst, ref Connector conSecond)
        {
            // The larger pipe's connector nearest the crossing goes first, and the smaller one's
            // second.
            if (IsFirstPipeLarger(hyPipeOne, hyPipeTwo))
            {
                conFirst = hyPipeOne.GetAppropriateConnector(ptInter);
                conSecond = hyPipeTwo.GetAppropriateConnector(ptInter);
            }
            else
            {
                conFirst = hyPipeTwo.GetAppropriateConnector(ptInter);
                conSecond = hyPipeOne.GetAppropriateConnector(ptInter);
            }
        }

        /// <summary>
        /// 调整管的顺序，共线的管排在后面
        /// </summary>
        private IList<Pipe> SortTeePipes(IList<Pipe> pipes)
        {
            // The first three entries are wrapped before the count is checked, so a list shorter
            // than three throws here.
            IList<Pipe> lstResult = new List<Pipe>();
            HYPiping<Pipe> hyPipeOne = new HYPiping<Pipe>(pipes[0]);
            HYPiping<Pipe> hyPipeTwo = new HYPiping<Pipe>(pipes[1]);
            HYPiping<Pipe> hyPipeThree = new HYPiping<Pipe>(pipes[2]);
            if (pipes.Count == 3)
            {
                // A pipe collinear or parallel in plan with pipe one forms the run. For three
                // pipes the third one moves to the front as the branch. Example: pipes one and two
                // parallel give the order three, one, two.
                if (hyPipeOne.IsPipingOnLine(hyPipeTwo.Piping) || hyPipeOne.IsXYParallel(hyPipeTwo.Piping))
                {
                    lstResult.Add(hyPipeThree.Piping);
                    lstResult.Add(hyPipeOne.Piping);
                    lstResult.Add(hyPipeTwo.Piping);
                }
                else if (hyPipeOne.IsPipingOnLine(hyPipeThree.Piping) || hyPipeOne.IsXYParallel(hyPipeThree.Piping))
                {
                    lstResult.Add(hyPipeTwo.Piping);
                    lstResult.Add(hyPipeOne.Piping);
                    lstResult.Add(hyPipeThree.Piping);
                }
                else
                {
                    // No run pair is found, so the order is kept as given.
                    lstResult = pipes;
                }
            }
            else if (pipes.Count == 4)
            {
                HYPiping<Pipe> hyPipeFour = new HYPiping<Pipe>(pipes[3]);
                // For four pipes, pipe one and its partner go first, followed by the other two.
                if (hyPipeOne.IsPipingOnLine(hyPipeTwo.Piping) || hyPipeOne.IsXYParallel(hyPipeTwo.Piping))
                {
                    lstResult = pipes;
                }
                else if (hyPipeOne.IsPipingOnLine(hyPipeThree.Piping) || hyPipeOne.IsXYParallel(hyPipeThree.Piping))
                {
                    lstResult.Add(hyPipeOne.Piping);
                    lstResult.Add(hyPipeThree.Piping);
                    lstResult.Add(hyPipeTwo.Piping);
                    lstResult.Add(hyPipeFour.Piping);
                }
                else if (hyPipeOne.IsPipingOnLine(hyPipeFour.Piping) || hyPipeOne.IsXYParallel(hyPipeFour.Piping))
                {
                    lstResult.Add(hyPipeOne.Piping);
                    lstResult.Add(hyPipeFour.Piping);
                    lstResult.Add(hyPipeTwo.Piping);
                    lstResult.Add(hyPipeThree.Piping);
                }
                else
                {
                    lstResult = pipes;
                }
            }

            // A count other than three or four returns an empty list.
            return lstResult;
        }

        /// <summary>
        /// 处理两根不共线的立管
        /// </summary>
        /// <returns></returns>
        private bool DealTwoRiserMepDiffLine()
        {
            MEPCurve pipeOne = m_lstPipe.First();
            MEPCurve pipeTwo = m_lstPipe.Last();
            // Both curves vertical marks the pair, even when DealTwoRiserMepSameLine has already
            // set the flag.
            if (IsRiserMepCurve(pipeOne) && IsRiserMepCurve(pipeTwo))
            {
                m_bHasDone = true;
            }

            // Collinear risers were handled by DealTwoRiserMepSameLine.
            if (m_bHasDone && !IsTwoPipeOnSameLine(m_lstPipe))
            {
                HYPipeConnect pipeConnect = new HYPipeConnect();
                PlanarFace faceOne = HYPipeConnect.GetPlanarFace(pipeOne);
                PlanarFace faceTwo = HYPipeConnect.GetPlanarFace(pipeTwo);
                // The relation between the two risers' planar faces decides whether one section
                // lies within the other.
                TopologyRelateKindEnum relateKind = pipeConnect.SelectConnectTypeZAxis(faceOne, faceTwo, m_doc, pipeOne, pipeTwo);
                // For Contains or Within, a transition fitting joins the risers and the method
                // returns.
                if (relateKind.Equals(TopologyRelateKindEnum.Contains) || relateKind.Equals(TopologyRelateKindEnum.Within))
                {
                    IList<Pipe> lstTransition = new List<Pipe>();
                    lstTransition.Add(pipeOne as Pipe);
                    lstTransition.Add(pipeTwo as Pipe);
                    pipeConnect.NewTransitionFitting(lstTransition, 1);
                    return true;
                }

                Connector connA = null;
                Connector connB = null;
                double dMinDis = double.MaxValue;

                // 获取两个管距离最近的端点
                foreach (Connector conA in pipeOne.ConnectorManager.Connectors)
                {
                    foreach (Connector conB in pipeTwo.ConnectorManager.Connectors)
                    {
                        double dDis = conA.Origin.DistanceTo(conB.Origin);
                        if (dDis < dMinDis)
                        {
                            connA = conA;
                            connB = conB;
                            dMinDis = dDis;
                        }
                    }
                }

                // The corner lies above or below connB at connA's height, so the link starts out
                // horizontal.
                XYZ ptCorner = new XYZ(connB.Origin.X, connB.Origin.Y, connA.Origin.Z);
                Line lineNew = Line.CreateBound(connA.Origin, ptCorner);

                // The link is a copy of pipe one.
                MEPCurve mepCurveClone = m_doc.GetElement(ElementTransformUtils.CopyElement(m_doc, (pipeOne as Pipe).Id, XYZ.Zero).First()) as MEPCurve;
                LocationCurve lcClone = mepCurveClone.Location as LocationCurve;
                lcClone.Curve = lineNew;

                double dHoriLength = connA.Origin.DistanceTo(ptCorner);
                double dRise = 0;
                // Only an exact right angle keeps the link level. Otherwise it rises by the run
                // times tan(m_dAngle). Example: a 2 ft run at 30° rises about 1.155 ft.
                if (!m_dAngle.Equals(Math.PI / 2))
                {
                    dRise = dHoriLength * Math.Tan(m_dAngle);
                }

                double dMidZ = ((pipeOne.Location as LocationCurve).Curve.GetEndPoint(0).Z + (pipeOne.Location as LocationCurve).Curve.GetEndPoint(1).Z) / 2;
                // The link rises when connB is at or above pipe one's mid-height; otherwise it
                // falls.
                double dSign = connB.Origin.Z >= dMidZ ? 1 : -1;

                XYZ ptEnd = new XYZ(connB.Origin.X, connB.Origin.Y, connA.Origin.Z + dRise * dSign);
                lcClone.Curve = Line.CreateBound(connA.Origin, ptEnd);
                // Pipe two's near end moves to the link's far end.
                ExtendMepToPoint(ptEnd, ref pipeTwo);

                double dCloneDis = 0;
                Connector conCloneStart = GetNearPointConnector(mepCurveClone, connA.Origin, out dCloneDis);
                Connector conCloneEnd = GetNearPointConnector(mepCurveClone, ptEnd, out dCloneDis);
                if (connA != null && connB != null)
                {
                    // The two elbows join the link to the original nearest connectors.
                    m_doc.Create.NewElbowFitting(conCloneStart, connA);
                    m_doc.Create.NewElbowFitting(conCloneEnd, connB);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// 处理两根共线的立管
        /// </summary>
        /// <returns></returns>
        private bool DealTwoRiserMepSameLine()
        {
            MEPCurve mepA = m_lstPipe.First();
            MEPCurve mepB = m_lstPipe.Last();
            // Both curves vertical marks the pair as handled.
            if (IsRiserMepCurve(mepA) && IsRiserMepCurve(mepB))
            {
                m_bHasDone = true;
            }

            // Only collinear risers are handled here.
            if (m_bHasDone && IsTwoPipeOnSameLine(m_lstPipe))
            {
                Connector connA = null;
                Connector connB = null;

                double dMinDis = double.MaxValue;

                // 获取两个管距离最近的端点
                foreach (Connector conA in mepA.ConnectorManager.Connectors)
                {
                    foreach (Connector conB in mepB.ConnectorManager.Connectors)
                    {
                        double dDis = conA.Origin.DistanceTo(conB.Origin);
                        if (dDis < dMinDis)
                        {
                            connA = conA;
                            connB = conB;
                            dMinDis = dDis;
                        }
                    }
                }

                Connector connFarA = null;
                Connector connFarB = null;
                double dMaxDis = double.MinValue;

                // 获取两个管距离最远的端点
                foreach (Connector conA in mepA.ConnectorManager.Connectors)
                {
                    foreach (Connector conB in mepB.ConnectorManager.Connectors)
                    {
                        double dDis = conA.Origin.DistanceTo(conB.Origin);
                        if (dDis > dMaxDis)
                        {
                            connFarA = conA;
                            connFarB = conB;
                            dMaxDis = dDis;
                        }
                    }
                }

                if (connA != null && connB != null)
                {
                    // For equal radii, within 1e-7, a single new pipe spans the outer ends. It
                    // takes over the outer ends' neighbours, and both originals are deleted.
                    if (Math.Abs(connB.Radius - connA.Radius) < 1e-7)
                    {
                        // 管径相同，用一根新管替换两根管
                        Connector conRefA = GetOnlyRefCon(connFarA);
                        Connector conRefB = GetOnlyRefCon(connFarB);
                        XYZ ptStart = connFarA.Origin;
                        XYZ ptEnd = connFarB.Origin;

                        // The new pipe is a copy of the first riser re-laid between the outer
                        // ends.
                        MEPCurve mepNew = CreateDirectionMepCurve(mepA, ptStart, ptEnd);
                        if (mepNew != null)
                        {
                            if (conRefA != null)
                            {
                                Connector conNewA = GetNearPointConnector(mepNew, conRefA.Origin, out dMinDis);
                                if (conNewA != null)
                                {
                                    conNewA.ConnectTo(conRefA);
                                }
                            }

                            if (conRefB != null)
                            {
                                Connector conNewB = GetNearPointConnector(mepNew, conRefB.Origin, out dMinDis);
                                if (conNewB != null)
                                {
                                    conNewB.ConnectTo(conRefB);
                                }
                            }

                            m_doc.Delete(mepA.Id);
                            m_doc.Delete(mepB.Id);
                        }

                        return true;
                    }

                    // Different sizes get a transition fitting between the facing ends.
                    m_doc.Create.NewTransitionFitting(connA, connB);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// 判断是否为倾斜管
        /// </summary>
        /// <param name="mep"></param>
        /// <returns></returns>
        private bool IsPipeHasOBBForZ(MEPCurve mep)
        {
            // Sloped means a height difference over 0.001 together with a plan offset over
            // 0.00001. A vertical or a level curve gives false.
            Curve curve = (mep.Location as LocationCurve).Curve;
            if (Math.Abs(curve.GetEndPoint(0).Z - curve.GetEndPoint(1).Z) > 0.001)
            {
                if (!new XYZ(curve.GetEndPoint(0).X, curve.GetEndPoint(0).Y, 0).IsAlmostEqualTo(new XYZ(curve.GetEndPoint(1).X, curve.GetEndPoint(1).Y, 0), 0.00001))
                {
                    return true;
                }

                return false;
            }

            return false;
        }

        /// <summary>
        /// 筛选其中的立管
        /// </summary>
        /// <param name="lstMepCurve"></param>
        /// <returns></returns>
        private bool IsHasRiserPipe(List<MEPCurve> lstMepCurve)
        {
            // True as soon as any curve in the list is vertical; an empty list gives false.
            foreach (MEPCurve mep in lstMepCurve)
            {
                if (IsRiserMepCurve(mep))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// 判断是否为分立管
        /// </summary>
        /// <param name="mepCurve"></param>
        /// <returns></returns>
        public static bool IsRiserMepCurve(MEPCurve mepCurve)
        {
            // An end connector's Z axis lies along the curve, so an axis within 0.02 of straight
            // up or down marks a vertical curve.
            try
            {
                foreach (Connector conFirst in mepCurve.ConnectorManager.Connectors)
                {
                    if (conFirst.CoordinateSystem.BasisZ.IsAlmostEqualTo(Autodesk.Revit.DB.XYZ.BasisZ, m_dAngleOffSet) ||
                                conFirst.CoordinateSystem.BasisZ.IsAlmostEqualTo(-Autodesk.Revit.DB.XYZ.BasisZ, m_dAngleOffSet))
                    {
                        return true;
                    }
                }
            }
            catch (Exception)
            {
                // Any exception, such as a null curve, gives false.
                return false;
            }

            return false;
        }

        /// <summary>
        /// 判断是否为非竖直的管
        /// </summary>
        /// <param name="mepCurve"></param>
        /// <returns></returns>
        public static bool IsHoriMepCurve(MEPCurve mepCurve)
        {
            try
            {
                // True as soon as any connector axis is not vertical, so sloped curves count as
                // horizontal too.
                foreach (Connector conFirst in mepCurve.ConnectorManager.Connectors)
                {
                    if (!conFirst.CoordinateSystem.BasisZ.IsAlmostEqualTo(Autodesk.Revit.DB.XYZ.BasisZ, m_dAngleOffSet) &&
                                !conFirst.CoordinateSystem.BasisZ.IsAlmostEqualTo(-Autodesk.Revit.DB.XYZ.BasisZ, m_dAngleOffSet))
                    {
                        return true;
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }

            return false;
        }

        /// <summary>
        /// 判断两根管是否在同一条直线上
        /// </summary>
        /// <param name="lstPipe"></param>
        /// <returns></returns>
        public static bool IsTwoPipeOnSameLine(List<MEPCurve> lstPipe)
        {
            try
            {
                // Only the first and last entries are compared.
                HYLine hyLineOne = new HYLine((lstPipe.First().Location as LocationCurve).Curve as Line);
                Line lineTwo = (lstPipe.Last().Location as LocationCurve).Curve as Line;

                return hyLineOne.IsLineOnLine(lineTwo);
            }
            catch (Exception)
            {
                // A location that is not a line, or any other failure, gives false.
                return false;
            }
        }

        /// <summary>
        /// 检查两根管在平面上是否相交
        /// </summary>
        /// <param name="lstPipe"></param>
        /// <returns></returns>
        public static bool IsTwoPipeIntersection(List<MEPCurve> lstPipe, out XYZ ptInter)
        {
            ptInter = null;

            try
            {
                // Both curves are flattened onto z = 0: curve one through its start, curve two
                // through its end. Example: for A from (0,0,3) to (10,0,3) and B from (5,−5,0) to
                // (5,5,0), the crossing is (5,0,0).
                Line lineOne = (lstPipe.First().Location as LocationCurve).Curve as Line;
                Line lineTwo = (lstPipe.Last().Location as LocationCurve).Curve as Line;

                // 投影到XY平面求交
                XYZ ptOriOne = lineOne.GetEndPoint(0);
                XYZ ptOriTwo = new XYZ(ptOriOne.X, ptOriOne.Y, 0);
                XYZ vecDir = (lineOne.GetEndPoint(1) - lineOne.GetEndPoint(0)).Normalize();
                // The flattened direction is not normalised again. A vertical curve gives a zero
                // vector, the line constructor throws, and the catch returns false.
                vecDir = new XYZ(vecDir.X, vecDir.Y, 0);

                XYZ ptOriThree = lineTwo.GetEndPoint(1);
                XYZ ptOriFour = new XYZ(ptOriThree.X, ptOriThree.Y, 0);
                XYZ vecDirTwo = (lineTwo.GetEndPoint(1) - lineTwo.GetEndPoint(0)).Normalize();
                vecDirTwo = new XYZ(vecDirTwo.X, vecDirTwo.Y, 0);

                Line lineRes = Line.CreateUnbound(ptOriTwo, vecDir);
                Curve lineRes2 = Line.CreateUnbound(ptOriFour, vecDirTwo);

                IntersectionResultArray resultArray = null;
                lineRes.Intersect(lineRes2, out resultArray);

                // Lines parallel in plan give no single result, so false is returned.
                if (resultArray != null && resultArray.Size == 1)
                {
                    ptInter = resultArray[0].XYZPoint;
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }

            return false;
        }

        /// <summary>
        /// 是否存在高差或倾斜
        /// </summary>
        /// <param name="lstPipe"></param>
        /// <param name="dOffset"></param>
        /// <returns></returns>
        public static bool IsTwoPipeHasLevelOffset(List<MEPCurve> lstPipe, out double dOffset)
        {
            dOffset = 0;

            try
            {
                // Only start points are compared for height; the end points are used for the slope
                // test.
                XYZ ptFirOne = (lstPipe.First().Location as LocationCurve).Curve.GetEndPoint(0);
                XYZ ptFirTwo = (lstPipe.First().Location as LocationCurve).Curve.GetEndPoint(1);
                XYZ ptSecOne = (lstPipe.Last().Location as LocationCurve).Curve.GetEndPoint(0);
                XYZ ptSecTwo = (lstPipe.Last().Location as LocationCurve).Curve.GetEndPoint(1);


                // dOffset is the absolute height difference between the two start points. Example:
                // start heights of 3 and 1 give 2.
                if (ptFirOne.Z > ptSecOne.Z)
                {
                    dOffset = ptFirOne.Z - ptSecOne.Z;
                }
                else
                {
                    dOffset = ptSecOne.Z - ptFirOne.Z;
                }

                // True when the start points differ in height by 0.001 or more.
                if (!(Math.Abs(ptFirOne.Z - ptSecOne.Z) < 0.001))
                {
                    return true;
                }

                // True also when either curve is sloped, even when the start heights match.
                if (!HYRGeometry.Geometry.IsEqual(ptFirOne.Z, ptFirTwo.Z, 0.001) ||
                    !HYRGeometry.Geometry.IsEqual(ptSecOne.Z, ptSecTwo.Z, 0.001))
                {
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }

            return false;
        }

        /// <summary>
        /// 获取一个MEP离某个点最近的Connector
        /// </summary>
        /// <param name="mepElem"></param>
        /// <param name="pt"></param>
        /// <returns></returns>
        public static Connector GetNearPointConnector(Autodesk.Revit.DB.MEPCurve mepElem, XYZ pt, out double dMinDis)
        {
            // A null curve or point returns null and sets the distance to −1.
            if (mepElem == null || pt == null)
            {
                dMinDis = -1;
                return null;
            }

            Connector conTarget = null;
            double dMinDistance = double.MaxValue;
            // On ties the first connector found is kept. A curve without connectors returns null
            // with a distance of double.MaxValue.
            foreach (Connector con in mepElem.ConnectorManager.Connectors)
            {
                double distance = (con.Origin - pt).GetLength();
                if (dMinDistance > distance)
                {
                    dMinDistance = distance;
                    conTarget = con;
                }
            }

            dMinDis = dMinDistance;
            return conTarget;
        }

        /// <summary>
        /// 获取一个mep两个端点的另外一个端口
        /// </summary>
        /// <param name="mepCurve"></param>
        /// <param name="con"></param>
        /// <returns></returns>
        private static Connector GetOtherCon(Autodesk.Revit.DB.MEPCurve mepCurve, Connector con)
        {
            // The first connector with a different Id is returned; a curve with one connector
            // gives null.
            foreach (Connector conFirst in mepCurve.ConnectorManager.Connectors)
            {
                if (conFirst.Id != con.Id)
                {
                    return conFirst;
                }
            }

            return null;
        }

        /// <summary>
        /// 获取Connector的连接端口
        /// </summary>
        /// <param name="con"></param>
        /// <returns></returns>
        internal static Connector GetOnlyRefCon(Connector con)
        {
            Connector resultCon = null;

            // A null or unconnected connector gives null.
            if (con != null && con.IsConnected)
            {
                ConnectorSetIterator csi = con.AllRefs.ForwardIterator();
                while (csi.MoveNext())
                {
                    Connector csRef = csi.Current as Connector;
                    if (csRef != null)
                    {
                        // References owned by the same element are skipped, and only End, Curve or
                        // Physical types are accepted. The first match found is returned.
                        if (csRef.Owner.UniqueId != con.Owner.UniqueId)
                        {
                            if (csRef.ConnectorType == ConnectorType.End || csRef.ConnectorType == ConnectorType.Curve || csRef.ConnectorType == ConnectorType.Physical)
                            {
                                resultCon = csRef;
                                break;
                            }
                        }
                    }
                }
            }

            return resultCon;
        }

        /// <summary>
        /// 获取一个MEP两端的连接Connector
        /// </summary>
        /// <param name="mep"></param>
        /// <returns></returns>
        private static List<Connector> GetRefCons(Autodesk.Revit.DB.MEPCurve mep)
        {
            // Collects at most one neighbour per connector; free ends add nothing.
            List<Connector> lstResultCon = new List<Connector>();
            foreach (Connector con in mep.ConnectorManager.Connectors)
            {
                Connector resultCon = GetOnlyRefCon(con);
                if (resultCon != null)
                {
                    lstResultCon.Add(resultCon);
                }
            }

            return lstResultCon;
        }
    }
}
