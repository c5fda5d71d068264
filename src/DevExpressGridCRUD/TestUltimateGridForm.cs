/*
 * Builds a maximised window with two UltimateGridControl grids side by side, a master over the
 * pooltable table and a detail over pooltablehistory, and fills both when the form loads. The Load
 * event runs InitializeAsync, which lays out the controls and then runs the same loader as the
 * Load Data button: detail grid first, then master, both with a connection string chosen from the
 * source combo box. Selecting a master row re-filters the detail grid by that row's key. A lookup
 * cell button opens a picker, writes the chosen id into the cell, stores a link row and refreshes
 * that column's list.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using UltimateGridControl;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Base;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace DevExpressGridCRUD
    {
        /// <summary>
        /// Holds the two grids, the source combo box and the load button as fields because the load
        /// routines and the event handlers all reach them after InitializeUI creates them.
        /// </summary>
        public class TestUltimateGridForm : Form
        {
            private UltimateGridControl.UltimateGridControl ultimateGrid;
            private UltimateGridControl.UltimateGridControl detailUltimateGrid;
            private Button loadButton;
            private string provider;
            /// <summary>
            /// Only its selected text is read, by both loaders and by the lookup handler; the
            /// strings "MS SQL Server" and "MS Access" decide which kind of connection is built.
            /// </summary>
            private ComboBox cboSource;
            /// <summary>
            /// Set while a lookup dialog is being prepared or shown, so further cell button clicks
            /// in that time return at once; it is cleared in the handler's finally block.
            /// </summary>
            private bool isLookupInProgress = false;
            /// <summary>
            /// Nothing is built here: controls exist only after the Load event runs
            /// InitializeAsync, so the control fields stay null until then.
            /// </summary>
            public TestUltimateGridForm()
            {
                // Attach the Load event handler
                this.Load += async (s, e) => await InitializeAsync();
            }

            /// <summary>
            /// Creates the controls and performs the first data load under a wait cursor; the
            /// finally block restores the cursor even if loading throws, although each loader
            /// already catches its own errors.
            /// </summary>
            public async Task InitializeAsync()
            {
                // Show wait/hourglass cursor
                Cursor.Current = Cursors.WaitCursor;
                // UseWaitCursor keeps the wait cursor over the form and its children across the
                // awaits, where Cursor.Current alone is reset by the next message.
                this.UseWaitCursor = true;

                // Force repaint to show wait cursor(s) NOW
                System.Windows.Forms.Application.DoEvents();

                try
                {

                    InitializeUI();
                    // Pumps messages once more so the new layout paints before the awaited load
                    // begins.
                    System.Windows.Forms.Application.DoEvents();

                    // Simulate "Load Data" button click to populate grid on form load
                    await LoadButton_Click(null, EventArgs.Empty);
                }
                finally
                {
                    // Restore normal cursor
                    this.UseWaitCursor = false;
                    Cursor.Current = Cursors.Default;
                }
            }

            /// <summary>
            /// Builds the whole control tree. The order of Controls.Add calls matters because
            /// WinForms docks the last-added control first: each Top or Bottom strip is added after
            /// its Fill sibling so it takes its edge before the Fill control takes what is left.
            /// </summary>
            private void InitializeUI()
        {
            // Main content panel (fills entire form)
            var mainPanel = new Panel { Dock = DockStyle.Fill };

            // Bottom panel for buttons
            var bottomPanel = new Panel { Dock = DockStyle.Bottom, Height = 60 };

            // == MASTER/DETAIL SPLIT CONTAINER ==
            double initialRatio = 3.2; // Default: master:detail = 1:3.2
            // SplitterDistance is taken from the client width at this moment, before the form is
            // maximised; for a width of 1280 it is 1280 / 3.2 = 400 pixels for the master panel.
            var splitContainer = new SplitContainer
            {
                Dock = DockStyle.Fill,
                Orientation = Orientation.Vertical,      // Side-by-side
                SplitterWidth = 6,
                SplitterDistance = (int)(this.ClientSize.Width / initialRatio),
                IsSplitterFixed = false                  // User draggable
            };

            // == MASTER GRID ==
            ultimateGrid = new UltimateGridControl.UltimateGridControl { Dock = DockStyle.Fill };
            ultimateGrid.GridView.Appearance.HeaderPanel.BackColor = Color.LightSteelBlue;
            // Only the master grid is wired to events; the detail grid is driven from these
            // handlers through its properties and methods.
            ultimateGrid.AfterRowChange += UltimateGrid_AfterRowChange;
            ultimateGrid.CellButtonClicked += UltimateGrid_CellButtonClicked;
            ultimateGrid.RowCreated += UltimateGrid_RowCreated;
            ultimateGrid.RowDeleted += UltimateGrid_RowDeleted;

            // == DETAIL GRID ==
            detailUltimateGrid = new UltimateGridControl.UltimateGridControl { Dock = DockStyle.Fill };
            detailUltimateGrid.GridView.Appearance.HeaderPanel.BackColor = Color.Gainsboro;

            // == Add Title Panels to Each Grid ==

            var masterTitlePanel = new Panel
            {
                Dock = DockStyle.Top,
                Height = 30,
                BackColor = Color.LightSteelBlue
            };
            var lblMasterTitle = new Label
            {
                Text = "📦 Master Grid",
                Dock = DockStyle.Fill,
                TextAlign = ContentAlignment.MiddleLeft,
                Font = new Font("Segoe UI", 10, FontStyle.Bold),
                Padding = new Padding(10, 0, 0, 0),
                ForeColor = Color.Black
            };
            masterTitlePanel.Controls.Add(lblMasterTitle);

            // Add both grids into splitContainer panels
            splitContainer.Panel1.Controls.Add(ultimateGrid);
            // Added after the grid, so the title strip is docked to the top first and the grid
            // fills the remaining height; reversed, the grid would take the whole panel and cover
            // the title.
            splitContainer.Panel1.Controls.Add(masterTitlePanel);

            var detailTitlePanel = new Panel
            {
                Dock = DockStyle.Top,
                Height = 30,
                BackColor = Color.Gainsboro
            };
            var lblDetailTitle = new Label
            {
                Text = "🧾 Detail Grid",
                Dock = DockStyle.Fill,
                TextAlign = ContentAlignment.MiddleLeft,
                Font = new Font("Segoe UI", 10, FontStyle.Bold),
                Padding = new Padding(10, 0, 0, 0),
                ForeColor = Color.Black
            };
            detailTitlePanel.Controls.Add(lblDetailTitle);

            // Add both grids into splitContainer panels
            splitContainer.Panel2.Controls.Add(detailUltimateGrid);
            // Same order rule as the master panel: grid first, title strip second.
            splitContainer.Panel2.Controls.Add(detailTitlePanel);

            // Place the split container inside the main content panel
            mainPanel.Controls.Add(splitContainer);

            // == COMBOBOX ==
            cboSource = new ComboBox
            {
                DropDownStyle = ComboBoxStyle.DropDownList,
                Anchor = AnchorStyles.Top | AnchorStyles.Left,
                Left = 10,
                Top = 10,
                Width = 200,
                Enabled = false,
            };
            // Configure provider mode dropdown
            cboSource.Items.AddRange(new string[] { "MS Access", "MS SQL Server" });
            // While the box stays disabled, this default decides the provider: "MS Access", which
            // makes both loaders build the .mdb connection.
            cboSource.SelectedIndex = 0; // Default = Access

            bottomPanel.Controls.Add(cboSource);

            // == BUTTON ==
            loadButton = new Button
            {
                Text = "Load Data",
                Height = 40,
                Width = 140,
                Enabled = false,
                Anchor = AnchorStyles.Top | AnchorStyles.Right
            };
            // The lambda awaits the same Task-returning loader that InitializeAsync awaits, so a
            // click reloads both grids in the same order.
            loadButton.Click += async (sender, e) => await LoadButton_Click(sender, e);
            bottomPanel.Controls.Add(loadButton);

            // Add main content panel and bottom panel to the form
            this.Controls.Add(mainPanel);
            // Added after the Fill panel so the 60-pixel bottom strip is docked first and
            // mainPanel fills the rest of the form.
            this.Controls.Add(bottomPanel);

            // Form properties
            this.Text = "Test Ultimate Grid Control";
            // The resize handler is attached after the window state is set. This runs inside the
            // Load event, so the button is laid out here once the final size is known.
            this.WindowState = FormWindowState.Maximized;
            // The form's size is final once it is maximised, so the button is placed here and then
            // again on every Resize.
            RepositionButton();
            this.Resize += (s, e) => RepositionButton();
        }

            /// <summary>
            /// Sizes the load button to a third of the form's client width, right-aligned with a
            /// 10-pixel margin, at a fixed top of 10 inside the bottom panel.
            /// </summary>
            private void RepositionButton()
            {
                // Skips the work before the button exists and when the client width is 0, as
                // happens while the form is minimised.
                if (loadButton != null && this.ClientSize.Width > 0)
                {
                    int btnWidth = this.ClientSize.Width / 3;
                    // For a client width of 1200: width 1200 / 3 = 400 and X = 1200 − 400 − 10 =
                    // 790, so the right edge sits 10 pixels from the form edge.
                    int btnX = this.ClientSize.Width - btnWidth - 10;
                    loadButton.SetBounds(btnX, 10, btnWidth, loadButton.Height);
                }
            }

        /// <summary>
        /// Handle lookup clicks inside the master grid
        /// </summary>
        private async void UltimateGrid_CellButtonClicked(object sender, UltimateGridControl.UltimateGridControl.CellButtonClickEventArgs e)
        {
            // Prevent repeated triggers while a lookup window is open
            if (isLookupInProgress)
                return;

            // The flag is set before the first await, so a second click arriving while the lookup
            // data loads is ignored too.
            isLookupInProgress = true;
            try
            {
                // The lookup form gets the combo box text as its provider and is disposed when the
                // handler leaves, on every return path.
                using var lookupForm = new UltimateGridControl.LookUpEditForm
                {
                    Provider = cboSource.SelectedItem?.ToString()
                };

                await lookupForm.LoadMasterGrid();

                var view = ultimateGrid.GridView;      // ✅ GridView
                var grid = ultimateGrid.GridControl;

                try
                {
                    // Positioning is best effort: if the view info, the cell info or any call
                    // below fails, the dialog falls back to centring on its parent.
                    if (view.GetViewInfo() is GridViewInfo viewInfo)
                    {
                        // Finds the clicked cell's rectangle by row handle and column field name;
                        // a null result is handled by centring the dialog instead.
                        var cellInfo = viewInfo.GetGridCellInfo(e.RowHandle, view.Columns[e.ColumnFieldName]);
                        if (cellInfo != null)
                        {
                            Point screenPoint = grid.PointToScreen(cellInfo.Bounds.Location);
                            Rectangle screenBounds = Screen.FromControl(grid).WorkingArea;

                            int x = screenPoint.X;
                            // The dialog is placed directly under the cell: same left edge, top at
                            // the cell's bottom edge, converted to screen coordinates.
                            int y = screenPoint.Y + cellInfo.Bounds.Height;

                            // Pulls the dialog back inside the working area of the grid's screen.
                            // With a working area 1920 wide, a cell at x = 1800 and a dialog 400
                            // wide, 1800 + 400 > 1920, so x becomes 1520.
                            if (x + lookupForm.Width > screenBounds.Right)
                                x = screenBounds.Right - lookupForm.Width;
                            if (y + lookupForm.Height > screenBounds.Bottom)
                                y = screenBounds.Bottom - lookupForm.Height;

                            // Applied after the right and bottom clamps so a dialog larger than
                            // the working area is aligned to its left and top edges rather than
                            // pushed off screen.
                            x = Math.Max(screenBounds.Left, x);
                            y = Math.Max(screenBounds.Top, y);

                            // Manual start position is required, or ShowDialog would ignore the
                            // Location set next.
                            lookupForm.StartPosition = FormStartPosition.Manual;
                            lookupForm.Location = new Point(x, y);
                        }
                        else
                        {
                            lookupForm.StartPosition = FormStartPosition.CenterParent;
                        }
                    }
                    else
                    {
                        lookupForm.StartPosition = FormStartPosition.CenterParent;
                    }
                }
                catch
                {
                    lookupForm.StartPosition = FormStartPosition.CenterParent;
                }

                // Stays -1 unless the clicked row has a parseable key; a value of 0 or below later
                // skips writing the link record.
                int selectedPooltableId = -1;
                var masterView = ultimateGrid.GridView;

                // Negative row handles, such as the new-item row, and a grid with no visible
                // columns leave the id at -1.
                if (e.RowHandle >= 0 && masterView.VisibleColumns.Count > 0)
                {
                    // The key column is found through the grid's PrimaryKeyFieldName; its value is
                    // parsed from text, so a non-numeric key also leaves -1.
                    var keyCol = ultimateGrid.GridView.Columns[ultimateGrid.PrimaryKeyFieldName];
                    var value = masterView.GetRowCellValue(e.RowHandle, keyCol);
                    if (value != null && int.TryParse(value.ToString(), out int parsedId))
                        selectedPooltableId = parsedId;
                }

                // Only an OK result changes anything; closing the dialog any other way leaves the
                // cell and the database untouched.
                if (lookupForm.ShowDialog() == DialogResult.OK)
                {
                    int selectedId = lookupForm.SelectedId;
                    // Ids of 0 or below count as no selection and only produce a message.
                    if (selectedId > 0)
                    {
                        // The cell is updated before the link record is written, so it keeps the
                        // new value even when the insert below fails or is skipped.
                        ultimateGrid.GridView.SetRowCellValue(e.RowHandle, e.ColumnFieldName, selectedId);

                        // A row without a valid master key (new-item or unsaved row) has nothing to
                        // link yet, so no link record is written for it.
                        if (selectedPooltableId <= 0)
                            return;

                        // Both values are ints formatted straight into the statement, which pairs
                        // the master key with the chosen id in Lookup_pooltable_status.
                        string insertSql =
                                 $"INSERT INTO Lookup_pooltable_status (LPS_POOLTABLE_ID, LPS_STATUS_ID) VALUES ({selectedPooltableId}, {selectedId})";

                        // The detail grid's connection string is used; LoadDetailsGrid sets it
                        // from the same combo box selection as the master's, so both point at one
                        // database.
                        string connectionString = detailUltimateGrid.ConnectionString;

                        try
                        {
                            // The provider is inferred from the string: the Access form built by
                            // the loaders contains both markers, the SQL Server form neither, so
                            // it goes to SqlClient.
                            if (connectionString.Contains("Provider=Microsoft.Jet.OLEDB") || connectionString.Contains(".mdb"))
                            {
                                using (var conn = new System.Data.OleDb.OleDbConnection(connectionString))
                                {
                                    conn.Open();
                                    using (var cmd = new System.Data.OleDb.OleDbCommand(insertSql, conn))
                                    {
                                        cmd.ExecuteNonQuery();
                                    }
                                }
                            }
                            else
                            {
                                using (var conn = new System.Data.SqlClient.SqlConnection(connectionString))
                                {
                                    conn.Open();
                                    using (var cmd = new System.Data.SqlClient.SqlCommand(insertSql, conn))
                                    {
                                        cmd.ExecuteNonQuery();
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("⚠️ Failed to insert into lookup:\n" + ex.Message,
                                            "Insert Error",
                                            MessageBoxButtons.OK,
                                            MessageBoxIcon.Warning);
                            // On failure the handler stops here, so the lookup column is not
                            // re-queried; the cell keeps the value already written.
                            return;
                        }

                        // Resets pol_sector2's source to the same query used when the column was
                        // added, then Requery reloads it, so a status linked by the insert above
                        // now appears in the list.
                        ultimateGrid.SetColumnSource(
                            "pol_sector2",
                            "SELECT pos_id, pos_name FROM poolstatus " +
                            "WHERE pos_id IN (SELECT LPS_STATUS_ID FROM Lookup_pooltable_status ) " +
                            "ORDER BY pos_name"
                        );
                        ultimateGrid.Requery("pol_sector2");
                    }
                    else
                    {
                        MessageBox.Show("⚠️ No valid product selected.");
                    }
                }
            }
            finally
            {
                // Cleared on every exit, including the early returns and exceptions, so later
                // clicks work again.
                isLookupInProgress = false;
            }
        }


        /// <summary>
        /// Runs after the master grid's focused row changes: it first settles unsaved detail edits,
        /// then points the detail grid at the new master key and reloads it.
        /// </summary>
        private async void UltimateGrid_AfterRowChange(object sender, UltimateGridControl.UltimateGridControl.RowChangedEventArgs e)
        {
            // (Optional) Prompt if there are unsaved changes in the detail grid
            if (detailUltimateGrid.HasPendingChanges())
            {
                var result = MessageBox.Show(
                    "You have unsaved changes in the detail grid. Save before switching?",
                    "Unsaved Changes",
                    MessageBoxButtons.YesNoCancel,
                    MessageBoxIcon.Warning);

                // Yes saves, No discards, and Cancel (or closing the box) moves the master
                // selection back and returns before the detail filter is touched.
                if (result == DialogResult.Yes)
                    detailUltimateGrid.SaveData();
                else if (result == DialogResult.No)
                    detailUltimateGrid.RejectChanges();
                else
                {
                    ultimateGrid.SelectRow(e.PreviousRowHandle);
                    return;
                }
            }

            // Set the detail filter and refresh the detail grid
            if (e.KeyValue != null && Convert.ToInt32(e.KeyValue) > 0)
            {
                // The key is converted to int before formatting, so the clause holds a plain
                // number; for key 42 it reads "WHERE phi_pooltable_id = 42".
                detailUltimateGrid.StrWhereClause = $"WHERE phi_pooltable_id = {Convert.ToInt32(e.KeyValue)}";
                detailUltimateGrid.ClearSearchRow();
                // New detail rows get this master key as their phi_pooltable_id, keeping them
                // attached to the selected master row.
                detailUltimateGrid.SetNewRecordValue("phi_pooltable_id", e.KeyValue);
                await detailUltimateGrid.RefreshGridAsync();
            }
            else
            {
                // A null or non-positive key filters on -1, the same clause LoadDetailsGrid starts
                // with, and new detail rows get -1.
                detailUltimateGrid.StrWhereClause = "WHERE phi_pooltable_id = -1";
                detailUltimateGrid.ClearSearchRow();
                detailUltimateGrid.SetNewRecordValue("phi_pooltable_id", -1);
                await detailUltimateGrid.RefreshGridAsync();
            }
        }

        private void UltimateGrid_RowCreated(object sender, int id)
        {
            this.Invoke((MethodInvoker)(() =>
            {
             }));
        }

            private void UltimateGrid_RowDeleted(object sender, int id)
            {
                this.Invoke((MethodInvoker)(() =>
                {
                }));
            }

            /// <summary>
            /// Detail first: if loading the master grid raises AfterRowChange, that handler finds
            /// the detail grid already connected and with its columns defined.
            /// </summary>
            private async Task LoadButton_Click(object sender, EventArgs e)
            {
                // Load detail grid first, then the master grid
                await LoadDetailsGrid();
                await LoadMasterGrid();
            }

            /// <summary>
            /// Configures the master grid over pooltable and loads it. Properties and columns are
            /// set after ClearGrid and before ConnectAndLoadAsync, which receives the connection
            /// string, table and sort field again.
            /// </summary>
            private async Task LoadMasterGrid()
            {
                // Replace with your actual values
                string orderBy = "pol_id";
                string tableName = "pooltable";
                string strwhereclause = "where pol_id > 0";

                int LoginUserId = 1; // Default user ID for demo purposes

                // Validate ComboBox
                provider = cboSource.SelectedItem?.ToString();

                // Build connection string based on ComboBox selection
                string connectionString;
                try
                {
                    // Define the connection parameters
                    if (provider == "MS SQL Server")
                    {
                        connectionString = "Server=192.168.2.206;Database=goldenbase;User Id=sa;Password=YOUR_PASSWORD;";
                    }
                    else // Assume MS Access
                    {
                        // Any selection other than "MS SQL Server", including none, uses
                        // goldenbase.mdb in the application's base directory through the Jet 4.0
                        // OLE DB provider.
                        var accessFilePath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "goldenbase.mdb");
                        connectionString = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + accessFilePath + ";";
                    }

                    // Called with the connection string and user id before the grid is set up; an
                    // exception here skips the whole grid setup and ends in the message below.
                    UIStyler.ApplyFontAndSkinFromUserSettings(connectionString, LoginUserId);

                    ultimateGrid.ClearGrid();
                    ultimateGrid.ConnectionString = connectionString;
                    ultimateGrid.TableName = tableName;
                    ultimateGrid.StrWhereClause = strwhereclause;
                    ultimateGrid.SortField = orderBy;
                    ultimateGrid.blnAllowSearch = true; // For allow Search Row
                    ultimateGrid.blnAllowDelete = true; // For delete enabling purposes
                    ultimateGrid.blnAllowEdit = true; // For edit purposes - can view only when disabled
                    ultimateGrid.LoginUserId = LoginUserId; // Example user ID - necessary for grid auditing purposes


                    // Example: Always define columns before setting any visibility flags!
                    ultimateGrid.AddColumn("pol_id", "pol_id", "Number", null, false, true, "", "", null, null, null, false, "Id", true, null);
                    // The validator accepts exactly ten digits whose first digit is 1 to 9; blank
                    // text, nine digits or a leading 0 fail, paired with the Greek message that
                    // follows.
                    ultimateGrid.AddColumn("pol_mobile", "pol_mobile", "Text", "", true, false, "", "0000000000", null, null, null, false, "Κινητό", false,
                        value => !string.IsNullOrWhiteSpace(value) && System.Text.RegularExpressions.Regex.IsMatch(value, @"^[1-9][0-9]{9}$"),
                        "Το κινητό πρέπει να είναι 10 ψηφία και να μην ξεκινάει από 0");
                    // Delegates to IsValidAfm, so the check-digit rule there decides acceptance.
                    ultimateGrid.AddColumn("pol_afm", "pol_afm", "Text", "", true, false, "", "000000000", null, null, null, false, "ΑΦΜ", false,
                        value => IsValidAfm(value),
                        "Το ΑΦΜ δεν είναι έγκυρο σύμφωνα με τον ελληνικό αλγόριθμο.");
                    ultimateGrid.AddColumn("pol_password", "pol_password", "Password", "", true, false, "", "", null, null, null, false, "Password", true, null);
                    ultimateGrid.AddColumn("pol_comments", "pol_comments", "Memo", "", true, false, "", "", null, null, null, false, "Σχόλια (Πολλές γραμμές)", true, null);
                    ultimateGrid.AddColumn("pol_color", "pol_color", "Color", "", true, false, "", "", null, null, null, false, "Χρώμα", true, null);
                    // Its query matches the one the lookup handler re-applies after writing a link
                    // record; the two must be kept in step.
                    ultimateGrid.AddColumn("pol_sector2", "pol_sector2", "Lookup", "SELECT pos_id, pos_name FROM poolstatus WHERE pos_id IN (SELECT LPS_STATUS_ID FROM Lookup_pooltable_status ) ORDER BY pos_name", true, false, "", "", null, null, null, true, "Κατάσταση (Lookup-with Paging)", true, null);
                    ultimateGrid.AddColumn("pol_sector", "pol_sector", "Lookup", "select pop_id, pop_name from poolprojects order by pop_name", true, false, "", "", null, null, null, false, "Έργο (Lookup-Simple)", true, null);
                    // This column passes pol_sector and psl_project_id, the third column its own
                    // query selects.
                    ultimateGrid.AddColumn("pol_sublist", "pol_sublist", "Lookup", "select psl_id, psl_name, psl_project_id from poolsublists order by psl_name", true, false, "", "", null, "pol_sector", "psl_project_id", false, "Λίστα (Lookup-Cascade)", true, null);

                    // Loads the data only after every column is defined.
                    await ultimateGrid.ConnectAndLoadAsync(connectionString, tableName, orderBy);


                }
                catch (Exception ex)
                {
                    // Any failure in setup or loading is reported in one message box; the grid
                    // stays in whatever state was reached.
                    MessageBox.Show("Error loading data: " + ex.Message);
                }
            }

        // AFM (Greek tax number) check digit validation
        public static bool IsValidAfm(string afm)
            {
                // Only a string of exactly nine digits can pass; null, blank, other lengths or any
                // non-digit character return false before the sum.
                if (string.IsNullOrWhiteSpace(afm) || afm.Length != 9 || !afm.All(char.IsDigit))
                    return false;

                long sum = 0;
                // Weights the first eight digits by 2^(8−i): 256, 128, 64, 32, 16, 8, 4, 2. The
                // largest possible sum is 9 × 510 = 4590.
                for (int i = 0; i < 8; i++)
                {
                    int digit = afm[i] - '0';
                    sum += digit * (int)Math.Pow(2, 8 - i);
                }
                // The remainder mod 11 is reduced mod 10, so remainder 10 expects check digit 0.
                // For 123456783: sum 1004, 1004 % 11 = 3, expected last digit 3, so it passes;
                // 123456789 fails.
                int remainder = (int)(sum % 11);
                int correctDigit = remainder % 10;
                return correctDigit == (afm[8] - '0');
            }

            /// <summary>
            /// Configures the detail grid over pooltablehistory, mirroring LoadMasterGrid's steps
            /// but without the styling call.
            /// </summary>
            private async Task LoadDetailsGrid()
            {
                // Replace with your actual values
                string orderBy = "phi_id";
                string tableName = "pooltablehistory";
                // Starts filtered on -1, the same value the row-change handler uses when there is
                // no valid master key.
                string strwhereclause = "where phi_pooltable_id=-1";

                // Validate ComboBox
                provider = cboSource.SelectedItem?.ToString();

                // Build connection string based on ComboBox selection
                string connectionString;
                try
                {
                    // Define the connection parameters
                    if (provider == "MS SQL Server")
                    {
                        connectionString = "Server=192.168.2.206;Database=goldenbase;User Id=sa;Password=YOUR_PASSWORD;";
                    }
                    else // Assume MS Access
                    {
                        // Provide the full path to the .mdb file
                        var accessFilePath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "goldenbase.mdb");
                        connectionString = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + accessFilePath + ";";
                    }

                    // Configure Details UltimateGridControl
                    detailUltimateGrid.ClearGrid();
                    detailUltimateGrid.ConnectionString = connectionString;
                    detailUltimateGrid.TableName = tableName;
                    detailUltimateGrid.StrWhereClause = strwhereclause;
                    detailUltimateGrid.SortField = orderBy;
                    detailUltimateGrid.blnAllowSearch = true; // For allow Search Row
                    detailUltimateGrid.blnAllowDelete = true; // For delete enabling purposes
                    detailUltimateGrid.blnAllowEdit = true; // For edit purposes - can view only when disabled
                    detailUltimateGrid.LoginUserId = 1; // Example user ID

                    detailUltimateGrid.AddColumn("phi_id", "phi_id", "Number", null, false, true, "", "", null, null, null, false, "Κωδικός", true, null);
                    detailUltimateGrid.AddColumn("phi_pooltable_id", "phi_pooltable_id", "Number", null, false, false, "", "", null, null, null, false, "Αριθμός Task", true, null);
                    detailUltimateGrid.AddColumn("phi_date", "phi_date", "Date", null, true, false, "", "", null, null, null, false, "Ημερομηνία", true, null);
                    detailUltimateGrid.AddColumn("phi_comments", "phi_comments", "Text", null, true, false, "", "", null, null, null, false, "Σχόλια (μία γραμμή)", true, null);

                    // The detail grid's ConnectionString set above is later read by the lookup
                    // handler to write link records.
                    await detailUltimateGrid.ConnectAndLoadAsync(connectionString, tableName, orderBy);
                }
                catch (Exception ex)
                {
                    // Errors are shown the same way as in LoadMasterGrid; because they are caught
                    // here, LoadButton_Click still goes on to load the master grid.
                    MessageBox.Show("Error loading data: " + ex.Message);
                }
            }
        }
    
}
