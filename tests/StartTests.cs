/*
 * Checks the main window, the settings, scenario and rule forms, and the static description
 * lookups. Each round-trip test fills a form from an emulator's Config, edits it, copies it back
 * and saves. It then loads a new Config from the startup folder through Reloaded to confirm what
 * was written. Private button handlers are run through reflection with a null sender.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace lorreVik.Tests
{
    public class StartTests
    {
        /// <summary>
        /// Loads settings and constants anew from the startup folder, so the result shows what the
        /// preceding save wrote there.
        /// </summary>
        static Config Reloaded()
        {
            Config config = new Config(Application.StartupPath);
            config.LoadSettings();
            config.LoadConst();
            return config;
        }

        [Fact]
        public void MainWindowShowsProcedures()
        {
            Emulator em = new Emulator();
            em.OpenProcedure();
            em.Form.Show();
            Assert.Contains(Const.App.VERSION, em.Form.Text);
            DataGridView procedures = (DataGridView)em.Form.Controls.Find("dgvProcedures", true)[0];
            DataGridView messages = (DataGridView)em.Form.Controls.Find("dgvMessages", true)[0];
            em.Tick();
            Assert.Equal(1, procedures.Rows.Count);
            // Selecting the procedure shows its messages: the request and the two replies.
            procedures.Rows[0].Selected = true;
            // Selecting a row sets database.currentProc to that row's ID cell.
            Assert.Equal(Convert.ToInt32(procedures.Rows[0].Cells["ID"].Value), em.Form.database.currentProc);
            Assert.Equal(3, messages.Rows.Count);
            em.Form.Close();
        }

        [Fact]
        public void SettingsRoundTrip()
        {
            Emulator em = new Emulator();
            frmSettings form = new frmSettings();
            form.InitGrid();
            em.Form.config.SetSetttingsToForm(ref form);
            // The send interval starts at 10 in a fresh emulator.
            Assert.Equal("10", form.Controls.Find("txtSendInerval", true)[0].Text);
            form.Controls.Find("txtSendInerval", true)[0].Text = "5";
            // button5_Click runs before column 2 is filled. The grid indexer takes column, then
            // row, so a user fills one column: name, ID, active flag, in folder and out folder in
            // rows 0 to 4.
            typeof(frmSettings).GetMethod("button5_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { null, EventArgs.Empty });
            form.gridUsers[2, 0].Value = "warehouse";
            form.gridUsers[2, 1].Value = "W-1";
            form.gridUsers[2, 2].Value = true;
            form.gridUsers[2, 3].Value = "/tmp/in";
            form.gridUsers[2, 4].Value = "/tmp/out\\";
            em.Form.config.GetSetttingsFromForm(form);
            em.Form.config.SaveSettings();

            Config config = Reloaded();
            Assert.Equal("5", config.m_alSettings["txtSendInerval"]);
            // Two users after the save, with the one entered above second.
            Assert.Equal(2, config.m_alUsers.Count);
            ed2user user = (ed2user)config.m_alUsers[1];
            // The in folder gains a trailing backslash; the out folder already ends with one and
            // keeps just one.
            Assert.Equal(new object[] { "warehouse", "W-1", true, "/tmp/in\\", "/tmp/out\\" },
                new object[] { user.m_sUserName, user.m_sUserID, user.m_bIsActive, user.m_sInFolder, user.m_sOutFolder });

            // A deleted row is gone after the next save.
            form = new frmSettings();
            form.InitGrid();
            config.SetSetttingsToForm(ref form);
            form.gridUsers.Rows[1].Focus();
            // After button4_Click and a save, the user entered above comes first in the reloaded
            // list, so the user that came before it is gone.
            typeof(frmSettings).GetMethod("button4_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { null, EventArgs.Empty });
            config.GetSetttingsFromForm(form);
            config.SaveSettings();
            Assert.Equal("warehouse", ((ed2user)Reloaded().m_alUsers[0]).m_sUserName);
        }

        [Fact]
        public void ScenarioRoundTrip()
        {
            Emulator em = new Emulator();
            frmScript form = new frmScript();
            em.Form.config.SetSetttingsToScriptForm(form);
            // Validation starts off in a fresh emulator.
            Assert.False(form.checkBoxValidateMessage.Checked);
            // Column 2 holds each scenario's key and column 0 its active flag; only SC_VIPUSK is
            // switched on.
            for (int i = 0; i < form.dgvSVHScripts.Rows.Count; i++)
                if (form.dgvSVHScripts[2, i].Value.ToString() == "SC_VIPUSK")
                    form.dgvSVHScripts[0, i].Value = true;
            form.checkBoxValidateMessage.Checked = true;
            // Copies both the scenario flags and the validation checkbox into the config, which
            // saves the checkbox as XSDVALIDATE.
            em.Form.config.SetSettingsToScriptClass(form);
            em.Form.config.SaveSettings();

            Config config = Reloaded();
            Assert.True(((ed2ScriptElement)config.m_aScriptsSVH["SC_VIPUSK"]).m_sIsActive);
            Assert.False(((ed2ScriptElement)config.m_aScriptsSVH["SC_DOSMOTR"]).m_sIsActive);
            Assert.Equal("True", config.m_alSettings["XSDVALIDATE"]);
            form = new frmScript();
            config.SetSetttingsToScriptForm(form);
            Assert.True(form.checkBoxValidateMessage.Checked);
        }

        [Fact]
        public void ErrorRuleRoundTrip()
        {
            Emulator em = new Emulator();
            frmConst form = new frmConst();
            em.Form.config.SetDataToForm(form);
            // The row's values go to Usl1, Str1, Usl2, Str2 and Description in that order, as the
            // assertions below show.
            form.dgvDO1USl.Rows.Add(true, "Оружие", false, "Лицензия", "Оружие без лицензии");
            // Empty second condition and text come back as false and an empty string.
            form.dgvDO2USl.Rows.Add(false, "Получатель", null, null, "Нет получателя");
            em.Form.config.SetSettingsToClass(form);
            em.Form.config.SaveConst();

            Config config = Reloaded();
            // The DO-1 rule comes before the DO-2 rule, each typed by the grid it came from.
            Assert.Equal(2, config.errorList.Count);
            DocError do1 = config.errorList[0], do2 = config.errorList[1];
            Assert.Equal(new object[] { "DO1", true, "Оружие", false, "Лицензия", "Оружие без лицензии" },
                new object[] { do1.Type, do1.Usl1, do1.Str1, do1.Usl2, do1.Str2, do1.Description });
            Assert.Equal(new object[] { "DO2", false, "Получатель", false, "" }, new object[] { do2.Type, do2.Usl1, do2.Str1, do2.Usl2, do2.Str2 });
            form = new frmConst();
            config.SetDataToForm(form);
            Assert.Equal("Оружие", form.dgvDO1USl[1, 0].Value);
            Assert.Equal("Нет получателя", form.dgvDO2USl[4, 0].Value);
        }

        [Fact]
        public void DescriptionLookups()
        {
            // The Emulator is created before the static lookups; unknown keys give the same
            // fallback text from both lookups.
            new Emulator();
            Assert.Equal("Отчет о принятии товаров на хранение (ДО-1)", Config.getXmlDocDescription("DO1Report"));
            Assert.Equal("Отчет ДО-1", Config.getXmlDoMessages("CMN.13009"));
            Assert.Equal("нет описания", Config.getXmlDocDescription("X"));
            Assert.Equal("нет описания", Config.getXmlDoMessages("X"));
        }
    }
}
