/*
 * Lists the web methods of one web service as links to WebMethodTest.aspx. Page_Load resolves the
 * solution's data layer and fills the rows according to Type. Table services list the reflected
 * methods of TableWebService. Query and stored-procedure services list each stored function,
 * followed by the reflected methods of DataTableWebService. Binding then raises
 * GridView1_DataBound, which turns each name into a test link carrying the same solution, service
 * and type.
 */
using System;
using System.Collections;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using System.Reflection;
using DataTableAccess;

using FenraVio;
using Solution;

public partial class WebMethods : System.Web.UI.Page 
{
    protected void Page_Load(object sender, EventArgs e)
    {
        // Set up the web services
        string type = Request["Type"];
        string solutionName = Request["SolutionName"];
        string webServiceName = Request["WebServiceName"]; 

        // Nothing is bound unless the solution, the web service and the type are all given.
        if (solutionName != null & webServiceName != null & type != null)
        {
            Solution.DataLayer s = Solutions.Instance.GetDataLayerFromName(solutionName);

            ArrayList items = new ArrayList();

            // Table methods come from reflection on TableWebService rather than from the solution,
            // so every table service lists the same methods.
            if (type == "Table")
            {
                // First we ask the reflector to return all the methods of the table webservice
                MethodInfo[] webMethods = PeldadorReflection.GetWebMethods(typeof(TableWebService));

                foreach (MethodInfo method in webMethods)
                {        
                        WebMethodsRow row = new WebMethodsRow();
                        row.Name = method.Name;

                        items.Add(row);
                }
            }
            else if (type == "Query")
            {
                Solution.WebService ws = s.GetQueriesWebService();

                // If the solution has no queries service, the list stays empty.
                if (ws != null)
                {
                    foreach (Function function in ws.Queries)
                    {
                        WebMethodsRow row = new WebMethodsRow();
                        row.Name = function.Name;

                        items.Add(row);
                    }

                    // Generic data-table methods are appended after the stored queries, so one
                    // grid mixes both kinds.
                    MethodInfo[] webMethods = PeldadorReflection.GetWebMethods(typeof(DataTableWebService));

                    foreach (MethodInfo method in webMethods)
                    {
                        WebMethodsRow row = new WebMethodsRow();
                        row.Name = method.Name;

                        items.Add(row);
                    }
                }
            }
            else
            {
                // Any type other than Table or Query, such as Stored_Procedure, is treated as a
                // stored-procedure service.
                Solution.WebService ws = s.GetStoredProcedureWebService();

                if (ws != null)
                {
                    foreach (Function function in ws.StoredProcedures)
                    {
                        WebMethodsRow row = new WebMethodsRow();
                        row.Name = function.Name;

                        items.Add(row);
                    }

                    MethodInfo[] webMethods = PeldadorReflection.GetWebMethods(typeof(DataTableWebService));

                    foreach (MethodInfo method in webMethods)
                    {
                        WebMethodsRow row = new WebMethodsRow();
                        row.Name = method.Name;

                        items.Add(row);
                    }
                }
            }

            GridView1.DataSource = items;
            GridView1.DataBind();
        }
    }

    protected void GridView1_DataBound(object sender, EventArgs e)
    {
        string type = Request["Type"];
        string solutionName = Request["SolutionName"];
        string webServiceName = Request["WebServiceName"]; 

        // A missing Type falls back to Table for the link, though Page_Load binds nothing without
        // a Type.
        if (type == null)
        {
            type = "Table";
        }
        if (solutionName != null)
        {
            // This adds the link around the web method name.
            foreach (GridViewRow row in GridView1.Rows)
            {
                // The method name is taken from cell 0 as displayed. WebMethodTest.aspx matches it
                // against query and procedure names, or passes it to WebInterfaceRemoting for
                // tables.
                string newHref = ResolveUrl("WebMethodTest.aspx?SolutionName=" + HttpUtility.UrlEncode(solutionName) + "&WebServiceName=" + HttpUtility.UrlEncode(webServiceName) + "&WebMethodName=" + row.Cells[0].Text + "&Type=" + HttpUtility.UrlEncode(type));
                row.Cells[0].Text = "<a href=\"" + newHref + "\">" + row.Cells[0].Text + "</a>";
            }
        }
    }

    /// <summary>
    /// Grid row holding only the method name.
    /// </summary>
    public struct WebMethodsRow
    {
        private int id;
        private string name;
        private string wsdlLink;

        public string Name
        {
            get { return name; }
            set { name = value; }
        }
    }
}
