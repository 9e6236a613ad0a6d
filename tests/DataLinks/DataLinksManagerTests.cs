/*
 * Exercises the data-links manager against a temp project that is built fresh for each test. The
 * tests cover drawing enlistment and ids, conversion between drawing object ids and plant object
 * ids, links between entities and rows, property access, relationships, failure statuses and the
 * value semantics of plant object ids. Most tests first enlist the fixture drawing read-write with
 * AddDrawing, because CreateLink fails with DrawingNotEnlisted without it.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.ProcessPower.DataLinks;
using Autodesk.ProcessPower.DataObjects;
using Xunit;

namespace Tests.DataLinks
{
    public class DataLinksManagerTests : IDisposable
    {
        /// <summary>
        /// xUnit creates one instance per test, so each test gets its own project folder, and
        /// Dispose removes it.
        /// </summary>
        private readonly DataLinksFixture f = new DataLinksFixture();
        public void Dispose() { f.Dispose(); }

        [Fact]
        public void ManagerSettingsHoldAndCloseDisposesEveryMember()
        {
            Assert.Equal("PnId", f.Dlm.Name);
            f.Dlm.Automanage = false;
            f.Dlm.EnableCaching = false;
            Assert.False(f.Dlm.Automanage);
            Assert.False(f.Dlm.EnableCaching);
            f.Dlm.Upgrade();
            f.Dlm.Close();
            // After Close, each member tried here throws ObjectDisposedException: properties,
            // queries and a second Close.
            Assert.Throws<ObjectDisposedException>(() => f.Dlm.Name);
            Assert.Throws<ObjectDisposedException>(() => f.Dlm.GetDrawingId(f.Db));
            Assert.Throws<ObjectDisposedException>(() => f.Dlm.FindAcPpObjectIds(1));
            Assert.Throws<ObjectDisposedException>(() => f.Dlm.Close());
        }

        [Fact]
        public void EnlistingGivesIdsModesAndDrawingProperties()
        {
            Database other = new Database(true, true);
            // -1 means the drawing is not enlisted.
            Assert.Equal(-1, f.Dlm.GetDrawingId(other));
            f.Dlm.EnlistDrawing(f.Db, true);
            // The overload without a flag enlists read-only, as the IsDrawingEnlistedAsReadWrite
            // check on other shows.
            f.Dlm.EnlistDrawing(other);
            int id = f.Dlm.GetDrawingId(f.Db);
            Assert.True(id > 0);
            Assert.True(f.Dlm.IsDrawingEnlistedAsReadWrite(f.Db));
            Assert.False(f.Dlm.IsDrawingEnlistedAsReadWrite(other));
            Assert.Same(f.Db, f.Dlm.GetDrawing(id));
            Assert.Equal(new List<Database> { f.Db }, f.Dlm.GetDrawings(id));
            Dictionary<string, string> props = f.Dlm.GetDrawingProperties(id).ToDictionary(p => p.Key, p => p.Value);
            // Guid is the database's fingerprint GUID, and Title is the title set in the fixture.
            Assert.Equal(f.Db.FingerprintGuid, props["Guid"]);
            Assert.Equal("T1", props["Title"]);
            Assert.Equal("T1", DataLinksManager.GetTitleFromDrawing(f.Db));
            Assert.False(DataLinksManager.DrawingHasBlob(f.Db));
            // A fresh database has no saved blob, so the save-timestamp GUID is null both from the
            // drawing and from the manager's cache.
            Assert.Null(DataLinksManager.GetDwgSaveTimestampGuidFromDrawing(f.Db));
            Assert.Null(f.Dlm.GetDwgSaveTimestampGuidFromCache(id));

            f.Dlm.UnenlistDrawing(f.Db);
            Assert.Equal(-1, f.Dlm.GetDrawingId(f.Db));
            // Adding the drawing again after unenlisting gives back the same id as before, not a
            // new one.
            f.Dlm.AddDrawing(f.Db, null, true);
            Assert.Equal(id, f.Dlm.GetDrawingId(f.Db));
            Assert.True(f.Dlm.IsDrawingEnlistedAsReadWrite(f.Db));
            f.Dlm.RemoveDrawing(f.Db);
            // Unlike UnenlistDrawing, RemoveDrawing drops the drawing's record, so its properties
            // can no longer be read.
            Assert.Throws<DLException>(() => f.Dlm.GetDrawingProperties(id));
            int otherId = f.Dlm.GetDrawingId(other);
            // The int overload removes by drawing id, while the call above removes by database.
            f.Dlm.RemoveDrawing(otherId);
            Assert.Equal(-1, f.Dlm.GetDrawingId(other));
        }

        [Fact]
        public void ObjectIdsRoundTripAndDrawingZeroIsTheObjectsDrawing()
        {
            f.Dlm.AddDrawing(f.Db, true);
            int id = f.Dlm.GetDrawingId(f.Db);
            PpObjectId pp = f.Dlm.MakeAcPpObjectId(f.A);
            // A plant object id is the drawing id, the entity handle and a sub-index; a whole
            // entity has sub-index 0.
            Assert.Equal(new PpObjectId(id, f.A.Handle.Value, 0), pp);
            Assert.Equal(f.A, f.Dlm.MakeAcDbObjectId(pp));
            // Handle 999 is not in the drawing, so conversion gives a null ObjectId instead of
            // throwing.
            Assert.True(f.Dlm.MakeAcDbObjectId(new PpObjectId(id, 999)).IsNull);
            Assert.True(f.Dlm.MakeAcPpObjectId(ObjectId.Null).IsNull);
        }

        [Fact]
        public void LinksMakeFindAndRemoveRows()
        {
            f.Dlm.AddDrawing(f.Db, true);
            int dwg = f.Dlm.GetDrawingId(f.Db);
            PnPDatabase db = f.Dlm.GetPnPDatabase();
            int line = f.Dlm.CreateLink(f.A, "PipeLines");
            PnPRow row = db.GetRow(line);
            Assert.Equal("PipeLines", row.Table.Name);
            // CreateLink adds a row to the class's table and gives the row a non-empty PnPGuid.
            Assert.False(string.IsNullOrEmpty(row["PnPGuid"] as string));
            Assert.Equal(line, f.Dlm.FindAcPpRowId(f.A));
            Assert.Equal(new[] { f.Dlm.MakeAcPpObjectId(f.A) }, f.Dlm.FindAcPpObjectIds(line));
            Assert.True(f.Dlm.HasLinks(line) && f.Dlm.HasLinks(line, true) && f.Dlm.HasLinksInDwg(line, dwg));
            // Only the fixture drawing holds links, so a drawing id 100 higher has none.
            Assert.False(f.Dlm.HasLinksInDwg(line, dwg + 100));

            // Sub-index 1 addresses a part of entity A; once it is linked, it is the only sub id
            // listed for A.
            PpObjectId sub = new PpObjectId(dwg, f.A.Handle.Value, 1);
            f.Dlm.Link(sub, line);
            Assert.Equal(new[] { sub }, f.Dlm.SelectObjectSubIds(f.Dlm.MakeAcPpObjectId(f.A)));
            // Linking to a row id that does not exist throws.
            Assert.Throws<DLException>(() => f.Dlm.Link(f.Dlm.MakeAcPpObjectId(f.A), line + 1000));

            int valve = f.Dlm.CreateLinkSetProperties(f.B, "HandValves", new StringCollection { "Tag" }, new StringCollection { "V-1" });
            // Selecting by a base class also returns rows of derived classes: the valve appears
            // under InlineAssets, and both rows appear under EngineeringItems in creation order.
            Assert.Equal(new[] { valve }, f.Dlm.SelectAcPpRowIds(f.Db, "InlineAssets"));
            Assert.Equal(new[] { line, valve }, f.Dlm.SelectAcPpRowIds(dwg, "EngineeringItems"));
            // Maps each class to whether it has rows; false keeps the empty classes, such as
            // Asset, while true leaves them out.
            Dictionary<string, bool> classes = f.Dlm.GetClassesWithContent(null, false);
            Assert.True(classes["HandValves"]);
            Assert.False(classes["Asset"]);
            Assert.False(f.Dlm.GetClassesWithContent(null, true).ContainsKey("Asset"));
            f.Dlm.EnsureRowsLoaded(new PnPRowIdArray(new[] { line, valve }));
            // Row 9999 does not exist, so loading it fails.
            Assert.Throws<DLException>(() => f.Dlm.EnsureRowsLoaded(new PnPRowIdArray(new[] { 9999 })));

            // The false flag removes only the link and keeps the row; the true flag below also
            // deletes the row.
            f.Dlm.Unlink(f.Dlm.MakeAcPpObjectId(f.B), false);
            Assert.NotNull(db.GetRow(valve));
            Assert.False(f.Dlm.HasLinks(valve));
            f.Dlm.Unlink(f.Dlm.MakeAcPpObjectId(f.A), true);
            Assert.Null(db.GetRow(line));
            Assert.Empty(f.Dlm.FindAcPpObjectIds(line));
        }

        [Fact]
        public void LinkMapIsRebuiltByRefresh()
        {
            f.Dlm.AddDrawing(f.Db, true);
            int dwg = f.Dlm.GetDrawingId(f.Db);
            int line = f.Row(f.A, "PipeLines");
            Assert.Equal(line, f.Dlm.FindAcPpRowId(f.A));
            // With one link made, PnPDataLinks has a single row. Editing its DwgHandle changes the
            // table but not the manager's cached map.
            PnPRow link = f.Dlm.GetPnPDatabase().Tables["PnPDataLinks"].Rows.Single();
            link.DataRow["DwgHandle"] = f.B.Handle.Value;
            // The lookup still answers from the cached map.
            Assert.Equal(line, f.Dlm.FindAcPpRowId(f.A));
            f.Dlm.RefreshLinkMap(dwg);
            Assert.Equal(line, f.Dlm.FindAcPpRowId(f.B));
            // After the map is rebuilt from the table, the row maps to B and A has no link left.
            Assert.Throws<DLException>(() => f.Dlm.FindAcPpRowId(f.A));
            PnPQuerySpecification q = DataLinksManager.JoinWithDrawingInfo(new PnPQuerySpecification("PipeLines"));
            // The join adds the link table and then the drawing table, in that order.
            Assert.Equal(new[] { "PnPDataLinks", "PnPDrawings" }, q.JoinedTables);
        }

        [Fact]
        public void PropertiesAreSetAndReadOnePerName()
        {
            f.Dlm.AddDrawing(f.Db, true);
            int line = f.Row(f.A, "PipeLines");
            PpObjectId pp = f.Dlm.MakeAcPpObjectId(f.A);
            f.Dlm.SetProperties(pp, new StringCollection { "Size", "Spec" }, new StringCollection { "4", "CS150" });
            f.Dlm.SetProperties(line, new StringCollection { "Tag" }, new StringCollection { "L-1" });
            // Values come back in the order the names are asked for, not the order they were set
            // in; the object-id and row-id overloads reach the same row.
            Assert.Equal(new[] { "CS150", "L-1", "4" }, f.Dlm.GetProperties(pp, new StringCollection { "Spec", "Tag", "Size" }, true).Cast<string>());
            // A property that was never set reads as an empty string.
            Assert.Equal(new[] { "" }, f.Dlm.GetProperties(line, new StringCollection { "Size" }, false).Cast<string>());
            Dictionary<string, string> all = f.Dlm.GetAllProperties(pp, true).ToDictionary(p => p.Key, p => p.Value);
            // The full set includes PnPID as the row id in text, and both overloads return the
            // same number of pairs.
            Assert.Equal(line.ToString(), all["PnPID"]);
            Assert.Equal("4", all["Size"]);
            Assert.Equal(all.Count, f.Dlm.GetAllProperties(line, true).Count);
            Assert.True(f.Dlm.HasProperty(line, "Spec"));
            Assert.False(f.Dlm.HasProperty(pp, "LineNumber"));
            Assert.Equal("PipeLines", f.Dlm.GetObjectClassname(pp));
            // Setting a property that the class lacks throws.
            Assert.Throws<DLException>(() => f.Dlm.SetProperties(line, new StringCollection { "Nope" }, new StringCollection { "1" }));
        }

        [Fact]
        public void RelationshipsAreMadeReadAndRemovedInEveryForm()
        {
            f.Dlm.AddDrawing(f.Db, true);
            int line = f.Row(f.A, "PipeLines"), valve = f.Row(f.B, "HandValves");
            PpObjectId pa = f.Dlm.MakeAcPpObjectId(f.A), pb = f.Dlm.MakeAcPpObjectId(f.B);
            List<PpCommonRelationship> made = new List<PpCommonRelationship>();
            // Records each relationship created, through the manager's event, so its fields can be
            // checked.
            f.Dlm.DataLinkOperationOccurred += (s, e) => { if (e.Action == DataLinkAction.RelationshipCreated) made.Add(e.Relationship); };

            // The arguments are the type, the first role and row, then the second role and row;
            // the query run from the Asset role gives the line back.
            f.Dlm.Relate("LineStartAsset", "Line", line, "Asset", valve);
            Assert.Equal(new[] { valve }, f.Dlm.GetRelatedRowIds("LineStartAsset", "Line", line, "Asset"));
            Assert.Equal(new[] { line }, f.Dlm.GetRelatedRowIds("LineStartAsset", "Asset", valve, "Line"));
            // A relationship of another type is not returned.
            Assert.Empty(f.Dlm.GetRelatedRowIds("LineEndAsset", "Line", line, "Asset"));
            Assert.Equal(new[] { pb }, f.Dlm.GetRelatedAcPpObjectIds("LineStartAsset", "Line", pa, "Asset"));
            Assert.Equal("LineStartAsset", made[0].Type);
            Assert.Equal(line, made[0].RowId1);
            Assert.Equal("Asset", made[0].Role2);
            f.Dlm.Unrelate("LineStartAsset", "Line", pa, "Asset", pb);
            Assert.Empty(f.Dlm.GetRelatedRowIds(line));

            // The overloads without type and roles also relate the same pair, so line and valve
            // are related twice at this point.
            f.Dlm.Relate(pa, pb);
            f.Dlm.Relate("LineEndAsset", "Line", f.A, "Asset", f.B);
            // Related ids list the valve once per relationship, so duplicates are kept.
            Assert.Equal(new[] { valve, valve }, f.Dlm.GetRelatedRowIds(line));
            Assert.Equal(new[] { pb, pb }, f.Dlm.GetRelatedAcPpObjectIds(pa));
            // Unrelating by row ids removes both relationships of the pair, so unrelating the pair
            // again throws.
            f.Dlm.Unrelate(line, valve);
            Assert.Empty(f.Dlm.GetRelatedRowIds(line));
            Assert.Throws<DLException>(() => f.Dlm.Unrelate(pa, pb));
            // An unknown relationship type throws.
            Assert.Throws<DLException>(() => f.Dlm.Relate("NoSuchType", "Line", line, "Asset", valve));
            f.Dlm.Relate(line, valve);
            f.Dlm.Relate("LineEndAsset", "Line", f.A, "Asset", f.B);
            // Unrelating the typed relationship leaves the untyped one, so the valve is listed
            // once.
            f.Dlm.Unrelate("LineEndAsset", "Line", f.A, "Asset", f.B);
            Assert.Equal(new[] { valve }, f.Dlm.GetRelatedRowIds(line));
            f.Dlm.Unrelate(pa, pb);

            // A relationship can be built on its own: id, type, the first role and row, then the
            // second role and row.
            PpCommonRelationship detached = new PpCommonRelationship(7, "T", "R1", 1, "R2", 2);
            Assert.Equal(7, detached.RelationshipId);
            Assert.Equal(2, detached.RowId2);
        }

        [Fact]
        public void FailuresThrowWithTheirStatus()
        {
            // The static calls also check for null and report NullPointer.
            DLException ex = Assert.Throws<DLException>(() => DataLinksManager.DrawingHasBlob(null));
            Assert.Equal(DLStatus.NullPointer, ex.ErrorCode);
            Assert.Equal(DLStatus.NullPointer, Assert.Throws<DLException>(() => f.Dlm.AddDrawing(null, true)).ErrorCode);
            // CreateLink before any enlistment fails with DrawingNotEnlisted.
            Assert.Equal(DLStatus.DrawingNotEnlisted, Assert.Throws<DLException>(() => f.Dlm.CreateLink(f.A, "PipeLines")).ErrorCode);
            f.Dlm.AddDrawing(f.Db, false);
            // After a read-only enlistment, CreateLink fails as ReadOnlyDrawing and wraps an inner
            // exception.
            DLException ro = Assert.Throws<DLException>(() => f.Dlm.CreateLink(f.A, "PipeLines"));
            Assert.Equal(DLStatus.ReadOnlyDrawing, ro.ErrorCode);
            Assert.NotNull(ro.InnerException);
            // A DLException built without arguments reports Failed.
            Assert.Equal(DLStatus.Failed, new DLException().ErrorCode);
        }

        [Fact]
        public void PpObjectIdsCompareByDrawingHandleAndSubIndex()
        {
            // The default id and PpObjectId.Null are null, but drawing 0 with handle 1 is not.
            Assert.True(PpObjectId.Null.IsNull && new PpObjectId().IsNull);
            Assert.False(new PpObjectId(0, 1).IsNull);
            // The two-argument constructor uses sub-index 0, so it equals the explicit form, and
            // sub-index 1 differs.
            Assert.Equal(new PpObjectId(1, 2, 0), new PpObjectId(1, 2));
            Assert.NotEqual(new PpObjectId(1, 2, 1), new PpObjectId(1, 2));
            // Ordering compares the drawing id first: drawing 1 sorts before drawing 2 even though
            // its handle is higher.
            Assert.True(new PpObjectId(1, 2).CompareTo(new PpObjectId(2, 1)) < 0);
            Assert.Equal(new PpObjectId(3, 4).GetHashCode(), new PpObjectId(3, 4).GetHashCode());
            PpObjectIdArray ids = new PpObjectIdArray();
            ids.AddLast(new PpObjectId(1, 2));
            // Contains on the array finds an equal value built separately.
            Assert.Contains(new PpObjectId(1, 2, 0), ids);
        }
    }
}
