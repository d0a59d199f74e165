namespace HYRevitCode
{
    /// <summary>
    /// 快速选择的键盘钩子
    /// </summary>
    public class EntQuickSel
    {
        /// <summary>
        /// 停止钩子
        /// </summary>
        public void HookStop()
        {
            // 本命令没有启动键盘钩子，无需停止
        }
    }
}
