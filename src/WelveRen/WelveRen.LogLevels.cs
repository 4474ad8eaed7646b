using BRATEVEL.BTD.Common;

namespace WelveRen
{
    /// <summary>
    /// Colour names for log levels, as the SMS sender writes them. Each colour is the activity
    /// category that the e-mail sender writes in the same place.
    /// </summary>
    static class LoggingRichTextBox
    {
        public const ushort Black = (ushort)WelveRen.ActivityLoggingCategories.Sent;
        public const ushort Blue = (ushort)WelveRen.ActivityLoggingCategories.NotQueued;
        public const ushort DarkBlue = (ushort)WelveRen.ActivityLoggingCategories.NetworkCheckSent;
        public const ushort Green = (ushort)WelveRen.ActivityLoggingCategories.ResendSuccess;
        public const ushort Red = (ushort)WelveRen.ActivityLoggingCategories.TemporaryError;
        public const ushort FatalError = (ushort)WelveRen.ActivityLoggingCategories.PermanentSendError;
        public const ushort Exception = 8192;
    }

    /// <summary>
    /// The software debug log's level names used by the settings file reads.
    /// </summary>
    static class SWDebugLog
    {
        public static class LogLevel
        {
            public const ushort ErrorMessage = GenericLogFile.Severe;
        }
    }
}
