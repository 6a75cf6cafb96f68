namespace GlassHouseClient
{
    /// <summary>
    /// Server host name and API version, e.g. ("localhost", "v1"), from which the client builds
    /// https://{ServerName}/api/{ApiVersion}.
    /// </summary>
    public class ServiceParam
    {
        public string ServerName { get; }
        public string ApiVersion { get; }

        public ServiceParam(string serverName, string apiVersion)
        {
            ServerName = serverName;
            ApiVersion = apiVersion;
        }
    }
}
