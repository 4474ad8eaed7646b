/*
 * Runs a background loop that takes SMS jobs from alert, warning and fault queues, sends them
 * through an SMS provider, retries after network errors and sends periodic network checks to the
 * provider. StartSMSSenderHandler stores the queues and provider, then starts a task that
 * dispatches on providerConnectionState. Idle polls the queues, SendingSMS tries to deliver the
 * recipient just taken, and NetworkCheck probes the provider. A finished or abandoned send, and
 * every check, ends in SetIdleState. LastSendStatus and the idleSince stopwatch are shared by
 * these steps to time retries and checks.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using BRATEVEL.BTD.Common;
using BRATEVEL.Common;

namespace WelveRen
{
    class SMSSender
    {
        LanguageStrings _languageStrings;
        private readonly Func<string, string> _generalTranslate;

        /// <summary>
        /// Prepended to every tag by Translate and AddDefaultTranslation, so both use the same
        /// keys: "SMSRetryTimeout" becomes "LWM_SMSSender_SMSRetryTimeout".
        /// </summary>
        private const string languageTagPrefix = "LWM_SMSSender_";

        enum SMSSenderState { Initialisation, Idle, SendingSMS, NetworkCheck, Exiting }

        /// <summary>
        /// Written by the background task and set to Exiting by StopSMSSenderHandler from the
        /// caller's thread; starts as Initialisation, the enum's default value.
        /// </summary>
        SMSSenderState providerConnectionState;

        /// <summary>
        /// CheckMessageQueues polls alert, then warning, then fault, so higher-priority queues are
        /// always drained first.
        /// </summary>
        SourceDestInfo sMSAlertQueues;
        SourceDestInfo sMSWarningQueues;
        SourceDestInfo sMSFaultQueues;

        /// <summary>
        /// ChangeSMSProvider can swap this while the loop runs; the next send or check uses the new
        /// provider.
        /// </summary>
        SMSBase sMSProvider;

        readonly GenericLogFile swDebugLogFile;
        readonly WelveRen mainForm;
        readonly GenericLogFile activityLogFile;

        /// <summary>
        /// Held by SetIdleState so the state, stopwatch restart and flag reset happen as one step.
        /// </summary>
        private readonly object idleTimerLock = new object();
        /// <summary>
        /// Times the retry interval and the periodic network check; restarted whenever a job is
        /// taken, an attempt ends or the state returns to Idle.
        /// </summary>
        readonly Stopwatch idleSince = new Stopwatch();
        /// <summary>
        /// Idle time with empty queues before a periodic check; 60 means 60000 ms since idleSince
        /// last restarted.
        /// </summary>
        int networkCheckTimeSeconds = 60;

        /// <summary>
        /// On or Off text of the current job, used as the start of the SMS body; the Via text is
        /// logged under each activity line.
        /// </summary>
        string lastOnOffText = "";
        string lastOnOffViaText = "";

        /// <summary>
        /// These defaults apply unless IniReadSettings replaces them.
        /// </summary>
        int retryIntervalSeconds = 10;
        int startupDelayms = 2000;
        int messageQueuesCheckms = 600;

        /// <summary>
        /// Set by EnableSettingsChanged to force a network check on the next idle pass with empty
        /// queues; cleared by SetIdleState and when that check starts.
        /// </summary>
        bool checkNetworkNow = false;

        #region Sender

        /// <summary>
        /// Leaves mainForm, the log files and _generalTranslate unset, so only the translation
        /// members can run on an instance built this way.
        /// </summary>
        public SMSSender(LanguageStrings languageStrings)
        {
            _languageStrings = languageStrings;
        }

        public SMSSender(LanguageStrings languageStrings, Func<string, string> generalTranslate, WelveRen MainForm, GenericLogFile SwDebugLogFile, GenericLogFile ActivityLogFile)
        {
            mainForm = MainForm;
            swDebugLogFile = SwDebugLogFile;
            activityLogFile = ActivityLogFile;

            _generalTranslate = generalTranslate;

            SetLanguageStrings(languageStrings);
        }

        public void ChangeSMSProvider(SMSBase SMSProvider)
        {
            sMSProvider = SMSProvider;
        }

        /// <summary>
        /// Each key is read from section "SMSSender", with the current field value as default, so a
        /// missing key keeps the built-in value.
        /// </summary>
        public void IniReadSettings(IniFile IniFile)
        {
            retryIntervalSeconds = IniFile.ReadInt("SMSSender", "RetryIntervalSeconds", retryIntervalSeconds, true);
            networkCheckTimeSeconds = IniFile.ReadInt("SMSSender", "NetworkCheckTimeSeconds", networkCheckTimeSeconds, true);
            startupDelayms = IniFile.ReadInt("SMSSender", "StartupDelayms", startupDelayms, true);
            messageQueuesCheckms = IniFile.ReadInt("SMSSender", "MessageQueuesCheckms", messageQueuesCheckms, true);
        }

        /// <summary>
        /// The startup delay is read inside the task, so settings loaded before this call take
        /// effect.
        /// </summary>
        public void StartSMSSenderHandler(SourceDestInfo SMSAlertQueues, SourceDestInfo SMSWarningQueues, SourceDestInfo SMSFaultQueues, SMSBase SMSProvider)
        {
            sMSAlertQueues = SMSAlertQueues;
            sMSWarningQueues = SMSWarningQueues;
            sMSFaultQueues = SMSFaultQueues;

            sMSProvider = SMSProvider;

            Task.Run(() =>
            {
                try
                {
                    Thread.Sleep(startupDelayms);

                    SetIdleState();

                    // Must follow SetIdleState, which clears checkNetworkNow; in the reverse order
                    // the startup network check would be lost.
                    EnableSettingsChanged();

                    // Exiting is checked once per pass, so a send or check in progress finishes
                    // before the loop ends.
                    while (providerConnectionState != SMSSenderState.Exiting)
                    {
                        // While messages are stopped, the last status is reset to Unknown on every
                        // idle pass, so a NetworkError never triggers the fast idle retry check. A
                        // message being retried keeps its NetworkError, so it is retried again once
                        // messages are allowed.
                        if ((mainForm.StopAllMessages || mainForm.StopAllSMSMessages) && providerConnectionState == SMSSenderState.Idle)
                        {
                            LastSendStatus = SendStatus.Unknown;
                        }

                        switch (providerConnectionState)
                        {
                            case SMSSenderState.Initialisation:
                                break;

                            case SMSSenderState.Idle:
                                CheckMessageQueues();
                                break;

                            case SMSSenderState.SendingSMS:
                                AttemptSend();
                                break;

                            case SMSSenderState.NetworkCheck:
                                AttemptNetworkCheck();
                                break;

                            case SMSSenderState.Exiting:
                                break;
                        }
                    }
                    providerConnectionState = SMSSenderState.Initialisation;
                    swDebugLogFile.Write("SMS Sender exited", LoggingRichTextBox.FatalError);
                }
                catch (Exception e)
                {
                    // An exception ends the task; the loop is not restarted here.
                    swDebugLogFile.Write("Unhandled Exception in SMS Sender Handler", e, LoggingRichTextBox.Exception);
                }
            });
        }

        public void StopSMSSenderHandler()
        {
            providerConnectionState = SMSSenderState.Exiting;
        }

        void SetIdleState()
        {
            lock (idleTimerLock)
            {
                providerConnectionState = SMSSenderState.Idle;
                idleSince.Restart();

                checkNetworkNow = false;
            }
        }

        /// <summary>
        /// At most one job is taken per call: every On queue is tried before any Off queue. With no
        /// job, a periodic or forced check may start; otherwise a retry check may start after a
        /// network error, or the thread sleeps. Because idleSince restarts on each take, a steady
        /// stream of jobs postpones the periodic check.
        /// </summary>
        void CheckMessageQueues()
        {
            if (OnQueueCheck(sMSAlertQueues))
            {
                idleSince.Restart();
                return;
            }

            if (OnQueueCheck(sMSWarningQueues))
            {
                idleSince.Restart();
                return;
            }

            if (OnQueueCheck(sMSFaultQueues))
            {
                idleSince.Restart();
                return;
            }

            if (OffQueueCheck(sMSAlertQueues))
            {
                idleSince.Restart();
                return;
            }

            if (OffQueueCheck(sMSWarningQueues))
            {
                idleSince.Restart();
                return;
            }

            if (OffQueueCheck(sMSFaultQueues))
            {
                idleSince.Restart();
                return;
            }

            // Check the network once at start and then periodically 

            if ((idleSince.ElapsedMilliseconds >= (networkCheckTimeSeconds * 1000)) ||
                checkNetworkNow)
            {
                checkNetworkNow = false;
                providerConnectionState = SMSSenderState.NetworkCheck;
                // Resetting checkSendTries makes the first probe log its start line; the retry
                // path below keeps the count, so repeated failures don't log it again and a later
                // success is logged as a retry success.
                checkSendTries = 0;

                idleSince.Restart();
                return;
            }

            // No work to do
            // Help to detect network restored.
            if (LastSendStatus == SendStatus.NetworkError && (idleSince.ElapsedMilliseconds) >= (retryIntervalSeconds * 1000))
            {
                // With retryIntervalSeconds at 10, a network check follows 10000 ms after the last
                // restart while the last status is still NetworkError.
                providerConnectionState = SMSSenderState.NetworkCheck;
                idleSince.Restart();
            }
            else
            {
                // Sleeping stops the loop from spinning; with 600 ms, a new job waits at most
                // about that long before it is taken.
                Thread.Sleep(messageQueuesCheckms);
            }
        }

        /// <summary>
        /// Records the recipient, source and On texts, and zeroes messageSendTries so AttemptSend
        /// treats the job as a fresh send.
        /// </summary>
        bool OnQueueCheck(SourceDestInfo sourceDest)
        {
            if (sourceDest.OnTryTake(out Recipient recipient, 0))
            {
                providerConnectionState = SMSSenderState.SendingSMS;
                lastRecipient = recipient;
                lastSourceDest = sourceDest;
                lastOnOffText = sourceDest.OnText;
                lastOnOffViaText = sourceDest.OnViaText;
                messageSendTries = 0;

                return true;
            }
            return false;
        }

        bool OffQueueCheck(SourceDestInfo sourceDest)
        {
            if (sourceDest.OffTryTake(out Recipient recipient, 0))
            {
                providerConnectionState = SMSSenderState.SendingSMS;
                lastRecipient = recipient;
                lastSourceDest = sourceDest;
                lastOnOffText = sourceDest.OffText;
                lastOnOffViaText = sourceDest.OffViaText;
                messageSendTries = 0;

                return true;
            }
            return false;
        }

        /// <summary>
        /// The job being sent; it stays set after the job ends until the next take replaces it.
        /// </summary>
        private Recipient lastRecipient;
        private SourceDestInfo lastSourceDest;

        int messageSendTries = 0;
        int checkSendTries = 0;

        /// <summary>
        /// Checks in order: queue cleared since the take, time-control period active for the
        /// recipient, a first try or an elapsed retry interval after a network error, or else
        /// sleep. While retrying, the state stays SendingSMS, so no other queue is polled until
        /// this job succeeds, fails permanently or is abandoned.
        /// </summary>
        void AttemptSend()
        {
            if (lastSourceDest.QueueClearedSinceTake)
            {
                activityLogFile.Write(lastRecipient.RecipientName + _generalTranslate("ActivityLineSeparator") +
                    Translate("SMSQueueWasClearedStoppingRetries") + _generalTranslate("ActivityLineContinuation"), LoggingRichTextBox.Blue);
                activityLogFile.Write(lastOnOffViaText, LoggingRichTextBox.Blue);
                SetIdleState();
            }
            else if (lastRecipient.TimeControl && mainForm.TimeControlPeriodActive())
            {
                activityLogFile.Write(lastRecipient.RecipientName + _generalTranslate("ActivityLineSeparator") +
                    _generalTranslate("NotSentDueToTimeControl") + _generalTranslate("ActivityLineContinuation"), LoggingRichTextBox.Blue);
                activityLogFile.Write(lastOnOffViaText, LoggingRichTextBox.Blue);
                SetIdleState();
            }
            else if ((messageSendTries == 0) || ((LastSendStatus == SendStatus.NetworkError) && ((idleSince.ElapsedMilliseconds) >= (retryIntervalSeconds * 1000))))
            {
                try
                {
                    if (messageSendTries == 0)
                    {
                        activityLogFile.Write(lastRecipient.RecipientName + _generalTranslate("ActivityLineSeparator") +
                            _generalTranslate("MessagesSent") + _generalTranslate("ActivityLineContinuation"), LoggingRichTextBox.Black);
                        activityLogFile.Write(lastOnOffViaText, LoggingRichTextBox.Black);
                    }

                    // Incremented before the send, so a value above 1 on success means the message
                    // went through on a retry.
                    messageSendTries += 1;

                    if (SendSMSDetails(lastOnOffText, lastRecipient))
                    {
                        if (messageSendTries > 1)
                        {
                            activityLogFile.Write(lastRecipient.RecipientName + _generalTranslate("ActivityLineSeparator") +
                                _generalTranslate("RetrySuccess") + _generalTranslate("ActivityLineContinuation"), LoggingRichTextBox.Green);
                            activityLogFile.Write(lastOnOffViaText, LoggingRichTextBox.Green);
                        }

                        SetIdleState();
                        LastSendStatus = SendStatus.Success;
                    }
                    else
                    {
                        if (messageSendTries == 1)
                        {
                            activityLogFile.Write(Translate("SMSNetworkErrorRetrying"), LoggingRichTextBox.Red);
                        }
                        // The state stays SendingSMS, so this same job is retried after the
                        // interval; this method puts no limit on the number of tries.
                        LastSendStatus = SendStatus.NetworkError;
                    }
                }
                catch (Exception e)
                {
                    // Any exception from the send drops the job without retry, and the
                    // Unknown-reset in the loop doesn't apply to PermanentError's retry logic
                    // since only NetworkError triggers retries.
                    swDebugLogFile.Write("Failed to send SMS", e, LoggingRichTextBox.Red);
                    activityLogFile.Write(Translate("SMSPermanentErrorUnableToRetry"), LoggingRichTextBox.FatalError);
                    SetIdleState();
                    LastSendStatus = SendStatus.PermanentError;
                }
                // The retry interval counts from the end of the latest attempt, not from its
                // start.
                idleSince.Restart();
            }
            else
            {
                Thread.Sleep(messageQueuesCheckms);
            }
        }

        /// <summary>
        /// Builds "text. time. location. extra." with the time in the current culture's "G" format,
        /// adding location and extra text only when not blank. Provider exceptions pass up to
        /// AttemptSend's catch.
        /// </summary>
        public bool SendSMSDetails(string MessageTypeText, Recipient recipient)
        {
            string msg = "";

            msg += MessageTypeText + ". ";
            msg += DateTime.Now.ToString("G") + ". ";

            if (mainForm.MessageBTDLocation.Trim() != "") msg += mainForm.MessageBTDLocation + ". ";
            if (mainForm.MessageExtraText.Trim() != "") msg += mainForm.MessageExtraText + ".";

            if (sMSProvider.SendMessage(msg, recipient)) { return true; }

            return false;
        }

        /// <summary>
        /// While messages are stopped, no probe is sent; the notice is logged only when
        /// checkSendTries is already above zero, i.e. for a check reached via the retry path. Every
        /// outcome ends in SetIdleState, so a failed probe is repeated through CheckMessageQueues'
        /// retry path.
        /// </summary>
        void AttemptNetworkCheck()
        {
            if (mainForm.StopAllMessages || mainForm.StopAllSMSMessages)
            {
                if (checkSendTries > 0)
                {
                    activityLogFile.Write(Translate("SendingSMSsDisabledNetworkCheckToSMSServer"), LoggingRichTextBox.Blue);
                }
            }
            else
            {
                try
                {

                    if (checkSendTries == 0)
                    {
                        activityLogFile.Write(Translate("SentNetworkCheckToSMSServer"), LoggingRichTextBox.DarkBlue);
                    }

                    checkSendTries += 1;

                    if (sMSProvider.NetworkCheck())
                    {
                        if (checkSendTries > 1)
                        {
                            activityLogFile.Write(Translate("RetrySuccessNetworkCheckToSMSServer"), LoggingRichTextBox.Green);
                        }
                        LastSendStatus = SendStatus.Success;
                    }
                    else
                    {
                        if (checkSendTries == 1)
                        {
                            activityLogFile.Write(Translate("SMSNetworkErrorRetrying"), LoggingRichTextBox.Red);
                        }
                        LastSendStatus = SendStatus.NetworkError;
                    }
                }
                catch (Exception)
                {
                    // PermanentError doesn't trigger the retry path, so the next check comes from
                    // the periodic timer or EnableSettingsChanged.
                    activityLogFile.Write(Translate("SMSPermanentErrorUnableToRetry"), LoggingRichTextBox.FatalError);
                    LastSendStatus = SendStatus.PermanentError;
                }
            }

            SetIdleState();
        }

        /// <summary>
        /// Only raises a flag; the loop starts the check on its next idle pass with empty queues.
        /// </summary>
        public void EnableSettingsChanged()
        {
            checkNetworkNow = true;
        }

        public enum SendStatus { Unknown, Success, NetworkError, PermanentError }

        /// <summary>
        /// Set only inside this class; the loop resets it to Unknown on idle passes while messages
        /// are stopped.
        /// </summary>
        public SendStatus LastSendStatus { get; private set; }

        #endregion

        #region Translation

        /// <summary>
        /// Registers the default text for a prefixed tag; Notes is stored with it.
        /// </summary>
        public void AddDefaultTranslation(string Tag, string Notes, string Translation)
        {
            _languageStrings.AddDefault(languageTagPrefix + Tag, Notes, Translation);
        }
        private string Translate(string Tag)
        {
            return _languageStrings.Translate(languageTagPrefix + Tag);
        }

        /// <summary>
        /// Registers defaults for every tag this class translates, including the two returned by
        /// the public helper methods below.
        /// </summary>
        public void AddDefaultTranslations()
        {
            AddDefaultTranslation("SendingSMSsDisabledNetworkCheckToSMSServer", "Activity Log", "Network check to SMS server: Sending SMSs has been disabled");
            AddDefaultTranslation("SendingSMSsHasBeenDisabled", "Activity Log", "Sending SMSs has been disabled");
            AddDefaultTranslation("SMSRetryTimeout", "Activity Log", "SMS Retry timeout");
            AddDefaultTranslation("SMSQueueWasClearedStoppingRetries", "Activity Log", "SMS Queue was cleared - Stopping retries");
            AddDefaultTranslation("SMSNetworkErrorRetrying", "Activity Log", "SMS Network Error - Retrying");
            AddDefaultTranslation("SMSPermanentErrorUnableToRetry", "Activity Log", "SMS Permanent Error - Unable to retry");
            AddDefaultTranslation("SentNetworkCheckToSMSServer", "Activity Log", "Sent Network check to SMS server");
            AddDefaultTranslation("RetrySuccessNetworkCheckToSMSServer", "Activity Log", "Retry Success: Network check to SMS server");
        }

        public void SetLanguageStrings(LanguageStrings languageStrings)
        {
            _languageStrings = languageStrings;
        }

        /// <summary>
        /// Lets callers outside the class log this text under the same prefixed tag.
        /// </summary>
        public string SMSRetryTimeoutTranslation()
        {
            return Translate("SMSRetryTimeout");
        }

        public string SendingSMSsHasBeenDisabledTranslation()
        {
            return Translate("SendingSMSsHasBeenDisabled");
        }
        #endregion 

    }
}
