using System;
using System.Windows.Forms;

namespace BRATEVEL.BTD.Common
{
    public class LanguageUtils
    {
        /// <summary>
        /// Tells the user why the chosen language is not in use. The texts are English, as the
        /// language database that would translate them is the one at fault.
        /// </summary>
        public void ShowLanguageLoadErrorMessages(bool loadError, bool missing, string name)
        {
            if (loadError)
                MessageBox.Show("Language Database Error: " + name + Environment.NewLine + "Default language strings will be used", "Language", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            if (missing)
                MessageBox.Show("Language Missing from database: " + name + Environment.NewLine + "The first language in the database will be used", "Language", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
    }
}
