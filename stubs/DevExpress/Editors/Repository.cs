// Stand-in for the DevExpress editor settings (repository items), masks and editor helper types,
// written from what src/ calls. Each item creates its editor and gives a cell's text or painting.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using DevExpress.LookAndFeel;
using DevExpress.Utils;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Mask;

namespace DevExpress.XtraEditors.Mask
{
    /// <summary>
    /// Imitates DevExpress editor settings. Masks check text keystroke by keystroke, test a
    /// finished RegEx entry and turn accepted numeric text into a decimal. Repository items build
    /// their editors, give a cell's display text or paint a check box or colour swatch. The lookup
    /// item finds a value's display text by matching it against the rows of its data source. The
    /// colour item runs its FormatEditValue and ParseEditValue handlers to convert between stored
    /// values and Color. EditorUtil supplies the shared null tests, loose number-or-text equality
    /// and decimal conversion.
    /// </summary>
    public enum MaskType { None, Simple, Numeric, RegEx }

    /// <summary>
    /// An input mask. Simple: one character per mask position (0 9 # digit, L ? letter, A a C &amp;
    /// any, other characters literal). Numeric: a number with the decimals of a .NET format such
    /// as "n0" or "c2". RegEx: the whole text must match.
    /// </summary>
    public class MaskProperties
    {
        public MaskType MaskType { get; set; }
        public string EditMask { get; set; } = "";
        public bool UseMaskAsDisplayFormat { get; set; }

        /// <summary>Decimals of a numeric format ("c2" -> 2, "n0" -> 0, "n" -> fallback).</summary>
        internal int Decimals(int fallback)
        {
            var m = Regex.Match(EditMask ?? "", @"^[A-Za-z](\d+)$");
            return m.Success ? int.Parse(m.Groups[1].Value) : fallback;
        }

        /// <summary>Whether text may stand in the editor while the user types.</summary>
        internal bool AllowsTyping(string text)
        {
            switch (MaskType)
            {
                case MaskType.Simple:
                    string mask = EditMask ?? "";
                    if (text.Length > mask.Length) return false;
                    for (int i = 0; i < text.Length; i++)
                    {
                        char m = mask[i], c = text[i];
                        // Here A and a accept any character, while DevExpress Simple masks accept
                        // only a letter or digit for them. The mask characters \ (escape), > and <
                        // (case shift) are treated as plain literals in this stub, while
                        // DevExpress gives them those special meanings.
                        bool ok = "09#".IndexOf(m) >= 0 ? char.IsDigit(c)
                            : "L?".IndexOf(m) >= 0 ? char.IsLetter(c)
                            : "AaC&".IndexOf(m) >= 0 || c == m;
                        if (!ok) return false;
                    }
                    return true;
                case MaskType.Numeric:
                    string sep = Regex.Escape(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);
                    int decimals = Decimals(2);
                    string pattern = @"^-?\d*" + (decimals > 0 ? "((" + sep + @"|\.)\d{0," + decimals + "})?" : "") + "$";
                    return Regex.IsMatch(text, pattern);
                default:
                    return true;
            }
        }

        /// <summary>Whether the text is a complete value (RegEx: a full match).</summary>
        internal bool Accepts(string text)
        {
            if (MaskType != MaskType.RegEx || text.Length == 0) return true;
            try { return Regex.IsMatch(text, "^(?:" + EditMask + ")$"); }
            catch (ArgumentException) { return true; }
        }

        /// <summary>The editor value for accepted text: a decimal (or null) for numeric masks.</summary>
        internal object ValueOf(string text)
        {
            if (MaskType != MaskType.Numeric) return text;
            if (text == "" || text == "-") return null;
            return decimal.Parse(text.Replace(".", CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator), CultureInfo.CurrentCulture);
        }

        /// <summary>The text the editor shows for a value while editing.</summary>
        internal string EditText(object value)
        {
            if (EditorUtil.IsNull(value)) return "";
            if (MaskType == MaskType.Numeric && EditorUtil.ToDecimal(value) is decimal d)
                return d.ToString("F" + Decimals(2), CultureInfo.CurrentCulture);
            return Convert.ToString(value, CultureInfo.CurrentCulture);
        }

        /// <summary>The value formatted with EditMask as a .NET format (numbers, dates).</summary>
        internal string Format(object value, string fallback)
        {
            if (string.IsNullOrEmpty(EditMask) || MaskType == MaskType.Simple || MaskType == MaskType.RegEx || EditorUtil.IsNull(value))
                return fallback;
            object v = value is string s ? (object)EditorUtil.ToDecimal(s) ?? s : value;
            try { return v is IFormattable f ? f.ToString(EditMask, CultureInfo.CurrentCulture) : fallback; }
            catch (FormatException) { return fallback; }
        }
    }
}

namespace DevExpress.XtraEditors.Controls
{
    public enum TextEditStyles { Standard, DisableTextEditor, HideTextEditor }
    public enum SearchMode { AutoComplete, AutoFilter, OnlyInPopup }
    public enum BestFitMode { None, BestFit, BestFitResizePopup }
    public enum ImageAlignToText { None, LeftCenter, RightCenter, TopCenter, BottomCenter }

    public class EditorButton
    {
        public string Caption { get; set; } = "";
    }

    public class EditorButtonCollection : List<EditorButton> { }

    public class LookUpColumnInfo
    {
        public LookUpColumnInfo(string fieldName) : this(fieldName, 0) { }

        public LookUpColumnInfo(string fieldName, int width)
        {
            FieldName = fieldName;
            Width = width;
        }

        public string FieldName { get; }
        public int Width { get; }
    }

    public class LookUpColumnInfoCollection : List<LookUpColumnInfo> { }

    /// <summary>Items of a combo box; Changed tells the editors showing them.</summary>
    public class ComboBoxItemCollection : IEnumerable<object>
    {
        private readonly List<object> items = new List<object>();

        internal event EventHandler Changed;

        public int Count => items.Count;
        public object this[int index] => items[index];

        public void Add(object item) { items.Add(item); Changed?.Invoke(this, EventArgs.Empty); }
        public void AddRange(object[] range) { items.AddRange(range); Changed?.Invoke(this, EventArgs.Empty); }
        public void Clear() { items.Clear(); Changed?.Invoke(this, EventArgs.Empty); }

        /// <summary>The item equal to value, else the first whose text equals the value's text.</summary>
        internal int IndexOfValue(object value)
        {
            if (EditorUtil.IsNull(value)) return -1;
            int index = items.IndexOf(value);
            return index >= 0 ? index : items.FindIndex(i => Equals(Convert.ToString(i, CultureInfo.CurrentCulture), Convert.ToString(value, CultureInfo.CurrentCulture)));
        }

        public IEnumerator<object> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
    }

    /// <summary>
    /// Empty in this stub. The DevExpress CloseUpEventArgs carries the popup's Value and an
    /// AcceptValue flag that a handler can clear to reject the picked value.
    /// </summary>
    public class CloseUpEventArgs : EventArgs
    {
    }

    public delegate void CloseUpEventHandler(object sender, CloseUpEventArgs e);

    public class ButtonPressedEventArgs : EventArgs
    {
        public ButtonPressedEventArgs(EditorButton button) { Button = button; }
        public EditorButton Button { get; }
    }

    public delegate void ButtonPressedEventHandler(object sender, ButtonPressedEventArgs e);

    public class ConvertEditValueEventArgs : EventArgs
    {
        public ConvertEditValueEventArgs(object value) { Value = value; }
        public object Value { get; set; }
        public bool Handled { get; set; }
    }

    public delegate void ConvertEditValueEventHandler(object sender, ConvertEditValueEventArgs e);
}

namespace DevExpress.XtraEditors
{
    /// <summary>Small value and colour helpers the stand-in editors share.</summary>
    internal static class EditorUtil
    {
        public static bool IsNull(object value) => value == null || value == DBNull.Value;

        /// <summary>Equal values, or numbers / texts of the same value (a lookup id may be int or long).</summary>
        public static bool ValuesEqual(object a, object b)
        {
            if (IsNull(a) || IsNull(b)) return IsNull(a) && IsNull(b);
            if (Equals(a, b)) return true;
            if (ToDecimal(a) is decimal x && ToDecimal(b) is decimal y) return x == y;
            return string.Equals(Convert.ToString(a, CultureInfo.InvariantCulture), Convert.ToString(b, CultureInfo.InvariantCulture));
        }

        public static decimal? ToDecimal(object value)
        {
            switch (value)
            {
                case null: return null;
                case string s:
                    return decimal.TryParse(s, NumberStyles.Number, CultureInfo.CurrentCulture, out var d) ? d : (decimal?)null;
                case bool _: return null;
                case IConvertible c when c.GetTypeCode() >= TypeCode.SByte && c.GetTypeCode() <= TypeCode.Decimal:
                    try { return c.ToDecimal(CultureInfo.InvariantCulture); } catch (OverflowException) { return null; }
                default: return null;
            }
        }

        public static bool IsTrue(object value)
        {
            if (value is bool b) return b;
            if (value is string s) return bool.TryParse(s, out b) ? b : s == "1";
            return ToDecimal(value) is decimal d && d != 0;
        }

        /// <summary>Black or white, whichever reads on the colour.</summary>
        public static Color Contrast(Color back)
        {
            return back.R * 0.299 + back.G * 0.587 + back.B * 0.114 < 140 ? Color.White : Color.Black;
        }
    }
}

namespace DevExpress.XtraEditors.Repository
{
    public class RepositoryItemTextEdit : RepositoryItem
    {
        public char PasswordChar { get; set; }
        public bool UseSystemPasswordChar { get; set; }
        public MaskProperties Mask { get; } = new MaskProperties();

        public override BaseEdit CreateEditor() => new TextEdit(this);

        public override string GetDisplayText(object value)
        {
            string text = base.GetDisplayText(value);
            if (PasswordChar != '\0' || UseSystemPasswordChar)
                return new string(PasswordChar != '\0' ? PasswordChar : '●', text.Length);
            return Mask.UseMaskAsDisplayFormat ? Mask.Format(value, text) : text;
        }
    }

    public class RepositoryItemMemoEdit : RepositoryItemTextEdit
    {
        public bool WordWrap { get; set; } = true;
        public int MaxLength { get; set; }
        public ScrollBars ScrollBars { get; set; } = ScrollBars.Vertical;

        public override BaseEdit CreateEditor() => new MemoEdit(this);
    }

    /// <summary>An HTML cell: the markup shown as text, read-only.</summary>
    public class RepositoryItemRichTextEdit : RepositoryItemMemoEdit
    {
        public XtraRichEdit.DocumentFormat DocumentFormat { get; set; }

        public override BaseEdit CreateEditor() => new RichTextEdit(this);
    }

    public class RepositoryItemSpinEdit : RepositoryItem
    {
        public bool IsFloatValue { get; set; } = true;
        public MaskProperties Mask { get; } = new MaskProperties();
        public decimal MaxValue { get; set; }
        public decimal MinValue { get; set; }
        public decimal Increment { get; set; } = 1;

        public override BaseEdit CreateEditor() => new SpinEdit(this);

        public override string GetDisplayText(object value)
        {
            string text = base.GetDisplayText(value);
            return Mask.UseMaskAsDisplayFormat ? Mask.Format(value, text) : text;
        }
    }

    public class RepositoryItemCheckEdit : RepositoryItem
    {
        public override BaseEdit CreateEditor() => new CheckEdit(this);

        /// <summary>Paints a check box in the middle of the cell.</summary>
        public override bool DrawCell(Graphics graphics, Rectangle bounds, object value)
        {
            int size = Math.Min(13, Math.Min(bounds.Width, bounds.Height) - 2);
            if (size < 5) return true;
            var box = new Rectangle(bounds.X + (bounds.Width - size) / 2, bounds.Y + (bounds.Height - size) / 2, size, size);
            Color accent = UserLookAndFeel.Default.ActiveSkin.AccentColor;
            graphics.FillRectangle(Brushes.White, box);
            using (var pen = new Pen(accent))
            {
                graphics.DrawRectangle(pen, box);
            }
            if (EditorUtil.IsTrue(value))
            {
                using (var pen = new Pen(accent, 2))
                {
                    graphics.DrawLines(pen, new[]
                    {
                        new Point(box.X + 3, box.Y + size / 2),
                        new Point(box.X + size / 2 - 1, box.Bottom - 3),
                        new Point(box.Right - 3, box.Y + 3)
                    });
                }
            }
            return true;
        }
    }

    public class RepositoryItemComboBox : RepositoryItem
    {
        public ComboBoxItemCollection Items { get; } = new ComboBoxItemCollection();
        public TextEditStyles TextEditStyle { get; set; }
        public AppearanceObject AppearanceDropDown { get; } = new AppearanceObject();

        public override BaseEdit CreateEditor() => new ComboBoxEdit(this);
    }

    public class RepositoryItemLookUpEdit : RepositoryItem
    {
        private object dataSource;
        private string displayMember = "";
        private string valueMember = "";
        private string nullText = "";

        /// <summary>Raised when the list or its members change, so open editors follow.</summary>
        internal event EventHandler ListChanged;

        public object DataSource { get => dataSource; set { dataSource = value; ListChanged?.Invoke(this, EventArgs.Empty); } }
        public string DisplayMember { get => displayMember; set { displayMember = value ?? ""; ListChanged?.Invoke(this, EventArgs.Empty); } }
        public string ValueMember { get => valueMember; set { valueMember = value ?? ""; ListChanged?.Invoke(this, EventArgs.Empty); } }
        public string NullText { get => nullText; set { nullText = value ?? ""; ListChanged?.Invoke(this, EventArgs.Empty); } }
        public TextEditStyles TextEditStyle { get; set; }
        public SearchMode SearchMode { get; set; }
        public int AutoSearchColumnIndex { get; set; }
        public BestFitMode BestFitMode { get; set; }
        public bool ShowFooter { get; set; } = true;
        public bool ShowHeader { get; set; } = true;
        public LookUpColumnInfoCollection Columns { get; } = new LookUpColumnInfoCollection();
        public AppearanceObject AppearanceDropDown { get; } = new AppearanceObject();
        public AppearanceObject AppearanceDropDownHeader { get; } = new AppearanceObject();

        public event CloseUpEventHandler CloseUp;

        /// <summary>
        /// The editor gets its own copy of these settings: src/ narrows a cascaded list through the
        /// open editor's Properties, which must not change what the column's other cells show.
        /// The copy's events are raised on this item too.
        /// </summary>
        public override BaseEdit CreateEditor()
        {
            var copy = new RepositoryItemLookUpEdit
            {
                dataSource = dataSource, displayMember = displayMember, valueMember = valueMember, nullText = nullText,
                Name = Name, ReadOnly = ReadOnly, AutoHeight = AutoHeight, TextEditStyle = TextEditStyle, SearchMode = SearchMode,
                AutoSearchColumnIndex = AutoSearchColumnIndex, BestFitMode = BestFitMode, ShowFooter = ShowFooter, ShowHeader = ShowHeader
            };
            copy.Columns.AddRange(Columns);
            copy.Appearance.Font = Appearance.Font;
            copy.Appearance.BackColor = Appearance.BackColor;
            copy.Appearance.ForeColor = Appearance.ForeColor;
            copy.AppearanceDropDown.Font = AppearanceDropDown.Font;
            copy.CloseUp += (s, e) => RaiseCloseUp(s, e);
            copy.KeyDown += (s, e) => RaiseKeyDown(s, e);
            copy.EditValueChanged += (s, e) => RaiseEditValueChanged(s, e);
            return new LookUpEdit(copy);
        }

        public override string GetDisplayText(object value)
        {
            if (EditorUtil.IsNull(value)) return NullText;
            foreach (var entry in GetEntries())
            {
                if (EditorUtil.ValuesEqual(entry.Key, value)) return entry.Value;
            }
            return "";
        }

        /// <summary>(value, display text) of each row of DataSource (DataTable, DataView or list).</summary>
        internal IEnumerable<KeyValuePair<object, string>> GetEntries()
        {
            object list = dataSource is IListSource source ? source.GetList() : dataSource;
            if (!(list is IEnumerable rows) || list is string) yield break;
            foreach (object row in rows)
            {
                object value = Member(row, valueMember);
                object display = string.IsNullOrEmpty(displayMember) ? value : Member(row, displayMember);
                yield return new KeyValuePair<object, string>(value, EditorUtil.IsNull(display) ? "" : Convert.ToString(display, CultureInfo.CurrentCulture));
            }
        }

        private static object Member(object row, string member)
        {
            if (string.IsNullOrEmpty(member)) return row;
            if (row is DataRowView view) return view.Row.Table.Columns.Contains(member) ? view[member] : null;
            if (row is DataRow dataRow) return dataRow.Table.Columns.Contains(member) ? dataRow[member] : null;
            return TypeDescriptor.GetProperties(row)[member]?.GetValue(row);
        }

        internal void RaiseCloseUp(object sender, CloseUpEventArgs e) => CloseUp?.Invoke(sender, e);
    }

    public class RepositoryItemButtonEdit : RepositoryItem
    {
        public EditorButtonCollection Buttons { get; } = new EditorButtonCollection { new EditorButton() };
        public TextEditStyles TextEditStyle { get; set; }

        public event ButtonPressedEventHandler ButtonClick;

        public override BaseEdit CreateEditor() => new ButtonEdit(this);

        internal void RaiseButtonClick(object sender, ButtonPressedEventArgs e) => ButtonClick?.Invoke(sender, e);
    }

    public class CalendarTimeProperties
    {
        public DefaultBoolean AllowNullInput { get; set; } = DefaultBoolean.Default;
    }

    public class RepositoryItemDateEdit : RepositoryItem
    {
        public DefaultBoolean AllowNullInput { get; set; } = DefaultBoolean.Default;
        public MaskProperties Mask { get; } = new MaskProperties();
        public CalendarTimeProperties CalendarTimeProperties { get; } = new CalendarTimeProperties();

        public event CloseUpEventHandler CloseUp;

        public override BaseEdit CreateEditor() => new DateEdit(this);

        public override string GetDisplayText(object value)
        {
            DateTime? date = ToDate(value);
            if (date == null) return base.GetDisplayText(value);
            return Mask.UseMaskAsDisplayFormat ? Mask.Format(date.Value, date.Value.ToShortDateString()) : date.Value.ToShortDateString();
        }

        internal static DateTime? ToDate(object value)
        {
            if (value is DateTime d) return d;
            if (value is string s && DateTime.TryParse(s, CultureInfo.CurrentCulture, DateTimeStyles.None, out d)) return d;
            return null;
        }

        internal void RaiseCloseUp(object sender, CloseUpEventArgs e) => CloseUp?.Invoke(sender, e);
    }

    /// <summary>
    /// A colour picker. FormatEditValue turns the stored value into a Color (for the swatch and the
    /// picker); ParseEditValue turns the picked Color back into the stored form.
    /// </summary>
    public class RepositoryItemColorEdit : RepositoryItem
    {
        public DefaultBoolean AllowNullInput { get; set; } = DefaultBoolean.Default;
        public bool ShowCustomColors { get; set; } = true;
        public bool ShowColorDialog { get; set; } = true;
        public bool StoreColorAsInteger { get; set; }
        public AppearanceObject AppearanceDropDown { get; } = new AppearanceObject();

        public event ConvertEditValueEventHandler ParseEditValue;
        public event ConvertEditValueEventHandler FormatEditValue;
        public event CancelEventHandler QueryPopUp;
        public event EventHandler Popup;
        public event CloseUpEventHandler CloseUp;

        public override BaseEdit CreateEditor() => new ColorEdit(this);

        /// <summary>Paints a swatch of the cell's colour.</summary>
        public override bool DrawCell(Graphics graphics, Rectangle bounds, object value)
        {
            Color? color = ToColor(value);
            if (color == null) return false;
            var swatch = Rectangle.Inflate(bounds, -3, -3);
            if (swatch.Width < 2 || swatch.Height < 2) return true;
            using (var brush = new SolidBrush(color.Value))
            {
                graphics.FillRectangle(brush, swatch);
            }
            graphics.DrawRectangle(Pens.Gray, swatch);
            return true;
        }

        /// <summary>The colour of a stored value, through FormatEditValue; null when empty.</summary>
        internal Color? ToColor(object value)
        {
            if (EditorUtil.IsNull(value) || value as string == "") return null;
            if (value is Color c) return c;
            var e = new ConvertEditValueEventArgs(value);
            FormatEditValue?.Invoke(this, e);
            if (e.Value is Color formatted) return formatted;
            if (value is int argb) return Color.FromArgb(argb);
            try { return ColorTranslator.FromHtml(value.ToString()); }
            catch (Exception) { return null; }
        }

        /// <summary>The stored form of a picked colour, through ParseEditValue.</summary>
        internal object Parse(object value)
        {
            if (!(value is Color color)) return value;
            var e = new ConvertEditValueEventArgs(value);
            ParseEditValue?.Invoke(this, e);
            if (e.Handled) return e.Value;
            return StoreColorAsInteger ? (object)color.ToArgb() : color;
        }

        internal void RaiseQueryPopUp(object sender, CancelEventArgs e) => QueryPopUp?.Invoke(sender, e);
        internal void RaisePopup(object sender, EventArgs e) => Popup?.Invoke(sender, e);
        internal void RaiseCloseUp(object sender, CloseUpEventArgs e) => CloseUp?.Invoke(sender, e);
    }
}
