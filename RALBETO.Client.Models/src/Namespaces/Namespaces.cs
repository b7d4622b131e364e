// Namespaces that the client's files import although no type of theirs is used; a namespace only
// reaches other assemblies through a type, hence one internal marker each.
namespace RALBETO.Client.Models.Test { internal static class NamespaceMarker { } }
namespace RALBETO.Client.Models.User { internal static class NamespaceMarker { } }
namespace RALBETO.Client.Models.Abstraction { internal static class NamespaceMarker { } }
namespace RALBETO.Client.Models.Attr { internal static class NamespaceMarker { } }
namespace RALBETO.Client.Models.BaseClasses { internal static class NamespaceMarker { } }
