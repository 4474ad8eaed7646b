using System;
using System.Drawing;
using System.Windows.Forms;

using BRATEVEL.BTD.Common;

namespace WelveRen
{
    /// <summary>
    /// The layout of the e-mail server and SMS provider detail dialogs: a column of labelled
    /// fields above OK and Cancel. Only OK applies the edits.
    /// </summary>
    public class DetailsDialog : Form
    {
        // Translation Tag Prefix
        private const string languageTagPrefix = "LWM_DetailsDialog_";

        private readonly LanguageStrings _languageStrings;
        private int nextTop = 12;

        protected DetailsDialog(LanguageStrings languageStrings, string captionTag, string captionName, WelveRen mainForm)
        {
            _languageStrings = languageStrings;
            // A null tag: the caller's caption is already translated.
            Text = (captionTag == null ? "" : Translate(captionTag)) + captionName;
            Icon = mainForm.Icon;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
        }

        protected TextBox AddTextBox(string labelTag, string text)
        {
            return AddRow(labelTag, new TextBox { Text = text });
        }

        protected T AddRow<T>(string labelTag, T control) where T : Control
        {
            Controls.Add(new Label { Text = Translate(labelTag), Left = 12, Top = nextTop + 3, Width = 150 });
            control.SetBounds(170, nextTop, 250, control.Height);
            Controls.Add(control);
            nextTop += 30;
            return control;
        }

        protected void AddButtons(Action applyEdits) => AddButtons(() => { applyEdits(); return true; });

        /// <summary>
        /// OK runs applyEdits and closes unless it returns false; Cancel and the close box close without it.
        /// </summary>
        protected void AddButtons(Func<bool> applyEdits)
        {
            Button okButton = new Button { Text = Translate("OK"), Left = 264, Top = nextTop + 10 };
            Button cancelButton = new Button { Text = Translate("Cancel"), DialogResult = DialogResult.Cancel, Left = 345, Top = nextTop + 10 };
            // Set only when accepted: under Mono, setting DialogResult closes the dialog at once.
            okButton.Click += (sender, e) => { if (applyEdits()) DialogResult = DialogResult.OK; };
            Controls.Add(okButton);
            Controls.Add(cancelButton);
            AcceptButton = okButton;
            CancelButton = cancelButton;
            ClientSize = new Size(432, nextTop + 45);
        }

        private string Translate(string Tag)
        {
            return _languageStrings.Translate(languageTagPrefix + Tag);
        }

        /// <summary>
        /// The texts of the e-mail server and SMS provider detail dialogs.
        /// </summary>
        public static void AddDefaultTranslations(LanguageStrings languageStrings)
        {
            languageStrings.AddDefault(languageTagPrefix + "EMailServerDetails", "SPACES! Dialog caption", "EMail Server Details");
            languageStrings.AddDefault(languageTagPrefix + "SMSServiceProviderDetails", "SPACES! Dialog caption. Followed by the provider name", "SMS Service Provider Details: ");
            languageStrings.AddDefault(languageTagPrefix + "Server", "Details dialog", "SMTP server");
            languageStrings.AddDefault(languageTagPrefix + "Port", "Details dialog", "Port");
            languageStrings.AddDefault(languageTagPrefix + "SecureConnection", "Details dialog", "Secure connection (TLS)");
            languageStrings.AddDefault(languageTagPrefix + "UserName", "Details dialog", "User name");
            languageStrings.AddDefault(languageTagPrefix + "Password", "Details dialog", "Password");
            languageStrings.AddDefault(languageTagPrefix + "FromMailboxAddress", "Details dialog", "From address");
            languageStrings.AddDefault(languageTagPrefix + "SubjectText", "Details dialog", "Subject");
            languageStrings.AddDefault(languageTagPrefix + "AccountSID", "Details dialog", "Account SID");
            languageStrings.AddDefault(languageTagPrefix + "AuthToken", "Details dialog", "Auth token");
            languageStrings.AddDefault(languageTagPrefix + "AccessKey", "Details dialog", "Access key");
            languageStrings.AddDefault(languageTagPrefix + "SecretKey", "Details dialog", "Secret key");
            languageStrings.AddDefault(languageTagPrefix + "ApiKey", "Details dialog", "API key");
            languageStrings.AddDefault(languageTagPrefix + "ApiSecret", "Details dialog", "API secret");
            languageStrings.AddDefault(languageTagPrefix + "SenderID", "Details dialog", "Sender ID");
            languageStrings.AddDefault(languageTagPrefix + "AllowedEMailAddress", "Details dialog", "Allowed EMail address");
            languageStrings.AddDefault(languageTagPrefix + "OK", "Button", "OK");
            languageStrings.AddDefault(languageTagPrefix + "Cancel", "Button", "Cancel");
        }
    }
}
