using System.Globalization;

namespace Ixvatro.Languages.Biml.Connection
{
    public partial class AstHDInsightConnectionNode
    {
        /// <summary>
        /// The connection string as given, or else the cluster and user under the names the
        /// connection manager's parameters carry, as in "ClusterDnsName=c.azurehdinsight.net;Username=admin;".
        /// </summary>
        public override string RenderedConnectionString
        {
            get { return string.IsNullOrEmpty(ConnectionString) ? string.Format(CultureInfo.InvariantCulture, "ClusterDnsName={0};Username={1};", Cluster, Username) : ConnectionString; }
        }
    }
}
