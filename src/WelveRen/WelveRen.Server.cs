/*
 * Handles the LWServer link for the form. Messages that arrive on the server's thread are moved to
 * the UI thread and passed to _messageHandling, which calls back into the IMessageActions methods
 * here. Those methods and the Bratevel-tab override boxes set the alert, warning, caution, fault
 * and connection flags, and the status tick reads them. The status tick also drives the
 * module-info requests: RestartGetModuleInfos starts the sequence, ModuleInfoChecks sends one
 * GET-MODULE-INFO per tick, and ActionMODULEINFO advances it through NextModuleInfo, retrying this
 * program's module while the licence is not activated.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Forms;
using BRATEVEL.BTD.AnyClient;
using BRATEVEL.BTD.Common;
using BRATEVEL.BTD.NetworkSettings;

namespace WelveRen
{
    /// <summary>
    /// The server side of the form: messages from the LWServer link, the detector states they set,
    /// the module-info requests and the network settings dialog.
    /// </summary>
    public partial class WelveRen
    {
        /// <summary>
        /// The reason the server gives in CONNECT-REJECT when it already has its maximum of clients.
        /// </summary>
        private const string TooManyClientsRejectReason = "MAX-CLIENTS";

        /// <summary>
        /// These are plain pass-throughs to the backing fields. Both the server actions and the
        /// override check boxes write them, so the last write is the value in force.
        /// </summary>
        private bool AlertActive
        {
            get { return _AlertActive; }
            set { _AlertActive = value; }
        }

        private bool WarningActive
        {
            get { return _WarningActive; }
            set { _WarningActive = value; }
        }

        private bool FaultActive
        {
            get { return _FaultActive; }
            set { _FaultActive = value; }
        }

        private bool BTDConnected
        {
            get { return _btdConnected; }
            set { _btdConnected = value; }
        }

        private void ServerAddDefaultTranslations()
        {
            languageTagPrefix = LTPMainForm;
            AddDefaultTranslation("BTDFault", "Lamp label, followed by the names of the fault flags", "Fault:");
            AddDefaultTranslation("Connected", "Network settings dialog, server connection state", "Connected");
            AddDefaultTranslation("NetworkDialog_Title", "Network settings dialog caption", "Network Settings");
            AddDefaultTranslation("NetworkDialog_PreviousHosts", "Network settings dialog label", "Previous hosts");
            AddDefaultTranslation("NetworkDialog_BroadcastPort", "Network settings dialog label", "Broadcast port");
            AddDefaultTranslation("NetworkDialog_ConnectionPort", "Network settings dialog label", "Connection port");
            AddDefaultTranslation("NetworkDialog_SpecifyServerAddress", "Network settings dialog check box", "Specify server address");
            AddDefaultTranslation("NetworkDialog_ServerAddress", "Network settings dialog label", "Server address");
            AddDefaultTranslation("NetworkDialog_UserName", "Network settings dialog label", "Network user name");
            AddDefaultTranslation("NetworkDialog_Password", "Network settings dialog label, blank keeps the password", "Network password");
            AddDefaultTranslation("NetworkDialog_OK", "Network settings dialog button", "OK");
            AddDefaultTranslation("NetworkDialog_Cancel", "Network settings dialog button", "Cancel");
        }

        /// <summary>
        /// Called on the LWServer thread: the message is handled on the UI thread.
        /// </summary>
        private void HandleMessageFromServer(string message)
        {
            // BeginInvoke posts the call to the UI thread and returns at once, so the LWServer
            // thread never waits on the form. Posted messages are handled in the order they were
            // posted.
            if (InvokeRequired)
            {
                BeginInvoke(new Action<string>(_messageHandling.MessageHandler), message);
            }
            else
            {
                _messageHandling.MessageHandler(message);
            }
        }

        /// <summary>
        /// Called on the LWServer thread when the connection is lost: with no server the detector's
        /// state is unknown.
        /// </summary>
        private void InvokeServerDisconnected()
        {
            if (InvokeRequired)
            {
                // The method re-enters itself on the UI thread. The return stops the flag from
                // also being cleared on the server thread.
                BeginInvoke(new Action(InvokeServerDisconnected));
                return;
            }
            BTDConnected = false;
        }

        /// <summary>
        /// These return a reference to the field itself, so a caller that writes through the result
        /// changes the form's stored struct, not a copy.
        /// </summary>
        private ref BTDInfoStruct GetBtdConfiguration()
        {
            return ref btdConfiguration;
        }

        private ref StatusInfoStruct GetSystemStatus()
        {
            return ref systemStatus;
        }

        private ref SelftestInfoStruct GetSelftestResults()
        {
            return ref selftestResults;
        }

        /// <summary>
        /// Clears all five state flags, greys the six lamps and blanks their labels. No caution
        /// lamp is in the list, so _CautionActive is reset without any display.
        /// </summary>
        private void SetInitialIndicators()
        {
            AlertActive = false;
            WarningActive = false;
            _CautionActive = false;
            FaultActive = false;
            BTDConnected = false;
            foreach (PictureBox lamp in new[] { AlertPictureBox, WarningPictureBox, ConnectionPictureBox, BTDPictureBox, SMSPictureBox, EMailPictureBox })
            {
                lamp.Image = Properties.Resources.LampGreyOn;
            }
            foreach (Label label in new[] { AlertStatusLabel, WarningStatusLabel, ConnectionStatusLabel, BTDStatusLabel, SMSStatusLabel, EMailStatusLabel })
            {
                label.Text = "";
            }
        }

        /// <summary>
        /// The names of the fault flags set in the status words; Mask DF Config Fault leaves out the
        /// DF configuration error, and SensorReset and the DF Connected flag are states, not faults.
        /// </summary>
        private List<string> BTDFaultNames()
        {
            List<string> faults = new List<string>();
            foreach (BSStatusBits bit in Enum.GetValues(typeof(BSStatusBits)))
            {
                // Each enum value is used as a bit position. For example, a member with value 3
                // tests mask 8 (1 << 3) in bsStatus.
                if (bit != BSStatusBits.SensorReset && (systemStatus.bsStatus & (1 << (int)bit)) != 0)
                    faults.Add(bit.ToString());
            }
            foreach (DFModuleStatusBits bit in Enum.GetValues(typeof(DFModuleStatusBits)))
            {
                // A DF flag that is skipped here is never reported, even when its bit is set. For
                // example, ConfigurationError is left out while the mask box is ticked.
                if (bit == DFModuleStatusBits.Connected || (bit == DFModuleStatusBits.ConfigurationError && MaskDFConfigFaultButton.Checked))
                    continue;
                if ((systemStatus.dfStatus & (1 << (int)bit)) != 0)
                    faults.Add("DF" + bit.ToString());
            }
            return faults;
        }

        /// <summary>
        /// The whole name list is rebuilt on each call, so the answer always follows the current
        /// status words and the mask box.
        /// </summary>
        private bool BTDHasFault()
        {
            return BTDFaultNames().Count > 0;
        }

        private string BTDFaultDescription()
        {
            // With faults A and B in the DF word, this gives "Fault: DFA, DFB" under the default
            // translation. With no faults it gives "Fault:" followed by a space.
            return TranslateMainForm("BTDFault") + " " + string.Join(", ", BTDFaultNames());
        }

        #region IMessageActions

        /// <summary>
        /// Forwarded to the LWServer so that any well-formed message keeps the link alive.
        /// ActionHEARTBEAT depends on this.
        /// </summary>
        public void GoodMessageReceived()
        {
            _lWServer.GoodMessageReceived();
        }

        /// <summary>
        /// Returns false, like the ignored actions, when the configuration says the detector is not
        /// connected. In that case no state changes.
        /// </summary>
        public bool ActionBTDCONFIG(bool btdConnected)
        {
            if (!btdConnected)
                return false;
            GoodBTDStatusReceived = true;
            BTDConnected = true;
            return true;
        }

        /// <summary>
        /// Any STATUS message counts as proof that the detector is connected. msgTime is not read.
        /// </summary>
        public bool ActionSTATUS(DateTime msgTime)
        {
            GoodBTDStatusReceived = true;
            BTDConnected = true;
            return true;
        }

        /// <summary>
        /// Returns false, and the three states in this message are not applied.
        /// </summary>
        public bool ActionNFDATA(DateTime msgTime, int cautionState, int warningState, int alertState)
        {
            return false;
        }

        /// <summary>
        /// Only the three states are used. The warning flags and the flash data are dropped.
        /// </summary>
        public bool ActionFDATA(DateTime msgTime, int warningFlags, FlashInfoStruct[] flashes, int cautionState, int warningState, int alertState)
        {
            return ActionWARNING(cautionState, warningState, alertState);
        }

        /// <summary>
        /// For example, states 0, 2 and 0 give caution false, warning true and alert false, because
        /// any non-zero state counts as active.
        /// </summary>
        public bool ActionWARNING(int cautionState, int warningState, int alertState)
        {
            // With the override ticked, the override boxes hold the three states.
            if (OverrideServerStatesCheckBox.Checked == true)
            {
                // Returns true without touching the flags, so the values set by the override boxes
                // stay in force.
                return true;
            }
            _CautionActive = cautionState != 0;
            WarningActive = warningState != 0;
            AlertActive = alertState != 0;
            return true;
        }

        public bool ActionBTDCommandACK(string clientCommandName, string commandResult, string extraInfo)
        {
            return false;
        }

        public bool ActionSite(int sitePrimaryOffset, int siteSecondaryOffset, int siteTertiaryOffset)
        {
            return false;
        }

        public bool ActionREAD(string messageParams)
        {
            return false;
        }

        public bool ActionREADEND()
        {
            return false;
        }

        public bool ActionBTDDISCONNECTED()
        {
            BTDConnected = false;
            return true;
        }

        public bool ActionLOCATION()
        {
            return false;
        }

        public bool ActionPASSWORDACCEPT()
        {
            return false;
        }

        public bool ActionPASSWORDREJECT()
        {
            return false;
        }

        public bool ActionRTC(DateTime msgTime)
        {
            return false;
        }

        public bool ActionHEARTBEAT()
        {
            // GoodMessageReceived has already kept the link alive.
            return true;
        }

        public bool ActionADMINACCEPT()
        {
            return false;
        }

        public bool ActionADMINREJECT(string adminRejectReason)
        {
            return false;
        }

        public bool ActionCONNECTACCEPT()
        {
            // A successful connection clears any earlier too-many-clients state.
            tooManyClients = false;
            _swDebugLogFile.Write("Server connection accepted", GenericLogFile.Detailed);
            return true;
        }

        public bool ActionCONNECTREJECT(string connectRejectReason)
        {
            // Only an exact match sets the flag. Any other reason, an empty one included, clears
            // it.
            tooManyClients = connectRejectReason == TooManyClientsRejectReason;
            _swDebugLogFile.Write("Server connection rejected: " + connectRejectReason, GenericLogFile.Warning);
            return true;
        }

        public bool ActionDISCONNECT()
        {
            BTDConnected = false;
            return true;
        }

        public bool ActionOFFSET(int currentValue)
        {
            return false;
        }

        public bool ActionOFFSETSET()
        {
            return false;
        }

        /// <summary>
        /// The reply to a module-info request; for this program's module it decides the licence.
        /// </summary>
        public bool ActionMODULEINFO(int infoModuleID)
        {
            // Only the reply for this program's own module sets LicenceActivated, which is checked
            // against the upper-cased serial number.
            if (infoModuleID == (int)ModuleInfo.Modules.WelveRen)
            {
                LicenceActivated = ActivationCodeMatch(ModuleInfo.ModuleInfos[infoModuleID].SerialNumber.ToUpper(), ActivationCode);
            }
            // Only the reply the sequence is waiting for advances it, so a stray reply for another
            // module ID is ignored. Passing !LicenceActivated makes an unactivated licence ask for
            // this module again.
            if (nextModuleInfoReplyPending && infoModuleID == nextModuleInfoToGet)
            {
                NextModuleInfo(!LicenceActivated);
            }
            return true;
        }

        public bool ActionSEARCHING()
        {
            return false;
        }

        public bool ActionEEPROM(int varNo, int varType, string varValue)
        {
            return false;
        }

        public bool ActionDFEEPROM(int varNo, int varType, string varValue)
        {
            return false;
        }

        public bool ActionTerminal200(int command, byte[] paramBytes, string extraInfo, TerminalLog.LogCategories categoryFlags)
        {
            return false;
        }

        public bool ActionTerminal300(string terminalMessage, TerminalLog.LogCategories categoryFlags)
        {
            return false;
        }

        #endregion IMessageActions

        #region module info

        /// <summary>
        /// Called on each new server connection (on the LWServer thread) and by Get Module Info:
        /// the status tick then requests every module's info again, one at a time.
        /// </summary>
        private void RestartGetModuleInfos()
        {
            // The reset runs on the UI thread, the same thread as the status tick, so the tick
            // never sees a half-reset sequence.
            if (InvokeRequired)
            {
                BeginInvoke(new Action(RestartGetModuleInfos));
                return;
            }
            // The sequence starts at module 0 with nothing awaited. nextModuleInfoToGetPending
            // wakes ModuleInfoChecks, and the licence retries start again in full.
            nextModuleInfoToGet = 0;
            nextModuleInfoReplyPending = false;
            nextModuleInfoToGetPending = true;
            LicenceGetRetriesLeft = licenceRetriesMax;
        }

        /// <summary>
        /// Moves on to the next module, or asks for this program's module again while the licence
        /// retries last.
        /// </summary>
        private void NextModuleInfo(bool licenceRetry)
        {
            // Clearing the pending flag lets the next tick send the next request.
            nextModuleInfoReplyPending = false;
            // For example, at this program's module with the licence unactivated and two retries
            // left, the count drops to 1 and the index stays put, so the same module is asked for
            // again. At zero retries the index moves on.
            if (licenceRetry && nextModuleInfoToGet == (int)ModuleInfo.Modules.WelveRen && LicenceGetRetriesLeft > 0)
                LicenceGetRetriesLeft--;
            else
                nextModuleInfoToGet++;
        }

        /// <summary>
        /// Status tick: one request at a time; a request still unanswered at the next tick has failed.
        /// </summary>
        private void ModuleInfoChecks()
        {
            // Nothing happens while the link is down or after the sequence has finished.
            if (!_lWServer.Connected || !nextModuleInfoToGetPending)
                return;
            // A reply still awaited from the previous tick counts as failed. This module may be
            // retried; any other module is skipped.
            if (nextModuleInfoReplyPending)
                NextModuleInfo(true);
            // Once the index passes the last module, the sequence stops until
            // RestartGetModuleInfos runs again.
            if (nextModuleInfoToGet >= ModuleInfo.ModuleInfos.Length)
            {
                nextModuleInfoToGetPending = false;
                return;
            }
            // For index 2 this sends "GET-MODULE-INFO,2", using the invariant culture so the
            // digits never depend on the locale. If the send fails, no reply is awaited and the
            // next tick sends the same index again.
            nextModuleInfoReplyPending = _lWServer.SendMessage("GET-MODULE-INFO," + nextModuleInfoToGet.ToString(CultureInfo.InvariantCulture));
        }

        private void GetModuleInfoButton_Click(object sender, EventArgs e)
        {
            RestartGetModuleInfos();
        }

        #endregion module info

        #region Bratevel tab switches

        private void AllowConnectCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            _lWServer.AllowConnect = AllowConnectCheckBox.Checked;
        }

        private void OverrideAlertCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // Like the fault and caution boxes, this writes the flag directly. ActionWARNING
            // leaves it alone while the server states are overridden.
            AlertActive = OverrideAlertCheckBox.Checked;
        }

        private void OverrideWarningCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            WarningActive = OverrideWarningCheckBox.Checked;
        }

        /// <summary>
        /// Holds only while Override Server States stops the status tick recomputing the fault.
        /// </summary>
        private void OverrideFaultCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            FaultActive = OverrideFaultCheckBox.Checked;
        }

        private void OverrideCautionCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            _CautionActive = OverrideCautionCheckBox.Checked;
        }

        /// <summary>
        /// The four override boxes can be used only while the server's states are overridden; the
        /// status tick, NotificationCheckAll and ActionWARNING read this check box itself.
        /// </summary>
        private void OverrideServerStatesCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            OverrideAlertCheckBox.Enabled = OverrideServerStatesCheckBox.Checked;
            OverrideWarningCheckBox.Enabled = OverrideServerStatesCheckBox.Checked;
            OverrideCautionCheckBox.Enabled = OverrideServerStatesCheckBox.Checked;
            OverrideFaultCheckBox.Enabled = OverrideServerStatesCheckBox.Checked;
        }

        #endregion Bratevel tab switches

        #region network settings

        private void FileNetworkToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // A new dialog is built each time from the current settings, the host history and the
            // translator. It is kept in the field so that CheckNetworkDialog can update it while
            // it is open.
            networkSettingsDialog = new NetworkSettingsDialog(_lWServer.NetworkSettings, _lWServer.PreviousHosts, TranslateMainForm);
            // Shows the connection state straight away instead of waiting for the next status
            // tick.
            CheckNetworkDialog();
            if (networkSettingsDialog.ShowDialog(this) == DialogResult.OK)
            {
                // The new settings take effect and the server reconnects even when writing the
                // file fails. In that case only the error box tells the user.
                _lWServer.NetworkSettings = networkSettingsDialog.NetworkSettings;
                if (!WriteXMLNetworkSettings())
                    MessageBoxDBWriteError();
                _lWServer.Reconnect();
            }
            networkSettingsDialog.Dispose();
            // Nulling the field after Dispose makes the ?. in CheckNetworkDialog skip the closed
            // dialog.
            networkSettingsDialog = null;
        }

        /// <summary>
        /// Status tick: the open network dialog shows whether the server is connected.
        /// </summary>
        private void CheckNetworkDialog()
        {
            networkSettingsDialog?.SetConnectionStatus(_lWServer.Connected ? TranslateMainForm("Connected") : TranslateMainForm("NotConnected"));
        }

        #endregion network settings
    }
}
