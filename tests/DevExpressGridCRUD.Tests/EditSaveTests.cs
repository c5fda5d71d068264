/*
 * Drives UltimateGridControl grids through the paths a user takes: toolbar buttons found by
 * tooltip, clicks at a cell's drawn bounds, and opened cell editors. Most tests use the shared
 * test form from StartAndBrowseTests, and a few host a bare grid on their own form. Each test
 * checks both the grid's cells and the rows that reach the database, read back with Ui.Query.
 * Message boxes shown during a test are collected by a MessageBoxes scope, so assertions can read
 * their texts. Press is also used by the export and menu tests.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using UltimateGridControl;
using Xunit;
using Grid = UltimateGridControl.UltimateGridControl;

namespace DevExpressGridCRUD.Tests
{
    /// <summary>Jobs 2, 3, 4, 8 and 15: editing, validation, saving, deleting, the status picker and HTML editing.</summary>
    public class EditSaveTests
    {
        /// <summary>
        /// Collects the ToolStripButtons of every ToolStrip inside the grid and clicks the first
        /// whose tooltip matches exactly. First throws when no button carries that tooltip, so a
        /// renamed button fails the test at this call.
        /// </summary>
        internal static void Press(Grid grid, string toolTip)
        {
            Ui.Find<ToolStrip>(grid).SelectMany(t => t.Items.OfType<ToolStripButton>()).First(b => b.ToolTipText == toolTip).PerformClick();
        }

        /// <summary>Opens the editor of the focused row's cell in the column and waits until it has the focus.</summary>
        internal static BaseEdit OpenEditor(DevExpress.XtraGrid.Views.Grid.GridView view, string field)
        {
            // Setting the focused column makes ShowEditor open the editor for that column in
            // whatever row the caller focused beforehand.
            view.FocusedColumn = view.Columns[field];
            view.ShowEditor();
            // The editor is handed back only once it exists and holds the focus, so callers can
            // type into its inner box straight away.
            Ui.Pump(() => view.ActiveEditor != null && view.ActiveEditor.ContainsFocus);
            return view.ActiveEditor;
        }

        private static void ClickCell(Grid grid, int rowHandle, string field)
        {
            // The cell bounds come from the view's layout info for this row handle and column, so
            // the click lands where the cell is drawn.
            var cell = grid.GridView.GetViewInfo().GetGridCellInfo(rowHandle, grid.GridView.Columns[field]);
            // The click goes to the inner data grid returned by SearchSortPageTests.DataGrid, not
            // to the UltimateGridControl that wraps it.
            Ui.Click(SearchSortPageTests.DataGrid(grid), cell.Bounds);
        }

        [Fact]
        public void NewDetailRowIsSavedWithItsNewId()
        {
            using (var boxes = new MessageBoxes())
            {
                var (form, master, detail) = StartAndBrowseTests.OpenTestForm();
                using (form)
                {
                    // The new detail row must end up linked to this key of the first master row.
                    object masterKey = master.GridView.GetRowCellValue(0, "pol_id");
                    int created = 0;
                    // RowCreated passes the id the database assigned; created stays 0 until the
                    // insert has happened, which is what the wait below polls for.
                    detail.RowCreated += (s, id) => created = id;

                    // The first detail row is deleted before the add, so this delete and the new
                    // row go to the database in the same save.
                    detail.GridView.FocusedRowHandle = 0;
                    Press(detail, "Delete");
                    Press(detail, "Add");
                    int handle = detail.GridView.FocusedRowHandle;
                    // A handle of 0 or more means the new row is a real data row; DevExpress gives
                    // the new-item row and group rows negative handles.
                    Assert.True(handle >= 0);
                    // Add fills the link column from the key of the focused master row.
                    Assert.Equal(masterKey.ToString(), detail.GridView.GetRowCellValue(handle, "phi_pooltable_id").ToString());
                    // Add opens an editor on the new row; it is closed before the value is set so
                    // the editor does not post its own value over it.
                    Ui.Pump(() => detail.GridView.ActiveEditor != null);
                    detail.GridView.CloseEditor();
                    detail.GridView.SetRowCellValue(handle, "phi_comments", "Νέα εγγραφή");
                    Press(detail, "Save");

                    // Saving is confirmed by the RowCreated event rather than by the message
                    // alone.
                    Ui.Pump(() => created > 0);
                    Assert.Contains("Changes saved!", boxes.Texts);
                    // After the save, the grid's phi_id cell holds the id the database gave the
                    // row.
                    Assert.Equal(created.ToString(), detail.GridView.GetRowCellValue(handle, "phi_id").ToString());
                    // The stored row is read straight from the Access file by that id, to check
                    // both the link key and the Greek text.
                    var stored = Ui.Query("goldenbase.mdb", "SELECT phi_pooltable_id, phi_comments FROM pooltablehistory WHERE phi_id = " + created).Single();
                    Assert.Equal(masterKey.ToString(), stored[0].ToString());
                    Assert.Equal("Νέα εγγραφή", stored[1]);
                }
            }
        }

        [Fact]
        public void DetailAddIsRefusedWithoutAMasterKey()
        {
            using (var boxes = new MessageBoxes())
            {
                var (form, master, detail) = StartAndBrowseTests.OpenTestForm();
                using (form)
                {
                    int rows = detail.GridView.RowCount;
                    // With -1 set as the new-record value of the link column, Add must refuse with
                    // exactly one message and add no row.
                    detail.SetNewRecordValue("phi_pooltable_id", -1);
                    Press(detail, "Add");
                    Assert.Contains("Cannot add new record", boxes.Texts.Single());
                    Assert.Equal(rows, detail.GridView.RowCount);
                }
            }
        }

        [Fact]
        public void SqlServerSaveBringsTheNewIdBack()
        {
            using (var boxes = new MessageBoxes())
            using (var host = new Form())
            {
                // A bare grid is placed on the host form with this connection string; the columns
                // and the load below take the place of the shared form's setup.
                var grid = Ui.HostedGrid(host, "Server=localhost;Database=goldenbase;User Id=sa;Password=x;");
                grid.AddColumn("phi_id", "phi_id", "Number", null, false, true);
                // The trailing 2 is the value the query at the end expects in phi_pooltable_id of
                // the saved row.
                grid.AddColumn("phi_pooltable_id", "phi_pooltable_id", "Number", null, true, false, "", "", 2);
                grid.AddColumn("phi_comments", "phi_comments", "Text");
                // The load is run to completion through Ui.Run before RowCreated is hooked and a
                // row is added.
                Ui.Run(() => grid.ConnectAndLoadAsync(grid.ConnectionString, "pooltablehistory", "phi_id"));
                int created = 0;
                grid.RowCreated += (s, id) => created = id;

                Press(grid, "Add");
                int handle = grid.GridView.FocusedRowHandle;
                grid.GridView.SetRowCellValue(handle, "phi_comments", "SQL Server");
                Press(grid, "Save");
                Ui.Pump(() => created > 0);
                Assert.Equal(created.ToString(), grid.GridView.GetRowCellValue(handle, "phi_id").ToString());
                // The row is read from the .mdf database by both the id the grid received and the
                // link value 2.
                Assert.Equal("SQL Server", Ui.Query("goldenbase.mdf", "SELECT phi_comments FROM pooltablehistory WHERE phi_pooltable_id = 2 AND phi_id = " + created).Single()[0]);
            }
        }

        [Fact]
        public void InvalidMobileAndAfmBlockTheSaveAndAreNamed()
        {
            using (var boxes = new MessageBoxes())
            {
                var (form, master, detail) = StartAndBrowseTests.OpenTestForm();
                using (form)
                {
                    object key = master.GridView.GetRowCellValue(0, "pol_id");
                    // Both values are chosen to fail validation. Only one message may appear and
                    // it must name both fields, so every failure is gathered into a single report.
                    master.GridView.SetRowCellValue(0, "pol_mobile", "0123456789");
                    master.GridView.SetRowCellValue(0, "pol_afm", "123456784");
                    Press(master, "Save");

                    string message = boxes.Texts.Single();
                    Assert.Contains("Το κινητό πρέπει να είναι 10 ψηφία", message);
                    Assert.Contains("Το ΑΦΜ δεν είναι έγκυρο", message);
                    // Neither the stored mobile nor the grid's pending state changes, so a failed
                    // validation writes nothing.
                    Assert.NotEqual("0123456789", Ui.Query("goldenbase.mdb", "SELECT pol_mobile FROM pooltable WHERE pol_id = " + key).Single()[0]);
                    Assert.True(master.HasPendingChanges());
                }
            }
        }

        [Fact]
        public void DeletedRowIsRemovedOnSave()
        {
            using (var boxes = new MessageBoxes())
            {
                var (form, master, detail) = StartAndBrowseTests.OpenTestForm();
                using (form)
                {
                    int rows = master.GridView.RowCount;
                    // The key of row 1 is taken before the delete, while that row is still in the
                    // grid.
                    object key = master.GridView.GetRowCellValue(1, "pol_id");
                    int deleted = 0;
                    master.RowDeleted += (s, id) => deleted = id;
                    master.GridView.FocusedRowHandle = 1;
                    Press(master, "Delete");
                    // Delete removes the row from the grid at once; the database row goes only
                    // with Save.
                    Assert.Equal(rows - 1, master.GridView.RowCount);
                    Press(master, "Save");

                    // RowDeleted reports the deleted key once the save has run, and it must match
                    // the row removed.
                    Ui.Pump(() => deleted > 0);
                    Assert.Equal(key.ToString(), deleted.ToString());
                    Assert.Empty(Ui.Query("goldenbase.mdb", "SELECT pol_id FROM pooltable WHERE pol_id = " + key));
                }
            }
        }

        [Fact]
        public void UnsavedDetailEditsAreAskedAboutAndCancelKeepsTheMasterRow()
        {
            // The test relies on the prompt being answered with Cancel, the answer passed to
            // MessageBoxes.
            using (var boxes = new MessageBoxes("Cancel"))
            {
                var (form, master, detail) = StartAndBrowseTests.OpenTestForm();
                using (form)
                {
                    // Text typed into the open editor's inner TextBox, with the editor left open,
                    // is the unsaved detail edit.
                    Ui.Find<TextBox>(OpenEditor(detail.GridView, "phi_comments")).Single().Text = "αλλαγή";
                    // Clicking a cell of master row 1 tries to move the master focus away from row
                    // 0.
                    ClickCell(master, 1, "pol_mobile");
                    // Waits for exactly one prompt and for the master focus to be on row 0 again,
                    // as Cancel keeps the current master row.
                    Ui.Pump(() => boxes.Texts.Count == 1 && master.GridView.FocusedRowHandle == 0);
                    Assert.Contains("unsaved changes in the detail grid", boxes.Texts[0]);
                    // The typed text has reached the detail cell and is still there after Cancel.
                    Assert.Equal("αλλαγή", detail.GridView.GetRowCellValue(0, "phi_comments"));
                }
            }
        }

        [Fact]
        public void EnterInAMemoCellStartsANewLine()
        {
            using (new MessageBoxes())
            {
                var (form, master, detail) = StartAndBrowseTests.OpenTestForm();
                using (form)
                {
                    var view = master.GridView;
                    // The comments column must open a MemoEdit; its single inner TextBox receives
                    // the key press.
                    var box = Ui.Find<TextBox>(Assert.IsType<MemoEdit>(OpenEditor(view, "pol_comments"))).Single();
                    box.Text = "line 1";
                    // OnKeyDown is called on the box directly, as if Enter had been pressed in it.
                    Ui.Call(box, "OnKeyDown", new KeyEventArgs(Keys.Enter));
                    // After a short wait the editor must still be open: Enter in a memo cell does
                    // not end editing.
                    Ui.Wait(100);
                    Assert.NotNull(view.ActiveEditor);
                    box.Text = "line 1\nline 2";
                    view.CloseEditor();
                    // The value with a bare \n line break reaches the cell unchanged when the
                    // editor closes.
                    Assert.Equal("line 1\nline 2", view.GetRowCellValue(0, "pol_comments"));
                }
            }
        }

        [Fact]
        public void PickedBasicColourIsStoredByItsValue()
        {
            using (new MessageBoxes())
            {
                var (form, master, detail) = StartAndBrowseTests.OpenTestForm();
                using (form)
                using (Ui.WhenShown<Form>(dialog =>
                {
                    // Only the dialog form behind a ColorDialog is answered: its type name and its
                    // owner field, read with Ui.Field, are checked, and any other form is left
                    // alone.
                    if (dialog.GetType().Name != "DialogForm" || !(Ui.Field(dialog, "owner") is ColorDialog colors)) return;
                    colors.Color = System.Drawing.Color.Red;
                    Ui.Find<Button>(dialog).First(b => b.Text == "OK").PerformClick();
                }))
                {
                    // Clicking the colour cell opens the picker; the cell then holds the picked
                    // colour as a #RRGGBB string, so Red becomes #FF0000.
                    ClickCell(master, 0, "pol_color");
                    Ui.Pump(() => "#FF0000".Equals(master.GridView.GetRowCellValue(0, "pol_color")));

                    // A colour column that may not be empty takes the picked colour too, and its editor closes.
                    using (var host = new Form())
                    {
                        // The second grid has just an id column and a colour column that may not
                        // be empty, loaded from pooltable.
                        var grid = Ui.HostedGrid(host, Ui.AccessConnection);
                        grid.AddColumn("pol_id", "pol_id", "Number", null, false, true);
                        grid.AddColumn("pol_color", "pol_color", "Color", allowNullValue: false);
                        grid.LoginUserId = 1;
                        Ui.Run(() => grid.ConnectAndLoadAsync(grid.ConnectionString, "pooltable", "pol_id"));
                        ClickCell(grid, 0, "pol_color");
                        // Waits both for the picked colour and for the colour editor to be closed.
                        Ui.Pump(() => "#FF0000".Equals(grid.GridView.GetRowCellValue(0, "pol_color")) && grid.GridView.ActiveEditor == null);
                    }
                }
            }
        }

        [Fact]
        public void StatusPickerPutsTheChosenIdInTheCellAndTheLinkTable()
        {
            using (new MessageBoxes())
            {
                var (form, master, detail) = StartAndBrowseTests.OpenTestForm();
                using (form)
                using (Ui.WhenShown<LookUpEditForm>(picker =>
                {
                    // Inside the picker, the row whose pos_id is 5 is focused before Select is
                    // pressed.
                    var grid = Ui.Find<Grid>(picker).Single();
                    grid.GridView.FocusedRowHandle = Enumerable.Range(0, grid.GridView.RowCount).First(i => grid.GridView.GetRowCellValue(i, "pos_id").ToString() == "5");
                    Ui.Find<Button>(picker).First(b => b.Text == "Select").PerformClick();
                }))
                {
                    object key = master.GridView.GetRowCellValue(0, "pol_id");
                    // Clicking pol_sector2 opens the picker. The wait needs both the link row for
                    // this master key and status 5 in the database, and the cell's display text.
                    ClickCell(master, 0, "pol_sector2");
                    Ui.Pump(() => Ui.Query("goldenbase.mdb", $"SELECT 1 FROM Lookup_pooltable_status WHERE LPS_POOLTABLE_ID = {key} AND LPS_STATUS_ID = 5").Count == 1
                        && master.GridView.GetRowCellDisplayText(0, "pol_sector2") == "Αρνητικό");
                    // The cell stores the status id, while the display text shows its name.
                    Assert.Equal("5", master.GridView.GetRowCellValue(0, "pol_sector2").ToString());

                    // A new row has no key yet, so the status goes into its cell and no link is written.
                    Press(master, "Add");
                    int handle = master.GridView.FocusedRowHandle;
                    // The editor that Add opened is closed before the click on the status cell.
                    master.GridView.CloseEditor();
                    ClickCell(master, handle, "pol_sector2");
                    // The ?. lets the wait poll a cell that is still null before the pick arrives.
                    Ui.Pump(() => "5".Equals(master.GridView.GetRowCellValue(handle, "pol_sector2")?.ToString()));
                    // No link row with a key of zero or below was written for the new row.
                    Assert.Empty(Ui.Query("goldenbase.mdb", "SELECT 1 FROM Lookup_pooltable_status WHERE LPS_POOLTABLE_ID <= 0"));
                }
            }
        }

        [Fact]
        public void ChoosingAProjectClearsAndNarrowsTheSublist()
        {
            using (new MessageBoxes())
            {
                var (form, master, detail) = StartAndBrowseTests.OpenTestForm();
                using (form)
                {
                    var view = master.GridView;
                    // CloseEditor posts the editor's value only when the editor counts as
                    // modified, so IsModified is set before a value is assigned in code.
                    Assert.IsType<LookUpEdit>(OpenEditor(view, "pol_sector")).IsModified = true;
                    view.ActiveEditor.EditValue = 2;
                    view.CloseEditor();
                    // Choosing project 2 empties the dependent sublist cell of the same row.
                    Assert.Equal(DBNull.Value, view.GetRowCellValue(view.FocusedRowHandle, "pol_sublist"));

                    // The sublist editor's data source is a DataTable holding only the entries of
                    // project 2, two of them in the test data.
                    var list = (DataTable)Assert.IsType<LookUpEdit>(OpenEditor(view, "pol_sublist")).Properties.DataSource;
                    Assert.Equal(2, list.Rows.Count);
                    Assert.All(list.Rows.Cast<DataRow>(), r => Assert.Equal("2", r["psl_project_id"].ToString()));
                    view.CloseEditor();
                }
            }
        }

        [Fact]
        public void HtmlDialogReturnsTheEditedMarkup()
        {
            using (var dialog = new HtmlEditForm("<p>old</p>"))
            {
                Ui.Show(dialog);
                var box = Ui.Find<TextBox>(dialog).Single();
                // The markup reaches the box only after the web view has become ready, once the
                // dialog's window exists, so the test waits for the old markup first.
                Ui.Pump(() => box.Text == "<p>old</p>");
                box.Text = "<p>new</p>";
                // Save reads the markup back from the web view and closes the dialog with OK;
                // HtmlContent then holds the edited text.
                Ui.Find<Button>(dialog).Single(b => b.Text == "Save").PerformClick();
                Ui.Pump(() => dialog.DialogResult == DialogResult.OK);
                Assert.Equal("<p>new</p>", dialog.HtmlContent);
            }
        }
    }
}
