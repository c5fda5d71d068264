// Stand-in for the DevExpress GridView: rows, columns, values, focus, filter row and layout over the
// GridControl's DataGridView, written from what src/ uses. Painting, mouse and keys are in GridView.Paint.cs,
// in-place editing in GridView.Edit.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Data.Filtering;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;

namespace DevExpress.XtraGrid.Views.Grid
{
    /// <summary>
    /// A table view. Row handles 0..RowCount-1 are the data source's rows in order (deleted rows left out);
    /// GridControl.AutoFilterRowHandle and GridControl.NewItemRowHandle are the filter row and the new-item row.
    /// </summary>
    public partial class GridView
    {
        /// <summary>
        /// Builds row handles from the indexes of the data source's rows that pass the filter row.
        /// RefreshData and SyncGrid fill the DataGridView with only the fixed rows and the
        /// scrolling rows that fit. Scrolling sideways works by hiding the non-fixed columns before
        /// leftColumn. SyncGrid does nothing while BeginUpdate is pending.
        /// </summary>
        private GridControl gridControl;
        private IList list;
        private PropertyDescriptorCollection props;
        private List<int> rowIndexes = new List<int>();
        private readonly List<GridColumn> visibleOrder = new List<GridColumn>();
        private List<GridColumn> shownColumns = new List<GridColumn>();
        private readonly Dictionary<GridColumn, object> filterValues = new Dictionary<GridColumn, object>();
        private readonly HashSet<int> selected = new HashSet<int>();
        private int focusedHandle = GridControl.InvalidRowHandle;
        private GridColumn focusedColumn;
        private int updateCount;
        private bool syncing;
        private bool layoutPosted;
        private bool activeFilterEnabled = true;
        private int shownTopRows = -1;
        private int topRow;
        private int leftColumn;

        public GridView()
        {
            Columns = new GridColumnCollection(this);
            OptionsView.Changed = LayoutChanged;
            foreach (var appearance in Appearance.All) appearance.Changed += (s, e) => ScheduleLayout();
        }

        public GridView(GridControl gridControl) : this()
        {
            this.gridControl = gridControl;
        }

        public GridControl GridControl => gridControl;
        public GridColumnCollection Columns { get; }
        public GridViewAppearances Appearance { get; } = new GridViewAppearances();
        public GridOptionsView OptionsView { get; } = new GridOptionsView();
        public GridOptionsBehavior OptionsBehavior { get; } = new GridOptionsBehavior();
        public GridOptionsSelection OptionsSelection { get; } = new GridOptionsSelection();
        public GridOptionsCustomization OptionsCustomization { get; } = new GridOptionsCustomization();
        public GridOptionsFilter OptionsFilter { get; } = new GridOptionsFilter();
        public GridColumnSortInfoCollection SortInfo { get; } = new GridColumnSortInfoCollection();
        public DrawFocusRectStyle FocusRectStyle { get; set; } = DrawFocusRectStyle.CellFocus;

        private int rowHeight = -1;
        private int indicatorWidth = -1;

        /// <summary>Height of a data row in pixels; -1 takes it from the row font.</summary>
        public int RowHeight
        {
            get => rowHeight;
            set { rowHeight = value; LayoutChanged(); }
        }

        /// <summary>Width of the row indicator in pixels; -1 for the default.</summary>
        public int IndicatorWidth
        {
            get => indicatorWidth;
            set { indicatorWidth = value; LayoutChanged(); }
        }

        public event InitNewRowEventHandler InitNewRow;
        public event RowFilterEventHandler CustomRowFilter;
        public event EventHandler<CellValueChangedEventArgs> CellValueChanged;
        public event EventHandler<FocusedRowChangedEventArgs> FocusedRowChanged;
        public event EventHandler<ColumnEventArgs> ColumnWidthChanged;
        public event EventHandler<CustomColumnDisplayTextEventArgs> CustomColumnDisplayText;
        public event EventHandler<RowCellStyleEventArgs> RowCellStyle;

        /// <summary>The DataGridView while this view is its GridControl's main view.</summary>
        internal GridDataView Grid => gridControl != null && gridControl.MainView == this ? gridControl.Grid : null;

        internal void Attach(GridControl control)
        {
            gridControl = control;
            OnDataSourceChanged();
        }

        internal void Detach()
        {
            CancelEditor();
            if (list is IBindingList bound) bound.ListChanged -= OnListChanged;
            list = null;
            props = null;
            rowIndexes = new List<int>();
            var grid = Grid;
            if (grid != null)
            {
                grid.Rows.Clear();
                grid.Columns.Clear();
            }
            shownColumns = new List<GridColumn>();
        }

        // ---------------------------------------------------------------- data source

        internal void OnDataSourceChanged()
        {
            CancelEditor();
            if (list is IBindingList old) old.ListChanged -= OnListChanged;
            object source = gridControl?.DataSource;
            list = source == null ? null : ListBindingHelper.GetList(source) as IList;
            props = list != null ? ListBindingHelper.GetListItemProperties(list) : null;
            if (list is IBindingList bound) bound.ListChanged += OnListChanged;
            filterValues.Clear();
            topRow = 0;
            if (Columns.Count == 0 && props != null) PopulateColumnsCore();
            int previous = focusedHandle;
            focusedHandle = GridControl.InvalidRowHandle;
            RefreshData();
            if (rowIndexes.Count > 0) focusedHandle = 0;
            selected.Clear();
            if (focusedHandle >= 0) selected.Add(focusedHandle);
            if (previous != focusedHandle) FocusedRowChanged?.Invoke(this, new FocusedRowChangedEventArgs(previous, focusedHandle));
        }

        private void OnListChanged(object sender, ListChangedEventArgs e)
        {
            switch (e.ListChangedType)
            {
                case ListChangedType.ItemChanged:
                    Invalidate();
                    break;
                case ListChangedType.PropertyDescriptorAdded:
                case ListChangedType.PropertyDescriptorDeleted:
                case ListChangedType.PropertyDescriptorChanged:
                    props = ListBindingHelper.GetListItemProperties(list);
                    Invalidate();
                    break;
                default:
                    if (e.ListChangedType == ListChangedType.Reset) props = ListBindingHelper.GetListItemProperties(list);
                    if (updateCount == 0) RefreshData();
                    break;
            }
        }

        /// <summary>Re-reads the rows from the data source (and applies the filter when the view filters by itself).</summary>
        public void RefreshData()
        {
            filterItems.Clear();
            var indexes = new List<int>();
            if (list != null)
            {
                var conditions = activeFilterEnabled ? BuildFilterConditions() : new List<FieldCriteria>();
                for (int i = 0; i < list.Count; i++)
                {
                    if (conditions.Count == 0 || IsListRowVisible(i, conditions)) indexes.Add(i);
                }
            }
            rowIndexes = indexes;
            selected.RemoveWhere(h => h >= indexes.Count);
            if (activeEditor != null && editHandle >= 0 && editHandle >= indexes.Count) CancelEditor();
            int previous = focusedHandle;
            if (focusedHandle >= indexes.Count) focusedHandle = indexes.Count > 0 ? indexes.Count - 1 : GridControl.InvalidRowHandle;
            else if (focusedHandle != GridControl.InvalidRowHandle && !IsValidRowHandle(focusedHandle))
                focusedHandle = indexes.Count > 0 ? 0 : GridControl.InvalidRowHandle;
            SyncGrid();
            if (previous != focusedHandle) FocusedRowChanged?.Invoke(this, new FocusedRowChangedEventArgs(previous, focusedHandle));
        }

        /// <summary>
        /// The arguments carry no list row index here, unlike DevExpress's RowFilterEventArgs with
        /// its ListSourceRow, so a handler cannot tell which row it is deciding on.
        /// </summary>
        private bool IsListRowVisible(int listIndex, List<FieldCriteria> conditions)
        {
            var e = new RowFilterEventArgs { Visible = true };
            CustomRowFilter?.Invoke(this, e);
            if (e.Handled) return e.Visible;
            object item = list[listIndex];
            return conditions.All(c => c.Match(FindProperty(c.Field)?.GetValue(item)));
        }

        /// <summary>Makes one column per field of the data source, replacing the present ones.</summary>
        public void PopulateColumns()
        {
            Columns.Clear();
            PopulateColumnsCore();
        }

        private void PopulateColumnsCore()
        {
            if (props == null) return;
            BeginUpdate();
            foreach (PropertyDescriptor p in props)
            {
                if (typeof(IList).IsAssignableFrom(p.PropertyType) || typeof(IListSource).IsAssignableFrom(p.PropertyType)) continue;
                Columns.AddVisible(p.Name, p.DisplayName);
            }
            EndUpdate();
        }

        internal PropertyDescriptor FindProperty(string field) => field == null ? null : props?.Find(field, true);

        internal Type GetFieldType(string field)
        {
            Type type = FindProperty(field)?.PropertyType;
            return type == null ? null : Nullable.GetUnderlyingType(type) ?? type;
        }

        // ---------------------------------------------------------------- rows and handles

        public int RowCount => rowIndexes.Count;
        public int DataRowCount => rowIndexes.Count;

        // Rows in display order: the fixed top rows (filter row, new-item row at Top), then the scrolling rows
        // (data rows, new-item row at Bottom). The DataGridView holds the fixed rows and the scrolling rows from
        // topRow on that fit; the view scrolls by itself (Mono's DataGridView keeps no rows or columns fixed).
        private bool HasNewItemRow => list != null && OptionsView.NewItemRowPosition != NewItemRowPosition.None;
        private bool NewItemRowOnTop => HasNewItemRow && OptionsView.NewItemRowPosition == NewItemRowPosition.Top;
        private int TopRows => (OptionsView.ShowAutoFilterRow ? 1 : 0) + (NewItemRowOnTop ? 1 : 0);
        private int ScrollRows => rowIndexes.Count + (HasNewItemRow && !NewItemRowOnTop ? 1 : 0);
        private int LogicalRows => TopRows + ScrollRows;

        private int LogicalIndexOf(int handle)
        {
            if (handle == GridControl.AutoFilterRowHandle) return OptionsView.ShowAutoFilterRow ? 0 : -1;
            if (handle == GridControl.NewItemRowHandle)
                return !HasNewItemRow ? -1 : NewItemRowOnTop ? TopRows - 1 : TopRows + rowIndexes.Count;
            return handle >= 0 && handle < rowIndexes.Count ? TopRows + handle : -1;
        }

        private int HandleAtLogical(int index)
        {
            if (index < 0 || index >= LogicalRows) return GridControl.InvalidRowHandle;
            if (index == 0 && OptionsView.ShowAutoFilterRow) return GridControl.AutoFilterRowHandle;
            if (index < TopRows || index == TopRows + rowIndexes.Count) return GridControl.NewItemRowHandle;
            return index - TopRows;
        }

        /// <summary>The DataGridView row that shows a handle, -1 when it is not on screen.</summary>
        internal int RowIndexOf(int handle)
        {
            int index = LogicalIndexOf(handle);
            if (index < TopRows) return index;
            index -= topRow;
            var grid = Grid;
            return index >= TopRows && grid != null && index < grid.RowCount ? index : -1;
        }

        internal int HandleOf(int rowIndex) => rowIndex < 0 ? GridControl.InvalidRowHandle : HandleAtLogical(rowIndex < TopRows ? rowIndex : rowIndex + topRow);

        public bool IsValidRowHandle(int rowHandle) => LogicalIndexOf(rowHandle) >= 0;

        public bool IsFilterRow(int rowHandle) => rowHandle == GridControl.AutoFilterRowHandle;

        /// <summary>The handle of the data source's row at listIndex.</summary>
        public int GetRowHandle(int listIndex)
        {
            if (list == null || list.Count == 0) return GridControl.InvalidRowHandle;
            int handle = rowIndexes.IndexOf(listIndex);
            return handle >= 0 ? handle : GridControl.InvalidRowHandle;
        }

        /// <summary>The row's object: a DataRowView for tables, else the list's item; null for the filter and new-item rows.</summary>
        public object GetRow(int rowHandle) => rowHandle >= 0 && rowHandle < rowIndexes.Count ? list[rowIndexes[rowHandle]] : null;

        public void DeleteRow(int rowHandle)
        {
            object item = GetRow(rowHandle);
            if (item == null) return;
            if (activeEditor != null && editHandle == rowHandle) CancelEditor();
            if (item is DataRowView rowView) rowView.Delete();
            else list.RemoveAt(rowIndexes[rowHandle]);
            RefreshData();
        }

        // ---------------------------------------------------------------- values

        public object GetRowCellValue(int rowHandle, GridColumn column)
        {
            if (column == null) return null;
            return rowHandle == GridControl.AutoFilterRowHandle ? GetFilterValue(column) : GetFieldValue(rowHandle, column.FieldName);
        }

        public object GetRowCellValue(int rowHandle, string fieldName)
        {
            return rowHandle == GridControl.AutoFilterRowHandle ? GetFilterValue(Columns[fieldName]) : GetFieldValue(rowHandle, fieldName);
        }

        private object GetFieldValue(int rowHandle, string field)
        {
            object item = GetRow(rowHandle);
            var property = item == null ? null : FindProperty(field);
            try { return property?.GetValue(item); }
            catch (Exception) { return null; }
        }

        public void SetRowCellValue(int rowHandle, GridColumn column, object value)
        {
            if (column == null) return;
            SetCellValue(rowHandle, column, column.FieldName, value);
        }

        public void SetRowCellValue(int rowHandle, string fieldName, object value)
        {
            SetCellValue(rowHandle, Columns[fieldName], fieldName, value);
        }

        private void SetCellValue(int rowHandle, GridColumn column, string field, object value)
        {
            if (rowHandle == GridControl.AutoFilterRowHandle)
            {
                SetFilterValue(column, value);
                return;
            }
            object item = GetRow(rowHandle);
            var property = item == null ? null : FindProperty(field);
            if (property == null) return;
            object converted = ConvertValue(value, property.PropertyType, item is DataRowView);
            property.SetValue(item, converted);
            // Mono's binding leaves the row in an edit; the value is committed at once as on .NET.
            if (item is DataRowView edited && edited.IsEdit) edited.EndEdit();
            if (activeEditor != null && editHandle == rowHandle && editColumn == column && !activeEditor.IsModified)
            {
                activeEditor.EditValue = converted == DBNull.Value ? null : converted;
                activeEditor.IsModified = false;
            }
            InvalidateRow(rowHandle);
            if (column != null) CellValueChanged?.Invoke(this, new CellValueChangedEventArgs(rowHandle, column));
        }

        /// <summary>Converts an editor's value to the field's type: "" and null become DBNull (tables) or null.</summary>
        internal static object ConvertValue(object value, Type type, bool forTable)
        {
            Type target = Nullable.GetUnderlyingType(type) ?? type;
            bool empty = value == null || value == DBNull.Value || (value is string text && text.Trim().Length == 0 && target != typeof(string));
            if (empty)
            {
                if (forTable) return DBNull.Value;
                return target.IsValueType && target == type ? Activator.CreateInstance(target) : null;
            }
            if (target == typeof(object) || target.IsInstanceOfType(value)) return value;
            if (value is Color color && target == typeof(string)) return ColorTranslator.ToHtml(color);
            if (target == typeof(string)) return value.ToString();
            if (value is string s)
            {
                s = s.Trim();
                if (target == typeof(bool))
                    return s == "1" || s.Equals("true", StringComparison.OrdinalIgnoreCase) || s.Equals("yes", StringComparison.OrdinalIgnoreCase);
                if (target == typeof(DateTime)) return DateTime.Parse(s, CultureInfo.CurrentCulture);
                if (target.IsPrimitive || target == typeof(decimal))
                    return Convert.ChangeType(decimal.Parse(s, NumberStyles.Any, CultureInfo.CurrentCulture), target, CultureInfo.CurrentCulture);
                return TypeDescriptor.GetConverter(target).ConvertFromString(null, CultureInfo.CurrentCulture, s);
            }
            return Convert.ChangeType(value, target, CultureInfo.CurrentCulture);
        }

        /// <summary>The text a cell shows: the repository item's text, the column's DisplayFormat, then CustomColumnDisplayText.</summary>
        public string GetRowCellDisplayText(int rowHandle, GridColumn column)
        {
            if (column == null) return "";
            return GetDisplayText(rowHandle, column, GetRowCellValue(rowHandle, column), GetDisplayItem(rowHandle, column));
        }

        public string GetRowCellDisplayText(int rowHandle, string fieldName) => GetRowCellDisplayText(rowHandle, Columns[fieldName]);

        private string GetDisplayText(int rowHandle, GridColumn column, object value, RepositoryItem item)
        {
            string text;
            if (value == null || value == DBNull.Value)
                text = rowHandle == GridControl.AutoFilterRowHandle ? "" : item?.GetDisplayText(value) ?? "";
            else
            {
                string plain = value.ToString();
                text = item != null ? item.GetDisplayText(value) : plain;
                if (text == plain)
                {
                    if (column.DisplayFormat.FormatType != FormatType.None && !string.IsNullOrEmpty(column.DisplayFormat.FormatString))
                        text = column.DisplayFormat.GetDisplayText(value);
                    else if (value is DateTime date)
                        text = date.TimeOfDay == TimeSpan.Zero ? date.ToShortDateString() : date.ToString("g");
                }
            }
            if (CustomColumnDisplayText != null)
            {
                var e = new CustomColumnDisplayTextEventArgs(column, value, text);
                CustomColumnDisplayText(this, e);
                text = e.DisplayText;
            }
            return text ?? "";
        }

        // ---------------------------------------------------------------- focus and selection

        public int FocusedRowHandle
        {
            get => focusedHandle;
            set => SetFocus(value, focusedColumn);
        }

        public GridColumn FocusedColumn
        {
            get => focusedColumn;
            set => SetFocus(focusedHandle, value);
        }

        /// <summary>Moves the focus (closing the editor first); false when the editor's value is invalid.</summary>
        internal bool SetFocus(int rowHandle, GridColumn column)
        {
            if (rowHandle != GridControl.InvalidRowHandle && !IsValidRowHandle(rowHandle)) return false;
            if (rowHandle == focusedHandle && column == focusedColumn) return true;
            if (activeEditor != null && !CloseEditor()) return false;
            int previous = focusedHandle;
            focusedHandle = rowHandle;
            focusedColumn = column;
            if (!OptionsSelection.MultiSelect)
            {
                selected.Clear();
                if (rowHandle >= 0) selected.Add(rowHandle);
            }
            ScrollIntoView(rowHandle, column);
            Invalidate();
            if (previous != rowHandle) FocusedRowChanged?.Invoke(this, new FocusedRowChangedEventArgs(previous, rowHandle));
            return true;
        }

        public void SelectRow(int rowHandle)
        {
            if (rowHandle >= 0) selected.Add(rowHandle);
            Invalidate();
        }

        public void ClearSelection()
        {
            selected.Clear();
            Invalidate();
        }

        /// <summary>
        /// The invalidate argument is ignored in this stub; the call only scrolls the row into
        /// view.
        /// </summary>
        public void MakeRowVisible(int rowHandle, bool invalidate) => ScrollIntoView(rowHandle, null);

        private void ScrollIntoView(int rowHandle, GridColumn column)
        {
            int index = LogicalIndexOf(rowHandle) - TopRows;
            int top = topRow, left = leftColumn;
            if (index >= 0)
            {
                int capacity = VisibleScrollRows;
                if (index < topRow) top = index;
                else if (index >= topRow + capacity) top = index - capacity + 1;
            }
            var scrolling = ScrollingColumns;
            int k = column == null ? -1 : scrolling.IndexOf(column);
            if (k >= 0 && k < left) left = k;
            else if (k >= 0)
            {
                while (left < k && scrolling.Skip(left).Take(k - left + 1).Sum(c => c.Width) > AvailableWidth) left++;
            }
            ScrollTo(top, left);
        }

        /// <summary>Scrolls to the first scrolling row and the first non-fixed column shown.</summary>
        internal void ScrollTo(int top, int left)
        {
            if (top == topRow && left == leftColumn) return;
            topRow = Math.Max(0, top);
            leftColumn = Math.Max(0, left);
            SyncGrid();
        }

        internal void ScrollBy(int rows) => ScrollTo(topRow + rows, leftColumn);

        private int VisibleScrollRows
        {
            get
            {
                var grid = Grid;
                if (grid == null) return 1;
                int height = grid.ClientSize.Height - (grid.ColumnHeadersVisible ? grid.ColumnHeadersHeight : 0) - TopRows * RowHeightPixels;
                return Math.Max(1, height / RowHeightPixels);
            }
        }

        private List<GridColumn> ScrollingColumns => VisibleColumns.Where(c => c.Fixed != FixedStyle.Left).ToList();

        /// <summary>The width left for the scrolling columns.</summary>
        private int AvailableWidth
        {
            get
            {
                var grid = Grid;
                if (grid == null) return 0;
                return grid.ClientSize.Width - (OptionsView.ShowIndicator ? grid.RowHeadersWidth : 0)
                    - VisibleColumns.Where(c => c.Fixed == FixedStyle.Left).Sum(c => c.Width);
            }
        }

        // ---------------------------------------------------------------- columns and layout

        /// <summary>The visible columns in display order (left-fixed ones first).</summary>
        public List<GridColumn> VisibleColumns =>
            visibleOrder.Where(c => c.Fixed == FixedStyle.Left)
                .Concat(visibleOrder.Where(c => c.Fixed == FixedStyle.None)).ToList();

        internal int VisibleIndexOf(GridColumn column) => VisibleColumns.IndexOf(column);

        internal void SetVisibleIndex(GridColumn column, int index)
        {
            visibleOrder.Remove(column);
            if (index >= 0) visibleOrder.Insert(Math.Min(index, visibleOrder.Count), column);
            else if (focusedColumn == column) focusedColumn = null;
            OnColumnChanged(true);
        }

        internal void OnColumnChanged(bool structure)
        {
            filterItems.Clear();
            SyncGrid();
        }

        internal void OnColumnsCleared()
        {
            CancelEditor();
            visibleOrder.Clear();
            filterValues.Clear();
            focusedColumn = null;
            SyncGrid();
        }

        public void BeginUpdate() => updateCount++;

        public void EndUpdate()
        {
            if (updateCount > 0 && --updateCount == 0) RefreshData();
        }

        /// <summary>Re-lays the view out after a change of fonts, options or columns.</summary>
        public void LayoutChanged()
        {
            filterItems.Clear();
            SyncGrid();
        }

        private void ScheduleLayout()
        {
            if (gridControl == null || !gridControl.IsHandleCreated)
            {
                LayoutChanged();
                return;
            }
            if (layoutPosted) return;
            layoutPosted = true;
            gridControl.BeginInvoke(new Action(() =>
            {
                layoutPosted = false;
                LayoutChanged();
            }));
        }

        public void Invalidate() => Grid?.Invalidate();

        internal void InvalidateRow(int rowHandle)
        {
            var grid = Grid;
            int row = RowIndexOf(rowHandle);
            if (grid != null && row >= 0 && row < grid.RowCount) grid.InvalidateRow(row);
        }

        public void RefreshRow(int rowHandle) => InvalidateRow(rowHandle);

        public void InvalidateRowCell(int rowHandle, GridColumn column)
        {
            var grid = Grid;
            int row = RowIndexOf(rowHandle);
            int col = shownColumns.IndexOf(column);
            if (grid != null && row >= 0 && row < grid.RowCount && col >= 0) grid.InvalidateCell(col, row);
        }

        private Font GridFont => gridControl?.Font ?? Control.DefaultFont;

        private int RowHeightPixels
        {
            get
            {
                if (rowHeight > 0) return rowHeight;
                Font font = Appearance.Row.Font ?? GridFont;
                return Math.Max(20, font.Height + 8);
            }
        }

        /// <summary>Brings the DataGridView and the scroll bars in line with the columns, rows, options and scrolling.</summary>
        private void SyncGrid()
        {
            var grid = Grid;
            if (grid == null || updateCount > 0 || syncing) return;
            syncing = true;
            try
            {
                var display = VisibleColumns;
                if (!display.SequenceEqual(shownColumns))
                {
                    grid.Rows.Clear();
                    grid.Columns.Clear();
                    foreach (var column in display)
                    {
                        grid.Columns.Add(new DataGridViewTextBoxColumn { SortMode = DataGridViewColumnSortMode.NotSortable, MinimumWidth = 10, Tag = column });
                    }
                    shownColumns = display;
                }
                grid.RowHeadersVisible = OptionsView.ShowIndicator;
                if (OptionsView.ShowIndicator) grid.RowHeadersWidth = Math.Max(4, indicatorWidth > 0 ? indicatorWidth : 24);
                int headerHeight = Math.Max(20, (Appearance.HeaderPanel.Font ?? GridFont).Height + 10);
                if (grid.ColumnHeadersHeight != headerHeight) grid.ColumnHeadersHeight = headerHeight;
                grid.BackgroundColor = Skin.BackColor;

                // Columns: the non-fixed ones before leftColumn are hidden, which scrolls the view sideways.
                bool autoWidth = OptionsView.ColumnAutoWidth;
                var scrolling = ScrollingColumns;
                int maxLeft = 0;
                if (!autoWidth)
                {
                    int width = 0, fit = 0;
                    for (int i = scrolling.Count - 1; i >= 0 && (width += scrolling[i].Width) <= AvailableWidth; i--) fit++;
                    maxLeft = Math.Max(0, scrolling.Count - Math.Max(1, fit));
                }
                leftColumn = Math.Min(leftColumn, maxLeft);
                // ColumnAutoWidth shares the view's width among the columns in proportion to their widths.
                int free = grid.ClientSize.Width - (OptionsView.ShowIndicator ? grid.RowHeadersWidth : 0);
                int sum = Math.Max(1, display.Sum(c => c.Width));
                for (int i = 0; i < display.Count; i++)
                {
                    var target = grid.Columns[i];
                    var column = display[i];
                    target.HeaderText = column.GetCaption();
                    bool shown = scrolling.IndexOf(column) < 0 || scrolling.IndexOf(column) >= leftColumn;
                    if (target.Visible != shown) target.Visible = shown;
                    int width = autoWidth ? Math.Max(10, free * column.Width / sum) : column.Width;
                    if (target.Width != width) target.Width = width;
                }
                SetScrollBar(gridControl.HScroll, maxLeft > 0, maxLeft, 1, leftColumn);

                // Rows: the fixed top rows, then the scrolling rows from topRow on that fit.
                int height = RowHeightPixels;
                int top = TopRows;
                if (height != grid.RowTemplate.Height || top != shownTopRows)
                {
                    grid.Rows.Clear();
                    grid.RowTemplate.Height = height;
                    shownTopRows = top;
                }
                int capacity = VisibleScrollRows;
                topRow = Math.Max(0, Math.Min(topRow, ScrollRows - capacity));
                int total = display.Count == 0 ? 0 : top + Math.Min(ScrollRows - topRow, capacity + 1);
                if (grid.RowCount != total) grid.RowCount = total;
                SetScrollBar(gridControl.VScroll, ScrollRows > capacity, ScrollRows - 1, capacity, topRow);
            }
            finally
            {
                syncing = false;
            }
            grid.Invalidate();
            UpdateEditorBounds();
        }

        private static void SetScrollBar(ScrollBar bar, bool visible, int maximum, int largeChange, int value)
        {
            if (visible)
            {
                bar.Minimum = 0;
                bar.Maximum = Math.Max(0, maximum);
                bar.LargeChange = Math.Max(1, largeChange);
                bar.SmallChange = 1;
                bar.Value = Math.Max(0, Math.Min(value, bar.Maximum));
            }
            if (bar.Visible != visible) bar.Visible = visible;
        }

        /// <summary>The columns' widths fitted to their captions and cell texts.</summary>
        public void BestFitColumns()
        {
            var grid = Grid;
            using (var bitmap = new Bitmap(1, 1))
            using (Graphics g = grid != null && grid.IsHandleCreated ? grid.CreateGraphics() : Graphics.FromImage(bitmap))
            {
                BeginUpdate();
                foreach (var column in VisibleColumns)
                {
                    Font headerFont = GetHeaderAppearance(column).Font;
                    Font font = column.AppearanceCell.Font ?? Appearance.Row.Font ?? GridFont;
                    float width = g.MeasureString(column.GetCaption(), headerFont).Width + 14;
                    var item = column.ColumnEdit ?? DefaultItem(column);
                    for (int h = 0; h < Math.Min(rowIndexes.Count, 200); h++)
                    {
                        string text = GetDisplayText(h, column, GetRowCellValue(h, column), item);
                        int cut = text.IndexOfAny(new[] { '\r', '\n' });
                        if (cut >= 0) text = text.Substring(0, cut);
                        if (text.Length > 80) text = text.Substring(0, 80);
                        width = Math.Max(width, g.MeasureString(text, font).Width + 10);
                    }
                    if (column.ColumnType == typeof(bool)) width = Math.Max(width, 40);
                    column.Width = (int)Math.Ceiling(width);
                }
                updateCount--;
                SyncGrid();
            }
        }

        public Rectangle ViewRect => gridControl?.ClientRectangle ?? Rectangle.Empty;

        public GridViewInfo GetViewInfo() => new GridViewInfo(this);

        internal Rectangle GetCellBounds(int rowHandle, GridColumn column)
        {
            var grid = Grid;
            int row = RowIndexOf(rowHandle);
            int col = shownColumns.IndexOf(column);
            if (grid == null || row < 0 || row >= grid.RowCount || col < 0 || !grid.Columns[col].Visible) return Rectangle.Empty;
            Rectangle r = grid.GetCellDisplayRectangle(col, row, false);
            if (r.IsEmpty) return r;
            r.Offset(grid.Location);
            return r;
        }

        internal Rectangle GetHeaderBounds(GridColumn column)
        {
            var grid = Grid;
            int col = shownColumns.IndexOf(column);
            if (grid == null || col < 0 || !grid.Columns[col].Visible) return Rectangle.Empty;
            Rectangle r = grid.GetCellDisplayRectangle(col, -1, false);
            if (r.IsEmpty) return r;
            r.Offset(grid.Location);
            return r;
        }

        /// <summary>What lies under a point in GridControl client coordinates.</summary>
        public GridHitInfo CalcHitInfo(Point point)
        {
            var info = new GridHitInfo { HitPoint = point };
            var grid = Grid;
            if (grid == null) return info;
            var hit = grid.HitTest(point.X - grid.Left, point.Y - grid.Top);
            GridColumn column = hit.ColumnIndex >= 0 && hit.ColumnIndex < shownColumns.Count ? shownColumns[hit.ColumnIndex] : null;
            switch (hit.Type)
            {
                case DataGridViewHitTestType.ColumnHeader:
                    info.InColumn = column != null;
                    info.InColumnPanel = true;
                    info.Column = column;
                    break;
                case DataGridViewHitTestType.TopLeftHeader:
                    info.InColumnPanel = true;
                    break;
                case DataGridViewHitTestType.Cell:
                case DataGridViewHitTestType.RowHeader:
                    info.RowHandle = HandleOf(hit.RowIndex);
                    info.InRow = info.RowHandle != GridControl.InvalidRowHandle;
                    info.InRowCell = info.InRow && hit.Type == DataGridViewHitTestType.Cell && column != null;
                    info.Column = info.InRowCell ? column : null;
                    break;
                default:
                    info.InColumnPanel = grid.ColumnHeadersVisible && point.Y - grid.Top < grid.ColumnHeadersHeight;
                    break;
            }
            return info;
        }

        // ---------------------------------------------------------------- filter row

        private readonly Dictionary<GridColumn, RepositoryItem> filterItems = new Dictionary<GridColumn, RepositoryItem>();

        /// <summary>When set, the view hides the rows that do not meet the filter row (unless CustomRowFilter decides).</summary>
        public bool ActiveFilterEnabled
        {
            get => activeFilterEnabled;
            set
            {
                if (activeFilterEnabled == value) return;
                activeFilterEnabled = value;
                RefreshData();
            }
        }

        /// <summary>The filter row's conditions, null when every filter cell is empty.</summary>
        public CriteriaOperator ActiveFilterCriteria
        {
            get
            {
                var conditions = BuildFilterConditions();
                if (conditions.Count == 0) return null;
                return conditions.Count == 1 ? conditions[0] : (CriteriaOperator)new AndCriteria(conditions);
            }
        }

        public void ApplyColumnsFilter()
        {
            if (activeFilterEnabled) RefreshData();
            else Invalidate();
        }

        private object GetFilterValue(GridColumn column) =>
            column != null && filterValues.TryGetValue(column, out object value) ? value : null;

        private void SetFilterValue(GridColumn column, object value)
        {
            if (column == null) return;
            if (value == DBNull.Value || (value is string s && s.Trim().Length == 0)) value = null;
            if (Equals(GetFilterValue(column), value)) return;
            if (value == null) filterValues.Remove(column);
            else filterValues[column] = value;
            if (activeEditor != null && editHandle == GridControl.AutoFilterRowHandle && editColumn == column && !activeEditor.IsModified)
            {
                activeEditor.EditValue = value;
                activeEditor.IsModified = false;
            }
            if (activeFilterEnabled && updateCount == 0) RefreshData();
            else InvalidateRow(GridControl.AutoFilterRowHandle);
        }

        private List<FieldCriteria> BuildFilterConditions()
        {
            var result = new List<FieldCriteria>();
            foreach (var column in Columns)
            {
                if (!filterValues.TryGetValue(column, out object value) || value == null) continue;
                var condition = MakeCondition(column, value);
                if (condition != null) result.Add(condition);
            }
            return result;
        }

        /// <summary>Text: contains; numbers, booleans and lookup values: equals; dates: that day.</summary>
        private FieldCriteria MakeCondition(GridColumn column, object value)
        {
            Type type = GetFieldType(column.FieldName) ?? typeof(object);
            string text = (value as string)?.Trim();
            bool byValue = column.FilterMode == ColumnFilterMode.Value || filterItems.TryGetValue(column, out var item) && item is RepositoryItemLookUpEdit
                || column.ColumnEdit is RepositoryItemLookUpEdit;
            try
            {
                if (value is DateTime || type == typeof(DateTime))
                    return new FieldCriteria(column.FieldName, FieldCondition.SameDay, value is DateTime d ? d : DateTime.Parse(text, CultureInfo.CurrentCulture));
                if (value is bool || type == typeof(bool))
                    return new FieldCriteria(column.FieldName, FieldCondition.Equals, ConvertValue(value, typeof(bool), false));
                if (FieldCriteria.IsNumber(value) || (type != typeof(string) && type != typeof(object) && type.IsPrimitive) || type == typeof(decimal))
                {
                    Type numberType = type.IsPrimitive || type == typeof(decimal) ? type : value.GetType();
                    return new FieldCriteria(column.FieldName, FieldCondition.Equals, ConvertValue(value, numberType, false));
                }
                if (byValue) return new FieldCriteria(column.FieldName, FieldCondition.Equals, value);
                return new FieldCriteria(column.FieldName, FieldCondition.Contains, text ?? value.ToString());
            }
            catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException || ex is ArgumentNullException)
            {
                return null;
            }
        }

        // ---------------------------------------------------------------- export

        public void ExportToXlsx(string path) => DevExpress.XtraPrinting.GridExport.Xlsx(this, path);

        /// <summary>
        /// The options are ignored in this stub and the file is written as with ExportToXlsx(path),
        /// unlike DevExpress, which applies them.
        /// </summary>
        public void ExportToXlsx(string path, DevExpress.XtraPrinting.XlsxExportOptions options) => DevExpress.XtraPrinting.GridExport.Xlsx(this, path);

        public void ExportToPdf(string path) => DevExpress.XtraPrinting.GridExport.Pdf(this, path);

        /// <summary>
        /// The options are ignored in this stub and the file is written as with ExportToPdf(path),
        /// unlike DevExpress, which applies them.
        /// </summary>
        public void ExportToPdf(string path, DevExpress.XtraPrinting.PdfExportOptions options) => DevExpress.XtraPrinting.GridExport.Pdf(this, path);
    }
}
