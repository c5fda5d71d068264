// Stand-in for the DevExpress grid's view info and hit info (GridHitInfo, GridViewInfo, GridCellInfo,
// column header info and its painter), written from what src/ uses. Bounds are in GridControl client coordinates.
using System.Collections.Generic;
using System.Drawing;
using DevExpress.Utils;
using DevExpress.XtraGrid.Columns;

namespace DevExpress.XtraGrid.Views.Grid.ViewInfo
{
    /// <summary>What lies under a point of the grid.</summary>
    public class GridHitInfo
    {
        internal Point HitPoint { get; set; }
        public bool InColumn { get; internal set; }
        public bool InColumnPanel { get; internal set; }
        public bool InRow { get; internal set; }
        public bool InRowCell { get; internal set; }
        public int RowHandle { get; internal set; } = GridControl.InvalidRowHandle;
        public GridColumn Column { get; internal set; }
    }

    public class GridCellInfo
    {
        internal GridCellInfo(Rectangle bounds, AppearanceObject appearance)
        {
            Bounds = bounds;
            Appearance = appearance;
        }

        public Rectangle Bounds { get; }
        public AppearanceObject Appearance { get; }
    }

    /// <summary>A column header: where it is, its caption and what it paints besides the caption.</summary>
    public class GridColumnInfoArgs
    {
        internal GridColumnInfoArgs(GridColumn column, Rectangle bounds, AppearanceObject appearance)
        {
            Column = column;
            Bounds = bounds;
            Appearance = appearance;
            Caption = column?.GetCaption() ?? "";
        }

        internal GridColumn Column { get; }
        public Rectangle Bounds { get; }
        internal string Caption { get; set; }
        internal AppearanceObject Appearance { get; }

        /// <summary>Glyphs painted inside the header besides its caption.</summary>
        public List<object> InnerElements { get; } = new List<object>();

        internal Graphics Graphics { get; set; }
    }

    public class IndicatorObjectInfoArgs
    {
        internal IndicatorObjectInfoArgs(Rectangle bounds, bool isRowIndicator)
        {
            Bounds = bounds;
            IsRowIndicator = isRowIndicator;
        }

        internal Rectangle Bounds { get; }
        public bool IsRowIndicator { get; }
    }

    /// <summary>Paints a column header the plain way.</summary>
    public class HeaderObjectPainter
    {
        public void DrawObject(GridColumnInfoArgs info)
        {
            Graphics g = info.Graphics;
            if (g == null) return;
            Rectangle r = info.Bounds;
            Color back = info.Appearance.BackColor;
            using (var brush = new System.Drawing.Drawing2D.LinearGradientBrush(r.Height > 0 ? r : new Rectangle(r.X, r.Y, 1, 1),
                System.Windows.Forms.ControlPaint.Light(back, 0.4f), back, 90f))
            {
                g.FillRectangle(brush, r);
            }
            using (var pen = new Pen(System.Windows.Forms.ControlPaint.Dark(back, 0.1f)))
            {
                g.DrawLine(pen, r.Right - 1, r.Top, r.Right - 1, r.Bottom - 1);
                g.DrawLine(pen, r.Left, r.Bottom - 1, r.Right - 1, r.Bottom - 1);
            }
            var text = new Rectangle(r.X + 4, r.Y + 1, r.Width - 8, r.Height - 2);
            GridPaint.DrawText(g, info.Caption, info.Appearance, text, HorzAlignment.Near);
        }
    }

    /// <summary>The layout of a view: cells and column headers as they are shown now.</summary>
    public class GridViewInfo
    {
        private readonly GridView view;

        internal GridViewInfo(GridView view)
        {
            this.view = view;
            ColumnsInfo = new GridColumnsInfo(view);
        }

        public GridColumnsInfo ColumnsInfo { get; }

        /// <summary>The cell as shown, or null when its row or column is not on screen.</summary>
        public GridCellInfo GetGridCellInfo(int rowHandle, GridColumn column)
        {
            Rectangle bounds = view.GetCellBounds(rowHandle, column);
            return bounds.IsEmpty ? null : new GridCellInfo(bounds, view.GetCellAppearance(rowHandle, column));
        }
    }

    public class GridColumnsInfo
    {
        private readonly GridView view;

        internal GridColumnsInfo(GridView view) { this.view = view; }

        /// <summary>The column's header, or null when it is not on screen.</summary>
        public GridColumnInfoArgs this[GridColumn column]
        {
            get
            {
                Rectangle bounds = view.GetHeaderBounds(column);
                return bounds.IsEmpty ? null : new GridColumnInfoArgs(column, bounds, view.GetHeaderAppearance(column));
            }
        }
    }

    /// <summary>Text painting shared by cells, headers and the indicator.</summary>
    internal static class GridPaint
    {
        /// <summary>The text cut to fit the width, ending in "..." when cut.</summary>
        private static string Fit(Graphics g, string text, Font font, int width)
        {
            if (g.MeasureString(text, font).Width <= width) return text;
            int low = 0, high = text.Length;
            while (low < high)
            {
                int mid = (low + high + 1) / 2;
                if (g.MeasureString(text.Substring(0, mid) + "...", font).Width <= width) low = mid;
                else high = mid - 1;
            }
            return text.Substring(0, low) + "...";
        }

        public static void DrawText(Graphics g, string text, AppearanceObject app, Rectangle r, HorzAlignment defaultAlignment)
        {
            if (string.IsNullOrEmpty(text) || r.Width <= 0 || r.Height <= 0) return;
            var options = app.TextOptions;
            var h = options.HAlignment == HorzAlignment.Default ? defaultAlignment : options.HAlignment;
            using (var format = new StringFormat())
            {
                format.Alignment = h == HorzAlignment.Center ? StringAlignment.Center : h == HorzAlignment.Far ? StringAlignment.Far : StringAlignment.Near;
                format.LineAlignment = options.VAlignment == VertAlignment.Top ? StringAlignment.Near
                    : options.VAlignment == VertAlignment.Bottom ? StringAlignment.Far : StringAlignment.Center;
                Font font = app.Font ?? System.Windows.Forms.Control.DefaultFont;
                format.Trimming = options.Trimming == Trimming.None ? StringTrimming.None : StringTrimming.EllipsisCharacter;
                if (options.WordWrap != WordWrap.Wrap)
                {
                    format.FormatFlags |= StringFormatFlags.NoWrap;
                    text = text.Replace("\r\n", " ").Replace('\n', ' ').Replace('\r', ' ');
                    if (options.Trimming != Trimming.None) text = Fit(g, text, font, r.Width);
                }
                using (var brush = new SolidBrush(app.ForeColor.IsEmpty ? Color.Black : app.ForeColor))
                {
                    g.DrawString(text, font, brush, r, format);
                }
            }
        }
    }
}
