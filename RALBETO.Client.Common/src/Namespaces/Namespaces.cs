// Namespaces that the client's files import although no type of theirs is used; a namespace only
// reaches other assemblies through a type, hence one internal marker each. StringExts is imported
// only inside this assembly, where the declaration alone is enough.
namespace RALBETO.Client.Common.StringExts { }
namespace RALBETO.Client.Common.Ext { internal static class NamespaceMarker { } }
namespace RALBETO.Client.Common.Extensions { internal static class NamespaceMarker { } }
namespace RALBETO.Client.Common.LINQ.Helper { internal static class NamespaceMarker { } }
namespace RALBETO.Client.Common.Config { internal static class NamespaceMarker { } }
namespace RALBETO.Client.Common.AuxiliaryUtilities { internal static class NamespaceMarker { } }
