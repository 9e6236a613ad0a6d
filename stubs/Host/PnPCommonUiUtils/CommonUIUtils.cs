// Stand-in for the host's common UI helpers (Autodesk.ProcessPower.PnPCommonUiUtils.CommonUIUtils):
// zooming a document's view to a window, making a read-only document writable, and bracketing a
// modeless operation (an action taken from a palette outside any command).
using System;
using System.Globalization;
using System.IO;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.ProcessPower.PnPCommonUiUtils
{
    public static class CommonUIUtils
    {
        /// <summary>The modeless operation in progress, or null.</summary>
        public static string CurrentModelessOperation { get; private set; }

        /// <summary>Sends ZOOM Window with the two corners to the document's command line; it runs when the host next takes input.</summary>
        public static void sendToZoom(Point3d minPt, Point3d maxPt, Document doc)
        {
            if (doc == null)
                return;
            string cmd = string.Format(CultureInfo.InvariantCulture, "_.ZOOM _W {0},{1},{2} {3},{4},{5} ", minPt.X, minPt.Y, minPt.Z, maxPt.X, maxPt.Y, maxPt.Z);
            doc.SendStringToExecute(cmd, true, false, false);
        }

        /// <summary>Makes a read-only document writable and drops the read-only mark from its window title.</summary>
        public static void UpgradeDocOpenAndTitle(Document doc)
        {
            doc.UpgradeDocOpen();
            doc.Window.Title = Path.GetFileName(doc.Name);
        }

        public static void startModelessOperation(string globalName, string localName)
        {
            if (CurrentModelessOperation != null)
                throw new InvalidOperationException(CurrentModelessOperation + " is still in progress");
            CurrentModelessOperation = globalName;
        }

        public static void endModelessOperation(string globalName, string localName)
        {
            if (CurrentModelessOperation == globalName)
                CurrentModelessOperation = null;
        }
    }
}
