// Stand-in for the CAD host's application services (Autodesk.AutoCAD.DatabaseServices.HostApplicationServices):
// support-file search and the user's roamable root folder.
using System;
using System.IO;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum FindFileHint { Default = 0, FontFile = 1, CompiledShapeFile = 2, TrueTypeFontFile = 3, EmbeddedImageFile = 4, XRefDrawing = 5, PatternFile = 6, ArxApplication = 7, FontMapFile = 8, UnderlayFile = 9 }

    public partial class HostApplicationServices
    {
        /// <summary>The user's roaming settings folder, ending with a separator (default: PlantHost in the user's application data).</summary>
        public string RoamableRootFolder { get; set; } =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "PlantHost") + Path.DirectorySeparatorChar;

        /// <summary>Finds a support file: as given, beside the drawing, or in the host's own folder; throws FileNotFound otherwise.</summary>
        public string FindFile(string fileName, Database database, FindFileHint hint)
        {
            string[] candidates =
            {
                fileName,
                database != null && !string.IsNullOrEmpty(database.Filename) ? Path.Combine(Path.GetDirectoryName(database.Filename), fileName) : null,
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName),
            };
            foreach (string c in candidates)
                if (c != null && Path.IsPathRooted(c) && File.Exists(c))
                    return Path.GetFullPath(c);
            throw new Autodesk.AutoCAD.Runtime.Exception(ErrorStatus.FileNotFound, fileName);
        }
    }
}
