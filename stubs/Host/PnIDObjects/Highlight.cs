// Stand-in for the host's P&ID object model (Autodesk.ProcessPower.PnIDObjects): highlighting a line
// segment or an asset on its own, without the objects that belong to it.
namespace Autodesk.ProcessPower.PnIDObjects
{
    public partial class Asset
    {
        /// <summary>Highlights the asset itself, not its owned assets or annotations.</summary>
        public void HighlightOnlyAsset() { Highlight(); }
    }

    public partial class LineSegment
    {
        /// <summary>Highlights the line segment itself, not its line objects or annotations.</summary>
        public void HighlightOnlySline() { Highlight(); }
    }
}
