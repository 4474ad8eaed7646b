/*
 * Sends SMS through the Twilio REST library using AccountSID, AuthToken and SenderID, all of which
 * must be non-empty before any network call is made. SendMessage, GetBalanceString and
 * LastMessageStatus each force TLS 1.2, initialise the static TwilioClient with the current
 * credentials and then call the API. The first two log library exceptions and rethrow them, while
 * LastMessageStatus turns them into returned text. The MessageResource from the last successful
 * send is kept in a field so LastMessageStatus can fetch its current state by Sid. Credentials are
 * persisted encrypted in a single-row SQLite table with the same read/write pattern as
 * SMSTextMagicEMail, and EditDetails saves them unless the dialog is cancelled.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.Globalization;
using System.Net;
using System.Windows.Forms;

using BRATEVEL.BTD.Common;

using Twilio;
using Twilio.Exceptions;
using Twilio.Rest.Api.V2010.Account;
using Twilio.Types;


namespace WelveRen
{
    // Start of Twilio code

    public class SMSTwilio : SMSBase
    {
        #region "Start of Twilio class definition"


        /// <summary>
        /// Null until SendMessage succeeds. Replaced by each successful refresh in
        /// LastMessageStatus, so later status calls keep fetching by the same Sid.
        /// </summary>
        private MessageResource message;


        /// <summary>
        /// These three credentials are what IsSetup checks and what the DB methods encrypt and
        /// store; none may be the empty string.
        /// </summary>
        public string AccountSID { get; set; } = "";
        public string AuthToken { get; set; } = "";
        public string SenderID { get; set; } = "";

        public string DBTableName => "SMSTwilio";

        public SMSTwilio(GenericLogFile SwDebugLogFile) : base(SwDebugLogFile)
        {
        }

        public override string ProviderName => "Twilio";

        /// <summary>
        /// Throws ArgumentException when not set up. On success it stores the created resource in
        /// message and returns true. The only failure that returns false instead of throwing is the
        /// certificate case handled below.
        /// </summary>
        public override bool SendMessage(string MessageText, Recipient recipient)
        {
            if (IsSetup() == false)
            {
                swDebugLogFile.Write("Twilio details have not been fully setup", GenericLogFile.Warning);
                throw new ArgumentException("SMS Provider details have not been fully setup");
            }

            // TLS12
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            try
            {
                // TwilioClient keeps its credentials in static, process-wide state, so Init runs
                // on every send to pick up whatever the properties hold now.
                TwilioClient.ValidateSslCertificate();
                TwilioClient.Init(AccountSID, AuthToken);

                // The recipient's stripped number is passed as the destination, SenderID as the
                // sender and MessageText as the body; every other optional argument is null so the
                // library default applies.
                message = MessageResource.Create(
                    new PhoneNumber(recipient.MobilePhoneNumberStripped),
                    null,
                    new PhoneNumber(SenderID),
                    null,
                    MessageText,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null);
                // Try catch commands here and write exceptions to log file. Throw exception so it appears on screen if required.
            }
            catch (Twilio.Exceptions.ApiConnectionException ApiConnectionException)
            {
                swDebugLogFile.Write("Twilio Connection Exception:", ApiConnectionException,
                    GenericLogFile.Warning);
                throw;
            }
            catch (Twilio.Exceptions.ApiException ApiException)
            {
                swDebugLogFile.Write("Twilio Connection Exception:", ApiException,
                    GenericLogFile.Warning);
                throw;
            }
            catch (Twilio.Exceptions.AuthenticationException AuthenticationException)
            {
                swDebugLogFile.Write("Twilio Connection Exception:", AuthenticationException,
                    GenericLogFile.Warning);
                throw;
            }
            catch (Twilio.Exceptions.CertificateValidationException CertificateValidationException)
            {
                swDebugLogFile.Write("Twilio Certificate Validation Exception:", CertificateValidationException,
                    GenericLogFile.Warning);
                // Only this exact HResult is turned into a false result; every other certificate
                // failure is rethrown like the other exceptions.
                if (CertificateValidationException.HResult == -2146233088)  // Certificate chain issue
                {
                    return false;
                }
                throw;
            }
            catch (Twilio.Exceptions.RestException RestException)
            {
                swDebugLogFile.Write("Twilio Connection Exception:", RestException,
                    GenericLogFile.Warning);
                throw;
            }
            catch (Twilio.Exceptions.TwilioException TwilioException)
            {
                swDebugLogFile.Write("Twilio Connection Exception:", TwilioException,
                    GenericLogFile.Warning);
                throw;
            }
            catch (Exception Exception)
            {
                swDebugLogFile.Write("Twilio Generic Exception:", Exception,
                    GenericLogFile.Warning);
                throw;
            }

            // Reached only when Create returned without throwing, so message is non-null here; the
            // details are logged at Detailed level.
            swDebugLogFile.Write("Twilio message details: " + MsgResourceToString(message),
                GenericLogFile.Detailed);
            return true;
        }

        public override bool NetworkCheck()
        {
            // Connectivity is judged by a balance fetch. Setup problems and most API errors reach
            // the caller as exceptions rather than false, because GetBalanceString rethrows them.
            return GetBalanceString(out _);   // Dirty but will do for now
        }

        /// <summary>
        /// Gets the result the same way as SendMessage: setup check, TLS and Init, then one API
        /// call. It returns false only for the certificate HResult handled below.
        /// </summary>
        public override bool GetBalanceString(out string BalanceString)
        {
            // Assigned before anything else so the out parameter has a value on the early false
            // return.
            BalanceString = "";

            if (IsSetup() == false)
            {
                swDebugLogFile.Write("Twilio details have not been fully setup", GenericLogFile.Warning);
                throw new ArgumentException("SMS Provider details have not been fully setup");
            }

            // TLS12
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            try
            {
                TwilioClient.ValidateSslCertificate();
                TwilioClient.Init(AccountSID, AuthToken);

                var balance = BalanceResource.Fetch(AccountSID);

                swDebugLogFile.Write("Twilio balance: " + balance.Balance + " " + balance.Currency);

                // Balance and currency are joined by a single space; a balance of 12.50 in USD
                // gives "12.50 USD".
                BalanceString = balance.Balance + " " + balance.Currency;
            }
            catch (Twilio.Exceptions.ApiConnectionException ApiConnectionException)
            {
                swDebugLogFile.Write("Twilio Connection Exception:", ApiConnectionException,
                    GenericLogFile.Warning);
                throw;
            }
            catch (Twilio.Exceptions.ApiException ApiException)
            {
                swDebugLogFile.Write("Twilio Connection Exception:", ApiException,
                    GenericLogFile.Warning);
                throw;
            }
            catch (Twilio.Exceptions.AuthenticationException AuthenticationException)
            {
                swDebugLogFile.Write("Twilio Connection Exception:", AuthenticationException,
                    GenericLogFile.Warning);
                throw;
            }
            catch (Twilio.Exceptions.CertificateValidationException CertificateValidationException)
            {
                swDebugLogFile.Write("Twilio Certificate Validation Exception:", CertificateValidationException,
                    GenericLogFile.Warning);
                // The same HResult test as in SendMessage; other certificate failures propagate.
                if (CertificateValidationException.HResult == -2146233088)  // Cerftificate chain issue
                {
                    return false;
                }

                throw;
            }
            catch (Twilio.Exceptions.RestException RestException)
            {
                swDebugLogFile.Write("Twilio Connection Exception:", RestException,
                    GenericLogFile.Warning);
                throw;
            }
            catch (Twilio.Exceptions.TwilioException TwilioException)
            {
                swDebugLogFile.Write("Twilio Connection Exception:", TwilioException,
                    GenericLogFile.Warning);
                throw;
            }
            catch (Exception Exception)
            {
                swDebugLogFile.Write("Twilio Generic Exception:", Exception,
                    GenericLogFile.Warning);
                throw;
            }

            return true;
        }

        /// <summary>
        /// Never lets API errors escape; each exception type becomes a returned text that starts
        /// with a label, followed on a new line by the exception message.
        /// </summary>
        public override string LastMessageStatus()
        {
            if (IsSetup() == false)
                return "Twilio details have not been fully setup";

            // No network call is made before a message has been sent in this session.
            if (message == null)
            {
                return "No previous message";
            }

            // TLS12
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            try
            {
                // Note the below is mentioned in https://www.twilio.com/docs/libraries/c-sharp
                //    "...you can change your account credentials without restarting your application. In this example, 
                //    your auth token changes while the application is running, but TwilioClient.Init() doesn’t need to 
                //    be called on every request..."
                // I think this means that the following line is not necessary given the Init has been called, just once, 
                // before calling this.
                // But, given we cannot guarantee that the user has not changed the authdetail since then, so it is better 
                // to make sure that the Init state is current.

                TwilioClient.Init(AccountSID, AuthToken);
                // Overwrites the stored resource with the fetched one, so the text returned below
                // reflects the status Twilio reports now.
                message = MessageResource.Fetch(message.Sid);

            }
            catch (Twilio.Exceptions.ApiConnectionException ApiConnectionException)
            {
                return @"Twilio Connection Exception:" + Environment.NewLine + ApiConnectionException.Message;
            }
            catch (Twilio.Exceptions.ApiException ApiException)
            {
                return @"Twilio Connection Exception:" + Environment.NewLine + ApiException.Message;
            }
            catch (Twilio.Exceptions.AuthenticationException AuthenticationException)
            {
                return @"Twilio Connection Exception:" + Environment.NewLine + AuthenticationException.Message;
            }
            catch (Twilio.Exceptions.CertificateValidationException CertificateValidationException)
            {
                return @"Twilio Connection Exception:" + Environment.NewLine + CertificateValidationException.Message;
            }
            catch (Twilio.Exceptions.RestException RestException)
            {
                return @"Twilio Connection Exception:" + Environment.NewLine + RestException.Message;
            }
            catch (Twilio.Exceptions.TwilioException TwilioException)
            {
                return @"Twilio Connection Exception:" + Environment.NewLine + TwilioException.Message;
            }
            catch (Exception Exception)
            {
                // Unlike the other branches, this one includes the full exception text before the
                // message.
                return @"Generic Exception: "+Exception.ToString()+Environment.NewLine+Exception.Message;
            }

            return MsgResourceToString(message);
        }

        /// <summary>
        /// Builds one field per line: Sid, From, To, Price, PriceUnit, Body, Status, the created,
        /// sent and updated dates, Direction, ErrorCode and ErrorMessage. Price, ErrorMessage and
        /// the nullable dates and error code print as "Null" when absent.
        /// </summary>
        private string MsgResourceToString(MessageResource msg)   // Temporary debugging function
        {
            return  msg.Sid.ToString(CultureInfo.InvariantCulture) +
                    Environment.NewLine +
                    msg.From.ToString() +
                    Environment.NewLine +
                    msg.To.ToString() +
                    Environment.NewLine +
                    (msg.Price == null? "Null" : msg.Price.ToString()) +
                    Environment.NewLine +
                    msg.PriceUnit.ToString() +
                    Environment.NewLine +
                    msg.Body.ToString() +
                    Environment.NewLine +
                    msg.Status.ToString() +
                    Environment.NewLine +
                    (!msg.DateCreated.HasValue? "Null" : msg.DateCreated.ToString()) +
                    Environment.NewLine +
                    (!msg.DateSent.HasValue? "Null" : msg.DateSent.ToString()) +
                    Environment.NewLine +
                    (!msg.DateUpdated.HasValue? "Null" : msg.DateUpdated.ToString()) +
                    Environment.NewLine +
                    msg.Direction.ToString() +
                    Environment.NewLine +
                    (!msg.ErrorCode.HasValue? "Null" : msg.ErrorCode.ToString()) +
                    Environment.NewLine +
                    (msg.ErrorMessage == null? "Null" : msg.ErrorMessage.ToString());
        }

        /// <summary>
        /// Setup requires all three credentials; a single empty one makes every network method
        /// throw or report not set up.
        /// </summary>
        public override bool IsSetup()
        {
            if (AccountSID == "")
            {
                return false;
            }
            if (AuthToken == "")
            {
                return false;
            }
            if (SenderID == "")
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Creates three text columns. IF NOT EXISTS makes repeated calls harmless, and the method
        /// always returns true.
        /// </summary>
        public override bool DBCreateEncrypted(SQLiteCommand sQCmd)
        {
            sQCmd.CommandText = @"CREATE TABLE IF NOT EXISTS 
                                            [SMSTwilio] (
                                                [AccountSID] VARCHAR(20),
                                                [AuthToken] VARCHAR(20),
                                                [SenderID] VARCHAR(20)
                                            );";

            sQCmd.ExecuteNonQuery();

            return true;
        }

        /// <summary>
        /// Opens and closes its own connection, creating the table if needed. SQLite and other
        /// errors are logged as Severe and returned as false.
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

                if (WelveRen.DBEncryptedTableExists(SQCmd, "SMSTwilio") == false)
                {
                    // Table does not exist, create it.

                    if (DBCreateEncrypted(SQCmd) == false)
                    {
                        return false;
                    }
                }

                SQCmd.CommandText = "SELECT COUNT(*) FROM [SMSTwilio];";

                // A non-zero count means UPDATE without a WHERE clause, which rewrites every
                // existing row; otherwise one row is inserted, so the table stays a single record.
                if ((long)SQCmd.ExecuteScalar() != 0)
                {
                    SQCmd.CommandText = "UPDATE [SMSTwilio] SET " +
                                        "[AccountSID]  = @AccountSID, " +
                                        "[AuthToken] = @AuthToken, " +
                                        "[SenderID] = @SenderID;";
                }
                else
                {
                    SQCmd.CommandText = "INSERT INTO [SMSTwilio] ([AccountSID], [AuthToken], [SenderID]) " +
                                        "VALUES (@AccountSID, @AuthToken, @SenderID);";
                }

                // The parameters are added after the statement is chosen because the UPDATE and
                // INSERT share the same three names; each value is stored encrypted.
                SQCmd.Parameters.Add("@AccountSID", DbType.String).Value = encryption.EncryptString(AccountSID);
                SQCmd.Parameters.Add("@AuthToken", DbType.String).Value = encryption.EncryptString(AuthToken);
                SQCmd.Parameters.Add("@SenderID", DbType.String).Value = encryption.EncryptString(SenderID);

                SQCmd.ExecuteNonQuery();
                SQDB.Close();
            }
            catch (SQLiteException SQLiteException)
            {
                swDebugLogFile.Write(@"Twilio SQlite Exception " + SQLiteException.ErrorCode.ToString(),
                    SQLiteException, GenericLogFile.Severe);
                return false;
            }
            catch (Exception Exception)
            {
                swDebugLogFile.Write("Twilio Generic Exception", Exception, GenericLogFile.Severe);
                return false;
            }
            finally
            {
                // Cleanup runs on every exit path, including the early return after a failed
                // create.
                SQCmd.Dispose();
                SQDB.Close();

                GC.Collect();
            }

            return true;
        }

        /// <summary>
        /// Relies on the caller's command and connection. A missing or empty table returns true and
        /// leaves the credentials unchanged.
        /// </summary>
        public override bool DBReadEncrypted(SQLiteCommand SQCmd)
        {
            Encryption Encryption = new Encryption(WelveRen.encryptionKey, false);

            if (WelveRen.DBEncryptedTableExists(SQCmd, "SMSTwilio"))
            {
                SQCmd.CommandText = "SELECT * FROM [SMSTwilio];";
                SQLiteDataReader SQDataReader = SQCmd.ExecuteReader();
                try
                {
                    if (SQDataReader.Read())
                    {
                        AccountSID = Encryption.DecryptString((string)SQDataReader["AccountSID"]);
                        AuthToken = Encryption.DecryptString((string)SQDataReader["AuthToken"]);
                        SenderID = Encryption.DecryptString((string)SQDataReader["SenderID"]);

                        // Extra rows fail the read after the first row's values have already been
                        // assigned to the properties.
                        if (SQDataReader.Read())
                        {
                            swDebugLogFile.Write("Settings Encrypted Database has extra SMSTwilio rows during Read encrypted settings file",
                                GenericLogFile.Severe);
                            return false;
                        }

                        // Each credential is checked after decryption, in order; the first empty
                        // one is logged and fails the read, and the properties keep what was read.
                        if (AccountSID == "")
                        {
                            swDebugLogFile.Write("SMSTwilio Account SID not set during Read encrypted settings file",
                                GenericLogFile.Severe);
                            return false;
                        }

                        if (AuthToken == "")
                        {
                            swDebugLogFile.Write("SMSTwilio Auth token not set during Read encrypted settings file",
                                GenericLogFile.Severe);
                            return false;
                        }

                        if (SenderID == "")
                        {
                            swDebugLogFile.Write("SMSTwilio From phone number not set during Read encrypted settings file",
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
        /// Gives the details dialog this instance and the main form; the credentials are saved only
        /// after the dialog closes.
        /// </summary>
        public override void EditDetails(LanguageStrings languageStrings, WelveRen mainForm)
        {
            using SMSTwilioDetails SMSTwilioDetails = new SMSTwilioDetails(languageStrings, this, mainForm);

            // Only Cancel skips saving; any other result writes the credentials, and a failed
            // write is reported through the main form.
            if (SMSTwilioDetails.ShowDialog(mainForm) == DialogResult.Cancel)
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

    // End of Twilio code

}
