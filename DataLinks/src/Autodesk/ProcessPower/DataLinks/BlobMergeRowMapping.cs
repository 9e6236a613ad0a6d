using Autodesk.ProcessPower.DataObjects.Synchronization;

namespace Autodesk.ProcessPower.DataLinks
{
    partial class XlateProvider
    {
        //The resolver whose row mappings translate blob row ids into project row ids
        internal DrawingBlobMergeConflictResolver Resolver { get; set; }

        public bool TryTranslateRowId(int sourceRowId, out int targetRowId)
        {
            targetRowId = sourceRowId;
            return Resolver != null && Resolver.TryGetRowMapping(sourceRowId, ref targetRowId);
        }
    }

    public partial class DrawingBlobMergeConflictResolver
    {
        /// <summary>
        /// A blob row mapped to a project row is resolved: it goes to that row, the blob's values winning.
        /// </summary>
        public void HandledMappedRow(PnPSyncConflict conflict)
        {
            int prjid = 0;
            if (TryGetRowMapping(conflict.SourceRowId, ref prjid))
            {
                conflict.TargetRowId = prjid;
                conflict.Resolution = PnPSyncConflictResolution.BlobAlwaysWins;
                conflict.Resolved = true;
            }
        }
    }
}
