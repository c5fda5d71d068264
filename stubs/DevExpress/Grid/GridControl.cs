// Stand-in for the DevExpress GridControl: a control hosting one DataGridView that its GridView drives
// (painting, focus, in-place editors, mouse and keys), written from what src/ uses.
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Windows.Forms;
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
    public class GridControl : BaseControl
    {
        /// <summary>No row.</summary>
        public const int InvalidRowHandle = int.MinValue;
        /// <summary>The new-item row.</summary>
        public const int NewItemRowHandle = int.MinValue + 1;
        /// <summary>The auto-filter row.</summary>
        public const int AutoFilterRowHandle = int.MinValue + 2;

        private GridView mainView;
        private object dataSource;

        public GridControl()
        {
            Grid = new GridDataView(this) { Dock = DockStyle.Fill };
            Controls.Add(Grid);
            Size = new Size(400, 200);
        }

        /// <summary>The DataGridView that shows the main view.</summary>
        internal GridDataView Grid { get; }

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

        protected override void OnLookAndFeelChanged()
        {
            mainView?.LayoutChanged();
            base.OnLookAndFeelChanged();
        }

        protected override void OnFontChanged(EventArgs e)
        {
            base.OnFontChanged(e);
            mainView?.LayoutChanged();
        }

        protected override void OnEnter(EventArgs e)
        {
            base.OnEnter(e);
            mainView?.Invalidate();
        }

        protected override void OnLeave(EventArgs e)
        {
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

        protected override void OnColumnDisplayIndexChanged(DataGridViewColumnEventArgs e)
        {
            base.OnColumnDisplayIndexChanged(e);
            View?.OnGridColumnMoved();
        }

        protected override void OnScroll(ScrollEventArgs e)
        {
            base.OnScroll(e);
            View?.OnGridScroll();
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            View?.OnGridScroll();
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
