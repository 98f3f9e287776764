/*
 * Holds a State object that carries a DataTable and a record cursor. The dataTable and
 * currentRecordIndex properties expose that State, and all other methods, including those of
 * subclasses, go through them. The constructor stores the connection string, select command and
 * session id for later use. The methods then rework the held table: they turn every value into a
 * string, add matching columns to a database table through OLE DB, or save and load the table as a
 * binary file. Each time the table is replaced, the cursor goes back to 0.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.Text.RegularExpressions;
using System.Runtime.Serialization.Formatters.Binary;

namespace DataTableAccess
{
    public class DataTableWebService
    {
        /// <summary>
        /// When state is null this returns null and ignores assignments. The constructor always
        /// creates a State, so this only happens if a subclass clears it.
        /// </summary>
        public DataTable dataTable
        {
            get {
                if ( state != null )
                    return state.DataTable;
                return null;
            }
            set {
                if ( state != null )
                    state.DataTable = value;
            }
        }

        public int currentRecordIndex
        {
            get {
                if ( state != null )
                    return state.CurrentRecordIndex;
                return 0;
            }
            set {
                if ( state != null )
                    state.CurrentRecordIndex = value;
            }
        }

        protected string serviceName = "";
        protected State state = null;
        protected string connectionString = "";
		protected string selectCommand = "";
		protected string sessionId = "";

		public DataTableWebService( string connectionString, string selectCommand, string sessionId )
		{
			this.connectionString = connectionString;
			this.selectCommand = selectCommand;
			this.sessionId = sessionId;
			// At this point state is always null, so every instance starts with its own State,
			// holding no table and an index of 0.
			if ( state == null )
				state = new State();
		}

        /// <summary>
        /// Replaces the held table with a copy that keeps every column name but makes each column a
        /// string column. Each value becomes its ToString text in the current culture, so a DBNull
        /// cell becomes an empty string. Throws NullReferenceException if no table is loaded.
        /// </summary>
        public void ConvertAllDataToStrings()
        {
            DataTable convertedData = new DataTable();
            foreach ( DataColumn dc in dataTable.Columns )
                convertedData.Columns.Add( dc.ColumnName, typeof(string) );
            foreach ( DataRow dataRow in dataTable.Rows )
            {
                DataRow row = convertedData.NewRow();
                foreach ( DataColumn dc in dataTable.Columns )
                    row[dc.ColumnName] = dataRow[dc.ColumnName].ToString();
                convertedData.Rows.Add( row );
            }
            dataTable = convertedData;
            currentRecordIndex = 0;
        }

        public void AddDataTableColumns( string tableName, string dataTableType, string nativeType )
        {
            // The names are quoted, each part of "schema.table" on its own. A type cannot be quoted,
            // so it must be a type name with an optional size, such as "VARCHAR(20)" or "DECIMAL(10, 2)".
            if ( !Regex.IsMatch( nativeType, @"^\w+( \w+)*( ?\( ?\w+ ?(, ?\w+ ?)?\))?$" ) )
                throw new ArgumentException( "Not a column type: " + nativeType );
            OleDbConnection conn = new OleDbConnection( this.connectionString );
            conn.Open();
            try
            {
                // A dataTableType of "*" adds every column. Any other value is compared with the
                // short CLR type name, so "String" or "Double" match but "System.String" does not.
                foreach ( DataColumn dc in dataTable.Columns )
                    if ( dataTableType == "*" || dc.DataType.Name == dataTableType )
                    {
                        // For tableName "dbo.Items", column "Qty" and nativeType "INT", the text
                        // is ALTER TABLE [dbo].[Items] ADD COLUMN [Qty] INT. A "]" inside a name
                        // is doubled so it stays inside the brackets. A failing command stops the
                        // loop, and the columns added before it remain.
                        OleDbCommand command = 
                            new OleDbCommand( "ALTER TABLE [" + tableName.Replace( "]", "]]" ).Replace( ".", "].[" ) + "] ADD COLUMN [" + dc.ColumnName.Replace( "]", "]]" ) + "] " + nativeType, conn );
                        command.CommandType = CommandType.Text;
                        command.ExecuteNonQuery();
                    }
            }
            finally
            {
                conn.Close();
            }
        }

        /// <summary>
        /// Writes the table with BinaryFormatter straight to the writer's underlying stream,
        /// creating or overwriting the file. Closing the writer in finally closes the file.
        /// </summary>
        public void SerializeDataTable( string filePath )
        {
            StreamWriter writer = new StreamWriter( filePath );
            try
            {
                BinaryFormatter serializer = new BinaryFormatter();
                serializer.Serialize( writer.BaseStream, dataTable );
            }
            finally
            {
                writer.Close();
            }
        }

        /// <summary>
        /// Resolves types through the assigned binder. If the stream holds something other than a
        /// DataTable, the cast throws before any assignment, so the held table and cursor stay
        /// unchanged.
        /// </summary>
        public void DeserializeDataTable( string filePath )
        {
            StreamReader reader = new StreamReader( filePath );
            try
            {
                BinaryFormatter deserializer = new BinaryFormatter();
                deserializer.Binder = new FenraVio.PeldadorSerializationBinder();
                dataTable = (DataTable)deserializer.Deserialize( reader.BaseStream );
                currentRecordIndex = 0;
            }
            finally
            {
                reader.Close();
            }
        }

        public class State
        {
            public DataTable DataTable
            {
                get { return dataTable; }
                set { dataTable = value; }
            }

            public int CurrentRecordIndex
            {
                get { return currentRecordIndex; }
                set { currentRecordIndex = value; }
            }

            private DataTable dataTable = null;
            private int currentRecordIndex = 0;
        }
    }
}
