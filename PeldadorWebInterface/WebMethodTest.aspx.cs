/*
 * Shows a form for testing one web method and then invokes it. On the first request, the Type
 * query value picks a setup method, which finds the method's parameters and binds one repeater row
 * per parameter. rep1_ItemDataBound then writes each name into its row. When a row command fires,
 * rep1_ItemCommand gathers the typed values in row order and calls WebInterfaceRemoting.Invoke. It
 * stores the result in the session for WebMethodResults.aspx and redirects the browser there.
 */
using System;
using System.Collections;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using Solution;
using FenraVio;

public partial class WebMethodTest : System.Web.UI.Page 
{
    protected void Page_Load(object sender, EventArgs e)
    {
        // Setup runs only on the first request, because rebinding on a postback would replace the
        // rows and lose the values typed into them. An unknown or missing Type binds nothing.
        if (!IsPostBack)
        {
            // Set up the web services
            String type = Request["Type"];
            if (type != null)
            {
                if (type == "Table")
                {
                    SetupTableMethodTest();
                }
                else if (type == "Stored_Procedure")
                {
                    SetupStoredProcedureTest();
                }
                else if (type == "Query")
                {
                    SetupQueryTest();
                }
            }
        }
    }

    private void SetupQueryTest()
    {
        string solutionName = Request["SolutionName"];
        string webServiceName = Request["WebServiceName"];
        string queryName = Request["WebMethodName"];
        
        // The web-service name is only checked for presence. The queries service comes from the
        // data layer itself.
        if (solutionName != null && webServiceName != null)
        {
            Solution.DataLayer dl = Solutions.Instance.GetDataLayerFromName(solutionName);

            Solution.WebService ws = dl.GetQueriesWebService();

            Solution.Query query = null;

            if (ws != null)
            {
                // There is no break, so if several queries share the name the last one wins. With
                // no match, the repeater is bound to an empty list.
                foreach (Solution.Query q in ws.Queries)
                {
                    if (queryName == q.Name)
                    {
                        query = q;
                    }
                }

                ArrayList items = new ArrayList();
                if (query != null)
                {
                    foreach (Solution.Parameter param in query.InputParameters)
                    {
                        RepeaterParameter rp = new RepeaterParameter();
                        rp.Name = param.Name;
                        rp.Value = "";
                        items.Add(rp);
                    }
                }

                rep1.DataSource = items;
                rep1.DataBind();
            }
        }
    }

    private void SetupStoredProcedureTest()
    {
         string solutionName = Request["SolutionName"];
         string webServiceName = Request["WebServiceName"];
         string spName = Request["WebMethodName"];

        if (solutionName != null && webServiceName != null)
        {
            Solution.DataLayer dl = Solutions.Instance.GetDataLayerFromName(solutionName);

            Solution.WebService ws = dl.GetStoredProcedureWebService();

            Solution.StoredProcedure sp = null;

            if (ws != null)
            {
                // As with queries, the last stored procedure with a matching name is used, and no
                // match gives an empty form.
                foreach (Solution.StoredProcedure spr in ws.StoredProcedures)
                {
                    if (spName == spr.Name)
                    {
                        sp = spr;
                    }
                }

                ArrayList items = new ArrayList();
                if (sp != null)
                {
                    foreach (Solution.Parameter param in sp.Parameters)
                    {
                        RepeaterParameter rp = new RepeaterParameter();
                        rp.Name = param.Name;
                        rp.Value = "";
                        items.Add(rp);
                    }
                }

                rep1.DataSource = items;
                rep1.DataBind();
            }
        }
    }

    private void SetupTableMethodTest()
    {
        string solutionName = Request["SolutionName"];
        string webServiceName = Request["WebServiceName"];
        string methodName = Request["WebMethodName"];

        if (solutionName != null && webServiceName != null)
        {
            Solution.Solution dl = Solutions.Instance.GetDataLayerFromName(solutionName);
            Solution.WebService ws = null;

            // Table services are looked up by name among all of the solution's services, unlike
            // the query and stored-procedure cases.
            foreach (Solution.WebService w in dl.WebServices)
            {
                if (w.Name == webServiceName)
                {
                    ws = w;
                }
            }

            if (ws != null)
            {
                ArrayList items = new ArrayList();
                // Parameter names for the table method come from WebInterfaceRemoting by service
                // and method name. The array order becomes the row order, and so the order of the
                // values later passed to Invoke.
                WsdlParameter[] arr = WebInterfaceRemoting.GetTableParameters(ws, methodName);

                foreach (WsdlParameter param in arr)
                {
                    RepeaterParameter rp = new RepeaterParameter();
                    rp.Name = param.Name;
                    rp.Value = "";
                    items.Add(rp);
                }

                rep1.DataSource = items;
                rep1.DataBind();
            }
        }
    }

    protected void invoke_Click(object sender, EventArgs e)
    {
        
    }

    protected void GridView1_SelectedIndexChanged(object sender, EventArgs e)
    {
    }

    protected void rep1_ItemCommand(object source, RepeaterCommandEventArgs e)
    {
        // These values still come from the query string, which the postback keeps, so they name
        // the same method the form was built for.
        string solutionName = Request["SolutionName"];
        string webServiceName = Request["WebServiceName"];
        string webServiceType = Request["Type"];
        string webMethodName = Request["WebMethodName"];

        // Get the values from the forms
        string[] parameterValues = new string[rep1.Items.Count];

        int i=0;
        // Values are collected in repeater order, which matches the parameter order bound during
        // setup. Each row must contain a TextBox with the ID parameterValue.
        foreach(RepeaterItem item in rep1.Items)
        {
            TextBox tb = item.FindControl("parameterValue") as TextBox;
            parameterValues[i]=tb.Text;
            i++;
        }

        // The session ID is passed along with the call. The result is kept in session state
        // because the redirect starts a new request.
        Session["WebMethodResults"] = WebInterfaceRemoting.Invoke(solutionName, webServiceName, webServiceType, webMethodName, parameterValues, Session.SessionID);
        
        Response.Redirect("~/WebMethodResults.aspx");
    }

    protected void rep1_ItemDataBound(object sender, RepeaterItemEventArgs e)
    {
        // Header, footer and separator rows carry no data item, so only item rows are filled.
        if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
        {
            
            RepeaterParameter rp = (RepeaterParameter)e.Item.DataItem;

            Literal lit = e.Item.FindControl("parameterName") as Literal;

            lit.Text = rp.Name;
        }
    }

    /// <summary>
    /// One repeater row, holding a parameter name for the label and a value that starts empty.
    /// </summary>
    public struct RepeaterParameter
    {
        private string parameterName;
        private string parameterValue;

        public string Name
        {
            get { return parameterName; }
            set { parameterName = value; }
        }
        public string Value
        {
            get { return parameterValue; }
            set { parameterValue = value; }
        }
    }
}
