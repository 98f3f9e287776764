/*
 * Declares the contract a remoting server offers to clients: reading and updating tables through a
 * PeldadorDatabaseCommand, logging in a session, access checks per web service, stored procedure
 * or query, reading and writing the solution list, and web method calls and WSDL built from a
 * RemotingRequest.
 */
using System.Collections;
using System.Data;

namespace FenraVio
 
{
    public interface RemotingInterface
    {
        bool UpdateDataSource(DataTable dt, PeldadorDatabaseCommand edc);
        DataTable GetDataTable(PeldadorDatabaseCommand edc);
        bool Login(string sessionId, string userName, string password);
        /// <summary>
        /// Unlike the other access checks, this one takes no session id.
        /// </summary>
        bool HasPermission(string subjectName, SecurityEntity se, Privilege.AccessType accessType);
        bool HasWebServiceAccess(string sessionId, string solutionName, string webServiceName, Privilege.AccessType accessType);
        bool HasStoredProcedureAccess(string sessionId, string solutionName, string storedProcedureName, Privilege.AccessType accessType);
        bool HasQueryAccess(string sessionId, string solutionName, string queryName, Privilege.AccessType accessType);
        /// <summary>
        /// The ArrayList is untyped.
        /// </summary>
        ArrayList ReadSolutions();
        void WriteSolutions(ArrayList solutions);
        string InvokeWebMethod(RemotingRequest request);
        string GetWsdl(RemotingRequest request);
        WsdlMethod[] GetFunctionWsdlMethods(string solutionName, DataSourceAccess.WebServiceTypes webServiceType);
        WsdlMethod[] GetTableWsdlMethods(string solutionName, string webServiceName);
    }
}
