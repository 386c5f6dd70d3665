using Xunit;

namespace lorreVik.Tests
{
    public class SchemaTests
    {
        static Emulator Checking(out string procId)
        {
            Emulator em = new Emulator();
            procId = em.OpenProcedure();
            em.Form.config.m_alSettings["XSDVALIDATE"] = "True";
            return em;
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
            em.Drop("CMN.13009", procId, Emulator.Doc("DO1Report", Emulator.DO1Report.Replace("<d:ReportNumber>DO1-0001</d:ReportNumber>", "")));
            em.Tick();
            Assert.Equal(new[] { "CMN.00001P" }, em.Sent());
            Assert.Contains("ReportNumber", em.Reply("CMN.00001P").getFirstVal("ResultDescription"));
            Assert.Equal(1L, Emulator.Query("SELECT COUNT(*) FROM ED_MESSAGES WHERE MSG_TYPE = 'CMN.13009' AND MSG_TOCUSTDIRECTION = 1"));
            Assert.Equal("Проц.открыта", Emulator.Status(procId));
        }

        [Fact]
        public void MessageWithoutProcedureOrSchemaIsRefused()
        {
            string procId;
            Emulator em = Checking(out procId);
            em.Drop("CMN.13023", "", Emulator.Doc("OwnerLetter", ""));
            em.Tick();
            Assert.Equal(new[] { "CMN.00001" }, em.Sent());
            Assert.Equal("XSD schema for OwnerLetter not found", em.Reply("CMN.00001").getFirstVal("ResultDescription"));
        }

        [Fact]
        public void RequestDO3IsNeverRefused()
        {
            string procId;
            Emulator em = Checking(out procId);
            em.Drop("DO3", "", Emulator.Doc("DO3Request", "<d:DateBegin>2026-11-01</d:DateBegin><d:DateEnd>2026-11-30</d:DateEnd><d:Licence>L-1</d:Licence>"));
            em.Tick();
            Assert.Equal(new[] { "CMN.13013" }, em.Sent());
        }
    }
}
