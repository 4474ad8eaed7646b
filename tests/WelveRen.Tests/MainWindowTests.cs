/*
 * Tests the main window's log files, floating log, admin mode layout, tray behaviour, override
 * switches and disconnect on close. Each test uses a form built with an empty string and a
 * temporary folder that Dispose removes. Load runs the whole start-up, so the tests call the
 * form's private steps directly. Before each step they set only the fields it reads, such as
 * paths, logging, the server link or the senders. ShowWithoutLoad clears the Load handlers before
 * showing. Xvfb has no window manager, so minimising is done through WindowState with the Resize
 * raised by hand.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;
using BRATEVEL.BTD.Common;
using BRATEVEL.BTD.Server;
using Xunit;

namespace WelveRen.Tests
{
    public class MainWindowTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "MainWindowTests-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Built with an empty string and no LanguageStrings; a test that needs one sets
        /// _languageStrings itself.
        /// </summary>
        private readonly WelveRen _form = new WelveRen("");

        public MainWindowTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            _form.Dispose();
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// Load is the program's whole start-up (first run: the login dialog); these tests start
        /// the window without it.
        /// </summary>
        private void ShowWithoutLoad()
        {
            // Setting the entry under Form's LoadEvent key to null drops every Load handler
            // registered so far, the form's own included, so Show creates the window without the
            // start-up.
            EventHandlerList events = Priv.Get<EventHandlerList>(_form, "Events");
            events[Priv.Get<object>(typeof(Form), "LoadEvent")] = null;
            _form.Show();
            // Lets the messages queued by Show run before the test reads the controls.
            Application.DoEvents();
        }

        [Fact]
        public void ActivityLog_LineReachesItsDatedFileAndTheExport()
        {
            // DBSetPaths comes first: the log is expected in the folder named by
            // activityLogFolderPath, which the logging setup then uses.
            Priv.Call(_form, "DBSetPaths");
            Priv.Call(_form, "SetupActivityLogging");
            GenericLogFile log = Priv.Get<GenericLogFile>(_form, "activityLogFile");

            // The category is the Sent member of ActivityLoggingCategories, cast to ushort.
            log.Write("Alert issued", (ushort)WelveRen.ActivityLoggingCategories.Sent);

            Assert.Equal(Priv.Get<string>(_form, "activityLogFolderPath"), Path.GetDirectoryName(log.LogFilePath));
            Assert.Contains(DateTime.Today.ToString("yyyy-MM-dd"), log.LogFilePath);
            Assert.Contains("Alert issued", File.ReadAllText(log.LogFilePath));
            string export = Path.Combine(_folder, "activity.txt");
            // The export reads the ActivityTextBox, so the line must have reached the box as well
            // as the file.
            Priv.Call(_form, "WriteLogToFile", export, Priv.Get<TextBox>(_form, "ActivityTextBox"), "Export To File");
            Assert.Contains("Alert issued", File.ReadAllText(export));
        }

        [Fact]
        public void LogFileChecks_TakesOneLogPerTickToItsNewDatedFile()
        {
            Priv.Call(_form, "DBSetPaths");
            Priv.Call(_form, "SetupSwDebugLogging");
            Priv.Call(_form, "SetupActivityLogging");
            GenericLogFile[] logs = { Priv.Get<GenericLogFile>(_form, "_swDebugLogFile"), Priv.Get<GenericLogFile>(_form, "activityLogFile") };
            foreach (GenericLogFile log in logs)
            {
                // Yesterday's date and a fixed path make both logs out of date for the next check.
                Priv.Set(log, "_logFileDate", DateTime.Today.AddDays(-1));
                Priv.Set(log, "LogFilePath", "yesterday.log");
            }

            // One call moves only the debug log, the first in this order. The activity log keeps
            // yesterday.log until the second call.
            Priv.Call(_form, "LogFileChecks");
            Assert.Contains(DateTime.Today.ToString("yyyy-MM-dd"), logs[0].LogFilePath);
            Assert.Equal("yesterday.log", logs[1].LogFilePath);
            Priv.Call(_form, "LogFileChecks");
            Assert.Contains(DateTime.Today.ToString("yyyy-MM-dd"), logs[1].LogFilePath);
        }

        [Fact]
        public void FloatingLog_GoesBackToItsPlaceOnTheTab()
        {
            ShowWithoutLoad();
            TextBox textBox = Priv.Get<TextBox>(_form, "ActivityTextBox");
            TabPage tabPage = Priv.Get<TabPage>(_form, "ActivityLogTabPage");
            // The form puts the box back from these fields, so they are set to its current place.
            Priv.Set(_form, "activityTextBoxLeft", textBox.Left);
            Priv.Set(_form, "activityTextBoxTop", textBox.Top);
            System.Drawing.Rectangle bounds = textBox.Bounds;

            Priv.Call(_form, "FloatingActivityLogToFront_Click", null, EventArgs.Empty);
            Assert.IsType<LoggingForm>(textBox.Parent);
            Priv.Call(_form, "CloseFloatingActivityLogButton_Click", null, EventArgs.Empty);

            // Closing the floating window must return the same box to the tab at its old bounds,
            // still undisposed.
            Assert.Same(tabPage, textBox.Parent);
            Assert.Equal(bounds, textBox.Bounds);
            Assert.False(textBox.IsDisposed);
        }

        [Fact]
        public void AdminMode_LeftAtLoadComesBackWithTheTabsInsideTheWindow()
        {
            // The empty-string constructor gave the form no LanguageStrings, so one is set here
            // before the window is shown.
            Priv.Set(_form, "_languageStrings", new LanguageStrings());
            TabControl tabs = Priv.Get<TabControl>(_form, "MainTabControl");
            int bottomDistance = 0;
            // A later start: Load leaves admin mode, as the program's Load does.
            EventHandlerList events = Priv.Get<EventHandlerList>(_form, "Events");
            events[Priv.Get<object>(typeof(Form), "LoadEvent")] = null;
            // The handler measures the gap between the tabs and the bottom of the client area
            // while admin mode is still on. Then it leaves admin mode as start-up does.
            _form.Load += (sender, e) =>
            {
                bottomDistance = _form.ClientSize.Height - tabs.Bottom;
                Priv.Call(_form, "SetAdminMode", false);
            };
            _form.Show();
            Application.DoEvents();

            // Two rounds show that switching repeatedly keeps the layout. On, the measured gap
            // comes back; off, the client area ends at the tabs' top, hiding them.
            for (int i = 0; i < 2; i++)
            {
                Priv.Call(_form, "SetAdminMode", true);
                Assert.Equal(bottomDistance, _form.ClientSize.Height - tabs.Bottom);
                Priv.Call(_form, "SetAdminMode", false);
                Assert.Equal(tabs.Top, _form.ClientSize.Height);
            }
        }

        [Fact]
        public void Minimise_GoesToTheTrayAndTheIconOrAFaultBringsItBack()
        {
            NotifyIcon notifyIcon = Priv.Get<NotifyIcon>(_form, "AppNotifyIcon");
            Priv.Call(_form, "SetDefaultMiscSettings");
            // The server is built with ports 0 and no log and is never started, so its link stays
            // down; the second restore relies on that as a fault.
            Priv.Set(_form, "_lWServer", new LWServer(BTDModel.MessagePrefix, 0, 0, "MESSENGER", null, () => true, message => { }, () => { }, () => { }));
            Priv.Set(_form, "BTDConnected", true);
            // Both senders are internal and built by name with a null LanguageStrings.
            Priv.Set(_form, "sMSSender", Activator.CreateInstance(typeof(WelveRen).Assembly.GetType("WelveRen.SMSSender"), (LanguageStrings)null));
            Priv.Set(_form, "eMailSender", Activator.CreateInstance(typeof(WelveRen).Assembly.GetType("WelveRen.EMailSender"), (LanguageStrings)null));

            // Xvfb has no window manager to minimise a shown window: this one is not shown, and
            // the Resize that a minimise raises is raised here. Mono raises none on a restore.
            foreach (Action restore in new Action[] {
                () => Priv.Call(_form, "AppNotifyIcon_MouseClick", notifyIcon, new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0)),
                // The server link is down: a fault.
                () => Priv.Call(_form, "BringToFrontCheck"),
                // The detector is lost: a fault, while Mono reads a window that icewm minimised as normal.
                () => { _form.WindowState = FormWindowState.Normal; Priv.Set(_form, "BTDConnected", false); Priv.Call(_form, "BringToFrontCheck"); } })
            {
                // Minimised state plus the hand-raised Resize must take the window off the taskbar
                // and show the tray icon.
                _form.WindowState = FormWindowState.Minimized;
                Priv.Call(_form, "OnResize", EventArgs.Empty);
                Assert.False(_form.ShowInTaskbar);
                Assert.True(notifyIcon.Visible);

                restore();
                // Each of the three restore paths must leave a normal window back in the taskbar
                // with the icon hidden.
                Assert.Equal(FormWindowState.Normal, _form.WindowState);
                Assert.True(_form.ShowInTaskbar);
                Assert.False(notifyIcon.Visible);
            }
        }

        [Fact]
        public void Restore_MakesTheWindowAnewWithoutRunningTheStartUpAgain()
        {
            ShowWithoutLoad();
            // Start-up is marked done, and the Load counter added afterwards must stay at 0 while
            // the click makes the window anew.
            Priv.Set(_form, "StartupComplete", true);
            int loads = 0;
            _form.Load += (sender, e) => loads++;
            // As a minimise leaves it: Xvfb has no window manager to minimise a shown window.
            _form.ShowInTaskbar = false;
            Application.DoEvents();

            Priv.Call(_form, "AppNotifyIcon_MouseClick", null, new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
            Application.DoEvents();
            Assert.True(_form.ShowInTaskbar);
            Assert.Equal(0, loads);
        }

        [Fact]
        public void Closing_HidesTheTrayIconSoTheProcessEnds()
        {
            NotifyIcon notifyIcon = Priv.Get<NotifyIcon>(_form, "AppNotifyIcon");
            // The form is never shown here; the Resize alone must show the tray icon.
            _form.WindowState = FormWindowState.Minimized;
            Priv.Call(_form, "OnResize", EventArgs.Empty);
            Assert.True(notifyIcon.Visible);

            // Close raises FormClosing only for a window that exists.
            IntPtr handle = _form.Handle;
            _form.Close();
            // Closing must hide the icon, since a visible tray icon keeps the process from ending.
            Assert.False(notifyIcon.Visible);
        }

        [Fact]
        public void OverrideServerStates_EnablesTheOverrideBoxesWhileTicked()
        {
            ShowWithoutLoad();
            CheckBox overrideServerStates = Priv.Get<CheckBox>(_form, "OverrideServerStatesCheckBox");
            CheckBox[] overrides = { Priv.Get<CheckBox>(_form, "OverrideAlertCheckBox"), Priv.Get<CheckBox>(_form, "OverrideWarningCheckBox"),
                Priv.Get<CheckBox>(_form, "OverrideCautionCheckBox"), Priv.Get<CheckBox>(_form, "OverrideFaultCheckBox") };

            overrideServerStates.Checked = true;
            Assert.All(overrides, box => Assert.True(box.Enabled));
            overrideServerStates.Checked = false;
            Assert.All(overrides, box => Assert.False(box.Enabled));

            // While ticked, the server's WARNING leaves the states to the override boxes.
            ServerLinkTests.SetUpMessageHandling(_form, new GenericLogFile(_folder, "debug", null));
            overrideServerStates.Checked = true;
            overrides[0].Checked = true;
            // With the override ticked and its Alert box ticked, a WARNING of all zeros leaves
            // Alert active. Unticked, the same message clears it.
            Priv.Call(_form, "HandleMessageFromServer", "WARNING:,0,0,0,0,0");
            Assert.True(Priv.Get<bool>(_form, "AlertActive"));
            overrideServerStates.Checked = false;
            Priv.Call(_form, "HandleMessageFromServer", "WARNING:,0,0,0,0,0");
            Assert.False(Priv.Get<bool>(_form, "AlertActive"));
        }

        [Fact]
        public void Closing_SendsTheDisconnectToTheServer()
        {
            // Port 0 lets the system pick a free port, which the server is given as the one to
            // connect to.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Priv.Call(_form, "DBSetPaths");
            Priv.Call(_form, "SetupSwDebugLogging");
            LWServer server = new LWServer(BTDModel.MessagePrefix, BTDModel.DefaultBroadcastPort, ((IPEndPoint)listener.LocalEndpoint).Port, "MESSENGER",
                Priv.Get<GenericLogFile>(_form, "_swDebugLogFile"), () => true, message => { }, () => { }, () => { });
            // The server is given the loopback address directly, so its handler connects to this
            // listener.
            server.NetworkSettings._specifyServerAddress = true;
            server.NetworkSettings._specifiedServerAddress = "127.0.0.1";
            Priv.Set(_form, "_lWServer", server);
            server.StartServerHandler();
            using (TcpClient client = listener.AcceptTcpClient())
            {
                // A ten-second timeout makes a missing line fail the test instead of hanging it.
                client.ReceiveTimeout = 10000;
                StreamReader reader = new StreamReader(client.GetStream(), Encoding.UTF8);
                Assert.StartsWith(BTDModel.MessagePrefix + "CONNECT,", reader.ReadLine());

                // Close raises FormClosing only for a window that exists.
                IntPtr handle = _form.Handle;
                _form.Close();

                // Closing must send DISCONNECT and then shut the connection, which the reader sees
                // as end of stream (null).
                Assert.Equal(BTDModel.MessagePrefix + "DISCONNECT", reader.ReadLine());
                Assert.Null(reader.ReadLine());
            }
            listener.Stop();
        }
    }
}
