/*
 * Shows a details dialog titled with the provider's name. It has text boxes for the access key,
 * secret key and sender ID, filled from the provider. The OK action writes all three back into the
 * provider object, untrimmed. Nothing is stored here.
 */
using System.Windows.Forms;

using BRATEVEL.BTD.Common;

namespace WelveRen
{
    /// <summary>
    /// Edits the SMSIntelliSMS provider's details; they change only on OK.
    /// </summary>
    public class SMSIntelliSMSDetails : DetailsDialog
    {
        public SMSIntelliSMSDetails(LanguageStrings languageStrings, SMSIntelliSMS provider, WelveRen mainForm)
            : base(languageStrings, "SMSServiceProviderDetails", provider.ProviderName, mainForm)
        {
            TextBox accessKeyTextBox = AddTextBox("AccessKey", provider.AccessKey);
            TextBox secretKeyTextBox = AddTextBox("SecretKey", provider.SecretKey);
            TextBox senderIDTextBox = AddTextBox("SenderID", provider.SenderID);

            // Runs only on OK; an empty box empties that setting.
            AddButtons(() =>
            {
                provider.AccessKey = accessKeyTextBox.Text;
                provider.SecretKey = secretKeyTextBox.Text;
                provider.SenderID = senderIDTextBox.Text;
            });
        }
    }
}
