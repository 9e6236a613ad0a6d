// Stand-in for the CAD host's application services (Autodesk.AutoCAD.DatabaseServices.HostApplicationServices):
// the working drawing database, support-file search and the user's roaming folder.

namespace Autodesk.AutoCAD.DatabaseServices
{
    public partial class HostApplicationServices
    {
        public static HostApplicationServices Current { get; set; } = new HostApplicationServices();

        /// <summary>The drawing the host is working on (the active document's database).</summary>
        public static Database WorkingDatabase { get; set; }
    }
}
