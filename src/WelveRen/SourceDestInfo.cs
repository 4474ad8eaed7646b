/*
 * Keeps two queues of recipients awaiting a message for one channel (e-mail or SMS) and one
 * notification type: OnQueue for when the watched state turns on and OffQueue for when it turns
 * off. NotificationCheck is called with the current state. On a change it clears stale entries and
 * fills the new state's queue from the recipients list, filtered per recipient.
 * TimeoutClearQueueCheck drops queued entries once the state has stayed off long enough, or while
 * sending is disabled. Senders take entries through OnTryTake or OffTryTake, and
 * QueueClearedSinceTake tells them the queue they last took from was emptied meanwhile.
 */
using System;
using System.Collections.Concurrent;
using System.Windows.Forms;
using BRATEVEL.BTD.Common;
namespace WelveRen
{
	public class SourceDestInfo
	{
		private LanguageStrings _languageStrings;

		private readonly Func<string, string> _generalTranslate;

		/// <summary>
		/// Set only by SetLanguageStrings, together with the via texts that close each activity log
		/// entry.
		/// </summary>
		public string OnText { get; private set; }
		/// <summary>
		/// BlockingCollection lets a sender on another thread wait in TryTake while entries are
		/// added here; by default it hands them out first in, first out.
		/// </summary>
		private readonly BlockingCollection<Recipient> OnQueue;

		public string OffText { get; private set; }
		private readonly BlockingCollection<Recipient> OffQueue;

		public string OnViaText { get; private set; }
		public string OffViaText { get; private set; }
		public bool IsEMail { get; }
		/// <summary>
		/// Reset by every take; set when the queue last taken from is cleared.
		/// </summary>
		public bool QueueClearedSinceTake { get; private set; }

		/// <summary>
		/// The state seen at the previous NotificationCheck. It starts false, so a first call with
		/// the state off queues nothing and a first call with it on queues.
		/// </summary>
		private bool LastSentActive;
		/// <summary>
		/// Records which queue the last take used, which decides which clear sets
		/// QueueClearedSinceTake.
		/// </summary>
		private bool LastQueueTakenOn;
		/// <summary>
		/// Starts at the year-1 minimum, so until the state is first seen on, an off check already
		/// counts as timed out.
		/// </summary>
		private DateTime LastStateOnTime = new DateTime(0);

		private readonly WelveRen.NotificationTypes notificationType;
		/// <summary>
		/// How many seconds the state must stay off before both queues are cleared.
		/// </summary>
		private readonly int clearQueueSeconds;

		// Translation Tag Prefix
		private const string languageTagPrefix = "LWM_MessageQueue_";
		/// <summary>
		/// Set through a write-only property. While unset it is null, and string concatenation
		/// treats null as empty.
		/// </summary>
		private string retryTimeoutTranslation;
		private string sendingHasBeenDisabledTranslation;
		private readonly GenericLogFile activityLogFile;

		/// <summary>
		/// Sets only the language strings and leaves the queues null, so the queue methods need the
		/// other constructor.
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
		public void NotificationCheck(bool SendDisabled, bool TimeControlPeriodActive, bool CurrentStateOn, ListView RecipientsList)
		{
			int itemIndex;
			int onCleared = 0;
			int offCleared;
			int onQueued = 0;
			int offQueued = 0;

			// Acts only when the state differs from the last call.
			if (CurrentStateOn != LastSentActive)
			{
				// OffQueue is cleared on every change; OnQueue only when turning on. So on a
				// change from on to off, pending on-messages stay queued until a timeout or a
				// disable clears them.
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

				// While disabled nothing is queued, but LastSentActive is still updated below.
				// Re-enabling therefore queues nothing until the next change.
				if (!SendDisabled)
				{
					for (itemIndex = 0; itemIndex < RecipientsList.Items.Count; itemIndex++)
					{
						// Each item's Tag must hold a Recipient. The queue gets that same object,
						// not a copy.
						Recipient recipient = ((Recipient)RecipientsList.Items[itemIndex].Tag);

						// Skips a time-controlled recipient while the period is active, then a
						// disabled one, one without this channel, or one without this notification
						// type.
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

					// The count is logged even when it is 0.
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

		public void TimeoutClearQueueCheck(bool SendDisabled, bool CurrentStateOn)
		{
			if (CurrentStateOn)
			{
				// Refreshed on each on call. UtcNow keeps the elapsed time clear of local clock
				// changes.
				LastStateOnTime = DateTime.UtcNow;
			}
			else if ((DateTime.UtcNow - LastStateOnTime).TotalSeconds >= clearQueueSeconds)
			{
				// Reached while off once clearQueueSeconds have passed since the last on call.
				// With 300, a state last seen on at t is cleared by a call at t+300, and every
				// later off call clears again.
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

			// Independent of the timeout: while sending is disabled, both queues are emptied even
			// when the state is on.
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
		/// Marks OnQueue as last used and resets the flag before waiting, so a clear during the
		/// wait is reported. A timeout of -1 waits without limit; 0 returns at once.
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
		/// Drains with the non-blocking TryTake and returns how many entries were removed. It sets
		/// the flag only if OnQueue was the last one taken from.
		/// </summary>
		public int ClearOnQueue()
		{
			Recipient recipient;
			int messageCleared = 0;
			while (OnQueue.TryTake(out recipient)) messageCleared++;
			if (LastQueueTakenOn) QueueClearedSinceTake = true;
			return messageCleared;
		}

		/// <summary>
		/// The mirror of ClearOnQueue for OffQueue; it sets the flag only if the last take was from
		/// OffQueue.
		/// </summary>
		public int ClearOffQueue()
		{
			Recipient recipient;
			int messageCleared = 0;
			while (OffQueue.TryTake(out recipient)) messageCleared++;
			if (!LastQueueTakenOn) QueueClearedSinceTake = true;
			return messageCleared;
		}

		#region Language Support

		/// <summary>
		/// Registers the default under the queue prefix, which Translate also adds.
		/// </summary>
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
			// The defaults begin with a space because they follow a number, for example "3" plus "
			// messages queued".
			AddDefaultTranslation("MessagesRemovedFromQueue", "SPACES! Activity Log. Follows a number", " messages removed from queue");
			AddDefaultTranslation("MessagesQueued", "SPACES! Activity Log. Follows a number", " messages queued");
		}

		/// <summary>
		/// Swaps the language strings and sets the four texts the activity log lines end with.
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
