/*
 * Tests the form's language handling, each test against its own temporary folder that Dispose
 * deletes. The constructor points the form's language database into that folder, so no database
 * exists until a test calls CreateDatabase or writes the file itself. Setup runs the form's table
 * setup and returns the settled name with the error and missing flags. Translate looks up a
 * main-form tag, and Import hands a written file to the LanguageStrings that the form shares. The
 * tests write that file as a language name line followed by tab-separated tag and text lines.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using BRATEVEL.BTD.Common;
using Xunit;

namespace WelveRen.Tests
{
    public class LanguageTests : IDisposable
    {
        /// <summary>
        /// A new GUID per instance keeps the folders apart, since xUnit builds a fresh instance for
        /// each test.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "LanguageTests-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The form gets this same instance, so what a test imports here is what the form reads on
        /// its next Setup.
        /// </summary>
        private readonly LanguageStrings _strings = new LanguageStrings();
        private readonly WelveRen _form;

        public LanguageTests()
        {
            Directory.CreateDirectory(_folder);
            _form = new WelveRen(_strings);
            // Set before any setup runs, so no test opens a languages database outside its own
            // folder.
            Priv.Set(_form, "_languagesDBPath", Path.Combine(_folder, "Languages.db"));
        }

        public void Dispose()
        {
            _form.Dispose();
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// Runs the form's setup as Load does; returns the language name it settled on.
        /// </summary>
        private string Setup(string languageName, out bool error, out bool missing)
        {
            // The two false values only fill the out slots. After the call the array holds what
            // the method set, and index 0 is read back as the name it settled on.
            object[] args = { languageName, false, false };
            Priv.Call(_form, "SetupAndLoadLanguageTables", args);
            error = (bool)args[1];
            missing = (bool)args[2];
            return (string)args[0];
        }

        private string Translate(string tag)
        {
            // Tags go in without their prefix: NoSuchTag comes back as LWM_MainForm_NoSuchTag when
            // nothing matches.
            return (string)Priv.Call(_form, "TranslateMainForm", tag);
        }

        private string Import(params string[] lines)
        {
            // Each call overwrites the same file, so every import sees only its own lines.
            string file = Path.Combine(_folder, "import.txt");
            File.WriteAllLines(file, lines);
            return _strings.ImportLanguage(file);
        }

        [Fact]
        public void RegisteredTag_GivesTheDefaultThenTheLoadedLanguage()
        {
            // With no database the requested name is kept and neither flag is set. The built-in
            // English text is used, and the language box shows Default and stays disabled.
            Assert.Equal("Deutsch", Setup("Deutsch", out bool error, out bool missing));
            Assert.False(error || missing);
            Assert.Equal("Application started", Translate("ApplicationStarted"));
            ComboBox languages = Priv.Get<ComboBox>(_form, "LanguageComboBox");
            Assert.Equal("Default", languages.Text);
            Assert.False(languages.Enabled);

            _strings.CreateDatabase();
            Import("Deutsch", "LWM_MainForm_ApplicationStarted\tAnwendung gestartet", "LWM_SettingsTab_LanguageLabel\tSprache");
            // A lower-case request still loads the language without the missing flag, and the box
            // shows the stored spelling Deutsch.
            Assert.Equal("deutsch", Setup("deutsch", out error, out missing));
            Assert.False(error || missing);

            Assert.Equal("Anwendung gestartet", Translate("ApplicationStarted"));
            // NotSampling was not imported, so it falls back to the built-in English text.
            Assert.Equal("Not sampling", Translate("NotSampling"));
            // English is listed first even though only Deutsch was imported.
            Assert.Equal(new[] { "English", "Deutsch" }, languages.Items.Cast<string>());
            Assert.Equal("Deutsch", languages.Text);
            Priv.Call(_form, "SetAllLanguageStrings");
            Assert.Equal("Sprache", Priv.Get<Label>(_form, "LanguageLabel").Text);
            Assert.Empty(_strings.UnregisteredTags());
        }

        [Fact]
        public void UnregisteredTag_ReturnsItselfAndIsListedByCheckTranslateCalls()
        {
            Setup("English", out _, out _);

            // An unknown tag returns its full prefixed name as the text and is recorded for
            // UnregisteredTags.
            Assert.Equal("LWM_MainForm_NoSuchTag", Translate("NoSuchTag"));
            Assert.Equal(new[] { "LWM_MainForm_NoSuchTag" }, _strings.UnregisteredTags());
        }

        [Fact]
        public void MissingLanguageName_FallsBackToTheFirstListedLanguage()
        {
            Setup("English", out _, out _);
            _strings.CreateDatabase();
            Import("English", "LWM_MainForm_ApplicationStarted\tProgram started");
            Import("Deutsch", "LWM_MainForm_ApplicationStarted\tAnwendung gestartet");

            // Klingon is not in the database, so the missing flag is set rather than error, and
            // English, the first language listed, is loaded.
            Assert.Equal("English", Setup("Klingon", out bool error, out bool missing));

            Assert.True(missing);
            Assert.False(error);
            Assert.Equal("Program started", Translate("ApplicationStarted"));
            Assert.Equal("English", Priv.Get<ComboBox>(_form, "LanguageComboBox").Text);
        }

        [Fact]
        public void UnreadableDatabase_LeavesTheDefaults()
        {
            // Garbage at the database path makes opening it fail.
            File.WriteAllText(Priv.Get<string>(_form, "_languagesDBPath"), "not a database");

            Setup("Deutsch", out bool error, out _);

            // The failure shows only through the error flag; the built-in texts stay in use.
            Assert.True(error);
            Assert.Equal("Application started", Translate("ApplicationStarted"));
        }

        [Fact]
        public void CreatedDatabase_ChecksCleanAndAnImportedLanguageShowsItsGaps()
        {
            Setup("English", out _, out _);
            _strings.CreateDatabase();
            Assert.Empty(_strings.CheckDatabase());

            // Retired is not a registered tag, and ApplicationStarted is the only registered tag
            // supplied.
            Import("Deutsch", "LWM_MainForm_ApplicationStarted\tAnwendung gestartet", "LWM_MainForm_Retired\tAlt");

            List<string> report = _strings.CheckDatabase();
            Assert.Contains("Deutsch: unknown LWM_MainForm_Retired", report);
            Assert.Contains("Deutsch: missing LWM_MainForm_NotSampling", report);
            Assert.DoesNotContain("Deutsch: missing LWM_MainForm_ApplicationStarted", report);
            Assert.DoesNotContain(report, line => line.StartsWith("English"));
        }

        [Fact]
        public void TagsWithSpaces_ListsTheTextsWithLeadingOrTrailingSpaces()
        {
            Setup("English", out _, out _);

            List<string> tags = _strings.TagsWithSpaces();

            // Each entry is the tag, a space and the text in double quotes, so leading and
            // trailing spaces stay visible.
            Assert.Contains("LWM_General_ActivityLineSeparator \" - \"", tags);
            Assert.Contains("LWM_MessageQueue_MessagesQueued \" messages queued\"", tags);
            Assert.DoesNotContain(tags, line => line.StartsWith("LWM_MainForm_ApplicationStarted"));
        }
    }
}
