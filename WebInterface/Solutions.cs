/*
 * Fetches the list of solution objects from the remoting service on the local machine and caches
 * it in a static instance. Instance reads once on first access, and ResetInstance clears the cache
 * so the next access reads again. Each read registers a TCP channel, asks the service, and
 * unregisters the channel even when the call fails.
 */
using System;
using System.Collections;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using Solution;
using FenraVio;
using System.Configuration;
using System.Runtime.Remoting;

public class Solutions
{
	private static Solutions instance = null;
	private ArrayList solutions = new ArrayList();
	
	public Solutions()
	{
	}

	/// <summary>
	/// Passing true replaces the shared cache with a fresh read, while the object being built keeps
	/// its own empty list.
	/// </summary>
	public Solutions(bool read)
	{
		if (read==true)
		{
			instance = Read();
		}
	}

	public ArrayList SolutionsArrayList
	{
		get {return solutions;}
		set {solutions = value;}
	}

	public static Solutions Instance
	{
		get 
		{
			if (instance == null)
			{
				Solutions tmpSolutions = new Solutions();
				instance = tmpSolutions.Read();	
			}
			return instance;
		}
	}

	public static void ResetInstance()
	{
		instance = null;
	}

	public Solutions Read()
	{
		Solutions tmpSolutions = new Solutions();
		ArrayList toBeRtn = new ArrayList();
		
		// An unnamed channel: a name can be registered only once at a time, and each call registers its own.
		TcpChannel chan = new TcpChannel(new Hashtable { { "name", "" } }, null, null);
		ChannelServices.RegisterChannel(chan, true);
		int remotingServicePort = WebInterfaceRemoting.DEFAULT_SERVICE_PORT;
		// The ServiceTcpPort app setting, when present, overrides the default port, and int.Parse
		// throws on a non-numeric value.
		string strServiceTcpPort = ConfigurationSettings.AppSettings["ServiceTcpPort"];
		if (strServiceTcpPort != null)
		{
			remotingServicePort = int.Parse(strServiceTcpPort);
		}

		try
		{
			RemotingInterface remObject = (RemotingInterface)Activator.GetObject(typeof(RemotingInterface),
												"tcp://localhost:"+remotingServicePort+"/PeldadorRemoting");
			toBeRtn = remObject.ReadSolutions();
		}
		finally
		{
			ChannelServices.UnregisterChannel(chan);
		}
		tmpSolutions.SolutionsArrayList.AddRange(toBeRtn);
		return tmpSolutions;
	}

	//This function gets the data layer instance needed for a Solution.WebService object.
	public DataLayer GetDataLayerFromName(string dataLayerName)
	{
	
		// Returns the first DataLayer whose Name matches exactly; entries of other types are
		// skipped, and null means no match.
		foreach (Object solutionObj in solutions)
		{
			if (solutionObj is DataLayer)
			{
				if (((DataLayer)solutionObj).Name == dataLayerName)
				{
					return (DataLayer)solutionObj;
				}
			}
		}
		return null;
	}

	public int Count
	{
		get 
		{
			return solutions.Count;
		}
	}
	
	public Solution.Solution this[int index]
	{
		get 
		{
			// The cast throws InvalidCastException when the entry at that index is not a
			// Solution.Solution.
			return (Solution.Solution)solutions[index];
		}
	}
}
