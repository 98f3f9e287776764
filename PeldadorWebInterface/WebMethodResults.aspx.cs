/*
 * Returns the result that WebMethodTest stored in Session["WebMethodResults"] as an unbuffered XML
 * response. It ends the request so that no page markup follows the result.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using FenraVio;

public partial class WebMethodResults : System.Web.UI.Page 
{

    protected void Page_Load(object sender, EventArgs e)
    {
        SendResponse((string)Session["WebMethodResults"]);
    }

    private void SendResponse(string response)
    {
        Response.Clear();
        Response.BufferOutput = false;
        Response.ContentType = "text/xml";
        Response.Write(response);
        Response.Flush();
        Response.End();
    }
}
