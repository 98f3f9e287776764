/*
 * Declares the calls a client can make: get a DataTable for a command, log in with a session id,
 * read and write the list of solutions, and produce WSDL text for a table or for stored
 * procedures. It also covers running a stored procedure or table method, which returns its result
 * as a string, and looking up a web method's parameters.
 */
using System.Data;
using System.Collections;
using FenraVio;

namespace DataTableAccess
{
	public interface RemotingInterface
	{
		DataTable GetDataTable(PeldadorDatabaseCommand edc);
		bool Login(string sessionId);
		ArrayList ReadSolutions();
		void WriteSolutions(ArrayList solutions);
		string GetTableWsdl(string solutionName, string tableName, string webServiceUrl);
		string GetTableWsdlFromTemplate(string solutionName, string tableName, string webServiceUrl);
		string GetStoredProcedureWsdl(string solutionName, string webServiceUrl);
		string RunStoredProcedure(string solutionName, string storedProcedureName, string[] args, string sessionId, bool soap12);
		string RunTableMethod(string solutionName, string tableName, string methodName, string[] args, string sessionId, bool soap12);
		Solution.Parameter[] GetTableMethodParameters(Solution.WebService webService, string webMethodName);
	}
}
