/*
 * Shows a details dialog titled with the provider's name, with a single text box for the allowed
 * e-mail address. The OK action copies the text, untrimmed, back into the provider. Nothing is
 * stored here.
 */
using System.Windows.Forms;

using BRATEVEL.BTD.Common;

namespace WelveRen
{
    /// <summary>
    /// Edits the SMSTextMagicEMail provider's details; they change only on OK.
    /// </summary>
    public class SMSTextMagicEMailDetails : DetailsDialog
    {
        public SMSTextMagicEMailDetails(LanguageStrings languageStrings, SMSTextMagicEMail provider, WelveRen mainForm)
            : base(languageStrings, "SMSServiceProviderDetails", provider.ProviderName, mainForm)
        {
            TextBox allowedEMailAddressTextBox = AddTextBox("AllowedEMailAddress", provider.AllowedEMailAddress);

            // Runs only on OK; an empty box empties the address.
            AddButtons(() =>
            {
                provider.AllowedEMailAddress = allowedEMailAddressTextBox.Text;
            });
        }
    }
}
