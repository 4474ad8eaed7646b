using System;

namespace BRATEVEL.BTD.Common
{
    /// <summary>
    /// Terminal mode replies from the detector.
    /// </summary>
    public static class TerminalLog
    {
        /// <summary>
        /// The category bits a TERMINAL-LOG message carries, taken as sent.
        /// </summary>
        [Flags]
        public enum LogCategories
        {
            None = 0
        }
    }
}
