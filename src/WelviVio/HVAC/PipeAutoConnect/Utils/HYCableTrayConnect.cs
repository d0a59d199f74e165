/*
 * Cable-tray tee, cross and elbow connections, in plain and level-changing variants. Each public
 * method casts the trays to MEPCurve, checks them with the inherited IsUsable, then runs its
 * geometry inside RunInSubTransaction on the first tray's document and returns that result.
 * Level-changing cases go to RiserAutoConnectUtil with the inherited dAngle.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using WelviVio.HVAC.RiserAutoConnectUtils;
using WelviVio.Revit;

namespace WelviVio.HVAC.PipeAutoConnect.Utils
{
    /// <summary>
    /// 桥架自动连接：每种连接不成功时回滚，模型不变
    /// </summary>
    public class HYCableTrayConnect : HYMepConnect
    {
        /// <summary>
        /// 三通连接：[主管, 主管, 支管] 时在交点打断主管；三根不同桥架时找出共线的两根为主管
        /// </summary>
        public bool NewTeeFitting(IList<CableTray> cableTrays, ref int nID)
        {
            List<MEPCurve> lstMep = cableTrays?.Cast<MEPCurve>().ToList();
            FamilyInstance tee = null;
            // The tee is captured inside the lambda so that its id can be read once the
            // sub-transaction reports success.
            bool bResult = IsUsable(lstMep, 3, 3) && RunInSubTransaction(lstMep[0].Document, () => (tee = ConnectThree(lstMep)) != null);
            if (bResult)
            {
                // nID is left unchanged when the connection fails.
                nID = tee.Id.IntegerValue;
            }

            return bResult;
        }

        /// <summary>
        /// 四通连接：同一根桥架传两次时在交点打断它，不同桥架按共线成对
        /// </summary>
        public bool NewCrossFitting(IList<CableTray> cableTrays)
        {
            List<MEPCurve> lstMep = cableTrays?.Cast<MEPCurve>().ToList();
            return IsUsable(lstMep, 4, 4) && RunInSubTransaction(lstMep[0].Document, () => ConnectFour(lstMep) != null);
        }

        /// <summary>
        /// 存在高度的同心管连接中间：[主管, 主管, 支管]，主管在与支管最近处打断，按角度斜接支管；
        /// 该处在主管端部时不连接（留给转角处理）
        /// </summary>
        public bool NewTeeFittingHasLevel(IList<CableTray> cableTrays)
        {
            // Only the first and third entries are used, as main tray and branch. The list is
            // indexed directly, so a null or shorter input throws before IsUsable runs.
            List<MEPCurve> lstMep = new List<MEPCurve>() { cableTrays[0], cableTrays[2] };
            return IsUsable(lstMep, 2, 2) && RunInSubTransaction(lstMep[0].Document, () =>
                IsPassNearestPoint(lstMep[0], lstMep[1]) && new RiserAutoConnectUtil(lstMep).AutoConnectTwoMepWithAngle(lstMep, dAngle));
        }

        /// <summary>
        /// 存在高度的转角处理：按角度的斜管和弯头
        /// </summary>
        public bool NewElbowFittingHasLevel(IList<CableTray> cableTrays)
        {
            List<MEPCurve> lstMep = cableTrays?.Cast<MEPCurve>().ToList();
            return IsUsable(lstMep, 2, 2) && RunInSubTransaction(lstMep[0].Document,
                () => RiserAutoConnectUtil.ConnectMepElbowFittingForAngle(lstMep, dAngle, lstMep[0].Document, true));
        }

        /// <summary>
        /// 转角处理：两根桥架轴线交于两者之外的一点时，近端移到交点用弯头连接
        /// </summary>
        public bool NewElbowFitting(IList<CableTray> cableTrays)
        {
            List<MEPCurve> lstMep = cableTrays?.Cast<MEPCurve>().ToList();
            return IsUsable(lstMep, 2, 2) && RunInSubTransaction(lstMep[0].Document, () =>
            {
                XYZ ptInter = GetJunction(lstMep[0], lstMep[1]);
                // An elbow is placed only when the axes meet outside both trays; a junction on
                // either tray's length returns false.
                return ptInter != null && !IsInside(lstMep[0], ptInter) && !IsInside(lstMep[1], ptInter)
                    && NewElbow(lstMep[0], lstMep[1]) != null;
            });
        }
    }
}
