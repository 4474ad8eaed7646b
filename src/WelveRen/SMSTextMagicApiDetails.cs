/*
 * Shows a details dialog titled with the provider's name. It has text boxes for the user name, API
 * key and sender ID, filled from the provider. The OK action writes all three back into the
 * provider object as typed. Nothing is stored here.
 */
using System.Windows.Forms;

using BRATEVEL.BTD.Common;

namespace WelveRen
{
    /// <summary>
    /// Edits the SMSTextMagicApi provider's details; they change only on OK.
    /// </summary>
    public class SMSTextMagicApiDetails : DetailsDialog
    {
        public SMSTextMagicApiDetails(LanguageStrings languageStrings, SMSTextMagicApi provider, WelveRen mainForm)
            : base(languageStrings, "SMSServiceProviderDetails", provider.ProviderName, mainForm)
        {
            TextBox userNameTextBox = AddTextBox("UserName", provider.UserName);
            TextBox apiKeyTextBox = AddTextBox("ApiKey", provider.ApiKey);
            TextBox senderIDTextBox = AddTextBox("SenderID", provider.SenderID);

            // Runs only on OK; an empty box empties that setting.
            AddButtons(() =>
            {
                provider.UserName = userNameTextBox.Text;
                provider.ApiKey = apiKeyTextBox.Text;
                provider.SenderID = senderIDTextBox.Text;
            });
        }
    }
}
