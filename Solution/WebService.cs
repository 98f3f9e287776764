/*
 * Holds one generated service: a table, or a group of stored procedures or queries, plus the
 * settings the code generator needs to emit C#, SQL, WSDL fragments and links for it. Most code
 * properties walk the table's columns or the parameter list, append one fragment per item with a
 * fixed separator, then trim the last separator, so empty input yields an empty string. The
 * column-based ones need DatabaseTable set and the parameter-based ones need Parameters set, or
 * they throw. The stored-procedure and query arrays start empty and are replaced wholesale on each
 * add or remove. Quoting, connection string and data layer name are copied from a DataLayer at
 * construction and later overwritten by DataLayer's setters.
 */
using System;
using System.Collections.Generic;
using FenraVio;
using System.Xml.Serialization;
using System.Collections;
using System.ComponentModel;

namespace Solution
{
    /// <summary>
    /// One published service: a table, or a group of stored procedures or queries. Also produces
    /// code, SQL and links used to generate it.
    /// </summary>
    [Serializable]
    public class WebService : SecurityEntity
    {
        #region Data Members
        
        /// <summary>
        /// Used as the path segment after the host in WsdlLink and TableLink, so it must match the
        /// published virtual directory.
        /// </summary>
        private string dataLayerName = "";
        private string connectionString = "";
        private string name = "";
        private string methodName = "";
        /// <summary>
        /// Kept unescaped; the quote doubling happens only when SqlStatement is read.
        /// </summary>
        private string sqlStatement = "";
        /// <summary>
        /// Default quote is the escaped sequence \" so it can be placed inside generated C# string
        /// literals.
        /// </summary>
        private string openQuoteString = "\\\"";
        private string closeQuoteString = "\\\"";

        private Solution solution;
        private Table table;
        /// <summary>
        /// Items are cast to Parameter by the foreach loops below, so an element of any other type
        /// throws InvalidCastException when code is generated.
        /// </summary>
        private ArrayList parameters;
        /// <summary>
        /// An unset enum field holds its first member, so a new or deserialized service counts as
        /// Table until WebServiceType is assigned.
        /// </summary>
        private Types type;

        /// <summary>
        /// Grown one slot per AddStoredProcedure and rebuilt by RemoveStoredProcedure; queries
        /// below is handled the same way.
        /// </summary>
        private StoredProcedure[] storedProcedures;
        private Query[] queries;

        #endregion

        #region Constructors

        public WebService()
        {
            // The parameterless constructor leaves parameters null, so MethodParameters and
            // CommandParameters throw until Parameters is set.
            storedProcedures = new StoredProcedure[0];
            queries = new Query[0];
        }

        public WebService(string name, Table table, Solution solution)
            : this()
        {
            DataLayer dataLayer = null;
            // Only a DataLayer supplies quoting and connection data; any other Solution leaves
            // dataLayer null and the lines below throw.
            if (solution is DataLayer)
            {
                dataLayer = (DataLayer)solution;
            }
            this.name = name;
            this.table = table;
            // DataLayer's getters read the first existing service or fall back to the escaped
            // double quote, so a new service inherits its siblings' quoting.
            openQuoteString = dataLayer.OpenQuoteString;
            closeQuoteString = dataLayer.CloseQuoteString;
            dataLayerName = dataLayer.Name;
            // Read from the Database rather than dataLayer.ConnectionString, which returns an
            // empty string while the layer has no services yet.
            connectionString = dataLayer.Database.ConnectionString;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Not serialized, so after XML deserialization both quote strings return to their field
        /// defaults until DataLayer's setter writes them again.
        /// </summary>
        [XmlIgnore]
        [Browsable(false)]
        public string OpenQuoteString
        {
            get
            {
                return openQuoteString;
            }

            set
            {
                openQuoteString = value;
            }
        }

        [XmlIgnore]
        [Browsable(false)]
        public string CloseQuoteString
        {
            get
            {
                return closeQuoteString;
            }

            set
            {
                closeQuoteString = value;
            }
        }

        #region SecurityEntity Properties

        /// <summary>
        /// Gives the raw name, not FormattedName.
        /// </summary>
        public override string SecurityEntityName
        {
            get
            {
                return name;
            }
        }
        #endregion

        [Browsable(false)]
        public StoredProcedure[] StoredProcedures
        {
            get
            {
                return storedProcedures;
            }

            set
            {
                storedProcedures = value;
            }
        }

        [Browsable(false)]
        public Query[] Queries
        {
            get
            {
                return queries;
            }

            set
            {
                queries = value;
            }
        }

        public Types WebServiceType
        {
            get
            {
                return type;
            }

            set
            {
                type = value;
            }
        }

        [XmlIgnore]
        [Browsable(false)]
        public string WebServiceTypeName
        {
            get
            {
                // Sql and any other type fall through to "Queries"; StoredProcedure gives the
                // plural "StoredProcedures".
                if (type == Types.Table)
                {
                    return "Table";
                }
                else if (type == Types.StoredProcedure)
                {
                    return "StoredProcedures";
                }
                else
                {
                    return "Queries";
                }
            }
        }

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
                return FormatCode(name);
            }
        }

        /// <summary>
        /// Serialized with the service; every column-based code property and SelectCommand
        /// dereference it.
        /// </summary>
        [Browsable(false)]
        public Table DatabaseTable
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
                return connectionString;
            }

            set
            {
                connectionString = value;
            }
        }


        [XmlIgnore]
        [Browsable(false)]
        public string MethodName
        {
            get
            {
                return methodName;
            }
        }

        #region Code Properties

        /// <summary>
        /// Indents with one tab where the Function version uses two. Each line is "\tpublic
        /// &lt;SystemType&gt; &lt;FormatCode(name)&gt;;" plus CR LF, and the last CR LF (2 chars)
        /// is removed.
        /// </summary>
        [Browsable(false)]
        [XmlIgnore]
        public string MemberVariablesCode
        {
            get
            {
                string memberVariablesCode = "";
                foreach (Column c in table.Columns)
                {
                    memberVariablesCode += "\tpublic " + c.SystemType + " " + FormatCode(c.Name) + ";\r\n";
                }
                if (memberVariablesCode.Length > 0)
                {
                    memberVariablesCode = memberVariablesCode.Remove(memberVariablesCode.Length - 2);
                }
                return memberVariablesCode;
            }
        }

        [Browsable(false)]
        [XmlIgnore]
        public string MemberAssignmentCode
        {
            // Indexes the row by raw column name, while the field it assigns uses the formatted
            // name, so both spellings appear in the output.
            get
            {
                String memberAssignmentCode = "";
                foreach (Column c in table.Columns)
                {
                    memberAssignmentCode += "\t\tif(dataRow[\"" + c.Name + "\"]!=System.DBNull.Value)\r\n\t\t\t" + FormatCode(c.Name) + "=(" + c.SystemType + ")dataRow[\"" + c.Name + "\"];\r\n";
                }
                if (memberAssignmentCode.Length > 0)
                {
                    memberAssignmentCode = memberAssignmentCode.Remove(memberAssignmentCode.Length - 2);
                }
                return memberAssignmentCode;
            }
        }

        [Browsable(false)]
        [XmlIgnore]
        public string MemberIntegerAssignmentCode
        {
            get
            {
                String memberAssignmentCode = "";
                // Reads by position, so the generated code depends on the query returning columns
                // in exactly the table's column order.
                for (int i = 0; i < table.Columns.Length; ++i)
                {
                    Column c = table.Columns[i];
                    // With no DBNull test, a null cell is cast directly to the column's type in
                    // the generated code. For columns A then B the lines read dataRow[0] then
                    // dataRow[1].
                    memberAssignmentCode += "\t\t" + FormatCode(c.Name) + "=(" + c.SystemType + ")dataRow[" + i + "];\r\n";
                }
                if (memberAssignmentCode.Length > 0)
                {
                    memberAssignmentCode = memberAssignmentCode.Remove(memberAssignmentCode.Length - 2);
                }
                return memberAssignmentCode;
            }
        }

        /// <summary>
        /// Delegates to Template.FormatCode so names used as identifiers match across all generated
        /// snippets.
        /// </summary>
        public static string FormatCode(string unformattedCode)
        {
            // Static so Function and other callers can share it; every identifier-producing
            // property here routes names through it.
            return Template.FormatCode(unformattedCode);
        }

        [Browsable(false)]
        [XmlIgnore]
        public string MethodParameters
        {
            get
            {
                string methodParameters = "";
                foreach (Parameter p in parameters)
                {
                    // Unlike the Function version, names are not formatted here.
                    methodParameters += p.Type + " " + p.Name + ",";
                }
                if (methodParameters.Length > 0)
                {
                    methodParameters = methodParameters.Remove(methodParameters.Length - 1);
                }
                return methodParameters;
            }
        }

        [XmlIgnore]
        [Browsable(false)]
        public string ModifyArgumentsCode
        {
            get
            {
                string arguments = "";
                foreach (Column column in table.Columns)
                {
                    // Declares one typed argument per column in table order; ModifyVariablesCode
                    // lists the same formatted names in the same order, so the two can serve as a
                    // signature and its call.
                    arguments += column.SystemType + " " + FormatCode(column.Name) + ",";
                }
                if (arguments.Length > 0)
                {
                    arguments = arguments.Remove(arguments.Length - 1);
                }
                return arguments;
            }
        }

        [XmlIgnore]
        [Browsable(false)]
        public string SearchArgumentsCode
        {
            get
            {
                string arguments = "";
                foreach (Column column in table.Columns)
                {
                    // Every search argument is a string regardless of column type; comparison is
                    // done on ToString below.
                    arguments += "string " + FormatCode(column.Name) + ",";
                }
                if (arguments.Length > 0)
                {
                    arguments = arguments.Remove(arguments.Length - 1);
                }
                return arguments;
            }
        }

        [Browsable(false)]
        [XmlIgnore]
        public string SearchFilterCode
        {
            get
            {
                string filter = "";
                foreach (Column c in table.Columns)
                {
                    // The formatted name refers to the argument declared by SearchArgumentsCode;
                    // the raw name indexes the row.
                    string columnName = FormatCode(c.Name);
                    // An empty argument matches any row; otherwise the column's text must equal it
                    // exactly.
                    filter += "(" + columnName + ".Length==0||dr[\"" + c.Name + "\"].ToString()==" + columnName + ")&&\r\n\t\t\t\t";
                }
                // Trims the last "&&" plus CR LF and four tabs (8 chars), so only a non-empty
                // filter is trimmed.
                if (filter.Length > 7)
                {
                    // Each column appends "&&" (2), CR LF (2) and four tabs (4), so removing 8
                    // leaves the last condition closed by its parenthesis; with one column the
                    // result is a single "(...)" clause.
                    filter = filter.Remove(filter.Length - 8);
                }
                return filter;
            }
        }

        [Browsable(false)]
        [XmlIgnore]
        public string ModifyVariablesCode
        {
            get
            {
                string variables = "";
                foreach (Column column in table.Columns)
                {
                    // Yields "X,Y" in table order with no types, matching ModifyArgumentsCode.
                    variables += FormatCode(column.Name) + ",";
                }
                if (variables.Length > 0)
                {
                    variables = variables.Remove(variables.Length - 1);
                }
                return variables;
            }
        }

        [XmlIgnore]
        [Browsable(false)]
        public string ModifyAssignmentsCode
        {
            get
            {
                string assignments = "";
                for (int i = 0; i < table.Columns.Length; ++i)
                {
                    Column column = table.Columns[i];
                    // Writes each argument back into the row under its raw column name, one line
                    // per column, in table order.
                    assignments += "\t\tdr[\"" + column.Name + "\"]=" + FormatCode(column.Name) + ";\r\n";
                }
                if (assignments.Length > 0)
                {
                    assignments = assignments.Remove(assignments.Length - 2);
                }
                return assignments;
            }
        }

        [Browsable(false)]
        [XmlIgnore]
        public string CommandParameters
        {
            get
            {
                string commandParameters = "";
                foreach (Parameter p in parameters)
                {
                    // Emits the parameter name with an "@" prefix and puts p.Type's text,
                    // unchanged, in the second constructor argument position.
                    commandParameters += "odc.Parameters.Add(new OleDbParameter(\"@" + p.Name + "\", " + p.Type + "));\r\n";
                }
                // Drops the last CR LF; the > 1 test guards against trimming a too-short string.
                if (commandParameters.Length > 1)
                {
                    commandParameters = commandParameters.Remove(commandParameters.Length - 2);
                }
                return commandParameters;
            }
        }

        [Browsable(false)]
        [XmlIgnore]
        public string SqlStatement
        {
            get
            {
                // Doubles each quote for embedding in a C# verbatim string, e.g. say "hi" becomes
                // say ""hi"".
                return sqlStatement.Replace("\"", "\"\"");
            }

            set
            {
                this.sqlStatement = value;
            }
        }

        [XmlIgnore]
        [Browsable(false)]
        public string SelectCommand
        {
            // With the default quotes and a table named Orders, the text ends FROM \"Orders\",
            // which suits a regular C# string literal; with plain quote strings it would be
            // ordinary SQL.
            get
            {
                // The table name is wrapped in the quote strings; the column list comes from the
                // table as is.
                return "SELECT " + this.DatabaseTable.ColumnNames + " FROM "
                    + this.OpenQuoteString + this.DatabaseTable.Name + this.CloseQuoteString;
            }
        }

        [Browsable(false)]
        public ArrayList Parameters
        {
            get
            {
                return parameters;
            }
            set
            {
                this.parameters = value;
            }
        }

        [Description("The HTTP link to the Web Service Description Language file published and registered with IIS. Note that the solution must be published before this link will be available.")]
        public string WsdlLink
        {
            get
            {
                // Only table services get their own .asmx; others return empty and are reached
                // through the solution links.
                if (type == Types.Table)
                {
                    return "http://localhost/" + DataLayerName + "/" + Name + ".asmx?WSDL";
                }
                else
                {
                    return "";
                }
            }
        }

        [Description("Note that the solution must be published before this link will be available.")]
        public string TableLink
        {
            get
            {
                if (type == Types.Table)
                {
                    // Same address as WsdlLink without the ?WSDL query.
                    return "http://localhost/" + DataLayerName + "/" + Name + ".asmx";
                }
                else
                {
                    return "";
                }
            }
        }

        #region Wsdl Properties


        [Browsable(false)]
        [XmlIgnore]
        public string WsdlOutputColumnList
        {
            get
            {
                string columnList = "";
                foreach (Column c in this.table.Columns)
                {
                    // Each column becomes an optional, single-occurrence element indented twelve
                    // spaces, with SystemType appended after the s: prefix as is.
                    columnList += "            <s:element minOccurs=\"0\" maxOccurs=\"1\" name=\"" + FormatCode(c.Name)
                        + "\" type=\"s:" + c.SystemType + "\"/>\r\n";
                }
                // Removes the final CR LF; XML-schema element names use formatted column names to
                // match generated fields.
                if (columnList.Length > 1)
                {
                    columnList = columnList.Remove(columnList.Length - 2);
                }
                return columnList;
            }
        }

        #endregion

        #endregion

        #endregion

        #region Public Methods

        public bool ContainsStoredProcedure(StoredProcedure storedProcedure)
        {
            // Matches by name, while RemoveStoredProcedure matches by reference.
            foreach (StoredProcedure sp in storedProcedures)
            {
                // String equality is ordinal and case-sensitive, so names differing only in case
                // count as different procedures.
                if (sp.Name == storedProcedure.Name)
                {
                    return true;
                }
            }
            return false;
        }

        public void AddStoredProcedure(StoredProcedure sp)
        {
            // Array.Resize allocates a new array and copies the old items, so earlier references
            // to the array do not see the added item; no duplicate check is made.
            Array.Resize<StoredProcedure>(ref storedProcedures, storedProcedures.Length + 1);
            storedProcedures[storedProcedures.Length - 1] = sp;
        }

        public void AddQuery(Query q)
        {
            // Same growth pattern as AddStoredProcedure; nothing here checks for an existing query
            // of the same name.
            Array.Resize<Query>(ref queries, queries.Length + 1);
            queries[queries.Length - 1] = q;
        }

        public void RemoveStoredProcedure(StoredProcedure sp)
        {
            // Rebuilds the array without every reference-equal match, so all copies of the same
            // instance are removed; absent items are a no-op.
            ArrayList sps = new ArrayList();
            foreach (StoredProcedure spp in this.storedProcedures)
            {
                if (sp != spp)
                {
                    sps.Add(spp);
                }
            }
            this.storedProcedures = (StoredProcedure[])sps.ToArray(typeof(StoredProcedure));
        }

        public void RemoveQuery(Query query)
        {
            // Mirrors RemoveStoredProcedure: the array is rebuilt without the given instance, and
            // an absent query leaves the contents unchanged.
            ArrayList qs = new ArrayList();
            foreach (Query qq in this.queries)
            {
                if (qq != query)
                {
                    qs.Add(qq);
                }
            }
            this.queries = (Query[])qs.ToArray(typeof(Query));
        }

        public StoredProcedure GetStoredProcedure(string storedProcedureName)
        {
            // Guards against null since XML deserialization or the setter can leave these arrays
            // null.
            if (storedProcedures != null)
            {
                foreach (StoredProcedure sp in storedProcedures)
                {
                    // Returns the first name match, so a later entry with the same name is never
                    // returned by this method.
                    if (sp.Name == storedProcedureName)
                    {
                        return sp;
                    }
                }
            }
            return null;
        }

        public Query GetQuery(string queryName)
        {
            if (queries != null)
            {
                foreach (Query q in queries)
                {
                    if (q.Name == queryName)
                    {
                        return q;
                    }
                }
            }
            return null;
        }

        public override string ToString()
        {
            // Shows the raw name, so lists and pickers display the service's name unformatted.
            return name;
        }

        #endregion

        #region Types Enumerator

        /// <summary>
        /// Table comes first and so is the default value. AssemblyCall and Unknown get no case of
        /// their own in this class and map to "Queries" in WebServiceTypeName.
        /// </summary>
        public enum Types
        {
            Table,
            StoredProcedure,
            Sql,
            AssemblyCall,
            Unknown
        }

        #endregion
    }
}
