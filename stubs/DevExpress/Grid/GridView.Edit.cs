// Stand-in for the DevExpress GridView's in-place editing: the repository item's editor is placed over the
// focused cell, validated and written back (filter row, data rows, new-item row), written from what src/ uses.
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;

namespace DevExpress.XtraGrid.Views.Grid
{
    public partial class GridView
    {
        private BaseEdit activeEditor;
        private int editHandle = GridControl.InvalidRowHandle;
        private GridColumn editColumn;
        private RepositoryItem defaultTextItem;
        private RepositoryItem defaultCheckItem;

        public event CancelEventHandler ShowingEditor;
        public event EventHandler ShownEditor;
        public event EventHandler HiddenEditor;
        public event EventHandler<BaseContainerValidateEditorEventArgs> ValidatingEditor;
        /// <summary>Chooses the editor of a cell for showing and editing (src/ uses it for the filter row).</summary>
        public event EventHandler<CustomRowCellEditEventArgs> CustomRowCellEdit;
        /// <summary>Chooses the editor of a data cell when it is edited.</summary>
        public event EventHandler<CustomRowCellEditEventArgs> CustomRowCellEditForEditing;

        /// <summary>The editor open over the focused cell, or null.</summary>
        public BaseEdit ActiveEditor => activeEditor;

        internal RepositoryItem DefaultItem(GridColumn column)
        {
            if (column.ColumnType == typeof(bool)) return defaultCheckItem ?? (defaultCheckItem = new RepositoryItemCheckEdit());
            return defaultTextItem ?? (defaultTextItem = new RepositoryItemTextEdit());
        }

        /// <summary>The item that shows a cell: CustomRowCellEdit's choice, else ColumnEdit, else the type's default.</summary>
        internal RepositoryItem GetDisplayItem(int rowHandle, GridColumn column)
        {
            bool filterRow = rowHandle == GridControl.AutoFilterRowHandle;
            if (filterRow && filterItems.TryGetValue(column, out var cached)) return cached;
            var item = column.ColumnEdit ?? DefaultItem(column);
            if (CustomRowCellEdit != null)
            {
                var e = new CustomRowCellEditEventArgs(rowHandle, column, item);
                CustomRowCellEdit(this, e);
                item = e.RepositoryItem ?? item;
            }
            if (filterRow) filterItems[column] = item;
            return item;
        }

        /// <summary>Opens the focused cell's editor, unless the view or column is read-only or ShowingEditor cancels.</summary>
        public void ShowEditor() => ShowEditorCore(false);

        private void ShowEditorAt(int rowHandle, GridColumn column)
        {
            if (focusedHandle == rowHandle && focusedColumn == column) ShowEditorCore(true);
        }

        private void ShowEditorCore(bool byMouse)
        {
            int handle = focusedHandle;
            var column = focusedColumn;
            if (Grid == null || column == null || !IsValidRowHandle(handle)) return;
            if (activeEditor != null)
            {
                if (editHandle == handle && editColumn == column) return;
                if (!CloseEditor()) return;
            }
            bool filterRow = handle == GridControl.AutoFilterRowHandle;
            if (!filterRow && (!OptionsBehavior.Editable || column.OptionsColumn.ReadOnly || !column.OptionsColumn.AllowEdit)) return;
            var cancel = new CancelEventArgs();
            ShowingEditor?.Invoke(this, cancel);
            if (cancel.Cancel || focusedHandle != handle || focusedColumn != column || activeEditor != null) return;

            if (filterRow) filterItems.Remove(column);
            var item = GetDisplayItem(handle, column);
            if (!filterRow && CustomRowCellEditForEditing != null)
            {
                var e = new CustomRowCellEditEventArgs(handle, column, item);
                CustomRowCellEditForEditing(this, e);
                item = e.RepositoryItem ?? item;
            }
            if (item == null || item.ReadOnly) return;
            ScrollIntoView(handle, column);
            Rectangle bounds = GetCellBounds(handle, column);
            if (bounds.IsEmpty) return;

            BaseEdit editor = item.CreateEditor();
            object value = GetRowCellValue(handle, column);
            editor.EditValue = value == DBNull.Value ? null : value;
            editor.IsModified = false;
            editor.Font = item.Appearance.Font ?? GetCellAppearance(handle, column).Font;
            editor.Bounds = bounds;
            editor.KeyDown += Editor_KeyDown;
            activeEditor = editor;
            editHandle = handle;
            editColumn = column;
            gridControl.Controls.Add(editor);
            editor.BringToFront();
            editor.Focus();
            if (!editor.ContainsFocus) editor.SelectNextControl(null, true, true, true, false);
            if (byMouse && item is RepositoryItemCheckEdit)
            {
                editor.EditValue = !(value is bool on && on);
                editor.IsModified = true;
                PostEditor();
            }
            ShownEditor?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Validates the editor's value and writes it into the cell when it was changed in the editor.</summary>
        public bool PostEditor()
        {
            var editor = activeEditor;
            if (editor == null || !editor.IsModified) return true;
            var e = new BaseContainerValidateEditorEventArgs(editor.EditValue);
            ValidatingEditor?.Invoke(this, e);
            if (editor != activeEditor) return true;
            string error = e.Valid ? null : string.IsNullOrEmpty(e.ErrorText) ? "Invalid value." : e.ErrorText;
            if (error == null)
            {
                // Not modified any more before the cell changes: CellValueChanged handlers may post again.
                editor.IsModified = false;
                try
                {
                    if (editHandle == GridControl.NewItemRowHandle) AddNewRow(editColumn, e.Value);
                    else SetCellValue(editHandle, editColumn, editColumn.FieldName, e.Value);
                }
                catch (Exception ex)
                {
                    editor.IsModified = true;
                    error = ex.Message;
                }
            }
            if (error != null)
            {
                gridControl.ErrorTip.Show(error, editor, 0, editor.Height + 2, 4000);
                if (!editor.ContainsFocus) editor.Focus();
                return false;
            }
            gridControl.ErrorTip.Hide(editor);
            return true;
        }

        /// <summary>Posts the editor's value and closes it; false (editor stays open) when the value is invalid.</summary>
        public bool CloseEditor()
        {
            if (activeEditor == null) return true;
            if (!PostEditor()) return false;
            RemoveEditor();
            return true;
        }

        /// <summary>Closes the editor without writing its value.</summary>
        internal void CancelEditor() => RemoveEditor();

        private void RemoveEditor()
        {
            var editor = activeEditor;
            if (editor == null) return;
            activeEditor = null;
            editHandle = GridControl.InvalidRowHandle;
            editColumn = null;
            editor.KeyDown -= Editor_KeyDown;
            gridControl.ErrorTip.Hide(editor);
            if (editor.ContainsFocus) Grid?.Focus();
            editor.Visible = false;
            // The editor may be inside one of its own events: it leaves only after they finish.
            Action dispose = () =>
            {
                editor.Parent?.Controls.Remove(editor);
                editor.Dispose();
            };
            if (gridControl.IsHandleCreated) gridControl.BeginInvoke(dispose);
            else dispose();
            HiddenEditor?.Invoke(this, EventArgs.Empty);
            Invalidate();
        }

        /// <summary>Ends the edit of the focused row in its data source.</summary>
        public void UpdateCurrentRow()
        {
            PostEditor();
            object item = GetRow(focusedHandle);
            try
            {
                if (item is DataRowView rowView)
                {
                    if (rowView.IsEdit || rowView.IsNew) rowView.EndEdit();
                }
                else if (item is IEditableObject editable) editable.EndEdit();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>The new-item row's first value: adds an item through the list's AddNew, raises InitNewRow, then sets the value.</summary>
        private void AddNewRow(GridColumn column, object value)
        {
            if (!(list is IBindingList bound) || !bound.AllowNew) throw new InvalidOperationException("New rows cannot be added here.");
            var property = FindProperty(column.FieldName);
            if (property != null) ConvertValue(value, property.PropertyType, false);
            object item = bound.AddNew();
            RefreshData();
            int handle = rowIndexes.IndexOf(IndexOfItem(item));
            InitNewRow?.Invoke(this, new InitNewRowEventArgs(handle));
            SetCellValue(handle, column, column.FieldName, value);
            if (item is IEditableObject editable) editable.EndEdit();
            if (list is ICancelAddNew pending) pending.EndNew(IndexOfItem(item));
            RefreshData();
            handle = rowIndexes.IndexOf(IndexOfItem(item));
            int previous = focusedHandle;
            editHandle = focusedHandle = handle;
            selected.Clear();
            selected.Add(handle);
            ScrollIntoView(handle, column);
            UpdateEditorBounds();
            FocusedRowChanged?.Invoke(this, new FocusedRowChangedEventArgs(previous, handle));
        }

        private int IndexOfItem(object item)
        {
            for (int i = 0; i < list.Count; i++)
            {
                object other = list[i];
                if (ReferenceEquals(other, item) || (other is DataRowView a && item is DataRowView b && a.Row == b.Row)) return i;
            }
            return list.Count - 1;
        }

        /// <summary>Keys in the editor go to the view's KeyDown first, but for Enter in a memo, which takes it as a
        /// new line; then Enter posts and closes, Escape cancels.</summary>
        private void Editor_KeyDown(object sender, KeyEventArgs e)
        {
            if (sender != activeEditor) return;
            bool newLine = e.KeyCode == Keys.Enter && activeEditor.ActiveControl is TextBoxBase box && box.Multiline;
            if (!newLine) KeyDown?.Invoke(this, e);
            if (e.Handled || sender != activeEditor) return;
            if (e.KeyCode == Keys.Enter && !newLine)
            {
                e.SuppressKeyPress = true;
                Post(() =>
                {
                    if (activeEditor == sender && CloseEditor()) UpdateCurrentRow();
                });
            }
            else if (e.KeyCode == Keys.Escape)
            {
                e.SuppressKeyPress = true;
                Post(() =>
                {
                    if (activeEditor == sender) CancelEditor();
                });
            }
        }

        /// <summary>While an editor is open, the keyboard focus belongs to it.</summary>
        internal void OnGridGotFocus()
        {
            var editor = activeEditor;
            if (editor != null) Post(() =>
            {
                if (activeEditor == editor && !editor.ContainsFocus && Grid != null && Grid.Focused) editor.Focus();
            });
        }

        /// <summary>Keeps the editor over its cell after scrolling or a change of layout.</summary>
        private void UpdateEditorBounds()
        {
            if (activeEditor == null) return;
            Rectangle bounds = GetCellBounds(editHandle, editColumn);
            activeEditor.Bounds = bounds.IsEmpty ? new Rectangle(-2000, -2000, activeEditor.Width, activeEditor.Height) : bounds;
        }

        /// <summary>Runs the action after the current event (at once when the grid has no window yet).</summary>
        private void Post(Action action)
        {
            if (gridControl != null && gridControl.IsHandleCreated) gridControl.BeginInvoke(action);
            else action();
        }
    }
}
