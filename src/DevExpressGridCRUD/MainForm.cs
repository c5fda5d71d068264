/*
 * Builds a SQL Server SELECT from a column schema entered by the user, then shows its rows in an
 * editable DevExpress grid, one page at a time, with filtering and sorting done on the server. The
 * connection panel gathers the connection string, table name, default Order By, schema rows and
 * filter-row editor mappings. Connect & Load generates the query, strips any ORDER BY into
 * baseQuery, swaps to the grid panel, builds the grid and calls LoadDataAsync. LoadDataAsync wraps
 * baseQuery in a count query and a ROW_NUMBER paged query, using the auto-filter row turned into
 * SQL and the current sort; it binds a fresh DataTable and then reapplies the schema's editors and
 * formats. dataTable, sortColumn, currentPage, isLoading and filterRowValues are shared by the
 * load, save, sort, filter and paging handlers, and SaveData writes changes back through a command
 * builder over the same baseQuery.
 */
using DevExpress.Data.Filtering;
using DevExpress.Printing.ExportHelpers;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraRichEdit;
using DevExpress.XtraSplashScreen;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using static DevExpressGridCRUD.MainForm;
using DevExpress.Utils.Menu;
using DevExpress.XtraPrinting;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;
namespace DevExpressGridCRUD
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Rows per page. The paged query derives its range from it, so currentPage 2 asks for
        /// RowNum 2001 to 3000.
        /// </summary>
        private int pageSize = 1000;
        /// <summary>
        /// Zero-based page index; the page label shows it plus one. Refresh, sorting and Save reset
        /// it to 0 before reloading.
        /// </summary>
        private int currentPage = 0;
        /// <summary>
        /// Set from the COUNT(*) query on each load, with the same WHERE as the page query, so it
        /// counts filtered rows.
        /// </summary>
        private int totalRecords = 0;
        /// <summary>
        /// Ceiling of totalRecords / pageSize: 2500 rows give 3 pages, and 0 rows give 0 pages,
        /// which the label shows as "of 1".
        /// </summary>
        private int totalPages = 0;
        /// <summary>
        /// Taken from the textbox on Connect &amp; Load; every load, save and lookup opens its own
        /// connection with it.
        /// </summary>
        private string connectionString;
        /// <summary>
        /// Set once per connect from GenerateSQLQuery; SaveData also builds its insert, update and
        /// delete commands from it.
        /// </summary>
        private string baseQuery;       // Excludes ORDER BY (used in paging and subqueries)
        /// <summary>
        /// Starts as the Order By text and is replaced by header clicks with "field ASC" or "field
        /// DESC". It becomes the ORDER BY of ROW_NUMBER, so it must be valid SQL over baseQuery's
        /// columns.
        /// </summary>
        private string sortColumn;     // Client-defined default sort
        /// <summary>
        /// Keyed by field name; Item1 is the editor type ("Lookup" or "ComboBox") and Item2 is
        /// either lookup SQL or an "id=name;id=name" list. Adding the same field again replaces its
        /// mapping.
        /// </summary>
        private Dictionary<string, Tuple<string, string>> editorMappings = new Dictionary<string, Tuple<string, string>>();
        /// <summary>
        /// Holds only the current page and is replaced on every load, so its pending changes are
        /// what the save and unsaved-changes prompts look at.
        /// </summary>
        private DataTable dataTable;
        /// <summary>
        /// True while LoadDataAsync runs; new calls made meanwhile return at once, and Next and
        /// Previous keep the page unchanged.
        /// </summary>
        private bool isLoading = false;
        /// <summary>
        /// Created on the first load and reused; each load points it at the new DataTable.
        /// </summary>
        private BindingSource bindingSource;
        /// <summary>
        /// While true, GridView1_CustomRowFilter shows every row, so the grid never filters the
        /// page in memory and filtering happens only through the SQL WHERE.
        /// </summary>
        private bool isManualFilter = true;
        /// <summary>
        /// Snapshot of each auto-filter row cell by field name. It is taken before a reload and
        /// restored afterwards, because PopulateColumns rebuilds the columns.
        /// </summary>
        private Dictionary<string, object> filterRowValues = new Dictionary<string, object>();

        // Panels
        private GridControl gridControl1;
        private GridView gridView1;
        private Label lblPageInfo;
        private Panel connectionPanel;
        private Panel gridPanel;
        private TextBox txtConnectionString;
        private TextBox txtSqlQuery;
        private TextBox txtOrderBy;
        private TextBox txtEditorFieldName;
        private ComboBoxEdit cmbEditorType;
        private TextBox txtEditorSource;
        private Button btnAddEditor;
        private ListBox lstEditors;
        private GridControl schemaGridControl;
        private GridView schemaGridView;
        /// <summary>
        /// Rows of the schema grid. They drive the generated SELECT and the per-column visibility,
        /// read-only state, format, mask, editor and new-row default; columns are matched to them
        /// by Alias or ColumnName.
        /// </summary>
        private BindingList<ColumnSchema> schemaDefinitionList = new BindingList<ColumnSchema>();
        private TextBox txtTableName;
        private Button btnConnectAndLoad;
        /// <summary>
        /// The designer setup runs first, then InitializePanels adds the connection UI, which is
        /// built in code.
        /// </summary>
        public MainForm()
        {
            InitializeComponent();
            InitializePanels();
        }


        /// <summary>
        /// Returns an empty string after showing a message when the table name or the schema is
        /// missing, and BtnConnectAndLoad_Click treats an empty result as no query.
        /// </summary>
        private string GenerateSQLQuery()
        {
            if (string.IsNullOrWhiteSpace(txtTableName.Text))
            {
                MessageBox.Show("Table Name is required!");
                return "";
            }

            if (schemaDefinitionList.Count == 0)
            {
                MessageBox.Show("Please add at least one column to the schema.");
                return "";
            }

            // Column and table names are inserted as typed; only the alias gets brackets, which
            // differs from BtnPreviewSql_Click.
            var selectList = new List<string>();
            foreach (var column in schemaDefinitionList)
            {
                if (!string.IsNullOrWhiteSpace(column.Alias))
                    selectList.Add($"{column.ColumnName} AS [{column.Alias}]");
                else
                    selectList.Add(column.ColumnName);
            }

            // For ColumnName pos_id with Alias Id, plus pos_name with no alias, on table
            // poolstatus this gives "SELECT pos_id AS [Id], pos_name FROM poolstatus".
            return $"SELECT {string.Join(", ", selectList)} FROM {txtTableName.Text}";
        }

        /// <summary>
        /// Creates the two top-level panels; the grid panel stays hidden until a connection opens.
        /// </summary>
        private void InitializePanels()
        {
            Text = "DevExpress Grid - Lookup Filtering Fix";
            Size = new System.Drawing.Size(1300, 850);

            // The height of 800 is recalculated in InitializeConnectionPanelUI once the controls
            // are placed.
            connectionPanel = new Panel() { Dock = DockStyle.Top, Height = 800 };
            Controls.Add(connectionPanel);

            gridPanel = new Panel() { Dock = DockStyle.Fill, Visible = false };
            Controls.Add(gridPanel);

            InitializeConnectionPanelUI();
        }
        /// <summary>
        /// Lays out the connection controls by absolute position and binds the schema grid to
        /// schemaDefinitionList.
        /// </summary>
        private void InitializeConnectionPanelUI()
        {
            connectionPanel.Height = 800;
            var lblConn = new Label() { Left = 10, Top = 10, Width = 150, Text = "Connection String:" };
            connectionPanel.Controls.Add(lblConn);

            txtConnectionString = new TextBox() { Left = 170, Top = 10, Width = 800, Text = @"Server=(local);Database=goldenbase;User Id=sa;Password=<password>;" };
            connectionPanel.Controls.Add(txtConnectionString);

            // Placed right of the connection textbox, at Left 170 + 800 + 20 = 990.
            btnConnectAndLoad = new Button()
            {
                Left = txtConnectionString.Left + txtConnectionString.Width + 20,
                Top = 10,
                Width = 200,
                Height = 30,
                Text = "Connect & Load"
            };
            btnConnectAndLoad.Click += BtnConnectAndLoad_Click;
            connectionPanel.Controls.Add(btnConnectAndLoad);

            // Stacked under Connect & Load, at Top 10 + 30 + 10 = 50.
            var btnPreviewSql = new Button()
            {
                Left = btnConnectAndLoad.Left,
                Top = btnConnectAndLoad.Top + btnConnectAndLoad.Height + 10,
                Width = 200,
                Height = 30,
                Text = "Preview SQL"
            };
            btnPreviewSql.Click += BtnPreviewSql_Click;
            connectionPanel.Controls.Add(btnPreviewSql);
            var lblTable = new Label() { Left = 10, Top = 50, Width = 150, Text = "Table Name:" };
            connectionPanel.Controls.Add(lblTable);

            txtTableName = new TextBox() { Left = 170, Top = 50, Width = 400 };
            connectionPanel.Controls.Add(txtTableName);

            Label lblOrder = new Label() { Left = 600, Top = 50, Width = 100, Text = "Order By:" };
            connectionPanel.Controls.Add(lblOrder);

            txtOrderBy = new TextBox() { Left = 700, Top = 50, Width = 400 };
            connectionPanel.Controls.Add(txtOrderBy);

            // SQL Preview
            var lblSql = new Label() { Left = 10, Top = 90, Width = 150, Text = "SQL Preview:" };
            connectionPanel.Controls.Add(lblSql);

            // Preview only: loading builds its query with GenerateSQLQuery from the schema instead
            // of reading this box.
            txtSqlQuery = new TextBox() { Left = 170, Top = 90, Width = 930, Height = 100, Multiline = true, ScrollBars = ScrollBars.Vertical, Text = "SELECT pos_id, pos_name, pos_show_callback, pos_show_positive FROM poolstatus" };
            connectionPanel.Controls.Add(txtSqlQuery);

            // Column Schema Grid
            var lblSchemaTitle = new Label() { Left = 10, Top = 200, Width = 250, Text = "Column Schema Definition:" };
            connectionPanel.Controls.Add(lblSchemaTitle);

            schemaGridControl = new GridControl() { Left = 10, Top = 230, Width = 1120, Height = 300 };
            connectionPanel.Controls.Add(schemaGridControl);

            // The view must be both MainView and in ViewCollection for the grid to show and manage
            // it.
            schemaGridView = new GridView();
            schemaGridControl.MainView = schemaGridView;
            schemaGridControl.ViewCollection.Add(schemaGridView);

            // Insert row at bottom
            schemaGridView.OptionsView.NewItemRowPosition = NewItemRowPosition.Bottom;

            // Make grid editable
            schemaGridView.OptionsBehavior.Editable = true;

            // Field names equal ColumnSchema property names so the binding list fills these
            // columns. Only these nine properties are editable here; the others keep their
            // defaults.
            schemaGridView.Columns.AddVisible("ColumnName", "Column Name");
            schemaGridView.Columns.AddVisible("Alias", "Alias");
            schemaGridView.Columns.AddVisible("ColumnType", "Column Type");
            schemaGridView.Columns.AddVisible("Source", "Source");
            schemaGridView.Columns.AddVisible("Visible", "Visible");
            schemaGridView.Columns.AddVisible("ReadOnly", "Read Only");
            schemaGridView.Columns.AddVisible("Format", "Format");
            schemaGridView.Columns.AddVisible("Mask", "Mask");
            schemaGridView.Columns.AddVisible("NewRecordValue", "Value for New Record");
            // The items are the cases AddCustomEditors switches on; any other typed value falls to
            // the default text editor.
            var comboBoxItem = new RepositoryItemComboBox();
            comboBoxItem.Items.AddRange(new string[] { "Text", "HTML", "Number", "Money", "ComboBox", "Lookup" });
            schemaGridControl.RepositoryItems.Add(comboBoxItem);
            schemaGridView.Columns["ColumnType"].ColumnEdit = comboBoxItem;

            // Apply CheckEdit shortcut for boolean columns
            var visibleCheckEdit = new RepositoryItemCheckEdit();
            schemaGridControl.RepositoryItems.Add(visibleCheckEdit);
            schemaGridView.Columns["Visible"].ColumnEdit = visibleCheckEdit;

            var readOnlyCheckEdit = new RepositoryItemCheckEdit();
            schemaGridControl.RepositoryItems.Add(readOnlyCheckEdit);
            schemaGridView.Columns["ReadOnly"].ColumnEdit = readOnlyCheckEdit;

            // These strings become the column DisplayFormat, and their first letter picks numeric
            // or date formatting in LoadDataAsync.
            var formatComboBoxItem = new RepositoryItemComboBox();
            formatComboBoxItem.Items.AddRange(new string[] { "c2", "n2", "d" });
            schemaGridControl.RepositoryItems.Add(formatComboBoxItem);
            schemaGridView.Columns["Format"].ColumnEdit = formatComboBoxItem;

            if (schemaDefinitionList == null)
                schemaDefinitionList = new BindingList<ColumnSchema>();

            // A BindingList lets new rows typed in the bottom new-item row become ColumnSchema
            // objects directly.
            schemaGridControl.DataSource = schemaDefinitionList;


            // The filter-row editor inputs start 20px below the schema grid, so with Top 230 and
            // Height 300 they start at 550; the panel is resized again to end below them.
            connectionPanel.Height = schemaGridControl.Top + schemaGridControl.Height + 20; // base height + extra space

            // Filter-row editor mappings: field name, editor type and its SQL or "id=name" source
            var lblEditors = new Label() { Left = 10, Top = connectionPanel.Height, Width = 150, Text = "Filter Row Editor:" };
            connectionPanel.Controls.Add(lblEditors);

            // Must match the grid column's FieldName, which is the alias when one is set, because
            // GridView1_CustomRowCellEdit looks it up by that name.
            txtEditorFieldName = new TextBox() { Left = 170, Top = lblEditors.Top, Width = 200 };
            connectionPanel.Controls.Add(txtEditorFieldName);

            // Text editing is disabled so only the listed types can be chosen; with nothing chosen
            // the stored type is null.
            cmbEditorType = new ComboBoxEdit() { Left = 380, Top = lblEditors.Top, Width = 120 };
            cmbEditorType.Properties.TextEditStyle = TextEditStyles.DisableTextEditor;
            cmbEditorType.Properties.Items.AddRange(new string[] { "Lookup", "ComboBox" });
            connectionPanel.Controls.Add(cmbEditorType);

            txtEditorSource = new TextBox() { Left = 510, Top = lblEditors.Top, Width = 460 };
            connectionPanel.Controls.Add(txtEditorSource);

            btnAddEditor = new Button() { Left = 990, Top = lblEditors.Top, Width = 200, Height = 30, Text = "Add Editor" };
            btnAddEditor.Click += BtnAddEditor_Click;
            connectionPanel.Controls.Add(btnAddEditor);

            // Display only; the mappings themselves live in editorMappings.
            lstEditors = new ListBox() { Left = 170, Top = lblEditors.Top + 40, Width = 800, Height = 80 };
            connectionPanel.Controls.Add(lstEditors);

            // Final height: label Top 550, list Top 590 plus height 80, plus 20, gives 690.
            connectionPanel.Height = lstEditors.Top + lstEditors.Height + 20;
        }
        /// <summary>
        /// Opens a connection first as a check. The panels are swapped and the grid is built before
        /// LoadDataAsync, which needs gridControl1 and gridView1 and opens its own connection.
        /// </summary>
        private async void BtnConnectAndLoad_Click(object sender, EventArgs e)
        {
            connectionString = txtConnectionString.Text.Trim();
            string rawQuery = GenerateSQLQuery();
            // An empty Order By is allowed; LoadDataAsync then falls back to "(SELECT NULL)" for
            // ROW_NUMBER.
            sortColumn = txtOrderBy.Text.Trim(); // client default sort
            if (string.IsNullOrEmpty(connectionString) || string.IsNullOrEmpty(rawQuery))
            {
                MessageBox.Show("Please enter a connection string and SQL query.");
                return;
            }

            // Remove any ORDER BY from the user's query (we store it for paging and subqueries)
            baseQuery = RemoveOrderBy(rawQuery);

            try
            {
                using (var conn = new SqlConnection(connectionString))
                {
                    await conn.OpenAsync();
                    connectionPanel.Visible = false;
                    gridPanel.Visible = true;
                    InitializeGridUI();
                    // Empty arguments make LoadDataAsync use sortColumn and no WHERE.
                    await LoadDataAsync("", ""); // No filter/sort at first
                }
            }
            catch (Exception ex)
            {
                // Reached on a failed open before the panels are swapped, or on an error the first
                // load lets escape, since LoadDataAsync catches its own errors.
                MessageBox.Show("Connection failed: " + ex.Message);
            }
        }
        /// <summary>
        /// Builds a display query with every column and the table in brackets, and appends the
        /// Order By text. It rejects empty column names, which GenerateSQLQuery does not check.
        /// </summary>
        private void BtnPreviewSql_Click(object sender, EventArgs e)
        {
            var tableName = txtTableName?.Text?.Trim();
            var orderBy = txtOrderBy?.Text?.Trim();

            if (string.IsNullOrWhiteSpace(tableName))
            {
                MessageBox.Show("Please enter the table name.");
                return;
            }

            if (schemaDefinitionList == null || schemaDefinitionList.Count == 0)
            {
                MessageBox.Show("Please define at least one column in the schema.");
                return;
            }

            var columns = new List<string>();

            foreach (var column in schemaDefinitionList)
            {
                string columnName = column.ColumnName;
                string alias = column.Alias;

                if (string.IsNullOrWhiteSpace(columnName))
                {
                    MessageBox.Show("Column name cannot be empty.");
                    return;
                }

                // An alias equal to the column name, ignoring case, is dropped, so pos_id with
                // alias POS_ID previews as "[pos_id]".
                if (!string.IsNullOrWhiteSpace(alias) && !alias.Equals(columnName, StringComparison.OrdinalIgnoreCase))
                {
                    columns.Add($"[{columnName}] AS [{alias}]");
                }
                else
                {
                    columns.Add($"[{columnName}]");
                }
            }

            string selectFields = string.Join(", ", columns);
            // A table typed as dbo.poolstatus becomes [dbo.poolstatus], one bracketed name.
            string sql = $"SELECT {selectFields} FROM [{tableName}]";

            if (!string.IsNullOrWhiteSpace(orderBy))
            {
                sql += $" ORDER BY {orderBy}";
            }

            txtSqlQuery.Text = sql; // Preview in the query box
        }
        /// <summary>
        /// Records a filter-row editor for one field. A null editor type is stored as given, and
        /// GridView1_CustomRowCellEdit then matches neither branch for it.
        /// </summary>
        private void BtnAddEditor_Click(object sender, EventArgs e)
        {
            string fieldName = txtEditorFieldName.Text.Trim();
            string editorType = cmbEditorType.EditValue?.ToString();
            string source = txtEditorSource.Text.Trim();

            if (string.IsNullOrEmpty(fieldName) || string.IsNullOrEmpty(source))
            {
                MessageBox.Show("Field name and data are required!");
                return;
            }

            // The indexer replaces an existing mapping for the field, while the list box gains
            // another line.
            editorMappings[fieldName] = Tuple.Create(editorType, source);
            lstEditors.Items.Add($"{fieldName} [{editorType}] - {source}");
        }
        /// <summary>
        /// Rebuilds the grid on each connect; gridPanel is cleared first so an earlier grid and
        /// paging panel do not stay behind.
        /// </summary>
        private void InitializeGridUI()
        {
            gridPanel.Controls.Clear();
            // Create the GridControl and GridView
            gridControl1 = new GridControl() { Dock = DockStyle.Fill };
            gridView1 = new GridView();
            // Fires for the grid's new-item row; AddNewRow also calls this handler directly.
            gridView1.InitNewRow += new InitNewRowEventHandler(this.gridView1_InitNewRow);

            gridView1.OptionsView.ShowGroupPanel = false;
            gridView1.OptionsSelection.MultiSelect = false;
            gridView1.OptionsSelection.EnableAppearanceFocusedCell = false;
            gridView1.FocusRectStyle = DrawFocusRectStyle.RowFocus;
            gridView1.OptionsBehavior.EditorShowMode = EditorShowMode.MouseDownFocused;
            gridControl1.MainView = gridView1;
            gridView1.OptionsBehavior.Editable = true;
            gridView1.OptionsBehavior.EditorShowMode = EditorShowMode.MouseDown;
            // The new-item row sits above the data rows, next to the auto-filter row.
            gridView1.OptionsView.NewItemRowPosition = NewItemRowPosition.Top;
            // Header filter menus are off and the auto-filter row is on, so filters are typed only
            // in that row and then turned into SQL.
            gridView1.OptionsCustomization.AllowFilter = false;
            gridView1.OptionsView.ShowAutoFilterRow = true;
            gridView1.OptionsFilter.AllowAutoFilterConditionChange = DefaultBoolean.False;
            gridView1.ActiveFilterEnabled = true; // Allow DevExpress to process filters internally
            gridView1.ShownEditor += GridView1_ShownEditor;


            // Built-in sorting is off so the page is never sorted in memory; header clicks go
            // through GridView1_MouseDown to a server-side sort.
            gridView1.OptionsCustomization.AllowSort = false;
            // Keeps in-memory filtering from hiding rows; see isManualFilter.
            gridView1.CustomRowFilter += new DevExpress.XtraGrid.Views.Base.RowFilterEventHandler(GridView1_CustomRowFilter);

            // Supplies lookup editors for mapped fields in the auto-filter row.
            gridView1.CustomRowCellEdit += GridView1_CustomRowCellEdit;

            gridView1.MouseDown += GridView1_MouseDown;
            gridView1.DoubleClick += GridView1_DoubleClick;
            gridView1.ShowingEditor += GridView1_ShowingEditor;
            gridView1.OptionsView.RowAutoHeight = true;
            gridPanel.Controls.Add(gridControl1);

            // Adds the bottom button and page-label panel under the grid.
            InitializePagingAndCrudPanel();
        }
        /// <summary>
        /// HTML columns are matched through the schema by Alias or ColumnName, and their in-cell
        /// editor is cancelled so they change only through the double-click dialog.
        /// </summary>
        private void GridView1_ShowingEditor(object sender, CancelEventArgs e)
        {
            GridColumn column = gridView1.FocusedColumn;
            ColumnSchema schema = schemaDefinitionList.FirstOrDefault(s => s.Alias == column.FieldName || s.ColumnName == column.FieldName);

            if (schema != null && schema.ColumnType == "HTML")
            {
                e.Cancel = true; // Prevent built-in editor because we open our own in DoubleClick
            }
            else
            {
                e.Cancel = false; // Allow normal editing
            }
        }

        /// <summary>
        /// Hit-tests the mouse position in grid coordinates; for an HTML cell it opens HtmlEditForm
        /// on the cell text and writes the result back when the dialog returns OK.
        /// </summary>
        private void GridView1_DoubleClick(object sender, EventArgs e)
        {
            var view = sender as GridView;
            var hitInfo = view.CalcHitInfo(view.GridControl.PointToClient(Control.MousePosition));

            if (!hitInfo.InRowCell)
                return; // Not clicked on a cell row

            GridColumn column = hitInfo.Column;
            int rowHandle = hitInfo.RowHandle;

            ColumnSchema schema = schemaDefinitionList.FirstOrDefault(s => s.Alias == column.FieldName || s.ColumnName == column.FieldName);

            if (schema != null && schema.ColumnType == "HTML")
            {
                // Only open editor if double-clicked on a valid row
                string currentHtml = view.GetRowCellValue(rowHandle, column)?.ToString();
                // The using block disposes the dialog, with its WebView2 control, once ShowDialog
                // returns.
                using (HtmlEditForm editForm = new HtmlEditForm(currentHtml))
                {
                    if (editForm.ShowDialog() == DialogResult.OK)
                    {
                        // Writing through the view marks the DataRow modified, so SaveData sends
                        // it and the refresh and sort prompts see it.
                        view.SetRowCellValue(rowHandle, column, editForm.HtmlContent);
                    }
                }
            }
        }

        /// <summary>
        /// Buttons sit at fixed 80px steps, with the export buttons and the page label further
        /// right.
        /// </summary>
        private void InitializePagingAndCrudPanel()
        {
            Panel panelBottom = new Panel() { Dock = DockStyle.Bottom, Height = 50 };

            // Define buttons
            var btnAdd = new SimpleButton() { Text = "Add", Left = 10, Top = 10 };
            var btnDelete = new SimpleButton() { Text = "Delete", Left = 90, Top = 10 };
            var btnSave = new SimpleButton() { Text = "Save", Left = 170, Top = 10 };
            var btnRefresh = new SimpleButton() { Text = "Refresh", Left = 250, Top = 10 };
            var btnNext = new SimpleButton() { Text = "Next", Left = 330, Top = 10 };
            var btnPrev = new SimpleButton() { Text = "Previous", Left = 410, Top = 10 };
            var btnExportExcel = new SimpleButton() { Text = "Export Excel", Left = 800, Top = 10 };
            var btnExportPDF = new SimpleButton() { Text = "Export PDF", Left = 900, Top = 10 };

            lblPageInfo = new Label() { Left = 600, Top = 15, AutoSize = true };

            // Event bindings
            btnAdd.Click += (s, e) => AddNewRow();
            btnDelete.Click += (s, e) => DeleteRow();
            btnSave.Click += (s, e) => { SaveData(); };

            // The pending cell edit is committed first so GetChanges sees it. Yes saves, and
            // SaveData reloads by itself, hence the return; No discards the page's edits; Cancel
            // keeps everything. The filter snapshot is taken before the reload because the columns
            // are rebuilt.
            btnRefresh.Click += async (s, e) =>
            {
                gridView1.CloseEditor();
                gridView1.UpdateCurrentRow();

                if (dataTable != null && dataTable.GetChanges() != null)
                {
                    var result = MessageBox.Show(
                        "You have unsaved changes. Do you want to save them before refreshing?",
                        "Unsaved Changes",
                        MessageBoxButtons.YesNoCancel,
                        MessageBoxIcon.Question);

                    if (result == DialogResult.Yes)
                    {
                        SaveData();
                        return;
                    }
                    else if (result == DialogResult.No)
                    {
                        dataTable.RejectChanges();
                    }
                    else if (result == DialogResult.Cancel)
                    {
                        return; // Cancel the refresh
                    }
                }
                currentPage = 0;
                SaveFilterRowValues();
                await LoadDataAsync(GetCurrentFilter(), GetCurrentSort());
            };
            // Next and Previous reload with the current filter and sort, as Refresh does.
            // The page does not move while a load runs, as that load would be skipped.
            btnNext.Click += async (s, e) => { if (!isLoading && currentPage < totalPages - 1) currentPage++; await LoadDataAsync(GetCurrentFilter(), GetCurrentSort()); };
            // At page 0 Previous still reloads page 0. With no rows totalPages is 0, so Next does
            // not advance, because 0 < -1 is false.
            btnPrev.Click += async (s, e) => { if (!isLoading && currentPage > 0) currentPage--; await LoadDataAsync(GetCurrentFilter(), GetCurrentSort()); };
            btnExportExcel.Click += BtnExportExcel_Click;
            btnExportPDF.Click += BtnExportPDF_Click;
            panelBottom.Controls.AddRange(new Control[] { btnAdd, btnDelete, btnSave, btnRefresh, btnNext, btnPrev, btnExportExcel, btnExportPDF, lblPageInfo });
            gridPanel.Controls.Add(panelBottom);
        }
        /// <summary>
        /// Only the auto-filter row's editor gets the Enter handler, which runs the server-side
        /// filter.
        /// </summary>
        private void GridView1_ShownEditor(object sender, EventArgs e)
        {
            if (gridView1.FocusedRowHandle == GridControl.AutoFilterRowHandle)
            {
                // Detach previous Enter key handler to avoid duplicates
                var editor = gridView1.ActiveEditor;
                if (editor != null)
                {
                    editor.KeyDown -= Editor_KeyDown;
                    editor.KeyDown += Editor_KeyDown;
                }
            }
        }
        /// <summary>
        /// InColumn is true for a click on a column header, which starts a server sort; clicks on
        /// cells do nothing here.
        /// </summary>
        private void GridView1_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                var hitInfo = gridView1.CalcHitInfo(e.Location);
                if (hitInfo.InColumn)
                {
                    var column = hitInfo.Column;
                    this.HandleColumnSorting(column);
                }
            }
        }

        /// <summary>
        /// Commits the current edit and asks about unsaved changes before re-sorting. One column
        /// toggles: "pos_id ASC" becomes "pos_id DESC" on a pos_id click and back to ASC on the
        /// next, and a click on pos_name gives "pos_name ASC".
        /// </summary>
        private void HandleColumnSorting(GridColumn column)
        {
            if (column == null)
                return;

            gridView1.CloseEditor();
            gridView1.UpdateCurrentRow();

            if (dataTable != null && dataTable.GetChanges() != null)
            {
                var result = MessageBox.Show(
                    "You have unsaved changes. Do you want to save them before sorting?",
                    "Unsaved Changes",
                    MessageBoxButtons.YesNoCancel,
                    MessageBoxIcon.Question);

                if (result == DialogResult.Yes)
                {
                    // Unlike Refresh this does not return. SaveData starts its own reload, and
                    // while that reload runs the isLoading guard drops the sort reload below.
                    SaveData();
                }
                else if (result == DialogResult.No)
                {
                    dataTable.RejectChanges();
                }
                else if (result == DialogResult.Cancel)
                {
                    return;
                }
            }

            // Sorting logic
            string fieldName = column.FieldName;
            // The whole field name before the direction is compared, so "pos" does not count as
            // sorted against "pos_id ASC". It throws if sortColumn is null.
            bool isCurrentSorted = sortColumn.Split(' ')[0] == fieldName;
            // Checks the whole string, so for a default of "pos_id DESC, pos_name" a click on
            // pos_id gives "pos_id ASC".
            bool isDescending = sortColumn.Contains("DESC");

            sortColumn = !isCurrentSorted
                ? $"{fieldName} ASC"
                : isDescending ? $"{fieldName} ASC" : $"{fieldName} DESC";


            currentPage = 0;
            // Not awaited; LoadDataAsync reports its own errors with a message box.
            LoadDataAsync(GetCurrentFilter(), sortColumn);
        }
        /// <summary>
        /// Enter commits the filter cell so ActiveFilterCriteria includes it, saves the filter row,
        /// and reloads with the criteria as a WHERE clause.
        /// </summary>
        private void Editor_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                gridView1.CloseEditor();
                gridView1.UpdateCurrentRow();
                SaveFilterRowValues();

                string filterCondition = GetCurrentFilter();
                string sortExpression = GetCurrentSort();

                // The load is not awaited, so the flag is false only until LoadDataAsync reaches
                // its first await and is true again before the new rows are bound.
                isManualFilter = false;
                _ = LoadDataAsync(filterCondition, sortExpression);
                isManualFilter = true;
            }
        }
        /// <summary>
        /// Cleared first so values of columns that no longer exist are not restored later.
        /// </summary>
        private void SaveFilterRowValues()
        {
            filterRowValues.Clear();
            foreach (GridColumn column in gridView1.Columns)
            {
                object filterValue = gridView1.GetRowCellValue(GridControl.AutoFilterRowHandle, column);
                filterRowValues[column.FieldName] = filterValue;
            }
        }

        /// <summary>
        /// Only columns present after the reload get a value back; new columns keep an empty filter
        /// cell.
        /// </summary>
        private void RestoreFilterRowValues()
        {
            foreach (GridColumn column in gridView1.Columns)
            {
                if (filterRowValues.ContainsKey(column.FieldName))
                {
                    gridView1.SetRowCellValue(GridControl.AutoFilterRowHandle, column, filterRowValues[column.FieldName]);
                }
            }
        }
        /// <summary>
        /// The auto-filter criteria still exist and feed GetCurrentFilter; the page's rows already
        /// come filtered by SQL.
        /// </summary>
        private void GridView1_CustomRowFilter(object sender, RowFilterEventArgs e)
        {
            if (isManualFilter)
            {
                // Reject automatic internal filtering to prevent errors
                e.Visible = true;
                e.Handled = true;
            }
        }
        private void GridView1_EndSorting(object sender, EventArgs e)
        {
            gridView1.CloseEditor();
            gridView1.UpdateCurrentRow();

            if (dataTable != null && dataTable.GetChanges() != null)
            {
                var result = MessageBox.Show(
                    "You have unsaved changes. Do you want to save them before sorting?",
                    "Unsaved Changes",
                    MessageBoxButtons.YesNoCancel,
                    MessageBoxIcon.Question);

                if (result == DialogResult.Yes)
                {
                    SaveData();
                    return;
                }
                else if (result == DialogResult.No)
                {
                    dataTable.RejectChanges();
                }
                else if (result == DialogResult.Cancel)
                {
                    return; // Cancel sorting
                }
            }
            // After confirming sort, load data:
            currentPage = 0;
            sortColumn = GetCurrentSort();
            LoadDataAsync(GetCurrentFilter(), sortColumn);
        }
        /// <summary>
        /// Only the auto-filter row is affected. Each call builds and registers a new lookup
        /// editor: Lookup runs its SQL through LoadLookupFromSQL, and ComboBox parses its "id=name"
        /// list.
        /// </summary>
        private void GridView1_CustomRowCellEdit(object sender, CustomRowCellEditEventArgs e)
        {

            if (e.RowHandle == GridControl.AutoFilterRowHandle)
            {
                if (editorMappings.ContainsKey(e.Column.FieldName))
                {
                    var mapping = editorMappings[e.Column.FieldName];
                    if (mapping.Item1 == "Lookup")
                    {
                        // A null result, after an error or a query with fewer than two columns,
                        // leaves the cell's normal editor.
                        var result = LoadLookupFromSQL(mapping.Item2);
                        if (result != null)
                        {
                            var lookupTable = result.Item1;
                            var valueMember = result.Item2;
                            var displayMember = result.Item3;

                            var repo = new RepositoryItemLookUpEdit
                            {
                                DataSource = lookupTable,
                                DisplayMember = displayMember,
                                ValueMember = valueMember,
                                NullText = "[Select]",
                                TextEditStyle = TextEditStyles.Standard
                            };
                            gridControl1.RepositoryItems.Add(repo);
                            e.RepositoryItem = repo;
                        }
                    }
                    else if (mapping.Item1 == "ComboBox")
                    {
                        // The list is parsed into ID and Name columns; see CreateLookupTable.
                        DataTable lookupTable = CreateLookupTable(mapping.Item2);
                        var repo = new RepositoryItemLookUpEdit
                        {
                            DataSource = lookupTable,
                            DisplayMember = "Name",
                            ValueMember = "ID",
                            NullText = "[Select]",
                            TextEditStyle = TextEditStyles.Standard
                        };
                        gridControl1.RepositoryItems.Add(repo);
                        e.RepositoryItem = repo;
                    }
                }
            }
        }
        private void AddNewRow()
        {
            // The new row is added to the DataTable directly, so the InitNewRow handler is run by
            // hand to apply the schema's default values.
            if (dataTable == null) return;
            dataTable.Rows.Add(dataTable.NewRow());
            // DefaultView.Count - 1 is the index of the row just added, for example 1000 on a full
            // page, and GetRowHandle turns that data-source index into the grid's row handle.
            gridView1_InitNewRow(gridView1, new InitNewRowEventArgs(gridView1.GetRowHandle(dataTable.DefaultView.Count - 1)));
        }
        /// <summary>
        /// Only data rows have handles of 0 or more, so the new-item and filter rows are never
        /// deleted here. A saved row is marked Deleted for SaveData, and an unsaved new row is
        /// removed.
        /// </summary>
        private void DeleteRow()
        {
            if (gridView1.FocusedRowHandle >= 0)
                gridView1.DeleteRow(gridView1.FocusedRowHandle);
        }
        /// <summary>
        /// Writes every pending change of the current page, then shows a message and reloads with
        /// the current filter and sort.
        /// </summary>
        private void SaveData()
        {
            if (dataTable == null) return;

            try
            {
                using (SqlConnection conn = new SqlConnection(connectionString))
                {
                    conn.Open();

                    // baseQuery is wrapped as a derived table so the command builder sees the same
                    // columns the page shows; it needs a key column in that result to build
                    // updates and deletes.
                    using (SqlDataAdapter adapter = new SqlDataAdapter("SELECT * FROM (" + baseQuery + ") AS Editable", conn))
                    {
                        SqlCommandBuilder builder = new SqlCommandBuilder(adapter);
                        // Sends INSERT for added rows, UPDATE for modified rows and DELETE for
                        // deleted rows, and accepts the changes on success.
                        adapter.Update(dataTable);
                    }

                    MessageBox.Show("Changes saved!");
                    string currentFilter = GetCurrentFilter();
                    string currentSort = GetCurrentSort();
                    // Not awaited; the reload replaces dataTable with fresh rows from the
                    // database.
                    LoadDataAsync(currentFilter, currentSort);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Save error: " + ex.Message);
            }
        }
        /// <summary>
        /// Exports what the view holds, which is only the current page of dataTable.
        /// </summary>
        private void BtnExportExcel_Click(object sender, EventArgs e)
        {
            using (SaveFileDialog saveDialog = new SaveFileDialog { Filter = "Excel Files|*.xlsx" })
            {
                if (saveDialog.ShowDialog() == DialogResult.OK)
                {
                    gridView1.ExportToXlsx(saveDialog.FileName);
                    MessageBox.Show("Exported to Excel!", "Export", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
        }

        private void BtnExportPDF_Click(object sender, EventArgs e)
        {
            using (SaveFileDialog saveDialog = new SaveFileDialog { Filter = "PDF Files|*.pdf" })
            {
                if (saveDialog.ShowDialog() == DialogResult.OK)
                {
                    gridView1.ExportToPdf(saveDialog.FileName);
                    MessageBox.Show("Exported to PDF!", "Export", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
        }
        /// <summary>
        /// Reloads the current page. The sort falls back from the argument to sortColumn and then
        /// to "(SELECT NULL)", because ROW_NUMBER needs an ORDER BY. The same WHERE goes into both
        /// the count and the page query so their totals agree.
        /// </summary>
        private async Task LoadDataAsync(string filterCondition = "", string sortExpression = "")
        {
            // This guard drops overlapping calls instead of queueing them. A skipped sort or filter
            // call leaves currentPage reset but the grid showing the old data.
            if (isLoading) return;
            isLoading = true;

            try
            {
                // Closed in the finally block, so an error does not leave the wait form open.
                SplashScreenManager.ShowDefaultWaitForm();

                using (SqlConnection conn = new SqlConnection(connectionString))
                {
                    await conn.OpenAsync();

                    if (string.IsNullOrEmpty(sortExpression))
                        sortExpression = sortColumn; // Fallback to client sort column
                    if (string.IsNullOrEmpty(sortExpression))
                        sortExpression = "(SELECT NULL)";

                    // Total record count
                    string countQuery = $"SELECT COUNT(*) FROM ({baseQuery}) AS CountTable " +
                                        (string.IsNullOrEmpty(filterCondition) ? "" : $" WHERE {filterCondition}");
                    using (SqlCommand countCmd = new SqlCommand(countQuery, conn))
                    {
                        // SQL Server returns COUNT(*) as int, which makes the unboxing cast valid.
                        totalRecords = (int)await countCmd.ExecuteScalarAsync();
                    }
                    totalPages = (int)Math.Ceiling((double)totalRecords / pageSize);
                    // Paged query with ROW_NUMBER()
                    string pagedQuery = $@"
                        SELECT * FROM
                        (
                            SELECT ROW_NUMBER() OVER (ORDER BY {sortExpression}) AS RowNum, * FROM ({baseQuery}) AS BaseTable
                            {(string.IsNullOrEmpty(filterCondition) ? "" : $" WHERE {filterCondition}")}
                        ) AS Paged
                        WHERE RowNum BETWEEN @Start AND @End
                        ORDER BY RowNum";

                    // The ROW_NUMBER result is an extra RowNum column in the page; it is hidden
                    // further down because no schema row describes it.
                    using (SqlDataAdapter adapter = new SqlDataAdapter(pagedQuery, conn))
                    {
                        // The first row of the page: with currentPage 0 this is 1, and with
                        // currentPage 1 it is 1001.
                        adapter.SelectCommand.Parameters.AddWithValue("@Start", currentPage * pageSize + 1);
                        // The last row of the page: with currentPage 0 this is 1000; BETWEEN
                        // includes both ends, giving exactly pageSize rows.
                        adapter.SelectCommand.Parameters.AddWithValue("@End", (currentPage + 1) * pageSize);

                        // A new table each time discards the previous page's pending changes,
                        // which is why callers ask about unsaved changes first.
                        dataTable = new DataTable();
                        adapter.Fill(dataTable);
                    }

                    // Bind data
                    if (bindingSource == null)
                        bindingSource = new BindingSource();

                    bindingSource.DataSource = dataTable;
                    gridControl1.DataSource = bindingSource;

                    // Recreates the columns from the new table, dropping earlier editors, formats
                    // and filter-row values, so all of them are applied again below.
                    gridView1.PopulateColumns();

                    // A non-empty schema Mask in the loop below replaces the editor
                    // AddCustomEditors set for that column.
                    AddCustomEditors();
                    // Unify column handling for all columns from schema
                    foreach (GridColumn column in gridView1.Columns)
                    {
                        // The generated SELECT names aliased columns after their alias, so the
                        // grid FieldName matches Alias first and ColumnName otherwise.
                        var schema = schemaDefinitionList.FirstOrDefault(s => s.Alias == column.FieldName || s.ColumnName == column.FieldName);
                        if (schema != null)
                        {
                            column.Visible = schema.Visible;
                            column.OptionsColumn.ReadOnly = schema.ReadOnly;
                            column.OptionsColumn.AllowEdit = !schema.ReadOnly;
                            column.OptionsColumn.AllowFocus = !schema.ReadOnly;
                            // DisplayFormat (e.g. "c2", "n2", "d")
                            if (!string.IsNullOrEmpty(schema.Format))
                            {
                                column.DisplayFormat.FormatString = schema.Format;

                                // StartsWith is case-sensitive: "c2" and "n2" format as numbers
                                // and "d" as a date, while "D" or "N2" get FormatType None.
                                if (schema.Format.StartsWith("c") || schema.Format.StartsWith("n"))
                                {
                                    column.DisplayFormat.FormatType = FormatType.Numeric;
                                }
                                else if (schema.Format.StartsWith("d"))
                                {
                                    column.DisplayFormat.FormatType = FormatType.DateTime;
                                }
                                else
                                {
                                    column.DisplayFormat.FormatType = FormatType.None;
                                }
                            }
                            else
                            {
                                column.DisplayFormat.FormatType = FormatType.None;
                                column.DisplayFormat.FormatString = string.Empty; // Clear previous formatting if empty
                            }

                            // Mask (e.g. "(999) 000-0000", "n0")
                            if (!string.IsNullOrEmpty(schema.Mask))
                            {
                                var maskEdit = new RepositoryItemTextEdit();
                                // One letter followed by digits, such as "n0" or "c2", is treated
                                // as a numeric mask; anything else, such as "(999) 000-0000", is a
                                // simple mask.
                                maskEdit.Mask.MaskType = Regex.IsMatch(schema.Mask, @"^[A-Za-z]\d*$") ? DevExpress.XtraEditors.Mask.MaskType.Numeric : DevExpress.XtraEditors.Mask.MaskType.Simple;
                                maskEdit.Mask.EditMask = schema.Mask;
                                schemaGridControl.RepositoryItems.Add(maskEdit); // Register repository item
                                column.ColumnEdit = maskEdit;
                            }
                        }
                    }
                    // RowNum comes from the paged query, not from the schema, so it is hidden
                    // here.
                    GridColumn rowNumColumn = gridView1.Columns["RowNum"];
                    if (rowNumColumn != null)
                        rowNumColumn.Visible = false;

                    gridView1.BestFitColumns();
                    gridView1.OptionsView.RowAutoHeight = true;
                    // -1 lets RowAutoHeight size each row, which the wrapped HTML cells need.
                    gridView1.RowHeight = -1;
                    // Done after PopulateColumns, which would otherwise leave the filter row empty
                    // after every reload.
                    RestoreFilterRowValues();

                    foreach (GridColumn column in gridView1.Columns)
                    {
                        var schema = schemaDefinitionList.FirstOrDefault(s => s.Alias == column.FieldName || s.ColumnName == column.FieldName);
                        if (schema != null)
                        {
                            column.Visible = schema.Visible;
                            column.OptionsColumn.ReadOnly = schema.ReadOnly;
                            column.OptionsColumn.AllowEdit = !schema.ReadOnly;
                            column.OptionsColumn.AllowFocus = !schema.ReadOnly;
                            // DisplayFormat (e.g. "c2", "n2", "d")
                            if (!string.IsNullOrEmpty(schema.Format))
                            {
                                column.DisplayFormat.FormatString = schema.Format;

                                if (schema.Format.StartsWith("c") || schema.Format.StartsWith("n"))
                                {
                                    column.DisplayFormat.FormatType = FormatType.Numeric;
                                }
                                else if (schema.Format.StartsWith("d"))
                                {
                                    column.DisplayFormat.FormatType = FormatType.DateTime;
                                }
                                else
                                {
                                    column.DisplayFormat.FormatType = FormatType.None;
                                }
                            }
                            else
                            {
                                column.DisplayFormat.FormatType = FormatType.None;
                                column.DisplayFormat.FormatString = string.Empty; // Clear previous formatting if empty
                            }

                            // Mask (e.g. "(999) 000-0000", "n0")
                            if (!string.IsNullOrEmpty(schema.Mask))
                            {
                                var maskEdit = new RepositoryItemTextEdit();
                                maskEdit.Mask.MaskType = Regex.IsMatch(schema.Mask, @"^[A-Za-z]\d*$") ? DevExpress.XtraEditors.Mask.MaskType.Numeric : DevExpress.XtraEditors.Mask.MaskType.Simple;
                                maskEdit.Mask.EditMask = schema.Mask;
                                schemaGridControl.RepositoryItems.Add(maskEdit); // Register repository item
                                column.ColumnEdit = maskEdit;
                            }
                        }
                    }
                    // With no rows this reads "Page 1 of 1 (Records: 0)" because of Math.Max.
                    lblPageInfo.Text = $"Page {currentPage + 1} of {Math.Max(totalPages, 1)} (Records: {totalRecords})";
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error loading data: " + ex.Message);
            }
            finally
            {
                // Reset in finally so that a failed load does not block every later load.
                isLoading = false;
                SplashScreenManager.CloseDefaultWaitForm();
            }
        }
        /// <summary>
        /// Gives each schema column the editor for its ColumnType; the grid column is found by
        /// Alias first and ColumnName second, and schema rows with no matching column are skipped.
        /// </summary>
        private void AddCustomEditors()
        {
            foreach (var schema in schemaDefinitionList)
            {
                var column = gridView1.Columns[schema.Alias] ?? gridView1.Columns[schema.ColumnName];
                if (column == null)
                    continue;

                // Apply editor settings based on schema.ColumnType
                switch (schema.ColumnType)
                {
                    // A read-only rich text editor renders the HTML in the cell; editing happens
                    // in HtmlEditForm through double-click, and wrapping with auto row height lets
                    // rows grow.
                    case "HTML":
                        var htmlEditor = new RepositoryItemRichTextEdit()
                        {
                            DocumentFormat = DevExpress.XtraRichEdit.DocumentFormat.Html
                        };
                        htmlEditor.ReadOnly = true;
                        gridControl1.RepositoryItems.Add(htmlEditor);
                        column.ColumnEdit = htmlEditor;
                        column.AppearanceCell.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
                        column.AppearanceCell.Options.UseTextOptions = true;
                        column.AppearanceCell.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Top;
                        gridView1.OptionsView.RowAutoHeight = true;
                        break;

                    // Source such as "1=Open;2=Closed" gives a two-row list that stores the ID and
                    // shows the Name.
                    case "ComboBox":
                        var comboTable = CreateLookupTable(schema.Source);
                        var comboEdit = new RepositoryItemLookUpEdit()
                        {
                            DataSource = comboTable,
                            DisplayMember = "Name",
                            ValueMember = "ID",
                            NullText = "[Select]",
                            TextEditStyle = TextEditStyles.Standard
                        };
                        gridControl1.RepositoryItems.Add(comboEdit);
                        column.ColumnEdit = comboEdit;
                        break;

                    // The Source SQL's first column is stored and its second is shown. The popup
                    // keeps only the display column, so AutoSearchColumnIndex 0 searches by the
                    // shown text.
                    case "Lookup":
                        var lookupResult = LoadLookupFromSQL(schema.Source);
                        if (lookupResult != null)
                        {
                            var lookupTable = lookupResult.Item1;
                            string valueMember = lookupResult.Item2;
                            string displayMember = lookupResult.Item3;

                            var lookupEdit = new RepositoryItemLookUpEdit()
                            {
                                DataSource = lookupTable,
                                DisplayMember = displayMember,
                                ValueMember = valueMember,
                                NullText = "[Select]",
                                TextEditStyle = TextEditStyles.Standard,
                                SearchMode = SearchMode.AutoComplete,
                                AutoSearchColumnIndex = 0,
                                BestFitMode = BestFitMode.BestFitResizePopup,
                                ShowFooter = false,
                                ShowHeader = false
                            };
                            lookupEdit.Columns.Clear();
                            lookupEdit.Columns.Add(new LookUpColumnInfo(displayMember, 0));

                            gridControl1.RepositoryItems.Add(lookupEdit);
                            column.ColumnEdit = lookupEdit;

                            // Value mode filters by the stored key, not by the text shown.
                            column.FilterMode = ColumnFilterMode.Value;
                            // An empty Alias falls back to ColumnName, so the column stays bound.
                            column.FieldName = string.IsNullOrEmpty(schema?.Alias) ? schema?.ColumnName : schema.Alias;
                        }
                        break;

                    // Whole numbers only, within the Int32 range, shown with thousands separators
                    // by the N0 mask.
                    case "Number":
                        var numberEdit = new RepositoryItemSpinEdit()
                        {
                            IsFloatValue = false,
                            Mask = { EditMask = "N0" },
                            MaxValue = int.MaxValue,
                            MinValue = int.MinValue,
                        };
                        gridControl1.RepositoryItems.Add(numberEdit);
                        column.ColumnEdit = numberEdit;
                        break;

                    // A currency mask also used for display, stepping by 1.00 with the spin
                    // buttons.
                    case "Money":
                        var moneyEdit = new RepositoryItemSpinEdit()
                        {
                            IsFloatValue = true,
                            Mask = { EditMask = "c2", UseMaskAsDisplayFormat = true },
                            Increment = 1.00M,
                        };
                        gridControl1.RepositoryItems.Add(moneyEdit);
                        column.ColumnEdit = moneyEdit;
                        break;

                    // Clearing ColumnEdit restores the grid's default editor; this also covers
                    // null and unknown ColumnType values.
                    case "Text":
                    default:
                        // Default TextEdit (no custom editor)
                        column.ColumnEdit = null;
                        break;
                }
            }
        }
        /// <summary>
        /// Parses "id=name" pairs split by semicolons. "1=Open;2=Closed;x=Bad;3" gives (1, Open)
        /// and (2, Closed); pairs that don't split into exactly two parts, or have a non-integer
        /// id, are skipped. A null input throws.
        /// </summary>
        private DataTable CreateLookupTable(string rawValues)
        {
            DataTable lookupTable = new DataTable();
            lookupTable.Columns.Add("ID", typeof(int));
            lookupTable.Columns.Add("Name", typeof(string));
            foreach (var item in rawValues.Split(';'))
            {
                var pair = item.Split('=');
                if (pair.Length == 2 && int.TryParse(pair[0], out int id))
                    lookupTable.Rows.Add(id, pair[1]);
            }
            return lookupTable;
        }

        /// <summary>
        /// Runs the SQL on its own connection and uses the first column as value and the second as
        /// display, so "SELECT id, name FROM t" gives "id" and "name". Extra columns stay in the
        /// table. On an error or fewer than two columns it shows a message and returns null.
        /// </summary>
        private Tuple<DataTable, string, string> LoadLookupFromSQL(string sql)
        {

            DataTable lookupTable = new DataTable();
            try
            {
                using (SqlConnection conn = new SqlConnection(connectionString))
                {
                    conn.Open();
                    using (SqlDataAdapter adapter = new SqlDataAdapter(sql, conn))
                    {
                        adapter.Fill(lookupTable);
                    }
                }
                if (lookupTable.Columns.Count < 2)
                {
                    MessageBox.Show("Lookup SQL must return at least two columns.");
                    return null;
                }
                string valueMember = lookupTable.Columns[0].ColumnName;
                string displayMember = lookupTable.Columns[1].ColumnName;
                return Tuple.Create(lookupTable, valueMember, displayMember);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error loading lookup data: " + ex.Message);
                return null;
            }
        }
        /// <summary>
        /// Turns the grid's filter criteria into DataSet-style WHERE text and then adjusts it for
        /// SQL Server. An empty string means no WHERE.
        /// </summary>
        private string GetCurrentFilter()
        {
            if(gridView1.ActiveFilterCriteria == null)
            { 
                return string.Empty;
             }
            string sqlWhere = CriteriaToWhereClauseHelper.GetDataSetWhere(gridView1.ActiveFilterCriteria);

            // Normalize the LIKE operator casing
            sqlWhere = sqlWhere.Replace("liKE", "LIKE");

            // Handle True/False values
            sqlWhere = Regex.Replace(sqlWhere, @"=\s*True", "= 1", RegexOptions.IgnoreCase);
            // Booleans become bits: "[pos_show_callback] = True" becomes "[pos_show_callback] =
            // 1".
            sqlWhere = Regex.Replace(sqlWhere, @"=\s*False", "= 0", RegexOptions.IgnoreCase);

            // Handle Like values with wildcards
            sqlWhere = Regex.Replace(sqlWhere, @"LIKE\s+'%(.*?)%'", "LIKE N'$1%'", RegexOptions.IgnoreCase);

            // The LIKE step above turns "[pos_name] LIKE '%abc%'" into "[pos_name] LIKE N'abc%'",
            // which matches values that start with abc.
            return sqlWhere;
        }
        /// <summary>
        /// Applies each schema NewRecordValue to the new row; schema rows without one leave the
        /// cell empty.
        /// </summary>
        private void gridView1_InitNewRow(object sender, InitNewRowEventArgs e)
        {
            var view = sender as GridView;
            foreach (var schema in schemaDefinitionList)
            {
                // The ?? falls back only for a null Alias; an empty Alias is passed on as the
                // field name.
                string fieldName = schema.Alias ?? schema.ColumnName;
                if (schema.NewRecordValue != null)
                {
                    view.SetRowCellValue(e.RowHandle, fieldName, schema.NewRecordValue);
                }
            }
        }
        private string GetCurrentSort()
        {
            // SortInfo is empty while AllowSort is off, so this returns the sort chosen by header
            // clicks, which starts from the Order By textbox.
            if (gridView1.SortInfo.Count == 0)
                return sortColumn; // Header sort, else the client default

            // Reached only when the view holds sort entries; each becomes a bracketed field and
            // direction, such as "[pos_id] DESC, [pos_name] ASC".
            List<string> sortFields = new List<string>();

            foreach (GridColumnSortInfo sortInfo in gridView1.SortInfo)
            {
                string direction = sortInfo.SortOrder == DevExpress.Data.ColumnSortOrder.Descending ? "DESC" : "ASC";
                string field = sortInfo.Column.FieldName;
                sortFields.Add($"[{field}] {direction}");
            }

            return string.Join(", ", sortFields);
        }
        /// <summary>
        /// Removes everything from the first "ORDER BY", in any case and across line breaks, to the
        /// end: "SELECT a FROM t ORDER BY a DESC" becomes "SELECT a FROM t". Output of
        /// GenerateSQLQuery has no ORDER BY, so for it this only trims.
        /// </summary>
        private string RemoveOrderBy(string query)
        {
            return Regex.Replace(query, @"ORDER\s+BY[\w\W]*$", "", RegexOptions.IgnoreCase).Trim();
        }
    }
}
