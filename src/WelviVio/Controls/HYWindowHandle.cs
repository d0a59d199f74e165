using System;
using System.Windows.Forms;

namespace WelviVio.Controls
{
    /// <summary>
    /// 窗口句柄封装
    /// </summary>
    public class HYWindowHandle : IWin32Window
    {
        private IntPtr m_hwnd;

        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="handle">窗口句柄</param>
        public HYWindowHandle(IntPtr handle)
        {
            m_hwnd = handle;
        }

        /// <summary>
        /// 窗口句柄
        /// </summary>
        public IntPtr Handle
        {
            get { return m_hwnd; }
        }
    }
}
