/*
 * Writes an XML Schema document through a wrapped XmlWriter, with one helper per schema construct.
 * Callers must begin with WriteXMLFileSchemaStart, which opens xs:schema and binds the xs prefix
 * that every later element and type reference depends on, and must finish with
 * WriteXMLFileSchemaEnd. Each complex-element start opens three nested elements that the matching
 * end call closes again, so starts and ends must pair exactly. The root variant of the end also
 * inserts the required FileVersion attribute.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Schema;

namespace BRATEVEL.XMLSettings
{
    public class XMLSchemaWriter : IDisposable
    {
        private bool _disposed;
        private const string _schemaNameSpace = "http://www.w3.org/2001/XMLSchema";
        private const string _schemaTypePrefix = "xs";
        /// <summary>
        /// Created by either constructor and owned by this object; Close and Dispose both act on
        /// it.
        /// </summary>
        XmlWriter _writer;
        private string _targetNamespace;
        /// <summary>
        /// The writer closes the caller's stream only if writerSettings sets CloseOutput, so with
        /// defaults the stream can be rewound and read after Close.
        /// </summary>
        public XMLSchemaWriter(Stream stream, XmlWriterSettings writerSettings, string targetNamespace)
        {
            _writer = XmlWriter.Create(stream, writerSettings);
            _targetNamespace = targetNamespace;
        }
        /// <summary>
        /// Creates or overwrites the file, and the handle is released when the writer is closed or
        /// disposed.
        /// </summary>
        public XMLSchemaWriter(string filePath, XmlWriterSettings writerSettings, string targetNamespace)
        {
            _writer = XmlWriter.Create(filePath, writerSettings);
            _targetNamespace = targetNamespace;
        }
        /// <summary>
        /// With a null ns, the prefix is looked up among the namespace declarations in scope, so
        /// "xs" resolves only inside the xs:schema element.
        /// </summary>
        public void WriteStartElement(string prefix, string localName, string ns)
        {
            _writer.WriteStartElement(prefix, localName, ns);
        }
        public void WriteEndElement()
        {
            _writer.WriteEndElement();
        }
        public void WriteAttributeString(string localName, string value)
        {
            _writer.WriteAttributeString(localName, value);
        }
        public void Flush()
        {
            _writer.Flush();
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// The flag makes every Dispose call after the first do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    _writer.Dispose();
                }
                _disposed = true;
            }
        }
        public void Close()
        {
            _writer.Close();
        }
        /// <summary>
        /// Declares FileVersionType as a string restricted to the single value 1.0, so a
        /// FileVersion attribute with any other text fails validation.
        /// </summary>
        public void WriteXMLSchemaWriteFileVersionType()
        {
            WriteStartElement(_schemaTypePrefix, "simpleType", null);
            WriteAttributeString("name", "FileVersionType");
            WriteStartElement(_schemaTypePrefix, "restriction", null);
            WriteAttributeString("base", "xs:" + "string");
            WriteStartElement(_schemaTypePrefix, "enumeration", null);
            WriteAttributeString("value", "1.0");
            WriteEndElement();
            WriteEndElement();
            WriteEndElement();
        }
        public void WriteSimpleElementSchema(string elementName, string elementType)
        {
            WriteStartElement(_schemaTypePrefix, "element", null);
            WriteAttributeString("name", elementName);
            WriteAttributeString("type", "xs:" + elementType);
            WriteEndElement();
        }
        /// <summary>
        /// Adds minOccurs, while maxOccurs keeps the schema default of one.
        /// </summary>
        public void WriteSimpleElementSchema(string elementName, string elementType, int minOccurs)
        {
            WriteStartElement(_schemaTypePrefix, "element", null);
            WriteAttributeString("name", elementName);
            WriteAttributeString("type", "xs:" + elementType);
            WriteAttributeString("minOccurs", XmlConvert.ToString(minOccurs));
            WriteEndElement();
        }
        public void WriteSimpleElementSchema(string elementName, string elementType, int minOccurs, int maxOccurs)
        {
            WriteStartElement(_schemaTypePrefix, "element", null);
            WriteAttributeString("name", elementName);
            WriteAttributeString("type", "xs:" + elementType);
            WriteAttributeString("minOccurs", XmlConvert.ToString(minOccurs));
            WriteAttributeString("maxOccurs", XmlConvert.ToString(maxOccurs));
            WriteEndElement();
        }
        /// <summary>
        /// The bool is written as lowercase true or false, so this suits xs:boolean elements.
        /// </summary>
        public void WriteSimpleElementSchemaDefault(string elementName, string elementType, bool defaultValue)
        {
            WriteStartElement(_schemaTypePrefix, "element", null);
            WriteAttributeString("name", elementName);
            WriteAttributeString("type", "xs:" + elementType);
            WriteAttributeString("default", XmlConvert.ToString(defaultValue));
            WriteEndElement();
        }
        /// <summary>
        /// The unprefixed type name resolves through the default namespace declared at the schema
        /// root, which is the target namespace that holds FileVersionType.
        /// </summary>
        public void WriteXMLSchemaWriteFileVersion()
        {
            //write the file version
            WriteStartElement(_schemaTypePrefix, "attribute", null);
            WriteAttributeString("name", "FileVersion");
            WriteAttributeString("type", "FileVersionType");
            WriteAttributeString("use", "required");
            WriteEndElement();
        }
        /// <summary>
        /// Attributes come as name/value pairs, and an odd trailing entry is ignored, e.g. five
        /// entries give two attributes. The method leaves element, complexType and sequence open.
        /// </summary>
        public void WriteComplexSequenceElementSchemaStart(string nameAttribute, string[] attributeNameValuePairs)
        {
            WriteStartElement(_schemaTypePrefix, "element", null);
            WriteAttributeString("name", nameAttribute);
            for (int i = 0; i < attributeNameValuePairs.Length / 2; i++)
            {
                WriteAttributeString(attributeNameValuePairs[i * 2], attributeNameValuePairs[i * 2 + 1]);
            }
            WriteStartElement(_schemaTypePrefix, "complexType", null);
            WriteStartElement(_schemaTypePrefix, "sequence", null);
        }
        public void WriteComplexSequenceElementSchemaStart(string nameAttribute)
        {
            WriteComplexSequenceElementSchemaStart(nameAttribute, new string[] { });
        }
        public void WriteComplexSequenceElementSchemaStart(string nameAttribute, string Attribute1Name, string Attribute1Value)
        {
            WriteComplexSequenceElementSchemaStart(nameAttribute, new string[] { Attribute1Name, Attribute1Value });
        }
        public void WriteComplexSequenceElementSchemaStart(string nameAttribute,
            string Attribute1Name, string Attribute1Value,
            string Attribute2Name, string Attribute2Value)
        {
            WriteComplexSequenceElementSchemaStart(nameAttribute, new string[] { Attribute1Name, Attribute1Value, Attribute2Name, Attribute2Value });
        }
        /// <summary>
        /// Closes the sequence first, because attribute declarations follow the sequence inside
        /// complexType; then closes complexType and element.
        /// </summary>
        public void WriteRootComplexSequenceElementSchemaEnd()
        {
            //if it is the root element then add the file version also.
            WriteEndElement();
            WriteXMLSchemaWriteFileVersion();
            WriteEndElement();
            WriteEndElement();
        }
        /// <summary>
        /// Closes the sequence, complexType and element that the start call opened.
        /// </summary>
        public void WriteComplexSequenceElementSchemaEnd()
        {
            WriteEndElement();
            WriteEndElement();
            WriteEndElement();
        }
        public void WriteXMLFileSchemaStart()
        {
            // Only this element passes the schema namespace, which binds the xs prefix for all
            // later calls.
            WriteStartElement(_schemaTypePrefix, "schema", _schemaNameSpace);
            WriteAttributeString("attributeFormDefault", "unqualified");
            WriteAttributeString("elementFormDefault", "qualified");
            WriteAttributeString("targetNamespace", _targetNamespace);
            // A default namespace equal to the target namespace lets unprefixed type references
            // such as FileVersionType resolve to types declared in this schema.
            WriteAttributeString("xmlns", _targetNamespace);
        }
        public void WriteXMLFileSchemaEnd()
        {
            WriteEndElement();
        }
    }
}
