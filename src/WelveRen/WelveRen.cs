/*
 * Main window of a messaging application that passes alert, warning and fault notifications to
 * recipients by SMS and e-mail. The constructor builds the designer controls. The Load handler
 * then does the setup in a fixed order: ini file, logging, server link, language tables, settings
 * database, SMS providers, the six message queues and the sender threads. Only after all of that
 * succeeds does it show the window and start the status timer. Shown picks the first tab to
 * display and attaches validation to the settings tab. Debug tab pages named as off in the ini
 * file are removed outright, and later code tests for their absence.
 */
using BRATEVEL.BTD.AnyClient;
using BRATEVEL.BTD.Common;
using BRATEVEL.BTD.Server;
using BRATEVEL.Common;
using BRATEVEL.XMLClientSettings;
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace WelveRen
{
    public partial class WelveRen : Form, IFormAlignment, IMessageActions
	{
		private bool programChange = false;
        private bool nextModuleInfoToGetPending = true;
		private bool miscSettingsControlsReady = false;
		private int licenceRetriesMax = 3;
    /// <summary>
    /// Default is 7200 seconds, which is two hours. IniReadSettings can replace it from
    /// Delays/ClearQueueSeconds, and Load passes the result to every one of the six SourceDestInfo
    /// queues.
    /// </summary>
    private int clearQueueSeconds = 7200;
        private string exportActivityLogPath = "";
        private string exportRecipientsPath = "";
        private string exportSWDebugLogPath = "";
        private string lastLoginUserName = "";
        private string swDebugLogFolderPath = "";
        private string activityLogFolderPath = "";

        /// <summary>
        /// Name of the tab page that Shown selects. The ini file can change it, and if no page with
        /// this name is left in MainTabControl, Shown falls back to the activity log tab.
        /// </summary>
        private string startupTabPage = "ActivityLogTabPage";
        private string _languagesDBPath = "";
        /// <summary>
        /// Startup default, replaced in IniReadSettings by an ini value read in one of three
        /// encodings chosen by StartupLanguageReadMode.
        /// </summary>
        private string StartupLanguageName = "CurrentUICulture";
        private string _readLanguageName = "";
        /// <summary>
        /// Started only at the end of a successful Load, so it measures time since setup finished,
        /// not since the process began.
        /// </summary>
        private Stopwatch TimeSinceAppStart = new Stopwatch();
        /// <summary>
        /// Default of 500 milliseconds, which the ini key Delays/DelayAfterSendDisconnectToServerms
        /// can override.
        /// </summary>
        private int delayAfterSendDisconnectToServerms = 500;

        public BTDInfoStruct btdConfiguration;
		private StatusInfoStruct systemStatus;
        private SelftestInfoStruct selftestResults;
        private bool nextModuleInfoReplyPending = false;
		private int nextModuleInfoToGet = 0;
		private int LicenceGetRetriesLeft = 0;
		private MessageHandling _messageHandling;
		private string ActivationCode = "";
		private string _extraFilesPath = "";
		private LanguageStrings _languageStrings;
		public string EnglishWelveRen = "Lightning Works Messenger";
		public string TranslatedWelveRen = "";
		private string languageTagPrefix = "";
		private readonly string LTPGeneral = "LWM_General_";
		private readonly string LTPMainForm = "LWM_MainForm_";
		private readonly string LTPSettingsDB = "LWM_SettingsDB_";
		private readonly string LTPActivityLogTab = "LWM_ActivityLogTab_";
		private readonly string LTPRecipientsTab = "LWM_RecipientsTab_";
		private readonly string LTPSettingsTab = "LWM_SettingsTab_";
		private readonly string LTPUsersTab = "LWM_UsersTab_";
        private readonly string LTPSentMessages= "LWM_SentMessages_";

        private MiscSettings miscSettings;
        /// <summary>
        /// The SMS provider currently in use, handed to sMSSender in Load. The provider fields
        /// below hold each constructed provider so the active one can be swapped.
        /// </summary>
        public SMSBase SMSServiceProvider;
        private SMSTwilio sMSTwilio = null;
        private SMSIntelliSMS sMSIntelliSMS = null;
        private SMSVonage sMSVonage = null;
        private SMSTextMagicApi sMSTextMagicApi = null;
        private SMSTextMagicEMail sMSTextMagicEMail = null;
        /// <summary>
        /// Read from the ini file, section SMSProviders; it stays false unless the ini file sets
        /// it.
        /// </summary>
        private bool sMSTextMagicEMailEnabled = false;
        private EMailServer eMailServer;
        private GenericLogFile _swDebugLogFile;
        private GenericLogFile activityLogFile;
        private LWServer _lWServer;
        private EMailSender eMailSender;
        private SMSSender sMSSender;

        private bool flashOn;
        private bool StartupComplete;

        /// <summary>
        /// Six queues, one per channel (SMS or e-mail) and per notification type. Load builds them,
        /// and each channel's sender thread is given its three.
        /// </summary>
        private SourceDestInfo sMSAlertQueues;
        private SourceDestInfo sMSWarningQueues;
        private SourceDestInfo sMSFaultQueues;
        private SourceDestInfo eMailAlertQueues;
        private SourceDestInfo eMailWarningQueues;
        private SourceDestInfo eMailFaultQueues;

        private bool GlobalDisableLastAlertActive;
        private bool GlobalDisableLastWarningActive;
        private bool GlobalDisableLastFaultActive;
        private bool PopupLastLWServerConnectionFault;
        private bool PopupLastBTDConnectionFault;
        private bool PopupLastBTDFault;
        private SMSSender.SendStatus PopupLastSMSSendStatus;
        private EMailSender.SendStatus PopupLastEMailSendStatus;

        private User systemUser;

        private LoggingForm activityLoggingForm = null;
        private int activityTextBoxLeft;
        private int activityTextBoxTop;

        private LoggingForm softwareDebugLoggingForm = null;
        private int softwareDebugTextBoxLeft;
        private int softwareDebugTextBoxTop;

        private int logFileRoundRobin = 0;

        private bool GoodBTDStatusReceived;
        private bool LicenceActivated;
        private BRATEVEL.BTD.NetworkSettings.NetworkSettingsDialog networkSettingsDialog;
        private readonly bool xMLMigrationFailed = false;

        private const int maxUsers = 5;
		private const int maxRecipients = 50;
		public const int PWHashLen = 20;
		public const int PWSaltLen = 16;
		private const uint dBBratevelFileMagicNumber = 3912838555u;
		/// <summary>
		/// The settings file's type and version: type 1 is plain text and type 2 is encrypted, each
		/// currently at version 1.
		/// </summary>
		private const int dBFileTypePlainText = 1;
		private const int dBFileVersionPlainText = 1;
		private const int dBFileTypeEncrypted = 2;
		private const int dBFileVersionEncrypted = 1;
		private bool _FaultActive;
		private bool _AlertActive;
		private bool _WarningActive;
		private bool _CautionActive;
		private bool _btdConnected;
		private IniFile iniFile;
		private bool adminMode = false;
		private int lastFormHeight = 0;
		private int lastTabControlHeight = 0;
		/// <summary>
		/// Suffixes with a leading space, meant to be appended to an error text so it says which
		/// settings file read failed.
		/// </summary>
		public const string DuringReadEncryptedMessage = " during Read encrypted settings file";
		public const string DuringReadPlainTextMessage = " during Read plain text settings file";
		public string settingsPlainTextXMLPath = "";
		private bool tooManyClients = false;
		private int SMSServiceProviderOrdinal = 0;

		private System.ComponentModel.IContainer components;
		private MenuStrip FormTopMenuStrip;
		private ToolStripMenuItem FileToolStripMenuItem;
		private ToolStripMenuItem FileExitToolStripMenuItem;
		private ToolStripMenuItem FileNetworkToolStripMenuItem;
		private ToolStripMenuItem HelpToolStripMenuItem;
		private ToolStripMenuItem HelpAboutToolStripMenuItem;
		private ToolStripMenuItem HelpInstallUpdatedLanguageFileToolStripMenuItem;
		private PictureBox AlertPictureBox;
		private PictureBox EMailPictureBox;
		private PictureBox SMSPictureBox;
		private PictureBox BTDPictureBox;
		private PictureBox ConnectionPictureBox;
		private PictureBox WarningPictureBox;
		private Label AlertStatusLabel;
		private Label EMailStatusLabel;
		private Label SMSStatusLabel;
		private Label BTDStatusLabel;
		private Label ConnectionStatusLabel;
		private Label WarningStatusLabel;
		private ListView RecipientsListView;
		private ColumnHeader NameColumnHeader;
		private ColumnHeader EnabledColumnHeader;
		private ColumnHeader AlertsColumnHeader;
		private ColumnHeader WarningsColumnHeader;
		private ColumnHeader FaultsColumnHeader;
		private ColumnHeader SMSColumnHeader;
		private ColumnHeader EMailColumnHeader;
		private ColumnHeader TimeControlColumnHeader;
		private ColumnHeader JobDescriptionColumnHeader;
		private ColumnHeader MobilePhoneNumberColumnHeader;
		private ColumnHeader EmailAddressColumnHeader;
		private ColumnHeader NotesColumnHeader;
		private CheckBox StopAllEMailMessagesCheckBox;
		private CheckBox StopAllSMSMessagesCheckBox;
		private CheckBox StopAllMessagesCheckBox;
		private CheckBox AutoStartProgramOnStartupCheckBox;
		private Button AdminModeButton;
		private CheckBox StartMinimisedOnAutoStartCheckBox;
		private CheckBox PopupMessageOnFaultCheckBox;
		private Label LanguageLabel;
		private ComboBox LanguageComboBox;
		private Button ExportRecipientListButton;
		private Button EditSMSServiceProviderButton;
		private Button EditEmailServerDetailsButton;
		private TabControl MainTabControl;
		private TabPage SettingsTabPage;
		private TabPage RecipientsTabPage;
		private TabPage UsersTabPage;
		private TabPage BratevelTabPage;
		private Button EditRecipientButton;
		private Button DeleteRecipientButton;
		private Button AddRecipientButton;
		private Button EditUserButton;
		private Button DeleteUserButton;
		private Button AddUserButton;
		private ListView UsersListView;
		private ColumnHeader UserNameColumnHeader;
		private TextBox MessageBTDLocationTextBox;
		private Label MessageBTDLocationLabel;
		private TextBox MessageExtraTextTextBox;
		private Label MessageExtraTextLabel;
		private PictureBox ObreNixMessengerHeaderPictureBox;
		private PictureBox BratevelLogoGreyBackgroundPictureBox;
		private Button SaveSettingsButton;
		private GroupBox SettingsGroupBox;
		private Timer MiscTabLeaveTimer;
		private Button SendTestToAllButton;
		private Button SendTestToSelectedButton;
		private Button ShowLastSMSMessageStatusButton;
		private Button SMSCheckBalance;
		private GroupBox TimeControlGroupBox;
		private Label InhibitUntilTimeColonLabel;
		private Label InhibitFromTimeColonLabel;
		private ComboBox TimeControlUntilMinutesComboBox;
		private ComboBox TimeControlUntilHoursComboBox;
		private ComboBox TimeControlFromMinutesComboBox;
		private ComboBox TimeControlFromHoursComboBox;
		private Label InhibitUntilTimeLabel;
		private Label InhibitFromTimeLabel;
		private Label DontSendMessages;
		private Label SMSIndicatorLabel;
		private Label EMailIndicatorLabel;
		private Label ServerIndicatorLabel;
		private Label BTDIndicatorLabel;
		private Label WarningIndicatorLabel;
		private Label AlertIndicatorLabel;
		private Label TimeControlPeriodLabel;
		private Timer StatusUpdateTimer;
		private Label SMSServiceProviderLabel;
		private ComboBox SMSServiceProviderComboBox;
		private Button HideBratevelTabButton;
		private Button GetModuleInfoButton;
		private Button MiscTestButton;
		private Button RewriteEncryptedDBTablesButton;
		private TabPage SoftwareDebugLogTabPage;
		private TextBox SoftwareDebugTextBox;
		private TabPage ActivityLogTabPage;
		private TextBox ActivityTextBox;
		private CheckBox AllowConnectCheckBox;
		private CheckBox OverrideAlertCheckBox;
		private CheckBox OverrideWarningCheckBox;
		private CheckBox OverrideFaultCheckBox;
		private CheckBox OverrideServerStatesCheckBox;
		private Button CloseFloatingActivityLogButton;
		private Button FloatingActivityLogToFrontButton;
		private Button CloseFloatingSwDebugLogButton;
		private Button FloatingSwDebugToFrontButton;
		private NotifyIcon AppNotifyIcon;
		private Button ClearActivityLogButton;
		private Button ExportActivityLogToFileButton;
		private Button ClearSwDebugLogButton;
		private Button ExportSwDebugLogToFileButton;
		private CheckBox MaskDFConfigFaultButton;
		private CheckBox FreezeTextBoxUpdateSwDebugLogCheckBox;
		private Button CreateLanguageDatabaseButton;
		private Button CheckLanguageDatabaseButton;
		private Button ImportLanguageButton;
		private Button ListTagsWithSpacesButton;
		private Button CheckTranslateCallsButton;
		private CheckBox OverrideCautionCheckBox;
		private ToolStripMenuItem SetBTDTypeToolStripMenuItem;
		private ToolStripMenuItem SetBTDType200ToolStripMenuItem;
		private ToolStripMenuItem SetBTDType300ToolStripMenuItem;

		/// <summary>
		/// Win32 imports that read and write a window attribute selected by nIndex on the window
		/// handle hWnd.
		/// </summary>
		[DllImport("USER32.DLL", EntryPoint = "GetWindowLong")]
		public static extern IntPtr GetWindowLong(IntPtr hWnd, int nIndex);

		[DllImport("USER32.DLL", EntryPoint = "SetWindowLong")]
		public static extern IntPtr SetWindowLong(IntPtr hWnd, int nIndex, IntPtr dwNewLong);

        /// <summary>
        /// Normal entry constructor. If building the controls throws, it reports the exception in a
        /// message box and asks the application to exit instead of letting the exception escape.
        /// </summary>
        public WelveRen(string instanceSuffix)
		{
			InstanceSuffix = instanceSuffix;
			try
			{
				InitializeComponent();
                SetColumnHeaderNames();
            }
			catch (Exception ex)
			{
				MessageBox.Show("Unhandled Exception during form Initialization :" + Environment.NewLine + ex.ToString(), "Program Aborting", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				Application.Exit();
			}
		}

		/// <summary>
		/// Alternative constructor that takes ready-made language strings. It has no exception
		/// guard, so a failure in InitializeComponent reaches the caller.
		/// </summary>
		public WelveRen(LanguageStrings languageStrings)
		{
			_languageStrings = languageStrings;
			InitializeComponent();
            SetColumnHeaderNames();
		}

        /// <summary>
        /// Gives each column header a Name equal to its field name, so the columns can be looked up
        /// by string key in ListView.Columns.
        /// </summary>
        private void SetColumnHeaderNames()
        {
            UserNameColumnHeader.Name = "UserNameColumnHeader";
            NameColumnHeader.Name = "NameColumnHeader";
            EnabledColumnHeader.Name = "EnabledColumnHeader";
            AlertsColumnHeader.Name = "AlertsColumnHeader";
            WarningsColumnHeader.Name = "WarningsColumnHeader";
            FaultsColumnHeader.Name = "FaultsColumnHeader";
            SMSColumnHeader.Name = "SMSColumnHeader";
            EMailColumnHeader.Name = "EMailColumnHeader";
            TimeControlColumnHeader.Name = "TimeControlColumnHeader";
            JobDescriptionColumnHeader.Name = "JobDescriptionColumnHeader";
            MobilePhoneNumberColumnHeader.Name = "MobilePhoneNumberColumnHeader";
            EmailAddressColumnHeader.Name = "EmailAddressColumnHeader";
            NotesColumnHeader.Name = "NotesColumnHeader";
        }

		/// <summary>
		/// Static handler for unhandled UI-thread exceptions. The finally block makes sure
		/// Application.Exit runs even if showing the message box itself throws.
		/// </summary>
		public static void WelveRen_UIThreadException(object sender, System.Threading.ThreadExceptionEventArgs t)
		{
			try
			{
				MessageBox.Show("Unhandled Exception:" + Environment.NewLine + t.Exception.ToString(), "Program Aborting", MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
			finally
			{
				Application.Exit();
			}
		}

		private void WelveRen_Load(object sender, EventArgs e)
		{
			bool Error = false;
			bool ErrorLangMissng = false;
			// Starting heights of the form and the tab control, recorded before any tab pages are
			// removed or resized.
			lastFormHeight = Height;
			lastTabControlHeight = MainTabControl.Height;
			// Resets the sensor model before settings are read; CheckAndSetBTDModel sets it for
			// real later in Load.
			BTDModel.SetBTDModel(BTDModel.SensorModels.NotSet);
			// Must run first. It sets StartupLanguageName, the queue and licence delays, and
			// removes debug tabs before anything below reads them.
			IniReadSettings();
			AlignMeCentreScreen();
			// The window stays hidden during setup and becomes visible only near the end of the
			// try block, so a failed Load never shows a half-built form.
			Visible = false;
            try
			{
				DBSetPaths();
				// Debug logging must exist before the server object and the SMS and e-mail
				// classes, because they all receive _swDebugLogFile.
				SetupSwDebugLogging();
				SetDefaultMiscSettings();
				// The server gets callbacks for saving network settings, handling incoming
				// messages, reporting a disconnect and restarting module-info requests. After this
				// point, server events come back into this form through those callbacks.
				_lWServer = new LWServer(BTDModel.MessagePrefix, BTDModel.DefaultBroadcastPort, BTDModel.DefaultConnectionPort, "MESSENGER", _swDebugLogFile, WriteXMLNetworkSettings, HandleMessageFromServer, InvokeServerDisconnected, RestartGetModuleInfos);
				MigratePlainTextSettingsDB();
				SelectStartupLanguage();
				// LanguageName is passed by ref, so the call may change it, for example to another
				// language when the requested one is missing. The two out flags decide which error
				// message follows.
				SetupAndLoadLanguageTables(ref miscSettings.LanguageName, out Error, out ErrorLangMissng);
				SetupActivityLogging();
				// The first activity log entry can only be written here, after
				// SetupActivityLogging; the language errors found earlier are logged just after
				// it.
				activityLogFile.Write(TranslateMainForm("ApplicationStarted"), (ushort)ActivityLoggingCategories.General);
				if (Error)
				{
					new LanguageUtils().ShowLanguageLoadErrorMessages(true, false, miscSettings.LanguageName);
					activityLogFile.Write("Language Database Error.Default language strings will be used", (ushort)ActivityLoggingCategories.SeriousError);
				}
				else if (ErrorLangMissng)
				{
					// A missing language is only written to the debug log, whereas a database
					// error above is also shown to the user and recorded in the activity log as a
					// serious error.
					_swDebugLogFile.Write("Language Missing from database Error.Language changed to " + miscSettings.LanguageName, 64);
				}
				// Built-in user with no password hash or key, used as the acting user for actions
				// not tied to a login.
				systemUser = new User
				{
					UserName = "System",
					PasswordHash = null,
					EncryptedEncryptionKey = null
				};
				eMailServer = new EMailServer(_languageStrings, _swDebugLogFile);
				sMSTextMagicApi = new SMSTextMagicApi(_swDebugLogFile);
				sMSTextMagicEMail = new SMSTextMagicEMail(_swDebugLogFile, eMailServer, sMSTextMagicApi);
				// Each provider is built and assigned in turn, so SMSServiceProvider ends up
				// holding the last one constructed (sMSTwilio). That provider's ProviderName
				// becomes the default name in miscSettings.
				SMSServiceProvider = sMSTextMagicApi;
				sMSVonage = new SMSVonage(_swDebugLogFile);
				SMSServiceProvider = sMSVonage;
				sMSIntelliSMS = new SMSIntelliSMS(_swDebugLogFile);
				SMSServiceProvider = sMSIntelliSMS;
				sMSTwilio = new SMSTwilio(_swDebugLogFile);
				SMSServiceProvider = sMSTwilio;
				miscSettings.SMSServiceProviderName = SMSServiceProvider.ProviderName;// no longer used on db or config file, but used in code for default setting

                SetAllLanguageStrings();
				LoadSMSServiceProviderComboBox();

				LoadTimesComboBoxes();
				// Fills in null settings fields before the database read so that later code can
				// rely on them being set.
				if (!CheckNotNull())
					SetNotNull();
				// If the settings database cannot be read, the form closes and Load stops. The
				// Shown handler then sees IsDisposed and returns.
				if (!ReadSettingsDatabase())
				{
					Close();
					return;
				}
				CheckAutoStart();
				SetLanguageFromDBName();
				SetAdminMode(adminMode);
                // Setup also stops here if the sensor model cannot be settled; the senders and
                // server handler are never started in that case.
                if (!CheckAndSetBTDModel())
                {
                    Close();
                    return;
                }
                // Forces admin mode on when a debugger is attached on the machine named DEVPC,
                // overriding the setting applied just above.
                if (System.Diagnostics.Debugger.IsAttached && Environment.MachineName== "DEVPC")
				{// services are being debugged
					SetAdminMode(true);
				}
                // The bool argument marks e-mail queues (true) against SMS queues (false). All six
                // share clearQueueSeconds and the activity log.
                sMSAlertQueues =		new SourceDestInfo(_languageStrings, GeneralTranslate, false,	NotificationTypes.Alert,	clearQueueSeconds, activityLogFile);
				sMSWarningQueues =		new SourceDestInfo(_languageStrings, GeneralTranslate, false,	NotificationTypes.Warning,	clearQueueSeconds, activityLogFile);
				sMSFaultQueues =		new SourceDestInfo(_languageStrings, GeneralTranslate, false,	NotificationTypes.Fault,	clearQueueSeconds, activityLogFile);
				eMailAlertQueues =		new SourceDestInfo(_languageStrings, GeneralTranslate, true,	NotificationTypes.Alert,	clearQueueSeconds, activityLogFile);
				eMailWarningQueues =	new SourceDestInfo(_languageStrings, GeneralTranslate, true,	NotificationTypes.Warning,	clearQueueSeconds, activityLogFile);
				eMailFaultQueues =		new SourceDestInfo(_languageStrings, GeneralTranslate, true,	NotificationTypes.Fault,	clearQueueSeconds, activityLogFile);
				SentMessagesSetLanguageStrings();
                UpdateUserControlsStatus();
				UpdateRecipientControlsStatus();
				SetInitialIndicators();
				// Message handling reads configuration, status and self-test results through
				// getter delegates rather than holding copies. The three init calls follow
				// straight after construction.
				_messageHandling = new MessageHandling(this, _swDebugLogFile, GetBtdConfiguration, GetSystemStatus, GetSelftestResults);
				_messageHandling.MessageHandlerInit();
				_messageHandling.MessageHandlerInit200();
				_messageHandling.MessageHandlerInit300();
				// The server reads its ini settings before its handler starts, so the handler runs
				// with the configured values.
				_lWServer.IniReadSettings(iniFile);
				_lWServer.StartServerHandler();
				eMailSender = new EMailSender(_languageStrings, GeneralTranslate, this, _swDebugLogFile, activityLogFile);
				// Each sender reads its ini settings before its handler starts. The SMS sender is
				// also given its provider before it starts sending.
				eMailSender.IniReadSettings(iniFile);
				eMailSender.StartEMailSenderHandler(eMailAlertQueues, eMailWarningQueues, eMailFaultQueues, eMailServer);
				sMSSender = new SMSSender(_languageStrings, GeneralTranslate, this, _swDebugLogFile, activityLogFile);
				sMSSender.IniReadSettings(iniFile);
				sMSSender.ChangeSMSProvider(SMSServiceProvider);
				sMSSender.StartSMSSenderHandler(sMSAlertQueues, sMSWarningQueues, sMSFaultQueues, SMSServiceProvider);
                SetSenderTranslations();
				SetMiscSettingsControlsMiscTab();
				SetMiscSettingsControlsMainDialog();
				InitVersionInformation();
				// Records where the log text boxes sit on their tab pages before any floating log
				// window is opened.
				activityTextBoxLeft = ActivityTextBox.Left;
				activityTextBoxTop = ActivityTextBox.Top;
				// These buttons are shown only when the debug tab page survived the ini check in
				// IniReadSettings.
				FloatingActivityLogToFrontButton.Visible = (MainTabControl.TabPages["BratevelTabPage"] != null);
				CloseFloatingActivityLogButton.Visible = (MainTabControl.TabPages["BratevelTabPage"] != null);
				CloseFloatingActivityLogButton.Enabled = false;
				softwareDebugTextBoxLeft = SoftwareDebugTextBox.Left;
				softwareDebugTextBoxTop = SoftwareDebugTextBox.Top;
				CloseFloatingSwDebugLogButton.Enabled = false;
				// The checkbox starts out showing whether the debug log already has the
				// freeze-update option set.
				FreezeTextBoxUpdateSwDebugLogCheckBox.Checked = _swDebugLogFile.TextBoxOptions.HasFlag(GenericLogFile.OptionFlags.FreezeTextBoxUpdate);
				// Starts minimised only when both auto-start and minimised auto-start are set;
				// either one alone leaves the window normal.
				if (miscSettings.AutoStartProgram && miscSettings.AutoStartMinimised)
					WindowState = FormWindowState.Minimized;
				Visible = true;
				TimeSinceAppStart.Start();
				// The status timer and StartupComplete come last, so periodic updates never run
				// against half-initialised queues or senders.
				StatusUpdateTimer.Enabled = true;
				StartupComplete = true;
			}
			catch (Exception ex)
			{
				// The null-conditional call is needed because the exception may come before
				// SetupSwDebugLogging has created the log.
				_swDebugLogFile?.Write("Unhandled Exception - Program Aborting", ex, LoggingRichTextBox.Exception);
				MessageBox.Show("Unhandled Exception during form load:" + Environment.NewLine + ex.ToString(), "Program Aborting", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				Application.Exit();
			}
		}

		private void WelveRen_Shown(object sender, EventArgs e)
		{
			// Mono raises Shown even after Load has closed the form.
			if (IsDisposed)
				return;
			// Falls back to the activity log tab when the configured startup tab name does not
			// exist, for example when it names a debug tab that was removed.
			if (MainTabControl.TabPages[startupTabPage] != null)
				MainTabControl.SelectedTab = MainTabControl.TabPages[startupTabPage];
			else
				MainTabControl.SelectedTab = ActivityLogTabPage;
			// when using notify icon with hidden window mainTabControl is not visible so these don't work
			MainTabControl.SelectedTab.Focus();
			// Validation is attached here, once, after the startup tab has been selected.
			SettingsTabPage.CausesValidation = true;
			SettingsTabPage.Validating += new System.ComponentModel.CancelEventHandler(SettingsTabPageValidating);
		}

		/// <summary>
		/// Applies the language named in the settings database to the language tables. If the name
		/// is unknown, it switches to the first available language and the fallback strings. If the
		/// name is known but loading fails, the default strings stay in place. In every case the
		/// combo index and all UI strings are then refreshed.
		/// </summary>
		private void SetLanguageFromDBName()
		{
			if (_languageStrings._languageNames.Count > 0)
			{
				if (!_languageStrings.NameExists(miscSettings.LanguageName))
				{
					new LanguageUtils().ShowLanguageLoadErrorMessages(false, true, miscSettings.LanguageName);
					// Example: with the names [English, French] and a stored name of German,
					// LanguageName becomes English.
					miscSettings.LanguageName = _languageStrings._languageNames[0];
					_languageStrings.SetCurrentToFallback();
					activityLogFile.Write("Language Missing from database Error.Language changed to " + miscSettings.LanguageName, (ushort)ActivityLoggingCategories.SeriousError);
				}
				else
				{
					if (!_languageStrings.SetLanguage(miscSettings.LanguageName))
					{
						new LanguageUtils().ShowLanguageLoadErrorMessages(true, false, miscSettings.LanguageName);
						activityLogFile.Write("Language Database Error.Default language strings will be used", (ushort)ActivityLoggingCategories.SeriousError);
					}
				}
				SetLanguageIndex(miscSettings.LanguageName);
			}
			// Runs even when no languages exist, so the controls still receive the default
			// strings.
			SetAllLanguageStrings();
		}

		private void IniReadSettings()
		{
			// The ini file takes the executable's name with a .ini extension; for example, an
			// executable named App.exe reads App.ini in the ini folder.
			iniFile = new IniFile(System.IO.Path.Combine(IniFileFolderPath(), System.IO.Path.GetFileNameWithoutExtension(Application.ExecutablePath) + ".ini"));
			// Mode 1 reads the name as ANSI, mode 2 as Unicode, and 0 or any other value uses the
			// plain read. In every mode the current value is kept as the default.
			switch (iniFile.ReadInt("Defaults", "StartupLanguageReadMode", 0, false))
			{
				case 1:
					StartupLanguageName = iniFile.ReadStringAnsi("Defaults", "StartupLanguageName", StartupLanguageName, false);
					break;
				case 2:
					StartupLanguageName = iniFile.ReadStringUnicode("Defaults", "StartupLanguageName", StartupLanguageName, false);
					break;
				default:
					StartupLanguageName = iniFile.ReadString("Defaults", "StartupLanguageName", StartupLanguageName, false);
					break;
			}
			// fixed format string
			WelveRen.AutoColumnAdjust = iniFile.ReadInt("Misc", "ColumnWidth", 100, false) == 9284;
			// As with the line above, the flag is true only when the ini value equals one exact
			// number. The default value never matches, so the flag is off unless the ini file sets
			// that number.
			WelveRen.AutoRowAdjust = iniFile.ReadInt("Misc", "RowHeight", 20, false) == 27223;
			WelveRen.AutoLineAdjust = iniFile.ReadInt("Misc", "RowStart", 4, false) == 54423;
			// Debug tab pages are removed, not hidden. Later code tests
			// TabPages["BratevelTabPage"] for null to decide whether debug-only controls are
			// shown.
			if (!iniFile.ReadBool("Debug", "ShowBratevelTabPage", false, false))
				MainTabControl.TabPages.Remove(BratevelTabPage);
			// The software debug log tab is removed the same way unless the ini file enables it.
			if (!iniFile.ReadBool("Debug", "ShowSoftwareDebugLogTabPage", false, false))
				MainTabControl.TabPages.Remove(SoftwareDebugLogTabPage);
			// Read after the removals above, so a name pointing at a removed tab is caught by the
			// fallback in Shown.
			startupTabPage = iniFile.ReadString("Debug", "StartupTabPage", startupTabPage, false);
			clearQueueSeconds = iniFile.ReadInt("Delays", "ClearQueueSeconds", clearQueueSeconds, true);
            delayAfterSendDisconnectToServerms = iniFile.ReadInt("Delays", "DelayAfterSendDisconnectToServerms", delayAfterSendDisconnectToServerms, true);
			licenceRetriesMax = iniFile.ReadInt("Delays", "licenceRetriesMax", licenceRetriesMax, true);
			sMSTextMagicEMailEnabled = iniFile.ReadBool("SMSProviders", "SMSTextMagicEMailEnabled", sMSTextMagicEMailEnabled, false);
		}

		/// <summary>
		/// With no languages loaded, the list holds a single disabled "Default" entry that is
		/// selected. Otherwise every name is added, the list is enabled and the selection stays at
		/// -1 for SetLanguageIndex to set.
		/// </summary>
		private void LoadLanguageComboBox()
		{
			LanguageComboBox.Items.Clear();
			LanguageComboBox.SelectedIndex = -1;
			if (_languageStrings._languageNames.Count == 0)
			{
				LanguageComboBox.Items.Add("Default");
				LanguageComboBox.Enabled = false;
				LanguageComboBox.SelectedIndex = 0;
			}
			else
			{
				for (int index = 0; index < _languageStrings._languageNames.Count; ++index)
					LanguageComboBox.Items.Add(_languageStrings._languageNames[index]);
				LanguageComboBox.Enabled = true;
			}
		}

		private void ExportRecipientListButton_Click(object sender, EventArgs e)
		{
			bool includePhoneDetails = false;
			// A data-protection warning comes first, with Cancel as the default button, so
			// pressing Enter does not start an export.
			if (MessageBox.Show(TranslateSettingsTab("ExportRecipientsWarningLine1") + Environment.NewLine + TranslateSettingsTab("ExportRecipientsWarningLine2") + Environment.NewLine + TranslateSettingsTab("ExportRecipientsWarningLine3"), TranslateSettingsTab("DATAPROTECTIONWARNING"), MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2) == DialogResult.Cancel)
				return;
			// A second question decides whether phone numbers are included. Its default button is
			// No, so phone numbers are left out unless the user chooses otherwise.
			switch (MessageBox.Show(TranslateSettingsTab("IncludePhoneNumbersInExportedData"), TranslateSettingsTab("ExportRecipientList"), MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2))
			{
				case DialogResult.No:
					includePhoneDetails = false;
					break;
				case DialogResult.Cancel:
					return;
				case DialogResult.Yes:
					includePhoneDetails = true;
					break;
			}
			using SaveFileDialog saveFileDialog = new SaveFileDialog();
			// The first export starts in the user's documents folder. Later exports start in the
			// folder of the last chosen file and suggest the same file name.
			if (exportRecipientsPath.Trim() == "")
				saveFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
			else
				saveFileDialog.InitialDirectory = System.IO.Path.GetDirectoryName(exportRecipientsPath);
			saveFileDialog.FileName = System.IO.Path.GetFileName(exportRecipientsPath);
			saveFileDialog.Filter = "(*.csv)|*.csv|(*.*)|*.*"; // fixed format string
			saveFileDialog.FilterIndex = 1;
			saveFileDialog.RestoreDirectory = true;
			saveFileDialog.OverwritePrompt = true;
			if (saveFileDialog.ShowDialog() == DialogResult.OK)
			{
				// The chosen path is kept in the field so the next export in this session offers
				// it again.
				exportRecipientsPath = saveFileDialog.FileName;
				ExportRecipientList(exportRecipientsPath, includePhoneDetails);
			}
        }

    }
}
