/*
 * Settings dialog with a send-interval text box and a user grid that is edited in place. InitGrid
 * lays out a five-column header row. The add button appends rows that rely on those columns: name,
 * identifier, an active check box, and two folder cells whose editor button opens a folder browser
 * and writes the chosen path back. The delete button removes the selected rows, and Save and
 * Cancel close the form by setting DialogResult. The grid is public so outside code can fill and
 * read it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace lorreVik
{
    public class frmSettings : Form
    {
        private Button button2;
        private Button button1;
        private GroupBox groupBox1;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.TextBox txtSendInerval;
        private System.Windows.Forms.Label label1;
        private GroupBox GridGroup;
        public SourceGrid2.Grid gridUsers;
        private Button button4;
        private Button button5;
        private FolderBrowserDialog folderBrowserDialog1;
        private OpenFileDialog openFileDialog1;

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
            ComponentResourceManager resources = new ComponentResourceManager(typeof(frmSettings));
            this.groupBox1 = new GroupBox();
            this.label8 = new System.Windows.Forms.Label();
            this.txtSendInerval = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.GridGroup = new GroupBox();
            this.gridUsers = new SourceGrid2.Grid();
            this.folderBrowserDialog1 = new FolderBrowserDialog();
            this.openFileDialog1 = new OpenFileDialog();
            this.button4 = new Button();
            this.button5 = new Button();
            this.button2 = new Button();
            this.button1 = new Button();
            this.groupBox1.SuspendLayout();
            this.GridGroup.SuspendLayout();
            base.SuspendLayout();
            this.groupBox1.Controls.Add(this.label8);
            this.groupBox1.Controls.Add(this.txtSendInerval);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Location = new Point(11, 7);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new Size(579, 55);
            this.groupBox1.TabIndex = 8;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Параметры обработки сообщений";
            this.label8.AutoSize = true;
            this.label8.Location = new Point(241, 25);
            this.label8.Name = "label8";
            this.label8.Size = new Size(28, 13);
            this.label8.TabIndex = 4;
            this.label8.Text = "сек.";
            this.txtSendInerval.Location = new Point(178, 22);
            this.txtSendInerval.Name = "txtSendInerval";
            this.txtSendInerval.Size = new Size(61, 20);
            this.txtSendInerval.TabIndex = 2;
            this.label1.AutoSize = true;
            this.label1.Location = new Point(9, 25);
            this.label1.Name = "label1";
            this.label1.Size = new Size(166, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Интервал отправки сообщений";
            this.GridGroup.Controls.Add(this.gridUsers);
            this.GridGroup.Controls.Add(this.button4);
            this.GridGroup.Controls.Add(this.button5);
            this.GridGroup.Location = new Point(12, 68);
            this.GridGroup.Name = "GridGroup";
            this.GridGroup.Size = new Size(579, 365);
            this.GridGroup.TabIndex = 9;
            this.GridGroup.TabStop = false;
            this.GridGroup.Text = "Пользователи предварительного информирования";
            this.gridUsers.AutoSizeMinHeight = 10;
            this.gridUsers.AutoSizeMinWidth = 30;
            this.gridUsers.AutoStretchColumnsToFitWidth = true;
            this.gridUsers.AutoStretchRowsToFitHeight = false;
            this.gridUsers.BackgroundImageLayout = ImageLayout.None;
            this.gridUsers.BorderStyle = BorderStyle.FixedSingle;
            this.gridUsers.ContextMenuStyle = SourceGrid2.ContextMenuStyle.None;
            this.gridUsers.CustomSort = true;
            this.gridUsers.FocusStyle = SourceGrid2.FocusStyle.None;
            this.gridUsers.GridToolTipActive = true;
            this.gridUsers.Location = new Point(11, 16);
            this.gridUsers.Name = "gridUsers";
            this.gridUsers.Size = new Size(526, 343);
            this.gridUsers.SpecialKeys = SourceGrid2.GridSpecialKeys.None;
            this.gridUsers.TabIndex = 10;
            this.openFileDialog1.Filter = "ed2viewer.exe|ed2viewer.exe";
            this.button4.Image = Properties.Resources.del;
            this.button4.Location = new Point(543, 50);
            this.button4.Name = "button4";
            this.button4.Size = new Size(29, 24);
            this.button4.TabIndex = 9;
            this.button4.UseVisualStyleBackColor = true;
            this.button4.Click += new EventHandler(this.button4_Click);
            this.button5.Image = Properties.Resources._1337325443_bullet_add;
            this.button5.Location = new Point(543, 16);
            this.button5.Name = "button5";
            this.button5.Size = new Size(29, 24);
            this.button5.TabIndex = 8;
            this.button5.UseVisualStyleBackColor = true;
            this.button5.Click += new EventHandler(this.button5_Click);
            this.button2.Image = Properties.Resources._1316161686_001_05;
            this.button2.ImageAlign = ContentAlignment.MiddleLeft;
            this.button2.Location = new Point(454, 439);
            this.button2.Name = "button2";
            this.button2.Size = new Size(130, 30);
            this.button2.TabIndex = 7;
            this.button2.Text = "Отмена";
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new EventHandler(this.button2_Click);
            this.button1.Image = Properties.Resources._1316161702_001_06;
            this.button1.ImageAlign = ContentAlignment.MiddleLeft;
            this.button1.Location = new Point(302, 439);
            this.button1.Name = "button1";
            this.button1.Size = new Size(130, 30);
            this.button1.TabIndex = 6;
            this.button1.Text = "Сохранить";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new EventHandler(this.button1_Click);
            base.AutoScaleDimensions = new SizeF(6f, 13f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.ClientSize = new Size(600, 477);
            base.Controls.Add(this.GridGroup);
            base.Controls.Add(this.groupBox1);
            base.Controls.Add(this.button2);
            base.Controls.Add(this.button1);
            base.FormBorderStyle = FormBorderStyle.FixedSingle;
            base.Icon = (Icon)resources.GetObject("$this.Icon");
            base.MaximizeBox = false;
            base.MinimizeBox = false;
            base.Name = "frmSettings";
            this.Text = "Настройки";
            base.Load += new EventHandler(this.frmSettings_Load);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.GridGroup.ResumeLayout(false);
            base.ResumeLayout(false);
        }

        private IContainer components = null;

        public frmSettings()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A DialogResult other than None closes a form shown with ShowDialog, so Save returns OK
        /// to the caller and Cancel returns Cancel.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            DialogResult = System.Windows.Forms.DialogResult.OK;
        }

        private void button2_Click(object sender, EventArgs e)
        {
            DialogResult = System.Windows.Forms.DialogResult.Cancel;
        }

        /// <summary>
        /// Call once before any row is added: it sets five columns and makes row 0 the fixed
        /// header, so user rows start at index 1.
        /// </summary>
        public void InitGrid()
        {
            gridUsers.BorderStyle = BorderStyle.FixedSingle;
            gridUsers.ColumnsCount = 5;
            gridUsers.Selection.SelectionMode = SourceGrid2.GridSelectionMode.Row;
            gridUsers.FixedRows = 1;

            this.gridUsers.Rows.Insert(0);

            gridUsers[0, 0] = new SourceGrid2.Cells.Real.ColumnHeader("Имя");
            gridUsers[0, 1] = new SourceGrid2.Cells.Real.ColumnHeader("Идентификатор");
            gridUsers[0, 2] = new SourceGrid2.Cells.Real.ColumnHeader("Активный");
            gridUsers[0, 3] = new SourceGrid2.Cells.Real.ColumnHeader("Входящий каталог");
            gridUsers[0, 4] = new SourceGrid2.Cells.Real.ColumnHeader("Исходящий каталог");

            this.gridUsers.Columns[0].Width = 100;
            this.gridUsers.Columns[1].Width = 110;
            this.gridUsers.Columns[2].Width = 70;
            this.gridUsers.Columns[3].Width = 120;
            this.gridUsers.Columns[4].Width = 120;
        }

        private void button5_Click(object sender, EventArgs e)
        {
            // Rows.Count is one past the last index, so the new row goes at the end: with a header
            // and two users, Count is 3, the row lands at index 3 and its default name ends in 3.
            int lastRow = this.gridUsers.Rows.Count;
            this.gridUsers.Rows.Insert(lastRow);
            gridUsers[lastRow, 0] = new SourceGrid2.Cells.Real.Cell("Пользоовтель" + lastRow.ToString(), typeof(System.String));
            gridUsers[lastRow, 1] = new SourceGrid2.Cells.Real.Cell("", typeof(System.String));
            gridUsers[lastRow, 2] = new SourceGrid2.Cells.Real.CheckBox(false);
            gridUsers[lastRow, 3] = new SourceGrid2.Cells.Real.Cell("", typeof(System.String));
            gridUsers[lastRow, 4] = new SourceGrid2.Cells.Real.Cell("", typeof(System.String));

            // One editor serves both folder cells of this row; its button raises DialogOpen, which
            // CellButtonGrid_Click handles.
            SourceGrid2.DataModels.EditorTextBoxButton dm = new SourceGrid2.DataModels.EditorTextBoxButton(typeof(System.String));
            dm.AttachEditorControl(this.gridUsers.ScrollablePanel);
            dm.GetEditorTextBoxTypedButton(this.gridUsers).DialogOpen += new EventHandler(CellButtonGrid_Click);
                       
            this.gridUsers[lastRow, 3].DataModel = dm;
            this.gridUsers[lastRow, 4].DataModel = dm;
        }

        /// <summary>
        /// sender is the editor's text box; setting its Value puts the chosen folder into the cell,
        /// and cancelling the dialog leaves the cell as it was.
        /// </summary>
        public void CellButtonGrid_Click(object sender, EventArgs e)
        {

            if (folderBrowserDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                SourceLibrary.Windows.Forms.TextBoxTypedButton btn = (SourceLibrary.Windows.Forms.TextBoxTypedButton)sender;
                btn.Value = folderBrowserDialog1.SelectedPath;
            }
        }

        private void button4_Click(object sender, EventArgs e)
        {
            SourceGrid2.RowInfo[] sr = gridUsers.Selection.SelectedRows;
                       
            foreach (SourceGrid2.RowInfo q in sr)
                gridUsers.Rows.Remove(q.Index);

            // A count above 1 means a user row is left below the header, so focus moves to the
            // first one.
            if (this.gridUsers.RowsCount > 1)
                this.gridUsers.Rows[1].Focus();
        }

        private void button3_Click(object sender, EventArgs e)
        {
            if (openFileDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
            }
        }

        private void frmSettings_Load(object sender, EventArgs e)
        { }
    }
}
