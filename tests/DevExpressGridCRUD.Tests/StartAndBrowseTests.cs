using System.Linq;
using System.Windows.Forms;
using Xunit;
using Grid = UltimateGridControl.UltimateGridControl;

namespace DevExpressGridCRUD.Tests
{
    /// <summary>Jobs 1 and 2: start and load, master/detail browsing, and the AFM rule.</summary>
    public class StartAndBrowseTests
    {
        internal static (TestUltimateGridForm form, Grid master, Grid detail) OpenTestForm(bool freshDatabases = true)
        {
            // Passing false reopens the form over the data already present.
            if (freshDatabases) Ui.FreshDatabases();
            var form = new TestUltimateGridForm();
            Ui.Show(form);
            Grid master = null, detail = null;
            Ui.Pump(() =>
            {
                master = Ui.Find<Grid>(form).FirstOrDefault(g => g.TableName == "pooltable");
                detail = Ui.Find<Grid>(form).FirstOrDefault(g => g.TableName == "pooltablehistory");
                // Waits until both grids have rows and the detail's where clause ends with the
                // first master key, showing the detail follows row 0. The null-lifted comparison
                // is false until master is found.
                return master?.GridView.RowCount > 0 && detail.GridView.RowCount > 0
                    && detail.StrWhereClause.EndsWith(" " + master.GridView.GetRowCellValue(0, "pol_id"));
            });
            return (form, master, detail);
        }

        internal static string PageLabel(Grid grid)
        {
            return Ui.Find<ToolStrip>(grid).SelectMany(t => t.Items.OfType<ToolStripLabel>()).First(l => l.Text.StartsWith("Page")).Text;
        }

        [Fact]
        public void LoadShowsMasterRowsAndTheFirstRowsHistory()
        {
            using (new MessageBoxes())
            {
                var (form, master, detail) = OpenTestForm();
                using (form)
                {
                    var view = master.GridView;
                    // Only ids above 0 are counted, matching the rows the grid shows.
                    var masterIds = Ui.Query("goldenbase.mdb", "SELECT pol_id FROM pooltable WHERE pol_id > 0 ORDER BY pol_id");
                    Assert.Equal(masterIds.Count, view.RowCount);
                    Assert.Equal($"Page 1 of 1 ({masterIds.Count} rows)", PageLabel(master));
                    Assert.Equal("Κινητό", view.Columns["pol_mobile"].Caption);
                    Assert.False(view.Columns["pol_id"].Visible);

                    var firstRow = Ui.Query("goldenbase.mdb", "SELECT p.pop_name, t.pol_password FROM pooltable t JOIN poolprojects p ON p.pop_id = t.pol_sector WHERE t.pol_id = " + masterIds[0][0]).Single();
                    Assert.Equal(firstRow[0], view.GetRowCellDisplayText(0, "pol_sector"));
                    // A password shows as one ● per character, so its length stays visible but its
                    // text does not.
                    Assert.Equal(new string('●', firstRow[1].ToString().Length), view.GetRowCellDisplayText(0, "pol_password"));
                    Assert.Equal(9, (int)view.Appearance.Row.Font.Size);

                    var history = Ui.Query("goldenbase.mdb", "SELECT phi_id FROM pooltablehistory WHERE phi_pooltable_id = " + masterIds[0][0]);
                    Assert.Equal(history.Count, detail.GridView.RowCount);
                    Assert.All(Enumerable.Range(0, detail.GridView.RowCount),
                        i => Assert.Equal(masterIds[0][0].ToString(), detail.GridView.GetRowCellValue(i, "phi_pooltable_id").ToString()));
                }
            }
        }

        [Fact]
        public void ChoosingAnotherMasterRowShowsItsHistory()
        {
            using (new MessageBoxes())
            {
                var (form, master, detail) = OpenTestForm();
                using (form)
                {
                    object secondKey = master.GridView.GetRowCellValue(1, "pol_id");
                    master.GridView.FocusedRowHandle = 1;
                    // The detail reloads asynchronously, so the wait covers both the new where
                    // clause and its rows.
                    Ui.Pump(() => detail.StrWhereClause.EndsWith(" " + secondKey) && detail.GridView.RowCount > 0);

                    var history = Ui.Query("goldenbase.mdb", "SELECT phi_id FROM pooltablehistory WHERE phi_pooltable_id = " + secondKey);
                    Assert.Equal(history.Count, detail.GridView.RowCount);
                    Assert.Equal(secondKey.ToString(), detail.GridView.GetRowCellValue(0, "phi_pooltable_id").ToString());
                }
            }
        }

        [Fact]
        public void AfmCheckDigitRule()
        {
            // A valid AFM has nine digits. Changing the last digit, a letter in place of a digit,
            // or only eight digits must each fail.
            Assert.True(TestUltimateGridForm.IsValidAfm("123456783"));
            Assert.False(TestUltimateGridForm.IsValidAfm("123456784"));
            Assert.False(TestUltimateGridForm.IsValidAfm("12345678A"));
            Assert.False(TestUltimateGridForm.IsValidAfm("12345678"));
        }
    }
}
