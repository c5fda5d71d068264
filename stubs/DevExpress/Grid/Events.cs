// Stand-in for the DevExpress grid's event arguments, delegates and small enums, written from what src/ uses.
using System;
using System.Collections.Generic;
using System.Drawing;
using DevExpress.Utils;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;

namespace DevExpress.Data
{
    public enum ColumnSortOrder { None, Ascending, Descending }
}

namespace DevExpress.XtraGrid
{
    /// <summary>How the filter row compares a column: by display text or by the stored value.</summary>
    public enum ColumnFilterMode { Value, DisplayText }
}

namespace DevExpress.XtraGrid.Views.Base
{
    /// <summary>
    /// Holds only two of the library's values; the DevExpress enum also has ShowForFocusedRow,
    /// ShowForFocusedCell and ShowOnlyInEditor.
    /// </summary>
    public enum ShowButtonModeEnum { Default, ShowAlways }

    /// <summary>A cell of the view: a row handle and a column.</summary>
    public class GridCell
    {
        public GridCell(int rowHandle, GridColumn column)
        {
            RowHandle = rowHandle;
            Column = column;
        }

        public int RowHandle { get; }
        public GridColumn Column { get; }
    }

    public class ColumnEventArgs : EventArgs
    {
        public ColumnEventArgs(GridColumn column) { Column = column; }
        public GridColumn Column { get; }
    }

    /// <summary>
    /// Carries no Value, unlike the DevExpress CellValueChangedEventArgs, whose Value gives the new
    /// cell value.
    /// </summary>
    public class CellValueChangedEventArgs : EventArgs
    {
        public CellValueChangedEventArgs(int rowHandle, GridColumn column)
        {
            RowHandle = rowHandle;
            Column = column;
        }

        public int RowHandle { get; }
        public GridColumn Column { get; }
    }

    public class FocusedRowChangedEventArgs : EventArgs
    {
        public FocusedRowChangedEventArgs(int prevFocusedRowHandle, int focusedRowHandle)
        {
            PrevFocusedRowHandle = prevFocusedRowHandle;
            FocusedRowHandle = focusedRowHandle;
        }

        public int PrevFocusedRowHandle { get; }
        public int FocusedRowHandle { get; }
    }

    /// <summary>Asks which editor a cell uses; RepositoryItem may be replaced.</summary>
    public class CustomRowCellEditEventArgs : EventArgs
    {
        public CustomRowCellEditEventArgs(int rowHandle, GridColumn column, RepositoryItem item)
        {
            RowHandle = rowHandle;
            Column = column;
            RepositoryItem = item;
        }

        public int RowHandle { get; }
        public GridColumn Column { get; }
        public RepositoryItem RepositoryItem { get; set; }
    }

    public class RowFilterEventArgs : EventArgs
    {
        public bool Visible { get; set; }
        public bool Handled { get; set; }
    }

    public delegate void RowFilterEventHandler(object sender, RowFilterEventArgs e);

    public class CustomColumnDisplayTextEventArgs : EventArgs
    {
        public CustomColumnDisplayTextEventArgs(GridColumn column, object value, string displayText)
        {
            Column = column;
            Value = value;
            DisplayText = displayText;
        }

        public GridColumn Column { get; }
        public object Value { get; }
        public string DisplayText { get; set; }
    }

    /// <summary>Raised before an editor's value is written into its cell; Valid=false keeps the editor open.</summary>
    public class BaseContainerValidateEditorEventArgs : EventArgs
    {
        public BaseContainerValidateEditorEventArgs(object value) { Value = value; }
        public object Value { get; set; }
        public bool Valid { get; set; } = true;
        public string ErrorText { get; set; }
    }

    /// <summary>Paints one data cell; DefaultDraw paints it the plain way with the current Appearance.</summary>
    public class RowCellCustomDrawEventArgs : EventArgs
    {
        private readonly Action<RowCellCustomDrawEventArgs> defaultDraw;

        internal RowCellCustomDrawEventArgs(Graphics graphics, Rectangle bounds, AppearanceObject appearance, int rowHandle,
            GridColumn column, object cellValue, string displayText, Action<RowCellCustomDrawEventArgs> defaultDraw)
        {
            Graphics = graphics;
            Bounds = bounds;
            Appearance = appearance;
            RowHandle = rowHandle;
            Column = column;
            CellValue = cellValue;
            DisplayText = displayText;
            this.defaultDraw = defaultDraw;
        }

        public Graphics Graphics { get; }
        public Rectangle Bounds { get; }
        public AppearanceObject Appearance { get; }
        public int RowHandle { get; }
        public GridColumn Column { get; }
        /// <summary>
        /// CellValue and DisplayText are internal here, so handlers cannot read them, whereas
        /// DevExpress exposes both publicly and lets a handler set DisplayText.
        /// </summary>
        internal object CellValue { get; }
        internal string DisplayText { get; }
        public bool Handled { get; set; }
        internal bool Drawn { get; private set; }

        public void DefaultDraw()
        {
            if (Drawn) return;
            Drawn = true;
            defaultDraw(this);
        }
    }
}

namespace DevExpress.XtraGrid.Views.Grid
{
    using DevExpress.XtraGrid.Views.Base;

    public enum NewItemRowPosition { None, Top, Bottom }
    public enum DrawFocusRectStyle { None, CellFocus, RowFocus }

    public class InitNewRowEventArgs : EventArgs
    {
        public InitNewRowEventArgs(int rowHandle) { RowHandle = rowHandle; }
        public int RowHandle { get; }
    }

    public delegate void InitNewRowEventHandler(object sender, InitNewRowEventArgs e);

    /// <summary>Lets a handler change one cell's appearance before it is painted.</summary>
    public class RowCellStyleEventArgs : EventArgs
    {
        /// <summary>
        /// Carries only the row handle and the appearance, while the DevExpress
        /// RowCellStyleEventArgs also gives the cell's Column and CellValue.
        /// </summary>
        internal RowCellStyleEventArgs(int rowHandle, AppearanceObject appearance)
        {
            RowHandle = rowHandle;
            Appearance = appearance;
        }

        public int RowHandle { get; }
        public AppearanceObject Appearance { get; }
    }

    public class ColumnHeaderCustomDrawEventArgs : EventArgs
    {
        internal ColumnHeaderCustomDrawEventArgs(Graphics graphics, GridColumnInfoArgs info, HeaderObjectPainter painter)
        {
            Graphics = graphics;
            Info = info;
            Painter = painter;
        }

        public Graphics Graphics { get; }
        public GridColumnInfoArgs Info { get; }
        public HeaderObjectPainter Painter { get; }
        public GridColumn Column => Info.Column;
        public Rectangle Bounds => Info.Bounds;
        public bool Handled { get; set; }
    }

    /// <summary>Paints the row indicator (the row header at the left of a row).</summary>
    public class RowIndicatorCustomDrawEventArgs : EventArgs
    {
        internal RowIndicatorCustomDrawEventArgs(Graphics graphics, Rectangle bounds, int rowHandle, AppearanceObject appearance, bool isRowIndicator)
        {
            Graphics = graphics;
            Cache = new GraphicsCache(graphics);
            Bounds = bounds;
            RowHandle = rowHandle;
            Appearance = appearance;
            Info = new IndicatorObjectInfoArgs(bounds, isRowIndicator);
        }

        public Graphics Graphics { get; }
        public GraphicsCache Cache { get; }
        public Rectangle Bounds { get; }
        public int RowHandle { get; }
        public AppearanceObject Appearance { get; }
        public IndicatorObjectInfoArgs Info { get; }
        public bool Handled { get; set; }
    }
}
