using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using BRATEVEL.BTD.Common;
using BRATEVEL.BTD.Server;
using Xunit;

namespace WelveRen.Tests
{
    public class MainWindowTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "MainWindowTests-" + Guid.NewGuid().ToString("N"));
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
            EventHandlerList events = Priv.Get<EventHandlerList>(_form, "Events");
            events[Priv.Get<object>(typeof(Form), "LoadEvent")] = null;
            _form.Show();
            Application.DoEvents();
        }

        [Fact]
        public void ActivityLog_LineReachesItsDatedFileAndTheExport()
        {
            Priv.Call(_form, "DBSetPaths");
            Priv.Call(_form, "SetupActivityLogging");
            GenericLogFile log = Priv.Get<GenericLogFile>(_form, "activityLogFile");

            log.Write("Alert issued", (ushort)WelveRen.ActivityLoggingCategories.Sent);

            Assert.Equal(Path.Combine(Priv.Get<string>(_form, "activityLogFolderPath"), Path.GetFileName(log.LogFilePath)), log.LogFilePath);
            Assert.Contains(DateTime.Today.ToString("yyyy-MM-dd"), log.LogFilePath);
            Assert.Contains("Alert issued", File.ReadAllText(log.LogFilePath));
            string export = Path.Combine(_folder, "activity.txt");
            Priv.Call(_form, "WriteLogToFile", export, Priv.Get<TextBox>(_form, "ActivityTextBox"), "Export To File");
            Assert.Contains("Alert issued", File.ReadAllText(export));
        }

        [Fact]
        public void FloatingLog_GoesBackToItsPlaceOnTheTab()
        {
            ShowWithoutLoad();
            TextBox textBox = Priv.Get<TextBox>(_form, "ActivityTextBox");
            TabPage tabPage = Priv.Get<TabPage>(_form, "ActivityLogTabPage");
            Priv.Set(_form, "activityTextBoxLeft", textBox.Left);
            Priv.Set(_form, "activityTextBoxTop", textBox.Top);
            System.Drawing.Rectangle bounds = textBox.Bounds;

            Priv.Call(_form, "FloatingActivityLogToFront_Click", null, EventArgs.Empty);
            Assert.IsType<LoggingForm>(textBox.Parent);
            Priv.Call(_form, "CloseFloatingActivityLogButton_Click", null, EventArgs.Empty);

            Assert.Same(tabPage, textBox.Parent);
            Assert.Equal(bounds, textBox.Bounds);
            Assert.False(textBox.IsDisposed);
        }

        [Fact]
        public void Minimise_GoesToTheTrayAndTheIconBringsItBack()
        {
            ShowWithoutLoad();
            NotifyIcon notifyIcon = Priv.Get<NotifyIcon>(_form, "AppNotifyIcon");

            _form.WindowState = FormWindowState.Minimized;
            Application.DoEvents();
            Console.WriteLine("DBG state=" + _form.WindowState + " icon=" + notifyIcon.Visible + " visible=" + _form.Visible);
            Assert.False(_form.Visible);
            Assert.True(notifyIcon.Visible);

            Priv.Call(_form, "AppNotifyIcon_MouseClick", notifyIcon, new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
            Application.DoEvents();
            Assert.True(_form.Visible);
            Assert.Equal(FormWindowState.Normal, _form.WindowState);
            Assert.False(notifyIcon.Visible);
        }

        [Fact]
        public void Closing_SendsTheDisconnectToTheServer()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Priv.Call(_form, "DBSetPaths");
            Priv.Call(_form, "SetupSwDebugLogging");
            LWServer server = new LWServer(BTDModel.MessagePrefix, BTDModel.DefaultBroadcastPort, ((IPEndPoint)listener.LocalEndpoint).Port, "MESSENGER",
                Priv.Get<GenericLogFile>(_form, "_swDebugLogFile"), () => true, message => { }, () => { }, () => { });
            server.NetworkSettings._specifyServerAddress = true;
            server.NetworkSettings._specifiedServerAddress = "127.0.0.1";
            Priv.Set(_form, "_lWServer", server);
            server.StartServerHandler();
            using (TcpClient client = listener.AcceptTcpClient())
            {
                client.ReceiveTimeout = 10000;
                StreamReader reader = new StreamReader(client.GetStream(), Encoding.UTF8);
                Assert.StartsWith(BTDModel.MessagePrefix + "CONNECT,", reader.ReadLine());

                IntPtr handle = _form.Handle;
                _form.Close();

                Assert.Equal(BTDModel.MessagePrefix + "DISCONNECT", reader.ReadLine());
                Assert.Null(reader.ReadLine());
            }
            listener.Stop();
        }
    }
}
