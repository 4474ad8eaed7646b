/*
 * Holds one notification recipient's settings and moves them to and from the Recipients table in
 * SQLite. Text columns pass through Encryption with WelveRen.encryptionKey before they are written
 * and after they are read; the boolean switches are stored as they are. The row ID in _id ties the
 * object to its row: DBReadEncrypted sets it from the reader, an insert through DBWriteEncrypted
 * sets it from the new row, and later updates and deletes target that ID.
 * DBCreateEncryptedRecipients must have made the table on a command the caller supplies before any
 * row is written. Write and delete failures are logged to the debug log and reported as false, not
 * thrown.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using BRATEVEL.BTD.Common;

namespace WelveRen
{
    /// <summary>
    /// One person notified by SMS and/or e-mail, kept as a row of the Recipients table in the
    /// encrypted database (texts encrypted, switches plain).
    /// </summary>
    public class Recipient
    {
        /// <summary>
        /// Receives the error-level entries when a database write or delete fails.
        /// </summary>
        private readonly GenericLogFile _swDebugLogFile;

        // The row's ID, set when the recipient is read or first written.
        private long _id;
        /// <summary>
        /// The text properties start as empty strings rather than null, and each is encrypted into
        /// a NOT NULL column on write.
        /// </summary>
        public string RecipientName { get; set; } = "";
        /// <summary>
        /// The switches are stored unencrypted, as BOOLEAN columns.
        /// </summary>
        public bool RecipientEnabled { get; set; }
        /// <summary>
        /// NotificationTypeEnabled picks one of these three for a given notification type.
        /// </summary>
        public bool SendAlerts { get; set; }
        public bool SendWarnings { get; set; }
        public bool SendFaults { get; set; }
        /// <summary>
        /// SendSMS and SendEMail choose the channel: SourceDestInfo queues the recipient on its SMS
        /// or e-mail instance only when the matching flag is set.
        /// </summary>
        public bool SendSMS { get; set; }
        public bool SendEMail { get; set; }
        /// <summary>
        /// Not sent to during the Settings tab's time control period.
        /// </summary>
        public bool TimeControl { get; set; }
        public string JobDescription { get; set; } = "";
        /// <summary>
        /// Kept as typed; MobilePhoneNumberStripped gives the digits-and-plus form.
        /// </summary>
        public string MobilePhoneNumber { get; set; } = "";
        public string EMailAddress { get; set; } = "";
        public string Notes { get; set; } = "";

        /// <summary>
        /// _id stays 0 until a read or an insert, so an update or delete before then matches no
        /// row, because AUTOINCREMENT IDs start at 1.
        /// </summary>
        public Recipient(GenericLogFile swDebugLogFile)
        {
            _swDebugLogFile = swDebugLogFile;
        }

        /// <summary>
        /// The number with only its digits and '+' kept, e.g. "+44 7700 900-123" gives "+447700900123".
        /// </summary>
        public string MobilePhoneNumberStripped
        {
            // Filters character by character, so a '+' is kept wherever it appears, and an empty
            // number gives an empty string.
            get { return new string(MobilePhoneNumber.Where(c => (c >= '0' && c <= '9') || c == '+').ToArray()); }
        }

        public bool NotificationTypeEnabled(WelveRen.NotificationTypes notificationType)
        {
            // Any value other than Alert or Warning falls to the default and answers with
            // SendFaults.
            switch (notificationType)
            {
                case WelveRen.NotificationTypes.Alert:
                    return SendAlerts;
                case WelveRen.NotificationTypes.Warning:
                    return SendWarnings;
                default:
                    return SendFaults;
            }
        }

        public Recipient Copy()
        {
            // MemberwiseClone is shallow: the copy keeps the same _id and log, so writing it with
            // update true rewrites the original's row. Strings are immutable, so changing a field
            // on the copy leaves the original as it was.
            return (Recipient)MemberwiseClone();
        }

        /// <summary>
        /// Runs on a command the caller has opened. IF NOT EXISTS leaves an existing table, with
        /// its rows, as it is.
        /// </summary>
        public void DBCreateEncryptedRecipients(SQLiteCommand sQCmd)
        {
            // With AUTOINCREMENT, SQLite does not reuse the ID of a deleted row for a later
            // insert.
            sQCmd.CommandText = @"CREATE TABLE IF NOT EXISTS 
                                            [Recipients] (
                                                [ID] INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,
                                                [RecipientName] TEXT NOT NULL,
                                                [RecipientEnabled] BOOLEAN NOT NULL,
                                                [SendAlerts] BOOLEAN NOT NULL,
                                                [SendWarnings] BOOLEAN NOT NULL,
                                                [SendFaults] BOOLEAN NOT NULL,
                                                [SendSMS] BOOLEAN NOT NULL,
                                                [SendEMail] BOOLEAN NOT NULL,
                                                [TimeControl] BOOLEAN NOT NULL,
                                                [JobDescription] TEXT NOT NULL,
                                                [MobilePhoneNumber] TEXT NOT NULL,
                                                [EMailAddress] TEXT NOT NULL,
                                                [Notes] TEXT NOT NULL
                                            );";
            sQCmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Update rewrites this recipient's row; otherwise a new row is inserted and its ID kept.
        /// </summary>
        public bool DBWriteEncrypted(bool update)
        {
            // A new Encryption is built with the shared key for each write.
            Encryption encryption = new Encryption(WelveRen.encryptionKey, true);
            // The connection is opened inside the try, so an open failure is also logged and
            // returned as false.
            SQLiteConnection sQConn = WelveRen.SetupEncryptedDatabase();
            SQLiteCommand sQCmd = sQConn.CreateCommand();
            try
            {
                sQConn.Open();
                if (update)
                {
                    sQCmd.CommandText = "UPDATE [Recipients] SET [RecipientName] = @RecipientName, [RecipientEnabled] = @RecipientEnabled, " +
                                        "[SendAlerts] = @SendAlerts, [SendWarnings] = @SendWarnings, [SendFaults] = @SendFaults, [SendSMS] = @SendSMS, " +
                                        "[SendEMail] = @SendEMail, [TimeControl] = @TimeControl, [JobDescription] = @JobDescription, " +
                                        "[MobilePhoneNumber] = @MobilePhoneNumber, [EMailAddress] = @EMailAddress, [Notes] = @Notes WHERE [ID] = @ID;";
                    // Only the UPDATE needs @ID. The parameters added after it serve both
                    // statements, so their names must match the placeholders in both.
                    sQCmd.Parameters.Add("@ID", DbType.Int64).Value = _id;
                }
                else
                {
                    sQCmd.CommandText = "INSERT INTO [Recipients] ([RecipientName], [RecipientEnabled], [SendAlerts], [SendWarnings], [SendFaults], " +
                                        "[SendSMS], [SendEMail], [TimeControl], [JobDescription], [MobilePhoneNumber], [EMailAddress], [Notes]) " +
                                        "VALUES (@RecipientName, @RecipientEnabled, @SendAlerts, @SendWarnings, @SendFaults, " +
                                        "@SendSMS, @SendEMail, @TimeControl, @JobDescription, @MobilePhoneNumber, @EMailAddress, @Notes);";
                }
                // Each text value is encrypted before binding; the switches are bound as plain
                // booleans.
                sQCmd.Parameters.Add("@RecipientName", DbType.String).Value = encryption.EncryptString(RecipientName);
                sQCmd.Parameters.Add("@RecipientEnabled", DbType.Boolean).Value = RecipientEnabled;
                sQCmd.Parameters.Add("@SendAlerts", DbType.Boolean).Value = SendAlerts;
                sQCmd.Parameters.Add("@SendWarnings", DbType.Boolean).Value = SendWarnings;
                sQCmd.Parameters.Add("@SendFaults", DbType.Boolean).Value = SendFaults;
                sQCmd.Parameters.Add("@SendSMS", DbType.Boolean).Value = SendSMS;
                sQCmd.Parameters.Add("@SendEMail", DbType.Boolean).Value = SendEMail;
                sQCmd.Parameters.Add("@TimeControl", DbType.Boolean).Value = TimeControl;
                sQCmd.Parameters.Add("@JobDescription", DbType.String).Value = encryption.EncryptString(JobDescription);
                sQCmd.Parameters.Add("@MobilePhoneNumber", DbType.String).Value = encryption.EncryptString(MobilePhoneNumber);
                sQCmd.Parameters.Add("@EMailAddress", DbType.String).Value = encryption.EncryptString(EMailAddress);
                sQCmd.Parameters.Add("@Notes", DbType.String).Value = encryption.EncryptString(Notes);
                sQCmd.ExecuteNonQuery();
                if (!update)
                {
                    // LastInsertRowId is read on the same connection right after the insert and
                    // before Close, so it is this row's ID. For example, if the highest ID used so
                    // far was 7, the new row and _id become 8.
                    _id = sQConn.LastInsertRowId;
                }
            }
            catch (SQLiteException ex)
            {
                // SQLite errors are logged with their error code, and the caller gets false.
                _swDebugLogFile.Write("Recipient SQlite Exception " + ex.ErrorCode.ToString(), ex, GenericLogFile._ERROR_LOGGING);
                return false;
            }
            catch (Exception ex)
            {
                // Any other exception is logged and also returns false.
                _swDebugLogFile.Write("Recipient Generic Exception", ex, GenericLogFile._ERROR_LOGGING);
                return false;
            }
            finally
            {
                // The finally block runs on success and after the catch returns, so the command
                // and connection are released every time.
                sQCmd.Dispose();
                sQConn.Close();
                GC.Collect();
            }
            // True means the statement ran without an exception; an update that matched no row
            // still returns true.
            return true;
        }

        /// <summary>
        /// Fills this recipient from the reader's current row. A wrong key throws
        /// CryptographicException to the caller.
        /// </summary>
        public void DBReadEncrypted(SQLiteDataReader reader)
        {
            // Decrypts with the same shared key that DBWriteEncrypted encrypts with.
            Encryption encryption = new Encryption(WelveRen.encryptionKey, false);
            // SQLite INTEGER columns come back as Int64, so the cast is to long.
            _id = (long)reader["ID"];
            RecipientName = encryption.DecryptString((string)reader["RecipientName"]);
            // These casts rely on the BOOLEAN columns coming back as bool; a value of another type
            // throws InvalidCastException to the caller.
            RecipientEnabled = (bool)reader["RecipientEnabled"];
            SendAlerts = (bool)reader["SendAlerts"];
            SendWarnings = (bool)reader["SendWarnings"];
            SendFaults = (bool)reader["SendFaults"];
            SendSMS = (bool)reader["SendSMS"];
            SendEMail = (bool)reader["SendEMail"];
            TimeControl = (bool)reader["TimeControl"];
            JobDescription = encryption.DecryptString((string)reader["JobDescription"]);
            MobilePhoneNumber = encryption.DecryptString((string)reader["MobilePhoneNumber"]);
            EMailAddress = encryption.DecryptString((string)reader["EMailAddress"]);
            Notes = encryption.DecryptString((string)reader["Notes"]);
        }

        /// <summary>
        /// Builds its own connection from the path given, so the caller chooses the database file
        /// the row is deleted from.
        /// </summary>
        public bool DBDeleteEncryptedRecipientDetails(string settingsEncryptedDBPath)
        {
            SQLiteConnection sQConn = new SQLiteConnection("Data Source=" + settingsEncryptedDBPath + ";Version=3;");
            SQLiteCommand sQCmd = sQConn.CreateCommand();
            try
            {
                sQConn.Open();
                sQCmd.CommandText = "DELETE FROM [Recipients] WHERE [ID] = @ID;";
                // Deletes only the row with this object's ID. An ID with no row deletes nothing
                // and still returns true.
                sQCmd.Parameters.Add("@ID", DbType.Int64).Value = _id;
                sQCmd.ExecuteNonQuery();
            }
            catch (SQLiteException ex)
            {
                _swDebugLogFile.Write("Recipient SQlite Exception " + ex.ErrorCode.ToString(), ex, GenericLogFile._ERROR_LOGGING);
                return false;
            }
            catch (Exception ex)
            {
                _swDebugLogFile.Write("Recipient Generic Exception", ex, GenericLogFile._ERROR_LOGGING);
                return false;
            }
            finally
            {
                sQCmd.Dispose();
                sQConn.Close();
                GC.Collect();
            }
            return true;
        }
    }
}
