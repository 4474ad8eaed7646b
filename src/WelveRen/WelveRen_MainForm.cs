/*
 * Runs the main form's notification and status logic: the test-message buttons on the recipients
 * tab, the SMS balance and last-status buttons, the time-control window, and a status timer tick.
 * Each timer tick first works out whether a fault is active, then toggles the shared flash flag
 * and redraws every status lamp. It then checks queue timeouts and runs the SMS and e-mail queues
 * for alerts, warnings and faults, and finally decides whether to pop the window up. The queues,
 * lamps and popup logic read the same shared state: connection flags, the Alert/Warning/Fault
 * flags, the senders' last send status, and the message-stop settings.
 */
using System;
using System.Drawing;
using System.Net.Mail;
using System.Management;
using System.Windows.Forms;
using System.Net.Http;
using System.Timers;
using System.Net.NetworkInformation;
using Microsoft.Win32;
using BRATEVEL.BTD.AnyClient;
using BRATEVEL.BTD.Common;
using MailKit.Net.Smtp;
using MailKit;
using MimeKit;
using MailKit.Security;

namespace WelveRen
{
    public partial class WelveRen : Form, IFormAlignment, IMessageActions
    {
        #region test message handling

        /// <summary>
        /// Sends one test message to the selected recipient, over each channel the recipient has
        /// switched on. RecipientEnabled is not checked here, so a recipient that is switched off
        /// can still be tested from this button.
        /// </summary>
        private void SendTestToSelectedButton_Click(object sender, EventArgs e)
        {
            int itemIndex;
            Recipient recipient;

            // With no row selected, or with several rows selected, the button does nothing.
            if (RecipientsListView.SelectedIndices.Count != 1)
                return;

            itemIndex = RecipientsListView.SelectedIndices[0];
            // Each list row carries its Recipient object in Tag, so the recipient is read back
            // from the row and not from the displayed text.
            recipient = (Recipient)RecipientsListView.Items[itemIndex].Tag;

            // Button2 is the default, so pressing Enter at this prompt answers No and sends
            // nothing.
            if (MessageBox.Show(TranslateRecipientsTab("Recipient") + Environment.NewLine + recipient.RecipientName + Environment.NewLine + GeneralTranslate("AreYouSure"), TranslateRecipientsTab("SendTestMessageToRecipient"), MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.No)
                return;

            if (recipient.SendEMail == true)
            {
                // This return ends the whole handler, so a recipient with both channels on gets no
                // SMS test while the e-mail server is incomplete.
                if (!eMailServer.IsSetup())
                {
                    MessageBox.Show(TranslateRecipientsTab("EMailServerDetailsHaveNotBeenFullySetup"), TranslateRecipientsTab("SendTestMessageToRecipient"), MessageBoxButtons.OK, MessageBoxIcon.Stop);
                    return;
                }

                try
                {
                    // A false result means the send did not go through but may work on retry; an
                    // exception is treated as a configuration problem and handled by the catch
                    // blocks below.
                    if (eMailSender.SendEMailDetails(BTDModel.ModelName + " " + TranslateRecipientsTab("NotificationTestMessage"), recipient) == true)
                        MessageBox.Show(TranslateRecipientsTab("EMailMessageSentSuccessfully"), TranslateRecipientsTab("SendTestMessageToRecipient"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                    else
                        MessageBox.Show(TranslateRecipientsTab("EMailNetworkErrorFailedToSendMessage") + Environment.NewLine + TranslateRecipientsTab("IfYouTryAgainTheSendMaySucceedInDueCourse"), TranslateRecipientsTab("SendTestMessageToRecipient"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                catch (ArgumentException ae)
                {
                    // Only an ArgumentException is written to the debug log; other exceptions show
                    // the same message to the user without logging.
                    _swDebugLogFile.Write("EMail Send Exception", ae, 128);
                    MessageBox.Show(TranslateRecipientsTab("EMailSendErrorFailedToSendMessage") + Environment.NewLine + TranslateRecipientsTab("CheckAllConfigurationParameters"), TranslateRecipientsTab("SendTestMessageToRecipient"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                catch (Exception)
                {
                    MessageBox.Show(TranslateRecipientsTab("EMailSendErrorFailedToSendMessage") + Environment.NewLine + TranslateRecipientsTab("CheckAllConfigurationParameters"), TranslateRecipientsTab("SendTestMessageToRecipient"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }

            // The SMS test still runs after an e-mail failure, because the catch blocks above show
            // a message and then fall through to this part.
            if (recipient.SendSMS == true)
            {
                // This is checked only when the recipient wants SMS, so an unconfigured provider
                // does not block an e-mail-only test.
                if (!SMSServiceProvider.IsSetup())
                {
                    MessageBox.Show(TranslateRecipientsTab("SMSProviderDetailsHaveNotBeenFullySetup"), TranslateRecipientsTab("SendTestMessageToRecipient"), MessageBoxButtons.OK, MessageBoxIcon.Stop);
                    return;
                }

                try
                {
                    // The message text is built the same way as the e-mail test, so both channels
                    // carry identical wording.
                    if (sMSSender.SendSMSDetails(BTDModel.ModelName + " " + TranslateRecipientsTab("NotificationTestMessage"), recipient) == true)
                        MessageBox.Show(TranslateRecipientsTab("SMSMessageSentSuccessfully"), TranslateRecipientsTab("SendTestMessageToRecipient"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                    else
                        MessageBox.Show(TranslateRecipientsTab("SMSNetworkErrorFailedToSendMessage") + Environment.NewLine + TranslateRecipientsTab("IfYouTryAgainTheSendMaySucceedInDueCourse"), TranslateRecipientsTab("SendTestMessageToRecipient"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                catch (ArgumentException ae)
                {
                    // As with e-mail, only an ArgumentException is logged before the message is
                    // shown.
                    _swDebugLogFile.Write("SMS Send Exception", ae, GenericLogFile.Warning);
                    MessageBox.Show(TranslateRecipientsTab("SMSSendErrorFailedToSendMessage") + Environment.NewLine + TranslateRecipientsTab("CheckAllConfigurationParameters"), TranslateRecipientsTab("SendTestMessageToRecipient"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                catch (Exception)
                {
                    MessageBox.Show(TranslateRecipientsTab("SMSSendErrorFailedToSendMessage") + Environment.NewLine + TranslateRecipientsTab("CheckAllConfigurationParameters"), TranslateRecipientsTab("SendTestMessageToRecipient"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
        }

        /// <summary>
        /// Counts enabled recipients per channel, asks for confirmation showing those counts,
        /// checks that each needed channel is configured, then sends all e-mails before all SMSs.
        /// For example, recipients A (e-mail only), B (e-mail and SMS) and C (SMS, switched off)
        /// give 2 e-mails and 1 SMS.
        /// </summary>
        private void SendTestToAllButton_Click(object sender, EventArgs e)
        {
            int itemIndex;
            Recipient recipient;
            int numberOfEMails = 0, numberOfSMSs = 0;

            // Disabled recipients are left out of the count, matching the filter the two send
            // passes apply.
            for (itemIndex = 0; itemIndex < RecipientsListView.Items.Count; itemIndex++)
            {
                recipient = (Recipient)RecipientsListView.Items[itemIndex].Tag;

                if (recipient.RecipientEnabled == true)
                {
                    if (recipient.SendEMail == true)
                        numberOfEMails++;

                    if (recipient.SendSMS == true)
                        numberOfSMSs++;
                }
            }

            // The counts are shown even when both are zero; confirming then sends nothing, because
            // both send passes are guarded by a count above zero.
            if (MessageBox.Show(numberOfEMails.ToString() + TranslateRecipientsTab("EMailsAnd") + Environment.NewLine + numberOfSMSs.ToString() + TranslateRecipientsTab("SMSMessages") + Environment.NewLine + GeneralTranslate("AreYouSure"), TranslateRecipientsTab("SendTestMessageToAllRecipients"), MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.No)
                return;

            // A channel's setup is checked only if it has messages to send. Both checks come
            // before any send, so an incomplete SMS provider also stops the e-mails.
            if ((numberOfEMails > 0) && (eMailServer.IsSetup() == false))
            {
                MessageBox.Show(TranslateRecipientsTab("EMailServerDetailsHaveNotBeenFullySetup"), TranslateRecipientsTab("SendTestMessageToAllRecipients"), MessageBoxButtons.OK, MessageBoxIcon.Stop);
                return;
            }

            if ((numberOfSMSs > 0) && (SMSServiceProvider.IsSetup() == false))
            {
                MessageBox.Show(TranslateRecipientsTab("SMSProviderDetailsHaveNotBeenFullySetup"), TranslateRecipientsTab("SendTestMessageToAllRecipients"), MessageBoxButtons.OK, MessageBoxIcon.Stop);
                return;
            }

            if (numberOfEMails > 0)
                SendEMailTestToAll();

            // The SMS pass runs even if the e-mail pass stopped early, because the e-mail pass
            // reports its own result and returns normally.
            if (numberOfSMSs > 0)
                SendSMSTestToAll();
        }

        /// <summary>
        /// Sends the test e-mail to each enabled e-mail recipient in list order and stops at the
        /// first failure, so later recipients are not attempted.
        /// </summary>
        private void SendEMailTestToAll()
        {
            int emailsSentSuccessfully = 0;
            int itemIndex;
            Recipient recipient;

            // itemIndex is declared outside the loop so that its value after the loop shows
            // whether the pass finished or broke off.
            for (itemIndex = 0; itemIndex < RecipientsListView.Items.Count; itemIndex++)
            {
                recipient = (Recipient)RecipientsListView.Items[itemIndex].Tag;

                if ((recipient.RecipientEnabled == true) && (recipient.SendEMail == true))
                {
                    try
                    {
                        if (eMailSender.SendEMailDetails(BTDModel.ModelName + " " + TranslateRecipientsTab("NotificationTestMessage"), recipient) == true)
                            emailsSentSuccessfully++;
                        else
                        {
                            // On a false result the box reports how many were sent so far and
                            // names the recipient that failed, then the loop breaks.
                            MessageBox.Show(emailsSentSuccessfully.ToString() + TranslateRecipientsTab("EMailsSentSuccessfully") + Environment.NewLine + TranslateRecipientsTab("NetworkErrorFailedToSendMessageTo") + Environment.NewLine + recipient.RecipientName + Environment.NewLine + TranslateRecipientsTab("AbortingSendingEMailsToAnyRemainingRecipients") + Environment.NewLine + TranslateRecipientsTab("RetryingTheSendMaySucceedInDueCourse"), TranslateRecipientsTab("SendTestMessageToAllRecipients"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                            break;
                        }
                    }
                    catch (Exception)
                    {
                        // An exception is reported as a permanent error with a configuration hint
                        // instead of a retry hint, and the loop breaks in the same way.
                        MessageBox.Show(emailsSentSuccessfully.ToString() + TranslateRecipientsTab("EMailsSentSuccessfully") + Environment.NewLine + TranslateRecipientsTab("PermanentErrorFailedToSendMessageTo") + Environment.NewLine + recipient.RecipientName + Environment.NewLine + TranslateRecipientsTab("AbortingSendingEMailsToAnyRemainingRecipients") + Environment.NewLine + TranslateRecipientsTab("CheckAllConfigurationParameters"), TranslateRecipientsTab("SendTestMessageToAllRecipients"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                        break;
                    }
                }
            }

            // The summary appears only if the loop ran to the end. For example, with 5 rows and a
            // failure at row 2, itemIndex stays 2 and only the abort message is shown; a full run
            // leaves itemIndex at 5, equal to Count.
            if (itemIndex == RecipientsListView.Items.Count)
                MessageBox.Show(emailsSentSuccessfully.ToString() + TranslateRecipientsTab("EMailsSentSuccessfully"), TranslateRecipientsTab("SendTestMessageToAllRecipients"), MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// SMS counterpart of the e-mail pass: same list order, same stop at the first failure, and
        /// the same use of itemIndex after the loop.
        /// </summary>
        private void SendSMSTestToAll()
        {
            int smssSentSuccessfully = 0;
            int itemIndex;
            Recipient recipient;

            for (itemIndex = 0; itemIndex < RecipientsListView.Items.Count; itemIndex++)
            {
                recipient = (Recipient)RecipientsListView.Items[itemIndex].Tag;

                if ((recipient.RecipientEnabled == true) && (recipient.SendSMS == true))
                {

                    try
                    {
                        if (sMSSender.SendSMSDetails(BTDModel.ModelName + " " + TranslateRecipientsTab("NotificationTestMessage"), recipient) == true)
                            smssSentSuccessfully++;
                        else
                        {
                            // A false result is reported with the count so far and the failing
                            // recipient, and the remaining SMS recipients are skipped.
                            MessageBox.Show(smssSentSuccessfully.ToString() + TranslateRecipientsTab("SMSsSentSuccessfully") + Environment.NewLine + TranslateRecipientsTab("NetworkErrorFailedToSendMessageTo") + Environment.NewLine + recipient.RecipientName + Environment.NewLine + TranslateRecipientsTab("AbortingSendingSMSsToAnyRemainingRecipients") + Environment.NewLine + TranslateRecipientsTab("RetryingTheSendMaySucceedInDueCourse"), TranslateRecipientsTab("SendTestMessageToAllRecipients"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                            break;
                        }
                    }
                    catch (Exception)
                    {
                        // An exception is worded as a permanent error, and the pass stops here as
                        // well.
                        MessageBox.Show(smssSentSuccessfully.ToString() + TranslateRecipientsTab("SMSsSentSuccessfully") + Environment.NewLine + TranslateRecipientsTab("PermanentErrorFailedToSendMessageTo") + Environment.NewLine + recipient.RecipientName + Environment.NewLine + TranslateRecipientsTab("AbortingSendingSMSsToAnyRemainingRecipients") + Environment.NewLine + TranslateRecipientsTab("CheckAllConfigurationParameters"), TranslateRecipientsTab("SendTestMessageToAllRecipients"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                        break;
                    }
                }
            }

            // This is reached with itemIndex equal to Count only when no break happened, so a
            // final total is never shown on top of an abort message.
            if (itemIndex == RecipientsListView.Items.Count)
                MessageBox.Show(smssSentSuccessfully.ToString() + TranslateRecipientsTab("SMSsSentSuccessfully"), TranslateRecipientsTab("SendTestMessageToAllRecipients"), MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        #endregion test message handling

        #region sms service provider

        /// <summary>
        /// Asks the active SMS provider for its account balance. If the combo box shows a provider
        /// other than the one currently held, the user chooses first: save and continue, continue
        /// with the held provider, or cancel.
        /// </summary>
        private void SMSCheckBalance_Click(object sender, EventArgs e)
        {
            // The comparison is between the held provider's name and the combo text, so picking a
            // different entry without saving triggers the prompt.
            if (SMSServiceProvider.ProviderName != SMSServiceProviderComboBox.Text)
            {
                switch (MessageBox.Show(TranslateSettingsTab("SMSServiceProviderSelectionHasNotBeenSaved") + Environment.NewLine + TranslateSettingsTab("DoYouWantToSaveTheSettingsNow"), TranslateSettingsTab("GetAccountBalance"), MessageBoxButtons.YesNoCancel, MessageBoxIcon.Information))
                {
                    case DialogResult.Yes: SaveSettings(); break;
                    // No goes on to query the provider already held, not the one shown in the
                    // combo box.
                    case DialogResult.No: break;
                    case DialogResult.Cancel: return;
                }
            }

            try
            {
                // The balance text comes back through the out parameter and is shown only when the
                // call returns true; false is treated as a network failure that may be retried.
                if (SMSServiceProvider.GetBalanceString(out string valueString) == true)
                    MessageBox.Show(valueString, TranslateSettingsTab("GetAccountBalance"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                else
                    MessageBox.Show(TranslateSettingsTab("SMSNetworkErrorFailedToGetBalance") + Environment.NewLine + TranslateSettingsTab("IfYouTryAgainTheSendMaySucceedInDueCourse"), TranslateSettingsTab("GetAccountBalance"), MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch(ArgumentException ae)
            {
                // As with the test sends, only an ArgumentException is logged; both catch blocks
                // show the same message.
                _swDebugLogFile.Write("SMS get balance Exception", ae, GenericLogFile.Warning);
                MessageBox.Show(TranslateSettingsTab("SMSGetBalanceError") + Environment.NewLine + TranslateSettingsTab("CheckAllConfigurationParameters"), TranslateSettingsTab("GetAccountBalance"), MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception)
            {
                MessageBox.Show(TranslateSettingsTab("SMSGetBalanceError") + Environment.NewLine + TranslateSettingsTab("CheckAllConfigurationParameters"), TranslateSettingsTab("GetAccountBalance"), MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        private void ShowLastSMSMessageStatusButton_Click(object sender, EventArgs e)
        {
            // Shows the provider's last-message status text as returned, with a fixed caption.
            MessageBox.Show(SMSServiceProvider.LastMessageStatus(), "Get Last Message Status");
        }

        #endregion sms service provider

        #region sms service provider selection

        /// <summary>
        /// Fills the provider combo box with provider objects, so each item's displayed text comes
        /// from that object's ToString. The TextMagic e-mail entry is added only when its flag is
        /// set, and the first entry is then selected.
        /// </summary>
        private void LoadSMSServiceProviderComboBox()
        {
            SMSServiceProviderComboBox.Items.Add(sMSTwilio);
            SMSServiceProviderComboBox.Items.Add(sMSIntelliSMS);
            SMSServiceProviderComboBox.Items.Add(sMSVonage);
            SMSServiceProviderComboBox.Items.Add(sMSTextMagicApi);
            if (sMSTextMagicEMailEnabled == true)
                SMSServiceProviderComboBox.Items.Add(sMSTextMagicEMail);

            // The guard keeps SelectedIndex from being set on an empty list.
            if (SMSServiceProviderComboBox.Items.Count > 0)
                SMSServiceProviderComboBox.SelectedIndex = 0;
        }

        #endregion sms service provider selection

        #region time control

        /// <summary>
        /// Fills the four time-control combo boxes with text items: hours "00" to "23" (24 entries)
        /// and minutes "00" to "55" in steps of 5 (12 entries).
        /// </summary>
        private void LoadTimesComboBoxes()
        {
            int hours, minutes;

            for (hours = 0; hours < 24; hours++)
            {
                TimeControlFromHoursComboBox.Items.Add(hours.ToString("00"));
                TimeControlUntilHoursComboBox.Items.Add(hours.ToString("00"));
            }

            for (minutes = 0; minutes < 60; minutes += 5)
            {
                TimeControlFromMinutesComboBox.Items.Add(minutes.ToString("00"));
                TimeControlUntilMinutesComboBox.Items.Add(minutes.ToString("00"));
            }

            // Selection is by string, so this works because the items were formatted with "00".
            // The default window of 21:00 to 08:00 crosses midnight.
            TimeControlFromHoursComboBox.SelectedItem = "21";
            TimeControlFromMinutesComboBox.SelectedItem = "00";
            TimeControlUntilHoursComboBox.SelectedItem = "08";
            TimeControlUntilMinutesComboBox.SelectedItem = "00";
        }

        /// <summary>
        /// Reports whether the current time of day falls inside the saved time-control window. The
        /// From time is included and the Until time is excluded. When From equals Until, the first
        /// branch can never return true, so the window is never active.
        /// </summary>
        public bool TimeControlPeriodActive()
        {
            DateTime d;
            TimeSpan now;

            if (miscSettings.TimeControlFrom <= miscSettings.TimeControlUntil)
            {
                //This is the normal case - two times, from and until, within the day
                d = DateTime.Now;
                // Seconds are dropped, so the comparison works at minute resolution against the
                // saved TimeSpans.
                now = new TimeSpan(d.Hour, d.Minute, 0);

                // For example, with 09:00 to 17:00, the time 16:59 is active and 17:00 is not.
                if ((now >= miscSettings.TimeControlFrom) && (now < miscSettings.TimeControlUntil))
                    return true;
                else
                    return false;
            }
            else
            {
                //This is the peculiar case where time control start time is after end time - so the time control interval crosses midnight
                d = DateTime.Now;
                now = new TimeSpan(d.Hour, d.Minute, 0);

                // Either side of midnight counts. With 21:00 to 08:00, the times 23:30 (at or
                // after From) and 07:55 (before Until) are active, while 12:00 satisfies neither
                // test.
                if ((now >= miscSettings.TimeControlFrom) || (now < miscSettings.TimeControlUntil))
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// Recomputes the window state on every call and shows it on the label, with a yellow
        /// background while the window is active.
        /// </summary>
        public void TimeControlPeriodStatusUpdate()
        {
            if (TimeControlPeriodActive() == true)
            {
                TimeControlPeriodLabel.Text = TranslateMainForm("TimeControlPeriodLabel_Active");
                TimeControlPeriodLabel.BackColor = Color.Yellow;
            }
            else
            {
                TimeControlPeriodLabel.Text = TranslateMainForm("TimeControlPeriodLabel_NotActive");
                TimeControlPeriodLabel.BackColor = SystemColors.Control;
            }
        }

        #endregion time control

        #region main status updates

        /// <summary>
        /// Sets the alert lamp. The checks run in priority order: too many clients, then any lost
        /// connection, then an unactivated licence, then an active alert. Only an active alert
        /// flashes, alternating red and grey as FlashOn toggles on each tick.
        /// </summary>
        private void AlertStatusUpdate(bool FlashOn)
        {
            if (tooManyClients == true)
            {
                AlertPictureBox.Image = Properties.Resources.LampGreyOn;
                AlertStatusLabel.Text = "";
            }
            else if ((_lWServer.Connected == false) || (BTDConnected == false))
            {
                AlertPictureBox.Image = Properties.Resources.LampGreyOn;
                AlertStatusLabel.Text = "";
            }
            else if (LicenceActivated == false)
            {
                AlertPictureBox.Image = Properties.Resources.LampRedOn;
                AlertStatusLabel.Text = TranslateMainForm("LicenceNotActivated");
            }
            else if (AlertActive == true)
            {
                if (FlashOn == true)
                    AlertPictureBox.Image = Properties.Resources.LampRedOn;
                else
                    AlertPictureBox.Image = Properties.Resources.LampGreyOn;
                AlertStatusLabel.Text = "";
            }
            else
            {
                AlertPictureBox.Image = Properties.Resources.LampGreyOn;
                AlertStatusLabel.Text = "";
            }
        }

        /// <summary>
        /// Same priority order as the alert lamp, but an active warning flashes yellow instead of
        /// red.
        /// </summary>
        private void WarningStatusUpdate(bool FlashOn)
        {
            if (tooManyClients == true)
            {
                WarningPictureBox.Image = Properties.Resources.LampGreyOn;
                WarningStatusLabel.Text = "";
            }
            else if ((_lWServer.Connected == false) || (BTDConnected == false))
            {
                WarningPictureBox.Image = Properties.Resources.LampGreyOn;
                WarningStatusLabel.Text = "";
            }
            else if (LicenceActivated == false)
            {
                WarningPictureBox.Image = Properties.Resources.LampRedOn;
                WarningStatusLabel.Text = TranslateMainForm("LicenceNotActivated");
            }
            else if (WarningActive == true)
            {
                if (FlashOn == true)
                    WarningPictureBox.Image = Properties.Resources.LampYellowOn;
                else
                    WarningPictureBox.Image = Properties.Resources.LampGreyOn;
                WarningStatusLabel.Text = "";
            }
            else
            {
                WarningPictureBox.Image = Properties.Resources.LampGreyOn;
                WarningStatusLabel.Text = "";
            }
        }

        /// <summary>
        /// Sets the connection lamp. Too many clients gives solid red with a message, a lost server
        /// link flashes red, and a lost device link alone flashes green because the server link is
        /// still up. Solid green means both links are up.
        /// </summary>
        private void ConnectionStatusUpdate(bool FlashOn)
        {
            if (tooManyClients == true)
            {
                ConnectionPictureBox.Image = Properties.Resources.LampRedOn;
                ConnectionStatusLabel.Text = TranslateMainForm("MaxClientsAlreadyConnectedCloseTheApplication");
            }
            else if (_lWServer.Connected == false)
            {
                if (FlashOn == true)
                    ConnectionPictureBox.Image = Properties.Resources.LampRedOn;
                else
                    ConnectionPictureBox.Image = Properties.Resources.LampGreyOn;
                ConnectionStatusLabel.Text = TranslateMainForm("NoServerConnection");
            }
            else if (BTDConnected == false)
            {
                if (FlashOn == true)
                    ConnectionPictureBox.Image = Properties.Resources.LampGreenOn;
                else
                    ConnectionPictureBox.Image = Properties.Resources.LampGreyOn;
                ConnectionStatusLabel.Text = TranslateMainForm("NoBTDConnection");
            }
            else
            {
                ConnectionPictureBox.Image = Properties.Resources.LampGreenOn;
                ConnectionStatusLabel.Text = "";
            }
        }

        /// <summary>
        /// Sets the device lamp. Either link down gives solid red, and the licence check comes
        /// next. A fault flashes red and shows the fault text. Operating mode 1 gives solid green;
        /// any other mode flashes green with a not-sampling label.
        /// </summary>
        private void BTDStatusUpdate(bool FlashOn)
        {
            if (tooManyClients == true)
            {
                BTDPictureBox.Image = Properties.Resources.LampGreyOn;
                BTDStatusLabel.Text = "";
            }
            else if ((_lWServer.Connected == false) || (BTDConnected == false))
            {
                BTDPictureBox.Image = Properties.Resources.LampRedOn;
                BTDStatusLabel.Text = TranslateMainForm("NotConnected");
            }
            else if (LicenceActivated == false)
            {
                BTDPictureBox.Image = Properties.Resources.LampRedOn;
                BTDStatusLabel.Text = TranslateMainForm("LicenceNotActivated");
            }
            else if (BTDHasFault() == true)
            {
                if (FlashOn == true)
                    BTDPictureBox.Image = Properties.Resources.LampRedOn;
                else
                    BTDPictureBox.Image = Properties.Resources.LampGreyOn;
                // The label shows whatever BTDFaultDescription returns, so it can change from tick
                // to tick while the fault lasts.
                BTDStatusLabel.Text = BTDFaultDescription();
            }
            else if (btdConfiguration.operatingMode == 1)
            {
                //On solid to indicate sampling mode
                BTDPictureBox.Image = Properties.Resources.LampGreenOn;
                BTDStatusLabel.Text = "";
            }
            else
            {
                if (FlashOn == true)
                    BTDPictureBox.Image = Properties.Resources.LampGreenOn;
                else
                    BTDPictureBox.Image = Properties.Resources.LampGreyOn;
                BTDStatusLabel.Text = TranslateMainForm("NotSampling");
            }
        }

        /// <summary>
        /// Maps the SMS sender's last send status to the lamp. A network error flashes, while a
        /// permanent error stays solid red. A status outside these four cases leaves the image and
        /// label unchanged.
        /// </summary>
        private void SMSStatusUpdate(bool FlashOn)
        {
            switch (sMSSender.LastSendStatus)
            {
                case SMSSender.SendStatus.Unknown:
                    SMSPictureBox.Image = Properties.Resources.LampGreyOn;
                    SMSStatusLabel.Text = "";
                    break;

                case SMSSender.SendStatus.Success:
                    SMSPictureBox.Image = Properties.Resources.LampGreenOn;
                    SMSStatusLabel.Text = "";
                    break;

                case SMSSender.SendStatus.NetworkError:
                    if (FlashOn == true)
                        SMSPictureBox.Image = Properties.Resources.LampRedOn;
                    else
                        SMSPictureBox.Image = Properties.Resources.LampGreyOn;
                    SMSStatusLabel.Text = TranslateMainForm("NetworkError");
                    break;

                case SMSSender.SendStatus.PermanentError:
                    SMSPictureBox.Image = Properties.Resources.LampRedOn;
                    SMSStatusLabel.Text = TranslateMainForm("PermanentError");
                    break;
            }
        }

        /// <summary>
        /// E-mail counterpart of the SMS lamp, with the same mapping from send status to lamp and
        /// the same handling of any unlisted status.
        /// </summary>
        private void EMailStatusUpdate(bool FlashOn)
        {
            switch (eMailSender.LastSendStatus)
            {
                case EMailSender.SendStatus.Unknown:
                    EMailPictureBox.Image = Properties.Resources.LampGreyOn;
                    EMailStatusLabel.Text = "";
                    break;

                case EMailSender.SendStatus.Success:
                    EMailPictureBox.Image = Properties.Resources.LampGreenOn;
                    EMailStatusLabel.Text = "";
                    break;

                case EMailSender.SendStatus.NetworkError:
                    if (FlashOn == true)
                        EMailPictureBox.Image = Properties.Resources.LampRedOn;
                    else
                        EMailPictureBox.Image = Properties.Resources.LampGreyOn;
                    EMailStatusLabel.Text = TranslateMainForm("NetworkError");
                    break;

                case EMailSender.SendStatus.PermanentError:
                    EMailPictureBox.Image = Properties.Resources.LampRedOn;
                    EMailStatusLabel.Text = TranslateMainForm("PermanentError");
                    break;
            }
        }

        /// <summary>
        /// Feeds the current Alert, Warning and Fault states to their SMS and e-mail queues, and
        /// does nothing while the startup delay applies. Each SMS queue is stopped by
        /// StopAllMessages or StopAllSMSMessages; each e-mail queue is stopped by StopAllMessages
        /// or StopAllEMailMessages.
        /// </summary>
        private void NotificationCheckAll()
        {
            bool timeControlPeriodActive;

            if (NotificationStartupDelay() == false)
            {
                // Read once, so all six queues in this tick see the same time-control result even
                // if a minute boundary passes part-way through.
                timeControlPeriodActive = TimeControlPeriodActive();

                // Alert and warning queues run only while both links are up, unless the override
                // box is ticked, so their states are not acted on while disconnected.
                if (((_lWServer.Connected == true) && (BTDConnected == true)) || (OverrideServerStatesCheckBox.Checked == true))
                {
                    sMSAlertQueues.NotificationCheck((miscSettings.StopAllMessages == true) || (miscSettings.StopAllSMSMessages == true), timeControlPeriodActive, AlertActive, RecipientsListView);
                    sMSWarningQueues.NotificationCheck((miscSettings.StopAllMessages == true) || (miscSettings.StopAllSMSMessages == true), timeControlPeriodActive, WarningActive, RecipientsListView);
                    eMailAlertQueues.NotificationCheck((miscSettings.StopAllMessages == true) || (miscSettings.StopAllEMailMessages == true), timeControlPeriodActive, AlertActive, RecipientsListView);
                    eMailWarningQueues.NotificationCheck((miscSettings.StopAllMessages == true) || (miscSettings.StopAllEMailMessages == true), timeControlPeriodActive, WarningActive, RecipientsListView);
                }

                // Fault queues run outside the connection check, because the tick handler sets
                // FaultActive on a lost link and those faults still need to reach recipients.
                sMSFaultQueues.NotificationCheck((miscSettings.StopAllMessages == true) || (miscSettings.StopAllSMSMessages == true), timeControlPeriodActive, FaultActive, RecipientsListView);
                eMailFaultQueues.NotificationCheck((miscSettings.StopAllMessages == true) || (miscSettings.StopAllEMailMessages == true), timeControlPeriodActive, FaultActive, RecipientsListView);

                // Here the global disable counts as on only when everything is stopped, or when
                // both SMS and e-mail are stopped, so changes are logged as not queued only when
                // no channel could send them.
                GlobalDisableCheck((miscSettings.StopAllMessages == true) || ((miscSettings.StopAllSMSMessages == true) && (miscSettings.StopAllEMailMessages == true)), AlertActive, ref GlobalDisableLastAlertActive, TranslateSentMessages("LightningAlertIssued"), TranslateSentMessages("LightningAlertCleared"));
                GlobalDisableCheck((miscSettings.StopAllMessages == true) || ((miscSettings.StopAllSMSMessages == true) && (miscSettings.StopAllEMailMessages == true)), WarningActive, ref GlobalDisableLastWarningActive, TranslateSentMessages("LightningWarningIssued"), TranslateSentMessages("LightningWarningCleared"));
                GlobalDisableCheck((miscSettings.StopAllMessages == true) || ((miscSettings.StopAllSMSMessages == true) && (miscSettings.StopAllEMailMessages == true)), FaultActive, ref GlobalDisableLastFaultActive, TranslateSentMessages("SystemFaultDetected"), TranslateSentMessages("SystemFaultCleared"));
            }
        }

        /// <summary>
        /// Returns true, meaning wait, until a good device status has been received or 60 seconds
        /// have passed since start. For example, at 30000 ms with no good status it returns true;
        /// at 60000 ms it returns false whatever the status.
        /// </summary>
        private bool NotificationStartupDelay()
        {
            if (GoodBTDStatusReceived == true)
                return false;                                                                   //don't do delay once its been completed

            if (TimeSinceAppStart.ElapsedMilliseconds >= 60000)
                return false;                                                                   //don't do delay on the long-run

            return true;
        }

        /// <summary>
        /// Logs a state change as not queued when sending is globally disabled. LastSentActive is
        /// updated on every call, so a change that happens while sending is enabled is absorbed and
        /// is not logged later if sending is disabled afterwards.
        /// </summary>
        private void GlobalDisableCheck(bool SendDisabled, bool CurrentStateOn, ref bool LastSentActive, string onText, string offText)
        {
            // Only transitions are logged. For example, an alert turning on while disabled (last
            // false, current true) writes the two lines once; on the next tick both values are
            // true and nothing is written.
            if (CurrentStateOn != LastSentActive)
            {
                if (SendDisabled == true)
                {
                    if (CurrentStateOn == true)
                    {
                        activityLogFile.Write(onText + GeneralTranslate("ActivityLineContinuation"), (ushort)ActivityLoggingCategories.NotQueued);
                        activityLogFile.Write(TranslateSentMessages("MessagesNotQueuedDueToAGlobalDisable"), (ushort)ActivityLoggingCategories.NotQueued);
                    }
                    else
                    {
                        activityLogFile.Write(offText + GeneralTranslate("ActivityLineContinuation"), (ushort)ActivityLoggingCategories.NotQueued);
                        activityLogFile.Write(TranslateSentMessages("MessagesNotQueuedDueToAGlobalDisable"), (ushort)ActivityLoggingCategories.NotQueued);
                    }
                }
            }
            // The ref parameter writes back to the form field passed in, which is one per state
            // (alert, warning or fault).
            LastSentActive = CurrentStateOn;
        }

        /// <summary>
        /// Runs the timeout check on all six queues, using the same per-channel stop rules as
        /// NotificationCheckAll. It runs regardless of the connection state and of the startup
        /// delay.
        /// </summary>
        private void ClearQueueCheckAll()
        {
            sMSAlertQueues.TimeoutClearQueueCheck((miscSettings.StopAllMessages == true) || (miscSettings.StopAllSMSMessages == true), AlertActive);
            sMSWarningQueues.TimeoutClearQueueCheck((miscSettings.StopAllMessages == true) || (miscSettings.StopAllSMSMessages == true), WarningActive);
            sMSFaultQueues.TimeoutClearQueueCheck((miscSettings.StopAllMessages == true) || (miscSettings.StopAllSMSMessages == true), FaultActive);
            eMailAlertQueues.TimeoutClearQueueCheck((miscSettings.StopAllMessages == true) || (miscSettings.StopAllEMailMessages == true), AlertActive);
            eMailWarningQueues.TimeoutClearQueueCheck((miscSettings.StopAllMessages == true) || (miscSettings.StopAllEMailMessages == true), WarningActive);
            eMailFaultQueues.TimeoutClearQueueCheck((miscSettings.StopAllMessages == true) || (miscSettings.StopAllEMailMessages == true), FaultActive);
        }

        /// <summary>
        /// Raises the window when a fault condition has newly appeared since the last tick. Each
        /// condition is true only on the change from the stored previous value, so an ongoing fault
        /// does not pull the window forward again.
        /// </summary>
        private void BringToFrontCheck()
        {
            bool bringToFrontRequired = false;

            bringToFrontRequired |= (_lWServer.Connected == false) && (PopupLastLWServerConnectionFault == false);
            bringToFrontRequired |= (BTDConnected == false) && (PopupLastBTDConnectionFault == false);
            bringToFrontRequired |= (BTDHasFault() == true) && (PopupLastBTDFault == false);
            // For the send status, any change into a different error counts. For example, Success
            // to NetworkError triggers it, NetworkError repeated does not, and NetworkError to
            // PermanentError triggers it again.
            bringToFrontRequired |= ((sMSSender.LastSendStatus == SMSSender.SendStatus.NetworkError) || (sMSSender.LastSendStatus == SMSSender.SendStatus.PermanentError)) && (sMSSender.LastSendStatus != PopupLastSMSSendStatus);
            bringToFrontRequired |= ((eMailSender.LastSendStatus == EMailSender.SendStatus.NetworkError) || (eMailSender.LastSendStatus == EMailSender.SendStatus.PermanentError)) && (eMailSender.LastSendStatus != PopupLastEMailSendStatus);

            // The previous values are stored even when PopupOnFault is off, so switching the
            // option on later does not pop up for faults that already exist.
            PopupLastLWServerConnectionFault = _lWServer.Connected == false;
            PopupLastBTDConnectionFault = BTDConnected == false;
            PopupLastBTDFault = BTDHasFault();
            PopupLastSMSSendStatus = sMSSender.LastSendStatus;
            PopupLastEMailSendStatus = eMailSender.LastSendStatus;

            if (miscSettings.PopupOnFault == true)
            {
                if (bringToFrontRequired == true)
                {
                    // A minimised window is only restored on this tick, and Activate and
                    // BringToFront are skipped.
                    if (WindowState == FormWindowState.Minimized)
                    {
                        WindowState = FormWindowState.Normal;                     //un-minimise if was minimised, no need to process anything else this cycle
                        WelveRen_Resize(this, EventArgs.Empty);
                        return;
                    }

                    // Under Mono, a window that icewm minimised reads as normal: Activate restores it.
                    WelveRen_Resize(this, EventArgs.Empty);
                    Activate();
                    BringToFront();
                }
            }
        }

        /// <summary>
        /// Drives the form once per timer interval. The order matters: FaultActive is settled
        /// first, because the lamps, the queue checks and the popup check all read state from this
        /// same tick.
        /// </summary>
        private void StatusUpdateTimer_Tick(object sender, EventArgs e)
        {
            if (OverrideServerStatesCheckBox.Checked == false)
            {
                // When the override box is ticked, FaultActive is not recomputed and keeps
                // whatever value it already has.
                FaultActive = ((_lWServer.Connected == false) || (BTDConnected == false) || (BTDHasFault() == true));
            }

            // Toggling on each tick makes every flashing lamp change once per tick, so one full
            // on-off cycle takes two ticks.
            flashOn = !flashOn;

            TimeControlPeriodStatusUpdate();

            AlertStatusUpdate(flashOn);
            WarningStatusUpdate(flashOn);
            ConnectionStatusUpdate(flashOn);
            BTDStatusUpdate(flashOn);
            SMSStatusUpdate(flashOn);
            EMailStatusUpdate(flashOn);

            // Queue timeouts are checked before the notification pass, so the notification pass
            // runs on queues that have already been cleared this tick.
            ClearQueueCheckAll();

            NotificationCheckAll();

            // Runs after the lamps and queues are updated, so the connection, fault and
            // send-status values it compares are the same ones just shown.
            BringToFrontCheck();

            LogFileChecks();

            ModuleInfoChecks();

            CheckNetworkDialog();
        }

        #endregion main status updates
    }
}
