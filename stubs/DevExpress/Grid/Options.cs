// Stand-in for the DevExpress grid view's option groups and appearances, written from what src/ sets.
using System;
using System.Collections.Generic;
using DevExpress.Utils;

namespace DevExpress.XtraGrid.Views.Grid
{
    /// <summary>Options whose change re-lays the view out.</summary>
    public class GridOptionsView
    {
        internal Action Changed;

        private NewItemRowPosition newItemRowPosition;
        private bool showAutoFilterRow;
        private bool columnAutoWidth = true;
        private bool showIndicator = true;

        /// <summary>
        /// Plain property with no Changed call here, unlike the four options routed through Set; in
        /// DevExpress, showing or hiding the group panel re-lays the view out like any other view
        /// option.
        /// </summary>
        public bool ShowGroupPanel { get; set; } = true;
        public NewItemRowPosition NewItemRowPosition { get => newItemRowPosition; set => Set(ref newItemRowPosition, value); }
        public bool ShowAutoFilterRow { get => showAutoFilterRow; set => Set(ref showAutoFilterRow, value); }
        /// <summary>Columns share the view's width instead of keeping their own.</summary>
        public bool ColumnAutoWidth { get => columnAutoWidth; set => Set(ref columnAutoWidth, value); }
        public bool ShowIndicator { get => showIndicator; set => Set(ref showIndicator, value); }
        public bool RowAutoHeight { get; set; }
        public bool EnableAppearanceEvenRow { get; set; }
        public bool EnableAppearanceOddRow { get; set; }

        private void Set<T>(ref T field, T value)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return;
            field = value;
            Changed?.Invoke();
        }
    }

    public class GridOptionsBehavior
    {
        public bool Editable { get; set; } = true;
        public EditorShowMode EditorShowMode { get; set; }
    }

    public class GridOptionsSelection
    {
        public bool MultiSelect { get; set; }
        public bool EnableAppearanceFocusedCell { get; set; } = true;
        public bool EnableAppearanceFocusedRow { get; set; } = true;
        public bool EnableAppearanceHideSelection { get; set; } = true;
        public DefaultBoolean EnableAppearanceHotTrackedRow { get; set; } = DefaultBoolean.Default;
    }

    public class GridOptionsCustomization
    {
        /// <summary>Dragging a header onto another one moves the column.</summary>
        public bool AllowColumnMoving { get; set; } = true;
        public bool AllowFilter { get; set; } = true;
        public bool AllowSort { get; set; } = true;
    }

    public class GridOptionsFilter
    {
        public DefaultBoolean AllowAutoFilterConditionChange { get; set; } = DefaultBoolean.Default;
    }

    /// <summary>The appearances of a view's elements; unset colours and fonts fall back to the skin and the grid's font.</summary>
    public class GridViewAppearances
    {
        public AppearanceObject Row { get; } = new AppearanceObject();
        public AppearanceObject HeaderPanel { get; } = new AppearanceObject();
        public AppearanceObject FocusedRow { get; } = new AppearanceObject();
        public AppearanceObject FocusedCell { get; } = new AppearanceObject();
        public AppearanceObject EvenRow { get; } = new AppearanceObject();
        public AppearanceObject OddRow { get; } = new AppearanceObject();
        public AppearanceObject SelectedRow { get; } = new AppearanceObject();
        public AppearanceObject GroupRow { get; } = new AppearanceObject();
        public AppearanceObject FooterPanel { get; } = new AppearanceObject();
        public AppearanceObject HideSelectionRow { get; } = new AppearanceObject();
        public AppearanceObject HotTrackedRow { get; } = new AppearanceObject();

        internal IEnumerable<AppearanceObject> All => new[]
        {
            Row, HeaderPanel, FocusedRow, FocusedCell, EvenRow, OddRow, SelectedRow, GroupRow, FooterPanel, HideSelectionRow, HotTrackedRow
        };
    }
}
