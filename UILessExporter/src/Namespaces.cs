// A namespace that UILessExport.cs imports but takes no type from; a namespace exists only with a
// type in it, so it holds this one empty marker.

namespace lfAuthentication
{
    internal static class NamespaceMarker
    {
    }
}
