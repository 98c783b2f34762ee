/*
 * A base Windows Forms window that applies the program-wide culture to the calling thread and
 * shows modal error, warning and information message boxes with localized titles. Each alert
 * checks InvokeRequired and marshals onto the form's UI thread when called from another thread.
 * After the user presses OK, an optional callback is started as a thread-pool task, so it runs off
 * the UI thread and the alert does not wait for it.
 */
using OnMeetingUpdaterV4.Resources.Strings;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace OnMeetingUpdaterV4.Forms
{
    public class FrmTrans : Form
    {
        public void SetLanguage()
        {
            // When no culture has been set, the thread keeps its current culture settings
            // unchanged.
            if (Program.CultureInfo == null)
                return;

            System.Threading.Thread.CurrentThread.CurrentCulture = Program.CultureInfo;
            // Both cultures are set only on the calling thread, so other threads, including tasks
            // started by the alerts, keep their own.
            System.Threading.Thread.CurrentThread.CurrentUICulture = Program.CultureInfo;
        }

        public void ShowErrorAlert(string msg, Action callbackMethod = null)
        {
            if (InvokeRequired)
            {
                // Invoke blocks the calling worker thread until the user closes the box, so that
                // caller resumes only after the alert is dismissed.
                Invoke(new MethodInvoker(() =>
                {
                    // Only an OK result starts the callback, and it runs as a separate task, so
                    // any exception it throws is held in that task rather than thrown here.
                    if (MessageBox.Show(this, msg, Language.MessageBox_ErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Error) == DialogResult.OK) { if (callbackMethod != null) Task.Factory.StartNew(callbackMethod); }
                }));
            }
            else
            {
                if (MessageBox.Show(this, msg, Language.MessageBox_ErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Error) == DialogResult.OK) { if (callbackMethod != null) Task.Factory.StartNew(callbackMethod); }
            }
        }

        public void ShowWarningAlert(string msg, Action callbackMethod = null)
        {
            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(() =>
                {
                    if (MessageBox.Show(this, msg, Language.MessageBox_WarningTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning) == DialogResult.OK) { if (callbackMethod != null) Task.Factory.StartNew(callbackMethod); }
                }));
            }
            else
            {
                if (MessageBox.Show(this, msg, Language.MessageBox_WarningTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning) == DialogResult.OK) { if (callbackMethod != null) Task.Factory.StartNew(callbackMethod); }
            }
        }

        public void ShowInformationAlert(string msg, Action callbackMethod = null)
        {
            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(() =>
                {
                    if (MessageBox.Show(this, msg, Language.MessageBox_AlertTitle, MessageBoxButtons.OK, MessageBoxIcon.Information) == DialogResult.OK) { if (callbackMethod != null) Task.Factory.StartNew(callbackMethod); }
                }));
            }
            else
            {
                if (MessageBox.Show(this, msg, Language.MessageBox_AlertTitle, MessageBoxButtons.OK, MessageBoxIcon.Information) == DialogResult.OK) { if (callbackMethod != null) Task.Factory.StartNew(callbackMethod); }
            }
        }

        /// <summary>
        /// Sets a 401 by 163 client area and loads the window icon from the form's resource file.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(FrmTrans));
            this.SuspendLayout();
            // 
            // FrmTrans
            // 
            this.ClientSize = new System.Drawing.Size(401, 163);
            this.Icon = (Icon)resources.GetObject("$this.Icon");
            this.Name = "FrmTrans";
            this.ResumeLayout(false);
        }
    }
}
