/*
 * Serializable description of one database command that travels between client and service. It
 * holds a connection string, the statement text, a type string that ExecutePeldadorCommand matches
 * ("StoredProcedure", "Modify", anything else selects) and named parameters kept in insertion
 * order. SelectCommand, QuotePrefix and QuoteSuffix are read only on the Modify path.
 */
using System;
using System.Collections;

namespace FenraVio
{
    [Serializable]
    public class PeldadorDatabaseCommand
    {
        public string SqlStatement
        {
            get { return sqlStatement; }
        }

        public string ConnectionString
        {
            get { return connectionString; }
        }

        public string CommandType
        {
            get { return commandType; }
        }

        public ArrayList Parameters
        {
            get { return parameters; }
        }

        public string SelectCommand
        {
            get { return selectCommand; }
            set { selectCommand = value; }
        }

        public string QuotePrefix
        {
            get { return quotePrefix; }
            set { quotePrefix = value; }
        }

        public string QuoteSuffix
        {
            get { return quoteSuffix; }
            set { quoteSuffix = value; }
        }

        /// <summary>
        /// Holds boxed Parameter structs in the order AddParameter was called; callers cast each
        /// item back to Parameter.
        /// </summary>
        private ArrayList parameters = new ArrayList();

        private string connectionString;
        private string sqlStatement;
        private string commandType;
        private string selectCommand;
        private string quotePrefix;
        private string quoteSuffix;

        public PeldadorDatabaseCommand(string connectionString, string sqlStatement, string commandType)
        {
            this.connectionString = connectionString;
            this.commandType = commandType;
            this.sqlStatement = sqlStatement;
        }

        public void AddParameter(string name, object value)
        {
            // Both fields are assigned before use, so the struct needs no constructor call.
            Parameter p;
            p.Name = name;
            p.Value = value;
            parameters.Add(p);
        }

        [Serializable]
        public struct Parameter
        {
            public string Name;
            public object Value;
        }
    }
}
