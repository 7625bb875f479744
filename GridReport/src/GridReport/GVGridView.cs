/*
 * Wraps a DataGridView under a toolstrip so it can load and save delimited text files, and lets
 * host code read and write headers, rows, cells and integer blocks. The grid always keeps a blank
 * new-row line as its last row, so data-row counts are RowCount - 1, and tsCount shows that
 * number. NewFile is raised after a load or a clear with the data-row count, and
 * SelectedRowChanged is raised after a row-header click. Any FileDirectory other than an empty
 * string becomes the starting folder of both file dialogs.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;

namespace GridReport
{
    public partial class GVGridView : UserControl
    {
        /// <summary>
        /// Carries the index of the row that a row-header click made current.
        /// </summary>
        public class RowReady : EventArgs
        {
            int rowindex;
            public RowReady(int RowIndex)
            {
                rowindex = RowIndex;
            }

            public int RowIndex
            {
                get
                {
                    return rowindex;
                }
            }
        }

        /// <summary>
        /// Carries the number of data rows after a load, or 0 after a clear.
        /// </summary>
        public class FileReady : EventArgs
        {
            int count;
            public FileReady(int n)
            {
                count = n;
            }

            public int n
            {
                get
                {
                    return count;
                }
            }
        }

        public string FileDirectory;

        public delegate void gvRowEventHandler(object sender, RowReady e);
        public event gvRowEventHandler SelectedRowChanged;

        public delegate void gvNewFileEventHandler(object sender, FileReady e);
        public event gvNewFileEventHandler NewFile;

        public GVGridView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Stacks the grid under the toolstrip and gives it the rest of the control's height. This
        /// happens only at load, so later resizes of the control do not move the grid.
        /// </summary>
        private void GVGridView_Load(object sender, EventArgs e)
        {
            Report.Top = tsGrid.Top + tsGrid.Height;
            Report.Left = tsGrid.Left;
            Report.Width = this.Width ;
            Report.Height = this.Height - tsGrid.Height ;
        }

        //public methods and properties---------------
        public string Title
        {
            get
            {
                return tsTitle.Text;
            }
            set
            {
                tsTitle.Text = value;
            }
        }

        /// <summary>
        /// Reuses existing columns by position and adds new ones named "col" plus the index.
        /// Surplus columns are kept with blank headers. For example, with 3 columns, 5 names add
        /// col3 and col4, while 2 names blank column 2's header.
        /// </summary>
        public void WriteHeaders(string[] Names)
        {
            for (int i = 0; i < Names.Length; i++)
            {
                if (i > Report.ColumnCount - 1) Report.Columns.Add("col" + Convert.ToString(i), Names[i]);  
                else Report.Columns[i].HeaderText = Names[i];
            }

            for (int i = Names.Length; i < Report.Columns.Count; i++)
            {
                Report.Columns[i].HeaderText = "";
            }
            
            Report.AutoResizeColumns();
        }

        /// <summary>
        /// Returns every column header, including blanked ones, so Length can exceed what
        /// WriteHeaders was last given.
        /// </summary>
        public void ReadHeaders(ref int Length, ref string[] Data)
        {
            Length = Report.ColumnCount;
            Data = new string[Length];
            for (int i = 0; i < Length; i++) Data[i] = Convert.ToString(Report.Columns[i].HeaderText);
        }

        private void tsClear_Click(object sender, EventArgs e)
        {
            Clear();
            OnNewFile(new FileReady(0));
        }

        /// <summary>
        /// Saves the header line and then every data row, one line each. The separator follows the
        /// chosen extension: exactly ".csv" gives a comma, and anything else, including ".CSV",
        /// gives a space.
        /// </summary>
        private void tsSave_Click(object sender, EventArgs e)
        {
            int i, j;
            FileInfo f;
            string Sep;
            StreamWriter sw;

            if (FileDirectory != "") saveFD.InitialDirectory = FileDirectory;
            saveFD.Filter = "csv files (*.csv)|*.csv|txt files (*.txt)|*.txt";
            if (saveFD.ShowDialog() == System.Windows.Forms.DialogResult.Cancel) return;
            f = new FileInfo(saveFD.FileName);
            if (f.Extension == ".csv") Sep = ","; else Sep = " ";

            // AutoFlush pushes each write to the file at once, and the finally block closes the
            // writer even if a write throws.
            sw = new StreamWriter(saveFD.FileName);
            sw.AutoFlush = true;

            try
            {
                //header
                for (i = 0; i < Report.ColumnCount - 1; i++)
                {
                    sw.Write(Report.Columns[i].HeaderText + Sep);
                }
                // After the loop i is the last column index, so the last field ends the line with
                // no separator after it. A grid with no columns writes an empty file.
                if (i < Report.ColumnCount) sw.WriteLine((Report.Columns[i].HeaderText));
                
                //lines
                for (j = 0; j < Report.RowCount - 1; j++)
                {
                    // The new-row line is left out by the outer bound. Each cell but the last is
                    // followed by Sep, and i then indexes the last cell, which ends the line.
                    for (i = 0; i < Report.ColumnCount - 1; i++)
                    {
                        sw.Write(Convert.ToString(Report.Rows[j].Cells[i].Value) + Sep);
                    }
                    sw.WriteLine(Convert.ToString(Report.Rows[j].Cells[i].Value));
                }
            }
            finally
            {
                sw.Close();
            }
        }

        /// <summary>
        /// Replaces the grid with a file's contents: the first line gives the column headers, and
        /// each later line gives one row.
        /// </summary>
        private void tsLoad_Click(object sender, EventArgs e)
        {
            string[] arr;
            FileInfo f;
            char Sep;
            StreamReader sr;
            string s;
            int i;
            
            if (FileDirectory != "") openFD.InitialDirectory = FileDirectory;
            openFD.Filter = "csv files (*.csv)|*.csv|txt files (*.txt)|*.txt|all files (*.*)|*.*";
            if (openFD.ShowDialog() == System.Windows.Forms.DialogResult.Cancel) return;


            if (!File.Exists(openFD.FileName)) return;

            //get file ext
            f = new FileInfo(openFD.FileName);
            // An empty file has no header line, and the grid is left as it is.
            if (f.Length == 0) return;
            // As in saving, only the exact ".csv" extension splits on commas, and every other file
            // splits on spaces.
            if (f.Extension == ".csv") Sep = ','; else Sep = ' ';

            // The rows go before the columns: Mono's grid otherwise blanks the last row loaded
            // after some histories of deletes.
            Report.Rows.Clear();
            Report.Columns.Clear();

            //vytvorenie stlpcov
            sr = new StreamReader(openFD.FileName);
            try
            {
                // One column per field of the first line. For example, "a,b,c" makes col0, col1
                // and col2 with headers a, b and c.
                arr = sr.ReadLine().Split(Sep);
                for (i = 0; i < arr.Length; i++) Report.Columns.Add("col" + Convert.ToString(i), arr[i]);

                //nacitanie riadkov
                while (sr.Peek() != -1)
                {
                    s = sr.ReadLine();
                    arr = s.Split(Sep);
                    Report.Rows.Add(arr);
                }

                // The count excludes the new-row line, matching the value passed to NewFile below.
                tsCount.Text = Convert.ToString(Report.RowCount - 1);
            }
            finally
            {
                sr.Close();
            }

            Report.AutoResizeColumns();

            OnNewFile(new FileReady(Report.RowCount - 1));
        }

        private void tsDeleteItem_Click(object sender, EventArgs e)
        {
            DeleteRow();
        }

        /// <summary>
        /// Removes the top row RowCount - 1 times, leaving only the new-row line, while columns and
        /// headers stay. For example, with RowCount 4, three removals leave RowCount 1, and the
        /// count shows 0.
        /// </summary>
        public void Clear()
        {
            int n = Report.RowCount;
            for (int i = 1; i < n; i++) Report.Rows.RemoveAt(0);
            tsCount.Text = Convert.ToString(Report.RowCount - 1);
        }

        /// <summary>
        /// Makes the first cell of the row current. This does not raise SelectedRowChanged, which
        /// only a row-header click raises.
        /// </summary>
        public void SelectRow(int Index)
        {
            Report.CurrentCell = Report.Rows[Index].Cells[0];
        }
        /// <summary>
        /// Convert.ToString turns a null cell into an empty string, so every returned entry is
        /// non-null.
        /// </summary>
        public void ReadRow(int Index,ref int Length, ref string[] Data)
        {
            Length = Report.ColumnCount;
            Data = new string[Length];
            for (int i = 0; i < Length; i++) Data[i] = Convert.ToString(Report.Rows[Index].Cells[i].Value);
        }
        public void ReadSelectedRow(ref int Length, ref string[] Data)
        {
            Length = Report.ColumnCount;
            Data = new string[Length];
            for (int i = 0; i < Length; i++) Data[i] = Convert.ToString(Report.CurrentRow.Cells[i].Value);
        }

        /// <summary>
        /// Writes into the current row from column 0. Data longer than the column count writes
        /// nothing, and shorter Data leaves the trailing cells unchanged.
        /// </summary>
        public void WriteSelectedRow(string[] Data)
        {
            int i;

            if (Data.Length > Report.ColumnCount) return;
            if (Report.CurrentRow == null) return;
            int row = Report.CurrentRow.Index;
            // The blank new-row line keeps no values, so a row is added in its place first.
            if (row == Report.RowCount - 1) Report.Rows.Add();
            for (i = 0; i < Data.Length; i++) Report.Rows[row].Cells[i].Value = Data[i];
            Report.AutoResizeColumns();
            tsCount.Text = Convert.ToString(Report.RowCount - 1);
            // Moves on to the next row, so repeated calls fill consecutive rows.
            Report.CurrentCell = Report[0, row + 1];
            Report.AutoResizeColumns();
        }

        /// <summary>
        /// Grows the grid with empty-header columns until Data fits, then appends the row below the
        /// existing data and makes it current.
        /// </summary>
        public void AddRow(string[] Data)
        {
            int i;
            if (Data.Length > Report.ColumnCount) //add columns
            {
                for (i = Report.ColumnCount; i < Data.Length; i++) Report.Columns.Add("col" + Convert.ToString(i), "");
            }
            Report.Rows.Add(Data);
            Report.AutoResizeColumns();
            // The row just added sits above the blank new-row line.
            Report.CurrentCell = Report.Rows[Report.RowCount - 2].Cells[0];
            tsCount.Text = Convert.ToString(Report.RowCount - 1);
        }

        /// <summary>
        /// With OverwriteDuplicate, the first row whose first cell equals Data[0] is overwritten.
        /// If none matches, the loop ends with i at the new-row line's index, and Rows.Add inserts
        /// a blank row there, so i names the added row. For example, with 3 data rows and no match,
        /// i is 3, and row 3 becomes the new row.
        /// </summary>
        public void AddRow(string[] Data, bool OverwriteDuplicate)
        {
            int i;
            if (Data.Length > Report.ColumnCount) //add columns
            {
                for (i = Report.ColumnCount; i < Data.Length; i++) Report.Columns.Add("col" + Convert.ToString(i), "");
            }

            //find duplicate
            if (OverwriteDuplicate)
            {
                for (i = 0; i < Report.RowCount - 1; i++)
                {
                    if (Convert.ToString(Report.Rows[i].Cells[0].Value) == (Data[0])) break;
                }
                if (i == Report.RowCount - 1) Report.Rows.Add();
            }
            else
            {
                // RowCount - 1 is the new-row line's index, and Rows.Add puts the fresh row at
                // that index.
                i = Report.RowCount - 1;
                Report.Rows.Add();
            }
            
            Report.Rows[i].SetValues(Data);
            Report.CurrentCell = Report[0, i];
            tsCount.Text = Convert.ToString(Report.RowCount - 1);
            Report.AutoResizeColumns(); 
        }

        /// <summary>
        /// The bound keeps the new-row line from being removed, since it can't be deleted like a
        /// data row.
        /// </summary>
        public void DeleteRow()
        {
            if (Report.CurrentRow.Index < Report.RowCount-1) Report.Rows.RemoveAt(Report.CurrentRow.Index);
        }

        /// <summary>
        /// Compares Keyword exactly, case included, with the first-column text of each data row.
        /// Matching indexes are appended to the caller's list without clearing it, and an empty
        /// Keyword leaves the list unchanged.
        /// </summary>
        public void Find(string Keyword, ref List<int> Indexes)
        {
            int i;
            if (Keyword == "") return;
            for (i = 0; i < Report.RowCount - 1; i++)
            {
                if (Keyword == Convert.ToString(Report.Rows[i].Cells[0].Value)) Indexes.Add(i);
            }
        }

        public void ReadSelectedCell(ref string data)
        {
            data = Convert.ToString(Report.CurrentCell.Value);
        }

        public void WriteSelectedCell(string data)
        {
            Report.CurrentCell.Value = data;
        }

        /// <summary>
        /// Copies the data rows into ints. An empty cell becomes UInt16.MaxValue (65535), and any
        /// other cell goes through Convert.ToInt16, which throws on text that is not numeric or
        /// lies outside the short range.
        /// </summary>
        public void ReadData(ref int cols, ref int rows, ref int[,] data)
        {
            rows = Report.RowCount -1;
            cols = Report.ColumnCount;
            // The array is indexed [column, row]. The row count drops one, so the blank new-row
            // line is left out.
            data = new int[cols,rows];
            for (int j = 0; j < rows; j++)
                for (int i = 0; i < cols; i++)
                {
                    if (Convert.ToString(Report.Rows[j].Cells[i].Value)=="") data[i, j]= UInt16.MaxValue;
                    else data[i, j] = Convert.ToInt16(Report.Rows[j].Cells[i].Value);
                }
        }

        /// <summary>
        /// Writes a [column, row] block, laid out as ReadData returns it, starting at the given
        /// cell and clipped to the grid. For example, with 5 columns, colStart 3 and a block 4
        /// columns wide, c becomes 2. A start equal to the count writes nothing.
        /// </summary>
        public void WriteData(int colStart, int rowStart, int[,] data)
        {
            int c, r, i, j;
            if (data == null) return;
            if (rowStart > Report.RowCount) return;
            if (colStart > Report.ColumnCount) return;

            c = data.GetLength(0);
            if (c > Report.ColumnCount - colStart) c = Report.ColumnCount - colStart;

            r = data.GetLength(1);
            if (r > Report.RowCount - rowStart) r = Report.RowCount - rowStart;

            for (i = 0; i < r; i++)
            {
                for (j = 0; j < c; j++)
                {
                    Report.Rows[rowStart + i].Cells[colStart + j].Value = Convert.ToString(data[j, i]);
                }
            }

            Report.AutoResizeColumns();
            // Scrolls so that the row and column just before the block are the first shown, which
            // keeps the block in view with one line of context.
            if (rowStart >= 1) Report.FirstDisplayedScrollingRowIndex = rowStart - 1;
            if (colStart >= 1) Report.FirstDisplayedScrollingColumnIndex = colStart - 1;
        }
        //---------------------------------------------------

        private void Report_MouseClick(object sender, MouseEventArgs e)
        {
            // Raised only by clicks on a row header, not by keyboard or cell selection. Mono's
            // grid raises no RowHeaderMouseClick and leaves the current row, so the click is hit
            // tested here and its row made current.
            DataGridView.HitTestInfo hit = Report.HitTest(e.X, e.Y);
            // Clicks on cells, column headers or empty space are ignored.
            if (hit.Type != DataGridViewHitTestType.RowHeader) return;
            Report.CurrentCell = Report.Rows[hit.RowIndex].Cells[0];
            OnSelectedRowChanged(new RowReady(hit.RowIndex));
        }

        /// <summary>
        /// Raises the event only when a handler is attached, and derived classes can override it to
        /// act before or instead of raising.
        /// </summary>
        protected virtual void OnSelectedRowChanged(RowReady e)
        {
            if (SelectedRowChanged != null) SelectedRowChanged(this, e);
        }

        /// <summary>
        /// Raises NewFile only when a handler is attached, following the same pattern as
        /// OnSelectedRowChanged.
        /// </summary>
        protected virtual void OnNewFile(FileReady e)
        {
            if (NewFile != null) NewFile(this, e);
        }
    }
}
