// Stands in for the SMS gateways' web services (IntelliSMS, Vonage, TextMagic), which cannot be
// reached from this machine: one gateway on this machine that the three client stand-ins send through.
using System;
using System.Globalization;
using System.IO;
using System.Net;

namespace Vonage.Common
{
    /// <summary>
    /// The folder named by SMS_GATEWAY_DIR is the account: the file "credit" holds the units left,
    /// the file "outbox" gets one tab-separated line per message (id, to, from, text). An unset
    /// variable or an absent folder is an unreachable gateway. (It sits in Vonage.Common, which
    /// the program imports.)
    /// </summary>
    internal static class LocalGateway
    {
        public const string FolderVariable = "SMS_GATEWAY_DIR";

        /// <summary>
        /// The units left on the account.
        /// </summary>
        public static int Balance()
        {
            return int.Parse(File.ReadAllText(Path.Combine(Folder(), "credit")).Trim(), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Appends the message to the outbox and takes one unit. Returns the new message id, or
        /// null where no credit is left (nothing is sent).
        /// </summary>
        public static string Send(string to, string from, string text)
        {
            string folder = Folder();
            int credit = Balance();
            if (credit <= 0)
            {
                return null;
            }
            string outbox = Path.Combine(folder, "outbox");
            string id = ((File.Exists(outbox) ? File.ReadAllLines(outbox).Length : 0) + 1).ToString(CultureInfo.InvariantCulture);
            File.AppendAllText(outbox, id + "\t" + to + "\t" + from + "\t" + text + Environment.NewLine);
            File.WriteAllText(Path.Combine(folder, "credit"), (credit - 1).ToString(CultureInfo.InvariantCulture));
            return id;
        }

        /// <summary>
        /// Throws the WebException of a failed connection where the folder is absent.
        /// </summary>
        private static string Folder()
        {
            string folder = Environment.GetEnvironmentVariable(FolderVariable);
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
            {
                throw new WebException("Unable to connect to the SMS gateway", WebExceptionStatus.ConnectFailure);
            }
            return folder;
        }
    }
}
