/*
 * Reads an incoming XML message into public fields, then builds reply messages from XML templates
 * using those fields and saves them to disk. LoadEdMessageFromFile has to run first: it sets the
 * envelope, sender, customs code, version and document IDs that XMLPrepareHeaderBodyAndSave writes
 * into the header and body of each reply. XPath prefixes come from two template files. The header
 * file is shared, and the body file is chosen by the message's version folder. ValidateMe checks
 * the loaded file against the XSD folder for that version and leaves its text in validateError.
 * IsFindBugInDo matches the configured rules against a document and leaves its text in errorList;
 * both texts are later copied into result and reject replies.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml;
using System.Collections;
using System.IO;
using System.Media;
using System.Xml.XPath;
using System.Data.SQLite;
using System.Globalization;

namespace lorreVik
{
    /// <summary>
    /// All state is held in public fields of one instance. Each load overwrites only the fields its
    /// message type reads, so a reply can carry values left over from an earlier load on the same
    /// object.
    /// </summary>
    class Message
    {
        /// <summary>
        /// Read from MessageType on load. It selects which extra fields the load switch reads.
        /// </summary>
        public string messageType;
        /// <summary>
        /// Holds SenderInformation with its fixed address prefix removed. The reply puts the prefix
        /// back when it writes ReceiverInformation.
        /// </summary>
        public string userName;
        public string userID;
        /// <summary>
        /// Holds SoftVersion with '/' replaced by '-'. It names the version folders under Template
        /// and xsd, and FormatMore compares it in the form "a.b.c-d.e.f".
        /// </summary>
        public string versionFormat;
        public string customsCode;
        /// <summary>
        /// The loaded envelope's ID, which a reply writes into its InitialEnvelopeID when the
        /// template has one.
        /// </summary>
        public string envelopeID;
        public string initialEnvelopeId;
        public string organizationName;

        /// <summary>
        /// Holds the loaded ProccessID, or a new GUID for the message types that start or may lack
        /// a procedure. Replies write it into ProccessID, ProcedureID or CloseProcedureID.
        /// </summary>
        public string newProcedureId;
        /// <summary>
        /// The loaded DocumentID, which replies write into RefDocumentID.
        /// </summary>
        public string documentID;
        public string xmlFileName;
        public string ownerName;
        /// <summary>
        /// Path of the report file whose OrganizationName, Goods, dates and certificate the
        /// CMN.13035 and CMN.13014 replies copy. The load never sets it, so it must be assigned
        /// before those replies are built.
        /// </summary>
        public string mainXMLFileName;
        public string containerID;
        public string OrganizationNameTmp;
        /// <summary>
        /// Copied into the FormReport element of the CMN.13010 family of replies; nothing in this
        /// class sets it.
        /// </summary>
        public string FormReport;
        public int currentUser;
        /// <summary>
        /// The three DO3 values are stored as raw strings. The CMN.13013 reply parses the two dates
        /// with DateTime.Parse, so they must come from an ED.110020, DO3 or TREB load.
        /// </summary>
        public string do3Licence;
        public string do3StartDate;
        public string do3EndDate;

        /// <summary>
        /// File names only; the header and body namespace loaders join them to the Template folder
        /// under the application start-up path.
        /// </summary>
        private string isF_HeaderNameSpace = "msg_head_ns.xml";
        private string isF_BodyNameSpace = "msg_body_ns.xml";

        public ArrayList ialRequestDoc = new ArrayList();
        public ArrayList ialErrorList = new ArrayList();
        /// <summary>
        /// Set by ValidateMe when validation fails and written into ResultDescription of the
        /// CMN.00001 replies.
        /// </summary>
        public string validateError;
        /// <summary>
        /// Rebuilt by IsFindBugInDo as one "-description;" line per matching rule. The reject
        /// replies copy it into RejectReason.
        /// </summary>
        public string errorList;

        // ============================================================
        public string newEnvelopeID;
        /// <summary>
        /// A fresh GUID per built reply, written into the reply's own DocumentID.
        /// </summary>
        public string newDocumentID;
        public DateTime documentDate;
        /// <summary>
        /// Source of the DocError rules that IsFindBugInDo checks.
        /// </summary>
        public Config m_sGSettings;
        public Message(ref Config n_sGSettings)
        {
            // Only the reference is kept, so later changes to the caller's Config object are seen
            // here.
            m_sGSettings = n_sGSettings;
        }
        // ============================================================
        private bool LoadLastMessageFromDB(string nsProcedure, string nsInitEvelopeId)
        {
            return true;
        }
        // ============================================================
        public string xml_full_file_name;
        // ============================================================
        public bool LoadEdMessageFromFile(string nXMLfName)
        {
            // The path is stored before loading, so ValidateMe checks this file even if the load
            // below returns false.
            xml_full_file_name = nXMLfName;
            ExXmlDocument xDoc = new ExXmlDocument();

            try
            {
                xDoc.Load(xml_full_file_name);
            }
            catch (Exception)
            {
                // Nothing has been read yet, so every field keeps its value from any earlier load.
                return false;
            }

            XmlNamespaceManager nsMngr = new XmlNamespaceManager(xDoc.NameTable);
            // Without the header namespace template the load stops before any field is read.
            if (!LoadHeaderNameSpace(ref nsMngr))
                return false;

            envelopeID = xDoc.getFirstVal("EnvelopeID");
            initialEnvelopeId = xDoc.getFirstVal("InitialEnvelopeID");
            customsCode = xDoc.getFirstVal("CustomsCode");
            versionFormat = xDoc.getFirstVal("SoftVersion");
            // For example, "5.0.0/3.0.0" becomes "5.0.0-3.0.0", the form tested below and used as
            // a folder name.
            versionFormat = versionFormat.Replace("/", "-");

            // A version with no body namespace file under Template fails the load, although the
            // header fields above are already stored.
            if (!LoadBodyNameSpace(ref nsMngr, versionFormat))
                return false;

            userName = xDoc.getFirstVal("SenderInformation");
            messageType = xDoc.getFirstVal("MessageType");
            userID = xDoc.getFirstVal("ParticipantID");
            userName = userName.Replace("smtp://eps.customs.ru/", "");
            // Replies refer to the document of this message, not to one read before it.
            containerID = documentID = xDoc.getFirstVal("DocumentID");
            
            // Types not listed here read no procedure ID, so newProcedureId keeps whatever an
            // earlier load on this instance left.
            switch (this.messageType)
            {
                 case "ED.11001":
                            // ED.11001 opens a procedure, so it gets a new GUID instead of reading
                            // ProccessID. The ED.11002 reply later returns that GUID.
                            newProcedureId = System.Guid.NewGuid().ToString();
                            // Messages of version 5.0.0-3.0.0 skip OrganizationName;
                            // organizationName then keeps its previous value.
                            if (versionFormat != "5.0.0-3.0.0")
                                organizationName = xDoc.getFirstVal("OrganizationName");
                            documentID = xDoc.getFirstVal("DocumentID");

                    break;
                // These types only continue an existing procedure, so only its ID is kept.
                case "CMN.13036":
                case "CMN.13037":
                case "CMN.13038":
                case "CMN.13006":
                case "CMN.00004":
                    newProcedureId = xDoc.getFirstVal("ProccessID");

                    break;
                case "CMN.13020":
                    newProcedureId = xDoc.getFirstVal("ProccessID");
                    containerID = xDoc.getFirstVal("DocumentID");
                    // An empty ActDate falls back to the current time. A non-empty value that the
                    // current culture cannot parse throws a FormatException out of this method.
                    documentDate = xDoc.getFirstVal("ActDate") != "" ? DateTime.Parse(xDoc.getFirstVal("ActDate")) : DateTime.Now;
                    break;
                case "CMN.13009":
                    newProcedureId = xDoc.getFirstVal("ProccessID");
                    containerID = xDoc.getFirstVal("DocumentID");
                    documentDate = xDoc.getFirstVal("ReportDate") != "" ? DateTime.Parse(xDoc.getFirstVal("ReportDate")) : DateTime.Now;
                    // Surname and name are joined with one space; if both are empty the result is
                    // a single space.
                    ownerName = xDoc.getFirstVal("PersonSurname") + " " + xDoc.getFirstVal("PersonName");
                    break;
                case "CMN.13023":
                    newProcedureId = xDoc.getFirstVal("ProccessID");
                    documentID = xDoc.getFirstVal("DocumentID");

                    break;
                case "CMN.13024":
                    newProcedureId = xDoc.getFirstVal("ProccessID");
                    documentID = xDoc.getFirstVal("DocumentID");

                    break;
                case "CMN.13011":
                    newProcedureId = xDoc.getFirstVal("ProccessID");
                    OrganizationNameTmp = xDoc.getFirstVal("OrganizationName"); 
                    // A missing ProccessID starts a new procedure with a fresh GUID.
                    if (newProcedureId == "")
                        newProcedureId = System.Guid.NewGuid().ToString();
                    documentDate = xDoc.getFirstVal("ReportDate") != "" ? DateTime.Parse(xDoc.getFirstVal("ReportDate")) : DateTime.Now;
                    ownerName = xDoc.getFirstVal("PersonSurname") + " " + xDoc.getFirstVal("PersonName");
                    break;
                case "ED.110020":
                case "DO3":
                case "TREB":
                    // The dates are kept unparsed here; a malformed value only fails later, when a
                    // CMN.13013 reply is built.
                    do3StartDate = xDoc.getFirstVal("DateBegin");
                    do3EndDate = xDoc.getFirstVal("DateEnd");
                    do3Licence = xDoc.getFirstVal("Licence");
                    newProcedureId = xDoc.getFirstVal("ProccessID");
                    if (newProcedureId == "")
                        newProcedureId = System.Guid.NewGuid().ToString();
                    break;
                
                case "CMN.13012":
                    newProcedureId = xDoc.getFirstVal("ProccessID");
                    break;
                default:
                    break;
            }

            
            return true;
        }
        // =====================================================================
        public void XMLPrepareHeaderBodyAndSave(string nsSourceFile, string nsDistinationFile, string nsMSGType, int niMsgNumb)
        {
            // ==========
            this.newEnvelopeID = System.Guid.NewGuid().ToString();
            // Both IDs are regenerated on every call, so two replies built from one loaded message
            // do not share an envelope or document ID.
            this.newDocumentID = System.Guid.NewGuid().ToString();
            // ==========

            XmlDocument xDoc = new XmlDocument();
            // Unlike the load, errors while reading the template are not caught and propagate to
            // the caller.
            xDoc.Load(nsSourceFile);
            XmlNamespaceManager nsMngr = new XmlNamespaceManager(xDoc.NameTable);

            // A missing header namespace template returns without writing the destination file.
            if (!LoadHeaderNameSpace(ref nsMngr))
                return;

            // These header paths are required. A template without one of them makes
            // SelectSingleNode return null and the assignment throws a NullReferenceException.
            xDoc.SelectSingleNode("//m1:Envelope/m1:Header/roi:RoutingInf/roi:EnvelopeID", nsMngr).InnerText = newEnvelopeID;

            // InitialEnvelopeID is optional in a template; when present it links the reply to the
            // loaded envelope.
            if (xDoc.SelectSingleNode("//m1:Envelope/m1:Header/roi:RoutingInf/roi:InitialEnvelopeID", nsMngr) != null)
            {
                xDoc.SelectSingleNode("//m1:Envelope/m1:Header/roi:RoutingInf/roi:InitialEnvelopeID", nsMngr).InnerText = envelopeID;
            }

            //<roi:ReceiverInformation></roi:ReceiverInformation>
            xDoc.SelectSingleNode("//m1:Envelope/m1:Header/roi:RoutingInf/roi:ReceiverInformation", nsMngr).InnerText = "smtp://eps.customs.ru/" + userName;
            //<roi:PreparationDateTime></roi:PreparationDateTime>
            xDoc.SelectSingleNode("//m1:Envelope/m1:Header/roi:RoutingInf/roi:PreparationDateTime", nsMngr).InnerText = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz");      //     Внутреннее содержание элемента********* 
            //<m2:ParticipantID></m2:ParticipantID>
            xDoc.SelectSingleNode("//m1:Envelope/m1:Header/m2:EDHeader/m2:ParticipantID", nsMngr).InnerText = userID;

            // A local-name() match finds the element whatever its prefix. When several exist, only
            // the first in document order changes, which also holds for each lookup of this kind
            // below.
            if (xDoc.SelectSingleNode("//*[local-name()='ProccessID']") != null)
            {
                xDoc.SelectSingleNode("//*[local-name()='ProccessID']").InnerText = newProcedureId;
            }

            // Every reply's template must contain a CustomsCode element; the reply types that need
            // more than the header fill their own below.
            xDoc.SelectSingleNode("//*[local-name()='CustomsCode']").InnerText = customsCode;

            // ============
            if (!LoadBodyNameSpace(ref nsMngr, versionFormat))
                return;

            // =============

            switch (nsMSGType)
            {
                // The result code is fixed. The description is whatever validateError holds, so
                // ValidateMe should run before this reply is built.
                case "CMN.00001":
                case "CMN.00001P":
                    xDoc.SelectSingleNode("//*[local-name()='DocumentID']").InnerText = newDocumentID;
                    xDoc.SelectSingleNode("//*[local-name()='RefDocumentID']").InnerText = documentID;
                    xDoc.SelectSingleNode("//*[local-name()='CreateDate']").InnerText = DateTime.Now.ToString("yyyy-MM-dd");
                    // Two RefDocumentID elements exist here. The local-name lookup above fills
                    // only the first, and this prefixed path fills the one under Response.
                    xDoc.SelectSingleNode("//m1:Envelope/m1:Body/m4:Signature/m4:Object/m6result:Result/m6result:Response/m6result:RefDocumentID", nsMngr).InnerText = documentID;

                    xDoc.SelectSingleNode("//*[local-name()='ResultCode']").InnerText = "01.00000.00";
                    xDoc.SelectSingleNode("//*[local-name()='ResultDescription']").InnerText = validateError;

                    break;

                case "CMN.00004":
                case "CMN.00002":
                case "CMN.00002_np":
                case "CMN.00004_np":
                    // Full prefixed paths tell apart the DocumentID and RefDocumentID directly
                    // under Result from the one under Response.
                    xDoc.SelectSingleNode("//m1:Envelope/m1:Body/m4:Signature/m4:Object/m6result:Result/cat_ru:DocumentID", nsMngr).InnerText = newDocumentID;
                    xDoc.SelectSingleNode("//m1:Envelope/m1:Body/m4:Signature/m4:Object/m6result:Result/cat_ru:RefDocumentID", nsMngr).InnerText = documentID;
                    xDoc.SelectSingleNode("//m1:Envelope/m1:Body/m4:Signature/m4:Object/m6result:Result/m6result:Response/m6result:RefDocumentID", nsMngr).InnerText = documentID;

                    break;
                case "CMN.13010_DO3":
                case "CMN.130100":
                case "CMN.13010":
                case "CMN.13010_CN":
                    xDoc.SelectSingleNode("//*[local-name()='DocumentID']").InnerText = newDocumentID;
                    xDoc.SelectSingleNode("//*[local-name()='RefDocumentID']").InnerText = documentID;
                    xDoc.SelectSingleNode("//*[local-name()='RegDate']").InnerText = DateTime.Now.ToString("yyyy-MM-dd");
                    xDoc.SelectSingleNode("//*[local-name()='RegTime']").InnerText = DateTime.Now.ToString("HH:mm:ss");
                    xDoc.SelectSingleNode("//*[local-name()='FormReport']").InnerText = this.FormReport;
                    xDoc.SelectSingleNode("//*[local-name()='CustomsCode']").InnerText = customsCode;
                    xDoc.SelectSingleNode("//*[local-name()='RegistrationDate']").InnerText = DateTime.Now.ToString("yyyy-MM-dd");

                    // The registration number is the message counter offset by one million, for
                    // example 42 becomes "1000042". It stays seven digits while niMsgNumb is below
                    // 9,000,000.
                    int number = 1000000 + niMsgNumb;
                    xDoc.SelectSingleNode("//*[local-name()='GTDNumber']").InnerText = number.ToString();
                    if (nsMSGType == "CMN.13010_CN")
                    {
                        // The keeping limit is set only when the template has a
                        // DO1GoodKeepingLimit element. AddMonths clamps to the month's last day,
                        // so a reply built on 31 October gets the end of February.
                        if (xDoc.SelectSingleNode("//*[local-name()='DO1GoodKeepingLimit']") != null)
                        {
                            xDoc.SelectSingleNode("//*[local-name()='KeepingLimitDate']").InnerText = (DateTime.Now.AddMonths(4)).ToString("yyyy-MM-dd");
                        }
                    }
                    break;
                case "CMN.13039":
                    xDoc.SelectSingleNode("//*[local-name()='DocumentID']").InnerText = newDocumentID;
                    xDoc.SelectSingleNode("//*[local-name()='RefDocumentID']").InnerText = documentID;
                    break;
                case "CMN.13025":
                    xDoc.SelectSingleNode("//*[local-name()='DocumentID']").InnerText = newDocumentID;
                    xDoc.SelectSingleNode("//*[local-name()='RefDocumentID']").InnerText = documentID;

                    xDoc.SelectSingleNode("//*[local-name()='DecisionDate']").InnerText = DateTime.Now.ToString("yyyy-MM-dd");
                    // These reject and decision templates hold the customs code in an element
                    // named Code as well as CustomsCode.
                    xDoc.SelectSingleNode("//*[local-name()='Code']").InnerText = customsCode;

                    break;
                // ED.13004 is a new request, not an answer, so it gets no RefDocumentID.
                case "ED.13004":
                    xDoc.SelectSingleNode("//*[local-name()='DocumentID']").InnerText = newDocumentID;
                    xDoc.SelectSingleNode("//*[local-name()='ReqDate']").InnerText = DateTime.Now.ToString("yyyy-MM-dd");
                    xDoc.SelectSingleNode("//*[local-name()='IssueDate']").InnerText = DateTime.Now.ToString("yyyy-MM-dd");
                    xDoc.SelectSingleNode("//*[local-name()='DateDirection']").InnerText = DateTime.Now.ToString("yyyy-MM-dd");

                    break;
                case "CMN.13040":
                case "CMN.13022":
                case "CMN.13019":
                case "CMN.13019_np":
                    xDoc.SelectSingleNode("//*[local-name()='DocumentID']").InnerText = newDocumentID;
                    xDoc.SelectSingleNode("//*[local-name()='RefDocumentID']").InnerText = documentID;
                    xDoc.SelectSingleNode("//*[local-name()='RejectDate']").InnerText = DateTime.Now.ToString("yyyy-MM-dd");
                    xDoc.SelectSingleNode("//*[local-name()='RejectTime']").InnerText = DateTime.Now.ToString("HH:mm:ss");
                    xDoc.SelectSingleNode("//*[local-name()='ReqDate']").InnerText = DateTime.Now.ToString("yyyy-MM-dd");
                    xDoc.SelectSingleNode("//*[local-name()='Code']").InnerText = customsCode;

                    number = 1000000 + niMsgNumb;
                    xDoc.SelectSingleNode("//*[local-name()='RejectNumber']").InnerText = number.ToString();
                    // For example, customs code C and niMsgNumb 5 give "C//" + the current
                    // yyyyMMdd + "//1000005". The reject number uses the same 1000005.
                    xDoc.SelectSingleNode("//*[local-name()='ReqNumber']").InnerText = customsCode 
                        + "//" + DateTime.Now.ToString("yyyyMMdd") 
                        + "//" + number.ToString();
                    // RejectReason is replaced only when IsFindBugInDo found something; an empty
                    // list leaves the template's own text.
                    if (this.errorList != "")
                    {
                        xDoc.SelectSingleNode("//*[local-name()='RejectReason']").InnerText = errorList;
                    }
                    break;

                case "CMN.13021_CN":
                case "CMN.13021":
                    xDoc.SelectSingleNode("//*[local-name()='DocumentID']").InnerText = newDocumentID;
                    xDoc.SelectSingleNode("//*[local-name()='RefDocumentID']").InnerText = documentID;
                    xDoc.SelectSingleNode("//*[local-name()='SendDate']").InnerText = DateTime.Now.ToString("yyyy-MM-dd");
                    xDoc.SelectSingleNode("//*[local-name()='SendTime']").InnerText = DateTime.Now.ToString("HH:mm:ss");
                    xDoc.SelectSingleNode("//*[local-name()='Code']").InnerText = customsCode;

                    xDoc.SelectSingleNode("//*[local-name()='CustomsCode']").InnerText = customsCode;
                    xDoc.SelectSingleNode("//*[local-name()='RegistrationDate']").InnerText = DateTime.Now.ToString("yyyy-MM-dd");

                    /* ++++++++++++++++++++++ Установка поля GTDNumber */
                    xDoc.SelectSingleNode("//*[local-name()='GTDNumber']").InnerText = (3000000 + niMsgNumb).ToString();
                    /* ---------------------- Установка поля GTDNumber */

                    if (nsMSGType == "CMN.13021_CN")
                    {
                        // Unlike CMN.13010_CN, the existence test here is on KeepingLimitDate
                        // itself.
                        if (xDoc.SelectSingleNode("//*[local-name()='KeepingLimitDate']") != null)
                        {
                            xDoc.SelectSingleNode("//*[local-name()='KeepingLimitDate']").InnerText = (DateTime.Now.AddMonths(4)).ToString("yyyy-MM-dd");
                        }
                    }
                    break;

                case "ED.11002":
                    xDoc.SelectSingleNode("//*[local-name()='DocumentID']").InnerText = newDocumentID;
                    xDoc.SelectSingleNode("//*[local-name()='RefDocumentID']").InnerText = documentID;
                    // Returns the procedure ID that an ED.11001 load generated, or whatever
                    // newProcedureId holds from the latest load.
                    xDoc.SelectSingleNode("//*[local-name()='ProcedureID']").InnerText = newProcedureId;

                    break;

                case "CMN.13035":
                    xDoc.SelectSingleNode("//*[local-name()='DocumentID']").InnerText = newDocumentID;
                    // The date and time come from two separate DateTime.Now calls, so they can
                    // fall on different days around midnight.
                    xDoc.SelectSingleNode("//*[local-name()='InspectionDateTime']").InnerText = DateTime.Now.ToString("yyyy-MM-dd") + "T" + DateTime.Now.ToString("HH:mm:ss");

                    XmlDocument mainReport = new XmlDocument();
                    mainReport.Load(this.mainXMLFileName);
                    // Index [1] takes the report's second OrganizationName element; a report with
                    // fewer than two throws here.
                    xDoc.SelectSingleNode("//*[local-name()='OrganizationName']").InnerText = mainReport.SelectNodes("//*[local-name()='OrganizationName']")[1].InnerText;
                    string sGoods = "";
                    XmlNodeList goods = mainReport.SelectNodes("//*[local-name()='Goods']");
                    int i = 0, j;
                    // Each Goods element of the report becomes one Good, numbered from 1 by i. The
                    // markup is built as text, so every prefix used must be declared in the
                    // template for the reparse below to succeed.
                    for (j = 0; j < goods.Count; j++)
                    {
                        i++;
                        sGoods += "<wh_ai:Good>";
                        int goodStart = sGoods.Length;
                        try
                        {
                            sGoods += "<catWH_ru:GoodsNumber>" + i.ToString() + "</catWH_ru:GoodsNumber>";
                            sGoods += "<catWH_ru:GoodsTNVEDCode>" + goods[j].SelectSingleNode(".//*[local-name()='GoodsTNVEDCode']").InnerText + "</catWH_ru:GoodsTNVEDCode>";
                            sGoods += "<catWH_ru:InvoiceCost>" + goods[j].SelectSingleNode(".//*[local-name()='InvoiceCost']").InnerText + "</catWH_ru:InvoiceCost>";
                            sGoods += "<catWH_ru:CurrencyCode>" + goods[j].SelectSingleNode(".//*[local-name()='CurrencyCode']").InnerText + "</catWH_ru:CurrencyCode>";
                            // InnerXml copies any child markup of the description; the other
                            // fields copy only text.
                            sGoods += "<catWH_ru:GoodsDescription>" + goods[j].SelectSingleNode(".//*[local-name()='GoodsDescription']").InnerXml + "</catWH_ru:GoodsDescription>";
                            sGoods += "<catWH_ru:BruttoVolQuant>";
                            sGoods += "<catWH_ru:GoodsQuantity>" + goods[j].SelectSingleNode(".//*[local-name()='GoodsQuantity']").InnerText + "</catWH_ru:GoodsQuantity>";
                            sGoods += "<catWH_ru:MeasureUnitQualifierName>КГ</catWH_ru:MeasureUnitQualifierName><catWH_ru:MeasureUnitQualifierCode>166</catWH_ru:MeasureUnitQualifierCode></catWH_ru:BruttoVolQuant>";
                            sGoods += "<wh_ai:DocBruttoWeight>600</wh_ai:DocBruttoWeight>";
                            sGoods += "<wh_ai:BillDocument>";
                            sGoods += "<cat_ru:PrDocumentName>" + goods[j].SelectSingleNode(".//*[local-name()='PrDocumentName']").InnerText + "</cat_ru:PrDocumentName>";
                            sGoods += "<cat_ru:PrDocumentNumber>" + goods[j].SelectSingleNode(".//*[local-name()='PrDocumentNumber']").InnerText + "</cat_ru:PrDocumentNumber>";
                            sGoods += "<cat_ru:PrDocumentDate>" + goods[j].SelectSingleNode(".//*[local-name()='PrDocumentDate']").InnerText + "</cat_ru:PrDocumentDate>";
                            sGoods += "<catWH_ru:PresentedDocumentModeCode>02013</catWH_ru:PresentedDocumentModeCode><catWH_ru:CustomNumber><cat_ru:CustomsCode>10607040</cat_ru:CustomsCode><cat_ru:RegistrationDate>2019-03-02</cat_ru:RegistrationDate><cat_ru:GTDNumber>0001234</cat_ru:GTDNumber><catWH_ru:WaybillNumPP>123</catWH_ru:WaybillNumPP></catWH_ru:CustomNumber>";
                            sGoods += "</wh_ai:BillDocument>";
                            sGoods += "<wh_ai:GoodsDamageFlag>true</wh_ai:GoodsDamageFlag><wh_ai:DamageDesc>Все сломано</wh_ai:DamageDesc><wh_ai:GoodsViolationFlag>1</wh_ai:GoodsViolationFlag>";
                        }

                        catch
                        {
                            // A good that lacks a field keeps none of its half-built elements.
                            sGoods = sGoods.Substring(0, goodStart);
                        }
                        // The closing tag is added even after a failure, so a Good with a missing
                        // field is still emitted, empty, and later goods keep their numbers.
                        sGoods += "</wh_ai:Good>";
                    }
                    // The placeholder is replaced as text in the serialized document, and the
                    // result is reparsed. It must appear in exactly this form, with an empty start
                    // and end tag pair, or the goods are not inserted.
                    xDoc.InnerXml = xDoc.InnerXml.Replace("<EMULATE_TEMPLATE_REQUEST></EMULATE_TEMPLATE_REQUEST>", sGoods);

                    try
                    {
                        // The certificate goes into the second child node of CertificateNumber.
                        // Any failure, such as a missing node in either document, is ignored and
                        // the template value stays.
                        xDoc.SelectSingleNode("//*[local-name()='CertificateNumber']").ChildNodes[1].InnerText = mainReport.SelectSingleNode("//*[local-name()='CertificateNumber']").InnerText;
                    }
                    catch
                    {
                    }

                    break;
                case "CMN.13014":
                    xDoc.SelectSingleNode("//*[local-name()='DocumentID']").InnerText = newDocumentID;
                    // The customs number fields are filled only when the template carries a
                    // RegisterNumber element.
                    if (xDoc.SelectSingleNode("//*[local-name()='RegisterNumber']") != null)
                    {
                        xDoc.SelectSingleNode("//*[local-name()='CustomsCode']").InnerText = customsCode;
                        xDoc.SelectSingleNode("//*[local-name()='RegistrationDate']").InnerText = DateTime.Now.ToString("yyyy-MM-dd");
                        xDoc.SelectSingleNode("//*[local-name()='GTDNumber']").InnerText = (1000000 + niMsgNumb).ToString();
                    }

					xDoc.SelectSingleNode("//*[local-name()='SendDate']").InnerText = DateTime.Now.ToString("yyyy-MM-dd");
					xDoc.SelectSingleNode("//*[local-name()='SendTime']").InnerText = DateTime.Now.ToString("HH:mm:ss");
                    xDoc.SelectSingleNode("//*[local-name()='ReleaseDate']").InnerText = DateTime.Now.ToString("yyyy-MM-dd");
                    // Only the middle ddMMyy part of this number changes per call; the rest is
                    // fixed text.
                    xDoc.SelectSingleNode("//*[local-name()='PrDocumentNumber']").InnerText = string.Format("10612050/{0}/0011865", DateTime.Now.ToString("ddMMyy"));
                    xDoc.SelectSingleNode("//*[local-name()='PrDocumentDate']").InnerText = DateTime.Now.ToString("yyyy-MM-dd");

                    // mainReport and the goods variables are shared with the CMN.13035 case, since
                    // a switch has one scope, so they are reloaded here.
                    mainReport = new XmlDocument();
                    mainReport.Load(this.mainXMLFileName);
                    xDoc.SelectSingleNode("//*[local-name()='OrganizationName']").InnerText = mainReport.SelectNodes("//*[local-name()='OrganizationName']")[1].InnerText;
                    string sGoodInfo = "";
                    goods = mainReport.SelectNodes("//*[local-name()='Goods']");
                    i = 0;
                    for (j = 0; j < goods.Count; j++)
                    {
                        i++;
                        sGoodInfo += "<whgou:GoodInfo>";
                        int goodStart = sGoodInfo.Length;
                        try
                        {
                            sGoodInfo += "<catWH_ru:GoodsNumber>" + i.ToString() + "</catWH_ru:GoodsNumber>";	
                            sGoodInfo += "<catWH_ru:GoodsTNVEDCode>" + goods[j].SelectSingleNode(".//*[local-name()='GoodsTNVEDCode']").InnerText + "</catWH_ru:GoodsTNVEDCode>";
                            sGoodInfo += "<catWH_ru:InvoiceCost>" + goods[j].SelectSingleNode(".//*[local-name()='InvoiceCost']").InnerText + "</catWH_ru:InvoiceCost>";
                            sGoodInfo += "<catWH_ru:CurrencyCode>" + goods[j].SelectSingleNode(".//*[local-name()='CurrencyCode']").InnerText + "</catWH_ru:CurrencyCode>";

                            // Versions equal to or above 5.18.0-3.4.7 in both parts wrap the
                            // description in GoodsDescriptionFull.
                            if(FormatMore(versionFormat, "5.18.0-3.4.7"))
                            {
                                sGoodInfo += "<catWH_ru:GoodsDescriptionFull><catWH_ru:GoodsDescription>" + goods[j].SelectSingleNode(".//*[local-name()='GoodsDescription']").InnerXml + "</catWH_ru:GoodsDescription></catWH_ru:GoodsDescriptionFull>";
                            }
                            else
                            {
                                sGoodInfo += "<catWH_ru:GoodsDescription>" + goods[j].SelectSingleNode(".//*[local-name()='GoodsDescription']").InnerXml + "</catWH_ru:GoodsDescription>";
                            }                            
                            
                            sGoodInfo += "<catWH_ru:BruttoVolQuant>";
                            sGoodInfo += "<catWH_ru:GoodsQuantity>" + goods[j].SelectSingleNode(".//*[local-name()='GoodsQuantity']").InnerText + "</catWH_ru:GoodsQuantity>";
                            sGoodInfo += "<catWH_ru:MeasureUnitQualifierName>КГ</catWH_ru:MeasureUnitQualifierName><catWH_ru:MeasureUnitQualifierCode>166</catWH_ru:MeasureUnitQualifierCode></catWH_ru:BruttoVolQuant>";
                            
                            sGoodInfo += "<whgou:TransportDoc>";
                            sGoodInfo += "<cat_ru:PrDocumentName>" + goods[j].SelectSingleNode(".//*[local-name()='PrDocumentName']").InnerText + "</cat_ru:PrDocumentName>";
                            sGoodInfo += "<cat_ru:PrDocumentNumber>" + goods[j].SelectSingleNode(".//*[local-name()='PrDocumentNumber']").InnerText + "</cat_ru:PrDocumentNumber>";
                            sGoodInfo += "<cat_ru:PrDocumentDate>" + goods[j].SelectSingleNode(".//*[local-name()='PrDocumentDate']").InnerText + "</cat_ru:PrDocumentDate>";
                            sGoodInfo += "</whgou:TransportDoc>";
                        }
                        catch
                        {
                            sGoodInfo = sGoodInfo.Substring(0, goodStart);
                        }
                        // The link to the report is added outside the try, so even an emptied
                        // GoodInfo carries it. A report without ReportDate or ReportNumber throws
                        // here and stops the whole reply.
                        sGoodInfo += "<whgou:DO1GoodLink>";
                        sGoodInfo += "<whgou:DO1Date>" + mainReport.SelectSingleNode("//*[local-name()='ReportDate']").InnerText + "</whgou:DO1Date>";
                        sGoodInfo += "<whgou:DO1Number>" + mainReport.SelectSingleNode("//*[local-name()='ReportNumber']").InnerText + "</whgou:DO1Number>";
                        sGoodInfo += "<whgou:DO1GoodNumber>" + i.ToString() + "</whgou:DO1GoodNumber>";
                        sGoodInfo += "</whgou:DO1GoodLink>";
                        sGoodInfo += "</whgou:GoodInfo>";
                    }
                    xDoc.InnerXml = xDoc.InnerXml.Replace("<EMULATE_TEMPLATE_REQUEST></EMULATE_TEMPLATE_REQUEST>", sGoodInfo);

                    try
                    {
                        // The document number joins the customs code, the date as ddMMyy, and
                        // niMsgNumb padded to seven digits, for example 42 becomes "0000042". If
                        // this line fails, the licence line below is skipped as well.
                        xDoc.SelectSingleNode("//*[local-name()='ProduceDocuments']").ChildNodes[1].InnerText = customsCode + "/" + DateTime.Now.ToString("ddMMyy") + "/" + niMsgNumb.ToString("0000000");
                        xDoc.SelectSingleNode("//*[local-name()='SVHLicenceNumber']").ChildNodes[1].InnerText = mainReport.SelectSingleNode("//*[local-name()='CertificateNumber']").InnerText;
                    }
                    catch
                    {
                    }
                    break;
                case "CMN.13013":
                    xDoc.SelectSingleNode("//*[local-name()='DocumentID']").InnerText = newDocumentID;
                    xDoc.SelectSingleNode("//*[local-name()='SendDate']").InnerText = DateTime.Now.ToString("yyyy-MM-dd");
                    xDoc.SelectSingleNode("//*[local-name()='SendTime']").InnerText = DateTime.Now.ToString("HH:mm:ss");
                    // Both dates must be parseable in the current culture. Empty or missing DO3
                    // values from an earlier load make DateTime.Parse throw.
                    xDoc.SelectSingleNode("//*[local-name()='BeginDate']").InnerText = DateTime.Parse(this.do3StartDate).ToString("yyyy-MM-dd");
                    xDoc.SelectSingleNode("//*[local-name()='EndDate']").InnerText = DateTime.Parse(this.do3EndDate).ToString("yyyy-MM-dd");
                    xDoc.SelectSingleNode("//*[local-name()='CertificateNumber']").InnerText = do3Licence;
                    break;
                case "CMN.13042":
                    xDoc.SelectSingleNode("//*[local-name()='DocumentID']").InnerText = newDocumentID;
                    xDoc.SelectSingleNode("//*[local-name()='CloseDateTime']").InnerText = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz");
                    xDoc.SelectSingleNode("//*[local-name()='CloseProcedureID']").InnerText = newProcedureId;
                    break;

            }
            // The file is written only if every step above succeeded. Message types not listed in
            // the switch get only the header and customs code changes.
            xDoc.Save(nsDistinationFile);
        }
        // ----------------------------------------------------------
        // =================================
        public bool ValidateMe()
        {
            // ======================================================
            string xsdRoot = Path.Combine(Application.StartupPath, "xsd");
            // The version string from the loaded message picks the sub-folder. IsInsideFolder
            // rejects values containing ".." that would resolve outside the xsd folder, and they
            // get the same error as a missing folder.
            string xsdPath = Path.Combine(xsdRoot, this.versionFormat);

            if (IsInsideFolder(xsdRoot, xsdPath) && Directory.Exists(xsdPath))
            {
                if (!XsdSchemaValidator.validate(xml_full_file_name, xsdPath, true))
                {
                    // The validator keeps its last result in a static field, which is copied here
                    // before the next validation can replace it.
                    validateError = XsdSchemaValidator.validationResult;
                    return false;
                }
            }
            // ==================================================
            else
            {
                validateError = "Не найдена директория со схемами проверки";
                return false;
            }

            // A true result leaves validateError unchanged, so an error from an earlier failed run
            // stays in the field.
            return true;
        }
        /// <summary>
        /// Compares full paths without regard to case. Trailing separators are trimmed from the
        /// base so "xsd\" equals "xsd", and a separator is appended before StartsWith so a sibling
        /// such as "xsd2" does not count as inside. A path that GetFullPath rejects counts as
        /// outside.
        /// </summary>
        private static bool IsInsideFolder(string baseDir, string path)
        {
            try
            {
                string fullBase = Path.GetFullPath(baseDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                string fullPath = Path.GetFullPath(path);
                return fullPath.Equals(fullBase, StringComparison.OrdinalIgnoreCase)
                    || fullPath.StartsWith(fullBase + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Both dash-separated parts must be equal to or above the checked ones. For example,
        /// "5.20.0-3.4.6" against "5.18.0-3.4.7" passes the first part but fails the second, so the
        /// result is false. A version without '-' throws IndexOutOfRangeException.
        /// </summary>
        private bool FormatMore(string currentFormat, string CheckFormat)
        {
            string[] cutstr = currentFormat.Split('-');
            string[] chstr = CheckFormat.Split('-');

            return (SubFormatMore(cutstr[0], chstr[0]) && SubFormatMore(cutstr[1], chstr[1]));
        }
        /// <summary>
        /// Compares numerically, component by component from the left, and the first difference
        /// decides. "5.18.0" against "5.9.9" is true because 18 &gt; 9, and equal strings give
        /// true. Components beyond the current string's length are ignored, and a check string with
        /// fewer components throws.
        /// </summary>
        private bool SubFormatMore(string currentFormat, string CheckFormat)
        {
            string[] cutstr = currentFormat.Split('.');
            string[] chstr = CheckFormat.Split('.');

            for (int i = 0; i < cutstr.Length; i++)
            {
                int current = Int32.Parse(cutstr[i]);
                int check = Int32.Parse(chstr[i]);
                if (current != check)
                    return current > check;
            }
            return true;
        }

        /// <summary>
        /// ChildNodes[1] takes the node after the first top-level node, normally the root element
        /// after an XML declaration.
        /// </summary>
        public bool IsFindBugInDo(string type, string filename)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(filename);
            // The list is reset on each call so results from another document do not carry over.
            errorList = "";
            string sDocXml = doc.ChildNodes[1].OuterXml;
            foreach (DocError item in m_sGSettings.errorList)
            {
                if (item.Type != type)
                    continue;
                // A rule fires when the presence of Str1 matches Usl1 and, if Str2 is set, the
                // presence of Str2 matches Usl2. With Usl1 true and Usl2 false, it flags documents
                // that contain Str1 but not Str2. Matching is a case-insensitive substring search
                // over the raw markup, so tag names and text both count.
                if ((sDocXml.IndexOf(item.Str1, StringComparison.OrdinalIgnoreCase) >= 0) == item.Usl1)
                {
                    if (item.Str2.Trim() != "")
                    {
                        if ((sDocXml.IndexOf(item.Str2, StringComparison.OrdinalIgnoreCase) >= 0) == item.Usl2)
                            errorList += "-" + item.Description + ";\r\n";
                    }
                    else
                    {
                        errorList += "-" + item.Description + ";\r\n";
                    }
                }
            }

            return (errorList.Length > 0);
        }

        // =================================
        public  float AsFloat(string s)
        {
            // Commas become dots, so "1,5" and "1.5" both give 1.5. A value such as "1,234.5"
            // becomes "1.234.5" and throws.
            return float.Parse(s.Replace(",", "."), CultureInfo.InvariantCulture);
        }
        // ======================================================================
        private bool LoadHeaderNameSpace(ref XmlNamespaceManager nXmlNSMng)
        {
            // The header prefixes are not tied to any version, so this file sits directly under
            // Template.
            if (!File.Exists(Application.StartupPath + @"\Template\" + isF_HeaderNameSpace))
                return false;

            XmlDocument doc = new XmlDocument();
            doc.Load(Application.StartupPath + @"\Template\" + isF_HeaderNameSpace);

            for (int i = 0; i < doc.ChildNodes[1].ChildNodes.Count; i++)
            {
                // Each child element of the root becomes one namespace entry: its element name is
                // the prefix and its text is the URI. Header and body prefixes accumulate in the
                // one manager the caller passes in.
                nXmlNSMng.AddNamespace(doc.ChildNodes[1].ChildNodes[i].Name, doc.ChildNodes[1].ChildNodes[i].InnerText);
            }

            return true;
        }
        public bool checkNodeExist(string nodeName, string filename)
        {
            ExXmlDocument xDoc = new ExXmlDocument();
            xDoc.Load(filename);
            // Matches by local name anywhere in the document, whatever the prefix. Errors while
            // loading the file propagate to the caller.
            return (xDoc.SelectSingleNode("//*[local-name()='" + nodeName + "']") != null);
        }
        // ======================================================================
        private bool LoadBodyNameSpace(ref XmlNamespaceManager nXmlNSMng, string isFormat)
        {
            string bodyNsFile = Application.StartupPath + @"\Template\" + isFormat + @"\" + isF_BodyNameSpace;
            // The version string becomes part of the path, so the containment check keeps a value
            // containing ".." from reading a file outside Template.
            if (!IsInsideFolder(Application.StartupPath + @"\Template", bodyNsFile) || !File.Exists(bodyNsFile))
                return false;

            XmlDocument doc = new XmlDocument();
            doc.Load(bodyNsFile);

            // The body file has the same layout as the header file and adds its prefixes to the
            // same manager.
            for (int i = 0; i < doc.ChildNodes[1].ChildNodes.Count; i++)
            {
                nXmlNSMng.AddNamespace(doc.ChildNodes[1].ChildNodes[i].Name, doc.ChildNodes[1].ChildNodes[i].InnerText);
            }

            return true;
        }
    }
}
