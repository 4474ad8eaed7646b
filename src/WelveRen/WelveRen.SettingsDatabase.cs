/*
 * Loads, creates and rewrites the form's two SQLite settings files, and copies the loaded values
 * into the dialog's controls. The encrypted file holds a header row, the activation code
 * (encrypted with encryptionKey), recipients, SMS provider and mail server tables. The plain text
 * file holds a header, the users and one row of miscellaneous settings. Each top-level database
 * method opens its own connection from SetupEncryptedDatabase or SetupPlainTextDatabase and passes
 * a single SQLiteCommand through helper steps that reuse it one after another. The control setup
 * methods then move miscSettings into the controls, and MiscSettingsChanged compares the controls
 * against it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Data.SQLite;
using System.Data;
using Microsoft.Win32;
using System.Globalization;
using BRATEVEL.BTD.AnyClient;
using BRATEVEL.BTD.Common;
using BRATEVEL.XMLClientSettings;
using System.Security.Cryptography;
using MimeKit;
using MailKit.Net.Smtp;

namespace WelveRen
{
    public partial class WelveRen : Form, IFormAlignment, IMessageActions
    {
        #region Activation stuff

        /// <summary>
        /// Sets miscSettings.LanguageName from StartupLanguageName, matched case-insensitively
        /// through ToUpper. The words "CurrentUICulture" or "CurrentCulture" take the native name
        /// of that culture up to its first '('. For example "English (United Kingdom)" splits into
        /// "English " and "United Kingdom)", and the trimmed first part "English" is kept. Any
        /// other value is copied unchanged.
        /// </summary>
        private void SelectStartupLanguage()
        {
            
            if (StartupLanguageName.ToUpper()== "CurrentUICulture".ToUpper())
            {
                string[] lng = System.Globalization.CultureInfo.CurrentUICulture.NativeName.Trim().Split('(');
                miscSettings.LanguageName = lng[0].Trim();
            }
            else if (StartupLanguageName.ToUpper() == "CurrentCulture".ToUpper())
            {
                string[] lng = System.Globalization.CultureInfo.CurrentCulture.NativeName.Trim().Split('(');
                miscSettings.LanguageName = lng[0].Trim();
            }
            else
                miscSettings.LanguageName = StartupLanguageName;
        }

        #endregion
        #region Database functions

        #region Database functions Encrypted

        /// <summary>
        /// Builds a new, unopened connection to the encrypted settings file. Callers open it, and
        /// they close it in their finally blocks.
        /// </summary>
        public static SQLiteConnection SetupEncryptedDatabase()
        {
            return new SQLiteConnection("Data Source=" + settingsEncryptedDBPath + ";Version=3;");
        }

        /// <summary>
        /// Creates a new encrypted settings file holding the header, licence, recipients and mail
        /// server tables. Returns false without touching the file if it already exists. Also
        /// returns false after logging any exception thrown while creating tables.
        /// </summary>
        private bool DBCreateEncrypted()
        {
            if (File.Exists(settingsEncryptedDBPath))
            {
                _swDebugLogFile.Write("Settings File already exists: " + settingsEncryptedDBPath + Environment.NewLine
                                                                        + "During Create Empty Settings Files", GenericLogFile._ERROR_LOGGING);
                return false;
            }
            SQLiteConnection sQConn = SetupEncryptedDatabase();
            SQLiteCommand sQCmd = sQConn.CreateCommand();
            try
            {
                sQConn.Open();
                // All create steps share one command with no transaction. Tables written before an
                // exception stay in the file, and the existence check above then refuses a second
                // create.
                DBCreateEncryptedHeader(sQCmd);
                DBCreateEncryptedLicenceInfo(sQCmd);
                new Recipient(_swDebugLogFile).DBCreateEncryptedRecipients(sQCmd);
                eMailServer.DBCreateEncryptedEMailServer(sQCmd);
            }
            catch (SQLiteException ex)
            {
                _swDebugLogFile.Write("SQlite Exception " + ex.ErrorCode.ToString(), ex, GenericLogFile._ERROR_LOGGING);
                return false;
            }
            catch (Exception ex)
            {
                _swDebugLogFile.Write("Generic Exception", ex, GenericLogFile._ERROR_LOGGING);
                return false;
            }
            finally
            {
                //Ensure disposal if something goes wrong
                sQCmd.Dispose();
                sQConn.Close();
                // Forces a collection after close, so connection and command objects no longer
                // referenced are reclaimed before the method returns.
                GC.Collect();
            }
            return true;
        }

        /// <summary>
        /// Writes the single header row that DBReadEncryptedHeader later requires: the magic
        /// number, the WelveRen module type and the encrypted file version.
        /// </summary>
        private void DBCreateEncryptedHeader(SQLiteCommand sQCmd)
        {
            sQCmd.CommandText = @"CREATE TABLE IF NOT EXISTS 
                                            [Header] (
                                            [FileMagic] INTEGER NOT NULL PRIMARY KEY,
                                            [FileType] INTEGER NOT NULL,
                                            [FileVersion] INTEGER NOT NULL);";
            sQCmd.ExecuteNonQuery();

            // The numbers are formatted with the invariant culture, so the SQL literals do not
            // depend on the user's regional settings.
            sQCmd.CommandText = "INSERT INTO [Header] ([FileMagic], [FileType], [FileVersion]) " +
                                                    "VALUES (" + dBBratevelFileMagicNumber.ToString(CultureInfo.InvariantCulture) + ", " +
                                                    ((int)ModuleInfo.SettingsModules.WelveRen).ToString(CultureInfo.InvariantCulture) + ", " +
                                                    dBFileVersionEncrypted.ToString(CultureInfo.InvariantCulture) + ");";
            sQCmd.ExecuteNonQuery();
        }

        private bool DBCreateEncryptedLicenceInfo(SQLiteCommand sQCmd)
        {
            // The flag is true where this code encrypts and false where it decrypts.
            Encryption encryption = new Encryption(encryptionKey, true);
            sQCmd.CommandText = @"CREATE TABLE IF NOT EXISTS 
                                            [LicenceInfo] (
                                                [ActivationCode] VARCHAR(30) NOT NULL
                                            );";
            sQCmd.ExecuteNonQuery();
            sQCmd.CommandText = "INSERT INTO [LicenceInfo] ([ActivationCode]) " +
                                                        "VALUES (@ActivationCode);";
            sQCmd.Parameters.Add("@ActivationCode", DbType.String).Value = encryption.EncryptString(ActivationCode);
            sQCmd.ExecuteNonQuery();

            return true;
        }

        /// <summary>
        /// Reads the whole encrypted settings file in a fixed order: header, licence, recipients,
        /// the five SMS providers, then the mail server. The first step that returns false shows
        /// the corrupt-database initialisation error and stops the read. SQLite, decryption and
        /// other exceptions show the read-error message instead. Recipients added to the list view
        /// before a later failure stay there.
        /// </summary>
        private bool DBReadEncrypted()
        {
            if (!File.Exists(settingsEncryptedDBPath))
            {
                _swDebugLogFile.Write("Encrypted Settings database file not found: " + settingsEncryptedDBPath, GenericLogFile._ERROR_LOGGING);
                InitialisationError(TranslateSettingsDB("SettingsDatabaseFileNotFound"), TranslateSettingsDB("ReadingSettingsDatabase"));
                return false;
            }
            SQLiteConnection sQConn = SetupEncryptedDatabase();
            SQLiteCommand sQCmd = sQConn.CreateCommand();
            try
            {
                sQConn.Open();
                if (!DBReadEncryptedHeader(sQCmd))
                {
                    InitialisationErrorReadingDBCorrupt();
                    return false;
                }
                if (!DBReadEncryptedLicenceInfo(sQCmd))
                {
                    InitialisationErrorReadingDBCorrupt();
                    return false;
                }
                if (!DBReadEncryptedRecipients(sQCmd))
                {
                    InitialisationErrorReadingDBCorrupt();
                    return false;
                }
                if (!sMSTwilio.DBReadEncrypted(sQCmd))
                {
                    InitialisationErrorReadingDBCorrupt();
                    return false;
                }
                if (!sMSIntelliSMS.DBReadEncrypted(sQCmd))
                {
                    InitialisationErrorReadingDBCorrupt();
                    return false;
                }
                if (!sMSVonage.DBReadEncrypted(sQCmd))
                {
                    InitialisationErrorReadingDBCorrupt();
                    return false;
                }
                if (!sMSTextMagicApi.DBReadEncrypted(sQCmd))
                {
                    InitialisationErrorReadingDBCorrupt();
                    return false;
                }
                if (!sMSTextMagicEMail.DBReadEncrypted(sQCmd))
                {
                    InitialisationErrorReadingDBCorrupt();
                    return false;
                }
                if (!eMailServer.DBReadEncrypted(sQCmd))
                {
                    InitialisationErrorReadingDBCorrupt();
                    return false;
                }
            }
            catch (SQLiteException ex)
            {
                _swDebugLogFile.Write("SQlite Exception during Read encrypted settings file " + ex.ErrorCode.ToString(), ex, GenericLogFile._ERROR_LOGGING);
                InitialisationError(TranslateSettingsDB("SettingsDatabaseReadError"), TranslateSettingsDB("ReadingSettingsDatabase"));
                return false;
            }
            catch (CryptographicException ex)
            {
                _swDebugLogFile.Write("Decryption error during Read encrypted settings file", ex, GenericLogFile._ERROR_LOGGING);
                InitialisationError(TranslateSettingsDB("SettingsDatabaseReadError"), TranslateSettingsDB("ReadingSettingsDatabase"));
                return false;
            }
            catch (Exception ex)
            {
                _swDebugLogFile.Write("Generic Exception during Read encrypted settings file " , ex, GenericLogFile._ERROR_LOGGING);
                InitialisationError(TranslateSettingsDB("SettingsDatabaseReadError"), TranslateSettingsDB("ReadingSettingsDatabase"));
                return false;
            }
            finally
            {
                //Ensure disposal if something goes wrong
                sQCmd.Dispose();
                sQConn.Close();
                GC.Collect();
            }
            return true;
        }

        /// <summary>
        /// Checks that the Header table has exactly one row, with the expected magic number,
        /// WelveRen file type and encrypted version. Zero rows or a second row both return false.
        /// </summary>
        private bool DBReadEncryptedHeader(SQLiteCommand SQCmd)
        {
            SQCmd.CommandText = @"SELECT
                                        [FileMagic],
                                        [FileType],
                                        [FileVersion]
                                        FROM [Header];";
            SQLiteDataReader reader = SQCmd.ExecuteReader();
            UInt32 fileMagic;
            UInt32 fileType;
            UInt32 fileVersion;
            try
            {
                if (!reader.Read())
                {
                    _swDebugLogFile.Write("Settings Encrypted Database missing header row during Read encrypted settings file", GenericLogFile._ERROR_LOGGING);
                    return false;
                }
                // SQLite returns INTEGER columns as boxed Int64, so each value is unboxed to Int64
                // before it is narrowed to UInt32. Unboxing straight to UInt32 would throw
                // InvalidCastException.
                fileMagic = (UInt32)(Int64)reader["FileMagic"];
                fileType = (UInt32)(Int64)reader["FileType"];
                fileVersion = (UInt32)(Int64)reader["FileVersion"];
                if (reader.Read())
                {
                    _swDebugLogFile.Write("Settings Encrypted Database has extra header rows during Read encrypted settings file", GenericLogFile._ERROR_LOGGING);
                    return false;
                }
            }
            finally
            {
                // The reader is closed before the checks below. The shared command must have no
                // open reader when the next step reuses it.
                reader.Close();
            }
            if (fileMagic != dBBratevelFileMagicNumber)
            {
                _swDebugLogFile.Write("Settings Encrypted Database is not a Bratevel database file during Read encrypted settings file", GenericLogFile._ERROR_LOGGING);
                return false;
            }
            if (fileType != (UInt32)ModuleInfo.SettingsModules.WelveRen)
            {
                _swDebugLogFile.Write("Settings Encrypted Database wrong file type during Read encrypted settings file", GenericLogFile._ERROR_LOGGING);
                return false;
            }
            if (fileVersion != dBFileVersionEncrypted)
            {
                _swDebugLogFile.Write("Settings Encrypted Database unsupported file version during Read encrypted settings file", GenericLogFile._ERROR_LOGGING);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Reads the activation code and sets LicenceActivated by matching it against the
        /// upper-cased WelveRen serial number. A missing table or an empty table returns true and
        /// leaves ActivationCode and LicenceActivated unchanged. Only a second row fails, and by
        /// then the first row's values are already set.
        /// </summary>
        private bool DBReadEncryptedLicenceInfo(SQLiteCommand SQCmd)
        {
            Encryption en = new Encryption(encryptionKey, false);

            if (DBEncryptedTableExists(SQCmd, "LicenceInfo"))
            {
                //Perform read from database
                SQCmd.CommandText = @"SELECT * FROM [LicenceInfo];";
                SQLiteDataReader reader = SQCmd.ExecuteReader();
                try
                {
                    if (reader.Read())
                    {
                        // Any exception from decryption goes up to DBReadEncrypted, which reports
                        // it as a read error.
                        ActivationCode = en.DecryptString((string)reader["ActivationCode"]);
                        LicenceActivated = ActivationCodeMatch(ModuleInfo.ModuleInfos[(int)ModuleInfo.Modules.WelveRen].SerialNumber.ToUpper(), ActivationCode);
                        if (reader.Read())
                        {
                            _swDebugLogFile.Write("Settings Encrypted Database has extra LicenceInfo rows during Read encrypted settings file", GenericLogFile._ERROR_LOGGING);
                            return false;
                        }
                    }
                }
                finally
                {
                    reader.Close();
                }
            }
            return true;
        }
        

        /// <summary>
        /// Turns each Recipients row into a Recipient and appends a list view item for it, with the
        /// Recipient in Tag. RewriteEncryptedDBTables casts those tags back to Recipient. The list
        /// is not cleared here, so calling this twice adds each recipient twice. An empty table
        /// returns true with no items added.
        /// </summary>
        private bool DBReadEncryptedRecipients(SQLiteCommand SQCmd)
        {
            SQCmd.CommandText = @"SELECT * FROM [Recipients]
                                        [ORDER BY ID ASC];";
            SQLiteDataReader reader = SQCmd.ExecuteReader();
            try
            {
                while (reader.Read())
                {
                    Recipient recipient = new Recipient(_swDebugLogFile);
                    recipient.DBReadEncrypted(reader);
                    ListViewItem item = SetRecipientListViewItem(recipient);
                    item.Tag = recipient;
                    RecipientsListView.Items.Add(item);
                }
              }
            finally
            {
                reader.Close();
            }
            return true;
        }
        #endregion
        #region Database functions Encrypted as per SettingsDatabase.cs

        public static bool DBEncryptedTableExists(SQLiteCommand sQCmd, string TableName)
        {
            sQCmd.CommandText = "SELECT name FROM sqlite_master WHERE type='table' AND name=@TableName;";
            SQLiteParameter tableNameParameter = sQCmd.Parameters.AddWithValue("@TableName", TableName);
            SQLiteDataReader reader = sQCmd.ExecuteReader();
            try
            {
                return reader.Read();
            }
            finally
            {
                reader.Close();
                sQCmd.Parameters.Remove(tableNameParameter);
            }
        }

        /// <summary>
        /// Opens its own connection to ask whether a table exists. Any exception is logged and
        /// returns false, so false means either that the table is missing or that the file could
        /// not be read.
        /// </summary>
        public bool DBEncryptedTableExists(string TableName)
        {
            SQLiteConnection sQConn = SetupEncryptedDatabase();
            SQLiteCommand sQCmd = sQConn.CreateCommand();
            try
            {
                sQConn.Open();
                if (!DBEncryptedTableExists(sQCmd, TableName))
                {
                    return false;
                }
            }
            catch (SQLiteException ex)
            {
                _swDebugLogFile.Write("SQlite Exception " + ex.ErrorCode.ToString(), ex, GenericLogFile._ERROR_LOGGING);
                return false;
            }
            catch (Exception ex)
            {
                _swDebugLogFile.Write("Generic Exception", ex, GenericLogFile._ERROR_LOGGING);
                return false;
            }
            finally
            {
                //Ensure disposal if something goes wrong
                sQCmd.Dispose();
                sQConn.Close();
                GC.Collect();
            }
            return true;
        }

        #endregion
        #region Database functions as per SettingsDatabase.cs

        /// <summary>
        /// Writes every in-memory setting back to the encrypted file and stops at the first write
        /// that fails. Earlier writes stay in the file. Recipients and licence info are always
        /// written. Each SMS provider is written only if its table already exists, and each of
        /// those checks opens a separate connection. The mail server is written only when it has a
        /// sender address.
        /// </summary>
        private bool RewriteEncryptedDBTables()
        {
            for (int i = 0; i < RecipientsListView.Items.Count; i++)
            {
                if (!((Recipient)(RecipientsListView.Items[i].Tag)).DBWriteEncrypted(true))
                {
                    return false;
                }
            }
            if (!DBWriteEncryptedLicenceInfo())
            {
                return false;
            }
            if ((DBEncryptedTableExists(sMSTwilio.DBTableName)) && (!sMSTwilio.DBWriteEncrypted()))
            {
                return false;
            }
            if ((DBEncryptedTableExists(sMSIntelliSMS.DBTableName)) && (!sMSIntelliSMS.DBWriteEncrypted()))
            {
                return false;
            }
            if ((DBEncryptedTableExists(sMSVonage.DBTableName)) && (!sMSVonage.DBWriteEncrypted()))
            {
                return false;
            }
            if ((DBEncryptedTableExists(sMSTextMagicApi.DBTableName)) && (!sMSTextMagicApi.DBWriteEncrypted()))
            {
                return false;
            }
            if ((DBEncryptedTableExists(sMSTextMagicEMail.DBTableName)) && (!sMSTextMagicEMail.DBWriteEncrypted()))
            {
                return false;
            }
            if( (eMailServer.FromMailboxAddress != "")&& (!eMailServer.DBWriteEncrypted()))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Stores the current ActivationCode, encrypted, as the single LicenceInfo row, creating
        /// the table first if it is absent. SQLite and other exceptions are logged and return
        /// false.
        /// </summary>
        public bool DBWriteEncryptedLicenceInfo()
        {
            Encryption en = new Encryption(encryptionKey, true);
            SQLiteConnection sQConn;

            sQConn = SetupEncryptedDatabase();
            SQLiteCommand sQCmd = sQConn.CreateCommand();
            try
            {
                sQConn.Open();
                if (!DBEncryptedTableExists(sQCmd, "LicenceInfo"))
                {
                    // When the table is missing, the create step also inserts a row holding the
                    // current code. The count below is then 1, so the update path runs.
                    if (!DBCreateEncryptedLicenceInfo(sQCmd))
                    {
                        return false;
                    }
                }
                sQCmd.CommandText = "SELECT COUNT(*) FROM [LicenceInfo];";
                // COUNT(*) comes back as a boxed Int64. The UPDATE has no WHERE clause, so every
                // existing row gets the new code.
                if ((Int64)sQCmd.ExecuteScalar() != 0)
                {
                    //Update
                    sQCmd.CommandText = "UPDATE [LicenceInfo] SET " +
                                                "[ActivationCode] = @ActivationCode;";
                }
                else
                {
                    //Insert
                    sQCmd.CommandText = "INSERT INTO [LicenceInfo] ([ActivationCode]) " +
                                                                "VALUES (@ActivationCode);";
                }
                sQCmd.Parameters.Add("@ActivationCode", DbType.String).Value = en.EncryptString(ActivationCode);
                sQCmd.ExecuteNonQuery();
                sQConn.Close();
            }
            catch (SQLiteException ex)
            {
                _swDebugLogFile.Write("SQlite Exception " + ex.ErrorCode.ToString(), ex, GenericLogFile._ERROR_LOGGING);
                return false;
            }
            catch (Exception ex)
            {
                _swDebugLogFile.Write("Generic Exception", ex, GenericLogFile._ERROR_LOGGING);
                return false;
            }
            finally
            {
                //Ensure disposal if something goes wrong
                sQCmd.Dispose();
                sQConn.Close();
                GC.Collect();
            }
            return true;
        }


        #endregion
        #region Database functions Plain Text

        /// <summary>
        /// Builds a new, unopened connection to the plain text settings file.
        /// </summary>
        public static SQLiteConnection SetupPlainTextDatabase()
        {
            return new SQLiteConnection("Data Source=" + settingsPlainTextDBPath + ";Version=3;");
        }

        /// <summary>
        /// Reads the plain text settings in the order header, users, miscellaneous. Unlike the
        /// encrypted read, a failure here is only logged. No initialisation error is shown, and the
        /// caller gets false.
        /// </summary>
        private bool DBReadPlainText()
        {
            if (!File.Exists(settingsPlainTextDBPath))
            {
                _swDebugLogFile.Write("Settings database file not found: " + settingsPlainTextDBPath + "  during Read plain text settings file", GenericLogFile._ERROR_LOGGING);
                return false;
            }
            SQLiteConnection sQConn = SetupPlainTextDatabase();
            SQLiteCommand sQCmd = sQConn.CreateCommand();
            try
            {
                sQConn.Open();
                if (!DBReadPlainTextHeader(sQCmd))
                {
                    return false;
                }
                if (!DBReadPlainTextUsers(sQCmd))
                {
                    return false;
                }
                if (!DBReadPlainTextMisc(sQCmd))
                {
                    return false;
                }
            }
            catch (SQLiteException ex)
            {
                _swDebugLogFile.Write("SQlite Exception during Read plain text DB: " + ex.ErrorCode.ToString(), ex, GenericLogFile._ERROR_LOGGING);
                return false;
            }
            catch (Exception ex)
            {
                _swDebugLogFile.Write("Generic Exception", ex, GenericLogFile._ERROR_LOGGING);
                return false;
            }
            finally
            {
                //Ensure disposal if something goes wrong
                sQCmd.Dispose();
                sQConn.Close();
                GC.Collect();
            }
            return true;
        }

        /// <summary>
        /// Same single-row header check as DBReadEncryptedHeader, but against the plain text file's
        /// expected type and version.
        /// </summary>
        private bool DBReadPlainTextHeader(SQLiteCommand sQCmd)
        {
            sQCmd.CommandText = @"SELECT
                                        [FileMagic],
                                        [FileType],
                                        [FileVersion]
                                        FROM [Header];";
            SQLiteDataReader reader = sQCmd.ExecuteReader();
            UInt32 fileMagic;
            UInt32 fileType;
            UInt32 fileVersion;
            try
            {
                if (!reader.Read())
                {
                    _swDebugLogFile.Write("Settings plain text database missing header row during Read plain text settings file", GenericLogFile._ERROR_LOGGING);
                    return false;
                }
                fileMagic = (UInt32)(Int64)reader["FileMagic"];
                fileType = (UInt32)(Int64)reader["FileType"];
                fileVersion = (UInt32)(Int64)reader["FileVersion"];
                if (reader.Read())
                {
                    _swDebugLogFile.Write("Settings plain text database has extra header rows during Read plain text settings file", GenericLogFile._ERROR_LOGGING);
                    return false;
                }
            }
            finally
            {
                reader.Close();
            }
            if (fileMagic != dBBratevelFileMagicNumber)
            {
                _swDebugLogFile.Write("Settings plain text database is not a Bratevel database file during Read plain text settings file", GenericLogFile._ERROR_LOGGING);
                return false;
            }
            // The plain file must carry the Messenger type, not WelveRen. This keeps the two
            // settings files from being swapped.
            if (fileType != (UInt32)ModuleInfo.SettingsModules.Messenger)
            {
                _swDebugLogFile.Write("Settings plain text database wrong file type during Read plain text settings file", GenericLogFile._ERROR_LOGGING);
                return false;
            }
            if (fileVersion != dBFileVersionPlainText)
            {
                _swDebugLogFile.Write("Settings plain text database unsupported file version during Read plain text settings file", GenericLogFile._ERROR_LOGGING);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Requires at least one Users row, and the first row returned must be the user named
        /// exactly "System", compared case-sensitively. That user is kept in systemUser and is not
        /// listed. Each later row is appended to UsersListView with its User in Tag. Any row that
        /// fails to parse stops the read with false. Users already listed stay in the list.
        /// </summary>
        private bool DBReadPlainTextUsers(SQLiteCommand sQCmd)
        {
            sQCmd.CommandText = @"SELECT
                                        *
                                        FROM [Users]
                                        [ORDER BY ID ASC];";
            SQLiteDataReader reader = sQCmd.ExecuteReader();
            try
            {
                if (!reader.Read())
                {
                    _swDebugLogFile.Write("Settings plain text database has no entries during Read plain text settings file", GenericLogFile._ERROR_LOGGING);

                    return false;
                }
                User user = new User();
                if (!user.DBReadPlainTextUsers(reader))
                {
                    return false;
                }
                if (user.UserName != "System")
                {
                    _swDebugLogFile.Write("Database missing system user entry during Read plain text settings file", GenericLogFile._ERROR_LOGGING);
                    return false;
                }

                systemUser = user;

                while (reader.Read())
                {
                    User thisUser = new User();
                    if (!thisUser.DBReadPlainTextUsers(reader))
                    {
                        return false;
                    }
                    UsersListView.Items.Add(new ListViewItem(new string[] { thisUser.UserName })).Tag = thisUser;
                }
            }
            finally
            {
                reader.Close();
            }
            return true;
        }

        /// <summary>
        /// Copies the single Miscellaneous row into miscSettings and returns false if the row is
        /// missing or a second row exists. Values copied before a later failure stay in
        /// miscSettings.
        /// </summary>
        private bool DBReadPlainTextMisc(SQLiteCommand sQCmd)
        {
            sQCmd.CommandText = @"SELECT
                                        *
                                        FROM [Miscellaneous];";
            SQLiteDataReader reader = sQCmd.ExecuteReader();
            try
            {
                if (!reader.Read())
                {
                    _swDebugLogFile.Write("Settings plain text database missing miscellaneous row during Read plain text settings file", GenericLogFile._ERROR_LOGGING);
                    return false;
                }
                miscSettings.PopupOnFault = (bool)reader["PopupOnFault"];
                miscSettings.StopAllMessages = (bool)reader["StopAllMessages"];
                miscSettings.StopAllSMSMessages = (bool)reader["StopAllSMSMessages"];
                miscSettings.StopAllEMailMessages = (bool)reader["StopAllEMailMessages"];
                miscSettings.AutoStartProgram = (bool)reader["AutoStartProgram"];
                miscSettings.AutoStartMinimised = (bool)reader["AutoStartMinimised"];
                miscSettings.LanguageName = (string)reader["Language"];
                miscSettings.MessageBTDLocation = (string)reader["MessageBTDLocation"];
                miscSettings.MessageExtraText = (string)reader["MessageExtraText"];
                // Only the time of day is kept from each stored date and time. A value whose time
                // part is 07:30:00 becomes a TimeSpan of 07:30:00, and the date part is dropped.
                DateTime dt = reader.GetDateTime(reader.GetOrdinal("TimeControlFrom"));
                miscSettings.TimeControlFrom = new TimeSpan(dt.Hour, dt.Minute, dt.Second);
                dt = reader.GetDateTime(reader.GetOrdinal("TimeControlUntil"));
                miscSettings.TimeControlUntil = new TimeSpan(dt.Hour, dt.Minute, dt.Second);
                // The ordinal is also stored in the SMSServiceProviderOrdinal field, so it can be
                // used beyond this method.
                SMSServiceProviderOrdinal = reader.GetOrdinal("SMSServiceProvider");
                if (SMSServiceProviderOrdinal >= 0)
                {
                    string SMSServiceProviderName = (string)reader["SMSServiceProvider"];
                    SMSBase smsb = null;
                    // Matches the stored name exactly against each provider in the combo box. The
                    // loop does not break, so if several providers share a name the last one wins.
                    foreach (SMSBase sms in SMSServiceProviderComboBox.Items)
                    {
                        if(sms.ProviderName == SMSServiceProviderName)
                        {
                            smsb = sms;
                        }
                    }
                    // An unknown provider name is only logged. SMSServiceProvider and the stored
                    // name stay as they were, and the read still succeeds.
                    if (smsb == null)
                    {
                        _swDebugLogFile.Write("Unknown SMS Service Provider: " + SMSServiceProviderName + " during Read plain text settings file", GenericLogFile._ERROR_LOGGING);
                    }
                    else
                    {
                        this.SMSServiceProvider = smsb;
                        miscSettings.SMSServiceProviderName = this.SMSServiceProvider.ProviderName;
                    }
                }
                if (reader.Read())
                {
                    _swDebugLogFile.Write("Settings plain text database has extra header rows during Read plain text settings file", GenericLogFile._ERROR_LOGGING);
                    return false;
                }
            }
            finally
            {
                reader.Close();
            }
            return true;
        }

        #endregion

        #region Error Messages Database As per SettingsDatabase.cs

        /// <summary>
        /// Shows the translated "settings database corrupt" initialisation error. Every failed step
        /// in DBReadEncrypted uses it.
        /// </summary>
        private void InitialisationErrorReadingDBCorrupt()
        {
            InitialisationError(TranslateSettingsDB("SettingsDatabaseCorrupt"), TranslateSettingsDB("ReadingSettingsDatabase"));
        }

        /// <summary>
        /// Shows the translated settings write error in a modal box titled with the translated
        /// program name.
        /// </summary>
        public void MessageBoxDBWriteError()
        {
            MessageBox.Show(TranslateSettingsDB("ErrorWritingToSettingsDatabase"), TranslatedWelveRen, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        /// <summary>
        /// Shows the translated settings delete error in a modal box titled with the translated
        /// program name.
        /// </summary>
        public void MessageBoxDBDeleteError()
        {
            MessageBox.Show(TranslateSettingsDB("ErrorDeletingFromSettingsDatabase"), TranslatedWelveRen, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        #endregion

        #endregion

        #region controlSetupFunctions

        /// <summary>
        /// Selects the first LanguageComboBox entry whose text equals languageName, ignoring case.
        /// Nothing happens when no language names are loaded. When nothing matches, the lookup is
        /// logged and the current selection is kept.
        /// </summary>
        private void SetLanguageIndex(string languageName)
        {
            if (_languageStrings._languageNames.Count > 0)
            {
                for (int i = 0; i < LanguageComboBox.Items.Count; i++)
                {
                    if (languageName.Equals(LanguageComboBox.Items[i].ToString(), StringComparison.InvariantCultureIgnoreCase))
                    {
                        LanguageComboBox.SelectedIndex = i;
                        return;
                    }
                }
                _swDebugLogFile.Write("Language name not found in ComboboxSetting Language", 64);
            }
        }

        /// <summary>
        /// Puts the fault popup and stop-message flags into the main dialog's controls, and sets up
        /// the sensor model menu items.
        /// </summary>
        private void SetMiscSettingsControlsMainDialog()
        {
            // programChange is raised before these assignments and lowered after them. Other code
            // can read it to tell these assignments apart from user edits, so any new control
            // assignment belongs between the two.
            programChange = true;
            PopupMessageOnFaultCheckBox.Checked = miscSettings.PopupOnFault;
            StopAllMessagesCheckBox.Checked = miscSettings.StopAllMessages;
            StopAllSMSMessagesCheckBox.Checked = miscSettings.StopAllSMSMessages;
            StopAllEMailMessagesCheckBox.Checked = miscSettings.StopAllEMailMessages;
            // Disallow setting of models to the system one
            SetBTDType200ToolStripMenuItem.Enabled = !(BTDModel.Model == BTDModel.SensorModels.BTD200);
            // With a BTD200 model, only the type 300 item is enabled and the type 200 item is
            // ticked. With any other model, only the type 200 item is enabled and the type 300
            // item is ticked.
            SetBTDType300ToolStripMenuItem.Enabled = BTDModel.Model == BTDModel.SensorModels.BTD200;
            //Tick the current sensor model
            SetBTDType200ToolStripMenuItem.Checked = BTDModel.Model == BTDModel.SensorModels.BTD200;
            SetBTDType300ToolStripMenuItem.Checked = !(BTDModel.Model == BTDModel.SensorModels.BTD200);
            programChange = false;
        }

        /// <summary>
        /// Puts the miscellaneous tab's values into its controls. It then sets
        /// miscSettingsControlsReady, which MiscSettingsChanged needs before it compares anything,
        /// and refreshes the status.
        /// </summary>
        private void SetMiscSettingsControlsMiscTab()
        {
            programChange = true;
            AutoStartProgramOnStartupCheckBox.Checked = miscSettings.AutoStartProgram;
            StartMinimisedOnAutoStartCheckBox.Checked = miscSettings.AutoStartMinimised;
            MessageBTDLocationTextBox.Text = miscSettings.MessageBTDLocation;
            MessageExtraTextTextBox.Text = miscSettings.MessageExtraText;

            TimeControlFromHoursComboBox.Text = miscSettings.TimeControlFrom.Hours.ToString("00");
            string Minute = miscSettings.TimeControlFrom.Minutes.ToString("00");
            int i;
            // Selects the first minute entry that sorts at or after the stored minute, falling
            // back to the last entry. With entries "00", "15", "30", "45", a stored minute of 20
            // selects "30" at index 2, and 50 selects "45". An empty combo makes the SelectedIndex
            // assignment below fail.
            for (i = 0; i < (TimeControlFromMinutesComboBox.Items.Count - 1); i++)
            {
                //If smaller than (-1) or equal to (0) accept
                if (string.Compare(Minute, TimeControlFromMinutesComboBox.Items[i].ToString()) <= 0)
                {
                    break;
                }
            }
            TimeControlFromMinutesComboBox.SelectedIndex = i;
            TimeControlUntilHoursComboBox.Text = miscSettings.TimeControlUntil.Hours.ToString("00");
            Minute = miscSettings.TimeControlUntil.Minutes.ToString("00");
            // Same minute rounding as the From combo, applied to the Until time.
            for (i = 0; i < (TimeControlUntilMinutesComboBox.Items.Count - 1); i++)
            {
                //If smaller than (-1) or equal to (0) accept
                if (string.Compare(Minute, TimeControlUntilMinutesComboBox.Items[i].ToString()) <= 0)
                {
                    break;
                }
            }
            TimeControlUntilMinutesComboBox.SelectedIndex = i;

            SetSMSServiceProviderIndex();

            programChange = false;
            miscSettingsControlsReady = true;
            MiscSettingsUpdateStatus();
        }

        /// <summary>
        /// Shows the current SMS provider in its combo box, or clears the text when none is set.
        /// Setting Text selects the matching item. If no item matches, SelectedIndex stays at -1,
        /// so the first item is selected instead.
        /// </summary>
        private void SetSMSServiceProviderIndex()
        {
            if(SMSServiceProvider != null)
            {
                SMSServiceProviderComboBox.Text = SMSServiceProvider.ProviderName;
                if (SMSServiceProviderComboBox.SelectedIndex < 0)
                {
                    SMSServiceProviderComboBox.SelectedIndex = 0;
                }
            }
            else
            {
                SMSServiceProviderComboBox.Text = "";
            }
        }

        /// <summary>
        /// Reports whether any control on the miscellaneous tab differs from miscSettings. It
        /// returns false until SetMiscSettingsControlsMiscTab has marked the controls ready.
        /// </summary>
        private bool MiscSettingsChanged()
        {
            if (miscSettingsControlsReady)
            {
                if (AutoStartProgramOnStartupCheckBox.Checked != miscSettings.AutoStartProgram)
                {
                    return true;
                }
                if (StartMinimisedOnAutoStartCheckBox.Checked != miscSettings.AutoStartMinimised)
                {
                    return true;
                }
                // The language combo is compared only when language names are loaded.
                if (_languageStrings._languageNames.Count > 0)
                {
                    if (!miscSettings.LanguageName.Equals(LanguageComboBox.Text, StringComparison.InvariantCultureIgnoreCase))
                    {
                        return true;
                    }
                }
                // Also counts a change made to LanguageName since it was read, even if the combo
                // box agrees with it.
                if (miscSettings.LanguageName != _readLanguageName)
                {
                    return true;
                }
                if (MessageBTDLocationTextBox.Text != miscSettings.MessageBTDLocation)
                {
                    return true;
                }
                if (MessageExtraTextTextBox.Text != miscSettings.MessageExtraText)
                {
                    return true;
                }
                // int.Parse throws FormatException if the combo text is empty or not a number. The
                // rebuilt span always has zero seconds, while the stored value keeps its
                // seconds. A stored 07:30:15 therefore always counts as changed.
                if (new TimeSpan(int.Parse(TimeControlFromHoursComboBox.Text), int.Parse(TimeControlFromMinutesComboBox.Text), 0) != miscSettings.TimeControlFrom)
                {
                    return true;
                }
                if (new TimeSpan(int.Parse(TimeControlUntilHoursComboBox.Text), int.Parse(TimeControlUntilMinutesComboBox.Text), 0) != miscSettings.TimeControlUntil)
                {
                    return true;
                }
                // The provider is compared only when one is set, so a cleared combo with no
                // provider counts as unchanged.
                if(this.SMSServiceProvider != null)
                {
                    if (this.SMSServiceProvider.ProviderName != this.SMSServiceProviderComboBox.Text)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        #endregion

    }
}
