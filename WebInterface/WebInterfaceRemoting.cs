/*
 * Client-side helpers that forward web-interface requests to the remoting service on localhost:
 * fetching a WSDL, listing the parameters of a web method, and invoking a method. Each public
 * method registers an unnamed TCP channel and takes the port from the ServiceTcpPort setting or
 * the default. It then gets a RemotingInterface proxy and unregisters the channel in a finally
 * block. The type strings "Table", "Stored_Procedure" and "Query" map to the service's
 * WebServiceTypes values. Invoke also keeps its result in a per-thread field that WebMethodResults
 * exposes.
 */
using System;
using System.Collections;
using FenraVio;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Remoting.Channels;
using System.Configuration;

public class WebInterfaceRemoting
{
	/// <summary>
	/// Port used when the ServiceTcpPort app setting is absent.
	/// </summary>
	public const int DEFAULT_SERVICE_PORT = 33946;

	/// <summary>
	/// The result of the most recent Invoke on this thread. A page keeps the result that Invoke
	/// returns in its own session, as the thread serves other users' requests too.
	/// </summary>
	[ThreadStatic]
	private static string webMethodResults;

	public static string WebMethodResults
	{
		get 
		{
			return webMethodResults;
		}
	}

	public WebInterfaceRemoting()
	{
	}

	public static string GetWsdl(string solutionName, string webServiceName, string webServiceUrl, string type)
	{
		string wsdl = "";

		// An unnamed channel: a name can be registered only once at a time, and each call registers its own.
		TcpChannel chan = new TcpChannel(new Hashtable { { "name", "" } }, null, null);
		ChannelServices.RegisterChannel(chan, true);
		
		int remotingServicePort = DEFAULT_SERVICE_PORT;
		string strServiceTcpPort = ConfigurationSettings.AppSettings["ServiceTcpPort"];
		if (strServiceTcpPort != null)
		{
			remotingServicePort = int.Parse(strServiceTcpPort);
		}

		try
		{
			RemotingInterface remObject = (RemotingInterface)Activator.GetObject(typeof(RemotingInterface),
												"tcp://localhost:"+remotingServicePort+"/PeldadorRemoting");
			RemotingRequest remReq = new RemotingRequest();
			remReq.SolutionName = solutionName;
			remReq.WebServiceName = webServiceName;
			remReq.WebServiceUrl = webServiceUrl;
			// Any other type string, null included, leaves WebServiceType at whatever value a new
			// RemotingRequest holds.
			if (type == "Table")
			{
				remReq.WebServiceType = FenraVio.DataSourceAccess.WebServiceTypes.Table;
			}
			else if (type == "Stored_Procedure")
			{
				remReq.WebServiceType = FenraVio.DataSourceAccess.WebServiceTypes.StoredProcedure;
			}
			else if (type == "Query")
			{
				remReq.WebServiceType = FenraVio.DataSourceAccess.WebServiceTypes.Sql;
			}
			// An exception from the service passes on to the caller once the finally block has
			// unregistered the channel.
			wsdl = remObject.GetWsdl(remReq);
		}
		finally
		{
			ChannelServices.UnregisterChannel(chan);
		}
		return wsdl;
	}

	//This function gets the WSDL method with the name specified by the calling routine.
	private static WsdlMethod GetWsdlMethod(WsdlMethod[] wsdlMethods, string methodName)
	{
		// Returns the first method whose name matches exactly, with case counted; a null array
		// would throw, so callers check for null first.
		foreach (WsdlMethod wMethod in wsdlMethods)
		{
			if (wMethod.Name == methodName)
			{
				return wMethod;
			}
		}
		return null;
	}

	public static WsdlParameter[] GetFunctionParameters(Solution.WebService webService, string webMethodName)
	{
		// Starting from an empty array means a missing method list or a missing method name gives
		// an empty array rather than null.
		WsdlParameter[] wsdlParameters = new WsdlParameter[0];
		
		TcpChannel chan = new TcpChannel(new Hashtable { { "name", "" } }, null, null);
		ChannelServices.RegisterChannel(chan, true);
		
		int remotingServicePort = DEFAULT_SERVICE_PORT;
		// int.Parse throws FormatException when the setting is not a whole number.
		string strServiceTcpPort = ConfigurationSettings.AppSettings["ServiceTcpPort"];
		if (strServiceTcpPort != null)
		{
			remotingServicePort = int.Parse(strServiceTcpPort);
		}

		try
		{
			RemotingInterface remObject = (RemotingInterface)Activator.GetObject(typeof(RemotingInterface),
												"tcp://localhost:"+remotingServicePort+"/PeldadorRemoting");
			// Function-type services are looked up by data layer name and by the service's type
			// cast to the remoting enum.
			WsdlMethod[] wsdlMethods = remObject.GetFunctionWsdlMethods(webService.DataLayerName, (DataSourceAccess.WebServiceTypes)webService.WebServiceType);
			if (wsdlMethods != null)
			{
				WsdlMethod wsdlMethod = GetWsdlMethod(wsdlMethods, webMethodName);
				// A method name missing from the list, like a null list from the service, yields
				// an empty array.
				if (wsdlMethod != null)
				{
					wsdlParameters = wsdlMethod.Parameters;
				}
			}
		}
		finally
		{
			ChannelServices.UnregisterChannel(chan);
		}
		return wsdlParameters;
	}

	public static WsdlParameter[] GetTableParameters(Solution.WebService webService, string webMethodName)
	{
		WsdlParameter[] wsdlParameters = new WsdlParameter[0];
		
		TcpChannel chan = new TcpChannel(new Hashtable { { "name", "" } }, null, null);
		ChannelServices.RegisterChannel(chan, true);

		int remotingServicePort = DEFAULT_SERVICE_PORT;
		string strServiceTcpPort = ConfigurationSettings.AppSettings["ServiceTcpPort"];
		if (strServiceTcpPort != null)
		{
			remotingServicePort = int.Parse(strServiceTcpPort);
		}

		try
		{
			RemotingInterface remObject = (RemotingInterface)Activator.GetObject(typeof(RemotingInterface),
												"tcp://localhost:"+remotingServicePort+"/PeldadorRemoting");
			// Table services are looked up by data layer name and by the service's own name
			// instead of its type.
			WsdlMethod[] wsdlMethods = remObject.GetTableWsdlMethods(webService.DataLayerName, webService.Name);
			if (wsdlMethods != null)
			{
				WsdlMethod wsdlMethod = GetWsdlMethod(wsdlMethods, webMethodName);
				if (wsdlMethod != null)
				{
					wsdlParameters = wsdlMethod.Parameters;
				}
			}
		}
		finally
		{
			ChannelServices.UnregisterChannel(chan);
		}
		return wsdlParameters;
	}

	public static string Invoke(string solutionName, string webServiceName, string webServiceType, 
								string methodName, string[] args, string sessionId)
	{
		// With a null type nothing is sent and the result is empty.
		webMethodResults = "";
		if (webServiceType != null)
		{
			// Unlike the other methods, this one catches exceptions from the remote call and turns
			// them into result text instead of rethrowing them.
			TcpChannel chan = new TcpChannel(new Hashtable { { "name", "" } }, null, null);
			ChannelServices.RegisterChannel(chan, true);
		
			int remotingServicePort = DEFAULT_SERVICE_PORT;
			string strServiceTcpPort = ConfigurationSettings.AppSettings["ServiceTcpPort"];
			if (strServiceTcpPort != null)
			{
				remotingServicePort = int.Parse(strServiceTcpPort);
			}

			try
			{
				RemotingInterface remObject = (RemotingInterface)Activator.GetObject(typeof(RemotingInterface),
													"tcp://localhost:"+remotingServicePort+"/PeldadorRemoting");
				RemotingRequest remReq = new RemotingRequest();
				remReq.SolutionName = solutionName;
				remReq.WebServiceName = webServiceName;
				remReq.WebMethodName = methodName;
				remReq.WebMethodParameters = args;
				remReq.SessionId = sessionId;
				// As in GetWsdl, an unknown type string is sent without WebServiceType being set.
				if (webServiceType == "Table")
				{
					remReq.WebServiceType = FenraVio.DataSourceAccess.WebServiceTypes.Table;
				}
				else if (webServiceType == "Stored_Procedure")
				{
					remReq.WebServiceType = FenraVio.DataSourceAccess.WebServiceTypes.StoredProcedure;
				}
				else if (webServiceType == "Query")
				{
					remReq.WebServiceType = FenraVio.DataSourceAccess.WebServiceTypes.Sql;
				}
				// The raw reply is stored in the per-thread field, so WebMethodResults can read it
				// after the method returns.
				webMethodResults = remObject.InvokeWebMethod(remReq);
			}
			catch(Exception e)
			{
				// Exceptions are turned into an XML ErrorMessage element; ampersand is escaped
				// first so the entities added for angle brackets are not escaped again, e.g.
				// "a<b&c" becomes "a&lt;b&amp;c".
				webMethodResults = "<ErrorMessage>" + e.ToString().Replace("&","&amp;").Replace("<","&lt;").Replace(">","&gt;") + "</ErrorMessage>";
			}
			finally
			{
				ChannelServices.UnregisterChannel(chan);
			}
		}
		// Holds the service reply, the ErrorMessage XML, or an empty string when the type was
		// null.
		return webMethodResults;
	}
}
