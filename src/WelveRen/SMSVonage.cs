/*
 * Sends SMS messages through the Vonage SMS API, reads the account balance, and keeps the API key,
 * secret and sender ID in an encrypted SQLite table. Each network call builds a new client from
 * the current credentials and blocks for up to 50 seconds on the async task. AggregateException
 * from either call goes to one handler, which turns recognised network-break failures into a false
 * result. The last send response is kept in a field so a later status query can report it.
 * Settings are loaded by DBReadEncrypted, edited in a dialog and saved by DBWriteEncrypted, which
 * creates the table if it is missing.
 */
namespace WelveRen
{
    using BRATEVEL.BTD.Common;

    using System;
    using System.Data;
    using System.Data.SQLite;
    using System.Globalization;
    using System.Net;
    using System.Net.Http;
    using System.Net.Sockets;
    using System.Threading.Tasks;
    using System.Windows.Forms;

    using Vonage;
    using Vonage.Messaging;
    using Vonage.Request;

    using MimeKit;

    using Twilio;
    using Twilio.Exceptions;
    using Twilio.Rest.Api.V2010.Account;
    using Twilio.Types;

    /// <summary>
    /// Vonage implementation of SMSBase; callers are expected to fill the credential properties,
    /// from DBReadEncrypted or the details dialog, before sending, since SendMessage and
    /// GetBalanceString throw when IsSetup fails.
    /// </summary>
    public class SMSVonage : SMSBase
    {
        /// <summary>
        /// API Key for Vonage
        /// </summary>
        public string ApiKey { get; set; } = "";

        /// <summary>
        /// API Secret for Vonage
        /// </summary>
        public string ApiSecret { get; set; } = "";

        /// <summary>
        /// SenderID "From" for Vonage
        /// </summary>
        public string SenderID { get; set; } = "";

        /// <summary>
        /// Used only for the table-exists checks; the SQL statements below spell out [SMSNexmo]
        /// literally, so a rename must change both.
        /// </summary>
        public string DBTableName { get; } = "SMSNexmo";

        /// <summary>
        /// Shared between SendMessage, which sets it, and LastMessageStatus, which reads it; it
        /// stays null until the first send returns a response.
        /// </summary>
        private SendSmsResponse results;

        public SMSVonage(GenericLogFile SwDebugLogFile)
            : base(SwDebugLogFile) { }

        public override string ProviderName => "Vonage"; 

        /// <summary>
        /// Returns true only when Vonage answers with status 0 for the first message part. Returns
        /// false on a 50 second timeout or a recognised network break, and throws for missing
        /// setup, an empty or non-numeric response, a non-zero status or any other failure.
        /// </summary>
        public override bool SendMessage(string MessageText, Recipient recipient)
        {
            if (IsSetup() == false)
            {
                swDebugLogFile.Write("Vonage details have not been fully setup", GenericLogFile.LOG_ERR);
                throw new ArgumentException("SMS Provider details have not been fully setup");
            }

            // This sets the protocol for the whole process, not just this client, so other HTTP
            // code in the application is affected too.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            try
            {
                // Unicode type is requested so non-Latin text is not mangled; the number is passed
                // in stripped form as held by the recipient.
                Task<SendSmsResponse> task = new VonageClient(Credentials.FromApiKeyAndSecret(ApiKey, ApiSecret)).SmsClient.SendAnSmsAsync(new SendSmsRequest()
                {
                    From = SenderID,
                    To = recipient.MobilePhoneNumberStripped,
                    Type = SmsType.Unicode,
                    Text = MessageText
                });

                // Wait returns false on timeout without cancelling the task, so the send may still
                // complete later; a fault in the task surfaces here as AggregateException.
                var success = task.Wait(TimeSpan.FromMilliseconds(50000));
                if (success == false)
                {
                    swDebugLogFile.Write("Vonage Send SMS timeout: ", GenericLogFile.LOG_ERR);
                    return false;
                }

                // Stored before the checks, so LastMessageStatus reports even a response that is
                // then rejected as an error.
                results = task.Result;
                if (results == null || results.Messages.Length < 1)
                {
                    swDebugLogFile.Write("Vonage No previous message", GenericLogFile.LOG_ERR);
                    throw new ArgumentException("Vonage No previous message");
                }

                SmsResponseMessage res = results.Messages[0];

                swDebugLogFile.Write("Vonage response detail: " + ResponseDetailToString(res), GenericLogFile.LOG_INFO2);
                int status = 0;
                // NumberStyles.None accepts digits only: "0" parses to 0, while " 0" or "-1" fail
                // and lead to the exception.
                if (!int.TryParse(res.Status, NumberStyles.None, CultureInfo.InvariantCulture, out status))
                {
                    swDebugLogFile.Write("Vonage SMS result status code not numeric", GenericLogFile.LOG_ERR);
                    throw new ArgumentException("Vonage SMS result status code not numeric");
                }

                // Any non-zero status, for example 2, is treated as a failed send; this exception
                // and the ones above are caught below, logged and rethrown.
                if (status != 0)
                {
                    throw new ArgumentException("Vonage SMS API returned an error");
                }
            }
            catch (AggregateException ae)
            {
                // Yields false for recognised network breaks; for other inner exceptions the
                // handler's Handle call throws a new AggregateException out of this method.
                return HandleAggregateException(ae);
            }
            catch (Exception ex)
            {
                // Logs and rethrows unchanged, so callers still see the ArgumentExceptions raised
                // inside the try block.
                swDebugLogFile.Write("Vonage Generic Exception: ", ex, GenericLogFile.LOG_ERR);
                throw;
            }

            return true;
        }

        /// <summary>
        /// Always returns false when it returns at all. Handle runs the predicate on each inner
        /// exception and throws an AggregateException of the ones it returned false for, so only an
        /// exception set made entirely of network breaks ends in a normal return.
        /// </summary>
        private bool HandleAggregateException(AggregateException ae)
        {
            swDebugLogFile.Write("Vonage System AggregateException: ", ae, GenericLogFile.LOG_ERR);
            // Only HttpRequestException wrapping a WebException is inspected; every other
            // exception type falls to the final false and is rethrown by Handle.
            ae.Handle((ex) =>
            {
                if (ex is HttpRequestException)
                {
                    var webExcep = ex.InnerException as System.Net.WebException;
                    if (webExcep != null)
                    {
                        if (webExcep.InnerException is System.IO.IOException)
                        {
                            var socketException = webExcep.InnerException.InnerException as System.Net.Sockets.SocketException;
                            if (socketException != null)
                            {
                                // The three socket error codes are matched against the meanings
                                // given in their log messages; any other socket code is not
                                // treated as a network break.
                                if (socketException.ErrorCode == 11001)
                                {
                                    swDebugLogFile.Write("Vonage SocketException host not found - assuming network break", GenericLogFile.LOG_ERR);
                                    return true;
                                }
                                if (socketException.ErrorCode == 10065)
                                {
                                    swDebugLogFile.Write("Vonage SocketException host unreachable - assuming network break", GenericLogFile.LOG_ERR);
                                    return true;
                                }
                                if (socketException.ErrorCode == 10053)
                                {
                                    swDebugLogFile.Write("Vonage SocketException Connection Aborted - assuming network break", GenericLogFile.LOG_ERR);
                                    return true;
                                }
                            }
                        }
                        else
                        {
                            // Reached when the WebException has no IOException inside; only
                            // name-resolution and connect failures count as network breaks here.
                            if (webExcep.Status == WebExceptionStatus.NameResolutionFailure)
                            {
                                swDebugLogFile.Write("Vonage WebException host not found - assuming network break", GenericLogFile.LOG_ERR);
                                return true;
                            }
                            if (webExcep.Status == WebExceptionStatus.ConnectFailure)
                            {
                                swDebugLogFile.Write("Vonage WebException connection failure - assuming network break", GenericLogFile.LOG_ERR);
                                return true;
                            }
                        }
                    }
                }

                return false;
            });
            // Returning false for a handled network break lets callers report failure without an
            // exception.
            return false;
        }

        public override bool NetworkCheck()
        {
            // The balance request doubles as a connectivity test, so it throws on missing setup
            // just as GetBalanceString does.
            return GetBalanceString(out string _);
        }

        public override bool GetBalanceString(out string BalanceString)
        {
            BalanceString = "";
            if (IsSetup() == false)
            {
                swDebugLogFile.Write("Vonage details have not been fully setup", GenericLogFile.LOG_ERR);
                throw new ArgumentException("SMS Provider details have not been fully setup");
            }

            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            try
            {
                var client = new VonageClient(Credentials.FromApiKeyAndSecret(ApiKey, ApiSecret));
                Task<Vonage.Accounts.Balance> task = client.AccountClient.GetAccountBalanceAsync();

                var success = task.Wait(TimeSpan.FromMilliseconds(50000));
                if (success == false)
                {
                    swDebugLogFile.Write("Vonage Get Balance timeout: ", GenericLogFile.LOG_ERR);
                    return false;
                }

                var balance = task.Result;
                // The currency suffix is fixed in the code rather than taken from the account, so
                // a balance of 12.5 is shown as "12.5 EUR".
                BalanceString = balance.Value.ToString() + " EUR";
                swDebugLogFile.Write("Vonage balance: " + BalanceString);
                return true;
            }
            catch (AggregateException ae)
            {
                return HandleAggregateException(ae);
            }
            catch (Exception ex)
            {
                swDebugLogFile.Write("Vonage Generic Exception: ", ex, GenericLogFile.LOG_ERR);
                throw;
            }
        }

        public override string LastMessageStatus()
        {
            if (IsSetup() == false)
            {
                return "Vonage details have not been fully setup";
            }

            // Before any send, or after a response with no messages, a fixed text is returned
            // instead of details.
            if (results == null || results.Messages.Length < 1)
            {
                return "No previous message";
            }

            return ResponseDetailToString(results.Messages[0]);
        }

        private string ResponseDetailToString(SmsResponseMessage res)
        {
            // Fields are joined with no separators, so values run together in the log and in
            // LastMessageStatus.
            string message = "";
            message += res.MessageId;
            message += res.MessagePrice;
            message += res.ErrorText;
            message += res.AccountRef;
            message += res.Network;
            message += res.RemainingBalance;
            message += res.Status;
            message += res.To;

            return message;
        }

        /// <summary>
        /// SenderID is not required here, although DBReadEncrypted rejects a stored row whose
        /// sender ID is empty.
        /// </summary>
        public override bool IsSetup()
        {
            if (ApiKey == "") return false;
            if (ApiSecret == "") return false;
            return true;
        }

        public override bool DBCreateEncrypted(SQLiteCommand sQCmd)
        {
            // Create encrypted account SMS vonage table
            sQCmd.CommandText = @"CREATE TABLE IF NOT EXISTS 
                                            [SMSNexmo] (
                                                [ApiKey] VARCHAR(20),
                                                [ApiSecret] VARCHAR(20),
                                                [SenderID] VARCHAR(20)
                                            );";
            // IF NOT EXISTS makes this harmless when the table is already there.
            sQCmd.ExecuteNonQuery();
            return true;
        }

        public override bool DBWriteEncrypted()
        {
            // The key and flag given to Encryption here must match those used by DBReadEncrypted
            // for stored values to decrypt.
            Encryption encr = new Encryption(WelveRen.encryptionKey, true);
            SQLiteConnection sql_con = WelveRen.SetupEncryptedDatabase();
            SQLiteCommand sql_cmd = sql_con.CreateCommand();

            try
            {
                // Open SQLite encrypted database
                sql_con.Open();

                // Creates the table on first save so the count query below does not fail.
                if (WelveRen.DBEncryptedTableExists(sql_cmd, DBTableName) == false)
                {
                    if (DBCreateEncrypted(sql_cmd) == false) return false;
                }

                // Check if data rows exist
                sql_cmd.CommandText = "SELECT COUNT(*) FROM [SMSNexmo];";
                // The table is meant to hold a single row; the UPDATE has no WHERE clause, so if
                // several rows exist, all are overwritten with the same values.
                if ((long)sql_cmd.ExecuteScalar() != 0)
                {
                    // UPDATE encrypted DB with current details
                    sql_cmd.CommandText = "UPDATE [SMSNexmo] SET [ApiKey]  = @ApiKey, [ApiSecret] = @ApiSecret, [SenderID] = @SenderID;";
                }
                else
                {
                    // INSERT new encrypted details
                    sql_cmd.CommandText = "INSERT INTO [SMSNexmo] ([ApiKey], [ApiSecret], [SenderID]) VALUES (@ApiKey, @ApiSecret, @SenderID);";
                }
                // Parameters are added after the statement is chosen, and both statements use the
                // same three names, so either works with this set.
                sql_cmd.Parameters.Add("@ApiKey", DbType.String).Value = encr.EncryptString(ApiKey);
                sql_cmd.Parameters.Add("@ApiSecret", DbType.String).Value = encr.EncryptString(ApiSecret);
                sql_cmd.Parameters.Add("@SenderID", DbType.String).Value = encr.EncryptString(SenderID);
                sql_cmd.ExecuteNonQuery();
                sql_con.Close();
            }
            catch (SQLiteException e)
            {
                swDebugLogFile.Write("Vonage SQlite Exception " + e.ErrorCode.ToString(), e, GenericLogFile.Severe);
                return false;
            }
            catch (Exception e)
            {
                swDebugLogFile.Write("Vonage Generic Exception", e, GenericLogFile.Severe);
                return false;
            }
            finally
            {
                // Runs on both success and failure paths; closing a connection twice is tolerated,
                // so the earlier Close in the try block does no harm.
                sql_cmd.Dispose();
                sql_con.Close();
                GC.Collect();
            }

            return true;
        }

        public override bool DBReadEncrypted(SQLiteCommand SQCmd)
        {
            Encryption encr = new Encryption(WelveRen.encryptionKey, false);
            // A missing table leaves the properties unchanged and still returns true, so a first
            // run with no saved settings is not an error.
            if (WelveRen.DBEncryptedTableExists(SQCmd, DBTableName))
            {
                SQCmd.CommandText = "SELECT * FROM [SMSNexmo];";
                SQLiteDataReader r = SQCmd.ExecuteReader();
                try
                {
                    // An empty table also leaves the properties untouched and returns true.
                    if (r.Read())
                    {
                        ApiKey = encr.DecryptString((string)r["ApiKey"]);
                        ApiSecret = encr.DecryptString((string)r["ApiSecret"]);
                        SenderID = encr.DecryptString((string)r["SenderID"]);
                        // A second row means the stored settings are ambiguous; the values from
                        // the first row have already been assigned when false is returned.
                        if (r.Read())
                        {
                            swDebugLogFile.Write("Settings Encrypted Database has extra SMSVonage rows during Read encrypted settings file", GenericLogFile.Severe);
                            return false;
                        }

                        // These checks run after assignment, so an empty decrypted value is kept
                        // in the property even though false is reported.
                        if (ApiKey == "")
                        {
                            swDebugLogFile.Write("SMSVonage API key not set during Read encrypted settings file", GenericLogFile.Severe);
                            return false;
                        }

                        if (ApiSecret == "")
                        {
                            swDebugLogFile.Write("SMSVonage API secret not set during Read encrypted settings file", GenericLogFile.Severe);
                            return false;
                        }

                        if (SenderID == "")
                        {
                            swDebugLogFile.Write("SMSVonage Sender ID not set during Read encrypted settings file", GenericLogFile.Severe);
                            return false;
                        }
                    }
                }
                finally
                {
                    // The reader is closed on every path, including the early false returns above,
                    // so the caller's command can be reused.
                    r.Close();
                }
            }

            // True covers a missing table, an empty table and one complete valid row.
            return true;
        }

        public override void EditDetails(LanguageStrings languageStrings, WelveRen mainForm)
        {
            using var frm = new SMSVonageDetails(languageStrings, this, mainForm);

            // The dialog edits this instance's properties directly; only Cancel skips saving, and
            // any other result is written to the database.
            var ret = frm.ShowDialog(mainForm);

            if (ret == DialogResult.Cancel)
            {
                return;
            }

            // Save new settings to encrypted database if required.
            var res = DBWriteEncrypted();
            // A failed save leaves the edited values in memory even though they were not stored.
            if (res == false)
            {
                mainForm.MessageBoxDBWriteError();
            }
        }
    }
}
