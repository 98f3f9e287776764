/*
 * Reads table, column and stored-procedure metadata from an OLE DB data source and converts
 * between provider type names, OleDbType values and .NET types. GetTables walks the Tables schema
 * rowset and calls GetColumns for each table it finds. GetColumns opens its own connection while
 * the outer one is still open, and turns each column's OleDbType into a .NET type name through
 * GetSystemType. Stored procedures are either scanned from the Procedures rowset or appended one
 * at a time to an array kept on the instance. The quote strings are not stored here; they are read
 * from the first table and written to every table.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Collections;
using System.Xml.Serialization;


namespace Solution
{
	/// <summary>
	/// Represents a database 
	/// </summary>
	[Serializable]
	public class Database
	{
		/// <summary>
		/// Holds whatever was last assigned. GetTables returns a fresh array and does not store it
		/// here, so a caller must assign its result before OpenQuoteString and CloseQuoteString can
		/// see the tables.
		/// </summary>
		public Table[] Tables
		{
			get { return tables; }
			set { tables = value; }
		}
		public StoredProcedure[] StoredProcedures
		{
			get { return storedProcedures; }
			set { storedProcedures = value; }
		}
		private const string TABLE_NAME_ROW="TABLE_NAME";
		private const string SCHEMA_NAME_ROW="TABLE_SCHEMA";
		private const string SCHEMA_TABLE_COLUMN_NAME="TABLE";
		/// <summary>
		/// A backslash followed by a double quote, the same text Table uses for its own quote
		/// defaults; it is returned when there is no table to read from.
		/// </summary>
		public const string DEFAULT_QUOTE_STRING = "\\\"";

		string connectionString;
		string name;
		Table[] tables;
		/// <summary>
		/// Starts as an empty array so AddStoredProcedure and GetStoredProcedure can run before
		/// anything is assigned.
		/// </summary>
		StoredProcedure[] storedProcedures=new StoredProcedure[0];
		public string Name
		{
			get { return name; }
			set { name=value; }
		}
		public string ConnectionString
		{
			get { return connectionString; }
			set { connectionString=value; }
		}
		public string OpenQuoteString
		{
			// Only the first table is read. The setter writes every table, so the tables agree
			// unless one was changed directly. With a null or empty array the default is returned.
			get { if(tables!=null && tables.Length>0)
					return tables[0].OpenQuoteString;
				else
					return DEFAULT_QUOTE_STRING;
			}
			// With tables null the value is dropped, so setting quotes before Tables is filled has
			// no lasting effect.
			set { if(tables!=null)
					foreach(Table table in tables)
					{
						table.OpenQuoteString=value;
					}
			}
		}
		/// <summary>
		/// Mirrors OpenQuoteString: it reads the first table, writes every table, and gives the
		/// default when there are none.
		/// </summary>
		public string CloseQuoteString
		{
			get { if(tables!=null && tables.Length>0)
					return tables[0].CloseQuoteString;
				else
					return DEFAULT_QUOTE_STRING;
			}
			set { if(tables!=null)
					foreach(Table table in tables)
					{
						table.CloseQuoteString=value;
					}
			}
		}

		public Database()
		{
		}
		/// <summary>
		/// Leaves the connection string empty, so ConnectionString must be set before GetTables or
		/// GetStoredProcedures can open a connection.
		/// </summary>
		public Database(string name):this(name,"")
		{
		}
		/// <summary>
		/// Constructs a new Database instance with the submitted name and connection string
		/// </summary>
		/// <param name="name"></param>
		/// <param name="connectionString"></param>
		public Database(string name,string connectionString)
		{
			this.name=name;
			this.connectionString=connectionString;
		}

		/// <summary>
		/// Scans the database and returns an array of Tables
		/// </summary>
		/// <returns></returns>
		public Table[] GetTables()
		{
			ArrayList tableList=new ArrayList();
			OleDbConnection connection=new OleDbConnection(connectionString);
			// The connection is opened before the try, so if Open fails there is nothing to close.
			connection.Open();

			try
			{
				// The four restrictions are catalog, schema, table name and table type. Only the
				// type is fixed, to TABLE, which leaves out views and system tables.
				DataTable tablesDataTable=connection.GetOleDbSchemaTable(OleDbSchemaGuid.Tables,
					new object[]{ null,null,null, SCHEMA_TABLE_COLUMN_NAME});

				foreach(DataRow row in tablesDataTable.Rows)
				{
					string nameWithPrefix;
					// Providers with no schemas give DBNull here rather than a string, and then
					// the name stays bare. For schema dbo and table Orders the name is dbo.Orders;
					// with no schema it is just Orders.
					if(row[SCHEMA_NAME_ROW] is string)
					{
						nameWithPrefix=row[SCHEMA_NAME_ROW]+"."+row[TABLE_NAME_ROW];
					}
					else
					{
						nameWithPrefix=row[TABLE_NAME_ROW].ToString();
					}

					// The "as" cast turns a DBNull schema into null, which leaves the schema
					// restriction open in GetColumns. Each table also opens a second connection
					// while this one is still open.
					tableList.Add(new Table(nameWithPrefix,GetColumns(row[SCHEMA_NAME_ROW] as string,row[TABLE_NAME_ROW].ToString()),this.name));
				}
			}
			finally
			{
				connection.Close();
			}

			return( (Table[])tableList.ToArray( typeof(Table)));
		}

		/// <summary>
		/// Gets the stored procedures of this database
		/// </summary>
		/// <returns></returns>
		public StoredProcedure[] GetStoredProcedures()
		{
			ArrayList storedProcedureList=new ArrayList();
			OleDbConnection connection=new OleDbConnection(this.connectionString);
			connection.Open();

			try
			{
				// Passing no restrictions lists every procedure the provider reports.
				DataTable procedures=connection.GetOleDbSchemaTable(OleDbSchemaGuid.Procedures,null);

				foreach(DataRow procedure in procedures.Rows)
				{
					// Column 2 of the Procedures rowset is PROCEDURE_NAME. Each procedure is
					// created with no output table and no parameters, and takes this database's
					// connection string and name.
					storedProcedureList.Add(new StoredProcedure(procedure[2].ToString(),null,this));
				}
			}
			finally
			{
				connection.Close();
			}

			return (StoredProcedure[])(storedProcedureList.ToArray( typeof(StoredProcedure)));

		}


		/// <summary>
		/// Gets the System type given a string containing the name of a Type in .NET Framework
		/// </summary>
		/// <param name="systemTypeName">The name of the System type (without its namespace)</param>
		public static Type GetFriendlyType(string systemTypeName)
		{
			// For example, Int32 becomes System.Int32 and is resolved. After that, only five type
			// names map to themselves, and any other resolved type, such as DateTime, maps to
			// String.
			string systemType="System."+systemTypeName;
			Type type=Type.GetType(systemType);
			Type returnType=null; 
			switch(type.Name)
			{
				case "Int32":
					returnType=typeof(System.Int32);
					break;
				case "Boolean":
					returnType=typeof(System.Boolean);
					break;
				case "Int16":
					returnType=typeof(System.Int16);
					break;
				case "Single":
					returnType=typeof(System.Single);
					break;
				case "Int64":
					returnType=typeof(System.Int64);
					break;
				default:
					returnType=typeof(System.String);
					break;
			}
			return returnType;
		}

		/// <summary>
		/// Gets the System type given a friendly type name
		/// </summary>
		/// <param name="friendlyTypeName"></param>
		/// <returns></returns>
		public static Type GetSystemType(string friendlyTypeName)
		{
			string type="System.";
			switch(friendlyTypeName)
			{
				case "int":
					type+="Int32";
					break;
				case "bool":
					type+="Boolean";
					break;
				case "short":
					type+="Int16";
					break;
				case "float":
					type+="Single";
					break;
				case "long":
					type+="Int64";
					break;
				default:
					// The first letter is upper-cased and the rest appended, so decimal gives
					// System.Decimal and DateTime stays System.DateTime. Type.GetType returns null
					// when no such type exists.
					type+=friendlyTypeName.Remove(1).ToUpper()+friendlyTypeName.Substring(1);
					break;
			}
			return Type.GetType(type);
		}

		/// <summary>
		/// Maps provider type names, as returned by GetDataTypeName, to OleDbType; any unlisted name
		/// throws.
		/// </summary>
		private OleDbType GetOleDbType(string dataType)
		{			
			switch(dataType)
			{
				case "DBTYPE_UI1":
					return OleDbType.UnsignedTinyInt;
				case "DBTYPE_BOOL":
					return OleDbType.Boolean;
				case "DBTYPE_CY":
					return OleDbType.Currency;
				case "DBTYPE_DATE":
					return OleDbType.Date;
				case "DBTYPE_DBDATE":
					return OleDbType.DBDate;
				case "DBTYPE_DBTIMESTAMP":
					return OleDbType.DBTimeStamp;
				case "DBTYPE_DECIMAL":
					return OleDbType.Decimal;
				case "DBTYPE_R8":
					return OleDbType.Double;
				case "DBTYPE_GUID":
					return OleDbType.Guid;
				case "DBTYPE_I2":
					return OleDbType.SmallInt;
				case "DBTYPE_I4":
					return OleDbType.Integer;
				case "DBTYPE_I8":
					return OleDbType.BigInt;
				case "DBTYPE_VARIANT":
					return OleDbType.Variant;
				case "DBTYPE_I1":
					return OleDbType.TinyInt;
				case "DBTYPE_R4":
					return OleDbType.Single;
				case "DBTYPE_DBTIME":
					return OleDbType.DBTime;
				case "DBTYPE_UI2":
					return OleDbType.UnsignedSmallInt;
				case "DBTYPE_UI4":
					return OleDbType.UnsignedInt;
				case "DBTYPE_UI8":
					return OleDbType.UnsignedBigInt;
				case "DBTYPE_STR":
					return OleDbType.Char;
				case "DBTYPE_WSTR":
					return OleDbType.WChar;
				case "DBTYPE_WVARCHAR":
					return OleDbType.VarWChar;
				case "DBTYPE_WLONGVARCHAR":
					return OleDbType.BSTR;
				default:
					throw new Exception("unknown type "+dataType);
			}
		}

		
		/// <summary>
		/// Gets the OleDbType of the System Type received as parameter
		/// </summary>
		/// <param name="type"></param>
		/// <returns></returns>
		public static OleDbType GetOleDbType(Type type)
		{
			// Type.GetTypeCode gives Empty for null and the underlying code for an enum, so an
			// enum maps like its base integer type.
			TypeCode typeCode=Type.GetTypeCode(type);
			switch(typeCode)
			{
				case TypeCode.Byte:
					return OleDbType.UnsignedTinyInt;
				case TypeCode.Boolean:
					return OleDbType.Boolean;
				case TypeCode.Char:
					return OleDbType.Char;
				case TypeCode.DateTime:
					return OleDbType.Date;
				case TypeCode.DBNull:
					return OleDbType.Empty;
				case TypeCode.Decimal:
					return OleDbType.Decimal;
				case TypeCode.Double:
					return OleDbType.Double;
				case TypeCode.Empty:
					return OleDbType.Empty;
				case TypeCode.Int16:
					return OleDbType.SmallInt;
				case TypeCode.Int32:
					return OleDbType.Integer;
				case TypeCode.Int64:
					return OleDbType.BigInt;
				case TypeCode.SByte:
					return OleDbType.TinyInt;
				case TypeCode.String:
					// String maps to VarChar while Char maps to Char, so a single character and a
					// text value get different provider types.
					return OleDbType.VarChar;
				case TypeCode.Single:
					return OleDbType.Single;
				case TypeCode.UInt64:
					return OleDbType.UnsignedBigInt;
				case TypeCode.UInt32:
					return OleDbType.UnsignedInt;
				case TypeCode.UInt16:
					return OleDbType.UnsignedSmallInt;
				case TypeCode.Object:
					return OleDbType.Variant;
				default:
					// Every TypeCode member has a case above, so only a value outside the enum
					// reaches IUnknown.
					return OleDbType.IUnknown;
			}
		}
		
		/// <summary>
		/// Gets the SystemType of the OleDbType received as parameter
		/// </summary>
		/// <param name="oleDbType"></param>
		/// <returns></returns>
		public Type GetSystemType(OleDbType oleDbType)
		{
			// Uses no instance state. Types without a case, such as Empty, Error, IDispatch or
			// IUnknown, throw; when that happens inside GetColumns it aborts the whole GetTables
			// scan.
			switch(oleDbType)
			{
				case OleDbType.BigInt:
					return(typeof (Int64));
				case OleDbType.Binary:
					return typeof(System.Byte[]);
				case OleDbType.Boolean:
					return typeof(Boolean);
				case OleDbType.BSTR:
					return typeof(String);
				case OleDbType.Char:
					return typeof(String);
				case OleDbType.Currency:
					return typeof(Decimal);
				case OleDbType.Date:
					return typeof(DateTime);
				case OleDbType.DBDate:
					return typeof(DateTime);
				case OleDbType.DBTime:
					// DBTime maps to TimeSpan, the one time type here that does not become
					// DateTime.
					return typeof(TimeSpan);
				case OleDbType.DBTimeStamp:
					return typeof(DateTime);
				case OleDbType.Decimal:
					return typeof(Decimal);
				case OleDbType.Double:
					return typeof(Double);
				case OleDbType.Filetime:
					return typeof(DateTime);
				case OleDbType.Guid:
					return typeof(System.Guid);
				case OleDbType.Integer:
					return typeof(Int32);
				case OleDbType.LongVarBinary:
					return typeof(System.Byte[]);
				case OleDbType.LongVarChar:
					return typeof(String);
				case OleDbType.LongVarWChar:
					return typeof(String);
				case OleDbType.Numeric:
					return typeof(Decimal);
				case OleDbType.PropVariant:
					return typeof(Object);
				case OleDbType.Single:
					return typeof(Single);
				case OleDbType.SmallInt:
					return typeof(Int16);
				case OleDbType.TinyInt:
					return typeof(sbyte);
				case OleDbType.UnsignedBigInt:
					return typeof(UInt64);
				case OleDbType.UnsignedInt:
					return typeof(UInt32);
				case OleDbType.UnsignedSmallInt:
					return typeof(UInt16);
				case OleDbType.UnsignedTinyInt:
					return typeof(System.Byte);
				case OleDbType.VarBinary:
					return typeof(System.Byte[]);
				case OleDbType.VarChar:
					return typeof(String);
				case OleDbType.Variant:
					return typeof(Object);
				case OleDbType.VarNumeric:
					return typeof(Decimal);
				case OleDbType.VarWChar:
					return typeof(String);
				case OleDbType.WChar:
					return typeof(String);
				default:
					throw new Exception("Unknown type "+oleDbType);
			
			}
		}

		/// <summary>
		/// Returns the columns of the specified table in this database
		/// </summary>
		/// <param name="schema">The table's schema, or null where the provider has none</param>
		/// <param name="table"></param>
		/// <returns></returns>
		Column[] GetColumns(string schema,string table)
		{
			// Opens its own connection, independent of any connection the caller holds.
			OleDbConnection connection=new OleDbConnection(connectionString);
			connection.Open();
			ArrayList columns=new ArrayList();
			try
			{
				// The second and third restrictions are TABLE_SCHEMA and TABLE_NAME.
				DataTable columnsTable=connection.GetOleDbSchemaTable(OleDbSchemaGuid.Columns,new object[]{null,schema,table,null});

				foreach(DataRow row in columnsTable.Rows)
				{
					string columnName=(string)row["COLUMN_NAME"];
		
					// DATA_TYPE holds the numeric OLE DB type code, and OleDbType uses the same
					// values, so the cast names the type directly; for example, 3 gives Integer.
					OleDbType oleDbType=(OleDbType)(row["DATA_TYPE"]);

					string systemTypeName=GetSystemType(oleDbType).Name;
				      

					// A column typed Integer is stored with its .NET name Int32 and the text
					// OleDbType.Integer.
					columns.Add(new Column(columnName,systemTypeName,"OleDbType."+oleDbType.ToString()));
				}
			}
			finally
			{	
				connection.Close();
			}
			return (Column[])(columns.ToArray( typeof(Column)));
		}

		/// <summary>
		/// Gets the columns of a given table or query
		/// </summary>
		/// <param name="table"></param>
		/// <returns></returns>
		Column[] SqlGetColumns(string table)
		{
			ArrayList columns=new ArrayList();
			OleDbConnection connection=new OleDbConnection(connectionString);
			connection.Open();

			try
			{
				// Column details come from the reader of an executed SELECT rather than from the
				// Columns rowset that GetColumns uses.
				string cmdString="SELECT * FROM "+table;
				OleDbCommand command=new OleDbCommand(cmdString,connection);
				OleDbDataReader reader=command.ExecuteReader();
				DataTable schemaTable=reader.GetSchemaTable();
				for(int i=0;i<schemaTable.Rows.Count;i++)
				{
					DataRow row=schemaTable.Rows[i];
					// Schema row i describes field i, and its first item is the column name.
					// GetDataTypeName gives a DBTYPE_ name, which the private GetOleDbType maps,
					// throwing on any name it does not list.
					columns.Add(new Column((string)row.ItemArray[0],reader.GetFieldType(i).Name,"OleDbType."+GetOleDbType(reader.GetDataTypeName(i)).ToString()));
				}
				

			}
			finally
			{
				connection.Close();
			}
			return (Column[])(columns.ToArray( typeof(Column)));
		}

		/// <summary>
		/// Appends the stored procedure to this database's list.
		/// </summary>
		public void AddStoredProcedure(StoredProcedure storedProcedure)
		{
			// Each call grows and copies the array by one slot. Names are not checked, so a
			// duplicate name is kept and GetStoredProcedure finds only the earlier entry.
			Array.Resize(ref storedProcedures,storedProcedures.Length+1);
			storedProcedures[storedProcedures.Length-1]=storedProcedure;
		}

		public StoredProcedure GetStoredProcedure(string name)
		{
			// Linear scan with case-sensitive string equality. The first match wins, and null
			// means no match.
			foreach(StoredProcedure storedProcedure in storedProcedures)
			{
				if(storedProcedure.Name==name)
					return storedProcedure;
			}
			return null;
		}
	}
}
