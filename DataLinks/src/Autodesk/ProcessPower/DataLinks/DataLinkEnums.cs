/*
 * Declares the status codes that data-links calls return and turn into exceptions, along with the
 * action and event kinds and the handler signatures for the manager's events.
 */
using System;

namespace Autodesk.ProcessPower.DataLinks
{
    /// <summary>
    /// Status of a data-links call. The native _EPpDataLinksStatus uses the same numbers, so a
    /// native status casts straight to this enum.
    /// </summary>
    public enum DLStatus
    {
        Success = 0,
        Failed = 1,
        NullPointer = 2,
        InvalidArgument = 3,
        NotFound = 4,
        DrawingNotEnlisted = 5,
        ReadOnlyDrawing = 6,
        AlreadyLinked = 7,
        /// <summary>
        /// AssignTag reports this status when a tag is already held by another row.
        /// </summary>
        DuplicatedTag = 8,
    }

    /// <summary>
    /// Kinds of change to links and relationships that are reported to DataLinkEventHandler
    /// subscribers.
    /// </summary>
    public enum DataLinkAction
    {
        LinkCreated,
        LinkRemoved,
        RelationshipCreated,
        RelationshipRemoved,
        RowDeleted,
    }

    public enum TagRegistryAction
    {
        Undefined,
        AssignButCandidateTag,
    }

    public enum AuditionEventType
    {
        TagAudit,
    }

    public enum DrawingEventType
    {
        ePpDwgAdded,
        ePpDwgRemoved,
        ePpDwgAcceptingChanges,
        ePpDwgRejectingChanges,
    }

    /// <summary>
    /// Each handler follows the sender and event-args pattern, with its own args type.
    /// </summary>
    public delegate void DataLinkEventHandler(object sender, DataLinkEventArgs e);
    public delegate void TagRegistryEventHandler(object sender, TagRegistryEventArgs e);
    public delegate void AuditionEventHandler(object sender, AuditionEventArgs e);
    public delegate void DrawingEventHandler(object sender, DrawingEventArgs e);
    public delegate void BlobMergingEventHandler(object sender, DrawingBlobMergeEventArgs e);
    public delegate void ErrorOccurredEventHandler(object sender, ErrorOccurredEventArgs e);
}
