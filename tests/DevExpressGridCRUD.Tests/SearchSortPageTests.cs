using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraGrid;
using Xunit;
using Grid = UltimateGridControl.UltimateGridControl;

namespace DevExpressGridCRUD.Tests
{
    /// <summary>Jobs 5, 6, 7 and 16: the search row, header sorting, paging and the SQL Server branch.</summary>
    public class SearchSortPageTests
    {
        /// <summary>Types a value into a filter-row cell as the user does and presses Enter in its editor.</summary>
        internal static void FilterAndEnter(DevExpress.XtraGrid.Views.Grid.GridView view, string field, object value)
        {
            // Focuses the auto-filter row so that the editor opened below is the filter cell, not
            // a data cell.
            view.FocusedRowHandle = GridControl.AutoFilterRowHandle;
            EditSaveTests.OpenEditor(view, field);
            // Marked as modified, as typing would do, so the Enter handler sees a changed value.
            view.ActiveEditor.IsModified = true;
            view.ActiveEditor.EditValue = value;
            Ui.Call(view.ActiveEditor, "OnKeyDown", new KeyEventArgs(Keys.Enter));
        }

        /// <summary>A shown grid over poolstatus of the Access file, with its Bit column.</summary>
        internal static Grid StatusGrid(Form host)
        {
            var grid = Ui.HostedGrid(host, Ui.AccessConnection);
            grid.AddColumn("pos_id", "pos_id", "Number", null, false, true);
            grid.AddColumn("pos_name", "pos_name", "Text");
            grid.AddColumn("pos_show_positive", "pos_show_positive", "Bit");
            // Ui.Run waits for the async load, so the grid returns with rows in place.
            Ui.Run(() => grid.ConnectAndLoadAsync(grid.ConnectionString, "poolstatus", "pos_id"));
            return grid;
        }

        /// <summary>
        /// Mouse input goes to the single DataGridView inside GridControl, the surface the clicks
        /// land on.
        /// </summary>
        internal static Control DataGrid(Grid grid) => grid.GridControl.Controls.OfType<DataGridView>().Single();

        private static void ClickHeader(Grid grid, string field)
        {
            Ui.Click(DataGrid(grid), grid.GridView.GetViewInfo().ColumnsInfo[grid.GridView.Columns[field]].Bounds);
        }

        internal static string Ids(Grid grid, string field)
        {
            return string.Join(",", Enumerable.Range(0, grid.GridView.RowCount).Select(i => grid.GridView.GetRowCellValue(i, field)));
        }

        [Fact]
        public void FilterRowWithEnterReloadsMatchingRowsAndCleanFilterRowEmptiesIt()
        {
            using (new MessageBoxes())
            {
                var (form, master, detail) = StartAndBrowseTests.OpenTestForm();
                using (form)
                {
                    var all = Ui.Query("goldenbase.mdb", "SELECT pol_id FROM pooltable WHERE pol_id > 0");
                    // '[', ']' and '*' are pattern characters in Access LIKE. The filter must
                    // match them literally, and only row 3 does.
                    Ui.Query("goldenbase.mdb", "UPDATE pooltable SET pol_comments = 'a[1]*b' WHERE pol_id = 3");
                    FilterAndEnter(master.GridView, "pol_comments", "a[1]*");
                    Ui.Pump(() => master.GridView.RowCount == 1);
                    // This grid's label reads "(n rows)", unlike MainForm's "(Records: n)".
                    Assert.Equal("Page 1 of 1 (1 rows)", StartAndBrowseTests.PageLabel(master));
                    Assert.Equal("a[1]*b", master.GridView.GetRowCellValue(0, "pol_comments"));

                    // ClearSearchRow only clears the criteria; the full row set returns only after
                    // RefreshGridAsync.
                    master.ClearSearchRow();
                    Assert.Null(master.GridView.ActiveFilterCriteria);
                    Ui.Run(() => master.RefreshGridAsync());
                    Assert.Equal(all.Count, master.GridView.RowCount);
                }
            }
        }

        [Fact]
        public void HeaderClickSortsAscendingThenDescending()
        {
            using (new MessageBoxes())
            {
                var (form, master, detail) = StartAndBrowseTests.OpenTestForm();
                using (form)
                {
                    var sectors = Ui.Query("goldenbase.mdb", "SELECT pol_sector FROM pooltable WHERE pol_id > 0 ORDER BY pol_sector").Select(r => r[0].ToString()).ToList();
                    // Sorting on pol_sector2 first moves the sort off pol_sector, so the next
                    // pol_sector click starts ascending.
                    ClickHeader(master, "pol_sector2");
                    Ui.Pump(() => master.SortField == "pol_sector2 ASC");
                    ClickHeader(master, "pol_sector");
                    Ui.Pump(() => master.SortField == "pol_sector ASC" && Ids(master, "pol_sector") == string.Join(",", sectors));
                    ClickHeader(master, "pol_sector");
                    Ui.Pump(() => master.SortField == "pol_sector DESC" && Ids(master, "pol_sector") == string.Join(",", Enumerable.Reverse(sectors)));
                }
            }
        }

        [Fact]
        public void DraggingAHeaderDoesNotSort()
        {
            using (new MessageBoxes())
            {
                var (form, master, detail) = StartAndBrowseTests.OpenTestForm();
                using (form)
                {
                    var bounds = master.GridView.GetViewInfo().ColumnsInfo[master.GridView.Columns["pol_mobile"]].Bounds;
                    // A press 5 px inside the header and a 20 px move make a drag, which must
                    // leave the sort at pol_id.
                    int x = bounds.Left + 5, y = bounds.Top + bounds.Height / 2;
                    Ui.Call(DataGrid(master), "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
                    Ui.Call(DataGrid(master), "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, x + 20, y, 0));
                    Ui.Call(DataGrid(master), "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, x + 20, y, 0));
                    // Nothing observable happens when no sort occurs, so a fixed wait stands in
                    // for a condition.
                    Ui.Wait(300);
                    Assert.Equal("pol_id", master.SortField);
                }
            }
        }

        [Fact]
        public void PagesHoldTheirOwnRows()
        {
            using (new MessageBoxes())
            {
                var (form, master, detail) = StartAndBrowseTests.OpenTestForm();
                using (form)
                {
                    int existing = Ui.Query("goldenbase.mdb", "SELECT pol_id FROM pooltable").Count;
                    // Tops the table up to 126 rows, with i % 3 + 1 spreading pol_sector over 1 to
                    // 3. At 50 per page that gives pages of 50, 50 and 26.
                    for (int i = existing; i < 126; i++)
                        Ui.Query("goldenbase.mdb", $"INSERT INTO pooltable (pol_mobile, pol_afm, pol_sector) VALUES ('69000{i:00000}', '123456783', {i % 3 + 1})");
                    var ids = Ui.Query("goldenbase.mdb", "SELECT pol_id FROM pooltable ORDER BY pol_sector, pol_id").Select(r => r[0].ToString()).ToList();
                    ClickHeader(master, "pol_sector");
                    Ui.Pump(() => StartAndBrowseTests.PageLabel(master) == "Page 1 of 3 (126 rows)");
                    Assert.Equal(string.Join(",", ids.Take(50)), Ids(master, "pol_id"));

                    var next = Ui.Find<ToolStrip>(master).SelectMany(t => t.Items.OfType<ToolStripButton>()).First(b => b.ToolTipText == "Next");
                    next.PerformClick();
                    Ui.Pump(() => StartAndBrowseTests.PageLabel(master).StartsWith("Page 2"));
                    Assert.Equal(string.Join(",", ids.Skip(50).Take(50)), Ids(master, "pol_id"));

                    next.PerformClick();
                    Ui.Pump(() => StartAndBrowseTests.PageLabel(master).StartsWith("Page 3"));
                    Assert.Equal(string.Join(",", ids.Skip(100)), Ids(master, "pol_id"));
                    // Reaching page 3 focuses its first row, so the detail's where clause must
                    // follow ids[100].
                    Ui.Pump(() => detail.StrWhereClause.EndsWith(" " + ids[100]));
                }
            }
        }

        [Fact]
        public void FilterTextKeepsQuotedLiteralsAndTurnsBitsIntoNumbers()
        {
            using (new MessageBoxes())
            using (var host = new Form())
            {
                var grid = StatusGrid(host);
                // A true Bit filter must become "= 1". The text "= True" inside a quoted literal
                // must stay as is, with its apostrophe doubled and a trailing % added.
                grid.GridView.SetRowCellValue(GridControl.AutoFilterRowHandle, "pos_show_positive", true);
                grid.GridView.SetRowCellValue(GridControl.AutoFilterRowHandle, "pos_name", "a = True's");
                string filter = (string)Ui.Call(grid, "GetCurrentFilter");
                Assert.Contains("[pos_show_positive] = 1", filter);
                Assert.Contains("LIKE 'a = True''s%'", filter);
            }
        }

        [Fact]
        public void SqlServerBranchFiltersADayAndPagesWithOffset()
        {
            using (new MessageBoxes())
            using (var host = new Form())
            {
                var grid = Ui.HostedGrid(host, "Server=localhost;Database=goldenbase;User Id=sa;Password=x;");
                grid.AddColumn("phi_id", "phi_id", "Number", null, false, true);
                grid.AddColumn("phi_pooltable_id", "phi_pooltable_id", "Number");
                grid.AddColumn("phi_date", "phi_date", "Date");
                // PageSize 2 forces the day's rows onto two pages, so page 2 is fetched with an
                // offset.
                grid.PageSize = 2;
                Ui.Run(() => grid.ConnectAndLoadAsync(grid.ConnectionString, "pooltablehistory", "phi_id"));
                // Matching the date text against '2024-03-25%' gives that day's ids in id order,
                // for comparison.
                var day = Ui.Query("goldenbase.mdf", "SELECT phi_id FROM pooltablehistory WHERE phi_date LIKE '2024-03-25%' ORDER BY phi_id");

                grid.GridView.SetRowCellValue(GridControl.AutoFilterRowHandle, "phi_date", new DateTime(2024, 3, 25));
                Ui.Run(() => grid.RefreshGridAsync());
                Assert.Equal(string.Join(",", day.Take(2).Select(r => r[0])), Ids(grid, "phi_id"));
                EditSaveTests.Press(grid, "Next");
                Ui.Pump(() => StartAndBrowseTests.PageLabel(grid) == $"Page 2 of 2 ({day.Count} rows)");
                Assert.Equal(string.Join(",", day.Skip(2).Select(r => r[0])), Ids(grid, "phi_id"));
            }
        }
    }
}
