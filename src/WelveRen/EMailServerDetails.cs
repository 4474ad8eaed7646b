using System.Windows.Forms;

using BRATEVEL.BTD.Common;

namespace WelveRen
{
    /// <summary>
    /// Edits the e-mail server's SMTP details; they change only on OK.
    /// </summary>
    public class EMailServerDetails : DetailsDialog
    {
        public EMailServerDetails(LanguageStrings languageStrings, EMailServer eMailServer, WelveRen mainForm)
            : base(languageStrings, "EMailServerDetails", "", mainForm)
        {
            TextBox serverTextBox = AddTextBox("Server", eMailServer.Server);
            // The initializer sets Minimum and Maximum before Value, so a port such as 587 fits;
            // under the default Maximum of 100 it would be refused. A stored port outside 1 to
            // 65535 throws here.
            NumericUpDown portNumericUpDown = AddRow("Port", new NumericUpDown { Minimum = 1, Maximum = 65535, Value = eMailServer.Port });
            CheckBox secureConnectionCheckBox = AddRow("SecureConnection", new CheckBox { Checked = eMailServer.SecureConnection });
            TextBox userNameTextBox = AddTextBox("UserName", eMailServer.UserName);
            TextBox passwordTextBox = AddTextBox("Password", eMailServer.Password);
            // Masks the stored password as well as any new one typed.
            passwordTextBox.UseSystemPasswordChar = true;
            TextBox fromMailboxAddressTextBox = AddTextBox("FromMailboxAddress", eMailServer.FromMailboxAddress);
            TextBox subjectTextTextBox = AddTextBox("SubjectText", eMailServer.SubjectText);

            AddButtons(() =>
            {
                eMailServer.Server = serverTextBox.Text;
                eMailServer.Port = (int)portNumericUpDown.Value;
                eMailServer.SecureConnection = secureConnectionCheckBox.Checked;
                eMailServer.UserName = userNameTextBox.Text;
                eMailServer.Password = passwordTextBox.Text;
                eMailServer.FromMailboxAddress = fromMailboxAddressTextBox.Text;
                eMailServer.SubjectText = subjectTextTextBox.Text;
            });
        }
    }
}
