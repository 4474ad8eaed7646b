using System;

namespace BRATEVEL.XMLClientSettings
{
    /// <summary>
    /// Data structure moved from the shared part of the startup screen into the Client Settings object here.
    /// </summary>
    public struct MiscSettings
    {
        /// <summary>
        /// Settings gathered in one value type; assigning the struct copies all fields, so changes
        /// to a copy do not reach the stored settings.
        /// </summary>
        public string BTDModelName;
        public bool PopupOnFault;
        /// <summary>
        /// This switch covers both channels, while the two fields below stop
        /// SMS or e-mail separately.
        /// </summary>
        public bool StopAllMessages;
        public bool StopAllSMSMessages;
        public bool StopAllEMailMessages;
        public bool AutoStartProgram;
        public bool AutoStartMinimised;
        public string LanguageName;
        public string MessageBTDLocation;
        public string MessageExtraText;
        /// <summary>
        /// A time of day held as a TimeSpan offset from midnight, which together with
        /// TimeControlUntil bounds a daily window.
        /// </summary>
        public TimeSpan TimeControlFrom;
        public TimeSpan TimeControlUntil;
        /// <summary>
        /// Holds the name of the SMS provider in use rather than a provider object, so the choice
        /// survives as plain text in saved settings.
        /// </summary>
        public string SMSServiceProviderName;   //Used to store whichever SMS provider that we are currently using (provides backwards compatibility with the IntelliSoft Dll).
    }
}
