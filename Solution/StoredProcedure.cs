/*
 * Describes a stored procedure as a Function and renders its parameters and output table as
 * comma-separated method parameter text and as WSDL element and part fragments. Parameters live in
 * one ArrayList: Parameters returns a copy as an array, ParametersArrayList returns the live list,
 * and AddParameter keeps names unique. When a Database is given, the constructor copies its
 * connection string and name.
 */
using System;
using System.Collections;
using System.Xml.Serialization;
using System.ComponentModel;


namespace Solution
{
	/// <summary>
	/// Represents a StoredProcedure in a Database
	/// </summary>
	[Serializable]
	public class StoredProcedure : Function
	{
		private string webMethodDescription="";
		public string WebMethodDescription
		{
			get { return webMethodDescription; }
			set { webMethodDescription=value; }
		}
		public override string SecurityEntityName
		{ get{ return name; } }
		bool enabled;
		public bool Enabled
		{
			get { return enabled; }
			set { enabled = value; }
		}
		[ReadOnly(true)]
		public Parameter[] Parameters
		{
			// Each read builds a new array, so replacing slots in the returned array does not
			// change the list; assigning replaces the whole list.
			get{ return (Parameter[])parameters.ToArray(typeof(Parameter)); }
			set{ parameters=new ArrayList(value); }
		}

		[XmlIgnore]
		[Browsable(false)]
		public ArrayList ParametersArrayList
		{
			get{ return parameters; }
		}


		[XmlIgnore]
		[Browsable(false)]
		public Table Table
		{ 
			get{ return table; }
			set{ table=value; }
		}

		[Browsable(false)]
		[XmlIgnore]
		public string MethodParameters
		{
			get
			{
				string result="";
				foreach(Parameter parameter in parameters)
				{
					// Two parameters typed int and string give "int a,string b", where a and b are
					// FormatCode's output, once the trailing comma is removed. With no parameters
					// the result stays empty.
					result+=parameter.Type+" "+WebService.FormatCode(parameter.Name)+",";
				}
		
				if(result.Length>0)
					result=result.Remove(result.Length-1);
		
				return result;
			}
		}
		[XmlIgnore]
		[Browsable(false)]
		public string WsdlArgumentList
		{
			get
			{
				string result="";

				foreach(Parameter parameter in parameters)
				{
					result+="            <s:element minOccurs=\"0\" maxOccurs=\"1\" name=\""+WebService.FormatCode(parameter.Name)+"\" type=\"s:"+parameter.Type+"\"/>\r\n";
				}
	
				// Each element ends in \r\n, so removing the last two characters drops only the
				// final line break; an empty list stays empty.
				if(result.Length>1)
					result=result.Remove(result.Length-2);
		
				return result;
			}
		}

		[XmlIgnore]
		[Browsable(false)]
		public string WsdlOutputColumnList
		{
			get
			{
				string result="";
				// Reads the output table's columns, so Table must be set first; the constructor
				// leaves it null when no table is passed.
				foreach(Column column in table.Columns)
				{
					result+="          <s:element minOccurs=\"0\" maxOccurs=\"1\" name=\""+WebService.FormatCode(column.Name)+"\" type=\"s:"+column.SystemType+"\"/>\r\n";
				}
	
				if(result.Length>1)
					result=result.Remove(result.Length-2);
		
				return result;
			}
		}

		[XmlIgnore]
		[Browsable(false)]
		public string WsdlPartArguments
		{
			get
			{
				string result="";
				foreach(Parameter parameter in parameters)
				{
					result+="    <wsdl:part name=\""+WebService.FormatCode(parameter.Name)+"\" type=\"s:"+parameter.Type+"\"/>\r\n";
				}
	
				if(result.Length>1)
					result=result.Remove(result.Length-2);
		
				return result;
			}
		}

		public StoredProcedure():this("",null,null)
		{
		}

		public StoredProcedure(string name):this(name,null,null)
		{
		}
		public StoredProcedure(string name,Table outputColumns,Database database)
		{
			// Without a database, the connection string and data-layer name are not assigned here.
			if(database!=null)
			{
				this.connectionString=database.ConnectionString;
				this.dataLayerName=database.Name;
			}
			this.name=name;
			this.table=outputColumns;
			parameters=new ArrayList();
		}

		public void AddParameter(Parameter parameter)
		{
			// A parameter whose name matches one already held is ignored, so the first one is
			// kept.
			foreach(Parameter otherParameter in parameters)
			{
				if(otherParameter.Name==parameter.Name)
					return;
			}
			parameters.Add(parameter);
		}

		public void RemoveParameter(Parameter parameter)
		{
			parameters.Remove(parameter);
		}
		public override string ToString()
		{
			// Falls back to the base text only when name is null; the parameterless constructor
			// sets it to an empty string.
			if(name!=null)
				return name;
			return base.ToString ();
		}
	}
}
