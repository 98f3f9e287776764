/*
 * Describes a named SQL statement as a Function whose security entity name and display text are
 * both its name; its parameter list starts empty.
 */
using System;
using System.Collections;
using System.ComponentModel;

namespace Solution
{
	/// <summary>
	/// Represents a query
	/// </summary>
	[Serializable]
	public class Query:Function
	{

		public override string SecurityEntityName
		{ get{ return name; } }
		
		string sqlStatement;

		public Query()
		{
			parameters=new ArrayList();
		}
		
		[Browsable(false)]
		public string SqlStatement
		{
			get { return sqlStatement; }
			set { sqlStatement=value; }
		}

		public override string ToString()
		{
			return name;
		}
		
	}
}
