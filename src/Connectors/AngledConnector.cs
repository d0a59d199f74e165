using System;
using System.Collections.Generic;
using Autodesk.Revit.DB.Electrical;

namespace Connectors
{
    /// <summary>
    /// 平行直管按角度连接
    /// </summary>
    public class AngledConnector
    {
        /// <summary>
        /// 连接角度（弧度）
        /// </summary>
        public double Angle { get; set; }

        /// <summary>
        /// 尝试连接两根平行桥架
        /// </summary>
        public bool TryConnect(IList<CableTray> cableTrays)
        {
            throw new NotImplementedException();
        }
    }
}
