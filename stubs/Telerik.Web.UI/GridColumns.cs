// Stand-in for the commercial Telerik.Web.UI library (not available here): written from the callers only.
// Grid columns: each column makes the controls of its cells, fills them from the data item and
// reads the edited values back.
using System;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    public abstract class GridColumn
    {
        internal GridTableView Owner;
        readonly StateBag state = new StateBag();
        readonly TableItemStyle itemStyle = new TableItemStyle(), headerStyle = new TableItemStyle();
        protected StateBag ViewState { get { return state; } }

        T Get<T>(string key, T def) { object v = state[key]; return v == null ? def : (T)v; }

        public string UniqueName { get { return Get("UniqueName", DefaultUniqueName); } set { state["UniqueName"] = value; } }
        protected virtual string DefaultUniqueName { get { return SortField ?? GetType().Name; } }
        public string HeaderText { get { return Get("HeaderText", ""); } set { state["HeaderText"] = value; } }
        public string HeaderTooltip { get { return Get<string>("HeaderTooltip", null); } set { state["HeaderTooltip"] = value; } }
        public bool Visible { get { return Get("Visible", true); } set { state["Visible"] = value; } }
        public bool Display { get { return Get("Display", true); } set { state["Display"] = value; } }
        public bool Exportable { get { return Get("Exportable", true); } set { state["Exportable"] = value; } }
        public string SortExpression { get { return Get("SortExpression", SortField); } set { state["SortExpression"] = value; } }
        public bool AllowSorting { get { return Get("AllowSorting", true); } set { state["AllowSorting"] = value; } }
        public bool AllowFiltering { get { return Get("AllowFiltering", true); } set { state["AllowFiltering"] = value; } }
        public GridKnownFunction CurrentFilterFunction { get { return Get("CFF", GridKnownFunction.NoFilter); } set { state["CFF"] = value; } }
        public string CurrentFilterValue { get { return Get("CFV", ""); } set { state["CFV"] = value; } }
        public Unit FilterControlWidth { get { return Get("FilterControlWidth", Unit.Empty); } set { state["FilterControlWidth"] = value; } }
        public int FilterDelay { get { return Get("FilterDelay", 0); } set { state["FilterDelay"] = value; } }
        public bool AutoPostBackOnFilter { get { return Get("AutoPostBackOnFilter", false); } set { state["AutoPostBackOnFilter"] = value; } }
        public bool ShowFilterIcon { get { return Get("ShowFilterIcon", true); } set { state["ShowFilterIcon"] = value; } }
        public bool Groupable { get { return Get("Groupable", true); } set { state["Groupable"] = value; } }
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public TableItemStyle ItemStyle { get { return itemStyle; } }
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public TableItemStyle HeaderStyle { get { return headerStyle; } }
        [PersistenceMode(PersistenceMode.InnerProperty), TemplateContainer(typeof(GridItem))]
        public ITemplate HeaderTemplate { get; set; }
        [PersistenceMode(PersistenceMode.InnerProperty), TemplateContainer(typeof(GridItem))]
        public ITemplate FilterTemplate { get; set; }

        /// <summary>The data field used for sorting, filtering and grouping (none for non-data columns).</summary>
        internal virtual string SortField { get { return null; } }
        internal virtual bool IsStructure { get { return false; } }
        internal virtual GridKnownFunction DefaultFilterFunction { get { return GridKnownFunction.Contains; } }

        internal virtual void InitCell(TableCell cell, GridItem item) { }
        internal virtual void FillCell(TableCell cell, GridItem item) { }
        internal virtual void ExtractValues(IDictionary values, TableCell cell) { }

        internal virtual Control CreateFilterControl() { return new TextBox { ID = "FilterTextBox_" + UniqueName, Text = CurrentFilterValue }; }
        internal virtual string FilterControlValue(Control c) { return c is TextBox ? ((TextBox)c).Text : ""; }

        internal void InitHeader(TableCell cell, GridTableView view)
        {
            if (HeaderTemplate != null) { HeaderTemplate.InstantiateIn(cell); return; }
            string sort = SortExpression;
            if (view.AllowSorting && AllowSorting && !string.IsNullOrEmpty(sort) && !view.OwnerGrid.IsExporting)
            {
                var order = view.SortExpressions.OrderOf(sort);
                cell.Controls.Add(new LinkButton
                {
                    Text = HttpUtility.HtmlEncode(HeaderText) + (order == GridSortOrder.Ascending ? " &#9650;" : order == GridSortOrder.Descending ? " &#9660;" : ""),
                    CommandName = RadGrid.SortCommandName, CommandArgument = sort, CausesValidation = false, ToolTip = HeaderTooltip
                });
            }
            else cell.Text = HeaderText;
        }

        protected static object Eval(GridItem item, string field)
        {
            if (item.DataItem == null || string.IsNullOrEmpty(field)) return null;
            try
            {
                object v = field.Contains(".") ? DataBinder.Eval(item.DataItem, field) : DataBinder.GetPropertyValue(item.DataItem, field);
                return v is DBNull ? null : v;
            }
            catch (HttpException) { return null; }
        }

        protected static string Format(object value, string format)
        {
            if (value == null) return "";
            return string.IsNullOrEmpty(format) ? Convert.ToString(value, CultureInfo.CurrentCulture) : string.Format(CultureInfo.CurrentCulture, format, value);
        }

        internal void Track()
        {
            ((IStateManager)state).TrackViewState();
            ((IStateManager)itemStyle).TrackViewState();
            ((IStateManager)headerStyle).TrackViewState();
        }

        /// <summary>Saves the column; with all, every value is saved so a column added in code can be rebuilt.</summary>
        internal object Save(bool all)
        {
            if (all) state.SetDirty(true);
            return new object[] { ((IStateManager)state).SaveViewState(), SaveStyle(itemStyle, all), SaveStyle(headerStyle, all) };
        }

        static object SaveStyle(TableItemStyle s, bool all)
        {
            if (!all) return ((IStateManager)s).SaveViewState();
            var copy = new TableItemStyle();
            ((IStateManager)copy).TrackViewState();
            copy.CopyFrom(s);
            return ((IStateManager)copy).SaveViewState();
        }

        internal void Load(object saved)
        {
            var a = saved as object[];
            if (a == null) return;
            ((IStateManager)state).LoadViewState(a[0]);
            ((IStateManager)itemStyle).LoadViewState(a[1]);
            ((IStateManager)headerStyle).LoadViewState(a[2]);
        }
    }

    public abstract class GridEditableColumn : GridColumn
    {
        public string DataField { get { return (string)ViewState["DataField"] ?? ""; } set { ViewState["DataField"] = value; } }
        public bool ReadOnly { get { return ViewState["ReadOnly"] != null && (bool)ViewState["ReadOnly"]; } set { ViewState["ReadOnly"] = value; } }
        public string DefaultInsertValue { get { return (string)ViewState["DIV"] ?? ""; } set { ViewState["DIV"] = value; } }
        /// <summary>
        /// Stored but never read in this stub, so it never makes values be extracted from cells
        /// that are not in edit mode, whereas in Telerik this setting governs extraction outside
        /// edit mode as well.
        /// </summary>
        public bool ForceExtractValue { get; set; }
        internal override string SortField { get { return string.IsNullOrEmpty(DataField) ? null : DataField; } }
        internal bool Editing(GridItem item) { return item.IsInEditMode && !ReadOnly; }
    }

    /// <summary>Shows the field as text; edits it in a TextBox.</summary>
    public class GridBoundColumn : GridEditableColumn
    {
        public string DataFormatString { get { return (string)ViewState["DFS"]; } set { ViewState["DFS"] = value; } }
        public bool HtmlEncode { get { return ViewState["HtmlEncode"] != null && (bool)ViewState["HtmlEncode"]; } set { ViewState["HtmlEncode"] = value; } }
        public string EmptyDataText { get; set; }
        public int MaxLength { get; set; }
        public bool ConvertEmptyStringToNull { get; set; }

        protected virtual Control CreateEditor() { return new TextBox { MaxLength = MaxLength }; }
        protected virtual void SetEditor(Control c, object value) { ((TextBox)c).Text = Convert.ToString(value, CultureInfo.CurrentCulture); }
        protected virtual object GetEditor(Control c) { string t = ((TextBox)c).Text; return ConvertEmptyStringToNull && t == "" ? null : t; }

        internal override void InitCell(TableCell cell, GridItem item)
        {
            if (Editing(item)) cell.Controls.Add(CreateEditor());
        }

        internal override void FillCell(TableCell cell, GridItem item)
        {
            object v = Eval(item, DataField);
            if (Editing(item)) { SetEditor(cell.Controls[0], v); return; }
            string text = Format(v, DataFormatString);
            cell.Text = text == "" ? (EmptyDataText ?? "") : HtmlEncode ? HttpUtility.HtmlEncode(text) : text;
        }

        internal override void ExtractValues(IDictionary values, TableCell cell)
        {
            if (!ReadOnly && cell.Controls.Count > 0) values[DataField] = GetEditor(cell.Controls[0]);
        }
    }

    /// <summary>Dates: edited and filtered with a RadDatePicker.</summary>
    public class GridDateTimeColumn : GridBoundColumn
    {
        internal override GridKnownFunction DefaultFilterFunction { get { return GridKnownFunction.EqualTo; } }
        protected override Control CreateEditor() { return new RadDatePicker(); }
        protected override void SetEditor(Control c, object value) { ((RadDatePicker)c).SelectedDate = value == null ? (DateTime?)null : Convert.ToDateTime(value); }
        protected override object GetEditor(Control c) { return ((RadDatePicker)c).SelectedDate; }
        internal override Control CreateFilterControl()
        {
            DateTime d;
            return new RadDatePicker { ID = "FilterDatePicker_" + UniqueName, AutoPostBack = true,
                SelectedDate = DateTime.TryParse(CurrentFilterValue, out d) ? d : (DateTime?)null };
        }
        internal override string FilterControlValue(Control c) { var d = ((RadDatePicker)c).SelectedDate; return d.HasValue ? d.Value.ToString() : ""; }
    }

    /// <summary>Numbers: edited in a RadNumericTextBox.</summary>
    public class GridNumericColumn : GridBoundColumn
    {
        internal override GridKnownFunction DefaultFilterFunction { get { return GridKnownFunction.EqualTo; } }
        protected override Control CreateEditor() { return new RadNumericTextBox(); }
        protected override void SetEditor(Control c, object value) { ((RadNumericTextBox)c).Value = value == null ? (double?)null : Convert.ToDouble(value); }
        /// <summary>
        /// No CreateFilterControl override here, so the filter falls back to the base TextBox,
        /// whereas Telerik filters a GridNumericColumn with a RadNumericTextBox.
        /// </summary>
        protected override object GetEditor(Control c) { return ((RadNumericTextBox)c).Value; }
    }

    /// <summary>A check box, enabled only while editing.</summary>
    public class GridCheckBoxColumn : GridEditableColumn
    {
        internal override GridKnownFunction DefaultFilterFunction { get { return GridKnownFunction.EqualTo; } }
        internal override void InitCell(TableCell cell, GridItem item)
        {
            if (item is GridDataItem || item.IsInEditMode) cell.Controls.Add(new CheckBox { Enabled = Editing(item) });
        }
        internal override void FillCell(TableCell cell, GridItem item)
        {
            object v = Eval(item, DataField);
            if (cell.Controls.Count > 0) ((CheckBox)cell.Controls[0]).Checked = v != null && !"".Equals(v) && Convert.ToBoolean(v);
        }
        internal override void ExtractValues(IDictionary values, TableCell cell)
        {
            if (!ReadOnly && cell.Controls.Count > 0) values[DataField] = ((CheckBox)cell.Controls[0]).Checked;
        }
    }

    /// <summary>Shows the text of the list entry whose value is the field; edits it in a DropDownList filled from DataSourceID.</summary>
    public class GridDropDownColumn : GridEditableColumn
    {
        public string DataSourceID { get; set; }
        public string ListTextField { get; set; }
        public string ListValueField { get; set; }
        public string EmptyListItemText { get; set; }
        public bool EnableEmptyListItem { get; set; }

        IEnumerable List() { return Owner == null ? null : Owner.OwnerGrid.SelectFrom(DataSourceID); }

        internal override void InitCell(TableCell cell, GridItem item)
        {
            if (!Editing(item)) return;
            // The editor is always a plain DropDownList in this stub, while Telerik's
            // GridDropDownColumn uses a RadComboBox unless DropDownControlType says otherwise.
            var ddl = new DropDownList { DataTextField = ListTextField, DataValueField = ListValueField };
            if (EnableEmptyListItem) { ddl.AppendDataBoundItems = true; ddl.Items.Add(new ListItem(EmptyListItemText ?? "", "")); }
            cell.Controls.Add(ddl);
        }

        internal override void FillCell(TableCell cell, GridItem item)
        {
            string v = Convert.ToString(Eval(item, DataField));
            if (Editing(item))
            {
                var ddl = (DropDownList)cell.Controls[0];
                ddl.DataSource = List();
                ddl.DataBind();
                if (ddl.Items.FindByValue(v) != null) ddl.SelectedValue = v;
                return;
            }
            var list = List();
            object match = list == null ? null : list.Cast<object>().FirstOrDefault(o => Convert.ToString(DataBinder.GetPropertyValue(o, ListValueField)) == v);
            cell.Text = HttpUtility.HtmlEncode(match == null ? v : Convert.ToString(DataBinder.GetPropertyValue(match, ListTextField)));
        }

        internal override void ExtractValues(IDictionary values, TableCell cell)
        {
            if (!ReadOnly && cell.Controls.Count > 0) values[DataField] = ((DropDownList)cell.Controls[0]).SelectedValue;
        }
    }

    /// <summary>Templates; values written with Bind() in EditItemTemplate are extracted.</summary>
    public class GridTemplateColumn : GridEditableColumn
    {
        [PersistenceMode(PersistenceMode.InnerProperty), TemplateContainer(typeof(GridItem))]
        public ITemplate ItemTemplate { get; set; }
        [PersistenceMode(PersistenceMode.InnerProperty), TemplateContainer(typeof(GridItem), BindingDirection.TwoWay)]
        public ITemplate EditItemTemplate { get; set; }
        [PersistenceMode(PersistenceMode.InnerProperty), TemplateContainer(typeof(GridItem), BindingDirection.TwoWay)]
        public ITemplate InsertItemTemplate { get; set; }
        protected override string DefaultUniqueName { get { return SortField ?? "TemplateColumn"; } }

        ITemplate For(GridItem item)
        {
            if (!item.IsInEditMode || ReadOnly) return ItemTemplate;
            if (item is GridDataInsertItem || item is GridEditFormInsertItem) return InsertItemTemplate ?? EditItemTemplate ?? ItemTemplate;
            return EditItemTemplate ?? ItemTemplate;
        }

        internal override void InitCell(TableCell cell, GridItem item)
        {
            var t = For(item);
            if (t != null) t.InstantiateIn(cell);
        }

        internal override void ExtractValues(IDictionary values, TableCell cell)
        {
            var item = cell.NamingContainer as GridItem;
            var t = item == null ? null : For(item) as IBindableTemplate;
            if (t == null) return;
            foreach (DictionaryEntry e in t.ExtractValues(cell)) values[e.Key] = e.Value;
        }
    }

    internal static class GridButtons
    {
        public static WebControl Make(GridButtonColumnType type, string text, string command, string imageUrl, string confirm)
        {
            WebControl b;
            if (type == GridButtonColumnType.ImageButton) b = new ImageButton { ImageUrl = imageUrl, AlternateText = text, CommandName = command, CausesValidation = false };
            else if (type == GridButtonColumnType.PushButton) b = new Button { Text = text, CommandName = command, CausesValidation = false, UseSubmitBehavior = false };
            else b = new LinkButton { Text = text, CommandName = command, CausesValidation = false };
            if (!string.IsNullOrEmpty(confirm)) b.Attributes["onclick"] = "if(!confirm('" + HttpUtility.JavaScriptStringEncode(confirm) + "'))return false;";
            return b;
        }
    }

    /// <summary>A button raising CommandName through the grid's ItemCommand.</summary>
    public class GridButtonColumn : GridColumn
    {
        public GridButtonColumnType ButtonType { get; set; }
        public string CommandName { get; set; }
        public string CommandArgument { get; set; }
        public string Text { get; set; }
        public string DataTextField { get; set; }
        public string DataTextFormatString { get; set; }
        public string ImageUrl { get; set; }
        public string ConfirmText { get; set; }
        /// <summary>
        /// ConfirmDialogType and ConfirmTitle are never read here, and GridButtons.Make always
        /// emits the browser confirm(), while Telerik can show the confirmation in a RadWindow with
        /// this title.
        /// </summary>
        public string ConfirmDialogType { get; set; }
        public string ConfirmTitle { get; set; }
        protected override string DefaultUniqueName { get { return CommandName ?? "ButtonColumn"; } }
        internal override bool IsStructure { get { return true; } }

        internal override void InitCell(TableCell cell, GridItem item)
        {
            if (item is GridDataItem && !(item is GridDataInsertItem))
            {
                var b = GridButtons.Make(ButtonType, Text, CommandName, ImageUrl, ConfirmText);
                if (CommandArgument != null) ((IButtonControl)b).CommandArgument = CommandArgument;
                cell.Controls.Add(b);
            }
        }

        internal override void FillCell(TableCell cell, GridItem item)
        {
            if (cell.Controls.Count == 0 || string.IsNullOrEmpty(DataTextField)) return;
            string text = Format(Eval(item, DataTextField), DataTextFormatString);
            var ib = cell.Controls[0] as ImageButton;
            if (ib != null) ib.AlternateText = text; else ((IButtonControl)cell.Controls[0]).Text = text;
        }
    }

    /// <summary>Edit button; in an in-place edit row the Update (or Insert) and Cancel buttons.</summary>
    public class GridEditCommandColumn : GridColumn
    {
        public GridButtonColumnType ButtonType { get; set; }
        public string EditText { get; set; } = "Edit";
        public string UpdateText { get; set; } = "Update";
        public string InsertText { get; set; } = "Insert";
        public string CancelText { get; set; } = "Cancel";
        public string EditImageUrl { get; set; }
        public string UpdateImageUrl { get; set; }
        public string InsertImageUrl { get; set; }
        public string CancelImageUrl { get; set; }
        protected override string DefaultUniqueName { get { return "EditCommandColumn"; } }
        internal override bool IsStructure { get { return true; } }

        internal override void InitCell(TableCell cell, GridItem item)
        {
            bool insert = item is GridDataInsertItem;
            if (item is GridDataItem && item.IsInEditMode)
            {
                cell.Controls.Add(insert ? GridButtons.Make(ButtonType, InsertText, RadGrid.PerformInsertCommandName, InsertImageUrl, null)
                                         : GridButtons.Make(ButtonType, UpdateText, RadGrid.UpdateCommandName, UpdateImageUrl, null));
                ((IButtonControl)cell.Controls[0]).CausesValidation = true;
                cell.Controls.Add(new LiteralControl(" "));
                cell.Controls.Add(GridButtons.Make(ButtonType, CancelText, RadGrid.CancelCommandName, CancelImageUrl, null));
            }
            else if (item is GridDataItem)
                cell.Controls.Add(GridButtons.Make(ButtonType, EditText, RadGrid.EditCommandName, EditImageUrl, null));
        }
    }

    /// <summary>A check box that selects the row (GetSelectedItems).</summary>
    public class GridClientSelectColumn : GridColumn
    {
        protected override string DefaultUniqueName { get { return "ClientSelectColumn"; } }
        internal override bool IsStructure { get { return true; } }
        internal override void InitCell(TableCell cell, GridItem item)
        {
            if (item is GridDataItem && !(item is GridDataInsertItem)) cell.Controls.Add(new CheckBox());
        }
    }

    public class GridImageColumn : GridColumn
    {
        public string ImageUrl { get; set; }
        [TypeConverter(typeof(StringArrayConverter))]
        public string[] DataImageUrlFields { get; set; }
        public string DataImageUrlFormatString { get; set; }
        public string AlternateText { get; set; }
        public string DataAlternateTextField { get; set; }
        public Unit ImageWidth { get; set; }
        public Unit ImageHeight { get; set; }
        protected override string DefaultUniqueName { get { return "ImageColumn"; } }

        internal override void InitCell(TableCell cell, GridItem item)
        {
            if (item is GridDataItem)
                cell.Controls.Add(new Image { ImageUrl = ImageUrl ?? "", AlternateText = AlternateText ?? "", Width = ImageWidth, Height = ImageHeight });
        }

        internal override void FillCell(TableCell cell, GridItem item)
        {
            if (cell.Controls.Count == 0) return;
            var img = (Image)cell.Controls[0];
            if (DataImageUrlFields != null && DataImageUrlFields.Length > 0)
            {
                object[] args = DataImageUrlFields.Select(f => Eval(item, f)).ToArray();
                img.ImageUrl = string.IsNullOrEmpty(DataImageUrlFormatString) ? Convert.ToString(args[0]) : string.Format(DataImageUrlFormatString, args);
            }
            if (!string.IsNullOrEmpty(DataAlternateTextField)) img.AlternateText = Convert.ToString(Eval(item, DataAlternateTextField));
        }
    }
}
