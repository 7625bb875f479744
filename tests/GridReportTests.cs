/*
 * Drives GVGridView through its public methods and its tool-strip buttons. Rows are added, found,
 * overwritten, deleted, saved to CSV, cleared and loaded back, and numeric blocks and selected
 * cells are read and written. Row wraps ReadRow so that each assertion compares one row's cells as
 * a string array.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace Tests
{
    using GVGridView = GridReport.GVGridView;

    public class GridReportTests
    {
        static string[] Row(GVGridView gv, int index)
        {
            int length = 0; string[] data = null;
            gv.ReadRow(index, ref length, ref data);
            return data;
        }

        [Fact]
        public void RowsCellsFilesAndEvents()
        {
            GVGridView gv = new GVGridView();
            gv.WriteHeaders(new[] { "Image", "Red", "Total" });
            gv.AddRow(new[] { "a.png", "1", "1" }, true);
            gv.AddRow(new[] { "b.png", "2", "2" }, true);
            gv.AddRow(new[] { "a.png", "5", "5" }, true);     // overwrites the row of a.png
            Assert.Equal(new[] { "a.png", "5", "5" }, Row(gv, 0));
            Assert.Equal(new[] { "b.png", "2", "2" }, Row(gv, 1));
            // With false, a second a.png row is appended instead, and its fourth value adds a
            // fourth column.
            gv.AddRow(new[] { "a.png", "7", "7", "x" }, false);
            Assert.Equal(new[] { "a.png", "7", "7", "x" }, Row(gv, 2));

            List<int> found = new List<int>();
            gv.Find("a.png", ref found);
            Assert.Equal(new[] { 0, 2 }, found.ToArray());
            gv.DeleteRow();                                    // the current row, the last added
            int length = 0; string[] headers = null;
            gv.ReadHeaders(ref length, ref headers);
            // The added column has an empty header.
            Assert.Equal(new[] { "Image", "Red", "Total", "" }, headers);

            int fileRows = -1, selected = -1;
            gv.NewFile += (s, e) => fileRows = e.n;
            string csv = Path.Combine(Path.GetTempPath(), "report-test.csv");
            File.Delete(csv);
            Ui.Answer(gv, "saveFD", csv);
            Ui.Click(gv, "tsSave");
            // Each line ends with a comma for the empty fourth column, and the deleted row is
            // gone.
            Assert.Equal(new[] { "Image,Red,Total,", "a.png,5,5,", "b.png,2,2," }, File.ReadAllLines(csv));

            Ui.Click(gv, "tsDel");
            // tsDel clears the grid and reports 0 rows through NewFile.
            Assert.Equal(0, fileRows);
            Assert.Equal("", Row(gv, 0)[0]);                 // only the blank new-row line is left

            Ui.Answer(gv, "openFD", csv);                      // after a delete and a clear
            Ui.Click(gv, "tsLoad");
            Assert.Equal(2, fileRows);
            // The loaded file brings back two rows of four cells each, the last cell empty.
            Assert.Equal(new[] { "b.png", "2", "2", "" }, Row(gv, 1));

            string txt = Path.ChangeExtension(csv, "txt");
            // A .txt file is split on spaces, and its two columns replace the four of the CSV.
            File.WriteAllLines(txt, new[] { "Image Blue", "c.png 3", "d.png 4" });
            gv.SelectedRowChanged += (s, e) => selected = e.RowIndex;
            Ui.Answer(gv, "openFD", txt);
            Ui.Click(gv, "tsLoad");
            Assert.Equal(new[] { "d.png", "4" }, Row(gv, 1));

            // The grid is placed in a shown form before the row-header click, which sets both the
            // event's row index and CurrentRow.
            Form form = new Form();
            form.Controls.Add(gv);
            form.Show();
            DataGridView grid = (DataGridView)Ui.Field(gv, "Report");
            Ui.ClickRowHeader(grid, 0);
            Assert.Equal(0, selected);
            Assert.Equal(0, grid.CurrentRow.Index);
            form.Dispose();
        }

        [Fact]
        public void DataBlocksAndSelectedCells()
        {
            GVGridView gv = new GVGridView();
            gv.WriteHeaders(new[] { "A", "B", "C" });
            gv.AddRow(new[] { "1", "2", "3" });
            gv.AddRow(new[] { "4", "", "6" });
            int cols = 0, rows = 0; int[,] data = null;
            // ReadData returns the block as data[column, row], so data[0, 1] is the 4 in column 0
            // of row 1.
            gv.ReadData(ref cols, ref rows, ref data);
            Assert.Equal(3, cols);
            Assert.Equal(2, rows);
            Assert.Equal(4, data[0, 1]);
            Assert.Equal(6, data[2, 1]);
            Assert.Equal(65535, data[1, 1]);                   // an empty cell

            // The 3 x 2 block is written from column 1, row 0, with its first index as the column.
            // 8 and 9 go down column 1 and 10 and 11 down column 2, while 12 and 13 fall past the
            // last column and are not kept.
            gv.WriteData(1, 0, new int[,] { { 8, 9 }, { 10, 11 }, { 12, 13 } });
            Assert.Equal(new[] { "1", "8", "10" }, Row(gv, 0));
            Assert.Equal(new[] { "4", "9", "11" }, Row(gv, 1));

            gv.SelectRow(1);
            gv.WriteSelectedCell("40");
            string cell = null;
            gv.ReadSelectedCell(ref cell);
            Assert.Equal("40", cell);
            // The two values replace the first two cells of row 1 and leave the third, 11; the
            // count box still shows 2 rows.
            gv.WriteSelectedRow(new[] { "x", "y" });
            Assert.Equal(new[] { "x", "y", "11" }, Row(gv, 1));
            Assert.Equal("2", ((ToolStripTextBox)Ui.Field(gv, "tsCount")).Text);
            gv.WriteSelectedRow(new[] { "p", "q" });            // on the blank new-row line
            gv.WriteSelectedRow(new[] { "r", "s" });
            // Each write on the blank line makes a new row: p, q land in row 2 and r, s in row 3,
            // bringing the count to 4.
            Assert.Equal(new[] { "p", "q", "" }, Row(gv, 2));
            Assert.Equal(new[] { "r", "s", "" }, Row(gv, 3));
            Assert.Equal("4", ((ToolStripTextBox)Ui.Field(gv, "tsCount")).Text);

            gv.Clear();
            gv.ReadData(ref cols, ref rows, ref data);
            Assert.Equal(0, rows);
        }
    }
}
