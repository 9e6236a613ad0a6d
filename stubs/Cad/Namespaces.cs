// Stand-in for CAD host namespaces the plug-in only imports (Autodesk.AutoCAD.*): each needs a type
// to exist; none of their members is used.
namespace Autodesk.AutoCAD.DatabaseServices.Filters { internal static class NamespaceMarker { } }
namespace Autodesk.AutoCAD.GraphicsInterface { internal static class NamespaceMarker { } }
