// Namespaces that frmSynchronize imports but takes no type from; a namespace exists only with a
// type in it, so each holds this one empty marker.

namespace GlassHouseClient.GlassHouseXmlSerializer.XmlFormat3
{
    internal static class NamespaceMarker
    {
    }
}

namespace RestClient.ErrorHandler
{
    internal static class NamespaceMarker
    {
    }
}

namespace RestClient.Classes
{
    internal static class NamespaceMarker
    {
    }
}

namespace RestClient.Token
{
    internal static class NamespaceMarker
    {
    }
}
