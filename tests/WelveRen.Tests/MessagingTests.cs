using System;
using System.Collections.Concurrent;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using BRATEVEL.BTD.Common;
using BRATEVEL.XMLClientSettings;
using Xunit;

namespace WelveRen.Tests
{
    public class MessagingTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "MessagingTests-" + Guid.NewGuid().ToString("N"));
        private readonly string _gateway;
        private readonly GenericLogFile _log;
        private readonly LanguageStrings _languageStrings = new LanguageStrings();
        private readonly WelveRen _form = new WelveRen("");
        private readonly Recipient _recipient;
        private readonly byte[] _savedKey = WelveRen.encryptionKey;
        private readonly string _savedDBPath = WelveRen.settingsEncryptedDBPath;

        public MessagingTests()
        {
            _gateway = Path.Combine(_folder, "gateway");
            Directory.CreateDirectory(_gateway);
            File.WriteAllText(Path.Combine(_gateway, "credit"), "5");
            Environment.SetEnvironmentVariable("SMS_GATEWAY_DIR", _gateway);
            _log = new GenericLogFile(_folder, "debug", null);
            _recipient = new Recipient(_log) { RecipientName = "Ann Smith", MobilePhoneNumber = "+44 7700 900-123", EMailAddress = "ann@example.com" };
            MiscSettings miscSettings = Priv.Get<MiscSettings>(_form, "miscSettings");
            miscSettings.MessageBTDLocation = "North Site";
            miscSettings.MessageExtraText = "";
            Priv.Set(_form, "miscSettings", miscSettings);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("SMS_GATEWAY_DIR", null);
            WelveRen.encryptionKey = _savedKey;
            WelveRen.settingsEncryptedDBPath = _savedDBPath;
            _form.Dispose();
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// A one-connection SMTP server on 127.0.0.1 that records every line it is sent.
        /// </summary>
        private sealed class SmtpListener : IDisposable
        {
            private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
            private readonly StringBuilder _received = new StringBuilder();

            public SmtpListener(string rcptReply = "250 OK")
            {
                _listener.Start();
                Task.Run(() => Serve(rcptReply));
            }

            public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

            public string Received { get { lock (_received) return _received.ToString(); } }

            private void Serve(string rcptReply)
            {
                using (TcpClient client = _listener.AcceptTcpClient())
                using (NetworkStream stream = client.GetStream())
                {
                    StreamReader reader = new StreamReader(stream, Encoding.ASCII);
                    StreamWriter writer = new StreamWriter(stream, Encoding.ASCII) { AutoFlush = true, NewLine = "\r\n" };
                    writer.WriteLine("220 localhost");
                    bool inData = false;
                    for (string line = reader.ReadLine(); line != null; line = reader.ReadLine())
                    {
                        lock (_received) _received.AppendLine(line);
                        string command = inData ? line : line.Split(' ')[0].ToUpperInvariant();
                        if (inData && line == ".") inData = false;
                        if (inData) continue;
                        writer.WriteLine(command == "RCPT" ? rcptReply : command == "DATA" ? "354 Go ahead" : command == "QUIT" ? "221 Bye" : "250 OK");
                        inData = command == "DATA";
                        if (command == "QUIT") break;
                    }
                }
            }

            public void Dispose()
            {
                _listener.Stop();
            }
        }

        private static int ClosedPort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private EMailServer NewEMailServer(int port)
        {
            return new EMailServer(_languageStrings, _log) { Server = "127.0.0.1", Port = port, FromMailboxAddress = "messenger@example.com", SubjectText = "Lightning" };
        }

        private object NewSender(string typeName)
        {
            return Activator.CreateInstance(typeof(EMailServer).Assembly.GetType("WelveRen." + typeName), _languageStrings, new Func<string, string>(tag => tag), _form, _log, _log);
        }

        private bool SendEMail(EMailServer eMailServer)
        {
            object eMailSender = NewSender("EMailSender");
            Priv.Set(eMailSender, "eMailServer", eMailServer);
            return (bool)Priv.Call(eMailSender, "SendEMailDetails", "Test message", _recipient);
        }

        private bool SendSMS(SMSBase provider)
        {
            object sMSSender = NewSender("SMSSender");
            Priv.Call(sMSSender, "ChangeSMSProvider", provider);
            return (bool)Priv.Call(sMSSender, "SendSMSDetails", "Test message", _recipient);
        }

        private SMSBase NewProvider(string providerName)
        {
            switch (providerName)
            {
                case "IntelliSMS":
                    return new SMSIntelliSMS(_log) { AccessKey = "access", SecretKey = "secret", SenderID = "Messenger" };
                case "Vonage":
                    return new SMSVonage(_log) { ApiKey = "key", ApiSecret = "secret", SenderID = "Messenger" };
                default:
                    return new SMSTextMagicApi(_log) { UserName = "user", ApiKey = "key", SenderID = "Messenger" };
            }
        }

        private string[] Outbox()
        {
            string outbox = Path.Combine(_gateway, "outbox");
            return File.Exists(outbox) ? File.ReadAllLines(outbox) : new string[0];
        }

        [Fact]
        public void EMail_TestMessageArrivesAtTheRecipient()
        {
            using (SmtpListener smtp = new SmtpListener())
            {
                Assert.True(SendEMail(NewEMailServer(smtp.Port)));

                Assert.Contains("RCPT TO:<ann@example.com>", smtp.Received);
                Assert.Contains("Test message. ", smtp.Received);
                Assert.Contains(". North Site. ", smtp.Received);
            }
        }

        [Fact]
        public void EMail_NothingListening_FalseSoTheSenderRetries()
        {
            Assert.False(SendEMail(NewEMailServer(ClosedPort())));
        }

        [Fact]
        public void EMail_RecipientRefused_PermanentError()
        {
            using (SmtpListener smtp = new SmtpListener("550 No such user"))
            {
                Assert.ThrowsAny<Exception>(() => SendEMail(NewEMailServer(smtp.Port)));
            }
        }

        [Theory]
        [InlineData("IntelliSMS", "447700900123")]
        [InlineData("Vonage", "+447700900123")]
        [InlineData("TextMagicApi", "447700900123")]
        public void SMS_TestMessageReachesTheOutbox(string providerName, string number)
        {
            Assert.True(SendSMS(NewProvider(providerName)));

            string[] message = Outbox().Single().Split('\t');
            Assert.Equal(number, message[1]);
            Assert.Equal("Messenger", message[2]);
            Assert.StartsWith("Test message. ", message[3]);
            Assert.Equal("4", File.ReadAllText(Path.Combine(_gateway, "credit")));
        }

        [Fact]
        public void SMS_TextMagicEMail_GoesToTheGatewayAddress()
        {
            using (SmtpListener smtp = new SmtpListener())
            {
                SMSTextMagicEMail provider = new SMSTextMagicEMail(_log, NewEMailServer(smtp.Port), (SMSTextMagicApi)NewProvider("TextMagicApi")) { AllowedEMailAddress = "alerts@example.com" };

                Assert.True(SendSMS(provider));

                Assert.Contains("MAIL FROM:<alerts@example.com>", smtp.Received);
                Assert.Contains("RCPT TO:<+447700900123@textmagic.com>", smtp.Received);
            }
        }

        [Fact]
        public void SMS_Twilio_ApiUnreachable_FalseSoTheSenderRetries()
        {
            // Its requests go through a proxy on a closed loopback port: nothing leaves this machine.
            string proxy = Environment.GetEnvironmentVariable("https_proxy");
            Environment.SetEnvironmentVariable("https_proxy", "http://127.0.0.1:" + ClosedPort());
            try
            {
                SMSTwilio provider = new SMSTwilio(_log) { AccountSID = "AC00000000000000000000000000000000", AuthToken = "token", SenderID = "+15005550006" };

                Assert.False(SendSMS(provider));
            }
            finally
            {
                Environment.SetEnvironmentVariable("https_proxy", proxy);
            }
        }

        /// <summary>
        /// Starts the sender on one queued alert whose first try fails with a network error, stops
        /// its messages for a moment, then makes the server reachable for the retry.
        /// </summary>
        private void RetryAfterABriefStop(string senderName, string stopSwitch, object server, Action makeReachable, Func<bool> delivered)
        {
            object sender = NewSender(senderName);
            Priv.Set(sender, "startupDelayms", 0);
            Priv.Set(sender, "retryIntervalSeconds", 1);
            Priv.Set(sender, "messageQueuesCheckms", 50);
            SourceDestInfo[] queues = Enumerable.Range(0, 3).Select(i => new SourceDestInfo(_languageStrings, tag => tag, senderName == "EMailSender", (WelveRen.NotificationTypes)i, 7200, _log)).ToArray();
            Priv.Get<BlockingCollection<Recipient>>(queues[0], "OnQueue").Add(_recipient);
            Priv.Call(sender, "Start" + senderName + "Handler", queues[0], queues[1], queues[2], server);
            try
            {
                ServerLinkTests.WaitFor(() => Priv.Get<object>(sender, "LastSendStatus").ToString() == "NetworkError");
                object miscSettings = Priv.Get<MiscSettings>(_form, "miscSettings");
                Priv.Set(miscSettings, stopSwitch, true);
                Priv.Set(_form, "miscSettings", miscSettings);
                Thread.Sleep(300);
                Priv.Set(miscSettings, stopSwitch, false);
                Priv.Set(_form, "miscSettings", miscSettings);
                makeReachable();

                ServerLinkTests.WaitFor(delivered);
                Assert.True(delivered());
            }
            finally
            {
                ServerLinkTests.StopSender(senderName, _log, sender);
            }
        }

        [Fact]
        public void EMail_NetworkError_RetriedWhenMessagesAreAllowedAgainAfterABriefStop()
        {
            using (SmtpListener smtp = new SmtpListener())
            {
                EMailServer eMailServer = NewEMailServer(ClosedPort());
                RetryAfterABriefStop("EMailSender", "StopAllEMailMessages", eMailServer, () => eMailServer.Port = smtp.Port, () => smtp.Received.Contains("RCPT TO:<ann@example.com>"));
            }
        }

        [Fact]
        public void SMS_NetworkError_RetriedWhenMessagesAreAllowedAgainAfterABriefStop()
        {
            Environment.SetEnvironmentVariable("SMS_GATEWAY_DIR", Path.Combine(_folder, "absent"));
            RetryAfterABriefStop("SMSSender", "StopAllSMSMessages", NewProvider("Vonage"), () => Environment.SetEnvironmentVariable("SMS_GATEWAY_DIR", _gateway), () => Outbox().Length == 1);
        }

        [Theory]
        [InlineData("IntelliSMS")]
        [InlineData("Vonage")]
        [InlineData("TextMagicApi")]
        public void SMS_NoCredit_PermanentError(string providerName)
        {
            File.WriteAllText(Path.Combine(_gateway, "credit"), "0");

            Assert.ThrowsAny<Exception>(() => SendSMS(NewProvider(providerName)));
            Assert.Empty(Outbox());
        }

        [Theory]
        [InlineData("IntelliSMS")]
        [InlineData("Vonage")]
        [InlineData("TextMagicApi")]
        public void SMS_GatewayUnreachable_FalseSoTheSenderRetries(string providerName)
        {
            Environment.SetEnvironmentVariable("SMS_GATEWAY_DIR", Path.Combine(_folder, "absent"));

            Assert.False(SendSMS(NewProvider(providerName)));
            Assert.False(NewProvider(providerName).GetBalanceString(out string balance));
        }

        [Fact]
        public void SMS_Balance_ReadsTheCredit()
        {
            Assert.True(NewProvider("IntelliSMS").GetBalanceString(out string balance));
            Assert.Equal("5 Units", balance);
        }

        [Fact]
        public void DetailsDialog_ChangesTheProviderOnlyOnOK()
        {
            SMSVonage provider = (SMSVonage)NewProvider("Vonage");
            using (SMSVonageDetails dialog = new SMSVonageDetails(_languageStrings, provider, _form))
            {
                dialog.Controls.OfType<TextBox>().First().Text = "new key";
                Assert.Equal("key", provider.ApiKey);

                Priv.Call(dialog.AcceptButton, "OnClick", EventArgs.Empty);
                Assert.Equal("new key", provider.ApiKey);
            }
        }

        private SQLiteCommand OpenDatabase()
        {
            WelveRen.encryptionKey = Enumerable.Range(1, 32).Select(i => (byte)i).ToArray();
            WelveRen.settingsEncryptedDBPath = Path.Combine(_folder, "settings.db");
            SQLiteConnection connection = WelveRen.SetupEncryptedDatabase();
            connection.Open();
            return connection.CreateCommand();
        }

        [Fact]
        public void Database_ProviderAndEMailServerDetailsReadBack()
        {
            using (SQLiteCommand command = OpenDatabase())
            {
                Assert.True(NewProvider("Vonage").DBWriteEncrypted());
                EMailServer written = NewEMailServer(587);
                written.SecureConnection = true;
                written.UserName = "user";
                written.Password = "pa55";
                Assert.True(written.DBWriteEncrypted());

                SMSVonage vonage = new SMSVonage(_log);
                Assert.True(vonage.DBReadEncrypted(command));
                EMailServer read = new EMailServer(_languageStrings, _log);
                Assert.True(read.DBReadEncrypted(command));

                Assert.Equal(new[] { "key", "secret", "Messenger" }, new[] { vonage.ApiKey, vonage.ApiSecret, vonage.SenderID });
                Assert.Equal(new object[] { "127.0.0.1", 587, true, "user", "pa55", "messenger@example.com", "Lightning" },
                             new object[] { read.Server, read.Port, read.SecureConnection, read.UserName, read.Password, read.FromMailboxAddress, read.SubjectText });
                command.CommandText = "SELECT [Password] FROM [EMailServer];";
                Assert.NotEqual("pa55", (string)command.ExecuteScalar());
                command.Connection.Close();
            }
        }

        [DllImport("libc")]
        private static extern long readlink(string path, byte[] buffer, ulong size);

        private static bool HeldOpen(string path)
        {
            byte[] buffer = new byte[4096];
            return Enumerable.Range(0, 1024).Select(fd => readlink("/proc/self/fd/" + fd, buffer, (ulong)buffer.Length))
                             .Any(length => length > 0 && Encoding.UTF8.GetString(buffer, 0, (int)length) == path);
        }

        [Fact]
        public void Database_TableExistenceCheck_LeavesTheDatabaseClosed()
        {
            using (SQLiteCommand command = OpenDatabase())
            {
                command.Connection.Close();
                SMSVonage vonage = (SMSVonage)NewProvider("Vonage");
                Assert.True(vonage.DBWriteEncrypted());

                Assert.True(_form.DBEncryptedTableExists(vonage.DBTableName));
                Assert.False(_form.DBEncryptedTableExists("Absent"));
                Assert.False(HeldOpen(WelveRen.settingsEncryptedDBPath));
            }
        }

        [Fact]
        public void Database_EMailServerDeleted_ReadsAsNotSetUp()
        {
            using (SQLiteCommand command = OpenDatabase())
            {
                Assert.True(NewEMailServer(25).DBWriteEncrypted());
                Assert.True(NewEMailServer(25).DBDeleteEncrypted());

                EMailServer read = new EMailServer(_languageStrings, _log);
                Assert.True(read.DBReadEncrypted(command));
                Assert.False(read.IsSetup());
                command.Connection.Close();
            }
        }
    }
}
