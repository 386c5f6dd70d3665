/*
 * Drives the real main window without showing it. The constructor wipes saved settings, rules, the
 * exchange folder and three database tables, creates fresh inbox and outbox folders, and adds one
 * active user. Tests drop envelope files into the inbox, call Tick to run the handler's timer step
 * directly, then read results from the SQLite database and the outbox. Tests run one at a time
 * because all of them share the program folder and the database.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace lorreVik.Tests
{
    /// <summary>
    /// The program as it starts from its own folder, with an empty database, no saved settings or
    /// rules, and one active user whose inbox and outbox are fresh folders.
    /// </summary>
    class Emulator
    {
        /// <summary>
        /// SoftVersion strings written into envelopes; V518 is the default for Drop and
        /// OpenProcedure.
        /// </summary>
        public const string V518 = "5.18.0/3.4.7";
        public const string V514 = "5.14.2/3.3.21";
        public readonly frmMain Form;
        public readonly string InFolder, OutFolder;
        /// <summary>
        /// Highest outgoing message ID already returned by Sent; it starts at 0, so the first call
        /// sees every reply.
        /// </summary>
        long lastSent;

        public Emulator()
        {
            string dir = Application.StartupPath;
            // These deletes run before frmMain is built, because its constructor loads settings
            // and rules; File.Delete gives no error when a file is absent.
            File.Delete(Path.Combine(dir, "settings.xml"));
            File.Delete(Path.Combine(dir, "app_const.xml"));
            if (Directory.Exists(Path.Combine(dir, "Exchange"))) Directory.Delete(Path.Combine(dir, "Exchange"), true);
            // Only rows are cleared, so the database file and its tables must already exist in the
            // program folder.
            Query("DELETE FROM ED_PROCEDURES; DELETE FROM ED_MESSAGES; DELETE FROM ED_REQUESTDOC;");
            string root = Path.Combine(Path.GetTempPath(), "lorreVik-" + Guid.NewGuid().ToString("N"));
            // FullName plus a separator gives a path ending in a slash, such as
            // ...\lorreVik-<guid>\in\.
            InFolder = Directory.CreateDirectory(Path.Combine(root, "in")).FullName + Path.DirectorySeparatorChar;
            OutFolder = Directory.CreateDirectory(Path.Combine(root, "out")).FullName + Path.DirectorySeparatorChar;
            Form = new frmMain();
            // The user is added after the form's constructor has loaded settings, so that load
            // does not replace it; its ID P1 matches the ParticipantID written by Drop.
            Form.config.m_alUsers.Add(new ed2user("user1", "P1", true, InFolder, OutFolder));
        }

        /// <summary>Runs SQL whose values are bound as @p0, @p1 ...; returns the first column of the first row.</summary>
        public static object Query(string sql, params object[] values)
        {
            using (SQLiteConnection con = new SQLiteConnection("Data Source=" + Path.Combine(Application.StartupPath, "ED_DATA.db")))
            {
                con.Open();
                using (SQLiteCommand cmd = new SQLiteCommand(sql, con))
                {
                    // Binds values by position, so Query("... @p0 ...", "X") sets @p0 to "X";
                    // ExecuteScalar gives null when no row comes back.
                    for (int i = 0; i < values.Length; i++)
                        cmd.Parameters.AddWithValue("@p" + i, values[i]);
                    return cmd.ExecuteScalar();
                }
            }
        }

        /// <summary>
        /// Changes the scenario flag in memory only; nothing is saved.
        /// </summary>
        public void Script(string name, bool on)
        {
            ((ed2ScriptElement)Form.config.m_aScriptsSVH[name]).m_sIsActive = on;
        }

        public void Tick(int count = 1)
        {
            // Calls the timer handler directly, once per count, so each step runs synchronously
            // without the timer running; sender is null.
            for (int i = 0; i < count; i++)
                Form.messageHandler.Timer_Tick(null, EventArgs.Empty);
        }

        /// <summary>Writes an incoming message into the inbox and returns its EnvelopeID.</summary>
        public string Drop(string type, string procId, string doc, string initialEnvelopeId = "", string version = V518)
        {
            // One new GUID serves as both the file name (with .XML) and the EnvelopeID in the
            // routing header.
            string envelopeId = Guid.NewGuid().ToString();
            // Values are spliced in unescaped: doc goes in as raw XML, so type, procId and version
            // must hold no markup; an empty procId leaves ProccessID empty, as OpenProcedure sends
            // it.
            File.WriteAllText(Path.Combine(InFolder, envelopeId + ".XML"),
                "<?xml version=\"1.0\" encoding=\"utf-8\"?><env:Envelope xmlns:env=\"http://www.w3.org/2001/06/soap-envelope\" " +
                "xmlns:roi=\"urn:customs.ru:Envelope:RoutingInf:1.0\" xmlns:hdr=\"urn:customs.ru:Envelope:EDHeader:2.0\" " +
                "xmlns:sig=\"http://www.w3.org/2000/09/xmldsig#\"><env:Header><roi:RoutingInf><roi:EnvelopeID>" + envelopeId +
                "</roi:EnvelopeID><roi:InitialEnvelopeID>" + initialEnvelopeId + "</roi:InitialEnvelopeID>" +
                "<roi:SenderInformation>smtp://eps.customs.ru/user1</roi:SenderInformation></roi:RoutingInf><hdr:EDHeader><hdr:MessageType>" + type +
                "</hdr:MessageType><hdr:ProccessID>" + procId + "</hdr:ProccessID><hdr:ParticipantID>P1</hdr:ParticipantID><hdr:SoftVersion>" + version +
                "</hdr:SoftVersion></hdr:EDHeader></env:Header><env:Body><sig:Signature><sig:Object>" + doc +
                "</sig:Object></sig:Signature></env:Body></env:Envelope>");
            return envelopeId;
        }

        /// <summary>A document whose elements share one namespace, with a DocumentID and a CustomsCode.</summary>
        public static string Doc(string name, string inner)
        {
            // Every element uses the d: prefix in a namespace ending in 5.18.0, whatever version
            // Drop is given; each call gets a new DocumentID.
            return "<d:" + name + " xmlns:d=\"urn:customs.ru:Information:WarehouseDocuments:" + name + ":5.18.0\">" +
                "<d:DocumentID>" + Guid.NewGuid() + "</d:DocumentID><d:CustomsCode>10000000</d:CustomsCode>" + inner + "</d:" + name + ">";
        }

        public const string DO1Report = "<d:ReportNumber>DO1-0001</d:ReportNumber><d:ReportDate>2026-12-01</d:ReportDate>" +
            "<d:Warehouse><d:OrganizationName>СВХ Север</d:OrganizationName><d:CertificateNumber>10000/000001/10/1</d:CertificateNumber></d:Warehouse>" +
            "<d:Declarant><d:OrganizationName>ООО Поставщик</d:OrganizationName></d:Declarant>" +
            "<d:Person><d:PersonSurname>Иванов</d:PersonSurname><d:PersonName>Иван</d:PersonName></d:Person>" +
            "<d:Goods><d:GoodsTNVEDCode>8471300000</d:GoodsTNVEDCode><d:InvoiceCost>1500.00</d:InvoiceCost><d:CurrencyCode>USD</d:CurrencyCode>" +
            "<d:GoodsDescription>Ноутбуки</d:GoodsDescription><d:GoodsQuantity>10</d:GoodsQuantity><d:PrDocumentName>Накладная</d:PrDocumentName>" +
            "<d:PrDocumentNumber>AWB-1</d:PrDocumentNumber><d:PrDocumentDate>2026-11-30</d:PrDocumentDate></d:Goods>";

        /// <summary>Opens a procedure with ED.11001 and returns its procedure ID.</summary>
        public string OpenProcedure(string version = V518)
        {
            Drop("ED.11001", "", Doc("ProcedureRequest", "<d:OrganizationName>ООО Склад</d:OrganizationName>"), "", version);
            // One tick handles the request, and Sent then moves lastSent past the reply so later
            // Sent calls leave it out.
            Tick();
            Sent();
            // Takes the procedure with the highest ID, which is the one just opened if the tick
            // created one; otherwise the result is null.
            return (string)Query("SELECT PROC_PROCEDUREID FROM ED_PROCEDURES ORDER BY ID DESC LIMIT 1");
        }

        /// <summary>The reply types sent since the last call, each checked to be in the outbox.</summary>
        public List<string> Sent()
        {
            List<string> res = new List<string>();
            using (SQLiteConnection con = new SQLiteConnection("Data Source=" + Path.Combine(Application.StartupPath, "ED_DATA.db")))
            {
                con.Open();
                SQLiteCommand cmd = new SQLiteCommand("SELECT ID, MSG_TYPE, MSG_FILENAME FROM ED_MESSAGES WHERE MSG_TOCUSTDIRECTION = 0 AND ID > @id ORDER BY ID", con);
                cmd.Parameters.AddWithValue("@id", lastSent);
                using (SQLiteDataReader rdr = cmd.ExecuteReader())
                    while (rdr.Read())
                    {
                        lastSent = Convert.ToInt64(rdr[0]);
                        res.Add(rdr[1].ToString());
                        // Stored names may contain backslashes; turning them into slashes lets
                        // GetFileName take the last part on any system, and only that name is
                        // looked for in OutFolder.
                        Assert.True(File.Exists(Path.Combine(OutFolder, Path.GetFileName(rdr[2].ToString().Replace('\\', '/')))));
                    }
            }
            return res;
        }

        /// <summary>The last reply of the given type as it stands in the outbox.</summary>
        public ExXmlDocument Reply(string type)
        {
            // file is null when no reply of that type exists, and the Replace call then throws.
            string file = (string)Query("SELECT MSG_FILENAME FROM ED_MESSAGES WHERE MSG_TOCUSTDIRECTION = 0 AND MSG_TYPE = @p0 ORDER BY ID DESC LIMIT 1", type);
            ExXmlDocument doc = new ExXmlDocument();
            doc.Load(Path.Combine(OutFolder, Path.GetFileName(file.Replace('\\', '/'))));
            return doc;
        }

        public static string Status(string procId)
        {
            // Gives null when no procedure has that ID.
            return (string)Query("SELECT PROC_STATUS FROM ED_PROCEDURES WHERE PROC_PROCEDUREID = @p0", procId);
        }
    }
}
