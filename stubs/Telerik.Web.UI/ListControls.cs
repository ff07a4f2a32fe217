// Stand-in for the commercial Telerik.Web.UI library (not available here): written from the callers only.
// RadComboBox, RadListBox and RadDropDownTree: plain server controls whose items are child controls,
// so their text, value, attributes and selection survive postback through view state.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    /// <summary>An item of a list control: a child control, so its state is kept in its own view state.</summary>
    [ParseChildren(true), PersistChildren(false), ToolboxItem(false)]
    public abstract class RadListItemBase : WebControl, INamingContainer, IDataItemContainer
    {
        protected RadListItemBase() { }
        protected RadListItemBase(string text, string value) { Text = text; Value = value; }
        public string Text { get { return (string)ViewState["t"] ?? ""; } set { ViewState["t"] = value; } }
        public string Value { get { return (string)ViewState["v"] ?? ""; } set { ViewState["v"] = value; } }
        public bool Checked { get { return ViewState["c"] != null && (bool)ViewState["c"]; } set { ViewState["c"] = value; } }
        public object DataItem { get; set; }
        public int Index { get { return Parent == null ? -1 : Parent.Controls.IndexOf(this); } }
        int IDataItemContainer.DataItemIndex { get { return Index; } }
        int IDataItemContainer.DisplayIndex { get { return Index; } }
        internal RadListControlBase Owner { get { return Parent as RadListControlBase; } }

        public virtual bool Selected
        {
            get { return ViewState["s"] != null && (bool)ViewState["s"]; }
            set
            {
                if (value && Owner != null && !Owner.MultiSelect)
                    foreach (RadListItemBase i in Owner.Controls) if (i != this) i.ViewState["s"] = false;
                ViewState["s"] = value;
            }
        }

        protected override object SaveViewState()
        {
            ViewState.SetDirty(true);  // items built before tracking keep their text and value too
            return base.SaveViewState();
        }
    }

    /// <summary>The items of a list control (they are its child controls).</summary>
    public class RadItemCollection<T> : IEnumerable<T>, ICollection where T : RadListItemBase
    {
        // ICollection lets markup declare the items in an <Items> element.
        bool ICollection.IsSynchronized { get { return false; } }
        object ICollection.SyncRoot { get { return this; } }
        void ICollection.CopyTo(Array array, int index) { foreach (T item in this) array.SetValue(item, index++); }
        readonly Control owner;
        internal RadItemCollection(Control owner) { this.owner = owner; }
        public int Count { get { return owner.Controls.Count; } }
        public T this[int index] { get { return (T)owner.Controls[index]; } }
        public void Add(T item) { owner.Controls.Add(item); }
        public void Insert(int index, T item) { owner.Controls.AddAt(index, item); }
        public void Remove(T item) { owner.Controls.Remove(item); }
        public void RemoveAt(int index) { owner.Controls.RemoveAt(index); }
        public void Clear() { owner.Controls.Clear(); }
        public int IndexOf(T item) { return owner.Controls.IndexOf(item); }
        public T FindItemByValue(string value) { return this.FirstOrDefault(i => i.Value == value); }
        public T FindItemByText(string text) { return this.FirstOrDefault(i => i.Text == text); }
        public IEnumerator<T> GetEnumerator() { return owner.Controls.Cast<T>().ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    /// <summary>Common part of the list controls: data binding into items, selection and postback.</summary>
    public abstract class RadListControlBase : DataBoundControl, INamingContainer, IPostBackDataHandler
    {
        string pendingValue;
        public string DataTextField { get; set; }
        public string DataValueField { get; set; }
        public string DataTextFormatString { get; set; }
        public bool AppendDataBoundItems { get; set; }
        public bool AutoPostBack { get; set; }
        public string OnClientSelectedIndexChanged { get; set; }
        [PersistenceMode(PersistenceMode.InnerProperty), TemplateContainer(typeof(RadListItemBase))]
        public ITemplate ItemTemplate { get; set; }
        internal virtual bool MultiSelect { get { return false; } }
        protected abstract RadListItemBase NewItem();
        protected virtual void OnItemDataBound(RadListItemBase item) { }

        protected RadListItemBase[] AllItems { get { return Controls.Cast<RadListItemBase>().ToArray(); } }

        protected RadListItemBase SelectedListItem { get { return AllItems.FirstOrDefault(i => i.Selected); } }

        public int SelectedIndex
        {
            get { var s = SelectedListItem; return s == null ? -1 : s.Index; }
            set { ClearSelection(); if (value >= 0 && value < Controls.Count) ((RadListItemBase)Controls[value]).Selected = true; }
        }

        public virtual string SelectedValue
        {
            get { var s = SelectedListItem; return s == null ? "" : s.Value; }
            set
            {
                var item = AllItems.FirstOrDefault(i => i.Value == value);
                if (item == null) { pendingValue = value; if (Controls.Count > 0) ClearSelection(); }
                else { item.Selected = true; pendingValue = null; }
            }
        }

        public virtual void ClearSelection()
        {
            foreach (var i in AllItems) i.Selected = false;
        }

        protected override void PerformDataBinding(IEnumerable data)
        {
            base.PerformDataBinding(data);
            if (data == null) return;  // DataBind() without a data source keeps the items added in code
            if (!AppendDataBoundItems) Controls.Clear();
            foreach (object d in data)
            {
                var item = NewItem();
                item.DataItem = d;
                item.Text = Field(d, DataTextField);
                if (!string.IsNullOrEmpty(DataTextFormatString)) item.Text = string.Format(DataTextFormatString, item.Text);
                item.Value = string.IsNullOrEmpty(DataValueField) && !string.IsNullOrEmpty(DataTextField) ? item.Text : Field(d, DataValueField);
                Controls.Add(item);
                if (ItemTemplate != null) ItemTemplate.InstantiateIn(item);
                item.DataBind();
                OnItemDataBound(item);
            }
            if (pendingValue != null) SelectedValue = pendingValue;
        }

        static string Field(object d, string field)
        {
            if (string.IsNullOrEmpty(field)) return Convert.ToString(d);
            return Convert.ToString(DataBinder.GetPropertyValue(d, field));
        }

        protected override object SaveViewState()
        {
            return new Pair(base.SaveViewState(), Controls.Count);
        }

        protected override void LoadViewState(object state)
        {
            var p = state as Pair;
            if (p == null) { base.LoadViewState(state); return; }
            base.LoadViewState(p.First);
            Controls.Clear();
            for (int n = (int)p.Second, i = 0; i < n; i++)
            {
                var item = NewItem();
                Controls.Add(item);
                if (ItemTemplate != null) ItemTemplate.InstantiateIn(item);
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            if (Page != null) Page.RegisterRequiresPostBack(this);
        }

        protected string PostBackScript { get { return AutoPostBack && Page != null ? Page.ClientScript.GetPostBackEventReference(this, "") : ""; } }

        public bool LoadPostData(string postDataKey, NameValueCollection post) { return LoadPost(post); }
        protected abstract bool LoadPost(NameValueCollection post);
        public void RaisePostDataChangedEvent() { RaiseChanged(); }
        protected abstract void RaiseChanged();
    }

    public class RadComboBoxItem : RadListItemBase
    {
        public RadComboBoxItem() { }
        public RadComboBoxItem(string text) : base(text, text) { }
        public RadComboBoxItem(string text, string value) : base(text, value) { }
        /// <summary>
        /// IsSeparator is ignored when rendering, so a separator shows as an ordinary choosable
        /// option, unlike Telerik, which draws it as a divider that cannot be selected.
        /// </summary>
        public bool IsSeparator { get; set; }
    }

    public class RadComboBoxItemCollection : RadItemCollection<RadComboBoxItem>
    {
        internal RadComboBoxItemCollection(Control owner) : base(owner) { }
    }

    public class RadComboBoxItemEventArgs : EventArgs
    {
        public RadComboBoxItemEventArgs(RadComboBoxItem item) { Item = item; }
        public RadComboBoxItem Item { get; private set; }
    }

    public class RadComboBoxSelectedIndexChangedEventArgs : EventArgs
    {
        public RadComboBoxSelectedIndexChangedEventArgs(string text, string oldText, string value, string oldValue)
        { Text = text; OldText = oldText; Value = value; OldValue = oldValue; }
        public string Text { get; private set; }
        public string OldText { get; private set; }
        public string Value { get; private set; }
        public string OldValue { get; private set; }
    }

    public delegate void RadComboBoxItemEventHandler(object sender, RadComboBoxItemEventArgs e);
    public delegate void RadComboBoxSelectedIndexChangedEventHandler(object sender, RadComboBoxSelectedIndexChangedEventArgs e);

    /// <summary>
    /// A drop-down list: a select element, a text box with suggestions when AllowCustomText or
    /// MarkFirstMatch is set, or a list of check boxes when CheckBoxes is set.
    /// </summary>
    [ValidationProperty("Text")]
    public class RadComboBox : RadListControlBase
    {
        string oldText, oldValue;
        List<RadComboBoxItem> changedChecks;
        public RadComboBox() { Items = new RadComboBoxItemCollection(this); }
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public RadComboBoxItemCollection Items { get; private set; }
        public bool AllowCustomText { get; set; }
        /// <summary>
        /// Here MarkFirstMatch alone turns on free typing, so text that matches no item is kept as
        /// Text, whereas Telerik without AllowCustomText does not keep non-matching text.
        /// </summary>
        public bool MarkFirstMatch { get; set; }
        public bool CheckBoxes { get; set; }
        public bool EnableCheckAllItemsCheckBox { get; set; }
        public string EmptyMessage { get; set; }
        public string Skin { get; set; }
        public Unit DropDownWidth { get; set; }
        /// <summary>
        /// Filter, DropDownWidth and Label, and the client handler names below, are stored but
        /// never used in this stub, while Telerik filters items as the user types, sizes the
        /// drop-down, renders the label and calls those client functions.
        /// </summary>
        public string Filter { get; set; }
        public string Label { get; set; }
        public string OnClientItemChecked { get; set; }
        public string OnClientDropDownClosed { get; set; }
        internal override bool MultiSelect { get { return CheckBoxes; } }
        bool Typed { get { return AllowCustomText || MarkFirstMatch; } }

        public event RadComboBoxItemEventHandler ItemDataBound;
        public event RadComboBoxItemEventHandler ItemChecked;
        public event RadComboBoxSelectedIndexChangedEventHandler SelectedIndexChanged;
        public event EventHandler TextChanged;
        public event EventHandler CheckAllCheck;

        protected override RadListItemBase NewItem() { return new RadComboBoxItem(); }
        protected override void OnItemDataBound(RadListItemBase item)
        {
            if (ItemDataBound != null) ItemDataBound(this, new RadComboBoxItemEventArgs((RadComboBoxItem)item));
        }
        protected override void AddParsedSubObject(object obj)
        {
            if (obj is RadComboBoxItem) Controls.Add((Control)obj);
        }

        public RadComboBoxItem SelectedItem { get { return (RadComboBoxItem)SelectedListItem; } }
        public IList<RadComboBoxItem> CheckedItems { get { return Items.Where(i => i.Checked).ToList(); } }
        public RadComboBoxItem FindItemByValue(string value) { return Items.FindItemByValue(value); }
        public RadComboBoxItem FindItemByText(string text) { return Items.FindItemByText(text); }
        public void ClearCheckedItems() { foreach (var i in Items) i.Checked = false; }

        /// <summary>The typed text; without custom text it is the selected item's text.</summary>
        public string Text
        {
            get
            {
                string t = (string)ViewState["Text"];
                if (t != null && Typed) return t;
                var s = SelectedItem;
                return s != null ? s.Text : (t ?? "");
            }
            set
            {
                ViewState["Text"] = value;
                var match = Items.FindItemByText(value);
                if (match != null) match.Selected = true; else if (Typed) base.ClearSelection();
            }
        }

        public override string SelectedValue
        {
            get { return base.SelectedValue; }
            set { base.SelectedValue = value; ViewState["Text"] = null; }
        }

        public override void ClearSelection()
        {
            base.ClearSelection();
            ViewState["Text"] = null;
        }

        protected override bool LoadPost(NameValueCollection post)
        {
            if (post[UniqueID + "$p"] == null) return false;
            oldText = Text; oldValue = SelectedValue;
            if (CheckBoxes)
            {
                var on = new HashSet<string>(post.GetValues(UniqueID) ?? new string[0]);
                changedChecks = new List<RadComboBoxItem>();
                for (int i = 0; i < Items.Count; i++)
                {
                    bool c = on.Contains(i.ToString());
                    if (c != Items[i].Checked) { Items[i].Checked = c; changedChecks.Add(Items[i]); }
                }
                return changedChecks.Count > 0;
            }
            string v = post[UniqueID];
            if (v == null) return false;
            if (Typed) Text = v;
            else { int i; SelectedIndex = int.TryParse(v, out i) ? i : -1; }
            return Text != oldText || SelectedValue != oldValue;
        }

        protected override void RaiseChanged()
        {
            if (CheckBoxes)
            {
                if (ItemChecked != null) foreach (var i in changedChecks) ItemChecked(this, new RadComboBoxItemEventArgs(i));
                // No check-all box is rendered even when EnableCheckAllItemsCheckBox is set, and
                // CheckAllCheck is raised on every change of any check box, whereas in Telerik it
                // comes only from the check-all box.
                if (CheckAllCheck != null) CheckAllCheck(this, EventArgs.Empty);
            }
            else if (TextChanged != null && Text != oldText) TextChanged(this, EventArgs.Empty);
            if (SelectedIndexChanged != null)
                SelectedIndexChanged(this, new RadComboBoxSelectedIndexChangedEventArgs(Text, oldText, SelectedValue, oldValue));
        }

        protected override HtmlTextWriterTag TagKey { get { return HtmlTextWriterTag.Span; } }

        /// <summary>
        /// Renders a native select, a text input with a datalist, or a list of check boxes, in
        /// place of Telerik's script-driven drop-down; EmptyMessage becomes an extra option valued
        /// -1 when nothing is selected.
        /// </summary>
        protected override void RenderContents(HtmlTextWriter w)
        {
            string script = PostBackScript;
            w.Write("<input type=\"hidden\" name=\"{0}$p\" value=\"1\" />", UniqueID);
            if (CheckBoxes)
            {
                w.Write("<span class=\"rcbCheckBoxes\" style=\"display:inline-block;max-height:12em;overflow:auto;border:1px solid #ccc;padding:2px\">");
                for (int i = 0; i < Items.Count; i++)
                {
                    var it = Items[i];
                    w.Write("<label style=\"display:block{4}\"><input type=\"checkbox\" name=\"{0}\" value=\"{1}\"{2}{3} /> ",
                        UniqueID, i, it.Checked ? " checked=\"checked\"" : "", script == "" ? "" : " onclick=\"" + HttpUtility.HtmlAttributeEncode(script) + "\"",
                        it.BackColor.IsEmpty ? "" : ";border-left:6px solid " + System.Drawing.ColorTranslator.ToHtml(it.BackColor));
                    w.WriteEncodedText(it.Text);
                    w.Write("</label>");
                }
                w.Write("</span>");
                return;
            }
            string change = script == "" ? "" : " onchange=\"" + HttpUtility.HtmlAttributeEncode(script) + "\"";
            if (Typed)
            {
                w.Write("<input type=\"text\" name=\"{0}\" id=\"{1}_Input\" list=\"{1}_list\" value=\"{2}\" placeholder=\"{3}\"{4}{5} />",
                    UniqueID, ClientID, HttpUtility.HtmlAttributeEncode(Text), HttpUtility.HtmlAttributeEncode(EmptyMessage ?? ""), change, Enabled ? "" : " disabled=\"disabled\"");
                w.Write("<datalist id=\"{0}_list\">", ClientID);
                foreach (var it in Items) w.Write("<option value=\"{0}\"></option>", HttpUtility.HtmlAttributeEncode(it.Text));
                w.Write("</datalist>");
                return;
            }
            w.Write("<select name=\"{0}\" id=\"{1}_Input\"{2}{3}>", UniqueID, ClientID, change, Enabled ? "" : " disabled=\"disabled\"");
            if (SelectedItem == null) w.Write("<option value=\"-1\">{0}</option>", HttpUtility.HtmlEncode(EmptyMessage ?? ""));
            for (int i = 0; i < Items.Count; i++)
            {
                var it = Items[i];
                w.Write("<option value=\"{0}\"{1}", i, it.Selected ? " selected=\"selected\"" : "");
                foreach (string k in it.Attributes.Keys) w.Write(" data-{0}=\"{1}\"", k, HttpUtility.HtmlAttributeEncode(it.Attributes[k]));
                if (!it.BackColor.IsEmpty || it.Font.Bold) w.Write(" style=\"{0}{1}\"", it.BackColor.IsEmpty ? "" : "background-color:" + System.Drawing.ColorTranslator.ToHtml(it.BackColor) + ";", it.Font.Bold ? "font-weight:bold" : "");
                w.Write(">");
                w.WriteEncodedText(it.Text);
                w.Write("</option>");
            }
            w.Write("</select>");
        }
    }

    public class RadListBoxItem : RadListItemBase
    {
        public RadListBoxItem() { }
        public RadListBoxItem(string text) : base(text, text) { }
        public RadListBoxItem(string text, string value) : base(text, value) { }
    }

    public class RadListBoxItemCollection : RadItemCollection<RadListBoxItem>
    {
        internal RadListBoxItemCollection(Control owner) : base(owner) { }
    }

    public class RadListBoxItemEventArgs : EventArgs
    {
        public RadListBoxItemEventArgs(RadListBoxItem item) { Item = item; }
        public RadListBoxItem Item { get; private set; }
    }

    public delegate void RadListBoxItemEventHandler(object sender, RadListBoxItemEventArgs e);

    /// <summary>A list of items (text or ItemTemplate); clicking one selects it, and posts back when AutoPostBack.</summary>
    public class RadListBox : RadListControlBase
    {
        int oldIndex;
        public RadListBox() { Items = new RadListBoxItemCollection(this); }
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public RadListBoxItemCollection Items { get; private set; }
        public string EmptyMessage { get; set; }
        public string Skin { get; set; }
        public event RadListBoxItemEventHandler ItemDataBound;
        public event EventHandler SelectedIndexChanged;

        protected override RadListItemBase NewItem() { return new RadListBoxItem(); }
        protected override void OnItemDataBound(RadListItemBase item)
        {
            if (ItemDataBound != null) ItemDataBound(this, new RadListBoxItemEventArgs((RadListBoxItem)item));
        }
        protected override void AddParsedSubObject(object obj)
        {
            if (obj is RadListBoxItem) Controls.Add((Control)obj);
        }

        public RadListBoxItem SelectedItem { get { return (RadListBoxItem)SelectedListItem; } }
        public RadListBoxItem FindItemByValue(string value) { return Items.FindItemByValue(value); }
        public RadListBoxItem FindItemByText(string text) { return Items.FindItemByText(text); }

        protected override bool LoadPost(NameValueCollection post)
        {
            string v = post[UniqueID];
            int i;
            if (v == null || !int.TryParse(v, out i)) return false;
            oldIndex = SelectedIndex;
            SelectedIndex = i;
            return i != oldIndex;
        }

        protected override void RaiseChanged()
        {
            if (SelectedIndexChanged != null) SelectedIndexChanged(this, EventArgs.Empty);
        }

        protected override HtmlTextWriterTag TagKey { get { return HtmlTextWriterTag.Div; } }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            base.AddAttributesToRender(writer);
            writer.AddStyleAttribute(HtmlTextWriterStyle.OverflowY, "auto");
            writer.AddStyleAttribute("border", "1px solid #ccc");
        }

        protected override void RenderContents(HtmlTextWriter w)
        {
            w.Write("<input type=\"hidden\" name=\"{0}$p\" value=\"1\" /><input type=\"hidden\" id=\"{1}_sel\" name=\"{0}\" value=\"{2}\" />", UniqueID, ClientID, SelectedIndex);
            if (Items.Count == 0 && !string.IsNullOrEmpty(EmptyMessage))
                w.Write("<div class=\"rlbEmptyMessage\">{0}</div>", HttpUtility.HtmlEncode(EmptyMessage));
            string script = PostBackScript;
            for (int i = 0; i < Items.Count; i++)
            {
                var it = Items[i];
                it.Attributes["data-index"] = i.ToString();
                string click = "var l=document.getElementById('" + ClientID + "_sel');l.value='" + i + "';" +
                    "var s=this.parentNode.querySelectorAll('.rlbItem');for(var k=0;k<s.length;k++)s[k].style.background='';this.style.background='#cde';" + script;
                w.Write("<div class=\"rlbItem{0}\" style=\"cursor:pointer;padding:2px 4px{1}\" onclick=\"{2}\"", it.Selected ? " rlbSelected" : "",
                    it.Selected ? ";background:#cde" : "", HttpUtility.HtmlAttributeEncode(click));
                foreach (string k in it.Attributes.Keys) w.Write(" {0}=\"{1}\"", k, HttpUtility.HtmlAttributeEncode(it.Attributes[k]));
                w.Write(">");
                if (it.Controls.Count > 0) foreach (Control c in it.Controls) c.RenderControl(w); else w.WriteEncodedText(it.Text);
                w.Write("</div>");
            }
        }

    }

    public enum DropDownTreeTextMode { Default, FullPath }

    public class DropDownTreeNode
    {
        public string Text { get; set; }
        public string Value { get; set; }
        public object DataItem { get; set; }
        public bool Checkable { get; set; } = true;
        internal DropDownTreeNode ParentNode;
    }

    public class DropDownTreeNodeDataBoundEventArguments : EventArgs
    {
        public DropDownTreeNodeDataBoundEventArguments(DropDownTreeNode node) { DropDownTreeNode = node; }
        public DropDownTreeNode DropDownTreeNode { get; private set; }
    }

    public delegate void DropDownTreeNodeDataBoundEventHandler(object sender, DropDownTreeNodeDataBoundEventArguments e);

    /// <summary>
    /// A tree picked from a select element: nodes come from a flat list joined by DataFieldID and
    /// DataFieldParentID; only checkable nodes can be chosen.
    /// </summary>
    public class RadDropDownTree : DataBoundControl, IPostBackDataHandler
    {
        List<DropDownTreeNode> nodes = new List<DropDownTreeNode>();
        public string DataFieldID { get; set; }
        public string DataFieldParentID { get; set; }
        public string DataTextField { get; set; }
        public string DataValueField { get; set; }
        public string FullPathDelimiter { get; set; } = "/";
        public DropDownTreeTextMode TextMode { get; set; }
        /// <summary>
        /// CheckBoxes is never read, so a single select is always rendered, unlike Telerik, which
        /// lets several nodes be checked when it is set.
        /// </summary>
        public bool CheckBoxes { get; set; }
        public string DefaultMessage { get; set; }
        public string SelectedValue { get { return (string)ViewState["v"] ?? ""; } set { ViewState["v"] = value; } }
        public event DropDownTreeNodeDataBoundEventHandler NodeDataBound;

        protected override void PerformDataBinding(IEnumerable data)
        {
            base.PerformDataBinding(data);
            if (data == null) return;
            nodes.Clear();
            var byId = new Dictionary<string, DropDownTreeNode>();
            var parents = new List<string>();
            foreach (object d in data)
            {
                var n = new DropDownTreeNode { DataItem = d };
                n.Text = Convert.ToString(DataBinder.GetPropertyValue(d, DataTextField ?? "Text"));
                n.Value = Convert.ToString(DataBinder.GetPropertyValue(d, DataValueField ?? "Value"));
                string id = DataFieldID == null ? n.Value : Convert.ToString(DataBinder.GetPropertyValue(d, DataFieldID));
                byId[id] = n;
                parents.Add(DataFieldParentID == null ? null : Convert.ToString(DataBinder.GetPropertyValue(d, DataFieldParentID)));
                nodes.Add(n);
            }
            for (int i = 0; i < nodes.Count; i++)
            {
                DropDownTreeNode p;
                if (parents[i] != null && byId.TryGetValue(parents[i], out p) && p != nodes[i]) nodes[i].ParentNode = p;
                if (NodeDataBound != null) NodeDataBound(this, new DropDownTreeNodeDataBoundEventArguments(nodes[i]));
            }
            ViewState["n"] = nodes.Select(n => new Triplet(n.Text, n.Value, new Pair(Path(n), n.Checkable))).ToArray();
        }

        string Path(DropDownTreeNode n)
        {
            var parts = new List<string>();
            for (int guard = 0; n != null && guard < 100; n = n.ParentNode, guard++) parts.Insert(0, n.Text);
            return string.Join(FullPathDelimiter ?? "/", parts);
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            if (Page != null) Page.RegisterRequiresPostBack(this);
        }

        /// <summary>
        /// Renders as a flat select element listing every node, in place of Telerik's drop-down
        /// holding an expandable tree.
        /// </summary>
        protected override HtmlTextWriterTag TagKey { get { return HtmlTextWriterTag.Select; } }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
            base.AddAttributesToRender(writer);
        }

        protected override void RenderContents(HtmlTextWriter w)
        {
            w.Write("<option value=\"\">{0}</option>", HttpUtility.HtmlEncode(DefaultMessage ?? ""));
            foreach (Triplet t in (Triplet[])ViewState["n"] ?? new Triplet[0])
            {
                var p = (Pair)t.Third;
                string text = TextMode == DropDownTreeTextMode.FullPath ? (string)p.First : (string)t.First;
                w.Write("<option value=\"{0}\"{1}{2}>", HttpUtility.HtmlAttributeEncode((string)t.Second),
                    (string)t.Second == SelectedValue ? " selected=\"selected\"" : "", (bool)p.Second ? "" : " disabled=\"disabled\"");
                w.WriteEncodedText(text);
                w.Write("</option>");
            }
        }

        public bool LoadPostData(string postDataKey, NameValueCollection post)
        {
            string v = post[UniqueID];
            if (v == null || v == SelectedValue) return false;
            SelectedValue = v;
            return true;
        }

        /// <summary>
        /// Empty, so a changed selection raises no server event here.
        /// </summary>
        public void RaisePostDataChangedEvent() { }
    }
}
