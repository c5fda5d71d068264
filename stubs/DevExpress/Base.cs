// Stand-in for the DevExpress WinForms base types (appearances, look and feel, skins,
// BaseControl, BaseEdit, RepositoryItem), written from what src/ calls. The grid and the
// editors of this stand-in build on these classes.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DevExpress.Utils
{
    public enum DefaultBoolean { True, False, Default }
    public enum HorzAlignment { Default, Near, Center, Far }
    public enum VertAlignment { Default, Top, Center, Bottom }
    public enum WordWrap { Default, Wrap, NoWrap }
    public enum Trimming { Default, None, Character, Word, EllipsisCharacter, EllipsisWord, EllipsisPath }
    public enum EditorShowMode { Default, MouseDown, MouseUp, Click, MouseDownFocused }
    public enum FormatType { None, Numeric, DateTime, Custom }

    /// <summary>Thrown when a view refuses to close its editor because the value is invalid.</summary>
    public class HideException : Exception
    {
        public HideException() : base("The editor cannot be closed.") { }
    }

    public class AppearanceOptions
    {
        public bool UseBackColor { get; set; }
        public bool UseFont { get; set; }
        public bool UseTextOptions { get; set; }
    }

    public class TextOptions
    {
        public HorzAlignment HAlignment { get; set; }
        public VertAlignment VAlignment { get; set; }
        public WordWrap WordWrap { get; set; }
        public Trimming Trimming { get; set; }
    }

    /// <summary>Wraps the Graphics that a custom-draw handler paints on.</summary>
    public class GraphicsCache
    {
        public GraphicsCache(Graphics graphics) { Graphics = graphics; }
        public Graphics Graphics { get; }
    }

    /// <summary>
    /// Font, colours and text options of one painted element. Empty colours and a null font mean
    /// "not set", so the painter falls back to the next appearance in line.
    /// </summary>
    public class AppearanceObject
    {
        private Color backColor = Color.Empty;
        private Color foreColor = Color.Empty;
        private Font font;

        public AppearanceOptions Options { get; } = new AppearanceOptions();
        public TextOptions TextOptions { get; } = new TextOptions();

        public Color BackColor
        {
            get => backColor;
            set { backColor = value; Options.UseBackColor = !value.IsEmpty; Changed?.Invoke(this, EventArgs.Empty); }
        }

        public Color ForeColor
        {
            get => foreColor;
            set { foreColor = value; Changed?.Invoke(this, EventArgs.Empty); }
        }

        public Font Font
        {
            get => font;
            set { font = value; Options.UseFont = value != null; Changed?.Invoke(this, EventArgs.Empty); }
        }

        public event EventHandler Changed;

        public void DrawString(GraphicsCache cache, string text, Rectangle bounds)
        {
            XtraGrid.Views.Grid.ViewInfo.GridPaint.DrawText(cache.Graphics, text, this, bounds, HorzAlignment.Near);
        }
    }

    /// <summary>DisplayFormat of a column: a .NET format string applied to the cell value.</summary>
    public class FormatInfo
    {
        public FormatType FormatType { get; set; }
        public string FormatString { get; set; } = "";

        public string GetDisplayText(object value)
        {
            if (value == null || value == DBNull.Value) return "";
            if (FormatType == FormatType.None || string.IsNullOrEmpty(FormatString) || !(value is IFormattable f))
                return value.ToString();
            try { return f.ToString(FormatString, null); }
            catch (FormatException) { return value.ToString(); }
        }
    }
}

namespace DevExpress.Skins
{
    /// <summary>One named skin: the palette that the stand-in controls paint with.</summary>
    public class SkinContainer
    {
        public SkinContainer(string skinName, Color back, Color header, Color accent)
        {
            SkinName = skinName;
            BackColor = back;
            HeaderColor = header;
            AccentColor = accent;
        }

        public string SkinName { get; }
        public Color BackColor { get; }
        public Color HeaderColor { get; }
        public Color AccentColor { get; }
    }

    public class SkinManager
    {
        public static SkinManager Default { get; } = new SkinManager();

        public List<SkinContainer> Skins { get; } = new List<SkinContainer>
        {
            new SkinContainer("Basic", SystemColors.Window, SystemColors.Control, Color.SteelBlue),
            new SkinContainer("Ocean", Color.FromArgb(235, 245, 255), Color.FromArgb(190, 215, 240), Color.FromArgb(30, 90, 160)),
            new SkinContainer("Forest", Color.FromArgb(240, 248, 236), Color.FromArgb(200, 225, 190), Color.FromArgb(50, 120, 60)),
            new SkinContainer("Dusk", Color.FromArgb(60, 63, 70), Color.FromArgb(85, 90, 100), Color.FromArgb(230, 150, 60)),
        };

        /// <summary>The named skin, or Basic when the name is unknown.</summary>
        public SkinContainer GetSkin(string skinName)
        {
            return Skins.Find(s => string.Equals(s.SkinName, skinName, StringComparison.OrdinalIgnoreCase)) ?? Skins[0];
        }
    }
}

namespace DevExpress.LookAndFeel
{
    using DevExpress.Skins;

    /// <summary>
    /// A control's look and feel: its own skin, or the application's default one while
    /// UseDefaultLookAndFeel is set.
    /// </summary>
    public class UserLookAndFeel
    {
        public static UserLookAndFeel Default { get; } = new UserLookAndFeel();

        private string skinName = "Basic";
        private bool useDefaultLookAndFeel = true;

        public bool UseDefaultLookAndFeel
        {
            get => useDefaultLookAndFeel;
            set { useDefaultLookAndFeel = value; StyleChanged?.Invoke(this, EventArgs.Empty); }
        }

        public string SkinName
        {
            get => skinName;
            set { skinName = value; StyleChanged?.Invoke(this, EventArgs.Empty); }
        }

        public string ActiveSkinName => this != Default && UseDefaultLookAndFeel ? Default.ActiveSkinName : SkinManager.Default.GetSkin(skinName).SkinName;

        public SkinContainer ActiveSkin => SkinManager.Default.GetSkin(ActiveSkinName);

        public void SetSkinStyle(string skin)
        {
            SkinName = skin;
            if (this == Default)
            {
                foreach (Form form in Application.OpenForms) form.Invalidate(true);
            }
        }

        public event EventHandler StyleChanged;
    }
}

namespace DevExpress.XtraEditors
{
    using DevExpress.LookAndFeel;
    using DevExpress.XtraEditors.Repository;

    /// <summary>Base of the stand-in controls: a UserControl with a look and feel.</summary>
    public class BaseControl : UserControl
    {
        public BaseControl()
        {
            LookAndFeel.StyleChanged += (s, e) => OnLookAndFeelChanged();
            UserLookAndFeel.Default.StyleChanged += DefaultStyleChanged;
        }

        private void DefaultStyleChanged(object sender, EventArgs e)
        {
            if (LookAndFeel.UseDefaultLookAndFeel && !IsDisposed) OnLookAndFeelChanged();
        }

        protected override void Dispose(bool disposing)
        {
            UserLookAndFeel.Default.StyleChanged -= DefaultStyleChanged;
            base.Dispose(disposing);
        }

        public UserLookAndFeel LookAndFeel { get; } = new UserLookAndFeel();

        protected virtual void OnLookAndFeelChanged()
        {
            Invalidate(true);
        }
    }

    /// <summary>
    /// An editor: a control whose value is EditValue. Key events of the inner WinForms control are
    /// raised as this editor's own events, and IsModified tells whether the user changed the value.
    /// </summary>
    public class BaseEdit : BaseControl
    {
        private object editValue;
        private RepositoryItem properties;

        public BaseEdit() { }

        /// <summary>The settings this editor was made from.</summary>
        public RepositoryItem Properties
        {
            get => properties;
            set { properties = value; OnPropertiesChanged(); }
        }

        public virtual object EditValue
        {
            get => editValue;
            set
            {
                if (Equals(editValue, value)) return;
                editValue = value;
                OnEditValueChanged();
            }
        }

        /// <summary>True once the value was changed inside the editor rather than set in code.</summary>
        public bool IsModified { get; set; }

        public event EventHandler EditValueChanged;

        protected virtual void OnPropertiesChanged() { }

        protected virtual void OnEditValueChanged()
        {
            EditValueChanged?.Invoke(this, EventArgs.Empty);
            properties?.RaiseEditValueChanged(this, EventArgs.Empty);
        }

        /// <summary>Sets the value as the user's own change.</summary>
        protected void SetValueFromUser(object value)
        {
            IsModified = true;
            EditValue = value;
        }

        /// <summary>Forwards the keys of an inner control to this editor and its repository item.</summary>
        protected void HookInnerControl(Control inner)
        {
            inner.KeyDown += (s, e) => { OnKeyDown(e); if (!e.Handled) properties?.RaiseKeyDown(this, e); };
            inner.KeyUp += (s, e) => OnKeyUp(e);
            inner.KeyPress += (s, e) => OnKeyPress(e);
        }

        public virtual void ShowPopup() { }
    }
}

namespace DevExpress.XtraEditors.Repository
{
    using DevExpress.Utils;

    /// <summary>
    /// The settings of an editor kind, shared by every cell of a column. CreateEditor makes the
    /// in-place editor; GetDisplayText and DrawCell give a cell's text and painting.
    /// </summary>
    public abstract class RepositoryItem : Component
    {
        public AppearanceObject Appearance { get; } = new AppearanceObject();
        public string Name { get; set; }
        public bool ReadOnly { get; set; }
        public bool AutoHeight { get; set; } = true;

        public event KeyEventHandler KeyDown;
        public event EventHandler EditValueChanged;

        /// <summary>Creates an editor bound to these settings.</summary>
        public abstract XtraEditors.BaseEdit CreateEditor();

        /// <summary>The text a cell shows for the value.</summary>
        public virtual string GetDisplayText(object value)
        {
            return value == null || value == DBNull.Value ? "" : value.ToString();
        }

        /// <summary>Paints what a cell shows besides its text (a swatch, a check box); true when it painted the whole cell.</summary>
        public virtual bool DrawCell(Graphics graphics, Rectangle bounds, object value)
        {
            return false;
        }

        internal void RaiseKeyDown(object sender, KeyEventArgs e) => KeyDown?.Invoke(sender, e);
        internal void RaiseEditValueChanged(object sender, EventArgs e) => EditValueChanged?.Invoke(sender, e);
    }
}
