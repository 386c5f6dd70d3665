// Stand-in for the SourceGrid2 grid library (no package registry serves it): the cells, the
// text editor with a button, and the SourceLibrary TextBoxTypedButton that it shows.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SourceGrid2.Cells
{
    public interface ICell
    {
        object Value { get; set; }
        DataModels.EditorTextBoxButton DataModel { get; set; }
        Grid Grid { get; set; }
    }
}

namespace SourceGrid2.Cells.Real
{
    public class Cell : ICell
    {
        public object Value { get; set; }
        public DataModels.EditorTextBoxButton DataModel { get; set; }
        public Grid Grid { get; set; }

        /// <summary>
        /// The type argument is ignored and DataModel stays null, so the cell has no editor unless
        /// one is assigned; SourceGrid2 builds a data model for that type here.
        /// </summary>
        public Cell(object value, Type type)
        {
            Value = value;
        }
    }

    public class CheckBox : Cell
    {
        public CheckBox(bool value) : base(value, typeof(bool)) { }
    }

    public class ColumnHeader : Cell
    {
        public ColumnHeader(string value) : base(value, typeof(string)) { }
    }
}

namespace SourceGrid2.DataModels
{
    public class EditorTextBoxButton
    {
        SourceLibrary.Windows.Forms.TextBoxTypedButton m_Editor = new SourceLibrary.Windows.Forms.TextBoxTypedButton();

        public EditorTextBoxButton(Type type)
        {
            m_Editor.Visible = false;
        }

        public void AttachEditorControl(Control panel)
        {
            panel.Controls.Add(m_Editor);
        }

        public SourceLibrary.Windows.Forms.TextBoxTypedButton GetEditorTextBoxTypedButton(Grid grid)
        {
            return m_Editor;
        }

        internal void StartEdit(Cells.ICell cell, Rectangle bounds)
        {
            m_Editor.m_Cell = null;
            m_Editor.Value = cell.Value;
            m_Editor.m_Cell = cell;
            m_Editor.Bounds = bounds;
            m_Editor.Visible = true;
            m_Editor.BringToFront();
            m_Editor.Focus();
        }
    }
}

namespace SourceLibrary.Windows.Forms
{
    public class TextBoxTypedButton : UserControl
    {
        TextBox m_TextBox = new TextBox();
        Button m_Button = new Button();
        internal SourceGrid2.Cells.ICell m_Cell;

        public event EventHandler DialogOpen;

        public TextBoxTypedButton()
        {
            m_Button.Text = "...";
            m_Button.Width = 24;
            m_Button.Dock = DockStyle.Right;
            m_TextBox.Dock = DockStyle.Fill;
            Controls.Add(m_TextBox);
            Controls.Add(m_Button);
            m_Button.Click += delegate { if (DialogOpen != null) DialogOpen(this, EventArgs.Empty); };
            m_TextBox.TextChanged += delegate { Value = m_TextBox.Text; };
            Leave += delegate { Visible = false; m_Cell = null; };
        }

        // The value being edited; it is written into the edited cell as it changes.
        public object Value
        {
            get { return m_TextBox.Text; }
            set
            {
                string text = Convert.ToString(value);
                if (m_TextBox.Text != text) m_TextBox.Text = text;
                if (m_Cell == null) return;
                m_Cell.Value = text;
                m_Cell.Grid.RefreshCell(m_Cell);
            }
        }
    }
}
