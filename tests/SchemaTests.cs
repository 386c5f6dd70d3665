/*
 * Repeats exchange scenarios with schema validation on. Checking sets XSDVALIDATE before opening a
 * procedure, so the opening request is validated too. Valid documents get their ordinary replies.
 * An invalid report is stored but answered with CMN.00001P carrying the validator's text. A
 * message without a procedure ID whose root has no known schema is refused with CMN.00001. A DO-3
 * request gets its normal reply.
 */
using Xunit;

namespace lorreVik.Tests
{
    public class SchemaTests
    {
        static Emulator Checking(out string procId)
        {
            Emulator em = new Emulator();
            // Set before OpenProcedure so the opening request is checked as well.
            em.Form.config.m_alSettings["XSDVALIDATE"] = "True";
            procId = em.OpenProcedure();
            return em;
        }

        [Fact]
        public void ValidRequestOpensProcedure()
        {
            string procId;
            Emulator em = Checking(out procId);
            Assert.Equal("Проц.открыта", Emulator.Status(procId));
            Assert.Equal(procId, em.Reply("ED.11002").getFirstVal("ProcedureID"));
        }

        [Fact]
        public void ValidReportIsHandled()
        {
            string procId;
            Emulator em = Checking(out procId);
            em.Drop("CMN.13009", procId, Emulator.Doc("DO1Report", Emulator.DO1Report));
            em.Tick();
            Assert.Equal(new[] { "CMN.00004" }, em.Sent());
        }

        [Fact]
        public void InvalidReportIsStoredAndRefused()
        {
            string procId;
            Emulator em = Checking(out procId);
            // A report without its date is read and refused with the validator's text.
            em.Drop("CMN.13011", procId, Emulator.Doc("DO2Report", "<d:OrganizationName>ООО Получатель</d:OrganizationName>" +
                "<d:Person><d:PersonSurname>Петров</d:PersonSurname><d:PersonName>Петр</d:PersonName></d:Person>"));
            em.Tick();
            // The validation reply replaces the acknowledgement, and the procedure status stays
            // unchanged.
            Assert.Equal(new[] { "CMN.00001P" }, em.Sent());
            Assert.Contains("ReportDate", em.Reply("CMN.00001P").getFirstVal("ResultDescription"));
            Assert.Equal(1L, Emulator.Query("SELECT COUNT(*) FROM ED_MESSAGES WHERE MSG_TYPE = 'CMN.13011' AND MSG_TOCUSTDIRECTION = 1"));
            Assert.Equal("Проц.открыта", Emulator.Status(procId));
            // A document in another version's namespace is not valid either.
            em.Drop("CMN.13023", procId, "<d:OwnerLetter xmlns:d=\"urn:customs.ru:Information:WarehouseDocuments:OwnerLetter:5.14.2\"><d:DocumentID>1</d:DocumentID></d:OwnerLetter>");
            em.Tick();
            Assert.Equal(new[] { "CMN.00001P" }, em.Sent());
        }

        [Fact]
        public void MessageWithoutProcedureOrSchemaIsRefused()
        {
            string procId;
            Emulator em = Checking(out procId);
            // Without a procedure ID, the root element Letter has no schema, and the description
            // names it.
            em.Drop("CMN.13023", "", Emulator.Doc("Letter", ""));
            em.Tick();
            Assert.Equal(new[] { "CMN.00001" }, em.Sent());
            Assert.Equal("XSD schema for Letter not found", em.Reply("CMN.00001").getFirstVal("ResultDescription"));
            // An empty Object names no schema and is refused the same way.
            em.Drop("CMN.13023", "", "");
            em.Tick();
            Assert.Equal(new[] { "CMN.00001" }, em.Sent());
        }

        [Fact]
        public void RequestDO3IsNeverRefused()
        {
            string procId;
            Emulator em = Checking(out procId);
            // The licence here has a different form from the exchange tests, yet the request still
            // gets its ordinary reply.
            em.Drop("DO3", "", Emulator.Doc("DO3Request", "<d:DateBegin>2026-11-01</d:DateBegin><d:DateEnd>2026-11-30</d:DateEnd><d:Licence>L-1</d:Licence>"));
            em.Tick();
            Assert.Equal(new[] { "CMN.13013" }, em.Sent());
        }
    }
}
