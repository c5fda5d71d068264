// Stand-in for the DevExpress grid columns (GridColumn, its collection, options and sort info), written from
// what src/ uses. A column reads its cells through FieldName, so renaming a column rebinds it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Utils;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;

namespace DevExpress.XtraGrid.Columns
{
    public enum FixedStyle { None, Left }

    public class OptionsColumn
    {
        public bool ReadOnly { get; set; }
        public bool AllowEdit { get; set; } = true;
        public bool AllowFocus { get; set; } = true;
        public bool ShowInCustomizationForm { get; set; } = true;
    }

    public class GridColumn
    {
        private string fieldName = "";
        private string caption;
        private int width = 75;
        private FixedStyle fixedStyle;
        private RepositoryItem columnEdit;

        public GridColumn()
        {
            AppearanceCell.Changed += (s, e) => View?.Invalidate();
            AppearanceHeader.Changed += (s, e) => View?.Invalidate();
        }

        /// <summary>The view that owns this column, null while it belongs to none.</summary>
        internal GridView View { get; set; }

        public string FieldName
        {
            get => fieldName;
            set { fieldName = value ?? ""; View?.OnColumnChanged(false); }
        }

        public string Caption
        {
            get => caption ?? "";
            set { caption = value; View?.OnColumnChanged(false); }
        }

        internal string GetCaption() => string.IsNullOrEmpty(caption) ? fieldName : caption;

        public bool Visible
        {
            get => VisibleIndex >= 0;
            set { if (value != Visible) View?.SetVisibleIndex(this, value ? int.MaxValue : -1); }
        }

        /// <summary>The position among the visible columns, -1 when hidden; setting it moves or hides the column.</summary>
        public int VisibleIndex
        {
            get => View?.VisibleIndexOf(this) ?? -1;
            set => View?.SetVisibleIndex(this, value);
        }

        public int Width
        {
            get => width;
            set { width = Math.Max(10, value); View?.OnColumnChanged(false); }
        }

        internal void SetWidthFromGrid(int value) => width = value;

        /// <summary>Left: the column stays at the left while the view scrolls.</summary>
        public FixedStyle Fixed
        {
            get => fixedStyle;
            set { if (fixedStyle != value) { fixedStyle = value; View?.OnColumnChanged(true); } }
        }

        /// <summary>The editor that shows and edits the column's cells; null takes a default for the data type.</summary>
        public RepositoryItem ColumnEdit
        {
            get => columnEdit;
            set { columnEdit = value; View?.Invalidate(); }
        }

        public OptionsColumn OptionsColumn { get; } = new OptionsColumn();
        public FormatInfo DisplayFormat { get; } = new FormatInfo();
        public ColumnFilterMode FilterMode { get; set; } = ColumnFilterMode.DisplayText;
        public ShowButtonModeEnum ShowButtonMode { get; set; }
        public AppearanceObject AppearanceCell { get; } = new AppearanceObject();
        public AppearanceObject AppearanceHeader { get; } = new AppearanceObject();

        /// <summary>The type of the values in the column's cells, object when unknown.</summary>
        internal Type ColumnType => View?.GetFieldType(fieldName) ?? typeof(object);

        public override string ToString() => GetCaption();
    }

    public class GridColumnCollection : IEnumerable<GridColumn>
    {
        private readonly List<GridColumn> items = new List<GridColumn>();
        private readonly GridView view;

        internal GridColumnCollection(GridView view) { this.view = view; }

        internal int Count => items.Count;

        /// <summary>The column bound to the field, or null when there is none.</summary>
        public GridColumn this[string fieldName] => ColumnByFieldName(fieldName);

        public GridColumn ColumnByFieldName(string fieldName)
        {
            if (fieldName == null) return null;
            return items.FirstOrDefault(c => c.FieldName == fieldName)
                ?? items.FirstOrDefault(c => string.Equals(c.FieldName, fieldName, StringComparison.OrdinalIgnoreCase));
        }

        public GridColumn AddVisible(string fieldName, string caption)
        {
            var column = new GridColumn { FieldName = fieldName, Caption = caption };
            Add(column);
            column.Visible = true;
            return column;
        }

        /// <summary>Adds the column hidden, as a column added without a visible index is.</summary>
        internal void Add(GridColumn column)
        {
            if (column == null || items.Contains(column)) return;
            items.Add(column);
            column.View = view;
            view.OnColumnChanged(true);
        }

        public void Clear()
        {
            foreach (var column in items) column.View = null;
            items.Clear();
            view.OnColumnsCleared();
        }

        public IEnumerator<GridColumn> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
    }

    public class GridColumnSortInfo
    {
        public GridColumnSortInfo(GridColumn column, DevExpress.Data.ColumnSortOrder sortOrder)
        {
            Column = column;
            SortOrder = sortOrder;
        }

        public GridColumn Column { get; }
        public DevExpress.Data.ColumnSortOrder SortOrder { get; }
    }

    /// <summary>The view's sort list. The grid never sorts by itself (src/ sorts in SQL), so it stays empty.</summary>
    public class GridColumnSortInfoCollection : IEnumerable<GridColumnSortInfo>
    {
        private readonly List<GridColumnSortInfo> items = new List<GridColumnSortInfo>();
        public int Count => items.Count;
        public IEnumerator<GridColumnSortInfo> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
    }
}
