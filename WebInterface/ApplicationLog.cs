/*
 * Writes messages to the Windows event log under one fixed source name, through a single shared
 * static instance.
 */
using System.Diagnostics;

public class ApplicationLog
{
	private string productName = "Peldador Web Interface";

	private static ApplicationLog instance=  new ApplicationLog();

	public static ApplicationLog Instance
	{
		get 
		{
			return instance;
		}
	}

	private ApplicationLog()
	{
		// Creates the source under the Application log only when no log already holds that source
		// name.
		if (!EventLog.SourceExists(productName))
		{
			EventLog.CreateEventSource(productName, "Application");
		}
	}

	public void Write(string text)
	{
		EventLog.WriteEntry(productName, text);
	}

	public void Write(string text, EventLogEntryType elet)
	{
		EventLog.WriteEntry(productName, text, elet);
	}
}
