<%@ Page Language="C#" %>
<script runat="server">
    // Global.asax rewrites /Solution/Queries.asmx here: ?WSDL gives the service's WSDL, otherwise its web methods.
    void Page_Load(object sender, EventArgs e)
    {
        string solutionName = Request["SolutionName"];
        string webServiceName = "Queries";
        if (Request["RequestType"] == "WSDL")
        {
            string url = Request.Url.GetLeftPart(UriPartial.Authority) + Request.RawUrl.Split('?')[0];
            Response.ContentType = "text/xml";
            Response.Write(WebInterfaceRemoting.GetWsdl(solutionName, webServiceName, url, "Query"));
            Response.End();
        }
        Response.Redirect("~/WebMethods.aspx?SolutionName=" + HttpUtility.UrlEncode(solutionName) + "&WebServiceName=" + HttpUtility.UrlEncode(webServiceName) + "&Type=Query");
    }
</script>
