/*
 * Lists every solution in a grid, each name linking to WebServices.aspx. Page_Load resets the
 * Solutions singleton, copies each solution's name into a SolutionRow and binds the grid. Binding
 * raises GridView1_DataBound, which wraps the first cell's text in a link.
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

public partial class _Default : System.Web.UI.Page 
{
    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            Solutions.ResetInstance();

            ArrayList solutions = Solutions.Instance.SolutionsArrayList;
            ArrayList items = new ArrayList();

            foreach (Solution.Solution solution in solutions)
            {
                SolutionRow row = new SolutionRow();
                row.Name = solution.Name;

                items.Add(row);
            }

            GridView1.DataSource = items;
            GridView1.DataBind();
        }
        catch
        {
        }
    }

    protected void GridView1_DataBound(object sender, EventArgs e)
    {
        // This adds the link around the solution name.
        foreach (GridViewRow row in GridView1.Rows)
        {
            // The cell text is the solution name and fills both SolutionName and WebServiceName.
            // WebServices.aspx builds its listing from SolutionName alone.
            string newHref = ResolveUrl("WebServices.aspx?SolutionName=" + row.Cells[0].Text + "&WebServiceName=" + row.Cells[0].Text + "&Type=Table");
            row.Cells[0].Text = "<a href=\"" + newHref + "\">" + row.Cells[0].Text + "</a>";
        }
    }

    public struct SolutionRow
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
