// Stand-in for the commercial Telerik.Web.UI library (not available here): written from the callers only.
// Grid items: table rows; data items, edit forms, header, filter, command, pager and group rows.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    /// <summary>A row of the grid's table; a naming container for the controls of its cells.</summary>
    public class GridItem : TableRow, INamingContainer, IDataItemContainer
    {
        internal readonly Dictionary<string, TableCell> NamedCells = new Dictionary<string, TableCell>();
        internal bool PerColumn;
        internal bool EditBuilt;
        GridItemType itemType;
        public GridTableView OwnerTableView { get; internal set; }
        public GridItemType ItemType { get { return itemType; } }
        public int ItemIndex { get; internal set; } = -1;
        public object DataItem { get; set; }
        public virtual bool IsInEditMode { get { return EditBuilt; } }
        public bool IsDataBound { get { return DataItem != null; } }
        int IDataItemContainer.DataItemIndex { get { return ItemIndex; } }
        int IDataItemContainer.DisplayIndex { get { return ItemIndex; } }

        internal void Setup(GridTableView view, GridItemType type, int index) { OwnerTableView = view; itemType = type; ItemIndex = index; }

        public virtual bool Edit
        {
            get { return OwnerTableView.OwnerGrid.EditIndexes.Has(ItemIndex); }
            set { OwnerTableView.OwnerGrid.EditIndexes.Set(ItemIndex, value); }
        }

        public virtual bool Selected
        {
            get
            {
                var c = OwnerTableView.Columns.OfType<GridClientSelectColumn>().FirstOrDefault();
                TableCell cell;
                if (c != null && NamedCells.TryGetValue(c.UniqueName, out cell) && cell.Controls.Count > 0 && ((CheckBox)cell.Controls[0]).Checked) return true;
                return OwnerTableView.OwnerGrid.SelectedIndexes.Has(ItemIndex);
            }
            set { OwnerTableView.OwnerGrid.SelectedIndexes.Set(ItemIndex, value); }
        }

        /// <summary>Applies the grid's and columns' styles and the row's CSS class.</summary>
        public void PrepareItemStyle()
        {
            var grid = OwnerTableView.OwnerGrid;
            switch (itemType)
            {
                case GridItemType.Header: CssClass = "rgHeader"; MergeStyle(grid.HeaderStyle); break;
                case GridItemType.Item: CssClass = "rgRow"; MergeStyle(grid.ItemStyle); break;
                case GridItemType.AlternatingItem: CssClass = "rgAltRow"; MergeStyle(grid.AlternatingItemStyle); break;
                case GridItemType.CommandItem: CssClass = "rgCommandRow"; break;
                case GridItemType.FilteringItem: CssClass = "rgFilterRow"; break;
                case GridItemType.Pager: CssClass = "rgPager"; break;
                case GridItemType.GroupHeader: CssClass = "rgGroupHeader"; break;
                case GridItemType.EditFormItem: CssClass = "rgEditForm"; break;
            }
            if (IsInEditMode) CssClass += " rgEditRow";
            if (!PerColumn) return;
            var cols = OwnerTableView.Columns;
            for (int i = 0; i < cols.Count && i < Cells.Count; i++)
                if (itemType != GridItemType.FilteringItem) Cells[i].MergeStyle(itemType == GridItemType.Header ? cols[i].HeaderStyle : cols[i].ItemStyle);
        }

        /// <summary>Commands of buttons inside the row reach the grid as GridCommandEventArgs.</summary>
        protected override bool OnBubbleEvent(object source, EventArgs args)
        {
            var ce = args as CommandEventArgs;
            if (ce == null || args is GridCommandEventArgs) return false;
            GridCommandEventArgs e;
            if (ce.CommandName == RadGrid.SortCommandName)
            {
                var old = OwnerTableView.SortExpressions.OrderOf(Convert.ToString(ce.CommandArgument));
                e = new GridSortCommandEventArgs(this, source, ce, old, OwnerTableView.NextOrder(old));
            }
            else e = new GridCommandEventArgs(this, source, ce);
            RaiseBubbleEvent(this, e);
            return true;
        }
    }

    public class GridEditableItem : GridItem
    {
        /// <summary>The cell of the column with this UniqueName (the editor's cell in an edit form).</summary>
        public TableCell this[string columnUniqueName] { get { return NamedCells[columnUniqueName]; } }
        public TableCell this[GridColumn column] { get { return this[column.UniqueName]; } }

        /// <summary>The values the edit form started with (kept across the postback).</summary>
        public IDictionary SavedOldValues
        {
            get { return (OwnerTableView.SavedOld[ItemIndex] as IDictionary) ?? new Hashtable(); }
        }

        public void ExtractValues(IDictionary values) { OwnerTableView.ExtractValuesFromItem(values, this); }
    }

    public class GridDataItem : GridEditableItem
    {
        public GridEditFormItem EditFormItem { get; internal set; }
        public object GetDataKeyValue(string keyName)
        {
            var keys = OwnerTableView.DataKeyValues;
            return ItemIndex >= 0 && ItemIndex < keys.Count ? keys[ItemIndex][keyName] : null;
        }
    }

    public class GridDataInsertItem : GridDataItem
    {
        public override bool IsInEditMode { get { return true; } }
    }

    public class GridEditFormItem : GridEditableItem
    {
        internal TableCell FormCell;
        public GridDataItem ParentItem { get; internal set; }
        public override bool IsInEditMode { get { return true; } }
        public TableCell EditFormCell { get { return FormCell; } }
    }

    public class GridEditFormInsertItem : GridEditFormItem
    {
    }

    public class GridHeaderItem : GridItem
    {
        public TableCell this[string columnUniqueName] { get { return NamedCells[columnUniqueName]; } }
    }

    public class GridFilteringItem : GridItem
    {
        public TableCell this[string columnUniqueName] { get { return NamedCells[columnUniqueName]; } }
    }

    public class GridCommandItem : GridItem
    {
    }

    public class GridPagerItem : GridItem
    {
    }

    public class GridNoRecordsItem : GridItem
    {
    }

    public class GridGroupHeaderItem : GridItem
    {
    }
}
