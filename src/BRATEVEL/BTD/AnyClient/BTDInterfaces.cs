using BRATEVEL.BTD.Common;
using System;

namespace BRATEVEL.BTD.AnyClient
{
    // Note: Attribute flag values correspond to bit numbers of status values.
    public enum BSStatusBits   // Bit pos of flags in BS status byte as sent in ref stn messages
    {
        /// <summary>
        /// Members take implicit values 0 to 14, so each value is the bit number it names in the
        /// status value; test a flag with (status &amp; (1 &lt;&lt; (int)bit)) != 0.
        /// </summary>
        SensorReset, Volts1_2Error, Volts2_5Error, Volts5Error, VoltsMinus5Error,
        VoltsInputPowerError, PrimarySaturationError, SecondarySaturationError,
        PrimaryInsulatorFailure, SecondaryInsulatorFailure, ProcessorHealthError,
        FPGAHealthError, EEPROMChecksumError, TxCount2SecondError, TxCount15SecondError,
        /// <summary>
        /// Explicit 16 leaves bit 15 with no name, and the members after it continue from 17 to 22.
        /// Inserting or reordering members above this line shifts every later bit number out of
        /// step with the detector's status value.
        /// </summary>
        SiteCharacterisationError = 16, TertiarySaturationError,
        TertiaryInsulatorFailure, PrimaryAntennaFault, SecondaryAntennaFault,
        TertiaryAntennaFault, OtherFault
    };

    /// <summary>
    /// Values are bit positions, so Connected tests bit 0 and ConfigurationError tests bit 4 of the
    /// DF module status.
    /// </summary>
    public enum DFModuleStatusBits   // Bit pos of flags in DFM status byte as sent in ref stn messages
    {
        /// <summary>
        /// Keep this order; appending new members at the end is the only change that leaves
        /// existing bit numbers unchanged.
        /// </summary>
        Connected, ModuleStatusError, ModuleCalibrationStatusError,
        CommunicationsTimeoutError, ConfigurationError
    };


    /// <summary>
    /// The detector's configuration as the BTD-CONFIG, status and flash messages report it.
    /// The 200 uses dRange, the 300 ndRange and fdRange.
    /// </summary>
    public struct BTDInfoStruct
    {
        public double latitude;
        public double longitude;
        /// <summary>
        /// Ranges in decametres, clamped to BTDModel.RangeMinDam .. RangeMaxDam.
        /// </summary>
        public int ohRange;
        public int vRange;
        public int dRange;
        public int ndRange;
        public int fdRange;
        public int SNRSensitivityLevel;
        public int BothRatiosSensitivityLevel;
        public int chargedRainSens;
        public int elecFieldSens;
        public int dfSens;
        public int vicinFlashPerWarning;
        public int distFlashPerWarning;
        public int warningDelayPeriodSecs;
        public int selfTestRelayOnTimeSecs;
        public int selfTestRelayOffTimeSecs;
        public int relayMode;
        public int relayOptions;
        public int mode1WarningActiveOn;
        public int mode1WarningActiveOff;
        public int mode1WarningPersPeriodSecs;
        public int mode1AlertActiveOn;
        public int mode1AlertActiveOff;
        public int mode1AlertPersPeriodSecs;
        public int mode2CautionPersPeriodSecs;
        public int mode2WarningPersPeriodSecs;
        public int mode2AlertPersPeriodSecs;
        public int cancellationOpLimit;
        public TimeSpan relayInactiveStartTime;
        public TimeSpan relayInactiveStopTime;
        public int sensorID;
        public int configFlags;
        public int operatingMode;
        public float siteCorrection;
    };

    /// <summary>
    /// One flash as handed to ActionFDATA in an array; the whole-second time and the milliseconds
    /// are held in separate fields.
    /// </summary>
    public struct FlashInfoStruct
    {
        public DateTime flashTime;
        /// <summary>
        /// Sub-second part kept beside flashTime, so the full instant is flashTime plus this many
        /// milliseconds.
        /// </summary>
        public int flashMillisec;
        public int flashDistance;
        public int flashDirection;
    };

    /// <summary>
    /// Self-test response values. The rail fields are in millivolts, and the two flag words
    /// are decoded with STStatusBits1 and STStatusBits2.
    /// </summary>
    public struct SelftestInfoStruct
    {
        /// <summary>
        /// Value in millivolts, so a 2.5 V rail reads as about 2500.
        /// </summary>
        public int VoltageRail2Point5mv;
        public int VoltageRail1Point2mv;
        public int VoltageRailPlus5mv;
        public int VoltageRailMinus5mv;
        public int PrimaryLeakageCurrent;
        public int SecondaryLeakageCurrent;
        public int TertiaryLeakageCurrent;
        public int PrimarySaturationCount;
        public int SecondarySaturationCount;
        public int TertiarySaturationCount;
        public int FPGAStatus;
        /// <summary>
        /// Unlike BSStatusBits, this enum has no gap: bits 0 to 14 are named and
        /// DirectionFinderError is bit 14.
        /// </summary>
        public int StatusFlags1;           // STStatusBits1 00 .. 15
        /// <summary>
        /// Informational flags held as characters rather than bits, one position per flag, where
        /// zero means clear.
        /// </summary>
        public string SelfTestFlags;        // 16 chars that are zero or nonzero informational
        /// <summary>
        /// Only bits 0 to 3 have names, with SiteCharacterisationError as bit 3.
        /// </summary>
        public int StatusFlags2;           // STStatusBits2 00 .. 03
        public int DFCalibrationStatus;
        public int PrimaryFailureCount;
        public int SecondaryFailureCount;
        public int TertiaryFailureCount;
    };

    // Note: Attribute flag values correspond to bit numbers of status values.
    public enum STStatusBits1     // Bit pos of flags in ST status byte 1 as sent in self test response
    {
        /// <summary>
        /// Same meanings as several BSStatusBits members but different bit numbers, so a bit taken
        /// from a self-test word cannot be cast to BSStatusBits or the reverse.
        /// </summary>
        Volts1_2Error,
        Volts2_5Error,
        Volts5Error,
        VoltsMinus5Error,
        PrimaryInsulatorFailure,
        SecondaryInsulatorFailure,
        TertiaryInsulatorFailure,
        PrimarySaturationError,
        SecondarySaturationError,
        TertiarySaturationError,
        ProcessorHealthError,
        FPGAHealthError,
        EEPROMChecksumError,
        SensorReset,
        DirectionFinderError
    };

    public enum STStatusBits2    // Bit pos of flags in ST status byte 2 as sent in self test response
    {
        /// <summary>
        /// The antenna faults sit in a second word at bits 0 to 2 here, whereas BSStatusBits holds
        /// them at bits 19 to 21.
        /// </summary>
        PrimaryAntennaFault,
        SecondaryAntennaFault,
        TertiaryAntennaFault,
        SiteCharacterisationError
    };

    /// <summary>
    /// Current status words from the detector, with each value read as a set of bits.
    /// </summary>
    public struct StatusInfoStruct
    {
        /// <summary>
        /// Decoded with BSStatusBits.
        /// </summary>
        public int bsStatus;
        public int bcbStatus;
        /// <summary>
        /// Decoded with DFModuleStatusBits.
        /// </summary>
        public int dfStatus;
        // Was statuses are always cleared when BTD connects so only track those set currently
        public int wasStatus;
        public int timeStatus;
    };

    /// <summary>
    /// The Interface that module (consumer) code must implement to receive messages from BTD
    /// </summary>
    /// <remarks>
    /// If the consumer wishes to ignore a message do nothing and return false
    /// If instead you wish to handle the message return true.
    /// </remarks>
    public interface IMessageActions
    {
        /// <summary>
        /// Called when what appears to be a well formed message addressed to this client is received
        /// </summary>
        /// <remarks>
        /// Base class will reset a count  which could be checked by client
        /// </remarks>
        void GoodMessageReceived();


        /// <summary>
        /// Called when a BTDCONFIG message is received.
        /// </summary>
        /// <param name="btdConnected">If true the message was received when the interface thought it was connected.
        /// The message should only be acted upon if this is true.</param>
        /// <remarks>If the consumer wishes to ignore this message it should return false.</remarks>
        /// <returns>True if the message has been acted upon and false if it has been ignored.</returns>
        bool ActionBTDCONFIG(bool btdConnected);

        /// <summary>
        /// Called when the interface has a valid message from BTD that is not specifically handled by another message.
        /// </summary>
        /// <param name="msgTime">DateTime that message was received</param>
        /// <remarks>Typically fields 0 to 11a are handled.
        /// If the consumer wishes to ignore this message it should return false.</remarks>
        /// <returns>True if the message has been acted upon and false if it has been ignored.</returns>
        bool ActionSTATUS(DateTime msgTime);

        /// <summary>
        /// Called when the interface has a valid message from BTD that reports Non-flash data.
        /// </summary>
        /// <param name="msgTime">DateTime that message was received</param>
        /// <param name="cautionState">Current caution state</param>
        /// <param name="warningState">Current warning state</param>
        /// <param name="alertState">Current alert state</param>
        /// <remarks>
        /// To distinguish NFDATA , and FDATA cases the base class for this case sets the Caution, Warning and Alert parameters to zero.
        /// If the consumer wishes to ignore this message it should return false. This is the default state so this method is not 
        /// currently receiving any message. 
        /// The reason for this is that this class only gets reference station messages which might not be updating.
        /// For direct connections if an NFDATA message was received the parameters would have been set.</remarks>
        /// <returns>True if the message has been acted upon and false if it has been ignored.</returns>
        bool ActionNFDATA(DateTime msgTime, int cautionState, int warningState, int alertState);

        /// <summary>
        /// Called when the interface has a valid message from BTD that reports  Flash data.
        /// </summary>
        /// <param name="msgTime">DateTime that message was received</param>
        /// <param name="warningFlags">Flags reporting what the flash alert is based on</param>
        /// <param name="flashes">Array of flash data</param>
        /// <param name="cautionState">Current caution state</param>
        /// <param name="warningState">Current warning state</param>
        /// <param name="alertState">Current alert state</param>
        /// <returns>True if the message has been acted upon and false if it has been ignored.</returns>
        bool ActionFDATA(DateTime msgTime, int warningFlags, FlashInfoStruct[] flashes, int cautionState, int warningState, int alertState);

        /// <summary>
        /// Called when the interface has a valid message from BTD updating the caution, warning and alert states.
        /// </summary>
        /// <param name="cautionState">Caution state</param>
        /// <param name="warningState">Warning state</param>
        /// <param name="alertState">Alert state</param>
        /// <remarks>This request is for a forced update of caution, warning and alert state messages.</remarks>
        /// <returns>True if the message has been acted upon and false if it has been ignored.</returns>
        bool ActionWARNING(int cautionState, int warningState, int alertState);

        /// <summary>
        /// Called when the interface has a valid message from BTD responding with the status of ACK.
        /// </summary>
        /// <param name="clientCommandName">3 character name of command being ACKed</param>
        /// <param name="commandResult">ACCEPT or REJECT</param>
        /// <param name="extraInfo">Optional additional information</param>
        /// <returns>True if the message has been acted upon and false if it has been ignored.</returns>
        bool ActionBTDCommandACK(string clientCommandName, string commandResult, string extraInfo);

        /// <summary>
        /// Called when the interface has a valid message from BTD containing the current  calibration factors for the BTD.
        /// </summary>
        /// <param name="sitePrimaryOffset">fixed 1 decimal place</param>
        /// <param name="siteSecondaryOffset">fixed 1 decimal place</param>
        /// <param name="siteTertiaryOffset">fixed 1 decimal place</param>
        /// <returns>True if the message has been acted upon and false if it has been ignored.</returns>
        bool ActionSite(int sitePrimaryOffset, int siteSecondaryOffset, int siteTertiaryOffset);

        /// <summary>
        /// Called when the interface has a valid message from BTD containing a BTDCONFIG and in which the upto 4 flags are set to start sending BTD status messages.
        /// Also used when sending an information command response message eg SCP, EVT, TMP, RLY etc
        /// </summary>
        /// <param name="messageParams">a copy of the params of the message</param>
        /// <remarks>Typically this is handled by capturing data for a response to a request.</remarks>
        /// <returns>True if the message has been acted upon and false if it has been ignored.</returns>
        bool ActionREAD(string messageParams);

        /// <summary>
        /// Called when the interface has a valid message from BTD containing a BTDCONFIG and in which the  4 flags are set to stop sending BTD status messages.
        /// </summary>
        /// <returns>True if the message has been acted upon and false if it has been ignored.</returns>
        bool ActionREADEND();

        /// <summary>
        /// Called when the interface has lost its connection with the BTD.
        /// </summary>
        /// <remarks>Not usually handled.</remarks>
        /// <returns>True if the message has been acted upon and false if it has been ignored.</returns>
        bool ActionBTDDISCONNECTED();

        /// <summary>
        /// Called when the interface has a valid message from BTD containing the reference station location.
        /// </summary>
        /// <remarks>Not usually handled.</remarks>
        /// <returns>True if the message has been acted upon and false if it has been ignored.</returns>        
        bool ActionLOCATION();

        /// <summary>
        /// Called when the interface has a valid USRVLD message from BTD indicating that the supplied password was correct
        /// </summary>
        /// <returns>True if the message has been acted upon and false if it has been ignored.</returns>
        bool ActionPASSWORDACCEPT();
        /// <summary>
        /// Called when the interface has a valid USRINVLD message from BTD indicating that the supplied password was incorrect.
        /// </summary>
        /// <returns>True if the message has been acted upon and false if it has been ignored.</returns>
        bool ActionPASSWORDREJECT();

        /// <summary>
        /// Called when the interface has a valid RTCDATE message from BTD containing the reference station's current time.
        /// </summary>
        /// <returns>True if the message has been acted upon and false if it has been ignored.</returns>
        bool ActionRTC(DateTime msgTime);

        /// <summary>
        /// Called when the interface has a valid KEEPALIVE message from BTD containing system status and 
        /// the reference station’s current alert state, calibration state, and priimary searching state.
        /// </summary>
        /// <returns>True if the message has been acted upon and false if it has been ignored.</returns>
        /// <remarks>If the module ignores these messages it will be automatically dropped. 
        /// If the consumer wishes to keep the BTD alive simply do nothing and return True.</remarks>
        bool ActionHEARTBEAT();    // Called on receipt of a KEEPALIVE message

        /// <summary>
        /// Called when the interface has a valid Connection accepted .
        /// </summary>
        /// <returns>True if the message has been acted upon and false if it has been ignored.</returns>
        bool ActionADMINACCEPT();

        /// <summary>
        /// Called when the interface has a valid Connection rejected.
        /// </summary>
        /// <param name="adminRejectReason">reason for rejection</param>
        /// <returns>True if the message has been acted upon and false if it has been ignored.</returns>
        bool ActionADMINREJECT(string adminRejectReason);

        /// <summary>
        /// Called when the interface has a valid /CONNECT accepted message from BTD containing reference prefix.
        /// </summary>
        /// <returns>True if the message has been acted upon and false if it has been ignored.</returns>
        bool ActionCONNECTACCEPT();

        /// <summary>
        /// Called when the interface has a valid /CONNECT rejected message from BTD.
        /// </summary>
        /// <param name="connectRejectReason">Reasons for rejection</param>
        /// <returns>True if the message has been acted upon and false if it has been ignored.</returns>
        bool ActionCONNECTREJECT(string connectRejectReason);
        /// <summary>
        /// Called when the interface has a valid /DISCONNECT message from BTD
        /// </summary>
        /// <returns>True if the message has been acted upon and false if it has been ignored.</returns>

        bool ActionDISCONNECT();

        /// <summary>
        /// Not used
        /// </summary>
        bool ActionOFFSET(int currentValue);

        /// <summary>
        /// Not used
        /// </summary>
        bool ActionOFFSETSET();

        /// <summary>
        /// Called when the interface has a valid KEEPALIVE message from BTD containing system status and the reference station’s current alert state.
        /// </summary>
        /// <returns>True if the message has been acted upon and false if it has been ignored.</returns>
        bool ActionMODULEINFO(int infoModuleID);

        /// <summary>
        /// Called when the interface has a valid SEARCHING message from BTD containing doppler offset to be applied to primary direction finding.
        /// </summary>
        /// <returns>True if the message has been acted upon and false if it has been ignored.</returns>
        bool ActionSEARCHING();

        /// <summary>
        /// Called when the interface has a valid message from BTD containing the current value of a variable in the MCP EEPROM.
        /// </summary>
        /// <param name="varNo">Message number</param>
        /// <param name="varType">type of value, string or floating point</param>
        /// <param name="varValue">current message value</param>
        /// <returns>True if the message has been acted upon and false if it has been ignored.</returns>
        bool ActionEEPROM(int varNo, int varType, string varValue);

        /// <summary>
        /// Called when the interface has a valid message from BTD containing the current value of a variable in the DF EEPROM.
        /// </summary>
        /// <param name="varNo">Message number</param>
        /// <param name="varType">type of value, string or floating point</param>
        /// <param name="varValue">current message value</param>
        /// <returns>True if the message has been acted upon and false if it has been ignored.</returns>
        bool ActionDFEEPROM(int varNo, int varType, string varValue);

        /// <summary>
        /// Called when a valid message is received from BTD in response to a Terminal Mode 200 code.
        /// </summary>
        /// <param name="command">The command the message is a response to.</param>
        /// <param name="paramBytes">The paramater bytes of the message.</param>
        /// <param name="extraInfo">A placeholder in the event that future information is included in this message.</param>
        /// <param name="categoryFlags">The category type of the command.</param>
        /// <returns>True if the message has been acted upon and false if it has been ignored.</returns>
        bool ActionTerminal200(int command, byte[] paramBytes, string extraInfo, TerminalLog.LogCategories categoryFlags);

        /// <summary>
        /// Called when a valid text message is received from BTD in response to a Terminal Mode 300 code.
        /// </summary>
        /// <param name="terminalMessage">Text message sent back by the BTD.</param>
        /// <param name="categoryFlags">The category type of the command.</param>
        /// <returns>True if the message has been acted upon and false if it has been ignored.</returns>
        bool ActionTerminal300(string terminalMessage, TerminalLog.LogCategories categoryFlags);
    }
}
