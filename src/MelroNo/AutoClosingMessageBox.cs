/*
 * Shows a small modal message box that stays on top of other windows and closes itself after about
 * 3 seconds, or sooner if the user clicks OK or presses Enter.
 */
using System;
using System.Windows.Forms;

namespace MelroNo
{
    /// <summary>
    /// 自动关闭的消息框，约3秒后关闭
    /// </summary>
    public static class AutoClosingMessageBox
    {
        public static void Show(string text)
        {
            using (Form box = new Form())
            using (Timer timerClose = new Timer())
            {
                Label lbl_text = new Label();
                Button btn_ok = new Button();
                lbl_text.Text = text;
                lbl_text.Dock = DockStyle.Fill;
                lbl_text.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                btn_ok.Text = "OK";
                btn_ok.Dock = DockStyle.Bottom;
                btn_ok.DialogResult = DialogResult.OK;
                box.Controls.Add(lbl_text);
                box.Controls.Add(btn_ok);
                // Enter presses OK. The button's DialogResult then ends ShowDialog with the result
                // OK.
                box.AcceptButton = btn_ok;
                box.Text = "MelroNo";
                box.ClientSize = new System.Drawing.Size(240, 100);
                box.FormBorderStyle = FormBorderStyle.FixedDialog;
                box.StartPosition = FormStartPosition.CenterScreen;
                box.TopMost = true;
                timerClose.Interval = 3000;
                // Tick runs on the UI thread while ShowDialog's modal loop runs. Closing the box
                // ends ShowDialog, and the using blocks then dispose the timer and the form.
                timerClose.Tick += (sender, e) => box.Close();
                timerClose.Start();
                box.ShowDialog();
            }
        }
    }
}
