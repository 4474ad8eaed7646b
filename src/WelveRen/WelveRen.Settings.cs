using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using BRATEVEL.BTD.AnyClient;
using BRATEVEL.BTD.Common;
using BRATEVEL.XMLClientSettings;

namespace WelveRen
{
    public partial class WelveRen : Form, IFormAlignment, IMessageActions
    {
        #region Settings file

        /// <summary>
        /// Reads the plain-text XML settings: misc settings, the System user (first) and the other
        /// users into the list, and the LWServer's network settings and previous hosts.
        /// </summary>
        private bool ReadSettingsXML()
        {
            List<User> users = new List<User>();
            ClientNetworkSettings networkSettings = _lWServer.NetworkSettings;
            try
            {
                new XMLSettingsPlainText(_extraFilesPath, null).Read(ref miscSettings, ref users, ref networkSettings, _lWServer.PreviousHosts, out bool xMLFileMissing);
            }
            catch (Exception ex)
            {
                _swDebugLogFile.Write("Exception" + DuringReadPlainTextMessage, ex, GenericLogFile._ERROR_LOGGING);
                InitialisationErrorReadingDBCorrupt();
                return false;
            }
            _lWServer.NetworkSettings = networkSettings;
            _readLanguageName = miscSettings.LanguageName;
            systemUser = users[0];
            foreach (User user in users.Skip(1))
            {
                UsersListView.Items.Add(new ListViewItem(new string[] { user.UserName })).Tag = user;
            }
            foreach (SMSBase sms in SMSServiceProviderComboBox.Items)
            {
                if (sms.ProviderName == miscSettings.SMSServiceProviderName)
                    SMSServiceProvider = sms;
            }
            return true;
        }

        /// <summary>
        /// The file is always written whole: the System user, then the list's users.
        /// </summary>
        private bool WriteSettingsXML()
        {
            List<User> users = new List<User> { systemUser };
            foreach (ListViewItem item in UsersListView.Items)
            {
                users.Add((User)item.Tag);
            }
            try
            {
                new XMLSettingsPlainText(_extraFilesPath, null).Write(miscSettings, users, _lWServer.NetworkSettings, _lWServer.PreviousHosts);
            }
            catch (Exception ex)
            {
                _swDebugLogFile.Write("Exception during Write plain text settings file", ex, GenericLogFile._ERROR_LOGGING);
                return false;
            }
            return true;
        }

        private bool WriteUsersDetailsXML()
        {
            return WriteSettingsXML();
        }

        private bool WriteMiscSettingsXML()
        {
            return WriteSettingsXML();
        }

        /// <summary>
        /// Handed to the LWServer, which calls it from its own thread when the hosts change: the file
        /// is written on the UI thread.
        /// </summary>
        private bool WriteXMLNetworkSettings()
        {
            if (InvokeRequired)
                return (bool)Invoke(new Func<bool>(WriteXMLNetworkSettings));
            return WriteSettingsXML();
        }

        private void SetDefaultMiscSettings()
        {
            miscSettings.BTDModelName = "";
            miscSettings.PopupOnFault = true;
            miscSettings.StopAllMessages = false;
            miscSettings.StopAllSMSMessages = false;
            miscSettings.StopAllEMailMessages = false;
            miscSettings.AutoStartProgram = false;
            miscSettings.AutoStartMinimised = false;
            miscSettings.LanguageName = "";
            miscSettings.MessageBTDLocation = "";
            miscSettings.MessageExtraText = "";
            // As LoadTimesComboBoxes selects.
            miscSettings.TimeControlFrom = new TimeSpan(21, 0, 0);
            miscSettings.TimeControlUntil = new TimeSpan(8, 0, 0);
            miscSettings.SMSServiceProviderName = "";
        }

        /// <summary>
        /// A SettingsPlainText.db from an older version, where no XML file exists yet, is read and
        /// written out as the XML file. The old file stays where it is.
        /// </summary>
        private void MigratePlainTextSettingsDB()
        {
            if (File.Exists(settingsPlainTextXMLPath) || !File.Exists(settingsPlainTextDBPath))
                return;
            if (!DBReadPlainText() || !WriteUsersDetailsXML())
                _swDebugLogFile.Write("Migration of " + settingsPlainTextDBPath + " to " + settingsPlainTextXMLPath + " failed", GenericLogFile._ERROR_LOGGING);
            // ReadSettingsDatabase lists the users again from the XML file.
            UsersListView.Items.Clear();
        }

        /// <summary>
        /// True when none of the texts kept in the settings file is null.
        /// </summary>
        private bool CheckNotNull()
        {
            return miscSettings.BTDModelName != null && miscSettings.LanguageName != null && miscSettings.MessageBTDLocation != null
                   && miscSettings.MessageExtraText != null && miscSettings.SMSServiceProviderName != null;
        }

        private void SetNotNull()
        {
            miscSettings.BTDModelName = miscSettings.BTDModelName ?? "";
            miscSettings.LanguageName = miscSettings.LanguageName ?? "";
            miscSettings.MessageBTDLocation = miscSettings.MessageBTDLocation ?? "";
            miscSettings.MessageExtraText = miscSettings.MessageExtraText ?? "";
            miscSettings.SMSServiceProviderName = miscSettings.SMSServiceProviderName ?? "";
        }

        private void InitialisationError(string message, string operation)
        {
            _swDebugLogFile.Write("Initialisation error during " + operation + ": " + message, GenericLogFile._ERROR_LOGGING);
            MessageBox.Show(TranslateSettingsDB("InitialisationErrorDuring") + operation + Environment.NewLine + message + Environment.NewLine +
                            TranslateSettingsDB("ReferToSoftwareUserGuide") + Environment.NewLine + TranslateSettingsDB("UnableToContinue"),
                            TranslatedWelveRen, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        #endregion

        #region Passwords and the settings key

        /// <summary>
        /// This PC's password: a hash of the machine name and the user's name, the same on every
        /// start here and different on another PC. False when the machine name cannot be read.
        /// </summary>
        private static bool CheckValid(out string password)
        {
            password = "";
            try
            {
                using (SHA256 sha256 = SHA256.Create())
                {
                    password = Convert.ToBase64String(sha256.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName + "\\" + Environment.UserName)));
                }
            }
            catch (InvalidOperationException)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Opens the settings key with this PC's password. Where the System user's copy was not
        /// made on this PC (settings copied from another PC), an administrator logs in, which opens
        /// the key with their copy, and the System user is keyed again for this PC.
        /// </summary>
        private bool ReadEncryptionKey()
        {
            if (!CheckValid(out string password))
            {
                InitialisationError(TranslateSettingsDB("SoftwareHasNotBeenInstalledProperlyOnThisPC"), TranslateSettingsDB("InstallationCheck"));
                return false;
            }
            if (VerifyPassword(password, systemUser.PasswordHash))
            {
                encryptionKey = Encryption.DecryptEncryptionKey(systemUser.EncryptedEncryptionKey, password);
                return true;
            }
            MessageBox.Show(TranslateSettingsDB("SettingsDatabaseHasBeenCopiedFromAnotherPC") + Environment.NewLine + TranslateSettingsDB("LoginToConfigureSettingsDatabaseForThisPC"),
                            TranslateSettingsDB("VerifySettingsDatabase"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            if (!AdminLoginNormal(true))
            {
                InitialisationError(TranslateSettingsDB("UnableToConfigureDatabaseForThisPC"), TranslateSettingsDB("VerifySettingsDatabase"));
                return false;
            }
            systemUser.PasswordHash = GeneratePasswordHash(password);
            systemUser.EncryptedEncryptionKey = Encryption.EncryptEncryptionKey(encryptionKey, password);
            if (!WriteUsersDetailsXML())
            {
                InitialisationError(TranslateSettingsDB("UnableToConfigureDatabaseForThisPC"), TranslateSettingsDB("VerifySettingsDatabase"));
                return false;
            }
            return true;
        }

        /// <summary>
        /// A random 16-byte salt followed by the PBKDF2 hash, as VerifyPassword reads it back.
        /// </summary>
        private static byte[] GeneratePasswordHash(string password)
        {
            byte[] salt = Encryption.RandomBytes(PWSaltLen);
            using (Rfc2898DeriveBytes pbkdf2 = new Rfc2898DeriveBytes(password, salt, 10000))
            {
                return salt.Concat(pbkdf2.GetBytes(PWHashLen)).ToArray();
            }
        }

        /// <summary>
        /// Activation codes are issued by the maker for each serial number with a key that stays
        /// with the maker and is not part of this build. Without it no code can be checked here, so
        /// none matches, an empty one included.
        /// </summary>
        private bool ActivationCodeMatch(string serialNumber, string code)
        {
            return false;
        }

        #endregion

        #region Settings tab

        private void StartMinimisedOnAutoStartCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            MiscSettingsUpdateStatus();
        }

        private void MessageBTDLocationTextBox_TextChanged(object sender, EventArgs e)
        {
            MiscSettingsUpdateStatus();
        }

        private void MessageExtraTextTextBox_TextChanged(object sender, EventArgs e)
        {
            MiscSettingsUpdateStatus();
        }

        private void TimeControlFromHoursComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            MiscSettingsUpdateStatus();
        }

        private void TimeControlFromMinutesComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            MiscSettingsUpdateStatus();
        }

        private void TimeControlUntilHoursComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            MiscSettingsUpdateStatus();
        }

        private void TimeControlUntilMinutesComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            MiscSettingsUpdateStatus();
        }

        private void SMSServiceProviderComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            MiscSettingsUpdateStatus();
        }

        // Read by the senders from their own threads.
        public string MessageBTDLocation => miscSettings.MessageBTDLocation;
        public string MessageExtraText => miscSettings.MessageExtraText;
        public bool StopAllMessages => miscSettings.StopAllMessages;
        public bool StopAllSMSMessages => miscSettings.StopAllSMSMessages;
        public bool StopAllEMailMessages => miscSettings.StopAllEMailMessages;

        #endregion

        #region Detector model

        /// <summary>
        /// Sets the model named in the settings file. A file from before the model was kept names
        /// none: those detectors are BTD-200s, and the name is written to the file. An unknown name
        /// fails.
        /// </summary>
        private bool CheckAndSetBTDModel()
        {
            if (miscSettings.BTDModelName == "")
            {
                ChangeBTDModel(BTDModel.SensorModels.BTD200);
                return true;
            }
            foreach (BTDModel.SensorModels model in new[] { BTDModel.SensorModels.BTD200, BTDModel.SensorModels.BTD300 })
            {
                BTDModel.SetBTDModel(model);
                if (BTDModel.ModelName == miscSettings.BTDModelName)
                    return true;
            }
            BTDModel.SetBTDModel(BTDModel.SensorModels.NotSet);
            _swDebugLogFile.Write("Unknown BTD model " + miscSettings.BTDModelName + DuringReadPlainTextMessage, GenericLogFile._ERROR_LOGGING);
            InitialisationErrorReadingDBCorrupt();
            return false;
        }

        private void ChangeBTDModel(BTDModel.SensorModels model)
        {
            BTDModel.SetBTDModel(model);
            miscSettings.BTDModelName = BTDModel.ModelName;
            SetMiscSettingsControlsMainDialog();
            if (!WriteMiscSettingsXML())
                MessageBoxDBWriteError();
        }

        private void SetBTDType200ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ChangeBTDModel(BTDModel.SensorModels.BTD200);
        }

        private void SetBTDType300ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ChangeBTDModel(BTDModel.SensorModels.BTD300);
        }

        #endregion

        /// <summary>
        /// The texts of the recipient and user dialogs, under the DetailsDialog prefix they share.
        /// </summary>
        private void DetailsDialogAddDefaultTranslations()
        {
            languageTagPrefix = "LWM_DetailsDialog_";
            AddDefaultTranslation("RecipientDetails", "Dialog caption", "Recipient Details");
            AddDefaultTranslation("RecipientName", "Details dialog", "Name");
            AddDefaultTranslation("RecipientEnabled", "Details dialog", "Enabled");
            AddDefaultTranslation("SendAlerts", "Details dialog", "Send alerts");
            AddDefaultTranslation("SendWarnings", "Details dialog", "Send warnings");
            AddDefaultTranslation("SendFaults", "Details dialog", "Send faults");
            AddDefaultTranslation("SendSMS", "Details dialog", "Send SMS");
            AddDefaultTranslation("SendEMail", "Details dialog", "Send EMail");
            AddDefaultTranslation("TimeControl", "Details dialog", "Time control");
            AddDefaultTranslation("JobDescription", "Details dialog", "Job description");
            AddDefaultTranslation("MobilePhoneNumber", "Details dialog", "Mobile phone number");
            AddDefaultTranslation("EMailAddress", "Details dialog", "EMail address");
            AddDefaultTranslation("Notes", "Details dialog", "Notes");
            AddDefaultTranslation("NewPassword", "Details dialog", "New password");
            AddDefaultTranslation("ConfirmPassword", "Details dialog", "Confirm password");
            AddDefaultTranslation("PasswordHint", "Details dialog", "Hint");
            AddDefaultTranslation("EnterAUserName", "Details dialog message", "Enter a user name");
            AddDefaultTranslation("PasswordsDoNotMatch", "Details dialog message", "The passwords do not match");
            AddDefaultTranslation("PasswordTooShort", "SPACES! Details dialog message. Followed by a number", "The password is too short. Minimum length: ");
            AddDefaultTranslation("PasswordTooLong", "SPACES! Details dialog message. Followed by a number", "The password is too long. Maximum length: ");
        }
    }
}
