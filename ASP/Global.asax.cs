using System;
using System.Web;
using System.Web.Caching;

namespace ASP
{
  [System.Runtime.CompilerServices.CompilerGlobalScope]
  public class global_asax : System.Web.HttpApplication
  {
    static private bool __initialized;

    /// <summary>
    /// Runs before every request; the rewrite must happen here, before the handler is chosen, so
    /// the target page serves the request.
    /// </summary>
    protected void Application_BeginRequest(Object sender, EventArgs e)
    {
      #region [  Custom Friendly URL Reading  ]

      // AppRelativeCurrentExecutionFilePath starts with "~/", so "~/Sales/Customers.asmx" splits
      // into ["~", "Sales", "Customers.asmx"]; parts[1] is the solution and parts[2] the service
      // file.
      string[] parts = Request.AppRelativeCurrentExecutionFilePath.Split(new char[] { '/' });

      string solutionName = "";
      string webServiceFile = "";

      if (parts.Length > 1)
      {
        solutionName = Solution.WebService.FormatCode(parts[1]);
      }

      if (parts.Length > 2)
      {
        webServiceFile = parts[2];
      }

      ApplicationLog.Instance.Write("solutionName=" + solutionName + ", parts.Length=" + parts.Length);

      // Only paths exactly two segments below the application root are rewritten; shallower or
      // deeper paths pass through unchanged.
      if (parts.Length == 3)
      {
        // The comparison is exact and case-sensitive, so "?wsdl" or "?WSDL&x=1" is not treated as
        // a description request and falls to the checks below.
        if (Request.Url.Query == "?WSDL")
        {
          // Web Service Request
          if (webServiceFile.StartsWith("StoredProcedures"))
          {
            HttpContext.Current.RewritePath("~/StoredProcedures.aspx?SolutionName=" + solutionName + "&RequestType=WSDL");
          }
          else if (webServiceFile.StartsWith("Queries"))
          {
            HttpContext.Current.RewritePath("~/Queries.aspx?SolutionName=" + solutionName + "&RequestType=WSDL");
          }
          else
          {
            // Removes every ".asmx", not only a trailing one; "Orders.asmx" gives table name
            // "Orders".
            string tableName = webServiceFile.Replace(".asmx", "");
            HttpContext.Current.RewritePath("~/Table.aspx?SolutionName=" + solutionName + "&TableName=" + tableName + "&RequestType=WSDL");
          }
        }
        else if (webServiceFile.EndsWith(".asmx"))
        {
          // StartsWith is ordinal-by-culture and case-sensitive, so a table whose name begins with
          // "StoredProcedures" or "Queries" is routed to those pages instead of Table.aspx.
          if (webServiceFile.StartsWith("StoredProcedures"))
          {
            HttpContext.Current.RewritePath("~/StoredProcedures.aspx?SolutionName=" + solutionName + "&WebServiceName=StoredProcedures");
          }
          else if (webServiceFile.StartsWith("Queries"))
          {
            HttpContext.Current.RewritePath("~/Queries.aspx?SolutionName=" + solutionName + "&WebServiceName=Queries");
          }
          else
          {
            string tableName = webServiceFile.Replace(".asmx", "");
            HttpContext.Current.RewritePath("~/Table.aspx?SolutionName=" + solutionName + "&TableName=" + tableName);
          }
        }
        else
        {
          if (webServiceFile.StartsWith("StoredProcedures"))
          {
            HttpContext.Current.RewritePath("~/WebServices.aspx?SolutionName=" + solutionName + "&Type=Table");
          }
          else
          {
            HttpContext.Current.RewritePath("~/WebServices.aspx?SolutionName=" + solutionName + "&Type=Table");
          }
        }
      }
      #endregion
    }

    void Application_Start(Object sender, EventArgs e)
    {
      // Code that runs on application startup
    }

    void Application_End(Object sender, EventArgs e)
    {
      //  Code that runs on application shutdown

    }

    void Application_Error(Object sender, EventArgs e)
    {
      // Code that runs when an unhandled error occurs

    }

    void Session_Start(Object sender, EventArgs e)
    {
      // Code that runs when a new session is started

    }

    void Session_End(Object sender, EventArgs e)
    {
      // Code that runs when a session ends.
      // Note: The Session_End event is raised only when the sessionstate mode
      // is set to InProc in the Web.config file. If session mode is set to StateServer
      // or SQLServer, the event is not raised.

    }
    #region Web Form Designer generated code
    public global_asax() {
            if ((__initialized == false)) {
                __initialized = true;
            }
        }
        protected System.Web.Profile.DefaultProfile Profile {
            get {
                return ((System.Web.Profile.DefaultProfile)(this.Context.Profile));
            }
        }
    #endregion
  }
}
