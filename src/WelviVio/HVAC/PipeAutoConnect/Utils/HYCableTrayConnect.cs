using System;
using System.Collections.Generic;
using Autodesk.Revit.DB.Electrical;

namespace WelviVio.HVAC.PipeAutoConnect.Utils
{
    /// <summary>
    /// 桥架自动连接
    /// </summary>
    public class HYCableTrayConnect
    {
        /// <summary>
        /// 连接角度（弧度）
        /// </summary>
        public double dAngle = Math.PI / 2;

        /// <summary>
        /// 三通连接，主管出现两次时打断主管
        /// </summary>
        public bool NewTeeFitting(IList<CableTray> cableTrays, ref int nID)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// 四通连接
        /// </summary>
        public bool NewCrossFitting(IList<CableTray> cableTrays)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// 存在高度的同心管连接中间
        /// </summary>
        public bool NewTeeFittingHasLevel(IList<CableTray> cableTrays)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// 存在高度的转角处理
        /// </summary>
        public bool NewElbowFittingHasLevel(IList<CableTray> cableTrays)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// 弯头连接
        /// </summary>
        public bool NewElbowFitting(IList<CableTray> cableTrays)
        {
            throw new NotImplementedException();
        }
    }
}
