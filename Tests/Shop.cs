using System;
using System.Data;
using System.Data.Odbc;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using FenraVio;
using Xunit;

// The tests share the sample database: one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// The servers that run.sh starts: the sample database (stubs/shop.sql), as the sample store
    /// names it, and the web interface.
    /// </summary>
    static class Shop
    {
        public const string ConnectionString = "Provider=MSDASQL;Driver={MariaDB Unicode};Server=127.0.0.1;Port=33950;Database=shop;Uid=root;Pwd=";
        public const string SelectCommand = "SELECT ID, [Product Name], [Stock Quantity] FROM [Products]";
        public const string SiteUrl = "http://127.0.0.1:8946/";

        public static DataTable Products()
        {
            DataTable products = new DataTable();
            DataSourceAccess.ExecutePeldadorCommand(products, new PeldadorDatabaseCommand(ConnectionString, SelectCommand + " ORDER BY ID", "Select"));
            return products;
        }

        /// <summary>
        /// Makes a call while another call holds its channel to the service under the default
        /// name, as a concurrent request does.
        /// </summary>
        public static T WhileAnotherCallIsConnected<T>(Func<T> call)
        {
            TcpClientChannel other = new TcpClientChannel();
            ChannelServices.RegisterChannel(other, false);
            try
            {
                return call();
            }
            finally
            {
                ChannelServices.UnregisterChannel(other);
            }
        }

        /// <summary>
        /// Runs SQL that sets up or clears away what a test needs, straight through ODBC.
        /// </summary>
        public static void Execute(string sql)
        {
            using (OdbcConnection connection = new OdbcConnection(ConnectionString.Replace("Provider=MSDASQL;", "")))
            {
                connection.Open();
                new OdbcCommand(sql, connection).ExecuteNonQuery();
            }
        }
    }
}
