using System;

namespace FenraVio
{
    /// <summary>
    /// A web interface request to the service: which web method of which service to invoke or
    /// describe, with its arguments.
    /// </summary>
    [Serializable]
    public class RemotingRequest
    {
        public string SolutionName;
        public string WebServiceName;
        public string WebServiceUrl;
        public DataSourceAccess.WebServiceTypes WebServiceType;
        public string WebMethodName;
        public string[] WebMethodParameters;
        public string SessionId;
    }
}
