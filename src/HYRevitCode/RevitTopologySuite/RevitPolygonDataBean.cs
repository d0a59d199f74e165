using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace HYRevitCode.RevitTopologySuite
{
    /// <summary>
    /// 多边形数据：外轮廓、内轮廓和坐标精度（小数位数）
    /// </summary>
    public class RevitPolygonDataBean
    {
        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="outerLoop">外轮廓</param>
        /// <param name="innerLoops">内轮廓，可为 null</param>
        /// <param name="nDecimals">坐标保留的小数位数</param>
        public RevitPolygonDataBean(CurveLoop outerLoop, List<CurveLoop> innerLoops, int nDecimals)
        {
            OuterLoop = outerLoop;
            InnerLoops = innerLoops ?? new List<CurveLoop>();
            Decimals = nDecimals;
        }

        /// <summary>
        /// 外轮廓
        /// </summary>
        public CurveLoop OuterLoop { get; private set; }

        /// <summary>
        /// 内轮廓（洞），无则为空表
        /// </summary>
        public List<CurveLoop> InnerLoops { get; private set; }

        /// <summary>
        /// 坐标保留的小数位数
        /// </summary>
        public int Decimals { get; private set; }
    }
}
