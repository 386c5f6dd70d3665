/*
 * Drives the emulator end to end through its message exchange. Each test builds a fresh Emulator,
 * drops an incoming document of a given message type with Drop, advances processing with Tick, and
 * then checks three things: the reply types from Sent, the fields of single replies through Reply,
 * and procedure status and message rows queried from the database. Scenario switches set with
 * Script, and refusal rules added to config.errorList, change which reply a document gets. Later
 * documents are tied to a procedure by its ID or by an earlier envelope ID. Tick counts pin down
 * when a delayed reply appears.
 */
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace lorreVik.Tests
{
    public class ExchangeTests
    {
        /// <summary>
        /// Expected value of Sent when a tick sends nothing; an empty array lets Assert.Equal
        /// compare element by element.
        /// </summary>
        static readonly string[] None = new string[0];

        [Fact]
        public void ProcedureRequestOpensProcedure()
        {
            Emulator em = new Emulator();
            // No procedure exists yet, so the procedure ID is empty; the returned envelope ID is
            // what the reply must echo as InitialEnvelopeID below.
            string env = em.Drop("ED.11001", "", Emulator.Doc("ProcedureRequest", "<d:OrganizationName>ООО Склад</d:OrganizationName>"));
            em.Tick();
            // A single tick handles the request and sends both replies in this order.
            Assert.Equal(new[] { "CMN.00002_np", "ED.11002" }, em.Sent());
            // The procedure ID is assigned by the emulator, so it is read back from ED_PROCEDURES;
            // the test relies on this being the only procedure row.
            string procId = (string)Emulator.Query("SELECT PROC_PROCEDUREID FROM ED_PROCEDURES");
            Assert.Equal("Проц.открыта", Emulator.Status(procId));
            Assert.Equal(procId, em.Reply("ED.11002").getFirstVal("ProcedureID"));
            Assert.Equal(env, em.Reply("ED.11002").getFirstVal("InitialEnvelopeID"));
            // The handled request file no longer sits in the inbox.
            Assert.Empty(Directory.GetFiles(em.InFolder));
            // Three rows: the request and its two replies.
            Assert.Equal(3L, Emulator.Query("SELECT COUNT(*) FROM ED_MESSAGES"));
            // The reply type is written both to the log file beside the executable and to the
            // form's log box.
            Assert.Contains("{ED.11002}", File.ReadAllText(Path.Combine(Application.StartupPath, "lorreVik.log")));
            Assert.Contains("{ED.11002}", em.Form.Controls.Find("txtLog", true)[0].Text);
        }

        [Fact]
        public void RequestDocumentCounts()
        {
            Emulator em = new Emulator();
            em.OpenProcedure();
            // @p0 below takes this integer row ID, not the procedure's string ID.
            int id = System.Convert.ToInt32(Emulator.Query("SELECT ID FROM ED_PROCEDURES"));
            // Sets the stored counter to 2 and adds two request-document rows that differ only in
            // ED_RQ_ISRECEIVE. GetRequestMSGCnt then gives 2 through its ref argument.
            // GetRequestDocCnt gives 1, so it counts by that flag.
            Emulator.Query("UPDATE ED_PROCEDURES SET PROC_REQUESTDOC_CNT = 2; INSERT INTO ED_REQUESTDOC (ED_RQ_PROCID, ED_RQ_ISRECEIVE) VALUES (@p0, 0), (@p0, 1);", id);
            int cnt = 0;
            em.Form.database.GetRequestMSGCnt(id, ref cnt);
            Assert.Equal(2, cnt);
            Assert.Equal(1, em.Form.database.GetRequestDocCnt(id));
        }

        [Fact]
        public void ParticipantMessageIsAcknowledged()
        {
            Emulator em = new Emulator();
            string procId = em.OpenProcedure();
            // The envelope of the opening reply is passed as the initial envelope, which links the
            // participant message to the procedure.
            string opened = (string)Emulator.Query("SELECT MSG_EVELOPEID FROM ED_MESSAGES WHERE MSG_TYPE = 'ED.11002'");
            em.Drop("CMN.13006", procId, Emulator.Doc("Message", ""), opened);
            em.Tick();
            Assert.Equal(new[] { "CMN.00002", "CMN.00004" }, em.Sent());
            Assert.Equal(procId, em.Reply("CMN.00004").getFirstVal("ProccessID"));
        }

        /// <summary>
        /// Drops a DO-1 report with the emulator's sample body in the given version and ticks once
        /// so it is handled. It returns the envelope of the newest stored message whose type starts
        /// with CMN.13010; the LIKE pattern also matches suffixed types, and the descending ID
        /// order picks the latest.
        /// </summary>
        static string ReportDO1(Emulator em, string procId, string version = Emulator.V518)
        {
            em.Drop("CMN.13009", procId, Emulator.Doc("DO1Report", Emulator.DO1Report), "", version);
            em.Tick();
            return (string)Emulator.Query("SELECT MSG_EVELOPEID FROM ED_MESSAGES WHERE MSG_TYPE LIKE 'CMN.13010%' ORDER BY ID DESC LIMIT 1");
        }

        [Fact]
        public void ReportDO1IsRegisteredAfterCountdown()
        {
            Emulator em = new Emulator();
            string procId = em.OpenProcedure();
            ReportDO1(em, procId);
            // The report is acknowledged at once, while its registration is held back.
            Assert.Equal(new[] { "CMN.00004" }, em.Sent());
            Assert.Equal("Отчетность ДО-1 предоставлена", Emulator.Status(procId));
            // Nine more ticks, ten counting the one in ReportDO1, still send nothing.
            em.Tick(9);
            Assert.Equal(None, em.Sent());
            // The registration goes out on the eleventh tick after the drop: one in ReportDO1,
            // nine, then this one.
            em.Tick();
            Assert.Equal(new[] { "CMN.13010_CN" }, em.Sent());
            Assert.Equal("Отчет зарегистрирован", Emulator.Status(procId));
            // FormReport carries the form number: 1 here, and 2 and 3 in the DO-2 and DO-3 tests.
            Assert.Equal("1", em.Reply("CMN.13010_CN").getFirstVal("FormReport"));
            // Eleven further ticks send nothing, so the registration is sent only once.
            em.Tick(11);
            Assert.Equal(None, em.Sent());
        }

        [Fact]
        public void RegistrationIsDroppedOnCancelRequest()
        {
            Emulator em = new Emulator();
            string procId = em.OpenProcedure();
            ReportDO1(em, procId);
            // The cancel request arrives while the registration countdown is still running.
            em.Drop("CMN.13036", procId, Emulator.Doc("Cancel", ""));
            // Together with ReportDO1's tick this reaches the eleventh tick, when the registration
            // would be sent. Instead the replies are the DO-1 acknowledgement still unread, the
            // cancel's acknowledgement and its confirmation.
            em.Tick(10);
            Assert.Equal(new[] { "CMN.00004", "CMN.00004", "CMN.13039" }, em.Sent());
            Assert.Equal("Отмена подачи", Emulator.Status(procId));
        }

        [Fact]
        public void ReportDO1IsRefusedByScenarioOrRule()
        {
            Emulator em = new Emulator();
            string procId = em.OpenProcedure();
            // With SC_OTKAZ on, the report is refused outright, and no acknowledgement precedes
            // the refusal.
            em.Script("SC_OTKAZ", true);
            ReportDO1(em, procId);
            Assert.Equal(new[] { "CMN.13019" }, em.Sent());
            Assert.Equal("Отказ ДО-1", Emulator.Status(procId));

            // The unconditional refusal is switched off so that only the rule-based check can
            // refuse.
            em.Script("SC_OTKAZ", false);
            em.Script("SC_OTKAZUSL", true);
            // Both texts present and wanted present: refused with the rule's description.
            em.Form.config.errorList.Add(new DocError { Type = "DO1", Usl1 = true, Str1 = "Ноутбуки", Usl2 = true, Str2 = "AWB-1", Description = "Запрещенный товар" });
            ReportDO1(em, procId);
            Assert.Equal(new[] { "CMN.13019" }, em.Sent());
            // The rule's Description is carried in RejectReason.
            Assert.Contains("Запрещенный товар", em.Reply("CMN.13019").getFirstVal("RejectReason"));

            // The second text is present but the rule wants it absent: accepted.
            em.Form.config.errorList[0].Usl2 = false;
            // Without a firing rule the report gets its ordinary acknowledgement.
            ReportDO1(em, procId);
            Assert.Equal(new[] { "CMN.00004" }, em.Sent());

            // The first text is absent and the rule wants it absent, with no second text: refused.
            em.Form.config.errorList[0] = new DocError { Type = "DO1", Usl1 = false, Str1 = "Оружие", Str2 = "", Description = "Нет оружия" };
            ReportDO1(em, procId);
            Assert.Equal(new[] { "CMN.13019" }, em.Sent());
        }

        [Fact]
        public void AcknowledgedRegistrationBringsInspectionReleaseAndClosing()
        {
            Emulator em = new Emulator();
            string procId = em.OpenProcedure();
            ReportDO1(em, procId);
            // Together with ReportDO1's tick, this passes the countdown so the registration reply
            // is stored.
            em.Tick(10);
            // Sent is read only to discard the replies so far, so the checks after the next tick
            // cover that tick alone.
            em.Sent();
            // The acknowledgements dropped below answer this registration envelope.
            string reg = (string)Emulator.Query("SELECT MSG_EVELOPEID FROM ED_MESSAGES WHERE MSG_TYPE = 'CMN.13010_CN'");

            // With no scenario switched on, acknowledging the registration sends nothing and
            // leaves the status as it was.
            em.Drop("CMN.00004", procId, Emulator.Doc("Result", ""), reg);
            em.Tick();
            Assert.Equal(None, em.Sent());
            Assert.Equal("Отчет зарегистрирован", Emulator.Status(procId));

            // With the inspection, release and closing scenarios on, one acknowledgement yields
            // all three replies in this order, and the status ends at the closing state.
            em.Script("SC_DOSMOTR", true);
            em.Script("SC_VIPUSK", true);
            em.Script("SC_CLOSEPROC", true);
            em.Drop("CMN.00004", procId, Emulator.Doc("Result", ""), reg);
            em.Tick();
            Assert.Equal(new[] { "CMN.13035", "CMN.13014", "CMN.13042" }, em.Sent());
            Assert.Equal("Закрытие процедуры", Emulator.Status(procId));
            ExXmlDocument inspection = em.Reply("CMN.13035");
            Assert.Equal("ООО Поставщик", inspection.getFirstVal("OrganizationName"));
            Assert.Equal("Ноутбуки", inspection.getFirstVal("GoodsDescription"));
            // The XPath matches by local-name(), so the namespace prefix does not matter; the
            // number sits in the element's second child node.
            Assert.Equal("10000/000001/10/1", inspection.SelectSingleNode("//*[local-name()='CertificateNumber']").ChildNodes[1].InnerText);
            ExXmlDocument release = em.Reply("CMN.13014");
            Assert.Equal("8471300000", release.getFirstVal("GoodsTNVEDCode"));
            Assert.Equal("DO1-0001", release.getFirstVal("DO1Number"));
            Assert.Equal(procId, em.Reply("CMN.13042").getFirstVal("CloseProcedureID"));

            // An acknowledgement of any other reply is only stored.
            string opened = (string)Emulator.Query("SELECT MSG_EVELOPEID FROM ED_MESSAGES WHERE MSG_TYPE = 'ED.11002'");
            em.Drop("CMN.00004", procId, Emulator.Doc("Result", ""), opened);
            em.Tick();
            Assert.Equal(None, em.Sent());
            // The acknowledgement was read from the inbox even though it triggered no reply.
            Assert.Empty(Directory.GetFiles(em.InFolder));
        }

        [Fact]
        public void ReportDO2()
        {
            Emulator em = new Emulator();
            string procId = em.OpenProcedure();
            // The same body is reused for the refused attempt below.
            string doc = Emulator.Doc("DO2Report", "<d:OrganizationName>ООО Получатель</d:OrganizationName><d:ReportDate>2026-12-02</d:ReportDate>");
            em.Drop("CMN.13011", procId, doc);
            // Eleven ticks cover both the immediate acknowledgement and the delayed registration,
            // whose DO-2 type has no suffix.
            em.Tick(11);
            Assert.Equal(new[] { "CMN.00004", "CMN.13010" }, em.Sent());
            Assert.Equal("2", em.Reply("CMN.13010").getFirstVal("FormReport"));

            // With SC_OTKAZ_DO2 on, the refusal comes on the first tick without an
            // acknowledgement.
            em.Script("SC_OTKAZ_DO2", true);
            em.Drop("CMN.13011", procId, doc);
            em.Tick();
            Assert.Equal(new[] { "CMN.13019" }, em.Sent());
            Assert.Equal("Отказ ДО-2", Emulator.Status(procId));
        }

        [Fact]
        public void ReportDO3()
        {
            Emulator em = new Emulator();
            string procId = em.OpenProcedure();
            em.Drop("CMN.13012", procId, Emulator.Doc("DO3Report", ""));
            em.Tick(11);
            Assert.Equal(new[] { "CMN.00004", "CMN.13010" }, em.Sent());
            Assert.Equal("3", em.Reply("CMN.13010").getFirstVal("FormReport"));
            // Without a procedure ID the report is stored all the same and not read again.
            em.Drop("CMN.13012", "", Emulator.Doc("DO3Report", ""));
            em.Tick();
            Assert.Empty(Directory.GetFiles(em.InFolder));

            // With SC_OTKAZ_DO3 on, a report with a procedure ID is refused and the status
            // changes. The one without an ID below gets a refusal of another type within two
            // ticks.
            em.Script("SC_OTKAZ_DO3", true);
            em.Drop("CMN.13012", procId, Emulator.Doc("DO3Report", ""));
            em.Tick();
            Assert.Equal(new[] { "CMN.13019" }, em.Sent());
            Assert.Equal("Отказ ДО-3", Emulator.Status(procId));
            em.Drop("CMN.13012", "", Emulator.Doc("DO3Report", ""));
            em.Tick(2);
            Assert.Equal(new[] { "CMN.13019_np" }, em.Sent());
        }

        [Fact]
        public void CancelRequestIsConfirmedOrRefused()
        {
            Emulator em = new Emulator();
            string procId = em.OpenProcedure();
            // CMN.13037 is confirmed with CMN.13039 by default, while CMN.13038 with
            // SC_OTKAZ_OTMENA on is refused with CMN.13040.
            em.Drop("CMN.13037", procId, Emulator.Doc("Cancel", ""));
            em.Tick();
            Assert.Equal(new[] { "CMN.00004", "CMN.13039" }, em.Sent());
            em.Script("SC_OTKAZ_OTMENA", true);
            em.Drop("CMN.13038", procId, Emulator.Doc("Cancel", ""));
            em.Tick();
            Assert.Equal(new[] { "CMN.00004", "CMN.13040" }, em.Sent());
            Assert.Equal("Отказ отмены", Emulator.Status(procId));
        }

        [Fact]
        public void OwnerLetterIsRegisteredOrRefused()
        {
            Emulator em = new Emulator();
            string procId = em.OpenProcedure();
            string letter = Emulator.Doc("OwnerLetter", "");
            em.Drop("CMN.13023", procId, letter);
            em.Tick();
            Assert.Equal(new[] { "CMN.00004", "CMN.13021" }, em.Sent());
            // The acknowledgement's RefDocumentID is the letter's own DocumentID.
            Assert.Contains("<d:DocumentID>" + em.Reply("CMN.00004").getFirstVal("RefDocumentID") + "</d:DocumentID>", letter);
            em.Script("SC_OTKAZ_PISMO", true);
            em.Drop("CMN.13023", procId, Emulator.Doc("OwnerLetter", ""));
            em.Tick();
            Assert.Equal(new[] { "CMN.00004", "CMN.13022" }, em.Sent());
            Assert.Equal("Отказ письмо", Emulator.Status(procId));
        }

        [Fact]
        public void CommercialActIsRegisteredOrRefused()
        {
            Emulator em = new Emulator();
            string procId = em.OpenProcedure();
            em.Drop("CMN.13020", procId, Emulator.Doc("CommercialAct", "<d:ActDate>2026-12-03</d:ActDate>"));
            em.Tick(11);
            Assert.Equal(new[] { "CMN.00004", "CMN.13021" }, em.Sent());
            // An act with ExtraGoods gets a different registration type, and its KeepingLimitDate
            // is filled.
            em.Drop("CMN.13020", procId, Emulator.Doc("CommercialAct", "<d:ActDate>2026-12-03</d:ActDate><d:ExtraGoods>1</d:ExtraGoods>"));
            em.Tick(11);
            Assert.Equal(new[] { "CMN.00004", "CMN.13021_CN" }, em.Sent());
            Assert.NotEqual("", em.Reply("CMN.13021_CN").getFirstVal("KeepingLimitDate"));
            em.Script("SC_OTKAZ_ACT", true);
            em.Drop("CMN.13020", procId, Emulator.Doc("CommercialAct", "<d:ActDate>2026-12-03</d:ActDate>"));
            em.Tick();
            Assert.Equal(new[] { "CMN.00004", "CMN.13022" }, em.Sent());
            Assert.Equal("Отказ ком.акта", Emulator.Status(procId));
        }

        [Fact]
        public void GoodsOperations()
        {
            Emulator em = new Emulator();
            string procId = em.OpenProcedure();
            em.Drop("CMN.13024", procId, Emulator.Doc("GoodsOperations", ""));
            em.Tick();
            // Goods operations are answered on the first tick with three replies.
            Assert.Equal(new[] { "CMN.00002", "CMN.00004", "CMN.13025" }, em.Sent());
            Assert.Equal("Операция с товарами", Emulator.Status(procId));

            // Given a procedure ID not opened before, a procedure with that ID and type Операции
            // is created, and the same three replies are sent.
            em.Drop("CMN.13024", "OPER-1", Emulator.Doc("GoodsOperations", ""));
            em.Tick();
            Assert.Equal(new[] { "CMN.00002", "CMN.00004", "CMN.13025" }, em.Sent());
            Assert.Equal("Операции", Emulator.Query("SELECT PROC_TYPE FROM ED_PROCEDURES WHERE PROC_PROCEDUREID = 'OPER-1'"));
        }

        [Fact]
        public void RequestDO3()
        {
            Emulator em = new Emulator();
            // A DO-3 request needs no procedure ID; it creates a procedure of type ДО-3, and its
            // reply echoes DateEnd as EndDate.
            em.Drop("DO3", "", Emulator.Doc("DO3Request", "<d:DateBegin>2026-11-01</d:DateBegin><d:DateEnd>2026-11-30</d:DateEnd><d:Licence>10000/000001/10/1</d:Licence>"));
            em.Tick();
            Assert.Equal(new[] { "CMN.13013" }, em.Sent());
            Assert.Equal("2026-11-30", em.Reply("CMN.13013").getFirstVal("EndDate"));
            Assert.Equal("ДО-3", Emulator.Query("SELECT PROC_TYPE FROM ED_PROCEDURES"));
        }

        [Fact]
        public void Requirement()
        {
            Emulator em = new Emulator();
            // The DO-3 request first creates a ДО-3 procedure, which the requirement's procedure
            // is compared against below.
            em.Drop("DO3", "", Emulator.Doc("DO3Request", "<d:DateBegin>2026-11-01</d:DateBegin><d:DateEnd>2026-11-30</d:DateEnd>"));
            em.Tick();
            em.Drop("TREB", "", Emulator.Doc("Requirement", ""));
            em.Tick();
            Assert.Equal(new[] { "CMN.13013", "ED.13004" }, em.Sent());
            // The requirement opens a procedure with an ID of its own, which its reply carries.
            string trebId = (string)Emulator.Query("SELECT PROC_PROCEDUREID FROM ED_PROCEDURES WHERE PROC_TYPE = 'ТРЕБ'");
            Assert.NotEqual(trebId, Emulator.Query("SELECT PROC_PROCEDUREID FROM ED_PROCEDURES WHERE PROC_TYPE = 'ДО-3'"));
            Assert.Equal(trebId, em.Reply("ED.13004").getFirstVal("ProccessID"));
        }

        [Fact]
        public void Version514Branches()
        {
            Emulator em = new Emulator();
            // OpenProcedure and Drop take the version as their last argument; under V514 several
            // reply types differ from the default version.
            string procId = em.OpenProcedure(Emulator.V514);
            Assert.Equal(procId, em.Reply("ED.11002").getFirstVal("ProcedureID"));
            string reg = ReportDO1(em, procId, Emulator.V514);
            em.Tick(10);
            // Under V514 the registration type is CMN.13010 with no suffix, sent after the same
            // countdown.
            Assert.Equal(new[] { "CMN.00004", "CMN.13010" }, em.Sent());

            em.Script("SC_DOSMOTR", true);
            em.Script("SC_VIPUSK", true);
            em.Script("SC_CLOSEPROC", true);
            // The value from ReportDO1 is replaced by the envelope read after the countdown, when
            // the registration has been stored.
            reg = (string)Emulator.Query("SELECT MSG_EVELOPEID FROM ED_MESSAGES WHERE MSG_TYPE = 'CMN.13010'");
            em.Drop("CMN.00004", procId, Emulator.Doc("Result", ""), reg, Emulator.V514);
            em.Tick();
            // Under V514 the acknowledgement yields release and closing but no inspection reply,
            // although SC_DOSMOTR is on.
            Assert.Equal(new[] { "CMN.13014", "CMN.13042" }, em.Sent());

            // A DO-2 report without a procedure gets one of its own; no rule refuses it.
            em.Script("SC_OTKAZUSL", true);
            em.Drop("CMN.13011", "", Emulator.Doc("DO2Report", "<d:OrganizationName>ООО Получатель</d:OrganizationName><d:ReportDate>2026-12-02</d:ReportDate>"), "", Emulator.V514);
            em.Tick(11);
            Assert.Equal(new[] { "CMN.00002_np", "CMN.00004_np", "CMN.130100" }, em.Sent());
            // Exactly one ДО-2 procedure is created for the report.
            Assert.Equal(1L, Emulator.Query("SELECT COUNT(*) FROM ED_PROCEDURES WHERE PROC_TYPE = 'ДО-2'"));

            // A DO-3 report without a procedure ID finds its procedure by the envelope it answers.
            string opened = (string)Emulator.Query("SELECT MSG_EVELOPEID FROM ED_MESSAGES WHERE MSG_TYPE = 'ED.11002'");
            em.Drop("CMN.13012", "", Emulator.Doc("DO3Report", ""), opened, Emulator.V514);
            em.Tick(11);
            Assert.Equal(new[] { "CMN.00002_np", "CMN.00004_np", "CMN.13010_DO3" }, em.Sent());
            // The reply carries the ID of the procedure that was opened first.
            Assert.Equal(procId, em.Reply("CMN.13010_DO3").getFirstVal("ProccessID"));
        }

        [Fact]
        public void Version514ReportsRefusedAreStoredOnce()
        {
            Emulator em = new Emulator();
            string procId = em.OpenProcedure(Emulator.V514);
            string doc = Emulator.Doc("DO2Report", "<d:OrganizationName>ООО Получатель</d:OrganizationName><d:ReportDate>2026-12-02</d:ReportDate>");
            em.Script("SC_OTKAZ_DO2", true);
            // Refused without a procedure ID; the procedure created for the report still gets the
            // refusal status.
            em.Drop("CMN.13011", "", doc, "", Emulator.V514);
            em.Tick();
            Assert.Equal(new[] { "CMN.00002_np", "CMN.00004_np", "CMN.13019" }, em.Sent());
            Assert.Equal(1L, Emulator.Query("SELECT COUNT(*) FROM ED_PROCEDURES WHERE PROC_STATUS = 'Отказ ДО-2'"));

            em.Script("SC_OTKAZ_DO2", false);
            em.Script("SC_OTKAZUSL", true);
            // Str1 occurs in the body's OrganizationName and Usl1 wants it present, so the rule
            // fires and the report is refused.
            em.Form.config.errorList.Add(new DocError { Type = "DO2", Usl1 = true, Str1 = "Получатель", Str2 = "", Description = "Неверный получатель" });
            em.Drop("CMN.13011", "", doc, "", Emulator.V514);
            em.Tick();
            Assert.Equal(new[] { "CMN.00002_np", "CMN.00004_np", "CMN.13019" }, em.Sent());

            string opened = (string)Emulator.Query("SELECT MSG_EVELOPEID FROM ED_MESSAGES WHERE MSG_TYPE = 'ED.11002'");
            em.Script("SC_OTKAZ_DO3", true);
            em.Drop("CMN.13012", procId, Emulator.Doc("DO3Report", ""), opened, Emulator.V514);
            em.Tick();
            Assert.Equal(new[] { "CMN.00002_np", "CMN.00004_np", "CMN.13019" }, em.Sent());
            Assert.Equal("Отказ ДО-3", Emulator.Status(procId));
            // One stored incoming row per dropped report, the two DO-2 and the DO-3, with none
            // stored twice despite the refusals.
            Assert.Equal(3L, Emulator.Query("SELECT COUNT(*) FROM ED_MESSAGES WHERE MSG_TOCUSTDIRECTION = 1 AND MSG_TYPE IN ('CMN.13011', 'CMN.13012')"));
            Assert.Empty(Directory.GetFiles(em.InFolder));
        }

        [Fact]
        public void ClearingRemovesInboxFilesOfActiveUsers()
        {
            Emulator em = new Emulator();
            em.Drop("ED.11001", "", Emulator.Doc("ProcedureRequest", ""));
            // Clearing before the tick removes the dropped file, so the tick finds nothing to
            // answer.
            em.Form.messageHandler.ClearXMLinUserFolders();
            Assert.Empty(Directory.GetFiles(em.InFolder));
            em.Tick();
            Assert.Equal(None, em.Sent());
        }
    }
}
