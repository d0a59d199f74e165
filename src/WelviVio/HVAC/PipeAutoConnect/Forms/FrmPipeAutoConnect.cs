/*
 * Options window built entirely in code: two radio buttons pick box or single selection, and a
 * drop-down picks one of four connection angles. Callers read ConnectStyle and GetComboAngle while
 * the form is shown. EscFlag is cleared by any change of option. SetRvtFocus hands foreground
 * focus back to the Revit main window through a user32 call.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using WelviVio.Controls;
using WelviVio.LIB.HYControls;

namespace WelviVio.HVAC.PipeAutoConnect.Forms
{
    /// <summary>
    /// 管线自动连接的选项窗体（非模态，随 Revit 主窗体显示）
    /// </summary>
    public class FrmPipeAutoConnect : Form
    {
        #region 数据

        // Revit 主窗体句柄
        private HYWindowHandle m_hWndRevit;

        private RadioButton rdoRectSel;
        private RadioButton rdoSingleSel;
        private ComboBox cmbAngle;

        // 可选的连接角度（度）
        private static readonly int[] m_arrAngle = { 90, 60, 45, 30 };

        #endregion

        #region 构造

        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="parentHandle">Revit 主窗体句柄</param>
        public FrmPipeAutoConnect(HYWindowHandle parentHandle)
        {
            m_hWndRevit = parentHandle;
            Text = "管线自动连接";
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(220, 110);
            ShowInTaskbar = false;

            GroupBox grpStyle = new GroupBox { Text = "选择方式", Location = new Point(10, 5), Size = new Size(200, 50) };
            // Box selection is checked at start, so ConnectStyle returns 框选 until the user
            // switches.
            rdoRectSel = new RadioButton { Text = "框选", Location = new Point(15, 20), Width = 80, Checked = true };
            rdoSingleSel = new RadioButton { Text = "单选", Location = new Point(105, 20), Width = 80 };
            grpStyle.Controls.Add(rdoRectSel);
            grpStyle.Controls.Add(rdoSingleSel);

            Label lblAngle = new Label { Text = "连接角度：", Location = new Point(12, 73), AutoSize = true };
            cmbAngle = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(90, 70), Width = 120 };
            foreach (int nAngle in m_arrAngle)
            {
                cmbAngle.Items.Add(nAngle + "°");
            }
            // Index 0 is 90°, so GetComboAngle returns π/2 until another entry is picked.
            cmbAngle.SelectedIndex = 0;

            Controls.Add(grpStyle);
            Controls.Add(lblAngle);
            Controls.Add(cmbAngle);

            // 选项改变后，取消当前选择只重新开始选择，不结束命令
            rdoRectSel.CheckedChanged += (s, e) => EscFlag = false;
            // Only rdoRectSel is hooked. Because both radio buttons share one group box, picking
            // either one changes rdoRectSel.Checked and fires this handler.
            cmbAngle.SelectedIndexChanged += (s, e) => EscFlag = false;
        }

        #endregion

        #region 属性和方法

        /// <summary>
        /// 取消选择时是否结束命令
        /// </summary>
        public bool EscFlag { get; set; }

        /// <summary>
        /// 选择方式
        /// </summary>
        public ConnectStyleEnum ConnectStyle
        {
            get { return rdoRectSel.Checked ? ConnectStyleEnum.框选 : ConnectStyleEnum.单选; }
        }

        /// <summary>
        /// 连接角度（弧度）
        /// </summary>
        public double GetComboAngle()
        {
            // Items are added in m_arrAngle order, so the selected index maps straight back to
            // degrees. For example, index 2 gives 45 * π / 180 ≈ 0.785 radians.
            return m_arrAngle[cmbAngle.SelectedIndex] * Math.PI / 180;
        }

        /// <summary>
        /// 焦点交给 Revit 主窗体
        /// </summary>
        public void SetRvtFocus()
        {
            SetForegroundWindow(m_hWndRevit.Handle);
        }

        /// <summary>
        /// This is a native Win32 call; the handle comes from the HYWindowHandle passed to the
        /// constructor.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        #endregion
    }
}
