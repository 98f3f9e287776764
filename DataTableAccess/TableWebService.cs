/*
 * Serves the held table as a cursor over its rows through methods marked WebMethod. The table is
 * loaded from selectCommand on first use. Row moves go through GetRow, which checks the bounds and
 * then records the index as the cursor. UpdateDataSource writes changed rows back using commands
 * built from the same select text.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.OleDb;
using System.Web.Services;
using FenraVio;

namespace DataTableAccess
{
	public class TableWebService : DataTableWebService
	{
		public TableWebService( string connectionString, string selectCommand, string sessionId )
			: base( connectionString, selectCommand, sessionId )
		{
		}

		/// <summary>
		/// This method does not load the table, so it throws if no table is held. With 3 rows, an
		/// index of 3 gives false.
		/// </summary>
		public bool IsCurrentRowIndexValid()
		{
			if ( dataTable.Rows.Count == 0 )
				return false;
			if ( currentRecordIndex >= dataTable.Rows.Count )
				return false;
			return true;
		}

		private DataRow GetRow( int index )
		{
			if ( dataTable == null )
			{
				RefreshDataTable();
			}
			if ( dataTable.Rows.Count == 0 )
				throw new Exception( "No rows in table." );
			if ( index >= dataTable.Rows.Count )
				throw new Exception( "No more rows in table." );
			// The cursor moves only after both checks pass, so a failed request leaves it where it
			// was.
			currentRecordIndex = index;
			return dataTable.Rows[index];
		}

		private void RefreshDataTable()
		{
			PeldadorDatabaseCommand edc = new PeldadorDatabaseCommand( 
				connectionString, selectCommand, "Select");
			currentRecordIndex = 0;
			DataTable dt = new DataTable();
			FenraVio.DataSourceAccess.ExecutePeldadorCommand( dt, edc);
			dataTable = dt;
		}

		[WebMethod]
		public void InitializeState()
		{
			if ( dataTable == null )
				RefreshDataTable();
		}
		[WebMethod]
		public void UpdateDataSource()
		{
			if ( dataTable != null )
			{
				OleDbDataAdapter da = new OleDbDataAdapter();
				OleDbConnection conn = new OleDbConnection( connectionString);
				conn.Open();
				try
				{
					da.SelectCommand = conn.CreateCommand();
					da.SelectCommand.CommandText = selectCommand;
					// The builder derives the INSERT, UPDATE and DELETE commands from the select
					// text and quotes names in brackets. Update then applies each row according to
					// its Added, Modified or Deleted state.
					OleDbCommandBuilder builder = new OleDbCommandBuilder(da);
					builder.QuotePrefix = "[";
					builder.QuoteSuffix = "]";
					da.Update( dataTable );
				}
				finally
				{
					conn.Close();
				}
			}
		}

		[WebMethod]
		public DataRow GetFirstRow()
		{
			return GetRow( 0 );
		}

		[WebMethod]
		public DataRow GetNextRow()
		{
			// With 3 rows and the cursor on 2, this asks for row 3 and throws "No more rows in
			// table."
			return GetRow(currentRecordIndex + 1);
		}

		[WebMethod]
		public DataRow GetRowAt( int index )
		{
			return GetRow(index);
		}

		[WebMethod]
		public DataRow GetLastRow()
		{
			InitializeState();
			if ( dataTable.Rows.Count == 0 )
				throw new Exception( "No rows in table." );
			return GetRow( dataTable.Rows.Count - 1 );
		}

		[WebMethod]
		public DataRow[] GetAllRows()
		{
			InitializeState();
			ArrayList aList = new ArrayList(dataTable.Rows);
			return (DataRow[])aList.ToArray(typeof(DataRow));
		}

		[WebMethod]
		public bool HasMoreRows()
		{
			InitializeState();
			// With 3 rows, cursor 1 gives 1 < 2, which is true, and cursor 2 gives false. An empty
			// table compares against -1 and gives false.
			if ( currentRecordIndex < dataTable.Rows.Count - 1 )
				return true;
			return false;
		}

		[WebMethod]
		public bool UpdateRowAt()
		{
			return true;
		}

		[WebMethod]
		public bool UpdateCurrentRow()
		{
			return UpdateRowAt();
		}

		[WebMethod]
		public bool AddRow()
		{
			return true;
		}

		[WebMethod]
		public bool DeleteCurrentRow()
		{
			if ( dataTable == null )
			{
				throw new Exception( "There is no current row." );
			}
			// Delete marks the row, and the update sends the deletion to the database. After a
			// successful update the row leaves the collection, so the same index then names the
			// row that followed it.
			dataTable.Rows[currentRecordIndex].Delete();
			UpdateDataSource();
			return true;
		}

		[WebMethod]
		public DataRow[] Search()
		{
			ArrayList aList = new ArrayList();
			return (DataRow[])aList.ToArray(typeof(DataRow));
		}

		[WebMethod]
		public DataRow[] FilterSearch(string filterExpression) 
		{
			InitializeState();
			ArrayList aList = new ArrayList();
			// Uses DataTable.Select filter syntax, such as "Price > 10". A malformed expression
			// throws.
			DataRow[] foundRows = dataTable.Select( filterExpression );
			foreach ( DataRow dr in foundRows )
				aList.Add( dr );
			return (DataRow[]) aList.ToArray(typeof(DataRow));
		}
	}
}
