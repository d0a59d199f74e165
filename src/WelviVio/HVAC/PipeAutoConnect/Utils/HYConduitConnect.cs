/*
 * Conduit connections reuse the inherited multi-curve logic and replace only how two skew conduits
 * are joined. Those are handed to RiserAutoConnectUtil with the inherited dAngle.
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
    /// 线管自动连接
    /// </summary>
    public class HYConduitConnect : HYMepConnect
    {
        /// <summary>
        /// 连接 2 至 4 根线管，失败时模型不变
        /// </summary>
        public bool NewSomeConnect(List<Conduit> conduits)
        {
            return Connect(conduits?.Cast<MEPCurve>().ToList());
        }

        /// <summary>
        /// 两根异面线管：一根在与另一根最近处穿过时打断它，按角度斜接；否则按有高差的转角连接
        /// </summary>
        protected override bool ConnectSkew(MEPCurve mepOne, MEPCurve mepTwo)
        {
            List<MEPCurve> lstMep = new List<MEPCurve>() { mepOne, mepTwo };
            // Both orders are tried because either conduit may be the one that passes the other's
            // nearest point. If neither does, the angled-elbow path is used.
            if (IsPassNearestPoint(mepOne, mepTwo) || IsPassNearestPoint(mepTwo, mepOne))
            {
                return new RiserAutoConnectUtil(lstMep).AutoConnectTwoMepWithAngle(lstMep, dAngle);
            }

            return RiserAutoConnectUtil.ConnectMepElbowFittingForAngle(lstMep, dAngle, mepOne.Document, true);
        }
    }
}
