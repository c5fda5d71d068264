/*
 * Lets the user preview and choose a font size, font name and DevExpress skin, applying each
 * combo-box change live to every open form and to the grid passed into the constructor. The
 * constructor records the starting values, builds the controls, and only then wires the change
 * handlers. Each handler disables the dialog, rebuilds one Font from both font combos, pushes it
 * through UIStyler.ApplyFontRecursive and the grid helpers, then re-enables the dialog in a
 * finally block. Save copies the combo values into the New* properties for the caller. Cancel
 * restores the starting font and skin everywhere before setting DialogResult.Cancel.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.LookAndFeel;
using DevExpress.Skins;
using DevExpress.XtraEditors;
using UltimateGridControl;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Views;
using DevExpress.XtraGrid.Views.Grid;

public class PreferencesForm : Form
{
    /// <summary>
    /// Grid supplied by the caller. ApplyFontAndSkinToUltimateGridControls restyles its view and
    /// repository editors directly, while other grids are reached by walking the open forms.
    /// </summary>
    private UltimateGridControl.UltimateGridControl ultimateGrid;
    /// <summary>
    /// Written once in the constructor, together with InitialFontName and InitialSkin.
    /// BtnCancel_Click rebuilds the starting font and skin from them.
    /// </summary>
    private float InitialFontSize;
    private string InitialFontName;
    private string InitialSkin;
    ComboBoxEdit cbFontSize;
    ComboBoxEdit cbFontName;
    ComboBoxEdit cbSkin;
    /// <summary>
    /// Every handler disables these buttons and the three combos before calling
    /// Application.DoEvents and re-enables them in finally, so clicks pumped during a restyle
    /// cannot reach them and start another one.
    /// </summary>
    SimpleButton btnSave, btnCancel;

    public PreferencesForm(UltimateGridControl.UltimateGridControl gridControl)
    {
        ultimateGrid = gridControl;
        // Font.Size is a float and the cast truncates it, so a 9.75pt grid font offers 9 in the
        // size picker. Cancel restores the full 9.75pt kept in InitialFontSize.
        NewFontSize = (int)ultimateGrid.Font.Size;
        NewFontName = ultimateGrid.Font.Name;
        // NewSkin must be set before InitializeControls runs, because that method passes it to the
        // instance ApplyFontRecursive to give each new control its own skin name.
        NewSkin = UserLookAndFeel.Default.SkinName;

        // Store initial values for cancel operation
        InitialFontSize = ultimateGrid.Font.Size;
        InitialFontName = NewFontName;
        InitialSkin = NewSkin;
        
        // Initialize controls
        InitializeControls(NewFontSize, InitialFontName, InitialSkin);

        // Set controls to show current preferences
        cbFontSize.SelectedItem = NewFontSize;
        cbFontName.SelectedItem = ultimateGrid.Font.Name;
        cbSkin.SelectedItem = UserLookAndFeel.Default.SkinName;

        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        StartPosition = FormStartPosition.CenterParent;
    }

    /// <summary>
    /// The caller reads these properties after the dialog ends. After the constructor, only
    /// BtnSave_Click and BtnCancel_Click overwrite NewFontSize and NewFontName, while
    /// CbSkin_SelectedIndexChanged also updates NewSkin as soon as a skin has been applied.
    /// </summary>
    public int NewFontSize { get; private set; }
    public string NewFontName { get; private set; }
    public string NewSkin { get; private set; }

    /// <summary>
    /// Builds labels, three list-only combos and two buttons at fixed pixel positions, all sharing
    /// one Font made from the starting name and the truncated size. Each combo's selection is set
    /// before the SelectedIndexChanged handlers are attached near the end, so filling the form does
    /// not trigger a restyle.
    /// </summary>
    void InitializeControls(int currentFontSize, string currentFontName, string currentSkin)
    {
        // Create a font object
        Font customFont = new Font(currentFontName, currentFontSize);

        // Font Size Control
        var label1 = new LabelControl { Text = "Font Size:", Location = new Point(20, 20), Size = new Size(100, 20), Font = customFont };
        cbFontSize = new ComboBoxEdit { Location = new Point(150, 20), Size = new Size(200, 24), Font = customFont };
        // DisableTextEditor stops the user from typing a size, so the handlers that pass this
        // combo's Text to float.Parse get a value picked from the list.
        cbFontSize.Properties.TextEditStyle = TextEditStyles.DisableTextEditor;
        // Enumerable.Range(8, 20) yields 20 sizes, 8 through 27. They are boxed as object so that
        // an int assigned to SelectedItem can match an item.
        cbFontSize.Properties.Items.AddRange(Enumerable.Range(8, 20).Select(i => (object)i).ToArray());
        cbFontSize.SelectedItem = currentFontSize;

        // Font Name Control
        var label2 = new LabelControl { Text = "Font Name:", Location = new Point(20, 60), Size = new Size(100, 20), Font = customFont };
        cbFontName = new ComboBoxEdit { Location = new Point(150, 60), Size = new Size(200, 24), Font = customFont };
        cbFontName.Properties.TextEditStyle = TextEditStyles.DisableTextEditor;
        cbFontName.Properties.Items.AddRange(FontFamily.Families.Select(f => (object)f.Name).ToArray());
        cbFontName.SelectedItem = currentFontName;

        // Skin Control
        var label3 = new LabelControl { Text = "Skin:", Location = new Point(20, 100), Size = new Size(100, 20), Font = customFont };
        cbSkin = new ComboBoxEdit { Location = new Point(150, 100), Size = new Size(200, 24), Font = customFont };
        cbSkin.Properties.TextEditStyle = TextEditStyles.DisableTextEditor;
        
        // Fill with the names of the available skins
        foreach (SkinContainer skinContainer in SkinManager.Default.Skins)
        {
            cbSkin.Properties.Items.Add(skinContainer.SkinName);
        }
        cbSkin.SelectedItem = currentSkin;

        btnSave = new SimpleButton { Text = "Save", Location = new Point(150, 160), Size = new Size(80, 60), Font = customFont };
        btnCancel = new SimpleButton { Text = "Cancel", Location = new Point(270, 160), Size = new Size(80, 60), Font = customFont };

        // ResizeImage draws into new 24 by 24 bitmaps, so the resource images themselves are not
        // altered.
        btnSave.ImageOptions.Image = ResizeImage(DevExpressGridCRUD.Properties.Resources.iconSave, 24, 24);
        btnSave.ImageOptions.ImageToTextAlignment = ImageAlignToText.LeftCenter; // Place image to the left of text
        btnCancel.ImageOptions.Image = ResizeImage(DevExpressGridCRUD.Properties.Resources.iconCancel, 24, 24);
        btnCancel.ImageOptions.ImageToTextAlignment = ImageAlignToText.LeftCenter; // Place image to the left of text


        // Increase the form width by 37%
        this.Width = (int)(this.Width * 1.37);

        btnSave.Click += BtnSave_Click;
        btnCancel.Click += BtnCancel_Click;

        // Add to form
        Controls.Add(label1);
        Controls.Add(cbFontSize);
        Controls.Add(label2);
        Controls.Add(cbFontName);
        Controls.Add(label3);
        Controls.Add(cbSkin);
        Controls.Add(btnSave);
        Controls.Add(btnCancel);

        cbFontSize.SelectedIndexChanged += CbFontSize_SelectedIndexChanged;
        cbFontName.SelectedIndexChanged += CbFontName_SelectedIndexChanged;
        cbSkin.SelectedIndexChanged += CbSkin_SelectedIndexChanged;

        // Apply current font to all controls
        ApplyFontRecursive(Controls, customFont, NewSkin);
    }

    /// <summary>
    /// Draws img scaled into a new bitmap using bicubic interpolation. The Graphics is disposed on
    /// exit, the returned Bitmap belongs to the caller, and img is left untouched.
    /// </summary>
    Image ResizeImage(Image img, int width, int height)
    {
        var bmp = new Bitmap(width, height);
        using (var g = Graphics.FromImage(bmp))
        {
            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
            g.DrawImage(img, 0, 0, width, height);
        }
        return bmp;
    }

    /// <summary>
    /// Depth-first walk that sets the font on every control and recurses into its children before
    /// handling that control's skin. DevExpress controls are switched off the global look and feel
    /// and pinned to skinName, so a later change to UserLookAndFeel.Default reaches them only when
    /// a skin name is assigned again, as UIStyler.ApplyFontRecursive does.
    /// </summary>
    void ApplyFontRecursive(Control.ControlCollection controls, Font newFont, string skinName)
    {
        foreach (Control control in controls)
        {
            control.Font = newFont; // Apply the new font to the control
            if (control.HasChildren)
            {
                ApplyFontRecursive(control.Controls, newFont, skinName); // Apply to child controls
            }

            // Apply DevExpress skin and appearance
            if (control is DevExpress.XtraEditors.BaseControl devControl)
            {
                devControl.LookAndFeel.UseDefaultLookAndFeel = false;
                devControl.LookAndFeel.SkinName = skinName;

                // ComboBoxEdit: set editor font and dropdown font
                if (devControl is DevExpress.XtraEditors.ComboBoxEdit combo)
                {
                    // A ComboBoxEdit draws its editor text and its dropdown list from Properties
                    // appearances, which are set separately from Control.Font.
                    combo.Properties.Appearance.Font = newFont;
                    combo.Properties.AppearanceDropDown.Font = newFont;
                }
            }
        }
    }

    /// <summary>
    /// Rebuilds the font from both combos, so a size change keeps the selected name. Styling runs
    /// in this order: this dialog, then every other open form, then any UltimateGridControl nested
    /// in those forms, then the constructor's grid, each with NewSkin as the skin. Example:
    /// selecting Arial and 12 applies new Font("Arial", 12f) everywhere.
    /// </summary>
    void CbFontSize_SelectedIndexChanged(object sender, EventArgs e)
    {
        // Disable all UI controls
        btnSave.Enabled = false;
        btnCancel.Enabled = false;
        cbFontSize.Enabled = false;
        cbFontName.Enabled = false;
        cbSkin.Enabled = false;
        Cursor.Current = Cursors.WaitCursor;
        this.UseWaitCursor = true;
        // DoEvents lets the disabled controls and the wait cursor paint before the long restyle
        // starts.
        Application.DoEvents();

        try
        {
            string selectedFontName = cbFontName.Text;
            // There is no catch. An exception here or further down skips the remaining styling,
            // and finally still re-enables the dialog before the exception propagates.
            float selectedFontSize = float.Parse(cbFontSize.Text);
            Font newFont = new Font(selectedFontName, selectedFontSize);

            UIStyler.ApplyFontRecursive(this, newFont);

            // Takes a snapshot of OpenForms so the loop runs over a fixed list.
            var openForms = Application.OpenForms.Cast<Form>().ToList();
            foreach (var form in openForms)
            {
                string formName = form.GetType().Name;
                // The check compares the type name, so this dialog, already styled above, is
                // skipped, along with any other PreferencesForm instance.
                if (formName == "PreferencesForm") continue;

                Console.WriteLine("Styling form: " + formName);
                UIStyler.ApplyFontRecursive(form, newFont);

                foreach (Control control in form.Controls)
                {
                    // UIStyler.ApplyFontRecursive sets Control.Font only. Grids also need their
                    // editors restyled through ApplyFontAndSkinToEditors.
                    ApplyFontToUltimateGridsRecursive(control, newFont, NewSkin);
                }
            }
            // The constructor's grid is restyled last, and this call also reapplies NewSkin as the
            // global skin.
            ApplyFontAndSkinToUltimateGridControls(newFont, NewSkin);
        }
        finally
        {
            // Enable all UI controls after styling
            this.UseWaitCursor = false;
            Cursor.Current = Cursors.Default;
            btnSave.Enabled = true;
            btnCancel.Enabled = true;
            cbFontSize.Enabled = true;
            cbFontName.Enabled = true;
            cbSkin.Enabled = true;
        }
    }

    /// <summary>
    /// Same steps as CbFontSize_SelectedIndexChanged. Whichever combo changes, the font is rebuilt
    /// from both, so the two handlers give the same result for the same selections.
    /// </summary>
    void CbFontName_SelectedIndexChanged(object sender, EventArgs e)
    {
        // Disable all UI controls
        btnSave.Enabled = false;
        btnCancel.Enabled = false;
        cbFontSize.Enabled = false;
        cbFontName.Enabled = false;
        cbSkin.Enabled = false;
        Cursor.Current = Cursors.WaitCursor;
        this.UseWaitCursor = true;
        Application.DoEvents();

        try
        {
            string selectedFontName = cbFontName.Text;
            float selectedFontSize = float.Parse(cbFontSize.Text);
            Font newFont = new Font(selectedFontName, selectedFontSize);

            UIStyler.ApplyFontRecursive(this, newFont);

            var openForms = Application.OpenForms.Cast<Form>().ToList();
            foreach (var form in openForms)
            {
                string formName = form.GetType().Name;
                if (formName == "PreferencesForm") continue;

                Console.WriteLine("Styling form: " + formName);
                UIStyler.ApplyFontRecursive(form, newFont);

                foreach (Control control in form.Controls)
                {
                    ApplyFontToUltimateGridsRecursive(control, newFont, NewSkin);
                }
            }
            ApplyFontAndSkinToUltimateGridControls(newFont, NewSkin);
        }
        finally
        {
            // Enable all UI controls after styling
            this.UseWaitCursor = false;
            Cursor.Current = Cursors.Default;
            btnSave.Enabled = true;
            btnCancel.Enabled = true;
            cbFontSize.Enabled = true;
            cbFontName.Enabled = true;
            cbSkin.Enabled = true;
        }
    }

    /// <summary>
    /// Applies the new font and skin to every UltimateGridControl within the given control tree.
    /// </summary>
    void ApplyFontToUltimateGridsRecursive(Control parent, Font font, string skin)
    {
        // A grid is restyled and its children are still searched, so grids nested inside other
        // grids are reached too.
        if (parent is UltimateGridControl.UltimateGridControl grid)
        {
            grid.ApplyFontAndSkinToEditors(font, skin);
        }
        foreach (Control child in parent.Controls)
        {
            ApplyFontToUltimateGridsRecursive(child, font, skin);
        }
    }

    void BtnSave_Click(object sender, EventArgs e)
    {
        // SelectedItem holds a boxed int, so Convert.ToInt32 returns it unchanged. Nothing is
        // restyled here because the handlers have already applied the preview.
        NewFontSize = Convert.ToInt32(cbFontSize.SelectedItem);
        NewFontName = cbFontName.SelectedItem.ToString();
        NewSkin = cbSkin.SelectedItem.ToString();
        // Do NOT close the form here!
        this.DialogResult = DialogResult.OK; // Just set the result, let the parent handle closing
    }

    protected override CreateParams CreateParams
    {
        get
        {
            // The framework reads this when the window handle is created, so the class style is in
            // place before the form first appears.
            CreateParams cp = base.CreateParams;
            cp.ClassStyle |= 0x200; // disables the close button
            return cp;
        }
    }

    /// <summary>
    /// Unlike the font handlers, this sets the global skin first, because
    /// UIStyler.ApplyFontRecursive copies UserLookAndFeel.Default.ActiveSkinName onto each
    /// DevExpress control. Its form loop does not skip this dialog, logs form.Name and does not
    /// search for nested grids. Only the constructor's grid gets the editor restyle.
    /// </summary>
    void CbSkin_SelectedIndexChanged(object sender, EventArgs e)
    {
        btnSave.Enabled = false;
        btnCancel.Enabled = false;
        cbFontSize.Enabled = false;
        cbFontName.Enabled = false;
        cbSkin.Enabled = false;
        Cursor.Current = Cursors.WaitCursor;
        this.UseWaitCursor = true;
        Application.DoEvents();

        try
        {
            string selectedSkin = cbSkin.Text;
            string selectedFontName = cbFontName.Text;
            float selectedFontSize = float.Parse(cbFontSize.Text);

            Font customFont = new Font(selectedFontName, selectedFontSize);
            UserLookAndFeel.Default.SetSkinStyle(selectedSkin);

            UIStyler.ApplyFontRecursive(this, customFont);

            var openForms = Application.OpenForms.Cast<Form>().ToList();
            foreach (var form in openForms)
            {
                Console.WriteLine("Styling form: " + form.Name);
                UIStyler.ApplyFontRecursive(form, customFont);
            }
            ApplyFontAndSkinToUltimateGridControls(customFont, selectedSkin);
            // NewSkin changes only after styling completes, so the font handlers and Cancel read
            // the last skin that was applied without an exception.
            NewSkin = selectedSkin;
        }
        finally
        {
            // Enable all UI controls after styling
            this.UseWaitCursor = false;
            Cursor.Current = Cursors.Default;
            btnSave.Enabled = true;
            btnCancel.Enabled = true;
            cbFontSize.Enabled = true;
            cbFontName.Enabled = true;
            cbSkin.Enabled = true;
        }
    }

    /// <summary>
    /// Restores the starting name, skin and untruncated size and pushes them through the same path
    /// the font handlers use. DialogResult.Cancel is set only at the end, so it is skipped if
    /// styling throws.
    /// </summary>
    void BtnCancel_Click(object sender, EventArgs e)
    {
        // Disable all UI controls
        btnSave.Enabled = false;
        btnCancel.Enabled = false;
        cbFontSize.Enabled = false;
        cbFontName.Enabled = false;
        cbSkin.Enabled = false;
        Cursor.Current = Cursors.WaitCursor;
        this.UseWaitCursor = true;
        Application.DoEvents();

        try
        {
            // Reset to initial values
            NewFontName = InitialFontName;
            NewSkin = InitialSkin;
            // NewFontSize is truncated again here, while oldFont below keeps the full float size.
            NewFontSize = (int)InitialFontSize;

            Font oldFont = new Font(InitialFontName, InitialFontSize);
            UIStyler.ApplyFontRecursive(this, oldFont);
            
            var openForms = Application.OpenForms.Cast<Form>().ToList();
            foreach (var form in openForms)
            {
                string formName = form.GetType().Name;
                if (formName == "PreferencesForm") continue;

                Console.WriteLine("Styling form: " + formName);
                UIStyler.ApplyFontRecursive(form, oldFont);

                foreach (Control control in form.Controls)
                {
                    ApplyFontToUltimateGridsRecursive(control, oldFont, NewSkin);
                }
            }
            
            ApplyFontAndSkinToUltimateGridControls(oldFont, NewSkin);
            DialogResult = DialogResult.Cancel;
        }
        finally
        {
            // Enable all UI controls after styling
            this.UseWaitCursor = false;
            Cursor.Current = Cursors.Default;
            btnSave.Enabled = true;
            btnCancel.Enabled = true;
            cbFontSize.Enabled = true;
            cbFontName.Enabled = true;
            cbSkin.Enabled = true;
        }
    }

    /// <summary>
    /// Sets the global skin, then applies the font to six GridView appearance groups and to every
    /// non-null repository item of the constructor's grid. LookUpEdit and ComboBox items also get
    /// their dropdown font. Refresh repaints the control, and LayoutChanged makes the view
    /// recalculate its layout, such as row heights for the new font size.
    /// </summary>
    private void ApplyFontAndSkinToUltimateGridControls(Font newFont, string skinName)
    {
        // Set the global skin for the UI
        DevExpress.LookAndFeel.UserLookAndFeel.Default.SetSkinStyle(skinName);
        
        // Font application to grid cells and headers
        GridView view = ultimateGrid.GridView;
        view.Appearance.Row.Font = newFont;
        view.Appearance.HeaderPanel.Font = newFont;
        view.Appearance.FocusedRow.Font = newFont;
        view.Appearance.SelectedRow.Font = newFont;
        view.Appearance.GroupRow.Font = newFont;
        view.Appearance.FooterPanel.Font = newFont;
        
        // Update all repository items (editors, dropdowns, etc.)
        foreach (RepositoryItem item in ultimateGrid.GridControl.RepositoryItems)
        {
            if (item == null) continue;

            item.Appearance.Font = newFont;
            
            if (item is RepositoryItemLookUpEdit luEdit)
            {
                luEdit.Appearance.Font = newFont;
                luEdit.AppearanceDropDown.Font = newFont;
            }
            
            if (item is RepositoryItemComboBox cb)
            {
                cb.Appearance.Font = newFont;
                cb.AppearanceDropDown.Font = newFont;
            }
        }
        
        // Force refresh to ensure all visible items are updated
        ultimateGrid.GridControl.Refresh();
        ultimateGrid.GridView.LayoutChanged();
    }

    private void InitializeComponent()
    {
        this.SuspendLayout();
        // 
        // PreferencesForm
        // 
        this.ClientSize = new System.Drawing.Size(457, 405);
        this.Name = "PreferencesForm";
        this.ResumeLayout(false);
    }
}
