namespace WelviVio.LIB.HYControls
{
    /// <summary>
    /// 选择方式
    /// </summary>
    public enum ConnectStyleEnum
    {
        /// <summary>
        /// 框选
        /// </summary>
        框选,
        /// <summary>
        /// 单选
        /// </summary>
        单选
    }
}
