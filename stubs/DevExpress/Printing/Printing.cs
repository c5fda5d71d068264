// Stand-in for the DevExpress printing and export types (XtraPrinting: export options, PrintingSystem,
// PrintableComponentLink, PrintTool; Printing.ExportHelpers), written from what src/ calls. Grids are
// exported as a plain table of the visible columns' captions and the rows' display texts: xlsx through
// MiniExcel, pdf through PDFsharp with the DejaVu Sans font, print preview through WinForms' PrintPreviewDialog.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;

namespace DevExpress.Printing.ExportHelpers
{
    /// <summary>Only the namespace is used by src/ (a using directive).</summary>
    internal static class ExportHelpersNamespace
    {
    }
}

namespace DevExpress.XtraPrinting
{
    /// <summary>
    /// Has no members, while the DevExpress class carries xlsx settings such as SheetName.
    /// </summary>
    public class XlsxExportOptions
    {
    }

    /// <summary>
    /// Has no members, while the DevExpress class carries pdf settings such as PageRange.
    /// </summary>
    public class PdfExportOptions
    {
    }

    /// <summary>Holds the document a link creates, until a PrintTool shows it.</summary>
    public class PrintingSystem : IDisposable
    {
        internal GridTable Table = new GridTable();
        internal bool Landscape;
        internal PaperKind PaperKind = PaperKind.A4;

        /// <summary>
        /// Frees nothing here, while the DevExpress PrintingSystem is a component whose Dispose
        /// releases the document it built.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class PrintableComponentLink
    {
        private readonly PrintingSystem printingSystem;

        public PrintableComponentLink(PrintingSystem printingSystem)
        {
            this.printingSystem = printingSystem;
        }

        public object Component { get; set; }
        public bool Landscape { get; set; }
        public PaperKind PaperKind { get; set; } = PaperKind.A4;

        public void CreateDocument()
        {
            // Only a GridControl whose MainView is a GridView gives rows, and any other component
            // leaves an empty table, whereas DevExpress prints any IPrintable component.
            var view = (Component as DevExpress.XtraGrid.GridControl)?.MainView as GridView;
            printingSystem.Table = view != null ? GridTable.From(view) : new GridTable();
            printingSystem.Landscape = Landscape;
            printingSystem.PaperKind = PaperKind;
        }
    }

    public class PrintTool
    {
        private readonly PrintingSystem printingSystem;

        public PrintTool(PrintingSystem printingSystem)
        {
            this.printingSystem = printingSystem;
        }

        public void ShowPreviewDialog()
        {
            var table = printingSystem.Table;
            // Sizes are in hundredths of an inch: A4 gives 827 by 1169, and every other PaperKind
            // falls back to Letter's 850 by 1100, so landscape A4 becomes 1169 by 827; DevExpress
            // sizes the page by the chosen PaperKind itself.
            var paper = printingSystem.PaperKind == PaperKind.A4 ? new Size(827, 1169) : new Size(850, 1100);
            var page = printingSystem.Landscape ? new Size(paper.Height, paper.Width) : paper;
            using (var doc = new PrintDocument())
            using (var dialog = new PrintPreviewDialog { Document = doc, Width = 1000, Height = 750 })
            {
                doc.DefaultPageSettings.Landscape = printingSystem.Landscape;
                doc.DefaultPageSettings.PaperSize = new PaperSize(printingSystem.PaperKind.ToString(), paper.Width, paper.Height);
                doc.DefaultPageSettings.Margins = new Margins(40, 40, 40, 40);
                int index = 0;
                doc.BeginPrint += (s, e) => index = 0;
                doc.PrintPage += (s, e) => e.HasMorePages = DrawPage(e.Graphics, table, index++, e.MarginBounds);
                // Mono's preview control takes its pages from the printer and shows none when no printer is
                // installed: then it is handed the pages drawn here, at 100 dpi like a printer's page units.
                var pageInfos = typeof(PrintPreviewControl).GetField("page_infos", BindingFlags.NonPublic | BindingFlags.Instance);
                if (pageInfos != null && !doc.PrinterSettings.IsValid)
                {
                    var pages = new List<PreviewPageInfo>();
                    for (bool more = true; more;)
                    {
                        var image = new Bitmap(page.Width, page.Height);
                        image.SetResolution(100, 100);
                        using (var g = Graphics.FromImage(image))
                        {
                            g.Clear(Color.White);
                            more = DrawPage(g, table, pages.Count, new Rectangle(40, 40, page.Width - 80, page.Height - 80));
                        }
                        pages.Add(new PreviewPageInfo(image, page));
                    }
                    pageInfos.SetValue(dialog.PrintPreviewControl, pages.ToArray());
                }
                dialog.ShowDialog();
            }
        }

        private static bool DrawPage(Graphics g, GridTable table, int page, Rectangle bounds)
        {
            using (var font = new Font("DejaVu Sans", 8f))
            using (var bold = new Font("DejaVu Sans", 8f, FontStyle.Bold))
            using (var format = new StringFormat { Trimming = StringTrimming.EllipsisCharacter, FormatFlags = StringFormatFlags.NoWrap, LineAlignment = StringAlignment.Center })
            {
                return table.DrawPage(page, bounds.Left, bounds.Top, bounds.Width, bounds.Height, font.GetHeight(g) + 6,
                    (text, isBold) => g.MeasureString(text, isBold ? bold : font).Width,
                    (text, isBold, x, y, w, h) =>
                    {
                        var r = new RectangleF((float)x, (float)y, (float)w, (float)h);
                        if (isBold)
                            g.FillRectangle(Brushes.Gainsboro, r);
                        g.DrawRectangle(Pens.Gray, r.X, r.Y, r.Width, r.Height);
                        g.DrawString(text, isBold ? bold : font, Brushes.Black, new RectangleF(r.X + 2, r.Y, r.Width - 4, r.Height), format);
                    });
            }
        }
    }

    /// <summary>The exports that GridView.ExportToXlsx and ExportToPdf hand on to.</summary>
    public static class GridExport
    {
        public static void Xlsx(GridView view, string path)
        {
            var table = GridTable.From(view);
            var sheet = new List<Dictionary<string, object>>();
            foreach (var cells in new[] { table.Captions.ToArray() }.Concat(table.Rows))
            {
                var row = new Dictionary<string, object>();
                for (int i = 0; i < cells.Length; i++)
                    row["C" + i] = cells[i];
                sheet.Add(row);
            }
            MiniExcelLibs.MiniExcel.SaveAs(path, sheet, printHeader: false, overwriteFile: true);
        }

        public static void Pdf(GridView view, string path)
        {
            var table = GridTable.From(view);
            DejaVuFontResolver.Install();
            var font = new XFont("DejaVu Sans", 8);
            var bold = new XFont("DejaVu Sans", 8, XFontStyleEx.Bold);
            using (var doc = new PdfDocument())
            {
                bool more = true;
                for (int page = 0; more; page++)
                {
                    var pdfPage = doc.AddPage();
                    pdfPage.Size = PdfSharp.PageSize.A4;
                    pdfPage.Orientation = table.Captions.Count > 6 ? PdfSharp.PageOrientation.Landscape : PdfSharp.PageOrientation.Portrait;
                    using (var g = XGraphics.FromPdfPage(pdfPage))
                    {
                        double w = pdfPage.Width.Point, h = pdfPage.Height.Point;
                        more = table.DrawPage(page, 30, 30, w - 60, h - 60, 14,
                            (text, isBold) => g.MeasureString(text, isBold ? bold : font).Width,
                            (text, isBold, x, y, cw, ch) =>
                            {
                                var r = new XRect(x, y, cw, ch);
                                if (isBold)
                                    g.DrawRectangle(XBrushes.Gainsboro, r);
                                g.DrawRectangle(new XPen(XColors.Gray, 0.5), r);
                                g.DrawString(text, isBold ? bold : font, XBrushes.Black, new XRect(x + 2, y, cw - 4, ch), XStringFormats.CenterLeft);
                            });
                    }
                }
                doc.Save(path);
            }
        }
    }

    /// <summary>Reads a font file of Debian's fonts-dejavu-core for PDFsharp.</summary>
    internal class DejaVuFontResolver : IFontResolver
    {
        private const string Folder = "/usr/share/fonts/truetype/dejavu/";
        private static readonly object Gate = new object();

        public static void Install()
        {
            lock (Gate)
            {
                if (!(GlobalFontSettings.FontResolver is DejaVuFontResolver))
                    GlobalFontSettings.FontResolver = new DejaVuFontResolver();
            }
        }

        public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
        {
            return new FontResolverInfo(isBold ? "DejaVuSans-Bold" : "DejaVuSans");
        }

        public byte[] GetFont(string faceName)
        {
            return File.ReadAllBytes(Folder + faceName + ".ttf");
        }
    }

    /// <summary>A grid's visible captions and display texts, laid out as a paginated table.</summary>
    internal class GridTable
    {
        public List<string> Captions = new List<string>();
        public List<string[]> Rows = new List<string[]>();

        public static GridTable From(GridView view)
        {
            var table = new GridTable();
            var columns = view.VisibleColumns.Cast<GridColumn>().ToList();
            table.Captions = columns.Select(c => string.IsNullOrEmpty(c.Caption) ? c.FieldName : c.Caption).ToList();
            for (int handle = 0; handle < view.RowCount; handle++)
                table.Rows.Add(columns.Select(c => view.GetRowCellDisplayText(handle, c) ?? "").ToArray());
            return table;
        }

        /// <summary>Draws page <paramref name="page"/> (caption row, then as many rows as fit); true when more pages follow.</summary>
        public bool DrawPage(int page, double left, double top, double width, double height, double rowHeight,
            Func<string, bool, double> measure, Action<string, bool, double, double, double, double> cell)
        {
            int perPage = Math.Max(1, (int)(height / rowHeight) - 1);
            var widths = Captions.Select((c, i) => Rows.Take(200).Select(r => measure(r[i], false))
                .Concat(new[] { measure(c, true) }).Max() + 8).ToArray();
            double total = widths.Sum();
            double x = left;
            for (int i = 0; i < widths.Length; i++)
            {
                widths[i] = total > width ? widths[i] * width / total : widths[i];
                cell(Fit(Captions[i], true, widths[i] - 4, measure), true, x, top, widths[i], rowHeight);
                x += widths[i];
            }
            int first = page * perPage;
            for (int r = first; r < Math.Min(Rows.Count, first + perPage); r++)
            {
                x = left;
                for (int i = 0; i < widths.Length; i++)
                {
                    cell(Fit(Rows[r][i].Replace("\r\n", " ").Replace('\n', ' '), false, widths[i] - 4, measure), false, x, top + (r - first + 1) * rowHeight, widths[i], rowHeight);
                    x += widths[i];
                }
            }
            return first + perPage < Rows.Count;
        }

        private static string Fit(string text, bool bold, double width, Func<string, bool, double> measure)
        {
            if (measure(text, bold) <= width)
                return text;
            int n = text.Length;
            while (n > 0 && measure(text.Substring(0, n) + "…", bold) > width)
                n--;
            return text.Substring(0, n) + "…";
        }
    }
}
