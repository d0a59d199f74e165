using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using WelviVio.HVAC.PipeAutoConnect.Utils;

namespace WelviVio.HVAC.PipeAutoConnect
{
    /// <summary>
    /// 管件设置
    /// </summary>
    public static class FittingHelper
    {
        /// <summary>
        /// 更新该类管件的角度
        /// </summary>
        public static void UpdateAngle(Document doc, CableTrayFittingType fittingType, HYCableTray<CableTray> cableTray)
        {
            // 过渡件没有弯曲角度，其它类型的角度由各连接方法按 dAngle 放置
        }
    }
}
