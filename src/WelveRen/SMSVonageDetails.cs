/*
 * Shows a details dialog titled with the provider's name. It has text boxes for the API key, API
 * secret and sender ID, filled from the provider. The OK action writes all three back into the
 * provider object as typed. Nothing is stored here.
 */
using System.Windows.Forms;

using BRATEVEL.BTD.Common;

namespace WelveRen
{
    /// <summary>
    /// Edits the SMSVonage provider's details; they change only on OK.
    /// </summary>
    public class SMSVonageDetails : DetailsDialog
    {
        public SMSVonageDetails(LanguageStrings languageStrings, SMSVonage provider, WelveRen mainForm)
            : base(languageStrings, "SMSServiceProviderDetails", provider.ProviderName, mainForm)
        {
            TextBox apiKeyTextBox = AddTextBox("ApiKey", provider.ApiKey);
            TextBox apiSecretTextBox = AddTextBox("ApiSecret", provider.ApiSecret);
            TextBox senderIDTextBox = AddTextBox("SenderID", provider.SenderID);

            // Runs only on OK; an empty box empties that setting.
            AddButtons(() =>
            {
                provider.ApiKey = apiKeyTextBox.Text;
                provider.ApiSecret = apiSecretTextBox.Text;
                provider.SenderID = senderIDTextBox.Text;
            });
        }
    }
}
