// Stand-in for the background service's remoting object (see Program.cs). The solutions come from
// an XML store whose path is a setting; web methods run through the project's own classes:
// DataTableAccess.TableWebService for table services, FenraVio.DataSourceAccess for stored
// procedures and queries. It stands in for the licence server too, so every session and access
// decision refuses.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.IO;
using System.Reflection;
using System.Security;
using System.Text;
using System.Xml.Serialization;
using DataTableAccess;
using FenraVio;
using Solution;
using DataSourceAccess = FenraVio.DataSourceAccess;
using RemotingInterface = FenraVio.RemotingInterface;

namespace PeldadorService
{
    public class PeldadorRemoting : MarshalByRefObject, RemotingInterface
    {
        private readonly string solutionsFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
            ConfigurationManager.AppSettings["SolutionsFile"] ?? "Solutions.xml");

        /// <summary>
        /// One TableWebService per session and service, so that GetFirstRow then GetNextRow move on.
        /// </summary>
        private readonly Dictionary<string, TableWebService> tableSessions = new Dictionary<string, TableWebService>();

        public override object InitializeLifetimeService()
        {
            return null;
        }

        #region Licence decisions: always refused

        public bool Login(string sessionId, string userName, string password)
        {
            return false;
        }

        public bool HasPermission(string subjectName, SecurityEntity se, Privilege.AccessType accessType)
        {
            return false;
        }

        public bool HasWebServiceAccess(string sessionId, string solutionName, string webServiceName, Privilege.AccessType accessType)
        {
            return false;
        }

        public bool HasStoredProcedureAccess(string sessionId, string solutionName, string storedProcedureName, Privilege.AccessType accessType)
        {
            return false;
        }

        public bool HasQueryAccess(string sessionId, string solutionName, string queryName, Privilege.AccessType accessType)
        {
            return false;
        }

        #endregion

        public ArrayList ReadSolutions()
        {
            using (FileStream stream = File.OpenRead(solutionsFile))
            {
                return new ArrayList((DataLayer[])new XmlSerializer(typeof(DataLayer[])).Deserialize(stream));
            }
        }

        public void WriteSolutions(ArrayList solutions)
        {
            using (FileStream stream = File.Create(solutionsFile))
            {
                new XmlSerializer(typeof(DataLayer[])).Serialize(stream, solutions.ToArray(typeof(DataLayer)));
            }
        }

        public DataTable GetDataTable(PeldadorDatabaseCommand edc)
        {
            DataTable dataTable = new DataTable("Result");
            DataSourceAccess.ExecutePeldadorCommand(dataTable, edc);
            return dataTable;
        }

        public bool UpdateDataSource(DataTable dt, PeldadorDatabaseCommand edc)
        {
            return DataSourceAccess.ExecutePeldadorCommand(dt, edc);
        }

        public WsdlMethod[] GetTableWsdlMethods(string solutionName, string webServiceName)
        {
            List<WsdlMethod> methods = new List<WsdlMethod>();
            foreach (MethodInfo method in PeldadorReflection.GetWebMethods(typeof(TableWebService)))
            {
                List<string> names = new List<string>();
                foreach (ParameterInfo parameter in method.GetParameters())
                {
                    names.Add(parameter.Name);
                }
                methods.Add(NewWsdlMethod(method.Name, names));
            }
            return methods.ToArray();
        }

        public WsdlMethod[] GetFunctionWsdlMethods(string solutionName, DataSourceAccess.WebServiceTypes webServiceType)
        {
            List<WsdlMethod> methods = new List<WsdlMethod>();
            foreach (Function function in GetFunctions(GetDataLayer(solutionName), webServiceType))
            {
                List<string> names = new List<string>();
                foreach (Parameter parameter in function.InputParameters)
                {
                    names.Add(parameter.Name);
                }
                methods.Add(NewWsdlMethod(function.Name, names));
            }
            return methods.ToArray();
        }

        public string InvokeWebMethod(RemotingRequest request)
        {
            WebService webService = GetWebService(GetDataLayer(request.SolutionName), request);
            string[] args = request.WebMethodParameters ?? new string[0];
            if (request.WebServiceType == DataSourceAccess.WebServiceTypes.Table)
            {
                MethodInfo method = GetTableMethod(request.WebMethodName);
                TableWebService tableWebService;
                string key = request.SessionId + "/" + request.SolutionName + "/" + webService.Name;
                lock (tableSessions)
                {
                    if (!tableSessions.TryGetValue(key, out tableWebService))
                    {
                        tableWebService = new TableWebService(webService.ConnectionString, webService.SelectCommand, request.SessionId);
                        tableSessions[key] = tableWebService;
                    }
                }
                ParameterInfo[] parameters = method.GetParameters();
                object[] values = new object[parameters.Length];
                for (int i = 0; i < parameters.Length; i++)
                {
                    values[i] = Convert.ChangeType(args[i], parameters[i].ParameterType);
                }
                try
                {
                    return ToXml(method.Invoke(tableWebService, values), method.Name);
                }
                catch (TargetInvocationException e)
                {
                    throw e.InnerException;
                }
            }
            PeldadorDatabaseCommand edc;
            if (request.WebServiceType == DataSourceAccess.WebServiceTypes.StoredProcedure)
            {
                StoredProcedure storedProcedure = webService.GetStoredProcedure(request.WebMethodName);
                if (storedProcedure == null)
                {
                    throw new Exception("No stored procedure " + request.WebMethodName + " in " + webService.Name);
                }
                edc = new PeldadorDatabaseCommand(webService.ConnectionString, storedProcedure.Name, "StoredProcedure");
                Parameter[] parameters = storedProcedure.Parameters;
                for (int i = 0; i < parameters.Length; i++)
                {
                    edc.AddParameter(parameters[i].Name, args[i]);
                }
            }
            else
            {
                Query query = webService.GetQuery(request.WebMethodName);
                if (query == null)
                {
                    throw new Exception("No query " + request.WebMethodName + " in " + webService.Name);
                }
                edc = new PeldadorDatabaseCommand(webService.ConnectionString, query.SqlStatement, "Select");
            }
            DataTable dataTable = new DataTable();
            DataSourceAccess.ExecutePeldadorCommand(dataTable, edc);
            return ToXml(dataTable, request.WebMethodName);
        }

        /// <summary>
        /// A WSDL 1.1 document of the service: one document/literal SOAP operation per web method.
        /// </summary>
        public string GetWsdl(RemotingRequest request)
        {
            DataLayer dataLayer = GetDataLayer(request.SolutionName);
            WebService webService = GetWebService(dataLayer, request);
            string name = webService.FormattedName;
            StringBuilder types = new StringBuilder(), messages = new StringBuilder(), portType = new StringBuilder(), binding = new StringBuilder();
            if (request.WebServiceType == DataSourceAccess.WebServiceTypes.Table)
            {
                foreach (MethodInfo method in PeldadorReflection.GetWebMethods(typeof(TableWebService)))
                {
                    string elements = "";
                    foreach (ParameterInfo parameter in method.GetParameters())
                    {
                        elements += "<s:element minOccurs=\"0\" maxOccurs=\"1\" name=\"" + parameter.Name + "\" type=\"s:"
                            + (parameter.ParameterType == typeof(int) ? "int" : "string") + "\"/>";
                    }
                    AddOperation(method.Name, elements, types, messages, portType, binding);
                }
            }
            else
            {
                foreach (Function function in GetFunctions(dataLayer, request.WebServiceType))
                {
                    string elements = "";
                    if (function is StoredProcedure)
                    {
                        elements = ((StoredProcedure)function).WsdlArgumentList;
                    }
                    else foreach (Parameter parameter in function.InputParameters)
                    {
                        elements += "<s:element minOccurs=\"0\" maxOccurs=\"1\" name=\"" + WebService.FormatCode(parameter.Name) + "\" type=\"s:" + parameter.Type + "\"/>";
                    }
                    AddOperation(function.FormattedName, elements, types, messages, portType, binding);
                }
            }
            return "<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n"
                + "<wsdl:definitions xmlns:soap=\"http://schemas.xmlsoap.org/wsdl/soap/\" xmlns:s=\"http://www.w3.org/2001/XMLSchema\""
                + " xmlns:tns=\"http://tempuri.org/\" targetNamespace=\"http://tempuri.org/\" xmlns:wsdl=\"http://schemas.xmlsoap.org/wsdl/\">\r\n"
                + "  <wsdl:types>\r\n    <s:schema elementFormDefault=\"qualified\" targetNamespace=\"http://tempuri.org/\">\r\n"
                + types + "    </s:schema>\r\n  </wsdl:types>\r\n" + messages
                + "  <wsdl:portType name=\"" + name + "Soap\">\r\n" + portType + "  </wsdl:portType>\r\n"
                + "  <wsdl:binding name=\"" + name + "Soap\" type=\"tns:" + name + "Soap\">\r\n"
                + "    <soap:binding transport=\"http://schemas.xmlsoap.org/soap/http\"/>\r\n" + binding + "  </wsdl:binding>\r\n"
                + "  <wsdl:service name=\"" + name + "\">\r\n    <wsdl:port name=\"" + name + "Soap\" binding=\"tns:" + name + "Soap\">\r\n"
                + "      <soap:address location=\"" + SecurityElement.Escape(request.WebServiceUrl) + "\"/>\r\n    </wsdl:port>\r\n  </wsdl:service>\r\n"
                + "</wsdl:definitions>\r\n";
        }

        private static void AddOperation(string name, string elements, StringBuilder types, StringBuilder messages, StringBuilder portType, StringBuilder binding)
        {
            types.Append("      <s:element name=\"" + name + "\"><s:complexType><s:sequence>" + elements + "</s:sequence></s:complexType></s:element>\r\n"
                + "      <s:element name=\"" + name + "Response\"><s:complexType><s:sequence><s:element minOccurs=\"0\" maxOccurs=\"1\" name=\""
                + name + "Result\"><s:complexType><s:sequence><s:any/></s:sequence></s:complexType></s:element></s:sequence></s:complexType></s:element>\r\n");
            messages.Append("  <wsdl:message name=\"" + name + "SoapIn\"><wsdl:part name=\"parameters\" element=\"tns:" + name + "\"/></wsdl:message>\r\n"
                + "  <wsdl:message name=\"" + name + "SoapOut\"><wsdl:part name=\"parameters\" element=\"tns:" + name + "Response\"/></wsdl:message>\r\n");
            portType.Append("    <wsdl:operation name=\"" + name + "\"><wsdl:input message=\"tns:" + name + "SoapIn\"/><wsdl:output message=\"tns:"
                + name + "SoapOut\"/></wsdl:operation>\r\n");
            binding.Append("    <wsdl:operation name=\"" + name + "\"><soap:operation soapAction=\"http://tempuri.org/" + name + "\" style=\"document\"/>"
                + "<wsdl:input><soap:body use=\"literal\"/></wsdl:input><wsdl:output><soap:body use=\"literal\"/></wsdl:output></wsdl:operation>\r\n");
        }

        private static WsdlMethod NewWsdlMethod(string name, List<string> parameterNames)
        {
            WsdlMethod method = new WsdlMethod();
            method.Name = name;
            method.Parameters = parameterNames.ConvertAll(delegate(string parameterName)
            {
                WsdlParameter parameter = new WsdlParameter();
                parameter.Name = parameterName;
                return parameter;
            }).ToArray();
            return method;
        }

        private static MethodInfo GetTableMethod(string name)
        {
            foreach (MethodInfo method in PeldadorReflection.GetWebMethods(typeof(TableWebService)))
            {
                if (method.Name == name)
                {
                    return method;
                }
            }
            throw new Exception("No web method " + name + " in TableWebService");
        }

        private DataLayer GetDataLayer(string solutionName)
        {
            foreach (DataLayer dataLayer in ReadSolutions())
            {
                if (dataLayer.Name == solutionName)
                {
                    return dataLayer;
                }
            }
            throw new Exception("No solution " + solutionName);
        }

        private static WebService GetWebService(DataLayer dataLayer, RemotingRequest request)
        {
            WebService webService;
            if (request.WebServiceType == DataSourceAccess.WebServiceTypes.Table)
            {
                webService = dataLayer.GetWebService(request.WebServiceName);
            }
            else if (request.WebServiceType == DataSourceAccess.WebServiceTypes.StoredProcedure)
            {
                webService = dataLayer.GetStoredProcedureWebService();
            }
            else
            {
                webService = dataLayer.GetQueriesWebService();
            }
            if (webService == null)
            {
                throw new Exception("No web service " + request.WebServiceName + " in " + request.SolutionName);
            }
            return webService;
        }

        private static Function[] GetFunctions(DataLayer dataLayer, DataSourceAccess.WebServiceTypes webServiceType)
        {
            if (webServiceType == DataSourceAccess.WebServiceTypes.StoredProcedure)
            {
                WebService webService = dataLayer.GetStoredProcedureWebService();
                return webService == null ? new Function[0] : webService.StoredProcedures;
            }
            WebService queries = dataLayer.GetQueriesWebService();
            return queries == null ? new Function[0] : queries.Queries;
        }

        /// <summary>
        /// A DataTable, or a DataRow or DataRow[] as a table of those rows, through WriteXml; any
        /// other value through XmlSerializer; nothing for a method without a result.
        /// </summary>
        private static string ToXml(object result, string name)
        {
            if (result is DataRow)
            {
                result = new DataRow[] { (DataRow)result };
            }
            if (result is DataRow[])
            {
                DataRow[] rows = (DataRow[])result;
                DataTable rowsTable = rows.Length > 0 ? rows[0].Table.Clone() : new DataTable();
                foreach (DataRow row in rows)
                {
                    rowsTable.ImportRow(row);
                }
                result = rowsTable;
            }
            StringWriter writer = new StringWriter();
            if (result is DataTable)
            {
                ((DataTable)result).TableName = name;
                ((DataTable)result).WriteXml(writer);
            }
            else if (result != null)
            {
                new XmlSerializer(result.GetType()).Serialize(writer, result);
            }
            return writer.ToString();
        }
    }
}
