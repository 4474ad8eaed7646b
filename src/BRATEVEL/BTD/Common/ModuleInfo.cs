using System;
using System.Linq;

namespace BRATEVEL.BTD.Common
{
    /// <summary>
    /// What the server reports of each module in MODULE-INFO messages.
    /// </summary>
    public static class ModuleInfo
    {
        /// <summary>
        /// Index into ModuleInfos, as sent in MODULE-INFO.
        /// </summary>
        public enum Modules { WelveRen }

        /// <summary>
        /// The file type written in the header of each settings file.
        /// </summary>
        public enum SettingsModules { WelveRen, Messenger }

        public class ModuleDetails
        {
            public string Version = "";
            public string SerialNumber = "";
            public string BuildDate = "";
            public string PartNumber = "";
        }

        /// <summary>
        /// One entry per module; a field holding "N/A" is not overwritten.
        /// </summary>
        public static ModuleDetails[] ModuleInfos = Enum.GetValues(typeof(Modules)).Cast<Modules>().Select(m => new ModuleDetails()).ToArray();
    }
}
