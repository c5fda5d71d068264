using System.Windows.Forms;


namespace DevExpressGridCRUD
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// One row of the user-defined schema, matched to a grid column by Alias or ColumnName.
        /// </summary>
        public class ColumnSchema
        {
            public string ColumnName { get; set; }
            public string Alias { get; set; }
            public string ColumnType { get; set; } // "Text", "HTML", "Number", "Money", "ComboBox", "Lookup"
            /// <summary>
            /// For ComboBox this holds "id=name;..." pairs. For Lookup it holds SQL that returns
            /// value and display columns.
            /// </summary>
            public string Source { get; set; }     // Used for ComboBox/Lookup
            public bool ReadOnly { get; set; } = false;
            public string Format { get; set; } = string.Empty; // e.g. "c2", "n2", "d"
            public string Mask { get; set; } = string.Empty;   // e.g. "(999) 000-0000", "n0"
            public bool Visible { get; set; } = true;          // Default is visible
            /// <summary>
            /// When not null, this is put into new rows through InitNewRow.
            /// </summary>
            public object NewRecordValue { get; set; }
            /// <summary>
            /// For a cascaded lookup: the column whose value filters this list, and the field of
            /// this list's SQL that holds the parent key.
            /// </summary>
            public string ParentColumn { get; set; }
            public string ParentKeyField { get; set; }
            public bool UseSearchDialog { get; set; }
            public string Caption { get; set; }
            public bool AllowNullValue { get; set; } = true;
            public System.Func<string, bool> CustomValidator { get; set; }
            public string ValidationMessage { get; set; }
            public string ValueMember { get; set; }
            public string DisplayMember { get; set; }

        }
    }
}
