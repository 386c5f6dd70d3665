// Stand-in for the SourceGrid2 grid library (no package registry serves it): only the members
// that lorreVik calls. The grid keeps its cells itself and shows them in a DataGridView; the
// fixed row 0 gives the column captions.
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using SourceGrid2.Cells;

namespace SourceGrid2
{
    public enum ContextMenuStyle { None }
    public enum FocusStyle { None }
    public enum GridSpecialKeys { None }
    public enum GridSelectionMode { Cell, Row }

    public class RowInfo
    {
        internal Grid m_Grid;
        internal ICell[] m_Cells;

        public int Index
        {
            get { return m_Grid.Rows.m_List.IndexOf(this); }
        }

        public void Focus()
        {
            int r = Index - m_Grid.FixedRows;
            if (r < 0 || r >= m_Grid.m_View.Rows.Count) return;
            m_Grid.m_View.ClearSelection();
            m_Grid.m_View.CurrentCell = m_Grid.m_View.Rows[r].Cells[0];
            m_Grid.m_View.Rows[r].Selected = true;
        }
    }

    public class RowsCollection
    {
        internal Grid m_Grid;
        internal List<RowInfo> m_List = new List<RowInfo>();

        public int Count
        {
            get { return m_List.Count; }
        }

        public RowInfo this[int index]
        {
            get { return m_List[index]; }
        }

        public void Insert(int index)
        {
            m_List.Insert(index, new RowInfo { m_Grid = m_Grid, m_Cells = new ICell[m_Grid.ColumnsCount] });
            m_Grid.Sync();
        }

        public void Remove(int index)
        {
            m_List.RemoveAt(index);
            m_Grid.Sync();
        }
    }

    public class ColumnInfo
    {
        internal Grid m_Grid;
        int m_Width = 80;

        public int Width
        {
            get { return m_Width; }
            set { m_Width = value; m_Grid.Sync(); }
        }
    }

    public class ColumnsCollection
    {
        internal List<ColumnInfo> m_List = new List<ColumnInfo>();

        public ColumnInfo this[int index]
        {
            get { return m_List[index]; }
        }
    }

    public class Selection
    {
        internal Grid m_Grid;

        public GridSelectionMode SelectionMode
        {
            get { return m_Grid.m_View.SelectionMode == DataGridViewSelectionMode.FullRowSelect ? GridSelectionMode.Row : GridSelectionMode.Cell; }
            set { m_Grid.m_View.SelectionMode = value == GridSelectionMode.Row ? DataGridViewSelectionMode.FullRowSelect : DataGridViewSelectionMode.CellSelect; }
        }

        public RowInfo[] SelectedRows
        {
            get
            {
                List<RowInfo> res = new List<RowInfo>();
                foreach (DataGridViewRow row in m_Grid.m_View.SelectedRows)
                    res.Add(m_Grid.Rows[row.Index + m_Grid.FixedRows]);
                return res.ToArray();
            }
        }
    }

    public class Grid : UserControl
    {
        internal DataGridView m_View = new DataGridView();
        bool m_Syncing;
        int m_FixedRows;

        public RowsCollection Rows { get; private set; }
        public ColumnsCollection Columns { get; private set; }
        public Selection Selection { get; private set; }

        /// <summary>
        /// These settings are only stored in this stub and change nothing on screen; in
        /// SourceGrid2, AutoStretchColumnsToFitWidth and AutoStretchRowsToFitHeight stretch columns
        /// or rows to fill the grid.
        /// </summary>
        public int AutoSizeMinHeight { get; set; }
        public int AutoSizeMinWidth { get; set; }
        public bool AutoStretchColumnsToFitWidth { get; set; }
        public bool AutoStretchRowsToFitHeight { get; set; }
        public ContextMenuStyle ContextMenuStyle { get; set; }
        public bool CustomSort { get; set; }
        public FocusStyle FocusStyle { get; set; }
        public bool GridToolTipActive { get; set; }
        public GridSpecialKeys SpecialKeys { get; set; }

        public Grid()
        {
            Rows = new RowsCollection { m_Grid = this };
            Columns = new ColumnsCollection();
            Selection = new Selection { m_Grid = this };
            m_View.Dock = DockStyle.Fill;
            m_View.AllowUserToAddRows = false;
            m_View.AllowUserToDeleteRows = false;
            m_View.RowHeadersVisible = false;
            m_View.MultiSelect = false;
            m_View.CellValueChanged += new DataGridViewCellEventHandler(View_CellValueChanged);
            m_View.CurrentCellDirtyStateChanged += new EventHandler(View_CurrentCellDirtyStateChanged);
            m_View.CellBeginEdit += new DataGridViewCellCancelEventHandler(View_CellBeginEdit);
            Controls.Add(m_View);
        }

        public Control ScrollablePanel
        {
            get { return m_View; }
        }

        public int RowsCount
        {
            get { return Rows.Count; }
        }

        public int ColumnsCount
        {
            get { return Columns.m_List.Count; }
            set
            {
                while (Columns.m_List.Count < value) Columns.m_List.Add(new ColumnInfo { m_Grid = this });
                if (Columns.m_List.Count > value) Columns.m_List.RemoveRange(value, Columns.m_List.Count - value);
                foreach (RowInfo row in Rows.m_List) Array.Resize(ref row.m_Cells, value);
                Sync();
            }
        }

        /// <summary>
        /// Fixed rows are not drawn as rows in this stub: row 0 only supplies column captions and
        /// any further fixed rows are hidden, whereas SourceGrid2 shows fixed rows as rows that
        /// stay in place while scrolling.
        /// </summary>
        public int FixedRows
        {
            get { return m_FixedRows; }
            set { m_FixedRows = value; Sync(); }
        }

        public ICell this[int row, int col]
        {
            get { return Rows[row].m_Cells[col]; }
            set
            {
                Rows[row].m_Cells[col] = value;
                if (value != null) value.Grid = this;
                Sync();
            }
        }

        // Rebuilds the shown table from the cells: fixed rows become the column captions.
        internal void Sync()
        {
            m_Syncing = true;
            m_View.Rows.Clear();
            m_View.Columns.Clear();
            for (int c = 0; c < ColumnsCount; c++)
            {
                DataGridViewTextBoxColumn col = new DataGridViewTextBoxColumn();
                col.SortMode = DataGridViewColumnSortMode.NotSortable;
                col.Width = Columns[c].Width;
                if (m_FixedRows > 0 && Rows.Count > 0 && Rows[0].m_Cells[c] != null)
                    col.HeaderText = Convert.ToString(Rows[0].m_Cells[c].Value);
                m_View.Columns.Add(col);
            }
            for (int r = m_FixedRows; r < Rows.Count && ColumnsCount > 0; r++)
            {
                DataGridViewRow row = m_View.Rows[m_View.Rows.Add()];
                for (int c = 0; c < ColumnsCount; c++)
                {
                    ICell cell = Rows[r].m_Cells[c];
                    if (cell is Cells.Real.CheckBox)
                        row.Cells[c] = new DataGridViewCheckBoxCell();
                    if (cell != null)
                        row.Cells[c].Value = cell.Value;
                }
            }
            m_Syncing = false;
        }

        // Shows a value that was changed outside the table, such as by an editor.
        internal void RefreshCell(ICell cell)
        {
            for (int r = m_FixedRows; r < Rows.Count; r++)
            {
                int c = Array.IndexOf(Rows[r].m_Cells, cell);
                if (c < 0) continue;
                m_Syncing = true;
                m_View.Rows[r - m_FixedRows].Cells[c].Value = cell.Value;
                m_Syncing = false;
            }
        }

        void View_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            if (m_Syncing || e.RowIndex < 0) return;
            ICell cell = Rows[e.RowIndex + m_FixedRows].m_Cells[e.ColumnIndex];
            if (cell != null) cell.Value = m_View.Rows[e.RowIndex].Cells[e.ColumnIndex].Value;
        }

        void View_CurrentCellDirtyStateChanged(object sender, EventArgs e)
        {
            // A tick is written to the cell at once, not when the table cell is left.
            if (m_View.CurrentCell is DataGridViewCheckBoxCell)
                m_View.CommitEdit(DataGridViewDataErrorContexts.Commit);
        }

        void View_CellBeginEdit(object sender, DataGridViewCellCancelEventArgs e)
        {
            ICell cell = Rows[e.RowIndex + m_FixedRows].m_Cells[e.ColumnIndex];
            if (cell == null || cell.DataModel == null) return;
            // A cell with an editor of its own is edited in that editor, placed over the cell.
            e.Cancel = true;
            cell.DataModel.StartEdit(cell, m_View.GetCellDisplayRectangle(e.ColumnIndex, e.RowIndex, false));
        }
    }
}
