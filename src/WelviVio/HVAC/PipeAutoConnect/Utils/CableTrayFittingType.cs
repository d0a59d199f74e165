namespace WelviVio.HVAC.PipeAutoConnect.Utils
{
    /// <summary>
    /// 桥架管件类型
    /// </summary>
    public enum CableTrayFittingType
    {
        /// <summary>
        /// 弯头
        /// </summary>
        Elbow,
        /// <summary>
        /// 三通
        /// </summary>
        Tee,
        /// <summary>
        /// 四通
        /// </summary>
        Cross,
        /// <summary>
        /// 过渡件
        /// </summary>
        Transition
    }
}
