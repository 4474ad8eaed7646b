/*
 * Sends single SMS messages and reads the account balance through the IntelliSMS client library,
 * and keeps the provider's access key, secret key and sender ID in an encrypted SQLite table. Each
 * network operation builds a fresh client and copies the keys into it. Every IntelliSMSException
 * goes through one handler, which turns recognised connection failures into a false result and
 * rethrows everything else. The status list from the last send that did not throw stays on the
 * instance so LastMessageStatus can report it later. Settings are loaded with DBReadEncrypted and
 * saved with DBWriteEncrypted, which also runs after the details dialog is accepted.
 */
using BRATEVEL.BTD.Common;
using IntelliSoftware;
using System;
using System.Collections.Specialized;
using System.Data;
using System.Data.SQLite;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using System.IO;

namespace WelveRen
{
    public class SMSIntelliSMS : SMSBase
    {
        /// <summary>
        /// Status list returned by the most recent SendUnicodeMsg call that did not throw, and null
        /// until then. A later send that throws leaves the earlier list in place, so
        /// LastMessageStatus can then show an older message.
        /// </summary>
        private SendStatusCollection sendStatusList;

        /// <summary>
        /// Saved in the UserName column of the table; an empty value makes IsSetup return false.
        /// </summary>
        public string AccessKey { get; set; } = "";
        /// <summary>
        /// Saved in the Password column; it must be non-empty for IsSetup to return true.
        /// </summary>
        public string SecretKey { get; set; } = "";
        /// <summary>
        /// Passed as the originator of each message; IsSetup does not check it, so it may be empty.
        /// </summary>
        public string SenderID { get; set; } = "";

        public string DBTableName { get; } = "SMSIntelliSMS";    

        public SMSIntelliSMS(GenericLogFile SwDebugLogFile) : base(SwDebugLogFile)
        {
            
        }

        public override string ProviderName
        {
            get
            {
                return "IntelliSMS";
            }
        }

        /// <summary>
        /// Returns true once the provider gives back at least one status. Returns false only for
        /// connection failures recognised by HandleIntelliSMSException. Missing setup, a null or
        /// empty status list and all other errors throw.
        /// </summary>
        public override bool SendMessage(string MessageText, Recipient recipient)
        {
            IntelliSMS intelliSMS = new IntelliSMS();

            if (!IsSetup())
            {
                swDebugLogFile.Write("IntelliSMS details have not been fully setup", GenericLogFile.Warning);
                throw new ArgumentException("SMS Provider details have not been fully setup");
            }

            intelliSMS.AccessKey = AccessKey;
            intelliSMS.SecretKey = SecretKey;
            // A leading plus is removed before sending, so "+15550001" becomes "15550001". The
            // Length check keeps an empty number from indexing past its end, and an empty number
            // is still sent as it is.
            string DestPhoneNumber = recipient.MobilePhoneNumberStripped;
            if (DestPhoneNumber.Length > 0)
            {
                if (DestPhoneNumber[0] == '+')
                {
                    DestPhoneNumber = DestPhoneNumber.Substring(1);
                }
            }

            string Originator = SenderID;

            // The library takes a collection of destinations, but only one is sent per call, so
            // index 0 of the result is the status for this recipient.
            StringCollection DestArray = new StringCollection { DestPhoneNumber };

            try
            {
                sendStatusList = intelliSMS.SendUnicodeMsg(DestArray, MessageText, Originator);
            }
            catch (IntelliSMSException ex)
            {
                // Gives false for a recognised network break; for anything else the handler
                // rethrows.
                return HandleIntelliSMSException(ex);
            }
            catch (Exception ex)
            {
                // Non-IntelliSMS exceptions are logged, and the bare throw keeps their original
                // stack trace.
                swDebugLogFile.Write("IntelliSMS Generic Exception: ", ex, GenericLogFile.Warning);
                throw;
            }

            if (sendStatusList == null)
            {
                swDebugLogFile.Write("IntelliSMS status list is null", GenericLogFile.Warning);
                throw new ArgumentException("IntelliSMS status list is null");
            }

            if (sendStatusList.Count <= 0)
            {
                swDebugLogFile.Write("IntelliSMS status list is empty", GenericLogFile.Warning);
                throw new ArgumentException("IntelliSMS status list is empty");
            }

            // Only the first status is logged, which matches the single destination.
            swDebugLogFile.Write("IntelliSMS sent " + sendStatusList[0].MessageId + ", " + sendStatusList[0].ResultCode + ", " + sendStatusList[0].To + ", " + sendStatusList[0], GenericLogFile.Detailed);
            return true;
        }

        /// <summary>
        /// Never returns true. It returns false in two cases. The first is the chain
        /// IntelliSMSException, WebException, IOException, SocketException with one of the three
        /// listed error codes. The second is a WebException not wrapping an IOException whose
        /// Status is a name resolution or connect failure. Every other shape rethrows Ex.
        /// </summary>
        bool HandleIntelliSMSException(IntelliSMSException Ex)
        {
            swDebugLogFile.Write("IntelliSMS Exception:" + Ex.ResultCode, Ex, GenericLogFile.Warning);
            WebException webException = Ex.InnerException as WebException;
            if (webException != null)
            {
                // When the WebException wraps an IOException, only the socket codes are tested and
                // the WebException Status checks in the else branch are skipped.
                if (webException.InnerException is IOException)
                {
                    SocketException socketException = webException.InnerException.InnerException as SocketException;
                    if (socketException != null)
                    {
                        // Only accept an error for inability to connect to the host for sure a network problem.
                        if (socketException.ErrorCode == 11001)
                        {
                            swDebugLogFile.Write("IntelliSMS SocketException host not found - assuming network break", GenericLogFile.Warning);
                            return false;
                        }
                        // ErrorCode 10065 - host is unreachable
                        if (socketException.ErrorCode == 10065)
                        {
                            swDebugLogFile.Write("IntelliSMS SocketException host unreachable - assuming network break", GenericLogFile.Warning);
                            return false;
                        }
                        // ErrorCode 10053 - connection aborted
                        if (socketException.ErrorCode == 10053)
                        {
                            swDebugLogFile.Write("IntelliSMS SocketException Connection Aborted - assuming network break", GenericLogFile.Warning);
                            return false;
                        }
                    }
                }
                else
                {
                    if (webException.Status == WebExceptionStatus.NameResolutionFailure)
                    {
                        swDebugLogFile.Write("IntelliSMS WebException host not found - assuming network break", GenericLogFile.Warning);
                        return false;
                    }
                    if (webException.Status == WebExceptionStatus.ConnectFailure)
                    {
                        swDebugLogFile.Write("IntelliSMS WebException connection failure - assuming network break", GenericLogFile.Warning);
                        return false;
                    }
                }
            }
            // Any failure not matched above reaches the caller of SendMessage or GetBalanceString.
            throw Ex;
        }

        /// <summary>
        /// A balance request doubles as a connectivity test. It gives true on success and false on
        /// a recognised network break; missing setup and other errors throw.
        /// </summary>
        public override bool NetworkCheck()
        {
            return GetBalanceString(out _);
        }

        public override bool GetBalanceString(out string BalanceString)
        {
            int Balance;
            IntelliSMS intelliSMS = new IntelliSMS();

            // Assigned before any other step, so the out value is empty whenever false is
            // returned.
            BalanceString = "";

            if (!IsSetup())
            {
                swDebugLogFile.Write("IntelliSMS details have not been fully setup", GenericLogFile.Warning);
                throw new ArgumentException("SMS Provider details have not been fully setup");
            }

            intelliSMS.AccessKey = AccessKey;
            intelliSMS.SecretKey = SecretKey;

            try
            {
                Balance = intelliSMS.GetBalance();
                // For example, a balance of 250 gives "250 Units".
                BalanceString = Balance.ToString() + " Units";
                swDebugLogFile.Write("IntelliSMS balance: " + BalanceString);
                return true;
            }
            catch (IntelliSMSException ex)
            {
                return HandleIntelliSMSException(ex);
            }
            catch (Exception ex)
            {
                swDebugLogFile.Write("IntelliSMS Generic Exception: ", ex, GenericLogFile.Warning);
                throw;
            }
        }

        /// <summary>
        /// Answers from the stored status without a network call. The setup message comes first,
        /// then "No previous message" when nothing is stored. Otherwise it gives the message ID,
        /// destination and result code on separate lines.
        /// </summary>
        public override string LastMessageStatus()
        {
            if (!IsSetup())
            {
                return "IntelliSMS details have not been fully setup";
            }

            if (sendStatusList == null)
            {
                return "No previous message";
            }

            if (sendStatusList.Count < 1)
            {
                return "No previous message";
            }

            return sendStatusList[0].MessageId + Environment.NewLine + sendStatusList[0].To + Environment.NewLine + sendStatusList[0].ResultCode;
        }

        /// <summary>
        /// Only the two keys are required; SenderID may be empty.
        /// </summary>
        public override bool IsSetup()
        {
            if (AccessKey == "")
            {
                return false;
            }

            if (SecretKey == "")
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Creates the settings table if it is missing; the UserName and Password columns hold the
        /// encrypted access and secret keys. Always returns true, and SQL errors propagate to the
        /// caller.
        /// </summary>
        public override bool DBCreateEncrypted(SQLiteCommand sQCmd)
        {
            sQCmd.CommandText = @"CREATE TABLE IF NOT EXISTS 
                                            [SMSIntelliSMS] (
                                                [UserName] VARCHAR(20),
                                                [Password] VARCHAR(20),
                                                [SenderID] VARCHAR(20)
                                            );";
            sQCmd.ExecuteNonQuery();
            return true;
        }

        /// <summary>
        /// Saves the three values encrypted into a single row, replacing any existing content.
        /// Exceptions inside the try are logged and give false, while failures while creating the
        /// connection or command propagate.
        /// </summary>
        public override bool DBWriteEncrypted()
        {
            SQLiteConnection oConnection;
            Encryption encryption = new Encryption(WelveRen.encryptionKey, true);

            oConnection = WelveRen.SetupEncryptedDatabase();
            SQLiteCommand sQCmd = oConnection.CreateCommand();

            try
            {
                oConnection.Open();

                // The table is created on first save so the COUNT query below has a table to read.
                if (!WelveRen.DBEncryptedTableExists(sQCmd, "SMSIntelliSMS"))
                {
                    DBCreateEncrypted(sQCmd);
                }

                sQCmd.CommandText = $"SELECT COUNT(*) FROM [SMSIntelliSMS];";

                // SQLite returns COUNT(*) as a long, hence the cast. With rows present, the UPDATE
                // has no WHERE and rewrites every row; with none, one row is inserted, so repeated
                // saves keep at most one row.
                if ((long)sQCmd.ExecuteScalar() != 0)
                {
                    sQCmd.CommandText = $"UPDATE [SMSIntelliSMS] SET [UserName]  = @UserName, [Password] = @Password, [SenderID] = @SenderID;";
                }
                else
                {
                    sQCmd.CommandText = $"INSERT INTO [SMSIntelliSMS] ([UserName], [Password], [SenderID]) VALUES (@UserName, @Password, @SenderID);";
                }

                // Parameters are added after the statement is chosen, and both statements use the
                // same three names.
                sQCmd.Parameters.Add("@UserName", DbType.String).Value = encryption.EncryptString(AccessKey);
                sQCmd.Parameters.Add("@Password", DbType.String).Value = encryption.EncryptString(SecretKey);
                sQCmd.Parameters.Add("@SenderID", DbType.String).Value = encryption.EncryptString(SenderID);

                sQCmd.ExecuteNonQuery();
                oConnection.Close();
            }
            catch (SQLiteException ex)
            {
                swDebugLogFile.Write("IntelliSMS SQlite Exception " + ex.ErrorCode, ex, GenericLogFile.Severe);
                return false;
            }
            catch (Exception ex)
            {
                swDebugLogFile.Write("IntelliSMS Generic Exception", ex, GenericLogFile.Severe);
                return false;
            }
            finally
            {
                // Runs on success and failure; the repeated Close makes sure the connection is
                // closed even when an exception skipped the Close inside the try.
                sQCmd.Dispose();
                oConnection.Close();
                GC.Collect();
            }
            return true;

        }

        /// <summary>
        /// Uses the command supplied by the caller. Returns true without changing the properties
        /// when the table is absent or has no rows. Returns false for extra rows or empty decrypted
        /// keys, and by then the properties already hold the first row's values.
        /// </summary>
        public override bool DBReadEncrypted(SQLiteCommand SQCmd)
        {
            SQLiteDataReader oSQLiteDataReader;
            Encryption encryption = new Encryption(WelveRen.encryptionKey, false);

            if (WelveRen.DBEncryptedTableExists(SQCmd, "SMSIntelliSMS"))
            {
                SQCmd.CommandText = "SELECT * FROM [SMSIntelliSMS];";
                oSQLiteDataReader = SQCmd.ExecuteReader();
                try
                {
                    if (oSQLiteDataReader.Read())
                    {
                        // The string casts need non-NULL columns, since DBNull cannot be cast to
                        // string. That exception and any decryption error are not caught here;
                        // finally only closes the reader.
                        AccessKey = encryption.DecryptString((string)oSQLiteDataReader["UserName"]);
                        SecretKey = encryption.DecryptString((string)oSQLiteDataReader["Password"]);
                        SenderID = encryption.DecryptString((string)oSQLiteDataReader["SenderID"]);

                        // A second successful Read breaks the one-row rule that DBWriteEncrypted
                        // keeps.
                        if (oSQLiteDataReader.Read())
                        {
                            swDebugLogFile.Write("Settings Encrypted Database has extra SMSIntelliSMS rows during Read encrypted settings file", GenericLogFile.Severe);
                            return false;
                        }

                        if (AccessKey == "")
                        {
                            swDebugLogFile.Write("SMSIntelliSMS Access Key not set during Read encrypted settings file", GenericLogFile.Severe);
                            return false;
                        }

                        if (SecretKey == "")
                        {
                            swDebugLogFile.Write("SMSIntelliSMS Secret Key not set during Read encrypted settings file", GenericLogFile.Severe);
                            return false;
                        }
                    }
                }
                finally
                {
                    oSQLiteDataReader.Close();
                }
            }
            return true;
        }

        /// <summary>
        /// Cancel leaves the settings unsaved. Any other dialog result saves them through
        /// DBWriteEncrypted, and a failed save shows the database write error box.
        /// </summary>
        public override void EditDetails(LanguageStrings languageStrings, WelveRen mainForm)
        {
            using SMSIntelliSMSDetails Dlg = new SMSIntelliSMSDetails(languageStrings, this, mainForm);

            if (Dlg.ShowDialog(mainForm) == DialogResult.Cancel)
            {
                return;
            }

            if (!DBWriteEncrypted())
            {
                mainForm.MessageBoxDBWriteError();
                return;
            }
        }
    }
}
