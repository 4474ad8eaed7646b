using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace BRATEVEL.Common
{
    /// <summary>
    /// Reads [Section] key=value ini files; section and key names ignore case. A missing file or
    /// key gives the default. With writeDefault set, a missing key is added to the file with its
    /// default, so that the value can be found there and changed.
    /// </summary>
    public class IniFile
    {
        private readonly string _path;

        public IniFile(string path)
        {
            _path = path;
        }

        public string ReadString(string section, string key, string defaultValue, bool writeDefault)
        {
            return Read(section, key, defaultValue, writeDefault, new UTF8Encoding(false));
        }

        public string ReadStringAnsi(string section, string key, string defaultValue, bool writeDefault)
        {
            return Read(section, key, defaultValue, writeDefault, Encoding.Default);
        }

        public string ReadStringUnicode(string section, string key, string defaultValue, bool writeDefault)
        {
            return Read(section, key, defaultValue, writeDefault, Encoding.Unicode);
        }

        public int ReadInt(string section, string key, int defaultValue, bool writeDefault)
        {
            string value = ReadString(section, key, defaultValue.ToString(CultureInfo.InvariantCulture), writeDefault);
            return int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int result) ? result : defaultValue;
        }

        /// <summary>
        /// True, False, or a number where nonzero is true.
        /// </summary>
        public bool ReadBool(string section, string key, bool defaultValue, bool writeDefault)
        {
            string value = ReadString(section, key, defaultValue.ToString(), writeDefault);
            if (bool.TryParse(value, out bool result))
            {
                return result;
            }
            return int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int number) ? number != 0 : defaultValue;
        }

        private string Read(string section, string key, string defaultValue, bool writeDefault, Encoding encoding)
        {
            // A byte order mark in the file overrides the encoding asked for.
            List<string> lines = File.Exists(_path) ? new List<string>(File.ReadAllLines(_path, encoding)) : new List<string>();
            int sectionEnd = -1;
            bool inSection = false;
            for (int i = 0; i < lines.Count; i++)
            {
                string line = lines[i].Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    inSection = string.Equals(line.Substring(1, line.Length - 2).Trim(), section, StringComparison.OrdinalIgnoreCase);
                }
                else if (inSection && !line.StartsWith(";") && line.IndexOf('=') > 0
                         && string.Equals(line.Substring(0, line.IndexOf('=')).Trim(), key, StringComparison.OrdinalIgnoreCase))
                {
                    return line.Substring(line.IndexOf('=') + 1).Trim();
                }
                // A new key goes after the section's last line that is not blank.
                if (inSection && line != "")
                {
                    sectionEnd = i;
                }
            }
            if (writeDefault)
            {
                if (sectionEnd < 0)
                {
                    lines.Add("[" + section + "]");
                    sectionEnd = lines.Count - 1;
                }
                lines.Insert(sectionEnd + 1, key + "=" + defaultValue);
                Directory.CreateDirectory(Path.GetDirectoryName(_path));
                File.WriteAllLines(_path, lines, encoding);
            }
            return defaultValue;
        }
    }
}
