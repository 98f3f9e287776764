/*
 * Client calls to a data service on the local machine, plus helpers that run a database command
 * straight over OleDb. GetDataTable logs the session in through a remoting proxy and then fetches
 * a table. GetDataTableNonRemoting opens a raw TCP connection and authenticates it, then trades
 * one Base64 line each way through WriteObjectToStream and GetObjectFromStream.
 * ExecutePeldadorCommand opens the connection and hands stored procedures to
 * ExecuteStoredProcedureCommand and everything else to ExecuteSelectCommand; both empty and refill
 * the caller's table.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Net;
using System.Net.Sockets;
using System.Net.Security;
using System.Security.Principal;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting;
using FenraVio;

namespace DataTableAccess
{
    public class DataSourceAccess
    {
		public static void WriteObjectToStream(Stream ns, object o)
		{
			// Serializing into memory first yields the whole payload, which is sent as one Base64
			// string; Base64 has no line breaks, so one WriteLine carries exactly one object.
			BinaryFormatter formatter = new BinaryFormatter();
			MemoryStream ms = new MemoryStream();
			formatter.Serialize(ms, o);
			ms.Seek(0, System.IO.SeekOrigin.Begin);
			byte[] buffer = new byte[ms.Length];
			ms.Read(buffer, 0, (int)ms.Length);
			string text = Convert.ToBase64String(buffer);
			// The writer is not disposed, since disposing it would close the wrapped stream that
			// the reply is still read from.
			StreamWriter writer = new StreamWriter(ns);
			writer.WriteLine(text);
			writer.Flush();
		}
				
		public static object GetObjectFromStream(Stream ns)
		{
			StreamReader reader = new StreamReader(ns);
			// One line is one object; at end of stream ReadLine gives null and FromBase64String
			// throws.
			string s = reader.ReadLine();
			byte[] buffer = Convert.FromBase64String(s);                
			BinaryFormatter formatter = new BinaryFormatter();
			// The tests expect a DataTable to come back through here and a Hashtable to fail with
			// SerializationException.
			formatter.Binder = new PeldadorSerializationBinder();
			return formatter.Deserialize( new MemoryStream(buffer));
		}

		private static NegotiateStream Authenticate(NetworkStream ns, string sessionId )
		{
			NegotiateStream authStream = new NegotiateStream(ns);
			// Runs the handshake with the current user's default credentials and an empty target
			// name, then sends the session id as a line. A reply of exactly "N" throws; any other
			// reply hands back the stream for the request.
			authStream.AuthenticateAsClient(
				CredentialCache.DefaultNetworkCredentials,
				"",
				ProtectionLevel.None,
				TokenImpersonationLevel.Impersonation);
			StreamWriter writer = new StreamWriter(authStream);
			StreamReader reader = new StreamReader(authStream);
			writer.WriteLine(sessionId);
			writer.Flush();
			string response = reader.ReadLine();
			if ( response == "N" )
				throw new Exception(
					"Concurrent access limit exceeded. Please wait for 5 minutes then try again.");
			return authStream;
		}

		public static DataTable GetDataTable(PeldadorDatabaseCommand edc, string sessionId )
		{
			DataTable dt = null;

			// An unnamed channel: a name can be registered only once at a time, and each call registers its own.
			TcpChannel chan = new TcpChannel(new Hashtable { { "name", "" } }, null, null);
			// The finally block unregisters the channel on every path, including a refused Login.
			ChannelServices.RegisterChannel(chan, true );
			try
			{
				RemotingInterface obj =
					(RemotingInterface)System.Activator.GetObject(
						typeof(RemotingInterface),
						"tcp://localhost:" + Properties.Settings.Default.ServiceTcpPort + "/PeldadorRemoting");
				if ( obj.Login( sessionId ) )
					dt = obj.GetDataTable(edc);
				else
				{
					throw new Exception(
						"Concurrent access limit exceeded. Please wait for 5 minutes then try again.");
				}
			}
			finally
			{
				ChannelServices.UnregisterChannel(chan);
			}
			return dt;
		}

		public static DataTable GetDataTableNonRemoting(PeldadorDatabaseCommand edc, string sessionId)
        {
			TcpClient connection = new TcpClient(
				"localhost", Properties.Settings.Default.ServiceTcpPort );
			DataTable dt = null;
			try
			{
				NegotiateStream ns = 
					Authenticate( connection.GetStream(), sessionId);
				if ( ns != null )
				{
					WriteObjectToStream( ns, edc );
					// The reply is a DataTable or an Exception from the other side, which is
					// rethrown here; any other object leaves the result null.
					object o = GetObjectFromStream(ns);
					if ( o is DataTable )
						dt = (DataTable)o;
					else if ( o is Exception )
						throw (Exception)o;
				}
			}
			finally
			{
				connection.Close();
			}
			return dt;
		}

		public static bool ExecutePeldadorCommand(DataTable dt, PeldadorDatabaseCommand edc)
        {
            bool commandSucceeded = false;
            OleDbConnection conn = new OleDbConnection(edc.ConnectionString);
            conn.Open();
            try
            {
                OleDbCommand oleDatabaseCommand = new OleDbCommand(edc.SqlStatement, conn);
                if (edc.CommandType == "StoredProcedure")
                {
                    oleDatabaseCommand.CommandType = CommandType.StoredProcedure;
                    foreach ( PeldadorDatabaseCommand.Parameter p in edc.Parameters )
                        oleDatabaseCommand.Parameters.Add( new OleDbParameter(p.Name, p.Value));
                    // OleDb binds parameters by position, so they must be added in the order the
                    // procedure declares them.
                    ExecuteStoredProcedureCommand(dt, oleDatabaseCommand); 
                }
                else
                    ExecuteSelectCommand(dt, oleDatabaseCommand);
                commandSucceeded = true;
            }
            finally
            {
                conn.Close();
            }
            return commandSucceeded;
        }

        private static void ExecuteSelectCommand(DataTable dataTable, OleDbCommand odc)
        {
            OleDbDataAdapter oda = new OleDbDataAdapter(odc);
            dataTable.Clear();
            oda.Fill(dataTable);
        }

        public static void ExecuteStoredProcedureCommand(DataTable dataTable, OleDbCommand odc)
        {
            OleDbDataReader reader = odc.ExecuteReader();
            dataTable.Clear();
            while (reader.Read())
            {
                if (dataTable.Columns.Count == 0)
                    for (int i = 0; i < reader.FieldCount; i++)
                        dataTable.Columns.Add( reader.GetName(i), reader.GetFieldType(i));
                DataRow dr = dataTable.NewRow();
                for (int i = 0; i < reader.FieldCount; i++)
                    dr[i] = reader.GetValue(i);
                dataTable.Rows.Add(dr);
            }
        }
    }
}
