/*
 * Shows a details dialog titled with the provider's name. It has text boxes for the account SID,
 * auth token and sender ID, filled from the provider. The OK action writes all three back into the
 * provider object as typed. Nothing is stored here.
 */
using System.Windows.Forms;

using BRATEVEL.BTD.Common;

namespace WelveRen
{
    /// <summary>
    /// Edits the SMSTwilio provider's details; they change only on OK.
    /// </summary>
    public class SMSTwilioDetails : DetailsDialog
    {
        public SMSTwilioDetails(LanguageStrings languageStrings, SMSTwilio provider, WelveRen mainForm)
            : base(languageStrings, "SMSServiceProviderDetails", provider.ProviderName, mainForm)
        {
            TextBox accountSIDTextBox = AddTextBox("AccountSID", provider.AccountSID);
            TextBox authTokenTextBox = AddTextBox("AuthToken", provider.AuthToken);
            TextBox senderIDTextBox = AddTextBox("SenderID", provider.SenderID);

            // Runs only on OK; an empty box empties that setting.
            AddButtons(() =>
            {
                provider.AccountSID = accountSIDTextBox.Text;
                provider.AuthToken = authTokenTextBox.Text;
                provider.SenderID = senderIDTextBox.Text;
            });
        }
    }
}
