/*
 * Builds a dialog with user name, new password and confirm password rows, plus an optional
 * read-only hint. The OK action checks, in order, that the name is not blank, that both password
 * boxes match, and then the length rules if a password was typed or is required. The first failure
 * is shown in a message box and the dialog stays open. The caller reads UserName and
 * ReturnedNewPassword afterwards.
 */
using System;
using System.Windows.Forms;

using BRATEVEL.BTD.Common;

namespace WelveRen
{
    /// <summary>
    /// A user's name and new password (typed twice); OK is refused until they meet the rules.
    /// </summary>
    public class UserDetails : DetailsDialog
    {
        /// <summary>
        /// Flags can be combined: MinimumLength | MaximumLength (3) checks both limits, and None
        /// checks no length.
        /// </summary>
        [Flags]
        public enum PasswordRules
        {
            None = 0,
            MinimumLength = 1,
            MaximumLength = 2
        }

        // Translation Tag Prefix, as DetailsDialog's
        private const string languageTagPrefix = "LWM_DetailsDialog_";

        private readonly LanguageStrings _languageStrings;
        private readonly TextBox userNameTextBox;
        private readonly TextBox newPasswordTextBox;
        private readonly TextBox confirmPasswordTextBox;

        public string UserName => userNameTextBox.Text;
        /// <summary>
        /// Empty where no new password was typed (allowed only when none is required).
        /// </summary>
        public string ReturnedNewPassword => newPasswordTextBox.Text;

        public UserDetails(LanguageStrings languageStrings, WelveRen mainForm, string caption, string userName, bool newPasswordRequired,
                           string passwordHint, bool userNameEditable, bool showPassword, int minimumLength, int maximumLength, PasswordRules passwordRules)
            : base(languageStrings, null, caption, mainForm)
        {
            _languageStrings = languageStrings;
            // A read-only name is still checked for being blank.
            userNameTextBox = AddRow("UserName", new TextBox { Text = userName, ReadOnly = !userNameEditable });
            // Both password boxes are masked unless showPassword is set.
            newPasswordTextBox = AddRow("NewPassword", new TextBox { UseSystemPasswordChar = !showPassword });
            confirmPasswordTextBox = AddRow("ConfirmPassword", new TextBox { UseSystemPasswordChar = !showPassword });
            if (passwordHint != null)
                AddRow("PasswordHint", new Label { Text = passwordHint });
            AddButtons(() =>
            {
                string error = null;
                // Trim makes a name of only spaces count as blank, but UserName returns the text
                // untrimmed.
                if (UserName.Trim() == "")
                    error = Translate("EnterAUserName");
                else if (ReturnedNewPassword != confirmPasswordTextBox.Text)
                    error = Translate("PasswordsDoNotMatch");
                else if (ReturnedNewPassword != "" || newPasswordRequired)
                {
                    // Length checks run only for a typed or required password, and only the first
                    // failing rule is shown. For example, with minimumLength 8, "abc12" (5
                    // characters) gives the PasswordTooShort text followed by "8". An empty
                    // password that is not required passes.
                    if (passwordRules.HasFlag(PasswordRules.MinimumLength) && ReturnedNewPassword.Length < minimumLength)
                        error = Translate("PasswordTooShort") + minimumLength.ToString();
                    else if (passwordRules.HasFlag(PasswordRules.MaximumLength) && ReturnedNewPassword.Length > maximumLength)
                        error = Translate("PasswordTooLong") + maximumLength.ToString();
                }
                if (error != null)
                {
                    // Text is the dialog's caption, used as the message box title.
                    MessageBox.Show(error, Text, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    // Keeps the dialog open.
                    return false;
                }
                return true;
            });
        }

        private string Translate(string Tag)
        {
            return _languageStrings.Translate(languageTagPrefix + Tag);
        }
    }
}
