/*
 * Client side of the data service for callers that carry a solution and a security entity, plus
 * the OleDb code that actually runs a command. Each remoting call registers a TCP channel and gets
 * a proxy to PeldadorRemoting on the configured local port. It asks the service for an access
 * decision, only then for the work, and unregisters the channel in finally.
 * GetDataTableNonRemoting uses a plain socket instead, authenticated by Authenticate and carrying
 * one Base64 object line each way. ExecutePeldadorCommand routes by the command's type string to
 * the procedure, modify or select path.
 */
using System;
using System.Net.Sockets;
using System.Net.Security;
using System.Security.Principal;
using System.IO;
using System.Data;
using System.Data.OleDb;

namespace FenraVio
{
    public class DataSourceAccess
    {
        /// <summary>
        /// Selects which access check GetDataTable makes; AssemblyCall and Unknown match no check,
        /// so they are always refused.
        /// </summary>
        public enum WebServiceTypes
        {
            Table,
            StoredProcedure,
            Sql,
            AssemblyCall,
            Unknown
        }

        /// <summary>
        /// Writes one serialized object as one Base64 line, the framing GetObjectFromStream reads
        /// back; the writer stays undisposed so the stream remains open.
        /// </summary>
        public static void WriteObjectToStream(Stream ns, object o)
        {
            System.Runtime.Serialization.Formatters.Binary.BinaryFormatter bf = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            MemoryStream ms = new MemoryStream();
            bf.Serialize(ms, o);
            ms.Seek(0, SeekOrigin.Begin);
            Byte[] buffer = new Byte[ms.Length];
            ms.Read(buffer, 0, (int)ms.Length);
            string objectString = Convert.ToBase64String(buffer);
            StreamWriter sw = new StreamWriter(ns);
            sw.WriteLine(objectString);
            sw.Flush();
        }
        public static object GetObjectFromStream(Stream ns)
        {
            StreamReader sr = new StreamReader(ns);
            string objectString = sr.ReadLine();
            Byte[] buffer = System.Convert.FromBase64String(objectString);
            System.Runtime.Serialization.Formatters.Binary.BinaryFormatter bf = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            // The tests expect a Hashtable sent this way to fail here with SerializationException.
            bf.Binder = new PeldadorSerializationBinder();
            MemoryStream ms = new MemoryStream(buffer);
            return bf.Deserialize(ms);
        }

        private static NegotiateStream Authenticate(NetworkStream ns, string sessionId)
        {
            NegotiateStream authStream = new NegotiateStream(ns);
            // The handshake uses the current user's default credentials, an empty target name and
            // ProtectionLevel.None, and allows impersonation.
            authStream.AuthenticateAsClient(System.Net.CredentialCache.DefaultNetworkCredentials, "", ProtectionLevel.None, TokenImpersonationLevel.Impersonation);
            StreamWriter sw = new StreamWriter(authStream);
            StreamReader sr = new StreamReader(authStream);
            sw.WriteLine(sessionId);
            sw.Flush();
            string loginResult = sr.ReadLine();
            // After the handshake the session id is sent as one line; only the exact reply "N" is
            // a refusal.
            if (loginResult == "N")
            {
                throw new Exception("Concurrent access limit exceeded. Please wait for 5 minutes then try again.");
            }
            return authStream;
        }

        public static bool Login(string sessionId, string userName, string password)
        {
            // An unnamed channel: a name can be registered only once at a time, and each call registers its own.
            System.Runtime.Remoting.Channels.Tcp.TcpChannel channel = new System.Runtime.Remoting.Channels.Tcp.TcpChannel(new System.Collections.Hashtable { { "name", "" } }, null, null);
            System.Runtime.Remoting.Channels.ChannelServices.RegisterChannel(channel, true);
            bool success = false;
            try
            {
                RemotingInterface obj = (RemotingInterface)Activator.GetObject(typeof(RemotingInterface), string.Format("tcp://localhost:{0}/PeldadorRemoting", Properties.Settings.Default.ServiceTcpPort));
                // The service's answer is returned as is; an exception from the call passes
                // through after the channel is unregistered.
                success = obj.Login(sessionId, userName, password);
            }
            finally
            {
                System.Runtime.Remoting.Channels.ChannelServices.UnregisterChannel(channel);
            }
            return success;
         }

        public static DataTable GetDataTable(PeldadorDatabaseCommand edc, String sessionId, String solutionName, string securityEntityName, WebServiceTypes webServiceType)
        {
            DataTable dt = null;
            System.Runtime.Remoting.Channels.Tcp.TcpChannel channel = new System.Runtime.Remoting.Channels.Tcp.TcpChannel(new System.Collections.Hashtable { { "name", "" } }, null, null);
            System.Runtime.Remoting.Channels.ChannelServices.RegisterChannel(channel, true);
            try
            {
                RemotingInterface obj = (RemotingInterface)Activator.GetObject(typeof(RemotingInterface), string.Format("tcp://localhost:{0}/PeldadorRemoting", Properties.Settings.Default.ServiceTcpPort));
                bool canAccess = false;
                // For example, Table with session s, solution Shop and entity Products asks
                // HasWebServiceAccess(s, "Shop", "Products", Read); stored procedures and SQL
                // queries ask for Execute instead.
                if (webServiceType == WebServiceTypes.StoredProcedure)
                {
                    canAccess = obj.HasStoredProcedureAccess(sessionId, solutionName, securityEntityName, Privilege.AccessType.Execute);
                }
                else if (webServiceType == WebServiceTypes.Table)
                {
                    canAccess = obj.HasWebServiceAccess(sessionId, solutionName, securityEntityName, Privilege.AccessType.Read);
                }
                else if (webServiceType == WebServiceTypes.Sql)
                {
                    canAccess = obj.HasQueryAccess(sessionId, solutionName, securityEntityName, Privilege.AccessType.Execute);
                }
                // The table is fetched only after a granted check, so a refused check never
                // reaches GetDataTable on the service.
                if (canAccess)
                {
                    dt = obj.GetDataTable(edc);
                }
                else
                {
                    throw new Exception("Access denied. Please wait for 5 minutes then try again.");
                }

            }
            finally
            {
                System.Runtime.Remoting.Channels.ChannelServices.UnregisterChannel(channel);
            }
            return dt;
        }
        public static bool UpdateDataSource(DataTable dataTable, PeldadorDatabaseCommand edc, String sessionId, String solutionName, string securityEntityName, bool entityIsStoredProcedure)
        {
            bool success = false;
            System.Runtime.Remoting.Channels.Tcp.TcpChannel channel = new System.Runtime.Remoting.Channels.Tcp.TcpChannel(new System.Collections.Hashtable { { "name", "" } }, null, null);
            System.Runtime.Remoting.Channels.ChannelServices.RegisterChannel(channel, true);
            try
            {
                RemotingInterface obj = (RemotingInterface)Activator.GetObject(typeof(RemotingInterface), string.Format("tcp://localhost:{0}/PeldadorRemoting", Properties.Settings.Default.ServiceTcpPort));

                // Updates need Write access on the entity; a refusal throws with the
                // concurrent-access message, which the tests check for.
                if (obj.HasWebServiceAccess(sessionId, solutionName, securityEntityName, Privilege.AccessType.Write))
                {
                    success = obj.UpdateDataSource(dataTable, edc);
                }
                else
                {
                    throw new Exception("Concurrent access limit exceeded. Please wait for 5 minutes then try again.");
                }
            }
            finally
            {
                System.Runtime.Remoting.Channels.ChannelServices.UnregisterChannel(channel);
            }
            return success;
        }
        public static DataTable GetDataTableNonRemoting(PeldadorDatabaseCommand edc, String sessionId)
        {
            DataTable dt = null;
            TcpClient client = new TcpClient("localhost", Properties.Settings.Default.ServiceTcpPort);
            try
            {
                NetworkStream ns = client.GetStream();
                NegotiateStream authStream = Authenticate(ns, sessionId);
                if (authStream != null)
                {
                    // The command goes out and the reply comes back on the same authenticated
                    // stream. A reply that is an Exception is rethrown as this call's own failure;
                    // any other non-table leaves the result null.
                    WriteObjectToStream(authStream, edc);
                    object o = DataSourceAccess.GetObjectFromStream(authStream);
                    if (o is DataTable)
                    {
                        dt = (DataTable)o;
                    }
                    else
                    {
                        if (o is Exception)
                        {
                            throw (Exception)o;
                        }
                    }
                }
            }
            finally
            {
                client.Close();
            }
            return dt;
        }
        public static bool ExecutePeldadorCommand(DataTable dt, PeldadorDatabaseCommand edc)
        {
            bool success = false;
            OleDbConnection conn = new OleDbConnection(edc.ConnectionString);
            // The connection opens before the try, so a failure to open throws without reaching
            // the finally; once it is open, it is closed on every path.
            conn.Open();
            try
            {
                OleDbCommand odc = new OleDbCommand(edc.SqlStatement, conn);
                // The match is exact and case-sensitive: "storedprocedure" would fall through to
                // the select path.
                if (edc.CommandType == "StoredProcedure")
                {
                    odc.CommandType = CommandType.StoredProcedure;
                    // Parameters are added in the order AddParameter stored them; OleDb binds by
                    // position, so that order must match the procedure's.
                    foreach (PeldadorDatabaseCommand.Parameter param in edc.Parameters)
                    {
                        odc.Parameters.Add(new OleDbParameter(param.Name, param.Value));
                    }
                    ExecuteStoredProcedureCommand(dt, odc);
                }
                else if (edc.CommandType == "Modify")
                {
                    // Modify ignores the command built above and works on its own connection,
                    // using SelectCommand and the quote characters.
                    ExecuteModifyCommand(dt, edc.ConnectionString, edc.SelectCommand, edc.QuotePrefix, edc.QuoteSuffix);
                }
                else
                {
                    ExecuteSelectCommand(dt, odc);
                }
                // Reached only when no step threw, so failures surface as exceptions and never as
                // a false result.
                success = true;
            }
            finally
            {
                conn.Close();
            }
            return success;
        }
        private static void ExecuteSelectCommand(DataTable dataTable, OleDbCommand odc)
        {
            OleDbDataAdapter oda = new OleDbDataAdapter(odc);
            // Clear drops the rows but keeps the columns; Fill then adds any columns the result
            // has that the table lacks and appends the rows.
            dataTable.Clear();
            oda.Fill(dataTable);
        }
        private static void ExecuteModifyCommand(DataTable dataTable, string connectionString, string selectCommand, string quotePrefix, string quoteSuffix)
        {
            OleDbDataAdapter oda = new OleDbDataAdapter();
            OleDbConnection conn = new OleDbConnection(connectionString);
            conn.Open();
            try
            {
                oda.SelectCommand = conn.CreateCommand();
                oda.SelectCommand.CommandText = selectCommand;
                // The builder derives INSERT, UPDATE and DELETE from the select text, which needs
                // a key in its result. The quotes wrap names such as Product Name, so with [ and ]
                // it writes [Product Name].
                OleDbCommandBuilder ocb = new OleDbCommandBuilder(oda);
                ocb.QuotePrefix = quotePrefix;
                ocb.QuoteSuffix = quoteSuffix;
                // Update sends each Added, Modified or Deleted row as the matching statement and
                // then accepts the changes, so calling it again sends nothing.
                oda.Update(dataTable);
            }
            finally
            {
                conn.Close();
            }
        }
        public static void ExecuteStoredProcedureCommand(DataTable dataTable, OleDbCommand odc)
        {
            OleDbDataReader reader = odc.ExecuteReader();
            dataTable.Clear();
            while (reader.Read())
            {
                // Columns come from the reader only when the table has none, so an empty result
                // adds no columns. A table that already has columns must line up with the reader
                // by position, since values are set by ordinal.
                if (dataTable.Columns.Count == 0)
                {
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        dataTable.Columns.Add(reader.GetName(i), reader.GetFieldType(i));
                    }
                }
                DataRow drw = dataTable.NewRow();
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    drw[i] = reader.GetValue(i);
                }
                dataTable.Rows.Add(drw);
            }
        }
    }
}
