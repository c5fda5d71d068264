/*
 * Wraps a DevExpress grid in a WinForms user control that edits one table page by page against
 * either Access through OLE DB or SQL Server, picked from text in the connection string. The host
 * registers columns with AddColumn, whose order sets the SELECT list and makes the first entry the
 * key, then calls ConnectAndLoadAsync. From then on every reload goes through LoadDataAsync, which
 * counts rows, fetches one page with the filter row and sort turned into SQL, binds a fresh
 * DataTable and rebuilds the per-type editors. Edits stay in that DataTable until SaveData
 * validates them, writes them back and raises RowCreated and RowDeleted. Focus changes reach the
 * host through a short timer as AfterRowChange.
 */
using DevExpress.LookAndFeel;
using DevExpress.Skins;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;
using DevExpressGridCRUD;
using static DevExpressGridCRUD.MainForm;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace UltimateGridControl
{
    /// <summary>
    /// Owns the grid, its paging and CRUD toolbar, and all database access. The host supplies the
    /// connection, table, column schema and filter text, and listens to AfterRowChange, AfterEdit,
    /// CellButtonClicked, RowCreated and RowDeleted.
    /// </summary>
    public class UltimateGridControl : UserControl
    {
        /// <summary>
        /// Backing flags for the permission properties below. Each setter also shows or hides the
        /// matching toolbar button when that button exists.
        /// </summary>
        private bool _blnAllowAddNew = true;
        private bool _blnAllowDelete = true;
        private bool _blnAllowEdit = true;
        private bool _blnAllowExportExcel = true;
        private bool _blnAllowExportPDF = true;
        private bool _blnAllowPreferences = true;
        private bool _blnAllowSearch = true;

        /// <summary>
        /// Gates GridView1_FocusedRowChanged. Every reload path clears it around LoadDataAsync and
        /// sets it to true afterwards, so after such a load it is true whatever the host set
        /// before. A host that wants no row events has to clear it again after each load.
        /// </summary>
        public bool blnFireRowChange { get; set; } = false;

        /// <summary>
        /// Handle last reported through AfterRowChange. int.MinValue means nothing has been
        /// reported yet. SaveData puts it back to int.MinValue so the focused row is reported again
        /// even though it did not move. Load paths set it to 0 or -1 after reporting the first row
        /// or an empty page.
        /// </summary>
        private int previousRowHandle = int.MinValue;

        /// <summary>
        /// Header column under a left mouse-down. GridView1_MouseUp sorts only when the button
        /// comes up over that same header without a drag of more than 5 pixels, then clears it.
        /// </summary>
        private DevExpress.XtraGrid.Columns.GridColumn lastClickedColumn = null;
        private ContextMenuStrip rowContextMenu;
        /// <summary>
        /// One-shot 200 ms timer that turns focus changes into a single AfterRowChange.
        /// FocusedRowChanged and SaveData start it, and it stops itself at its first tick.
        /// </summary>
        private Timer rowChangeTimer;
        private bool isDraggingColumn = false;
        private Point mouseDownLocation;
        /// <summary>
        /// One-time permit for the color editor popup. ShownEditor sets it just before opening the
        /// popup. The QueryPopUp handler cancels any popup while it is false and clears it after
        /// each check, so only that one programmatic opening goes through.
        /// </summary>
        private bool allowColorPopup = false;
        private readonly Dictionary<string, RepositoryItemButtonEdit> filterRowEditors
             = new Dictionary<string, RepositoryItemButtonEdit>();
        private ToolStripButton btnAdd;
        private ToolStripButton btnDelete;
        private ToolStripButton btnSave;
        private ToolStripButton btnRefresh;
        private ToolStripButton btnPrint;
        private ToolStripButton btnExportExcel;
        private ToolStripButton btnExportPDF;
        private ToolStripButton btnPreferences;
        /// <summary>
        /// Maps field name to position in gridView1.Columns. CaptureOriginalColumnOrder fills it
        /// once, and UnfreezeAllColumns uses it to put columns back in their loaded order.
        /// </summary>
        private Dictionary<string, int> originalColumnOrder = new Dictionary<string, int>();
        private bool hasCapturedOriginalOrder = false;

        /// <summary>
        /// Zero-based page index. It feeds OFFSET on SQL Server, the TOP counts on Access, the page
        /// label and the row numbers drawn in the indicator.
        /// </summary>
        private int currentPage = 0;

        public string ConnectionString { get; set; }
        public string TableName { get; set; }
        public string SortField { get; set; }

        public bool blnAllowAddNew
        {
            get => _blnAllowAddNew;
            set { _blnAllowAddNew = value; if (btnAdd != null) btnAdd.Visible = value; }
        }

        public bool blnAllowDelete
        {
            get => _blnAllowDelete;
            set { _blnAllowDelete = value; if (btnDelete != null) btnDelete.Visible = value; }
        }

        /// <summary>
        /// Besides the Save button, this switches the whole view between editable and read-only.
        /// </summary>
        public bool blnAllowEdit
        {
            get => _blnAllowEdit;
            set
            {
                _blnAllowEdit = value;
                if (btnSave != null) btnSave.Visible = value;
                if (gridView1 != null) gridView1.OptionsBehavior.Editable = value;
            }
        }

        public bool blnAllowExportExcel
        {
            get => _blnAllowExportExcel;
            set { _blnAllowExportExcel = value; if (btnExportExcel != null) btnExportExcel.Visible = value; }
        }

        public bool blnAllowExportPDF
        {
            get => _blnAllowExportPDF;
            set { _blnAllowExportPDF = value; if (btnExportPDF != null) btnExportPDF.Visible = value; }
        }

        public bool blnAllowPreferences
        {
            get => _blnAllowPreferences;
            set { _blnAllowPreferences = value; if (btnPreferences != null) btnPreferences.Visible = value; }
        }

        /// <summary>
        /// Shows or hides the auto filter row, which is the only search input; its values become
        /// the SQL filter on the next reload.
        /// </summary>
        public bool blnAllowSearch
        {
            get => _blnAllowSearch;
            set
            {
                _blnAllowSearch = value;
                if (gridView1 != null)
                {
                    gridView1.OptionsView.ShowAutoFilterRow = value;
                }
            }
        }

        /// <summary>
        /// Case-insensitive test for the Jet OLE DB provider in ConnectionString. A null
        /// ConnectionString gives false, because the lifted comparison of a null int? with 0 is
        /// false, so such a control counts as SQL Server here.
        /// </summary>
        private bool IsAccessConnection()
        {
            return ConnectionString?.IndexOf("Provider=Microsoft.Jet.OLEDB", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// Direct access to the inner view and control for hosts that need settings not wrapped
        /// here.
        /// </summary>
        public GridView GridView => gridView1;
        public GridControl GridControl => gridControl1;

        /// <summary>
        /// Drives the pulse of invalid cells. Every 100 ms pulseStep moves by 5 between 0 and 50:
        /// it climbs 0, 5 … 50, turns at 50, falls back to 0 and turns again, so one full swing
        /// takes 20 ticks, about 2 seconds. Each tick repaints the view so GridView1_CustomDrawCell
        /// reads the new step. The timer runs for the control's whole life and is disposed with it.
        /// </summary>
        private void StartPulseTimer()
        {
            pulseTimer = new Timer();
            pulseTimer.Interval = 100;
            pulseTimer.Tick += (s, e) =>
            {
                if (pulseIncreasing) pulseStep += 5;
                else pulseStep -= 5;

                if (pulseStep >= 50) pulseIncreasing = false;
                if (pulseStep <= 0) pulseIncreasing = true;

                gridView1.Invalidate(); // trigger re-paint
            };
            pulseTimer.Start();
            Disposed += (s, e) => pulseTimer.Dispose();
        }

        /// <summary>
        /// Raised from GridView1_HiddenEditor whenever an editor closes on a data row. It carries
        /// the cell's value at that moment, whether or not the value changed.
        /// </summary>
        public event EventHandler<CellEditedEventArgs> AfterEdit;

        /// <summary>
        /// Rows per page, used by both paging queries and by the indicator numbers; the default
        /// gives pages of 50.
        /// </summary>
        public int PageSize { get; set; } = 50;
        /// <summary>
        /// Appended verbatim after FROM. LoadDataAsync and GetTotalRowCountAsync add the filter
        /// with " AND ", so this must be a WHERE clause with at least one condition, as the default
        /// 1=1 is. It reaches SQL only when ConnectAndLoadAsync or RefreshGridAsync regenerates
        /// baseQuery.
        /// </summary>
        public string StrWhereClause { get; set; } = "where 1=1";

        private int totalRows = 0;
        private int totalPages = 0;
        /// <summary>
        /// The current page as bound to the grid. A new table replaces it on every load, so its
        /// pending changes are the edits of this page only; GetChanges on it drives every
        /// unsaved-changes prompt.
        /// </summary>
        private System.Data.DataTable dataTable;
        private Panel gridPanel;
        private Panel crudPanel;
        private GridControl gridControl1;
        private GridView gridView1;
        private ToolStrip crudToolStrip;
        /// <summary>
        /// SELECT list, table and StrWhereClause with no ORDER BY. Paging, counting and saving all
        /// wrap or extend it.
        /// </summary>
        private string baseQuery = "";
        private ToolStripLabel lblPageInfo;
        /// <summary>
        /// While true, GridView1_CustomRowFilter shows every row, so text in the auto filter row
        /// never hides rows locally. The filter acts only when a reload turns it into SQL through
        /// GetCurrentFilter.
        /// </summary>
        private bool isManualFilter = true;
        /// <summary>
        /// Re-entrancy guard for LoadDataAsync, also checked by the Previous and Next buttons;
        /// LoadDataAsync clears it in its finally block.
        /// </summary>
        private bool isLoading = false;
        private bool isEditorActive = false;
        /// <summary>
        /// Column definitions in AddColumn order. The first entry is treated as the key for row
        /// events, Access paging ORDER BY and identity write-back in SaveData. Field-name lookups
        /// compare against Alias or ColumnName.
        /// </summary>
        private BindingList<ColumnSchema> schemaDefinitionList = new BindingList<ColumnSchema>();
        private Dictionary<string, Tuple<string, string>> editorMappings = new Dictionary<string, Tuple<string, string>>();
        /// <summary>
        /// Snapshot of the auto filter row, one entry per grid column. It is taken before a reload
        /// rebinds the grid and written back afterwards, so typed filter values survive the new
        /// data source.
        /// </summary>
        private Dictionary<string, object> filterRowValues = new Dictionary<string, object>();
        private int loginUserId;
        /// <summary>
        /// Setting the user id loads that user's font and skin at once through
        /// ApplyUserPreferences, so ConnectionString should already be set. With no connection
        /// string, the query fails into a message box and the defaults are applied.
        /// </summary>
        public int LoginUserId
        {
            get { return loginUserId; }
            set
            {
                loginUserId = value;
                ApplyUserPreferences(loginUserId);
            }
        }

        /// <summary>
        /// Column drag-reordering switch; InitializeGridUI also reads the backing field when it
        /// creates the view.
        /// </summary>
        public bool AllowColumnMoving
        {
            get => _allowColumnMoving;
            set
            {
                _allowColumnMoving = value;
                if (gridView1 != null) gridView1.OptionsCustomization.AllowColumnMoving = value;
            }
        }

        /// <summary>
        /// Reads the users row for the id and applies its font and skin. Each of the three columns
        /// falls back on its own when NULL. A missing row, or a failed query (ExecuteQuery then
        /// returns an empty table), gives 8 point Arial with the Basic skin.
        /// </summary>
        private void ApplyUserPreferences(int userId)
        {
            string query = $"SELECT u_font, u_font_name, u_skin FROM users WHERE u_id = {userId}";
            System.Data.DataTable userPrefs = ExecuteQuery(query);

            int fontSize = 8; // fallback default
            string fontName = "Arial"; // fallback default
            string skin = "Basic"; // fallback default

            if (userPrefs.Rows.Count > 0)
            {
                var row = userPrefs.Rows[0];

                if (row["u_font"] != DBNull.Value)
                    fontSize = Convert.ToInt32(row["u_font"]);

                if (row["u_font_name"] != DBNull.Value)
                    fontName = row["u_font_name"].ToString();

                if (row["u_skin"] != DBNull.Value)
                    skin = row["u_skin"].ToString();
            }

            // Apply font and skin to grid
            ApplyFont(fontName, fontSize);
            ApplySkin(skin);
        }

        /// <summary>
        /// One Font object is shared by the rows, headers, focused row and cell, group rows, the
        /// grid control and the user control itself. Editors built later that copy this.Font
        /// therefore get the same face and size.
        /// </summary>
        private void ApplyFont(string fontName, int fontSize)
        {
            Font font = new Font(fontName, fontSize);

            gridView1.Appearance.Row.Font = font;
            gridView1.Appearance.HeaderPanel.Font = font;
            gridView1.Appearance.FocusedRow.Font = font;
            gridView1.Appearance.FocusedCell.Font = font;
            gridView1.Appearance.GroupRow.Font = font;
            gridControl1.Font = font;

            // Optionally apply to user control font
            this.Font = font;
        }

        /// <summary>
        /// Sets the application-wide default look and feel, so every DevExpress control that
        /// follows the default changes skin, not only this grid.
        /// </summary>
        private void ApplySkin(string skinName)
        {
            DevExpress.LookAndFeel.UserLookAndFeel.Default.SetSkinStyle(skinName);
        }

        /// <summary>
        /// Synchronous helper returning the whole result as a DataTable. Errors are shown in a
        /// message box and an empty table comes back, so callers cannot tell a failure from a query
        /// that found no rows.
        /// </summary>
        private System.Data.DataTable ExecuteQuery(string query)
        {
            System.Data.DataTable dt = new System.Data.DataTable();
            try
            {
                if (ConnectionString.Contains("Provider=Microsoft.Jet.OLEDB"))
                {
                    using (OleDbConnection conn = new OleDbConnection(ConnectionString))
                    {
                        conn.Open();
                        using (OleDbCommand cmd = new OleDbCommand(query, conn))
                        using (OleDbDataAdapter da = new OleDbDataAdapter(cmd))
                        {
                            da.Fill(dt);
                        }
                    }
                }
                else
                {
                    using (SqlConnection conn = new SqlConnection(ConnectionString))
                    {
                        conn.Open();
                        using (SqlCommand cmd = new SqlCommand(query, conn))
                        using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                        {
                            da.Fill(dt);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error executing query:\n" + ex.Message, "Database Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            return dt;
        }



        private DevExpress.XtraGrid.Columns.GridColumn pendingColorColumn = null;
        private int pendingColorRowHandle = -1;

        private bool isDraggingFreezeLine = false;
        private Panel freezeLine;
        private Point dragStartPoint;

        private bool isColorColumnPendingEdit = false;
        private Timer pulseTimer;
        private bool suppressNextEditorPopup = false;
        private Timer editorClickTimer;
        /// <summary>
        /// Button editors of search-dialog lookup columns, keyed by Alias or ColumnName.
        /// GridView1_CustomRowCellEdit reuses them in the auto filter row.
        /// </summary>
        private Dictionary<string, RepositoryItemButtonEdit> lookupEditors = new Dictionary<string, RepositoryItemButtonEdit>();
        /// <summary>
        /// Value-to-text maps of lookup columns, built from each lookup query's first two columns.
        /// GridView1_CustomColumnDisplayText reads them to show text for search-dialog columns,
        /// whose cells hold only the numeric value.
        /// </summary>
        private Dictionary<string, Dictionary<int, string>> lookupDisplayMaps = new Dictionary<string, Dictionary<int, string>>();
        private Dictionary<string, Dictionary<int, string>> cascadeDisplayMaps = new Dictionary<string, Dictionary<int, string>>();

        /// <summary>
        /// Stops FilterRow_EditValueChanged from running inside itself while it writes filter row
        /// cells.
        /// </summary>
        private bool isHandlingFilterChange = false;
        private bool highlightValidationErrors = false;
        /// <summary>
        /// Cells that failed the last SaveData validation. They are drawn with the pulsing red
        /// background until a successful save, a discard at a prompt, or ClearGrid empties the
        /// list.
        /// </summary>
        private List<GridCell> validationErrorCells = new List<GridCell>();

        private bool _allowColumnMoving = true;

        /// <summary>
        /// Pulse position from 0 to 50 and its direction; StartPulseTimer advances it and
        /// GridView1_CustomDrawCell reads it.
        /// </summary>
        private int pulseStep = 0;
        private bool pulseIncreasing = true;

        /// <summary>
        /// Per-row child lookup editors built by UpdateChildLookup, keyed by row handle and field
        /// name.
        /// </summary>
        private Dictionary<(int RowHandle, string ColumnFieldName), RepositoryItemLookUpEdit> rowCellEditors = new Dictionary<(int, string), RepositoryItemLookUpEdit>();

        /// <summary>
        /// Builds the whole UI at construction, so the grid, toolbar buttons and pulse timer exist
        /// before any property is set.
        /// </summary>
        public UltimateGridControl()
        {
            InitializeUI();
        }

        /// <summary>
        /// gridPanel has to exist first because both builders add to it. The grid is docked Fill
        /// and added before the bottom panel. WinForms docks the later-added control first, so the
        /// bottom panel takes its 60 pixels and the grid fills what is left.
        /// </summary>
        private void InitializeUI()
        {
            gridPanel = new Panel { Dock = DockStyle.Fill };
            this.Controls.Add(gridPanel);
            InitializeGridUI();
            InitializePagingAndCrudPanel();
            StartPulseTimer();
        }

        /// <summary>
        /// Lists every skin registered with the skin manager and applies the chosen one to the
        /// application-wide default, as ApplySkin does.
        /// </summary>
        private void InitializeSkinSelector()
        {
            var skinSelector = new DevExpress.XtraEditors.ComboBoxEdit
            {
                Dock = DockStyle.Top
            };
            skinSelector.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;

            var skins = DevExpress.Skins.SkinManager.Default.Skins;
            foreach (DevExpress.Skins.SkinContainer skin in skins)
            {
                skinSelector.Properties.Items.Add(skin.SkinName);
            }

            skinSelector.EditValue = DevExpress.LookAndFeel.UserLookAndFeel.Default.ActiveSkinName;

            skinSelector.SelectedIndexChanged += (s, e) =>
            {
                string selectedSkin = skinSelector.EditValue.ToString();
                DevExpress.LookAndFeel.UserLookAndFeel.Default.SetSkinStyle(selectedSkin);
            };

            this.Controls.Add(skinSelector);
        }

        /// <summary>
        /// Creates the view, its options and event wiring, and the row context menu. Some
        /// appearance settings are assigned twice and the later value stands. Focused cell
        /// appearance ends up enabled, and the focused row ends up light steel blue with black text
        /// until HighlightNewRow turns it steel blue with white.
        /// </summary>
        private void InitializeGridUI()
        {
            // 1. Reset and clear existing controls
            gridPanel.Controls.Clear();

            // 2. Setup rowChangeTimer
            rowChangeTimer = new Timer();
            // While the timer runs, further focus changes are ignored rather than restarting it,
            // and the tick reads whichever row is focused at that moment. Pressing Down three
            // times within 200 ms therefore gives one AfterRowChange, for the third row.
            rowChangeTimer.Interval = 200; // 200 ms preview delay
            rowChangeTimer.Enabled = false;
            rowChangeTimer.Tick += RowChangeTimer_Tick;

            // 3. Setup GridControl and GridView
            gridControl1 = new GridControl { Dock = DockStyle.Fill };
            gridView1 = new GridView(gridControl1);
            gridView1.OptionsCustomization.AllowColumnMoving = _allowColumnMoving;
            gridView1.InitNewRow += gridView1_InitNewRow;
            gridView1.OptionsView.ShowGroupPanel = false;
            gridView1.OptionsSelection.MultiSelect = false;

            gridView1.OptionsSelection.EnableAppearanceFocusedCell = false; // ⛔ Disable cell highlight
            gridView1.FocusRectStyle = DrawFocusRectStyle.RowFocus;         // ✅ Row highlight only

            // 4. Attach GridView to GridControl
            gridControl1.MainView = gridView1;

            // General grid settings
            gridView1.OptionsBehavior.Editable = true;
            // No built-in new-item row; rows are added only through AddNewRow, which inserts
            // straight into the DataTable.
            gridView1.OptionsView.NewItemRowPosition = NewItemRowPosition.None;
            // Hides the header filter menus. The auto filter row enabled next stays as the only
            // filter input, and the user cannot change its condition.
            gridView1.OptionsCustomization.AllowFilter = false;
            gridView1.OptionsView.ShowAutoFilterRow = true;
            gridView1.OptionsFilter.AllowAutoFilterConditionChange = DevExpress.Utils.DefaultBoolean.False;
            gridView1.ActiveFilterEnabled = true;

            //FOCUSED CELL COLORS
            gridView1.Appearance.FocusedCell.BackColor = Color.LightSkyBlue;     // or any column highlight color
            gridView1.Appearance.FocusedCell.ForeColor = Color.Black;

            //FOCUSED ROW COLORS
            gridView1.Appearance.FocusedRow.BackColor = Color.SteelBlue;    // active row color
            gridView1.Appearance.FocusedRow.ForeColor = Color.White;

            // Optional: row zebra effect
            gridView1.OptionsSelection.EnableAppearanceFocusedCell = true;
            gridView1.OptionsSelection.EnableAppearanceFocusedRow = true;
            gridView1.OptionsView.EnableAppearanceEvenRow = true;
            gridView1.OptionsView.EnableAppearanceOddRow = true;
            gridView1.Appearance.EvenRow.BackColor = Color.White;
            gridView1.Appearance.OddRow.BackColor = Color.FromArgb(245, 245, 245);

            gridView1.OptionsView.ColumnAutoWidth = false;

            gridView1.OptionsView.ShowIndicator = true;
            gridView1.OptionsBehavior.EditorShowMode = DevExpress.Utils.EditorShowMode.Click;

            gridView1.Appearance.HeaderPanel.Font = new Font("Segoe UI", 9F, FontStyle.Bold); // Set font for header
            gridView1.Appearance.HeaderPanel.BackColor = Color.LightGray;                     // Set background
            gridView1.Appearance.HeaderPanel.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center; // Center text

            gridView1.Appearance.FocusedRow.BackColor = Color.LightSteelBlue; // Row color when focused
            gridView1.Appearance.FocusedRow.ForeColor = Color.Black;

            gridView1.Appearance.HideSelectionRow.BackColor = Color.PowderBlue; // When grid loses focus
            gridView1.Appearance.HideSelectionRow.ForeColor = Color.Black;

            gridView1.OptionsSelection.EnableAppearanceHideSelection = true;

            gridView1.OptionsSelection.EnableAppearanceHotTrackedRow = DevExpress.Utils.DefaultBoolean.True;
            gridView1.Appearance.HotTrackedRow.BackColor = Color.AliceBlue;
            gridView1.Appearance.HotTrackedRow.ForeColor = Color.Black;

            // Setup events
            gridView1.ShownEditor += GridView1_ShownEditor;
            // The mouse handlers turn header clicks into server-side sorting, so the grid does not
            // reorder the page it holds.
            gridView1.OptionsCustomization.AllowSort = false; // Disable standard sort
            gridView1.CustomRowFilter += GridView1_CustomRowFilter;
            gridView1.CustomRowCellEdit += GridView1_CustomRowCellEdit;
            gridView1.MouseDown += GridView1_MouseDown;
            gridView1.DoubleClick += GridView1_DoubleClick;
            gridView1.MouseUp += GridView1_MouseUp;
            gridView1.MouseMove += GridView1_MouseMove;
            gridView1.ValidatingEditor += GridView1_ValidatingEditor;
            gridView1.ShowingEditor += GridView1_ShowingEditor;
            gridView1.CellValueChanged += GridView1_CellValueChanged;
            gridView1.CustomDrawRowIndicator += GridView1_CustomDrawRowIndicator;
            gridView1.KeyDown += gridView1_KeyDown;
            gridView1.CustomDrawColumnHeader += GridView1_CustomDrawColumnHeader;
            gridView1.CustomDrawCell += GridView1_CustomDrawCell;
            gridView1.FocusedRowChanged += GridView1_FocusedRowChanged;
            gridView1.HiddenEditor += GridView1_HiddenEditor;
            gridView1.ColumnWidthChanged += GridView1_ColumnWidthChanged;
            gridView1.CustomRowCellEditForEditing += GridView1_CustomRowCellEditForEditing;

            // Wide enough for the page-wide row numbers drawn by GridView1_CustomDrawRowIndicator.
            gridView1.IndicatorWidth = 40;
            gridView1.OptionsView.RowAutoHeight = false;

            // 5. Add grid control to panel
            gridPanel.Controls.Add(gridControl1);

            // ✅ Bind GridView reference
            gridControl1.MainView = gridView1;
            gridControl1.ViewCollection.Add(gridView1);
            gridPanel.Controls.Add(gridControl1);

            // A pale yellow background marks the auto filter row.
            gridView1.RowCellStyle += (s, e) =>
            {
                if (gridView1.IsFilterRow(e.RowHandle))
                {
                    e.Appearance.BackColor = Color.FromArgb(255, 255, 192);
                    e.Appearance.ForeColor = Color.Black;
                }
            };

            // Menu that GridView1_MouseUp shows on a right-click over a data row, after focusing
            // that row.
            rowContextMenu = new ContextMenuStrip();
            rowContextMenu.Items.Add("Edit Line", null, (s, e) => EditSelectedRow());
            rowContextMenu.Items.Add("Delete Line", null, (s, e) => DeleteRow());
            rowContextMenu.Items.Add("View Line Details", null, (s, e) => ViewSelectedRow());
        }

        /// <summary>
        /// Fires once per burst of focus changes. It stops itself first, so it acts as a one-shot,
        /// then reports only real data rows; negative handles such as the filter row's are skipped.
        /// The key is the first schema column's value. Null, DBNull or blank text becomes -1, and
        /// so does an empty schema.
        /// </summary>
        private void RowChangeTimer_Tick(object sender, EventArgs e)
        {
            rowChangeTimer.Stop();

            if (gridView1.FocusedRowHandle >= 0 && gridView1.FocusedRowHandle < gridView1.DataRowCount)
            {
                int handle = gridView1.FocusedRowHandle;

                object keyValue = null;
                var firstColumn = schemaDefinitionList.FirstOrDefault();
                if (firstColumn != null)
                {
                    var value = gridView1.GetRowCellValue(handle, firstColumn.ColumnName);
                    keyValue = (value == null || value == DBNull.Value || string.IsNullOrWhiteSpace(value.ToString())) ? -1 : value;
                }

                AfterRowChange?.Invoke(this, new RowChangedEventArgs(handle, keyValue ?? -1, previousRowHandle));
                // Set after the handlers, so a handler that moves back to the previous row is not reported again.
                previousRowHandle = gridView1.FocusedRowHandle;
            }
        }

        /// <summary>
        /// Builds the draggable bar that marks the frozen-column edge. It sits in gridPanel above
        /// the grid, starts at the left edge, and its height is the header font height plus 5
        /// pixels. LoadDataAsync creates it after a load while freezeLine is still null.
        /// </summary>
        private void InitializeFreezeLine()
        {
            // Set line height = header height + small padding
            int desiredHeight = gridView1.Appearance.HeaderPanel.Font.Height + 5;

            freezeLine = new Panel
            {
                Width = 4,
                Height = desiredHeight,
                BackColor = Color.SteelBlue,
                Cursor = Cursors.VSplit,
                Top = gridView1.ViewRect.Top,
                Left = 0,
                Visible = true
            };
            freezeLine.MouseDown += FreezeLine_MouseDown;
            freezeLine.MouseMove += FreezeLine_MouseMove;
            freezeLine.MouseUp += FreezeLine_MouseUp;

            gridPanel.Controls.Add(freezeLine);  // Add to gridPanel root
            freezeLine.BringToFront();
            freezeLine.MouseEnter += (s, e) =>
            {
                freezeLine.Cursor = Cursors.VSplit;
            };

            freezeLine.MouseMove += (s, e) =>
            {
                freezeLine.Cursor = Cursors.VSplit;
            };

        }

        /// <summary>
        /// Context-menu Edit: opens an editor on the focused row in the leftmost visible column not
        /// marked read-only. Nothing happens when every visible column is read-only.
        /// </summary>
        private void EditSelectedRow()
        {
            var firstEditable = gridView1.VisibleColumns
                .FirstOrDefault(c => !c.OptionsColumn.ReadOnly);

            if (firstEditable != null)
            {
                gridView1.FocusedColumn = firstEditable;
                gridView1.ShowEditor();
            }
        }

        /// <summary>
        /// Context-menu View: shows the caption and display text of each visible column with
        /// non-blank text in one message box. Because it uses display text, formats and display
        /// handlers apply rather than raw values.
        /// </summary>
        private void ViewSelectedRow()
        {
            int handle = gridView1.FocusedRowHandle;
            var fields = new List<string>();

            foreach (GridColumn col in gridView1.VisibleColumns)
            {
                if (!col.Visible) continue;

                var value = gridView1.GetRowCellDisplayText(handle, col);
                if (string.IsNullOrWhiteSpace(value)) continue;

                fields.Add($"{col.Caption}: {value}");
            }

            if (fields.Count == 0)
                MessageBox.Show("No data to display for this row.", "Row Details", MessageBoxButtons.OK, MessageBoxIcon.Information);
            else
                MessageBox.Show(string.Join(Environment.NewLine, fields), "Row Details", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }


        /// <summary>
        /// Compares the GDI+ measured width of the text, in the cell's font, with the cell's width.
        /// No view info, no column, no cell info or a zero-width cell all count as not clipped.
        /// </summary>
        private bool IsTextClipped(GridHitInfo hitInfo, string text)
        {
            var viewInfo = gridView1.GetViewInfo() as GridViewInfo;
            if (viewInfo == null || hitInfo.Column == null)
                return false;

            GridCellInfo cell = viewInfo.GetGridCellInfo(hitInfo.RowHandle, hitInfo.Column);
            if (cell == null || cell.Bounds.Width <= 0)
                return false;

            using (Graphics g = gridControl1.CreateGraphics())
            {
                SizeF textSize = g.MeasureString(text, cell.Appearance.Font);
                return textSize.Width > cell.Bounds.Width;
            }
        }


        /// <summary>
        /// Starts a freeze-line drag on the left button. Capturing the mouse keeps move and up
        /// events coming to the bar even when the pointer leaves its 4 pixel width.
        /// </summary>
        private void FreezeLine_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                isDraggingFreezeLine = true;
                dragStartPoint = e.Location;
                freezeLine.Capture = true; // Lock mouse
            }
        }

        /// <summary>
        /// Snaps the bar to a header edge while dragging. The pointer is taken in grid coordinates,
        /// which match gridPanel's because the grid is docked Fill at its origin. Columns are
        /// scanned left to right: over a header the bar jumps to that column's right edge, and left
        /// of a header, as over the indicator, it goes to 0. With headers at 40–140 and 140–240, x
        /// = 180 gives 240 and x = 20 gives 0. Below the header row only the left-of-header case
        /// can match; otherwise the bar stays where it is.
        /// </summary>
        private void FreezeLine_MouseMove(object sender, MouseEventArgs e)
        {
            if (!isDraggingFreezeLine) return;

            var viewInfo = gridView1.GetViewInfo() as GridViewInfo;
            if (viewInfo == null) return;

            Point gridPoint = gridControl1.PointToClient(Control.MousePosition);
            int newLeft = 0;
            GridColumn targetCol = null;

            foreach (GridColumn col in gridView1.VisibleColumns)
            {
                var colInfo = viewInfo.ColumnsInfo[col];
                if (colInfo == null) continue;

                Rectangle bounds = colInfo.Bounds;

                if (bounds.Contains(gridPoint))
                {
                    targetCol = col;
                    newLeft = bounds.Right;
                    break;
                }
                else if (gridPoint.X <= bounds.Left)
                {
                    targetCol = col;
                    newLeft = 0;
                    break;
                }
            }

            if (targetCol != null)
            {
                freezeLine.Left = newLeft;
                Console.WriteLine($"🟡 Hovering: {targetCol.FieldName}, Snap Left = {newLeft}");
            }
            else
            {
                Console.WriteLine("❓ Not hovering any column");
            }
        }

        /// <summary>
        /// Ends the drag and applies it. Dropping on a header freezes every visible column up to
        /// and including that one. Dropping anywhere else, including the indicator area, unfreezes
        /// all columns and restores the loaded order. The bar is then moved to the real frozen
        /// edge.
        /// </summary>
        private void FreezeLine_MouseUp(object sender, MouseEventArgs e)
        {
            isDraggingFreezeLine = false;
            freezeLine.Capture = false;  // 🔑 Release mouse capture so new drag works!

            var viewInfo = gridView1.GetViewInfo() as GridViewInfo;
            if (viewInfo == null) return;

            Point gridPoint = gridControl1.PointToClient(Control.MousePosition);

            GridColumn targetCol = null;

            // Check if dropped over a column
            foreach (GridColumn col in gridView1.VisibleColumns)
            {
                var colInfo = viewInfo.ColumnsInfo[col];
                if (colInfo != null && colInfo.Bounds.Contains(gridPoint))
                {
                    targetCol = col;
                    break;
                }
            }

            if (targetCol != null)
            {
                Console.WriteLine("✅ Dropped on column: " + targetCol.FieldName);
                FreezeColumnsLeftOf(targetCol);
            }
            else
            {
                Console.WriteLine("❌ Dropped outside columns — unfreezing all");
                UnfreezeAllColumns();
            }

            PositionFreezeLine();
        }

        /// <summary>
        /// Clears Fixed on every column, then renumbers VisibleIndex for visible columns in their
        /// originally loaded order. Columns not in originalColumnOrder sort last with int.MaxValue.
        /// If the user moved C before A, unfreezing puts A, B, C back.
        /// </summary>
        private void UnfreezeAllColumns()
        {
            foreach (GridColumn col in gridView1.Columns)
            {
                col.Fixed = FixedStyle.None; // Unfreeze
            }

            // ✅ Restore original column order using VisibleIndex
            var orderedColumns = gridView1.Columns.Cast<GridColumn>()
                .OrderBy(col => originalColumnOrder.TryGetValue(col.FieldName, out int idx) ? idx : int.MaxValue)
                .ToList();

            int visibleIdx = 0;
            foreach (var col in orderedColumns)
            {
                if (col.Visible)
                {
                    col.VisibleIndex = visibleIdx++;
                }
            }

            Console.WriteLine($"🔓 All columns unfrozen (order restored)");

            PositionFreezeLine();
        }

        /// <summary>
        /// Records column positions only on the first call for the life of the control; later loads
        /// keep that first map.
        /// </summary>
        private void CaptureOriginalColumnOrder()
        {
            if (hasCapturedOriginalOrder) return;

            originalColumnOrder.Clear();

            int idx = 0;
            foreach (GridColumn col in gridView1.Columns)
            {
                originalColumnOrder[col.FieldName] = idx++;
            }

            hasCapturedOriginalOrder = true;
        }


        /// <summary>
        /// Walks visible columns in display order, fixes to the left every column up to and
        /// including the target, and unfixes the rest. With visible A, B, C, D and target C,
        /// columns A, B and C become frozen and D scrolls. The list is copied first so the loop
        /// walks a fixed snapshot while Fixed changes.
        /// </summary>
        private void FreezeColumnsLeftOf(GridColumn targetColumn)
        {
            bool pastTarget = false;

            var visibleColumns = gridView1.VisibleColumns.ToList();

            foreach (GridColumn col in visibleColumns)
            {
                if (!pastTarget)
                {
                    col.Fixed = FixedStyle.Left;

                    if (col == targetColumn)
                        pastTarget = true;
                }
                else
                {
                    col.Fixed = FixedStyle.None;
                }
            }

            Console.WriteLine("✅ Frozen up to column: " + targetColumn.FieldName);
        }

        /// <summary>
        /// Places the bar at the right edge of the last left-fixed visible column, or at 0 when
        /// none is fixed or the view info is unavailable. It runs after loads, freezes, unfreezes,
        /// font changes and width changes of frozen columns.
        /// </summary>
        private void PositionFreezeLine()
        {
            int newLeft = 0;
            var viewInfo = gridView1.GetViewInfo() as GridViewInfo;

            foreach (GridColumn col in gridView1.VisibleColumns)
            {
                if (col.Fixed == FixedStyle.Left)
                {
                    var colInfo = viewInfo?.ColumnsInfo[col];
                    if (colInfo != null)
                    {
                        newLeft = colInfo.Bounds.Right;
                    }
                }
            }

            freezeLine.Left = newLeft;
            Console.WriteLine($"📍 FreezeLine repositioned to: {newLeft}");
        }

        /// <summary>
        /// Applies only to the auto filter row. A search-dialog lookup column gets its shared
        /// button editor there as well, so its button raises CellButtonClicked with the filter
        /// row's handle.
        /// </summary>
        private void GridView1_CustomRowCellEdit(object sender, CustomRowCellEditEventArgs e)
        {
            if (e.RowHandle == GridControl.AutoFilterRowHandle)
            {
                var schema = schemaDefinitionList.FirstOrDefault(s => (s.Alias ?? s.ColumnName).Equals(e.Column.FieldName, StringComparison.OrdinalIgnoreCase));
                if (schema != null && schema.UseSearchDialog)
                {
                    if (lookupEditors.ContainsKey(e.Column.FieldName))
                    {
                        e.RepositoryItem = lookupEditors[e.Column.FieldName];
                    }
                }
            }
        }

        /// <summary>
        /// Runs whenever an editor closes. Date columns commit the row immediately. Every close on
        /// a data row then raises AfterEdit with the value now in the cell.
        /// </summary>
        private void GridView1_HiddenEditor(object sender, EventArgs e)
        {

            isEditorActive = false;

            int rowHandle = gridView1.FocusedRowHandle;
            var column = gridView1.FocusedColumn;

            if (rowHandle >= 0 && column != null)
            {
                var schema = schemaDefinitionList.FirstOrDefault(s =>
            (s.Alias ?? s.ColumnName).Equals(column.FieldName, StringComparison.OrdinalIgnoreCase));

                if (schema != null && schema.ColumnType == "Date")
                {
                    gridView1.CloseEditor();
                    gridView1.UpdateCurrentRow();
                }
                var value = gridView1.GetRowCellValue(rowHandle, column);

                    AfterEdit?.Invoke(this, new CellEditedEventArgs(rowHandle, column.FieldName, value));
               
            }
        }

        /// <summary>
        /// Only a width change of a frozen column moves the frozen edge, so the bar is repositioned
        /// only then.
        /// </summary>
        private void GridView1_ColumnWidthChanged(object sender, ColumnEventArgs e)
        {
            if (e.Column.Fixed == FixedStyle.Left)
            {
                PositionFreezeLine();
            }
        }

        /// <summary>
        /// Supplies editors used only while a cell is being edited, created anew each time an
        /// editor opens. Date columns get a nullable short-date editor. Color columns get a color
        /// editor that keeps the value as an HTML color string in the data while showing a Color in
        /// the editor. Other column types keep the editor that AddCustomEditors assigned.
        /// </summary>
        private void GridView1_CustomRowCellEditForEditing(object sender, CustomRowCellEditEventArgs e)
        {
            var schema = schemaDefinitionList.FirstOrDefault(s =>
                (s.Alias ?? s.ColumnName).Equals(e.Column.FieldName, StringComparison.OrdinalIgnoreCase));

            if (schema?.ColumnType == "Date")
            {
                RepositoryItemDateEdit repoDate = new RepositoryItemDateEdit
                {
                    AllowNullInput = DevExpress.Utils.DefaultBoolean.True,
                    Mask = { EditMask = "d", UseMaskAsDisplayFormat = true }
                };
                repoDate.CalendarTimeProperties.AllowNullInput = DevExpress.Utils.DefaultBoolean.True;

                repoDate.CloseUp += (s2, e2) =>
                {
                    // BeginInvoke queues the commit, so it runs after the current close-up
                    // processing has finished rather than inside it.
                    gridControl1.BeginInvoke(new Action(() =>
                    {
                        if (gridView1.FocusedRowHandle >= 0 && gridView1.FocusedColumn != null)
                        {
                            gridView1.CloseEditor();        // ✅ Only close editor
                            gridView1.UpdateCurrentRow();   // ✅ Only commit
                        }
                    }));
                };

                e.RepositoryItem = repoDate;
            }

            // A Date column also stops here, since it is not a Color column.
            if (schema == null || schema.ColumnType != "Color") return;

            var colorEditor = new RepositoryItemColorEdit
            {
                AllowNullInput = DevExpress.Utils.DefaultBoolean.True,
                ShowCustomColors = true,
                ShowColorDialog = true,
                StoreColorAsInteger = false
            };
            colorEditor.AppearanceDropDown.Font = this.Font;
            colorEditor.Appearance.Font = this.Font;

            // Editor to data: a picked Color is stored as its HTML string. For example, Color.Red
            // becomes "Red" and FromArgb(255, 128, 0) becomes "#FF8000".
            colorEditor.ParseEditValue += (s2, e2) =>
            {
                if (e2.Value is Color c)
                {
                    e2.Value = System.Drawing.ColorTranslator.ToHtml(c);
                    e2.Handled = true;
                }
            };

            // Data to editor: the stored string is parsed back into a Color. A string that
            // FromHtml cannot parse shows as white here, while the display editor built in
            // AddCustomEditors uses transparent.
            colorEditor.FormatEditValue += (s2, e2) =>
            {
                if (e2.Value is string html && !string.IsNullOrWhiteSpace(html))
                {
                    try
                    {
                        e2.Value = System.Drawing.ColorTranslator.FromHtml(html);
                        e2.Handled = true;
                    }
                    catch
                    {
                        e2.Value = Color.White;
                        e2.Handled = true;
                    }
                }
            };

            // Consumes the one-time permit set in GridView1_ShownEditor. The first query after
            // that is allowed, and any later one is cancelled until ShownEditor grants another.
            colorEditor.QueryPopUp += (s2, e2) =>
            {
                if (!allowColorPopup)
                {
                    e2.Cancel = true;
                }
                allowColorPopup = false;
            };

            // Commits the picked color after the popup has closed. The editor value is turned back
            // into an HTML string and written only when it differs from the cell's current text.
            // The editor then closes and the pending color-edit state is reset.
            colorEditor.CloseUp += (s2, e2) =>
            {
                gridControl1.BeginInvoke(new Action(() =>
                {
                    if (gridView1.FocusedRowHandle >= 0 && gridView1.FocusedColumn != null)
                    {
                        var activeEditor = gridView1.ActiveEditor;
                        object newValue = activeEditor?.EditValue;

                        if (newValue is Color color)
                            newValue = System.Drawing.ColorTranslator.ToHtml(color);

                        var original = gridView1.GetRowCellValue(gridView1.FocusedRowHandle, gridView1.FocusedColumn)?.ToString();

                        if (!object.Equals(original, newValue))
                        {
                            gridView1.SetRowCellValue(gridView1.FocusedRowHandle, gridView1.FocusedColumn, newValue);
                            gridView1.UpdateCurrentRow();
                        }

                        gridView1.CloseEditor();
                    }
                    isColorColumnPendingEdit = false;

                    pendingColorColumn = null;
                    pendingColorRowHandle = -1;
                    editorClickTimer?.Stop();
                }));
            };

            // Trims the popup by removing the Web and System tabs, walking backwards so a removal
            // does not shift tabs still to be checked. It then preselects the cell's color, or
            // white when the stored string cannot be parsed.
            colorEditor.Popup += (s, e2) =>
            {
                var popupColorEdit = s as ColorEdit;
                if (popupColorEdit != null)
                {
                    var popupForm = popupColorEdit.GetPopupEditForm();
                    var tabControl = popupForm?.Controls.OfType<DevExpress.XtraTab.XtraTabControl>().FirstOrDefault();
                    if (tabControl != null)
                    {
                        for (int i = tabControl.TabPages.Count - 1; i >= 0; i--)
                        {
                            var tab = tabControl.TabPages[i];
                            if (tab.Text == "Web" || tab.Text == "System")
                            {
                                tabControl.TabPages.Remove(tab);
                            }
                        }
                    }

                    if (gridView1.FocusedRowHandle >= 0 && gridView1.FocusedColumn != null)
                    {
                        string currentValue = gridView1.GetRowCellValue(gridView1.FocusedRowHandle, gridView1.FocusedColumn)?.ToString();
                        if (!string.IsNullOrWhiteSpace(currentValue))
                        {
                            try
                            {
                                Color parsedColor = System.Drawing.ColorTranslator.FromHtml(currentValue);
                                popupColorEdit.EditValue = parsedColor;
                            }
                            catch
                            {
                                popupColorEdit.EditValue = Color.White;
                            }
                        }
                    }
                }
            };
            e.RepositoryItem = colorEditor;
        }



        /// <summary>
        /// Filters focus changes before starting the debounce timer. A change is ignored while row
        /// events are off, while the timer is already running, when moving into or out of the auto
        /// filter row, or when landing on the row last reported.
        /// </summary>
        private void GridView1_FocusedRowChanged(object sender, FocusedRowChangedEventArgs e)
        {

            if (!blnFireRowChange) return;

            if (rowChangeTimer.Enabled) return; // Prevent duplicates

            if (e.FocusedRowHandle == GridControl.AutoFilterRowHandle || e.PrevFocusedRowHandle == GridControl.AutoFilterRowHandle) return;

            if (e.FocusedRowHandle == previousRowHandle) return;

            suppressNextEditorPopup = true;

            rowChangeTimer.Start();
        }

        /// <summary>
        /// Paints cells that failed validation with a pulsing red and a light coral border. At
        /// pulseStep 0 the color is (255, 228, 228) and at 50 it is (205, 203, 203): G and B fall
        /// at half the rate of R. Memo columns return before the check, so they keep default
        /// drawing even when invalid. Cells are matched on row handle and column rather than on
        /// GridCell identity.
        /// </summary>
        private void GridView1_CustomDrawCell(object sender, RowCellCustomDrawEventArgs e)
        {
            var schema = schemaDefinitionList.FirstOrDefault(s =>
    (s.Alias ?? s.ColumnName) == e.Column.FieldName);

            if (schema?.ColumnType == "Memo")
            {
                return; // ⛔️ Skip custom drawing for Memo
            }

            var cell = new GridCell(e.RowHandle, e.Column);

            bool isInvalid = validationErrorCells.Any(c => c.RowHandle == cell.RowHandle && c.Column == cell.Column);

            if (isInvalid)
            {
                int blinkRed = Math.Min(255, 255 - pulseStep);
                int fadeColor = Math.Min(228, 228 - (pulseStep / 2)); // lightly lower G/B

                Color pulseColor = Color.FromArgb(blinkRed, fadeColor, fadeColor); // soft pulsing light red

                e.Appearance.BackColor = pulseColor;
                e.Appearance.Options.UseBackColor = true;

                e.DefaultDraw();

                using (Pen borderPen = new Pen(Color.LightCoral, 1))
                {
                    Rectangle r = e.Bounds;
                    // Width and height shrink by one because DrawRectangle draws one pixel past
                    // the given width and height, which would land outside the cell.
                    r.Width -= 1;
                    r.Height -= 1;
                    e.Graphics.DrawRectangle(borderPen, r);
                }

                e.Handled = true;
            }
        }

        /// <summary>
        /// Returns the text unchanged when it fits the width. Otherwise it returns the longest
        /// prefix that still fits with "..." appended, shortening one character at a time from the
        /// end. If even the first character plus the ellipsis is too wide, the full text comes
        /// back. Null or empty text gives an empty string.
        /// </summary>
        private string TruncateToFit(System.Drawing.Graphics g, string text, System.Drawing.Font font, int maxWidth, int maxHeight)
        {
            if (string.IsNullOrEmpty(text))
                return "";

            string ellipsis = "...";
            string result = text;
            SizeF size = g.MeasureString(text, font);

            if (size.Width > maxWidth)
            {
                for (int i = text.Length - 1; i > 0; i--)
                {
                    string trimmed = text.Substring(0, i) + ellipsis;
                    if (g.MeasureString(trimmed, font).Width <= maxWidth)
                    {
                        result = trimmed;
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Validates one cell as its editor closes. Color values are turned into HTML strings, or
        /// rejected when a string cannot be parsed. A required column then rejects blank text, and
        /// only if that check passes is the column's CustomValidator called with the text. The
        /// schema's ValidationMessage replaces the fixed invalid-value text when set. Filter-row
        /// cells and columns without a schema are not checked.
        /// </summary>
        private void GridView1_ValidatingEditor(object sender, BaseContainerValidateEditorEventArgs e)
        {
            var view = sender as GridView;
            if (view == null) return;

            var column = view.FocusedColumn;
            var rowHandle = view.FocusedRowHandle;
            if (column == null || rowHandle < 0) return;

            var schema = schemaDefinitionList.FirstOrDefault(s => (s.Alias ?? s.ColumnName) == column.FieldName);
            if (schema == null) return;

            string value = null;

            if (schema.ColumnType == "Color")
            {
                if (e.Value is Color c)
                {
                    e.Value = System.Drawing.ColorTranslator.ToHtml(c); // convert to hex for storage/validation
                }
                else if (e.Value is string hex && !string.IsNullOrWhiteSpace(hex))
                {
                    try
                    {
                        System.Drawing.ColorTranslator.FromHtml(hex); // just check validity
                    }
                    catch
                    {
                        e.Valid = false;
                        e.ErrorText = "Invalid color format.";
                        return;
                    }
                }
            }

            // Required and custom checks see the stored text, a Color column's hex string included.
            value = e.Value?.ToString();

            if (!schema.AllowNullValue && string.IsNullOrWhiteSpace(value))
            {
                e.Valid = false;
                e.ErrorText = "Απαιτείται τιμή.";
            }
            else if (schema.CustomValidator != null && !schema.CustomValidator(value))
            {
                e.Valid = false;
                e.ErrorText = schema.ValidationMessage ?? "Μη έγκυρη τιμή.";
            }
            else
            {
                e.Valid = true;
            }
        }

        /// <summary>
        /// Marks required columns with a small red triangle in the header's top-right corner. The
        /// header is drawn first without its inner elements. The triangle is then filled on top
        /// with 6 pixel legs, inset 2 pixels from the corner, and Handled stops the grid from
        /// drawing the header again.
        /// </summary>
        private void GridView1_CustomDrawColumnHeader(object sender, ColumnHeaderCustomDrawEventArgs e)
        {
            var schema = schemaDefinitionList.FirstOrDefault(s => s.Alias == e.Column?.FieldName || s.ColumnName == e.Column?.FieldName);
            if (schema != null && !schema.AllowNullValue)
            {
                e.Info.InnerElements.Clear(); // remove asterisk
                e.Painter.DrawObject(e.Info);

                // Draw red triangle in top-right corner
                using (Brush triangleBrush = new SolidBrush(Color.Red))
                {
                    int size = 8;
                    Point[] points = new Point[]
                    {
                new Point(e.Bounds.Right - 2, e.Bounds.Top + 2),
                new Point(e.Bounds.Right - size, e.Bounds.Top + 2),
                new Point(e.Bounds.Right - 2, e.Bounds.Top + size)
                    };

                    e.Graphics.FillPolygon(triangleBrush, points);
                }

                e.Handled = true;
            }
        }

        /// <summary>
        /// Checks every added or modified row of the page against each schema column, using the
        /// same rules as the editor check: required first, and the custom validator only when the
        /// required check passes. It produces one cell and one message per failing cell, row by row
        /// in schema order, and returns true when none fail. Unchanged rows are skipped, and
        /// deleted rows are not visited because the view does not show them.
        /// </summary>
        private bool ValidateRequiredFields(out List<GridCell> invalidCells, out List<string> errorMessages)
        {
            invalidCells = new List<GridCell>();
            errorMessages = new List<string>();

            for (int rowHandle = 0; rowHandle < gridView1.RowCount; rowHandle++)
            {
                var row = gridView1.GetRow(rowHandle) as DataRowView;
                if (row == null)
                    continue;

                DataRowState rowState = row.Row.RowState;
                if (rowState != DataRowState.Added && rowState != DataRowState.Modified)
                    continue; // skip unchanged rows!

                foreach (var schema in schemaDefinitionList)
                {
                    var gridCol = gridView1.Columns[schema.Alias ?? schema.ColumnName];
                    if (gridCol == null) continue;

                    object rawValue = gridView1.GetRowCellValue(rowHandle, gridCol);
                    string value = rawValue?.ToString();

                    if (!schema.AllowNullValue && string.IsNullOrWhiteSpace(value))
                    {
                        invalidCells.Add(new GridCell(rowHandle, gridCol));
                        errorMessages.Add($"{schema.Caption ?? schema.ColumnName}: είναι υποχρεωτικό πεδίο.");
                    }
                    else if (schema.CustomValidator != null && !schema.CustomValidator(value))
                    {
                        invalidCells.Add(new GridCell(rowHandle, gridCol));
                        errorMessages.Add(!string.IsNullOrWhiteSpace(schema.ValidationMessage)
                         ? schema.ValidationMessage
                         : $"{schema.Caption ?? schema.ColumnName}: μη έγκυρη τιμή.");
                    }
                }
            }

            return invalidCells.Count == 0;
        }


        /// <summary>
        /// Draws the row header. Its background comes from the first left-frozen column's header
        /// color, or the header panel color when nothing is frozen. Rows with unsaved changes show
        /// a red ✱, and other rows show their number across pages: page index 1 with PageSize 50
        /// shows 51 on its first row.
        /// </summary>
        private void GridView1_CustomDrawRowIndicator(object sender, RowIndicatorCustomDrawEventArgs e)
        {
            if (!e.Info.IsRowIndicator || e.RowHandle < 0) return;

            var row = gridView1.GetRow(e.RowHandle) as DataRowView;
            if (row == null) return;

            var frozenCol = gridView1.Columns.Cast<GridColumn>().FirstOrDefault(c => c.Fixed == FixedStyle.Left);
            Color bgColor = frozenCol?.AppearanceHeader.BackColor ?? gridView1.Appearance.HeaderPanel.BackColor;

            using (SolidBrush bgBrush = new SolidBrush(bgColor))
            {
                e.Graphics.FillRectangle(bgBrush, e.Bounds);
            }

            DataRowState rowState = row.Row.RowState;

            if (rowState == DataRowState.Modified || rowState == DataRowState.Added)
            {
                e.Graphics.DrawString(
                    "✱",
                    gridView1.Appearance.Row.Font,
                    Brushes.Red,
                    e.Bounds,
                    new StringFormat
                    {
                        Alignment = StringAlignment.Center,
                        LineAlignment = StringAlignment.Center
                    }
                );
            }
            else
            {
                int visibleRowNumber = (currentPage * PageSize) + e.RowHandle + 1;
                e.Appearance.Font = gridView1.Appearance.Row.Font;
                e.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
                e.Appearance.DrawString(e.Cache, visibleRowNumber.ToString(), e.Bounds);
            }

            e.Handled = true;
        }


        /// <summary>
        /// Completes a header click and handles right-clicks. A left release sorts only when it
        /// lands on the header pressed in GridView1_MouseDown with no drag past 5 pixels. A
        /// right-click on the auto filter row offers to clear it. On a Lookup column's cell or
        /// header it offers Refresh of that lookup and stops. Otherwise a data row is focused and
        /// the row menu shown.
        /// </summary>
        private void GridView1_MouseUp(object sender, MouseEventArgs e)
        {
            var hit = gridView1.CalcHitInfo(e.Location);

            // Handle column sorting
            if (e.Button == MouseButtons.Left && !isDraggingColumn)
            {
                if (lastClickedColumn != null)
                {
                    if (hit.InColumn && hit.Column == lastClickedColumn)
                        HandleColumnSorting(lastClickedColumn);

                    lastClickedColumn = null;
                    isDraggingColumn = false;
                }
            }

            // Handle right-click context menu
            if (e.Button != MouseButtons.Right)
                return;

            if (hit.InRow && gridView1.IsFilterRow(hit.RowHandle))
            {
                var menu = new ContextMenu();
                var clearFilter = new MenuItem("Clean Filter Row", (s, ea) => ClearSearchRow());
                menu.MenuItems.Add(clearFilter);
                menu.Show(gridControl1, e.Location);
            }
            else
            {
                if (hit.InRowCell || hit.InColumnPanel)
                {
                    var column = hit.Column;
                    var schema = schemaDefinitionList.FirstOrDefault(s =>
                (s.Alias ?? s.ColumnName).Equals(column?.FieldName, StringComparison.OrdinalIgnoreCase) &&
                s.ColumnType == "Lookup");

                    if (schema != null)
                    {
                        var menu = new ContextMenu();
                        var refreshItem = new MenuItem("Refresh", (s, ea) => Requery(column.FieldName));
                        menu.MenuItems.Add(refreshItem);
                        menu.Show(gridControl1, e.Location);
                        return; // Prevent row context menu
                    }
                }
                // ✅ Always right-click to focus row first
                if (hit.InRow && hit.RowHandle >= 0)
                {
                    gridView1.FocusedRowHandle = hit.RowHandle;

                    // ✅ Then always show context menu
                    rowContextMenu?.Show(gridControl1, e.Location);
                }
            }
        }

        /// <summary>
        /// Builds the 60 pixel bottom panel, with paging controls filling its left part and a 300
        /// pixel CRUD toolbar docked right. Any panel named crudPanel is removed first, so a
        /// rebuild does not stack two of them. The toolbar buttons are kept in fields so the
        /// permission properties can hide them.
        /// </summary>
        private void InitializePagingAndCrudPanel()
        {
            gridPanel.Controls.RemoveByKey("crudPanel"); // Clean old one

            // ✅ Parent panel at bottom, 60px height
            Panel bottomPanel = new Panel
            {
                Dock = DockStyle.Bottom,
                Height = 60,
                Padding = new Padding(5),
                Name = "crudPanel"
            };

            // ✅ Pagination ToolStrip
            ToolStrip pagingToolStrip = new ToolStrip
            {
                Dock = DockStyle.Fill,
                GripStyle = ToolStripGripStyle.Hidden,
                RenderMode = ToolStripRenderMode.System,
                Stretch = true,
                AutoSize = false,
                Height = 50,
                Padding = new Padding(5),
                ImageScalingSize = new Size(32, 32)
            };

            ToolStripButton btnPrev = new ToolStripButton
            {
                Image = DevExpressGridCRUD.Properties.Resources.iconPrevious,
                DisplayStyle = ToolStripItemDisplayStyle.Image,
                ToolTipText = "Previous",
                AutoSize = true
            };

            // Moves back one page when possible and reloads with the current filter and sort. On
            // the first page it still reloads page 0. The first row is then focused and reported
            // with previous handle -1.
            btnPrev.Click += async (s, e) =>
            {
                if (!isLoading && currentPage > 0)
                    currentPage--;

                string filter = GetCurrentFilter();
                string sort = GetCurrentSort();

                blnFireRowChange = false;
                await LoadDataAsync(filter: filter, sort: sort);
                blnFireRowChange = true;

                if (gridView1.RowCount > 0)
                {
                    gridView1.FocusedRowHandle = 0;
                    gridView1.ClearSelection();
                    gridView1.SelectRow(0);

                    var firstEditableColumn = gridView1.VisibleColumns.FirstOrDefault(c => !c.OptionsColumn.ReadOnly);
                    if (firstEditableColumn != null)
                    {
                        gridView1.FocusedColumn = firstEditableColumn;
                        HighlightNewRow(0);
                    }

                    // Key of the first row, taken from the first schema column; null or DBNull
                    // becomes -1.
                    var idColumn = schemaDefinitionList.FirstOrDefault()?.ColumnName;
                    object keyValue = null;

                    if (!string.IsNullOrWhiteSpace(idColumn))
                    {
                        var value = gridView1.GetRowCellValue(0, idColumn);
                        keyValue = (value == null || value == DBNull.Value) ? -1 : value;
                    }

                    AfterRowChange?.Invoke(this, new RowChangedEventArgs(0, keyValue ?? -1, -1));
                    previousRowHandle = 0;
                }
                else
                {
                    AfterRowChange?.Invoke(this, new RowChangedEventArgs(-1, -1, -1));
                    previousRowHandle = -1;
                }
            };

            // LoadDataAsync rewrites this after every load with the page, page count and total
            // rows.
            lblPageInfo = new ToolStripLabel
            {
                Text = "Page 1 of 1",
                TextAlign = ContentAlignment.MiddleCenter,
                Font = new Font("Arial", 10, FontStyle.Regular)
            };

            ToolStripButton btnNext = new ToolStripButton
            {
                Image = DevExpressGridCRUD.Properties.Resources.iconNext,
                DisplayStyle = ToolStripItemDisplayStyle.Image,
                ToolTipText = "Next",
                AutoSize = true
            };

            btnNext.Click += async (s, e) =>
            {
                // Next does nothing on the last page or while a load runs; currentPage stays below
                // totalPages.
                if (!isLoading && currentPage + 1 < totalPages)
                {
                    currentPage++;

                    string filter = GetCurrentFilter();
                    string sort = GetCurrentSort();

                    blnFireRowChange = false;
                    await LoadDataAsync(filter: filter, sort: sort);
                    blnFireRowChange = true;

                    if (gridView1.RowCount > 0)
                    {
                        gridView1.FocusedRowHandle = 0;
                        gridView1.ClearSelection();
                        gridView1.SelectRow(0);

                        var firstEditableColumn = gridView1.VisibleColumns.FirstOrDefault(c => !c.OptionsColumn.ReadOnly);
                        if (firstEditableColumn != null)
                        {
                            gridView1.FocusedColumn = firstEditableColumn;
                            HighlightNewRow(0);
                        }

                        var idColumn = schemaDefinitionList.FirstOrDefault()?.ColumnName;
                        object keyValue = null;

                        if (!string.IsNullOrWhiteSpace(idColumn))
                        {
                            var value = gridView1.GetRowCellValue(0, idColumn);
                            keyValue = (value == null || value == DBNull.Value) ? -1 : value;
                        }

                        AfterRowChange?.Invoke(this, new RowChangedEventArgs(0, keyValue ?? -1, -1));
                        previousRowHandle = 0;
                    }
                    else
                    {
                        AfterRowChange?.Invoke(this, new RowChangedEventArgs(-1, -1, -1));
                        previousRowHandle = -1;
                    }
                }
            };

            pagingToolStrip.Items.AddRange(new ToolStripItem[]
            {
        btnPrev,
        lblPageInfo,
        btnNext
            });

            // ✅ CRUD ToolStrip
            ToolStrip crudToolStrip = new ToolStrip
            {
                Dock = DockStyle.Right,
                GripStyle = ToolStripGripStyle.Hidden,
                CanOverflow = false,
                Stretch = false,
                AutoSize = false,
                Width = 300,
                Height = 50,
                ImageScalingSize = new Size(32, 32),
                Padding = new Padding(5),
                LayoutStyle = ToolStripLayoutStyle.HorizontalStackWithOverflow,
                Font = new Font("Arial", 10, FontStyle.Regular)
            };


            // Each button calls its action directly. Refresh starts RefreshGridAsync from an async
            // lambda and does not wait for it.
            btnAdd = CreateCrudButton(DevExpressGridCRUD.Properties.Resources.iconAdd, "Add", AddNewRow);
            btnDelete = CreateCrudButton(DevExpressGridCRUD.Properties.Resources.iconDelete2, "Delete", DeleteRow);
            btnSave = CreateCrudButton(DevExpressGridCRUD.Properties.Resources.iconSave2, "Save", SaveData);
            btnPrint = CreateCrudButton(DevExpressGridCRUD.Properties.Resources.iconPrint, "Print", PrintGrid);
            btnRefresh = CreateCrudButton(DevExpressGridCRUD.Properties.Resources.iconRefresh1, "Refresh", async () => await RefreshGridAsync());
            btnExportExcel = CreateCrudButton(DevExpressGridCRUD.Properties.Resources.iconExcel, "Export to Excel", ExportExcel);
            btnExportPDF = CreateCrudButton(DevExpressGridCRUD.Properties.Resources.iconPdf2, "Export to PDF", ExportPdf);
            btnPreferences = CreateCrudButton(DevExpressGridCRUD.Properties.Resources.iconPreferences, "Preferences", Preferences);

            crudToolStrip.Items.AddRange(new ToolStripItem[]
            {
        btnAdd, btnDelete, btnSave, btnRefresh, btnPrint, btnExportExcel, btnExportPDF, btnPreferences
            });

            // ✅ Add to panel
            bottomPanel.Controls.Add(pagingToolStrip);
            bottomPanel.Controls.Add(crudToolStrip);


            // ✅ Add to main parent control
            gridPanel.Controls.Add(bottomPanel);
        }


        /// <summary>
        /// Reloads page 1 from the database. Open edits are committed to the DataTable first. If
        /// the table then has changes, Yes saves and returns without reloading, No discards them
        /// and their error highlights, and Cancel leaves everything as it was. baseQuery is
        /// regenerated, so changes to StrWhereClause or the schema take effect here, and the filter
        /// row and sort are turned into SQL.
        /// </summary>
        public async Task RefreshGridAsync()
        {
            gridView1.CloseEditor();
            gridView1.UpdateCurrentRow();

            if (dataTable != null && dataTable.GetChanges() != null)
            {
                var result = MessageBox.Show("You have unsaved changes. Save before refreshing?", "Unsaved Changes", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
                if (result == DialogResult.Yes)
                {
                    SaveData();
                    return;
                }
                else if (result == DialogResult.No)
                {
                    dataTable.RejectChanges();
                    validationErrorCells.Clear();
                    gridView1.Invalidate();
                    isLoading = false; // ✅ manually reset after No
                }
                else
                {
                    isLoading = false; // ✅ manually reset after Cancel
                    return;
                }
            }

            // ✅ Reset everything fresh
            baseQuery = GenerateSQLQuery();
            currentPage = 0;

            string filter = GetCurrentFilter();
            string sort = GetCurrentSort();

            blnFireRowChange = false;
            await LoadDataAsync(filter: filter, sort: sort);
            blnFireRowChange = true;


            if (gridView1.RowCount > 0)
            {
                gridView1.FocusedRowHandle = 0;
                gridView1.ClearSelection();
                gridView1.SelectRow(0);

                var firstEditableColumn = gridView1.VisibleColumns.FirstOrDefault(c => !c.OptionsColumn.ReadOnly);
                if (firstEditableColumn != null)
                {
                    gridView1.FocusedColumn = firstEditableColumn;
                    HighlightNewRow(0);
                }

                var idColumn = schemaDefinitionList.FirstOrDefault()?.ColumnName;

                object keyValue = null;

                if (!string.IsNullOrWhiteSpace(idColumn))
                {
                    var value = gridView1.GetRowCellValue(0, idColumn);
                    keyValue = (value == null || value == DBNull.Value) ? -1 : value;
                }

                AfterRowChange?.Invoke(this, new RowChangedEventArgs(0, keyValue ?? -1, -1));
                previousRowHandle = 0;
            }
            else
            {
                AfterRowChange?.Invoke(this, new RowChangedEventArgs(-1, -1,-1));
                previousRowHandle = -1;
            }
        }

        /// <summary>
        /// Image-only button whose click runs the given action with no arguments.
        /// </summary>
        private ToolStripButton CreateCrudButton(Image icon, string tooltip, Action onClick)
        {
            var btn = new ToolStripButton
            {
                Image = icon,
                DisplayStyle = ToolStripItemDisplayStyle.Image,
                ToolTipText = tooltip,
                AutoSize = true
            };
            btn.Click += (s, e) => onClick();
            return btn;
        }

        /// <summary>
        /// While isManualFilter is true, handles the view's own filtering by marking every row
        /// visible; the SQL that loaded the page has already filtered the rows.
        /// </summary>
        private void GridView1_CustomRowFilter(object sender, RowFilterEventArgs e)
        {
            if (isManualFilter)
            {
                e.Visible = true;
                e.Handled = true;
            }
        }

        /// <summary>
        /// On a left button down, a header press is remembered for click-sorting with the drag flag
        /// cleared. A press on a Color cell opens the editor on the second click. If that cell
        /// already has focus the editor opens right away; otherwise the first click only focuses
        /// it.
        /// </summary>
        private void GridView1_MouseDown(object sender, MouseEventArgs e)
        {
            isColorColumnPendingEdit = false;

            if (e.Button == MouseButtons.Left)
            {
                GridHitInfo hitInfo = gridView1.CalcHitInfo(e.Location);

                // Check if header column is clicked
                if (hitInfo.InColumn)
                {
                    lastClickedColumn = hitInfo.Column;
                    mouseDownLocation = e.Location;
                    isDraggingColumn = false;
                }

                // Handle ColorEdit as first click
                if (hitInfo.InRowCell && hitInfo.Column != null)
                {
                    var schema = schemaDefinitionList.FirstOrDefault(s =>
                        (s.Alias ?? s.ColumnName).Equals(hitInfo.Column.FieldName, StringComparison.OrdinalIgnoreCase));

                    if (schema?.ColumnType == "Color")
                    {
                        if (gridView1.FocusedColumn == hitInfo.Column && gridView1.FocusedRowHandle == hitInfo.RowHandle)
                        {
                            gridView1.ShowEditor(); // Open popup directly
                        }
                        else
                        {
                            gridView1.FocusedColumn = hitInfo.Column;
                            gridView1.FocusedRowHandle = hitInfo.RowHandle;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Marks a header press as a drag once the pointer moves more than 5 pixels on either axis,
        /// so moving a column does not also sort it.
        /// </summary>
        private void GridView1_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left && lastClickedColumn != null)
            {
                if (Math.Abs(e.X - mouseDownLocation.X) > 5 || Math.Abs(e.Y - mouseDownLocation.Y) > 5)
                {
                    isDraggingColumn = true;
                }
            }
        }

        /// <summary>
        /// Toggles server-side sort on a clicked header and reloads page 1. Open edits are
        /// committed and unsaved changes prompted for first: Yes saves and goes on sorting, No
        /// discards, and Cancel stops. A new column starts ascending and the same column flips
        /// direction, with no unsorted state. With SortField "Name ASC", a click on Name gives
        /// "Name DESC" and a click on Price gives "Price ASC". The reload passes SortField directly
        /// rather than GetCurrentSort.
        /// </summary>
        private async void HandleColumnSorting(DevExpress.XtraGrid.Columns.GridColumn column)
        {
            if (column == null) return;

            gridView1.CloseEditor();
            gridView1.UpdateCurrentRow();

            if (dataTable != null && dataTable.GetChanges() != null)
            {
                var result = MessageBox.Show("You have unsaved changes. Do you want to save them before sorting?", "Unsaved Changes", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
                if (result == DialogResult.Yes)
                {
                    SaveData();
                }
                else if (result == DialogResult.No)
                {
                    dataTable.RejectChanges(); // Revert only
                    isLoading = false;         // ✅ Reset flag manually
                }
                else if (result == DialogResult.Cancel)
                {
                    isLoading = false;         // ✅ Reset flag manually
                    return;
                }
            }

            string fieldName = column.FieldName;

            // Matched by the whole field name before the direction, and the direction is read from
            // the presence of "DESC". SortField must already be non-null, which
            // ConnectAndLoadAsync sets from orderBy.
            bool isSameColumn = SortField.Split(' ')[0] == fieldName;
            bool isDescending = SortField.Contains("DESC");

            // 🔥 Direct toggle between sorts — no unsorted state
            if (!isSameColumn)
            {
                SortField = fieldName + " ASC";   // First time: sort ascending
            }
            else
            {
                SortField = isDescending ? fieldName + " ASC" : fieldName + " DESC"; // Toggle direction
            }

            currentPage = 0;

            blnFireRowChange = false;
            await LoadDataAsync(GetCurrentFilter(), SortField);
            blnFireRowChange = true;


            if (gridView1.RowCount > 0)
            {
                gridView1.FocusedRowHandle = 0;
                gridView1.ClearSelection();
                gridView1.SelectRow(0);

                var firstEditableColumn = gridView1.VisibleColumns.FirstOrDefault(c => !c.OptionsColumn.ReadOnly);
                if (firstEditableColumn != null)
                {
                    gridView1.FocusedColumn = firstEditableColumn;
                    HighlightNewRow(0);
                }

                var idColumn = schemaDefinitionList.FirstOrDefault()?.ColumnName;

                object keyValue = null;

                if (!string.IsNullOrWhiteSpace(idColumn))
                {
                    var value = gridView1.GetRowCellValue(0, idColumn);
                    keyValue = (value == null || value == DBNull.Value) ? -1 : value;
                }

                AfterRowChange?.Invoke(this, new RowChangedEventArgs(0, keyValue ?? -1, -1));
                previousRowHandle = 0;

            }
            else
            {
                AfterRowChange?.Invoke(this, new RowChangedEventArgs(-1, -1,-1));
                previousRowHandle = -1;
            }
        }

        /// <summary>
        /// HTML columns never open an inline editor; their content is edited in the dialog opened
        /// by GridView1_DoubleClick. Every other column may open its editor.
        /// </summary>
        private void GridView1_ShowingEditor(object sender, CancelEventArgs e)
        {
            isEditorActive = true;
            var column = gridView1.FocusedColumn;
            var schema = schemaDefinitionList.FirstOrDefault(s => s.Alias == column.FieldName || s.ColumnName == column.FieldName);

            if (schema != null && schema.ColumnType == "HTML")
            {
                e.Cancel = true;
            }
            else
            {
                e.Cancel = false;
            }
        }

        /// <summary>
        /// Attached to filter-row editors and to Password editors. In the filter row, Enter or F3
        /// commits the typed value and runs RefreshGridAsync, which turns the filter row into SQL
        /// and reloads from page 1. On other rows it does nothing.
        /// </summary>
        private async void Editor_KeyDown(object sender, KeyEventArgs e)
        {
            if (gridView1.FocusedRowHandle == DevExpress.XtraGrid.GridControl.AutoFilterRowHandle)
            {
                if (e.KeyCode == Keys.Return || e.KeyCode == Keys.F3)
                {
                    e.Handled = true;
                    gridView1.CloseEditor();
                    gridView1.UpdateCurrentRow();

                    await RefreshGridAsync();
                }
            }
        }

        /// <summary>
        /// Reads each column's current value from the auto filter row into filterRowValues,
        /// replacing the previous snapshot.
        /// </summary>
        private void SaveFilterRowValues()
        {
            filterRowValues.Clear();

            foreach (GridColumn col in gridView1.Columns)
            {
                object value = gridView1.GetRowCellValue(GridControl.AutoFilterRowHandle, col);
                filterRowValues[col.FieldName] = value;
            }
        }

        /// <summary>
        /// Writes saved values back into the filter row for columns present after the reload.
        /// Columns not in the snapshot keep whatever the rebind left.
        /// </summary>
        private void RestoreFilterRowValues()
        {
            foreach (GridColumn col in gridView1.Columns)
            {
                if (filterRowValues.ContainsKey(col.FieldName))
                {
                    gridView1.SetRowCellValue(DevExpress.XtraGrid.GridControl.AutoFilterRowHandle, col, filterRowValues[col.FieldName]);
                }
            }
        }

        /// <summary>
        /// Enter on a data row commits the editor and the row, and a HideException thrown while
        /// closing the editor is swallowed. F3 is marked handled on data rows. The filter row is
        /// left to Editor_KeyDown.
        /// </summary>
        private void gridView1_KeyDown(object sender, KeyEventArgs e)
        {
            if (gridView1.FocusedRowHandle == GridControl.AutoFilterRowHandle) return;

            if (e.KeyCode == Keys.Return)
            {
                try
                {
                    gridView1.CloseEditor();
                    gridView1.UpdateCurrentRow();
                }
                catch (DevExpress.Utils.HideException)
                {
                }

                e.Handled = true;
            }
            if (e.KeyCode == Keys.F3)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Turns the view's active filter criteria into SQL text for the server. Boolean
        /// comparisons become 1 and 0 outside quoted text, and [%] becomes %. One LIKE form is
        /// rewritten per provider: on SQL Server LIKE '%abc%' becomes LIKE N'abc%', a Unicode
        /// literal without its leading wildcard, and on Access it becomes LIKE 'abc%'. #…# dates
        /// are rewritten for SQL Server. With no criteria it returns an empty string, meaning no
        /// filter.
        /// </summary>
        private string GetCurrentFilter()
        {
            if (gridView1.ActiveFilterCriteria == null)
                return "";

            string filter = DevExpress.Data.Filtering.CriteriaToWhereClauseHelper.GetDataSetWhere(gridView1.ActiveFilterCriteria);

            // Fix common casing issue
            filter = filter.Replace("liKE", "LIKE");

            // ✅ Convert true/false to 1/0 if needed manually (outside string literals only)
            filter = ReplaceOutsideLiterals(filter, part =>
            {
                // Example: "[Active] = True" becomes "[Active] = 1", while 'True' inside quotes is
                // left as typed.
                part = System.Text.RegularExpressions.Regex.Replace(part, @"=\s*True", "= 1", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                return System.Text.RegularExpressions.Regex.Replace(part, @"=\s*False", "= 0", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            });

            // Replace DevExpress special wildcard [%] with %
            filter = filter.Replace("[%]", "%");

            if (!IsAccessConnection())
            {
                // Add N prefix for Unicode only for SQL Server
                filter = filter.Replace("LIKE '%", "LIKE N'");
                filter = NormalizeSqlServerDateFilter(filter);
            }

            if (IsAccessConnection())
            {
                filter = filter.Replace("LIKE '%", "LIKE '");
            }

            return filter;
        }


        /// <summary>
        /// Builds an ORDER BY list from the view's sort info with each column bracketed, such as
        /// "[Name] ASC, [Price] DESC". With no sorted columns it returns SortField.
        /// </summary>
        private string GetCurrentSort()
        {
            if (gridView1.SortInfo.Count == 0)
                return SortField;

            string sort = "";
            foreach (var columnInfo in gridView1.SortInfo)
            {
                string order = columnInfo.SortOrder == DevExpress.Data.ColumnSortOrder.Descending ? "DESC" : "ASC";
                string column = columnInfo.Column.FieldName;

                sort += $"[{column}] {order}, ";
            }

            return sort.TrimEnd(',', ' ');
        }


        /// <summary>
        /// Registers one column definition. Call order matters: it sets the SELECT order in
        /// GenerateSQLQuery, and the first call defines the key used for row events, paging and
        /// identity write-back. The SQL is built only by ConnectAndLoadAsync or RefreshGridAsync,
        /// so columns must be added before those calls. When Alias is set, it is the field name
        /// used for lookups, display maps and captions.
        /// </summary>
        public void AddColumn(string columnName, string alias, string columnType, string source = "", bool visible = true, bool readOnly = false, string format = "", string mask = "", object newRecordValue = null, string parentColumn = null, string parentKeyField = null, bool useSearchDialog = false, string caption = null, bool allowNullValue = true, Func<string, bool> customValidator = null, string validationMessage = null)
        {
            var schema = new ColumnSchema
            {
                ColumnName = columnName,
                Alias = alias,
                ColumnType = columnType,
                Source = source,
                Visible = visible,
                ReadOnly = readOnly,
                Format = format,
                Mask = mask,
                NewRecordValue = newRecordValue,
                ParentColumn = parentColumn,
                ParentKeyField = parentKeyField,
                UseSearchDialog = useSearchDialog,
                Caption = caption,
                AllowNullValue = allowNullValue,
                CustomValidator = customValidator,
                ValidationMessage = validationMessage
            };

            schemaDefinitionList.Add(schema);
        }


        /// <summary>
        /// Combines a base WHERE clause with extra conditions. ("WHERE a=1", "b=2") gives "WHERE
        /// a=1 AND b=2". An empty base, or one not starting with WHERE, gives "WHERE b=2". An empty
        /// filter returns the base unchanged.
        /// </summary>
        private string MergeWhereClauses(string baseWhere, string dynamicFilter)
        {
            if (string.IsNullOrWhiteSpace(dynamicFilter)) return baseWhere;

            if (!string.IsNullOrWhiteSpace(baseWhere) && baseWhere.Trim().ToLower().StartsWith("where"))
                return baseWhere + " AND " + dynamicFilter;

            return "WHERE " + dynamicFilter;
        }

        /// <summary>
        /// Entry point for the host. It stores the connection, table and default sort, builds
        /// baseQuery from the columns added so far, and loads page 1 with no filter and no explicit
        /// sort, so ORDER BY falls back on orderBy. orderBy must therefore be a valid sort
        /// expression. The first row is focused and reported with previous handle -1, or -1 is
        /// reported throughout when the page is empty.
        /// </summary>
        public async Task ConnectAndLoadAsync(string connectionString, string tableName, string orderBy)
        {
            ConnectionString = connectionString;
            TableName = tableName;
            SortField = orderBy;
            baseQuery = GenerateSQLQuery();

            blnFireRowChange = false;
            await LoadDataAsync("", "");
            blnFireRowChange = true;


            if (gridView1.RowCount > 0)
            {
                gridView1.FocusedRowHandle = 0;
                gridView1.ClearSelection();
                gridView1.SelectRow(0);

                var firstEditableColumn = gridView1.VisibleColumns.FirstOrDefault(c => !c.OptionsColumn.ReadOnly);
                if (firstEditableColumn != null)
                {
                    gridView1.FocusedColumn = firstEditableColumn;
                    HighlightNewRow(0);
                }

                var idColumn = schemaDefinitionList.FirstOrDefault()?.ColumnName;

                object keyValue = null;

                if (!string.IsNullOrWhiteSpace(idColumn))
                {
                    var value = gridView1.GetRowCellValue(0, idColumn);
                    keyValue = (value == null || value == DBNull.Value) ? -1 : value;
                }

                AfterRowChange?.Invoke(this, new RowChangedEventArgs(0, keyValue ?? -1, -1));
                previousRowHandle = 0;

            }
            else
            {
                AfterRowChange?.Invoke(this, new RowChangedEventArgs(-1, -1, -1));
                previousRowHandle = -1;
            }
        }

        /// <summary>
        /// Resets the control for a different table by clearing the schema, data source, columns,
        /// maps, paging state, sort, table name and WHERE clause. AddColumn and ConnectAndLoadAsync
        /// then have to run again before anything loads.
        /// </summary>
        public void ClearGrid()
        {
            // 1. Clear internal memory structures
            schemaDefinitionList.Clear();
            gridControl1.DataSource = null;
            gridView1.Columns.Clear();
            filterRowEditors.Clear();
            lookupDisplayMaps.Clear();
            cascadeDisplayMaps.Clear();
            validationErrorCells.Clear();
            rowCellEditors.Clear();
            baseQuery = "";
            currentPage = 0;
            totalPages = 0;
            totalRows = 0;

            // 2. Clear important properties
            SortField = "";
            TableName = "";
            StrWhereClause = "WHERE 1=1";

            // 3. Clear labels
            lblPageInfo.Text = "";
        }

        /// <summary>
        /// Sets the default that a new row receives in gridView1_InitNewRow, matching Alias or
        /// ColumnName while ignoring case; an unknown name does nothing. A value that converts to
        /// -1 makes AddNewRow refuse to add rows until it changes.
        /// </summary>
        public void SetNewRecordValue(string columnName, object newValue)
        {
            var column = schemaDefinitionList.FirstOrDefault(s => (s.Alias ?? s.ColumnName).Equals(columnName, StringComparison.OrdinalIgnoreCase));
            if (column != null)
            {
                column.NewRecordValue = newValue;
            }
        }

        /// <summary>
        /// Builds the base SELECT from schema ColumnNames in AddColumn order, not from aliases.
        /// Columns Id and Name on table Items with the default clause give "SELECT Id, Name FROM
        /// Items where 1=1".
        /// </summary>
        private string GenerateSQLQuery()
        {
            var selectedColumns = schemaDefinitionList.Select(s => s.ColumnName).ToList();
            string columns = string.Join(", ", selectedColumns);

            return $"SELECT {columns} FROM {TableName} {StrWhereClause}";
        }

        /// <summary>
        /// Counts rows matching baseQuery plus the filter by wrapping them in SELECT COUNT(*). With
        /// baseQuery "SELECT Id FROM Items where 1=1" and filter "[Id] &gt; 5", it runs SELECT
        /// COUNT(*) FROM (SELECT Id FROM Items where 1=1 AND [Id] &gt; 5) AS BaseTable. On the
        /// filtered path a trailing semicolon is dropped so the query can sit inside parentheses.
        /// Errors show a message and give 0.
        /// </summary>
        private async Task<int> GetTotalRowCountAsync(string filter = "")
        {
            int count = 0;
            string fullSql;

            if (!string.IsNullOrEmpty(filter))
            {
                string whereInjected = baseQuery;

                if (whereInjected.Trim().EndsWith(";"))
                    whereInjected = whereInjected.TrimEnd(';');

                if (!IsAccessConnection() && !string.IsNullOrEmpty(filter))
                {
                    filter = NormalizeSqlServerDateFilter(filter);
                }

                whereInjected += $" AND {filter}";

                fullSql = $"SELECT COUNT(*) FROM ({whereInjected}) AS BaseTable";
            }
            else
            {
                fullSql = $"SELECT COUNT(*) FROM ({baseQuery}) AS BaseTable";
            }

            try
            {
                if (IsAccessConnection())
                {
                    using (OleDbConnection conn = new OleDbConnection(ConnectionString))
                    {
                        await conn.OpenAsync();
                        using (OleDbCommand cmd = new OleDbCommand(fullSql, conn))
                        {
                            count = Convert.ToInt32(await cmd.ExecuteScalarAsync());
                        }
                    }
                }
                else
                {
                    using (SqlConnection conn = new SqlConnection(ConnectionString))
                    {
                        await conn.OpenAsync();
                        using (SqlCommand cmd = new SqlCommand(fullSql, conn))
                        {
                            count = (int)await cmd.ExecuteScalarAsync();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error retrieving total row count:\n" + ex.Message, "Count Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            return count;
        }

        /// <summary>
        /// Applies transform only to text outside single-quoted SQL literals and copies literals
        /// untouched, quotes included. A doubled quote inside a literal is an escaped quote and
        /// does not end it. For "a = True AND b = 'True'", only "a = True AND b = " is transformed.
        /// An unclosed literal runs to the end and is left as is.
        /// </summary>
        private static string ReplaceOutsideLiterals(string text, Func<string, string> transform)
        {
            var sb = new System.Text.StringBuilder();
            int start = 0;
            bool inLiteral = false;

            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] != '\'') continue;

                if (inLiteral && i + 1 < text.Length && text[i + 1] == '\'')
                {
                    i++; // escaped quote inside a literal
                    continue;
                }

                if (!inLiteral)
                {
                    sb.Append(transform(text.Substring(start, i - start)));
                    start = i;
                    inLiteral = true;
                }
                else
                {
                    sb.Append(text, start, i + 1 - start);
                    start = i + 1;
                    inLiteral = false;
                }
            }

            string rest = text.Substring(start);
            sb.Append(inLiteral ? rest : transform(rest));
            return sb.ToString();
        }

        /// <summary>
        /// Rewrites #d/m/yyyy#-style dates outside literals into ISO 'yyyy-MM-dd' strings for SQL
        /// Server. A first number above 12 is read as the day; otherwise the first number is the
        /// month. #25/03/2024# gives '2024-03-25' and #03/04/2024# gives '2024-03-04'. No # dates
        /// remain afterwards, so running it again, as GetTotalRowCountAsync and LoadDataAsync do
        /// after GetCurrentFilter, changes nothing.
        /// </summary>
        private string NormalizeSqlServerDateFilter(string filter)
        {
            return ReplaceOutsideLiterals(filter, part => System.Text.RegularExpressions.Regex.Replace(part, @"#(\d{1,2})[/-](\d{1,2})[/-](\d{4})#", m =>
            {
                int first = int.Parse(m.Groups[1].Value);
                int second = int.Parse(m.Groups[2].Value);
                int year = int.Parse(m.Groups[3].Value);

                // Normalize month/day for SQL Server
                int month = first > 12 ? second : first;
                int day = first > 12 ? first : second;

                return $"'{year}-{month:00}-{day:00}'";
            }));
        }

        /// <summary>
        /// Loads the current page and rebuilds everything bound to it. It counts matching rows,
        /// computes the page count, builds a provider-specific page query from baseQuery, filter
        /// and sort, then fills and binds a new DataTable. After that it reapplies schema read-only
        /// and visibility settings, editors, captions, the page label, saved filter values and
        /// column widths, and places the freeze line. The filter row is snapshotted first and the
        /// view's own filtering turned off, since the SQL does the filtering.
        /// </summary>
        private async Task LoadDataAsync(string filter = "", string sort = "")
        {
            // Re-entrancy guard. A second load started while one is awaiting the database is
            // dropped, not queued, so its filter change is lost; Next and Previous keep the page
            // while a load runs. The flag is cleared in finally.
            if (isLoading)
            {
                Console.WriteLine("Already loading — skipping.");
                return; // ✅ Already loading — do nothing
            }

            isLoading = true;

            try
            {
                Console.WriteLine("➡️ LoadDataAsync START - " + TableName);

                try
                {
                    // The wait form is shown on a best-effort basis; failing to show it does not
                    // stop the load.
                    DevExpress.XtraSplashScreen.SplashScreenManager.ShowDefaultWaitForm();
                }
                catch (Exception ex)
                {
                    Console.WriteLine("⚠️ Failed to show splash screen: " + ex.Message);
                }

                SaveFilterRowValues();
                gridView1.ActiveFilterEnabled = false;

                totalRows = await GetTotalRowCountAsync(filter);
                // Page count rounds up: 101 rows with PageSize 50 give 3 pages, and 0 rows give 0
                // pages, shown as "Page 1 of 0".
                totalPages = (int)Math.Ceiling((double)totalRows / PageSize);

                string sql = baseQuery;

                if (!IsAccessConnection() && !string.IsNullOrEmpty(filter))
                {
                    filter = NormalizeSqlServerDateFilter(filter);
                }
                // On SQL Server the filter joins baseQuery's WHERE with AND; on Access this string
                // is replaced below.
                if (!string.IsNullOrEmpty(filter))
                    sql += $" AND {filter}";

                // On SQL Server an explicit sort wins, otherwise SortField is used, so one of them
                // must be non-empty for the ORDER BY to be valid.
                if (!string.IsNullOrEmpty(sort))
                    sql += $" ORDER BY {sort}";
                else
                    sql += $" ORDER BY {SortField}";

                bool isAccess = ConnectionString.Contains("Provider=Microsoft.Jet.OLEDB");

                if (isAccess)
                {
                    // Access has no OFFSET, so paging is built from nested TOP queries. The inner
                    // query takes enough rows to reach the end of the requested page, the middle
                    // one takes the page's rows from its end in reverse order (fewer on a partial
                    // last page), and the outer one restores the SortField order.
                    // Example: page index 2 with PageSize 50 gives skip 100, so the inner query
                    // takes TOP 150 and the middle takes TOP 50.
                    int skip = currentPage * PageSize;
                    // reverseSort flips the trailing direction: "Name DESC" becomes "Name ASC",
                    // and "Name ASC" or plain "Name" becomes "Name DESC".
                    string reverseSort = SortField.EndsWith(" DESC", StringComparison.OrdinalIgnoreCase) ? SortField.Substring(0, SortField.Length - 5) + " ASC"
                        : (SortField.EndsWith(" ASC", StringComparison.OrdinalIgnoreCase) ? SortField.Substring(0, SortField.Length - 4) : SortField) + " DESC";
                    // The middle count shrinks on a partial last page: 120 rows on page index 2
                    // give skip 100 and TOP 20. Math.Max keeps it at least 1, for example TOP 1
                    // when no rows match.
                    sql = $@"SELECT * FROM (SELECT TOP {Math.Max(1, Math.Min(PageSize, totalRows - skip))} * FROM (" +
                          $"SELECT TOP {skip + PageSize} * FROM ({baseQuery}) AS BaseQ";

                    // Here the filter becomes a WHERE on the wrapped base query instead of an AND
                    // inside it.
                    if (!string.IsNullOrEmpty(filter))
                        sql += $" WHERE {filter}";

                    // All three ORDER BYs use SortField and then the key column, reversed in the
                    // middle one, so rows that tie on SortField keep one order and fall on one page.
                    // SortField must be a valid non-empty order expression on Access.
                    sql += $" ORDER BY {SortField}, {PrimaryKeyFieldName}) AS InnerQ ORDER BY {reverseSort}, {PrimaryKeyFieldName} DESC) AS OuterQ ORDER BY {SortField}, {PrimaryKeyFieldName}";
                }
                else
                {
                    // SQL Server pages with OFFSET/FETCH, which needs the ORDER BY added above.
                    // Page index 2 with PageSize 50 reads OFFSET 100 ROWS FETCH NEXT 50 ROWS ONLY.
                    sql += $" OFFSET {currentPage * PageSize} ROWS FETCH NEXT {PageSize} ROWS ONLY";
                }

                dataTable = new System.Data.DataTable();

                if (isAccess)
                {
                    using (OleDbConnection conn = new OleDbConnection(ConnectionString))
                    {
                        await conn.OpenAsync();
                        using (OleDbCommand cmd = new OleDbCommand(sql, conn))
                        using (OleDbDataAdapter adapter = new OleDbDataAdapter(cmd))
                        {
                            adapter.Fill(dataTable);
                        }
                    }
                }
                else
                {
                    using (SqlConnection conn = new SqlConnection(ConnectionString))
                    {
                        await conn.OpenAsync();
                        using (SqlCommand cmd = new SqlCommand(sql, conn))
                        using (SqlDataAdapter adapter = new SqlDataAdapter(cmd))
                        {
                            adapter.Fill(dataTable);
                        }
                    }
                }

                // After binding, the loop applies each schema's read-only and visibility settings
                // to the column matched by ColumnName, and hides invisible columns from the column
                // chooser.
                filterRowEditors.Clear();
                gridControl1.DataSource = dataTable;

                foreach (var schema in schemaDefinitionList)
                {
                    var gridCol = gridView1.Columns[schema.ColumnName];
                    if (gridCol != null)
                    {
                        gridCol.OptionsColumn.ReadOnly = schema.ReadOnly;
                        gridCol.OptionsColumn.AllowEdit = !schema.ReadOnly;

                        // ✅ Restore visibility after reload
                        gridCol.Visible = schema.Visible;

                        // Optional: clean up column chooser if not visible
                        if (!schema.Visible)
                            gridCol.OptionsColumn.ShowInCustomizationForm = false;
                    }
                }

                // Column order is recorded once, on the first successful load, before any freeze
                // changes it.
                CaptureOriginalColumnOrder();

                AddCustomEditors();

                lblPageInfo.Text = $"Page {currentPage + 1:N0} of {totalPages:N0} ({totalRows:N0} rows)";
                // Filter values go back after the rebind, so the filter row still shows what
                // produced this page.
                RestoreFilterRowValues();

                // Fits columns to their content but caps each visible column at 300 pixels.
                AutoSizeColumnsWithMaxWidth(300);

                // Ensure freeze line exists
                if (freezeLine == null)
                    InitializeFreezeLine();

                PositionFreezeLine();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Load failed: " + ex.Message);
            }
            finally
            {
                try
                {
                    DevExpress.XtraSplashScreen.SplashScreenManager.CloseDefaultWaitForm();
                }
                catch (InvalidOperationException ex)
                {
                    Console.WriteLine("⚠️ Splash form already closed or not displayed: " + ex.Message);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("⚠️ Unexpected splash screen error: " + ex.Message);
                }

                // Cleared in finally, so a failed load does not block later ones.
                isLoading = false;
                Console.WriteLine("✅ LoadDataAsync END - " + TableName);

                // Ensure freeze line exists
                if (freezeLine == null)
                    InitializeFreezeLine();
            }
        }

        /// <summary>
        /// Best-fits all columns, then narrows any visible column wider than maxWidth to exactly
        /// maxWidth; narrower columns keep their fitted width.
        /// </summary>
        private void AutoSizeColumnsWithMaxWidth(int maxWidth)
        {
            gridView1.BestFitColumns(); // Start by resizing to fit content

            var columns = gridView1.Columns.Cast<DevExpress.XtraGrid.Columns.GridColumn>().ToList();

            foreach (var col in columns)
            {
                if (!col.Visible) continue;

                if (col.Width > maxWidth)
                {
                    col.Width = maxWidth; // ✅ Instead of Visible = false
                }
            }
        }

        /// <summary>
        /// Cascading lookups in data rows. When a column changes, every Lookup column whose
        /// ParentColumn names it is cleared to DBNull in that row and gets a new editor limited to
        /// the new parent value, with DBNull mapped to -1. The row is committed at the end. A
        /// column without children returns at once.
        /// </summary>
        private void GridView1_CellValueChanged(object sender, CellValueChangedEventArgs e)
        {
            string parentColumn = e.Column.FieldName;

            var childrenSchemas = schemaDefinitionList
                .Where(s => s.ParentColumn == parentColumn && s.ColumnType == "Lookup")
                .ToList();

            if (!childrenSchemas.Any()) return;

            object parentValue = gridView1.GetRowCellValue(e.RowHandle, e.Column);
            if (parentValue == DBNull.Value)
                parentValue = -1;

            foreach (var childSchema in childrenSchemas)
            {
                gridView1.SetRowCellValue(e.RowHandle, childSchema.Alias ?? childSchema.ColumnName, DBNull.Value);
                UpdateChildLookup(childSchema, e.RowHandle, parentValue);
                gridView1.RefreshRow(e.RowHandle);
            }

            gridView1.UpdateCurrentRow();
        }

        /// <summary>
        /// Reloads a Lookup column's list from its Source and rebinds it. Search-dialog columns get
        /// a fresh value-to-text map and a data refresh. Dropdown columns get a new lookup editor
        /// that shows only the display column. ValueMember and DisplayMember come from the query's
        /// first two columns. Matching is exact on Alias or ColumnName, and non-Lookup columns are
        /// ignored.
        /// </summary>
        public void Requery(string columnName)
        {
            var schema = schemaDefinitionList.FirstOrDefault(s => s.Alias == columnName || s.ColumnName == columnName);
            if (schema == null || schema.ColumnType != "Lookup") return;

            var result = LoadLookupFromSQL(schema.Source);
            if (result == null) return;

            var dt = result.Item1;
            string valueMember = result.Item2;
            string displayMember = result.Item3;

            schema.ValueMember = valueMember;
            schema.DisplayMember = displayMember;

            if (schema.UseSearchDialog)
            {
                // ✅ Rebuild lookup map
                var map = new Dictionary<int, string>();
                foreach (DataRow row in dt.Rows)
                {
                    // Map keys are the first column converted to int, so lookup values must be
                    // numeric; a repeated value keeps the last row's text.
                    int value = Convert.ToInt32(row[valueMember]);
                    string display = row[displayMember].ToString();
                    map[value] = display;
                }

                lookupDisplayMaps[schema.Alias ?? schema.ColumnName] = map;

                gridView1.RefreshData(); // redraw display texts
            }
            else
            {
                var column = gridView1.Columns[schema.Alias ?? schema.ColumnName];
                var repo = new RepositoryItemLookUpEdit
                {
                    DataSource = dt,
                    DisplayMember = displayMember,
                    ValueMember = valueMember,
                    NullText = "[Select]",
                    TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.Standard,
                    SearchMode = DevExpress.XtraEditors.Controls.SearchMode.AutoComplete,
                    AutoSearchColumnIndex = 0,
                    BestFitMode = DevExpress.XtraEditors.Controls.BestFitMode.BestFitResizePopup,
                    ShowFooter = false,
                    ShowHeader = false
                };

                repo.Columns.Add(new DevExpress.XtraEditors.Controls.LookUpColumnInfo(displayMember));
                gridControl1.RepositoryItems.Add(repo);
                column.ColumnEdit = repo;

                gridView1.RefreshData();
            }
        }

        /// <summary>
        /// Attaches captions and an editor to each schema column by ColumnType after every load.
        /// Columns are found by Alias, then ColumnName, and any not found are skipped. Date and
        /// Color get their editing editors per edit from GridView1_CustomRowCellEditForEditing;
        /// here Date keeps the default editor and Color gets a display editor. Unknown types are
        /// treated as Text.
        /// </summary>
        private void AddCustomEditors()
        {
            foreach (var schema in schemaDefinitionList)
            {
                var gridCol = gridView1.Columns[schema.Alias] ??
              gridView1.Columns[schema.ColumnName];

                if (gridCol == null)
                {
                    continue; // Try again when real data is loaded
                }

                // The caption falls back to Alias, then ColumnName, when none was given.
                if (!string.IsNullOrEmpty(schema.Caption))
                    gridCol.Caption = schema.Caption;
                else
                    gridCol.Caption = schema.Alias ?? schema.ColumnName;

                switch (schema.ColumnType)
                {
                    case "HTML":
                        // HTML columns show read-only rich text clipped with an ellipsis; they are
                        // edited only through the dialog opened on double-click.
                        var richRepo = new DevExpress.XtraEditors.Repository.RepositoryItemRichTextEdit
                        {
                            DocumentFormat = DevExpress.XtraRichEdit.DocumentFormat.Html,
                        };
                        richRepo.ReadOnly = true;

                        gridControl1.RepositoryItems.Add(richRepo);
                        gridCol.ColumnEdit = richRepo;

                        // Clip text in cell
                        gridCol.AppearanceCell.TextOptions.Trimming = DevExpress.Utils.Trimming.EllipsisCharacter;
                        gridCol.AppearanceCell.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
                        gridCol.AppearanceCell.Options.UseTextOptions = true;

                        // Vertically align
                        gridCol.AppearanceCell.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Top;

                        break;

                    case "Bit":
                        gridCol.ColumnEdit = null; // Use default CheckBox
                        break;

                    case "Date":
                        gridCol.ColumnEdit = null; // We'll set it later
                        break;

                    case "Password":
                        // Password cells are edited behind ● characters, and copying with Ctrl+C
                        // or Ctrl+Insert is suppressed in the editor.
                        var passwordEdit = new DevExpress.XtraEditors.Repository.RepositoryItemTextEdit
                        {
                            PasswordChar = '●',
                            UseSystemPasswordChar = false,
                            Name = "passwordEditor",
                            AutoHeight = true
                        };

                        passwordEdit.Appearance.Font = this.Font;
                        passwordEdit.KeyDown += (s, e) =>
                        {
                            if (e.Control && (e.KeyCode == Keys.C || e.KeyCode == Keys.Insert))
                            {
                                e.SuppressKeyPress = true;
                                e.Handled = true;
                            }
                        };

                        gridControl1.RepositoryItems.Add(passwordEdit);
                        gridCol.ColumnEdit = passwordEdit;

                        // Ensure editor is editable
                        gridCol.OptionsColumn.AllowEdit = true;
                        gridCol.OptionsColumn.ReadOnly = false;
                        gridCol.OptionsColumn.AllowFocus = true;

                        gridCol.ShowButtonMode = DevExpress.XtraGrid.Views.Base.ShowButtonModeEnum.Default;
                        break;

                    case "Memo":
                        // Memo cells accept up to 2000 characters and display wrapped text trimmed
                        // with an ellipsis; GridView1_CustomDrawCell leaves them to default
                        // drawing.
                        var memoEdit = new DevExpress.XtraEditors.Repository.RepositoryItemMemoEdit
                        {
                            WordWrap = false,
                            MaxLength = 2000,
                            ScrollBars = ScrollBars.None
                        };

                        // ✅ Use same font as grid
                        memoEdit.Appearance.Font = this.Font;
                        memoEdit.Appearance.Options.UseFont = true;

                        // ✅ Set up editor and column
                        gridControl1.RepositoryItems.Add(memoEdit);
                        gridCol.ColumnEdit = memoEdit;
                        gridCol.AppearanceCell.TextOptions.Trimming = DevExpress.Utils.Trimming.EllipsisCharacter;
                        gridCol.AppearanceCell.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
                        gridCol.AppearanceCell.Options.UseTextOptions = true;

                        // ✅ Editing enabled
                        gridCol.OptionsColumn.AllowEdit = true;
                        gridCol.OptionsColumn.ReadOnly = false;
                        gridCol.OptionsColumn.AllowFocus = true;

                        break;

                    case "Color":
                        // Display-side color editor: the data holds HTML strings, shown as colors,
                        // and text that cannot be parsed shows transparent.
                        var colorEdit = new RepositoryItemColorEdit
                        {
                            AllowNullInput = DevExpress.Utils.DefaultBoolean.True,
                            ShowCustomColors = true,
                            ShowColorDialog = true,
                            StoreColorAsInteger = false
                        };
                        colorEdit.AppearanceDropDown.Font = this.Font;
                        colorEdit.Appearance.Font = this.Font;

                        colorEdit.ParseEditValue += (s2, e2) =>
                        {
                            if (e2.Value is Color c)
                            {
                                e2.Value = System.Drawing.ColorTranslator.ToHtml(c);
                                e2.Handled = true;
                            }
                        };

                        colorEdit.FormatEditValue += (s2, e2) =>
                        {
                            if (e2.Value is string html && !string.IsNullOrWhiteSpace(html))
                            {
                                try
                                {
                                    e2.Value = System.Drawing.ColorTranslator.FromHtml(html);
                                    e2.Handled = true;
                                }
                                catch
                                {
                                    e2.Value = Color.Transparent;
                                    e2.Handled = true;
                                }
                            }
                        };

                        gridControl1.RepositoryItems.Add(colorEdit);
                        gridCol.ColumnEdit = colorEdit;
                        gridCol.OptionsColumn.AllowEdit = true;

                        break;

                    case "ComboBox":
                        // ComboBox columns take fixed pairs from Source in id=name;id=name form
                        // through CreateLookupTable, and display the name for the stored id.
                        var dt = CreateLookupTable(schema.Source);
                        var combo = new RepositoryItemLookUpEdit
                        {
                            DataSource = dt,
                            DisplayMember = "Name",
                            ValueMember = "ID",
                            NullText = "[Select]",
                            TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.Standard
                        };

                        combo.Appearance.Font = this.Font;
                        combo.AppearanceDropDown.Font = this.Font;

                        gridControl1.RepositoryItems.Add(combo);
                        gridCol.ColumnEdit = combo;
                        break;

                    case "Lookup":
                        // Search-dialog lookups show a read-only text box with a ... button. The
                        // button raises CellButtonClicked with the focused row and field, so the
                        // host can run its own search and write the value back. A value-to-text
                        // map is still loaded so cells can show names instead of numbers.
                        if (schema.UseSearchDialog)
                        {
                            // ✅ Search Dialog version (uses 3 dots)
                            var btn = new RepositoryItemButtonEdit();
                            btn.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
                            btn.Buttons[0].Caption = "...";

                            btn.ButtonClick += (s, e) =>
                            {
                                int rowHandle = gridView1.FocusedRowHandle;
                                string colName = schema.Alias ?? schema.ColumnName;
                                CellButtonClicked?.Invoke(this, new CellButtonClickEventArgs(rowHandle, colName));
                            };

                            gridControl1.RepositoryItems.Add(btn);
                            gridCol.ColumnEdit = btn;
                            gridCol.OptionsColumn.AllowEdit = true;
                            gridCol.ShowButtonMode = DevExpress.XtraGrid.Views.Base.ShowButtonModeEnum.ShowAlways;

                            // ✅ Register search dialog lookup for validation + Exists()
                            lookupEditors[schema.Alias ?? schema.ColumnName] = btn;

                            var lookupResult = LoadLookupFromSQL(schema.Source);
                            if (lookupResult != null)
                            {
                                var lkDt = lookupResult.Item1;
                                var lkValueMember = lookupResult.Item2;
                                var lkDisplayMember = lookupResult.Item3;

                                var map = new Dictionary<int, string>();
                                foreach (DataRow row in lkDt.Rows)
                                {
                                    int value = Convert.ToInt32(row[lkValueMember]);
                                    string display = row[lkDisplayMember].ToString();
                                    map[value] = display;
                                }

                                lookupDisplayMaps[schema.Alias ?? schema.ColumnName] = map;
                            }
                            // Detaching before attaching keeps the display handler registered
                            // once, however many columns or loads run this code.
                            gridView1.CustomColumnDisplayText -= GridView1_CustomColumnDisplayText;
                            gridView1.CustomColumnDisplayText += GridView1_CustomColumnDisplayText;
                        }
                        else
                        {
                            // ✅ Normal dropdown
                            var lookupResult = LoadLookupFromSQL(schema.Source);
                            if (lookupResult != null)
                            {
                                var lookupDt = lookupResult.Item1;
                                var valueMember = lookupResult.Item2;
                                var displayMember = lookupResult.Item3;

                                // The normal dropdown records which query columns act as value and
                                // display, and builds the same value-to-text map.
                                schema.ValueMember = valueMember;
                                schema.DisplayMember = displayMember;

                                var map = new Dictionary<int, string>();
                                foreach (DataRow row in lookupDt.Rows)
                                {
                                    int value = Convert.ToInt32(row[valueMember]);
                                    string display = row[displayMember].ToString();
                                    map[value] = display;
                                }

                                lookupDisplayMaps[schema.Alias ?? schema.ColumnName] = map;

                                // ✅ Always assign new RepositoryItemLookUpEdit
                                var lookup = new RepositoryItemLookUpEdit
                                {
                                    DataSource = lookupDt,
                                    DisplayMember = displayMember,
                                    ValueMember = valueMember,
                                    NullText = "[Select]",
                                    TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.Standard,
                                    SearchMode = DevExpress.XtraEditors.Controls.SearchMode.AutoComplete,
                                    AutoSearchColumnIndex = 0,
                                    BestFitMode = DevExpress.XtraEditors.Controls.BestFitMode.BestFitResizePopup,
                                    ShowFooter = false,
                                    ShowHeader = false
                                };

                                lookup.AppearanceDropDown.Font = this.Font;
                                lookup.AppearanceDropDownHeader.Font = this.Font;
                                lookup.Appearance.Font = this.Font;

                                lookup.Columns.Clear();
                                lookup.Columns.Add(new DevExpress.XtraEditors.Controls.LookUpColumnInfo(displayMember, 0));

                                gridControl1.RepositoryItems.Add(lookup);
                                gridCol.ColumnEdit = lookup;
                                // Value filter mode makes the filter row compare the stored key
                                // rather than the shown text. The column's FieldName becomes Alias
                                // when one is set.
                                gridCol.FilterMode = DevExpress.XtraGrid.ColumnFilterMode.Value;
                                gridCol.FieldName = schema.Alias ?? schema.ColumnName;
                            }
                        }
                        break;

                    case "Number":
                        var numEdit = new RepositoryItemTextEdit();

                        if (!string.IsNullOrEmpty(schema.Mask))
                        {
                            numEdit.Mask.EditMask = schema.Mask;

                            // A mask made only of zeros, such as "0000", is used as a simple digit
                            // mask that is not applied to display. Any other mask is a numeric
                            // format that is also used for display. No mask means whole numbers
                            // with group separators (n0).
                            if (schema.Mask.All(c => c == '0'))
                            {
                                // Digits-only mask
                                numEdit.Mask.MaskType = DevExpress.XtraEditors.Mask.MaskType.Simple;
                                numEdit.Mask.UseMaskAsDisplayFormat = false;
                            }
                            else
                            {
                                numEdit.Mask.MaskType = DevExpress.XtraEditors.Mask.MaskType.Numeric;
                                numEdit.Mask.UseMaskAsDisplayFormat = true;
                            }
                        }
                        else
                        {
                            numEdit.Mask.MaskType = DevExpress.XtraEditors.Mask.MaskType.Numeric;
                            numEdit.Mask.EditMask = "n0";
                            numEdit.Mask.UseMaskAsDisplayFormat = true;
                        }

                        gridControl1.RepositoryItems.Add(numEdit);
                        gridCol.ColumnEdit = numEdit;
                        break;

                    case "Money":
                        var moneyEdit = new RepositoryItemTextEdit();
                        moneyEdit.Mask.MaskType = DevExpress.XtraEditors.Mask.MaskType.Numeric;
                        moneyEdit.Mask.EditMask = "c2"; // currency 2 decimals
                        moneyEdit.Mask.UseMaskAsDisplayFormat = true;
                        gridControl1.RepositoryItems.Add(moneyEdit);
                        gridCol.ColumnEdit = moneyEdit;
                        break;

                    case "Text":
                    default:
                        // Text columns with a Mask use it as a simple input mask; without one, the
                        // default editor is used.
                        if (!string.IsNullOrEmpty(schema.Mask))
                        {
                            var txtEdit = new RepositoryItemTextEdit();
                            txtEdit.Mask.MaskType = DevExpress.XtraEditors.Mask.MaskType.Simple;
                            txtEdit.Mask.EditMask = schema.Mask;
                            txtEdit.Mask.UseMaskAsDisplayFormat = false;
                            gridControl1.RepositoryItems.Add(txtEdit);
                            gridCol.ColumnEdit = txtEdit;
                        }
                        else
                        {
                            gridCol.ColumnEdit = null; // fallback default editor
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Empties every auto filter row cell inside one update, then snapshots the empty values so
        /// the next reload does not restore the old ones. The page is not reloaded here, so the
        /// data stays filtered until the next refresh.
        /// </summary>
        public void ClearSearchRow()
        {
            if (gridView1 == null) return;

            gridView1.BeginUpdate();
            foreach (GridColumn column in gridView1.Columns)
            {
                gridView1.SetRowCellValue(GridControl.AutoFilterRowHandle, column, null);
            }
            gridView1.EndUpdate();

            // Optional: also reset saved filter row values
            SaveFilterRowValues();
        }

        /// <summary>
        /// Display text for special columns. Password cells show one ● per character. Color cells
        /// show no text when the value parses as an HTML color, and the raw text otherwise. For
        /// values that parse as int, search-dialog columns and cascading columns show the mapped
        /// text when a map entry exists. Anything else keeps the default text.
        /// </summary>
        private void GridView1_CustomColumnDisplayText(object sender, CustomColumnDisplayTextEventArgs e)
        {
            if (e.Column == null) return;

            var schema = schemaDefinitionList.FirstOrDefault(s =>
                s.Alias == e.Column.FieldName || s.ColumnName == e.Column.FieldName);

            if (schema == null)
                return;

            if (schema.ColumnType == "Password" && e.Value != null)
            {
                e.DisplayText = new string('●', e.Value.ToString().Length);
            }
            else if (schema.ColumnType == "Color" && e.Value != null)
            {
                try
                {
                    var color = System.Drawing.ColorTranslator.FromHtml(e.Value.ToString());
                    e.DisplayText = ""; // Leave cell empty when color is valid
                }
                catch
                {
                    e.DisplayText = e.Value.ToString(); // fallback if invalid hex
                }
            }
            else
            {
                if (e.Value == null || !int.TryParse(e.Value.ToString(), out int key))
                    return;

                if (schema.UseSearchDialog)
                {
                    if (lookupDisplayMaps.TryGetValue(schema.Alias ?? schema.ColumnName, out var map))
                    {
                        if (map.TryGetValue(key, out string displayValue))
                            e.DisplayText = displayValue;
                    }
                }
                else if (!string.IsNullOrEmpty(schema.ParentColumn) && !string.IsNullOrEmpty(schema.ParentKeyField))
                {
                    if (cascadeDisplayMaps.TryGetValue(schema.Alias ?? schema.ColumnName, out var cascadeMap))
                    {
                        if (cascadeMap.TryGetValue(key, out string cascadeDisplay))
                            e.DisplayText = cascadeDisplay;
                    }
                }
            }
        }

        /// <summary>
        /// Splits a lookup Source at its last "order by", ignoring case, so a WHERE can go in
        /// between. "SELECT Id, Name FROM Towns ORDER BY Name" gives "SELECT Id, Name FROM Towns"
        /// and "ORDER BY Name". Because a WHERE is appended to the first part, a cascading Source
        /// must not already have one.
        /// </summary>
        private (string mainQuery, string orderByClause) SplitQuery(string query)
        {
            string lower = query.ToLower();
            int index = lower.LastIndexOf("order by");
            if (index >= 0)
            {
                string mainQuery = query.Substring(0, index).Trim();
                string orderByClause = query.Substring(index).Trim();
                return (mainQuery, orderByClause);
            }
            else
            {
                return (query, string.Empty);
            }
        }

        private string ParentValuePlaceholder()
        {
            return IsAccessConnection() ? "?" : "@parentValue";
        }

        /// <summary>
        /// Builds the child editor for one row after its parent changed. The child's Source gets
        /// WHERE ParentKeyField = parent value, passed as a parameter. The resulting lookup editor,
        /// showing only the display column, is stored in rowCellEditors under the row and field.
        /// Columns without ParentKeyField are skipped.
        /// </summary>
        private void UpdateChildLookup(ColumnSchema childSchema, int rowHandle, object parentValue)
        {
            if (string.IsNullOrEmpty(childSchema.ParentKeyField)) return;

            // Split source query
            var (mainQuery, orderByClause) = SplitQuery(childSchema.Source);

            // Insert WHERE into main part only
            string sql = $"{mainQuery} WHERE {childSchema.ParentKeyField} = {ParentValuePlaceholder()}";

            // Re-append ORDER BY at the end
            if (!string.IsNullOrEmpty(orderByClause))
                sql += " " + orderByClause;

            var lookupResult = LoadLookupFromSQL(sql, parentValue);
            if (lookupResult != null)
            {
                var dt = lookupResult.Item1;
                var valueMember = lookupResult.Item2;
                var displayMember = lookupResult.Item3;

                var lookup = new RepositoryItemLookUpEdit
                {
                    DataSource = dt,
                    DisplayMember = displayMember,
                    ValueMember = valueMember,
                    NullText = "[Select]",
                    TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.Standard,
                    SearchMode = DevExpress.XtraEditors.Controls.SearchMode.AutoComplete,
                    AutoSearchColumnIndex = 0,
                    BestFitMode = DevExpress.XtraEditors.Controls.BestFitMode.BestFitResizePopup,
                    ShowFooter = false,
                    ShowHeader = false
                };

                lookup.Columns.Clear();
                lookup.Columns.Add(new DevExpress.XtraEditors.Controls.LookUpColumnInfo(displayMember, 0));

                rowCellEditors[(rowHandle, childSchema.Alias ?? childSchema.ColumnName)] = lookup;
                //Register as a RepoItem
                gridControl1.RepositoryItems.Add(lookup);
            }
        }

        /// <summary>
        /// Parses id=name pairs separated by semicolons into an ID/Name table. Pairs without
        /// exactly one = or with a non-integer id are skipped, so "1=Open;2=Closed;x=Bad" gives two
        /// rows.
        /// </summary>
        private DataTable CreateLookupTable(string rawValues)
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("ID", typeof(int));
            dt.Columns.Add("Name", typeof(string));

            string[] pairs = rawValues.Split(';');
            foreach (var pair in pairs)
            {
                var parts = pair.Split('=');
                if (parts.Length == 2 && int.TryParse(parts[0], out int id))
                {
                    dt.Rows.Add(id, parts[1]);
                }
            }
            return dt;
        }

        private Tuple<DataTable, string, string> LoadLookupFromSQL(string sql, object parentValue = null)
        {
            DataTable dt = new DataTable();

            try
            {
                if (IsAccessConnection())
                {
                    using (OleDbConnection conn = new OleDbConnection(ConnectionString))
                    {
                        conn.Open();
                        using (OleDbDataAdapter da = new OleDbDataAdapter(sql, conn))
                        {
                            if (parentValue != null)
                                da.SelectCommand.Parameters.AddWithValue("@parentValue", parentValue);
                            da.Fill(dt);
                        }
                    }
                }
                else // SQL Server connection
                {
                    using (SqlConnection conn = new SqlConnection(ConnectionString))
                    {
                        conn.Open();
                        using (SqlDataAdapter da = new SqlDataAdapter(sql, conn))
                        {
                            if (parentValue != null)
                                da.SelectCommand.Parameters.AddWithValue("@parentValue", parentValue);
                            da.Fill(dt);
                        }
                    }
                }

                if (dt.Columns.Count < 2)
                {
                    MessageBox.Show("Lookup SQL must return at least two columns.");
                    return null;
                }

                string valueMember = dt.Columns[0].ColumnName;
                string displayMember = dt.Columns[1].ColumnName;

                return Tuple.Create(dt, valueMember, displayMember);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error loading lookup data:\n" + ex.Message, "Lookup Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return null;
            }
        }

        /// <summary>
        /// Copies each schema's NewRecordValue into a new row, addressed by Alias or ColumnName;
        /// null defaults are skipped. AddNewRow calls this directly, since its rows go into the
        /// DataTable rather than through a new-item row.
        /// </summary>
        private void gridView1_InitNewRow(object sender, InitNewRowEventArgs e)
        {
            var view = sender as DevExpress.XtraGrid.Views.Grid.GridView;
            foreach (var schema in schemaDefinitionList)
            {
                string fieldName = schema.Alias ?? schema.ColumnName;
                if (schema.NewRecordValue != null)
                {
                    view.SetRowCellValue(e.RowHandle, fieldName, schema.NewRecordValue);
                }
            }
        }

        /// <summary>
        /// Double-clicking an HTML cell opens the HTML editor dialog with the cell's value, and the
        /// result is written back only on OK.
        /// </summary>
        private void GridView1_DoubleClick(object sender, EventArgs e)
        {
            var view = sender as GridView;
            var hitInfo = view.CalcHitInfo(view.GridControl.PointToClient(Control.MousePosition));

            if (!hitInfo.InRowCell) return;

            var column = hitInfo.Column;
            int rowHandle = hitInfo.RowHandle;

            var schema = schemaDefinitionList.FirstOrDefault(s => s.Alias == column.FieldName || s.ColumnName == column.FieldName);
            if (schema != null && schema.ColumnType == "HTML")
            {
                string html = view.GetRowCellValue(rowHandle, column)?.ToString();

                using (var dlg = new DevExpressGridCRUD.HtmlEditForm(html))
                {
                    if (dlg.ShowDialog() == DialogResult.OK)
                    {
                        view.SetRowCellValue(rowHandle, column, dlg.HtmlContent);
                    }
                }
            }
        }

        /// <summary>
        /// Finishes editor setup once an editor is visible. In the auto filter row it hooks
        /// Enter/F3 reloading, hands search-dialog columns to the host through CellButtonClicked
        /// with the filter row's handle, and for Lookup columns limits the choices to the parent
        /// filter value and hooks live filtering. In data rows, search-dialog lookups go to the
        /// host and the editor closes. Cascading lookups reload their list for the row's parent
        /// value, lookups commit on close-up and open their dropdown, and Color cells open their
        /// popup with the current color.
        /// </summary>
        private void GridView1_ShownEditor(object sender, EventArgs e)
        {
            isColorColumnPendingEdit = false;
            var focusedColumn = gridView1.FocusedColumn;
            int focusedRowHandle = gridView1.FocusedRowHandle;
                       

                    var schema = schemaDefinitionList.FirstOrDefault(s => s.Alias == focusedColumn.FieldName || s.ColumnName == focusedColumn.FieldName);
                    if (schema == null) return;

                    var editor = gridView1.ActiveEditor;


                    if (focusedRowHandle == DevExpress.XtraGrid.GridControl.AutoFilterRowHandle)
                    {
                        // Attach Enter/F3 from search row
                        if (editor != null)
                        {
                            editor.KeyDown -= Editor_KeyDown;
                            editor.KeyDown += Editor_KeyDown;
                        }

                        // 🚫 Block Search Dialog in Filter Row
                        if (schema.UseSearchDialog)
                        {
                            CellButtonClicked?.Invoke(this, new CellButtonClickEventArgs(focusedRowHandle, focusedColumn.FieldName));

                            gridView1.CloseEditor();
                            gridView1.UpdateCurrentRow();
                            gridView1.ApplyColumnsFilter();
                            return;
                        }

                        // ✅ Simple lookup editor inside filter row
                        if (schema.ColumnType == "Lookup")
                        {
                            if (!string.IsNullOrEmpty(schema.ParentColumn) && !string.IsNullOrEmpty(schema.ParentKeyField))
                            {
                                // With no parent filter value the key becomes -1, so the child
                                // list is loaded for key -1 rather than for all rows.
                                var parentValue = gridView1.GetRowCellValue(DevExpress.XtraGrid.GridControl.AutoFilterRowHandle, gridView1.Columns[schema.ParentColumn]);
                                if (parentValue == DBNull.Value || parentValue == null)
                                    parentValue = -1;

                                // ✅ Build cascade filtered query
                                var (mainQuery, orderByClause) = SplitQuery(schema.Source); // helper function
                                string sql = $"{mainQuery} WHERE {schema.ParentKeyField} = {ParentValuePlaceholder()}";
                                if (!string.IsNullOrEmpty(orderByClause)) sql += " " + orderByClause;

                                var lookupResult = LoadLookupFromSQL(sql, parentValue);
                                if (lookupResult != null && editor is LookUpEdit lookup)
                                {
                                    var dt = lookupResult.Item1;
                                    string valueMember = lookupResult.Item2;
                                    string displayMember = lookupResult.Item3;

                                    lookup.Properties.DataSource = dt;
                                    lookup.Properties.ValueMember = valueMember;
                                    lookup.Properties.DisplayMember = displayMember;
                                }
                            }

                            // ✅ Attach live filtering
                            if (editor != null)
                            {
                                // Detaching first keeps an editor from carrying the handler twice.
                                editor.EditValueChanged -= FilterRow_EditValueChanged;
                                editor.EditValueChanged += FilterRow_EditValueChanged;
                            }

                            return; // ✅ Prevent falling into detail row lookup logic
                        }
                    }
                    Timer dropdownTimer = null;

                    if (schema.ColumnType == "Lookup")
                    {
                        // ✅ If lookup uses SearchDialog, trigger button click BEFORE inline handling
                        if (schema.UseSearchDialog)
                        {
                            // The host shows its search dialog, and the editor is closed right
                            // away so the button editor is not left open.
                            CellButtonClicked?.Invoke(this, new CellButtonClickEventArgs(focusedRowHandle, focusedColumn.FieldName));

                            gridView1.CloseEditor();
                            gridView1.UpdateCurrentRow();

                            return;
                        }


                        if (!string.IsNullOrEmpty(schema.ParentColumn) && !string.IsNullOrEmpty(schema.ParentKeyField))
                        {
                            var parentValue = gridView1.GetRowCellValue(focusedRowHandle, schema.ParentColumn);
                            // Here only DBNull maps to -1; in the filter row null does too.
                            if (parentValue == DBNull.Value)
                                parentValue = -1;

                        // Split the query
                        var (mainQuery, orderByClause) = SplitQuery(schema.Source);

                        // Insert WHERE into main part only
                        string sql = $"{mainQuery} WHERE {schema.ParentKeyField} = {ParentValuePlaceholder()}";

                        // Re-append ORDER BY at the end
                        if (!string.IsNullOrEmpty(orderByClause))
                            sql += " " + orderByClause;

                        var lookupResult = LoadLookupFromSQL(sql, parentValue);
                            if (lookupResult != null && editor is LookUpEdit lookup)
                            {
                                var dt = lookupResult.Item1;
                                string valueMember = lookupResult.Item2;
                                string displayMember = lookupResult.Item3;

                                lookup.Properties.DataSource = dt;
                                lookup.Properties.ValueMember = valueMember;
                                lookup.Properties.DisplayMember = displayMember;
                                lookup.CloseUp -= LookupEditor_CloseUp;
                                lookup.CloseUp += LookupEditor_CloseUp;
                            }
                        }
                        else
                        {
                            if (editor is LookUpEdit lookup)
                            {
                                lookup.CloseUp -= LookupEditor_CloseUp;
                                lookup.CloseUp += LookupEditor_CloseUp;
                            }
                        }
                    }
                    if (schema.ColumnType == "Password" && editor != null)
                    {
                        editor.KeyDown -= Editor_KeyDown;
                        editor.KeyDown += Editor_KeyDown;
                    }

                    if (schema.ColumnType == "Lookup" && editor is LookUpEdit)
                    {
                         // The dropdown opens 50 ms later from a one-shot timer that disposes
                         // itself, once the editor has finished showing.
                         dropdownTimer = new Timer { Interval = 50 };
                        dropdownTimer.Tick += (s2, e2) =>
                        {
                            dropdownTimer.Stop();
                            dropdownTimer.Dispose();
                            ((LookUpEdit)editor).ShowPopup();
                        };
                        dropdownTimer.Start();
                    }

                    if (schema.ColumnType == "Color" && editor is ColorEdit popupColorEdit)
                    {
                        // Grants the one popup that QueryPopUp allows, then opens it after 50 ms
                        // with the cell's current color, or white when the stored text cannot be
                        // parsed.
                        allowColorPopup = true;
                        Timer popupTimer = new Timer { Interval = 50 };
                        popupTimer.Tick += (s2, e2) =>
                        {
                            popupTimer.Stop();
                            popupTimer.Dispose();

                            // Set current value after initialization
                            if (focusedRowHandle >= 0 && focusedColumn != null)
                            {
                                string currentValue = gridView1.GetRowCellValue(focusedRowHandle, focusedColumn)?.ToString();
                                if (!string.IsNullOrWhiteSpace(currentValue))
                                {
                                    try
                                    {
                                        popupColorEdit.EditValue = System.Drawing.ColorTranslator.FromHtml(currentValue);
                                    }
                                    catch
                                    {
                                        popupColorEdit.EditValue = System.Drawing.Color.White;
                                    }
                                }
                            }

                            popupColorEdit.ShowPopup();
                        };
                        popupTimer.Start();
                    }
            
        }

        /// <summary>
        /// Raises CellButtonClicked for a search-dialog column in the auto filter row, passing the
        /// filter row's handle.
        /// </summary>
        private void FilterRowSearchDialog_Click(object sender, EventArgs e)
        {
            var focusedColumn = gridView1.FocusedColumn;
            if (focusedColumn == null) return;

            var schema = schemaDefinitionList.FirstOrDefault(s => s.Alias == focusedColumn.FieldName || s.ColumnName == focusedColumn.FieldName);
            if (schema == null || !schema.UseSearchDialog) return;

            // Call CellButtonClicked when button is clicked
            CellButtonClicked?.Invoke(this, new CellButtonClickEventArgs(DevExpress.XtraGrid.GridControl.AutoFilterRowHandle, focusedColumn.FieldName));
        }

        /// <summary>
        /// Same for a focused data row; a null column or a negative handle does nothing.
        /// </summary>
        private void DataRowSearchDialog_Click(object sender, EventArgs e)
        {
            var focusedColumn = gridView1.FocusedColumn;
            int focusedRowHandle = gridView1.FocusedRowHandle;
            if (focusedColumn == null || focusedRowHandle < 0) return;

            var schema = schemaDefinitionList.FirstOrDefault(s => s.Alias == focusedColumn.FieldName || s.ColumnName == focusedColumn.FieldName);
            if (schema == null || !schema.UseSearchDialog) return;

            // Call CellButtonClicked when button is clicked
            CellButtonClicked?.Invoke(this, new CellButtonClickEventArgs(focusedRowHandle, focusedColumn.FieldName));
        }

        private void SuppressTyping_KeyPress(object sender, KeyPressEventArgs e)
        {
            e.Handled = true; // Block manual typing
        }

        private int? LaunchSearchDialog(ColumnSchema schema)
        {
            return null;
        }

        /// <summary>
        /// Live filtering from the filter row. It posts the value and reapplies the filter, then
        /// clears the filter cells of Lookup children of the changed column and runs each child's
        /// query for the parent value, with null or DBNull as -1. The guard flag stops the cell
        /// writes from re-entering this handler, and finally clears it even on an early return.
        /// </summary>
        private void FilterRow_EditValueChanged(object sender, EventArgs e)
        {
            if (isHandlingFilterChange) return;

            try
            {
                isHandlingFilterChange = true;

                gridView1.PostEditor();
                gridView1.UpdateCurrentRow();
                gridView1.ApplyColumnsFilter();

                string parentColumn = gridView1.FocusedColumn?.FieldName;
                if (string.IsNullOrEmpty(parentColumn)) return;

                var childrenSchemas = schemaDefinitionList
                    .Where(s => s.ParentColumn == parentColumn && s.ColumnType == "Lookup")
                    .ToList();

                if (!childrenSchemas.Any()) return;

                foreach (var childSchema in childrenSchemas)
                {
                    var childCol = gridView1.Columns[childSchema.Alias ?? childSchema.ColumnName];
                    if (childCol != null)
                    {
                        gridView1.SetRowCellValue(DevExpress.XtraGrid.GridControl.AutoFilterRowHandle, childCol, null);

                        var parentValue = gridView1.GetRowCellValue(DevExpress.XtraGrid.GridControl.AutoFilterRowHandle, gridView1.Columns[parentColumn]);
                        if (parentValue == DBNull.Value)
                        {
                            parentValue = -1;
                        }

                        if (parentValue == null)
                        {
                            parentValue = -1;
                        }

                        // Split the query
                        var (mainQuery, orderByClause) = SplitQuery(childSchema.Source);

                        // Insert WHERE into main part only
                        string sql = $"{mainQuery} WHERE {childSchema.ParentKeyField} = {ParentValuePlaceholder()}";

                        // Re-append ORDER BY at the end
                        if (!string.IsNullOrEmpty(orderByClause))
                            sql += " " + orderByClause;

                        LoadLookupFromSQL(sql, parentValue);
                    }
                }

                gridView1.ApplyColumnsFilter();
            }
            finally
            {
                isHandlingFilterChange = false;
            }
        }


        /// <summary>
        /// Commits a picked lookup value after the popup has closed. When the value is null nothing
        /// is committed and the editor stays open.
        /// </summary>
        private void LookupEditor_CloseUp(object sender, DevExpress.XtraEditors.Controls.CloseUpEventArgs e)
        {
            var editor = sender as DevExpress.XtraEditors.LookUpEdit;
            if (editor != null)
            {
                if (editor.EditValue != null)
                {
                    gridControl1.BeginInvoke(new Action(() =>
                    {
                        gridView1.CloseEditor();
                        gridView1.UpdateCurrentRow();
                    }));
                }
            }
        }

        /// <summary>
        /// Commits the editor and the row as soon as the value changes.
        /// </summary>
        private void LookupEditor_EditValueChanged(object sender, EventArgs e)
        {
            gridView1.CloseEditor();
            gridView1.UpdateCurrentRow();
        }


        /// <summary>
        /// Raises CellButtonClicked for the focused cell.
        /// </summary>
        private void OnFilterRowButtonClick(object sender, ButtonPressedEventArgs e)
        {
            int rowHandle = gridView1.FocusedRowHandle;
            string colName = gridView1.FocusedColumn.FieldName;
            CellButtonClicked?.Invoke(this, new CellButtonClickEventArgs(rowHandle, colName));
        }

        /// <summary>
        /// Posts the editor value and repaints the filter row.
        /// </summary>
        private void FilterRowParentChanged(object sender, EventArgs e)
        {
            gridView1.PostEditor();
            gridView1.RefreshRow(GridControl.AutoFilterRowHandle);
        }

        /// <summary>
        /// Adds a blank row to the current page. A schema whose NewRecordValue converts to -1
        /// blocks the add, with a warning naming that column. Otherwise the open edit is committed,
        /// the row appended to the DataTable, the defaults applied, and the row focused. An editor
        /// then opens in the first editable column once pending messages are processed.
        /// </summary>
        private void AddNewRow()
        {
            if (dataTable == null) return;

            var missingKeySchema = schemaDefinitionList.FirstOrDefault(s =>
                s.NewRecordValue != null && Convert.ToInt32(s.NewRecordValue) == -1);

            if (missingKeySchema != null)
            {
                MessageBox.Show(
                    $"Cannot add new record because required field '{missingKeySchema.ColumnName}' is not set.",
                    "Invalid Master Key",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
                return;
            }

            gridView1.CloseEditor();
            gridView1.UpdateCurrentRow();

            DataRow newRow = dataTable.NewRow();
            dataTable.Rows.Add(newRow);
            // The refresh lets the grid see the added row before its handle is looked up.
            gridControl1.RefreshDataSource();

            // The new row is last in the table's view, which leaves out deleted rows. GetRowHandle
            // maps that data index to the grid handle, which can differ when the view has its own
            // order.
            int newRowHandle = gridView1.GetRowHandle(dataTable.DefaultView.Count - 1);
            gridView1_InitNewRow(gridView1, new InitNewRowEventArgs(newRowHandle));

            gridView1.FocusedRowHandle = newRowHandle;

            var firstEditableColumn = gridView1.VisibleColumns.FirstOrDefault(c => !c.OptionsColumn.ReadOnly);
            if (firstEditableColumn != null)
            {
                gridView1.FocusedColumn = firstEditableColumn;
                gridView1.MakeRowVisible(newRowHandle, true);

                gridControl1.BeginInvoke(new Action(() =>
                {
                    gridView1.ShowEditor();
                }));
            }


            HighlightNewRow(newRowHandle);
        }

        /// <summary>
        /// Deletes the focused data row from the DataTable. An existing row is marked Deleted and
        /// removed from the database on SaveData, while an unsaved added row disappears at once.
        /// The filter row and other negative handles are ignored.
        /// </summary>
        private void DeleteRow()
        {
            if (gridView1.FocusedRowHandle >= 0)
                gridView1.DeleteRow(gridView1.FocusedRowHandle);
        }

        /// <summary>
        /// Focuses the row and switches the view-wide focused row colors to steel blue with white
        /// text. These colors apply to whichever row has focus, not only this one.
        /// </summary>
        private void HighlightNewRow(int rowHandle)
        {
            gridView1.FocusedRowHandle = rowHandle;
            gridView1.Appearance.FocusedRow.BackColor = System.Drawing.Color.SteelBlue;
            gridView1.Appearance.FocusedRow.ForeColor = System.Drawing.Color.White;
        }

        /// <summary>
        /// True when the current page's DataTable holds any added, modified or deleted row; false
        /// when nothing is loaded.
        /// </summary>
        public bool HasPendingChanges()
        {
            return dataTable?.GetChanges() != null;
        }

        /// <summary>
        /// Discards every pending change on the page and repaints.
        /// </summary>
        public void RejectChanges()
        {
            dataTable?.RejectChanges();
            gridView1.Invalidate();
        }

        /// <summary>
        /// Shows a print preview of the grid as displayed, landscape on A4. Only the loaded page is
        /// printed, since the grid holds one page.
        /// </summary>
        private void PrintGrid()
        {
            try
            {
                using (var printingSystem = new DevExpress.XtraPrinting.PrintingSystem())
                {
                    var link = new DevExpress.XtraPrinting.PrintableComponentLink(printingSystem)
                    {
                        Component = gridControl1,
                        Landscape = true,
                        PaperKind = System.Drawing.Printing.PaperKind.A4
                    };

                    link.CreateDocument();
                    var printTool = new DevExpress.XtraPrinting.PrintTool(printingSystem);
                    printTool.ShowPreviewDialog();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error printing the grid:\n" + ex.Message, "Print Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Writes the page's changes back. Open edits are committed and every changed row
        /// validated; failures are highlighted, listed, and stop the save. Otherwise a command
        /// builder over SELECT * of baseQuery inserts, updates and deletes rows, and each new
        /// identity is written into its inserted row's key. The focused row is then reported again,
        /// RowCreated and RowDeleted fire per key, and the highlights clear. Any exception shows a
        /// message.
        /// </summary>
        public void SaveData()
        {

            if (dataTable == null) return;

            gridView1.CloseEditor();
            gridView1.UpdateCurrentRow();

            // === ✅ Validate Required and Custom Validation Fields ===
            validationErrorCells.Clear();

            if (!ValidateRequiredFields(out var invalidCells, out var errorMessages))
            {
                validationErrorCells = invalidCells;

                foreach (var cell in validationErrorCells)
                {
                    gridView1.InvalidateRowCell(cell.RowHandle, cell.Column);
                }

                MessageBox.Show(string.Join(Environment.NewLine, errorMessages), "Validation Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // === ✅ If no validation errors → proceed with Save ===
            try
            {
                var insertedIds = new List<int>();
                var deletedIds = new List<int>();
                string idColumn = schemaDefinitionList.First().ColumnName;
                // The key column is made writable so the identity returned by the database can be
                // stored in inserted rows.
                dataTable.Columns[idColumn].ReadOnly = false;

                if (IsAccessConnection())
                {
                    using (OleDbConnection conn = new OleDbConnection(ConnectionString))
                    {
                        conn.Open();

                        // The command builder derives its commands from this SELECT's schema, so
                        // baseQuery must include the table's key for updates and deletes to be
                        // generated.
                        using (OleDbDataAdapter ad = new OleDbDataAdapter($"SELECT * FROM ({baseQuery})", conn))
                        {
                            OleDbCommandBuilder cb = new OleDbCommandBuilder(ad);
                            ad.InsertCommand = cb.GetInsertCommand();
                            // The insert itself reads nothing back; RowUpdated fetches the
                            // identity instead.
                            ad.InsertCommand.UpdatedRowSource = UpdateRowSource.None;

                            ad.RowUpdated += (s, ev) =>
                            {
                                if (ev.Status != UpdateStatus.Continue)
                                    return;

                                if (ev.StatementType == StatementType.Insert)
                                {
                                    // @@IDENTITY is read on the same open connection right after
                                    // each insert and written into the key column, and the row is
                                    // accepted so it counts as unchanged.
                                    using (var cmd = new OleDbCommand("SELECT @@IDENTITY", (OleDbConnection)ev.Command.Connection))
                                    {
                                        object result = cmd.ExecuteScalar();
                                        if (result != null && result != DBNull.Value && int.TryParse(result.ToString(), out int id))
                                        {
                                            ev.Row[idColumn] = id;
                                            ev.Row.AcceptChanges();
                                            insertedIds.Add(id);
                                        }
                                        else
                                        {
                                            MessageBox.Show("⚠️ Could not retrieve identity value for Access insert.");
                                        }
                                    }
                                }
                                else if (ev.StatementType == StatementType.Delete)
                                {
                                    // A deleted row's values can be read only through its Original
                                    // version.
                                    var originalValue = ev.Row[idColumn, DataRowVersion.Original];
                                    if (originalValue != null && int.TryParse(originalValue.ToString(), out int id))
                                        deletedIds.Add(id);
                                }
                            };

                            ad.Update(dataTable);
                        }
                    }
                }
                else
                {
                    using (SqlConnection conn = new SqlConnection(ConnectionString))
                    {
                        conn.Open();
                        using (SqlDataAdapter ad = new SqlDataAdapter($"SELECT * FROM ({baseQuery}) AS Editable", conn))
                        {
                            SqlCommandBuilder cb = new SqlCommandBuilder(ad);

                            var insertCmd = cb.GetInsertCommand().Clone();
                            // The batch returns the new key under the key column's name, and
                            // FirstReturnedRecord copies it into the row.
                            insertCmd.CommandText += $"; SELECT CAST(SCOPE_IDENTITY() AS INT) AS {idColumn}";
                            insertCmd.UpdatedRowSource = UpdateRowSource.FirstReturnedRecord;

                            ad.InsertCommand = insertCmd;
                            // Rows are accepted together after Update rather than one by one
                            // during it.
                            ad.AcceptChangesDuringUpdate = false;
                            ad.MissingSchemaAction = MissingSchemaAction.AddWithKey;

                            ad.RowUpdated += (s, ev) =>
                            {
                                if (ev.Status != UpdateStatus.Continue)
                                    return;

                                if (ev.StatementType == StatementType.Insert)
                                {
                                    if (ev.Row[idColumn] != DBNull.Value && int.TryParse(ev.Row[idColumn].ToString(), out int id))
                                    {
                                        insertedIds.Add(id);
                                    }
                                }
                                else if (ev.StatementType == StatementType.Delete)
                                {
                                    var originalValue = ev.Row[idColumn, DataRowVersion.Original];
                                    if (originalValue != null && int.TryParse(originalValue.ToString(), out int id))
                                        deletedIds.Add(id);
                                }
                            };

                            ad.Update(dataTable);
                            dataTable.AcceptChanges();
                        }
                    }
                }

                // Forgetting the last reported handle and restarting the timer makes the focused
                // row report again, now with its saved key.
                if (gridView1.FocusedRowHandle >= 0)
                {
                    previousRowHandle = int.MinValue;
                    if (blnFireRowChange)
                        rowChangeTimer.Start();
                }

                // ✅ Fire RowCreated
                foreach (var id in insertedIds)
                {
                    // Events are raised on thread-pool threads, so handlers that touch controls
                    // must marshal back to the UI thread.
                    Task.Run(() => this.RowCreated?.Invoke(this, id));
                }
                // ✅ Fire RowDeleted
                foreach (var id in deletedIds)
                {
                    Task.Run(() => this.RowDeleted?.Invoke(this, id));
                }
                validationErrorCells.Clear(); // 🧹 Clear red highlights after save
                gridView1.Invalidate();        // 🔄 Refresh cell appearance

                MessageBox.Show("Changes saved!", "", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Save error: " + ex.Message);
            }
        }

        /// <summary>
        /// Changes a Lookup column's query and reloads its list at once. The schema is found by
        /// ColumnName ignoring case, while Requery matches Alias or ColumnName exactly, so pass the
        /// column name as written in AddColumn.
        /// </summary>
        public void SetColumnSource(string columnName, string newSource)
        {
            var schema = schemaDefinitionList
                .FirstOrDefault(s => s.ColumnName.Equals(columnName, StringComparison.OrdinalIgnoreCase));

            if (schema != null && schema.ColumnType == "Lookup")
            {
                schema.Source = newSource;
                Requery(columnName); // Refresh lookup
            }
        }

        /// <summary>
        /// Raised after debounced focus changes and by the load paths, with the row handle, the
        /// first schema column's value (or -1) and the previous handle.
        /// </summary>
        public event EventHandler<RowChangedEventArgs> AfterRowChange;

        /// <summary>
        /// Focuses and selects the row when the handle is valid for the view; otherwise nothing
        /// changes.
        /// </summary>
        public void SelectRow(int rowHandle)
        {
            if (gridView1.IsValidRowHandle(rowHandle))
            {
                gridView1.FocusedRowHandle = rowHandle;
                gridView1.SelectRow(rowHandle);
            }
        }

        /// <summary>
        /// Exports the shown page to .xlsx. Unsaved changes are settled first through
        /// PromptToSaveChanges. Password cells are overwritten with ● characters for the export,
        /// and their values are written back afterwards.
        /// </summary>
        private void ExportExcel()
        {
            gridView1.CloseEditor();
            gridView1.UpdateCurrentRow();

            // Check unsaved changes
            if (!PromptToSaveChanges()) return;

            using (SaveFileDialog saveFileDialog = new SaveFileDialog())
            {
                saveFileDialog.Filter = "Excel Files|*.xlsx";

                if (saveFileDialog.ShowDialog() == DialogResult.OK)
                {
                    Dictionary<(int, string), object> originalValues = new Dictionary<(int, string), object>();

                    foreach (var schema in schemaDefinitionList)
                    {
                        if (schema.ColumnType == "Password")
                        {
                            var col = gridView1.Columns.ColumnByFieldName(schema.Alias ?? schema.ColumnName);
                            if (col == null)
                            {
                                continue;
                            }

                            // Only rows the view shows are masked, the same rows the export
                            // writes.
                            for (int i = 0; i < gridView1.RowCount; i++)
                            {
                                object value = gridView1.GetRowCellValue(i, col);
                                if (value != null)
                                {
                                    originalValues[(i, col.FieldName)] = value;
                                    string masked = new string('●', value.ToString().Length);
                                    gridView1.SetRowCellValue(i, col, masked);
                                }
                            }
                        }
                    }

                    var options = new DevExpress.XtraPrinting.XlsxExportOptions();
                    try
                    {
                        gridView1.ExportToXlsx(saveFileDialog.FileName, options);
                    }
                    finally
                    {
                        // The originals come back even when the export fails.
                        foreach (var item in originalValues)
                        {
                            gridView1.SetRowCellValue(item.Key.Item1, item.Key.Item2, item.Value);
                        }
                    }

                    MessageBox.Show("Exported to Excel!", "Export", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
        }

        /// <summary>
        /// Shared unsaved-changes prompt for the exports. Yes continues after SaveData returns, No
        /// discards the changes and highlights and continues, and Cancel stops. With no pending
        /// changes it continues without a prompt.
        /// </summary>
        private bool PromptToSaveChanges()
        {
            if (dataTable != null && dataTable.GetChanges() != null)
            {
                var result = MessageBox.Show("You have unsaved changes. Save before exporting?", "Unsaved Changes", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
                if (result == DialogResult.Yes)
                {
                    SaveData(); // Save
                    return true; // Continue export
                }
                else if (result == DialogResult.No)
                {
                    dataTable.RejectChanges(); // Discard
                    validationErrorCells.Clear();
                    gridView1.Invalidate();
                    return true; // Continue export
                }
                else
                {
                    return false; // Cancel export
                }
            }
            return true; // No changes → Continue export
        }

        /// <summary>
        /// PDF counterpart of ExportExcel, with the same prompt and Password masking.
        /// </summary>
        private void ExportPdf()
        {

            gridView1.CloseEditor();
            gridView1.UpdateCurrentRow();

            // Check unsaved changes
            if (!PromptToSaveChanges()) return;
            using (SaveFileDialog saveFileDialog = new SaveFileDialog())
            {
                saveFileDialog.Filter = "PDF Files|*.pdf";

                if (saveFileDialog.ShowDialog() == DialogResult.OK)
                {
                    Dictionary<(int, string), object> originalValues = new Dictionary<(int, string), object>();

                    foreach (var schema in schemaDefinitionList)
                    {
                        if (schema.ColumnType == "Password")
                        {
                            var col = gridView1.Columns.ColumnByFieldName(schema.Alias ?? schema.ColumnName);
                            if (col == null)
                            {
                                continue;
                            }

                            for (int i = 0; i < gridView1.RowCount; i++)
                            {
                                object value = gridView1.GetRowCellValue(i, col);
                                if (value != null)
                                {
                                    originalValues[(i, col.FieldName)] = value;
                                    string masked = new string('●', value.ToString().Length);
                                    gridView1.SetRowCellValue(i, col, masked);
                                }
                            }
                        }
                    }

                    var options = new DevExpress.XtraPrinting.PdfExportOptions();
                    try
                    {
                        gridView1.ExportToPdf(saveFileDialog.FileName, options);
                    }
                    finally
                    {
                        // The originals come back even when the export fails.
                        foreach (var item in originalValues)
                        {
                            gridView1.SetRowCellValue(item.Key.Item1, item.Key.Item2, item.Value);
                        }
                    }

                    MessageBox.Show("Exported to PDF!", "Export", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
        }

        /// <summary>
        /// Opens the preferences dialog with this control. On OK the chosen font size, name and
        /// skin are written to the users row, then read back and applied, so the stored row is what
        /// takes effect.
        /// </summary>
        private void Preferences()
        {
            using (var prefForm = new PreferencesForm(this))
            {
                var result = prefForm.ShowDialog();

                if (result == DialogResult.OK)
                {
                    int fontSize = prefForm.NewFontSize;
                    string fontName = prefForm.NewFontName;
                    string skin = prefForm.NewSkin;

                    SavePreferencesToDatabase(fontSize, fontName, skin);

                    ApplyUserPreferences(loginUserId);
                }
            }
        }

        /// <summary>
        /// Pushes one font into the view's appearances and into every repository item, including
        /// the dropdowns of lookup and combo editors. It then refreshes the layout and resizes the
        /// freeze line to the new header height.
        /// </summary>
        public void ApplyFontAndSkinToEditors(Font font, string skinName)
        {
            // Set default fonts for ALL base areas
            gridView1.Appearance.Row.Font = font;
            gridView1.Appearance.HeaderPanel.Font = font;
            gridView1.Appearance.FocusedRow.Font = font;
            gridView1.Appearance.FocusedCell.Font = font;
            gridView1.Appearance.GroupRow.Font = font;
            gridView1.Appearance.FooterPanel.Font = font;

            foreach (RepositoryItem repo in gridControl1.RepositoryItems)
            {
                if (repo == null) continue;

                repo.Appearance.Font = font;

                if (repo is RepositoryItemLookUpEdit lookupEditor)
                {
                    lookupEditor.Appearance.Font = font;
                    lookupEditor.AppearanceDropDown.Font = font;
                }

                if (repo is RepositoryItemComboBox comboEditor)
                {
                    comboEditor.Appearance.Font = font;
                    comboEditor.AppearanceDropDown.Font = font;
                }

                if (repo is RepositoryItemButtonEdit buttonEditor)
                {
                    buttonEditor.Appearance.Font = font;
                }
            }

            // Optional: Apply to the grid itself
            gridControl1.Font = font;

            // Refresh grid
            gridControl1.Refresh();
            gridView1.LayoutChanged();

            // Optional: ensure FreezeLine adapts to new header size
            if (freezeLine != null)
            {
                int newHeight = gridView1.Appearance.HeaderPanel.Font.Height + 5;
                freezeLine.Height = newHeight;
                PositionFreezeLine();
            }
        }

        /// <summary>
        /// Stores font and skin for LoginUserId. OLE DB binds ? parameters by position, so both
        /// branches add the four parameters in the same order as the placeholders. A null name or
        /// skin is stored as NULL.
        /// </summary>
        private void SavePreferencesToDatabase(int fontSize, string fontName, string skin)
        {
            string query = IsAccessConnection()
                ? "UPDATE users SET u_font = ?, u_font_name = ?, u_skin = ? WHERE u_id = ?"
                : "UPDATE users SET u_font = @fontSize, u_font_name = @fontName, u_skin = @skin WHERE u_id = @userId";

            try
            {
                if (IsAccessConnection())
                {
                    using (OleDbConnection conn = new OleDbConnection(ConnectionString))
                    {
                        conn.Open();
                        using (OleDbCommand cmd = new OleDbCommand(query, conn))
                        {
                            cmd.Parameters.AddWithValue("@fontSize", fontSize);
                            cmd.Parameters.AddWithValue("@fontName", (object)fontName ?? DBNull.Value);
                            cmd.Parameters.AddWithValue("@skin", (object)skin ?? DBNull.Value);
                            cmd.Parameters.AddWithValue("@userId", LoginUserId);
                            cmd.ExecuteNonQuery();
                        }
                    }
                }
                else
                {
                    using (SqlConnection conn = new SqlConnection(ConnectionString))
                    {
                        conn.Open();
                        using (SqlCommand cmd = new SqlCommand(query, conn))
                        {
                            cmd.Parameters.AddWithValue("@fontSize", fontSize);
                            cmd.Parameters.AddWithValue("@fontName", (object)fontName ?? DBNull.Value);
                            cmd.Parameters.AddWithValue("@skin", (object)skin ?? DBNull.Value);
                            cmd.Parameters.AddWithValue("@userId", LoginUserId);
                            cmd.ExecuteNonQuery();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Failed to save preferences:\n" + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Applies one font to rows, headers and the focused row, and sets the application-wide
        /// skin.
        /// </summary>
        private void ApplyPreferences(int fontSize, string fontName, string skin)
        {
            this.Font = new Font(fontName, fontSize);
            gridView1.Appearance.Row.Font = this.Font;
            gridView1.Appearance.HeaderPanel.Font = this.Font;
            gridView1.Appearance.FocusedRow.Font = this.Font;

            DevExpress.LookAndFeel.UserLookAndFeel.Default.SetSkinStyle(skin);
        }

        /// <summary>
        /// Exports straight to PDF, without the unsaved-changes prompt or Password masking that
        /// ExportPdf uses.
        /// </summary>
        private void BtnExportPDF_Click(object sender, EventArgs e)
        {
            using (SaveFileDialog saveFileDialog = new SaveFileDialog())
            {
                saveFileDialog.Filter = "PDF Files|*.pdf";
                if (saveFileDialog.ShowDialog() == DialogResult.OK)
                {
                    gridView1.ExportToPdf(saveFileDialog.FileName);
                    MessageBox.Show("Exported to PDF!", "Export", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
        }

        /// <summary>
        /// Returns -1 when the view does not exist.
        /// </summary>
        public int FocusedRowHandle => gridView1?.FocusedRowHandle ?? -1;

        /// <summary>
        /// The first schema entry's ColumnName, or null when there are no columns; Access paging
        /// uses it as the tie-breaker in ORDER BY.
        /// </summary>
        public string PrimaryKeyFieldName
        {
            get
            {
                return schemaDefinitionList.FirstOrDefault()?.ColumnName;
            }
        }

        /// <summary>
        /// Reads a cell by row handle and field name; returns null when the view does not exist.
        /// </summary>
        public object GetCellValue(int rowHandle, string fieldName)
        {
            return gridView1?.GetRowCellValue(rowHandle, fieldName);
        }

        // ✅ Event to notify host app when a created row is saved
        public event EventHandler<int> RowCreated;

        // ✅ Event to notify host app when a deleted row is saved
        public event EventHandler<int> RowDeleted;

        // ✅ Event to notify host app when Cell Button is Clicked
        public event EventHandler<CellButtonClickEventArgs> CellButtonClicked;

        /// <summary>
        /// Payload of AfterEdit: the row handle, the field name, and the value after the editor
        /// closed.
        /// </summary>
        public class CellEditedEventArgs : EventArgs
        {
            public int RowHandle { get; }
            public string ColumnFieldName { get; }
            public object Value { get; }

            public CellEditedEventArgs(int rowHandle, string columnFieldName, object value)
            {
                RowHandle = rowHandle;
                ColumnFieldName = columnFieldName;
                Value = value;
            }
        }

        /// <summary>
        /// Payload of CellButtonClicked; RowHandle is the auto filter row's handle when the click
        /// came from the filter row.
        /// </summary>
        public class CellButtonClickEventArgs : EventArgs
        {
            public int RowHandle { get; }
            public string ColumnFieldName { get; }

            public CellButtonClickEventArgs(int rowHandle, string columnFieldName)
            {
                RowHandle = rowHandle;
                ColumnFieldName = columnFieldName;
            }
        }

        /// <summary>
        /// Payload of AfterRowChange. After loads PreviousRowHandle is -1. From the timer it is the
        /// last reported handle, which is int.MinValue before the first report and after a save.
        /// </summary>
        public class RowChangedEventArgs : EventArgs
        {
            public int RowHandle { get; }
            public object KeyValue { get; }
            public int PreviousRowHandle { get; }

            public RowChangedEventArgs(int rowHandle, object keyValue,int previousRowHandle = -1)
            {
                RowHandle = rowHandle;
                KeyValue = keyValue;
                PreviousRowHandle = previousRowHandle;
            }
        }
    }
}
