/*
 * Builds a DetailsDialog with two text rows, a user name that can be locked read-only and a
 * password that can be masked. UserName and ReturnedPassword return whatever the rows hold when
 * read.
 */
using System.Windows.Forms;

using BRATEVEL.BTD.Common;

namespace WelveRen
{
    /// <summary>
    /// Asks for a user name and password; the caller checks them.
    /// </summary>
    public class UserLogin : DetailsDialog
    {
        private readonly TextBox userNameTextBox;
        private readonly TextBox passwordTextBox;

        public string UserName => userNameTextBox.Text;
        public string ReturnedPassword => passwordTextBox.Text;

        public UserLogin(LanguageStrings languageStrings, WelveRen mainForm, string caption, string userName, bool userNameEditable, bool passwordMasked)
            : base(languageStrings, null, caption, mainForm)
        {
            userNameTextBox = AddRow("UserName", new TextBox { Text = userName, ReadOnly = !userNameEditable });
            passwordTextBox = AddRow("Password", new TextBox { UseSystemPasswordChar = passwordMasked });
            // The empty action means confirming does nothing in the dialog itself; the caller
            // reads the two properties afterwards.
            AddButtons(() => { });
        }
    }
}
