// Stand-in for System.Data.OleDb: Mono holds these types but every call throws "OleDb is not
// implemented". These classes hand each call on to Mono's System.Data.Odbc, the way the OLE DB
// provider for ODBC does: the connection string is the ODBC one behind its Provider= part. Only
// the members that the project calls are here. They are compiled into each part that uses OleDb,
// where a type of the same assembly takes precedence over Mono's (warning CS0436).
using System.Data.Odbc;
using System.Text.RegularExpressions;

namespace System.Data.OleDb
{
    internal class OleDbConnection
    {
        internal readonly OdbcConnection Odbc;

        public OleDbConnection(string connectionString)
        {
            // The real OleDbConnection needs a Provider keyword and loads that OLE DB provider.
            // Here the Provider part is cut out and the rest goes to ODBC:
            // "Provider=MSDASQL;DSN=shop" becomes "DSN=shop".
            Odbc = new OdbcConnection(Regex.Replace(connectionString, @"(?i)(^|;)\s*Provider\s*=[^;]*", "").TrimStart(';'));
        }

        public void Open()
        {
            Odbc.Open();
        }

        public void Close()
        {
            Odbc.Close();
        }

        public OleDbCommand CreateCommand()
        {
            return new OleDbCommand("", this);
        }

        /// <summary>
        /// Answers the schema rowsets that the project reads from the database's information_schema:
        /// their leading columns are the restriction columns, and a non-null restriction keeps the
        /// rows whose column of that position equals it. There are no schemas: TABLE_SCHEMA is null.
        /// </summary>
        public DataTable GetOleDbSchemaTable(Guid schema, object[] restrictions)
        {
            string sql;
            if (schema == OleDbSchemaGuid.Tables)
            {
                // The real rowsets come from the provider with their full set of columns. This
                // stub answers only these three rowsets, with only the columns selected here, read
                // from information_schema of the current database, and any other GUID throws
                // ArgumentException.
                sql = "SELECT TABLE_SCHEMA AS TABLE_CATALOG, NULL AS TABLE_SCHEMA, TABLE_NAME,"
                    + " CASE TABLE_TYPE WHEN 'BASE TABLE' THEN 'TABLE' ELSE TABLE_TYPE END AS TABLE_TYPE"
                    + " FROM information_schema.TABLES WHERE TABLE_SCHEMA = DATABASE() ORDER BY TABLE_NAME";
            }
            else if (schema == OleDbSchemaGuid.Columns)
            {
                sql = "SELECT TABLE_SCHEMA AS TABLE_CATALOG, NULL AS TABLE_SCHEMA, TABLE_NAME, COLUMN_NAME,"
                    + " DATA_TYPE AS TYPE_NAME FROM information_schema.COLUMNS WHERE TABLE_SCHEMA = DATABASE()"
                    + " ORDER BY TABLE_NAME, ORDINAL_POSITION";
            }
            else if (schema == OleDbSchemaGuid.Procedures)
            {
                sql = "SELECT ROUTINE_SCHEMA AS PROCEDURE_CATALOG, NULL AS PROCEDURE_SCHEMA, ROUTINE_NAME AS PROCEDURE_NAME"
                    + " FROM information_schema.ROUTINES WHERE ROUTINE_SCHEMA = DATABASE()"
                    + " AND ROUTINE_TYPE = 'PROCEDURE' ORDER BY ROUTINE_NAME";
            }
            else
            {
                throw new ArgumentException("Schema rowset not supported: " + schema);
            }
            DataTable table = new DataTable();
            new OdbcDataAdapter(new OdbcCommand(sql, Odbc)).Fill(table);
            for (int i = 0; restrictions != null && i < restrictions.Length; i++)
            {
                if (restrictions[i] == null)
                {
                    continue;
                }
                foreach (DataRow row in table.Select())
                {
                    if (!restrictions[i].Equals(row[i]))
                    {
                        table.Rows.Remove(row);
                    }
                }
            }
            if (schema == OleDbSchemaGuid.Columns)
            {
                table.Columns.Add("DATA_TYPE", typeof(int));
                foreach (DataRow row in table.Rows)
                {
                    // DATA_TYPE is worked out from the database's type name by the switch below,
                    // so any name it does not list, such as text, becomes VarWChar.
                    row["DATA_TYPE"] = (int)GetOleDbType((string)row["TYPE_NAME"]);
                }
            }
            return table;
        }

        private static OleDbType GetOleDbType(string typeName)
        {
            switch (typeName.ToLowerInvariant())
            {
                case "double": return OleDbType.Double;
                case "float": return OleDbType.Single;
                case "int": return OleDbType.Integer;
                case "bigint": return OleDbType.BigInt;
                case "smallint": return OleDbType.SmallInt;
                case "tinyint": return OleDbType.TinyInt;
                case "bit": return OleDbType.Boolean;
                case "decimal": return OleDbType.Numeric;
                case "date": return OleDbType.DBDate;
                case "time": return OleDbType.DBTime;
                case "datetime":
                case "timestamp": return OleDbType.DBTimeStamp;
                case "char": return OleDbType.WChar;
                default: return OleDbType.VarWChar;
            }
        }
    }

    internal static class OleDbSchemaGuid
    {
        public static readonly Guid Tables = new Guid("c8b52229-5cf3-11ce-ade5-00aa0044773d");
        public static readonly Guid Columns = new Guid("c8b52214-5cf3-11ce-ade5-00aa0044773d");
        public static readonly Guid Procedures = new Guid("c8b52224-5cf3-11ce-ade5-00aa0044773d");
    }

    public class OleDbCommand
    {
        internal readonly OdbcCommand Odbc;
        private readonly OleDbParameterCollection parameters;

        internal OleDbCommand(string commandText, OleDbConnection connection)
        {
            Odbc = new OdbcCommand(commandText, connection.Odbc);
            parameters = new OleDbParameterCollection(Odbc);
        }

        public string CommandText
        {
            get { return Odbc.CommandText; }
            set { Odbc.CommandText = value; }
        }

        /// <summary>
        /// A stored procedure runs as {CALL name(?, ...)} with the parameters in order.
        /// </summary>
        public CommandType CommandType { get; set; }

        internal OleDbParameterCollection Parameters
        {
            get { return parameters; }
        }

        internal OleDbDataReader ExecuteReader()
        {
            Prepare();
            return new OleDbDataReader(Odbc.ExecuteReader());
        }

        internal int ExecuteNonQuery()
        {
            Prepare();
            return Odbc.ExecuteNonQuery();
        }

        private void Prepare()
        {
            // The real class leaves CommandText as set. Here, before each execution, the procedure
            // name is rewritten in place: "ProductsInStock" with one parameter becomes "{CALL
            // ProductsInStock(?)}", and the property then returns that text. Parameters must
            // therefore be added before the first execution.
            if (CommandType == CommandType.StoredProcedure && !Odbc.CommandText.StartsWith("{CALL "))
            {
                string[] marks = new string[Odbc.Parameters.Count];
                for (int i = 0; i < marks.Length; i++)
                {
                    marks[i] = "?";
                }
                Odbc.CommandText = "{CALL " + Odbc.CommandText + "(" + string.Join(", ", marks) + ")}";
            }
        }
    }

    internal class OleDbParameterCollection
    {
        private readonly OdbcCommand command;

        public OleDbParameterCollection(OdbcCommand command)
        {
            this.command = command;
        }

        public void Add(OleDbParameter parameter)
        {
            // Unlike the real Add, which returns the added parameter, this returns nothing.
            command.Parameters.Add(parameter.Odbc);
        }
    }

    internal class OleDbParameter
    {
        internal readonly OdbcParameter Odbc;

        public OleDbParameter(string name, object value)
        {
            Odbc = new OdbcParameter(name, value);
        }
    }

    internal class OleDbDataReader
    {
        private readonly OdbcDataReader reader;

        public OleDbDataReader(OdbcDataReader reader)
        {
            this.reader = reader;
        }

        public int FieldCount
        {
            get { return reader.FieldCount; }
        }

        public bool Read()
        {
            return reader.Read();
        }

        public string GetName(int i)
        {
            return reader.GetName(i);
        }

        public Type GetFieldType(int i)
        {
            return reader.GetFieldType(i);
        }

        public string GetDataTypeName(int i)
        {
            return reader.GetDataTypeName(i);
        }

        public object GetValue(int i)
        {
            return reader.GetValue(i);
        }

        public DataTable GetSchemaTable()
        {
            return reader.GetSchemaTable();
        }
    }

    internal class OleDbDataAdapter
    {
        internal readonly OdbcDataAdapter Odbc = new OdbcDataAdapter();
        private OleDbCommand selectCommand;

        public OleDbDataAdapter()
        {
        }

        public OleDbDataAdapter(OleDbCommand selectCommand)
        {
            SelectCommand = selectCommand;
        }

        public OleDbCommand SelectCommand
        {
            get { return selectCommand; }
            set
            {
                selectCommand = value;
                // The real adapter accepts a null SelectCommand; here null throws a
                // NullReferenceException at value.Odbc.
                Odbc.SelectCommand = value.Odbc;
            }
        }

        public int Fill(DataTable dataTable)
        {
            return Odbc.Fill(dataTable);
        }

        public int Update(DataTable dataTable)
        {
            return Odbc.Update(dataTable);
        }
    }

    /// <summary>
    /// Gives the adapter the insert, update and delete commands of an ODBC command builder.
    /// </summary>
    internal class OleDbCommandBuilder
    {
        private readonly OdbcCommandBuilder builder;

        public OleDbCommandBuilder(OleDbDataAdapter adapter)
        {
            builder = new OdbcCommandBuilder(adapter.Odbc);
        }

        public string QuotePrefix
        {
            get { return builder.QuotePrefix; }
            set { builder.QuotePrefix = value; }
        }

        public string QuoteSuffix
        {
            get { return builder.QuoteSuffix; }
            set { builder.QuoteSuffix = value; }
        }
    }
}
