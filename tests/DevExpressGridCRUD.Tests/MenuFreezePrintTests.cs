/*
 * Covers the master grid's right-click row menu, the draggable freeze line that pins columns to
 * the left, and the print preview's page shape. The freeze line is driven through its own mouse
 * handlers, with the cursor moved to the drop point between down and up. The preview's first page
 * image is read from the preview control's private page list to check its proportions.
 */
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraGrid.Columns;
using Xunit;
using Grid = UltimateGridControl.UltimateGridControl;

namespace DevExpressGridCRUD.Tests
{
    /// <summary>Jobs 9, 10 and 12: the row context menu, the freeze line and the print preview.</summary>
    public class MenuFreezePrintTests
    {
        [Fact]
        public void RightClickFocusesTheRowAndViewLineDetailsListsItsCells()
        {
            using (var boxes = new MessageBoxes())
            {
                var (form, master, detail) = StartAndBrowseTests.OpenTestForm();
                using (form)
                {
                    var cell = master.GridView.GetViewInfo().GetGridCellInfo(1, master.GridView.Columns["pol_mobile"]);
                    // A right click on row 1 must move the focus there before the menu is used.
                    Ui.Click(SearchSortPageTests.DataGrid(master), cell.Bounds, MouseButtons.Right);
                    Assert.Equal(1, master.GridView.FocusedRowHandle);

                    var menu = (ContextMenuStrip)Ui.Field(master, "rowContextMenu");
                    menu.Items.Cast<ToolStripItem>().First(i => i.Text == "View Line Details").PerformClick();
                    // View Line Details shows one box listing each cell as caption, colon and
                    // value, with lookup columns shown by their display text.
                    Assert.Contains("Κινητό: " + master.GridView.GetRowCellValue(1, "pol_mobile"), boxes.Texts.Single());
                    Assert.Contains("Έργο (Lookup-Simple): " + master.GridView.GetRowCellDisplayText(1, "pol_sector"), boxes.Texts.Single());
                }
            }
        }

        /// <summary>Drags the freeze line and drops it where the pointer is.</summary>
        private static void DragFreezeLineTo(Grid grid, Point gridPoint)
        {
            var line = (Panel)Ui.Field(grid, "freezeLine");
            Ui.Call(line, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 1, 1, 0));
            // The drop point is taken from the cursor's screen position, not from the event
            // arguments, so the cursor is moved there between mouse down and mouse up.
            Cursor.Position = grid.GridControl.PointToScreen(gridPoint);
            Ui.Call(line, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 1, 1, 0));
        }

        [Fact]
        public void FreezeLineFreezesUpToTheDroppedColumnAndUnfreezesOutside()
        {
            using (new MessageBoxes())
            {
                var (form, master, detail) = StartAndBrowseTests.OpenTestForm();
                using (form)
                {
                    var view = master.GridView;
                    // The visible column order before the drag, used to check that freezing pins
                    // columns and that unfreezing restores the original order.
                    var order = view.VisibleColumns.Select(c => c.FieldName).ToList();
                    var target = view.Columns["pol_password"];
                    var header = view.GetViewInfo().ColumnsInfo[target].Bounds;
                    // The line is dropped on the middle of the pol_password header.
                    DragFreezeLineTo(master, new Point(header.Left + header.Width / 2, header.Top + header.Height / 2));

                    int last = order.IndexOf("pol_password");
                    // Every column up to and including pol_password is fixed to the left, and
                    // every column after it is not.
                    Assert.All(order.Take(last + 1), f => Assert.Equal(FixedStyle.Left, view.Columns[f].Fixed));
                    Assert.All(order.Skip(last + 1), f => Assert.Equal(FixedStyle.None, view.Columns[f].Fixed));
                    // The line comes to rest on the right edge of the drop column's header.
                    Assert.Equal(header.Right, ((Panel)Ui.Field(master, "freezeLine")).Left);

                    // Dropping 5 pixels above the bottom of the view, below the headers, unfreezes
                    // every column.
                    DragFreezeLineTo(master, new Point(header.Left, view.ViewRect.Bottom - 5));
                    Assert.All(view.Columns, c => Assert.Equal(FixedStyle.None, c.Fixed));
                    Assert.Equal(order, view.VisibleColumns.Select(c => c.FieldName).ToList());
                }
            }
        }

        [Fact]
        public void PrintShowsALandscapeA4Preview()
        {
            using (new MessageBoxes())
            {
                var (form, master, detail) = StartAndBrowseTests.OpenTestForm();
                Size page = Size.Empty;
                using (form)
                using (Ui.WhenShown<PrintPreviewDialog>(preview =>
                {
                    // The preview control keeps the pages it shows; with no printer the stand-in hands them in.
                    var control = preview.Controls.OfType<PrintPreviewControl>().Single();
                    // The private page_infos field of PrintPreviewControl is read through
                    // reflection to get the images of the shown pages.
                    var pages = (PreviewPageInfo[])typeof(PrintPreviewControl).GetField("page_infos", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(control);
                    page = pages[0].Image.Size;
                    preview.Close();
                }))
                {
                    EditSaveTests.Press(master, "Print");
                    // An A4 sheet is 210 by 297 mm, so a landscape page has a width-to-height
                    // ratio of about 1.41, checked to 2 decimal places.
                    Assert.Equal(297.0 / 210.0, (double)page.Width / page.Height, 2);
                }
            }
        }
    }
}
