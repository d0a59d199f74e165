#region 命名空间
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Assist;
using WelviVio.Controls;
using WelviVio.LIB;
using WelviVio.Revit;
using WelviVio.HVAC.PipeAutoConnect.Forms;
using HYCodeBase.TopologySuite;
using HYRevitCode;
using HYRevitCode.RevitTopologySuite;
using static Assist.RevitVersionFuncs;
using DialogResult = System.Windows.Forms.DialogResult;
using Exception = System.Exception;
using Line = Autodesk.Revit.DB.Line;
using MessageBox = System.Windows.Forms.MessageBox;
using MessageBoxButtons = System.Windows.Forms.MessageBoxButtons;
using MessageBoxIcon = System.Windows.Forms.MessageBoxIcon;
using CableTray = Autodesk.Revit.DB.Electrical.CableTray;
using Conduit = Autodesk.Revit.DB.Electrical.Conduit;
using Pipe = Autodesk.Revit.DB.Plumbing.Pipe;
#endregion

namespace WelviVio.HVAC.PipeAutoConnect
{
    /// <summary>
    ///  管线自动连接命令类
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class CmdPipeAutoConnect : IExternalCommand
    {
        #region 数据

        //单击连接按钮点击某一次之后Revit窗体句柄
        public static HYWindowHandle hWndRevit = null;

        // 文档
        private static Document _doc = null;

        //角度
        public static double dAngleState = 10;

        #endregion

        #region IExternalCommand 成员

        /// <summary>
        /// 管道自动连接
        /// </summary>
        /// <param name="commandData">命令数据</param>
        /// <param name="message">消息</param>
        /// <param name="elements">元素</param>
        /// <returns>Result</returns>
        public Result Execute(ExternalCommandData commandData, ref string message,
                                    ElementSet elements)
        {
            #region 授权判断

            // Licensing gate. When Product.IsMEIPRO() is true the HVAC module query is skipped;
            // otherwise that query alone decides. On failure the command returns Failed without
            // showing any message, and nothing else in the method runs.
            bool blcheck = false; // 授权

            if (Product.IsMEIPRO())
            {
                blcheck = true;
            }
            else
            {
                blcheck = EMIAutorizeCheck.IsEmiAuthorizeOk(EMIModuleType.HVAC);
            }

            if (!blcheck)
            {
                // 非授权用户
                return Result.Failed;
            }

            #endregion

            // Schedule views cannot host picking, so the command stops here before the form or any
            // transaction is created and returns Failed.
            if (commandData.Application.ActiveUIDocument.Document.ActiveView.ViewType == ViewType.Schedule)
            {

                MessageBox.Show("不能在明细表中单击连接\n请在平面、立面等视图中使用此项功能！", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return Result.Failed;
            }


            // Sheet views also stop the command before anything is created, but this path returns
            // Cancelled rather than Failed.
            if (commandData.Application.ActiveUIDocument.Document.ActiveView.ViewType == ViewType.DrawingSheet)
            {
                MessageBox.Show("不能在图例视图中单击连接\n请在平面、立面等视图中使用此项功能！", "提示", MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
                return Result.Cancelled;
            }
            

            // The only member used on this object is HookStop. The outer finally calls it on every
            // exit path, so on some paths it runs twice: once in a catch and once in the finally.
            HYRevitCode.EntQuickSel quickselect = new EntQuickSel();

            Transaction tran = null;
            // Collects IDs reported by the riser utility in DealAutoConnectPipe. It is created
            // once per command run and passed by ref, so it keeps growing over all rounds and is
            // never cleared.
            List<ElementId> lstDelId = new List<ElementId>();

            try
            {
                #region 参数验证

                #region 验证参数合法性

                if (commandData == null)
                {
                    throw new ArgumentNullException("commandData", "Can't be null!");
                }

                #endregion

                // The UI document, its document and its selection are read once and reused for
                // every round of the loop below.
                UIDocument uiDoc = commandData.Application.ActiveUIDocument;
                Document doc = uiDoc.Document;
                // Keeps the active document in the static field shared by all members of the
                // class, in addition to the local variable used below.
                _doc = doc;
                Selection selection = uiDoc.Selection;

                // Per-type buckets filled from the picked elements. Each routine does nothing with
                // a list of fewer than two entries, so one pipe plus one duct produces no
                // connection at all.
                IList<MEPCurve> hPipes = new List<MEPCurve>(); // 供水管
                IList<MEPCurve> hDucts = new List<MEPCurve>(); // 风管
                IList<MEPCurve> hConduits = new List<MEPCurve>(); // 电缆套管
                IList<MEPCurve> hCableTrays = new List<MEPCurve>(); // 电缆桥架
                // The same selection filter object serves both the rectangle pick and the
                // single-click pick below.
                ISelectionFilter mepCurveSelect = new MepPipeSelectionFilter();

                // One connector helper per curve type is created once and reused in every round
                // and every pair. Each routine sets the helper's angle and flag fields before use,
                // because values left by an earlier call would otherwise carry over.
                HYPipeConnect myPipeConnect = new HYPipeConnect();
                HYDuctConnect myDuctConnect = new HYDuctConnect();
                WelviVio.HVAC.PipeAutoConnect.Utils.HYConduitConnect myConduitConnect =
                    new WelviVio.HVAC.PipeAutoConnect.Utils.HYConduitConnect();
                WelviVio.HVAC.PipeAutoConnect.Utils.HYAutomaticConnection myCableTrayConnect =
                    new WelviVio.HVAC.PipeAutoConnect.Utils.HYAutomaticConnection();
                IList<Element> hMepCurves = new List<Element>();
                IList<Reference> hRefElems = new List<Reference>();
                // Filled only in single-click mode, where each picked MEPCurve is paired with the
                // point the user clicked on it. ClearExistingFittings acts only when this list
                // holds exactly two entries.
                List<HYPiping<MEPCurve>> llstProCon =
                    new List<HYPiping<MEPCurve>>(); //llstProCon存放连接图元的LineIDd和连接处坐标XYZ
                // Round counter. Starting with the second round, the selection and every working
                // list are cleared before picking again.
                int nMarkEsc = 0;


                // The main window handle is captured only once, in the static field, so later runs
                // of the command reuse the handle from the first run as owner of the form.
                if (hWndRevit == null)
                {
                    hWndRevit = new HYWindowHandle(Process.GetCurrentProcess().MainWindowHandle);
                }

                // 打开主窗体
                FrmPipeAutoConnect frm = new FrmPipeAutoConnect(hWndRevit);
                // The form is shown modeless, so the loop below keeps picking while the form stays
                // open. Its ConnectStyle and its angle combo are read again in every round.
                frm.Show(hWndRevit);

                // Ensures that SetRvtFocus runs only on the first round, to hand focus back to
                // Revit after the form opens.
                var nFocused = 0;
                #endregion

                // Each iteration is one pick-and-connect round. The loop has no break and ends
                // only through a return in one of the catch blocks.
                while (true)
                {
                    // Set at the start of every round. The cancel handler below ends the command
                    // only while this flag is still true; when it is false, a cancel just restarts
                    // picking.
                    frm.EscFlag = true;
                    if (nFocused == 0)
                    {
                        frm.SetRvtFocus();
                        nFocused++;
                    }

                    // A new transaction is created for each round. It is started only after a
                    // non-empty selection has been picked, and the finally below rolls it back if
                    // it is still Started or in Error, so an abandoned round keeps no partial
                    // edits.
                    using (Transaction trans = new Transaction(doc, "连接管道"))
                    {
                        try
                        {
                            #region 参数初始化

                            // Skipped on the first round, so elements selected in Revit before the
                            // command was launched are used as the first input.
                            if (nMarkEsc != 0)
                            {
                                ClearSelection(selection);
                                hMepCurves.Clear();
                                hPipes.Clear();
                                hDucts.Clear();
                                hConduits.Clear();
                                hCableTrays.Clear();
                                hRefElems.Clear();
                                llstProCon.Clear();
                            }

                            // Incremented on every round, including rounds that end early with an
                            // empty selection.
                            nMarkEsc++;

                            #endregion

                            #region 选择图元

                            // 获取选择图元
                            if (selection.GetElementIds().Any())
                            {
                                // A non-empty Revit selection is used in place of interactive
                                // picking. The IDs are resolved without any type filter, so
                                // elements that are not curves can enter hMepCurves; they are
                                // later skipped by the type checks.
                                foreach (ElementId elementId in selection.GetElementIds())
                                {
                                    hMepCurves.Add(doc.GetElementById(elementId));
                                }
                            }
                            else
                            {
                                // In rectangle mode no click points are recorded, so llstProCon
                                // stays empty and ClearExistingFittings does nothing in that
                                // round.
                                if (frm.ConnectStyle == WelviVio.LIB.HYControls.ConnectStyleEnum.框选)
                                {
                                    hMepCurves = selection.PickElementsByRectangle(mepCurveSelect,
                                        "请选择图元");
                                }
                                else if (frm.ConnectStyle == WelviVio.LIB.HYControls.ConnectStyleEnum.单选)
                                {
                                    // In single-click mode picking lasts until the user finishes
                                    // the multi-pick. Each reference's GlobalPoint, the point
                                    // clicked on the element, is kept together with its curve.
                                    hRefElems = uiDoc.Selection.PickObjects(ObjectType.Element, mepCurveSelect,
                                        "请选择图元");
                                    foreach (Reference refElem in hRefElems)
                                    {
                                        Element tmpElem = doc.GetElement(refElem);
                                        hMepCurves.Add(tmpElem);

                                        // Only MEPCurve elements get a click-point record; other
                                        // picked elements are still added to hMepCurves.
                                        if (tmpElem is MEPCurve curve)
                                        {
                                            llstProCon.Add(new HYPiping<MEPCurve>(curve,
                                                refElem.GlobalPoint));
                                        }
                                    }
                                }
                            }

                            // With nothing picked, the round warns and continues before the
                            // transaction starts, so the finally finds it not started and does
                            // nothing.
                            if (hMepCurves.Count == 0)
                            {
                                HYMessageBox.Show("选择为空", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                continue;
                            }

                            #endregion

                            #region 判断逻辑

                            // areFour picks the pairwise two-group path. More than four elements
                            // always take it, exactly four take it only when GetIntersectResult
                            // returns true, and one to three elements always use the per-type
                            // path.
                            bool areFour = false;
                            if (hMepCurves.Count > 4)
                            {
                                areFour = true;
                            }

                            if (hMepCurves.Count == 4)
                            {
                                // For four curves, GetIntersectResult returns false when they form
                                // two crossing collinear pairs or when all their plan
                                // intersections meet at one point. Those cases go to the per-type
                                // path.
                                areFour = GetIntersectResult(doc, hMepCurves);
                            }

                            #endregion

                            // 开启事务
                            trans.Start();

                            #region 主逻辑

                            // Runs inside the transaction because it may delete fittings. A failed
                            // round therefore also restores those deleted fittings when the
                            // finally rolls back.
                            ClearExistingFittings(llstProCon);

                            if (areFour)
                            {
                                List<Element> group1 = new List<Element>();
                                List<Element> group2 = new List<Element>();
                                // DealTwoGroups fills two lists of equal length, and element i of
                                // group1 is connected to element i of group2. On false the round
                                // continues, and the finally rolls back the already started
                                // transaction.
                                if (!DealTwoGroups(doc, hMepCurves, ref group1, ref group2))
                                {
                                    continue;
                                }

                                int nMark = 0;
                                // The HasStarted test also ends the pair loop once a routine
                                // failure has rolled back the transaction, so later pairs are not
                                // attempted in that round.
                                for (int nIndex = 0; nIndex < group1.Count && trans.HasStarted(); nIndex++)
                                {
                                    Element elem1 = group1[nIndex];
                                    Element elem2 = group2[nIndex];
                                    List<Element> lstElemsTwo = new List<Element>();
                                    lstElemsTwo.Add(elem1);
                                    lstElemsTwo.Add(elem2);

                                    // The buckets are rebuilt for every pair, so each routine
                                    // receives the two elements of the current pair when both
                                    // match its type, and otherwise one element or none, which
                                    // does nothing.
                                    hPipes = new List<MEPCurve>();
                                    hDucts = new List<MEPCurve>();
                                    hConduits = new List<MEPCurve>();
                                    hCableTrays = new List<MEPCurve>();

                                    // Classification is by runtime type. An element of any other
                                    // type lands in no bucket, and its partner alone cannot form a
                                    // connection.
                                    foreach (var hMepCurve in lstElemsTwo)
                                    {
                                        if (hMepCurve is Pipe)
                                        {
                                            hPipes.Add(hMepCurve as Pipe);
                                        }
                                        else if (hMepCurve is Duct)
                                        {
                                            hDucts.Add(hMepCurve as Duct);
                                        }
                                        else if (hMepCurve is Conduit)
                                        {
                                            hConduits.Add(hMepCurve as Conduit);
                                        }
                                        else if (hMepCurve is CableTray)
                                        {
                                            hCableTrays.Add(hMepCurve as CableTray);
                                        }
                                    }

                                    // Reset for each pair. Every routine that reports a flag sets
                                    // it to 0 on entry and to -1 only on failure.
                                    nMark = 0;
                                    // On -1 the message is shown and the whole round's transaction
                                    // is rolled back, not just this pair, so earlier pairs of the
                                    // round are undone as well.
                                    DealAutoConnectPipe(hPipes, frm, myPipeConnect, doc, ref lstDelId, out nMark);
                                    if (nMark == -1)
                                    {
                                        MessageBox.Show("暂未完成此类型的自动连接", "提示", MessageBoxButtons.OK,
                                            MessageBoxIcon.Error);
                                        if (trans.HasStarted() && nMark == -1)
                                        {
                                            trans.RollBack();
                                        }
                                    }

                                    // The duct routine gets the raw combo angle rather than the
                                    // form itself. It may replace the helper's angle with PI/2
                                    // after asking the user.
                                    DealAutoConnectDuct(hDucts, frm.GetComboAngle(), myDuctConnect, doc, out nMark);
                                    if (nMark == -1)
                                    {
                                        MessageBox.Show("暂未完成此类型的自动连接", "提示", MessageBoxButtons.OK,
                                            MessageBoxIcon.Error);
                                        if (trans.HasStarted() && nMark == -1)
                                        {
                                            trans.RollBack();
                                        }
                                    }

                                    // The conduit routine follows the same flag contract as the
                                    // pipe routine, without the riser attempt.
                                    DealAutoConnectConduit(hConduits, frm, myConduitConnect, doc, out nMark);
                                    if (nMark == -1)
                                    {
                                        MessageBox.Show("暂未完成此类型的自动连接", "提示", MessageBoxButtons.OK,
                                            MessageBoxIcon.Error);
                                        if (trans.HasStarted() && nMark == -1)
                                        {
                                            trans.RollBack();
                                        }
                                    }

                                    // The cable tray routine reports no flag. For trays that are
                                    // not both vertical, failure surfaces as an exception, which
                                    // the generic catch shows before continuing with the next
                                    // round.
                                    var dAngle = frm.GetComboAngle();
                                    DealAutoConnectCabletray(hCableTrays, dAngle, myCableTrayConnect, doc);
                                }

                                // Reached after all pairs. If a routine already rolled back,
                                // HasStarted is false and nothing happens; otherwise the last
                                // value written to nMark decides between rollback and commit.
                                if (trans.HasStarted())
                                {
                                    if (nMark == -1)
                                    {
                                        trans.RollBack();
                                    }
                                    else
                                    {
                                        trans.Commit();
                                    }
                                }
                            }
                            else
                            {
                                // Per-type path: every routine receives its whole bucket at once,
                                // so three pipes, for example, reach the pipe routine together.
                                foreach (var hMep in hMepCurves)
                                {
                                    if (hMep is Pipe)
                                    {
                                        hPipes.Add(hMep as Pipe);
                                    }
                                    else if (hMep is Duct)
                                    {
                                        hDucts.Add(hMep as Duct);
                                    }
                                    else if (hMep is Conduit)
                                    {
                                        hConduits.Add(hMep as Conduit);
                                    }
                                    else if (hMep is CableTray)
                                    {
                                        hCableTrays.Add(hMep as CableTray);
                                    }
                                }

                                // Shared by the three routines below. Each call overwrites it, so
                                // after the conduit call it holds only the conduit result.
                                int nMark = 0;

                                // A pipe failure shows the message and rolls the transaction back
                                // at once. The later routines still run, but their edits are no
                                // longer inside a started transaction.
                                DealAutoConnectPipe(hPipes, frm, myPipeConnect, doc, ref lstDelId, out nMark);
                                if (nMark == -1)
                                {
                                    MessageBox.Show("暂未完成此类型的自动连接", "提示", MessageBoxButtons.OK,
                                        MessageBoxIcon.Error);
                                    if (trans.HasStarted())
                                    {
                                        if (nMark == -1)
                                        {
                                            trans.RollBack();
                                        }
                                        else
                                        {
                                            trans.Commit();
                                        }
                                    }
                                }

                                // Duct failure handling matches the pipe case: the message is
                                // shown, then the transaction is rolled back if it is still open.
                                DealAutoConnectDuct(hDucts, frm.GetComboAngle(), myDuctConnect, doc, out nMark);
                                if (nMark == -1)
                                {
                                    MessageBox.Show("暂未完成此类型的自动连接", "提示", MessageBoxButtons.OK,
                                        MessageBoxIcon.Error);
                                    if (trans.HasStarted() && nMark == -1)
                                    {
                                        trans.RollBack();
                                    }
                                }

                                // Conduit failure handling is the same; the flag written here is
                                // the one that the final commit check reads.
                                DealAutoConnectConduit(hConduits, frm, myConduitConnect, doc, out nMark);
                                if (nMark == -1)
                                {
                                    MessageBox.Show("暂未完成此类型的自动连接", "提示", MessageBoxButtons.OK,
                                        MessageBoxIcon.Error);
                                    if (trans.HasStarted() && nMark == -1)
                                    {
                                        trans.RollBack();
                                    }
                                }

                                var dAngle = frm.GetComboAngle();
                                DealAutoConnectCabletray(hCableTrays, dAngle, myCableTrayConnect, doc);
                                // Commit happens only if no earlier rollback ended the transaction
                                // and the last flag is not -1. Tray failures reach the catch
                                // blocks instead and never get here.
                                if (trans.HasStarted())
                                {
                                    if (nMark == -1)
                                    {
                                        trans.RollBack();
                                    }
                                    else
                                    {
                                        trans.Commit();
                                    }
                                }
                            }

                            #endregion
                        }

                        #region 异常处理

                        catch (Autodesk.Revit.Exceptions.OperationCanceledException e)
                        {
                            // The Revit pick calls raise OperationCanceledException when the user
                            // presses Esc. While EscFlag is true the hook is stopped, the form is
                            // closed and the command ends with Succeeded; the finally rolls back
                            // whatever the round had started.
                            if (frm.EscFlag)
                            {
                                quickselect.HookStop();
                                frm.Close();
                                return Result.Succeeded;
                            }

                            // With EscFlag false, the cancel only ends the current round and a new
                            // pick starts.
                            continue;
                        }
                        catch (Autodesk.Revit.Exceptions.InvalidOperationException e)
                        {
                            // An InvalidOperationException shows its message, with an extra
                            // warning when nothing was picked. The round then ends, the finally
                            // rolls back, and the loop carries on.
                            if (hMepCurves.Count == 0)
                            {
                                HYMessageBox.Show("选择为空", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            }

                            MessageBox.Show(e.Message);
                        }
                        catch (Exception e)
                        {
                            // Any other exception ends the command only when the active view is
                            // the project browser. Otherwise its message is shown and picking
                            // resumes with the next round.
                            if (doc.ActiveView.ViewType == ViewType.ProjectBrowser)
                            {
                                quickselect.HookStop();
                                return Result.Succeeded;
                            }
                            else
                            {
                                HYMessageBox.Show(e.Message, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                continue;
                            }
                        }

                        #endregion

                        finally
                        {
                            // Covers every way a round can end: continue, return or a caught
                            // exception. A transaction still Started or in Error is rolled back,
                            // so only the explicit Commit calls keep changes.
                            if (trans != null)
                            {
                                switch (trans.GetStatus())
                                {
                                    case TransactionStatus.Started:
                                        trans.RollBack();
                                        break;
                                    case TransactionStatus.Error:
                                        trans.RollBack();
                                        break;
                                    default: break;
                                }
                            }
                        }
                    }
                }
            }
            catch (Autodesk.Revit.Exceptions.OperationCanceledException e)
            {
                // Outer handlers cover failures outside the round loop, such as creating or
                // showing the form. Every path returns Succeeded, even after showing an error.
                quickselect.HookStop();
                return Result.Succeeded;
            }
            catch (Exception e)
            {
                // Project-browser focus gets its own warning text; all other exceptions show their
                // own message.
                if (commandData.Application.ActiveUIDocument.Document.ActiveView.ViewType == ViewType.ProjectBrowser)
                {
                    HYMessageBox.Show("不能在未开启临时视图时单击连接\n请在临时视图中使用此项功能！", MessageBoxButtons.OK,
                        MessageBoxIcon.Warning);
                    quickselect.HookStop();
                    return Result.Succeeded;
                }
                else
                {
                    MessageBox.Show(e.Message, "提示", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    quickselect.HookStop();
                    return Result.Succeeded;
                }
            }
            finally
            {
                // Runs after every return above, so the hook is always stopped when the command
                // ends.
                quickselect?.HookStop();
                if (tran != null)
                {
                    switch (tran.GetStatus())
                    {
                        case TransactionStatus.Started:
                            tran.Commit();
                            break;
                        case TransactionStatus.Error:
                            tran.RollBack();
                            break;
                        default: break;
                    }
                }
            }
        }

        #endregion

        #region 主逻辑

        #region 是否求交标志

        /// <summary>  是否求交标志判断
        /// 
        /// </summary>
        /// <param name="doc">文件操作</param>
        /// <param name="elementSelection">元素集合</param>
        /// <returns></returns>
        public bool GetIntersectResult(Document doc, IList<Element> elementSelection)
        {
            //该方法判断是否求交
            //1）在模型上的两根管道共面判断
            WelviVio.Revit.HYLine lineA = new WelviVio.Revit.HYLine((elementSelection[0].Location as LocationCurve).Curve as Line);
            // Decides whether four curves use the pairwise path (true) or the per-type path
            // (false). First, if the lines split into two collinear pairs, as judged by
            // IsLineOnLine, and unbounded representatives of the two pairs intersect, the four are
            // treated as one crossing and false is returned.
            WelviVio.Revit.HYLine lineB = new WelviVio.Revit.HYLine((elementSelection[1].Location as LocationCurve).Curve as Line);
            WelviVio.Revit.HYLine lineC = new WelviVio.Revit.HYLine((elementSelection[2].Location as LocationCurve).Curve as Line);
            WelviVio.Revit.HYLine lineD = new WelviVio.Revit.HYLine((elementSelection[3].Location as LocationCurve).Curve as Line);
            if (lineA.IsLineOnLine(lineB.Line) && lineC.IsLineOnLine(lineD.Line))
            {
                // The lines are made unbounded so that the intersection test also finds crossings
                // beyond the drawn ends of the segments.
                lineA.MakeUnBound();
                lineC.MakeUnBound();
                if (lineA.IntersectionPoint(lineC.Line) != null)
                {
                    return false;
                }
            }
            else if (lineA.IsLineOnLine(lineC.Line) && lineB.IsLineOnLine(lineD.Line))
            {
                lineA.MakeUnBound();
                lineB.MakeUnBound();
                if (lineA.IntersectionPoint(lineB.Line) != null)
                {
                    return false;
                }
            }
            else if (lineA.IsLineOnLine(lineD.Line) && lineB.IsLineOnLine(lineC.Line))
            {
                lineA.MakeUnBound();
                lineC.MakeUnBound();
                if (lineA.IntersectionPoint(lineC.Line) != null)
                {
                    return false;
                }
            }

            //2）在视图平面上投影共交判断
            Plane planeView = CreatePlanByNormalAndOrigin(doc.ActiveView.ViewDirection, doc.ActiveView.Origin);
            // Second test: the four location lines are shifted onto the plane through the view
            // origin, normal to the view direction, and then compared in that view.
            lineA = new WelviVio.Revit.HYLine(CalcProjCurveOnPlane(
                        (elementSelection[0].Location as LocationCurve).Curve as Line,
                        planeView) as Line);
            lineB = new WelviVio.Revit.HYLine(CalcProjCurveOnPlane(
                        (elementSelection[1].Location as LocationCurve).Curve as Line,
                        planeView) as Line);
            lineC = new WelviVio.Revit.HYLine(CalcProjCurveOnPlane(
                        (elementSelection[2].Location as LocationCurve).Curve as Line,
                        planeView) as Line);
            lineD = new WelviVio.Revit.HYLine(CalcProjCurveOnPlane(
                        (elementSelection[3].Location as LocationCurve).Curve as Line,
                        planeView) as Line);
            // All four projected lines are unbounded, so the six pairwise tests below find every
            // crossing of non-parallel lines in the view.
            lineA.MakeUnBound();
            lineB.MakeUnBound();
            lineC.MakeUnBound();
            lineD.MakeUnBound();
            // Holds one entry per pair: AB, AC, AD, BC, BD and CD. An entry is null when
            // IntersectionPoint finds no point, for example for parallel lines.
            List<XYZ> ptLists = new List<XYZ>();
            ptLists.Add(lineA.IntersectionPoint(lineB.Line));
            ptLists.Add(lineA.IntersectionPoint(lineC.Line));
            ptLists.Add(lineA.IntersectionPoint(lineD.Line));

            ptLists.Add(lineB.IntersectionPoint(lineC.Line));
            ptLists.Add(lineB.IntersectionPoint(lineD.Line));
            ptLists.Add(lineC.IntersectionPoint(lineD.Line));
            // All six null means the four lines are mutually parallel in view, such as four
            // side-by-side runs, and they are paired by the grouping path.
            if (ptLists[0] == null && ptLists[1] == null && ptLists[2] == null && ptLists[3] == null && ptLists[4] == null && ptLists[5] == null)
            {
                return true;
            }

            // Two non-null points that differ mean separate crossings. For example, runs at y=0
            // and y=1 crossing runs at x=0 and x=1 give (0,0), (1,0), (0,1) and (1,1), so the
            // result is true.
            for (int nIndex = 0; nIndex < ptLists.Count; nIndex++)
            {
                for (int mIndex = nIndex + 1; mIndex < ptLists.Count; mIndex++)
                {
                    if (ptLists[nIndex] != null && ptLists[mIndex] != null)
                    {
                        if (ptLists[nIndex].IsAlmostEqualTo(ptLists[mIndex]) == false)
                        {
                            //相交但不共点
                            return true;
                        }
                    }
                }
            }

            // Reached when every crossing found coincides at one point, or when only one crossing
            // exists.
            return false;
        }

        #endregion

        #region 处理自动连接

        /// <summary>  处理自动连接
        /// 
        /// </summary> 
        /// <param name="pipes">管道集合</param>
        /// <param name="form">主窗体</param>
        /// <param name="myPipeConnect">水管连接类</param>
        /// <param name="doc">文件操作</param>
        /// <param name="lstDelId">出参 增删改元素ID列表</param>
        /// <param name="nMark">标识</param>
        public void DealAutoConnectPipe(IList<MEPCurve> pipes, FrmPipeAutoConnect form, HYPipeConnect myPipeConnect,
            Document doc, ref List<ElementId> lstDelId, out int nMark)
        {
            // Pipe routine. With fewer than two pipes nothing happens and nMark stays 0.
            nMark = 0;

            if (pipes != null && pipes.Count >= 2)
            {
                // The riser utility is always tried first, with the combo angle. The generic pipe
                // helper is tried only when the riser attempt fails without acting.
                var pipeConnectUtil = new RiserAutoConnectUtils.RiserAutoConnectUtil(pipes.ToList());
                pipeConnectUtil.m_dAngle = form.GetComboAngle();

                if (!pipeConnectUtil.AutoConnectRiser(true))
                {
                    // A failed riser attempt that HasAction reports as having acted sets -1 at
                    // once, and the generic helper is not tried.
                    if (pipeConnectUtil.HasAction)
                    {
                        nMark = -1;

                        return;
                    }
                    else if (!pipeConnectUtil.HasAction)
                    {
                        // Fallback: the generic helper gets the same combo angle and every pipe in
                        // the bucket. If it returns false the routine sets -1.
                        myPipeConnect.dAngle = form.GetComboAngle();
                        if (myPipeConnect.NewSomeConnect(pipes.Cast<Pipe>().ToList()) == false)
                        {
                            nMark = -1;
                            return;
                        }
                        // Regenerate updates the model so that the routines run next in the same
                        // transaction see the fittings just created.
                        doc.Regenerate();
                        return;
                    }
                }


                // Reached only when AutoConnectRiser returned true. The utility's union IDs are
                // appended to the caller's list, which lives for the whole command run.
                lstDelId.AddRange(pipeConnectUtil.GetUnionId());
            }
        }

        /// <summary>
        /// 给风管倒角
        /// </summary>
        /// <param name="ducts"></param>
        /// <param name="dAngle"></param>
        /// <param name="myDuctConnect"></param>
        /// <param name="doc"></param>
        /// <param name="nMark"></param>
        public void DealAutoConnectDuct(IList<MEPCurve> ducts, double dAngle, HYDuctConnect myDuctConnect,
            Document doc, out int nMark)
        {
            // bIsRect and bIsYZW are reset on every call because the helper object is shared by
            // all rounds and pairs. bIsYZW is read again after NewSomeConnect, which decides which
            // fallbacks run.
            nMark = 0;
            myDuctConnect.bIsRect = false;
            myDuctConnect.bIsYZW = false; //不发生翻转
            // Only the first two ducts feed the face, vertical and IsRect tests below;
            // NewSomeConnect and the tee fallbacks receive the whole list.
            if (ducts != null && ducts.Count >= 2)
            {
                // The caller's angle is stored on the helper. The non-vertical branch below may
                // replace it with PI/2, and the helper keeps that value until the next call.
                myDuctConnect.dAngle = dAngle;

                WelviVio.Revit.HYPiping<Duct> ductFirst = new WelviVio.Revit.HYPiping<Duct>(ducts[0] as Duct);
                WelviVio.Revit.HYPiping<Duct> ductSecond = new WelviVio.Revit.HYPiping<Duct>(ducts[1] as Duct);

                PlanarFace planarFaceOne;
                PlanarFace planarFaceTwo;
                // GetPlanarFace looks for an end face whose normal is parallel to the duct axis.
                // If either lookup yields null, the routine returns with nMark 0, so no failure
                // message appears.
                planarFaceOne = GetPlanarFace(ductFirst.Piping);
                planarFaceTwo = GetPlanarFace(ductSecond.Piping);
                if (planarFaceOne == null || planarFaceTwo == null)
                {
                    return;
                }
                // For two vertical ducts the end face outlines are compared. Overlapping or nested
                // outlines get a transition, coincident ones are merged, and separate ones or any
                // other result are bridged with a temporary duct and two elbows.
                if (ductFirst.IsZAxis() && ductSecond.IsZAxis())
                {
                    TopologyRelateKindEnum state =
                        SelectConnectTypeZAxis(planarFaceOne, planarFaceTwo, doc, ductFirst.Piping, ductSecond.Piping);
                    if (state.Equals(TopologyRelateKindEnum.Crosses) ||
                        state.Equals(TopologyRelateKindEnum.Contains))
                    {
                        // A failed transition returns with nMark still 0: no failure is reported,
                        // and the round may still commit.
                        if (myDuctConnect.NewTransitionFitting(ducts.Cast<Duct>().ToList()) == false)
                        {
                            return;
                        }
                    }
                    else if (state.Equals(TopologyRelateKindEnum.Relateless))
                    {
                        ductFirst.Combine(ductSecond.Piping);
                    }
                    else
                    {
                        // Brute-force search for the closest pair of connector origins across both
                        // ducts. With two connectors each, four distances are compared; with gaps
                        // of 3 and 5, for example, the 3-unit pair wins.
                        Connector firstSecondConnector = null;
                        Connector firstFirstConnector = null;

                        double dMinDis = double.MaxValue;
                        foreach (Connector connector in ductFirst.Piping.ConnectorManager.Connectors)
                        {
                            foreach (Connector subConnector in ductSecond.Piping.ConnectorManager.Connectors)
                            {
                                double dConnDis = connector.Origin.DistanceTo(subConnector.Origin);
                                if (dConnDis < dMinDis)
                                {
                                    firstFirstConnector = connector;
                                    firstSecondConnector = subConnector;
                                    dMinDis = dConnDis;
                                }
                            }
                        }

                        // origin1End is the nearest connector of the second duct, brought to the
                        // height of the first one. The base run is horizontal, running from the
                        // first connector.
                        XYZ origin1End = new XYZ(firstSecondConnector.Origin.X,
                            firstSecondConnector.Origin.Y, firstFirstConnector.Origin.Z);
                        Line lineBase = Line.CreateBound(firstFirstConnector.Origin, origin1End);

                        // The temporary bridge is a copy of the first duct placed at zero offset,
                        // so it takes the type and size of the first duct. Its location curve is
                        // then replaced by the horizontal base line.
                        MEPCurve ductTmp = doc.GetElement(ElementTransformUtils.CopyElement(doc,
                            ductFirst.Piping.Id, XYZ.Zero).First()) as MEPCurve;
                        LocationCurve lcOne = ductTmp.Location as LocationCurve;
                        lcOne.Curve = lineBase;

                        // heiOne is the horizontal gap between the connectors, and dis is the rise
                        // over that gap at the chosen angle. For example, a gap of 2 at PI/4 gives
                        // 2 × tan(PI/4) = 2. An angle of exactly PI/2 leaves dis at 0.
                        var heiOne = firstFirstConnector.Origin.DistanceTo(origin1End);
                        double dis = 0;
                        if (myDuctConnect.dAngle.Equals(Math.PI / 2) == false)
                        {
                            dis = heiOne * Math.Tan(myDuctConnect.dAngle);
                        }

                        // heiDuct is the Z midpoint of the first duct's axis. dm is +1 when the
                        // second duct's nearest connector is at or above that midpoint, and -1
                        // when it is below.
                        var heiDuct = (ductFirst.Piping.Location as LocationCurve).Curve.GetEndPoint(0).Z
                            + (ductFirst.Piping.Location as LocationCurve).Curve.GetEndPoint(1).Z;
                        heiDuct /= 2;
                        double dm = 0;
                        if (firstSecondConnector.Origin.Z >= heiDuct)
                        {
                            dm = 1;
                        }
                        else
                        {
                            dm = -1;
                        }

                        if (dm == 1)
                        {
                            if (firstSecondConnector.Origin.Z < heiDuct)
                            {
                                return;
                            }
                        }
                        else
                        {
                            if (firstSecondConnector.Origin.Z > heiDuct)
                            {
                                return;
                            }
                        }

                        // origin2End lies in plan over the second connector, at the first
                        // connector's height shifted by dis in direction dm. For example, a first
                        // connector at Z 10 with dis 2 and dm -1 gives Z 8.
                        XYZ origin2End = new XYZ(firstSecondConnector.Origin.X, firstSecondConnector.Origin.Y,
                            firstFirstConnector.Origin.Z + dis * dm);

                        // The temporary duct now runs from the first duct's connector to
                        // origin2End, sloping at the chosen angle.
                        lcOne.Curve = Line.CreateBound(firstFirstConnector.Origin, origin2End);

                        MEPCurve mepSecond = ductSecond.Piping;
                        // The second duct is passed by ref to ExtendMepToPoint together with
                        // origin2End, so that its end reaches the end of the bridge.
                        RiserAutoConnectUtils.RiserAutoConnectUtil.ExtendMepToPoint(origin2End, ref mepSecond);

                        double dValue = 0;

                        // The bridge connectors nearest each end point are looked up; the distance
                        // value returned through dValue is not used.
                        var firCon = RiserAutoConnectUtils.RiserAutoConnectUtil.GetNearPointConnector(ductTmp,
                            firstFirstConnector.Origin, out dValue);
                        var secCon = RiserAutoConnectUtils.RiserAutoConnectUtil.GetNearPointConnector(ductTmp,
                            origin2End, out dValue);


                        if (firstFirstConnector != null && firstSecondConnector != null)
                        {
                            // Two elbows are placed: one joins the bridge's start to the first
                            // duct, and the other joins its far end to the second duct's nearest
                            // connector.
                            doc.Create.NewElbowFitting(firCon, firstFirstConnector);
                            doc.Create.NewElbowFitting(secCon, firstSecondConnector);
                        }
                    }
                }
                else
                {
                    // Non-vertical pairs. When IsRect is true and exactly one duct is vertical, an
                    // angle below PI/2 needs user confirmation. On Yes the angle is forced to
                    // PI/2; on No the routine returns with nMark 0.
                    if (ductFirst.IsRect())
                    {
                        if ((ductFirst.IsZAxis() && ductSecond.IsZAxis() == false)
                            || (ductFirst.IsZAxis() == false && ductSecond.IsZAxis()))
                        {
                            if (myDuctConnect.dAngle < Math.PI / 2)
                            {
                                if (MessageBox.Show("是否是非矩形类型段的连接?", "提示", MessageBoxButtons.YesNo,
                                        MessageBoxIcon.Question) != DialogResult.Yes)
                                {
                                    return;
                                }

                                myDuctConnect.dAngle = Math.PI / 2.0;
                            }
                        }
                        else if (myDuctConnect.dAngle <= Math.PI / 2)
                        {
                            myDuctConnect.bIsRect = true;
                        }
                    }
                    else
                    {
                        myDuctConnect.bIsRect = true;
                    }

                    // First attempt. Each fallback below runs only while bRes is false, and which
                    // fallbacks run depends on bIsYZW as NewSomeConnect leaves it.
                    bool bRes = myDuctConnect.NewSomeConnect(ducts.Cast<Duct>().ToList());

                    #region 倾斜135°的是否能连接

                    // The first fallback, used when bIsYZW is false, tries an inclined tee
                    // connection with the helper's current angle.
                    if (myDuctConnect.bIsYZW == false && bRes == false)
                    {
                        bRes = HYDuctConnect.ConnectInclinedMepTeeFitting(ducts.ToList(),
                            myDuctConnect.dAngle, doc, true);
                    }

                    #endregion

                    #region 非90 的自动连接

                    if (myDuctConnect.bIsYZW == false && bRes == false)
                    {
                        // The test uses the caller's dAngle, not the helper's possibly forced
                        // value, within 1e-9 of PI/2. The last argument is false only at a right
                        // angle.
                        if (Math.Abs(dAngle - Math.PI / 2) < 0.000000001)
                        {
                            bRes = new HYDuctConnect().ConnectMepTeeFittingForAngle(ducts.ToList(),
                                myDuctConnect.dAngle, doc, false);
                        }
                        else
                        {
                            bRes = new HYDuctConnect().ConnectMepTeeFittingForAngle(ducts.ToList(),
                                myDuctConnect.dAngle, doc, true);
                        }
                    }

                    #endregion

                    #region 异型异形连接

                    // Used only when bIsYZW is true. SelectConnectType compares the two end-face
                    // polygons: Crosses or Contains leads to a transition fitting, and any other
                    // result, Empty included, leads to an angled elbow connection.
                    if (bRes == false && myDuctConnect.bIsYZW == true)
                    {
                        TopologyRelateKindEnum state =
                            SelectConnectType(planarFaceOne, planarFaceTwo, doc, ductFirst.Piping, ductSecond.Piping);
                        if (state.Equals(TopologyRelateKindEnum.Crosses) ||
                            state.Equals(TopologyRelateKindEnum.Contains))
                        {
                            bRes = myDuctConnect.NewTransitionFitting(ducts.Cast<Duct>().ToList());
                        }
                        else
                        {
                            bRes = RiserAutoConnectUtils.RiserAutoConnectUtil.ConnectMepEblowFittingForAngle(
                                ducts.ToList(),
                                myDuctConnect.dAngle, doc);
                        }
                    }

                    #endregion

                    // A failure that survives every fallback sets -1, so the caller shows the
                    // message and rolls back the round.
                    if (bRes == false)
                    {
                        nMark = -1;
                        return;
                    }

                    // Regenerate runs only after a successful non-vertical connection; the
                    // vertical branch above does not regenerate.
                    doc.Regenerate();
                }
            }
        }

        /// <summary>
        /// 获取平面
        /// </summary>
        /// <param name="duct"></param>
        /// <returns></returns>
        public static PlanarFace GetPlanarFace(Element duct)
        {
            // Searches the element's solids for a planar face whose normal is parallel to the
            // element's axis, which is an end face, and returns the first match found.
            List<CurveLoop> curveProfile = new List<CurveLoop>();
            PlanarFace planarFace = null;
            // ComputeReferences is enabled so that the faces returned carry geometry references.
            Options op = new Options();
            op.ComputeReferences = true;
            GeometryElement ge = duct.get_Geometry(op);

            // Structural framing and column categories have their own geometry and axis handling;
            // every other element goes to the else branch.
            if (duct.Category.Id.IntegerValue == (int)BuiltInCategory.OST_StructuralFraming
                || duct.Category.Id.IntegerValue == (int)BuiltInCategory.OST_StructuralColumns
                || duct.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Columns)
            {
                foreach (GeometryObject obj in ge)
                {
                    // For these categories the geometry is read from each GeometryInstance's
                    // symbol geometry, which is in the family's own coordinates, and not from
                    // top-level solids.
                    foreach (GeometryObject subObj in (obj as GeometryInstance).GetSymbolGeometry())
                    {
                        Solid solid = subObj as Solid;
                        if (solid == null)
                        {
                            continue;
                        }

                        foreach (var face in solid.Faces)
                        {
                            planarFace = face as PlanarFace;
                            Line lineOne = null;
                            // Elements with a location curve use that curve as their axis. Columns
                            // without one get a vertical axis built from their levels and offsets.
                            if (duct.Location is LocationCurve)
                            {
                                lineOne = ((duct.Location as LocationCurve).Curve as Line);
                            }
                            else if (duct.Category.Id.IntegerValue == (int)BuiltInCategory.OST_StructuralColumns
                                     || duct.Category.Id.IntegerValue ==
                                     (int)BuiltInCategory.OST_Columns)
                            {
                                //柱构件由底部、顶部标高及偏移构造竖直轴线
                                List<Element> lstLevels
                                    = new FilteredElementCollector(duct.Document).OfCategory(
                                        BuiltInCategory.OST_Levels).WhereElementIsNotElementType().ToList();
                                // Maps level names to their elevations so that level names stored
                                // in parameters can be turned into heights.
                                Dictionary<string, double> dicLevs = new Dictionary<string, double>();

                                foreach (Level level in lstLevels)
                                {
                                    dicLevs.Add(level.Name, level.Elevation);
                                }

                                // The display values of the parameters named 偏移 and 顶部偏移 are used
                                // as level names. If either name matches no level, this face is
                                // skipped.
                                var strName1 = duct.GetParameter("偏移").AsValueString();
                                var strName2 = duct.GetParameter("顶部偏移").AsValueString();
                                if (dicLevs.ContainsKey(strName1) == false || dicLevs.ContainsKey(strName2) == false)
                                {
                                    continue;
                                }

                                // Each end height is the level elevation plus the offset parsed
                                // from the offset parameter's display string, rounded to a whole
                                // number and divided by 304.8. For example, 3000 + 0 gives 3000 /
                                // 304.8 ≈ 9.84.
                                var doubleOri = Math.Round(dicLevs[strName1]
                                                           + Convert.ToDouble(duct.GetParameter("底部限制边偏移")
                                                               .AsValueString()))
                                                / 304.8;
                                var doubleOther = Math.Round(dicLevs[strName2]
                                                             + Convert.ToDouble(duct.GetParameter("顶部限制边偏移")
                                                                 .AsValueString()))
                                                  / 304.8;
                                // A column without a location curve is assumed to have a
                                // LocationPoint, which fixes the X and Y of the vertical axis.
                                var ptFix = (duct.Location as LocationPoint).Point;

                                lineOne = Line.CreateBound(new XYZ(ptFix.X, ptFix.Y, doubleOri),
                                    new XYZ(ptFix.X, ptFix.Y, doubleOther));
                            }

                            // A face qualifies only if it is planar and its normal is parallel to
                            // the axis. Side faces, whose normals are perpendicular to the axis,
                            // are passed over.
                            if (planarFace != null && planarFace.FaceNormal.IsParallelTo(lineOne.Direction))
                            {
                                return planarFace;
                            }
                        }
                    }
                }
            }
            else
            {
                // Ducts, cable trays and any other elements read their top-level solids and use
                // their location line as the axis.
                foreach (GeometryObject obj in ge)
                {
                    Solid solid = obj as Solid;
                    if (solid == null)
                    {
                        continue;
                    }

                    foreach (var face in solid.Faces)
                    {
                        planarFace = face as PlanarFace;
                        Line lineAxis = (duct.Location as LocationCurve).Curve as Line; //管道的方向
                        if (planarFace != null && planarFace.FaceNormal.IsParallelTo(lineAxis.Direction))
                        {
                            return planarFace;
                        }
                    }
                }
            }

            // If the loops end without a match, planarFace holds the cast of the last face
            // examined, which is null when that face was not planar, and that value is returned.
            return planarFace;
        }


        /// <summary>
        /// 连接前拓扑判断升降情况
        /// </summary>
        /// <param name="planarFaceOne">平面</param>
        /// <param name="planarFaceTwo">平面</param>
        /// <param name="doc">文件操作</param>
        /// <param name="hyDuct">第一个元素</param>
        /// <param name="hyDuct1">第二个元素</param>
        /// <returns></returns>
        public static TopologyRelateKindEnum SelectConnectType(PlanarFace planarFaceOne, PlanarFace planarFaceTwo,
            Document doc, Element hyDuct, Element hyDuct1)
        {
            // Builds polygons from the two end faces and returns their topological relation, or
            // Empty when TryGetPolygonRelate fails. Both elements must have a Line location curve.
            XYZ lineFirstDirect = ((hyDuct.Location as LocationCurve).Curve as Line)
                .Direction; //管道1的方向
            XYZ lineFirstDirect1 = ((hyDuct1.Location as LocationCurve).Curve as Line)
                .Direction; //管道2的方向

            // dAngleOne is the angle between the first face's normal and Z. For a horizontal
            // normal it is PI/2, so the rotation below, PI/2 - dAngleOne, is 0.
            double dAngleOne = planarFaceOne.FaceNormal.AngleTo(XYZ.BasisZ);

            //将管道的法线做投影
            Plane plane = CreatePlanByNormalAndOrigin(XYZ.BasisZ,
                XYZ.Zero);
            // The normal is treated as a point and flattened onto the XY plane through the origin,
            // which gives its horizontal part.
            XYZ ptOne = CalcProjPointByPlane(planarFaceOne.FaceNormal, plane); //法线的投影点

            XYZ nOne = null;
            XYZ nTwo = null;
            // The rotation axis is perpendicular to both the normal and its horizontal part. If
            // the two are parallel, as for a horizontal normal, the axis falls back to normal × Z.
            if (planarFaceOne.FaceNormal.IsParallelTo(ptOne))
            {
                nOne = planarFaceOne.FaceNormal.CrossProduct(XYZ.BasisZ);
            }
            else
            {
                nOne = planarFaceOne.FaceNormal.CrossProduct(ptOne);
            }

            // The second face's axis is built against the first face's flattened normal, and both
            // faces are rotated by the first face's angle.
            if (planarFaceTwo.FaceNormal.IsParallelTo(ptOne))
            {
                nTwo = planarFaceTwo.FaceNormal.CrossProduct(XYZ.BasisZ);
            }
            else
            {
                nTwo = planarFaceTwo.FaceNormal.CrossProduct(ptOne);
            }

            // Rotating by PI/2 - dAngleOne turns a tilted normal until it is horizontal. For a
            // normal at 45° to Z, for example, the rotation is PI/4.
            Transform transformFirst1 = Transform.CreateRotation(nOne,
                Math.PI / 2 - dAngleOne); //将管道旋转到竖直平面，与高度平面平行
            Transform transformFirst2 = Transform.CreateRotation(nTwo,
                Math.PI / 2 - dAngleOne); //将管道旋转到竖直平面，与高度平面平行

            // Each face is first projected onto a plane through the view origin, normal to its own
            // duct's direction, and then rotated.
            Autodesk.Revit.DB.Plane planeOne = CreatePlanByNormalAndOrigin(lineFirstDirect, doc.ActiveView.Origin);

            RevitPolygonDataBean polygonDataBean1 =
                GetPolygonDataFromFilledRegion(planarFaceOne, planeOne, transformFirst1);

            Plane planeTwo = CreatePlanByNormalAndOrigin(lineFirstDirect1, doc.ActiveView.Origin);

            RevitPolygonDataBean polygonDataBean2 =
                GetPolygonDataFromFilledRegion(planarFaceTwo, planeTwo, transformFirst2);

            // The initial value is replaced by TryGetPolygonRelate on success and is never read on
            // failure.
            TopologyRelateKindEnum state = new TopologyRelateKindEnum();
            // A false result maps to Empty. Callers treat Empty like every relation other than
            // Crosses, Contains and Relateless, so it leads to the bridge or elbow path.
            if (new RevitPolygonRelateOperater().TryGetPolygonRelate(polygonDataBean1,
                    polygonDataBean2,
                    ref state) == false)
            {
                return TopologyRelateKindEnum.Empty;
            }

            return state;
        }

        /// <summary>
        /// Variant used for two vertical runs. Each face is projected onto a plane normal to its
        /// element's direction, with no rotation, and the polygon relation is returned, or Empty.
        /// The direction comes from a level-based axis for columns, from a host face normal for
        /// generic models and from the location line otherwise.
        /// </summary>
        public static TopologyRelateKindEnum SelectConnectTypeZAxis(PlanarFace planarFaceOne, PlanarFace planarFaceTwo,
            Document doc, Element hyDuct, Element hyDuct1)
        {
            XYZ lineFirstDirect = null;
            XYZ lineFirstDirect1 = null;


            // Level name to elevation map. A parameter value that names no level makes the lookup
            // throw, and that exception surfaces in the round's catch in Execute as a message.
            List<Element> lstlevel = new FilteredElementCollector(doc)
                .OfCategory(BuiltInCategory.OST_Levels).WhereElementIsNotElementType().ToList();
            Dictionary<string, double> dLev = new Dictionary<string, double>();
            foreach (Level level in lstlevel)
            {
                dLev.Add(level.Name, level.Elevation);
            }

            if (hyDuct.Category.Id.IntegerValue == (int)BuiltInCategory.OST_StructuralColumns ||
                hyDuct.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Columns)
            {
                // Same axis construction as in GetPlanarFace: display values used as level names,
                // plus offsets, rounded and divided by 304.8.
                var strOne = hyDuct.GetParameter("偏移").AsValueString();
                var strTwo = hyDuct.GetParameter("顶部偏移").AsValueString();
                var dLevel1 = Math.Round(dLev[strOne] +
                                         Convert.ToDouble(hyDuct.GetParameter("底部限制边偏移").AsValueString())) /
                              304.8;
                var dLevel2 = Math.Round(dLev[strTwo] +
                                         Convert.ToDouble(hyDuct.GetParameter("顶部限制边偏移").AsValueString())) /
                              304.8;
                var ptFix = (hyDuct.Location as LocationPoint).Point;

                lineFirstDirect = Line.CreateBound(new XYZ(ptFix.X, ptFix.Y, dLevel1),
                    new XYZ(ptFix.X, ptFix.Y, dLevel2)).Direction;
            }
            else if (hyDuct.Category.Id.IntegerValue == (int)BuiltInCategory.OST_GenericModel)
            {
                // Generic models use their host's geometry. The first planar face normal found
                // that is parallel neither to the view direction nor to the host's location line
                // becomes the direction.
                var fsSlab = (hyDuct as FamilyInstance).Host;
                Autodesk.Revit.DB.Element element = doc.GetElement(fsSlab.Id);

                Options options = new Options();
                GeometryElement slab = element.get_Geometry(options);
                XYZ vecNormal = null;
                foreach (var item in slab)
                {
                    if (item is Solid)
                    {
                        Solid solid = (Solid) item;
                        foreach (var planar in solid.Faces)
                        {
                            PlanarFace placeItem = planar as PlanarFace;
                            // The break leaves only the face loop, so a planar face from a later
                            // solid can replace the normal picked from an earlier one.
                            if (placeItem.FaceNormal.IsParallelTo(doc.ActiveView.ViewDirection) == false &&
                                placeItem.FaceNormal.IsParallelTo(((element.Location as LocationCurve).Curve as Line)
                                    .Direction) == false)
                            {
                                vecNormal = placeItem.FaceNormal;
                                if (vecNormal != null)
                                {
                                    break;
                                }
                            }
                        }
                    }
                }

                lineFirstDirect = vecNormal;
            }
            else
            {
                // Ducts and cable trays take the direction of their location line; for a vertical
                // run this is ±Z.
                lineFirstDirect = ((hyDuct.Location as LocationCurve).Curve as Line).Direction;
            }

            // For the second element the level-based branch also runs when its category name
            // contains 族, in addition to the two column categories.
            if (hyDuct1.Category.Name.Contains("族") || hyDuct1.Category.Id.IntegerValue ==
                (int)BuiltInCategory.OST_StructuralColumns || hyDuct1.Category.Id.IntegerValue ==
                (int)BuiltInCategory.OST_Columns)
            {
                var strOne = hyDuct1.GetParameter("偏移").AsValueString();
                var strTwo = hyDuct1.GetParameter("顶部偏移").AsValueString();
                var dLevel1 = Math.Round(dLev[strOne] +
                                         Convert.ToDouble(hyDuct1.GetParameter("底部限制边偏移").AsValueString())) /
                              304.8;
                var dLevel2 = Math.Round(dLev[strTwo] +
                                         Convert.ToDouble(hyDuct1.GetParameter("顶部限制边偏移").AsValueString())) /
                              304.8;
                var ptFix = (hyDuct1.Location as LocationPoint).Point;

                lineFirstDirect1 = Line.CreateBound(new XYZ(ptFix.X, ptFix.Y, dLevel1),
                    new XYZ(ptFix.X, ptFix.Y, dLevel2)).Direction;
            }
            else if (hyDuct1.Category.Id.IntegerValue == (int)BuiltInCategory.OST_GenericModel)
            {
                var fsSlab = (hyDuct1 as FamilyInstance).Host;
                Autodesk.Revit.DB.Element element = doc.GetElement(fsSlab.Id);

                Options options = new Options();
                GeometryElement slab = element.get_Geometry(options);
                XYZ vecNormal = null;
                foreach (var item in slab)
                {
                    if (item is Solid)
                    {
                        Solid solid = (Solid) item;
                        foreach (var planar in solid.Faces)
                        {
                            PlanarFace placeItem = planar as PlanarFace;
                            if (placeItem.FaceNormal.IsParallelTo(doc.ActiveView.ViewDirection) == false &&
                                placeItem.FaceNormal.IsParallelTo(((element.Location as LocationCurve).Curve as Line)
                                    .Direction) == false)
                            {
                                vecNormal = placeItem.FaceNormal;
                                if (vecNormal != null)
                                {
                                    break;
                                }
                            }
                        }
                    }
                }

                lineFirstDirect1 = vecNormal;
            }
            else
            {
                lineFirstDirect1 = ((hyDuct1.Location as LocationCurve).Curve as Line).Direction;
            }

            // Both planes pass through the view origin. Only their normals differ, each following
            // its own element's direction.
            Plane planeOne = CreatePlanByNormalAndOrigin(lineFirstDirect, doc.ActiveView.Origin);
            Plane planeTwo = CreatePlanByNormalAndOrigin(lineFirstDirect1, doc.ActiveView.Origin);
            
            //获取面的各项数据
            RevitPolygonDataBean polygonDataBean1 =
                GetPolygonDataFromFilledRegion(planarFaceOne, planeOne, null);
            RevitPolygonDataBean polygonDataBean2 =
                GetPolygonDataFromFilledRegion(planarFaceTwo, planeTwo, null);



            TopologyRelateKindEnum state = new TopologyRelateKindEnum();
            // Returns Empty on failure, exactly like SelectConnectType.
            if (new RevitPolygonRelateOperater().TryGetPolygonRelate(polygonDataBean1,
                    polygonDataBean2,
                    ref state) == false)
            {
                return TopologyRelateKindEnum.Empty;
            }

            return state;
        }

        /// <summary>
        /// 两管道轴线垂直，有交点
        /// </summary>
        /// <param name="planarFaceOne">平面</param>
        /// <param name="pt">点</param>
        /// <returns></returns>
        public XYZ GetPoint(PlanarFace planarFaceOne, XYZ pt)
        {
            //两条管道互相垂直时，首先获取两根管道的中心线上的点
            // 获取第一个管道侧面的点
            // 由中心线的点向侧面的点做直线，并且和侧面的点的高程做直线，求交点，两条直线的交点是要求的互相垂直的连接点。

            Plane plane = CreatePlanByNormalAndOrigin(XYZ.BasisZ, XYZ.Zero);
            // Finds a connection point for two perpendicular runs. pt is flattened onto Z=0 to
            // give ptThree, and ptFace is the point of the face closest to ptThree.
            XYZ ptThree = CalcProjPointByPlane(pt, plane); //中心线上的点的投影

            XYZ ptFace = planarFaceOne.Project(ptThree)
                .XYZPoint; //获取第一个管道侧面的点 
            XYZ ptFour = CalcProjPointByPlane(ptFace, plane);

            // Two unbounded lines are built: one from pt to ptFace and one through the flattened
            // ptThree and ptFace. CreateBound throws if either pair of points is too close to form
            // a curve.
            Line lineTwo = Line.CreateBound(pt, ptFace); //生成第一根管道轴线中心点和侧面点的线
            Line lineFive = Line.CreateBound(ptThree, ptFour); //生成另一个管道的点

            lineTwo.MakeUnbound();
            lineFive.MakeUnbound();

            IntersectionResultArray resultArray = null; //求交
            // Only a single intersection point is accepted; overlapping or non-crossing lines give
            // null.
            if (lineTwo.Intersect(lineFive, out resultArray) == SetComparisonResult.Overlap)
            {
                if (resultArray == null || resultArray.Size != 1)
                    return null;
                else
                {
                    return resultArray.get_Item(0).XYZPoint;
                }
            }

            return null;
        }

        /// <summary>
        /// 生成矩形数据
        /// </summary>
        /// <param name="tempFace">临时面</param>
        /// <param name="plane">绘制平面</param>
        /// <param name="transform">变量</param>
        /// <returns></returns>
        public static RevitPolygonDataBean GetPolygonDataFromFilledRegion(PlanarFace tempFace, Plane plane,
            Transform transform)
        {
            // Converts a face's edge loops into curve loops projected onto plane and optionally
            // transformed. Loop 0 becomes the outer loop, any further loops form the inner list,
            // and both go to RevitPolygonDataBean together with 3.
            CurveLoop curveLoop = new CurveLoop();
            List<CurveLoop> curveLoops = null;
            List<XYZ> ptSave = new List<XYZ>();
            // Only the first edge loop is reoriented, because CurveLoop.Append requires each
            // segment to start where the previous one ended.
            foreach (var edgeArrayTemp in tempFace.EdgeLoops[0])
            {
                // Each edge is moved onto the plane by CalcProjCurveOnPlane before any transform
                // is applied.
                Curve curve = CalcProjCurveOnPlane((edgeArrayTemp as Edge).AsCurve(), plane);

                if (transform != null)
                {
                    Curve curveTransform = RevitVersionFuncs.CreateTransformed(transform, curve);
                    // The first transformed segment seeds the loop. Each later one is appended as
                    // is if it starts at the loop's current end, and reversed otherwise.
                    if (curveLoop.Count() == 0)
                    {
                        curveLoop.Append(curveTransform);
                    }
                    else
                    {
                        if (curveLoop.Last().GetEndPoint(1).IsAlmostEqualTo(curveTransform.GetEndPoint(0)))
                        {
                            curveLoop.Append(curveTransform);
                        }
                        else
                        {
                            curveLoop.Append(curveTransform.CreateReversed());
                        }
                    }
                }
                else
                {
                    // The untransformed path works on lines: remembered start points decide
                    // whether a segment must be flipped before it is appended.
                    Line line = curve as Line;
                    if (ptSave.Count > 0)
                    {
                        foreach (var ptTmp in ptSave)
                        {
                            // When a segment starts at the origin of an earlier one, it is
                            // reversed before it is appended like any other segment.
                            if ((curve as Line).Origin.DistanceTo(ptTmp) < 0.0001)
                            {
                                curve = Line.CreateBound(line.GetEndPoint(1), line.GetEndPoint(0));
                                break;
                            }
                        }
                    }

                    // CurveLoop.Append throws when a curve does not continue the loop. The catch
                    // retries once with the segment reversed, and a second failure escapes to the
                    // caller.
                    try
                    {
                        curveLoop.Append(curve);
                    }
                    catch (Exception e)
                    {
                        XYZ ptStart = curve.GetEndPoint(0);
                        XYZ ptEnd = curve.GetEndPoint(1);
                        curveLoop.Append(Line.CreateBound(ptEnd, ptStart));
                    }

                    // Only line origins are remembered, so arcs are appended but never used to
                    // flip a later segment.
                    if (curve is Arc == false)
                    {
                        ptSave.Add((curve as Line).Origin);
                    }
                }
            }

            // Inner loops are appended in their edge order without any reorientation, so each must
            // already be continuous.
            if (tempFace.EdgeLoops.Size > 1)
            {
                curveLoops = new List<CurveLoop>();
                CurveLoop curveLoopTemp = null;
                for (int nIndex = 1; nIndex < tempFace.EdgeLoops.Size; nIndex++)
                {
                    curveLoopTemp = new CurveLoop();
                    foreach (var edgeArrayTemp in tempFace.EdgeLoops[nIndex])
                    {
                        Curve curve = CalcProjCurveOnPlane((edgeArrayTemp as Edge).AsCurve(), plane);
                        if (transform != null)
                        {
                            Curve curveTransform = RevitVersionFuncs.CreateTransformed(transform, curve);
                            curveLoopTemp.Append(curveTransform);
                        }
                        else
                        {
                            curveLoopTemp.Append(curve);
                        }
                    }

                    curveLoops.Add(curveLoopTemp);
                }
            }

            // When the face has one loop, the inner list stays null rather than empty.
            return new RevitPolygonDataBean(curveLoop, curveLoops, 3);
        }

        /// <summary>
        /// 计算点在平面上的投影点
        /// </summary>
        /// <param name="ptTest">点</param>
        /// <param name="planeProj">投影平面</param>
        /// <returns></returns>
        public static XYZ CalcProjPointByPlane(XYZ ptTest, Plane planeProj)
        {
            // Projects a point by reflecting it across the plane and averaging with the original:
            // the midpoint of a point and its mirror image lies on the plane. For example, (1,2,5)
            // on z=0 reflects to (1,2,-5), giving (1,2,0).
            Transform tfReflectionOnProjPlane = Transform.CreateReflection(planeProj);
            XYZ tfModel = tfReflectionOnProjPlane.OfPoint(ptTest);

            return (tfModel + ptTest) * 0.5;
        }

        /// <summary>
        /// 计算曲线在平面上的投影
        /// </summary>
        /// <param name="cv"></param>
        /// <param name="planePrj"></param>
        /// <returns></returns>
        public static Curve CalcProjCurveOnPlane(Curve cv, Plane planePrj)
        {
            XYZ p0 = cv.GetEndPoint(0);
            // The offset that moves the curve's start point onto the plane.
            XYZ projP0 = CalcProjPointByPlane(p0, planePrj) - p0;
            // The whole curve is translated by that single offset. The result therefore matches
            // the orthogonal projection only for curves parallel to the plane; other curves keep
            // their tilt. For example, (0,0,3)-(4,0,3) onto z=0 moves by (0,0,-3).
            return cv.CreateTransformed(Transform.CreateTranslation(projP0));
        }

        #endregion

        #region 线管、桥架连接判断

        /// <summary>
        /// 处理线管连接
        /// </summary>
        /// <param name="conduits">线管集合</param>
        /// <param name="form">选项卡</param>
        /// <param name="myConduitConnect">线管连接类</param>
        /// <param name="doc">文件操作</param>
        /// <param name="nMark">输出标志</param>
        private void DealAutoConnectConduit(IList<MEPCurve> conduits, FrmPipeAutoConnect form, WelviVio.HVAC.PipeAutoConnect.Utils.HYConduitConnect myConduitConnect, Document doc, out int nMark)
        {
            // Same flag contract as the pipe routine: fewer than two conduits leaves 0, a false
            // NewSomeConnect sets -1, and success regenerates.
            nMark = 0;
            if (conduits != null && conduits.Count >= 2)
            {
                // The combo angle is copied onto the shared helper before each call.
                myConduitConnect.dAngle = form.GetComboAngle();
                if (myConduitConnect.NewSomeConnect(conduits.Cast<Conduit>().ToList()) == false)
                {
                    nMark = -1;
                    return;
                }

                doc.Regenerate();
            }
        }

        /// <summary>
        /// 对电缆桥架的判断
        /// </summary>
        /// <param name="cableTrays">电缆桥架集合</param>
        /// <param name="dAngle">角度</param>
        /// <param name="myCableTrayConnect">电缆桥架连接类</param>
        /// <param name="doc">文件操作</param>
        public void DealAutoConnectCabletray(IList<MEPCurve> cableTrays, double dAngle, WelviVio.HVAC.PipeAutoConnect.Utils.HYAutomaticConnection myCableTrayConnect, Document doc)
        {
            // bIsHoriVert is reset on every call because the helper object persists across rounds;
            // the mixed vertical branch below may set it again.
            myCableTrayConnect.bIsHoriVert = false;

            if (cableTrays != null && cableTrays.Count >= 2)
            {
                myCableTrayConnect.dAngle = dAngle;

                // Only the first two trays feed the face and vertical tests. NewAutomaticConnect
                // receives the whole list.
                WelviVio.Revit.HYPiping<MEPCurve> cableTrayFirst = new WelviVio.Revit.HYPiping<MEPCurve>(cableTrays[0]);
                WelviVio.Revit.HYPiping<MEPCurve> cableTraySecond = new WelviVio.Revit.HYPiping<MEPCurve>(cableTrays[1]);

                PlanarFace planarFaceOne;
                PlanarFace planarFaceTwo;
                // End faces are looked up as for ducts. If either is null the routine returns
                // silently, and Execute has no flag to read here.
                planarFaceOne = GetPlanarFace(cableTrayFirst.Piping);
                planarFaceTwo = GetPlanarFace(cableTraySecond.Piping);
                if (planarFaceOne == null || planarFaceTwo == null)
                {
                    return;
                }
                if (cableTrayFirst.IsZAxis() && cableTraySecond.IsZAxis())
                {
                    // Two vertical trays: the end-face relation picks a transition, a merge or a
                    // bridge, just as for ducts.
                    TopologyRelateKindEnum state =
                        SelectConnectTypeZAxis(planarFaceOne, planarFaceTwo, doc, cableTrayFirst.Piping, cableTraySecond.Piping);
                    if (state.Equals(TopologyRelateKindEnum.Crosses) ||
                        state.Equals(TopologyRelateKindEnum.Contains))
                    {
                        // Tray connections run in sub-transactions of the caller's transaction, so
                        // each path can be rolled back on its own.
                        SubTransaction t1 = new SubTransaction(doc);
                        t1.Start();
                        try
                        {
                            Utils.HYCableTray<CableTray> hyCableTrayFirst =
                                new Utils.HYCableTray<CableTray>(cableTrays.Cast<CableTray>().ToList()[0]);
                            Utils.HYCableTray<CableTray> hyCableTraySecond =
                                new Utils.HYCableTray<CableTray>(cableTrays.Cast<CableTray>().ToList()[1]);

                            IList<Connector> lstConnect = new List<Connector>();
                            // GetAppropriateConnector returns the facing connectors of the two
                            // trays, indexed 0 and 1.
                            lstConnect = hyCableTrayFirst.GetAppropriateConnector(
                                cableTrays.Cast<CableTray>().ToList()[1]);
                            // When a connector is missing or both are already connected, a message
                            // is shown and nothing is created.
                            if (lstConnect[0] == null || lstConnect[1] == null ||
                                (lstConnect[0].IsConnected && lstConnect[1].IsConnected))
                            {
                                MessageBox.Show("自动连接失败");
                                t1.RollBack();
                                return;
                            }

                            // The fitting angle is updated for the transition type on the first
                            // tray before the transition fitting is created.
                            FittingHelper.UpdateAngle(doc, Utils.CableTrayFittingType.Transition, hyCableTrayFirst);
                            doc.Create.NewTransitionFitting(lstConnect[0], lstConnect[1]);
                            t1.Commit();
                        }
                        catch
                        {
                            t1.RollBack();
                        }
                    }
                    else if (state.Equals(TopologyRelateKindEnum.Relateless))
                    {
                        // Relateless outlines are merged by Combine inside their own
                        // sub-transaction. An exception rolls back only that merge.
                        SubTransaction t1 = new SubTransaction(doc);
                        t1.Start();
                        try
                        {
                            cableTrayFirst.Combine(cableTraySecond.Piping);
                            t1.Commit();
                        }
                        catch
                        {
                            t1.RollBack();
                        }
                    }
                    else
                    {
                        // Same closest-connector search as in the duct routine, over every
                        // connector pair of the two trays.
                        Connector firstSecondConnector = null;
                        Connector firstFirstConnector = null;

                        double dMinDis = double.MaxValue;
                        foreach (Connector connector in cableTrayFirst.Piping.ConnectorManager.Connectors)
                        {
                            foreach (Connector subConnector in cableTraySecond.Piping.ConnectorManager.Connectors)
                            {
                                double dis = connector.Origin.DistanceTo(subConnector.Origin);
                                if (dis < dMinDis)
                                {
                                    firstFirstConnector = connector;
                                    firstSecondConnector = subConnector;
                                    dMinDis = dis;
                                }
                            }
                        }

                        // The bridge and both elbows share one sub-transaction, so an exception at
                        // any step removes the temporary tray too.
                        SubTransaction t1 = new SubTransaction(doc);
                        t1.Start();
                        try
                        {
                            // The geometry matches the duct bridge: a horizontal base from the
                            // first connector, a copied tray laid on it, and then a slope toward
                            // the second tray.
                            XYZ origin1End = new XYZ(firstSecondConnector.Origin.X,
                                firstSecondConnector.Origin.Y, firstFirstConnector.Origin.Z);
                            Line lineBase = Line.CreateBound(firstFirstConnector.Origin, origin1End);

                            MEPCurve ductTmp = doc.GetElement(ElementTransformUtils.CopyElement(doc,
                                cableTrayFirst.Piping.Id, XYZ.Zero).First()) as MEPCurve;
                            LocationCurve lcOne = ductTmp.Location as LocationCurve;
                            lcOne.Curve = lineBase;

                            var heiOne = firstFirstConnector.Origin.DistanceTo(origin1End);
                            double dis = 0;
                            // At exactly PI/2 the rise stays 0; otherwise it is the horizontal gap
                            // times tan of the angle.
                            if (myCableTrayConnect.dAngle.Equals(Math.PI / 2) == false)
                            {
                                dis = heiOne * Math.Tan(myCableTrayConnect.dAngle);
                            }

                            // The Z midpoint of the first tray's axis decides whether the bridge
                            // climbs (dm = 1) or drops (dm = -1).
                            var heiCable = (cableTrayFirst.Piping.Location as LocationCurve).Curve.GetEndPoint(0).Z
                                + (cableTrayFirst.Piping.Location as LocationCurve).Curve.GetEndPoint(1).Z;
                            heiCable /= 2;
                            double dm = 0;
                            if (firstSecondConnector.Origin.Z >= heiCable)
                            {
                                dm = 1;
                            }
                            else
                            {
                                dm = -1;
                            }



                            if (dm == 1)
                            {
                                if (firstSecondConnector.Origin.Z < heiCable)
                                {
                                    return;
                                }
                            }
                            else
                            {
                                if (firstSecondConnector.Origin.Z > heiCable)
                                {
                                    return;
                                }
                            }

                            // The second tray is extended to this point, and the bridge then ends
                            // at it.
                            XYZ origin2End = new XYZ(firstSecondConnector.Origin.X, firstSecondConnector.Origin.Y,
                                firstFirstConnector.Origin.Z + dis * dm);

                            lcOne.Curve = Line.CreateBound(firstFirstConnector.Origin, origin2End);

                            MEPCurve mepSecond = cableTraySecond.Piping;
                            RiserAutoConnectUtils.RiserAutoConnectUtil.ExtendMepToPoint(origin2End, ref mepSecond);

                            double dValue = 0;

                            var firCon = RiserAutoConnectUtils.RiserAutoConnectUtil.GetNearPointConnector(ductTmp,
                                firstFirstConnector.Origin, out dValue);
                            var secCon = RiserAutoConnectUtils.RiserAutoConnectUtil.GetNearPointConnector(ductTmp,
                                origin2End, out dValue);


                            if (firstFirstConnector != null && firstSecondConnector != null)
                            {
                                // The elbows join both ends of the bridge to the two trays; firCon
                                // and secCon come from the copied tray.
                                doc.Create.NewElbowFitting(firCon, firstFirstConnector);
                                doc.Create.NewElbowFitting(secCon, firstSecondConnector);
                            }

                            t1.Commit();
                        }
                        catch
                        {
                            // Any exception in the bridge path is swallowed after the rollback,
                            // and the caller learns nothing.
                            t1.RollBack();
                        }
                    }
                }
                else
                {// 不属于一组竖直的管道
                    #region XY平面上倾斜或水平的管线连接

                    // Exactly one vertical tray: after confirmation the angle is forced to PI/2
                    // and bIsHoriVert is set. On No the routine returns with nothing connected.
                    if ((cableTrayFirst.IsZAxis() && cableTraySecond.IsZAxis() == false) ||
                        cableTrayFirst.IsZAxis() == false && cableTraySecond.IsZAxis())
                    {
                        if (MessageBox.Show("是否是槽型与非槽型桥架的连接?", "提示", MessageBoxButtons.YesNo,
                                MessageBoxIcon.Question) != DialogResult.Yes)
                        {
                            return;
                        }

                        myCableTrayConnect.dAngle = Math.PI / 2.0;
                        myCableTrayConnect.bIsHoriVert = true;
                    }

                    // Unlike the other routines, a failure here throws. In Execute the generic
                    // catch shows the text and continues, and the finally rolls back the round.
                    if (myCableTrayConnect.NewAutomaticConnect(cableTrays.Cast<CableTray>().ToList()) == false)
                    {
                        throw new Exception("暂未完成此类型的自动连接");
                    }

                    #endregion
                }
            }
        }

        #endregion

        #region 分组

        /// <summary>  分组逻辑
        /// 
        /// </summary>
        /// <param name="doc">文件操作</param>
        /// <param name="elementSelection">元素集合</param>
        /// <param name="group1">组一</param>
        /// <param name="group2">组二</param>
        /// <returns>出根据情况而定</returns>
        private bool DealTwoGroups(Document doc, IList<Element> elementSelection, ref List<Element> group1,
            ref List<Element> group2)
        {
            // Turns the picks into two equally long lists for pairwise connection. Every rejection
            // shows a message and returns false, except the outermost catch, which returns false
            // silently.
            try
            {
                // Filled by GetTypesExm as kind label → size or name key → elements, then read by
                // GetGroups.
                Dictionary<string, Dictionary<string, List<Element>>> dicDicSlst =
                    new Dictionary<string, Dictionary<string, List<Element>>>();

                // Receives the elements of the one or two direction clusters that JoinGroups
                // keeps.
                List<Element> lstElems1 = new List<Element>();
                int nMark = 0;
                try
                {
                    //1)、判断所有的管线的类型是不是相同
                    if (!GetCurvesTypes(doc, elementSelection))
                    {
                        MessageBox.Show("当前选择的图元的某些管线存在问题!", "提示", MessageBoxButtons.OK,
                            MessageBoxIcon.Error);
                        return false;
                    }
                    
                    // An odd count is rejected because elements are connected in pairs; five
                    // picks, for example, fail here.
                    if (elementSelection.Count %2 != 0)
                    {
                        MessageBox.Show("选择的管线分组错误!", "提示", MessageBoxButtons.OK,
                            MessageBoxIcon.Error);
                        return false;
                    }


                    //2)先分组，排除直角连接的干扰
                    nMark = JoinGroups(doc, elementSelection, ref lstElems1);
                }
                catch (Exception e)
                {
                    MessageBox.Show("参数中包含有错误数据!", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return false;
                }

                // A negative JoinGroups result, -1, -2 or -10, rejects the selection with the
                // grouping error message.
                if (nMark < 0)
                {
                    MessageBox.Show("选择的管线分组错误!", "提示", MessageBoxButtons.OK,
                        MessageBoxIcon.Error);
                    return false;
                }

                //得到元素类型分组结果
                nMark = GetTypesExm(doc, lstElems1, ref dicDicSlst);
                // GetTypesExm returns -10 only when an exception occurred while reading the
                // element data.
                if (nMark < 0)
                {
                    MessageBox.Show("选择的管线分组错误!", "提示", MessageBoxButtons.OK,
                        MessageBoxIcon.Error);
                    return false;
                }

                // GetGroups appends pairs to group1 and group2, so both lists must come in empty,
                // as Execute passes them.
                nMark = GetGroups(doc, dicDicSlst, ref group1, ref group2);
                if (nMark < 0)
                {
                    MessageBox.Show("选择的管线分组错误!", "提示", MessageBoxButtons.OK,
                        MessageBoxIcon.Error);
                    return false;
                }


                // Execute indexes group2 with group1's indices, so lists of unequal length are
                // rejected here.
                if (group1.Count != group2.Count)
                {
                    MessageBox.Show("选择的管线分组错误!", "提示", MessageBoxButtons.OK,
                        MessageBoxIcon.Error);
                    return false;
                }

                //返回两个元素列表 每一个对应组内的元素连接

                return true;
            }
            catch (Exception e)
            {
                // Any exception the inner handlers did not catch ends grouping silently; Execute
                // then continues to the next round.
                return false;
            }
        }

        /// <summary>  按照类型分组 得到相同类型字典和字典
        /// 
        /// </summary>
        /// <param name="doc">文件操作</param> 
        /// <param name="iLstElems">i管线元素列表</param>
        /// <param name="dicDicSlst">字典和字典</param>
        /// <returns>出：值可能为：1--正常,-10--参数异常</returns>
        public static int GetTypesExm(Document doc, IList<Element> iLstElems,
            ref Dictionary<string, Dictionary<string, List<Element>>> dicDicSlst)
        {
            // Buckets elements by kind, then by a key: the diameter display string for pipes, the
            // width display string for ducts and the element Name for conduits and trays. For
            // example, two pipes showing the same diameter text share one list.
            Dictionary<string, List<Element>> dicSlst = new Dictionary<string, List<Element>>();

            try
            {
                foreach (Element el in iLstElems)
                {
                    string keyKind = "";
                    dicSlst = new Dictionary<string, List<Element>>();
                    //选出管线的键值，判定类型
                    string keyString = "";
                    // Keys are display strings, so two sizes are grouped together only when their
                    // formatted text matches exactly.
                    if (el is Pipe)
                    {
                        keyString = el.get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM).AsValueString();
                        keyKind = "水管";
                    }
                    else if (el is Duct)
                    {
                        // A duct without the width parameter makes get_Parameter return null, and
                        // the resulting exception is returned as -10.
                        keyString = el.get_Parameter(BuiltInParameter.RBS_CURVE_WIDTH_PARAM).AsValueString();
                        keyKind = "风管";
                    }
                    else if (el is Conduit)
                    {
                        keyString = el.Name;
                        keyKind = "电缆套管";
                    }
                    else if (el is CableTray)
                    {
                        keyString = el.Name;
                        keyKind = "电缆桥架";
                    }
                    else
                    {
                        // Elements of other types are dropped from the grouping without any error.
                        continue;
                    }

                    // The kind label is created on first use, so only kinds actually present
                    // appear in the map.
                    if (!dicDicSlst.ContainsKey(keyKind))
                    {
                        dicDicSlst.Add(keyKind, new Dictionary<string, List<Element>>());
                    }

                    dicSlst = dicDicSlst[keyKind];

                    //构建类型分组字典和字典
                    if (!dicSlst.ContainsKey(keyString))
                    {
                        // The first element under a key starts a new list; later elements with the
                        // same key are appended in pick order.
                        dicSlst.Add(keyString, new List<Element> {el});
                    }
                    else
                    {
                        dicSlst[keyString].Add(el);
                    }
                }

                // Success is 1 even when every element was skipped and the map is empty; GetGroups
                // then returns -13.
                return 1;
            }
            catch (Exception e)
            {
                //参数异常
                return -10;
            }
        }

        /// <summary>  将所有的管线按照组合关系分组
        /// 
        /// </summary>
        /// <param name="doc">文件操作</param>
        /// <param name="dicDicSlst">字典字典列表</param>
        /// <param name="lstElems1">第一组列表元素</param>
        /// <param name="lstElems2">第二组列表元素</param>
        /// <returns>出：值可能为：1--正常,-10--参数异常，-13--分组失败</returns>
        public int GetGroups(Document doc, Dictionary<string, Dictionary<string, List<Element>>> dicDicSlst,
            ref List<Element> lstElems1, ref List<Element> lstElems2)
        {
            // Pairs elements inside each size or name bucket. A bucket of exactly two is taken as
            // one pair, and larger buckets go through direction clustering and matching.
            try
            {
                foreach (var valOne in dicDicSlst)
                {
                    foreach (var valTwo in valOne.Value)
                    {
                        List<Element> elems = valTwo.Value;

                        if (elems.Count == 2)
                        {
                            // LinesState returns only 1, 2 or 3, so every two-element bucket is
                            // accepted as a pair.
                            if (LinesState(doc, elems[0], elems[1]) > 0)
                            {
                                lstElems1.Add(valTwo.Value[0]);
                                lstElems2.Add(valTwo.Value[1]);
                            }
                        }
                        else
                        {
                            // This branch also receives one-element buckets. GetRangeGroups
                            // returns -2 for them, which becomes -13.
                            List<Element> lstElemsOne = new List<Element>();
                            List<Element> lstElemsTwo = new List<Element>();
                            int nMark = GetRangeGroups(doc, elems, ref lstElemsOne, ref lstElemsTwo);
                            if (nMark < 0)
                            {
                                return -13;
                            }

                            // Unless GetRangeGroups split a single cluster (2), both lists are
                            // reordered by distance from the midpoint of the farthest endpoints of
                            // their first elements.
                            if (nMark != 2)
                            {
                                // GetOneNode is built from the heads of the two lists, so both
                                // lists must be non-empty at this point.
                                XYZ ptNode = GetOneNode(doc, lstElemsOne[0], lstElemsTwo[0]);
                                int nMark1 = NewRange(doc, ptNode, ref lstElemsOne, ref lstElemsTwo);
                                if (nMark1 < 0)
                                {
                                    return nMark1;
                                }
                            }

                            // Pairs from all buckets are concatenated, keeping index i of one list
                            // aligned with index i of the other.
                            lstElems1.AddRange(lstElemsOne);
                            lstElems2.AddRange(lstElemsTwo);
                        }
                    }
                }

                // No pair found in any bucket counts as a grouping failure.
                if (lstElems1.Count == 0)
                {
                    return -13;
                }

                return 1;
            }
            catch (Exception e)
            {
                //参数异常
                return -10;
            }
        }

        /// <summary>  更新分组
        /// 
        /// </summary>
        /// <param name="doc">文件操作</param>
        /// <param name="lstElems">元素集合</param>
        /// <param name="lstElems1">组一</param>
        /// <param name="lstElems2">组二</param>
        /// <returns>出：值可能为：1--正常,2--单组拆分,-1--程序执行没有正确运行,-2--元素不足两条,-10--参数异常</returns>
        public int GetRangeGroups(Document doc, List<Element> lstElems, ref List<Element> lstElems1,
            ref List<Element> lstElems2)
        {
            // Clusters elements by direction, then hands the clusters to GetGroupsReferences,
            // whose out parameters replace the caller's lists.
            List<List<Element>> llstElems = new List<List<Element>>();
            List<Element> lstElemsOne = new List<Element>();
            //找出相交的管线组成线组
            HashSet<int> hashSet = new HashSet<int>();
            int nCount = lstElems.Count;
            
            try
            {
                // For i, each later j whose angle is within dAngleState degrees, or within that of
                // 180, joins i's cluster; j pairs with both indices already taken are skipped.
                // With the default 10° and directions of 0°, 5°, 90° and 92°, this gives clusters
                // {0,1} and {2,3}.
                if (nCount > 2)
                {
                    for (int i = 0; i < nCount - 1; i++)
                    {
                        Line lineOne = ToLine(doc, lstElems[i]);
                        lstElemsOne = new List<Element>();
                        for (int j = i + 1; j < nCount; j++)
                        {
                            Line lineTwo = ToLine(doc, lstElems[j]);
                            if (hashSet.Contains(i) && hashSet.Contains(j))
                            {
                                continue;
                            }

                            double dAngle = TwoLinesAngle(lineOne, lineTwo);
                            if (dAngle <= dAngleState || Math.Abs(180.0 - dAngle) <= dAngleState)
                            {
                                if (!lstElemsOne.Contains(lstElems[i]))
                                {
                                    lstElemsOne.Add(lstElems[i]);
                                    hashSet.Add(i);
                                }

                                if (!lstElemsOne.Contains(lstElems[j]))
                                {
                                    lstElemsOne.Add(lstElems[j]);
                                    hashSet.Add(j);
                                }
                            }
                        }

                        // Elements are only ever added two at a time, so every stored cluster has
                        // at least two members; an element with no close partner is dropped.
                        if (lstElemsOne.Count >= 1)
                        {
                            llstElems.Add(lstElemsOne);
                        }
                    }
                }
                else if (nCount == 2)
                {
                    // Two elements form one cluster if their directions are close, and two
                    // single-element clusters otherwise.
                    double dAngle = TwoLinesAngle(ToLine(doc, lstElems[0]), ToLine(doc, lstElems[1]));
                    if (dAngle <= dAngleState || Math.Abs(180.0 - dAngle) <= dAngleState)
                    {
                        llstElems.Add(new List<Element> {lstElems[0], lstElems[1]});
                    }
                    else
                    {
                        llstElems.Add(new List<Element> {lstElems[0]});
                        llstElems.Add(new List<Element> {lstElems[1]});
                    }
                }
                else
                {
                    // Fewer than two elements cannot be paired.
                    return -2;
                }

                //整理分组映射关系

                int nMarkState = 1;
                double dMaxXOY = 0.0;

                // With a single cluster, the extent of all endpoints in plan picks the split axis.
                // For example, X from 0 to 20 and Y from 0 to 3 gives 20 ≥ 3, so nMarkState is 1
                // and dMaxXOY is the largest Y.
                if (llstElems.Count == 1)
                {
                    List<Element> lst = llstElems[0];
                    //找出起点x最大的管线
                    Element elemXMaxStart = lst.OrderByDescending(o => ToLine(doc, o).GetEndPoint(0).X).ToList()[0];
                    //找出终点x最大的管线
                    Element elemXMaxEnd = lst.OrderByDescending(o => ToLine(doc, o).GetEndPoint(1).X).ToList()[0];
                    double dXOMax = ToLine(doc, elemXMaxStart).GetEndPoint(0).X >= ToLine(doc, elemXMaxEnd).GetEndPoint(1).X
                        ? ToLine(doc, elemXMaxStart).GetEndPoint(0).X
                        : ToLine(doc, elemXMaxEnd).GetEndPoint(1).X;
                    //找出起点y最大的管线
                    Element elemYMaxStart = lst.OrderByDescending(o => ToLine(doc, o).GetEndPoint(0).Y).ToList()[0];
                    //找出终点y最大的管线
                    Element elemYMaxEnd = lst.OrderByDescending(o => ToLine(doc, o).GetEndPoint(1).Y).ToList()[0];
                    double dYOMax = ToLine(doc, elemYMaxStart).GetEndPoint(0).Y >= ToLine(doc, elemYMaxEnd).GetEndPoint(1).Y
                        ? ToLine(doc, elemYMaxStart).GetEndPoint(0).Y
                        : ToLine(doc, elemYMaxEnd).GetEndPoint(1).Y;
                    //找出起点x最小的管线
                    Element elemXMinStart = lst.OrderBy(o => ToLine(doc, o).GetEndPoint(0).X).ToList()[0];
                    //找出终点x最小的管线
                    Element elemXMinEnd = lst.OrderBy(o => ToLine(doc, o).GetEndPoint(1).X).ToList()[0];
                    double dXOMin = ToLine(doc, elemXMinStart).GetEndPoint(0).X < ToLine(doc, elemXMinEnd).GetEndPoint(1).X
                        ? ToLine(doc, elemXMinStart).GetEndPoint(0).X
                        : ToLine(doc, elemXMinEnd).GetEndPoint(1).X;
                    //找出起点y最小的管线
                    Element elemYMinStart = lst.OrderBy(o => ToLine(doc, o).GetEndPoint(0).Y).ToList()[0];
                    //找出终点y最小的管线
                    Element elemYMinEnd = lst.OrderBy(o => ToLine(doc, o).GetEndPoint(1).Y).ToList()[0];
                    double dYOMin = ToLine(doc, elemYMinStart).GetEndPoint(0).Y < ToLine(doc, elemYMinEnd).GetEndPoint(1).Y
                        ? ToLine(doc, elemYMinStart).GetEndPoint(0).Y
                        : ToLine(doc, elemYMinEnd).GetEndPoint(1).Y;


                    // Ties go to the X axis, state 1.
                    if (dXOMax - dXOMin >= dYOMax - dYOMin)
                    {
                        nMarkState = 1;
                        dMaxXOY = dYOMax;
                    }
                    else
                    {
                        nMarkState = 2;
                        dMaxXOY = dXOMax;
                    }
                }

                //处理线组之间的对应关系，返回两线组对应关系
                int nMark = GetGroupsReferences(doc, llstElems, nMarkState, dMaxXOY,
                    out lstElems1, out lstElems2);
                // GetGroupsReferences returns 2 after splitting one cluster, 1 for two clusters
                // and 3 for more. Result 3 is reported as 1, and negative results as -1.
                if (nMark == 2)
                {
                    return 2;
                }
                else if (nMark < 0)
                {
                    return -1;
                }

                return 1;
            }
            catch (Exception e)
            {
                //参数异常
                return -10;
            }
        }


        /// <summary>
        /// 一组管线变换成N组管线
        /// </summary>
        /// <param name="doc">文档</param>
        /// <param name="lstElemsOne">元素</param>
        /// <param name="nMark">标识</param>
        /// <param name="llstElems">按组整理的列表</param>
        public void OneGroupToNGroups(Document doc, List<Element> lstElemsOne, int nMark,
            ref List<List<Element>> llstElems)
        {
            // Splits the single cluster in two, using the extent of lstElemsOne's first element
            // along the chosen axis. Elements whose axis midpoint lies within that extent go to
            // the first list and the rest to the second; the two lists then replace the cluster.
            List<Element> lst = llstElems[0];

            List<Element> lstOne = new List<Element>();
            List<Element> lstTwo = new List<Element>();
            Line lineTmp = null;

            // The extent is taken from the first element alone, so that element always lands in
            // the first list.
            double dMax = 0;
            double dMin = 0;
            if (nMark == 1)
            {
                dMax = ToLine(doc, lstElemsOne[0]).GetEndPoint(0).X;
                dMin = ToLine(doc, lstElemsOne[0]).GetEndPoint(1).X;
                // Endpoints are swapped when needed so that dMin ≤ dMax whatever the direction of
                // the line.
                if (dMax < dMin)
                {
                    var temDouble = dMin;
                    dMin = dMax;
                    dMax = temDouble;
                }

                foreach (Element elem in lstElemsOne)
                {
                    lineTmp = ToLine(doc, elem);
                    // For example, with a first element spanning X 0 to 10, an element with
                    // midpoint X 5 joins the first list, and one with midpoint X 14 the second.
                    double dMid = (lineTmp.GetEndPoint(0).X + lineTmp.GetEndPoint(1).X) * 0.5;
                    if (dMin <= dMid && dMid <= dMax)
                    {
                        lstOne.Add(elem);
                    }
                    else
                    {
                        lstTwo.Add(elem);
                    }
                }
            }
            else
            {
                // State 2 applies the same test along Y.
                dMax = ToLine(doc, lstElemsOne[0]).GetEndPoint(0).Y;
                dMin = ToLine(doc, lstElemsOne[0]).GetEndPoint(1).Y;
                if (dMax < dMin)
                {
                    var temDouble = dMin;
                    dMin = dMax;
                    dMax = temDouble;
                }

                foreach (Element elem in lstElemsOne)
                {
                    lineTmp = ToLine(doc, elem);
                    double dMid = (lineTmp.GetEndPoint(0).Y + lineTmp.GetEndPoint(1).Y) * 0.5;
                    if (dMin <= dMid && dMid <= dMax)
                    {
                        lstOne.Add(elem);
                    }
                    else
                    {
                        lstTwo.Add(elem);
                    }
                }
            }

            // The new lists are appended and the original cluster at index 0 is removed, leaving
            // the two halves at indices 0 and 1.
            llstElems.Add(lstOne);
            llstElems.Add(lstTwo);
            llstElems.RemoveAt(0);
        }

        /// <summary>
        /// 转为line
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="elem"></param>
        /// <returns></returns>
        public static Line ToLine(Document doc, Element elem)
        {
            // Yields null for elements without a location curve or whose curve is not a Line, such
            // as an arc; the callers use the result directly.
            return ((elem.Location as LocationCurve).Curve as Line);
        }

        /// <summary>  得到映射关系
        /// 
        /// </summary>
        /// <param name="doc">文件操作</param>
        /// <param name="llElems">元素集合</param>
        /// <param name="nMarkState">标识</param>
        /// <param name="dMaxXOY">最高高度</param>
        /// <param name="lstElems1">元素组一</param>
        /// <param name="lstElems2">元素组二</param>
        /// <returns>值可能为：1--正常,2--单组拆分,3--三组以上,-999--参数异常</returns>
        public int GetGroupsReferences(Document doc, List<List<Element>> llElems, int nMarkState, double dMaxXOY,
            out List<Element> lstElems1, out List<Element> lstElems2)
        {
            // Maps clusters into two aligned lists. Returns 2 after splitting a single cluster, 1
            // for two clusters, 3 for three or more and -999 on any exception.
            lstElems1 = new List<Element>();
            lstElems2 = new List<Element>();
            int nCount = llElems.Count;
            double dDisTmp = 0.0;
            string strKey = "";
            List<int> lstFlagOne = new List<int>();
            List<int> lstFlagTwo = new List<int>();
            Dictionary<string, double> dicSlsts = new Dictionary<string, double>();
            List<string> lstkeys = new List<string>();
            try
            {
                List<Element> ll = new List<Element>();
                List<Element> llsub = new List<Element>();
                if (nCount < 2)
                {
                    // One cluster: it is split in place, then each half is sorted by start point Y
                    // (state 1) or X (state 2), so that equal indices face each other across the
                    // split.
                    OneGroupToNGroups(doc, llElems[0], nMarkState, ref llElems);

                    ll = llElems[0];
                    llsub = llElems[1];
                    if (nMarkState == 1)
                    {
                        ll = ll.OrderBy((o) => { return ToLine(doc, o).GetEndPoint(0).Y; }).ToList();
                        llsub = llsub.OrderBy((o) => { return ToLine(doc, o).GetEndPoint(0).Y; }).ToList();
                    }
                    else
                    {
                        ll = ll.OrderBy((o) => { return ToLine(doc, o).GetEndPoint(0).X; }).ToList();
                        llsub = llsub.OrderBy((o) => { return ToLine(doc, o).GetEndPoint(0).X; }).ToList();
                    }

                    lstElems1 = ll;
                    lstElems2 = llsub;

                    return 2;
                }
                else if (nCount == 2)
                {
                    // Two clusters: all cross-cluster distances are collected, keyed "i-j", using
                    // the closest endpoints of each pair.
                    ll = llElems[0];
                    llsub = llElems[1];
                    //计算 相互之间的距离   
                    for (int i = 0; i < ll.Count; i++)
                    {
                        Line lineOne = (ll[i].Location as LocationCurve).Curve as Line;
                        for (int j = 0; j < llsub.Count; j++)
                        {
                            Line lineTwo = (llsub[j].Location as LocationCurve).Curve as Line;
                            double dis = DistanceTwoPoints(lineOne, lineTwo);
                            dicSlsts.Add(i + "-" + j, dis);
                        }
                    }

                    //获取最小值
                    dicSlsts = dicSlsts.OrderBy(o => o.Value)
                        .ToDictionary(o => o.Key, p => p.Value);
                    // Holds the sorted values, one of which is removed per processed entry, so its
                    // minimum tracks the current entry.
                    List<double> lst = dicSlsts.Values.ToList();
                    
                    // Greedy matching in ascending distance. With distances 0-0:1, 0-1:5, 1-0:4
                    // and 1-1:2, the pairs (0,0) and (1,1) are taken, and 1-0 and 0-1 are skipped
                    // because their indices are already used.
                    foreach (var val in dicSlsts)
                    {
                        if (lstkeys.Contains(val.Key))
                        {
                            continue;
                        }

                        dDisTmp = lst.Min();

                        if (val.Value == dDisTmp)
                        {
                            //最小值可以匹配的
                            strKey = val.Key;
                            string[] strOne = strKey.Split('-');
                            int nOne = Convert.ToInt32(strOne[0]);
                            int nTwo = Convert.ToInt32(strOne[1]);

                            // An index already matched is never reused, so each element appears in
                            // at most one pair; unmatched elements leave the lists unequal in
                            // length.
                            if (!lstFlagOne.Contains(nOne) && !lstFlagTwo.Contains(nTwo))
                            {
                                lstFlagOne.Add(nOne);
                                lstFlagTwo.Add(nTwo);

                                lstElems1.Add(ll[nOne]);
                                lstElems2.Add(llsub[nTwo]);
                            }

                            lstkeys.Add(strKey);
                            // Only one occurrence is removed, so an equal distance later in the
                            // order still matches its own entry.
                            lst.Remove(dDisTmp);
                        }
                    }

                    return 1;
                }
                else //3组以上
                {
                    //两两之间求距离，获取最小值
                    for (int i = 0; i < nCount - 1; i++)
                    {
                        // Three or more clusters: only the first element of each cluster is
                        // compared, by closest endpoints.
                        Line lineOne = ToLine(doc, llElems[i][0]);
                        for (int j = i + 1; j < nCount; j++)
                        {
                            Line lineTwo = ToLine(doc, llElems[j][0]);
                            double dis = DistanceTwoPoints(lineOne, lineTwo);
                            dicSlsts.Add(i + "-" + j, dis);
                        }
                    }

                    double dMinValue = dicSlsts.Values.ToList().Min();
                    // The first key with the smallest distance wins, and one element from each of
                    // the two chosen clusters is returned.
                    string[] strOne = dicSlsts.Where(o => o.Value == dMinValue).FirstOrDefault().Key
                        .Split('-');
                    int nOne = Convert.ToInt32(strOne[0]);
                    int nTwo = Convert.ToInt32(strOne[1]);

                    lstElems1.Add(llElems[nOne][0]);
                    lstElems2.Add(llElems[nTwo][0]);

                    return 3;
                }
            }
            catch (Exception e)
            {
                // Any exception, such as a null line from ToLine, becomes -999, which
                // GetRangeGroups reports as -1.
                return -999;
            }
        }


        #endregion

        #region 直线相关辅助方法块

        /// <summary>  目前的所有管线(不考虑墙体)能不能自动组成若干个直线分组
        /// 
        /// </summary>
        /// <param name="doc">文件操作</param>
        /// <param name="lstCurves">曲线集合</param>
        /// <param name="lstGroupsElems">组</param>
        /// <returns>出：值可能为：1--正常,-1--参数nCount值为0，-2--直线数量小于2，-10--参数异常</returns>
        public int JoinGroups(Document doc, IList<Element> lstCurves, ref List<Element> lstGroupsElems)
        {
            //按角度分组，夹角小于dAngleState或接近180度的分为一组
            if (lstCurves.Count < 1)
            {
                //参数错误
                return -1;
            }


            // Clusters all picks by direction, using the same rule as GetRangeGroups, then keeps
            // at most the two largest clusters.
            int nCount = lstCurves.Count;
            List<List<Element>> llstElems = new List<List<Element>>();
            List<int> lstFlag = new List<int>();
            List<Element> lstOne = new List<Element>();


            try
            {
                // For more than two picks the loop runs i up to nCount - 1; the last i finds no
                // later j, and its empty cluster is not stored.
                if (nCount > 2)
                {
                    for (int i = 0; i < nCount; i++)
                    {
                        Line lineOne = ToLine(doc, lstCurves[i]);
                        lstOne = new List<Element>();
                        for (int j = i + 1; j < nCount; j++)
                        {
                            Line lineTwo = ToLine(doc, lstCurves[j]);
                            // A pair whose two indices both already belong to clusters is skipped;
                            // a pair with only one index taken can still grow a new cluster.
                            if (lstFlag.Contains(i) && lstFlag.Contains(j))
                            {
                                continue;
                            }

                            // Directions within dAngleState degrees of parallel or antiparallel
                            // are treated as one direction; with 10°, for example, 174° counts
                            // because 180 - 174 = 6.
                            double dAngle = TwoLinesAngle(lineOne, lineTwo);
                            if (dAngle <= dAngleState || Math.Abs(180.0 - dAngle) <= dAngleState)
                            {
                                //说明是同一块
                                if (!lstOne.Contains(lstCurves[i]))
                                {
                                    lstOne.Add(lstCurves[i]);
                                    lstFlag.Add(i);
                                }

                                if (!lstOne.Contains(lstCurves[j]))
                                {
                                    lstOne.Add(lstCurves[j]);
                                    lstFlag.Add(j);
                                }
                            }
                        }

                        if (lstOne.Count >= 1)
                        {
                            llstElems.Add(lstOne);
                        }
                    }
                }
                else if (nCount == 2)
                {
                    double dAngle = TwoLinesAngle(ToLine(doc, lstOne[0]), ToLine(doc, lstOne[1]));
                    if (dAngle <= dAngleState || Math.Abs(180.0 - dAngle) <= dAngleState)
                    {
                        llstElems.Add(new List<Element> {lstCurves[0], lstCurves[1]});
                    }
                    else
                    {
                        llstElems.Add(new List<Element> {lstCurves[0]});
                        llstElems.Add(new List<Element> {lstCurves[1]});
                    }
                }
                else
                {
                    // Fewer than two picks cannot be grouped; the message is shown here and -2 is
                    // returned.
                    System.Windows.Forms.MessageBox.Show("选择的管线分组错误!", "提示",
                        System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                    return -2;
                }

                //整理分组映射关系
                int nCountLlstElems = llstElems.Count;
                //只保留两组
                if (nCountLlstElems > 2)
                {
                    // OrderByDescending is stable, so among clusters of equal size the earliest
                    // one is kept.
                    llstElems = llstElems.OrderByDescending(o => o.Count).ToList();
                    for (int i = llstElems.Count - 1; i > 1; i--)
                    {
                        llstElems.RemoveAt(i);
                    }
                    
                }

                if (llstElems.Count == 2)
                {
                    // Two clusters of different sizes keep only the larger one. For example, four
                    // parallel ducts plus two perpendicular ones keep only the four; clusters of
                    // equal size are both kept.
                    if (llstElems[0].Count != llstElems[1].Count)
                    {
                        lstGroupsElems.AddRange(llstElems[0]);
                    }
                    else
                    {
                        lstGroupsElems.AddRange(llstElems[0]);
                        lstGroupsElems.AddRange(llstElems[1]);
                    }
                }
                else
                {
                    // A single cluster is passed on alone. With no cluster at all, indexing here
                    // throws and the catch returns -10.
                    lstGroupsElems.AddRange(llstElems[0]);
                }

                return 1;
            }
            catch (Exception e)
            {
                // Any exception shows the grouping error message and returns -10.
                System.Windows.Forms.MessageBox.Show("选择的管线分组错误!", "提示", System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Error);
                return -10;
            }
        }

        /// <summary>  向量乘积
        /// 
        /// </summary>
        /// <param name="p0">像素点0</param>
        /// <param name="p1">像素点1</param>
        /// <param name="p2">像素点2</param>
        /// <returns>出：向量乘积</returns>
        public static double Multiple(XYZ p0, XYZ p1, XYZ p2)
        {
            // The Z component of the cross product of (p1 - p0) and (p2 - p0); Z coordinates are
            // ignored. For example, p0 (0,0), p1 (1,0) and p2 (0,1) give +1, with the sign showing
            // on which side of p0→p1 the point p2 lies.
            return ((p0.X - p1.X) * (p0.Y - p2.Y) - (p0.Y - p1.Y) * (p0.X - p2.X));
        }

        /// <summary>  判定线段是否相交 "不存在你中有我我中有你的情况"
        /// 
        /// </summary>
        /// <param name="xyz1">三维坐标点-1</param>
        /// <param name="xyz2">三维坐标点-2</param>
        /// <param name="xyz3">三维坐标点-3</param>
        /// <param name="xyz4">三维坐标点-4</param>
        /// <returns>出：是否相交</returns>
        public static bool JudgeIntersect(XYZ xyz1, XYZ xyz2, XYZ xyz3, XYZ xyz4)
        {
            // Segment test in plan only. The first four checks reject segments whose bounding
            // boxes do not overlap in X or Y.
            if (Math.Max(xyz1.X, xyz2.X) < Math.Min(xyz3.X, xyz4.X))
            {
                return false;
            }

            if (Math.Max(xyz1.Y, xyz2.Y) < Math.Min(xyz3.Y, xyz4.Y))
            {
                return false;
            }

            if (Math.Max(xyz3.X, xyz4.X) < Math.Min(xyz1.X, xyz2.X))
            {
                return false;
            }

            if (Math.Max(xyz3.Y, xyz4.Y) < Math.Min(xyz1.Y, xyz2.Y))
            {
                return false;
            }

            // Straddle test: rejects when xyz3 and xyz4 lie strictly on the same side of the line
            // xyz1→xyz2. A product of zero, where an endpoint touches, passes.
            if (Multiple(xyz1, xyz3, xyz2) * Multiple(xyz1, xyz2, xyz4) < 0)
            {
                return false;
            }

            // The same test the other way round. For (0,0)-(2,2) against (0,2)-(2,0), both
            // products are 16, so the segments intersect.
            if (Multiple(xyz3, xyz1, xyz4) * Multiple(xyz3, xyz4, xyz2) < 0)
            {
                return false;
            }

            // Touching and collinear overlapping segments also return true.
            return true;
        }

        /// <summary>  方法描述
        /// 
        /// </summary>  
        /// <param name="doc">文件操作</param>
        /// <param name="elem1">元素一</param>
        /// <param name="elem2">元素二</param>
        /// <returns>出：值可能为：1--两条直线在一个平面中，2--两条直线垂直但不相交，3--两条直线不垂直</returns>
        public static int LinesState(Document doc, Element elem1, Element elem2)
        {
            // Returns 1 for perpendicular runs that cross in plan, 2 for perpendicular runs that
            // do not, and 3 otherwise.
            Line line1 = ToLine(doc, elem1);
            Line line2 = ToLine(doc, elem2);

            XYZ p1 = line1.GetEndPoint(0);
            XYZ p2 = line1.GetEndPoint(1);

            XYZ p3 = line2.GetEndPoint(0);
            XYZ p4 = line2.GetEndPoint(1);

            XYZ direction1 = line1.Direction;
            XYZ direction2 = line2.Direction;
            // The dot product must be exactly zero, with no tolerance. Axis-aligned runs such as
            // (1,0,0) and (0,1,0) pass, while a dot of 1e-12 already gives 3.
            if (direction1.X * direction2.X + direction1.Y * direction2.Y + direction1.Z * direction2.Z == 0)
            {
                // The crossing test is made on the endpoints in plan, so runs at different heights
                // can still return 1.
                if (JudgeIntersect(p1, p2, p3, p4))
                {
                    //两条直线在一个平面中
                    return 1;
                }
                else
                {
                    //不在同一个平面中
                    return 2;
                }
            }
            else
            {
                //不在同一个平面中
                return 3;
            }
        }

        /// <summary>  得到最远点
        /// 
        /// </summary>
        /// <param name="doc">文件操作</param>
        /// <param name="elem1">元素一</param>
        /// <param name="elem2">元素二</param>
        /// <returns>出：三维坐标</returns>
        public XYZ GetOneNode(Document doc, Element elem1, Element elem2)
        {
            // Returns the midpoint between the two endpoints, one from each line, that lie
            // farthest apart.
            Line line1 = ToLine(doc, elem1);
            Line line2 = ToLine(doc, elem2);

            XYZ pt11 = line1.GetEndPoint(0);
            XYZ pt12 = line1.GetEndPoint(1);

            XYZ pt21 = line2.GetEndPoint(0);
            XYZ pt22 = line2.GetEndPoint(1);
            //计算四个距离 找出最大的 返回最大距离最大的中点
            double d1 = pt11.DistanceTo(pt21);
            double d2 = pt11.DistanceTo(pt22);
            double d3 = pt12.DistanceTo(pt21);
            double d4 = pt12.DistanceTo(pt22);
            List<double> lst = new List<double> {d1, d2, d3, d4};
            // IndexOf gives the first maximum, so ties follow the order d1, d2, d3, d4. For
            // (0,0)-(10,0) and (0,1)-(10,1), d2 ≈ 10.05 wins over d3, and the result is (5, 0.5,
            // 0).
            int nMark = lst.IndexOf(lst.Max());

            XYZ ptNode = new XYZ();
            switch (nMark)
            {
                case 0:
                    ptNode = new XYZ((pt11.X + pt21.X) * 0.5, (pt11.Y + pt21.Y) * 0.5, (pt11.Z + pt21.Z) * 0.5);
                    break;
                case 1:
                    ptNode = new XYZ((pt11.X + pt22.X) * 0.5, (pt11.Y + pt22.Y) * 0.5, (pt11.Z + pt22.Z) * 0.5);
                    break;
                case 2:
                    ptNode = new XYZ((pt12.X + pt21.X) * 0.5, (pt12.Y + pt21.Y) * 0.5, (pt12.Z + pt21.Z) * 0.5);
                    break;
                case 3:
                    ptNode = new XYZ((pt12.X + pt22.X) * 0.5, (pt12.Y + pt22.Y) * 0.5, (pt12.Z + pt22.Z) * 0.5);
                    break;
            }

            return ptNode;
        }

        /// <summary>  按到指定点的距离对两组元素排序
        /// 
        /// </summary>
        /// <param name="doc">文件操作</param>
        /// <param name="ptNode">维坐标点</param>
        /// <param name="lstElems1">元素组1</param>
        /// <param name="lstElems2">元素组2</param>
        /// <returns>出：1--正常；-999--参数异常</returns>
        public int NewRange(Document doc, XYZ ptNode, ref List<Element> lstElems1,
            ref List<Element> lstElems2)
        {
            
            try
            {
                // Sorts each list by the distance from ptNode to the element's bounded line, so
                // that index 0 of both lists holds the element nearest that point.
                lstElems1 = lstElems1.OrderBy(o => ToLine(doc, o).Distance(ptNode)).ToList();
                lstElems2 = lstElems2.OrderBy(o => ToLine(doc, o).Distance(ptNode)).ToList();
                return 1;
            }
            catch (Exception e)
            {
                return -999;
            }
        }

        #endregion

        #region 直线相关数学公式块

        /// <summary>  判断是否为可连接的直线类型
        /// 
        /// </summary>
        /// <param name="doc">文件操作</param>
        /// <param name="iLstElems">元素列表</param>
        /// <returns>出：is true or false</returns>
        public bool GetCurvesTypes(Document doc, IList<Element> iLstElems)
        {
            try
            {
                foreach (var val in iLstElems)
                {
                    if (val is Pipe || val is Duct || val is Conduit || val is CableTray)
                    {
                        return true;
                    }
                    return false;
                }
                return true;
            }
            catch (Exception e)
            {
                return false;
            }
        }

        /// <summary>  求两直线的角度
        /// 
        /// </summary>
        /// <param name="line1">第一条直线</param>
        /// <param name="line2">第二条直线</param>
        /// <returns>出：两直线的角度</returns>
        public static double TwoLinesAngle(Line line1, Line line2)
        {
            // AngleTo returns 0 to PI, converted here to degrees. Antiparallel lines give 180,
            // which is why callers also test 180 minus the angle. For directions (1,0,0) and
            // (-1,0.1,0) the result is about 174.3.
            XYZ vector1 = line1.Direction;
            XYZ vector2 = line2.Direction;
            return vector1.AngleTo(vector2) * 180.0 / Math.PI;
        }
        
        /// <summary>  求两条直线端点间的最小距离
        /// 
        /// </summary>
        /// <param name="line1">第一条直线</param>
        /// <param name="line2">第二条直线</param>
        /// <returns>出：double类型距离</returns>
        public static double DistanceTwoPoints(Line line1, Line line2)
        {
            try
            {
                // The smallest of the four endpoint-to-endpoint distances, not the distance
                // between the lines themselves.
                XYZ p1 = line1.GetEndPoint(0);
                XYZ p2 = line1.GetEndPoint(1);
                XYZ p3 = line2.GetEndPoint(0);
                XYZ p4 = line2.GetEndPoint(1);
                //保留4位
                double d1 = p1.DistanceTo(p3);
                // Each distance is rounded to 4 decimals so that near-equal values compare equal
                // in GetGroupsReferences. For example, 1.00004 and 0.99996 both become 1.
                d1 = Math.Round(d1, 4);
                double d2 = p1.DistanceTo(p4);
                d2 = Math.Round(d2, 4);
                double d3 = p2.DistanceTo(p3);
                d3 = Math.Round(d3, 4);
                double d4 = p2.DistanceTo(p4);
                d4 = Math.Round(d4, 4);


                // On an exception -1 is returned, which sorts ahead of every real distance.
                return new List<double> {d1, d2, d3, d4}.Min();
            }
            catch (Exception e)
            {
                //参数异常
                return -1;
            }
        }

        #endregion
        
        #region 连接件处理

        /// <summary>  删除两根管线之间已有的连接件
        /// 
        /// </summary>
        /// <param name="lstMepCurves">元素集合</param>
        private void ClearExistingFittings(IList<HYPiping<MEPCurve>> lstMepCurves)
        {
            // Acts only on exactly two click-point records from single-click mode; rectangle picks
            // and other counts return at once.
            if (lstMepCurves == null || lstMepCurves.Count != 2 || lstMepCurves[0] == null ||
                lstMepCurves[1] == null)
            {
                return;
            }

            HYPiping<MEPCurve> hyPipeFirst = lstMepCurves[0];
            HYPiping<MEPCurve> hyPipeSecond = lstMepCurves[1];


            // Gets the facing connectors of the two curves near the second curve's clicked point;
            // later code reads indices 0 and 1 of the result.
            List<Connector> lstConnect = hyPipeFirst.GetNearConnector(hyPipeSecond.Piping,
                hyPipeSecond.GlobalPoint);
            // Parallel or intersecting runs may already be joined. Skew runs go to the final else
            // branch, which leaves existing fittings in place.
            if (hyPipeFirst.IsParallel(hyPipeSecond.Piping) || hyPipeFirst.IsIntersection(hyPipeSecond.Piping))
            {
                XYZ interPoint = hyPipeFirst.IntersectionPoint(hyPipeSecond.Piping);
                if (interPoint != null)
                {
                    // When the crossing point lies on either curve, fittings are removed from the
                    // connected connectors, except those owned by the curve that contains the
                    // point.
                    if (hyPipeFirst.IsPointOnPipingCurve(interPoint) ||
                        hyPipeSecond.IsPointOnPipingCurve(interPoint))
                    {
                        foreach (var connector in lstConnect)
                        {
                            // Connectors that are null, invalid or free are skipped.
                            if (connector == null || connector.IsValidObject == false ||
                                connector.IsConnected == false)
                            {
                                continue;
                            }

                            if (hyPipeFirst.IsPointOnPipingCurve(interPoint))
                            {
                                if (connector.Owner.UniqueId.Equals(hyPipeFirst.Piping.UniqueId))
                                {
                                    continue;
                                }
                            }
                            else
                            {
                                if (hyPipeSecond.IsPointOnPipingCurve(interPoint))
                                {
                                    if (connector.Owner.UniqueId.Equals(hyPipeSecond.Piping.UniqueId))
                                    {
                                        continue;
                                    }
                                }
                            }

                            // Follows the link to the connector on the far side; only fittings in
                            // the pipe, duct or cable tray fitting categories are removed.
                            Connector connectorOne = connector.GetConnectedConnector();
                            if (connectorOne.Owner is FamilyInstance)
                            {
                                FamilyInstance fiFitting = connectorOne.Owner as FamilyInstance;
                                if (fiFitting.IsCategory(BuiltInCategory.OST_PipeFitting) ||
                                    fiFitting.IsCategory(BuiltInCategory.OST_DuctFitting) ||
                                    fiFitting.IsCategory(BuiltInCategory.OST_CableTrayFitting))
                                {
                                    // Deleting the fitting frees the curve connectors it joined,
                                    // so a new fitting can be placed there.
                                    fiFitting.Document.Delete(fiFitting.Id);
                                }
                            }
                        }

                        return;
                    }
                }

                // Neither connector connected: nothing stands between the curves, so there is
                // nothing to clear.
                if (lstConnect[0].IsConnected == false && lstConnect[1].IsConnected == false)
                {
                    return;
                }

                // Exactly one connector connected: the fitting on that side is deleted.
                if (lstConnect[0].IsConnected == true && lstConnect[1].IsConnected == false
                    || lstConnect[0].IsConnected == false && lstConnect[1].IsConnected == true)
                {
                    foreach (var connector in lstConnect)
                    {
                        if (connector == null || connector.IsValidObject == false || connector.IsConnected == false)
                        {
                            continue;
                        }

                        Connector connectorOne = connector.GetConnectedConnector();
                        if (connectorOne.Owner is FamilyInstance)
                        {
                            FamilyInstance fiFitting = connectorOne.Owner as FamilyInstance;
                            if (fiFitting.IsCategory(BuiltInCategory.OST_PipeFitting) ||
                                fiFitting.IsCategory(BuiltInCategory.OST_DuctFitting) ||
                                fiFitting.IsCategory(BuiltInCategory.OST_CableTrayFitting))
                            {
                                fiFitting.Document.Delete(fiFitting.Id);
                            }
                        }
                    }

                    return;
                }
                else
                {
                    // Both connectors connected: first try to delete a chain of two-port fittings
                    // and curves running between them; if that succeeds, stop here.
                    if (TheNodeOfPiping(lstConnect[0], lstConnect[1]))
                    {
                        return;
                    }

                    // Otherwise the fittings on both sides are deleted individually.
                    foreach (var connector in lstConnect)
                    {
                        if (connector == null || connector.IsValidObject == false || connector.IsConnected == false)
                        {
                            continue;
                        }

                        Connector connectorOne = connector.GetConnectedConnector();
                        if (connectorOne.Owner is FamilyInstance)
                        {
                            FamilyInstance fiFitting = connectorOne.Owner as FamilyInstance;
                            if (fiFitting.IsCategory(BuiltInCategory.OST_PipeFitting) ||
                                fiFitting.IsCategory(BuiltInCategory.OST_DuctFitting) ||
                                fiFitting.IsCategory(BuiltInCategory.OST_CableTrayFitting))
                            {
                                fiFitting.Document.Delete(fiFitting.Id);
                            }
                        }
                    }
                }
            }
            else //不平行和不相交
            {
                // For two horizontal runs only a reference point is computed, and every outcome
                // returns without deleting; the remaining cases do nothing.
                if (hyPipeFirst.IsHoriMepCurve() && hyPipeSecond.IsHoriMepCurve())
                {
                    XYZ interPointTwo = hyPipeFirst.GetDefPlaneInterPoint(hyPipeSecond.Piping);
                    //获取投影点
                    if (interPointTwo == null)
                    {
                        return;
                    }

                    if (hyPipeFirst.IsPointOnPipingCurve(interPointTwo))
                    {
                        return;
                    }
                    else
                    {
                        var IsNode = hyPipeFirst.IsPointOnPipingCurveExtension(interPointTwo);
                        
                        return;
                    }
                }
                else if (hyPipeFirst.IsHoriMepCurve() && hyPipeSecond.IsRiserMepCurve())
                {
                }
                else if (hyPipeFirst.IsRiserMepCurve() && hyPipeSecond.IsHoriMepCurve())
                {
                }
                else //垂直不相交
                {
                }
            }
        }

        /// <summary>  分支连接中判断支管交点
        /// 
        /// </summary>
        /// <param name="connectorFirst">连接者一</param>
        /// <param name="connectorSecond">连接者二</param>
        /// <returns>出：状态</returns>
        private bool TheNodeOfPiping(Connector connectorFirst, Connector connectorSecond)
        {
            // Walks from the first connector toward the second connector's owner, collecting the
            // IDs of the elements passed. If the walk arrives at the second connector, the
            // collected elements are deleted and true is returned; otherwise nothing is deleted.
            List<ElementId> elids = new List<ElementId>();
            Connector conCurrent = connectorFirst;
            // For example, pipe A → elbow → short pipe → elbow → pipe B collects the elbow, the
            // short pipe and the second elbow, then deletes all three.
            while (conCurrent != null
                   && conCurrent.Owner.UniqueId != connectorSecond.Owner.UniqueId)
            {
                // A free connector on the way ends the walk with false and deletes nothing.
                Connector conNext = conCurrent.GetConnectedConnector();
                if (conNext == null)
                {
                    return false;
                }

                // Stops before adding pipe B itself, so the second curve is never deleted.
                if (conNext.Owner.UniqueId == connectorSecond.Owner.UniqueId)
                {
                    break;
                }

                Element ele = conNext.Owner;
                elids.Add(ele.Id);

                ConnectorManager cm = null;
                // Fittings must have exactly two connectors, so a tee or cross stops the walk and
                // the branch is preserved.
                if (conNext.Owner.IsCategory(BuiltInCategory.OST_PipeFitting) ||
                    conNext.Owner.IsCategory(BuiltInCategory.OST_DuctFitting) ||
                    conNext.Owner.IsCategory(BuiltInCategory.OST_CableTrayFitting))
                {
                    MEPModel mepModel = conNext.Owner.GetMEPModel();
                    if (mepModel == null)
                    {
                        return false;
                    }

                    if (mepModel.ConnectorManager.Connectors.Size != 2)
                    {
                        return false;
                    }

                    cm = mepModel.ConnectorManager;
                }
                else if (conNext.Owner.IsMEPCurve())
                {
                    // Curves are passed through via their own connector manager.
                    cm = conNext.Owner.GetConnectorManager();
                }
                else
                {
                    return false;
                }

                if (cm == null)
                {
                    return false;
                }

                // The exit connector is the first connector of the current element that is not at
                // the entry connector's origin.
                ConnectorSetIterator csOthers = cm.Connectors.ForwardIterator();
                while (csOthers.MoveNext())
                {
                    if (!(csOthers.Current is Connector conExit))
                    {
                        continue;
                    }

                    if (conExit.Origin.IsAlmostEqualTo(conNext.Origin))
                    {
                        continue;
                    }

                    conCurrent = conExit;
                    break;
                }
            }

            // The deletion happens only when the last exit connects exactly at the second
            // connector's origin.
            if (conCurrent.GetConnectedConnector().Origin
                .IsAlmostEqualTo(connectorSecond.Origin))
            {
                conCurrent.Owner.Document.Delete(elids);
            }
            else
            {
                return false;
            }

            return true;
        }
        
        /// <summary>  检测当一根构件有多根连接时判断相应的连接构件是否可以删除
        /// 
        /// </summary>
        /// <param name="cOne">连接者</param>
        private void CheckConnectedChain(Connector cOne)
        {
            // Recursively follows the chain from cOne to the next element and on through its other
            // connected connector. It deletes nothing and returns nothing.
            Element eleConnected = null; //新生成的连接构件
            // The owner of the first reference at cOne's origin becomes the next element.
            ConnectorSetIterator csRefs = cOne.AllRefs.ForwardIterator();
            while (csRefs.MoveNext())
            {
                if (!(csRefs.Current is Connector ctRef))
                {
                    continue;
                }

                if (ctRef.Origin.IsAlmostEqualTo(cOne.Origin))
                {
                    eleConnected = ctRef.Owner;
                    break;
                }
            }

            // The type is compared by full name string, so only Pipe and FamilyInstance continue
            // the walk; ducts and other curves stop it.
            if (eleConnected.GetType().ToString() == "Autodesk.Revit.DB.Plumbing.Pipe")
            {
                Connector otherConnector = GetOtherCurveConnector(eleConnected, cOne);
                if (otherConnector.IsConnected)
                {
                    CheckConnectedChain(otherConnector);
                }
            }
            else if (eleConnected.GetType().ToString() == "Autodesk.Revit.DB.FamilyInstance")
            {
                #region 风管改族连接

                // Fittings continue through the first other connector that has references.
                Connector otherConnector = GetOtherFamilyConnector(eleConnected as FamilyInstance, cOne);
                if (otherConnector.IsConnected)
                {
                    CheckConnectedChain(otherConnector);
                }

                #endregion
            }
        }

        /// <summary>  得到另一个连接者
        /// 
        /// </summary>
        /// <param name="eleTmp">元素</param>
        /// <param name="connTmp">连接者</param>
        /// <returns>出：另一个连接者</returns>
        private Autodesk.Revit.DB.Connector GetOtherCurveConnector(Element eleTmp, Autodesk.Revit.DB.Connector connTmp)
        {
            // Returns the first connector of the curve that has at least one reference and does
            // not sit at connTmp's origin, or null if there is none.
            Connector ctFind = null; //找到的另外的连接者
            ConnectorSetIterator csTmpOthers = (eleTmp as MEPCurve).ConnectorManager.Connectors
                .ForwardIterator();
            while (csTmpOthers.MoveNext())
            {
                if (!(csTmpOthers.Current is Connector ctTmp))
                {
                    continue;
                }

                if (ctTmp.AllRefs.Size <= 0)
                {
                    continue;
                }

                if (ctTmp.Origin.IsAlmostEqualTo(connTmp.Origin))
                {
                    continue;
                }

                ctFind = ctTmp;
                break;
            }

            return ctFind;
        }

        /// <summary>  得到另一个连接者
        /// 
        /// </summary>
        /// <param name="eleTmp">元素</param>
        /// <param name="connTmp">连接者</param>
        /// <returns>出：另一个连接者</returns>
        private Autodesk.Revit.DB.Connector GetOtherFamilyConnector(FamilyInstance eleTmp, Autodesk.Revit.DB.Connector connTmp)
        {
            // The same search on a family instance's MEP connectors; null when no other connector
            // has references.
            Connector ctFind = null; //找到的另外的连接者
            ConnectorSetIterator csTmpOthers =
                eleTmp.MEPModel.ConnectorManager.Connectors.ForwardIterator();
            while (csTmpOthers.MoveNext())
            {
                if (!(csTmpOthers.Current is Connector ctTmp))
                {
                    continue;
                }

                if (ctTmp.AllRefs.Size <= 0)
                {
                    continue;
                }

                if (ctTmp.Origin.IsAlmostEqualTo(connTmp.Origin))
                {
                    continue;
                }

                ctFind = ctTmp;
                break;
            }

            return ctFind;
        }

        #endregion

        #endregion
    }
}
