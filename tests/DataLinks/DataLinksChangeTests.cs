/*
 * Exercises DataLinksManager against a drawing database from the fixture. The tests cover folder
 * and item trees, accepting and rejecting drawing and metadata changes, and the tag registry. They
 * also cover merging a drawing's saved blob back in on re-enlistment, and an acceptor that holds
 * back row-deletion handling. The constructor adds the drawing and keeps its id, so every test
 * starts with one enlisted drawing. Dispose clears the working database before disposing the
 * fixture.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.ProcessPower.DataLinks;
using Autodesk.ProcessPower.DataObjects;
using Autodesk.ProcessPower.DataObjects.Synchronization;
using Xunit;

namespace Tests.DataLinks
{
    public class DataLinksChangeTests : IDisposable
    {
        private readonly DataLinksFixture f = new DataLinksFixture();
        private readonly int dwg;
        public DataLinksChangeTests() { f.Dlm.AddDrawing(f.Db, true); dwg = f.Dlm.GetDrawingId(f.Db); }
        /// <summary>
        /// The working database is static host state, and one test sets it, so it is cleared first.
        /// </summary>
        public void Dispose() { HostApplicationServices.WorkingDatabase = null; f.Dispose(); }

        private void SetTag(int row, string tag) { f.Dlm.SetProperties(row, new StringCollection { "Tag" }, new StringCollection { tag }); }
        /// <summary>
        /// Returns the one value asked for.
        /// </summary>
        private string Get(int row, string name) { return f.Dlm.GetProperties(row, new StringCollection { name }, true)[0]; }

        [Fact]
        public void FoldersAndItemsFormATree()
        {
            // A null parent makes a top-level folder, while an unknown parent guid gives -1
            // instead of a folder.
            int folder = f.Dlm.CreateFolder(null, "Area 1");
            PnPDatabase db = f.Dlm.GetPnPDatabase();
            string folderGuid = (string)db.GetRow(folder)["PnPGuid"];
            int item = f.Dlm.CreateItem("Report", "R1");
            string itemGuid = (string)db.GetRow(item)["PnPGuid"];
            Assert.Equal(folder, f.Dlm.GetFolderId(folderGuid));
            // GetFolderId and GetItemId each answer -1 for a guid of the other kind.
            Assert.Equal(-1, f.Dlm.GetFolderId(itemGuid));
            Assert.Equal(item, f.Dlm.GetItemId(itemGuid));
            Assert.Equal(-1, f.Dlm.CreateFolder("{no-such-folder}", "x"));
            f.Dlm.SetItemParent(item, folderGuid);
            Assert.Equal(new[] { item }, f.Dlm.GetChildrenItemIds(folderGuid));
            Assert.Equal(new[] { item }, f.Dlm.GetItemIdsByType("Report"));
            // An item guid is not accepted as a parent, so this throws.
            Assert.Throws<DLException>(() => f.Dlm.SetItemParent(item, itemGuid));
            // Removing the folder also removes its item, whose guid then no longer resolves and
            // whose id can't be removed again.
            f.Dlm.RemoveItem(folderGuid);
            Assert.Equal(-1, f.Dlm.GetItemId(itemGuid));
            Assert.Throws<DLException>(() => f.Dlm.RemoveItem(item));
        }

        [Fact]
        public void RejectedDrawingChangesAreRolledBackAndAcceptedOnesStay()
        {
            int line = f.Row(f.A, "PipeLines");
            f.Dlm.SetProperties(line, new StringCollection { "Size" }, new StringCollection { "4" });
            List<DrawingEventArgs> events = new List<DrawingEventArgs>();
            f.Dlm.DrawingEventOccurred += (s, e) => events.Add(e);
            // Accepting raises ePpDwgAcceptingChanges with the changed row and writes the blob
            // into the drawing. It also makes the cached save stamp equal to the drawing's own and
            // marks this database for a forced save.
            f.Dlm.AcceptChanges(dwg);
            Assert.Equal(DrawingEventType.ePpDwgAcceptingChanges, events[0].Type);
            Assert.True(events[0].RowIdsSet.ContainsKey(line));
            Assert.True(DataLinksManager.DrawingHasBlob(f.Db));
            Assert.Equal(DataLinksManager.GetDwgSaveTimestampGuidFromDrawing(f.Db), f.Dlm.GetDwgSaveTimestampGuidFromCache(dwg));
            Assert.Same(f.Db, DataLinksManager.DatabaseToForceSaveComplete);

            // These changes are not accepted: Size goes to 6 and a new valve row is made.
            // RejectChanges without an id acts on the working database, which is why it is set
            // first.
            f.Dlm.SetProperties(line, new StringCollection { "Size" }, new StringCollection { "6" });
            int valve = f.Row(f.B, "HandValves");
            HostApplicationServices.WorkingDatabase = f.Db;
            f.Dlm.RejectChanges();
            Assert.Equal(DrawingEventType.ePpDwgRejectingChanges, events[1].Type);
            // Size returns to the accepted 4, the new valve row and its link are gone, and the
            // accepted line keeps its link.
            Assert.Equal("4", Get(line, "Size"));
            Assert.Null(f.Dlm.GetPnPDatabase().GetRow(valve));
            Assert.False(f.Dlm.HasLinks(f.Dlm.MakeAcPpObjectId(f.B)));
            Assert.Equal(line, f.Dlm.FindAcPpRowId(f.A));
            // An id that matches no enlisted drawing throws.
            Assert.Throws<DLException>(() => f.Dlm.AcceptChanges(dwg + 100));
        }

        [Fact]
        public void TheDrawingsTagsAreAcceptedAndRejectedWithItsRows()
        {
            int line = f.Row(f.A, "PipeLines"), valve = f.Row(f.B, "HandValves");
            SetTag(line, "L-1");
            SetTag(valve, "V-1");
            f.Dlm.AcceptChanges(dwg);
            Assert.Empty(f.Dlm.GetPnPDatabase().GetChangedRowIds());

            // After the accept, the valve is unlinked, the line is retagged and a pump is created
            // and tagged; rejecting must undo all three in the registry.
            f.Dlm.Unlink(f.Dlm.MakeAcPpObjectId(f.B), true);
            SetTag(line, "L-2");
            int pump = f.Row(f.Db.AddDBObject(new Entity()), "Equipment");
            SetTag(pump, "P-1");
            f.Dlm.RejectChanges(dwg);
            PnPTable reg = f.Dlm.GetPnPDatabase().Tables["PnPTagRegistry"];
            // Each registry row pairs a tag with its row id. Only the two accepted tags remain;
            // L-2 and P-1 are gone.
            Assert.Equal(new[] { "L-1 " + line, "V-1 " + valve }, reg.Rows.Select(r => r["Tag"] + " " + r["TaggedRowId"]).OrderBy(t => t));
            // P-1 is free again after the reject, but V-1 still belongs to the valve.
            SetTag(line, "P-1");
            Assert.Equal(DLStatus.DuplicatedTag, Assert.Throws<DLException>(() => SetTag(line, "V-1")).ErrorCode);
        }

        [Fact]
        public void AFailedCreateLeavesNoRow()
        {
            PnPDatabase db = f.Dlm.GetPnPDatabase();
            // Volume is an int column, so the value lots can't be stored and the create fails with
            // InvalidArgument.
            db.Tables["PipeLines"].AddColumn("Volume", typeof(int), false);
            SetTag(f.Row(f.A, "PipeLines"), "L-1");
            int rows = db.Tables["PipeLines"].Rows.Count();
            DLException bad = Assert.Throws<DLException>(() => f.Dlm.CreateLinkSetProperties(f.B, "PipeLines", new StringCollection { "Tag", "Volume" }, new StringCollection { "L-2", "lots" }));
            Assert.Equal(DLStatus.InvalidArgument, bad.ErrorCode);
            Assert.Equal(DLStatus.DuplicatedTag, Assert.Throws<DLException>(() => f.Dlm.CreateLinkSetProperties(f.B, "PipeLines", new StringCollection { "Tag" }, new StringCollection { "L-1" })).ErrorCode);
            // Neither failed create leaves a row or a link behind, and the last call shows the
            // same create with valid values succeeds.
            Assert.Equal(rows, db.Tables["PipeLines"].Rows.Count());
            Assert.False(f.Dlm.HasLinks(f.Dlm.MakeAcPpObjectId(f.B)));
            f.Dlm.CreateLinkSetProperties(f.B, "PipeLines", new StringCollection { "Tag", "Volume" }, new StringCollection { "L-2", "5" });
        }

        [Fact]
        public void MetadataChangesAreStampedAndCommittedOrRejected()
        {
            int line = f.Row(f.A, "PipeLines");
            // Accepting metadata stamps ChangeTime in the drawing's properties.
            f.Dlm.AcceptMetadataChanges();
            Assert.False(string.IsNullOrEmpty(f.Dlm.GetDrawingProperties(dwg).Single(p => p.Key == "ChangeTime").Value));
            f.Dlm.SetProperties(line, new StringCollection { "Spec" }, new StringCollection { "CS300" });
            f.Dlm.Unlink(f.Dlm.MakeAcPpObjectId(f.A), false);
            // The Spec edit and the unlink made after that stamp are both undone.
            f.Dlm.RejectMetadataChanges();
            Assert.Equal("", Get(line, "Spec"));
            Assert.Equal(line, f.Dlm.FindAcPpRowId(f.A));
            Assert.Empty(f.Dlm.GetPnPDatabase().GetChangedRowIds());
        }

        private PnPSyncConflicts Reenlist()
        {
            // Gives the cached drawing row a new save stamp so it no longer matches the drawing.
            // Re-adding the drawing then merges its blob and fills in conflicts, which start as
            // null.
            f.Dlm.GetPnPDatabase().Tables["PnPDrawings"].Find(dwg)["SaveStamp"] = Guid.NewGuid().ToString("B");
            f.Dlm.UnenlistDrawing(f.Db);
            PnPSyncConflicts conflicts = null;
            f.Dlm.AddDrawing(f.Db, null, true, true, ref conflicts);
            return conflicts;
        }

        [Fact]
        public void BlobSavedApartIsMergedBackThroughTheResolverAndMappings()
        {
            int line = f.Row(f.A, "PipeLines");
            SetTag(line, "L-1");
            f.Dlm.AcceptChanges(dwg);
            f.Dlm.SetProperties(line, new StringCollection { "Tag" }, new StringCollection { "L-2" });
            // The blob holds the accepted L-1, so re-enlisting reverts the unaccepted L-2 and
            // reports one resolved conflict.
            PnPSyncConflicts conflicts = Reenlist();
            Assert.Equal("L-1", Get(line, "Tag"));
            Assert.True(conflicts.Single().Resolved);

            int other = f.Dlm.CreateLink(f.B, "PipeLines");
            Assert.Equal(DLStatus.DuplicatedTag, Assert.Throws<DLException>(() => SetTag(other, "L-1")).ErrorCode);
            int target = other;
            // The handler maps the blob's line row onto other and overrides Spec. While another
            // row holds L-1, the merge reports DuplicatedTag and Spec stays empty.
            f.Dlm.BlobMerging += (s, e) =>
            {
                Assert.Equal("PipeLines", e.BlobDatabase.GetRow(line).Table.Name);
                MergeTarget mt = new MergeTarget(target);
                mt.AddValueOverride("Spec", "CS600");
                e.AddMapEntry(line, mt);
            };
            conflicts = Reenlist();
            Assert.Equal(DLStatus.DuplicatedTag, ((DLException)conflicts.Single().Error).ErrorCode);
            Assert.Equal("", Get(other, "Spec"));

            // Clearing the line's tag frees L-1, so the mapped merge goes through: other gets the
            // blob's tag and the overridden Spec.
            SetTag(line, "");
            conflicts = Reenlist();
            Assert.Equal(other, conflicts.Single().TargetRowId);
            Assert.Equal("CS600", Get(other, "Spec"));
            Assert.Equal("L-1", Get(other, "Tag"));

            // A row id the project has not handed out yet: the merge makes that row, and later rows get ids past it.
            SetTag(other, "");
            target = f.Dlm.CreateItem("Probe", "p") + 2;
            Assert.Null(Reenlist().Single().Error);
            Assert.Equal("L-1", Get(target, "Tag"));
            f.Dlm.CreateLink(f.Db.AddDBObject(new Entity()), "PipeLines");
            // All row ids across all tables are distinct, so the new link did not reuse the id the
            // merge created.
            List<int> ids = f.Dlm.GetPnPDatabase().Tables.SelectMany(t => t.Rows).Select(r => r.RowId).ToList();
            Assert.Equal(ids.Count, ids.Distinct().Count());

            // With a different resolver and a handler that cancels merging, re-enlisting reports
            // no conflicts and the unaccepted Spec X survives.
            f.Dlm.ConflictResolver = new DrawingBlobMergeConflictResolver();
            f.Dlm.BlobMerging += (s, e) => e.Cancel = true;
            f.Dlm.SetProperties(other, new StringCollection { "Spec" }, new StringCollection { "X" });
            Assert.Null(Reenlist());
            Assert.Equal("X", Get(other, "Spec"));
        }

        [Fact]
        public void TagsGoThroughTheRegistry()
        {
            // The fixture's project has a single registry.
            Assert.Equal(new[] { "PnIdTags" }, f.Dlm.TagRegistryNames.Cast<string>());
            List<TagRegistryEventArgs> asked = new List<TagRegistryEventArgs>();
            List<ErrorOccurredEventArgs> errors = new List<ErrorOccurredEventArgs>();
            // For the value auto the handler proposes L-7 as candidate, and the candidate is what
            // gets stored.
            f.Dlm.TagRegistryEventOccurred += (s, e) => { asked.Add(e); if (e.TagValue == "auto") e.CandidateTagValue = "L-7"; };
            f.Dlm.ErrorOccurred += (s, e) => errors.Add(e);
            int line = f.Row(f.A, "PipeLines"), valve = f.Row(f.B, "HandValves");
            PnPTable reg = f.Dlm.GetPnPDatabase().Tables["PnPTagRegistry"];

            SetTag(line, "auto");
            Assert.Equal("L-7", Get(line, "Tag"));
            Assert.Equal(TagRegistryAction.AssignButCandidateTag, asked[0].Action);
            Assert.False(asked[0].Cancel);
            Assert.Equal("PipeLines", asked[0].TableName);
            Assert.Equal(line, asked[0].RowId);
            Assert.Equal(line, (int)reg.Rows.Single()["TaggedRowId"]);

            // A tag already taken throws DuplicatedTag and raises ErrorOccurred once, with
            // DLM_DUPLICATED_TAG and the tag in the message.
            DLException dup = Assert.Throws<DLException>(() => SetTag(valve, "L-7"));
            Assert.Equal(DLStatus.DuplicatedTag, dup.ErrorCode);
            Assert.Equal(DataLinksManager.DLM_DUPLICATED_TAG, errors.Single().ErrorCode);
            Assert.Contains("L-7", errors[0].ErrorMessage);

            // V-? adds no registry row.
            SetTag(valve, "V-?");
            Assert.Single(reg.Rows);
            // Retagging the line frees L-7, which the valve can then take.
            SetTag(line, "L-8");
            SetTag(valve, "L-7");
            Assert.Equal(2, reg.Rows.Count());
            // An empty tag and the unlink each remove their registry row.
            SetTag(line, "");
            f.Dlm.Unlink(f.Dlm.MakeAcPpObjectId(f.B), true);
            Assert.Empty(reg.Rows);
        }

        [Fact]
        public unsafe void AcceptorCountersHoldBackTheNotificationsTheyName()
        {
            int line = f.Row(f.A, "PipeLines");
            // Reaches the manager's internal state through its native handle.
            DataLinksState state = (DataLinksState)NativeHandles.Get(GetImp());
            // While row-deleting handling is stopped, deleting the line's row leaves its link in
            // place.
            state.Acceptor.StopHandlingRowDeletingEvents();
            f.Dlm.GetPnPDatabase().GetRow(line).Delete();
            Assert.True(f.Dlm.HasLinks(line));
            state.Acceptor.StartHandlingRowDeletingEvents();
            // HandlingSuppressed reports the stop. Handling is started again before the valve
            // check, where deleting the row drops its link and raises one RowDeleted.
            state.Acceptor.StopHandlingEvents();
            Assert.True(state.Acceptor.HandlingSuppressed());
            state.Acceptor.StartHandlingEvents();
            int valve = f.Row(f.B, "HandValves");
            List<DataLinkEventArgs> removed = new List<DataLinkEventArgs>();
            f.Dlm.DataLinkOperationOccurred += (s, e) => removed.Add(e);
            f.Dlm.GetPnPDatabase().GetRow(valve).Delete();
            Assert.False(f.Dlm.HasLinks(valve));
            Assert.Equal(DataLinkAction.RowDeleted, removed.Single().Action);
        }

        private unsafe AcPpDataLinksManagerImp* GetImp()
        {
            // CheckDisposed returns the native implementation pointer that NativeHandles maps to
            // the state.
            return f.Dlm.CheckDisposed();
        }
    }
}
