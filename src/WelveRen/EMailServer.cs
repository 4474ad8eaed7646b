using System;
using System.Data;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Net.Sockets;

using BRATEVEL.BTD.Common;

using MailKit.Net.Smtp;
using MailKit.Security;
using MimeKit;

namespace WelveRen
{
    /// <summary>
    /// The SMTP server the e-mail notifications go through, edited by EMailServerDetails and kept
    /// as one encrypted row. An empty From address means no server is configured.
    /// </summary>
    public class EMailServer
    {
        private readonly LanguageStrings _languageStrings;
        private readonly GenericLogFile swDebugLogFile;

        public string Server { get; set; } = "";
        public int Port { get; set; } = 25;
        public bool SecureConnection { get; set; } = false;
        public string UserName { get; set; } = "";
        public string Password { get; set; } = "";
        public string FromMailboxAddress { get; set; } = "";
        public string SubjectText { get; set; } = "";

        public string DBTableName => "EMailServer";

        public EMailServer(LanguageStrings languageStrings, GenericLogFile SwDebugLogFile)
        {
            _languageStrings = languageStrings;
            swDebugLogFile = SwDebugLogFile;
        }

        /// <summary>
        /// The server and the From address are required; the user name only where the server
        /// asks for a login.
        /// </summary>
        public bool IsSetup()
        {
            if (Server == "")
            {
                return false;
            }

            if (FromMailboxAddress == "")
            {
                return false;
            }

            return true;
        }

        public EMailServer Copy()
        {
            return (EMailServer)MemberwiseClone();
        }

        /// <summary>
        /// False where the server cannot be reached, so the caller retries. A refusal (address,
        /// login, TLS) is logged and rethrown as permanent.
        /// </summary>
        public bool SendMessage(string MessageText, Recipient recipient)
        {
            if (IsSetup() == false)
            {
                swDebugLogFile.Write("EMail details have not been fully setup", GenericLogFile.Warning);
                throw new ArgumentException("EMail details have not been fully setup");
            }

            MimeMessage message = new MimeMessage();
            message.From.Add(MailboxAddress.Parse(FromMailboxAddress));
            message.To.Add(new MailboxAddress(recipient.RecipientName, recipient.EMailAddress));
            message.Subject = SubjectText;
            message.Body = new TextPart("plain") { Text = MessageText };

            return Connect(client => client.Send(message));
        }

        /// <summary>
        /// Connects and, where a user name is set, logs in, without sending anything.
        /// </summary>
        public bool NetworkCheck()
        {
            if (IsSetup() == false)
            {
                swDebugLogFile.Write("EMail details have not been fully setup", GenericLogFile.Warning);
                throw new ArgumentException("EMail details have not been fully setup");
            }

            return Connect(client => { });
        }

        /// <summary>
        /// A secure connection is TLS from the start on port 465 and STARTTLS on any other port.
        /// </summary>
        private bool Connect(Action<SmtpClient> action)
        {
            using (SmtpClient client = new SmtpClient())
            {
                try
                {
                    client.Connect(Server, Port, SecureConnection ? (Port == 465 ? SecureSocketOptions.SslOnConnect : SecureSocketOptions.StartTls) : SecureSocketOptions.None);
                    if (UserName != "")
                    {
                        client.Authenticate(UserName, Password);
                    }
                    action(client);
                    client.Disconnect(true);
                }
                catch (SocketException ex)
                {
                    swDebugLogFile.Write("EMail SocketException " + ex.SocketErrorCode + " - assuming network break", ex, GenericLogFile.Warning);
                    return false;
                }
                catch (IOException ex)
                {
                    swDebugLogFile.Write("EMail IOException - assuming network break", ex, GenericLogFile.Warning);
                    return false;
                }
                catch (TimeoutException ex)
                {
                    swDebugLogFile.Write("EMail Timeout - assuming network break", ex, GenericLogFile.Warning);
                    return false;
                }
                catch (Exception ex)
                {
                    swDebugLogFile.Write("EMail Exception:", ex, GenericLogFile.Warning);
                    throw;
                }
            }
            return true;
        }

        public bool DBCreateEncryptedEMailServer(SQLiteCommand sQCmd)
        {
            sQCmd.CommandText = @"CREATE TABLE IF NOT EXISTS 
                                            [EMailServer] (
                                                [Server] VARCHAR(20),
                                                [Port] VARCHAR(20),
                                                [SecureConnection] VARCHAR(20),
                                                [UserName] VARCHAR(20),
                                                [Password] VARCHAR(20),
                                                [FromMailboxAddress] VARCHAR(20),
                                                [SubjectText] VARCHAR(20)
                                            );";
            sQCmd.ExecuteNonQuery();
            return true;
        }

        /// <summary>
        /// Keeps one row, updating if any row exists and inserting otherwise. Any database error is
        /// logged and returns false.
        /// </summary>
        public bool DBWriteEncrypted()
        {
            Encryption encryption = new Encryption(WelveRen.encryptionKey, true);
            SQLiteConnection SQDB = WelveRen.SetupEncryptedDatabase();
            SQLiteCommand SQCmd = SQDB.CreateCommand();

            try
            {
                SQDB.Open();

                if (WelveRen.DBEncryptedTableExists(SQCmd, DBTableName) == false)
                {
                    DBCreateEncryptedEMailServer(SQCmd);
                }

                SQCmd.CommandText = "SELECT COUNT(*) FROM [EMailServer];";

                if ((long)SQCmd.ExecuteScalar() != 0)
                {
                    SQCmd.CommandText = "UPDATE [EMailServer] SET [Server] = @Server, [Port] = @Port, [SecureConnection] = @SecureConnection, " +
                                        "[UserName] = @UserName, [Password] = @Password, [FromMailboxAddress] = @FromMailboxAddress, [SubjectText] = @SubjectText;";
                }
                else
                {
                    SQCmd.CommandText = "INSERT INTO [EMailServer] ([Server], [Port], [SecureConnection], [UserName], [Password], [FromMailboxAddress], [SubjectText]) " +
                                        "VALUES (@Server, @Port, @SecureConnection, @UserName, @Password, @FromMailboxAddress, @SubjectText);";
                }

                SQCmd.Parameters.Add("@Server", DbType.String).Value = encryption.EncryptString(Server);
                SQCmd.Parameters.Add("@Port", DbType.String).Value = encryption.EncryptString(Port.ToString(CultureInfo.InvariantCulture));
                SQCmd.Parameters.Add("@SecureConnection", DbType.String).Value = encryption.EncryptString(SecureConnection.ToString());
                SQCmd.Parameters.Add("@UserName", DbType.String).Value = encryption.EncryptString(UserName);
                SQCmd.Parameters.Add("@Password", DbType.String).Value = encryption.EncryptString(Password);
                SQCmd.Parameters.Add("@FromMailboxAddress", DbType.String).Value = encryption.EncryptString(FromMailboxAddress);
                SQCmd.Parameters.Add("@SubjectText", DbType.String).Value = encryption.EncryptString(SubjectText);

                SQCmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                swDebugLogFile.Write("EMail Server DB write Exception", ex, GenericLogFile.Severe);
                return false;
            }
            finally
            {
                SQCmd.Dispose();
                SQDB.Close();
                GC.Collect();
            }

            return true;
        }

        /// <summary>
        /// The caller passes a command on an open connection. A missing or empty table leaves the
        /// properties unchanged and returns true; extra rows or an empty From address return false.
        /// </summary>
        public bool DBReadEncrypted(SQLiteCommand SQCmd)
        {
            Encryption encryption = new Encryption(WelveRen.encryptionKey, false);

            if (WelveRen.DBEncryptedTableExists(SQCmd, DBTableName))
            {
                SQCmd.CommandText = "SELECT * FROM [EMailServer];";
                SQLiteDataReader SQDataReader = SQCmd.ExecuteReader();
                try
                {
                    if (SQDataReader.Read())
                    {
                        Server = encryption.DecryptString((string)SQDataReader["Server"]);
                        Port = int.Parse(encryption.DecryptString((string)SQDataReader["Port"]), CultureInfo.InvariantCulture);
                        SecureConnection = bool.Parse(encryption.DecryptString((string)SQDataReader["SecureConnection"]));
                        UserName = encryption.DecryptString((string)SQDataReader["UserName"]);
                        Password = encryption.DecryptString((string)SQDataReader["Password"]);
                        FromMailboxAddress = encryption.DecryptString((string)SQDataReader["FromMailboxAddress"]);
                        SubjectText = encryption.DecryptString((string)SQDataReader["SubjectText"]);

                        if (SQDataReader.Read())
                        {
                            swDebugLogFile.Write("Settings Encrypted Database has extra EMailServer rows during Read encrypted settings file", GenericLogFile.Severe);
                            return false;
                        }

                        if (FromMailboxAddress == "")
                        {
                            swDebugLogFile.Write("EMailServer From address not set during Read encrypted settings file", GenericLogFile.Severe);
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
        /// Removes the stored record; a missing table is nothing to remove.
        /// </summary>
        public bool DBDeleteEncrypted()
        {
            SQLiteConnection SQDB = WelveRen.SetupEncryptedDatabase();
            SQLiteCommand SQCmd = SQDB.CreateCommand();

            try
            {
                SQDB.Open();

                if (WelveRen.DBEncryptedTableExists(SQCmd, DBTableName))
                {
                    SQCmd.CommandText = "DELETE FROM [EMailServer];";
                    SQCmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                swDebugLogFile.Write("EMail Server DB delete Exception", ex, GenericLogFile.Severe);
                return false;
            }
            finally
            {
                SQCmd.Dispose();
                SQDB.Close();
                GC.Collect();
            }

            return true;
        }
    }
}
