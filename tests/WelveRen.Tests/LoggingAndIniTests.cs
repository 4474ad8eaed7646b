/*
 * Tests the log file and ini file helpers, each test under its own temporary folder that Dispose
 * removes if it exists. The log tests check two things: a write reaches the file while the text
 * box is frozen, and a write after the stored date has passed moves the log to a file named with
 * today's date. The ini tests check when a read writes a missing key back. With the fourth
 * argument true the default is added inside its section; with false the file is left alone and not
 * even created. EMailSender is built by reflection to check the timings it reads.
 */
using System;
using System.IO;
using System.Windows.Forms;
using BRATEVEL.BTD.Common;
using BRATEVEL.Common;
using Xunit;

namespace WelveRen.Tests
{
    public class LoggingAndIniTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "LoggingAndIniTests-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            // Some tests never create the folder, so the delete is guarded.
            if (Directory.Exists(_folder))
            {
                Directory.Delete(_folder, true);
            }
        }

        [Fact]
        public void Log_FrozenTextBoxStillWritesTheFile()
        {
            var textBox = new TextBox();
            var log = new GenericLogFile(_folder, "ActivityLog", textBox);
            // With the freeze flag the text box must stay empty while the file still gets the
            // message and the exception text.
            log.TextBoxOptions = GenericLogFile.OptionFlags.FreezeTextBoxUpdate;

            log.Write("while frozen", new InvalidOperationException("boom"), GenericLogFile.Severe);

            Assert.Equal("", textBox.Text);
            string file = File.ReadAllText(log.LogFilePath);
            Assert.Contains("while frozen", file);
            Assert.Contains("boom", file);
        }

        [Fact]
        public void Log_StartsANewDatedFileAfterMidnight()
        {
            var log = new GenericLogFile(_folder, "ActivityLog", new TextBox());
            // Backdating the stored date and path to yesterday makes the next write see a day
            // change.
            Priv.Set(log, "_logFileDate", DateTime.Today.AddDays(-1));
            Priv.Set(log, "LogFilePath", Path.Combine(_folder, "ActivityLog" + DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd") + ".log"));

            log.Write("after midnight");

            Assert.Equal(Path.Combine(_folder, "ActivityLog" + DateTime.Today.ToString("yyyy-MM-dd") + ".log"), log.LogFilePath);
            Assert.Contains("after midnight", File.ReadAllText(log.LogFilePath));
        }

        [Fact]
        public void Ini_SenderTimingsReadThePresentKeyAndWriteTheMissingDefault()
        {
            Directory.CreateDirectory(_folder);
            string path = Path.Combine(_folder, "WelveRen.ini");
            // RetryIntervalSeconds has spaces around its equals sign and NetworkCheckTimeSeconds
            // is absent. Index 2 is the blank line that ends the EMailSender section, so the
            // default is expected there, inside the section.
            File.WriteAllLines(path, new[] { "[EMailSender]", "RetryIntervalSeconds = 25", "", "[Debug]", "ShowBratevelTabPage=1" });
            var iniFile = new IniFile(path);
            // EMailSender is internal, so it is fetched by name; its one constructor argument is
            // passed as null.
            object eMailSender = Activator.CreateInstance(typeof(global::WelveRen.WelveRen).Assembly.GetType("WelveRen.EMailSender"), new object[] { null });

            Priv.Call(eMailSender, "IniReadSettings", iniFile);

            Assert.Equal(25, Priv.Get<int>(eMailSender, "retryIntervalSeconds"));
            Assert.Equal(60, Priv.Get<int>(eMailSender, "networkCheckTimeSeconds"));
            // The fourth argument true: a missing timing is written with its default, in its section.
            string[] lines = File.ReadAllLines(path);
            Assert.Equal("NetworkCheckTimeSeconds=60", lines[2]);
            // Reading with writing enabled returns the existing 25, not the default 10, so a
            // present key is kept as it is.
            Assert.Equal(25, new IniFile(path).ReadInt("EMailSender", "RetryIntervalSeconds", 10, true));
            Assert.True(iniFile.ReadBool("Debug", "ShowBratevelTabPage", false, false));
        }

        [Fact]
        public void Ini_DebugSwitchesLeaveTheFileAlone()
        {
            string path = Path.Combine(_folder, "WelveRen.ini");
            var iniFile = new IniFile(path);

            // The fourth argument false, as for the language and the debug switches.
            Assert.False(iniFile.ReadBool("Debug", "ShowSoftwareDebugLogTabPage", false, false));
            Assert.Equal("English", iniFile.ReadString("Defaults", "StartupLanguageName", "English", false));

            // None of the reads above may create the file.
            Assert.False(File.Exists(path));
        }
    }
}
