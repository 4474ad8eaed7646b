using System;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using BRATEVEL.BTD.AnyClient;
using BRATEVEL.BTD.Common;

namespace WelveRen
{
    public partial class WelveRen : Form, IFormAlignment, IMessageActions
    {
        /// <summary>
        /// Each log's tab page size less its TextBox size, taken when the TextBox floats, so it
        /// fits the tab page again when it comes back.
        /// </summary>
        private Size activityTextBoxMargin;
        private Size softwareDebugTextBoxMargin;

        #region logs

        private void SetupSwDebugLogging()
        {
            _swDebugLogFile = new GenericLogFile(swDebugLogFolderPath, "SwDebugLog_", SoftwareDebugTextBox);
        }

        private void SetupActivityLogging()
        {
            activityLogFile = new GenericLogFile(activityLogFolderPath, "ActivityLog_", ActivityTextBox);
        }

        /// <summary>
        /// Status tick: one log per tick, in turn, starts its new dated file after midnight.
        /// </summary>
        private void LogFileChecks()
        {
            if (logFileRoundRobin == 0)
                _swDebugLogFile.CheckLogFileDate();
            else
                activityLogFile.CheckLogFileDate();
            logFileRoundRobin = (logFileRoundRobin + 1) % 2;
        }

        private void ClearActivityLogButton_Click(object sender, EventArgs e)
        {
            activityLogFile.ClearTextBox();
        }

        private void ClearSwDebugLogButton_Click(object sender, EventArgs e)
        {
            _swDebugLogFile.ClearTextBox();
        }

        private void ExportActivityLogToFileButton_Click(object sender, EventArgs e)
        {
            exportActivityLogPath = ExportLogToFile(exportActivityLogPath, ActivityTextBox, ExportActivityLogToFileButton.Text);
        }

        private void ExportSwDebugLogToFileButton_Click(object sender, EventArgs e)
        {
            exportSWDebugLogPath = ExportLogToFile(exportSWDebugLogPath, SoftwareDebugTextBox, ExportSwDebugLogToFileButton.Text);
        }

        /// <summary>
        /// Asks for the file, starting in the folder of the last export. Returns the path to
        /// remember, unchanged when the dialog is cancelled.
        /// </summary>
        private string ExportLogToFile(string exportPath, TextBox logTextBox, string caption)
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            if (exportPath.Trim() == "")
                saveFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            else
                saveFileDialog.InitialDirectory = Path.GetDirectoryName(exportPath);
            saveFileDialog.FileName = Path.GetFileName(exportPath);
            saveFileDialog.Filter = "(*.txt)|*.txt|(*.*)|*.*"; // fixed format string
            saveFileDialog.FilterIndex = 1;
            saveFileDialog.RestoreDirectory = true;
            saveFileDialog.OverwritePrompt = true;
            if (saveFileDialog.ShowDialog() == DialogResult.OK)
            {
                exportPath = saveFileDialog.FileName;
                WriteLogToFile(exportPath, logTextBox, caption);
            }
            return exportPath;
        }

        /// <summary>
        /// Writes the log as its TextBox shows it. The file is overwritten.
        /// </summary>
        private void WriteLogToFile(string filePath, TextBox logTextBox, string caption)
        {
            try
            {
                File.WriteAllText(filePath, logTextBox.Text);
            }
            catch (Exception ex)
            {
                MessageBox.Show(TranslateSettingsTab("ErrorWritingToFile") + Environment.NewLine + filePath + Environment.NewLine + ex.Message,
                                caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void FloatingActivityLogToFront_Click(object sender, EventArgs e)
        {
            if (activityLoggingForm == null)
                activityLoggingForm = FloatLog(ActivityTextBox, ActivityLogTabPage, ref activityTextBoxMargin);
            activityLoggingForm.Show();
            activityLoggingForm.BringToFront();
            CloseFloatingActivityLogButton.Enabled = true;
        }

        private void CloseFloatingActivityLogButton_Click(object sender, EventArgs e)
        {
            DockLog(activityLoggingForm, ActivityTextBox, ActivityLogTabPage, activityTextBoxLeft, activityTextBoxTop, activityTextBoxMargin);
            activityLoggingForm = null;
            CloseFloatingActivityLogButton.Enabled = false;
        }

        private void FloatingSwDebugLogToFront_Click(object sender, EventArgs e)
        {
            if (softwareDebugLoggingForm == null)
                softwareDebugLoggingForm = FloatLog(SoftwareDebugTextBox, SoftwareDebugLogTabPage, ref softwareDebugTextBoxMargin);
            softwareDebugLoggingForm.Show();
            softwareDebugLoggingForm.BringToFront();
            CloseFloatingSwDebugLogButton.Enabled = true;
        }

        private void CloseFloatingSwDebugLogButton_Click(object sender, EventArgs e)
        {
            DockLog(softwareDebugLoggingForm, SoftwareDebugTextBox, SoftwareDebugLogTabPage, softwareDebugTextBoxLeft, softwareDebugTextBoxTop, softwareDebugTextBoxMargin);
            softwareDebugLoggingForm = null;
            CloseFloatingSwDebugLogButton.Enabled = false;
        }

        /// <summary>
        /// Moves the log TextBox off its tab page into a new floating window of the same size.
        /// </summary>
        private LoggingForm FloatLog(TextBox logTextBox, TabPage tabPage, ref Size margin)
        {
            LoggingForm loggingForm = new LoggingForm(tabPage.Text);
            margin = tabPage.ClientSize - logTextBox.Size;
            loggingForm.ClientSize = logTextBox.Size;
            logTextBox.Location = Point.Empty;
            loggingForm.Controls.Add(logTextBox);
            AlignMe(loggingForm);
            return loggingForm;
        }

        /// <summary>
        /// Puts the log TextBox back in its place on the tab page and closes its floating window.
        /// </summary>
        private void DockLog(LoggingForm loggingForm, TextBox logTextBox, TabPage tabPage, int left, int top, Size margin)
        {
            tabPage.Controls.Add(logTextBox);
            logTextBox.Bounds = new Rectangle(new Point(left, top), tabPage.ClientSize - margin);
            loggingForm.Close();
        }

        private void FreezeTextBoxUpdateSwDebugLogCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            if (FreezeTextBoxUpdateSwDebugLogCheckBox.Checked)
                _swDebugLogFile.TextBoxOptions |= GenericLogFile.OptionFlags.FreezeTextBoxUpdate;
            else
                _swDebugLogFile.TextBoxOptions &= ~GenericLogFile.OptionFlags.FreezeTextBoxUpdate;
        }

        #endregion

        #region IFormAlignment

        /// <summary>
        /// The child's top left corner on this form's top left corner.
        /// </summary>
        public void AlignMe(Form Child)
        {
            Child.StartPosition = FormStartPosition.Manual;
            Child.Location = Location;
        }

        /// <summary>
        /// The child's top left corner on this form's client area, moved back left and up as far
        /// as the child then stays within this form.
        /// </summary>
        public void AlignMeInside(Form Child)
        {
            Point clientOrigin = PointToScreen(Point.Empty);
            Child.StartPosition = FormStartPosition.Manual;
            Child.Location = new Point(Math.Max(Left, Math.Min(clientOrigin.X, Right - Child.Width)),
                                       Math.Max(Top, Math.Min(clientOrigin.Y, Bottom - Child.Height)));
        }

        public void CentreMe(Form Child)
        {
            Child.StartPosition = FormStartPosition.Manual;
            Child.Location = new Point(Left + (Width - Child.Width) / 2, Top + (Height - Child.Height) / 2);
        }

        /// <summary>
        /// Centres this form in the working area of its screen.
        /// </summary>
        public void AlignMeCentreScreen()
        {
            Rectangle workingArea = Screen.FromControl(this).WorkingArea;
            StartPosition = FormStartPosition.Manual;
            Location = new Point(workingArea.Left + (workingArea.Width - Width) / 2, workingArea.Top + (workingArea.Height - Height) / 2);
        }

        #endregion

        #region window and tray

        /// <summary>
        /// Runs after WelveRen_Load. An instance started with /I:suffix gets the title that
        /// Program.Main looks for. Mono raises Load again each time ShowInTaskbar makes the window
        /// anew; the start-up runs once.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            if (StartupComplete)
                return;
            base.OnLoad(e);
            if (InstanceSuffix != "")
                Text = Text + " - " + InstanceSuffix;
        }

        /// <summary>
        /// Under Mono, a window shown minimised while Load runs is waited for in vain: Load's start
        /// minimised shows it normal, and minimises it once Load is done.
        /// </summary>
        protected override void SetVisibleCore(bool value)
        {
            bool minimised = value && !StartupComplete && WindowState == FormWindowState.Minimized;
            if (minimised)
                WindowState = FormWindowState.Normal;
            base.SetVisibleCore(value);
            if (minimised)
                BeginInvoke(new Action(() => WindowState = FormWindowState.Minimized));
        }

        /// <summary>
        /// Minimised, the window leaves the taskbar for the tray icon; back to normal (by the icon,
        /// or by BringToFrontCheck's pop-up on fault), it returns to the taskbar. Mono raises no
        /// Resize on a restore, so those two call it. Mono hides the icon by unmapping it, still
        /// docked, and the tray (icewm) takes a dock request for a docked icon as an undock: shown
        /// once more before it is hidden, it undocks, so the next minimise docks it anew.
        /// </summary>
        private void WelveRen_Resize(object sender, EventArgs e)
        {
            ShowInTaskbar = WindowState != FormWindowState.Minimized;
            if (ShowInTaskbar && AppNotifyIcon.Visible)
            {
                AppNotifyIcon.Visible = false;
                AppNotifyIcon.Visible = true;
            }
            AppNotifyIcon.Visible = !ShowInTaskbar;
        }

        private void AppNotifyIcon_MouseClick(object sender, MouseEventArgs e)
        {
            WindowState = FormWindowState.Normal;
            WelveRen_Resize(sender, e);
            Activate();
        }

        /// <summary>
        /// F1 opens Help > About.
        /// </summary>
        private void WelveRen_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.F1)
            {
                HelpAboutToolStripMenuItem_Click(sender, e);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Stops the senders, then tells the server this client is leaving and waits
        /// delayAfterSendDisconnectToServerms for the message to go before the link stops. Load
        /// may close the form before any of them exists.
        /// </summary>
        private void WelveRen_FormClosing(object sender, FormClosingEventArgs e)
        {
            AppNotifyIcon.Visible = false;
            eMailSender?.StopEMailSenderHandler();
            sMSSender?.StopSMSSenderHandler();
            if (_lWServer != null)
            {
                if (_lWServer.SendMessage("DISCONNECT"))
                    Thread.Sleep(delayAfterSendDisconnectToServerms);
                _lWServer.Stop();
            }
        }

        private void FileExitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// This program's version, then its module entry as the server reports it.
        /// </summary>
        private void HelpAboutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ModuleInfo.ModuleDetails moduleDetails = ModuleInfo.ModuleInfos[(int)ModuleInfo.Modules.WelveRen];
            MessageBox.Show(TranslatedWelveRen + Environment.NewLine
                            + TranslateMainForm("AboutVersion") + versionInformation + Environment.NewLine
                            + TranslateMainForm("AboutSerialNumber") + moduleDetails.SerialNumber + Environment.NewLine
                            + TranslateMainForm("AboutPartNumber") + moduleDetails.PartNumber,
                            HelpAboutToolStripMenuItem.Text.Replace("&", ""), MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        #endregion

        #region Bratevel tab

        private void HideBratevelTabButton_Click(object sender, EventArgs e)
        {
            MainTabControl.TabPages.Remove(BratevelTabPage);
        }

        /// <summary>
        /// In admin mode, the logo brings a hidden Bratevel tab back.
        /// </summary>
        private void BratevelLogoGreyBackgroundPictureBox_Click(object sender, EventArgs e)
        {
            if (adminMode && (MainTabControl.TabPages["BratevelTabPage"] == null))
            {
                MainTabControl.TabPages.Add(BratevelTabPage);
                MainTabControl.SelectedTab = BratevelTabPage;
            }
        }

        private void RewriteEncryptedDBTablesButton_Click(object sender, EventArgs e)
        {
            if (!RewriteEncryptedDBTables())
                MessageBoxDBWriteError();
        }

        /// <summary>
        /// The program's own state, for the maker's support staff.
        /// </summary>
        private void MiscTestButton_Click(object sender, EventArgs e)
        {
            MessageBox.Show(TranslateMainForm("MiscTestTimeSinceStart") + TimeSinceAppStart.Elapsed.ToString(@"d\.hh\:mm\:ss") + Environment.NewLine
                            + TranslateMainForm("MiscTestServerConnected") + _lWServer.Connected + Environment.NewLine
                            + TranslateMainForm("MiscTestBTDConnected") + BTDConnected + Environment.NewLine
                            + TranslateMainForm("MiscTestGoodBTDStatusReceived") + GoodBTDStatusReceived + Environment.NewLine
                            + TranslateMainForm("MiscTestLicenceActivated") + LicenceActivated + Environment.NewLine
                            + TranslateMainForm("MiscTestSettingsFolder") + _extraFilesPath,
                            MiscTestButton.Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        #endregion

        #region version information

        private string versionInformation = "";

        /// <summary>
        /// This program's version and the date of its build.
        /// </summary>
        private void InitVersionInformation()
        {
            versionInformation = Application.ProductVersion + " (" + File.GetLastWriteTime(typeof(WelveRen).Assembly.Location).ToString("yyyy-MM-dd") + ")";
        }

        #endregion

        /// <summary>
        /// The default texts of this file's tags; AddDefaultTranslation calls it.
        /// </summary>
        private void WindowAddDefaultTranslations()
        {
            languageTagPrefix = LTPMainForm;
            AddDefaultTranslation("AboutVersion", "SPACES! About box, before the version", "Version: ");
            AddDefaultTranslation("AboutSerialNumber", "SPACES! About box, before the serial number", "Serial number: ");
            AddDefaultTranslation("AboutPartNumber", "SPACES! About box, before the part number", "Part number: ");
            AddDefaultTranslation("MiscTestTimeSinceStart", "SPACES! Misc Test, before the time", "Time since start: ");
            AddDefaultTranslation("MiscTestServerConnected", "SPACES! Misc Test, before True/False", "Server connected: ");
            AddDefaultTranslation("MiscTestBTDConnected", "SPACES! Misc Test, before True/False", "BTD connected: ");
            AddDefaultTranslation("MiscTestGoodBTDStatusReceived", "SPACES! Misc Test, before True/False", "Good BTD status received: ");
            AddDefaultTranslation("MiscTestLicenceActivated", "SPACES! Misc Test, before True/False", "Licence activated: ");
            AddDefaultTranslation("MiscTestSettingsFolder", "SPACES! Misc Test, before the folder path", "Settings folder: ");
        }
    }
}
