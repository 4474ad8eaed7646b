/*
 * Runs the WelveRen program inside xUnit with a settings folder of its own, and checks that users,
 * recipients, settings, the BTD type and the run-at-startup entry survive a save and a fresh
 * start. A Windows Forms timer drives every modal dialog the program opens: it types the login,
 * user and recipient details held in this class's fields and clicks OK, and it closes any other
 * box. It records each dialog it sees in _captions, which Start clears, so a test can assert
 * exactly which dialogs one start or one action produced. Dispose stops the forms' senders and
 * only then deletes the shared folder.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using BRATEVEL.BTD.Common;
using BRATEVEL.Common;
using Microsoft.Win32;
using Xunit;

namespace WelveRen.Tests
{
    /// <summary>
    /// Each test starts the program (Load included) in a settings folder of its own (instance
    /// suffix); a timer answers the dialogs it shows, as a user would, and records each dialog's
    /// type and the caption of every other box, which it closes.
    /// </summary>
    public class SettingsTests : IDisposable
    {
        /// <summary>
        /// Typed into every user details dialog once _typedPasswords is empty, so it becomes the
        /// Admin password on first run; tests that must log in as Admin set _loginPassword to it.
        /// </summary>
        private const string AdminPassword = "secret1";
        /// <summary>
        /// The first eight hex digits of a new Guid give each test instance its own settings
        /// folder, so tests never read each other's files; every form this instance starts shares
        /// it.
        /// </summary>
        private readonly string _suffix = "SettingsTests" + Guid.NewGuid().ToString("N").Substring(0, 8);
        /// <summary>
        /// A Windows Forms timer ticks on the UI thread's message loop, so it fires while a modal
        /// dialog's loop is running and can fill that dialog in.
        /// </summary>
        private readonly Timer _timer = new Timer { Interval = 100 };
        /// <summary>
        /// Every form started, kept so Dispose can close them, stop their senders and dispose them
        /// even after a test has moved on to a later start.
        /// </summary>
        private readonly List<WelveRen> _forms = new List<WelveRen>();
        /// <summary>
        /// Type names of the answered dialogs and captions of the closed boxes, in the order the
        /// timer met them.
        /// </summary>
        private readonly List<string> _captions = new List<string>();
        /// <summary>
        /// Password typed into UserLogin; it stays "admin" until a test changes it.
        /// </summary>
        private string _loginPassword = "admin";
        private string _userName = "Admin";
        // New password and confirmation typed into the next user details dialogs; then AdminPassword twice.
        private readonly Queue<string[]> _typedPasswords = new Queue<string[]>();
        /// <summary>
        /// Must be set before any click that opens RecipientDetails, since the tick calls it
        /// without a null check.
        /// </summary>
        private Action<List<TextBox>, List<CheckBox>> _fillRecipient;

        public SettingsTests()
        {
            // The timer starts before any form exists, so the first dialog that Load shows is
            // already being answered.
            _timer.Tick += (sender, e) => AnswerDialogs();
            _timer.Start();
        }

        public void Dispose()
        {
            // Disposed first so no tick answers or closes anything during teardown.
            _timer.Dispose();
            // Read before CloseAll, from the first form; all forms share one folder through
            // _suffix.
            string folder = _forms.Count > 0 ? Priv.Get<string>(_forms[0], "_extraFilesPath") : "";
            CloseAll();
            // The started forms' senders log their exits into the folder: it is deleted after the last.
            List<WelveRen> started = _forms.Where(form => Field<object>(form, "eMailSender") != null).ToList();
            if (started.Count > 0)
            {
                GenericLogFile log = Field<GenericLogFile>(started[0], "_swDebugLogFile");
                // One call per sender type covers all forms, logging to the first started form's
                // debug log.
                ServerLinkTests.StopSender("EMailSender", log, started.Select(form => Field<object>(form, "eMailSender")).ToArray());
                ServerLinkTests.StopSender("SMSSender", log, started.Select(form => Field<object>(form, "sMSSender")).ToArray());
            }
            // Forms are disposed only after their senders have stopped.
            _forms.ForEach(form => form.Dispose());
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
        }

        private void AnswerDialogs()
        {
            // The topmost only: a box shown by a dialog's OK has the dialog beneath it.
            foreach (Form dialog in Application.OpenForms.Cast<Form>().Where(form => form.Modal).Reverse().Take(1).ToList())
            {
                // Indexes follow the order of each dialog's Controls: UserLogin has name then
                // password, UserDetails has name, password, then confirmation.
                List<TextBox> textBoxes = dialog.Controls.OfType<TextBox>().ToList();
                if (dialog is UserLogin)
                {
                    textBoxes[0].Text = "Admin";
                    textBoxes[1].Text = _loginPassword;
                }
                else if (dialog is UserDetails)
                {
                    // When nothing is queued both boxes get AdminPassword, so the dialog is
                    // accepted; the first-run test queues two bad pairs that are used up before
                    // this default applies.
                    string[] typed = _typedPasswords.Count > 0 ? _typedPasswords.Dequeue() : new[] { AdminPassword, AdminPassword };
                    textBoxes[0].Text = _userName;
                    textBoxes[1].Text = typed[0];
                    textBoxes[2].Text = typed[1];
                }
                else if (dialog is RecipientDetails)
                {
                    _fillRecipient(textBoxes, dialog.Controls.OfType<CheckBox>().ToList());
                }
                else
                {
                    // Any other modal form is taken for a message box: its caption is recorded and
                    // it is closed without OK, which is how the refusal and warning boxes in these
                    // tests get dismissed.
                    _captions.Add(dialog.Text);
                    dialog.Close();
                    continue;
                }
                // Known dialogs are recorded by type name, not caption, so assertions do not
                // depend on translated text.
                _captions.Add(dialog.GetType().Name);
                // After this tick: a box that OK shows is answered by the next one (Mono fires no tick inside a tick).
                dialog.BeginInvoke(new Action(dialog.AcceptButton.PerformClick));
            }
        }

        /// <summary>
        /// Closing stops the senders and the server link.
        /// </summary>
        private void CloseAll()
        {
            // Forms already disposed are skipped; Close on the others raises their closing
            // handlers, which stop senders and the link.
            _forms.Where(form => !form.IsDisposed).ToList().ForEach(form => form.Close());
        }

        private WelveRen Start()
        {
            // Earlier forms are closed first, so the new form reads the settings the previous one
            // wrote.
            CloseAll();
            WelveRen started = new WelveRen(_suffix);
            _forms.Add(started);
            // Load starts discovery: to this machine, never to the network's broadcast address. The
            // senders start at once: a stop during their start-up delay is lost, and Dispose waits.
            IniFile ini = new IniFile(Path.Combine((string)Priv.Call(started, "IniFileFolderPath"), Path.GetFileNameWithoutExtension(Application.ExecutablePath) + ".ini"));
            ini.ReadString("LWServer", "DiscoveryAddress", "127.0.0.1", true);
            ini.ReadInt("EMailSender", "StartupDelayms", 0, true);
            ini.ReadInt("SMSSender", "StartupDelayms", 0, true);
            // Show runs Load at once, so every dialog Load opens is answered and recorded before
            // Show returns; clearing first keeps earlier entries out of the check.
            _captions.Clear();
            started.Show();
            // A "Program Aborting" box means Load gave up, and a test built on that start would be
            // meaningless.
            Assert.DoesNotContain("Program Aborting", _captions);
            return started;
        }

        private static T Field<T>(WelveRen form, string name) => Priv.Get<T>(form, name);

        /// <summary>
        /// A list view tracks its selection once its tab has shown it.
        /// </summary>
        private static void SelectItem(WelveRen form, string tabPage, string listView, int index)
        {
            // The tab is selected first so the list view has been shown and the Selected flag
            // below takes effect.
            Field<TabControl>(form, "MainTabControl").SelectedTab = Field<TabPage>(form, tabPage);
            Field<ListView>(form, listView).Items[index].Selected = true;
        }

        private static string[] Names(ListView listView) => listView.Items.Cast<ListViewItem>().Select(item => item.Text).ToArray();

        private void AddRecipient(WelveRen form, string name, string phone)
        {
            // Text box 1 is left at what the dialog shows; the first-run test shows the two check
            // boxes to be enabled and alerts, with warnings left off.
            _fillRecipient = (textBoxes, checkBoxes) =>
            {
                textBoxes[0].Text = name;
                textBoxes[2].Text = phone;
                checkBoxes[0].Checked = checkBoxes[1].Checked = true;
            };
            // The click opens RecipientDetails, which the next tick fills through _fillRecipient
            // and accepts.
            Priv.Call(form, "AddRecipientButton_Click", null, EventArgs.Empty);
        }

        private static string[] ReadRecipientsBack(WelveRen form)
        {
            ListView recipients = Field<ListView>(form, "RecipientsListView");
            // Emptied first, so the names returned come only from what DBReadEncrypted loads from
            // the encrypted database.
            recipients.Items.Clear();
            Assert.True((bool)Priv.Call(form, "DBReadEncrypted"));
            return Names(recipients);
        }

        [Fact]
        public void FirstRunCreatesTheSettings_SecondStartReadsThemBack()
        {
            // Mismatched, then too short: each is refused with the dialog left open, and the third OK creates the user.
            _typedPasswords.Enqueue(new[] { AdminPassword, "secret2" });
            _typedPasswords.Enqueue(new[] { "short", "short" });
            WelveRen form = Start();
            string newUserDetails = form.TranslateUsersTab("NewUserDetailsDialogCaption");
            // Each bad pair brings a box captioned like the new user details dialog; the timer
            // closes it, the still-open UserDetails is answered again with the next pair, and the
            // third attempt, with AdminPassword twice, succeeds.
            Assert.Equal(new[] { "UserLogin", "UserDetails", newUserDetails, "UserDetails", newUserDetails, "UserDetails" }, _captions);
            _userName = "Bob";
            // With the queue now empty, the second user gets AdminPassword, and UserDetails types
            // _userName as the name.
            Priv.Call(form, "AddUserButton_Click", null, EventArgs.Empty);
            AddRecipient(form, "Ann", "+44 7700 900-123");
            Field<TextBox>(form, "MessageBTDLocationTextBox").Text = "North hill";
            Priv.Call(form, "SaveSettings");

            form = Start();

            // No login or user details dialog this time: existing settings are read without
            // asking.
            Assert.Empty(_captions);
            Assert.Equal(new[] { "Admin", "Bob" }, Names(Field<ListView>(form, "UsersListView")));
            Recipient ann = (Recipient)Field<ListView>(form, "RecipientsListView").Items.Cast<ListViewItem>().Single().Tag;
            Assert.Equal("Ann", ann.RecipientName);
            // Spaces and the dash are removed: "+44 7700 900-123" is stored stripped as
            // "+447700900123".
            Assert.Equal("+447700900123", ann.MobilePhoneNumberStripped);
            Assert.True(ann.RecipientEnabled && ann.SendAlerts && !ann.SendWarnings);
            Assert.Equal("North hill", form.MessageBTDLocation);
            // No type was chosen from the file menu, and BTD-200 is what the program then holds.
            Assert.Equal("BTD-200", BTDModel.ModelName);
        }

        [Fact]
        public void DeletedUser_StaysDeletedAfterRestart()
        {
            WelveRen form = Start();
            _userName = "Bob";
            Priv.Call(form, "AddUserButton_Click", null, EventArgs.Empty);
            // Index 1 is the user just added, after Admin at index 0.
            SelectItem(form, "UsersTabPage", "UsersListView", 1);
            Priv.Call(form, "DeleteUserButton_Click", null, EventArgs.Empty);

            form = Start();

            Assert.Equal(new[] { "Admin" }, Names(Field<ListView>(form, "UsersListView")));
        }

        [Fact]
        public void WrongPassword_IsRefusedAndItsKeyDoesNotOpenTheDatabase()
        {
            WelveRen form = Start();
            AddRecipient(form, "Ann", "1");
            User admin = (User)Field<ListView>(form, "UsersListView").Items[0].Tag;

            // A wrong password for an existing user is refused.
            Assert.False((bool)Priv.Call(form, "UserNamePasswordOk", "Admin", "secret2", null));
            // The name matches in any case, so "admin" finds the Admin user.
            Assert.True((bool)Priv.Call(form, "UserNamePasswordOk", "admin", AdminPassword, null));

            // The stored key is unwrapped with the wrong password and installed as the static key,
            // so the read below uses a wrong key.
            WelveRen.encryptionKey = Encryption.DecryptEncryptionKey(admin.EncryptedEncryptionKey, "secret2");
            _captions.Clear();
            Assert.False((bool)Priv.Call(form, "DBReadEncrypted"));
            // The failed read shows one box captioned with the translated program name.
            Assert.Equal(new[] { form.TranslatedWelveRen }, _captions);
        }

        [Fact]
        public void SettingsCopiedFromAnotherPC_AreDetectedAndKeyedForThisPC()
        {
            WelveRen form = Start();
            AddRecipient(form, "Ann", "1");
            string xmlPath = Field<string>(form, "settingsPlainTextXMLPath");
            XmlDocument xml = new XmlDocument();
            xml.Load(xmlPath);
            // The first User element is the System user, whose hash and key are bound to the PC
            // they were made on.
            XmlNode system = xml.GetElementsByTagName("User")[0];
            Assert.Equal("System", system["UserName"].InnerText);
            // Replacing its hash and wrapped key with ones made from a different text makes the
            // file look copied from another machine.
            system["PasswordHash"].InnerText = Convert.ToBase64String((byte[])Priv.Call(typeof(WelveRen), "GeneratePasswordHash", "another PC"));
            system["EncryptedKey"].InnerText = Convert.ToBase64String(Encryption.EncryptEncryptionKey(WelveRen.encryptionKey, "another PC"));
            form.Close();
            // Saved only after Close, so the edited file is what the next start reads.
            xml.Save(xmlPath);
            // Recovering the key needs an Admin login, and the Admin password set on first run is
            // AdminPassword.
            _loginPassword = AdminPassword;

            form = Start();

            // The start warns with the verify box, then asks for a login; the recipient still
            // reads back, so the key came through Admin's password.
            Assert.Equal(new[] { form.TranslateSettingsDB("VerifySettingsDatabase"), "UserLogin" }, _captions);
            Assert.Equal(new[] { "Ann" }, Names(Field<ListView>(form, "RecipientsListView")));
            form = Start();
            // A second start asks nothing, so the System user was keyed again for this PC.
            Assert.Empty(_captions);
            Assert.Equal(new[] { "Ann" }, Names(Field<ListView>(form, "RecipientsListView")));
        }

        [Fact]
        public void Recipient_AddedEditedAndDeletedInTheEncryptedDatabase()
        {
            WelveRen form = Start();
            ListView recipients = Field<ListView>(form, "RecipientsListView");
            AddRecipient(form, "Ann", "1");
            Assert.Equal(new[] { "Ann" }, ReadRecipientsBack(form));
            // Name uniqueness ignores case: "ANN" clashes with the stored name.
            Assert.False((bool)Priv.Call(form, "RecipientNameUnique", "ANN", recipients.Items.Count));

            SelectItem(form, "RecipientsTabPage", "RecipientsListView", 0);
            // Only the name text is changed; the dialog keeps the rest of the recipient's values.
            _fillRecipient = (textBoxes, checkBoxes) => textBoxes[0].Text = "Ann Lee";
            Priv.Call(form, "EditRecipientButton_Click", null, EventArgs.Empty);
            Assert.Equal(new[] { "Ann Lee" }, ReadRecipientsBack(form));

            SelectItem(form, "RecipientsTabPage", "RecipientsListView", 0);
            Priv.Call(form, "DeleteRecipientButton_Click", null, EventArgs.Empty);
            Assert.Empty(ReadRecipientsBack(form));
        }

        [Fact]
        public void RecipientList_ExportedWithAndWithoutPhoneNumbers()
        {
            WelveRen form = Start();
            // The name holds quotes, which the export must double inside a quoted field.
            AddRecipient(form, "Ann \"A\"", "+44 7700 900123");
            string path = Path.Combine(Field<string>(form, "_extraFilesPath"), "export.csv");
            string phoneHeader = Field<ColumnHeader>(form, "MobilePhoneNumberColumnHeader").Text;

            Priv.Call(form, "ExportRecipientList", path, true);
            string[] lines = File.ReadAllLines(path);
            Assert.Contains("\"" + phoneHeader + "\"", lines[0]);
            Assert.StartsWith("\"Ann \"\"A\"\"\",", lines[1]);
            Assert.Contains("\"+44 7700 900123\"", lines[1]);
            // Splitting on "," between quoted fields counts the columns: 12 with the phone number,
            // 11 without it.
            Assert.Equal(12, lines[1].Split(new[] { "\",\"" }, StringSplitOptions.None).Length);

            Priv.Call(form, "ExportRecipientList", path, false);
            lines = File.ReadAllLines(path);
            // A header line and one recipient line, nothing more.
            Assert.Equal(2, lines.Length);
            Assert.DoesNotContain(phoneHeader, lines[0]);
            Assert.DoesNotContain("7700", lines[1]);
            Assert.Equal(11, lines[1].Split(new[] { "\",\"" }, StringSplitOptions.None).Length);
        }

        [Fact]
        public void Save_WritesTheSettingsFileAndTheRunEntry()
        {
            WelveRen form = Start();
            CheckBox autoStart = Field<CheckBox>(form, "AutoStartProgramOnStartupCheckBox");
            Button save = Field<Button>(form, "SaveSettingsButton");
            autoStart.Checked = true;
            // Changing a setting enables Save; after saving it is disabled again.
            Assert.True(save.Enabled);

            Priv.Call(form, "SaveSettingsButton_Click", null, EventArgs.Empty);

            Assert.False(save.Enabled);
            Assert.Contains("<AutoStartEnabled>true</AutoStartEnabled>", File.ReadAllText(Field<string>(form, "settingsPlainTextXMLPath")));
            // Saving with auto-start on writes a Run value, named by the English program name,
            // holding the executable path.
            Assert.Equal(Application.ExecutablePath, RunEntry(form));
            autoStart.Checked = false;
            Priv.Call(form, "SaveSettings");
            // Saving with it off removes the value, which GetValue then reports as null.
            Assert.Null(RunEntry(form));
        }

        [Fact]
        public void UnsavedSettings_LeavingTheTabAsksBeforeTheEditIsLost()
        {
            WelveRen form = Start();
            TabControl tabs = Field<TabControl>(form, "MainTabControl");
            tabs.SelectedTab = Field<TabPage>(form, "SettingsTabPage");
            Field<TextBox>(form, "MessageBTDLocationTextBox").Text = "North hill";
            _captions.Clear();

            // Leaving the settings tab with an unsaved edit shows one box; the timer closes it
            // without OK.
            tabs.SelectedTab = Field<TabPage>(form, "UsersTabPage");

            Assert.Equal(new[] { form.GeneralTranslate("CancelEditDetails") }, _captions);
        }

        private static object RunEntry(WelveRen form)
        {
            using (RegistryKey run = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run"))
            {
                return run.GetValue(form.EnglishWelveRen);
            }
        }

        private static string XmlValue(WelveRen form, string name)
        {
            XmlDocument xml = new XmlDocument();
            xml.Load(Field<string>(form, "settingsPlainTextXMLPath"));
            // The first element with that name holds the value.
            return xml.GetElementsByTagName(name)[0].InnerText;
        }

        [Fact]
        public void MainWindowCheckBoxes_EachClickIsSavedAtOnce()
        {
            WelveRen form = Start();
            foreach (string name in new[] { "PopupOnFault", "StopAllMessages", "StopAllSMSMessages", "StopAllEMailMessages" })
            {
                CheckBox checkBox = Field<CheckBox>(form, name == "PopupOnFault" ? "PopupMessageOnFaultCheckBox" : name + "CheckBox");
                // CheckBox.OnClick toggles Checked, as a user's click would, and raises Click; the
                // file is then read without any call to SaveSettings.
                Priv.Call(checkBox, "OnClick", EventArgs.Empty);
                // XmlConvert writes a bool as "true" or "false", the form the settings file uses.
                Assert.Equal(XmlConvert.ToString(checkBox.Checked), XmlValue(form, name));
            }
        }

        [Fact]
        public void EMailServerDetailsEdited_TheEMailSenderChecksTheServerAgain()
        {
            WelveRen form = Start();
            string activityLog = Field<GenericLogFile>(form, "activityLogFile").LogFilePath;
            Func<int> checks = () => File.ReadAllLines(activityLog).Count(line => line.EndsWith("Sent Network check to EMail server"));
            // The sender's first check, to its end: the sender going idle clears a request made
            // during the check.
            object eMailSender = Field<object>(form, "eMailSender");
            // Waiting until the first check has finished and the sender is idle makes sure the
            // request from the edit is not cleared by that first check.
            ServerLinkTests.WaitFor(() => checks() == 1 && Priv.Get<object>(eMailSender, "serverConnectionState").ToString() == "Idle");
            _captions.Clear();

            Priv.Call(form, "EditEmailServerDetailsButton_Click", null, EventArgs.Empty);

            // The server details dialog is not a known type, so the timer closes it without OK; a
            // second check follows all the same.
            Assert.Equal(new[] { "EMail Server Details" }, _captions);
            ServerLinkTests.WaitFor(() => checks() == 2);
            // Asserted after the wait, so a timed-out wait or a third check fails the test.
            Assert.Equal(2, checks());
        }

        [Fact]
        public void BTDType_SetFromTheFileMenu_IsReadBackOnTheNextStart()
        {
            WelveRen form = Start();
            Field<ToolStripMenuItem>(form, "SetBTDType300ToolStripMenuItem").PerformClick();
            form = Start();
            Assert.Equal("BTD-300", BTDModel.ModelName);

            // The type is set back to BTD-200 and read back again, so the static model name is
            // left at the value other tests expect.
            Field<ToolStripMenuItem>(form, "SetBTDType200ToolStripMenuItem").PerformClick();
            Start();
            Assert.Equal("BTD-200", BTDModel.ModelName);
        }

        /// <summary>
        /// An older version kept the plain-text settings in SettingsPlainText.db. The users written
        /// to it are this first run's, so that the System user's key opens the encrypted database.
        /// </summary>
        [Fact]
        public void OldPlainTextDatabase_IsMigratedToTheSettingsFileAndTheControls()
        {
            WelveRen form = Start();
            string xmlPath = Field<string>(form, "settingsPlainTextXMLPath");
            XmlDocument xml = new XmlDocument();
            xml.Load(xmlPath);
            form.Close();
            // Without the settings file, the next start finds only the database written below.
            File.Delete(xmlPath);
            string dbPath = Field<string>(form, "settingsPlainTextDBPath");
            using (SQLiteConnection connection = new SQLiteConnection("Data Source=" + dbPath + ";Version=3;"))
            {
                connection.Open();
                SQLiteCommand command = connection.CreateCommand();
                command.CommandText = "CREATE TABLE [Header] ([FileMagic] INTEGER, [FileType] INTEGER, [FileVersion] INTEGER);" +
                    "CREATE TABLE [Users] ([ID] INTEGER PRIMARY KEY, [UserName] TEXT, [PasswordHash] BLOB, [EncryptedKey] BLOB);" +
                    "CREATE TABLE [Miscellaneous] ([PopupOnFault] BOOLEAN, [StopAllMessages] BOOLEAN, [StopAllSMSMessages] BOOLEAN, [StopAllEMailMessages] BOOLEAN, " +
                    "[AutoStartProgram] BOOLEAN, [AutoStartMinimised] BOOLEAN, [Language] TEXT, [MessageBTDLocation] TEXT, [MessageExtraText] TEXT, " +
                    "[TimeControlFrom] DATETIME, [TimeControlUntil] DATETIME, [SMSServiceProvider] TEXT);";
                command.ExecuteNonQuery();
                // Reuses one command for every insert, binding each value to @p0, @p1 and so on in
                // column order.
                void Insert(string table, params object[] values)
                {
                    command.CommandText = "INSERT INTO [" + table + "] VALUES (" + string.Join(", ", values.Select((value, i) => "@p" + i)) + ");";
                    command.Parameters.Clear();
                    for (int i = 0; i < values.Length; i++)
                        command.Parameters.AddWithValue("@p" + i, values[i]);
                    command.ExecuteNonQuery();
                }
                Insert("Header", 3912838555L, (long)ModuleInfo.SettingsModules.Messenger, 1L);
                // Base64 text from the XML goes back to blobs; a null ID lets SQLite assign the
                // primary key.
                foreach (XmlNode user in xml.GetElementsByTagName("User"))
                    Insert("Users", null, user["UserName"].InnerText, Convert.FromBase64String(user["PasswordHash"].InnerText), Convert.FromBase64String(user["EncryptedKey"].InnerText));
                // Values follow the Miscellaneous columns in order; the dates carry only the from
                // and until times of day.
                Insert("Miscellaneous", false, false, true, false, false, false, "", "North hill", "Call the office",
                       new DateTime(2000, 1, 1, 7, 30, 0), new DateTime(2000, 1, 1, 20, 15, 0), "Vonage");
            }

            form = Start();

            Assert.Empty(_captions);
            // The from time 07:30 is written to the settings file as an XML duration, "PT7H30M",
            // with the date dropped.
            Assert.Equal(new[] { "false", "true", "North hill", "Call the office", "PT7H30M" },
                         new[] { "PopupOnFault", "StopAllSMSMessages", "MessageBTDLocation", "MessageExtraText", "TimeControlFrom" }.Select(name => XmlValue(form, name)));
            Assert.False(Field<CheckBox>(form, "PopupMessageOnFaultCheckBox").Checked);
            Assert.True(Field<CheckBox>(form, "StopAllSMSMessagesCheckBox").Checked);
            Assert.Equal("North hill", Field<TextBox>(form, "MessageBTDLocationTextBox").Text);
            // The until time 20:15 shows its hour, 20, in the hours combo box.
            Assert.Equal("20", Field<ComboBox>(form, "TimeControlUntilHoursComboBox").Text);
            Assert.Equal(new[] { "Admin" }, Names(Field<ListView>(form, "UsersListView")));
            // The migration reads the database and leaves its file in place.
            Assert.True(File.Exists(dbPath));
        }
    }
}
