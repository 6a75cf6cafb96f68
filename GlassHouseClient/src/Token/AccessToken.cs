namespace GlassHouseClient.Token
{
    /// <summary>
    /// Sent as the access-token header; the project and model tokens add the ids the URLs need.
    /// </summary>
    public class AccessToken
    {
        public string Token { get; set; }
    }

    public class ProjectToken : AccessToken
    {
        public string ProjectId { get; set; }
    }

    public class ModelToken : ProjectToken
    {
        public string ModelId { get; set; }
    }
}
