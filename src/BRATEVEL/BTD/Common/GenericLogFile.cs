using System;
using System.Globalization;
using System.IO;
using System.Windows.Forms;

namespace BRATEVEL.BTD.Common
{
    /// <summary>
    /// Writes time-stamped lines to a TextBox and to a dated file, &lt;folder&gt;/&lt;prefix&gt;yyyy-MM-dd.log.
    /// </summary>
    public class GenericLogFile
    {
        /// <summary>
        /// SMS provider errors.
        /// </summary>
        public const ushort Warning = 256;
        /// <summary>
        /// Provider response details.
        /// </summary>
        public const ushort Detailed = 512;
        /// <summary>
        /// Database and settings file errors.
        /// </summary>
        public const ushort Severe = 4096;
        public const ushort LOG_ERR = Warning;
        public const ushort LOG_INFO2 = Detailed;
        public const ushort _ERROR_LOGGING = Severe;

        /// <summary>
        /// The level names of the TextMagic provider.
        /// </summary>
        public static class LogFileSeverity
        {
            public const ushort ERROR = Warning;
            public const ushort CRITICAL = Severe;
        }

        [Flags]
        public enum OptionFlags
        {
            None = 0,
            /// <summary>
            /// Lines still go to the file, but the TextBox is left as it is.
            /// </summary>
            FreezeTextBoxUpdate = 1
        }

        private readonly string _folderPath;
        private readonly string _fileNamePrefix;
        private readonly TextBox _textBox;
        private readonly object _fileLock = new object();
        private DateTime _logFileDate;

        public OptionFlags TextBoxOptions { get; set; } = OptionFlags.None;

        public string LogFilePath { get; private set; }

        public GenericLogFile(string folderPath, string fileNamePrefix, TextBox textBox)
        {
            _folderPath = folderPath;
            _fileNamePrefix = fileNamePrefix;
            _textBox = textBox;
            Directory.CreateDirectory(folderPath);
            CheckLogFileDate();
        }

        /// <summary>
        /// Moves to a new dated file once the date has changed.
        /// </summary>
        public void CheckLogFileDate()
        {
            lock (_fileLock)
            {
                if (_logFileDate != DateTime.Today)
                {
                    _logFileDate = DateTime.Today;
                    LogFilePath = Path.Combine(_folderPath, _fileNamePrefix + _logFileDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + ".log");
                }
            }
        }

        /// <summary>
        /// Writes at every level.
        /// </summary>
        public void Write(string text)
        {
            Write(text, ushort.MaxValue);
        }

        public void Write(string text, Exception ex, ushort level)
        {
            Write(text + Environment.NewLine + ex, level);
        }

        public void Write(string text, ushort level)
        {
            string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture) + "  " + text + Environment.NewLine;
            CheckLogFileDate();
            lock (_fileLock)
            {
                File.AppendAllText(LogFilePath, line);
            }
            if (_textBox == null || TextBoxOptions.HasFlag(OptionFlags.FreezeTextBoxUpdate))
            {
                return;
            }
            // The senders write from worker threads; their lines are marshalled to the UI thread.
            if (!_textBox.InvokeRequired)
            {
                _textBox.AppendText(line);
            }
            else if (_textBox.IsHandleCreated)
            {
                _textBox.BeginInvoke(new Action<string>(_textBox.AppendText), line);
            }
        }

        public void ClearTextBox()
        {
            _textBox.Clear();
        }
    }
}
