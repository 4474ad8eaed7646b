using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO.Ports;
using System.Linq;
using System.Management;
using System.Net.Http;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using BRATEVEL.BTD.Common;
using MailKit;
using MailKit.Net.Smtp;
using MailKit.Security;
using MimeKit;
using MimeKit.Utils;
using Twilio;
using Twilio.Exceptions;
using Twilio.Rest.Api.V2010.Account;
using Twilio.Types;
using Vonage;
using Vonage.Request;
namespace WelveRen
{
	public partial class WelveRen : Form, IFormAlignment, BRATEVEL.BTD.AnyClient.IMessageActions
	{
		/// <summary>
		/// Flag values that can be OR-ed into a mask; every write casts one to ushort.
		/// AllButLogging is All without LoggingError: 0xFFFF - 0x2 = 0xFFFD.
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
			All = 0xFFFF,
			AllButLogging = 0xFFFD
		}

		public delegate void MessageHandlerDelegate(string Message);

		/// <summary>
		/// Passed to Recipient.NotificationTypeEnabled, so each recipient can opt in per type.
		/// </summary>
		public enum NotificationTypes
		{
			Alert = 0,
			Warning = 1,
			Fault = 2,
		}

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

	/// <summary>
	/// Sends e-mail from one background loop, one recipient at a time. serverConnectionState picks
	/// the work for each pass.
	/// </summary>
	internal class EMailSender
	{
		private LanguageStrings _languageStrings;

		private readonly Func<string, string> _generalTranslate;

		private enum EMailSenderState
		{
			Initialisation = 0,
			Idle = 1,
			SendingEMail = 2,
			NetworkCheck = 3,
			Exiting = 4
		}

		public enum SendStatus
		{
			Unknown = 0,
			Success = 1,
			NetworkError = 2,
			PermanentError = 3
		}
		public SendStatus LastSendStatus { get; private set; }

		private EMailSenderState serverConnectionState;

		private readonly object idleTimerLock = new object();
		private readonly Stopwatch idleSince = new Stopwatch();
		private int networkCheckTimeSeconds = 60;

		private string lastOnOffText = "";
		private string lastOnOffViaText = "";
		private int retryIntervalSeconds = 10;
		private int startupDelayms = 2000;
		private int messageQueuesCheckms = 600;
		private SourceDestInfo eMailAlertQueues;
		private SourceDestInfo eMailWarningQueues;
		private SourceDestInfo eMailFaultQueues;
		private EMailServer eMailServer;
		private readonly GenericLogFile swDebugLogFile;
		private readonly WelveRen mainForm;
		private readonly GenericLogFile activityLogFile;

		// Translation Tag Prefix
		private const string languageTagPrefix = "LWM_EMailSender_";

		private bool checkNetworkNow;
		private Recipient lastRecipient;
		private SourceDestInfo lastSourceDest;
		private int messageSendTries;
		private int checkSendTries;

		/// <summary>
		/// Sets only the language strings. The main form, log files and translate delegate stay
		/// null.
		/// </summary>
		public EMailSender(LanguageStrings languageStrings)
		{
			_languageStrings = languageStrings;
		}

		public EMailSender(LanguageStrings languageStrings, Func<string, string> generalTranslate, WelveRen MainForm, GenericLogFile SwDebugLogFile, GenericLogFile ActivityLogFile)
		{
			mainForm = MainForm;
			swDebugLogFile = SwDebugLogFile;
			activityLogFile = ActivityLogFile;
			_generalTranslate = generalTranslate;

			SetLanguageStrings(languageStrings);
		}

		/// <summary>
		/// Each setting falls back to the current field value. Unset keys keep a 10 s retry, a 60 s
		/// network check, a 2000 ms startup delay and a 600 ms poll.
		/// </summary>
		public void IniReadSettings(BRATEVEL.Common.IniFile IniFile)
		{
			retryIntervalSeconds = IniFile.ReadInt("EMailSender", "RetryIntervalSeconds", retryIntervalSeconds, true);
			
			// Network Check = Keep alive to EMail Server
			networkCheckTimeSeconds = IniFile.ReadInt("EMailSender", "NetworkCheckTimeSeconds", networkCheckTimeSeconds, true);
			startupDelayms = IniFile.ReadInt("EMailSender", "StartupDelayms", startupDelayms, true);
			messageQueuesCheckms = IniFile.ReadInt("EMailSender", "MessageQueuesCheckms", messageQueuesCheckms, true);
		}

		public void StartEMailSenderHandler(SourceDestInfo EMailAlertQueues, SourceDestInfo EMailWarningQueues, SourceDestInfo EMailFaultQueues, EMailServer EMailServer)
		{
			eMailAlertQueues = EMailAlertQueues;
			eMailWarningQueues = EMailWarningQueues;
			eMailFaultQueues = EMailFaultQueues;
			eMailServer = EMailServer;

			// Runs on a thread-pool task. An exception ends the loop for good and is only written
			// to the debug log.
			Task.Run(delegate
			{
				try
				{
					Thread.Sleep(startupDelayms);
					SetIdleState();
					// Must follow SetIdleState, which clears checkNetworkNow. This order makes the
					// first idle pass with empty queues run a network check at once.
					EnableSettingsChanged();

					while (serverConnectionState != EMailSenderState.Exiting)
					{
						// While stopped and idle, the status is reset to Unknown, so the network-error
						// retry branch in CheckMessageQueues does not fire. A message being retried
						// keeps its NetworkError, so it is retried again once messages are allowed.
						if ((mainForm.StopAllMessages || mainForm.StopAllEMailMessages) && serverConnectionState == EMailSenderState.Idle)
						{
							LastSendStatus = SendStatus.Unknown;
						}

						switch (serverConnectionState)
						{
							case EMailSenderState.Idle:
								CheckMessageQueues();
								break;
							case EMailSenderState.SendingEMail:
								AttemptSend();
								break;
							case EMailSenderState.NetworkCheck:
								AttemptNetworkCheck();
								break;
							case EMailSenderState.Initialisation:
								break;
							case EMailSenderState.Exiting:
								break;
						}
					}
					serverConnectionState = EMailSenderState.Initialisation;
					swDebugLogFile.Write("EMail Sender exited", 512);
				}
				catch (Exception e)
				{
					swDebugLogFile.Write("Unhandled Exception in EMail Sender Handler", e, 8192);
				}
			});
		}

		public void StopEMailSenderHandler()
		{
			serverConnectionState = EMailSenderState.Exiting;
		}

		private void SetIdleState()
		{
			lock (idleTimerLock)
			{
				serverConnectionState = EMailSenderState.Idle;
				idleSince.Restart();
				checkNetworkNow = false;
			}
		}

		/// <summary>
		/// Priority is every On queue before any Off queue, and alert before warning before fault.
		/// At most one recipient is taken per pass. Any take restarts idleSince, which postpones
		/// the keep-alive check.
		/// </summary>
		private void CheckMessageQueues()
		{
			if (OnQueueCheck(eMailAlertQueues))
			{
				idleSince.Restart();
				return;
			}
			if (OnQueueCheck(eMailWarningQueues))
			{
				idleSince.Restart();
				return;
			}
			if (OnQueueCheck(eMailFaultQueues))
			{
				idleSince.Restart();
				return;
			}
			if (OffQueueCheck(eMailAlertQueues))
			{
				idleSince.Restart();
				return;
			}
			if (OffQueueCheck(eMailWarningQueues))
			{
				idleSince.Restart();
				return;
			}
			if (OffQueueCheck(eMailFaultQueues))
			{
				idleSince.Restart();
				return;
			}

			// With the default of 60 s, the check runs after 60000 ms with no queue activity, or
			// at once when requested.
			if (idleSince.ElapsedMilliseconds >= networkCheckTimeSeconds * 1000 || checkNetworkNow)
			{
				checkNetworkNow = false;
				serverConnectionState = EMailSenderState.NetworkCheck;
				checkSendTries = 0;
				idleSince.Restart();
				return;
			}
			else if (LastSendStatus == SendStatus.NetworkError && idleSince.ElapsedMilliseconds >= retryIntervalSeconds * 1000)
			{
				serverConnectionState = EMailSenderState.NetworkCheck;
				idleSince.Restart();
				return;
			}

			// Sleeps only when there was nothing to take, which bounds the polling rate.
			Thread.Sleep(messageQueuesCheckms);
		}

		/// <summary>
		/// A timeout of 0 keeps the loop from blocking. The source and its On texts are kept so
		/// retries use the same text.
		/// </summary>
		private bool OnQueueCheck(SourceDestInfo sourceDest)
		{
			if (sourceDest.OnTryTake(out Recipient recipient, 0))
			{
				serverConnectionState = EMailSenderState.SendingEMail;
				lastRecipient = recipient;
				lastSourceDest = sourceDest;
				lastOnOffText = sourceDest.OnText;
				lastOnOffViaText = sourceDest.OnViaText;
				messageSendTries = 0;
				return true;
			}
			return false;
		}

		private bool OffQueueCheck(SourceDestInfo sourceDest)
		{
			if (sourceDest.OffTryTake(out Recipient recipient, 0))
			{
				serverConnectionState = EMailSenderState.SendingEMail;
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
		/// Each pass either gives up, sends or retries, or waits out the retry interval.
		/// </summary>
		private void AttemptSend()
		{
			// Set when the source queue was cleared after this recipient was taken, so the
			// in-flight message is dropped as well.
			if (lastSourceDest.QueueClearedSinceTake == true)
			{
				activityLogFile.Write(lastRecipient.RecipientName + _generalTranslate("ActivityLineSeparator")
										+ Translate("EMailQueueWasClearedStoppingRetries") + _generalTranslate("ActivityLineContinuation"), (ushort)WelveRen.ActivityLoggingCategories.NotQueued);
				activityLogFile.Write(lastOnOffViaText, (ushort)WelveRen.ActivityLoggingCategories.NotQueued);
				SetIdleState();
				return;
			}
			else if (lastRecipient.TimeControl && mainForm.TimeControlPeriodActive())
			{
				activityLogFile.Write(lastRecipient.RecipientName + _generalTranslate("ActivityLineSeparator")
										+ _generalTranslate("NotSentDueToTimeControl") + _generalTranslate("ActivityLineContinuation"), (ushort)WelveRen.ActivityLoggingCategories.NotQueued);
				activityLogFile.Write(lastOnOffViaText, (ushort)WelveRen.ActivityLoggingCategories.NotQueued);
				SetIdleState();
				return;
			}
			else if (messageSendTries == 0 || LastSendStatus == SendStatus.NetworkError && idleSince.ElapsedMilliseconds >= retryIntervalSeconds * 1000)
			{
				try
				{
					// Logs "sent" once per message, not once per retry.
					if (messageSendTries == 0)
					{
						activityLogFile.Write(lastRecipient.RecipientName + _generalTranslate("ActivityLineSeparator")
												+ _generalTranslate("MessagesSent") + _generalTranslate("ActivityLineContinuation"), (ushort)WelveRen.ActivityLoggingCategories.Sent);
						activityLogFile.Write(lastOnOffViaText, (ushort)WelveRen.ActivityLoggingCategories.Sent);
					}

					messageSendTries++;
					if (SendEMailDetails(lastOnOffText, lastRecipient))
					{
						if (messageSendTries > 1)
						{
							activityLogFile.Write(lastRecipient.RecipientName + _generalTranslate("ActivityLineSeparator")
													+ _generalTranslate("RetrySuccess") + _generalTranslate("ActivityLineContinuation"), (ushort)WelveRen.ActivityLoggingCategories.ResendSuccess);
							activityLogFile.Write(lastOnOffViaText, (ushort)WelveRen.ActivityLoggingCategories.ResendSuccess);
						}
						SetIdleState();
						LastSendStatus = SendStatus.Success;

					}
					else
					{
						if (messageSendTries == 1)
						{
							activityLogFile.Write(Translate("EMailNetworkErrorRetrying"), (ushort)WelveRen.ActivityLoggingCategories.TemporaryError);
						}
						LastSendStatus = SendStatus.NetworkError;
					}
				}
				catch (Exception e)
				{
					swDebugLogFile.Write("Failed to send EMail", e, 128);
					activityLogFile.Write(Translate("EMailPermanentErrorUnableToRetry"), (ushort)WelveRen.ActivityLoggingCategories.PermanentSendError);
					SetIdleState();
					LastSendStatus = SendStatus.PermanentError;
				}
				// Restarting here times the next retry interval from this attempt.
				idleSince.Restart();
				return;
			}

			// Waiting for the retry interval to pass.
			Thread.Sleep(messageQueuesCheckms);
		}

		/// <summary>
		/// Builds a text such as "&lt;type&gt;. &lt;date time&gt;. &lt;location&gt;.
		/// &lt;extra&gt;.". Location and extra are left out when blank. "G" uses the current
		/// culture's general date/time format.
		/// </summary>
		public bool SendEMailDetails(string MessageTypeText, Recipient recipient)
		{
			string messageText = "";

			messageText += MessageTypeText + ". ";
			messageText += DateTime.Now.ToString("G") + ". ";

			if (mainForm.MessageBTDLocation.Trim() != "")
			{
				messageText += mainForm.MessageBTDLocation + ". ";
			}

			if (mainForm.MessageExtraText.Trim() != "")
			{
				messageText += mainForm.MessageExtraText + ".";
			}

			if (eMailServer.SendMessage(messageText, recipient))
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Keep-alive probe of the mail server. It always ends in the idle state. While sending is
		/// stopped, the disabled message is logged only on a retry, i.e. when checkSendTries &gt;
		/// 0.
		/// </summary>
		private void AttemptNetworkCheck()
		{
			if (mainForm.StopAllMessages || mainForm.StopAllEMailMessages)
			{
				if (checkSendTries > 0)
				{
					activityLogFile.Write(Translate("SendingEMailsDisabledNetworkCheckToEMailServer"), (ushort)WelveRen.ActivityLoggingCategories.NotQueued);
				}
			}
			else
			{
				try
				{
					if (checkSendTries == 0)
					{
						activityLogFile.Write(Translate("SentNetworkCheckToEMailServer"), (ushort)WelveRen.ActivityLoggingCategories.NetworkCheckSent);
					}

					checkSendTries++;
					if (eMailServer.NetworkCheck())
					{
						if (checkSendTries > 1)
						{
							activityLogFile.Write(Translate("RetrySuccessNetworkCheckToEMailServer"), (ushort)WelveRen.ActivityLoggingCategories.ResendSuccess);
						}
						LastSendStatus = SendStatus.Success;
					}
					else
					{
						if (checkSendTries == 1)
						{
							activityLogFile.Write(Translate("EMailNetworkErrorRetrying"), (ushort)WelveRen.ActivityLoggingCategories.TemporaryError);
						}
						LastSendStatus = SendStatus.NetworkError;
					}
				}
				catch (Exception)
				{
					activityLogFile.Write(Translate("EMailPermanentErrorUnableToRetry"), (ushort)WelveRen.ActivityLoggingCategories.PermanentSendError);
					LastSendStatus = SendStatus.PermanentError;
				}
			}
			SetIdleState();
		}

		/// <summary>
		/// Sets a plain flag without the lock; the idle loop picks it up on its next pass.
		/// </summary>
		public void EnableSettingsChanged()
		{
			checkNetworkNow = true;
		}

		#region Language Support

		public void AddDefaultTranslation(string Tag, string Notes, string Translation)
		{
			_languageStrings.AddDefault(languageTagPrefix + Tag, Notes, Translation);
		}
		private string Translate(string Tag)
		{
			return _languageStrings.Translate(languageTagPrefix + Tag);
		}
		public void AddDefaultTranslations()
		{
			AddDefaultTranslation("SendingEMailsDisabledNetworkCheckToEMailServer", "Activity Log", "Network check to EMail server: Sending EMails has been disabled");
			AddDefaultTranslation("SendingEMailsHasBeenDisabled", "Activity Log", "Sending EMails has been disabled");
			AddDefaultTranslation("EMailRetryTimeout", "Activity Log", "EMail Retry Timeout");
			AddDefaultTranslation("EMailQueueWasClearedStoppingRetries", "Activity Log", "EMail Queue was cleared - Stopping retries");
			AddDefaultTranslation("EMailNetworkErrorRetrying", "Activity Log", "EMail Network Error - Retrying");
			AddDefaultTranslation("EMailPermanentErrorUnableToRetry", "Activity Log", "EMail Permanent Error - Unable to retry");
			AddDefaultTranslation("SentNetworkCheckToEMailServer", "Activity Log", "Sent Network check to EMail server");
			AddDefaultTranslation("RetrySuccessNetworkCheckToEMailServer", "Activity Log", "Retry Success: Network check to EMail server");
		}

		public void SetLanguageStrings(LanguageStrings languageStrings)
		{
			_languageStrings = languageStrings;
		}

		public string EMailRetryTimeoutTranslation()
		{
			return Translate("EMailRetryTimeout");
		}

		public string SendingEMailsHasBeenDisabledTranslation()
		{
			return Translate("SendingEMailsHasBeenDisabled");
		}
		#endregion
	}

	/// <summary>
	/// One instance per notification type and channel. It keeps separate queues for the on (state
	/// active) and off messages.
	/// </summary>
	public class SourceDestInfo
	{
		private LanguageStrings _languageStrings;

		private readonly Func<string, string> _generalTranslate;

		public string OnText { get; private set; }
		private readonly BlockingCollection<Recipient> OnQueue;

		public string OffText { get; private set; }
		private readonly BlockingCollection<Recipient> OffQueue;

		public string OnViaText { get; private set; }
		public string OffViaText { get; private set; }
		public bool IsEMail { get; }
		public bool QueueClearedSinceTake { get; private set; }

		private bool LastSentActive;
		private bool LastQueueTakenOn;
		private DateTime LastStateOnTime = new DateTime(0);

		private readonly WelveRen.NotificationTypes notificationType;
		private readonly int clearQueueSeconds;

		// Translation Tag Prefix
		private const string languageTagPrefix = "LWM_MessageQueue_";
		private string retryTimeoutTranslation;
		private string sendingHasBeenDisabledTranslation;
		private readonly GenericLogFile activityLogFile;

		/// <summary>
		/// Sets only the language strings. The queues stay null.
		/// </summary>
		public SourceDestInfo(LanguageStrings languageStrings)
		{
			_languageStrings = languageStrings;
		}

		public SourceDestInfo(LanguageStrings languageStrings, Func<string, string> generalTranslate, bool IsEmail, WelveRen.NotificationTypes NotifcationType, int ClearQueueSeconds, GenericLogFile ActivityLogFile)
		{
			_languageStrings = languageStrings;
			
			_generalTranslate = generalTranslate;
			
			IsEMail = IsEmail;
			notificationType = NotifcationType;
			clearQueueSeconds = ClearQueueSeconds;
			activityLogFile = ActivityLogFile;

			OnQueue = new BlockingCollection<Recipient>();
			OffQueue = new BlockingCollection<Recipient>();
			LastSentActive = false;
			QueueClearedSinceTake = false;
			LastQueueTakenOn = false;
		}
		public string RetryTimeoutTranslation
		{
			set { retryTimeoutTranslation = value; }
		}
		public string SendingHasBeenDisabledTranslation
		{
			set { sendingHasBeenDisabledTranslation = value; }
		}
		/// <summary>
		/// Acts only when CurrentStateOn differs from the last call. Stale Off messages are always
		/// dropped. Old On messages are dropped only when turning on again.
		/// </summary>
		public void NotificationCheck(bool SendDisabled, bool TimeControlPeriodActive, bool CurrentStateOn, ListView RecipientsList)
		{
			int itemCount;
			int onCleared = 0;
			int offCleared;
			int onQueued = 0;
			int offQueued = 0;

			if (CurrentStateOn != LastSentActive)
			{
				offCleared = ClearOffQueue();
				if (offCleared > 0)
				{
					activityLogFile.Write(offCleared.ToString() + Translate("MessagesRemovedFromQueue") + _generalTranslate("ActivityLineContinuation"), (ushort)WelveRen.ActivityLoggingCategories.NotQueued);
					activityLogFile.Write(OffViaText, (ushort)WelveRen.ActivityLoggingCategories.NotQueued);
				}

				if (CurrentStateOn)
				{
					onCleared = ClearOnQueue();
				}

				if (onCleared > 0)
				{
					activityLogFile.Write(onCleared.ToString() + Translate("MessagesRemovedFromQueue") + _generalTranslate("ActivityLineContinuation"), (ushort)WelveRen.ActivityLoggingCategories.NotQueued);
					activityLogFile.Write(OnViaText, (ushort)WelveRen.ActivityLoggingCategories.NotQueued);
				}

				// When sending is disabled, nothing is queued but the state is still recorded, so
				// re-enabling does not resend the current state.
				if (!SendDisabled)
				{
					// Every item's Tag must hold a Recipient, or the cast throws.
					for (itemCount = 0; itemCount < RecipientsList.Items.Count; itemCount++)
					{
						Recipient recipient = ((Recipient)RecipientsList.Items[itemCount].Tag);

						// Recipients under time control are skipped while a restricted period is
						// active.
						if (!recipient.TimeControl || !TimeControlPeriodActive)
						{
							if (recipient.RecipientEnabled)
							{
								if ((IsEMail && recipient.SendEMail) || (!IsEMail && recipient.SendSMS))
								{
									if (recipient.NotificationTypeEnabled(notificationType) == true)
									{
										if (CurrentStateOn)
										{
											OnQueue.Add(recipient);
											onQueued++;
										}
										else
										{
											OffQueue.Add(recipient);
											offQueued++;
										}
									}
								}
							}
						}
					}

					if (CurrentStateOn)
					{
						activityLogFile.Write(onQueued.ToString() + Translate("MessagesQueued") + _generalTranslate("ActivityLineContinuation"), (ushort)WelveRen.ActivityLoggingCategories.Queued);
						activityLogFile.Write(OnViaText, (ushort)WelveRen.ActivityLoggingCategories.Queued);
					}
					else
					{
						activityLogFile.Write(offQueued.ToString() + Translate("MessagesQueued") + _generalTranslate("ActivityLineContinuation"), (ushort)WelveRen.ActivityLoggingCategories.Queued);
						activityLogFile.Write(OffViaText, (ushort)WelveRen.ActivityLoggingCategories.Queued);
					}
				}
			}
			LastSentActive = CurrentStateOn;
		}

		/// <summary>
		/// Once the state has stayed off for clearQueueSeconds, both queues are emptied.
		/// LastStateOnTime starts at DateTime(0), so a source never seen on is cleared on its first
		/// off call.
		/// </summary>
		public void TimeoutClearQueueCheck(bool SendDisabled, bool CurrentStateOn)
		{
			if (CurrentStateOn)
			{
				LastStateOnTime = DateTime.UtcNow;
			}
			else if ((DateTime.UtcNow - LastStateOnTime).TotalSeconds >= clearQueueSeconds)
			{
				int clearedQueued = 0;
				clearedQueued = ClearOnQueue();
				if (clearedQueued > 0)
				{
					activityLogFile.Write(clearedQueued.ToString() + _generalTranslate("QueuedMessagesWillNotBeSent")
											+ _generalTranslate("ActivityLineSeparator") + retryTimeoutTranslation + _generalTranslate("ActivityLineContinuation"),
											(ushort)WelveRen.ActivityLoggingCategories.NotQueued);
					activityLogFile.Write(OnViaText, (ushort)WelveRen.ActivityLoggingCategories.NotQueued);
				}

				clearedQueued = ClearOffQueue();
				if (clearedQueued > 0)
				{
					activityLogFile.Write(clearedQueued.ToString() + _generalTranslate("QueuedMessagesWillNotBeSent")
											+ _generalTranslate("ActivityLineSeparator") + retryTimeoutTranslation + _generalTranslate("ActivityLineContinuation"),
											(ushort)WelveRen.ActivityLoggingCategories.NotQueued);
					activityLogFile.Write(OffViaText, (ushort)WelveRen.ActivityLoggingCategories.NotQueued);
				}

			}

			// While sending is disabled, both queues are emptied on every call.
			if (SendDisabled)
			{
				int clearedQueued = 0;
				clearedQueued = ClearOnQueue();
				if (clearedQueued > 0)
				{
					activityLogFile.Write(clearedQueued.ToString() + _generalTranslate("QueuedMessagesWillNotBeSent")
											+ _generalTranslate("ActivityLineSeparator") + sendingHasBeenDisabledTranslation + _generalTranslate("ActivityLineContinuation"),
											(ushort)WelveRen.ActivityLoggingCategories.NotQueued);
					activityLogFile.Write(OnViaText, (ushort)WelveRen.ActivityLoggingCategories.NotQueued);
				}

				clearedQueued = ClearOffQueue();
				if (clearedQueued > 0)
				{
					activityLogFile.Write(clearedQueued.ToString() + _generalTranslate("QueuedMessagesWillNotBeSent")
											+ _generalTranslate("ActivityLineSeparator") + sendingHasBeenDisabledTranslation + _generalTranslate("ActivityLineContinuation"),
											(ushort)WelveRen.ActivityLoggingCategories.NotQueued);
					activityLogFile.Write(OffViaText, (ushort)WelveRen.ActivityLoggingCategories.NotQueued);
				}
			}
		}

		/// <summary>
		/// Resets QueueClearedSinceTake even when nothing is taken. LastQueueTakenOn records which
		/// queue the in-flight recipient came from.
		/// </summary>
		public bool OnTryTake(out Recipient recipient, int millisecondsTimeout)
		{
			LastQueueTakenOn = true;
			QueueClearedSinceTake = false;
			if (OnQueue.TryTake(out recipient, millisecondsTimeout)) return true; else return false;
		}

		public bool OffTryTake(out Recipient recipient, int millisecondsTimeout)
		{
			LastQueueTakenOn = false;
			QueueClearedSinceTake = false;
			if (OffQueue.TryTake(out recipient, millisecondsTimeout)) return true; else return false;
		}

		/// <summary>
		/// Flags the in-flight message as cleared only if it came from this queue.
		/// </summary>
		public int ClearOnQueue()
		{
			Recipient recipient;
			int messageCleared = 0;
			while (OnQueue.TryTake(out recipient)) messageCleared++;
			if (LastQueueTakenOn) QueueClearedSinceTake = true;
			return messageCleared;
		}

		public int ClearOffQueue()
		{
			Recipient recipient;
			int messageCleared = 0;
			while (OffQueue.TryTake(out recipient)) messageCleared++;
			if (!LastQueueTakenOn) QueueClearedSinceTake = true;
			return messageCleared;
		}

		#region Language Support

		public void AddDefaultTranslation(string Tag, string Notes, string Translation)
		{
			_languageStrings.AddDefault(languageTagPrefix + Tag, Notes, Translation);
		}
		private string Translate(string Tag)
		{
			return _languageStrings.Translate(languageTagPrefix + Tag);
		}

		public void AddDefaultTranslations()
		{
			AddDefaultTranslation("MessagesRemovedFromQueue", "SPACES! Activity Log. Follows a number", " messages removed from queue");
			AddDefaultTranslation("MessagesQueued", "SPACES! Activity Log. Follows a number", " messages queued");
		}

		/// <summary>
		/// The on/off and via texts are set only here and stay null until this is called.
		/// </summary>
		public void SetLanguageStrings(LanguageStrings languageStrings, string OnText, string OffText, string OnViaText, string OffViaText)
		{
			_languageStrings = languageStrings;
			this.OnText = OnText;
			this.OffText = OffText;
			this.OnViaText = OnViaText;
			this.OffViaText = OffViaText;
		}
		#endregion
	}
}
