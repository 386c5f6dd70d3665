/*
 * Finds the first element anywhere in the document with the given local name, ignoring namespace,
 * and returns its text, or an empty string if none exists.
 */
using System.Xml;
using System.Xml.XPath;

namespace lorreVik
{
    class ExXmlDocument : XmlDocument
    {
        public string getFirstVal(string nodeName)
        {
            XmlNode nd = SelectSingleNode("//*[local-name()='" + nodeName + "']");
            if (nd != null)
                return nd.InnerText;
            else
                return "";
        }
    }
}
