using System.Windows.Forms;

namespace WelveRen
{
    /// <summary>
    /// A sizable window that a log TextBox is moved into, and out of again, by the form.
    /// </summary>
    public class LoggingForm : Form
    {
        public LoggingForm(string caption)
        {
            Text = caption;
            ClientSize = new System.Drawing.Size(800, 400);
        }

        /// <summary>
        /// While the log is still inside, the user's close only hides the window, so that the log
        /// is not disposed with it; Close Floating Log takes the log back and closes it.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (e.CloseReason == CloseReason.UserClosing && Controls.Count > 0)
            {
                e.Cancel = true;
                Hide();
            }
            base.OnFormClosing(e);
        }
    }
}
