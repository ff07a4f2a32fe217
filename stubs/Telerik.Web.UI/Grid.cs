// Stand-in for the commercial Telerik.Web.UI library (not available here): written from the callers only.
// RadGrid and its GridTableView: binds (NeedDataSource, DataSource or DataSourceID), filters, sorts,
// groups and pages the rows itself, renders them as an HTML table, runs the commands, and rebuilds
// its rows from view state on postback.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    /// <summary>The table control that holds a table view's rows.</summary>
    internal class GridTable : Table
    {
        internal void ClearState() { ClearChildViewState(); }
    }

    /// <summary>A table view's settings and state; its rows live in a GridTable child of the grid.</summary>
    public class GridTableView
    {
        internal RadGrid grid;
        string layout;
        readonly GridTable table = new GridTable { ID = "MTV" };
        readonly StateBag viewState = new StateBag();
        bool tracking;
        internal Table Table { get { return table; } }
        internal TableRowCollection Rows { get { return table.Rows; } }
        protected StateBag ViewState { get { return viewState; } }
        public string ClientID { get { return table.ClientID; } }
        public GridLines GridLines { get { return table.GridLines; } set { table.GridLines = value; } }
        public int CellSpacing { get { return table.CellSpacing; } set { table.CellSpacing = value; } }
        public Unit Width { get { return table.Width; } set { table.Width = value; } }
        public string CssClass { get { return table.CssClass; } set { table.CssClass = value; } }
        internal Hashtable SavedOld = new Hashtable();
        internal int TotalCount { get { return (int?)ViewState["Total"] ?? 0; } set { ViewState["Total"] = value; } }
        public GridTableView() { Columns = new GridColumnCollection { Owner = this }; }
        public GridTableView(RadGrid owner) : this() { grid = owner; }

        public RadGrid OwnerGrid { get { return grid; } }
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public GridColumnCollection Columns { get; private set; }
        [TypeConverter(typeof(StringArrayConverter))]
        public string[] DataKeyNames { get; set; } = new string[0];
        [TypeConverter(typeof(StringArrayConverter))]
        public string[] ClientDataKeyNames { get; set; }
        public GridDataKeyArray DataKeyValues { get; } = new GridDataKeyArray();
        public GridEditMode EditMode { get; set; }
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public GridEditFormSettings EditFormSettings { get; } = new GridEditFormSettings();
        public GridCommandItemDisplay CommandItemDisplay { get; set; }
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public GridCommandItemSettings CommandItemSettings { get; } = new GridCommandItemSettings();
        [PersistenceMode(PersistenceMode.InnerProperty), TemplateContainer(typeof(GridCommandItem))]
        public ITemplate CommandItemTemplate { get; set; }
        [PersistenceMode(PersistenceMode.InnerProperty), TemplateContainer(typeof(GridItem))]
        public ITemplate NoRecordsTemplate { get; set; }
        public string NoMasterRecordsText { get; set; } = "No records to display.";
        public bool ShowHeader { get; set; } = true;
        public bool AllowNaturalSort { get; set; } = true;
        public bool AllowMultiColumnSorting { get; set; }
        public bool OverrideDataSourceControlSorting { get; set; }
        public string DataMember { get; set; }
        public string Name { get; set; }
        public GridSortExpressionCollection SortExpressions { get; } = new GridSortExpressionCollection();
        public GridGroupByExpressionCollection GroupByExpressions { get; } = new GridGroupByExpressionCollection();

        bool? allowPaging, allowSorting, allowFiltering;
        public bool AllowPaging { get { return allowPaging ?? grid.AllowPaging; } set { allowPaging = value; } }
        public bool AllowSorting { get { return allowSorting ?? grid.AllowSorting; } set { allowSorting = value; } }
        public bool AllowFilteringByColumn { get { return allowFiltering ?? grid.AllowFilteringByColumn; } set { allowFiltering = value; } }
        public int PageSize { get { return (int?)ViewState["PageSize"] ?? grid.pageSize; } set { ViewState["PageSize"] = value; } }
        internal void ResetPageSize() { ViewState.Remove("PageSize"); }
        public int CurrentPageIndex { get { return (int?)ViewState["Page"] ?? 0; } set { ViewState["Page"] = value; } }
        public int PageCount { get { return AllowPaging && PageSize > 0 ? Math.Max(1, (TotalCount + PageSize - 1) / PageSize) : 1; } }
        public int VirtualItemCount { get { return TotalCount; } }
        public string FilterExpression { get { return (string)ViewState["Filter"] ?? ""; } set { ViewState["Filter"] = value; } }
        public bool IsItemInserted { get { return ViewState["Ins"] != null && (bool)ViewState["Ins"]; } set { ViewState["Ins"] = value; } }
        internal bool IsTracking { get { return tracking; } }

        GridItem[] AllItems() { grid.EnsureItems(); return Rows.OfType<GridItem>().ToArray(); }
        public GridDataItemCollection Items
        {
            get { var c = new GridDataItemCollection(); c.AddRange(AllItems().OfType<GridDataItem>().Where(i => !(i is GridDataInsertItem))); return c; }
        }
        public GridItem[] GetItems(GridItemType itemType) { return AllItems().Where(i => i.ItemType == itemType).ToArray(); }
        public GridItem[] GetItems(params GridItemType[] types) { return AllItems().Where(i => types.Contains(i.ItemType)).ToArray(); }
        public GridDataItem[] GetSelectedItems() { return Items.Where(i => i.Selected).ToArray(); }
        public GridColumn GetColumnSafe(string uniqueName) { return Columns.FindByUniqueNameSafe(uniqueName); }
        public GridColumn GetColumn(string uniqueName) { return Columns.FindByUniqueName(uniqueName); }
        public void Rebind() { grid.Rebind(); }
        public void ClearEditItems() { grid.EditIndexes.Clear(); }

        /// <summary>Fills values (keyed by DataField or Bind() name) from the item's editors and edit templates.</summary>
        public void ExtractValuesFromItem(IDictionary values, GridEditableItem item)
        {
            foreach (var col in Columns.OfType<GridEditableColumn>())
            {
                TableCell cell;
                if (item.NamedCells.TryGetValue(col.UniqueName, out cell)) col.ExtractValues(values, cell);
            }
            var form = item as GridEditFormItem;
            var t = EditFormSettings.FormTemplate as IBindableTemplate;
            if (form != null && t != null && form.FormCell != null)
                foreach (DictionaryEntry e in t.ExtractValues(form.FormCell)) values[e.Key] = e.Value;
        }

        internal GridSortOrder NextOrder(GridSortOrder old)
        {
            return old == GridSortOrder.None ? GridSortOrder.Ascending : old == GridSortOrder.Ascending ? GridSortOrder.Descending
                : AllowNaturalSort ? GridSortOrder.None : GridSortOrder.Ascending;
        }

        // ---- binding ----

        internal static object Eval(object row, string field)
        {
            if (row == null || string.IsNullOrEmpty(field)) return null;
            try
            {
                object v = field.Contains(".") ? DataBinder.Eval(row, field) : DataBinder.GetPropertyValue(row, field);
                return v is DBNull ? null : v;
            }
            catch (HttpException) { return null; }
        }

        class ValueComparer : IComparer<object>
        {
            public int Compare(object a, object b)
            {
                if (a == null) return b == null ? 0 : -1;
                if (b == null) return 1;
                if (a is string && b is string) return string.Compare((string)a, (string)b, StringComparison.CurrentCultureIgnoreCase);
                try { return Comparer.Default.Compare(a, b); }
                catch (ArgumentException) { return string.Compare(a.ToString(), b.ToString(), StringComparison.CurrentCultureIgnoreCase); }
            }
        }

        static int CompareToFilter(object v, string f, out bool dateOnly)
        {
            dateOnly = false;
            if (v == null) return -1;
            try
            {
                object t = Convert.ChangeType(f, v.GetType(), CultureInfo.CurrentCulture);
                // A filter value with no time of day always matches on the date alone here; in
                // Telerik that needs EnableTimeIndependentFiltering on the date column.
                if (v is DateTime && ((DateTime)t).TimeOfDay == TimeSpan.Zero) { dateOnly = true; return ((DateTime)v).Date.CompareTo((DateTime)t); }
                return Comparer.Default.Compare(v, t);
            }
            catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException || ex is ArgumentException)
            {
                return string.Compare(Convert.ToString(v, CultureInfo.CurrentCulture), f, StringComparison.CurrentCultureIgnoreCase);
            }
        }

        static bool Matches(object row, GridColumn c)
        {
            var fn = c.CurrentFilterFunction;
            string f = c.CurrentFilterValue ?? "";
            if (fn == GridKnownFunction.NoFilter || fn == GridKnownFunction.Custom) return true;
            object v = Eval(row, c.SortField);
            string s = v == null ? "" : Convert.ToString(v, CultureInfo.CurrentCulture);
            switch (fn)
            {
                case GridKnownFunction.IsNull: return v == null;
                case GridKnownFunction.NotIsNull: return v != null;
                case GridKnownFunction.IsEmpty: return s == "";
                case GridKnownFunction.NotIsEmpty: return s != "";
            }
            if (f == "") return true;
            var ci = CultureInfo.CurrentCulture.CompareInfo;
            bool d;
            switch (fn)
            {
                case GridKnownFunction.Contains: return ci.IndexOf(s, f, CompareOptions.IgnoreCase) >= 0;
                case GridKnownFunction.DoesNotContain: return ci.IndexOf(s, f, CompareOptions.IgnoreCase) < 0;
                case GridKnownFunction.StartsWith: return ci.IsPrefix(s, f, CompareOptions.IgnoreCase);
                case GridKnownFunction.EndsWith: return ci.IsSuffix(s, f, CompareOptions.IgnoreCase);
                case GridKnownFunction.EqualTo: return CompareToFilter(v, f, out d) == 0;
                case GridKnownFunction.NotEqualTo: return CompareToFilter(v, f, out d) != 0;
                case GridKnownFunction.GreaterThan: return CompareToFilter(v, f, out d) > 0;
                case GridKnownFunction.LessThan: return CompareToFilter(v, f, out d) < 0;
                case GridKnownFunction.GreaterThanOrEqualTo: return CompareToFilter(v, f, out d) >= 0;
                case GridKnownFunction.LessThanOrEqualTo: return CompareToFilter(v, f, out d) <= 0;
                case GridKnownFunction.Between:
                case GridKnownFunction.NotBetween:
                    string[] p = f.Split(new[] { ' ' }, 2);
                    bool inside = p.Length == 2 && CompareToFilter(v, p[0], out d) >= 0 && CompareToFilter(v, p[1], out d) <= 0;
                    return fn == GridKnownFunction.Between ? inside : !inside;
            }
            return true;
        }

        /// <summary>Binds the rows: filter, group and sort order, page, then items.</summary>
        internal void Bind(IEnumerable data)
        {
            var rows = data == null ? new List<object>() : data.Cast<object>().ToList();
            // Columns are generated only when none are declared. Telerik adds generated columns
            // after the declared ones.
            if (grid.AutoGenerateColumns && Columns.Count == 0 && rows.Count > 0) AutoColumns(rows[0]);
            var filters = Columns.Where(c => c.CurrentFilterFunction != GridKnownFunction.NoFilter && c.SortField != null).ToList();
            if (filters.Count > 0) rows = rows.Where(r => filters.All(c => Matches(r, c))).ToList();
            var keys = new List<KeyValuePair<string, bool>>();
            if (grid.GroupingEnabled) keys.AddRange(GroupByExpressions.Select(g => new KeyValuePair<string, bool>(g.FieldName, false)));
            keys.AddRange(SortExpressions.Select(s => new KeyValuePair<string, bool>(s.FieldName, s.SortOrder == GridSortOrder.Descending)));
            IOrderedEnumerable<object> ordered = null;
            var cmp = new ValueComparer();
            foreach (var k in keys)
            {
                string field = k.Key;
                Func<object, object> key = r => Eval(r, field);
                ordered = ordered == null ? (k.Value ? rows.OrderByDescending(key, cmp) : rows.OrderBy(key, cmp))
                                          : (k.Value ? ordered.ThenByDescending(key, cmp) : ordered.ThenBy(key, cmp));
            }
            if (ordered != null) rows = ordered.ToList();
            TotalCount = rows.Count;
            if (AllowPaging && PageSize > 0 && !(grid.IsExporting && grid.ExportSettings.IgnorePaging))
            {
                CurrentPageIndex = Math.Max(0, Math.Min(CurrentPageIndex, PageCount - 1));
                rows = rows.Skip(CurrentPageIndex * PageSize).Take(PageSize).ToList();
            }
            Build(rows);
        }

        void AutoColumns(object row)
        {
            var drv = row as System.Data.DataRowView;
            IEnumerable<string> names = drv != null ? drv.Row.Table.Columns.Cast<System.Data.DataColumn>().Select(c => c.ColumnName)
                : TypeDescriptor.GetProperties(row).Cast<PropertyDescriptor>().Where(p => p.PropertyType.IsPrimitive || p.PropertyType == typeof(string)
                    || p.PropertyType == typeof(DateTime) || p.PropertyType == typeof(decimal) || Nullable.GetUnderlyingType(p.PropertyType) != null).Select(p => p.Name);
            foreach (string n in names) Columns.Add(new GridBoundColumn { DataField = n, HeaderText = n });
        }

        /// <summary>Makes the rows; with rows == null they are rebuilt from the saved layout (no data, as on a postback).</summary>
        internal void Build(List<object> rows)
        {
            bool binding = rows != null;
            Rows.Clear();
            if (binding)
            {
                table.ClearState();
                DataKeyValues.Clear();
                SavedOld.Clear();
            }
            var sb = new StringBuilder();
            GridDataItem lastData = null;
            if (!binding)
            {
                int di = 0;
                foreach (char k in layout ?? "")
                {
                    var it = Add(k, k == 'D' ? di : k == 'E' ? di - 1 : -1, null, lastData, sb);
                    if (k == 'D') { di++; lastData = (GridDataItem)it; }
                }
                grid.MarkBuilt();
                return;
            }
            bool top = CommandItemDisplay == GridCommandItemDisplay.Top || CommandItemDisplay == GridCommandItemDisplay.TopAndBottom;
            bool bottom = CommandItemDisplay == GridCommandItemDisplay.Bottom || CommandItemDisplay == GridCommandItemDisplay.TopAndBottom;
            if (top) Add('C', -1, null, null, sb);
            if (ShowHeader) Add('H', -1, null, null, sb);
            if (AllowFilteringByColumn) Add('F', -1, null, null, sb);
            if (IsItemInserted) Add('I', -1, new GridInsertDataItem(InsertValue), null, sb);
            if (rows.Count == 0) Add('N', -1, null, null, sb);
            string lastGroup = null;
            var groups = grid.GroupingEnabled ? GroupByExpressions.ToList() : new List<GridGroupByExpression>();
            for (int i = 0; i < rows.Count; i++)
            {
                if (groups.Count > 0)
                {
                    string g = string.Join(", ", groups.Select(x => x.HeaderText + ": " + Convert.ToString(Eval(rows[i], x.FieldName))));
                    if (g != lastGroup) { var gi = Add('G', -1, rows[i], null, sb); gi.Cells[0].Text = HttpUtility.HtmlEncode(g); lastGroup = g; }
                }
                lastData = (GridDataItem)Add('D', i, rows[i], null, sb);
                if (lastData.Edit && EditMode != GridEditMode.InPlace) Add('E', i, rows[i], lastData, sb);
            }
            // The pager row is added whenever paging is on, even when there is only one page, and
            // it always sits at the bottom.
            if (AllowPaging) Add('P', -1, null, null, sb);
            if (bottom) Add('C', -1, null, null, sb);
            layout = sb.ToString();
            grid.MarkBuilt();
        }

        object InsertValue(string field)
        {
            var c = Columns.OfType<GridEditableColumn>().FirstOrDefault(x => string.Equals(x.DataField, field, StringComparison.OrdinalIgnoreCase));
            return c == null || c.DefaultInsertValue == "" ? null : c.DefaultInsertValue;
        }

        int SpanCount { get { return Math.Max(1, Columns.Count(c => c.Visible)); } }

        GridItem Add(char kind, int index, object data, GridDataItem parent, StringBuilder sb)
        {
            bool inPlace = EditMode == GridEditMode.InPlace;
            GridItem item;
            GridItemType type;
            switch (kind)
            {
                case 'C': item = new GridCommandItem(); type = GridItemType.CommandItem; break;
                case 'H': item = new GridHeaderItem(); type = GridItemType.Header; break;
                case 'F': item = new GridFilteringItem(); type = GridItemType.FilteringItem; break;
                case 'I': item = inPlace ? (GridItem)new GridDataInsertItem() : new GridEditFormInsertItem(); type = inPlace ? GridItemType.Item : GridItemType.EditFormItem; break;
                case 'N': item = new GridNoRecordsItem(); type = GridItemType.NoRecordsItem; break;
                case 'G': item = new GridGroupHeaderItem(); type = GridItemType.GroupHeader; break;
                case 'E': item = new GridEditFormItem(); type = GridItemType.EditFormItem; break;
                case 'P': item = new GridPagerItem(); type = GridItemType.Pager; break;
                default: item = new GridDataItem(); type = index % 2 == 0 ? GridItemType.Item : GridItemType.AlternatingItem; break;
            }
            item.Setup(this, type, index);
            item.ID = "i" + Rows.Count;
            if (kind == 'D') item.EditBuilt = inPlace && item.Edit;
            if (kind == 'E') { ((GridEditFormItem)item).ParentItem = parent; parent.EditFormItem = (GridEditFormItem)item; }
            CreateCells(item, kind);
            item.PrepareItemStyle();
            Rows.Add(item);
            sb.Append(kind);
            // As the callers expect, a row being bound already holds its data item in ItemCreated.
            if (data != null) item.DataItem = data;
            grid.OnItemCreated(new GridItemEventArgs(item));
            if (data == null) return item;
            if (kind == 'D') DataKeyValues.Add(Keys(data));
            foreach (var col in Columns)
            {
                TableCell cell;
                if (item.NamedCells.TryGetValue(col.UniqueName, out cell) && (item.PerColumn || item is GridEditFormItem)) col.FillCell(cell, item);
            }
            item.DataBind();
            grid.OnItemDataBound(new GridItemEventArgs(item));
            if (item.IsInEditMode && index >= 0)
            {
                var old = new Hashtable();
                ExtractValuesFromItem(old, (GridEditableItem)item);
                SavedOld[index] = old;
            }
            return item;
        }

        Hashtable Keys(object data)
        {
            var h = new Hashtable();
            foreach (string k in DataKeyNames ?? new string[0]) h[k.Trim()] = Eval(data, k.Trim());
            return h;
        }

        TableCell SpanCell(GridItem item)
        {
            var cell = new TableCell { ColumnSpan = SpanCount };
            item.Cells.Add(cell);
            return cell;
        }

        void CreateCells(GridItem item, char kind)
        {
            switch (kind)
            {
                case 'H':
                case 'F':
                case 'D':
                    item.PerColumn = true;
                    foreach (var col in Columns)
                    {
                        var cell = kind == 'H' ? new TableHeaderCell() : new TableCell();
                        if (kind == 'H') col.InitHeader(cell, this);
                        else if (kind == 'F') InitFilterCell(cell, col, (GridFilteringItem)item);
                        else col.InitCell(cell, item);
                        item.Cells.Add(cell);
                        item.NamedCells[col.UniqueName] = cell;
                    }
                    break;
                case 'I':
                    if (item is GridDataInsertItem) goto case 'D';
                    goto case 'E';
                case 'E':
                    var form = (GridEditFormItem)item;
                    form.FormCell = SpanCell(item);
                    if (EditFormSettings.EditFormType == GridEditFormType.Template && EditFormSettings.FormTemplate != null)
                    {
                        EditFormSettings.FormTemplate.InstantiateIn(form.FormCell);
                        break;
                    }
                    var table = new Table { CssClass = "rgEditFormTable" };
                    foreach (var col in Columns.OfType<GridEditableColumn>().Where(c => !c.ReadOnly))
                    {
                        var row = new TableRow();
                        row.Cells.Add(new TableCell { Text = HttpUtility.HtmlEncode(col.HeaderText) + ":" });
                        var editor = new TableCell();
                        col.InitCell(editor, item);
                        row.Cells.Add(editor);
                        item.NamedCells[col.UniqueName] = editor;
                        table.Rows.Add(row);
                    }
                    var buttons = new TableRow();
                    var bc = new TableCell { ColumnSpan = 2 };
                    bool insert = item is GridEditFormInsertItem;
                    bc.Controls.Add(new Button { Text = insert ? "Insert" : "Update", CommandName = insert ? RadGrid.PerformInsertCommandName : RadGrid.UpdateCommandName, ID = insert ? "PerformInsertButton" : "UpdateButton" });
                    bc.Controls.Add(new LiteralControl(" "));
                    bc.Controls.Add(new Button { Text = "Cancel", CommandName = RadGrid.CancelCommandName, CausesValidation = false, ID = "CancelButton" });
                    buttons.Cells.Add(bc);
                    table.Rows.Add(buttons);
                    form.FormCell.Controls.Add(table);
                    break;
                case 'C':
                    var c = SpanCell(item);
                    if (CommandItemTemplate != null) { CommandItemTemplate.InstantiateIn(c); break; }
                    var s = CommandItemSettings;
                    c.Controls.Add(new LinkButton { ID = "AddNewRecordButton", Text = s.AddNewRecordText, CommandName = RadGrid.InitInsertCommandName, CausesValidation = false, Visible = s.ShowAddNewRecordButton && !IsItemInserted });
                    c.Controls.Add(new LiteralControl(" "));
                    c.Controls.Add(new LinkButton { ID = "RebindGridButton", Text = s.RefreshText, CommandName = RadGrid.RebindGridCommandName, CausesValidation = false, Visible = s.ShowRefreshButton });
                    c.Controls.Add(new LiteralControl(" "));
                    AddExportButton(c, "ExportToExcelButton", "Excel", RadGrid.ExportToExcelCommandName, s.ShowExportToExcelButton);
                    AddExportButton(c, "ExportToWordButton", "Word", RadGrid.ExportToWordCommandName, s.ShowExportToWordButton);
                    AddExportButton(c, "ExportToCsvButton", "CSV", RadGrid.ExportToCsvCommandName, s.ShowExportToCsvButton);
                    AddExportButton(c, "ExportToPdfButton", "PDF", RadGrid.ExportToPdfCommandName, s.ShowExportToPdfButton);
                    break;
                case 'N':
                    var n = SpanCell(item);
                    if (NoRecordsTemplate != null) NoRecordsTemplate.InstantiateIn(n); else n.Text = HttpUtility.HtmlEncode(NoMasterRecordsText);
                    break;
                case 'G':
                    SpanCell(item);
                    break;
                case 'P':
                    var p = SpanCell(item);
                    p.Controls.Add(new LinkButton { Text = "&laquo;", CommandName = RadGrid.PageCommandName, CommandArgument = "First", CausesValidation = false });
                    p.Controls.Add(new LiteralControl(" "));
                    p.Controls.Add(new LinkButton { Text = "&lsaquo; Prev", CommandName = RadGrid.PageCommandName, CommandArgument = "Prev", CausesValidation = false });
                    p.Controls.Add(new Label { ID = "PageInfo", Text = string.Format(" Page {0} of {1} ({2} items) ", CurrentPageIndex + 1, PageCount, TotalCount) });
                    p.Controls.Add(new LinkButton { Text = "Next &rsaquo;", CommandName = RadGrid.PageCommandName, CommandArgument = "Next", CausesValidation = false });
                    p.Controls.Add(new LiteralControl(" "));
                    p.Controls.Add(new LinkButton { Text = "&raquo;", CommandName = RadGrid.PageCommandName, CommandArgument = "Last", CausesValidation = false });
                    p.Controls.Add(new LiteralControl(" Page size: "));
                    var combo = new RadComboBox { ID = "PageSizeComboBox", AutoPostBack = true, Width = Unit.Pixel(60) };
                    p.Controls.Add(combo);
                    // The choices are fixed at 10, 20 and 50 plus the current size. With PageSize
                    // 25 they are 10, 20, 25 and 50, whatever PagerStyle.PageSizes holds.
                    if (combo.Items.Count == 0)
                        foreach (int size in new[] { 10, 20, 50, PageSize }.Distinct().OrderBy(x => x))
                            combo.Items.Add(new RadComboBoxItem(size.ToString()) { Selected = size == PageSize });
                    combo.SelectedIndexChanged += (o, a) =>
                    {
                        int size;
                        if (!int.TryParse(a.Text, out size) || size <= 0) return;
                        PageSize = size;
                        CurrentPageIndex = 0;
                        grid.Rebind();
                    };
                    break;
            }
        }

        static void AddExportButton(TableCell c, string id, string text, string command, bool visible)
        {
            c.Controls.Add(new Button { ID = id, Text = text, CommandName = command, CausesValidation = false, Visible = visible });
        }

        void InitFilterCell(TableCell cell, GridColumn col, GridFilteringItem item)
        {
            if (col.FilterTemplate != null) { col.FilterTemplate.InstantiateIn(cell); return; }
            if (!col.AllowFiltering || col.SortField == null) return;
            var input = col.CreateFilterControl();
            // The filter function is chosen from an auto-postback drop-down placed beside the
            // input, not from Telerik's filter button and its context menu.
            var ddl = new DropDownList { ID = "FilterFunction_" + col.UniqueName, AutoPostBack = true };
            foreach (var m in grid.FilterMenu.Items) ddl.Items.Add(new ListItem(m.Text, m.Value));
            var sel = ddl.Items.FindByValue(col.CurrentFilterFunction.ToString());
            if (sel != null) sel.Selected = true;
            if (input is WebControl && !col.FilterControlWidth.IsEmpty) ((WebControl)input).Width = col.FilterControlWidth;
            cell.Controls.Add(input);
            cell.Controls.Add(ddl);
            EventHandler changed = (o, a) => FilterFromItem(item, col, input, ddl, o);
            var tb = input as TextBox;
            if (tb != null) { tb.AutoPostBack = true; tb.TextChanged += changed; }
            var picker = input as RadPickerBase;
            if (picker != null) picker.SelectedDateChanged += (o, a) => changed(o, a);
            ddl.SelectedIndexChanged += changed;
        }

        readonly HashSet<string> filteredNow = new HashSet<string>();

        void FilterFromItem(GridFilteringItem item, GridColumn col, Control input, DropDownList ddl, object source)
        {
            if (!filteredNow.Add(col.UniqueName)) return;
            string value = col.FilterControlValue(input);
            GridKnownFunction fn;
            if (!Enum.TryParse(ddl.SelectedValue, out fn)) fn = GridKnownFunction.NoFilter;
            if (fn == GridKnownFunction.NoFilter && value != "" && source == input) fn = col.DefaultFilterFunction;
            grid.HandleCommand(new GridCommandEventArgs(item, source, new CommandEventArgs(RadGrid.FilterCommandName, new Pair(fn.ToString(), col.UniqueName))));
        }

        internal void ApplyFilter(GridFilteringItem item, Pair arg)
        {
            var col = GetColumnSafe(Convert.ToString(arg.Second));
            if (col == null) return;
            GridKnownFunction fn;
            if (!Enum.TryParse(Convert.ToString(arg.First), out fn)) fn = GridKnownFunction.NoFilter;
            TableCell cell;
            string value = item != null && item.NamedCells.TryGetValue(col.UniqueName, out cell) && cell.Controls.Count > 0 ? col.FilterControlValue(cell.Controls[0]) : col.CurrentFilterValue;
            col.CurrentFilterFunction = fn;
            col.CurrentFilterValue = fn == GridKnownFunction.NoFilter ? "" : value;
            // The expression uses the function's enum name, for example ([Name] Contains 'ab'),
            // not the SQL-like or LINQ syntax Telerik builds. Bind filters the rows through
            // Matches, not through this string.
            FilterExpression = string.Join(" AND ", Columns.Where(c => c.CurrentFilterFunction != GridKnownFunction.NoFilter)
                .Select(c => string.Format("([{0}] {1} '{2}')", c.SortField, c.CurrentFilterFunction, (c.CurrentFilterValue ?? "").Replace("'", "''"))));
            CurrentPageIndex = 0;
        }

        // ---- state ----

        internal void TrackViewState()
        {
            tracking = true;
            ((IStateManager)viewState).TrackViewState();
            foreach (var c in Columns) c.Track();
        }

        internal object SaveViewState()
        {
            object cols = Columns.Changed
                ? (object)new Pair(true, Columns.Select(c => new Triplet(c.GetType().AssemblyQualifiedName, c.UniqueName, c.Save(true))).ToArray())
                : Columns.Select(c => c.Save(false)).ToArray();
            return new object[]
            {
                ((IStateManager)viewState).SaveViewState(), cols, layout, new ArrayList(DataKeyValues), SavedOld,
                string.Join(",", SortExpressions.Select(s => s.FieldName + " " + s.SortOrder)),
                GroupByExpressions.Select(g => g.FieldName).ToArray(),
                grid.EditIndexes.Select(x => x[0]).ToArray(), grid.SelectedIndexes.Select(x => x[0]).ToArray()
            };
        }

        internal void LoadViewState(object savedState)
        {
            var a = savedState as object[];
            if (a == null) return;
            ((IStateManager)viewState).LoadViewState(a[0]);
            var rebuilt = a[1] as Pair;
            if (rebuilt != null)
            {
                var old = Columns.ToList();
                Columns.Clear();
                foreach (Triplet t in (Triplet[])rebuilt.Second)
                {
                    var type = Type.GetType((string)t.First);
                    var col = old.FirstOrDefault(c => c.GetType() == type && c.UniqueName == (string)t.Second) ?? (GridColumn)Activator.CreateInstance(type);
                    Columns.Add(col);
                    col.Load(t.Third);
                }
            }
            else
            {
                var saved = (object[])a[1];
                for (int i = 0; i < saved.Length && i < Columns.Count; i++) Columns[i].Load(saved[i]);
                Columns.Changed = false;
            }
            layout = (string)a[2];
            DataKeyValues.Clear();
            DataKeyValues.AddRange(((ArrayList)a[3]).Cast<Hashtable>());
            SavedOld = (Hashtable)a[4] ?? new Hashtable();
            SortExpressions.Clear();
            foreach (string s in ((string)a[5]).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] p = s.Split(' ');
                SortExpressions.Add(new GridSortExpression(p[0], (GridSortOrder)Enum.Parse(typeof(GridSortOrder), p[1])));
            }
            GroupByExpressions.Clear();
            GroupByExpressions.AddRange(((string[])a[6]).Select(f => new GridGroupByExpression(f)));
            grid.LoadIndexes((int[])a[7], (int[])a[8]);
        }

        internal bool HasLayout { get { return layout != null; } }

        internal void Render(HtmlTextWriter writer)
        {
            int span = SpanCount;
            foreach (var item in Rows.OfType<GridItem>())
            {
                if (!item.PerColumn) { if (item.Cells.Count == 1) item.Cells[0].ColumnSpan = span; continue; }
                for (int i = 0; i < Columns.Count && i < item.Cells.Count; i++)
                {
                    item.Cells[i].Visible = Columns[i].Visible;
                    if (!Columns[i].Display) item.Cells[i].Style["display"] = "none";
                }
            }
            table.RenderControl(writer);
        }
    }

    /// <summary>
    /// None of these are read here. In Telerik, Mode, Position, AlwaysVisible and PageSizes set the
    /// pager's layout, its place, whether it hides on a single page, and the page-size choices.
    /// </summary>
    public class GridPagerStyle
    {
        public string Mode { get; set; }
        public bool AlwaysVisible { get; set; }
        public string Position { get; set; }
        public string PageSizes { get; set; }
    }

    /// <summary>
    /// Neither setting is read here: string filtering and sorting always ignore case. In Telerik,
    /// CaseSensitive decides whether filtering is case-sensitive.
    /// </summary>
    public class GridGroupingSettings
    {
        public bool CaseSensitive { get; set; }
        public bool ShowUnGroupButton { get; set; }
    }

    [ParseChildren(true), PersistChildren(false)]
    public partial class RadGrid : WebControl, INamingContainer
    {
        public const string ExportToExcelCommandName = "ExportToExcel";
        public const string ExportToWordCommandName = "ExportToWord";
        public const string ExportToCsvCommandName = "ExportToCsv";
        public const string ExportToPdfCommandName = "ExportToPdf";
        public const string EditCommandName = "Edit";
        public const string UpdateCommandName = "Update";
        public const string CancelCommandName = "Cancel";
        public const string DeleteCommandName = "Delete";
        public const string InitInsertCommandName = "InitInsert";
        public const string PerformInsertCommandName = "PerformInsert";
        public const string SortCommandName = "Sort";
        public const string FilterCommandName = "Filter";
        public const string PageCommandName = "Page";
        public const string RebindGridCommandName = "RebindGrid";
        public const string SelectCommandName = "Select";
        public const string DeselectCommandName = "Deselect";

        bool built;
        ExportType? exportType;

        public RadGrid()
        {
            master = new GridTableView(this);
            Controls.Add(master.Table);
            EditIndexes = new GridIndexCollection(null);
            SelectedIndexes = new GridIndexCollection(null);
        }

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public GridTableView MasterTableView { get { return master; } }
        readonly GridTableView master;
        public GridColumnCollection Columns { get { return MasterTableView.Columns; } }
        [Bindable(true)]
        public object DataSource { get; set; }
        public string DataSourceID { get; set; }
        public bool AllowPaging { get; set; }
        public bool AllowSorting { get; set; }
        public bool AllowFilteringByColumn { get; set; }
        public bool AllowMultiRowSelection { get; set; }
        public bool AllowMultiRowEdit { get; set; }
        public bool AllowAutomaticInserts { get; set; }
        public bool AllowAutomaticUpdates { get; set; }
        public bool AllowAutomaticDeletes { get; set; }
        /// <summary>
        /// This defaults to false here, while Telerik's RadGrid defaults AutoGenerateColumns to
        /// true, so a grid that relies on the default gets no columns here.
        /// </summary>
        public bool AutoGenerateColumns { get; set; }
        public bool GroupingEnabled { get; set; } = true;
        /// <summary>
        /// ShowGroupPanel, ShowStatusBar, EnableLinqExpressions and EnableHeaderContextMenu are
        /// stored only. No group panel, status bar or header menu is rendered, and grouping comes
        /// only from GroupByExpressions.
        /// </summary>
        public bool ShowGroupPanel { get; set; }
        public bool ShowStatusBar { get; set; }
        public bool EnableLinqExpressions { get; set; }
        public bool EnableHeaderContextMenu { get; set; }
        /// <summary>
        /// Skin is never read. The grid gets the class RadGrid and no skin class, whereas Telerik
        /// also adds a class named after the skin, along with that skin's styles.
        /// </summary>
        public string Skin { get; set; }
        public GridLines GridLines { get { return MasterTableView.GridLines; } set { MasterTableView.GridLines = value; } }
        public int CellSpacing { get { return MasterTableView.CellSpacing; } set { MasterTableView.CellSpacing = value; } }
        internal int pageSize = 10;
        public int PageSize { get { return master.PageSize; } set { pageSize = value; master.ResetPageSize(); } }
        public int CurrentPageIndex { get { return MasterTableView.CurrentPageIndex; } set { MasterTableView.CurrentPageIndex = value; } }
        public GridIndexCollection EditIndexes { get; private set; }
        public GridIndexCollection SelectedIndexes { get; private set; }
        public GridDataItemCollection Items { get { return MasterTableView.Items; } }
        public GridDataItem[] EditItems { get { return Items.Where(i => i.EditBuilt || i.EditFormItem != null).ToArray(); } }
        public GridDataItem[] SelectedItems { get { return MasterTableView.GetSelectedItems(); } }
        public bool IsExporting { get; private set; }
        public GridFilterMenu FilterMenu { get; } = new GridFilterMenu();
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public GridClientSettings ClientSettings { get; } = new GridClientSettings();
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public GridExportSettings ExportSettings { get; } = new GridExportSettings();
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public GridPagerStyle PagerStyle { get; } = new GridPagerStyle();
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public GridGroupingSettings GroupingSettings { get; } = new GridGroupingSettings();
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public TableItemStyle HeaderStyle { get; } = new TableItemStyle();
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public TableItemStyle ItemStyle { get; } = new TableItemStyle();
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public TableItemStyle AlternatingItemStyle { get; } = new TableItemStyle();

        public event GridNeedDataSourceEventHandler NeedDataSource;
        public event GridItemEventHandler ItemCreated;
        public event GridItemEventHandler ItemDataBound;
        public event GridCommandEventHandler ItemCommand;
        public event GridCommandEventHandler InsertCommand;
        public event GridCommandEventHandler UpdateCommand;
        public event GridCommandEventHandler DeleteCommand;
        public event GridCommandEventHandler EditCommand;
        public event GridCommandEventHandler CancelCommand;
        public event GridSortCommandEventHandler SortCommand;
        public event GridInsertedEventHandler ItemInserted;
        public event GridUpdatedEventHandler ItemUpdated;
        public event GridDeletedEventHandler ItemDeleted;
        public event GridExportingEventHandler GridExporting;
        public event GridPdfExportingEventHandler PdfExporting;
        public event EventHandler DataBound;

        internal void OnItemCreated(GridItemEventArgs e) { if (ItemCreated != null) ItemCreated(this, e); }
        internal void OnItemDataBound(GridItemEventArgs e) { if (ItemDataBound != null) ItemDataBound(this, e); }
        internal void MarkBuilt() { built = true; ChildControlsCreated = true; }
        internal void EnsureItems() { EnsureChildControls(); }

        internal void LoadIndexes(int[] edit, int[] selected)
        {
            EditIndexes.Clear();
            foreach (int i in edit) EditIndexes.Add(new[] { i });
            SelectedIndexes.Clear();
            foreach (int i in selected) SelectedIndexes.Add(new[] { i });
            if (!built) ChildControlsCreated = false;
        }

        protected override void TrackViewState()
        {
            base.TrackViewState();
            master.TrackViewState();
        }

        protected override object SaveViewState() { return new Pair(base.SaveViewState(), master.SaveViewState()); }

        protected override void LoadViewState(object savedState)
        {
            var p = savedState as Pair;
            if (p == null) { base.LoadViewState(savedState); return; }
            base.LoadViewState(p.First);
            master.LoadViewState(p.Second);
        }

        protected override void CreateChildControls()
        {
            if (!built && MasterTableView.HasLayout) MasterTableView.Build(null);
        }

        bool sourceChanged;

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            EnsureChildControls();
            // On a postback a data source whose parameters change (e.g. a ControlParameter) has the rows bound again.
            var ds = FindDataSource(DataSourceID) as IDataSource;
            if (ds != null && Page != null && Page.IsPostBack) ds.GetView("").DataSourceViewChanged += (s, a) => sourceChanged = true;
        }

        /// <summary>Asks for the data again (NeedDataSource, DataSource or DataSourceID) and rebuilds the rows.</summary>
        public void Rebind()
        {
            if (NeedDataSource != null) NeedDataSource(this, new GridNeedDataSourceEventArgs(built ? GridRebindReason.ExplicitRebind : GridRebindReason.InitialLoad));
            MasterTableView.Bind(Resolve(DataSource ?? FindDataSource(DataSourceID)));
            if (DataBound != null) DataBound(this, EventArgs.Empty);
        }

        public override void DataBind() { Rebind(); }

        object FindDataSource(string id)
        {
            if (string.IsNullOrEmpty(id)) return null;
            for (Control c = NamingContainer; c != null; c = c.NamingContainer)
            {
                var f = c.FindControl(id);
                if (f != null) return f;
            }
            return null;
        }

        static IEnumerable Resolve(object source)
        {
            var ds = source as IDataSource;
            if (ds != null)
            {
                IEnumerable result = null;
                ds.GetView("").Select(DataSourceSelectArguments.Empty, d => result = d);
                return Resolve(result);
            }
            var ls = source as IListSource;
            if (ls != null) return ls.GetList();
            return source as IEnumerable;
        }

        internal IEnumerable SelectFrom(string dataSourceID) { return Resolve(FindDataSource(dataSourceID)); }

        protected override void OnPreRender(EventArgs e)
        {
            if (!built || sourceChanged) Rebind();
            base.OnPreRender(e);
        }

        protected override bool OnBubbleEvent(object source, EventArgs args)
        {
            var e = args as GridCommandEventArgs;
            if (e == null) return false;
            HandleCommand(e);
            return true;
        }

        /// <summary>ItemCommand, then the built-in action of the command unless a handler cancelled it.</summary>
        internal void HandleCommand(GridCommandEventArgs e)
        {
            if (ItemCommand != null) ItemCommand(this, e);
            if (e.Canceled) return;
            var view = e.Item == null ? MasterTableView : e.Item.OwnerTableView;
            var item = e.Item as GridEditableItem;
            bool isInsert = e.Item is GridDataInsertItem || e.Item is GridEditFormInsertItem;
            switch (e.CommandName)
            {
                case EditCommandName:
                    if (EditCommand != null) EditCommand(this, e);
                    if (e.Canceled) return;
                    if (!AllowMultiRowEdit) EditIndexes.Clear();
                    EditIndexes.Set(e.Item.ItemIndex, true);
                    break;
                case CancelCommandName:
                    if (CancelCommand != null) CancelCommand(this, e);
                    if (e.Canceled) return;
                    if (isInsert) view.IsItemInserted = false; else EditIndexes.Set(e.Item.ItemIndex, false);
                    break;
                case InitInsertCommandName:
                    view.IsItemInserted = true;
                    break;
                case PerformInsertCommandName:
                    if (InsertCommand != null) InsertCommand(this, e);
                    if (e.Canceled) return;
                    if (AutoChange(item, 'I')) view.IsItemInserted = false;
                    break;
                case UpdateCommandName:
                    if (UpdateCommand != null) UpdateCommand(this, e);
                    if (e.Canceled) return;
                    if (AutoChange(item, 'U')) EditIndexes.Set(e.Item.ItemIndex, false);
                    break;
                case DeleteCommandName:
                    if (DeleteCommand != null) DeleteCommand(this, e);
                    if (e.Canceled) return;
                    AutoChange(item, 'D');
                    EditIndexes.Set(e.Item.ItemIndex, false);
                    break;
                case SortCommandName:
                    var se = e as GridSortCommandEventArgs;
                    if (se == null) return;
                    if (SortCommand != null) SortCommand(this, se);
                    if (se.Canceled) return;
                    if (!view.AllowMultiColumnSorting) view.SortExpressions.RemoveAll(s => s.FieldName != se.SortExpression);
                    view.SortExpressions.AddSortExpression(new GridSortExpression(se.SortExpression, se.NewSortOrder));
                    break;
                case FilterCommandName:
                    var pair = e.CommandArgument as Pair;
                    if (pair == null) return;
                    view.ApplyFilter(e.Item as GridFilteringItem, pair);
                    break;
                case PageCommandName:
                    string arg = Convert.ToString(e.CommandArgument);
                    int page;
                    view.CurrentPageIndex = arg == "First" ? 0 : arg == "Last" ? view.PageCount - 1 : arg == "Next" ? Math.Min(view.CurrentPageIndex + 1, view.PageCount - 1)
                        : arg == "Prev" ? Math.Max(0, view.CurrentPageIndex - 1) : int.TryParse(arg, out page) ? page - 1 : view.CurrentPageIndex;
                    break;
                case SelectCommandName:
                case DeselectCommandName:
                    if (!AllowMultiRowSelection && e.CommandName == SelectCommandName) SelectedIndexes.Clear();
                    SelectedIndexes.Set(e.Item.ItemIndex, e.CommandName == SelectCommandName);
                    return;
                case ExportToExcelCommandName: Export(ExportType.Excel); return;
                case ExportToWordCommandName: Export(ExportType.Word); return;
                case ExportToCsvCommandName: Export(ExportType.Csv); return;
                case ExportToPdfCommandName: Export(ExportType.Pdf); return;
                case RebindGridCommandName:
                    break;
                default:
                    return;
            }
            Rebind();
        }

        /// <summary>Insert (I), update (U) or delete (D) through the data source control when enabled; true unless it failed.</summary>
        bool AutoChange(GridEditableItem item, char op)
        {
            bool allowed = op == 'I' ? AllowAutomaticInserts : op == 'U' ? AllowAutomaticUpdates : AllowAutomaticDeletes;
            var ds = (DataSource ?? FindDataSource(DataSourceID)) as IDataSource;
            if (!allowed || ds == null || item == null) return true;
            var view = item.OwnerTableView;
            var values = new OrderedDictionary();
            if (op != 'D') view.ExtractValuesFromItem(values, item);
            var keys = new OrderedDictionary();
            if (op != 'I' && item.ItemIndex >= 0 && item.ItemIndex < view.DataKeyValues.Count)
                foreach (DictionaryEntry k in view.DataKeyValues[item.ItemIndex]) keys[k.Key] = k.Value;
            var old = new OrderedDictionary();
            foreach (DictionaryEntry k in item.SavedOldValues) old[k.Key] = k.Value;
            bool ok = true;
            var dsView = ds.GetView(view.DataMember ?? "");
            if (op == 'I')
                dsView.Insert(values, (n, ex) =>
                {
                    var a = new GridInsertedEventArgs(item, n, ex);
                    if (ItemInserted != null) ItemInserted(this, a);
                    ok = ex == null && !a.KeepInInsertMode;
                    return ex == null || a.ExceptionHandled;
                });
            else if (op == 'U')
                dsView.Update(keys, values, old, (n, ex) =>
                {
                    var a = new GridUpdatedEventArgs(item, n, ex);
                    if (ItemUpdated != null) ItemUpdated(this, a);
                    ok = ex == null && !a.KeepInEditMode;
                    return ex == null || a.ExceptionHandled;
                });
            else
                dsView.Delete(keys, old, (n, ex) =>
                {
                    var a = new GridDeletedEventArgs(item, n, ex);
                    if (ItemDeleted != null) ItemDeleted(this, a);
                    ok = ex == null;
                    return ex == null || a.ExceptionHandled;
                });
            return ok;
        }

        protected override HtmlTextWriterTag TagKey { get { return HtmlTextWriterTag.Div; } }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            if (string.IsNullOrEmpty(CssClass)) writer.AddAttribute(HtmlTextWriterAttribute.Class, "RadGrid");
            base.AddAttributesToRender(writer);
        }

        protected override void Render(HtmlTextWriter writer)
        {
            if (exportType.HasValue) { WriteExport(exportType.Value); return; }
            base.Render(writer);
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            var s = ClientSettings.Scrolling;
            // Scrolling is a plain overflow div, 300px tall when no height is set, so the header
            // scrolls away with the rows.
            if (s.AllowScroll) writer.Write("<div style=\"overflow:auto;height:{0}\">", s.ScrollHeight.IsEmpty ? "300px" : s.ScrollHeight.ToString());
            MasterTableView.Render(writer);
            if (s.AllowScroll) writer.Write("</div>");
        }
    }
}
