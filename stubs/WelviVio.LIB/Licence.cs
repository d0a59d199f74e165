// Stand-in for the licensing library that the add-in checks before it runs (not the real one).
// It has no licence server and no key: both checks always refuse, so Execute returns Failed.

namespace WelviVio.LIB
{
    /// <summary>
    /// 授权模块类型
    /// </summary>
    public enum EMIModuleType
    {
        HVAC
    }

    /// <summary>
    /// 产品版本判断（替身：从不是专业版）
    /// </summary>
    public static class Product
    {
        /// <summary>
        /// 是否为专业版：替身总是返回 false
        /// </summary>
        public static bool IsMEIPRO()
        {
            return false;
        }
    }

    /// <summary>
    /// 模块授权检查（替身：总是拒绝）
    /// </summary>
    public static class EMIAutorizeCheck
    {
        /// <summary>
        /// 模块是否已授权：替身总是拒绝
        /// </summary>
        public static bool IsEmiAuthorizeOk(EMIModuleType moduleType)
        {
            return false;
        }
    }
}
