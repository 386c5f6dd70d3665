/*
 * Lays out a fixed-size dialog holding two tables of error conditions. Both come from one helper,
 * so they share the same five columns. The tables are public fields: the caller fills them before
 * showing the dialog and reads them back after OK, because the form itself neither loads nor
 * stores any data.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace lorreVik
{
    /// <summary>
    /// Редактор условий ошибок ДО-1 и ДО-2; кнопки закрывают форму с результатом OK или Cancel.
    /// Столбцы каждой таблицы: признак наличия, текст 1, признак наличия, текст 2, описание.
    /// </summary>
    public class frmConst : Form
    {
        private GroupBox groupBox1;
        private GroupBox groupBox2;
        public DataGridView dgvDO1USl;
        public DataGridView dgvDO2USl;
        private Button button2;
        private Button button1;
        private IContainer components = null;

        public frmConst()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        //Таблица условий: флаг, текст, флаг, текст, описание
        private DataGridView CreateGrid(string sName)
        {
            DataGridView dgv = new DataGridView();
            // Users may add and delete rows, so the blank new-row line at the end also counts in
            // Rows when the table is read back.
            dgv.AllowUserToAddRows = true;
            dgv.AllowUserToDeleteRows = true;
            dgv.BackgroundColor = SystemColors.Window;
            dgv.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            dgv.Columns.AddRange(new DataGridViewColumn[] {
                new DataGridViewCheckBoxColumn { HeaderText = "Есть", Name = "clmnUsl1", Width = 40 },
                new DataGridViewTextBoxColumn { HeaderText = "Текст 1", Name = "clmnStr1", Width = 130 },
                new DataGridViewCheckBoxColumn { HeaderText = "Есть", Name = "clmnUsl2", Width = 40 },
                new DataGridViewTextBoxColumn { HeaderText = "Текст 2", Name = "clmnStr2", Width = 130 },
                new DataGridViewTextBoxColumn { HeaderText = "Описание ошибки", Name = "clmnDescription", AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill } });
            // Fill docking makes each grid take the whole inside of its group box.
            dgv.Dock = DockStyle.Fill;
            dgv.Name = sName;
            dgv.RowHeadersWidth = 24;
            return dgv;
        }

        private void InitializeComponent()
        {
            this.groupBox1 = new GroupBox();
            this.groupBox2 = new GroupBox();
            this.dgvDO1USl = CreateGrid("dgvDO1USl");
            this.dgvDO2USl = CreateGrid("dgvDO2USl");
            this.button2 = new Button();
            this.button1 = new Button();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            base.SuspendLayout();
            this.groupBox1.Controls.Add(this.dgvDO1USl);
            this.groupBox1.Location = new Point(12, 7);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new Size(579, 180);
            this.groupBox1.TabIndex = 1;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Условия отказа ДО-1";
            this.groupBox2.Controls.Add(this.dgvDO2USl);
            this.groupBox2.Location = new Point(12, 193);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new Size(579, 180);
            this.groupBox2.TabIndex = 2;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Условия отказа ДО-2";
            this.button2.DialogResult = DialogResult.Cancel;
            this.button2.Image = Properties.Resources._1316161686_001_05;
            this.button2.ImageAlign = ContentAlignment.MiddleLeft;
            this.button2.Location = new Point(454, 383);
            this.button2.Name = "button2";
            this.button2.Size = new Size(130, 30);
            this.button2.TabIndex = 4;
            this.button2.Text = "Отмена";
            this.button2.UseVisualStyleBackColor = true;
            this.button1.DialogResult = DialogResult.OK;
            this.button1.Image = Properties.Resources._1316161702_001_06;
            this.button1.ImageAlign = ContentAlignment.MiddleLeft;
            this.button1.Location = new Point(302, 383);
            this.button1.Name = "button1";
            this.button1.Size = new Size(130, 30);
            this.button1.TabIndex = 3;
            this.button1.Text = "Сохранить";
            this.button1.UseVisualStyleBackColor = true;
            base.AutoScaleDimensions = new SizeF(6f, 13f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.ClientSize = new Size(600, 456);
            base.Controls.Add(this.groupBox1);
            base.Controls.Add(this.groupBox2);
            base.Controls.Add(this.button2);
            base.Controls.Add(this.button1);
            base.FormBorderStyle = FormBorderStyle.FixedSingle;
            base.MaximizeBox = false;
            base.MinimizeBox = false;
            base.Name = "frmConst";
            base.ShowIcon = false;
            base.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Условия ошибок";
            this.groupBox1.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            base.ResumeLayout(false);
        }
    }
}
