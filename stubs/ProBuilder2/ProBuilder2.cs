// Stands in for ProBuilder 2's namespaces (ProBuilder2.Common, ProBuilder2.Math). The scripts
// import them but use none of their types, so only the namespaces are declared, each by one small
// type of its own. Written for this project.
namespace ProBuilder2.Common
{
    /// <summary>Declares the namespace; not used by the scripts.</summary>
    internal static class NamespaceMarker
    {
    }
}

namespace ProBuilder2.Math
{
    /// <summary>Declares the namespace; not used by the scripts.</summary>
    internal static class NamespaceMarker
    {
    }
}
