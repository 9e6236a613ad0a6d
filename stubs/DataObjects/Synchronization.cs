// Stand-in for the host's project-database synchronization types (Autodesk.ProcessPower.DataObjects.Synchronization):
// conflicts between a drawing's data blob and the project database, and their resolution.
using System;
using System.Collections.Generic;

namespace Autodesk.ProcessPower.DataObjects.Synchronization
{
    public enum PnPSyncDirection { PrjToBlob, BlobToPrj }
    public enum PnPSyncConflictResolution { None, BlobAlwaysWins, PrjAlwaysWins }
    public enum PnPSyncObjectType { PrjPnPRow, BlobPnPRow, Relationship }

    public class PnPSyncConflict
    {
        public static int SYNC_CUSTOME_ERROR_BASE = 1000;

        public PnPSyncConflict(PnPSyncObjectType type, int sourceRowId) { ConflictObjectType = type; SourceRowId = sourceRowId; TargetRowId = -1; }
        public PnPSyncObjectType ConflictObjectType { get; }
        /// <summary>The row id in the source (the blob).</summary>
        public int SourceRowId { get; }
        /// <summary>The project row the source row is merged into, once resolved.</summary>
        public int TargetRowId { get; set; }
        public PnPSyncConflictResolution Resolution { get; set; }
        public bool Resolved { get; set; }
        public Exception Error { get; set; }
    }

    public class PnPSyncConflicts : List<PnPSyncConflict> { }

    /// <summary>Translates row ids of one side of a synchronization into the other's.</summary>
    public interface IPnPSyncXlateProvider
    {
        bool TryTranslateRowId(int sourceRowId, out int targetRowId);
    }

    /// <summary>Resolves conflicts going one way with one fixed rule.</summary>
    public class PnPSyncFilteredConflictResolver
    {
        public PnPSyncFilteredConflictResolver(PnPSyncDirection direction, PnPSyncConflictResolution resolution) { Direction = direction; Resolution = resolution; }
        public PnPSyncDirection Direction { get; }
        public PnPSyncConflictResolution Resolution { get; }

        public virtual void Resolve(PnPSyncConflict conflict)
        {
            conflict.Resolution = Resolution;
            conflict.Resolved = true;
        }

        public virtual void OnError(PnPSyncConflict conflict, Exception ex)
        {
            conflict.Error = ex;
            conflict.Resolved = false;
        }
    }
}
