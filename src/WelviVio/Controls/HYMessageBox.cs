/*
 * Shows a standard Windows Forms message box with a fixed caption, passing the buttons and icon
 * through and returning the choice.
 */
using System.Windows.Forms;

namespace WelviVio.Controls
{
    /// <summary>
    /// 提示框
    /// </summary>
    public static class HYMessageBox
    {
        /// <summary>
        /// 显示提示框
        /// </summary>
        public static DialogResult Show(string text, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return MessageBox.Show(text, "提示", buttons, icon);
        }
    }
}
