/*
 * Joins two parallel cable trays through the inherited Connect. The Angle property only reads and
 * writes the inherited dAngle field, in radians.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using WelviVio.Revit;

namespace Connectors
{
    /// <summary>
    /// 平行直管按角度连接
    /// </summary>
    public class AngledConnector : HYMepConnect
    {
        /// <summary>
        /// 连接角度（弧度）
        /// </summary>
        public double Angle
        {
            get { return dAngle; }
            set { dAngle = value; }
        }

        /// <summary>
        /// 两根平行桥架：共线时合并或变径，错开时两个弯头和一段斜管；不平行时不连接
        /// </summary>
        public bool TryConnect(IList<CableTray> cableTrays)
        {
            List<MEPCurve> lstMep = cableTrays?.Cast<MEPCurve>().ToList();
            // The parallel test indexes lstMep[1], so it runs only after IsUsable returns true.
            // Connect is reached only when both checks pass.
            return IsUsable(lstMep, 2, 2) && new HYPiping<MEPCurve>(lstMep[0]).IsParallel(lstMep[1]) && Connect(lstMep);
        }
    }
}
