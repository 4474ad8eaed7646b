/*
 * Runs the administrator login, the user and recipient lists, and the settings tab of the main
 * form. User rows keep a User object in their Tag, and a User holds a salted PBKDF2 password hash
 * plus a copy of the shared encryptionKey wrapped with that user's password; that is why logins
 * can recover the key and why adding or editing a password re-wraps it. Recipient rows keep a
 * Recipient object that writes itself to the encrypted settings database. ReadSettingsDatabase
 * either builds everything on the first run, through a default login and AddUser("Admin", true),
 * or loads the plain-text XML, the encryption key and the encrypted database, in that order.
 * Settings changes are copied into miscSettings, saved to XML, and passed on to the SMS and e-mail
 * senders through EnableSettingsChanged.
 */
using System;
using System.ComponentModel;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Security.Cryptography; // for rfc2898
using BRATEVEL.BTD.Common;
using BRATEVEL.BTD.AnyClient;
using BRATEVEL.BTD.Server;
using BRATEVEL.XMLClientSettings;
using Vonage;
using Vonage.Request;
using System.Diagnostics;
using MimeKit;
using MailKit.Net.Smtp;
using MimeKit.Cryptography;
using Microsoft.Win32;

namespace WelveRen
{
    public partial class WelveRen : Form, IFormAlignment, IMessageActions
    {
        /// <summary>
        /// Writes the recipient list as CSV, with a header row taken from the column captions
        /// followed by one row per recipient. Every field is put in double quotes and any quote
        /// inside it is doubled, so the text say "hi" is written as "say ""hi""". When
        /// SavePhoneNumbers is false, the column named MobilePhoneNumberColumnHeader is left out of
        /// every row.
        /// </summary>
        private void ExportRecipientList(String FilePath, bool SavePhoneNumbers)
        {
            // Records whether the StreamWriter opened, so the catch can tell an open failure apart
            // from a write failure.
            bool filePathAccessed = false;
            // iPhoneNumberColumn keeps the value -1 if no column has the phone header name, and
            // then no column is skipped.
            int i, iPhoneNumberColumn = -1;
            ListViewItem listViewItem;

            try
            {
                using (StreamWriter sw = new StreamWriter(FilePath, false))
                {
                    filePathAccessed = true;

                    // The header pass runs up to the second-last column and ends each field with a
                    // comma; the last column is written after the loop with WriteLine, which ends
                    // the row. The phone column index is found here and reused by every data row
                    // below.
                    for (i = 0; i < RecipientsListView.Columns.Count - 1; i++)
                    {
                        if (RecipientsListView.Columns[i].Name == "MobilePhoneNumberColumnHeader")
                            iPhoneNumberColumn = i;
                        if (i != iPhoneNumberColumn || SavePhoneNumbers)
                            sw.Write("\"" + RecipientsListView.Columns[i].Text.Replace("\"", "\"\"") + "\",");
                    }
                    if (RecipientsListView.Columns[i].Name == "MobilePhoneNumberColumnHeader")
                        iPhoneNumberColumn = i;
                    if (i != iPhoneNumberColumn || SavePhoneNumbers)
                        sw.WriteLine("\"" + RecipientsListView.Columns[i].Text.Replace("\"", "\"\"") + "\"");

                    for (int iRecipient = 0; iRecipient < RecipientsListView.Items.Count; iRecipient++)
                    {
                        listViewItem = RecipientsListView.Items[iRecipient];
                        // Uses the same split as the header: the first Count-1 subitems are
                        // comma-terminated and the last one, at index i after the loop, ends the
                        // line. SubItems are read by column index, so the subitem order set in
                        // SetRecipientListViewItem has to match the column order.
                        for (i = 0; i < RecipientsListView.Columns.Count - 1; i++)
                        {
                            if (i != iPhoneNumberColumn || SavePhoneNumbers)
                                sw.Write("\"" + listViewItem.SubItems[i].Text.Replace("\"", "\"\"") + "\",");
                        }
                        if (i != iPhoneNumberColumn || SavePhoneNumbers)
                            sw.WriteLine("\"" + listViewItem.SubItems[i].Text.Replace("\"", "\"\"") + "\"");
                    }

                    sw.Close();
                }
            }
            catch (Exception exceptionDetails)
            {
                // filePathAccessed is still false only when the StreamWriter constructor threw,
                // for example on a bad path or a locked file.
                if (!filePathAccessed)
                    MessageBox.Show(TranslateSettingsTab("ErrorOpeningFile") + Environment.NewLine + FilePath + Environment.NewLine + exceptionDetails.Message,
                                    TranslateSettingsTab("ExportRecipientList"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                else
                    MessageBox.Show(TranslateSettingsTab("ErrorWritingToFile") + Environment.NewLine + FilePath + Environment.NewLine + exceptionDetails.Message,
                                    TranslateSettingsTab("ExportRecipientList"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void AdminModeButton_Click(object sender, EventArgs e)
        {
            // Leaving admin mode needs no password, but entering it goes through the login dialog,
            // which calls SetAdminMode(true) itself when the login succeeds.
            if (adminMode)
            {
                SetAdminMode(!adminMode);
            }
            else
            {
                AdminLoginNormal(false);
            }

            // Button states depend on whether the form is in admin mode, so both lists are
            // refreshed after the change.
            UpdateUserControlsStatus();
            UpdateRecipientControlsStatus();
        }

        /// <summary>
        /// First-run login, checked against the built-in default credentials only, because no users
        /// file exists yet. The dialog is shown again after each wrong entry until the credentials
        /// match or the user cancels, and the method returns adminMode so that a cancel gives
        /// false.
        /// </summary>
        private bool AdminLoginFirstTime()
        {
            UserLogin userLogin = new UserLogin(_languageStrings, this, TranslateMainForm("FirstTimeMessengerAdministratorLoginDialogCaption"), lastLoginUserName, true, true);
            while (true)
            {
                if (userLogin.ShowDialog(this) == System.Windows.Forms.DialogResult.Cancel)
                    break;
                if (DefaultUserNamePasswordOk(userLogin.UserName, userLogin.ReturnedPassword))
                {
                    lastLoginUserName = userLogin.UserName;
                    SetAdminMode(true);
                    break;
                }
                MessageBox.Show(GeneralTranslate("UnknownUserNameOrWrongPassword"), TranslateMainForm("MessengerAdministratorLoginDialogCaption"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }

            userLogin.Dispose();

            return adminMode;
        }

        /// <summary>
        /// Shows the login dialog again until the user cancels or gives a name and password that
        /// match a stored user. When SetEncryptionKey is true, the shared encryptionKey is
        /// unwrapped with the password just typed; it has to be done here because the plain
        /// password is only known at this point.
        /// </summary>
        private bool AdminLoginNormal(bool SetEncryptionKey)
        {
            UserLogin userLogin = new UserLogin(_languageStrings, this, TranslateMainForm("MessengerAdministratorLoginDialogCaption"), lastLoginUserName, true, true);

            while (true)
            {
                if (userLogin.ShowDialog(this) == System.Windows.Forms.DialogResult.Cancel)
                {
                    break;
                }
                if (UserNamePasswordOk(userLogin.UserName, userLogin.ReturnedPassword, out User matchedUser))
                {
                    if (SetEncryptionKey)
                    {
                        encryptionKey = Encryption.DecryptEncryptionKey(matchedUser.EncryptedEncryptionKey, userLogin.ReturnedPassword);
                    }
                    lastLoginUserName = userLogin.UserName;
                    SetAdminMode(true);
                    break;
                }
                MessageBox.Show(GeneralTranslate("UnknownUserNameOrWrongPassword"), TranslateMainForm("MessengerAdministratorLoginDialogCaption"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }

            userLogin.Dispose();

            // On cancel, adminMode is not changed, so the result is whatever mode the form was
            // already in.
            return adminMode;
        }

        bool DefaultUserNamePasswordOk(string UserName, string Password)
        {
            // The name is compared without regard to case, so "ADMIN" also matches, but the
            // password must match exactly.
            if (UserName.Equals("Admin", StringComparison.InvariantCultureIgnoreCase) && Password == "admin")
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Searches the user rows for a name match, ignoring case, and then checks the password
        /// against the User held in that row's Tag. A name match with a wrong password does not
        /// stop the search, but the loop ends with false when no row passes both checks, and
        /// MatchedUser is then null.
        /// </summary>
        private bool UserNamePasswordOk(string UserName, string Password, out User MatchedUser)
        {
            MatchedUser = null;
            for (int iUser = 0; iUser < UsersListView.Items.Count; iUser++)
            {
                if (UserName.Equals(UsersListView.Items[iUser].Text, StringComparison.InvariantCultureIgnoreCase))
                {
                    // found username match but need to verify password
                    User user = (User)UsersListView.Items[iUser].Tag;

                    if (VerifyPassword(Password, user.PasswordHash))
                    {
                        MatchedUser = user;
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Reads PasswordSaltHash as PWSaltLen salt bytes followed by PWHashLen hash bytes. It runs
        /// PBKDF2 (Rfc2898DeriveBytes, 10000 iterations) on the typed password with that salt and
        /// compares the result byte for byte with the stored hash. The iteration count and the two
        /// lengths must match the ones GeneratePasswordHash used, or no password will ever verify.
        /// </summary>
        bool VerifyPassword(string Password, byte[] PasswordSaltHash)
        {
            var OriginalHash = new byte[PWHashLen];
            var salt = new byte[PWSaltLen];
            System.Array.Copy(PasswordSaltHash, 0, salt, 0, PWSaltLen);
            var pbkdf2 = new Rfc2898DeriveBytes(Password, salt, 10000);
            // Clears only this method's copy of the password reference; the derive-bytes object
            // already holds the password.
            Password = "";
            System.Array.Copy(PasswordSaltHash, PWSaltLen, OriginalHash, 0, PWHashLen);
            byte[] NewHash = pbkdf2.GetBytes(PWHashLen);
            return OriginalHash.SequenceEqual(NewHash);
        }

        /// <summary>
        /// Switches the form between admin and normal view: it sets the button caption, enables or
        /// disables the admin-only menus and check boxes, and shows or hides the tab control while
        /// resizing the form.
        /// </summary>
        private void SetAdminMode(bool AdminMode)
        {
            adminMode = AdminMode;
            if (adminMode)
                AdminModeButton.Text = TranslateMainForm(AdminModeButton.Name + "_ExitAdminMode");
            else
                AdminModeButton.Text = TranslateMainForm(AdminModeButton.Name + "_EnterAdminMode");

            FileNetworkToolStripMenuItem.Enabled = adminMode;
            HelpInstallUpdatedLanguageFileToolStripMenuItem.Enabled = adminMode;

            PopupMessageOnFaultCheckBox.Enabled = adminMode;
            StopAllMessagesCheckBox.Enabled = adminMode;
            StopAllSMSMessagesCheckBox.Enabled = adminMode;
            StopAllEMailMessagesCheckBox.Enabled = adminMode;

            MainTabControl.Visible = adminMode;
            if (adminMode)
            {
                this.Height = lastFormHeight;
                // Under Mono the hidden tab control keeps the distance to the bottom that the
                // shrink gave it, so its height is set back as well.
                MainTabControl.Height = lastTabControlHeight;
            }
            else
            {
                // The current heights are saved before the form shrinks, so that entering admin
                // mode later can restore them. The new height keeps the window frame plus the
                // client area above the tabs: for example, Height 600 with ClientSize.Height 560
                // and MainTabControl.Top 80 gives 600 - 560 + 80 = 120.
                lastFormHeight = this.Height;
                lastTabControlHeight = MainTabControl.Height;
                this.Height = this.Height - this.ClientSize.Height + MainTabControl.Top;
            }

            if (adminMode)
            {
                MainTabControl.Focus();
            }
        }

        private void AddUserButton_Click(object sender, EventArgs e)
        {
            AddUser("", false);
        }

        /// <summary>
        /// Shows the new-user dialog again until the name is unique or the user cancels.
        /// CreateDBsWithUser is the first-run path: it first sets up the system user and creates
        /// encryptionKey, and only then wraps that key for the new user and creates the encrypted
        /// database. Otherwise the existing key is wrapped, but only when a password was entered.
        /// In both paths the row is added before WriteUsersDetailsXML, because the users file is
        /// written from the list.
        /// </summary>
        private bool AddUser(string UserName, bool CreateDBsWithUser)
        {
            bool userAdded = false;
            User user = new User();

            user.UserName = UserName;
            UserDetails userDetails = new UserDetails(_languageStrings, this, TranslateUsersTab("NewUserDetailsDialogCaption"), user.UserName, true,
                                                      null, true, false, 6, 12,
                                                      UserDetails.PasswordRules.MinimumLength | UserDetails.PasswordRules.MaximumLength);

            while (true)
            {
                if (userDetails.ShowDialog(this) == System.Windows.Forms.DialogResult.Cancel)
                    break;
                // Passing Items.Count as CurrentIndex means no row is skipped, so the new name is
                // checked against every existing user.
                if (UserNameUnique(userDetails.UserName, UsersListView.Items.Count))
                {
                    user.UserName = userDetails.UserName;
                    if (CreateDBsWithUser)
                    {
                        // SetupSystemUser must run first because it creates encryptionKey, which
                        // the EncryptEncryptionKey call below wraps.
                        if (!SetupSystemUser())
                            return false;

                        user.PasswordHash = GeneratePasswordHash(userDetails.ReturnedNewPassword);
                        user.EncryptedEncryptionKey = Encryption.EncryptEncryptionKey(encryptionKey, userDetails.ReturnedNewPassword);

                        UsersListView
                            .Items.Add(new ListViewItem(new string[] { user.UserName }))
                            .Tag = user;
                        if (!WriteUsersDetailsXML())
                        {
                            InitialisationError(TranslateSettingsDB("ErrorCreatingSettingsDatabase"), TranslateSettingsDB("CreatingSettingsDatabaseForTheFirstTime"));
                            break;
                        }
                        // A failure to create the encrypted database returns false right away,
                        // before the dialog is disposed and before the user buttons are updated.
                        if (!DBCreateEncrypted())
                        {
                            InitialisationError(TranslateSettingsDB("ErrorCreatingSettingsDatabase"), TranslateSettingsDB("CreatingSettingsDatabaseForTheFirstTime"));
                            return false;
                        }
                    }
                    else
                    {
                        // An empty ReturnedNewPassword leaves PasswordHash and
                        // EncryptedEncryptionKey as the new User object had them.
                        if (userDetails.ReturnedNewPassword != "")
                        {
                            user.PasswordHash = GeneratePasswordHash(userDetails.ReturnedNewPassword);
                            user.EncryptedEncryptionKey = Encryption.EncryptEncryptionKey(encryptionKey, userDetails.ReturnedNewPassword);
                        }
                        
                        UsersListView
                            .Items.Add(new ListViewItem(new string[] { user.UserName }))
                            .Tag = user;
                        
                        if (!WriteUsersDetailsXML())
                        {
                            MessageBoxDBWriteError();
                            break;
                        }
                    }

                    userAdded = true;
                    break;
                }
                MessageBox.Show(TranslateUsersTab("UserNameAlreadyInUse") + Environment.NewLine + userDetails.UserName, TranslateUsersTab("AddUser"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }

            userDetails.Dispose();
            UpdateUserControlsStatus();

            return userAdded;
        }

        /// <summary>
        /// Prepares the system user on the first run. It gets a password from CheckValid, stores
        /// that password's hash, creates a fresh encryptionKey, and keeps the key wrapped with the
        /// same password.
        /// </summary>
        bool SetupSystemUser()
        {
            string password;

            //First Time DB Created
            if (!CheckValid(out password))
            {
                InitialisationError(TranslateSettingsDB("SoftwareHasNotBeenInstalledProperlyOnThisPC"), TranslateSettingsDB("InstallationCheck"));
                return false;
            }

            systemUser.PasswordHash = GeneratePasswordHash(password);
            encryptionKey = Encryption.CreateEncryptionKey();
            systemUser.EncryptedEncryptionKey = Encryption.EncryptEncryptionKey(encryptionKey, password);

            return true;
        }

        /// <summary>
        /// The name "System" is refused in any letter case. CurrentIndex is the row being edited,
        /// so a user can keep their own name; for a new user, the caller passes Items.Count so that
        /// every row is compared.
        /// </summary>
        private bool UserNameUnique(string NewUserName, int CurrentIndex)
        {
            if (NewUserName.Equals("System", StringComparison.InvariantCultureIgnoreCase))
                return false;
            for (int i = 0; i < UsersListView.Items.Count; i++)
            {
                if (i != CurrentIndex && NewUserName.Equals(UsersListView.Items[i].Text, StringComparison.InvariantCultureIgnoreCase))
                    return false;
            }
            return true;
        }

        private void EditUserButton_Click(object sender, EventArgs e)
        {
            EditUser();
        }

        private void UsersListView_DoubleClick(object sender, EventArgs e)
        {
            EditUser();
        }

        /// <summary>
        /// Works on a Copy of the selected User, so the stored row only changes when the edit is
        /// accepted. The dialog is shown again when the new name clashes with another user.
        /// </summary>
        private void EditUser()
        {
            if (UsersListView.SelectedIndices.Count != 1)
            {
                return;
            }
            int userIndex = UsersListView.SelectedIndices[0];
            ListViewItem listViewItem = UsersListView.Items[userIndex];

            User user = ((User)listViewItem.Tag).Copy();

            UserDetails userDetails = new UserDetails(_languageStrings, this, TranslateUsersTab("ModifyUserDetailsDialogCaption"), user.UserName, false,
                                                      null, true, false, 6, 12,
                                                      UserDetails.PasswordRules.MinimumLength | UserDetails.PasswordRules.MaximumLength);

            while (true)
            {
                if (userDetails.ShowDialog(this) == System.Windows.Forms.DialogResult.Cancel)
                    break;
                user.UserName = userDetails.UserName;
                if (UserNameUnique(user.UserName, userIndex))
                {
                    // An empty ReturnedNewPassword keeps the old hash and wrapped key; a new
                    // password replaces both, and the key is re-wrapped with the current
                    // encryptionKey.
                    if (userDetails.ReturnedNewPassword != "")
                    {
                        user.PasswordHash = GeneratePasswordHash(userDetails.ReturnedNewPassword);
                        user.EncryptedEncryptionKey = Encryption.EncryptEncryptionKey(encryptionKey, userDetails.ReturnedNewPassword);
                    }

                    // The row is updated before the write, because WriteUsersDetailsXML saves from
                    // the list.
                    listViewItem.Text = user.UserName;
                    listViewItem.Tag = user;
                    if (!WriteUsersDetailsXML())
                    {
                        MessageBoxDBWriteError();
                    }
                    break;
                }
                MessageBox.Show(TranslateUsersTab("UserNameAlreadyInUse") + Environment.NewLine + user.UserName, TranslateUsersTab("EditUserDetails"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }

            userDetails.Dispose();
        }

        private void DeleteUserButton_Click(object sender, EventArgs e)
        {
            if (UsersListView.SelectedIndices.Count != 1)
                return;
            int userIndex = UsersListView.SelectedIndices[0];
            // The confirmation defaults to No (Button2), so pressing Enter does not delete the
            // user.
            if (MessageBox.Show(UsersListView.Items[userIndex].Text + Environment.NewLine + GeneralTranslate("AreYouSure"),
                                TranslateUsersTab("DeleteUser"), MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == System.Windows.Forms.DialogResult.No)
            {
                return;
            }
            // The users file is written from the list, so the row goes first.
            UsersListView.Items.RemoveAt(userIndex);
            if (!WriteUsersDetailsXML())
            {
                MessageBoxDBDeleteError();
                return;
            }

            UpdateUserControlsStatus();
        }

        /// <summary>
        /// Delete stays disabled while only one user exists, so at least one login always remains.
        /// Add is limited by maxUsers.
        /// </summary>
        private void UpdateUserControlsStatus()
        {
            AddUserButton.Enabled = UsersListView.Items.Count < maxUsers;
            EditUserButton.Enabled = UsersListView.SelectedIndices.Count == 1;
            DeleteUserButton.Enabled = UsersListView.SelectedIndices.Count == 1 && UsersListView.Items.Count > 1;
        }

        private void UsersListView_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateUserControlsStatus();
        }

        /// <summary>
        /// Gives the per-user LocalApplicationData folder under the company and product names;
        /// unlike DBSetPaths, it adds no InstanceSuffix.
        /// </summary>
        private string IniFileFolderPath()
        {
            return (System.IO.Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                                            Application.CompanyName, Application.ProductName));
        }

        /// <summary>
        /// Builds every data path from one base folder. A non-empty InstanceSuffix is added with a
        /// dash, so suffix "2" gives ...\ProductName-2, which keeps each instance's settings, logs
        /// and language database apart.
        /// </summary>
        private void DBSetPaths()
        {
            string LocalApplicationDataPath = System.Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            _extraFilesPath = System.IO.Path.Combine(LocalApplicationDataPath, Application.CompanyName, Application.ProductName);
            if (InstanceSuffix != "")
                _extraFilesPath = _extraFilesPath + "-" + InstanceSuffix;
            settingsPlainTextDBPath = System.IO.Path.Combine(_extraFilesPath, "SettingsPlainText.db");
            settingsPlainTextXMLPath = XMLSettingsPlainText.XMLFilePath(_extraFilesPath);
            settingsEncryptedDBPath = System.IO.Path.Combine(_extraFilesPath, "SettingsEncrypted.db");

            swDebugLogFolderPath = System.IO.Path.Combine(_extraFilesPath, "Software Debug Logs");
            activityLogFolderPath = System.IO.Path.Combine(_extraFilesPath, "Activity Logs");

            _languagesDBPath = System.IO.Path.Combine(_extraFilesPath, "Languages.db");
        }


        /// <summary>
        /// When both the XML file and the encrypted database are missing, this is treated as a
        /// first run: it asks for the default admin login and then creates the Admin user together
        /// with the databases, closing the form if either step fails. If only one of the two files
        /// exists, the setup is reported as corrupt. Otherwise it reads the XML, then the
        /// encryption key, then the encrypted data, and DBReadEncrypted depends on the key read
        /// before it.
        /// </summary>
        bool ReadSettingsDatabase()
        {
            // Need to signal FirstTime when both XML and encrypted DB missing
            if ((!System.IO.File.Exists(settingsPlainTextXMLPath)) && (!System.IO.File.Exists(settingsEncryptedDBPath)))
            {
                if (!AdminLoginFirstTime())
                {
                    Close();
                    return false;
                }
                if (!AddUser("Admin", true))
                {
                    Close();
                    return false;
                }
            }
            else
            {

                // else continue by checking both files once

                if (!System.IO.File.Exists(settingsPlainTextXMLPath))
                {
                    _swDebugLogFile.Write("Settings database file not found: " + settingsPlainTextXMLPath + "  during Read plain text settings file", SWDebugLog.LogLevel.ErrorMessage);
                    InitialisationErrorReadingDBCorrupt();
                    return false;
                }

                if (!System.IO.File.Exists(settingsEncryptedDBPath))
                {
                    _swDebugLogFile.Write("Settings database file not found: " + settingsEncryptedDBPath + "  during Read encrypted settings file", SWDebugLog.LogLevel.ErrorMessage);
                    InitialisationErrorReadingDBCorrupt();
                    return false;
                }

                if (!ReadSettingsXML())
                {
                    return false;
                }

                if (!ReadEncryptionKey())
                {
                    return false;
                }

                // Defaults are set after the first XML read and before the second one, and the
                // user list is emptied before that second read.
                SetDefaultMiscSettings();

                UsersListView.Items.Clear();

                // The server gets callbacks into this form for saving network settings, handling
                // server messages, reporting disconnects and restarting module-info requests.
                _lWServer = new LWServer(BTDModel.MessagePrefix,
                                         BTDModel.DefaultBroadcastPort,
                                         BTDModel.DefaultConnectionPort,
                                         "MESSENGER",
                                         _swDebugLogFile,
                                         WriteXMLNetworkSettings,
                                         HandleMessageFromServer,
                                         InvokeServerDisconnected,
                                         RestartGetModuleInfos);
                if (!ReadSettingsXML())
                {
                    return false;
                }

                if (!DBReadEncrypted())
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// The dialog edits a fresh Recipient object. The name is checked against every row
        /// (CurrentIndex = Items.Count), and the recipient is written to the encrypted database
        /// before its row is added, so a failed write leaves no row in the list.
        /// </summary>
        private void AddRecipientButton_Click(object sender, EventArgs e)
        {
            Recipient recipient = new Recipient(_swDebugLogFile);

            RecipientDetails recipientDetails = new RecipientDetails(
                                                                _languageStrings, GeneralTranslate,
                                                                recipient, this);
            while (true)
            {
                if (recipientDetails.ShowDialog(this) == System.Windows.Forms.DialogResult.Cancel)
                    break;
                if (RecipientNameUnique(recipientDetails.RecipientNameTextBox.Text, RecipientsListView.Items.Count))
                {
                    if (!recipient.DBWriteEncrypted(false))
                    {
                        MessageBoxDBWriteError();
                        break;
                    }
                    ListViewItem listViewItem = SetRecipientListViewItem(recipient);
                    listViewItem.Tag = recipient;
                    RecipientsListView.Items.Add(listViewItem);
                    break;
                }
                MessageBox.Show(TranslateRecipientsTab("RecipientNameAlreadyInUse") + Environment.NewLine + recipientDetails.RecipientNameTextBox.Text,
                                TranslateRecipientsTab("AddRecipient"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }

            recipientDetails.Dispose();
            UpdateRecipientControlsStatus();
        }

        /// <summary>
        /// Add is limited by maxRecipients; the edit, delete and test-to-selected buttons need
        /// exactly one selected row, and test-to-all needs at least one row.
        /// </summary>
        private void UpdateRecipientControlsStatus()
        {
            AddRecipientButton.Enabled = RecipientsListView.Items.Count < maxRecipients;
            EditRecipientButton.Enabled = RecipientsListView.SelectedIndices.Count == 1;
            DeleteRecipientButton.Enabled = RecipientsListView.SelectedIndices.Count == 1;
            SendTestToSelectedButton.Enabled = RecipientsListView.SelectedIndices.Count == 1;
            SendTestToAllButton.Enabled = RecipientsListView.Items.Count > 0;
        }

        private void RecipientsListView_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateRecipientControlsStatus();
        }

        /// <summary>
        /// Compares the new name with column 0 (the recipient name) of every row except
        /// CurrentIndex, ignoring case.
        /// </summary>
        private bool RecipientNameUnique(String NewRecipientName, int CurrentIndex)
        {
            for (int i = 0; i < RecipientsListView.Items.Count; i++)
            {
                if (i != CurrentIndex && NewRecipientName.Equals(RecipientsListView.Items[i].SubItems[0].Text, StringComparison.InvariantCultureIgnoreCase))
                    return false;
            }
            return true;
        }

        private void EditRecipientButton_Click(object sender, EventArgs e)
        {
            EditRecipient();
        }

        /// <summary>
        /// The dialog is given the Recipient held in the row's Tag itself, not a copy as EditUser
        /// uses. DBWriteEncrypted is called with true here and with false in
        /// AddRecipientButton_Click. On success the row is rebuilt from the recipient and put back
        /// at the same index.
        /// </summary>
        private void EditRecipient()
        {
            if (RecipientsListView.SelectedIndices.Count != 1)
            {
                return;
            }
            int recipientIndex = RecipientsListView.SelectedIndices[0];
            ListViewItem listViewItem = RecipientsListView.Items[recipientIndex];

            Recipient recipient = (Recipient)listViewItem.Tag;

            RecipientDetails recipientDetails = new RecipientDetails(
                                                                _languageStrings, GeneralTranslate,
                                                                recipient, this);

            while (true)
            {
                if (recipientDetails.ShowDialog(this) == System.Windows.Forms.DialogResult.Cancel)
                    break;
                if (RecipientNameUnique(recipient.RecipientName, recipientIndex))
                {
                    if (!recipient.DBWriteEncrypted(true))
                    {
                        MessageBoxDBWriteError();
                        break;
                    }
                    listViewItem = SetRecipientListViewItem(recipient);
                    listViewItem.Tag = recipient;
                    RecipientsListView.Items[recipientIndex] = listViewItem;
                    break;
                }
                MessageBox.Show(TranslateRecipientsTab("RecipientNameAlreadyInUse") + Environment.NewLine + recipient.RecipientName, TranslateRecipientsTab("EditRecipientDetails"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }

            recipientDetails.Dispose();
        }

        /// <summary>
        /// The subitem order here sets the column order that RecipientNameUnique (index 0) and
        /// ExportRecipientList (by column index) rely on, so it must match the columns of
        /// RecipientsListView.
        /// </summary>
        private ListViewItem SetRecipientListViewItem(Recipient recipient)
        {
            return new ListViewItem(new String[] {recipient.RecipientName, 
                                                  ToYesNoString(recipient.RecipientEnabled),
                                                  ToYesNoString(recipient.SendAlerts),
                                                  ToYesNoString(recipient.SendWarnings),
                                                  ToYesNoString(recipient.SendFaults),
                                                  ToYesNoString(recipient.SendSMS),
                                                  ToYesNoString(recipient.SendEMail),
                                                  ToYesNoString(recipient.TimeControl),
                                                  recipient.JobDescription,
                                                  recipient.MobilePhoneNumber,
                                                  recipient.EMailAddress,
                                                  recipient.Notes});
        }

        private String ToYesNoString(Boolean Value)
        {
            if (Value == false)
                return GeneralTranslate("No");
            else
                return GeneralTranslate("Yes");
        }

        /// <summary>
        /// The recipient is removed from the encrypted database first, and its row is removed only
        /// when that works, so the list and the database stay the same.
        /// </summary>
        private void DeleteRecipientButton_Click(object sender, EventArgs e)
        {
            if (RecipientsListView.SelectedIndices.Count != 1)
                return;
            int recipientIndex = RecipientsListView.SelectedIndices[0];
            Recipient recipient = (Recipient)RecipientsListView.Items[recipientIndex].Tag;
            if (MessageBox.Show(recipient.RecipientName + Environment.NewLine + GeneralTranslate("AreYouSure"), TranslateRecipientsTab("DeleteRecipient"), MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == System.Windows.Forms.DialogResult.No)
            {
                return;
            }
            if (!recipient.DBDeleteEncryptedRecipientDetails(settingsEncryptedDBPath))
            {
                MessageBoxDBDeleteError();
                return;
            }

            RecipientsListView.Items.RemoveAt(recipientIndex);
            UpdateRecipientControlsStatus();
        }

        private void RecipientsListView_DoubleClick(object sender, EventArgs e)
        {
            EditRecipient();
        }

        private void EditSMSServiceProviderButton_Click(object sender, EventArgs e)
        {
            // If the provider picked in the combo box has not been saved yet, Yes saves it (which
            // also switches the sender to it), No edits the provider already in use, and Cancel
            // stops without editing.
            if (SMSServiceProvider.ProviderName != SMSServiceProviderComboBox.Text)
            {
                switch (MessageBox.Show(TranslateSettingsTab("SMSServiceProviderSelectionHasNotBeenSaved") + Environment.NewLine + TranslateSettingsTab("DoYouWantToSaveTheSettingsNow"),
                                        TranslateSettingsTab("EditSMSServiceProvider"), MessageBoxButtons.YesNoCancel, MessageBoxIcon.Information))
                {
                    case System.Windows.Forms.DialogResult.Yes:
                        SaveSettings();
                        break;
                    case System.Windows.Forms.DialogResult.Cancel:
                        return;
                }
            }

            SMSServiceProvider.EditDetails(_languageStrings, this);
            // Tells the SMS sender that its settings may have changed after the provider details
            // were edited.
            sMSSender.EnableSettingsChanged();
        }

        private void EditEmailServerDetailsButton_Click(object sender, EventArgs e)
        {
            EditEMailServerDetails();
            // The TextMagic e-mail provider sends its SMSs through this server, so both senders are told.
            eMailSender.EnableSettingsChanged();
            sMSSender.EnableSettingsChanged();
        }

        /// <summary>
        /// Stores the server details after an accepted dialog; an empty FromMailboxAddress is taken
        /// to mean no server, and its stored details are deleted instead.
        /// </summary>
        private void EditEMailServerDetails()
        {
            using EMailServerDetails eMailServerDetails = new EMailServerDetails(_languageStrings, eMailServer, this);

            if (eMailServerDetails.ShowDialog(this) == System.Windows.Forms.DialogResult.Cancel)
            {
                return;
            }
            if (eMailServer.FromMailboxAddress != "")
            {
                if (!eMailServer.DBWriteEncrypted())
                {
                    MessageBoxDBWriteError();
                    return;
                }
            }
            else if (!eMailServer.DBDeleteEncrypted())
            {
                MessageBoxDBWriteError();
                return;
            }
        }

        private void SaveSettingsButton_Click(object sender, EventArgs e)
        {
            SaveSettings();
        }

        /// <summary>
        /// Copies the settings controls into miscSettings, switches the SMS provider, writes the
        /// XML, and then makes the per-user Windows Run registry entry match AutoStartProgram. The
        /// language is only reloaded when its name has changed.
        /// </summary>
        private void SaveSettings()
        {
            miscSettings.AutoStartProgram = AutoStartProgramOnStartupCheckBox.Checked;
            miscSettings.AutoStartMinimised = StartMinimisedOnAutoStartCheckBox.Checked;
            if (miscSettings.LanguageName != LanguageComboBox.Text)
            {
                miscSettings.LanguageName = LanguageComboBox.Text;
                SetLanguageFromDBName();
            }
            _readLanguageName = miscSettings.LanguageName;
            miscSettings.MessageBTDLocation = MessageBTDLocationTextBox.Text;
            miscSettings.MessageExtraText = MessageExtraTextTextBox.Text;
            // The time combo boxes hold numeric text; for example, hours "07" and minutes "30"
            // give 07:30:00.
            miscSettings.TimeControlFrom = new TimeSpan((Int32.Parse(TimeControlFromHoursComboBox.Text)), (Int32.Parse(TimeControlFromMinutesComboBox.Text)), 0);
            miscSettings.TimeControlUntil = new TimeSpan((Int32.Parse(TimeControlUntilHoursComboBox.Text)), (Int32.Parse(TimeControlUntilMinutesComboBox.Text)), 0);

            SMSServiceProvider = (SMSBase)SMSServiceProviderComboBox.SelectedItem;
            miscSettings.SMSServiceProviderName = SMSServiceProvider.ProviderName;
            sMSSender.ChangeSMSProvider(SMSServiceProvider);

            if (!WriteMiscSettingsXML())
            {
                MessageBoxDBWriteError();
            }

            object runValue;
            using RegistryKey rk = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true);
            // The Run value is named EnglishWelveRen and holds the executable path. It is only
            // rewritten when it is missing or points elsewhere, and it is deleted when auto-start
            // is off.
            runValue = rk.GetValue(EnglishWelveRen);
            if (miscSettings.AutoStartProgram)
            {
                string name = Application.ExecutablePath;
                if ((runValue == null) || (runValue.ToString() != name))
                    rk.SetValue(EnglishWelveRen, name);
            }
            else
            {
                if (runValue != null)
                    rk.DeleteValue(EnglishWelveRen, false);
            }

            // Refreshes the Save button now that miscSettings matches the controls.
            MiscSettingsUpdateStatus();

        }

        /// <summary>
        /// Makes AutoStartProgram agree with the registry: if the Run value exists the setting
        /// becomes true, and if it is missing the setting becomes false, whatever was stored
        /// before.
        /// </summary>
        private void CheckAutoStart()
        {
            using RegistryKey rk = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true);
            object runValue = rk.GetValue(EnglishWelveRen);
            if (miscSettings.AutoStartProgram)
            {
                if (runValue == null)
                {
                    miscSettings.AutoStartProgram = false;
                }
            }
            else
            {
                if (runValue != null)
                {
                    miscSettings.AutoStartProgram = true;
                }
            }
        }

        private void AutoStartProgramOnStartupCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // The start-minimised option only has meaning when auto-start is on, so its check box
            // is only enabled then.
            StartMinimisedOnAutoStartCheckBox.Enabled = AutoStartProgramOnStartupCheckBox.Checked;

            MiscSettingsUpdateStatus();
        }

        private void MiscSettingsUpdateStatus()
        {
            SaveSettingsButton.Enabled = MiscSettingsChanged();
        }

        private void MainTabControl_Leave(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Runs when the user leaves the settings tab. If there are unsaved changes and the user
        /// answers No, the validation is not cancelled; instead the timer switches back to the
        /// settings tab once the form is idle. If the user answers Yes,
        /// SetMiscSettingsControlsMiscTab is called before the tab is left.
        /// </summary>
        private void SettingsTabPageValidating(Object Sender, CancelEventArgs e)
            {
            if (MiscSettingsChanged())
            {
                if (MessageBox.Show(null, TranslateSettingsTab("SettingsHaveNotBeenSaved") + Environment.NewLine + TranslateSettingsTab("ContinuingWillLoseChanges") + Environment.NewLine +
                                    GeneralTranslate("AreYouSure"), GeneralTranslate("CancelEditDetails"), MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == System.Windows.Forms.DialogResult.No)
                {
                    // stay on settings tab by trying to switch back when idle
                    MiscTabLeaveTimer.Enabled = true;
                    return;
                }
                SetMiscSettingsControlsMiscTab();
            }
        }

        private void MainTabControl_SelectedIndexChanged(object sender, EventArgs e)
        {
            MainTabControl.SelectedTab.Focus();
            // CausesValidation is set so that leaving the newly selected tab raises its Validating
            // event.
            MainTabControl.SelectedTab.CausesValidation = true;
        }

        private void MiscTabLeaveTimer_Tick(object sender, EventArgs e)
        {
            MiscTabLeaveTimer.Enabled = false;
            // Under Mono the box shown from Validating eats the tab control's mouse-up, so it keeps the
            // mouse capture; release it, or the next click goes to the tab control and asks again.
            MainTabControl.Capture = false;
            // The settings tab is selected again and given focus.
            MainTabControl.SelectedTab = SettingsTabPage;
            SettingsTabPage.Focus();
        }

        /// <summary>
        /// The value is always copied into miscSettings, but while programChange is set (the code
        /// is filling in the controls) nothing is written to disk.
        /// </summary>
        private void PopupMessageOnFaultCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            miscSettings.PopupOnFault = PopupMessageOnFaultCheckBox.Checked;
            if (programChange)
            {
                return;
            }
            if (!WriteMiscSettingsXML())
            {
                MessageBoxDBWriteError();
                return;
            }
        }

        /// <summary>
        /// Both senders are notified before the XML is written, so they use the new stop state even
        /// if the write fails; while programChange is set, neither happens.
        /// </summary>
        private void StopAllMessagesCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            miscSettings.StopAllMessages = StopAllMessagesCheckBox.Checked;
            if (programChange)
            {
                return;
            }
            eMailSender.EnableSettingsChanged();
            sMSSender.EnableSettingsChanged();
            if (!WriteMiscSettingsXML())
            {
                MessageBoxDBWriteError();
                return;
            }
        }

        /// <summary>
        /// Only the SMS sender is notified of this setting, before the XML write.
        /// </summary>
        private void StopAllSMSMessagesCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            miscSettings.StopAllSMSMessages = StopAllSMSMessagesCheckBox.Checked;
            if (programChange)
            {
                return;
            }
            sMSSender.EnableSettingsChanged();
            if (!WriteMiscSettingsXML())
            {
                MessageBoxDBWriteError();
                return;
            }
        }

        /// <summary>
        /// Only the e-mail sender is notified of this setting, before the XML write.
        /// </summary>
        private void StopAllEMailMessagesCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            miscSettings.StopAllEMailMessages = StopAllEMailMessagesCheckBox.Checked;
            if (programChange)
            {
                return;
            }
            eMailSender.EnableSettingsChanged();
            if (!WriteMiscSettingsXML())
            {
                MessageBoxDBWriteError();
                return;
            }
        }
    }
}
