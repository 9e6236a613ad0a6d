// Stand-in for the host's project manager (Autodesk.ProcessPower.ProjectManager), the parts the
// validation screens read: looking up a project item by guid, and how much of the view a zoom to
// an object leaves around it.
using System;
using System.Linq;

namespace Autodesk.ProcessPower.ProjectManager
{
    /// <summary>An item of a project part: here, one of its drawings.</summary>
    public class PnPProjectItem
    {
    }

    public partial class Project
    {
        /// <summary>The share of the view an object zoomed to fills (the rest is margin); 1 fills it.</summary>
        public static double InteractiveZoomFactor { get; set; } = 0.9;

        /// <summary>The part's item with this guid (a drawing's guid is its fingerprint guid), or null.</summary>
        public PnPProjectItem FindProjectItem(string guid)
        {
            return Drawings.FirstOrDefault(d => string.Equals(d.Guid, guid, StringComparison.OrdinalIgnoreCase));
        }
    }
}
