/*
 * Sends SMS text by turning each message into an email addressed to the recipient's stripped
 * mobile number at the provider's mail domain, using a shared EMailServer for delivery and a
 * separate SMSTextMagicApi only for balance queries. Its one setting, AllowedEMailAddress, becomes
 * the From address of every outgoing mail and is the only value IsSetup checks. The setting is
 * stored encrypted in a single-row SQLite table. DBReadEncrypted loads it through a command
 * supplied by the caller, while DBWriteEncrypted opens its own connection and creates the table
 * when it is absent. EditDetails shows the details dialog and saves the setting unless the dialog
 * is cancelled.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.Windows.Forms;

using BRATEVEL.BTD.Common;


namespace WelveRen
{

    // Start of TextMagicEMail code

    public class SMSTextMagicEMail : SMSBase
    {
        #region "Start of TextMagicEMail class definition"


        /// <summary>
        /// Shared mail server settings: SendMessage changes only the object returned by its Copy(),
        /// while NetworkCheck and the setup checks use this field directly.
        /// </summary>
        private readonly EMailServer eMailServer;
        /// <summary>
        /// Used only by GetBalanceString; sending never goes through this object.
        /// </summary>
        private readonly SMSTextMagicApi sMSTextMagicApi;

        public override string ProviderName => "TextMagicEMail";

        public string AllowedEMailAddress { get; set; } = "";

        /// <summary>
        /// Matches the table name written as a literal in the SQL below; the statements use the
        /// literal, not this property.
        /// </summary>
        public string DBTableName => "SMSTextMagicEMail";

        public SMSTextMagicEMail(GenericLogFile SwDebugLogFile, EMailServer EMailServer, SMSTextMagicApi SMSTextMagicApi) : base(SwDebugLogFile)
        {
            eMailServer = EMailServer;
            sMSTextMagicApi = SMSTextMagicApi;
        }

        /// <summary>
        /// Both this provider's setting and the mail server must be set up, otherwise a Warning is
        /// logged and an ArgumentException is thrown; the boolean result is whatever the mail
        /// server's SendMessage returns.
        /// </summary>
        public override bool SendMessage(string MessageText, Recipient recipient)
        {
            if (IsSetup() == false)
            {
                swDebugLogFile.Write("TextMagicEMail details have not been fully setup", GenericLogFile.Warning);
                throw new ArgumentException("SMS Provider details have not been fully setup");
            }

            if (eMailServer.IsSetup() == false)
            {
                swDebugLogFile.Write("EMail details have not been fully setup", GenericLogFile.Warning);
                throw new ArgumentException("EMail details have not been fully setup");
            }

            // The From address and subject are assigned on the copy, not on the shared eMailServer
            // field.
            EMailServer CurrentEMailServer = eMailServer.Copy();

            CurrentEMailServer.FromMailboxAddress = AllowedEMailAddress;
            CurrentEMailServer.SubjectText = "";

            // The email address is replaced on a copy of the recipient; for a stripped number
            // 12345 the mail is addressed to 12345 followed by the provider's mail domain.
            Recipient CurrentRecipient = recipient.Copy();

            CurrentRecipient.EMailAddress = recipient.MobilePhoneNumberStripped + "@textmagic.com";

            return CurrentEMailServer.SendMessage(MessageText, CurrentRecipient);
        }

        public override bool NetworkCheck()
        {
            return eMailServer.NetworkCheck();
        }

        /// <summary>
        /// Runs the same two setup checks as SendMessage, mail server included, before delegating;
        /// the out value and result come from the API object.
        /// </summary>
        public override bool GetBalanceString(out string BalanceString)
        {
            if (IsSetup() == false)
            {
                swDebugLogFile.Write("TextMagicEMail details have not been fully setup", GenericLogFile.Warning);
                throw new ArgumentException("SMS Provider details have not been fully setup");
            }

            if (eMailServer.IsSetup() == false)
            {
                swDebugLogFile.Write("EMail details have not been fully setup", GenericLogFile.Warning);
                throw new ArgumentException("EMail details have not been fully setup");
            }

            return sMSTextMagicApi.GetBalanceString(out BalanceString);
        }

        /// <summary>
        /// Returns fixed text without contacting anything; the only other outcome is the not-set-up
        /// message.
        /// </summary>
        public override string LastMessageStatus()
        {
            if (IsSetup() == false)
                return "TextMagicEMail details have not been fully setup";

            // There is no API to get the status. It is sent via email.

            return "TextMagicEmail last status: not implemented";
        }

        /// <summary>
        /// Compares only against the empty string.
        /// </summary>
        public override bool IsSetup()
        {
            if (AllowedEMailAddress == "")
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// IF NOT EXISTS makes repeated calls harmless; the method always returns true and leaves
        /// the command text set to the CREATE statement.
        /// </summary>
        public override bool DBCreateEncrypted(SQLiteCommand sQCmd)
        {
            sQCmd.CommandText = @"CREATE TABLE IF NOT EXISTS 
                                            [SMSTextMagicEMail] (
                                                [AllowedEMailAddress] VARCHAR(20)
                                            );";

            sQCmd.ExecuteNonQuery();

            return true;
        }

        /// <summary>
        /// Opens its own connection, unlike DBReadEncrypted, which relies on the caller's command.
        /// SQLite and other exceptions are logged as Severe and turned into a false result.
        /// </summary>
        public override bool DBWriteEncrypted()
        {
            SQLiteConnection SQDB;

            Encryption encryption = new Encryption(WelveRen.encryptionKey, true);

            SQDB = WelveRen.SetupEncryptedDatabase();

            SQLiteCommand SQCmd = SQDB.CreateCommand();

            try
            {
                SQDB.Open();

                if (WelveRen.DBEncryptedTableExists(SQCmd, "SMSTextMagicEMail") == false)
                {
                    // Table does not exist, create it.

                    if (DBCreateEncrypted(SQCmd) == false)
                    {
                        return false;
                    }
                }

                SQCmd.CommandText = "SELECT COUNT(*) FROM [SMSTextMagicEMail];";

                // COUNT(*) comes back as a boxed long. With any existing row, the UPDATE has no
                // WHERE clause and rewrites every row, so the table holds one logical record; with
                // none, a single row is inserted.
                if ((long)SQCmd.ExecuteScalar() != 0)
                {
                    SQCmd.CommandText = @"UPDATE [SMSTextMagicEMail] SET [AllowedEMailAddress] = @AllowedEMailAddress;";
                }
                else
                {
                    SQCmd.CommandText = "INSERT INTO [SMSTextMagicEMail] ([AllowedEMailAddress]) VALUES (@AllowedEMailAddress);";
                }

                // Added after the statement is chosen because both the UPDATE and the INSERT use
                // the same parameter name; the stored value is the encrypted form.
                SQCmd.Parameters.Add("@AllowedEMailAddress", DbType.String).Value = encryption.EncryptString(AllowedEMailAddress);

                SQCmd.ExecuteNonQuery();
                SQDB.Close();
            }
            catch (SQLiteException SQLiteException)
            {
                swDebugLogFile.Write(@"TextMagicEMail SQlite Exception " + SQLiteException.ErrorCode.ToString(),
                    SQLiteException, GenericLogFile.Severe);
                return false;
            }
            catch (Exception Exception)
            {
                swDebugLogFile.Write("TextMagicEMail Generic Exception", Exception, GenericLogFile.Severe);
                return false;
            }
            finally
            {
                // Runs on success, on the exception paths and on the early return after a failed
                // create.
                SQCmd.Dispose();
                SQDB.Close();

                GC.Collect();
            }

            return true;
        }

        /// <summary>
        /// Expects SQCmd to be on an open connection to the encrypted database. Returns true when
        /// the table is missing or empty, leaving AllowedEMailAddress unchanged.
        /// </summary>
        public override bool DBReadEncrypted(SQLiteCommand SQCmd)
        {
            Encryption Encryption = new Encryption(WelveRen.encryptionKey, false);

            if (WelveRen.DBEncryptedTableExists(SQCmd, "SMSTextMagicEMail"))
            {
                SQCmd.CommandText = "SELECT * FROM [SMSTextMagicEMail];";
                SQLiteDataReader SQDataReader = SQCmd.ExecuteReader();
                try
                {
                    if (SQDataReader.Read())
                    {
                        AllowedEMailAddress = Encryption.DecryptString((string)SQDataReader["AllowedEMailAddress"]);

                        // A second row makes the read fail, even though AllowedEMailAddress
                        // already holds the first row's value.
                        if (SQDataReader.Read())
                        {
                            swDebugLogFile.Write("Settings Encrypted Database has extra SMSTextMagicEMail rows during Read encrypted settings file",
                                GenericLogFile.Severe);
                            return false;
                        }

                        // An empty value after decryption also fails the read; the empty value
                        // remains assigned.
                        if (AllowedEMailAddress == "")
                        {
                            swDebugLogFile.Write("SMSTextMagicEMail allowed EMail address not set during Read encrypted settings file",
                                GenericLogFile.Severe);
                            return false;
                        }
                    }
                }
                finally
                {
                    SQDataReader.Close();
                }
            }
            return true;
        }

        /// <summary>
        /// Passes this instance and the main form to the details dialog.
        /// </summary>
        public override void EditDetails(LanguageStrings languageStrings, WelveRen mainForm)
        {
            using SMSTextMagicEMailDetails SMSTextMagicEMailDetails = new SMSTextMagicEMailDetails(languageStrings, this, mainForm);

            // Only Cancel skips saving; any other dialog result goes on to write the settings, and
            // a failed write is reported through the main form.
            if (SMSTextMagicEMailDetails.ShowDialog(mainForm) == DialogResult.Cancel)
            {
                return;
            }

            if (DBWriteEncrypted() == false)
            {
                mainForm.MessageBoxDBWriteError();
                return;
            }
        }


        #endregion
    }

    // End of TextMagicEMail code

}
