using System.Data.SQLite;

using BRATEVEL.BTD.Common;

namespace WelveRen
{
    /// <summary>
    /// The base of the SMS service providers. The Settings tab's combo box holds the provider
    /// objects, so an item shows as its ProviderName.
    /// </summary>
    public abstract class SMSBase
    {
        protected readonly GenericLogFile swDebugLogFile;

        protected SMSBase(GenericLogFile SwDebugLogFile)
        {
            swDebugLogFile = SwDebugLogFile;
        }

        public abstract string ProviderName { get; }

        /// <summary>
        /// False where the gateway cannot be reached, so the caller retries; an exception where
        /// the message can never go.
        /// </summary>
        public abstract bool SendMessage(string MessageText, Recipient recipient);

        public abstract bool NetworkCheck();

        public abstract bool GetBalanceString(out string BalanceString);

        public abstract string LastMessageStatus();

        public abstract bool IsSetup();

        public abstract bool DBCreateEncrypted(SQLiteCommand sQCmd);

        public abstract bool DBWriteEncrypted();

        public abstract bool DBReadEncrypted(SQLiteCommand SQCmd);

        public abstract void EditDetails(LanguageStrings languageStrings, WelveRen mainForm);

        public override string ToString()
        {
            return ProviderName;
        }
    }
}
