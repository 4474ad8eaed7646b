/*
 * Decodes comma-separated text messages. The first field selects an entry in a command table, and
 * the number of fields after it is checked against that entry. A per-command handler then parses
 * the remaining fields. Handlers write parsed values straight into configuration, status and
 * self-test structs, reached through the ref-returning delegates given to the constructor. They
 * then call the matching IMessageActions method, whose bool result says whether the message was
 * accepted. MessageHandlerInit must run first because it creates the table; MessageHandlerInit200
 * and MessageHandlerInit300 then add the extra commands of each message set. Configuration values
 * are clamped after parsing, and persistence periods are scaled by a multiplier that SetDebugVars
 * can change.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BRATEVEL.BTD.Common;

namespace BRATEVEL.BTD.AnyClient
{
    /// <summary>
    /// Holds one command table that is filled by the init methods and read by MessageHandler, and
    /// one handler per command. Each handler works on the array of fields produced by splitting a
    /// message, where field 0 is the command name.
    /// </summary>
    public class MessageHandling
    {
        /// <summary>
        /// One command table entry. NParams is the exact number of fields that must follow the
        /// command name, or -1 to accept any count. MessageHandler enforces it before CmdHandler
        /// runs.
        /// </summary>
        private struct CommandDef
        {
            /// <summary>
            /// Same text as the dictionary key the entry is stored under.
            /// </summary>
            public string CmdName;
            public int NParams;
            /// <summary>
            /// Invoked with the whole split array, so handler indices start at 1 for the first
            /// parameter.
            /// </summary>
            public CmdHandler CmdHandler;

        }

        /// <summary>
        /// Level passed with every error written by MessageHandler.
        /// </summary>
        private const ushort ErrorLogLevel = 4;

        /// <summary>
        /// Keyed by the exact first field of a message, including any trailing colon as in
        /// "STATUS:". The default comparer is case-sensitive, so "status:" is not found. The table
        /// is null until MessageHandlerInit runs.
        /// </summary>
        private Dictionary<string, CommandDef> commandTable;

        private readonly IMessageActions _messageActions;
        private readonly GenericLogFile _swDebugLogFile;
        /// <summary>
        /// Each delegate returns a reference to a struct held by the caller. Handlers that bind it
        /// with ref var write into that storage rather than into a copy, so every change is visible
        /// to the caller as soon as it is made.
        /// </summary>
        public delegate ref BTDInfoStruct GetBtdConfiguration();
        public delegate ref SelftestInfoStruct GetSelftestResults();
        public delegate ref StatusInfoStruct GetSystemStatus();
        /// <summary>
        /// Called on each message that touches the configuration, so it must keep returning the
        /// same storage for updates to accumulate.
        /// </summary>
        private readonly GetBtdConfiguration _getBtdConfiguration;
        private readonly GetSystemStatus _getSystemStatus;
        private readonly GetSelftestResults _getSelftestResults;
        /// <summary>
        /// Scales the replacement values used when a period is clamped. With the default 60, a
        /// too-short period becomes 5 × 60 = 300 and a too-long one becomes 30 × 60 = 1800.
        /// </summary>
        private int _persistenceBoxMulitplier = 60;

        /// <summary>
        /// Stores the dependencies only. The command table is built later by MessageHandlerInit, so
        /// a message passed in before that call throws NullReferenceException on the table lookup.
        /// </summary>
        public MessageHandling(IMessageActions messageActions, GenericLogFile swDebugLogFile, GetBtdConfiguration getBtdConfiguration, GetSystemStatus getSystemStatus, GetSelftestResults getSelftestResults)
        {
            _messageActions = messageActions;
            _swDebugLogFile = swDebugLogFile;
            _getBtdConfiguration = getBtdConfiguration;
            _getSystemStatus = getSystemStatus;
            _getSelftestResults = getSelftestResults;
        }

        /// <summary>
        /// Creates a new table and registers the commands shared by both message sets. Call it
        /// before MessageHandlerInit200, MessageHandlerInit300 and MessageHandler. Calling it again
        /// discards whatever those two methods added.
        /// </summary>
        public void MessageHandlerInit()
        {
            commandTable = new Dictionary<string, CommandDef>();
            // -1 lets READ carry any number of fields, because its payload may itself contain
            // commas.
            CommandTableAdd("READ", -1, CmdREAD);
            CommandTableAdd("READ-END", 0, CmdREADEND);
            CommandTableAdd("BTD-DISCONNECTED", 0, CmdBTDDISCONNECTED);
            // Counts here are fields after the name, so "LOCATION,1.5,2.5" passes with 2.
            CommandTableAdd("LOCATION", 2, CmdLOCATION);
            CommandTableAdd("PASSWORD-ACCEPT", 1, CmdPASSWORDACCEPT);
            CommandTableAdd("PASSWORD-REJECT", 1, CmdPASSWORDREJECT);
            CommandTableAdd("RTC", 2, CmdRTC);
            CommandTableAdd("HEARTBEAT", 0, CmdHEARTBEAT);
            CommandTableAdd("ADMIN-ACCEPT", 0, CmdADMINACCEPT);
            CommandTableAdd("ADMIN-REJECT", 1, CmdADMINREJECT);
            CommandTableAdd("CONNECT-ACCEPT", 0, CmdCONNECTACCEPT);
            CommandTableAdd("CONNECT-REJECT", 1, CmdCONNECTREJECT);

            CommandTableAdd("DISCONNECT", 0, CmdDISCONNECT);
            // Four fields: three passed through as text, and the fourth stored as the operating
            // mode.
            CommandTableAdd("BTD-COMMAND-ACK", 4, CmdBTDCOMMANDACK);

            CommandTableAdd("OFFSET", 1, CmdOFFSET);
            CommandTableAdd("OFFSET-SET", 0, CmdOFFSETSET);

            CommandTableAdd("SEARCHING", 0, CmdSEARCHING);

            // Five fields: a module index followed by four text values.
            CommandTableAdd("MODULE-INFO", 5, CmdMODULEINFO);
            CommandTableAdd("EEPROM", 3, CmdEEPROM);
            CommandTableAdd("DFEEPROM", 3, CmdDFEEPROM);
            // Registered with 9 fields, which must be present even though CmdDFDATA reads none of
            // them.
            CommandTableAdd("DFDATA:", 9, CmdDFDATA);
        }

        /// <summary>
        /// Dictionary.Add throws ArgumentException if CommandText is already present. Registering
        /// the same set twice without a fresh MessageHandlerInit therefore fails partway, leaving
        /// earlier entries of that set added.
        /// </summary>
        private void CommandTableAdd(string CommandText, int NParams, CmdHandler CmdHandler)
        {
            var item = new CommandDef();
            item.CmdName = CommandText;
            item.NParams = NParams;
            item.CmdHandler = CmdHandler;
            commandTable.Add(CommandText, item);
        }
        /// <summary>
        /// Returns false when the decoded parameters were not accepted. MessageHandler logs that as
        /// a decode error.
        /// </summary>
        private delegate bool CmdHandler(string[] splitStrings);

        /// <summary>
        /// Only configuration messages decoded after this call use the new multiplier. Values
        /// already clamped keep the old scaling.
        /// </summary>
        public void SetDebugVars(int persistenceBoxMulitplier)
        {
            _persistenceBoxMulitplier = persistenceBoxMulitplier;
        }
        public void MessageHandler(string Message)
        {
            // Split keeps empty fields, so "READ-END," yields two fields and fails the
            // zero-parameter check. An empty message yields a single empty name, which is logged
            // as unknown.
            var splitStrings = Message.Split(',');
            CommandDef commandDef;
            // A lookup miss logs the name and drops the message without notifying IMessageActions.
            if (!commandTable.TryGetValue(splitStrings[0], out commandDef))
            {
                _swDebugLogFile.Write("Rx Command Name Error: " + splitStrings[0], ErrorLogLevel);
                return;
            }

            // The length minus one excludes the name. A negative NParams, used only by READ, skips
            // the check.
            if (commandDef.NParams >= 0 && commandDef.NParams != (splitStrings.Length - 1))
            {
                _swDebugLogFile.Write("Rx Bad number of params Error: " + splitStrings[0], ErrorLogLevel);
                return;
            }

            // Reported once the name and field count are valid and before decoding, so a message
            // whose parameters later fail to parse still counts as good.
            _messageActions.GoodMessageReceived();
            try
            {
                // The handler parses and then calls its action. A false from either path lands
                // here.
                if (!commandDef.CmdHandler(splitStrings))
                {
                    _swDebugLogFile.Write("Rx Parameter Decode Error: " + splitStrings[0], ErrorLogLevel);
                }

            }
            catch (Exception ex)
            {
                // Parse failures such as FormatException or OverflowException, and exceptions from
                // the action itself, are logged and swallowed. Fields already written through the
                // ref delegates before the failure stay written.
                _swDebugLogFile.Write("Rx Parameter decode exception: " + splitStrings[0], ex, ErrorLogLevel);
            }
        }

        /// <summary>
        /// Rejoins everything after the name with commas, restoring the payload as sent. "READ,a,b"
        /// gives "a,b", and a bare "READ" gives an empty string.
        /// </summary>
        private bool CmdREAD(string[] splitStrings)
        {
            string data = String.Join(",", splitStrings.Skip(1));
            return _messageActions.ActionREAD(data);
        }

        /// <summary>
        /// The field count of zero is already enforced, so splitStrings holds only the name here.
        /// </summary>
        private bool CmdREADEND(string[] splitStrings)
        {
            //no params
            return _messageActions.ActionREADEND();
        }

        private bool CmdBTDDISCONNECTED(string[] splitStrings)
        {
            //no params
            return _messageActions.ActionBTDDISCONNECTED();
        }

        /// <summary>
        /// Latitude and longitude are stored in the shared configuration before the action runs.
        /// Unlike the config messages, they are not wrapped into range.
        /// </summary>
        private bool CmdLOCATION(string[] splitStrings)
        {
            ref var btdInfo = ref _getBtdConfiguration();
            // InvariantCulture makes a period the decimal separator whatever the machine locale. A
            // comma could not appear anyway, since it splits fields.
            btdInfo.latitude = double.Parse(splitStrings[1], CultureInfo.InvariantCulture);
            btdInfo.longitude = double.Parse(splitStrings[2], CultureInfo.InvariantCulture);
            return _messageActions.ActionLOCATION();
        }

        private bool CmdPASSWORDACCEPT(string[] splitStrings)
        {
            return _messageActions.ActionPASSWORDACCEPT();
        }

        private bool CmdPASSWORDREJECT(string[] splitStrings)
        {
            return _messageActions.ActionPASSWORDREJECT();
        }
        /// <summary>
        /// Expects the date in field 1 and the time in field 2.
        /// </summary>
        private bool CmdRTC(string[] splitStrings)
        {

            // The two fields are concatenated with no separator, which is why the format has none
            // between dd and HH. The time must carry exactly three fractional digits, or
            // ParseExact throws.
            var timestamp = DateTime.ParseExact(splitStrings[1] + splitStrings[2], "yyyy-MM-ddHH:mm:ss.fff", CultureInfo.InvariantCulture);
            return _messageActions.ActionRTC(timestamp);
        }

        private bool CmdHEARTBEAT(string[] splitStrings)
        {
            return _messageActions.ActionHEARTBEAT();

        }

        private bool CmdADMINACCEPT(string[] splitStrings)
        {
            return _messageActions.ActionADMINACCEPT();
        }

        private bool CmdADMINREJECT(string[] splitStrings)
        {
            // Field 1 is passed on as the rejection text. It cannot contain a comma, because that
            // would change the field count.
            var message = splitStrings[1];
            return _messageActions.ActionADMINREJECT(message);
        }

        private bool CmdCONNECTACCEPT(string[] splitStrings)
        {
            return _messageActions.ActionCONNECTACCEPT();
        }
        private bool CmdCONNECTREJECT(string[] splitStrings)
        {
            var message = splitStrings[1];
            return _messageActions.ActionCONNECTREJECT(message);
        }

        private bool CmdDISCONNECT(string[] splitStrings)
        {
            return _messageActions.ActionDISCONNECT();
        }

        private bool CmdBTDCOMMANDACK(string[] splitStrings)
        {
            int i = 1;
            // Bound by reference so that the operating mode assignment below updates the caller's
            // configuration.
            ref var btdConfig = ref _getBtdConfiguration();
            var commandName = splitStrings[i++];
            var commandResult = splitStrings[i++];
            var extraInfo = splitStrings[i++];
            // Parsed last. A bad number throws after the three text fields are read but before the
            // action is called.
            btdConfig.operatingMode = int.Parse(splitStrings[i++], CultureInfo.InvariantCulture);
            return _messageActions.ActionBTDCommandACK(commandName, commandResult, extraInfo);
        }

        private bool CmdOFFSET(string[] splitStrings)
        {
            // Must be a whole number. A value such as "1.5" throws FormatException.
            var siteCorrection = int.Parse(splitStrings[1], CultureInfo.InvariantCulture);
            return _messageActions.ActionOFFSET(siteCorrection);
        }

        private bool CmdOFFSETSET(string[] splitStrings)
        {
            return _messageActions.ActionOFFSETSET();
        }

        /// <summary>
        /// Updates the shared static ModuleInfo entry at the given index. A field currently holding
        /// "N/A" is left as it is, so a slot marked that way keeps the marker. An index outside the
        /// array skips all updates, yet the action is still called with that index.
        /// </summary>
        private bool CmdMODULEINFO(string[] splitStrings)
        {
            // A non-numeric index throws before any entry is touched.
            var index = int.Parse(splitStrings[1], CultureInfo.InvariantCulture);
            if (index >= 0 && index < ModuleInfo.ModuleInfos.Length)
            {
                if (ModuleInfo.ModuleInfos[index].Version != "N/A")
                {
                    ModuleInfo.ModuleInfos[index].Version = splitStrings[2];
                }
                if (ModuleInfo.ModuleInfos[index].SerialNumber != "N/A")
                {
                    ModuleInfo.ModuleInfos[index].SerialNumber = splitStrings[3];
                }
                if (ModuleInfo.ModuleInfos[index].BuildDate != "N/A")
                {
                    ModuleInfo.ModuleInfos[index].BuildDate = splitStrings[4];
                }
                if (ModuleInfo.ModuleInfos[index].PartNumber != "N/A")
                {
                    ModuleInfo.ModuleInfos[index].PartNumber = splitStrings[5];
                }
            }
            return _messageActions.ActionMODULEINFO(index);
        }

        private bool CmdSEARCHING(string[] splitStrings)
        {
            return _messageActions.ActionSEARCHING();
        }

        private bool CmdEEPROM(string[] splitStrings)
        {
            // Field 3 stays as text, and the action receives the type number to interpret it.
            var varNo = int.Parse(splitStrings[1], CultureInfo.InvariantCulture);
            var varType = int.Parse(splitStrings[2], CultureInfo.InvariantCulture);
            var varValue = splitStrings[3];
            return _messageActions.ActionEEPROM(varNo, varType, varValue);
        }
        private bool CmdDFEEPROM(string[] splitStrings)
        {
            // Same three-field layout as EEPROM, sent to a different action.
            var varNo = int.Parse(splitStrings[1], CultureInfo.InvariantCulture);
            var varType = int.Parse(splitStrings[2], CultureInfo.InvariantCulture);
            var varValue = splitStrings[3];
            return _messageActions.ActionDFEEPROM(varNo, varType, varValue);
        }

        /// <summary>
        /// Accepts the message and discards its fields. Returning true avoids a decode-error log.
        /// </summary>
        private bool CmdDFDATA(string[] splitStrings)
        {
            return true;
        }

        /// <summary>
        /// Adds the 200 message set. It needs MessageHandlerInit first, or commandTable is null and
        /// the first add throws NullReferenceException. Its keys differ from those of
        /// MessageHandlerInit300, so both sets can be registered together.
        /// </summary>
        public void MessageHandlerInit200()
        {
            CommandTableAdd("BTD-CONFIG", 35, CmdBTDCONFIG);
            CommandTableAdd("STATUS:", 21, CmdSTATUS);
            CommandTableAdd("NFDATA:", 14, CmdNFDATA);
            CommandTableAdd("FDATA:", 37, CmdFDATA);
            CommandTableAdd("WARNING:", 5, CmdWARNING);
            CommandTableAdd("SITE:", 2, CmdSITE);
            CommandTableAdd("TERMINAL-LOG", 4, CmdTERMINALLOG);
        }

        /// <summary>
        /// Fields are read in order by the running index i. The bare i++ steps skip fields 5, 10
        /// and 32, which must be present but are not stored. Values go straight into the shared
        /// configuration before the clamps below run. If a parse throws partway, the earlier fields
        /// are already written, no clamping is applied and ActionBTDCONFIG is not called.
        /// </summary>
        private bool CmdBTDCONFIG(string[] splitStrings)
        {
            int i = 1;
            ref var btdConfig = ref _getBtdConfiguration();
            // bool.Parse accepts only "True" or "False", in any case, so a field such as "1"
            // throws FormatException.
            var configPresent = bool.Parse(splitStrings[i++]);
            btdConfig.ohRange = int.Parse(splitStrings[i++], CultureInfo.InvariantCulture);
            btdConfig.vRange = int.Parse(splitStrings[i++], CultureInfo.InvariantCulture);
            btdConfig.dRange = int.Parse(splitStrings[i++], CultureInfo.InvariantCulture);
            // Skips field 5.
            i++;
            btdConfig.latitude = double.Parse(splitStrings[i++], CultureInfo.InvariantCulture);
            btdConfig.longitude = double.Parse(splitStrings[i++], CultureInfo.InvariantCulture);
            btdConfig.SNRSensitivityLevel = int.Parse(splitStrings[i++], CultureInfo.InvariantCulture);
            btdConfig.BothRatiosSensitivityLevel = int.Parse(splitStrings[i++], CultureInfo.InvariantCulture);
            // Skips field 10.
            i++;
            btdConfig.chargedRainSens = int.Parse(splitStrings[i++], CultureInfo.InvariantCulture);
            btdConfig.elecFieldSens = int.Parse(splitStrings[i++], CultureInfo.InvariantCulture);
            btdConfig.dfSens = int.Parse(splitStrings[i++], CultureInfo.InvariantCulture);
            btdConfig.vicinFlashPerWarning = int.Parse(splitStrings[i++], CultureInfo.InvariantCulture);
            btdConfig.distFlashPerWarning = int.Parse(splitStrings[i++], CultureInfo.InvariantCulture);
            btdConfig.warningDelayPeriodSecs = int.Parse(splitStrings[i++], CultureInfo.InvariantCulture);
            btdConfig.selfTestRelayOnTimeSecs = int.Parse(splitStrings[i++], CultureInfo.InvariantCulture);
            btdConfig.selfTestRelayOffTimeSecs = int.Parse(splitStrings[i++], CultureInfo.InvariantCulture);
            btdConfig.relayMode = int.Parse(splitStrings[i++], CultureInfo.InvariantCulture);
            btdConfig.mode1WarningActiveOn = int.Parse(splitStrings[i++], CultureInfo.InvariantCulture);
            btdConfig.mode1WarningActiveOff = int.Parse(splitStrings[i++], CultureInfo.InvariantCulture);
            btdConfig.mode1WarningPersPeriodSecs = int.Parse(splitStrings[i++], CultureInfo.InvariantCulture);
            btdConfig.mode1AlertActiveOn = int.Parse(splitStrings[i++], CultureInfo.InvariantCulture);
            btdConfig.mode1AlertActiveOff = int.Parse(splitStrings[i++], CultureInfo.InvariantCulture);
            btdConfig.mode1AlertPersPeriodSecs = int.Parse(splitStrings[i++], CultureInfo.InvariantCulture);
            btdConfig.mode2WarningPersPeriodSecs = int.Parse(splitStrings[i++], CultureInfo.InvariantCulture);
            btdConfig.mode2AlertPersPeriodSecs = int.Parse(splitStrings[i++], CultureInfo.InvariantCulture);
            btdConfig.cancellationOpLimit = int.Parse(splitStrings[i++], CultureInfo.InvariantCulture);
            // Six digits with no separators: "073000" gives 7 hours 30 minutes. Fewer digits, or
            // colons, make ParseExact throw.
            btdConfig.relayInactiveStartTime = TimeSpan.ParseExact(splitStrings[i++], "hhmmss", CultureInfo.InvariantCulture);
            btdConfig.relayInactiveStopTime = TimeSpan.ParseExact(splitStrings[i++], "hhmmss", CultureInfo.InvariantCulture);
            btdConfig.sensorID = int.Parse(splitStrings[i++], CultureInfo.InvariantCulture);
            // Skips field 32.
            i++;
            btdConfig.configFlags = int.Parse(splitStrings[i++], CultureInfo.InvariantCulture);
            btdConfig.operatingMode = int.Parse(splitStrings[i++], CultureInfo.InvariantCulture);

            // Parsed as float, so unlike the other numeric fields it may carry a fraction.
            btdConfig.siteCorrection = float.Parse(splitStrings[i++], CultureInfo.InvariantCulture);
            // The range checks run a forward pass that pushes each range at least one above the
            // previous, then a backward pass that caps the largest at RangeMaxDam and pulls the
            // others below it, leaving ohRange < vRange < dRange. With ohRange 20, vRange 15 and
            // dRange 40 inside the bounds, vRange becomes 21 and dRange stays 40. The lower bound
            // is not rechecked after the backward pass.
            if (btdConfig.ohRange < BTDModel.RangeMinDam)
            {
                btdConfig.ohRange = BTDModel.RangeMinDam;
            }

            if (btdConfig.vRange < btdConfig.ohRange + 1)
            {
                btdConfig.vRange = btdConfig.ohRange + 1;
            }

            if (btdConfig.dRange < btdConfig.vRange + 1)
            {
                btdConfig.dRange = btdConfig.vRange + 1;
            }

            // Backward pass starts here. Capping dRange first lets the two checks below pull
            // vRange and then ohRange under it.
            if (btdConfig.dRange > BTDModel.RangeMaxDam)
            {
                btdConfig.dRange = BTDModel.RangeMaxDam;
            }
            if (btdConfig.vRange > btdConfig.dRange - 1)
            {
                btdConfig.vRange = btdConfig.dRange - 1;
            }
            if (btdConfig.ohRange > btdConfig.vRange - 1)
            {
                btdConfig.ohRange = btdConfig.vRange - 1;
            }

            // Each out-of-range coordinate is shifted by a single 360: 190 becomes -170 and -200
            // becomes 160. A value beyond ±540 is still outside after one shift.
            if (btdConfig.latitude < -180)
            {
                btdConfig.latitude += 360;
            }
            if (btdConfig.latitude > 180)
            {
                btdConfig.latitude -= 360;
            }

            if (btdConfig.longitude < -180)
            {
                btdConfig.longitude += 360;
            }

            if (btdConfig.longitude > 180)
            {
                btdConfig.longitude -= 360;
            }

            // Active-on values are limited to 30..120 and active-off values to 20..120, by setting
            // the nearer bound.
            if (btdConfig.mode1WarningActiveOn < 30)
            {
                btdConfig.mode1WarningActiveOn = 30;
            }

            if (btdConfig.mode1WarningActiveOn > 120)
            {
                btdConfig.mode1WarningActiveOn = 120;
            }
            if (btdConfig.mode1WarningActiveOff < 20)
            {
                btdConfig.mode1WarningActiveOff = 20;
            }

            if (btdConfig.mode1WarningActiveOff > 120)
            {
                btdConfig.mode1WarningActiveOff = 120;
            }
            // Periods outside 5..1800 are replaced rather than limited. With the default
            // multiplier 60, a value of 3 becomes 300 and 2000 becomes 1800. With multiplier 1
            // they become 5 and 30.
            if (btdConfig.mode1WarningPersPeriodSecs < 5)
            {
                btdConfig.mode1WarningPersPeriodSecs = 5 * _persistenceBoxMulitplier;
            }

            if (btdConfig.mode1WarningPersPeriodSecs > 1800)
            {
                btdConfig.mode1WarningPersPeriodSecs = 30 * _persistenceBoxMulitplier;
            }

            if (btdConfig.mode1AlertActiveOn < 30)
            {
                btdConfig.mode1AlertActiveOn = 30;
            }

            if (btdConfig.mode1AlertActiveOn > 120)
            {
                btdConfig.mode1AlertActiveOn = 120;
            }
            if (btdConfig.mode1AlertActiveOff < 20)
            {
                btdConfig.mode1AlertActiveOff = 20;
            }

            if (btdConfig.mode1AlertActiveOff > 120)
            {
                btdConfig.mode1AlertActiveOff = 120;
            }
            if (btdConfig.mode1AlertPersPeriodSecs < 5)
            {
                btdConfig.mode1AlertPersPeriodSecs = 5 * _persistenceBoxMulitplier;
            }

            if (btdConfig.mode1AlertPersPeriodSecs > 1800)
            {
                btdConfig.mode1AlertPersPeriodSecs = 30 * _persistenceBoxMulitplier;
            }

            // Limited to 0..30.
            if (btdConfig.cancellationOpLimit < 0)
            {
                btdConfig.cancellationOpLimit = 0;
            }

            if (btdConfig.cancellationOpLimit > 30)
            {
                btdConfig.cancellationOpLimit = 30;
            }
            // Same replacement rule as the mode-1 persistence periods.
            if (btdConfig.mode2WarningPersPeriodSecs < 5)
            {
                btdConfig.mode2WarningPersPeriodSecs = 5 * _persistenceBoxMulitplier;
            }

            if (btdConfig.mode2WarningPersPeriodSecs > 1800)
            {
                btdConfig.mode2WarningPersPeriodSecs = 30 * _persistenceBoxMulitplier;
            }

            if (btdConfig.mode2AlertPersPeriodSecs < 5)
            {
                btdConfig.mode2AlertPersPeriodSecs = 5 * _persistenceBoxMulitplier;
            }

            if (btdConfig.mode2AlertPersPeriodSecs > 1800)
            {
                btdConfig.mode2AlertPersPeriodSecs = 30 * _persistenceBoxMulitplier;
            }

            // The start time is held between midnight and 23:59:59, while the stop time may reach
            // a full 24 hours.
            if (btdConfig.relayInactiveStartTime < new TimeSpan(0, 0, 0))
            {
                btdConfig.relayInactiveStartTime = new TimeSpan(0, 0, 0);
            }

            if (btdConfig.relayInactiveStartTime > new TimeSpan(23, 59, 59))
            {
                btdConfig.relayInactiveStartTime = new TimeSpan(23, 59, 59);
            }
            if (btdConfig.relayInactiveStopTime < new TimeSpan(0, 0, 0))
            {
                btdConfig.relayInactiveStopTime = new TimeSpan(0, 0, 0);
            }
            if (btdConfig.relayInactiveStopTime > new TimeSpan(24, 0, 0))
            {
                btdConfig.relayInactiveStopTime = new TimeSpan(24, 0, 0);
            }

            // Flashes per warning are limited to 1 or 2.
            if (btdConfig.vicinFlashPerWarning < 1)
            {
                btdConfig.vicinFlashPerWarning = 1;
            }

            if (btdConfig.vicinFlashPerWarning > 2)
            {
                btdConfig.vicinFlashPerWarning = 2;
            }

            if (btdConfig.distFlashPerWarning < 1)
            {
                btdConfig.distFlashPerWarning = 1;
            }

            if (btdConfig.distFlashPerWarning > 2)
            {
                btdConfig.distFlashPerWarning = 2;
            }

            // Same replacement rule as the persistence periods, so 2 becomes 5 × multiplier.
            if (btdConfig.warningDelayPeriodSecs < 5)
            {
                btdConfig.warningDelayPeriodSecs = 5 * _persistenceBoxMulitplier;
            }

            if (btdConfig.warningDelayPeriodSecs > 1800)
            {
                btdConfig.warningDelayPeriodSecs = 30 * _persistenceBoxMulitplier;
            }
            // All five sensitivity levels are limited to 0..10.
            if (btdConfig.SNRSensitivityLevel < 0)
            {
                btdConfig.SNRSensitivityLevel = 0;
            }

            if (btdConfig.SNRSensitivityLevel > 10)
            {
                btdConfig.SNRSensitivityLevel = 10;
            }
            if (btdConfig.BothRatiosSensitivityLevel < 0)
            {
                btdConfig.BothRatiosSensitivityLevel = 0;
            }

            if (btdConfig.BothRatiosSensitivityLevel > 10)
            {
                btdConfig.BothRatiosSensitivityLevel = 10;
            }
            if (btdConfig.chargedRainSens < 0)
            {
                btdConfig.chargedRainSens = 0;
            }

            if (btdConfig.chargedRainSens > 10)
            {
                btdConfig.chargedRainSens = 10;
            }
            if (btdConfig.elecFieldSens < 0)
            {
                btdConfig.elecFieldSens = 0;
            }

            if (btdConfig.elecFieldSens > 10)
            {
                btdConfig.elecFieldSens = 10;
            }
            if (btdConfig.dfSens < 0)
            {
                btdConfig.dfSens = 0;
            }

            if (btdConfig.dfSens > 10)
            {
                btdConfig.dfSens = 10;
            }

            // configPresent is not clamped and is passed as parsed. The action sees the
            // configuration already corrected.
            return _messageActions.ActionBTDCONFIG(configPresent);
        }

        /// <summary>
        /// Of the 21 fields, only fields 2 to 11 are read: fields 1, 6 and 8 are skipped and the
        /// rest are ignored. The count must still be exactly 21.
        /// </summary>
        private bool CmdSTATUS(string[] splitStrings)
        {
            int i = 1;
            ref var btdConfig = ref _getBtdConfiguration();
            ref var sysStatus = ref _getSystemStatus();
            i++;
            // Date and time come from fields 2 and 3 joined by a space. Fractional seconds are not
            // accepted by this format.
            var timestamp = DateTime.ParseExact(splitStrings[i++] + " " + splitStrings[i++], "yyyy-MM-dd HH:mm:ss",
                 CultureInfo.InvariantCulture);
            btdConfig.configFlags = int.Parse(splitStrings[i++], CultureInfo.InvariantCulture);
            btdConfig.operatingMode = int.Parse(splitStrings[i++], CultureInfo.InvariantCulture);
            i++;
            // The status words are hexadecimal without a prefix, so "1F" gives 31 and "0x1F"
            // throws FormatException.
            sysStatus.bsStatus = int.Parse(splitStrings[i++], NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            i++;
            sysStatus.bcbStatus = int.Parse(splitStrings[i++], NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            sysStatus.dfStatus = int.Parse(splitStrings[i++], NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            sysStatus.wasStatus = int.Parse(splitStrings[i++], NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            return _messageActions.ActionSTATUS(timestamp);
        }
        /// <summary>
        /// Same layout as STATUS up to field 5, then the warning and alert states in fields 6 and
        /// 7. Field 8 is skipped, and the hex status words sit in fields 9 and 11 to 13, with 10
        /// skipped. Field 14 is not read.
        /// </summary>
        private bool CmdNFDATA(string[] splitStrings)
        {
            int i = 1;
            ref var btdConfig = ref _getBtdConfiguration();
            ref var sysStatus = ref _getSystemStatus();
            i++;
            var timestamp = DateTime.ParseExact(splitStrings[i++] + " " + splitStrings[i++], "yyyy-MM-dd HH:mm:ss",
                 CultureInfo.InvariantCulture);
            btdConfig.configFlags = int.Parse(splitStrings[i++], CultureInfo.InvariantCulture);
            btdConfig.operatingMode = int.Parse(splitStrings[i++], CultureInfo.InvariantCulture);
            var warningState = int.Parse(splitStrings[i++], CultureInfo.InvariantCulture);
            var alertState = int.Parse(splitStrings[i++], CultureInfo.InvariantCulture);
            i++;
            sysStatus.bsStatus = int.Parse(splitStrings[i++], NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            i++;
            sysStatus.bcbStatus = int.Parse(splitStrings[i++], NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            sysStatus.dfStatus = int.Parse(splitStrings[i++], NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            sysStatus.wasStatus = int.Parse(splitStrings[i++], NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            // The 200 near-flash message has no caution field, so 0 is passed.
            var cautionState = 0;
            return _messageActions.ActionNFDATA(timestamp, cautionState, warningState, alertState);
        }

        /// <summary>
        /// Field 5 is the reported stroke count. Fields 6 and 8 are skipped, field 7 holds the
        /// warning flags, and the hex status words follow as in NFDATA.
        /// </summary>
        private bool CmdFDATA(string[] splitStrings)
        {
            int i = 1;
            ref var btdConfig = ref _getBtdConfiguration();
            ref var sysStatus = ref _getSystemStatus();
            i++;
            var timestamp = DateTime.ParseExact(splitStrings[i++] + " " + splitStrings[i++],
                "yyyy-MM-dd HH:mm:ss",
                CultureInfo.InvariantCulture);
            btdConfig.configFlags = int.Parse(splitStrings[i++], CultureInfo.InvariantCulture);
            // The operating mode is always set to 1 rather than read from the message.
            btdConfig.operatingMode = 1;
            var strokes = int.Parse(splitStrings[i++], CultureInfo.InvariantCulture);
            i++;
            var warningFlags = int.Parse(splitStrings[i++], CultureInfo.InvariantCulture);
            i++;
            sysStatus.bsStatus = int.Parse(splitStrings[i++], NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            i++;
            sysStatus.bcbStatus = int.Parse(splitStrings[i++], NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            sysStatus.dfStatus = int.Parse(splitStrings[i++], NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            sysStatus.wasStatus = int.Parse(splitStrings[i++], NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            // A count above 4 is capped because the message has only four slots. A negative count
            // makes the array allocation below throw OverflowException, which MessageHandler logs.
            if (strokes > 4)
            {
                strokes = 4; //only 4 flashes reported
            }

            // Sized to the capped count, so the action receives one entry per reported stroke, at
            // most four.
            var flashInfos = new FlashInfoStruct[strokes];

            // All 4 slots are always stepped over, 5 fields each, so the trailing fields stay at
            // fixed positions whatever the stroke count. Here the slots occupy fields 14 to 33,
            // and warningState and alertState are fields 35 and 36.
            for (var j = 0; j < 4; j++)
            {
                // With strokes 2, the slots at fields 14 to 18 and 19 to 23 are decoded and fields
                // 24 to 33 are stepped over, leaving flashInfos with exactly two entries.
                if (j < strokes)
                {
                    //decode the flashes
                    var dateS = splitStrings[i++];
                    var timeS = splitStrings[i++];
                    // Date and time are joined with a space. Milliseconds come separately in the
                    // next field.
                    flashInfos[j].flashTime = DateTime.ParseExact(dateS + " " + timeS, "yyyy-MM-dd HH:mm:ss",
                        CultureInfo.InvariantCulture);
                    // Distance and direction follow as whole numbers, with no range check here.
                    flashInfos[j].flashMillisec = int.Parse(splitStrings[i++], CultureInfo.InvariantCulture);
                    flashInfos[j].flashDistance = int.Parse(splitStrings[i++], CultureInfo.InvariantCulture);
                    flashInfos[j].flashDirection = int.Parse(splitStrings[i++], CultureInfo.InvariantCulture);
                }
                else
                {
                    //skip the empty params
                    i += 5;
                }
            }

            // Skips field 34.
            i++;
            var warningState = int.Parse(splitStrings[i++], CultureInfo.InvariantCulture);
            var alertState = int.Parse(splitStrings[i++], CultureInfo.InvariantCulture);
            // The 200 flash message has no caution field, so 0 is passed.
            var cautionState = 0;

            return _messageActions.ActionFDATA(timestamp, warningFlags, flashInfos, cautionState, warningState,
                alertState);
        }

        /// <summary>
        /// Field 1 is skipped. Field 2 is the alert state and field 3 the warning state, the
        /// reverse of the order in which they are passed to ActionWARNING. Fields 4 and 5 are not
        /// read.
        /// </summary>
        private bool CmdWARNING(string[] splitStrings)
        {
            int i = 1;
            i++;
            var alertState = int.Parse(splitStrings[i++], CultureInfo.InvariantCulture);
            var warningState = int.Parse(splitStrings[i++], CultureInfo.InvariantCulture);
            // The 200 warning message has no caution field, so 0 is passed.
            var cautionState = 0;
            return _messageActions.ActionWARNING(cautionState, warningState, alertState);
        }

        /// <summary>
        /// Fields 1 and 2 hold the primary and secondary offsets as whole numbers.
        /// </summary>
        private bool CmdSITE(string[] splitStrings)
        {
            int i = 1;
            var sitePrimaryOffset = int.Parse(splitStrings[i++], CultureInfo.InvariantCulture);
            var siteSecondaryOffset = int.Parse(splitStrings[i++], CultureInfo.InvariantCulture);
            // The 200 site message has no tertiary offset field, so 0 is passed.
            var siteTertiaryOffset = 0;
            return _messageActions.ActionSite(sitePrimaryOffset, siteSecondaryOffset, siteTertiaryOffset);
        }

        /// <summary>
        /// Field 1 is the command number, fields 2 and 3 are Base64, and field 4 is the log
        /// category.
        /// </summary>
        private bool CmdTERMINALLOG(string[] splitStrings)
        {
            var command = int.Parse(splitStrings[1], CultureInfo.InvariantCulture);
            // Convert.FromBase64String throws FormatException on malformed input, which
            // MessageHandler logs. The parameter bytes are passed on raw, while the extra information
            // is decoded as UTF-8.
            var paramBytes = Convert.FromBase64String(splitStrings[2]);
            var extraInfoBytes = Convert.FromBase64String(splitStrings[3]);
            var extraInfo = System.Text.Encoding.UTF8.GetString(extraInfoBytes);
            // The cast does not check that the number is a defined LogCategories member, so any
            // int is passed on.
            var logCategory = (TerminalLog.LogCategories)int.Parse(splitStrings[4], CultureInfo.InvariantCulture);
            return _messageActions.ActionTerminal200(command, paramBytes, extraInfo, logCategory);
        }

        /// <summary>
        /// Adds the 300 message set under keys distinct from the 200 set. Like
        /// MessageHandlerInit200, it needs MessageHandlerInit to have run, and calling it twice
        /// throws on duplicate keys.
        /// </summary>
        public void MessageHandlerInit300()
        {
            CommandTableAdd("BTD-CONFIG300", 26, CmdBTDCONFIG300);
            CommandTableAdd("SELFTEST300:", 26, CmdSELFTEST300);
            CommandTableAdd("NFDATA300:", 12, CmdNFDATA300);
            CommandTableAdd("FDATA300:", 34, CmdFDATA300);
            CommandTableAdd("WARNING300:", 7, CmdWARNING300);
            CommandTableAdd("SITE300:", 20, CmdSITE300);
            CommandTableAdd("TERMINAL-LOG300", 2, CmdTERMINALLOG300);
        }

        /// <summary>
        /// Same decode-then-clamp flow as CmdBTDCONFIG. It has four ranges instead of three, and
        /// caution, warning and alert persistence periods plus relayOptions replace the mode-1 and
        /// relay-mode fields. Only field 10 is skipped, so fields 1 to 26 match the registered
        /// count.
        /// </summary>
        private bool CmdBTDCONFIG300(string[] splitStrings)
        {
            int i = 1;
            ref var btdConfig = ref _getBtdConfiguration();
            var configPresent = bool.Parse(splitStrings[i++]);
            btdConfig.ohRange = int.Parse(splitStrings[i++], CultureInfo.InvariantCulture);
            btdConfig.vRange = int.Parse(splitStrings[i++], CultureInfo.InvariantCulture);
            btdConfig.ndRange = int.Parse(splitStrings[i++], CultureInfo.InvariantCulture);
            btdConfig.fdRange = int.Parse(splitStrings[i++], CultureInfo.InvariantCulture);
            btdConfig.latitude = double.Parse(splitStrings[i++], CultureInfo.InvariantCulture);
            btdConfig.longitude = double.Parse(splitStrings[i++], CultureInfo.InvariantCulture);
            btdConfig.SNRSensitivityLevel = int.Parse(splitStrings[i++], CultureInfo.InvariantCulture);
            btdConfig.BothRatiosSensitivityLevel = int.Parse(splitStrings[i++], CultureInfo.InvariantCulture);
            // Skips field 10.
            i++;
            btdConfig.chargedRainSens = int.Parse(splitStrings[i++], CultureInfo.InvariantCulture);
            btdConfig.elecFieldSens = int.Parse(splitStrings[i++], CultureInfo.InvariantCulture);
            btdConfig.dfSens = int.Parse(splitStrings[i++], CultureInfo.InvariantCulture);
            btdConfig.vicinFlashPerWarning = int.Parse(splitStrings[i++], CultureInfo.InvariantCulture);
            btdConfig.distFlashPerWarning = int.Parse(splitStrings[i++], CultureInfo.InvariantCulture);
            btdConfig.warningDelayPeriodSecs = int.Parse(splitStrings[i++], CultureInfo.InvariantCulture);
            btdConfig.mode2CautionPersPeriodSecs = int.Parse(splitStrings[i++], CultureInfo.InvariantCulture);
            btdConfig.mode2WarningPersPeriodSecs = int.Parse(splitStrings[i++], CultureInfo.InvariantCulture);
            btdConfig.mode2AlertPersPeriodSecs = int.Parse(splitStrings[i++], CultureInfo.InvariantCulture);
            btdConfig.relayOptions = int.Parse(splitStrings[i++], CultureInfo.InvariantCulture);
            btdConfig.relayInactiveStartTime = TimeSpan.ParseExact(splitStrings[i++], "hhmmss", CultureInfo.InvariantCulture);
            btdConfig.relayInactiveStopTime = TimeSpan.ParseExact(splitStrings[i++], "hhmmss", CultureInfo.InvariantCulture);
            btdConfig.sensorID = int.Parse(splitStrings[i++], CultureInfo.InvariantCulture);
            btdConfig.configFlags = int.Parse(splitStrings[i++], CultureInfo.InvariantCulture);
            btdConfig.operatingMode = int.Parse(splitStrings[i++], CultureInfo.InvariantCulture);
            btdConfig.siteCorrection = float.Parse(splitStrings[i++], CultureInfo.InvariantCulture);
            // Forward and backward passes work as in the 200 config, now keeping ohRange < vRange
            // < ndRange < fdRange. With ohRange 20, vRange 25, ndRange 24 and fdRange 24 inside
            // the bounds, ndRange becomes 26 and fdRange becomes 27.
            if (btdConfig.ohRange < BTDModel.RangeMinDam)
            {
                btdConfig.ohRange = BTDModel.RangeMinDam;
            }

            if (btdConfig.vRange < btdConfig.ohRange + 1)
            {
                btdConfig.vRange = btdConfig.ohRange + 1;
            }

            if (btdConfig.ndRange < btdConfig.vRange + 1)
            {
                btdConfig.ndRange = btdConfig.vRange + 1;
            }

            if (btdConfig.fdRange < btdConfig.ndRange + 1)
            {
                btdConfig.fdRange = btdConfig.ndRange + 1;
            }

            // Backward pass: fdRange is capped first so the next three checks can step each lower
            // range beneath the one above it.
            if (btdConfig.fdRange > BTDModel.RangeMaxDam)
            {
                btdConfig.fdRange = BTDModel.RangeMaxDam;
            }
            if (btdConfig.ndRange > btdConfig.fdRange - 1)
            {
                btdConfig.ndRange = btdConfig.fdRange - 1;
            }
            if (btdConfig.vRange > btdConfig.ndRange - 1)
            {
                btdConfig.vRange = btdConfig.ndRange - 1;
            }
            if (btdConfig.ohRange > btdConfig.vRange - 1)
            {
                btdConfig.ohRange = btdConfig.vRange - 1;
            }

            // Same single 360 shift as in the 200 config.
            if (btdConfig.latitude < -180)
            {
                btdConfig.latitude += 360;
            }
            if (btdConfig.latitude > 180)
            {
                btdConfig.latitude -= 360;
            }

            if (btdConfig.longitude < -180)
            {
                btdConfig.longitude += 360;
            }

            if (btdConfig.longitude > 180)
            {
                btdConfig.longitude -= 360;
            }

            // With the default multiplier 60, a caution period of 0 becomes 300 and one of 4000
            // becomes 1800.
            if (btdConfig.mode2CautionPersPeriodSecs < 5)
            {
                btdConfig.mode2CautionPersPeriodSecs = 5 * _persistenceBoxMulitplier;
            }

            if (btdConfig.mode2CautionPersPeriodSecs > 1800)
            {
                btdConfig.mode2CautionPersPeriodSecs = 30 * _persistenceBoxMulitplier;
            }
            if (btdConfig.mode2WarningPersPeriodSecs < 5)
            {
                btdConfig.mode2WarningPersPeriodSecs = 5 * _persistenceBoxMulitplier;
            }

            if (btdConfig.mode2WarningPersPeriodSecs > 1800)
            {
                btdConfig.mode2WarningPersPeriodSecs = 30 * _persistenceBoxMulitplier;
            }

            if (btdConfig.mode2AlertPersPeriodSecs < 5)
            {
                btdConfig.mode2AlertPersPeriodSecs = 5 * _persistenceBoxMulitplier;
            }

            if (btdConfig.mode2AlertPersPeriodSecs > 1800)
            {
                btdConfig.mode2AlertPersPeriodSecs = 30 * _persistenceBoxMulitplier;
            }

            // An out-of-range relayOptions is reset to 0 rather than to the nearer bound, so 5
            // becomes 0, not 1.
            if (btdConfig.relayOptions < 0 || btdConfig.relayOptions > 1)
            {
                btdConfig.relayOptions = 0;
            }

            if (btdConfig.relayInactiveStartTime < new TimeSpan(0, 0, 0))
            {
                btdConfig.relayInactiveStartTime = new TimeSpan(0, 0, 0);
            }

            if (btdConfig.relayInactiveStartTime > new TimeSpan(23, 59, 59))
            {
                btdConfig.relayInactiveStartTime = new TimeSpan(23, 59, 59);
            }
            if (btdConfig.relayInactiveStopTime < new TimeSpan(0, 0, 0))
            {
                btdConfig.relayInactiveStopTime = new TimeSpan(0, 0, 0);
            }
            if (btdConfig.relayInactiveStopTime > new TimeSpan(24, 0, 0))
            {
                btdConfig.relayInactiveStopTime = new TimeSpan(24, 0, 0);
            }

            if (btdConfig.vicinFlashPerWarning < 1)
            {
                btdConfig.vicinFlashPerWarning = 1;
            }

            if (btdConfig.vicinFlashPerWarning > 2)
            {
                btdConfig.vicinFlashPerWarning = 2;
            }

            if (btdConfig.distFlashPerWarning < 1)
            {
                btdConfig.distFlashPerWarning = 1;
            }

            if (btdConfig.distFlashPerWarning > 2)
            {
                btdConfig.distFlashPerWarning = 2;
            }

            if (btdConfig.warningDelayPeriodSecs < 5)
            {
                btdConfig.warningDelayPeriodSecs = 5 * _persistenceBoxMulitplier;
            }

            if (btdConfig.warningDelayPeriodSecs > 1800)
            {
                btdConfig.warningDelayPeriodSecs = 30 * _persistenceBoxMulitplier;
            }
            if (btdConfig.SNRSensitivityLevel < 0)
            {
                btdConfig.SNRSensitivityLevel = 0;
            }

            if (btdConfig.SNRSensitivityLevel > 10)
            {
                btdConfig.SNRSensitivityLevel = 10;
            }
            if (btdConfig.BothRatiosSensitivityLevel < 0)
            {
                btdConfig.BothRatiosSensitivityLevel = 0;
            }

            if (btdConfig.BothRatiosSensitivityLevel > 10)
            {
                btdConfig.BothRatiosSensitivityLevel = 10;
            }
            if (btdConfig.chargedRainSens < 0)
            {
                btdConfig.chargedRainSens = 0;
            }

            if (btdConfig.chargedRainSens > 10)
            {
                btdConfig.chargedRainSens = 10;
            }
            if (btdConfig.elecFieldSens < 0)
            {
                btdConfig.elecFieldSens = 0;
            }

            if (btdConfig.elecFieldSens > 10)
            {
                btdConfig.elecFieldSens = 10;
            }
            if (btdConfig.dfSens < 0)
            {
                btdConfig.dfSens = 0;
            }

            if (btdConfig.dfSens > 10)
            {
                btdConfig.dfSens = 10;
            }

            return _messageActions.ActionBTDCONFIG(configPresent);
        }

        /// <summary>
        /// Decodes a self-test report. The timestamp is in fields 2 and 3, the configuration flags
        /// and mode in 4 and 5, field 6 is skipped, the status words are in 7 and 8, and the
        /// self-test values are in 9 to 26. The report is delivered through ActionSTATUS with the
        /// timestamp, and the values themselves are left in the shared structs.
        /// </summary>
        private bool CmdSELFTEST300(string[] splitStrings)
        {

            int i = 1;
            ref var btdConfig = ref _getBtdConfiguration();
            ref var selftestResults = ref _getSelftestResults();
            ref var sysStatus = ref _getSystemStatus();
            i++;
            var timestamp = DateTime.ParseExact(splitStrings[i++] + " " + splitStrings[i++], "yyyy-MM-dd HH:mm:ss",
                 CultureInfo.InvariantCulture);
            btdConfig.configFlags = int.Parse(splitStrings[i++], CultureInfo.InvariantCulture);
            btdConfig.operatingMode = int.Parse(splitStrings[i++], CultureInfo.InvariantCulture);
            i++;
            // Unlike the 200 messages, these status words are parsed as decimal, so "1F" throws
            // here.
            sysStatus.bsStatus = int.Parse(splitStrings[i++], CultureInfo.InvariantCulture);
            sysStatus.dfStatus = int.Parse(splitStrings[i++], CultureInfo.InvariantCulture);
            // The voltage and count values are stored as parsed, with no clamping.
            selftestResults.VoltageRail2Point5mv = int.Parse(splitStrings[i++], CultureInfo.InvariantCulture);
            selftestResults.VoltageRail1Point2mv = int.Parse(splitStrings[i++], CultureInfo.InvariantCulture);
            selftestResults.VoltageRailPlus5mv = int.Parse(splitStrings[i++], CultureInfo.InvariantCulture);
            selftestResults.VoltageRailMinus5mv = int.Parse(splitStrings[i++], CultureInfo.InvariantCulture);
            selftestResults.PrimaryLeakageCurrent = int.Parse(splitStrings[i++], CultureInfo.InvariantCulture);
            selftestResults.SecondaryLeakageCurrent = int.Parse(splitStrings[i++], CultureInfo.InvariantCulture);
            selftestResults.TertiaryLeakageCurrent = int.Parse(splitStrings[i++], CultureInfo.InvariantCulture);
            selftestResults.PrimarySaturationCount = int.Parse(splitStrings[i++], CultureInfo.InvariantCulture);
            selftestResults.SecondarySaturationCount = int.Parse(splitStrings[i++], CultureInfo.InvariantCulture);
            selftestResults.TertiarySaturationCount = int.Parse(splitStrings[i++], CultureInfo.InvariantCulture);
            selftestResults.FPGAStatus = int.Parse(splitStrings[i++], CultureInfo.InvariantCulture);
            selftestResults.StatusFlags1 = int.Parse(splitStrings[i++], CultureInfo.InvariantCulture);
            // Kept as raw text rather than parsed.
            selftestResults.SelfTestFlags = splitStrings[i++];
            selftestResults.StatusFlags2 = int.Parse(splitStrings[i++], CultureInfo.InvariantCulture);
            selftestResults.DFCalibrationStatus = int.Parse(splitStrings[i++], CultureInfo.InvariantCulture);
            selftestResults.PrimaryFailureCount = int.Parse(splitStrings[i++], CultureInfo.InvariantCulture);
            selftestResults.SecondaryFailureCount = int.Parse(splitStrings[i++], CultureInfo.InvariantCulture);
            selftestResults.TertiaryFailureCount = int.Parse(splitStrings[i++], CultureInfo.InvariantCulture);
            return _messageActions.ActionSTATUS(timestamp);
        }

        /// <summary>
        /// Fields 6 to 8 carry caution, warning and alert. Field 9 is skipped, and the two status
        /// words in fields 10 and 11 are decimal. Field 12 is not read.
        /// </summary>
        private bool CmdNFDATA300(string[] splitStrings)
        {
            int i = 1;
            ref var btdConfig = ref _getBtdConfiguration();
            ref var sysStatus = ref _getSystemStatus();
            i++;
            var timestamp = DateTime.ParseExact(splitStrings[i++] + " " + splitStrings[i++], "yyyy-MM-dd HH:mm:ss",
                 CultureInfo.InvariantCulture);
            btdConfig.configFlags = int.Parse(splitStrings[i++], CultureInfo.InvariantCulture);
            btdConfig.operatingMode = int.Parse(splitStrings[i++], CultureInfo.InvariantCulture);
            var cautionState = int.Parse(splitStrings[i++], CultureInfo.InvariantCulture);
            var warningState = int.Parse(splitStrings[i++], CultureInfo.InvariantCulture);
            var alertState = int.Parse(splitStrings[i++], CultureInfo.InvariantCulture);
            i++;
            sysStatus.bsStatus = int.Parse(splitStrings[i++], CultureInfo.InvariantCulture);
            sysStatus.dfStatus = int.Parse(splitStrings[i++], CultureInfo.InvariantCulture);
            return _messageActions.ActionNFDATA(timestamp, cautionState, warningState, alertState);
        }

        /// <summary>
        /// Uses the same slot scheme as CmdFDATA, but with two decimal status words in fields 9 and
        /// 10 instead of four hexadecimal ones. The operating mode is again forced to 1.
        /// </summary>
        private bool CmdFDATA300(string[] splitStrings)
        {
            int i = 1;
            ref var btdConfig = ref _getBtdConfiguration();
            ref var sysStatus = ref _getSystemStatus();
            i++;
            var timestamp = DateTime.ParseExact(splitStrings[i++] + " " + splitStrings[i++],
                "yyyy-MM-dd HH:mm:ss",
                CultureInfo.InvariantCulture);
            btdConfig.configFlags = int.Parse(splitStrings[i++], CultureInfo.InvariantCulture);
            btdConfig.operatingMode = 1;
            var strokes = int.Parse(splitStrings[i++], CultureInfo.InvariantCulture);
            i++;
            var warningFlags = int.Parse(splitStrings[i++], CultureInfo.InvariantCulture);
            i++;
            sysStatus.bsStatus = int.Parse(splitStrings[i++], CultureInfo.InvariantCulture);
            sysStatus.dfStatus = int.Parse(splitStrings[i++], CultureInfo.InvariantCulture);
            // Capped to the four slots the message carries. A negative count throws at allocation,
            // as in CmdFDATA.
            if (strokes > 4)
            {
                strokes = 4; //only 4 flashes reported
            }

            var flashInfos = new FlashInfoStruct[strokes];

            // All 4 slots are always stepped over, 5 fields each, so the trailing fields stay at
            // fixed positions. Here the slots occupy fields 11 to 30, followed by cautionState,
            // warningState and alertState in fields 32 to 34.
            for (var j = 0; j < 4; j++)
            {
                // With strokes 1, only fields 11 to 15 are decoded and fields 16 to 30 are stepped
                // over.
                if (j < strokes)
                {
                    //decode the flashes
                    var dateS = splitStrings[i++];
                    var timeS = splitStrings[i++];
                    flashInfos[j].flashTime = DateTime.ParseExact(dateS + " " + timeS, "yyyy-MM-dd HH:mm:ss",
                        CultureInfo.InvariantCulture);
                    flashInfos[j].flashMillisec = int.Parse(splitStrings[i++], CultureInfo.InvariantCulture);
                    flashInfos[j].flashDistance = int.Parse(splitStrings[i++], CultureInfo.InvariantCulture);
                    flashInfos[j].flashDirection = int.Parse(splitStrings[i++], CultureInfo.InvariantCulture);
                }
                else
                {
                    //skip the empty params
                    i += 5;
                }
            }

            // Skips field 31.
            i++;
            var cautionState = int.Parse(splitStrings[i++], CultureInfo.InvariantCulture);
            var warningState = int.Parse(splitStrings[i++], CultureInfo.InvariantCulture);
            var alertState = int.Parse(splitStrings[i++], CultureInfo.InvariantCulture);

            return _messageActions.ActionFDATA(timestamp, warningFlags, flashInfos, cautionState, warningState,
                alertState);
        }

        /// <summary>
        /// The action receives only the three states. The timestamp in fields 2 and 3 is still
        /// parsed, so a malformed date or time fails the message through the exception path. Field
        /// 7 is not read.
        /// </summary>
        private bool CmdWARNING300(string[] splitStrings)
        {
            int i = 1;
            i++;
            var timestamp = DateTime.ParseExact(splitStrings[i++] + " " + splitStrings[i++], "yyyy-MM-dd HH:mm:ss",
                CultureInfo.InvariantCulture);
            var cautionState = int.Parse(splitStrings[i++], CultureInfo.InvariantCulture);
            var warningState = int.Parse(splitStrings[i++], CultureInfo.InvariantCulture);
            var alertState = int.Parse(splitStrings[i++], CultureInfo.InvariantCulture);
            return _messageActions.ActionWARNING(cautionState, warningState, alertState);
        }
        /// <summary>
        /// Reading starts at field 3: fields 1 and 2 are skipped, and only fields 3 to 5 of the 20
        /// are read.
        /// </summary>
        private bool CmdSITE300(string[] splitStrings)
        {
            int i = 1;
            i += 2;
            var sitePrimaryOffset = int.Parse(splitStrings[i++], CultureInfo.InvariantCulture);
            var siteSecondaryOffset = int.Parse(splitStrings[i++], CultureInfo.InvariantCulture);
            var siteTertiaryOffset = int.Parse(splitStrings[i++], CultureInfo.InvariantCulture);
            return _messageActions.ActionSite(sitePrimaryOffset, siteSecondaryOffset, siteTertiaryOffset);
        }

        /// <summary>
        /// Field 1 is Base64 text decoded as UTF-8, and field 2 is the log category, cast without a
        /// range check. Malformed Base64 throws FormatException, which MessageHandler logs.
        /// </summary>
        private bool CmdTERMINALLOG300(string[] splitStrings)
        {
            var terminalMessageBytes = Convert.FromBase64String(splitStrings[1]);
            var terminalMessage = System.Text.Encoding.UTF8.GetString(terminalMessageBytes);
            var logCategory = (TerminalLog.LogCategories)int.Parse(splitStrings[2], CultureInfo.InvariantCulture);
            return _messageActions.ActionTerminal300(terminalMessage, logCategory);
        }
    }
}
