/*
 * Declares shared definitions for the main form: bit-flag categories for activity logging, a
 * message handler signature, notification kinds, static settings shared by every instance, and the
 * default texts of the settings database section. Those texts are registered after
 * languageTagPrefix is set to LTPSettingsDB, so each tag is stored under that prefix and is read
 * back through TranslateSettingsDB.
 */
using System.Windows.Forms;
using BRATEVEL.BTD.Common;
namespace WelveRen
{
	public partial class WelveRen : Form, IFormAlignment, BRATEVEL.BTD.AnyClient.IMessageActions
	{
		/// <summary>
		/// Each named category below All is one distinct bit, so categories combine into a mask,
		/// e.g. Queued | Sent is 0x28; None has no bits set.
		/// </summary>
		public enum ActivityLoggingCategories
		{
			None = 0x0,
			General = 0x1,
			LoggingError = 0x2,
			Event = 0x4,
			Queued = 0x8,
			RemovedFromQueue = 0x10,
			Sent = 0x20,
			SeriousError = 0x40,
			NotQueued = 0x80,
			TemporaryError = 0x100,
			PermanentSendError = 0x200,
			NetworkCheckSent = 0x400,
			ResendSuccess = 0x800,
			/// <summary>
			/// All sets the low 16 bits, which covers every category above (the highest is 0x800).
			/// AllButLogging is 0xFFFF with bit 0x2 cleared, so it keeps every category except
			/// LoggingError.
			/// </summary>
			All = 0xFFFF,
			AllButLogging = 0xFFFD
		}

		public delegate void MessageHandlerDelegate(string Message);

		public enum NotificationTypes
		{
			Alert = 0,
			Warning = 1,
			Fault = 2,
		}

		/// <summary>
		/// These statics are shared by every WelveRen instance and start empty, false, null or zero
		/// until assigned.
		/// </summary>
		public static string InstanceSuffix = "";
		public static bool AutoColumnAdjust = false;
		public static bool AutoRowAdjust = false;
		public static bool AutoLineAdjust = false;
		public static byte[] encryptionKey = null;
		public static string settingsEncryptedDBPath = "";
		public static int UserEncryptedKeyOrdinal = 0;
		public static string settingsPlainTextDBPath = "";
		#region LanguageTags
		#region SettingsDB	// SettingsDB.cs

		private void SettingsDBAddDefaultTranslations()
		{
			// The prefix must be set first, because AddDefaultTranslation prepends whatever
			// languageTagPrefix holds when it runs.
			languageTagPrefix = LTPSettingsDB;
			AddDefaultTranslation("ReadingSettingsDatabase", "Initialisation error operation description", "Reading settings database");
			AddDefaultTranslation("SettingsDatabaseCorrupt", "Initialisation error message", "Settings database corrupt");
			AddDefaultTranslation("SettingsDatabaseFileNotFound", "Initialisation error message", "Settings database file not found");
			AddDefaultTranslation("SettingsDatabaseReadError", "Initialisation error message", "Settings database read error");
			AddDefaultTranslation("CreatingSettingsDatabaseForTheFirstTime", "Initialisation error operation description", "Creating settings database for the first time");
			AddDefaultTranslation("ErrorCreatingSettingsDatabase", "Initialisation error message", "Error creating settings database");
			AddDefaultTranslation("InstallationCheck", "Initialisation error operation description", "Installation Check");
			AddDefaultTranslation("SoftwareHasNotBeenInstalledProperlyOnThisPC", "Initialisation error message", "Software has not been installed properly on this PC");
			AddDefaultTranslation("UnableToConfigureDatabaseForThisPC", "Initialisation error message", "Unable to configure database for this PC");
			// The SPACES! note flags a translation whose trailing space is part of the text,
			// because the operation description is joined straight after it.
			AddDefaultTranslation("InitialisationErrorDuring", "SPACES! Initialisation error common text", "Initialisation error during ");
			AddDefaultTranslation("ReferToSoftwareUserGuide", "Initialisation error common text", "Refer to software user guide");
			AddDefaultTranslation("UnableToContinue", "Initialisation error common text", "Unable to continue");
			AddDefaultTranslation("VerifySettingsDatabase", "Initialisation Prompt", "Verify settings database");
			AddDefaultTranslation("SettingsDatabaseHasBeenCopiedFromAnotherPC", "Initialisation Prompt", "Settings Database has been copied from another PC");
			AddDefaultTranslation("LoginToConfigureSettingsDatabaseForThisPC", "Initialisation Prompt", "Login to configure settings database for this PC");
			AddDefaultTranslation("ErrorWritingToSettingsDatabase", "", "Error writing to settings database");
			AddDefaultTranslation("ErrorDeletingFromSettingsDatabase", "", "Error deleting from settings database");
		}

		private void SettingsDBSetLanguageStrings()
		{
		}
		#endregion
		#endregion
	}
}
