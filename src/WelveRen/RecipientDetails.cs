/*
 * Builds a DetailsDialog with one labelled row per recipient property, each control seeded from
 * the recipient's current value. The action given to AddButtons copies every control back onto the
 * same Recipient object, changing it in place. A caller that edits a Copy() can therefore drop the
 * changes by discarding the copy. Nothing is written to the database here; that is done through
 * Recipient.DBWriteEncrypted.
 */
using System;
using System.Windows.Forms;

using BRATEVEL.BTD.Common;

namespace WelveRen
{
    /// <summary>
    /// Edits one recipient; the recipient changes only on OK.
    /// </summary>
    public class RecipientDetails : DetailsDialog
    {
        /// <summary>
        /// Unlike the other controls, the name box is a public field, so code holding the dialog
        /// can reach it.
        /// </summary>
        public TextBox RecipientNameTextBox;

        public RecipientDetails(LanguageStrings languageStrings, Func<string, string> generalTranslate, Recipient recipient, WelveRen mainForm)
            : base(languageStrings, "RecipientDetails", "", mainForm)
        {
            RecipientNameTextBox = AddTextBox("RecipientName", recipient.RecipientName);
            // AddRow hands back the control it was given, so the OK action can read it through
            // this local.
            CheckBox recipientEnabledCheckBox = AddRow("RecipientEnabled", new CheckBox { Checked = recipient.RecipientEnabled });
            CheckBox sendAlertsCheckBox = AddRow("SendAlerts", new CheckBox { Checked = recipient.SendAlerts });
            CheckBox sendWarningsCheckBox = AddRow("SendWarnings", new CheckBox { Checked = recipient.SendWarnings });
            CheckBox sendFaultsCheckBox = AddRow("SendFaults", new CheckBox { Checked = recipient.SendFaults });
            CheckBox sendSMSCheckBox = AddRow("SendSMS", new CheckBox { Checked = recipient.SendSMS });
            CheckBox sendEMailCheckBox = AddRow("SendEMail", new CheckBox { Checked = recipient.SendEMail });
            CheckBox timeControlCheckBox = AddRow("TimeControl", new CheckBox { Checked = recipient.TimeControl });
            TextBox jobDescriptionTextBox = AddTextBox("JobDescription", recipient.JobDescription);
            TextBox mobilePhoneNumberTextBox = AddTextBox("MobilePhoneNumber", recipient.MobilePhoneNumber);
            TextBox eMailAddressTextBox = AddTextBox("EMailAddress", recipient.EMailAddress);
            TextBox notesTextBox = AddTextBox("Notes", recipient.Notes);

            // The lambda captures the local controls and runs only on OK. Text is copied as typed,
            // untrimmed, so a blank box empties the property.
            AddButtons(() =>
            {
                recipient.RecipientName = RecipientNameTextBox.Text;
                recipient.RecipientEnabled = recipientEnabledCheckBox.Checked;
                recipient.SendAlerts = sendAlertsCheckBox.Checked;
                recipient.SendWarnings = sendWarningsCheckBox.Checked;
                recipient.SendFaults = sendFaultsCheckBox.Checked;
                recipient.SendSMS = sendSMSCheckBox.Checked;
                recipient.SendEMail = sendEMailCheckBox.Checked;
                recipient.TimeControl = timeControlCheckBox.Checked;
                recipient.JobDescription = jobDescriptionTextBox.Text;
                recipient.MobilePhoneNumber = mobilePhoneNumberTextBox.Text;
                recipient.EMailAddress = eMailAddressTextBox.Text;
                recipient.Notes = notesTextBox.Text;
            });
        }
    }
}
