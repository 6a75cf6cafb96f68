// Namespaces that files import but take no type from; a namespace exists only with a type in it,
// so each holds this one empty marker.

namespace FamilyExporter.Logging
{
    internal static class NamespaceMarker
    {
    }
}

namespace FamilyExporter.AddinUtility
{
    internal static class NamespaceMarker
    {
    }
}

namespace FamilyExporter.Settings
{
    internal static class NamespaceMarker
    {
    }
}

namespace GH.WPFViews
{
    internal static class NamespaceMarker
    {
    }
}

namespace GlasshouseForRevit.Service
{
    internal static class NamespaceMarker
    {
    }
}
