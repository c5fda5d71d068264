// Stand-in for the DevExpress GridControl: a control hosting one DataGridView that its GridView drives
// (painting, focus, in-place editors, mouse and keys), written from what src/ uses.
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.LookAndFeel;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Views;
using DevExpress.XtraGrid.Views.Grid;

namespace DevExpress.XtraGrid.Views
{
    public class ViewCollection : Collection<GridView>
    {
    }
}

namespace DevExpress.XtraGrid
{
    /// <summary>A UserControl, not a BaseControl: it paints with the application's default skin.</summary>
    public class GridControl : UserControl
    {
        /// <summary>No row.</summary>
        internal const int InvalidRowHandle = int.MinValue;
        /// <summary>The new-item row.</summary>
        internal const int NewItemRowHandle = int.MinValue + 1;
        /// <summary>The auto-filter row.</summary>
        public const int AutoFilterRowHandle = int.MinValue + 2;

        private GridView mainView;
        private object dataSource;

        public GridControl()
        {
            Grid = new GridDataView(this) { Dock = DockStyle.Fill };
            VScroll = new VScrollBar { Dock = DockStyle.Right, Visible = false };
            HScroll = new HScrollBar { Dock = DockStyle.Bottom, Visible = false };
            VScroll.Scroll += (s, e) => mainView?.ScrollTo(e.NewValue, HScroll.Value);
            HScroll.Scroll += (s, e) => mainView?.ScrollTo(VScroll.Value, e.NewValue);
            Controls.Add(Grid);
            Controls.Add(VScroll);
            Controls.Add(HScroll);
            Size = new Size(400, 200);
            UserLookAndFeel.Default.StyleChanged += DefaultStyleChanged;
        }

        private void DefaultStyleChanged(object sender, EventArgs e)
        {
            if (IsDisposed || Disposing) return;
            mainView?.LayoutChanged();
            Invalidate(true);
        }

        protected override void Dispose(bool disposing)
        {
            UserLookAndFeel.Default.StyleChanged -= DefaultStyleChanged;
            base.Dispose(disposing);
        }

        /// <summary>The DataGridView that shows the main view.</summary>
        internal GridDataView Grid { get; }

        /// <summary>The view scrolls by itself: rows by the vertical bar, non-fixed columns by the horizontal one.</summary>
        internal new VScrollBar VScroll { get; }
        internal new HScrollBar HScroll { get; }

        internal ToolTip ErrorTip { get; } = new ToolTip();

        public GridView MainView
        {
            get => mainView;
            set
            {
                if (mainView == value) return;
                mainView?.Detach();
                mainView = value;
                mainView?.Attach(this);
            }
        }

        public ViewCollection ViewCollection { get; } = new ViewCollection();

        public RepositoryItemList RepositoryItems { get; } = new RepositoryItemList();

        /// <summary>A DataTable, DataView, BindingSource or any list of objects.</summary>
        public object DataSource
        {
            get => dataSource;
            set
            {
                dataSource = value;
                mainView?.OnDataSourceChanged();
            }
        }

        public void RefreshDataSource() => mainView?.RefreshData();

        protected override void OnFontChanged(EventArgs e)
        {
            base.OnFontChanged(e);
            mainView?.LayoutChanged();
        }

        /// <summary>Tab in an open editor moves to the next cell's editor.</summary>
        protected override bool ProcessDialogKey(Keys keyData)
        {
            // Tab is taken only while an editor is open; with none open it leaves the grid,
            // whereas a DevExpress grid by default moves the focus to the next cell.
            if ((keyData & ~Keys.Shift) == Keys.Tab && mainView?.ActiveEditor != null && mainView.OnEditorTab((keyData & Keys.Shift) != 0))
                return true;
            return base.ProcessDialogKey(keyData);
        }

        protected override void OnEnter(EventArgs e)
        {
            base.OnEnter(e);
            mainView?.Invalidate();
        }

        /// <summary>A grid that loses the focus posts its open editor's value and closes it.</summary>
        protected override void OnLeave(EventArgs e)
        {
            mainView?.CloseEditor();
            base.OnLeave(e);
            mainView?.Invalidate();
        }

        /// <summary>The repository items that the grid's columns use.</summary>
        public class RepositoryItemList : Collection<RepositoryItem>
        {
        }
    }

    /// <summary>
    /// The DataGridView under a GridControl. It holds no values: every cell is painted by the view, and
    /// mouse and keys go to the view first.
    /// </summary>
    internal class GridDataView : DataGridView
    {
        private readonly GridControl owner;

        public GridDataView(GridControl owner)
        {
            this.owner = owner;
            DoubleBuffered = true;
            ReadOnly = true;
            AllowUserToAddRows = false;
            AllowUserToDeleteRows = false;
            AllowUserToResizeRows = false;
            MultiSelect = false;
            SelectionMode = DataGridViewSelectionMode.CellSelect;
            ShowCellToolTips = false;
            ShowEditingIcon = false;
            StandardTab = true;
            EnableHeadersVisualStyles = false;
            BorderStyle = BorderStyle.None;
            ScrollBars = ScrollBars.None;
            ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            RowHeadersWidthSizeMode = DataGridViewRowHeadersWidthSizeMode.DisableResizing;
        }

        private GridView View => owner.MainView;

        protected override void OnCellPainting(DataGridViewCellPaintingEventArgs e)
        {
            if (View != null) View.PaintCell(e);
            else base.OnCellPainting(e);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (View == null || View.OnGridMouseDown(e)) base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            if (View == null || View.OnGridMouseUp(e)) base.OnMouseUp(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            View?.OnGridMouseMove(e);
            base.OnMouseMove(e);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            View?.OnGridMouseMove(null);
            base.OnMouseLeave(e);
        }

        protected override void OnDoubleClick(EventArgs e)
        {
            View?.OnGridDoubleClick();
            base.OnDoubleClick(e);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (View == null || !View.OnGridKeyDown(e)) base.OnKeyDown(e);
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            if (View == null || !View.OnGridKeyPress(e)) base.OnKeyPress(e);
        }

        protected override bool ProcessDialogKey(Keys keyData)
        {
            Keys key = keyData & Keys.KeyCode;
            if (View != null && (key == Keys.Enter || key == Keys.Escape) && View.OnGridKeyDown(new KeyEventArgs(keyData)))
                return true;
            return base.ProcessDialogKey(keyData);
        }

        protected override void OnColumnWidthChanged(DataGridViewColumnEventArgs e)
        {
            base.OnColumnWidthChanged(e);
            View?.OnGridColumnWidthChanged(e.Column);
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            View?.ScrollBy(-e.Delta / 120 * 3);
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            View?.OnGridResized();
        }

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            Invalidate();
            View?.OnGridGotFocus();
        }

        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e);
            Invalidate();
        }
    }
}
