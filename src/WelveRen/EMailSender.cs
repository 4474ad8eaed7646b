/*
 * Runs a background loop that takes queued email notifications one at a time and sends them
 * through an EMailServer, retrying after network errors and checking the server connection from
 * time to time. StartEMailSenderHandler stores the three queue pairs and the server, then starts a
 * task that switches on serverConnectionState on every pass: Idle polls the queues, SendingEMail
 * retries the taken message, and NetworkCheck probes the server. The fields lastRecipient,
 * lastSourceDest and the on/off texts carry a taken message from the queue check into each send
 * attempt. LastSendStatus and the idleSince stopwatch together decide when a failed send or check
 * is tried again. StopEMailSenderHandler sets Exiting, which the loop sees on its next pass.
 */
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
	internal class EMailSender
	{
		/// <summary>
		/// Replaced by SetLanguageStrings. Translate adds languageTagPrefix to every tag before
		/// looking it up here.
		/// </summary>
		private LanguageStrings _languageStrings;

		/// <summary>
		/// Translates the activity-log phrases shared with the rest of the program. These tags are
		/// passed through without the class prefix.
		/// </summary>
		private readonly Func<string, string> _generalTranslate;

		/// <summary>
		/// Selects which handler the background loop calls. Initialisation is the state before the
		/// loop starts and after it ends, and the loop does nothing in it.
		/// </summary>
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
		/// <summary>
		/// Outcome of the last send or network check. NetworkError arms the retry timing in
		/// CheckMessageQueues and AttemptSend. The loop resets it to Unknown while messages are
		/// stopped and the sender is idle.
		/// </summary>
		public SendStatus LastSendStatus { get; private set; }

		private EMailSenderState serverConnectionState;

		/// <summary>
		/// Taken only in SetIdleState, so the state, stopwatch and flag reset there happen
		/// together.
		/// </summary>
		private readonly object idleTimerLock = new object();
		/// <summary>
		/// Measures time since the last queue activity or attempt. The network-check interval and
		/// the retry interval are both measured against it.
		/// </summary>
		private readonly Stopwatch idleSince = new Stopwatch();
		private int networkCheckTimeSeconds = 60;

		private string lastOnOffText = "";
		private string lastOnOffViaText = "";
		/// <summary>
		/// With the default of 10, a failed message is sent again no sooner than 10000 ms after the
		/// previous attempt restarted idleSince.
		/// </summary>
		private int retryIntervalSeconds = 10;
		private int startupDelayms = 2000;
		/// <summary>
		/// Sleep per pass whenever there is nothing to do: in an idle pass with empty queues, and
		/// in AttemptSend while it waits for the retry interval.
		/// </summary>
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

		/// <summary>
		/// Makes the next idle pass run a network check whatever the stopwatch shows. SetIdleState
		/// clears it, and so does the idle pass that acts on it.
		/// </summary>
		private bool checkNetworkNow;
		private Recipient lastRecipient;
		private SourceDestInfo lastSourceDest;
		/// <summary>
		/// Attempts for the current message. It is reset to 0 when a message is taken, so 1 marks
		/// the first try.
		/// </summary>
		private int messageSendTries;
		/// <summary>
		/// Network-check attempts since the last scheduled check. The NetworkError retry branch
		/// leaves it as it is, so the first-attempt log line is not repeated.
		/// </summary>
		private int checkSendTries;

		/// <summary>
		/// Sets only the language strings. The form, the log files and _generalTranslate stay null
		/// with this constructor.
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
		/// Each read passes the field's current value as the default, so a key missing from the
		/// file keeps the built-in value.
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

			Task.Run(delegate
			{
				try
				{
					// SetIdleState clears checkNetworkNow, and EnableSettingsChanged then sets it
					// again. The first idle pass therefore runs a network check at once, and
					// swapping the two calls would lose that check.
					Thread.Sleep(startupDelayms);
					SetIdleState();
					EnableSettingsChanged();

					// The loop itself never sleeps. Pacing comes from the sleeps in
					// CheckMessageQueues and AttemptSend.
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
					swDebugLogFile.Write("EMail Sender exited", LoggingRichTextBox.FatalError);
				}
				catch (Exception e)
				{
					// Any exception from a handler ends the loop for good. It is only logged here.
					swDebugLogFile.Write("Unhandled Exception in EMail Sender Handler", e, LoggingRichTextBox.Exception);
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
		/// Takes at most one message per pass. The order is all "on" queues (alert, warning,
		/// fault), then all "off" queues, so pending "on" messages always go out before "off" ones.
		/// Taking a message restarts idleSince, so the periodic network check only runs after
		/// networkCheckTimeSeconds with no queue activity.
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

			// With the default of 60 this fires once 60000 ms have passed. A forced check via
			// checkNetworkNow fires at once. This branch also resets checkSendTries, which starts
			// a fresh check sequence.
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

			Thread.Sleep(messageQueuesCheckms);
		}

		private bool OnQueueCheck(SourceDestInfo sourceDest)
		{
			// Records the taken message for AttemptSend and switches the loop to SendingEMail. The
			// "on" texts of this queue pair become the message type and the log continuation.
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
			// Same as OnQueueCheck, but for the "off" queue and its Off texts.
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
		/// Runs once per loop pass while a message is pending. A cleared queue or an active
		/// time-control period drops the message before any attempt. Otherwise the message is sent
		/// on the first pass, or once the retry interval has passed after a network error. Any
		/// other pass just sleeps.
		/// </summary>
		private void AttemptSend()
		{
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
					// The "sent" lines go to the activity log once, on the first attempt. A later
					// retry is logged only when it succeeds.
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
						// Only the first failure writes a retry notice. The state stays
						// SendingEMail, so the next passes wait for the retry interval and then
						// try again.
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
				// Restarted after every attempt, so the retry interval counts from this attempt.
				idleSince.Restart();
				return;
			}

			Thread.Sleep(messageQueuesCheckms);
		}

		/// <summary>
		/// Builds "&lt;type&gt;. &lt;local time in G format&gt;. &lt;location&gt;. &lt;extra&gt;."
		/// A location or extra text that is empty or only whitespace is left out. For example, type
		/// "Alarm", location "Hall" and no extra text give "Alarm. &lt;time&gt;. Hall. ".
		/// Exceptions from SendMessage reach the caller.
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
		/// Ends in SetIdleState on every path. A failed check is retried by the NetworkError branch
		/// of CheckMessageQueues. While messages are stopped, no check is made, and the disabled
		/// notice is logged only if this sequence had already made an attempt.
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
		/// Only sets a flag, which the next idle pass acts on.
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
		/// <summary>
		/// Registers the default text for each tag this class looks up through Translate. The Notes
		/// argument marks where each text appears.
		/// </summary>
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

		/// <summary>
		/// Lets other classes get this class's prefixed translations.
		/// </summary>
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
}
