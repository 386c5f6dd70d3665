/*
 * Dialog with a three-column grid (check box, read-only text, hidden read-only value) and a check
 * box. The grid and the check box are public fields, so code outside the form can fill and read
 * them. Each button carries a DialogResult, which closes the form when it is shown with
 * ShowDialog.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace lorreVik
{
    public class frmScript : Form
    {
        private Panel panel1;
        /// <summary>
        /// Users can't add or delete rows here, so every row has to be put in by code.
        /// </summary>
        public DataGridView dgvSVHScripts;
        private DataGridViewCheckBoxColumn clmnScriptCheck;
        private DataGridViewTextBoxColumn clmnScripText;
        private DataGridViewTextBoxColumn clmnScripName;
        private Button button2;
        private Button button1;
        public CheckBox checkBoxValidateMessage;
        private IContainer components = null;

        public frmScript()
        {
            InitializeComponent();
        }

        private void button1_Click(object sender, EventArgs e)
        {
        }

        private void checkBoxValidateMessage_CheckedChanged(object sender, EventArgs e)
        {

        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            DataGridViewCellStyle dataGridViewCellStyle2 = new DataGridViewCellStyle();
            DataGridViewCellStyle dataGridViewCellStyle3 = new DataGridViewCellStyle();
            this.panel1 = new Panel();
            this.dgvSVHScripts = new DataGridView();
            this.clmnScriptCheck = new DataGridViewCheckBoxColumn();
            this.clmnScripText = new DataGridViewTextBoxColumn();
            this.clmnScripName = new DataGridViewTextBoxColumn();
            this.button2 = new Button();
            this.button1 = new Button();
            this.checkBoxValidateMessage = new CheckBox();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvSVHScripts)).BeginInit();
            base.SuspendLayout();
            this.panel1.Controls.Add(this.dgvSVHScripts);
            this.panel1.Location = new Point(21, 9);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(414, 287);
            this.panel1.TabIndex = 13;
            this.dgvSVHScripts.AllowUserToAddRows = false;
            this.dgvSVHScripts.AllowUserToDeleteRows = false;
            this.dgvSVHScripts.AllowUserToResizeColumns = false;
            this.dgvSVHScripts.AllowUserToResizeRows = false;
            this.dgvSVHScripts.BackgroundColor = SystemColors.Window;
            this.dgvSVHScripts.BorderStyle = BorderStyle.None;
            this.dgvSVHScripts.CellBorderStyle = DataGridViewCellBorderStyle.Sunken;
            dataGridViewCellStyle2.Alignment = DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle2.BackColor = Color.FromArgb(192, 255, 192);
            dataGridViewCellStyle2.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Bold, GraphicsUnit.Point, 204);
            dataGridViewCellStyle2.ForeColor = SystemColors.WindowText;
            dataGridViewCellStyle2.SelectionBackColor = SystemColors.Highlight;
            dataGridViewCellStyle2.SelectionForeColor = SystemColors.HighlightText;
            dataGridViewCellStyle2.WrapMode = DataGridViewTriState.True;
            this.dgvSVHScripts.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle2;
            this.dgvSVHScripts.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvSVHScripts.Columns.AddRange(new DataGridViewColumn[] { this.clmnScriptCheck, this.clmnScripText, this.clmnScripName });
            this.dgvSVHScripts.Dock = DockStyle.Fill;
            this.dgvSVHScripts.EnableHeadersVisualStyles = false;
            this.dgvSVHScripts.GridColor = Color.White;
            this.dgvSVHScripts.Location = new Point(0, 0);
            this.dgvSVHScripts.MultiSelect = false;
            this.dgvSVHScripts.Name = "dgvSVHScripts";
            this.dgvSVHScripts.RowHeadersBorderStyle = DataGridViewHeaderBorderStyle.None;
            dataGridViewCellStyle3.Alignment = DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle3.BackColor = SystemColors.Control;
            dataGridViewCellStyle3.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Bold, GraphicsUnit.Point, 204);
            dataGridViewCellStyle3.ForeColor = SystemColors.WindowText;
            dataGridViewCellStyle3.SelectionBackColor = SystemColors.Highlight;
            dataGridViewCellStyle3.SelectionForeColor = SystemColors.HighlightText;
            dataGridViewCellStyle3.WrapMode = DataGridViewTriState.True;
            this.dgvSVHScripts.RowHeadersDefaultCellStyle = dataGridViewCellStyle3;
            this.dgvSVHScripts.RowHeadersVisible = false;
            this.dgvSVHScripts.RowHeadersWidthSizeMode = DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            this.dgvSVHScripts.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            this.dgvSVHScripts.ShowCellErrors = false;
            this.dgvSVHScripts.ShowCellToolTips = false;
            this.dgvSVHScripts.ShowEditingIcon = false;
            this.dgvSVHScripts.ShowRowErrors = false;
            this.dgvSVHScripts.Size = new Size(414, 287);
            this.dgvSVHScripts.TabIndex = 1;
            this.clmnScriptCheck.AutoSizeMode = DataGridViewAutoSizeColumnMode.DisplayedCells;
            this.clmnScriptCheck.HeaderText = "";
            this.clmnScriptCheck.Name = "clmnScriptCheck";
            this.clmnScriptCheck.Width = 5;
            this.clmnScripText.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            this.clmnScripText.HeaderText = "Отправка сообщений";
            this.clmnScripText.Name = "clmnScripText";
            this.clmnScripText.ReadOnly = true;
            this.clmnScripText.SortMode = DataGridViewColumnSortMode.NotSortable;
            this.clmnScripName.HeaderText = "Значение";
            this.clmnScripName.Name = "clmnScripName";
            this.clmnScripName.ReadOnly = true;
            this.clmnScripName.SortMode = DataGridViewColumnSortMode.NotSortable;
            this.clmnScripName.Visible = false;
            this.button2.DialogResult = DialogResult.Cancel;
            this.button2.Image = Properties.Resources._1316161686_001_05;
            this.button2.ImageAlign = ContentAlignment.MiddleLeft;
            this.button2.Location = new Point(227, 335);
            this.button2.Name = "button2";
            this.button2.Size = new Size(130, 30);
            this.button2.TabIndex = 9;
            this.button2.Text = "Отмена";
            this.button2.UseVisualStyleBackColor = true;
            this.button1.DialogResult = DialogResult.OK;
            this.button1.Image = Properties.Resources._1316161702_001_06;
            this.button1.ImageAlign = ContentAlignment.MiddleLeft;
            this.button1.Location = new Point(75, 335);
            this.button1.Name = "button1";
            this.button1.Size = new Size(130, 30);
            this.button1.TabIndex = 8;
            this.button1.Text = "Сохранить";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new EventHandler(this.button1_Click);
            this.checkBoxValidateMessage.AutoSize = true;
            this.checkBoxValidateMessage.Location = new Point(21, 302);
            this.checkBoxValidateMessage.Name = "checkBoxValidateMessage";
            this.checkBoxValidateMessage.Size = new Size(190, 17);
            this.checkBoxValidateMessage.TabIndex = 14;
            this.checkBoxValidateMessage.Text = "Проверять сообщения по схеме";
            this.checkBoxValidateMessage.UseVisualStyleBackColor = true;
            this.checkBoxValidateMessage.CheckedChanged += new EventHandler(this.checkBoxValidateMessage_CheckedChanged);
            base.AutoScaleDimensions = new SizeF(6f, 13f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.ClientSize = new Size(458, 373);
            base.Controls.Add(this.checkBoxValidateMessage);
            base.Controls.Add(this.button2);
            base.Controls.Add(this.button1);
            base.Controls.Add(this.panel1);
            base.FormBorderStyle = FormBorderStyle.FixedSingle;
            base.MaximizeBox = false;
            base.MinimizeBox = false;
            base.Name = "frmScript";
            base.ShowIcon = false;
            base.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Редактор сценариев";
            this.panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dgvSVHScripts)).EndInit();
            base.ResumeLayout(false);
            base.PerformLayout();
        }
    }
}
