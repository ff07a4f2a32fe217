/*
 * Wraps a client drop-down. During the combo's Init it binds the rows from
 * ClientDAO.GetClients(false), using Name for text and Id for value, and then puts a "No client"
 * entry with value 0 first. SelectedClientId and ClientName read the current selection and fall
 * back to 0 and "" when nothing is selected. IsHeaderVisible only stores a flag, which Page_Load
 * copies to the header, so it must be set before Load runs.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data.SqlClient;
using Telerik.Web.UI;
using Flow.FlowCode;

namespace Flow.Controls
{
    public class ClientSelector : System.Web.UI.UserControl
    {
        protected System.Web.UI.HtmlControls.HtmlGenericControl listHeader;
        protected RadComboBox listClient;

        private ClientDAO cDAO = new ClientDAO();
        private bool showHeader = true;

        /// <summary>
        /// Gives 0 both when nothing is selected and when "No client" is chosen, so callers cannot
        /// tell these apart. Setting an id that is not in the list, such as 42 with no client 42,
        /// leaves nothing selected.
        /// </summary>
        public int SelectedClientId
        {
            get
            {
                if (listClient.SelectedItem != null)
                {
                    // The value is either a bound Id or the "0" of the inserted entry.
                    return Convert.ToInt32(listClient.SelectedItem.Value);
                }
                else
                {
                    return 0;
                }
            }
            set
            {
                // Clearing first means that 0, a negative id or an unknown id empties the box
                // instead of keeping the old choice.
                listClient.ClearSelection();
                listClient.Text = "";
                if (value > 0)
                {
                    RadComboBoxItem selectedClient = listClient.FindItemByValue(value.ToString());
                    if (selectedClient != null)
                    {
                        selectedClient.Selected = true;
                    }
                }
            }
        }
        public string ClientName
        {
            get
            {
                if (listClient.SelectedItem != null)
                {
                    return listClient.SelectedItem.Text;
                }
                else
                {
                    return "";
                }
            }
        }
        public bool IsHeaderVisible { get { return showHeader; } set { showHeader = value; } }

        public void ClearSelection() {
            listClient.ClearSelection();
            listClient.Text = "";
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            listHeader.Visible = showHeader;
        }

        protected void listClient_Init(object sender, EventArgs e)
        {
            // Binding at Init fills the items before any Load-stage code reads or sets the
            // selection.
            LoadClients();
        }

        private void LoadClients() {
            listClient.DataTextField = "Name";
            listClient.DataValueField = "Id";
            listClient.DataSource = cDAO.GetClients(false);
            listClient.DataBind();
            // Inserted after DataBind so that binding does not replace it, and index 0 puts it at
            // the top.
            listClient.Items.Insert(0, new RadComboBoxItem("No client", "0"));
        }
    }
}
