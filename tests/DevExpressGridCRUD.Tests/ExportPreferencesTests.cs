/*
 * Checks the grid's Excel and PDF exports, the preferences dialog and the fallbacks for missing
 * user settings. Exported files are read back as text: the .xlsx by reading the parts under xl/
 * from its zip archive, the PDF through pdftotext, so assertions see what a reader of the file
 * sees. File dialogs are answered with a fixed temp path, and the files are deleted first so that
 * a file left from an earlier run cannot pass the test. Preferences are checked in the users table
 * and again after the form is reopened on the same databases.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows.Forms;
using DevExpress.LookAndFeel;
using DevExpress.XtraEditors;
using Xunit;

namespace DevExpressGridCRUD.Tests
{
    /// <summary>Jobs 11 and 13 and the user settings of job 1: export, preferences and their fallbacks.</summary>
    public class ExportPreferencesTests
    {
        /// <summary>The text of every part of an .xlsx file's workbook.</summary>
        private static string SheetText(string xlsx)
        {
            // An .xlsx file is a zip archive. Joining every entry under xl/ puts the shared
            // strings and the sheet XML into one string, which is enough for Contains checks but
            // does not keep cell order.
            using (var zip = ZipFile.OpenRead(xlsx))
                return string.Concat(zip.Entries.Where(e => e.FullName.StartsWith("xl/")).Select(e => new StreamReader(e.Open()).ReadToEnd()));
        }

        [Fact]
        public void ExportsHoldCaptionsAndRowTextsWithMaskedPasswords()
        {
            string xlsx = Path.Combine(Path.GetTempPath(), "grid-export.xlsx");
            string pdf = Path.Combine(Path.GetTempPath(), "grid-export.pdf");
            File.Delete(xlsx);
            File.Delete(pdf);
            using (var boxes = new MessageBoxes())
            {
                var (form, master, detail) = StartAndBrowseTests.OpenTestForm();
                using (form)
                {
                    // The first row's values are captured before exporting. The project is taken
                    // as display text, since the export must show the lookup caption rather than
                    // the key.
                    string mobile = master.GridView.GetRowCellValue(0, "pol_mobile").ToString();
                    string password = master.GridView.GetRowCellValue(0, "pol_password").ToString();
                    string project = master.GridView.GetRowCellDisplayText(0, "pol_sector");
                    using (Ui.AnswerFileDialogs(xlsx))
                    {
                        EditSaveTests.Press(master, "Export to Excel");
                        Ui.Pump(() => boxes.Texts.Contains("Exported to Excel!"));
                    }
                    using (Ui.AnswerFileDialogs(pdf))
                    {
                        EditSaveTests.Press(master, "Export to PDF");
                        Ui.Pump(() => boxes.Texts.Contains("Exported to PDF!"));
                    }
                    // After both exports the password cell still holds the real password.
                    Assert.Equal(password, master.GridView.GetRowCellValue(0, "pol_password"));

                    string sheet = SheetText(xlsx);
                    // Given - as its output, pdftotext writes the extracted text to standard
                    // output, which is read in full.
                    var pdfText = Process.Start(new ProcessStartInfo("pdftotext", $"\"{pdf}\" -") { RedirectStandardOutput = true, UseShellExecute = false }).StandardOutput.ReadToEnd();
                    foreach (var text in new[] { sheet, pdfText })
                    {
                        Assert.Contains("Κινητό", text);
                        Assert.Contains(mobile, text);
                        Assert.Contains(project, text);
                        // A password is shown as one ● per character, so a 6-character password
                        // becomes six dots, and its plain text appears nowhere.
                        Assert.Contains(new string('●', password.Length), text);
                        Assert.DoesNotContain(password, text);
                    }

                    // An export that fails on a file in use leaves the passwords in the grid.
                    using (new FileStream(xlsx, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                    using (Ui.AnswerFileDialogs(xlsx))
                        Assert.ThrowsAny<IOException>(() => EditSaveTests.Press(master, "Export to Excel"));
                    // The FileStream above holds the file with FileShare.None, so the export fails
                    // with an IOException out of the click, and the password cell must still hold
                    // the real password afterwards.
                    Assert.Equal(password, master.GridView.GetRowCellValue(0, "pol_password"));
                }
            }
        }

        [Fact]
        public void ExportedCheckBoxColumnsHoldTheirValues()
        {
            string xlsx = Path.Combine(Path.GetTempPath(), "bit-export.xlsx");
            File.Delete(xlsx);
            using (var boxes = new MessageBoxes())
            using (var host = new Form())
            {
                var grid = SearchSortPageTests.StatusGrid(host);
                using (Ui.AnswerFileDialogs(xlsx))
                {
                    EditSaveTests.Press(grid, "Export to Excel");
                    Ui.Pump(() => boxes.Texts.Contains("Exported to Excel!"));
                }
                string sheet = SheetText(xlsx);
                // Check-box cells must be written into the sheet XML as the texts True and False,
                // not left empty.
                Assert.Contains(">True<", sheet);
                Assert.Contains(">False<", sheet);
            }
        }

        [Fact]
        public void SavedPreferencesAreStoredAndAppliedOnTheNextLoad()
        {
            using (new MessageBoxes())
            {
                var (form, master, detail) = StartAndBrowseTests.OpenTestForm();
                using (form)
                using (Ui.WhenShown<PreferencesForm>(dialog =>
                {
                    var pickers = Ui.Find<ComboBoxEdit>(dialog).ToList();
                    // The first picker takes font size 12 and the third takes the skin. Save is
                    // raised through OnClick from inside the handler that runs when the dialog is
                    // shown.
                    pickers[0].SelectedItem = 12;
                    pickers[2].SelectedItem = "Ocean";
                    Ui.Call(Ui.Find<SimpleButton>(dialog).First(b => b.Text == "Save"), "OnClick", EventArgs.Empty);
                }))
                {
                    EditSaveTests.Press(master, "Preferences");
                    Assert.Equal(12, (int)master.GridView.Appearance.Row.Font.Size);
                    Assert.Equal("Ocean", UserLookAndFeel.Default.ActiveSkinName);
                }
                // Both settings are stored on user 1's row, the font size as a number.
                var stored = Ui.Query("goldenbase.mdb", "SELECT u_font, u_skin FROM users WHERE u_id = 1").Single();
                Assert.Equal("12", stored[0].ToString());
                Assert.Equal("Ocean", stored[1]);

                // The skin is reset first, so the second load has to apply the stored skin rather
                // than keep the one already active.
                UserLookAndFeel.Default.SetSkinStyle("Basic");
                (form, master, detail) = StartAndBrowseTests.OpenTestForm(freshDatabases: false);
                using (form)
                {
                    Assert.Equal(12, (int)master.GridView.Appearance.Row.Font.Size);
                    Assert.Equal("Ocean", UserLookAndFeel.Default.ActiveSkinName);

                    // Cancel restores a fractional font size in full.
                    master.Font = new Font(master.Font.Name, 9.75f);
                    // The dialog is cancelled. Cancel must put back the size as it was, 9.75 and
                    // not a rounded 9 or 10, on both the control and the grid rows.
                    using (Ui.WhenShown<PreferencesForm>(dialog => Ui.Call(Ui.Find<SimpleButton>(dialog).First(b => b.Text == "Cancel"), "OnClick", EventArgs.Empty)))
                        EditSaveTests.Press(master, "Preferences");
                    Assert.Equal(9.75f, master.Font.Size);
                    Assert.Equal(9.75f, master.GridView.Appearance.Row.Font.Size);
                }
            }
        }

        [Fact]
        public void UserSettingsFallBackToArial8AndBasic()
        {
            Ui.FreshDatabases();
            using (var form = new Form())
            {
                Ui.Show(form);
                string connection = Ui.AccessConnection;
                // The first call applies the settings from the fresh database. The second call,
                // after the font, font name and skin columns are cleared, must fall back to Arial
                // 8 and the Basic skin.
                UIStyler.ApplyFontAndSkinFromUserSettings(connection, 1);
                Ui.Query("goldenbase.mdb", "UPDATE users SET u_font = NULL, u_font_name = NULL, u_skin = NULL WHERE u_id = 1");
                UIStyler.ApplyFontAndSkinFromUserSettings(connection, 1);
                Assert.Equal(8, form.Font.Size);
                // The expected name comes from a new Arial Font, so the check holds even when the
                // system maps Arial to another font.
                Assert.Equal(new Font("Arial", 8).Name, form.Font.Name);
                Assert.Equal("Basic", UserLookAndFeel.Default.ActiveSkinName);
            }
        }
    }
}
