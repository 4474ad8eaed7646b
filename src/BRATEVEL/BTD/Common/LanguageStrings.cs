using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Text;

namespace BRATEVEL.BTD.Common
{
    /// <summary>
    /// The tag table: each tag's default English text and note for translators, and the texts of
    /// the current language read from the language database. A tag missing from the current
    /// language gives its default text.
    /// </summary>
    public class LanguageStrings
    {
        // The language database schema. Names compare ignoring case, as the language combo box does.
        public const string CreateTagsTable = "CREATE TABLE Tags (Tag TEXT PRIMARY KEY NOT NULL, Notes TEXT NOT NULL)";
        public const string CreateLanguagesTable = "CREATE TABLE Languages (Name TEXT PRIMARY KEY NOT NULL COLLATE NOCASE)";
        public const string CreateTranslationsTable = "CREATE TABLE Translations (Language TEXT NOT NULL COLLATE NOCASE, Tag TEXT NOT NULL, Text TEXT NOT NULL, PRIMARY KEY (Language, Tag))";
        // The language Create writes the default texts under.
        private const string DefaultLanguageName = "English";

        /// <summary>
        /// The languages in the database, in the order they were added; the first is the fallback.
        /// </summary>
        public List<string> _languageNames = new List<string>();

        private readonly Dictionary<string, string[]> defaults = new Dictionary<string, string[]>();
        private Dictionary<string, string> current = new Dictionary<string, string>();
        private readonly HashSet<string> unregisteredTags = new HashSet<string>();
        private string databasePath = "";

        /// <summary>
        /// Registers a tag with its default text; a second registration replaces the first.
        /// </summary>
        public void AddDefault(string tag, string notes, string text)
        {
            defaults[tag] = new string[] { notes, text };
        }

        /// <summary>
        /// An unregistered tag is remembered for UnregisteredTags and returned as it is.
        /// </summary>
        public string Translate(string tag)
        {
            if (!defaults.TryGetValue(tag, out string[] entry))
            {
                lock (unregisteredTags)
                    unregisteredTags.Add(tag);
                return tag;
            }
            return current.TryGetValue(tag, out string text) ? text : entry[1];
        }

        /// <summary>
        /// Reads the language names from the database at databasePath. No database file leaves the
        /// list empty, so the defaults are used; false when the file cannot be read.
        /// </summary>
        public bool LoadLanguageNames(string databasePath)
        {
            this.databasePath = databasePath;
            _languageNames = new List<string>();
            current = new Dictionary<string, string>();
            if (!File.Exists(databasePath))
                return true;
            try
            {
                using (SQLiteConnection connection = OpenDatabase())
                {
                    _languageNames = ReadLanguageNames(connection);
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        public bool NameExists(string name)
        {
            return _languageNames.Exists(n => n.Equals(name, StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// On failure the defaults are used.
        /// </summary>
        public bool SetLanguage(string name)
        {
            try
            {
                using (SQLiteConnection connection = OpenDatabase())
                {
                    current = ReadTexts(connection, name);
                }
            }
            catch (Exception)
            {
                current = new Dictionary<string, string>();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Uses the first listed language.
        /// </summary>
        public void SetCurrentToFallback()
        {
            SetLanguage(_languageNames[0]);
        }

        /// <summary>
        /// Tags Translate was asked for that were never registered.
        /// </summary>
        public List<string> UnregisteredTags()
        {
            lock (unregisteredTags)
                return new List<string>(unregisteredTags);
        }

        /// <summary>
        /// Registered tags whose default text starts or ends with a space.
        /// </summary>
        public List<string> TagsWithSpaces()
        {
            List<string> tags = new List<string>();
            foreach (KeyValuePair<string, string[]> entry in defaults)
            {
                if (entry.Value[1] != entry.Value[1].Trim(' '))
                    tags.Add(entry.Key + " \"" + entry.Value[1] + "\"");
            }
            return tags;
        }

        /// <summary>
        /// Writes a new database at the path LoadLanguageNames was given, replacing any file there:
        /// every registered tag with its notes, and the default texts as the language
        /// DefaultLanguageName.
        /// </summary>
        public void CreateDatabase()
        {
            File.Delete(databasePath);
            using (SQLiteConnection connection = new SQLiteConnection("Data Source=" + databasePath + ";Version=3;"))
            {
                connection.Open();
                using (SQLiteTransaction transaction = connection.BeginTransaction())
                {
                    foreach (string sql in new string[] { CreateTagsTable, CreateLanguagesTable, CreateTranslationsTable })
                        Execute(connection, sql);
                    Execute(connection, "INSERT INTO Languages (Name) VALUES (@p0)", DefaultLanguageName);
                    foreach (KeyValuePair<string, string[]> entry in defaults)
                    {
                        Execute(connection, "INSERT INTO Tags (Tag, Notes) VALUES (@p0, @p1)", entry.Key, entry.Value[0]);
                        Execute(connection, "INSERT INTO Translations (Language, Tag, Text) VALUES (@p0, @p1, @p2)", DefaultLanguageName, entry.Key, entry.Value[1]);
                    }
                    transaction.Commit();
                }
            }
        }

        /// <summary>
        /// Lists, per language in the database, the registered tags it lacks and the tags it has
        /// that are not registered. An empty list means every language is complete.
        /// </summary>
        public List<string> CheckDatabase()
        {
            List<string> report = new List<string>();
            using (SQLiteConnection connection = OpenDatabase())
            {
                foreach (string name in ReadLanguageNames(connection))
                {
                    Dictionary<string, string> texts = ReadTexts(connection, name);
                    foreach (string tag in defaults.Keys)
                    {
                        if (!texts.ContainsKey(tag))
                            report.Add(name + ": missing " + tag);
                    }
                    foreach (string tag in texts.Keys)
                    {
                        if (!defaults.ContainsKey(tag))
                            report.Add(name + ": unknown " + tag);
                    }
                }
            }
            return report;
        }

        /// <summary>
        /// Adds one language from a UTF-8 text file: the first line is the language name, each
        /// further line a tag, a tab and its text. A language already there is replaced. Returns
        /// the name.
        /// </summary>
        public string ImportLanguage(string filePath)
        {
            string[] lines = File.ReadAllLines(filePath, Encoding.UTF8);
            using (SQLiteConnection connection = OpenDatabase())
            using (SQLiteTransaction transaction = connection.BeginTransaction())
            {
                Execute(connection, "INSERT OR IGNORE INTO Languages (Name) VALUES (@p0)", lines[0]);
                Execute(connection, "DELETE FROM Translations WHERE Language = @p0", lines[0]);
                for (int i = 1; i < lines.Length; i++)
                {
                    string[] tagText = lines[i].Split(new char[] { '\t' }, 2);
                    Execute(connection, "INSERT INTO Translations (Language, Tag, Text) VALUES (@p0, @p1, @p2)", lines[0], tagText[0], tagText[1]);
                }
                transaction.Commit();
            }
            return lines[0];
        }

        private SQLiteConnection OpenDatabase()
        {
            SQLiteConnection connection = new SQLiteConnection("Data Source=" + databasePath + ";Version=3;FailIfMissing=True;");
            connection.Open();
            return connection;
        }

        private static List<string> ReadLanguageNames(SQLiteConnection connection)
        {
            List<string> names = new List<string>();
            using (SQLiteCommand command = new SQLiteCommand("SELECT Name FROM Languages ORDER BY rowid", connection))
            using (SQLiteDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                    names.Add(reader.GetString(0));
            }
            return names;
        }

        private static Dictionary<string, string> ReadTexts(SQLiteConnection connection, string name)
        {
            Dictionary<string, string> texts = new Dictionary<string, string>();
            using (SQLiteCommand command = new SQLiteCommand("SELECT Tag, Text FROM Translations WHERE Language = @p0", connection))
            {
                command.Parameters.AddWithValue("@p0", name);
                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                        texts[reader.GetString(0)] = reader.GetString(1);
                }
            }
            return texts;
        }

        /// <summary>
        /// Runs one statement with values bound to @p0, @p1, ...
        /// </summary>
        private static void Execute(SQLiteConnection connection, string sql, params string[] values)
        {
            using (SQLiteCommand command = new SQLiteCommand(sql, connection))
            {
                for (int i = 0; i < values.Length; i++)
                    command.Parameters.AddWithValue("@p" + i, values[i]);
                command.ExecuteNonQuery();
            }
        }
    }
}
