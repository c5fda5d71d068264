/*
 * Tests MainForm, which builds a grid from a column schema entered at run time. Each test fills
 * the schema list, table name and order column through the form's private fields, clicks Connect &
 * Load, and waits until a view with rows exists and loading has ended. Results are compared with
 * queries on the .mdf database: the rows and lookup captions, saving, the filter row, paging in
 * pages of 1000 rows, and a header sort that asks to save first. Each label check reads the text
 * "Page X of Y (Records: N)".
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;
using Xunit;
using static DevExpressGridCRUD.MainForm;

namespace DevExpressGridCRUD.Tests
{
    /// <summary>Job 14: MainForm's schema-driven grid over the SQL Server stand-in.</summary>
    public class MainFormTests
    {
        /// <summary>
        /// Starts from fresh databases, so the counts the tests expect come from the seed data plus
        /// that test's own inserts.
        /// </summary>
        private static (MainForm form, GridView view) ConnectAndLoad()
        {
            Ui.FreshDatabases();
            var form = new MainForm();
            Ui.Show(form);
            // The schema grid is bound to a BindingList, so items added to the list here become
            // schema rows.
            var schema = (BindingList<ColumnSchema>)((GridControl)Ui.Field(form, "schemaGridControl")).DataSource;
            schema.Add(new ColumnSchema { ColumnName = "pol_id", ColumnType = "Number", ReadOnly = true });
            schema.Add(new ColumnSchema { ColumnName = "pol_mobile", ColumnType = "Text" });
            schema.Add(new ColumnSchema { ColumnName = "pol_comments", ColumnType = "Text" });
            // The lookup source query returns the key first and the caption second; the
            // display-text check in the first test relies on this.
            schema.Add(new ColumnSchema { ColumnName = "pol_sector", ColumnType = "Lookup", Source = "select pop_id, pop_name from poolprojects" });
            ((TextBox)Ui.Field(form, "txtTableName")).Text = "pooltable";
            ((TextBox)Ui.Field(form, "txtOrderBy")).Text = "pol_id";
            Ui.Find<Button>(form).First(b => b.Text == "Connect & Load").PerformClick();
            // gridView1 is read again on every poll, since the view can be replaced by a reload,
            // as the filter test shows by fetching it anew.
            Ui.Pump(() => Ui.Field(form, "gridView1") is GridView view && view.RowCount > 0 && !(bool)Ui.Field(form, "isLoading"));
            return (form, (GridView)Ui.Field(form, "gridView1"));
        }

        private static void Press(MainForm form, string text)
        {
            // OnClick is called through Ui.Call on the first SimpleButton with this caption,
            // raising its Click as a mouse click would.
            Ui.Call(Ui.Find<SimpleButton>(form).First(b => b.Text == text), "OnClick", EventArgs.Empty);
        }

        private static string PageLabel(MainForm form) => ((Label)Ui.Field(form, "lblPageInfo")).Text;

        [Fact]
        public void ConnectAndLoadShowsTheTypedSchemasRows()
        {
            using (new MessageBoxes())
            {
                var (form, view) = ConnectAndLoad();
                using (form)
                {
                    var rows = Ui.Query("goldenbase.mdf", "SELECT t.pol_mobile, p.pop_name FROM pooltable t JOIN poolprojects p ON p.pop_id = t.pol_sector ORDER BY t.pol_id");
                    Assert.Equal(rows.Count, view.RowCount);
                    Assert.Equal($"Page 1 of 1 (Records: {rows.Count})", PageLabel(form));
                    // The RowNum column that numbers rows across pages stays hidden.
                    Assert.False(view.Columns["RowNum"].Visible);
                    Assert.Equal(rows[0][0], view.GetRowCellValue(0, "pol_mobile"));
                    // The lookup column shows the project name joined in the query, not the stored
                    // key.
                    Assert.Equal(rows[0][1], view.GetRowCellDisplayText(0, "pol_sector"));
                }
            }
        }

        [Fact]
        public void UnknownDatabaseFailsAndStaysOnTheConnectionPanel()
        {
            using (var boxes = new MessageBoxes())
            using (var form = new MainForm())
            {
                Ui.Show(form);
                var schema = (BindingList<ColumnSchema>)((GridControl)Ui.Field(form, "schemaGridControl")).DataSource;
                // A single schema column is enough, since the connection fails before any column
                // is used.
                schema.Add(new ColumnSchema { ColumnName = "pol_id" });
                ((TextBox)Ui.Field(form, "txtTableName")).Text = "pooltable";
                ((TextBox)Ui.Field(form, "txtConnectionString")).Text = "Server=(local);Database=nosuchbase;User Id=sa;Password=x;";
                Ui.Find<Button>(form).First(b => b.Text == "Connect & Load").PerformClick();
                Ui.Pump(() => boxes.Texts.Count == 1);
                // A failed connection shows exactly one box starting with "Connection failed: ",
                // and the connection panel stays visible.
                Assert.StartsWith("Connection failed: ", boxes.Texts[0]);
                Assert.True(((Panel)Ui.Field(form, "connectionPanel")).Visible);
            }
        }

        [Fact]
        public void SaveStoresAnEditedRow()
        {
            using (var boxes = new MessageBoxes())
            {
                var (form, view) = ConnectAndLoad();
                using (form)
                {
                    object key = view.GetRowCellValue(0, "pol_id");
                    view.SetRowCellValue(0, "pol_comments", "Αλλαγή από MainForm");
                    Press(form, "Save");
                    Ui.Pump(() => boxes.Texts.Contains("Changes saved!"));
                    // The edited text is read back from the .mdf table by the row's key.
                    Assert.Equal("Αλλαγή από MainForm", Ui.Query("goldenbase.mdf", "SELECT pol_comments FROM pooltable WHERE pol_id = " + key).Single()[0]);
                }
            }
        }

        [Fact]
        public void FilterRowWithEnterNarrowsTheRows()
        {
            using (new MessageBoxes())
            {
                var (form, view) = ConnectAndLoad();
                using (form)
                {
                    var matching = Ui.Query("goldenbase.mdf", "SELECT pol_id FROM pooltable WHERE pol_mobile LIKE '6944%'");
                    // FilterAndEnter types into the filter row and presses Enter; the wait
                    // requires both the row count and the page label to match the database count.
                    SearchSortPageTests.FilterAndEnter(view, "pol_mobile", "6944");
                    Ui.Pump(() => view.RowCount == matching.Count && PageLabel(form) == $"Page 1 of 1 (Records: {matching.Count})");
                    // The view is fetched again after the reload before its cells are read.
                    view = (GridView)Ui.Field(form, "gridView1");
                    Assert.StartsWith("6944", view.GetRowCellValue(0, "pol_mobile").ToString());
                }
            }
        }

        [Fact]
        public void NextShowsTheSecondThousandOfTheFilteredRows()
        {
            using (new MessageBoxes())
            {
                var (form, view) = ConnectAndLoad();
                using (form)
                {
                    // 1100 rows with mobiles from 6900000000 to 6900001099 make sure more than
                    // 1000 rows match 690, so the filter gives two pages.
                    for (int i = 0; i < 1100; i++)
                        Ui.Query("goldenbase.mdf", $"INSERT INTO pooltable (pol_mobile) VALUES ('690{i:0000000}')");
                    int matching = Ui.Query("goldenbase.mdf", "SELECT pol_id FROM pooltable WHERE pol_mobile LIKE '690%'").Count;
                    SearchSortPageTests.FilterAndEnter(view, "pol_mobile", "690");
                    Ui.Pump(() => PageLabel(form) == $"Page 1 of 2 (Records: {matching})");
                    Press(form, "Next");
                    Ui.Pump(() => PageLabel(form).StartsWith("Page 2"));
                    Assert.Equal($"Page 2 of 2 (Records: {matching})", PageLabel(form));
                    // Page 2 holds what is left after the first 1000 rows; with 1105 matches it
                    // would show 105 rows, the first numbered 1001.
                    Assert.Equal(matching - 1000, view.RowCount);
                    Assert.Equal("1001", view.GetRowCellValue(0, "RowNum").ToString());
                    Assert.All(Enumerable.Range(0, view.RowCount), i => Assert.StartsWith("690", view.GetRowCellValue(i, "pol_mobile").ToString()));
                }
            }
        }

        [Fact]
        public void HeaderSortStaysThroughTheFilterRow()
        {
            using (var boxes = new MessageBoxes("Yes"))
            {
                var (form, view) = ConnectAndLoad();
                using (form)
                {
                    // The expected list is in descending order, because the two sort calls below
                    // sort ascending and then descending.
                    var mobiles = Ui.Query("goldenbase.mdf", "SELECT pol_mobile FROM pooltable WHERE pol_mobile LIKE '69%' ORDER BY pol_mobile DESC").Select(r => r[0].ToString());
                    // The first header click saves a pending edit, then sorts as well.
                    view.SetRowCellValue(0, "pol_comments", "Πριν την ταξινόμηση");
                    for (int click = 0; click < 2; click++)
                    {
                        // HandleColumnSorting is called as a header click would call it. The first
                        // call raises the save prompt, answered Yes; each call waits until loading
                        // ends.
                        Ui.Call(form, "HandleColumnSorting", view.Columns["pol_mobile"]);
                        Ui.Pump(() => !(bool)Ui.Field(form, "isLoading"));
                    }
                    SearchSortPageTests.FilterAndEnter(view, "pol_mobile", "69");
                    Ui.Pump(() => PageLabel(form) == $"Page 1 of 1 (Records: {mobiles.Count()})");
                    Assert.Equal(string.Join(",", mobiles), string.Join(",", Enumerable.Range(0, view.RowCount).Select(i => view.GetRowCellValue(i, "pol_mobile"))));
                    // Exactly one prompt and one save message appear, so the second sort did not
                    // ask again.
                    Assert.Equal(new[] { "You have unsaved changes. Do you want to save them before sorting?", "Changes saved!" }, boxes.Texts);
                }
            }
        }
    }
}
