/*
 * Wraps a cable tray, or any MEPCurve, through the inherited HYPiping wrapper and exposes its
 * location-curve end points.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using WelviVio.Revit;

namespace WelviVio.HVAC.PipeAutoConnect.Utils
{
    /// <summary>
    /// 桥架封装
    /// </summary>
    public class HYCableTray<T> : HYPiping<T> where T : MEPCurve
    {
        /// <summary>
        /// 构造
        /// </summary>
        public HYCableTray(T cableTray) : base(cableTray)
        {
        }

        /// <summary>
        /// 桥架
        /// </summary>
        public T CableTray
        {
            get { return Piping; }
        }

        /// <summary>
        /// 起点
        /// </summary>
        public XYZ StartXYZ
        {
            // End point index 0 is the start in the curve's own direction, and index 1 is the end.
            get { return GetLocationCurve().GetEndPoint(0); }
        }

        /// <summary>
        /// 终点
        /// </summary>
        public XYZ EndXYZ
        {
            get { return GetLocationCurve().GetEndPoint(1); }
        }
    }
}
