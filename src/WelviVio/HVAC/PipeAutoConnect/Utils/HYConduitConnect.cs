using System;
using System.Collections.Generic;
using Autodesk.Revit.DB.Electrical;

namespace WelviVio.HVAC.PipeAutoConnect.Utils
{
    /// <summary>
    /// 线管自动连接
    /// </summary>
    public class HYConduitConnect
    {
        /// <summary>
        /// 连接角度（弧度）
        /// </summary>
        public double dAngle = Math.PI / 2;

        /// <summary>
        /// 连接 2 至 4 根线管
        /// </summary>
        public bool NewSomeConnect(List<Conduit> conduits)
        {
            throw new NotImplementedException();
        }
    }
}
