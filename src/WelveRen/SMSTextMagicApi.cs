/*
 * Sends SMS through the TextMagic client library and keeps the account credentials in an encrypted
 * SQLite table. Each API call first copies UserName and ApiKey into the library-wide
 * Configuration.Default and then builds a new TextMagicApi, so every request uses whatever
 * credentials were set last. SendMessage stores the send response in a field that
 * LastMessageStatus later formats, and GetBalanceString also serves as the network check. Both
 * calls share one ApiException handler: error code zero becomes a false result, and any other code
 * is rethrown. DBWriteEncrypted keeps the table at a single row, and DBReadEncrypted rejects extra
 * rows or blank credentials.
 */
using System;
using System.Globalization;
using System.Windows.Forms;
using System.Data.SQLite;
using BRATEVEL.BTD.Common;
using TextMagicClient.Api;
using TextMagicClient.Client;
using TextMagicClient.Model;

namespace WelveRen
{
    public class SMSTextMagicApi : SMSBase
    {
        /// <summary>
        /// An empty string means unset. IsSetup tests UserName and ApiKey against it, and SenderID
        /// may stay empty.
        /// </summary>
        public string UserName { get; set; } = "";
        public string ApiKey { get; set; } = "";
        public string SenderID { get; set; } = "";
        public string DBTableName { get; } = "SMSTextMagicApi";

        /// <summary>
        /// Holds the response of the latest successful send and is null until one succeeds. A later
        /// send that returns false does not clear it, so the previous response is kept.
        /// </summary>
        private SendMessageResponse sendingResult;

        public SMSTextMagicApi(GenericLogFile SwDebugLogFile) : base(SwDebugLogFile)
        {}

        public override string ProviderName
        {
            get { return "TextMagicApi"; }
        }

        public override bool SendMessage(string messageText, Recipient recipient)
        {
            if (!IsSetup())
            {
                swDebugLogFile.Write("TextMagicAPI details have not been fully setup", GenericLogFile.LogFileSeverity.ERROR);
                throw new ArgumentException("SMS Provider details have not been fully setup");
            }

            // A leading plus is removed, so "+15550100" becomes "15550100". The length test stops
            // an empty number from being indexed.
            string destNumber = recipient.MobilePhoneNumberStripped;

            if ((destNumber.Length > 0) && (destNumber[0] == '+'))
                destNumber = destNumber.Substring(1);

            // These must be set before the TextMagicApi instance is constructed, because the
            // parameterless constructor reads the shared default configuration.
            Configuration.Default.Username = UserName;
            Configuration.Default.Password = ApiKey;

            TextMagicApi apiInstance = new TextMagicApi();
            var sendMessageInputObject = new SendMessageInputObject {Text = messageText,
                                                                     From = SenderID,
                                                                     Phones = destNumber };
            try
            {
                sendingResult = apiInstance.SendMessage(sendMessageInputObject);
            }
            catch (ApiException ex)
            {
                // A code-zero error makes SendMessage return false. Any other API error comes out
                // of the handler as an exception.
                if (!HandleTextMagicClientException(ex))
                    return false;
            }
            catch (Exception ex)
            {
                // The exception is logged and rethrown with "throw;", which keeps its original
                // stack trace.
                swDebugLogFile.Write("TextMagicAPI Generic Exception:", ex, GenericLogFile.LogFileSeverity.ERROR);
                throw;
            }
            // Only reached when the send succeeded, because the handler never returns true.
            return true;
        }

        /// <summary>
        /// Returns false only for error code zero and otherwise throws, so it never returns true.
        /// </summary>
        private bool HandleTextMagicClientException(ApiException Ex)
        {
            swDebugLogFile.Write("TextMagicAPI Client Exception: Code " + Ex.ErrorCode.ToString(CultureInfo.InvariantCulture) + " " + Ex.ErrorContent, Ex, GenericLogFile.LogFileSeverity.ERROR);
            if (Ex.ErrorCode == 0)
            {
                // probably network break
                swDebugLogFile.Write("TextMagicAPI Code 0 - Network error - network break assumed", GenericLogFile.LogFileSeverity.ERROR);
                return false;
            }

            throw Ex;
        }

        public override bool NetworkCheck()
        {
            // Returns true when the account query succeeds and false on a code-zero error. It
            // throws when details are missing or on any other error.
            return GetBalanceString(out _);
        }

        public override bool GetBalanceString(out string BalanceString)
        {
            // Unlike SendMessage, the configuration and the client are set up before the setup
            // check. No request is made until GetCurrentUser is called.
            Configuration.Default.Username = UserName;
            Configuration.Default.Password = ApiKey;

            var api = new TextMagicApi();

            // Assigned before any exit, so the value is empty on the false path and on the
            // exception paths.
            BalanceString = "";
            if (!IsSetup())
            {
                swDebugLogFile.Write("TextMagicAPI details have not been fully setup", GenericLogFile.LogFileSeverity.ERROR);
                throw new ArgumentException("SMS Provider details have not been fully setup");
            }

            TextMagicClient.Model.User user = null;
            try
            {
                user = api.GetCurrentUser();
            }
            catch (ApiException ex)
            {
                // Returns false for code zero. Any other code throws out of this method.
                return HandleTextMagicClientException(ex);
            }
            catch (Exception ex)
            {
                swDebugLogFile.Write("TextMagicAPI Generic Exception:", ex, GenericLogFile.LogFileSeverity.ERROR);
                throw;
            }

            // With a balance of 12.5 and currency id "EUR", this gives "12.50 EUR". A null balance
            // leaves " EUR". The decimal separator follows the current culture.
            BalanceString = user.Balance?.ToString("0.00") + " " + user.Currency.Id;

            swDebugLogFile.Write("TextMagicAPI balance: " + BalanceString);
            return true;
        }

        public override string LastMessageStatus()
        {
            // Unlike sending, missing details produce a status message here instead of an
            // exception.
            if (!IsSetup())
            {
                return "TextMagicApi details have not been fully setup";
            }

            if (sendingResult == null)
            {
                return "No previous message";
            }

            return ResponseDetailToString(sendingResult);
        }

        /// <summary>
        /// Writes one line per field, eight lines in all. A null value leaves an empty line rather
        /// than being skipped.
        /// </summary>
        private string ResponseDetailToString(SendMessageResponse SendingResult)
        {
            string sendStatus = "";

            sendStatus = sendStatus + SendingResult.BulkId?.ToString(CultureInfo.InvariantCulture) + Environment.NewLine;
            sendStatus = sendStatus + SendingResult.MessageId?.ToString(CultureInfo.InvariantCulture) + Environment.NewLine;
            sendStatus = sendStatus + SendingResult.ScheduleId?.ToString(CultureInfo.InvariantCulture) + Environment.NewLine;
            sendStatus = sendStatus + SendingResult.SessionId?.ToString(CultureInfo.InvariantCulture) + Environment.NewLine;
            sendStatus = sendStatus + SendingResult.Id?.ToString(CultureInfo.InvariantCulture) + Environment.NewLine;
            sendStatus = sendStatus + SendingResult.Type + Environment.NewLine;

            sendStatus = sendStatus + SendingResult.Href + Environment.NewLine;
            sendStatus = sendStatus + SendingResult.Id + Environment.NewLine;

            return sendStatus;
        }

        public override bool IsSetup()
        {
            // Only an exact empty string counts as unset.
            if (UserName == "")
            {
                return false;
            }

            if (ApiKey == "")
            {
                return false;
            }

            return true;
        }

        public override bool DBCreateEncrypted(SQLiteCommand sQCmd)
        {
            // SQLite does not enforce VARCHAR lengths, so encrypted values longer than 20
            // characters still fit.
            sQCmd.CommandText =
                    @"CREATE TABLE IF NOT EXISTS 
                                            [SMSTextMagicApi] (
                                                [UserName] VARCHAR(20),
                                                [ApiKey] VARCHAR(20),
                                                [SenderID] VARCHAR(20)
                                            );";

            // The caller's command must already be tied to an open connection.
            sQCmd.ExecuteNonQuery();

            return true;
        }

        public override bool DBWriteEncrypted()
        {
            SQLiteConnection sQConnection;
            var encrypt = new Encryption(WelveRen.encryptionKey, innerCall: true);
            // The connection comes unopened from the shared helper and is opened inside the try,
            // so opening errors are caught and logged.
            sQConnection = WelveRen.SetupEncryptedDatabase();

            var sQCmd = sQConnection.CreateCommand();
            try
            {
                sQConnection.Open();
                
                // The table is created on the first save. If creation fails, the method returns
                // false before anything is written.
                if (!WelveRen.DBEncryptedTableExists(sQCmd, "SMSTextMagicApi"))
                {
                    if (!DBCreateEncrypted(sQCmd))
                    {
                        return false;
                    }
                }

                // The row count chooses between UPDATE and INSERT, which keeps a single row. The
                // UPDATE has no WHERE clause, so it rewrites every existing row.
                sQCmd.CommandText = "SELECT COUNT(*) FROM [SMSTextMagicApi];";
                if ((long)sQCmd.ExecuteScalar() != 0)
                {
                    sQCmd.CommandText = "UPDATE [SMSTextMagicApi] SET [UserName] = @UserName, [ApiKey]  = @ApiKey, [SenderID] = @SenderID;";
                }
                else
                {
                    sQCmd.CommandText = "INSERT INTO [SMSTextMagicApi] ([UserName], [ApiKey], [SenderID]) VALUES (@UserName, @ApiKey, @SenderID);";
                }
                // The parameters are added after the statement is chosen. The same names serve
                // both UPDATE and INSERT, and every value is encrypted before it is stored.
                sQCmd.Parameters.Add("@UserName", System.Data.DbType.String).Value = encrypt.EncryptString(UserName);
                sQCmd.Parameters.Add("@ApiKey", System.Data.DbType.String).Value = encrypt.EncryptString(ApiKey);
                sQCmd.Parameters.Add("@SenderID", System.Data.DbType.String).Value = encrypt.EncryptString(SenderID);

                sQCmd.ExecuteNonQuery();

                sQConnection.Close();
            }
            catch (SQLiteException SQlE)
            {
                swDebugLogFile.Write("TextMagicAPI SQlite Exception " + SQlE.ErrorCode.ToString(), SQlE, GenericLogFile.LogFileSeverity.CRITICAL);
                return false;
            }
            catch (Exception Ex)
            {
                swDebugLogFile.Write("TextMagicAPI Generic Exception", Ex, GenericLogFile.LogFileSeverity.CRITICAL);
                return false;
            }
            finally
            {
                sQCmd.Dispose();
                // Closing again here covers the paths where an exception skipped the close inside
                // the try.
                sQConnection.Close();
                GC.Collect();
            }

            return true;
        }

        /// <summary>
        /// The caller supplies a command on an open connection. If the table is absent or empty,
        /// the method returns true and leaves the properties unchanged.
        /// </summary>
        public override bool DBReadEncrypted(SQLiteCommand SQCmd)
        {
            var decrypt = new Encryption(WelveRen.encryptionKey, innerCall: false);
            if (WelveRen.DBEncryptedTableExists(SQCmd, "SMSTextMagicApi"))
            {
                SQCmd.CommandText = "SELECT * FROM [SMSTextMagicApi];";
                var SQReader = SQCmd.ExecuteReader();
                try
                {
                    if (SQReader.Read())
                    {
                        // A NULL column makes the string cast throw. That exception leaves this
                        // method after the finally block closes the reader.
                        UserName = decrypt.DecryptString((string)SQReader["UserName"]);
                        ApiKey = decrypt.DecryptString((string)SQReader["ApiKey"]);
                        SenderID = decrypt.DecryptString((string)SQReader["SenderID"]);

                        // A second row fails the read, even though the properties already hold the
                        // values from the first row.
                        if (SQReader.Read())
                        {
                            swDebugLogFile.Write("Settings Encrypted Database has extra SMSTextMagicApi rows during Read encrypted settings file", GenericLogFile.LogFileSeverity.CRITICAL);
                            return false;
                        }

                        // These checks run on the decrypted values, so a stored encryption of an
                        // empty string also fails here.
                        if (UserName == "")
                        {
                            swDebugLogFile.Write("SMSTextMagicApi username not set during Read encrypted settings file", GenericLogFile.LogFileSeverity.CRITICAL);
                            return false;
                        }

                        if (ApiKey == "")
                        {
                            swDebugLogFile.Write("SMSTextMagicApi API key not set during Read encrypted settings file", GenericLogFile.LogFileSeverity.CRITICAL);
                            return false;
                        }
                    }
                }
                finally
                {
                    SQReader.Close();
                }
            }
            return true;
        }


        public override void EditDetails(LanguageStrings languageStrings, WelveRen mainForm)
        {
            using var SMSTMApiDetailsForm = new SMSTextMagicApiDetails(languageStrings, this, mainForm);

            // Cancel leaves the stored settings untouched. Any other dialog result saves the
            // current property values to the encrypted table.
            if (SMSTMApiDetailsForm.ShowDialog(mainForm) == DialogResult.Cancel)
            {
                return;
            }

            // A failed save is reported to the user through the main form.
            if (!DBWriteEncrypted())
            {
                mainForm.MessageBoxDBWriteError();
                return;
            }
        }
    }
}
