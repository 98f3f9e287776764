using System;
using System.Web;

/// <summary>
/// The page that Global.asax rewrites /Solution/Name.asmx to: ?WSDL gives the service's WSDL,
/// otherwise a redirect to its web methods. Table.aspx, StoredProcedures.aspx and Queries.aspx
/// name their service and type.
/// </summary>
public class WebServicePage : System.Web.UI.Page
{
	protected void Serve(string webServiceName, string type)
	{
		string solutionName = Request["SolutionName"];
		if (Request["RequestType"] == "WSDL")
		{
			string url = Request.Url.GetLeftPart(UriPartial.Authority) + Request.RawUrl.Split('?')[0];
			Response.ContentType = "text/xml";
			Response.Write(WebInterfaceRemoting.GetWsdl(solutionName, webServiceName, url, type));
			Response.End();
		}
		Response.Redirect("~/WebMethods.aspx?SolutionName=" + HttpUtility.UrlEncode(solutionName) + "&WebServiceName=" + HttpUtility.UrlEncode(webServiceName) + "&Type=" + type);
	}
}
