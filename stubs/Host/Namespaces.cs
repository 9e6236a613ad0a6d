// Stand-in for host namespaces the plug-in only imports (Autodesk.ProcessPower.*): each needs a type
// to exist; none of their members is used.
namespace Autodesk.ProcessPower.PnPDataLinks { internal static class NamespaceMarker { } }
namespace Autodesk.ProcessPower.PnPDataObjects { internal static class NamespaceMarker { } }
namespace Autodesk.ProcessPower.PnPCommon { internal static class NamespaceMarker { } }
namespace Autodesk.ProcessPower.PnPProject { internal static class NamespaceMarker { } }
namespace Autodesk.ProcessPower.PnPProjectCmds { internal static class NamespaceMarker { } }
namespace Autodesk.ProcessPower.PnIDProject { internal static class NamespaceMarker { } }
namespace Autodesk.ProcessPower.PnIDCommon { internal static class NamespaceMarker { } }
namespace Autodesk.ProcessPower.ReferenceUtilities { internal static class NamespaceMarker { } }
namespace Autodesk.ProcessPower.Geometry { internal static class NamespaceMarker { } }
