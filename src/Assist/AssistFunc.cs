namespace Assist
{
    /// <summary>
    /// 通用辅助函数
    /// </summary>
    public static class AssistFunc
    {
        /// <summary>
        /// 毫米转英尺
        /// </summary>
        public static double mmToFeet(double mm)
        {
            return mm / 304.8;
        }
    }
}
