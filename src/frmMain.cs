/*
 * Main window that wires the emulator together when it is built. It loads settings and error rules
 * from the program folder, binds the database to the two tables, and passes the config, log file
 * path, log box and database to the message handler. Start and Stop only switch the handler's
 * timer and the button states. Each editor dialog is filled from the config, and its data is
 * copied back and saved only after an OK result.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace lorreVik
{
    /// <summary>
    /// Главное окно: процедуры, сообщения выбранной процедуры и журнал; запуск и остановка эмуляции
    /// и вызов редакторов настроек, сценариев и условий ошибок.
    /// </summary>
    public class frmMain : Form
    {
        private ToolStrip toolStrip1;
        private ToolStripButton btnStart;
        private ToolStripButton btnStop;
        private ToolStripButton btnSettings;
        private ToolStripButton btnScript;
        private ToolStripButton btnConst;
        private ToolStripButton btnClear;
        private DataGridView dgvProcedures;
        private DataGridView dgvMessages;
        private TextBox txtLog;
        private IContainer components = null;

        internal Config config;
        internal Database database;
        internal MessageHandler messageHandler;

        public frmMain()
        {
            InitializeComponent();
            this.Text = "Эмулятор таможни (СВХ) " + Const.App.VERSION;

            config = new Config(Application.StartupPath);
            config.LoadSettings();
            config.LoadConst();
            database = new Database(ref dgvProcedures, ref dgvMessages);
            // The handler is built only after the config is loaded and the database exists, since
            // it receives both; its log file sits beside the program.
            messageHandler = new MessageHandler(ref config, Path.Combine(Application.StartupPath, "lorreVik.log"), ref txtLog, ref database);
            database.RefreshProcedureGrid();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void btnStart_Click(object sender, EventArgs e)
        {
            // Emulation runs only while this timer runs, and the two button states keep exactly
            // one of Start and Stop clickable.
            messageHandler.m_Timer.Start();
            btnStart.Enabled = false;
            btnStop.Enabled = true;
        }

        private void btnStop_Click(object sender, EventArgs e)
        {
            messageHandler.m_Timer.Stop();
            btnStart.Enabled = true;
            btnStop.Enabled = false;
        }

        private void btnSettings_Click(object sender, EventArgs e)
        {
            frmSettings ifrmSettings = new frmSettings();
            // The grid is set up before the config writes values into it.
            ifrmSettings.InitGrid();
            config.SetSetttingsToForm(ref ifrmSettings);
            if (ifrmSettings.ShowDialog(this) == DialogResult.OK)
            {
                config.GetSetttingsFromForm(ifrmSettings);
                config.SaveSettings();
            }
        }

        private void btnScript_Click(object sender, EventArgs e)
        {
            frmScript ifrmScript = new frmScript();
            config.SetSetttingsToScriptForm(ifrmScript);
            if (ifrmScript.ShowDialog(this) == DialogResult.OK)
            {
                config.SetSettingsToScriptClass(ifrmScript);
                config.SaveSettings();
            }
        }

        private void btnConst_Click(object sender, EventArgs e)
        {
            frmConst ifrmConst = new frmConst();
            config.SetDataToForm(ifrmConst);
            if (ifrmConst.ShowDialog(this) == DialogResult.OK)
            {
                config.SetSettingsToClass(ifrmConst);
                config.SaveConst();
            }
        }

        private void btnClear_Click(object sender, EventArgs e)
        {
            messageHandler.ClearXMLinUserFolders();
        }

        //Выбор процедуры - показать ее сообщения
        private void dgvProcedures_SelectionChanged(object sender, EventArgs e)
        {
            // SelectionChanged also fires when the selection becomes empty; then nothing is
            // loaded.
            if (dgvProcedures.SelectedRows.Count == 0) return;
            // The ID cell of the picked row becomes the current procedure; a null value converts
            // to 0, while a database null or non-numeric text makes Convert.ToInt32 throw.
            database.currentProc = Convert.ToInt32(dgvProcedures.SelectedRows[0].Cells["ID"].Value);
            database.RefreshMessageGrid(database.currentProc);
        }

        /// <summary>
        /// Stop starts disabled to match the stopped timer. The procedures grid is read-only and
        /// allows only one full-row selection, so SelectedRows[0] is the picked procedure.
        /// </summary>
        private void InitializeComponent()
        {
            this.toolStrip1 = new ToolStrip();
            this.btnStart = new ToolStripButton();
            this.btnStop = new ToolStripButton();
            this.btnSettings = new ToolStripButton();
            this.btnScript = new ToolStripButton();
            this.btnConst = new ToolStripButton();
            this.btnClear = new ToolStripButton();
            this.dgvProcedures = new DataGridView();
            this.dgvMessages = new DataGridView();
            this.txtLog = new TextBox();
            this.toolStrip1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvProcedures)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgvMessages)).BeginInit();
            base.SuspendLayout();
            this.toolStrip1.Items.AddRange(new ToolStripItem[] { this.btnStart, this.btnStop, this.btnSettings, this.btnScript, this.btnConst, this.btnClear });
            this.toolStrip1.Name = "toolStrip1";
            this.btnStart.Name = "btnStart";
            this.btnStart.Text = "Старт";
            this.btnStart.Click += new EventHandler(this.btnStart_Click);
            this.btnStop.Enabled = false;
            this.btnStop.Name = "btnStop";
            this.btnStop.Text = "Стоп";
            this.btnStop.Click += new EventHandler(this.btnStop_Click);
            this.btnSettings.Name = "btnSettings";
            this.btnSettings.Text = "Настройки";
            this.btnSettings.Click += new EventHandler(this.btnSettings_Click);
            this.btnScript.Name = "btnScript";
            this.btnScript.Text = "Сценарии";
            this.btnScript.Click += new EventHandler(this.btnScript_Click);
            this.btnConst.Name = "btnConst";
            this.btnConst.Text = "Условия ошибок";
            this.btnConst.Click += new EventHandler(this.btnConst_Click);
            this.btnClear.Name = "btnClear";
            this.btnClear.Text = "Очистить входящие";
            this.btnClear.Click += new EventHandler(this.btnClear_Click);
            this.dgvProcedures.AllowUserToAddRows = false;
            this.dgvProcedures.AllowUserToDeleteRows = false;
            this.dgvProcedures.BackgroundColor = SystemColors.Window;
            this.dgvProcedures.Dock = DockStyle.Fill;
            this.dgvProcedures.MultiSelect = false;
            this.dgvProcedures.Name = "dgvProcedures";
            this.dgvProcedures.ReadOnly = true;
            this.dgvProcedures.RowHeadersVisible = false;
            this.dgvProcedures.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            this.dgvProcedures.TabIndex = 1;
            this.dgvProcedures.SelectionChanged += new EventHandler(this.dgvProcedures_SelectionChanged);
            this.dgvMessages.AllowUserToAddRows = false;
            this.dgvMessages.AllowUserToDeleteRows = false;
            this.dgvMessages.BackgroundColor = SystemColors.Window;
            this.dgvMessages.Dock = DockStyle.Bottom;
            this.dgvMessages.Height = 180;
            this.dgvMessages.Name = "dgvMessages";
            this.dgvMessages.ReadOnly = true;
            this.dgvMessages.RowHeadersVisible = false;
            this.dgvMessages.TabIndex = 2;
            this.txtLog.Dock = DockStyle.Bottom;
            this.txtLog.Height = 150;
            this.txtLog.Multiline = true;
            this.txtLog.Name = "txtLog";
            this.txtLog.ReadOnly = true;
            this.txtLog.ScrollBars = ScrollBars.Both;
            this.txtLog.TabIndex = 3;
            base.AutoScaleDimensions = new SizeF(6f, 13f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.ClientSize = new Size(900, 650);
            base.Controls.Add(this.dgvProcedures);
            base.Controls.Add(this.dgvMessages);
            base.Controls.Add(this.txtLog);
            base.Controls.Add(this.toolStrip1);
            base.Name = "frmMain";
            base.StartPosition = FormStartPosition.CenterScreen;
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvProcedures)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgvMessages)).EndInit();
            base.ResumeLayout(false);
            base.PerformLayout();
        }
    }
}
