// Stand-in for the DevExpress GridView's painting (appearances, custom-draw events) and its mouse and keyboard
// handling over the GridControl's DataGridView, written from what src/ uses.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using DevExpress.LookAndFeel;
using DevExpress.Skins;
using DevExpress.Utils;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;

namespace DevExpress.XtraGrid.Views.Grid
{
    public partial class GridView
    {
        private readonly HeaderObjectPainter headerPainter = new HeaderObjectPainter();
        private int hotHandle = GridControl.InvalidRowHandle;
        private GridHitInfo downHit;
        private bool resizedSinceDown;

        public event EventHandler<RowCellCustomDrawEventArgs> CustomDrawCell;
        public event EventHandler<ColumnHeaderCustomDrawEventArgs> CustomDrawColumnHeader;
        public event EventHandler<RowIndicatorCustomDrawEventArgs> CustomDrawRowIndicator;
        /// <summary>Mouse events of the view, in GridControl client coordinates.</summary>
        public event MouseEventHandler MouseDown;
        public event MouseEventHandler MouseUp;
        public event MouseEventHandler MouseMove;
        public event EventHandler DoubleClick;
        /// <summary>Keys of the grid and of its open editor.</summary>
        public event KeyEventHandler KeyDown;

        private SkinContainer Skin => UserLookAndFeel.Default.ActiveSkin;

        private Color LineColor => Blend(Skin.BackColor, IsDark(Skin.BackColor) ? Color.White : Color.Black, 0.15f);

        private static bool IsDark(Color color) => color.GetBrightness() < 0.45f;

        private static Color Blend(Color a, Color b, float t) =>
            Color.FromArgb((int)(a.R + (b.R - a.R) * t), (int)(a.G + (b.G - a.G) * t), (int)(a.B + (b.B - a.B) * t));

        private static bool IsNumeric(Type type) => type != null && type != typeof(bool) && type != typeof(char) && (type.IsPrimitive || type == typeof(decimal));

        // ---------------------------------------------------------------- appearances

        /// <summary>The first colour, font and text option set along the chain wins.</summary>
        private static AppearanceObject Merge(params AppearanceObject[] chain)
        {
            var result = new AppearanceObject();
            foreach (var a in chain)
            {
                if (a == null) continue;
                if (result.BackColor.IsEmpty && !a.BackColor.IsEmpty) result.BackColor = a.BackColor;
                if (result.ForeColor.IsEmpty && !a.ForeColor.IsEmpty) result.ForeColor = a.ForeColor;
                if (result.Font == null && a.Font != null) result.Font = a.Font;
                var to = result.TextOptions;
                var from = a.TextOptions;
                if (to.HAlignment == HorzAlignment.Default) to.HAlignment = from.HAlignment;
                if (to.VAlignment == VertAlignment.Default) to.VAlignment = from.VAlignment;
                if (to.WordWrap == WordWrap.Default) to.WordWrap = from.WordWrap;
                if (to.Trimming == Trimming.Default) to.Trimming = from.Trimming;
            }
            return result;
        }

        /// <summary>Lays a state's appearance (focused, selected, hot) over a cell's; defaultBack applies when the state sets no colour.</summary>
        private static void Overlay(AppearanceObject target, AppearanceObject over, Color defaultBack)
        {
            Color back = over.BackColor.IsEmpty ? defaultBack : over.BackColor;
            if (!back.IsEmpty) target.BackColor = back;
            if (!over.ForeColor.IsEmpty) target.ForeColor = over.ForeColor;
            else if (!back.IsEmpty) target.ForeColor = IsDark(back) ? Color.White : Color.Black;
            if (over.Font != null) target.Font = over.Font;
        }

        /// <summary>A cell's appearance: column, even/odd, row and skin; RowCellStyle; then focus, selection and hot-tracking.</summary>
        internal AppearanceObject GetCellAppearance(int rowHandle, GridColumn column)
        {
            var skin = Skin;
            bool dataRow = rowHandle >= 0;
            var a = Merge(column?.AppearanceCell,
                dataRow && OptionsView.EnableAppearanceEvenRow && rowHandle % 2 == 0 ? Appearance.EvenRow : null,
                dataRow && OptionsView.EnableAppearanceOddRow && rowHandle % 2 == 1 ? Appearance.OddRow : null,
                Appearance.Row);
            if (a.BackColor.IsEmpty) a.BackColor = skin.BackColor;
            if (a.ForeColor.IsEmpty) a.ForeColor = IsDark(a.BackColor) ? Color.White : Color.Black;
            if (a.Font == null) a.Font = GridFont;
            RowCellStyle?.Invoke(this, new RowCellStyleEventArgs(rowHandle, a));

            bool focused = gridControl != null && gridControl.ContainsFocus;
            bool filterRow = rowHandle == GridControl.AutoFilterRowHandle;
            if (!filterRow && rowHandle == focusedHandle && rowHandle != GridControl.InvalidRowHandle)
            {
                if (focused || !OptionsSelection.EnableAppearanceHideSelection)
                {
                    if (OptionsSelection.EnableAppearanceFocusedRow) Overlay(a, Appearance.FocusedRow, skin.AccentColor);
                }
                else Overlay(a, Appearance.HideSelectionRow, Blend(skin.AccentColor, skin.BackColor, 0.6f));
            }
            else if (!filterRow && selected.Contains(rowHandle))
                Overlay(a, Appearance.SelectedRow, Blend(skin.AccentColor, skin.BackColor, 0.5f));
            else if (!filterRow && rowHandle == hotHandle && OptionsSelection.EnableAppearanceHotTrackedRow == DefaultBoolean.True)
                Overlay(a, Appearance.HotTrackedRow, Color.Empty);
            if (focused && column != null && rowHandle == focusedHandle && column == focusedColumn && OptionsSelection.EnableAppearanceFocusedCell)
                Overlay(a, Appearance.FocusedCell, Color.Empty);
            return a;
        }

        internal AppearanceObject GetHeaderAppearance(GridColumn column)
        {
            var a = Merge(column?.AppearanceHeader, Appearance.HeaderPanel);
            if (a.BackColor.IsEmpty) a.BackColor = Skin.HeaderColor;
            if (a.ForeColor.IsEmpty) a.ForeColor = IsDark(a.BackColor) ? Color.White : Color.Black;
            if (a.Font == null) a.Font = GridFont;
            return a;
        }

        // ---------------------------------------------------------------- painting

        internal void PaintCell(DataGridViewCellPaintingEventArgs e)
        {
            e.Handled = true;
            try
            {
                Graphics g = e.Graphics;
                Rectangle r = e.CellBounds;
                GridColumn column = e.ColumnIndex >= 0 && e.ColumnIndex < shownColumns.Count ? shownColumns[e.ColumnIndex] : null;
                if (e.RowIndex < 0)
                {
                    if (column != null) PaintHeader(g, r, column);
                    else headerPainter.DrawObject(new GridColumnInfoArgs(null, r, GetHeaderAppearance(null)) { Graphics = g });
                }
                else if (e.ColumnIndex < 0) PaintIndicator(g, r, HandleOf(e.RowIndex));
                else if (column != null) PaintDataCell(g, r, HandleOf(e.RowIndex), column);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Grid paint error: " + ex);
            }
        }

        private void PaintHeader(Graphics g, Rectangle r, GridColumn column)
        {
            var info = new GridColumnInfoArgs(column, r, GetHeaderAppearance(column)) { Graphics = g };
            var args = new ColumnHeaderCustomDrawEventArgs(g, info, headerPainter);
            CustomDrawColumnHeader?.Invoke(this, args);
            if (!args.Handled) headerPainter.DrawObject(info);
        }

        private void PaintIndicator(Graphics g, Rectangle r, int rowHandle)
        {
            var appearance = GetHeaderAppearance(null);
            var args = new RowIndicatorCustomDrawEventArgs(g, r, rowHandle, appearance, true);
            CustomDrawRowIndicator?.Invoke(this, args);
            if (args.Handled) return;
            headerPainter.DrawObject(new GridColumnInfoArgs(null, r, appearance) { Graphics = g });
            int cx = r.X + r.Width / 2, cy = r.Y + r.Height / 2;
            using (var brush = new SolidBrush(appearance.ForeColor))
            {
                if (rowHandle == GridControl.AutoFilterRowHandle)
                {
                    g.FillPolygon(brush, new[]
                    {
                        new Point(cx - 5, cy - 4), new Point(cx + 5, cy - 4), new Point(cx + 1, cy + 1),
                        new Point(cx + 1, cy + 5), new Point(cx - 1, cy + 5), new Point(cx - 1, cy + 1)
                    });
                }
                else if (rowHandle == GridControl.NewItemRowHandle)
                {
                    GridPaint.DrawText(g, "*", new AppearanceObject { Font = appearance.Font, ForeColor = appearance.ForeColor }, r, HorzAlignment.Center);
                }
                else if (rowHandle == focusedHandle)
                {
                    g.FillPolygon(brush, new[] { new Point(cx - 3, cy - 5), new Point(cx + 2, cy), new Point(cx - 3, cy + 5) });
                }
            }
        }

        private void PaintDataCell(Graphics g, Rectangle r, int rowHandle, GridColumn column)
        {
            var appearance = GetCellAppearance(rowHandle, column);
            object value = GetRowCellValue(rowHandle, column);
            var item = GetDisplayItem(rowHandle, column);
            string text = GetDisplayText(rowHandle, column, value, item);
            using (var pen = new Pen(LineColor))
            {
                g.DrawLine(pen, r.Right - 1, r.Top, r.Right - 1, r.Bottom - 1);
                g.DrawLine(pen, r.Left, r.Bottom - 1, r.Right - 1, r.Bottom - 1);
            }
            var args = new RowCellCustomDrawEventArgs(g, r, appearance, rowHandle, column, value, text, a => DrawCellContent(a, item));
            CustomDrawCell?.Invoke(this, args);
            if (!args.Handled) args.DefaultDraw();
            if (FocusRectStyle == DrawFocusRectStyle.CellFocus && rowHandle == focusedHandle && column == focusedColumn
                && activeEditor == null && Grid != null && Grid.Focused)
                ControlPaint.DrawFocusRectangle(g, new Rectangle(r.X + 1, r.Y + 1, r.Width - 3, r.Height - 3));
        }

        /// <summary>The plain cell: background, then the repository item's own painting or the display text.</summary>
        private void DrawCellContent(RowCellCustomDrawEventArgs a, RepositoryItem item)
        {
            Graphics g = a.Graphics;
            var inner = new Rectangle(a.Bounds.X, a.Bounds.Y, a.Bounds.Width - 1, a.Bounds.Height - 1);
            using (var brush = new SolidBrush(a.Appearance.BackColor)) g.FillRectangle(brush, inner);
            if (a.RowHandle == GridControl.NewItemRowHandle)
            {
                if (string.IsNullOrEmpty(a.DisplayText) && a.Column == shownColumns.FirstOrDefault())
                {
                    var hint = new AppearanceObject { Font = a.Appearance.Font, ForeColor = Color.Gray };
                    GridPaint.DrawText(g, "Click here to add a new row", hint, Rectangle.Inflate(inner, -3, 0), HorzAlignment.Near);
                }
                return;
            }
            bool empty = a.CellValue == null || a.CellValue == DBNull.Value;
            if (item != null && !(empty && a.RowHandle == GridControl.AutoFilterRowHandle) && item.DrawCell(g, inner, a.CellValue)) return;
            var align = IsNumeric(a.Column.ColumnType) && decimal.TryParse(a.DisplayText, NumberStyles.Any, CultureInfo.CurrentCulture, out _)
                ? HorzAlignment.Far : HorzAlignment.Near;
            GridPaint.DrawText(g, a.DisplayText, a.Appearance, Rectangle.Inflate(inner, -3, -1), align);
        }

        // ---------------------------------------------------------------- mouse

        private MouseEventArgs ToControl(MouseEventArgs e)
        {
            var grid = Grid;
            return new MouseEventArgs(e.Button, e.Clicks, e.X + grid.Left, e.Y + grid.Top, e.Delta);
        }

        /// <summary>True when the DataGridView should handle the press too (headers: resizing and moving columns).</summary>
        internal bool OnGridMouseDown(MouseEventArgs e)
        {
            var args = ToControl(e);
            var hit = CalcHitInfo(args.Location);
            bool wasFocused = hit.InRowCell && hit.RowHandle == focusedHandle && hit.Column == focusedColumn;
            downHit = hit;
            resizedSinceDown = false;
            // Handlers get plain MouseEventArgs, and the press is always handled after them; in
            // DevExpress, a handler can set Handled on the DXMouseEventArgs it receives to skip
            // the view's own handling of the press.
            MouseDown?.Invoke(this, args);
            if (!hit.InRow)
            {
                if (hit.InColumnPanel) CloseEditor();
                return true;
            }
            if (!IsValidRowHandle(hit.RowHandle)) return false;
            GridColumn column = hit.InRowCell && hit.Column.OptionsColumn.AllowFocus ? hit.Column
                : focusedColumn ?? shownColumns.FirstOrDefault(c => c.OptionsColumn.AllowFocus);
            if (!SetFocus(hit.RowHandle, column)) return false;
            if (activeEditor == null) Grid?.Focus();
            if (e.Button == MouseButtons.Left && hit.InRowCell && column == hit.Column)
            {
                var mode = OptionsBehavior.EditorShowMode;
                // EditorShowMode.Default is handled here just like MouseDown, whatever the
                // selection options are; in DevExpress, Default opens the editor on mouse down
                // only when multiple row selection is off, and on click when it is on.
                if (mode == EditorShowMode.Default || mode == EditorShowMode.MouseDown || (mode == EditorShowMode.MouseDownFocused && wasFocused))
                    Post(() => ShowEditorAt(hit.RowHandle, column));
            }
            return false;
        }

        internal bool OnGridMouseUp(MouseEventArgs e)
        {
            var args = ToControl(e);
            var hit = CalcHitInfo(args.Location);
            var down = downHit;
            downHit = null;
            MouseUp?.Invoke(this, args);
            // Dragging a header onto another one moves the column there.
            if (down != null && e.Button == MouseButtons.Left && down.InColumn && hit.InColumn && down.Column != hit.Column
                && !resizedSinceDown && OptionsCustomization.AllowColumnMoving)
                down.Column.VisibleIndex = hit.Column.VisibleIndex;
            // A click opens the pressed cell's editor, even when pressing it scrolled the view.
            var mode = OptionsBehavior.EditorShowMode;
            bool sameCell = down != null && down.InRowCell && (hit.RowHandle == down.RowHandle && hit.Column == down.Column
                || Math.Abs(args.X - down.HitPoint.X) + Math.Abs(args.Y - down.HitPoint.Y) <= 4);
            if (sameCell && e.Button == MouseButtons.Left && (mode == EditorShowMode.Click || mode == EditorShowMode.MouseUp))
                Post(() => ShowEditorAt(down.RowHandle, down.Column));
            return down == null || !down.InRow;
        }

        internal void OnGridMouseMove(MouseEventArgs e)
        {
            int hot = GridControl.InvalidRowHandle;
            if (e != null)
            {
                var args = ToControl(e);
                var hit = CalcHitInfo(args.Location);
                if (hit.InRow) hot = hit.RowHandle;
                MouseMove?.Invoke(this, args);
            }
            if (hot != hotHandle)
            {
                int old = hotHandle;
                hotHandle = hot;
                if (OptionsSelection.EnableAppearanceHotTrackedRow == DefaultBoolean.True)
                {
                    InvalidateRow(old);
                    InvalidateRow(hot);
                }
            }
        }

        internal void OnGridDoubleClick() => DoubleClick?.Invoke(this, EventArgs.Empty);

        internal void OnGridColumnWidthChanged(DataGridViewColumn target)
        {
            if (syncing || !(target.Tag is GridColumn column)) return;
            column.SetWidthFromGrid(target.Width);
            resizedSinceDown = true;
            UpdateEditorBounds();
            ColumnWidthChanged?.Invoke(this, new ColumnEventArgs(column));
        }

        /// <summary>A new size changes how many rows fit and whether the scroll bars show.</summary>
        internal void OnGridResized()
        {
            if (syncing) ScheduleLayout();
            else SyncGrid();
        }

        // ---------------------------------------------------------------- keys

        /// <summary>The view's KeyDown, then moving the focus and opening the editor; true when the key was used.</summary>
        internal bool OnGridKeyDown(KeyEventArgs e)
        {
            KeyDown?.Invoke(this, e);
            if (e.Handled) return true;
            var grid = Grid;
            if (grid == null) return false;
            var columns = shownColumns.Where(c => c.OptionsColumn.AllowFocus).ToList();
            int row = LogicalIndexOf(focusedHandle);
            int col = Math.Max(0, columns.IndexOf(focusedColumn));
            int page = Math.Max(1, VisibleScrollRows - 1);
            switch (e.KeyCode)
            {
                case Keys.Up: return MoveFocus(row - 1, col, columns);
                case Keys.Down: return MoveFocus(row + 1, col, columns);
                case Keys.PageUp: return MoveFocus(row - page, col, columns);
                case Keys.PageDown: return MoveFocus(row + page, col, columns);
                case Keys.Left: return MoveFocus(row, col - 1, columns);
                case Keys.Right: return MoveFocus(row, col + 1, columns);
                case Keys.Home: return e.Control ? MoveFocus(0, col, columns) : MoveFocus(row, 0, columns);
                case Keys.End: return e.Control ? MoveFocus(LogicalRows - 1, col, columns) : MoveFocus(row, columns.Count - 1, columns);
                case Keys.F2:
                case Keys.Enter:
                    ShowEditor();
                    return true;
            }
            return false;
        }

        /// <summary>Posts the editor and opens the next (or previous) cell's editor, wrapping to the next row.</summary>
        internal bool OnEditorTab(bool back)
        {
            if (!CloseEditor()) return true;
            var columns = shownColumns.Where(c => c.OptionsColumn.AllowFocus).ToList();
            int col = columns.IndexOf(focusedColumn) + (back ? -1 : 1);
            int row = LogicalIndexOf(focusedHandle);
            if (col < 0) { col = columns.Count - 1; row--; }
            if (col >= columns.Count) { col = 0; row++; }
            if (row >= 0 && row < LogicalRows && MoveFocus(row, col, columns)) ShowEditor();
            return true;
        }

        private bool MoveFocus(int row, int col, List<GridColumn> columns)
        {
            if (LogicalRows == 0) return true;
            row = Math.Max(0, Math.Min(row, LogicalRows - 1));
            col = Math.Max(0, Math.Min(col, columns.Count - 1));
            SetFocus(HandleAtLogical(row), columns.Count > 0 ? columns[col] : null);
            return true;
        }

        /// <summary>Typing on a focused cell opens its editor with the typed character.</summary>
        internal bool OnGridKeyPress(KeyPressEventArgs e)
        {
            if (activeEditor != null || char.IsControl(e.KeyChar)) return false;
            ShowEditor();
            if (activeEditor?.ActiveControl is TextBoxBase box)
            {
                box.Text = e.KeyChar.ToString();
                box.SelectionStart = box.TextLength;
                activeEditor.IsModified = true;
            }
            return activeEditor != null;
        }
    }
}
