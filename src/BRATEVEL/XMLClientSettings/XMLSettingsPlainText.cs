/*
 * Saves and loads client settings as an indented XML file in a given folder, and checks loaded
 * files against an XSD that is built in code. Write emits a root element with FileVersion 1.0 and
 * then four sections in fixed order: misc settings, users, network and previous hosts. The schema
 * generators describe that same order, so the write methods and the schema methods must change
 * together. Read first checks the root name, namespace and version with a plain parse, then parses
 * again with validation and copies the values into the caller's objects. Network and host password
 * hashes go through a repeating-key XOR in both directions, using the key bytes given to the
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Xml;
using System.Xml.Schema;

using WelveRen;

using BRATEVEL.BTD.Common;
using BRATEVEL.XMLSettings;
using System.Globalization;

namespace BRATEVEL.XMLClientSettings
{
    /// <summary>
    /// Holds only the folder and the key, both readonly, so one instance can read and write
    /// repeatedly.
    /// </summary>
    class XMLSettingsPlainText
    {
        private readonly string _xMLFileFolderPath;
        /// <summary>
        /// XMLFilePath derives from this name, and so does the schema file name in GetSchema, which
        /// swaps the extension for .xsd.
        /// </summary>
        public static string ClientXMLFileName { get; private set; } = "SettingsPlainText.xml";
        /// <summary>
        /// The namespace and root name are written by Write, placed in the generated schema and
        /// checked on read, so changing either makes existing files fail the read checks.
        /// </summary>
        private const string bratevelNamespace = "http://www.vendor.example/LWMSettingsPlainText";
        private const string rootNodeName = "LWMSettingsPlainText";
        /// <summary>
        /// XOR key for the stored network and host hashes; a null or empty key leaves them
        /// unchanged.
        /// </summary>
        private readonly byte[] _keyBytes;
        public XMLSettingsPlainText(string xMLFileFolderPath, byte[] keyBytes)
        {
            _xMLFileFolderPath = xMLFileFolderPath;
            _keyBytes = keyBytes;
        }
        /// <summary>
        /// Joins the folder and ClientXMLFileName with the platform separator, e.g. "Settings"
        /// gives "Settings" + separator + "SettingsPlainText.xml".
        /// </summary>
        public static string XMLFilePath(string xMLFileFolderPath)
        {
            return Path.Combine(xMLFileFolderPath, ClientXMLFileName);
        }
        public void Write(MiscSettings miscSettings, List<User> users,
            ClientNetworkSettings networkSettings, List<GoodHost> previousHosts)
        {
            // Must stay 1.0: the generated FileVersionType only enumerates that value, and Read
            // dispatches on its integer part.
            string version = "1.0";
            string filePath = XMLFilePath(_xMLFileFolderPath);
            XmlWriterSettings settings = new XmlWriterSettings()
            {
                Indent = true,
                IndentChars = "  "
            };
            // XmlWriter.Create replaces any existing file at the path, and disposing the writer at
            // the end of the block flushes the document to disk.
            using (XmlWriter writer = XmlWriter.Create(filePath, settings))
            {
                writer.WriteStartElement(rootNodeName, bratevelNamespace);
                writer.WriteAttributeString("FileVersion", version);
                // Declares the default namespace explicitly, so child elements written without a
                // namespace inherit it, as the schema's qualified element form requires.
                writer.WriteAttributeString("xmlns", bratevelNamespace);
                // Section order must match the xs:sequence built in GenerateXMLSchemaWrite,
                // because a validating read rejects elements out of order. A later read also needs
                // at least two users with the first named System, so callers must pass such a list
                // for the file to load again.
                WriteMiscSettings(writer, miscSettings);
                WriteUsers(writer, users);
                WriteNetworkParams(writer, networkSettings);
                WritePreviousHosts(writer, previousHosts);
                writer.WriteEndElement();
            }
        }

        public void WriteMiscSettings(XmlWriter writer, MiscSettings miscSettings)
        {
            writer.WriteStartElement("MiscSettings");
            writer.WriteElementString("BTDModelName", miscSettings.BTDModelName);
            // XmlConvert writes booleans as lowercase true or false, the xs:boolean form that
            // XmlConvert.ToBoolean reads back.
            writer.WriteElementString("PopupOnFault", XmlConvert.ToString(miscSettings.PopupOnFault));
            writer.WriteElementString("StopAllMessages", XmlConvert.ToString(miscSettings.StopAllMessages));
            writer.WriteElementString("StopAllSMSMessages", XmlConvert.ToString(miscSettings.StopAllSMSMessages));
            writer.WriteElementString("StopAllEMailMessages", XmlConvert.ToString(miscSettings.StopAllEMailMessages));
            writer.WriteElementString("AutoStartEnabled", XmlConvert.ToString(miscSettings.AutoStartProgram));
            writer.WriteElementString("AutoStartMinimised", XmlConvert.ToString(miscSettings.AutoStartMinimised));
            writer.WriteElementString("Language", miscSettings.LanguageName);
            writer.WriteElementString("MessageBTDLocation", miscSettings.MessageBTDLocation);
            writer.WriteElementString("MessageExtraText", miscSettings.MessageExtraText);
            // TimeSpans become xs:duration text, e.g. 1 h 30 min is written as PT1H30M, matching
            // the schema type and ToTimeSpan on read.
            writer.WriteElementString("TimeControlFrom", XmlConvert.ToString(miscSettings.TimeControlFrom));
            writer.WriteElementString("TimeControlUntil", XmlConvert.ToString(miscSettings.TimeControlUntil));
            writer.WriteElementString("SMSServiceProviderName", miscSettings.SMSServiceProviderName);
            writer.WriteEndElement();
        }

        private void WriteUsers(XmlWriter writer, List<User> users)
        {
            writer.WriteStartElement("Users");
            foreach (User user in users)
            {
                writer.WriteStartElement("User");
                writer.WriteElementString("UserName", user.UserName);
                // A null hash is stored as an empty element, so after a read this user has an
                // empty array, not null.
                if (user.PasswordHash == null)
                {
                    writer.WriteElementString("PasswordHash",Convert.ToBase64String(new byte[] { }));
                }
                else
                {
                    writer.WriteElementString("PasswordHash", Convert.ToBase64String(user.PasswordHash));
                }
                if (user.EncryptedEncryptionKey == null)
                {
                    writer.WriteElementString("EncryptedKey", Convert.ToBase64String(new byte[] { }));
                }
                else
                {
                    writer.WriteElementString("EncryptedKey", Convert.ToBase64String(user.EncryptedEncryptionKey));
                }
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        public void WriteNetworkParams(XmlWriter writer, ClientNetworkSettings networkSettings)
        {
            writer.WriteStartElement("Network");
            writer.WriteElementString("BroadcastPort", XmlConvert.ToString(networkSettings._broadcastPort));
            writer.WriteElementString("ConnectionPort", XmlConvert.ToString(networkSettings._connectionPort));
            writer.WriteElementString("SpecifyServerAddress", XmlConvert.ToString(networkSettings._specifyServerAddress));
            writer.WriteElementString("SpecifiedServerAddress", networkSettings._specifiedServerAddress);
            writer.WriteElementString("NetworkUserName", networkSettings._networkUserName);
            // The hash is Base64 text that is decoded, XORed with the key and re-encoded, so it
            // must be valid Base64.
            writer.WriteElementString("NetworkPasswordHash", LocalHashEncrypt(networkSettings._networkPasswordHash));
            writer.WriteEndElement();
        }

        private void WritePreviousHosts(XmlWriter writer, List<GoodHost> previousHosts)
        {
            writer.WriteStartElement("PreviousHosts");
            // Each host writes all seven fields in the order the Host schema sequence lists them.
            foreach (GoodHost goodhost in previousHosts)
            {
                writer.WriteStartElement("Host");
                writer.WriteElementString("Name", goodhost.Name);
                writer.WriteElementString("BroadcastPort", XmlConvert.ToString(goodhost.BroadcastPort));
                writer.WriteElementString("ConnectionPort", XmlConvert.ToString(goodhost.ConnectionPort));
                writer.WriteElementString("SpecifyServerAddress", XmlConvert.ToString(goodhost.SpecifyServerAddress));
                writer.WriteElementString("SpecifiedServerAddress", goodhost.SpecifiedServerAddress);
                writer.WriteElementString("UserName", goodhost.UserName);
                writer.WriteElementString("PasswordHash", LocalHashEncrypt(goodhost.PasswordHash));
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Fills the ref arguments from the file. If the file does not exist, the values passed in
        /// are written out as the new file, the objects stay as given and xMLFileMissing is true.
        /// Users and hosts are appended to the given lists rather than replacing their contents.
        /// </summary>
        public void Read(ref MiscSettings miscSettings, ref List<User> users,
            ref ClientNetworkSettings networkSettings, List<GoodHost> previousHosts, out bool xMLFileMissing)
        {
            string filePath = XMLFilePath(_xMLFileFolderPath);
            if (!File.Exists(filePath))
            {
                //Create a new XML file with the default content (as we do not have a saved xml file).
                Write(miscSettings, users, networkSettings, previousHosts);
                xMLFileMissing = true;
                return;
            }
            xMLFileMissing = false;
            //Now check the version of the file - checking for a valid double value first.
            string xMLFileVersion = ReadSettingsXMLFileVersion(filePath);
            // InvariantCulture makes "1.0" parse as one whatever the machine's decimal separator
            // is.
            if (!double.TryParse(xMLFileVersion, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out double result))
            {
                throw new ArgumentException("Client settings invalid value", "FileVersion");
            }
            // Only the integer part picks the reader: "1.0" gives 1 and is read, while "2.0"
            // throws. "1.5" also reaches the version 1 reader, where the FileVersionType
            // enumeration admits only "1.0", so validation throws.
            if ((int)result == 1)
            {
                ReadSettingsXMLVersion1(filePath, ref miscSettings, ref users, ref networkSettings, ref previousHosts);
            }
            else
            {
                throw new ArgumentException("Client settings invalid value", "FileVersion");
            }
        }
        /// <summary>
        /// Loads the file without validation, only to check the root name, its namespace and the
        /// presence of FileVersion. Each failed check throws ArgumentException, and malformed XML
        /// makes Load throw.
        /// </summary>
        public string ReadSettingsXMLFileVersion(string filePath)
        {
            XmlDocument xmlDoc = new XmlDocument();
            using (XmlReader reader = XmlReader.Create(filePath))
            {
                xmlDoc.Load(reader);
            }
            if (xmlDoc.DocumentElement.Name != rootNodeName)
            {
                throw new ArgumentException("Client settings invalid value", rootNodeName);
            }
            if (xmlDoc.DocumentElement.NamespaceURI != bratevelNamespace)
            {
                throw new ArgumentException("Client settings invalid value", "LWMSettingsPlainText Name Space");
            }
            XmlAttribute fileVersionAttribute = xmlDoc.DocumentElement.GetAttributeNode("FileVersion");
            if (fileVersionAttribute == null)
            {
                throw new ArgumentException("Client settings invalid value", "FileVersion");
            }
            // Returns the raw attribute text and leaves parsing to Read.
            return fileVersionAttribute.InnerText;
        }
        public void ReadSettingsXMLVersion1(string filePath, ref MiscSettings miscSettings, ref List<User> users,
            ref ClientNetworkSettings networkSettings, ref List<GoodHost> previousHosts)
        {
            XmlReaderSettings readerSettings = new XmlReaderSettings();
            XmlSchema schema;
            try
            {
                // The schema is regenerated on every read, and any failure while building it is
                // wrapped with the original as the inner exception.
                schema = GetSchema();

            }
            catch (Exception ex)
            {
                throw new Exception("Error getting settings schema:", ex);
            }
            readerSettings.Schemas.Add(schema);
            // Once a handler is attached, validation problems go to it instead of throwing
            // directly. The flag also reports warnings, and the handler turns both severities into
            // exceptions, so Load stops at the first issue.
            readerSettings.ValidationEventHandler += Settings_ValidationEventHandler;
            readerSettings.ValidationFlags |= XmlSchemaValidationFlags.ReportValidationWarnings;
            readerSettings.ValidationType = ValidationType.Schema;

            //now read in the xml file into a document using the above settings (and schema)
            XmlDocument xmlDoc;
            xmlDoc = new XmlDocument();
            // Validation runs while Load pulls nodes through the reader, so an exception from the
            // handler propagates out of this block.
            using (XmlReader reader = XmlReader.Create(filePath, readerSettings))
            {
                xmlDoc.Load(reader);
            }
            //set the root node
            XmlNode rootNode = xmlDoc.DocumentElement;

            // The indexers return the first child element with that name. The schema guarantees
            // that all four sections exist, so none is null-checked here.
            ReadMiscSettingsXMLVersion1(rootNode["MiscSettings"], ref miscSettings);
            ReadUsersXMLVersion1(rootNode["Users"], ref users);
            ReadNetworkParamsXMLVersion1(rootNode["Network"], ref networkSettings);
            ReadPreviousHostsXMLVersion1(rootNode["PreviousHosts"], ref previousHosts);
        }
        /// <summary>
        /// Both severities end the read, so no validation message is ignored.
        /// </summary>
        private void Settings_ValidationEventHandler(object sender, ValidationEventArgs e)
        {
            if (e.Severity == XmlSeverityType.Warning)
            {
                throw new ArgumentException("XML Validation Critical error: " + e.Message);
            }
            else if (e.Severity == XmlSeverityType.Error)
            {
                throw new ArgumentException("XML Validation Critical error: " + e.Message);
            }
        }

        /// <summary>
        /// Only BTDModelName, which the schema marks minOccurs 0, is checked for absence; when it
        /// is missing, the value already in miscSettings is kept. The schema requires the other
        /// elements, so they are read without checks.
        /// </summary>
        private void ReadMiscSettingsXMLVersion1(XmlNode miscSettingsNode, ref MiscSettings miscSettings)
        {
            if (miscSettingsNode["BTDModelName"] != null)
            {
                miscSettings.BTDModelName = miscSettingsNode["BTDModelName"].InnerText;
            }
            miscSettings.PopupOnFault = XmlConvert.ToBoolean(miscSettingsNode["PopupOnFault"].InnerText);
            miscSettings.StopAllMessages = XmlConvert.ToBoolean(miscSettingsNode["StopAllMessages"].InnerText);
            miscSettings.StopAllSMSMessages = XmlConvert.ToBoolean(miscSettingsNode["StopAllSMSMessages"].InnerText);
            miscSettings.StopAllEMailMessages = XmlConvert.ToBoolean(miscSettingsNode["StopAllEMailMessages"].InnerText);
            miscSettings.AutoStartProgram = XmlConvert.ToBoolean(miscSettingsNode["AutoStartEnabled"].InnerText);
            miscSettings.AutoStartMinimised = XmlConvert.ToBoolean(miscSettingsNode["AutoStartMinimised"].InnerText);
            miscSettings.LanguageName = miscSettingsNode["Language"].InnerText;
            miscSettings.MessageBTDLocation = miscSettingsNode["MessageBTDLocation"].InnerText;
            miscSettings.MessageExtraText = miscSettingsNode["MessageExtraText"].InnerText;
            miscSettings.TimeControlFrom = XmlConvert.ToTimeSpan(miscSettingsNode["TimeControlFrom"].InnerText);
            miscSettings.TimeControlUntil = XmlConvert.ToTimeSpan(miscSettingsNode["TimeControlUntil"].InnerText);
            miscSettings.SMSServiceProviderName = miscSettingsNode["SMSServiceProviderName"].InnerText;
        }

        private void ReadUsersXMLVersion1(XmlNode usersNode, ref List<User> users)
        {
            // Iterates by index so that the first child can be identified, and skips nodes that
            // are not User elements.
            for (int i = 0; i < usersNode.ChildNodes.Count; i++)
            {
                XmlNode node = usersNode.ChildNodes[i];
                if (node.Name != "User")
                {
                    continue;
                }
                // Convert.FromBase64String throws FormatException on non-Base64 text; the schema
                // types these fields only as strings, so that check happens here.
                User user = new User()
                {
                    UserName = node["UserName"].InnerText,
                    PasswordHash = Convert.FromBase64String(node["PasswordHash"].InnerText),
                    EncryptedEncryptionKey = Convert.FromBase64String(node["EncryptedKey"].InnerText)
                };
                // The first child must be the System user or the whole read fails. No user from
                // this file has been added yet, but the misc settings were already copied into the
                // caller's object.
                if (i == 0 && user.UserName != "System")
                {
                    throw new ArgumentException("Database missing system user");
                }
                users.Add(user);
            }
        }

        private void ReadNetworkParamsXMLVersion1(XmlNode networkNode, ref ClientNetworkSettings networkSettings)
        {
            // XmlConvert.ToInt32 throws on a value outside the Int32 range, even though the
            // schema's xs:integer accepts it.
            networkSettings._broadcastPort = XmlConvert.ToInt32(networkNode["BroadcastPort"].InnerText);
            networkSettings._connectionPort = XmlConvert.ToInt32(networkNode["ConnectionPort"].InnerText);
            networkSettings._specifyServerAddress = XmlConvert.ToBoolean(networkNode["SpecifyServerAddress"].InnerText);
            networkSettings._specifiedServerAddress = networkNode["SpecifiedServerAddress"].InnerText;
            networkSettings._networkUserName = networkNode["NetworkUserName"].InnerText;
            // The same XOR as on write restores the original hash text, provided the key bytes
            // match.
            networkSettings._networkPasswordHash = LocalHashDecrypt(networkNode["NetworkPasswordHash"].InnerText);
        }

        private void ReadPreviousHostsXMLVersion1(XmlNode previousHostsNode, ref List<GoodHost> previousHosts)
        {
            for (int i = 0; i < previousHostsNode.ChildNodes.Count; i++)
            {
                XmlNode node = previousHostsNode.ChildNodes[i];
                if (node.Name != "Host")
                {
                    continue;
                }
                BTD.Common.GoodHost goodHost = new BTD.Common.GoodHost()
                {
                    Name = node["Name"].InnerText,
                    BroadcastPort = XmlConvert.ToInt32(node["BroadcastPort"].InnerText),
                    ConnectionPort = XmlConvert.ToInt32(node["ConnectionPort"].InnerText),
                    SpecifyServerAddress = XmlConvert.ToBoolean(node["SpecifyServerAddress"].InnerText)
                };
                // An empty address after trimming means no fixed server address.
                string serverAdress = node["SpecifiedServerAddress"].InnerText.Trim();
                if (serverAdress != "")
                {
                    // A non-empty value that is not an IP literal drops the whole host entry
                    // without failing the read, so host names are not kept.
                    if (!IPAddress.TryParse(serverAdress, out IPAddress iPAddress))
                    {
                        continue;
                    }
                    // Stored as IPAddress's canonical text, e.g. " 0:0:0:0:0:0:0:1 " becomes
                    // "::1".
                    goodHost.SpecifiedServerAddress = iPAddress.ToString();
                }
                else
                {
                    goodHost.SpecifiedServerAddress = "";
                }
                goodHost.UserName = node["UserName"].InnerText;
                goodHost.PasswordHash = LocalHashDecrypt(node["PasswordHash"].InnerText);
                { previousHosts.Add(goodHost); }
            }
        }
        /// <summary>
        /// Builds the schema twice with the same generator: once to a .xsd file beside the settings
        /// file, and once into memory, where it is compiled. Only the in-memory copy is used for
        /// validation, but the file write still needs write access to the folder and throws if that
        /// fails.
        /// </summary>
        private XmlSchema GetSchema()
        {
            XmlSchemaSet schemaSet = new XmlSchemaSet();
            XmlSchema xmlSchema;
            using (XMLSchemaWriter schemaWriter = new XMLSchemaWriter(
                                        Path.Combine(_xMLFileFolderPath,
                                        Path.GetFileNameWithoutExtension(ClientXMLFileName) + ".xsd"),
                                        GetXmlWriterSettings(), bratevelNamespace))
            {
                GenerateXMLSchemaWrite(schemaWriter);
            }


            //we have a problem using the saved schema file due to access rights, so save it to memory

            using (MemoryStream ms = new MemoryStream())
            {
                using (XMLSchemaWriter schemaWriter = new XMLSchemaWriter(ms, GetXmlWriterSettings(), bratevelNamespace))
                {
                    GenerateXMLSchemaWrite(schemaWriter);
                }
                // GenerateXMLSchemaWrite closes the XmlWriter, but with default settings a writer
                // made by XmlWriter.Create leaves a supplied stream open, so the stream can be
                // rewound and read back.
                ms.Flush();
                ms.Position = 0;
                using (XmlReader reader = XmlReader.Create(ms))
                {
                    // Add parses and compiles the schema and throws if it is invalid; the returned
                    // schema is the one given to the validating reader.
                    xmlSchema = schemaSet.Add(bratevelNamespace, reader);
                }
            }
            return xmlSchema;
        }
        /// <summary>
        /// Uses the same two-space indentation as the settings file.
        /// </summary>
        private XmlWriterSettings GetXmlWriterSettings()
        {
            return new XmlWriterSettings()
            {
                Indent = true,
                IndentChars = "  "
            };
        }
        /// <summary>
        /// Start and end calls must stay paired. The root start opens element, complexType and
        /// sequence, and WriteRootComplexSequenceElementSchemaEnd closes them while adding the
        /// FileVersion attribute. Sections are generated in the order Write emits them.
        /// </summary>
        private void GenerateXMLSchemaWrite(XMLSchemaWriter writer)
        {
            writer.WriteXMLFileSchemaStart();
            writer.WriteXMLSchemaWriteFileVersionType();

            writer.WriteComplexSequenceElementSchemaStart(rootNodeName);
            {
                GenerateXMLSchemaWriteMiscSettings(writer);

                GenerateXMLSchemaWriteUsers(writer);

                GenerateXMLSchemaWriteNetworkParams(writer);

                GenerateXMLSchemaWritePreviousHosts(writer);
            }
            writer.WriteRootComplexSequenceElementSchemaEnd();

            writer.WriteXMLFileSchemaEnd();
            // Closing flushes the schema text to the file or stream before the caller uses it.
            writer.Close();
        }

        private void GenerateXMLSchemaWriteMiscSettings(XMLSchemaWriter writer)
        {
            //MiscSettings
            writer.WriteComplexSequenceElementSchemaStart("MiscSettings");
            // minOccurs 0 makes BTDModelName the only optional misc element, which matches the
            // null check in ReadMiscSettingsXMLVersion1.
            writer.WriteSimpleElementSchema("BTDModelName", "string", 0);
            writer.WriteSimpleElementSchema("PopupOnFault", "boolean");
            writer.WriteSimpleElementSchema("StopAllMessages", "boolean");
            writer.WriteSimpleElementSchema("StopAllSMSMessages", "boolean");
            writer.WriteSimpleElementSchema("StopAllEMailMessages", "boolean");
            writer.WriteSimpleElementSchema("AutoStartEnabled", "boolean");
            writer.WriteSimpleElementSchema("AutoStartMinimised", "boolean");
            writer.WriteSimpleElementSchema("Language", "string");
            writer.WriteSimpleElementSchema("MessageBTDLocation", "string");
            writer.WriteSimpleElementSchema("MessageExtraText", "string");
            // xs:duration matches the text that XmlConvert produces for TimeSpan.
            writer.WriteSimpleElementSchema("TimeControlFrom", "duration");
            writer.WriteSimpleElementSchema("TimeControlUntil", "duration");
            writer.WriteSimpleElementSchema("SMSServiceProviderName", "string");
            writer.WriteComplexSequenceElementSchemaEnd();
        }
        private void GenerateXMLSchemaWriteUsers(XMLSchemaWriter writer)
        {
            //Users
            writer.WriteComplexSequenceElementSchemaStart("Users");
            // A file needs at least two User entries to validate; with the System check on read,
            // this means System first plus at least one other user.
            writer.WriteComplexSequenceElementSchemaStart("User", "minOccurs", "2", "maxOccurs", "unbounded");
            writer.WriteSimpleElementSchema("UserName", "string");
            writer.WriteSimpleElementSchema("PasswordHash", "string");
            writer.WriteSimpleElementSchema("EncryptedKey", "string");
            writer.WriteComplexSequenceElementSchemaEnd();
            writer.WriteComplexSequenceElementSchemaEnd();
        }
        private void GenerateXMLSchemaWriteNetworkParams(XMLSchemaWriter writer)
        {
            //NetworkParams
            writer.WriteComplexSequenceElementSchemaStart("Network");
            writer.WriteSimpleElementSchema("BroadcastPort", "integer");
            writer.WriteSimpleElementSchema("ConnectionPort", "integer");
            writer.WriteSimpleElementSchema("SpecifyServerAddress", "boolean");
            writer.WriteSimpleElementSchema("SpecifiedServerAddress", "string");
            writer.WriteSimpleElementSchema("NetworkUserName", "string");
            writer.WriteSimpleElementSchema("NetworkPasswordHash", "string");
            writer.WriteComplexSequenceElementSchemaEnd();
        }
        private void GenerateXMLSchemaWritePreviousHosts(XMLSchemaWriter writer)
        {
            //Previous Hosts
            writer.WriteComplexSequenceElementSchemaStart("PreviousHosts");
            // minOccurs 0 allows an empty host list.
            writer.WriteComplexSequenceElementSchemaStart("Host", "minOccurs", "0", "maxOccurs", "unbounded");
            writer.WriteSimpleElementSchema("Name", "string");
            writer.WriteSimpleElementSchema("BroadcastPort", "integer");
            writer.WriteSimpleElementSchema("ConnectionPort", "integer");
            writer.WriteSimpleElementSchema("SpecifyServerAddress", "boolean");
            writer.WriteSimpleElementSchema("SpecifiedServerAddress", "string");
            writer.WriteSimpleElementSchema("UserName", "string");
            writer.WriteSimpleElementSchema("PasswordHash", "string");
            writer.WriteComplexSequenceElementSchemaEnd();
            writer.WriteComplexSequenceElementSchemaEnd();
        }

        /// <summary>
        /// XOR is its own inverse, so this method and LocalHashDecrypt perform the same steps. The
        /// key repeats by index modulo its length: with key {0x0F, 0xF0}, the bytes {0x01, 0x02,
        /// 0x03} become {0x0E, 0xF2, 0x0C}, and a second pass restores them. The input must be
        /// valid Base64.
        /// </summary>
        private string LocalHashEncrypt(string adminHash)
        {
            //for the version 1 xml file we will transform the raw hash data using byte transformation (xor)
            //with the hex bytes of the configuration etc server key.
            //before encoding the transformation to base64.
            //if the number of keybytes is zero, then return, as we will do nothing to the hash
            byte[] src = Convert.FromBase64String(adminHash);
            if (_keyBytes != null && _keyBytes.Length > 0)
            {
                for (int i=0;i<src.Length;i++)
                {
                    src[i] ^= _keyBytes[i % _keyBytes.Length];
                }
            }
            return Convert.ToBase64String(src);
        }

        /// <summary>
        /// The steps are identical to LocalHashEncrypt; only the direction of use differs.
        /// </summary>
        private string LocalHashDecrypt(string encryptedHash)
        {
            //for the version 1 xml file we will transform the raw hash data using byte transformation (xor)
            //with the hex bytes of the configuration etc server key.
            //before encoding the transformation to base64.
            //if the number of keybytes is zero, then return, as we will do nothing to the hash
            byte[] src = Convert.FromBase64String(encryptedHash);
            if (_keyBytes != null && _keyBytes.Length > 0)
            {
                for (int i = 0; i < src.Length; i++)
                {
                    src[i] ^= _keyBytes[i % _keyBytes.Length];
                }
            }
            return Convert.ToBase64String(src);
        }
    }
}
