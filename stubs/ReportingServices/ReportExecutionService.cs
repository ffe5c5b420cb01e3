// Stand-in for the report server (SSRS): its ReportExecution2005.asmx endpoint as the generated proxy
// Microsoft.SqlServer.ReportingExecutionServices2005.ReportExecutionService presents it. The core services
// only construct it, so it holds nothing but what it is constructed with.
using System.Net;

namespace Microsoft.SqlServer.ReportingExecutionServices2005
{
    public class ReportExecutionService
    {
        public ReportExecutionService(string url, ICredentials credentials)
        {
            Url = url;
            Credentials = credentials;
        }

        public string Url { get; set; }

        public ICredentials Credentials { get; set; }
    }
}
