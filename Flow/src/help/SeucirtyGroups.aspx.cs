using System;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Flow.Data;
using Flow.Common;

using Telerik.Web.UI;


namespace Flow.help
{
	public partial class SeucirtyGroups : System.Web.UI.Page
	{
		Flow.Common.FlowReport rep;
		FlowReportDAO reportDAO;

		protected void Page_Init(object sender, EventArgs e)
		{
			UserAuthenticationHelper.CheckLoginAndSecurityAccess("../default.aspx?msg=13", "ALLUSR");
		}

		protected void Page_Load(object sender, EventArgs e)
		{

			this.reportDAO = new FlowReportDAO();
			this.rep = new Flow.Common.FlowReport("HELP", "SGA");
			this.reportDAO.RunHelpReport(this.rep, "");
			if(!IsPostBack)
				this.buildGridColumns(false, this.RadGrid1, this.rep);
		}

		#region Event Handling
		protected void buildGridColumns(bool isInitEvent, RadGrid reportGrid, FlowReport report)
		{
			reportGrid.MasterTableView.SortExpressions.Clear();
			reportGrid.MasterTableView.FilterExpression = string.Empty;

			reportGrid.Columns.Clear();
			GridBoundColumn gBoundColumn;
			foreach (ReportColumn rColumn in report.Columns)
			{
				if (rColumn.Type == typeof(DateTime))
				{
					gBoundColumn = new GridDateTimeColumn();

				}
				else
				{
					gBoundColumn = new GridBoundColumn();
				}

				

				// In some cases adding dynamic columns causes the griud to display the 2 columns - once the dynamic and once the defult
				// When we don't add the dynamic column at the Init event, it only displays the default
				// When we don't add it here, only dynaminc columns are displayed
				if (!isInitEvent)
				{
					reportGrid.Columns.Add(gBoundColumn);
				}

				gBoundColumn.UniqueName = rColumn.DbName;
				gBoundColumn.DataField = rColumn.DbName;
				gBoundColumn.HeaderText = rColumn.DisplayName;

				gBoundColumn.ItemStyle.Wrap = rColumn.Wrap;
				gBoundColumn.ItemStyle.Width = new Unit(rColumn.Width);

				//Enables the user to perform filtering on the column
				gBoundColumn.AllowFiltering = rColumn.AllowFiltering;
				gBoundColumn.FilterControlWidth = new Unit(rColumn.FilterWidth);
				gBoundColumn.FilterDelay = rColumn.FilterDelay;
				gBoundColumn.AutoPostBackOnFilter = true;


				// if the action is from the Init event, we have to add the columns to allow events handling to access default columns as well.
				if (isInitEvent)
				{
					reportGrid.Columns.Add(gBoundColumn);
				}

			}

			if (report.Columns.Count == 0)
			{
				reportGrid.Visible = false;
				reportGrid.Enabled = false;
			}
			else
			{
				reportGrid.Visible = true;
				reportGrid.Enabled = true;
			}
		}

		#endregion

		protected void RadGridReport_NeedDataSource(object source, GridNeedDataSourceEventArgs e)
		{
			this.RadGrid1.DataSource = this.rep.Data;
		}
	}
}
