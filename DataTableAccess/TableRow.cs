/*
 * Copies the "ID", "Product Name" and "Stock Quantity" columns of a DataRow into typed fields. A
 * DBNull cell leaves its field at 0 or null, and a value of another type makes the cast throw.
 * GetArray maps every row in order, so an empty table gives an empty array.
 */
using System;
using System.Data;

namespace DataTableAccess
{
	 public class TableRow
	{
		public double ID;
		
		public string ProductName;
		
		public double StockQuantity;
		

		public TableRow()
		{
		}
		
		public TableRow(DataRow dataRow)
		{
			if ( dataRow["ID"] != DBNull.Value )
				this.ID = (double)dataRow["ID"];
			if ( dataRow["Product Name"] != DBNull.Value )
				this.ProductName = (string)dataRow["Product Name"];
			if ( dataRow["Stock Quantity"] != DBNull.Value )
				this.StockQuantity = (double)dataRow["Stock Quantity"];
		}

		public static TableRow[] GetArray( DataTable dataTable )
		{
			TableRow[] all = new TableRow[dataTable.Rows.Count];
			for (int i = 0; i < dataTable.Rows.Count; i++)
			{
				all[i] = new TableRow(dataTable.Rows[i]);
			}
			return all;
		}
	}
}
