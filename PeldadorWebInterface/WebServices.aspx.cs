/*
 * Lists the web services of the solution named in the query string, each with its type and WSDL
 * address. Page_Load builds a DataTable with Name, Type and WSDL columns and binds it to the grid.
 * GridView1_DataBound then links each name to WebMethods.aspx and each WSDL address to its page.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using Solution;

public partial class WebServices : System.Web.UI.Page 
{
    public struct WebServiceRow
    {
        private int id;
        private string name;
        private string type;
        private string wsdlLink;

        public string Type
        {
            get { return type; }
            set { type = value; }
        }
        public string Name
        {
            get { return name; }
            set { name = value; }
        }
        public string WSDL
        {
            get { return wsdlLink; }
        }
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        // Set up the web services
        string solutionName = Request["SolutionName"];

        if (solutionName != null)
        {
            Solution.Solution s = Solutions.Instance.GetDataLayerFromName(solutionName);
            DataTable dataTable = new DataTable();
            // GridView1_DataBound reads the cells by position: name in cell 0, type in cell 1 and
            // WSDL URL in cell 2. This column order therefore matters.
            dataTable.Columns.Add(new DataColumn("Name"));
            dataTable.Columns.Add(new DataColumn("Type"));
            dataTable.Columns.Add(new DataColumn("WSDL"));

            // Give the table the web services
            foreach (Solution.WebService w in s.WebServices)
            {
                DataRow row = dataTable.NewRow();
                row["Name"] = w.Name;
                string wsdlNavigateUrl = "";
                // The Type text written here (Table, Query or Stored_Procedure) is what
                // WebMethods.aspx and WebMethodTest.aspx compare against.
                if (w.WebServiceType == WebService.Types.Table)
                {
                    row["Type"] = "Table";
                    // Each table service has its own endpoint. For a solution Shop and a service
                    // Orders, this yields ~/Shop/Orders.asmx?WSDL, resolved against the
                    // application root.
                    wsdlNavigateUrl = ResolveUrl("~/" + solutionName + "/" + w.Name + ".asmx?WSDL");
                }
                else if (w.WebServiceType == WebService.Types.Sql)
                {
                    row["Type"] = "Query";
                    // Query and stored-procedure services share one fixed endpoint per solution,
                    // either Queries.asmx or StoredProcedures.asmx.
                    wsdlNavigateUrl = ResolveUrl("~/" + solutionName + "/Queries.asmx?WSDL");
                }
                else
                {
                    row["Type"] = "Stored_Procedure";
                    wsdlNavigateUrl = ResolveUrl("~/" + solutionName + "/StoredProcedures.asmx?WSDL");
                }
                        
                row["WSDL"] = wsdlNavigateUrl;
                dataTable.Rows.Add(row);
            }

            GridView1.DataSource = dataTable;
            GridView1.DataBind();
        }
    }
    
    protected void GridView1_DataBound(object sender, EventArgs e)
    {
        string type = Request["Type"];
        string solutionName = Request["SolutionName"];

        if (type == null)
        {
            type = "Table";
        }
        if (solutionName != null)
        {
            // This adds the link around the web service name.

            foreach (GridViewRow row in GridView1.Rows)
            {
                // The type passed on is the row's own type from cell 1, not the Type read above.
                string newHref = ResolveUrl("WebMethods.aspx?SolutionName=" + HttpUtility.UrlEncode(solutionName) + "&WebServiceName=" + row.Cells[0].Text + "&Type=" + row.Cells[1].Text);
                row.Cells[0].Text = "<a href=\"" + newHref + "\">" + row.Cells[0].Text + "</a>";
                row.Cells[2].Text = "<a href=\"" + row.Cells[2].Text + "\">WSDL page</a>";
            }
        }
    }
}
