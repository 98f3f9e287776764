/*
 * An abstract base for a callable database item, made of input parameters and an output table,
 * that builds C# source fragments by string concatenation. Field declarations and row assignments
 * walk the output table's columns. Method parameters and command calls walk the input parameters.
 * Every identifier passes through WebService.FormatCode so that declared names and the names used
 * to refer to them match. Each fragment removes its final separator before it is returned.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.ComponentModel;
using FenraVio;
using System.Collections;

namespace Solution
{
	[Serializable]
	public abstract class Function : SecurityEntity
	{
		#region Data Members

		protected string name;
		protected string dataLayerName = "";
		protected string connectionString;
		
		/// <summary>
		/// Holds boxed Parameter structs that InputParameters converts to and from an array.
		/// </summary>
		protected ArrayList parameters;
		protected Table table;
		#endregion

		#region Constructors

		protected Function()
		{
		}

		#endregion

		#region Properties

		public string Name
		{
			get
			{
				return name;
			}
			set
			{
				this.name = value;
			}
		}

		[XmlIgnore]
		[Browsable(false)]
		public string FormattedName
		{
			get
			{
				return WebService.FormatCode(name);
			}
		}

		[XmlIgnore]
		[ReadOnly(true)]
		[Browsable(false)]
		public Parameter[] InputParameters
		{
			get
			{
				// Each read builds a new array of struct copies, so editing an element of the
				// result leaves the stored list unchanged.
				return (Parameter[])parameters.ToArray(typeof(Parameter));
			}
			set
			{
				parameters = new ArrayList(value);
			}
		}

		[ReadOnly(true)]
		[Browsable(false)]
		public Table OutputColumns
		{
			get
			{
				return table;
			}
			set
			{
				table = value;
			}
		}

		public string DataLayerName
		{
			get
			{
				return dataLayerName;
			}
			set
			{
				this.dataLayerName = value;
			}
		}

		[Browsable(false)]
		public string ConnectionString
		{
			get
			{
				return this.connectionString;
			}

			set
			{
				connectionString = value;
			}
		}
		#region Code Properties

		[XmlIgnore]
		[Browsable(false)]
		public string MemberVariablesCode
		{
			get
			{
				string memberVariablesCode = "";
				foreach(Column c in table.Columns)
				{
					memberVariablesCode += "\t\tpublic " + c.SystemType + " " + WebService.FormatCode(c.Name) + ";\r\n";
				}
				if(memberVariablesCode.Length > 0)
				{
					// Strips the last "\r\n". For a single int column Id, the result is
					// "\t\tpublic int " plus FormatCode("Id") plus ";", with no trailing newline.
					memberVariablesCode = memberVariablesCode.Remove(memberVariablesCode.Length - 2);
				}
				return memberVariablesCode;
			}
		}

		[XmlIgnore]
		[Browsable(false)]
		public string MemberAssignmentCode
		{
			get
			{
				string memberAssignmentCode = "";
				foreach(Column c in table.Columns)
				{
					// The raw column name is the DataRow key and the formatted name is the field;
					// the DBNull check skips the cast for null database values.
					memberAssignmentCode += "\t\tif(dataRow[\"" + c.Name + "\"]!=System.DBNull.Value)\r\n\t\t\t" + WebService.FormatCode(c.Name) + "=(" + c.SystemType + ")dataRow[\"" + c.Name + "\"];\r\n";
				}
				if(memberAssignmentCode.Length > 0)
				{
					memberAssignmentCode = memberAssignmentCode.Remove(memberAssignmentCode.Length - 2);
				}
				return memberAssignmentCode;
			}
		}

		[Browsable(false)]
		[XmlIgnore]
		public string MethodParameters
		{
			get
			{
				string methodParameters = "";
				foreach(Parameter p in parameters)
				{
					methodParameters += p.Type + " " + WebService.FormatCode(p.Name) + ",";
				}
				if(methodParameters.Length > 0)
				{
					// Drops the trailing comma, so with names FormatCode leaves unchanged "int
					// a,string b," becomes "int a,string b".
					methodParameters = methodParameters.Remove(methodParameters.Length - 1);
				}
				return methodParameters;
			}
		}

		[XmlIgnore]
		[Browsable(false)]
		public string CommandParameters
		{
			get
			{
				string commandParameters = "";
				foreach(Parameter p in parameters)
				{
					// Passes the argument under the formatted name that MethodParameters declares.
					commandParameters += "edc.AddParameter(@\"" + p.Name + "\", " + WebService.FormatCode(p.Name) + ");\r\n";
				}
				// Every entry ends in "\r\n", so any non-empty result is at least two characters
				// long and the final line break is removed.
				if(commandParameters.Length > 1)
				{
					commandParameters = commandParameters.Remove(commandParameters.Length - 2);
				}
				return commandParameters;
			}
		}
				#endregion

		#endregion
	}
}
