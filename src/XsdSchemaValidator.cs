/*
 * Validates XML documents against XSD files in a folder, one Object element at a time, and records
 * the problems in two static fields. The filename overload loads the file and passes the document
 * to the XmlDocument overload. That overload requires a non-empty SoftVersion element, then
 * validates each Object's content as its own document against the schema named by the Object's
 * first child. Schema events flow through xmlValidationEventHandler into validationResult and
 * validationErrors. All callers share these fields and each validate call resets them, so read
 * them right after it returns.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.IO;
using System.Collections.Generic;
using System.Windows.Forms;

namespace lorreVik
{
    public static class XsdSchemaValidator
    {
        /// <summary>
        /// One reported problem: uri holds the backslash-joined element path, nodeName holds its
        /// last segment, and line and pos are counted within the Object fragment.
        /// </summary>
        public class ValidationError
        {
            public string description;
            public string uri;
            public string nodeName;
            public int line;
            public int pos;

            public ValidationError(string description, string uri, string nodeName, int line, int pos)
            {
                this.description = description;
                this.uri = uri;
                this.nodeName = nodeName;
                this.line = line;
                this.pos = pos;
            }
        }

        /// <summary>
        /// Human-readable log of every problem from the latest validate call, one per line.
        /// </summary>
        public static string validationResult;
        public static List<ValidationError> validationErrors = new List<ValidationError>();
        public static bool validate(string filename, string xsdPath, bool firstError = true)
        {
            XmlDocument xmldoc;

            // A missing file returns false with validationResult left empty, while a load failure
            // stores the exception message.
            validationResult = string.Empty;

            // check that file is present
            if (!File.Exists(filename))
                return false;

            //Load and validate this lot
            xmldoc = new XmlDocument();
            // With no resolver, external references such as DTDs are not fetched while loading.
            xmldoc.XmlResolver = null;

            try
            {
                xmldoc.Load(filename);
            }
            catch (Exception ex)
            {
                validationResult = ex.Message;
                return false;
            }

            return validate(xmldoc, xsdPath, firstError);
        }

        /// <summary>
        /// Returns true only when SoftVersion is present, xsdPath is a directory, every Object has
        /// a schema file and no errors were recorded. With firstError set, it stops after the first
        /// Object that produces errors; otherwise errors from all Objects accumulate.
        /// </summary>
        public static bool validate(XmlDocument xmldoc, string xsdPath, bool firstError = true)
        {
            validationResult = string.Empty;
            validationErrors.Clear();
            XmlNode nd = xmldoc.SelectSingleNode("//*[local-name()='SoftVersion']");
            string softVersion = nd == null ? "" : nd.InnerText;

            if (softVersion != "")
            {
                if (Directory.Exists(xsdPath))
                {
                    string objectName;
                    ValidationEventHandler valHandler = xmlValidationEventHandler;

                    foreach (XmlNode objNd in xmldoc.SelectNodes("//*[local-name()='Object']"))
                    {
                        // The first child of each Object element names the schema file; any prefix
                        // before ":" is dropped, so "ns:Order" reads Order.xsd. An empty Object names
                        // none and finds no schema.
                        objectName = objNd.FirstChild == null ? "" : objNd.FirstChild.Name;
                        if (objectName.IndexOf(":") > 0)
                            objectName = objectName.Substring(objectName.IndexOf(":") + 1);
                        if (File.Exists(Path.Combine(xsdPath, objectName + ".xsd")))
                        {
                            XmlSchema schema;
                            using (XmlTextReader schemaReader = new XmlTextReader(Path.Combine(xsdPath, objectName + ".xsd")))
                                schema = XmlSchema.Read(schemaReader, null);
                            XmlDocument objXmlDoc = new XmlDocument();
                            objXmlDoc.Schemas.Add(schema);
                            // Error line numbers count from the start of this fragment, not from
                            // the enclosing file.
                            objXmlDoc.LoadXml(objNd.InnerXml);
                            objXmlDoc.Validate(valHandler);
                            // A root in a namespace that the schema does not declare raises no event,
                            // so it is reported here.
                            if (objXmlDoc.DocumentElement.SchemaInfo.Validity == XmlSchemaValidity.NotKnown)
                            {
                                string notDeclared = string.Format("The '{0}' element in namespace '{1}' is not declared in {2}.xsd.",
                                    objXmlDoc.DocumentElement.LocalName, objXmlDoc.DocumentElement.NamespaceURI, objectName);
                                validationResult += notDeclared + "\r\n";
                                validationErrors.Add(new ValidationError(notDeclared, objXmlDoc.DocumentElement.Name, objXmlDoc.DocumentElement.Name, 1, 1));
                            }
                            if (validationErrors.Count > 0 && firstError) { return false; }
                        }
                        else
                        {
                            // A missing schema overwrites any accumulated validationResult text
                            // and ends the check even when firstError is false.
                            validationResult = string.Format("XSD schema for {0} not found", objectName);
                            return false;
                        }
                    }
                    return validationErrors.Count <= 0;
                }
                else
                    validationResult = string.Format("XSD path for {0} not found", softVersion);
            }
            else
                validationResult = "SoftKind not found";
            return false;
        }

        /// <summary>
        /// Warnings are recorded the same way as errors, so a warning alone also makes validate
        /// return false.
        /// </summary>
        static void xmlValidationEventHandler(Object sender,
                                                    ValidationEventArgs args)
        {
            string nodeName = string.Empty;
            if (args.Severity == XmlSeverityType.Error || args.Severity == XmlSeverityType.Warning)
            {
                nodeName = buildQualifiedElementName(args.Exception as XmlSchemaValidationException);
            }

            validationResult += args.Message;
            validationResult += (nodeName == string.Empty) ? "" : " Node: " + nodeName;
            validationResult += "\r\n";
            // Keeps the text after the last backslash; for an empty path LastIndexOf gives -1, so
            // the result is also empty.
            string textNodeName = nodeName.Substring(nodeName.LastIndexOf("\\") + 1);
            validationErrors.Add(new ValidationError(args.Message, nodeName, textNodeName, args.Exception.LineNumber, args.Exception.LinePosition));
        }

        /// <summary>
        /// Climbs from the failing node through its ancestors, skipping the document node, whose
        /// parent is null, and joins the names root first. A failure at Line under Order gives
        /// "Order\Line".
        /// </summary>
        static string buildQualifiedElementName(XmlSchemaValidationException exception)
        {
            List<string> nodes = new List<string>();

            var element = exception.SourceObject as XmlNode;
            nodes.Add(element.Name);
            while (element.ParentNode != null)
            {
                element = element.ParentNode;
                if (element.ParentNode != null)
                {
                    nodes.Add(element.Name);
                }
            }
            nodes.Reverse();
            return string.Join("\\", nodes.ToArray());
        }
    }
}
