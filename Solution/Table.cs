using System;

namespace Solution
{
	/// <summary>
	/// Represents a Table in a database
	/// </summary>
	[Serializable]
	public class Table
	{
		private string solutionName;
		private string name;
		private Column[] columns;
		/// <summary>
		/// Backslash-escaped so the quotes survive inside generated C# string literals, for example
		/// \"Order Details\".
		/// </summary>
		private string openQuoteString="\\\"";
		private string closeQuoteString="\\\"";

		public string Name
		{
			get{ return name; }
			set{ name=value; }
		}
		public Column[] Columns
		{
			get{ return columns; }
			set{ columns=value; }
		}
		public string OpenQuoteString
		{
			get { return openQuoteString;  }
			set { openQuoteString=value; }
		}
		public string CloseQuoteString
		{
			get { return closeQuoteString;  }
			set { closeQuoteString=value; }
		}

		
		/// <summary>
		/// Private, so XmlSerializer skips it and the value is lost on XML round-trip.
		/// </summary>
		private string SolutionName
		{
			get{ return solutionName; }
			set{ solutionName=value; }
		}

		/// <summary>
		/// Constructs a new Table instance with no data. This is required by the serializer
		/// </summary>
		public Table()
		{
		}

		/// <summary>
		/// Constructs a new Table instance containing the information received as paramater
		/// </summary>
		/// <param name="name"></param>
		/// <param name="columns"></param>
		public Table(string name,Column[] columns,string solutionName)
		{
			this.name=name;
			this.columns=columns;
			this.solutionName=solutionName;
		}

		/// <summary>
		/// Gets a string containing the columns in this table
		/// </summary>
		public string ColumnNames
		{
			get
			{
				string result="";
				foreach(Column column in columns)
				{
					string colName=column.Name;
					// Only names containing a space get quoted; the trailing ", " is removed,
					// giving for example "Id, \"First Name\"".
					if(colName.Contains(" "))
						colName=openQuoteString+colName+closeQuoteString;
					result+=colName+", ";
				}

				if(result.Length>0)
					result=result.Remove(result.Length-2);

				return result;
			}
		}

		/// <summary>
		/// Gets the name of the table framed according to the quote string.
		/// </summary>
		public string QuotedName
		{
			get
			{
				return openQuoteString+name+closeQuoteString;
			}
		}

		/// <summary>
		/// Gets the code containing the adding parameters for this table
		/// </summary>
		public string ParametersCode
		{
			get
			{
				string result="";
				// Starts at 1, so the first column gets no parameter; every parameter value is set
				// to 0 whatever its type.
				for(int i=1;i<columns.Length;i++)
				{
					Column column=columns[i];

					result+="\t\todc.Parameters.Add(\""+column.Name+"\", "+column.OleDbType+").Value=0;\r\n";
				}
				return result;
			}		
		}
	}
}
