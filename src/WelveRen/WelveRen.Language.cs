/*
 * Registers the form's default interface texts under section prefixes, loads the chosen language
 * from the language database, and pushes translated text onto controls, message queues and
 * senders. It also handles the menu item and buttons that install, create, check and import
 * language databases. Each section's AddDefaultTranslations sets the shared languageTagPrefix
 * before registering its tags, so the prefix in force at each call decides the full key. The
 * Translate helpers prepend the same prefixes, so a tag is found only through its own section's
 * helper. Each successful install, create or import ends in ReloadLanguageTables, which reloads
 * the tables and reapplies every text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using BRATEVEL.BTD.AnyClient;
using BRATEVEL.BTD.Common;

namespace WelveRen
{
    public partial class WelveRen : Form, IFormAlignment, IMessageActions
    {
        #region Language Support

        /// <summary>
        /// The full key is the current languageTagPrefix followed by Tag. For example, after
        /// GeneralAddDefaultTranslations sets LTPGeneral, the tag "Yes" is registered as LTPGeneral
        /// + "Yes". A call made before a section sets its prefix would file the tag under whichever
        /// prefix was set last.
        /// </summary>
        private void AddDefaultTranslation(string Tag, string Notes, string Translation)
        {
            _languageStrings.AddDefault(languageTagPrefix + Tag, Notes, Translation);
        }

        /// <summary>
        /// Registers the default text of every tag: the form's sections, then the senders' and
        /// queues' own tags.
        /// </summary>
        private void AddDefaultTranslation()
        {
            // Each section method sets languageTagPrefix itself before registering, so the order
            // of these calls does not change which key a tag gets. The last four calls go to
            // DetailsDialog and to fresh sender and queue objects built with _languageStrings.
            // Those objects are dropped afterwards and are separate from the live sMSSender,
            // eMailSender and queues.
            GeneralAddDefaultTranslations();
            MainFormAddDefaultTranslations();
            SettingsTabAddDefaultTranslations();
            RecipientsTabAddDefaultTranslations();
            UsersTabAddDefaultTranslations();
            SentMessagesAddDefaultTranslations();
            SettingsDBAddDefaultTranslations();
            WindowAddDefaultTranslations();
            ServerAddDefaultTranslations();
            DetailsDialogAddDefaultTranslations();
            DetailsDialog.AddDefaultTranslations(_languageStrings);
            new EMailSender(_languageStrings).AddDefaultTranslations();
            new SMSSender(_languageStrings).AddDefaultTranslations();
            new SourceDestInfo(_languageStrings).AddDefaultTranslations();
        }

        /// <summary>
        /// Each helper prepends the prefix that the matching AddDefaultTranslations method used.
        /// For example, TranslateMainForm("NoneFound") finds the tag registered by
        /// MainFormAddDefaultTranslations, while GeneralTranslate("NoneFound") would look up a
        /// different key.
        /// </summary>
        public string GeneralTranslate(string Tag)
        {
            return _languageStrings.Translate(LTPGeneral + Tag);
        }

        public string TranslateMainForm(string Tag)
        {
            return _languageStrings.Translate(LTPMainForm + Tag);
        }

        public string TranslateSettingsTab(string Tag)
        {
            return _languageStrings.Translate(LTPSettingsTab + Tag);
        }

        public string TranslateRecipientsTab(string Tag)
        {
            return _languageStrings.Translate(LTPRecipientsTab + Tag);
        }

        public string TranslateUsersTab(string Tag)
        {
            return _languageStrings.Translate(LTPUsersTab + Tag);
        }

        public string TranslateSettingsDB(string Tag)
        {
            return _languageStrings.Translate(LTPSettingsDB + Tag);
        }

        public string TranslateSentMessages(string Tag)
        {
            return _languageStrings.Translate(LTPSentMessages + Tag);
        }

        /// <summary>
        /// Registers the defaults, reads the language names from the language database and loads
        /// languageName. A name missing from the database is changed to the first listed language
        /// (missing); a database that fails to load leaves the defaults in use (error).
        /// </summary>
        private void SetupAndLoadLanguageTables(ref string languageName, out bool error, out bool missing)
        {
            // The out parameter must be assigned on every path. It starts false and is set only
            // when the database lists languages but not languageName.
            missing = false;
            // The object is created once and reused on every reload, so later calls re-register
            // the defaults into the same LanguageStrings.
            if (_languageStrings == null)
                _languageStrings = new LanguageStrings();
            AddDefaultTranslation();
            // This result stands unless names were read and languageName is among them; in that
            // case the SetLanguage result below replaces it.
            error = !_languageStrings.LoadLanguageNames(_languagesDBPath);
            // With no names listed, languageName is left as it came in and neither SetLanguage nor
            // SetCurrentToFallback runs.
            if (_languageStrings._languageNames.Count > 0)
            {
                if (!_languageStrings.NameExists(languageName))
                {
                    missing = true;
                    // Because the parameter is ref, the caller's variable now holds the first
                    // listed name. ReloadLanguageTables passes miscSettings.LanguageName, so the
                    // stored setting itself is replaced, e.g. a saved name absent from a list
                    // whose first entry is "English" becomes "English".
                    languageName = _languageStrings._languageNames[0];
                    _languageStrings.SetCurrentToFallback();
                }
                else
                    error = !_languageStrings.SetLanguage(languageName);
            }
            // The combo box is refilled from the names just loaded before its selection is set
            // from languageName. By this point languageName already holds the replacement name
            // when the requested one was missing.
            LoadLanguageComboBox();
            SetLanguageIndex(languageName);
        }

        /// <summary>
        /// Gives each control its text in the current language. The queues and senders exist only
        /// once startup is complete; Load sets their texts itself.
        /// </summary>
        private void SetAllLanguageStrings()
        {
            TranslatedWelveRen = TranslateMainForm("WelveRen");
            // Each item's Name is also its tag, so renaming a control makes it look up a different
            // key unless its tag in MainFormAddDefaultTranslations is renamed to match.
            foreach (ToolStripItem item in new ToolStripItem[] { FileToolStripMenuItem, SetBTDTypeToolStripMenuItem, FileNetworkToolStripMenuItem, FileExitToolStripMenuItem,
                                                                 HelpToolStripMenuItem, HelpAboutToolStripMenuItem, HelpInstallUpdatedLanguageFileToolStripMenuItem })
                item.Text = TranslateMainForm(item.Name);
            foreach (Control control in new Control[] { AlertIndicatorLabel, WarningIndicatorLabel, ServerIndicatorLabel, BTDIndicatorLabel, SMSIndicatorLabel, EMailIndicatorLabel,
                                                        StopAllMessagesCheckBox, StopAllSMSMessagesCheckBox, StopAllEMailMessagesCheckBox, PopupMessageOnFaultCheckBox,
                                                        ActivityLogTabPage, ClearActivityLogButton, ExportActivityLogToFileButton, CloseFloatingActivityLogButton, FloatingActivityLogToFrontButton,
                                                        BratevelTabPage, OverrideCautionCheckBox, ListTagsWithSpacesButton, CheckTranslateCallsButton, ImportLanguageButton,
                                                        CheckLanguageDatabaseButton, CreateLanguageDatabaseButton, MaskDFConfigFaultButton, OverrideAlertCheckBox, OverrideWarningCheckBox,
                                                        OverrideFaultCheckBox, OverrideServerStatesCheckBox, AllowConnectCheckBox, RewriteEncryptedDBTablesButton, MiscTestButton,
                                                        GetModuleInfoButton, HideBratevelTabButton, ShowLastSMSMessageStatusButton,
                                                        SoftwareDebugLogTabPage, FreezeTextBoxUpdateSwDebugLogCheckBox, ClearSwDebugLogButton, ExportSwDebugLogToFileButton,
                                                        CloseFloatingSwDebugLogButton, FloatingSwDebugToFrontButton })
                control.Text = TranslateMainForm(control.Name);
            // The tag is the button's Name plus a suffix chosen by adminMode. When adminMode is
            // true the key ends "_ExitAdminMode", so the button offers to leave the mode it is in;
            // both defaults are registered in MainFormAddDefaultTranslations.
            AdminModeButton.Text = TranslateMainForm(AdminModeButton.Name + (adminMode ? "_ExitAdminMode" : "_EnterAdminMode"));
            foreach (Control control in new Control[] { SettingsTabPage, SMSCheckBalance, SettingsGroupBox, EditEmailServerDetailsButton, EditSMSServiceProviderButton,
                                                        ExportRecipientListButton, SMSServiceProviderLabel, TimeControlGroupBox, StartMinimisedOnAutoStartCheckBox, SaveSettingsButton,
                                                        MessageBTDLocationLabel, MessageExtraTextLabel, LanguageLabel, AutoStartProgramOnStartupCheckBox,
                                                        InhibitFromTimeLabel, InhibitUntilTimeLabel, DontSendMessages })
                control.Text = TranslateSettingsTab(control.Name);
            foreach (Control control in new Control[] { RecipientsTabPage, SendTestToSelectedButton, SendTestToAllButton, EditRecipientButton, DeleteRecipientButton, AddRecipientButton })
                control.Text = TranslateRecipientsTab(control.Name);
            // Headers are looked up by Name as well, so each ColumnHeader's Name must equal a tag
            // in RecipientsTabAddDefaultTranslations, such as NameColumnHeader or
            // NotesColumnHeader.
            foreach (ColumnHeader columnHeader in RecipientsListView.Columns)
                columnHeader.Text = TranslateRecipientsTab(columnHeader.Name);
            foreach (Control control in new Control[] { UsersTabPage, EditUserButton, DeleteUserButton, AddUserButton })
                control.Text = TranslateUsersTab(control.Name);
            // Only this one header of the users list is translated, and it is set by name rather
            // than by looping over that list's columns.
            UserNameColumnHeader.Text = TranslateUsersTab(UserNameColumnHeader.Name);
            SettingsDBSetLanguageStrings();
            if (StartupComplete)
            {
                SentMessagesSetLanguageStrings();
                SetSenderTranslations();
            }
        }

        /// <summary>
        /// The on and off texts are what a message says; the via texts are the activity log lines
        /// naming the channel.
        /// </summary>
        private void SentMessagesSetLanguageStrings()
        {
            // Each queue receives four texts in the same order: the message when the condition is
            // raised, the message when it clears, then the raised and cleared activity log lines
            // that name the channel. The SMS and email queues of one kind share the same message
            // texts (both alert queues send LightningAlertIssued) and differ only in their via
            // texts.
            sMSAlertQueues.SetLanguageStrings(_languageStrings, TranslateSentMessages("LightningAlertIssued"), TranslateSentMessages("LightningAlertCleared"),
                                              TranslateSentMessages("LightningAlertIssuedViaSMS"), TranslateSentMessages("LightningAlertClearedViaSMS"));
            sMSWarningQueues.SetLanguageStrings(_languageStrings, TranslateSentMessages("LightningWarningIssued"), TranslateSentMessages("LightningWarningCleared"),
                                                TranslateSentMessages("LightningWarningIssuedViaSMS"), TranslateSentMessages("LightningWarningClearedViaSMS"));
            sMSFaultQueues.SetLanguageStrings(_languageStrings, TranslateSentMessages("SystemFaultDetected"), TranslateSentMessages("SystemFaultCleared"),
                                              TranslateSentMessages("SystemFaultDetectedViaSMS"), TranslateSentMessages("SystemFaultClearedViaSMS"));
            eMailAlertQueues.SetLanguageStrings(_languageStrings, TranslateSentMessages("LightningAlertIssued"), TranslateSentMessages("LightningAlertCleared"),
                                                TranslateSentMessages("LightningAlertIssuedViaEMail"), TranslateSentMessages("LightningAlertClearedViaEMail"));
            eMailWarningQueues.SetLanguageStrings(_languageStrings, TranslateSentMessages("LightningWarningIssued"), TranslateSentMessages("LightningWarningCleared"),
                                                  TranslateSentMessages("LightningWarningIssuedViaEMail"), TranslateSentMessages("LightningWarningClearedViaEMail"));
            eMailFaultQueues.SetLanguageStrings(_languageStrings, TranslateSentMessages("SystemFaultDetected"), TranslateSentMessages("SystemFaultCleared"),
                                                TranslateSentMessages("SystemFaultDetectedViaEMail"), TranslateSentMessages("SystemFaultClearedViaEMail"));
        }

        private void SetSenderTranslations()
        {
            // The retry and disabled texts come from the sender for that channel, so the three SMS
            // queues share sMSSender's texts and the three email queues share eMailSender's. The
            // sender methods are called at this moment, so a later language change reaches the
            // queues only when this method runs again.
            foreach (SourceDestInfo queues in new SourceDestInfo[] { sMSAlertQueues, sMSWarningQueues, sMSFaultQueues })
            {
                queues.RetryTimeoutTranslation = sMSSender.SMSRetryTimeoutTranslation();
                queues.SendingHasBeenDisabledTranslation = sMSSender.SendingSMSsHasBeenDisabledTranslation();
            }
            foreach (SourceDestInfo queues in new SourceDestInfo[] { eMailAlertQueues, eMailWarningQueues, eMailFaultQueues })
            {
                queues.RetryTimeoutTranslation = eMailSender.EMailRetryTimeoutTranslation();
                queues.SendingHasBeenDisabledTranslation = eMailSender.SendingEMailsHasBeenDisabledTranslation();
            }
        }

        #region General

        private void GeneralAddDefaultTranslations()
        {
            // Every section method begins like this; moving this line below the calls would
            // register the section's tags under the previous section's prefix.
            languageTagPrefix = LTPGeneral;
            // A SPACES! note marks a text whose leading or trailing spaces belong to it. For
            // example, " - " is placed between a name or number and what happened, and stripping
            // its spaces would run the words together.
            AddDefaultTranslation("ActivityLineSeparator", "SPACES! Activity Log. Between a name or number and what happened", " - ");
            AddDefaultTranslation("ActivityLineContinuation", "Activity Log. Ends a line continued on the next", ":");
            AddDefaultTranslation("MessagesSent", "Activity Log", "Message sent");
            AddDefaultTranslation("NotSentDueToTimeControl", "Activity Log", "Not sent due to time control");
            AddDefaultTranslation("RetrySuccess", "Activity Log", "Retry success");
            // The text starts with a space because a count is written directly before it, e.g. 3
            // followed by this text reads "3 queued messages will not be sent".
            AddDefaultTranslation("QueuedMessagesWillNotBeSent", "SPACES! Activity Log. Follows a number", " queued messages will not be sent");
            AddDefaultTranslation("AreYouSure", "Message box question", "Are you sure?");
            AddDefaultTranslation("CancelEditDetails", "Message box caption", "Cancel Edit Details");
            AddDefaultTranslation("UnknownUserNameOrWrongPassword", "Message box text", "Unknown user name or wrong password");
            AddDefaultTranslation("Yes", "Recipients list value", "Yes");
            AddDefaultTranslation("No", "Recipients list value", "No");
        }

        #endregion

        #region MainForm

        /// <summary>
        /// Most tags here are control names, matching the Name lookups in SetAllLanguageStrings.
        /// The rest, such as NoneFound, LanguageDatabaseError and LanguageDatabaseUpdated, are read
        /// through TranslateMainForm by the language jobs below.
        /// </summary>
        private void MainFormAddDefaultTranslations()
        {
            languageTagPrefix = LTPMainForm;
            // The default program name comes from EnglishWelveRen rather than a literal;
            // SetAllLanguageStrings reads its translation into TranslatedWelveRen.
            AddDefaultTranslation("WelveRen", "Program name, message box caption", EnglishWelveRen);
            AddDefaultTranslation("ApplicationStarted", "Activity Log", "Application started");
            AddDefaultTranslation("FirstTimeMessengerAdministratorLoginDialogCaption", "Dialog caption", "First Time Messenger Administrator Login");
            AddDefaultTranslation("MessengerAdministratorLoginDialogCaption", "Dialog caption", "Messenger Administrator Login");
            AddDefaultTranslation("LicenceNotActivated", "Status label", "Licence not activated");
            AddDefaultTranslation("MaxClientsAlreadyConnectedCloseTheApplication", "Status label", "Maximum clients already connected - close the application");
            AddDefaultTranslation("NetworkError", "Status label", "Network error");
            AddDefaultTranslation("PermanentError", "Status label", "Permanent error");
            AddDefaultTranslation("NoBTDConnection", "Status label", "No BTD connection");
            AddDefaultTranslation("NoServerConnection", "Status label", "No server connection");
            AddDefaultTranslation("NotConnected", "Status label", "Not connected");
            AddDefaultTranslation("NotSampling", "Status label", "Not sampling");
            AddDefaultTranslation("TimeControlPeriodLabel_Active", "Status label", "Time Control Period Active");
            AddDefaultTranslation("TimeControlPeriodLabel_NotActive", "Status label", "Time Control Period Not Active");
            // These two tags are the button's Name plus a suffix rather than the plain Name,
            // because SetAllLanguageStrings picks one of them from adminMode.
            AddDefaultTranslation("AdminModeButton_EnterAdminMode", "Button", "Enter Admin Mode");
            AddDefaultTranslation("AdminModeButton_ExitAdminMode", "Button", "Exit Admin Mode");
            AddDefaultTranslation("FileToolStripMenuItem", "Menu", "File");
            AddDefaultTranslation("SetBTDTypeToolStripMenuItem", "Menu", "Set BTD Type");
            AddDefaultTranslation("FileNetworkToolStripMenuItem", "Menu", "Network");
            AddDefaultTranslation("FileExitToolStripMenuItem", "Menu", "Exit");
            AddDefaultTranslation("HelpToolStripMenuItem", "Menu", "Help");
            AddDefaultTranslation("HelpAboutToolStripMenuItem", "Menu", "About");
            AddDefaultTranslation("HelpInstallUpdatedLanguageFileToolStripMenuItem", "Menu", "Install Updated Language File");
            AddDefaultTranslation("AlertIndicatorLabel", "Indicator label", "Alert");
            AddDefaultTranslation("WarningIndicatorLabel", "Indicator label", "Warning");
            AddDefaultTranslation("ServerIndicatorLabel", "Indicator label", "Connection");
            AddDefaultTranslation("BTDIndicatorLabel", "Indicator label", "BTD");
            AddDefaultTranslation("SMSIndicatorLabel", "Indicator label", "SMS");
            AddDefaultTranslation("EMailIndicatorLabel", "Indicator label", "EMail");
            AddDefaultTranslation("StopAllMessagesCheckBox", "Check box", "Stop All Messages");
            AddDefaultTranslation("StopAllSMSMessagesCheckBox", "Check box", "Stop All SMS Messages");
            AddDefaultTranslation("StopAllEMailMessagesCheckBox", "Check box", "Stop All EMail Messages");
            AddDefaultTranslation("PopupMessageOnFaultCheckBox", "Check box", "Popup Message on Fault");
            AddDefaultTranslation("ActivityLogTabPage", "Tab", "Activity Log");
            AddDefaultTranslation("ClearActivityLogButton", "Button", "Clear");
            AddDefaultTranslation("ExportActivityLogToFileButton", "Button", "Export To File");
            AddDefaultTranslation("CloseFloatingActivityLogButton", "Button", "Close Floating Log");
            AddDefaultTranslation("FloatingActivityLogToFrontButton", "Button", "Floating Log to Front");
            AddDefaultTranslation("BratevelTabPage", "Tab", "Bratevel");
            AddDefaultTranslation("OverrideCautionCheckBox", "Check box", "Override Caution (300 only)");
            AddDefaultTranslation("ListTagsWithSpacesButton", "Button", "List Tags with Spaces");
            AddDefaultTranslation("CheckTranslateCallsButton", "Button", "Check Translate Calls");
            AddDefaultTranslation("ImportLanguageButton", "Button", "Import Language");
            AddDefaultTranslation("CheckLanguageDatabaseButton", "Button", "Check Language Database");
            AddDefaultTranslation("CreateLanguageDatabaseButton", "Button", "Create Language Database");
            AddDefaultTranslation("MaskDFConfigFaultButton", "Check box", "Mask DF Config Fault");
            AddDefaultTranslation("OverrideAlertCheckBox", "Check box", "Override Alert");
            AddDefaultTranslation("OverrideWarningCheckBox", "Check box", "Override Warning");
            AddDefaultTranslation("OverrideFaultCheckBox", "Check box", "Override Fault");
            AddDefaultTranslation("OverrideServerStatesCheckBox", "Check box", "Override Server States");
            AddDefaultTranslation("AllowConnectCheckBox", "Check box", "Allow Connect");
            AddDefaultTranslation("RewriteEncryptedDBTablesButton", "Button", "Rewrite Encrypted DB Tables");
            AddDefaultTranslation("MiscTestButton", "Button", "Misc Test");
            AddDefaultTranslation("GetModuleInfoButton", "Button", "Get Module Info");
            AddDefaultTranslation("HideBratevelTabButton", "Button", "Hide Bratevel Tab");
            AddDefaultTranslation("ShowLastSMSMessageStatusButton", "Button", "Show Last SMS Message Status");
            AddDefaultTranslation("SoftwareDebugLogTabPage", "Tab", "S/W Debug Log");
            AddDefaultTranslation("FreezeTextBoxUpdateSwDebugLogCheckBox", "Check box", "Freeze Log Update");
            AddDefaultTranslation("ClearSwDebugLogButton", "Button", "Clear");
            AddDefaultTranslation("ExportSwDebugLogToFileButton", "Button", "Export To File");
            AddDefaultTranslation("CloseFloatingSwDebugLogButton", "Button", "Close Floating Log");
            AddDefaultTranslation("FloatingSwDebugToFrontButton", "Button", "Floating Log to Front");
            AddDefaultTranslation("LanguageDatabaseWillBeReplaced", "Message box text", "The language database will be replaced");
            AddDefaultTranslation("LanguageDatabaseUpdated", "Message box text", "Language database updated");
            AddDefaultTranslation("LanguageDatabaseError", "Message box text", "Language database error");
            AddDefaultTranslation("NoneFound", "Message box text", "None found");
        }

        #endregion

        #region SettingsTab

        private void SettingsTabAddDefaultTranslations()
        {
            languageTagPrefix = LTPSettingsTab;
            AddDefaultTranslation("SettingsTabPage", "Tab", "Settings");
            AddDefaultTranslation("SMSCheckBalance", "Button", "SMS Check Balance");
            AddDefaultTranslation("SettingsGroupBox", "Group box", "Settings");
            AddDefaultTranslation("EditEmailServerDetailsButton", "Button", "Edit Email Server Details");
            AddDefaultTranslation("EditSMSServiceProviderButton", "Button", "Edit SMS Service Provider");
            AddDefaultTranslation("ExportRecipientListButton", "Button", "Export Recipient List");
            AddDefaultTranslation("SMSServiceProviderLabel", "Label", "SMS Service Provider");
            AddDefaultTranslation("TimeControlGroupBox", "Group box", "Time Control");
            AddDefaultTranslation("StartMinimisedOnAutoStartCheckBox", "Check box", "Start Minimised on Auto Start");
            AddDefaultTranslation("SaveSettingsButton", "Button", "Save Settings");
            AddDefaultTranslation("MessageBTDLocationLabel", "Label", "Message BTD Location");
            AddDefaultTranslation("MessageExtraTextLabel", "Label", "Message Extra Text");
            AddDefaultTranslation("LanguageLabel", "Label", "Language");
            AddDefaultTranslation("AutoStartProgramOnStartupCheckBox", "Check box", "Auto Start Program on Startup");
            AddDefaultTranslation("InhibitFromTimeLabel", "Label. Time control period start", "From");
            AddDefaultTranslation("InhibitUntilTimeLabel", "Label. Time control period end", "Until");
            AddDefaultTranslation("DontSendMessages", "Label. Time control", "Don't Send Messages");
            // CheckAllConfigurationParameters and IfYouTryAgainTheSendMaySucceedInDueCourse are
            // also registered in the Recipients section. Different prefixes keep them as separate
            // keys, so each section's copy is translated on its own.
            AddDefaultTranslation("CheckAllConfigurationParameters", "Message box text", "Check all configuration parameters");
            AddDefaultTranslation("ContinuingWillLoseChanges", "Message box text", "Continuing will lose changes");
            AddDefaultTranslation("DATAPROTECTIONWARNING", "Message box caption", "DATA PROTECTION WARNING");
            AddDefaultTranslation("DoYouWantToSaveTheSettingsNow", "Message box question", "Do you want to save the settings now?");
            AddDefaultTranslation("EditSMSServiceProvider", "Message box caption", "Edit SMS Service Provider");
            AddDefaultTranslation("ErrorOpeningFile", "Message box text", "Error opening file");
            AddDefaultTranslation("ErrorWritingToFile", "Message box text", "Error writing to file");
            AddDefaultTranslation("ExportRecipientList", "Message box caption", "Export Recipient List");
            // The three warning lines are separate tags, so each line is translated on its own.
            AddDefaultTranslation("ExportRecipientsWarningLine1", "Message box text", "The exported file holds personal details of the recipients.");
            AddDefaultTranslation("ExportRecipientsWarningLine2", "Message box text", "Keep it secure and delete it when it is no longer needed.");
            AddDefaultTranslation("ExportRecipientsWarningLine3", "Message box text", "Press OK to continue or Cancel to stop.");
            AddDefaultTranslation("GetAccountBalance", "Message box caption", "Get Account Balance");
            AddDefaultTranslation("IfYouTryAgainTheSendMaySucceedInDueCourse", "Message box text", "If you try again the send may succeed in due course");
            AddDefaultTranslation("IncludePhoneNumbersInExportedData", "Message box question", "Include phone numbers in exported data?");
            AddDefaultTranslation("SMSGetBalanceError", "Message box text", "SMS get balance error");
            AddDefaultTranslation("SMSNetworkErrorFailedToGetBalance", "Message box text", "SMS network error - failed to get balance");
            AddDefaultTranslation("SMSServiceProviderSelectionHasNotBeenSaved", "Message box text", "SMS service provider selection has not been saved");
            AddDefaultTranslation("SettingsHaveNotBeenSaved", "Message box text", "Settings have not been saved");
        }

        #endregion

        #region RecipientsTab

        private void RecipientsTabAddDefaultTranslations()
        {
            languageTagPrefix = LTPRecipientsTab;
            AddDefaultTranslation("RecipientsTabPage", "Tab", "Recipients");
            AddDefaultTranslation("SendTestToSelectedButton", "Button", "Send Test To Selected");
            AddDefaultTranslation("SendTestToAllButton", "Button", "Send Test To All");
            AddDefaultTranslation("EditRecipientButton", "Button", "Edit");
            AddDefaultTranslation("DeleteRecipientButton", "Button", "Delete");
            AddDefaultTranslation("AddRecipientButton", "Button", "Add");
            // These header tags must equal the ColumnHeader Name values in RecipientsListView,
            // because SetAllLanguageStrings looks every header of that list up by its Name.
            AddDefaultTranslation("NameColumnHeader", "Column header", "Name");
            AddDefaultTranslation("EnabledColumnHeader", "Column header", "Enabled");
            AddDefaultTranslation("AlertsColumnHeader", "Column header", "Alerts");
            AddDefaultTranslation("WarningsColumnHeader", "Column header", "Warnings");
            AddDefaultTranslation("FaultsColumnHeader", "Column header", "Faults");
            AddDefaultTranslation("SMSColumnHeader", "Column header", "SMS");
            AddDefaultTranslation("EMailColumnHeader", "Column header", "Email");
            AddDefaultTranslation("TimeControlColumnHeader", "Column header", "Time Control");
            AddDefaultTranslation("JobDescriptionColumnHeader", "Column header", "Job Description");
            AddDefaultTranslation("MobilePhoneNumberColumnHeader", "Column header", "Mobile Phone Number");
            AddDefaultTranslation("EmailAddressColumnHeader", "Column header", "Email Address");
            AddDefaultTranslation("NotesColumnHeader", "Column header", "Notes");
            AddDefaultTranslation("AbortingSendingEMailsToAnyRemainingRecipients", "Message box text", "Aborting sending EMails to any remaining recipients");
            AddDefaultTranslation("AbortingSendingSMSsToAnyRemainingRecipients", "Message box text", "Aborting sending SMSs to any remaining recipients");
            AddDefaultTranslation("AddRecipient", "Message box caption", "Add Recipient");
            AddDefaultTranslation("CheckAllConfigurationParameters", "Message box text", "Check all configuration parameters");
            AddDefaultTranslation("DeleteRecipient", "Message box caption", "Delete Recipient");
            AddDefaultTranslation("EditRecipientDetails", "Message box caption", "Edit Recipient Details");
            AddDefaultTranslation("EMailMessageSentSuccessfully", "Message box text", "EMail message sent successfully");
            AddDefaultTranslation("EMailNetworkErrorFailedToSendMessage", "Message box text", "EMail network error - failed to send message");
            AddDefaultTranslation("EMailSendErrorFailedToSendMessage", "Message box text", "EMail send error - failed to send message");
            AddDefaultTranslation("EMailServerDetailsHaveNotBeenFullySetup", "Message box text", "EMail server details have not been fully setup");
            // The leading spaces let a count go directly before each text, e.g. 5 followed by "
            // EMails sent successfully" reads "5 EMails sent successfully".
            AddDefaultTranslation("EMailsAnd", "SPACES! Message box text. Follows a number", " EMails and");
            AddDefaultTranslation("EMailsSentSuccessfully", "SPACES! Message box text. Follows a number", " EMails sent successfully");
            AddDefaultTranslation("IfYouTryAgainTheSendMaySucceedInDueCourse", "Message box text", "If you try again the send may succeed in due course");
            // There is no trailing space or punctuation, since the note places the recipient name
            // on the next line rather than after the text.
            AddDefaultTranslation("NetworkErrorFailedToSendMessageTo", "Message box text. A recipient name follows on the next line", "Network error - failed to send message to");
            AddDefaultTranslation("NotificationTestMessage", "Test message text. Follows the BTD model name", "Notification Test Message");
            AddDefaultTranslation("PermanentErrorFailedToSendMessageTo", "Message box text. A recipient name follows on the next line", "Permanent error - failed to send message to");
            AddDefaultTranslation("Recipient", "Message box text", "Recipient");
            AddDefaultTranslation("RecipientNameAlreadyInUse", "Message box text", "Recipient name already in use");
            AddDefaultTranslation("RetryingTheSendMaySucceedInDueCourse", "Message box text", "Retrying the send may succeed in due course");
            AddDefaultTranslation("SMSMessages", "SPACES! Message box text. Follows a number", " SMS messages");
            AddDefaultTranslation("SMSMessageSentSuccessfully", "Message box text", "SMS message sent successfully");
            AddDefaultTranslation("SMSNetworkErrorFailedToSendMessage", "Message box text", "SMS network error - failed to send message");
            AddDefaultTranslation("SMSProviderDetailsHaveNotBeenFullySetup", "Message box text", "SMS provider details have not been fully setup");
            AddDefaultTranslation("SMSSendErrorFailedToSendMessage", "Message box text", "SMS send error - failed to send message");
            AddDefaultTranslation("SMSsSentSuccessfully", "SPACES! Message box text. Follows a number", " SMSs sent successfully");
            AddDefaultTranslation("SendTestMessageToAllRecipients", "Message box caption", "Send Test Message To All Recipients");
            AddDefaultTranslation("SendTestMessageToRecipient", "Message box caption", "Send Test Message To Recipient");
        }

        #endregion

        #region UsersTab

        private void UsersTabAddDefaultTranslations()
        {
            // UserNameColumnHeader below is the only column tag in this section, matching the
            // single header line in SetAllLanguageStrings.
            languageTagPrefix = LTPUsersTab;
            AddDefaultTranslation("UsersTabPage", "Tab", "Users");
            AddDefaultTranslation("EditUserButton", "Button", "Edit");
            AddDefaultTranslation("DeleteUserButton", "Button", "Delete");
            AddDefaultTranslation("AddUserButton", "Button", "Add");
            AddDefaultTranslation("UserNameColumnHeader", "Column header", "User Name");
            AddDefaultTranslation("AddUser", "Message box caption", "Add User");
            AddDefaultTranslation("DeleteUser", "Message box caption", "Delete User");
            AddDefaultTranslation("EditUserDetails", "Message box caption", "Edit User Details");
            AddDefaultTranslation("ModifyUserDetailsDialogCaption", "Dialog caption", "Modify User Details");
            AddDefaultTranslation("NewUserDetailsDialogCaption", "Dialog caption", "New User Details");
            AddDefaultTranslation("UserNameAlreadyInUse", "Message box text", "User name already in use");
        }

        #endregion

        #region SentMessages

        private void SentMessagesAddDefaultTranslations()
        {
            // Six message texts are shared by SMS and email; the twelve via texts differ by
            // channel. They pair up exactly as they are passed, four per queue, in
            // SentMessagesSetLanguageStrings.
            languageTagPrefix = LTPSentMessages;
            AddDefaultTranslation("LightningAlertIssued", "SMS and EMail message text", "Lightning Alert Issued");
            AddDefaultTranslation("LightningAlertCleared", "SMS and EMail message text", "Lightning Alert Cleared");
            AddDefaultTranslation("LightningWarningIssued", "SMS and EMail message text", "Lightning Warning Issued");
            AddDefaultTranslation("LightningWarningCleared", "SMS and EMail message text", "Lightning Warning Cleared");
            AddDefaultTranslation("SystemFaultDetected", "SMS and EMail message text", "System Fault Detected");
            AddDefaultTranslation("SystemFaultCleared", "SMS and EMail message text", "System Fault Cleared");
            AddDefaultTranslation("LightningAlertIssuedViaSMS", "Activity Log", "Lightning Alert Issued via SMS");
            AddDefaultTranslation("LightningAlertClearedViaSMS", "Activity Log", "Lightning Alert Cleared via SMS");
            AddDefaultTranslation("LightningWarningIssuedViaSMS", "Activity Log", "Lightning Warning Issued via SMS");
            AddDefaultTranslation("LightningWarningClearedViaSMS", "Activity Log", "Lightning Warning Cleared via SMS");
            AddDefaultTranslation("SystemFaultDetectedViaSMS", "Activity Log", "System Fault Detected via SMS");
            AddDefaultTranslation("SystemFaultClearedViaSMS", "Activity Log", "System Fault Cleared via SMS");
            AddDefaultTranslation("LightningAlertIssuedViaEMail", "Activity Log", "Lightning Alert Issued via EMail");
            AddDefaultTranslation("LightningAlertClearedViaEMail", "Activity Log", "Lightning Alert Cleared via EMail");
            AddDefaultTranslation("LightningWarningIssuedViaEMail", "Activity Log", "Lightning Warning Issued via EMail");
            AddDefaultTranslation("LightningWarningClearedViaEMail", "Activity Log", "Lightning Warning Cleared via EMail");
            AddDefaultTranslation("SystemFaultDetectedViaEMail", "Activity Log", "System Fault Detected via EMail");
            AddDefaultTranslation("SystemFaultClearedViaEMail", "Activity Log", "System Fault Cleared via EMail");
            AddDefaultTranslation("MessagesNotQueuedDueToAGlobalDisable", "Activity Log", "Messages not queued due to a global disable");
        }

        #endregion

        #endregion

        #region Language jobs

        /// <summary>
        /// Changing the selection loads no language in this handler; it only calls
        /// MiscSettingsUpdateStatus.
        /// </summary>
        private void LanguageComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            MiscSettingsUpdateStatus();
        }

        /// <summary>
        /// Installs the chosen language database over the current one, then reloads it.
        /// </summary>
        private void HelpInstallUpdatedLanguageFileToolStripMenuItem_Click(object sender, EventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            // The first filter entry is selected by default, so .db files are listed first while
            // all files stay available.
            openFileDialog.Filter = "(*.db)|*.db|(*.*)|*.*"; // fixed format string
            if (openFileDialog.ShowDialog() != DialogResult.OK)
                return;
            try
            {
                // Overwrite is true, so an existing database at _languagesDBPath is replaced
                // without a further prompt. A copy that throws is logged and shown, and the tables
                // are not reloaded.
                File.Copy(openFileDialog.FileName, _languagesDBPath, true);
            }
            catch (Exception ex)
            {
                ShowLanguageDatabaseError(ex, HelpInstallUpdatedLanguageFileToolStripMenuItem.Text);
                return;
            }
            // The reload comes before the message, so the message and its caption, taken from the
            // menu item's refreshed Text, already appear in the newly installed language.
            ReloadLanguageTables();
            MessageBox.Show(TranslateMainForm("LanguageDatabaseUpdated"), HelpInstallUpdatedLanguageFileToolStripMenuItem.Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        private void CreateLanguageDatabaseButton_Click(object sender, EventArgs e)
        {
            // The prompt appears only when a database file already exists. No is the default
            // button, so pressing Enter keeps the old database; with no file present, creation
            // goes ahead without asking.
            if (File.Exists(_languagesDBPath) && MessageBox.Show(TranslateMainForm("LanguageDatabaseWillBeReplaced") + Environment.NewLine + GeneralTranslate("AreYouSure"), CreateLanguageDatabaseButton.Text,
                                                                 MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.No)
                return;
            try
            {
                // A throw from CreateDatabase is logged and shown, and the reload and success
                // message are skipped.
                _languageStrings.CreateDatabase();
            }
            catch (Exception ex)
            {
                ShowLanguageDatabaseError(ex, CreateLanguageDatabaseButton.Text);
                return;
            }
            ReloadLanguageTables();
            MessageBox.Show(TranslateMainForm("LanguageDatabaseUpdated") + Environment.NewLine + _languagesDBPath, CreateLanguageDatabaseButton.Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        private void CheckLanguageDatabaseButton_Click(object sender, EventArgs e)
        {
            try
            {
                // The result is listed in its own window, and an empty result shows the NoneFound
                // text instead. Unlike the install, create and import jobs, no reload follows.
                ShowLanguageList(_languageStrings.CheckDatabase(), CheckLanguageDatabaseButton.Text);
            }
            catch (Exception ex)
            {
                ShowLanguageDatabaseError(ex, CheckLanguageDatabaseButton.Text);
            }
        }

        /// <summary>
        /// Adds the language in a file a translator returns (see LanguageStrings.ImportLanguage).
        /// </summary>
        private void ImportLanguageButton_Click(object sender, EventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "(*.txt)|*.txt|(*.*)|*.*"; // fixed format string
            if (openFileDialog.ShowDialog() != DialogResult.OK)
                return;
            string languageName;
            try
            {
                // languageName is declared outside the try so the returned name can be shown under
                // the success message after the reload.
                languageName = _languageStrings.ImportLanguage(openFileDialog.FileName);
            }
            catch (Exception ex)
            {
                ShowLanguageDatabaseError(ex, ImportLanguageButton.Text);
                return;
            }
            // The reload uses miscSettings.LanguageName rather than the imported name, so
            // importing adds a language without switching to it.
            ReloadLanguageTables();
            MessageBox.Show(TranslateMainForm("LanguageDatabaseUpdated") + Environment.NewLine + languageName, ImportLanguageButton.Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        private void ListTagsWithSpacesButton_Click(object sender, EventArgs e)
        {
            ShowLanguageList(_languageStrings.TagsWithSpaces(), ListTagsWithSpacesButton.Text);
        }

        /// <summary>
        /// Lists the tags translated since the program started that were never registered.
        /// </summary>
        private void CheckTranslateCallsButton_Click(object sender, EventArgs e)
        {
            ShowLanguageList(_languageStrings.UnregisteredTags(), CheckTranslateCallsButton.Text);
        }

        /// <summary>
        /// Reloads the language database for the current language name and shows every text in
        /// the result.
        /// </summary>
        private void ReloadLanguageTables()
        {
            // The requested name is kept here because the ref call below can overwrite
            // miscSettings.LanguageName with the first listed language, and the error message must
            // name the one that was asked for.
            string languageName = miscSettings.LanguageName;
            // Passing the settings field by ref means a missing language replaces the stored
            // setting itself, not a copy.
            SetupAndLoadLanguageTables(ref miscSettings.LanguageName, out bool error, out bool missing);
            if (error || missing)
                new LanguageUtils().ShowLanguageLoadErrorMessages(error, missing, languageName);
            // Texts are reapplied whether or not loading failed, and the status is refreshed after
            // them.
            SetAllLanguageStrings();
            MiscSettingsUpdateStatus();
        }

        /// <summary>
        /// A list can run to hundreds of lines, too long for a message box: it is shown in a window
        /// of its own that scrolls and lets the lines be copied.
        /// </summary>
        private void ShowLanguageList(List<string> lines, string caption)
        {
            // The list window is shown modeless with this form as owner, so several lists can stay
            // open, and each one closes when the main form closes.
            Form listForm = new Form { Text = caption, ClientSize = new System.Drawing.Size(800, 400) };
            listForm.Controls.Add(new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, WordWrap = false, Dock = DockStyle.Fill,
                                                Text = lines.Count == 0 ? TranslateMainForm("NoneFound") : string.Join(Environment.NewLine, lines) });
            listForm.Show(this);
        }

        private void ShowLanguageDatabaseError(Exception ex, string caption)
        {
            // The full exception goes to the software debug log under the caption, while the
            // message box shows only ex.Message below the translated error text.
            _swDebugLogFile.Write(caption, ex, 64);
            MessageBox.Show(TranslateMainForm("LanguageDatabaseError") + Environment.NewLine + ex.Message, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        #endregion
    }
}
