/*
 * Borderless dialog that shows a fixed lookup table in an UltimateGridControl and returns the
 * integer primary key of the row the user picks. Provider must be set before LoadMasterGrid, which
 * reads it to build the connection, configures the grid and fills it. Select reads the focused
 * row's key into SelectedId and hides the form with DialogResult.OK, and Cancel hides it with
 * DialogResult.Cancel. Hiding rather than closing keeps the instance alive, so SelectedId can
 * still be read afterwards.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace UltimateGridControl
{
    public class LookUpEditForm : Form
    {
        // UI Components
        private UltimateGridControl lookupGrid;
        private Button btnSelect;
        private Button btnCancel;

        // Public Properties
        public int SelectedId { get; private set; } = -1;
        /// <summary>
        /// Only the exact text "MS SQL Server" selects SQL Server in LoadMasterGrid. Any other
        /// value, including null, selects the Access file.
        /// </summary>
        public string Provider { get; set; }

        private System.ComponentModel.IContainer components = null;

        public LookUpEditForm()
        {
            InitializeComponent();
            // Runs after InitializeComponent, so its 800 by 600 Size replaces the 800 by 450
            // client size set there.
            this.InitializeUI();
            
        }

        private void InitializeUI()
        {
            // Window Settings
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterParent;
            Size = new System.Drawing.Size(800, 600);
            BackColor = System.Drawing.Color.White;

            // LookUp Grid
            lookupGrid = new UltimateGridControl
            {
                Dock = DockStyle.Fill
            };
            // The grid is added before the bottom panel. WinForms docks controls from the end of
            // the collection first, so the panel takes its 50 pixels at the bottom and the Fill
            // grid gets the rest instead of lying under it.
            Controls.Add(lookupGrid);

            // Buttons Panel
            var buttonPanel = new Panel
            {
                Dock = DockStyle.Bottom,
                Height = 50
            };

            btnSelect = new Button
            {
                Text = "Select",
                Width = 100,
                Height = 30,
                Left = 10,
                Top = 10
            };
            btnSelect.Click += BtnSelect_Click;

            btnCancel = new Button
            {
                Text = "Cancel",
                Width = 100,
                Height = 30,
                Left = 120,
                Top = 10
            };
            btnCancel.Click += BtnCancel_Click;

            buttonPanel.Controls.Add(btnSelect);
            buttonPanel.Controls.Add(btnCancel);
            Controls.Add(buttonPanel);
        }

        private void BtnSelect_Click(object sender, EventArgs e)
        {
            var focusedRowHandle = lookupGrid.FocusedRowHandle;
            // Negative handles, such as no focused row or a group row, fall through to the warning
            // and leave SelectedId unchanged.
            if (focusedRowHandle >= 0)
            {
                string primaryKeyFieldName = lookupGrid.PrimaryKeyFieldName; // Get the primary key field dynamically
                object primaryKeyValue = lookupGrid.GetCellValue(focusedRowHandle, primaryKeyFieldName); // Retrieve the primary key value dynamically

                // The key is parsed from its text, so a value of 42 gives SelectedId 42, while a
                // null or non-integer key shows the warning.
                if (primaryKeyValue != null && int.TryParse(primaryKeyValue.ToString(), out int selectedId))
                {
                    SelectedId = selectedId; // Store the selected ID
                    DialogResult = DialogResult.OK; // Indicate dialog result
                    Hide(); // Hide the dialog
                    return;
                }
            }

            MessageBox.Show("Invalid selection. Please select a valid item.", "Invalid", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        private void BtnCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Hide();
        }

        public async Task LoadMasterGrid()
        {
            var prov = Provider;
            var masterOrderBy = "pos_name";
            var masterTable = "poolstatus";
            var masterWhere = "where  pos_id>0";
            string connectionString;

            try
            {
                if (prov == "MS SQL Server")
                {
                    connectionString = "Server=203.0.113.10;Database=zalvevex;User Id=sa;Password=YOUR_PASSWORD;";
                }
                else
                {
                    // The Access file is expected in the application's base directory, next to the
                    // executable.
                    var accessFilePath = System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "zalvevex.mdb");
                    connectionString = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + accessFilePath + ";";
                }

                // The grid is cleared and fully configured, including its three columns, before
                // ConnectAndLoadAsync runs.
                lookupGrid.ClearGrid();
                lookupGrid.ConnectionString = connectionString;
                lookupGrid.TableName = masterTable;
                lookupGrid.StrWhereClause = masterWhere;
                lookupGrid.blnAllowSearch = true;
                lookupGrid.blnAllowDelete = true;
                lookupGrid.blnAllowEdit = true;
                lookupGrid.LoginUserId = 1;
                
                lookupGrid.AddColumn("pos_id", "pos_id", "Number", null, true, true, "", "", null, null, null, false, "Id", true, null, null);
                lookupGrid.AddColumn("pos_name", "pos_name", "Text", null, true, false, "", "", null, null, null, false, "Κατάσταση", true, null, null);
                lookupGrid.AddColumn("pos_show_positive", "pos_show_positive", "Bit", null, true, false, "", "", null, null, null, false, "Να χρησιμοποιείται ως Θετικό", true, null, null);


                // Load data and wait for completion
                await lookupGrid.ConnectAndLoadAsync(connectionString, masterTable, masterOrderBy);

                // Ensure the first row is selected after data load
                if (lookupGrid.GridView.RowCount > 0)
                {
                    // With no rows this block is skipped and no row is focused here.
                    lookupGrid.GridView.FocusedRowHandle = 0; // Set focus to the first row
                    lookupGrid.GridView.ClearSelection(); // Clear any existing selection
                    lookupGrid.GridView.SelectRow(0); // Select the first row
                    lookupGrid.GridView.MakeRowVisible(0, true); // Scroll to make the first row visible
                }
            }
            catch (Exception ex)
            {
                // Every exception is caught and shown, so an awaiting caller sees the task
                // complete normally, possibly with an empty grid.
                MessageBox.Show("Error loading data: " + ex.Message);
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Disposes the designer container only on explicit disposal. The grid and buttons are
            // released as child controls by base.Dispose.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(800, 450);
            this.Text = "LookUpEditForm";
        }
    }
}
