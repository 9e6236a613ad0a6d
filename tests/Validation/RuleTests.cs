/*
 * Runs each registered rule on a drawing that sets a failing case beside a passing one. The rules
 * covered are LinesTerminated, SizeMismatch, SpecMismatch, AssetsFullyConnected,
 * ValidFlowDirection, ValidAnnotations and OffPageResolved. After each run the tests check the
 * type, object, point, issue objects and order of the errors. The helpers Joint, Inline and
 * Connector build repeated layouts: two lines related to one asset, an asset between two
 * pipelines, and an off-page connector with its pipeline and line group. Link ids from the
 * fixture's out parameters feed f.Relate, and f.Pp turns ObjectIds into the values the errors
 * carry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.ProcessPower.DataLinks;
using Autodesk.ProcessPower.PnIDObjects;
using Autodesk.ProcessPower.Styles;
using Xunit;
using static Tests.Validation.ValidationFixture;

namespace Tests.Validation
{
    using Autodesk.ProcessPower.PnIDDwgValidation;

    /// <summary>Each rule, as ValidationSingleton registers it, on a drawing with its case and beside one without.</summary>
    [Collection("Validation")]
    public class RuleTests : IDisposable
    {
        /// <summary>
        /// A fresh fixture for every test, disposed after it.
        /// </summary>
        private readonly ValidationFixture f = new ValidationFixture();
        public void Dispose() { f.Dispose(); }

        [Fact]
        public void LinesTerminated_OpenEndsGiveOneErrorEach_EndlinesCloseThem()
        {
            // The open line carries the tag L-1 and has no endlines. The closed line gets endlines
            // on the valves that sit at both of its ends.
            ObjectId open = f.Line("PipeLines", out _, "Tag=L-1", P(0, 0), P(10, 0));
            ObjectId closed = f.Line("PipeLines", out _, "", P(0, 10), P(10, 10));
            ObjectId a = f.Asset("HandValves", out _, "", P(0, 10), P(0, 10));
            ObjectId b = f.Asset("HandValves", out _, "", P(10, 10), P(10, 10));
            f.Get<LineSegment>(closed).AddEndline(b, P(10, 10));
            f.Get<LineSegment>(closed).AddEndline(a, P(0, 10));

            List<DrawingError> errors = f.Run(Rules.LinesTerminated.Guid);

            Assert.All(errors, e => Assert.IsType<DrawingErrorLineNotTerminated>(e));
            // One error for each open end, start point first, and both on the open line. The
            // display name comes from the line's Tag.
            Assert.Equal(new[] { P(0, 0), P(10, 0) }, errors.Select(e => e.Point));
            Assert.All(errors, e => Assert.Equal(f.Pp(open), e.ObjectId));
            Assert.Equal("L-1", errors[0].DisplayName);
        }

        [Fact]
        public void LinesTerminated_OneEndlineOnAnAssetPointClosesThatEndOnly()
        {
            ObjectId line = f.Line("PipeLines", out _, "", P(0, 0), P(10, 0));
            ObjectId valve = f.Asset("HandValves", out _, "", P(12, 0), P(10, 0), P(14, 0));
            // The endline sits on the valve's attachment point at (10, 0), so only the start (0,
            // 0) is still open.
            f.Get<LineSegment>(line).AddEndline(valve, P(10, 0));

            List<DrawingError> errors = f.Run(Rules.LinesTerminated.Guid);

            Assert.Equal(new[] { P(0, 0) }, errors.Select(e => e.Point));
        }

        /// <summary>Lines A (4, CS) and B (given size) meet at a valve or reducer: A's end asset, B's start asset.</summary>
        private ObjectId Joint(string assetClass, string assetProps, string bProps, out ObjectId lineB)
        {
            // Line A runs from (0, 0) to (10, 0) and line B from (12, 0) to (20, 0). The asset
            // sits at (11, 0) with attachment points at (10, 0) and (12, 0). It is related as A's
            // end asset and as B's start asset.
            int a, b, v;
            f.Line("PipeLines", out a, "Size=4;Spec=CS", P(0, 0), P(10, 0));
            lineB = f.Line("PipeLines", out b, bProps, P(12, 0), P(20, 0));
            ObjectId valve = f.Asset(assetClass, out v, assetProps, P(11, 0), P(10, 0), P(12, 0));
            f.Relate("LineEndAsset", "Line", a, "Asset", v);
            f.Relate("LineStartAsset", "Line", b, "Asset", v);
            return valve;
        }

        [Fact]
        public void SizeMismatch_PlainAssetAgainstTheLine()
        {
            ObjectId lineB;
            // The valve matches A (4, CS), but B has size 3, so only one size error is expected.
            // It sits on the valve and names line B as its issue object.
            ObjectId valve = Joint("HandValves", "Size=4;Spec=CS;Tag=V-1", "Size=3;Spec=CS", out lineB);

            List<DrawingError> errors = f.Run(Rules.SizeMismatch.Guid, Rules.SpecMismatch.Guid);

            DrawingErrorSizeMismatchBasic e = Assert.IsType<DrawingErrorSizeMismatchBasic>(Assert.Single(errors));
            Assert.Equal(f.Pp(valve), e.ObjectId);
            Assert.Equal(new[] { f.Pp(lineB) }, e.IssueObjectIds);
            Assert.Equal("V-1", e.DisplayName);
            Assert.Equal("Size", e.FixErrorInheritProperty);
            LinkedList<ValidationDetail> details = new LinkedList<ValidationDetail>();
            Assert.True(e.TryGetDetails(details));
            // The details carry the error's name, the asset size "4" and the line size "3", in
            // that order.
            Assert.Equal(new[] { e.Name, "4", "3" }, details.Select(d => d.Value));
        }

        [Fact]
        public void SizeMismatch_ReducerInletSideReadsSize2()
        {
            // Line B, the reducer's start-asset side, is compared with Size2 (3) rather than Size
            // (4). That gives AssetSize 3 and LineSize 2. Line A's size 4 matches Size and adds no
            // error.
            ObjectId reducer = Joint("Reducers", "Size=4;Size2=3;Spec=CS", "Size=2;Spec=CS", out _);

            List<DrawingError> errors = f.Run(Rules.SizeMismatch.Guid);

            DrawingErrorSizeMismatchReducer e = Assert.IsType<DrawingErrorSizeMismatchReducer>(Assert.Single(errors));
            Assert.Equal(f.Pp(reducer), e.ObjectId);
            Assert.Equal("3", e.AssetSize);
            Assert.Equal("2", e.LineSize);
        }

        [Fact]
        public void SizeMismatch_MatchingReducerGivesNoError()
        {
            // A (4) matches Size and B (3) matches Size2, and all specs are CS, so neither rule
            // reports.
            Joint("Reducers", "Size=4;Size2=3;Spec=CS", "Size=3;Spec=CS", out _);
            Assert.Empty(f.Run(Rules.SizeMismatch.Guid, Rules.SpecMismatch.Guid));
        }

        [Fact]
        public void SpecMismatch_PlainAndBreak()
        {
            // Valve SS between two CS lines: the valve gets one basic spec error for each line.
            ObjectId valve = Joint("HandValves", "Size=4;Spec=SS", "Size=4;Spec=CS", out _);
            int c, r;
            f.Line("PipeLines", out c, "Size=4;Spec=CS", P(0, 50), P(10, 50));
            // Line C (CS) ends at a reducer with spec LT. This is expected as the single break
            // error, with AssetSpec LT and LineSpec CS, so three errors in all.
            ObjectId reducer = f.Asset("Reducers", out r, "Size=4;Size2=4;Spec=LT", P(10, 50), P(10, 50));
            f.Relate("LineEndAsset", "Line", c, "Asset", r);

            List<DrawingError> errors = f.Run(Rules.SpecMismatch.Guid);

            Assert.Equal(2, errors.Count(e => e is DrawingErrorSpecMismatchBasic && e.ObjectId.Equals(f.Pp(valve))));
            DrawingError brk = Assert.Single(errors, e => e is DrawingErrorSpecMismatchBreak);
            Assert.Equal(f.Pp(reducer), brk.ObjectId);
            Assert.Equal(new[] { "LT", "CS" }, new[] { brk.AssetSpec, brk.LineSpec });
            Assert.Equal(3, errors.Count);
        }

        [Fact]
        public void AssetsFullyConnected_PointsOffTheirLinesAndLoneBlindFlanges()
        {
            int capped, line;
            // valveOpen has attachment points but no line. valveOn is attached to a segment that
            // spans both of its points.
            ObjectId valveOpen = f.Asset("HandValves", out _, "", P(5, 20), P(0, 20), P(10, 20));
            ObjectId valveOn = f.Asset("HandValves", out _, "", P(5, 0), P(0, 0), P(10, 0));
            ObjectId seg = f.Line("PipeLines", out line, "", P(-10, 0), P(20, 0));
            f.Get<Asset>(valveOn).AddLineSegment(seg);
            // The lone blind flange has no line. The capped one is the end asset of the line at
            // (20, 0) and passes.
            ObjectId flangeLone = f.Asset("BlindFlange", out _, "", P(50, 50), P(50, 50));
            f.Asset("BlindFlange", out capped, "", P(20, 0), P(20, 0));
            f.Relate("LineEndAsset", "Line", line, "Asset", capped);

            List<DrawingError> errors = f.Run(Rules.AssetsFullyConnected.Guid);

            Assert.All(errors, e => Assert.IsType<DrawingErrorApparentConnection>(e));
            // Only the unconnected valve and the lone flange are reported, in that order.
            Assert.Equal(new[] { f.Pp(valveOpen), f.Pp(flangeLone) }, errors.Select(e => e.ObjectId));
        }

        [Fact]
        public void AssetsFullyConnected_AssetsWithoutPointsNeedAPipeline_JoinTypeNoneIsSkipped()
        {
            ObjectId seg = f.Line("PipeLines", out _, "", P(0, 0), P(20, 0));
            // These Equipment assets are given only a position. The pump has no pipeline and is
            // reported, and fed is attached to one.
            ObjectId pump = f.Asset("Equipment", out _, "", P(5, 5));
            ObjectId fed = f.Asset("Equipment", out _, "", P(5, 0));
            f.Get<Asset>(fed).AddLineSegment(seg);
            ObjectId loose = f.Asset("Equipment", out _, "", P(5, 9));
            // loose has no line either, but its style has JoinType.None, so it is expected to be
            // skipped.
            ObjectId none = f.Db.AddDBObject(new AssetStyle { JoinType = JoinType.None });
            f.Get<Asset>(loose).StyleId = none;

            List<DrawingError> errors = f.Run(Rules.AssetsFullyConnected.Guid);

            Assert.Equal(new[] { f.Pp(pump) }, errors.Select(e => e.ObjectId));
        }

        [Fact]
        public void AssetsFullyConnected_BreakersConnectorsInstrumentsAndGaps()
        {
            int l1, pin, brk, con, conOff;
            ObjectId line = f.Line("PipeLines", out l1, "", P(0, 0), P(20, 0));
            ObjectId signal = f.Line("SignalLines", out _, "", P(0, 20), P(20, 20));
            // Both the pin and the breaker are related to l1 as segment breaks; only the breaker
            // is expected in the errors.
            f.Asset("Pins", out pin, "", P(10, 0), P(10, 0));
            f.Relate("SegmentBreak", "Break", pin, "Line", l1);
            ObjectId breaker = f.Asset("LineBreakers", out brk, "", P(5, 0), P(5, 0));
            f.Relate("SegmentBreak", "Break", brk, "Line", l1);
            // The connector at (0, 0) sits on l1's start and passes. The one at (0, 5) is related
            // to l1 but lies off it and is reported.
            f.Asset("Connectors", out con, "", P(0, 0), P(0, 0));
            f.Relate("LineOffPageConnector", "OffPageConnector", con, "Line", l1);
            ObjectId off = f.Asset("Connectors", out conOff, "", P(0, 5), P(0, 5));
            f.Relate("LineOffPageConnector", "OffPageConnector", conOff, "Line", l1);
            // Assets attached to the signal line, or used as l1's inline gap, pass. The loose
            // instrument, the unattached gap at (90, 90) and the inline instrument on the pipeline
            // are reported.
            f.Get<Asset>(f.Asset("Instrumentation", out _, "", P(20, 20), P(20, 20))).AddLineSegment(signal);
            ObjectId loose = f.Asset("Instrumentation", out _, "", P(50, 50), P(50, 50));
            f.Get<Asset>(f.Asset("Gap", out _, "", P(5, 20))).AddLineSegment(signal);
            f.Get<LineSegment>(line).AddInlineGap(P(15, 0), f.Asset("Gap", out _, "", P(70, 70)), ObjectId.Null);
            ObjectId gap = f.Asset("Gap", out _, "", P(90, 90));
            f.Get<Asset>(f.Asset("InlineInstruments", out _, "", P(10, 20))).AddLineSegment(signal);
            ObjectId onPipe = f.Asset("InlineInstruments", out _, "", P(12, 0));
            f.Get<Asset>(onPipe).AddLineSegment(line);

            List<DrawingError> errors = f.Run(Rules.AssetsFullyConnected.Guid);

            // The expected errors follow the order in which the failing assets were created.
            Assert.Equal(new[] { f.Pp(breaker), f.Pp(off), f.Pp(loose), f.Pp(gap), f.Pp(onPipe) }, errors.Select(e => e.ObjectId));
        }

        [Fact]
        public void ValidFlowDirection_LinesMeetingHeadOnAndCorrectChains()
        {
            // a runs toward (10, 0) and b also runs toward (10, 0), so the two meet head-on there.
            // The pair at y = 30 chains end to start, and the signal line adds no error.
            ObjectId a = f.Line("PipeLines", out _, "", P(0, 0), P(10, 0));
            ObjectId b = f.Line("PipeLines", out _, "", P(20, 0), P(10, 0));
            f.Line("PipeLines", out _, "", P(0, 30), P(10, 30));
            f.Line("PipeLines", out _, "", P(10, 30), P(20, 30));
            f.Line("SignalLines", out _, "", P(20, 0), P(30, 0));

            DrawingErrorFlowDirectionConflict e = Assert.IsType<DrawingErrorFlowDirectionConflict>(Assert.Single(f.Run(Rules.ValidFlowDirection.Guid)));
            Assert.Equal(P(10, 0), e.Point);
            Assert.Equal(new[] { f.Pp(a), f.Pp(b) }, e.IssueObjectIds);
        }

        [Fact]
        public void ValidFlowDirection_AnEndlineOnAnAssetDoesNotStopTheRule()
        {
            ObjectId valve = f.Asset("HandValves", out _, "", P(12, 50), P(10, 50), P(14, 50));
            ObjectId feed = f.Line("PipeLines", out _, "", P(0, 50), P(10, 50));
            // The feed line's endline on the valve comes before the head-on pair; the single error
            // at (10, 0) shows the rule still reaches it.
            f.Get<LineSegment>(feed).AddEndline(valve, P(10, 50));
            f.Line("PipeLines", out _, "", P(0, 0), P(10, 0));
            f.Line("PipeLines", out _, "", P(20, 0), P(10, 0));

            Assert.Equal(P(10, 0), Assert.Single(f.Run(Rules.ValidFlowDirection.Guid)).Point);
        }

        /// <summary>An asset between two pipelines: in at its first attachment point, out at its second, or both reversed.</summary>
        private ObjectId Inline(string cls, double y, bool reversed)
        {
            // Not reversed: a runs from (-10, y) into the first point (0, y), and b leaves the
            // second point (10, y) toward (20, y). Reversed turns both lines around, so flow
            // enters at (10, y) and leaves at (0, y).
            ObjectId valve = f.Asset(cls, out _, "", P(5, y), P(0, y), P(10, y));
            ObjectId a = reversed ? f.Line("PipeLines", out _, "", P(0, y), P(-10, y)) : f.Line("PipeLines", out _, "", P(-10, y), P(0, y));
            ObjectId b = reversed ? f.Line("PipeLines", out _, "", P(20, y), P(10, y)) : f.Line("PipeLines", out _, "", P(10, y), P(20, y));
            f.Get<Asset>(valve).AddLineSegment(a);
            f.Get<Asset>(valve).AddLineSegment(b);
            return valve;
        }

        [Fact]
        public void ValidFlowDirection_AssetsAgainstTheirOwnInletAndOutlet()
        {
            // A check valve the right way round passes, and a reversed one is reported. A reversed
            // hand valve passes.
            Inline("CheckValves", 0, false);
            ObjectId backwards = Inline("CheckValves", 20, true);
            Inline("HandValves", 40, true);
            ObjectId bothIn = f.Asset("HandValves", out _, "", P(5, 60), P(0, 60), P(10, 60));
            // Both lines end at the valve, so both flow into it. The error on bothIn names a and b
            // as its issue objects.
            ObjectId a = f.Line("PipeLines", out _, "", P(-10, 60), P(0, 60));
            ObjectId b = f.Line("PipeLines", out _, "", P(20, 60), P(10, 60));
            f.Get<Asset>(bothIn).AddLineSegment(a);
            f.Get<Asset>(bothIn).AddLineSegment(b);

            List<DrawingError> errors = f.Run(Rules.ValidFlowDirection.Guid);

            Assert.Equal(new[] { f.Pp(backwards), f.Pp(bothIn) }, errors.Select(e => e.ObjectId));
            Assert.Equal(new[] { f.Pp(a), f.Pp(b) }, errors[1].IssueObjectIds);
        }

        [Fact]
        public void ValidAnnotations_FarTagAndErasedTarget_NearCrossingLineTagAndFreeStandingPass()
        {
            // The valve's position is (0, 0). gone is erased later, which leaves the tag at (0,
            // 52) attached to an erased asset.
            ObjectId valve = f.Asset("HandValves", out _, "", P(0, 0), P(-5, 0), P(5, 0));
            ObjectId gone = f.Asset("HandValves", out _, "", P(0, 50), P(-5, 50), P(5, 50));
            DBText far = new DBText { Position = P(100, 0), TextString = "V-1" };
            DBText near = new DBText { Position = P(3, 2), TextString = "V-1" };
            DBText orphan = new DBText { Position = P(0, 52), TextString = "V-2" };
            DBText free = new DBText { Position = P(300, 0), TextString = "NOTE" };
            PnIDAnnotation.Attach(far, valve, false);
            PnIDAnnotation.Attach(near, valve, false);
            PnIDAnnotation.Attach(orphan, gone, false);
            // Attached to ObjectId.Null with the flag set; this free-standing note is expected to
            // pass.
            PnIDAnnotation.Attach(free, ObjectId.Null, true);
            // A 50-character tag beside the valve, and a tag 2 units from a 200-long pipe, are
            // both expected to pass.
            DBText crossing = new DBText { Position = new Autodesk.AutoCAD.Geometry.Point3d(6, -0.5, 0), TextString = new string('X', 50) };
            PnIDAnnotation.Attach(crossing, valve, false);
            f.Db.AddDBObject(crossing);
            ObjectId pipe = f.Line("PipeLines", out _, "", P(0, 100), P(200, 100));
            DBText lineTag = new DBText { Position = P(150, 102), TextString = "L-1" };
            PnIDAnnotation.Attach(lineTag, pipe, false);
            f.Db.AddDBObject(lineTag);
            ObjectId farId = f.Db.AddDBObject(far), orphanId = f.Db.AddDBObject(orphan);
            f.Db.AddDBObject(near);
            f.Db.AddDBObject(free);
            // Erased after the tags are attached and added, so the orphan still refers to it.
            f.Get<Asset>(gone).Erase();

            List<DrawingError> errors = f.Run(Rules.ValidAnnotations.Guid);

            Assert.All(errors, e => Assert.IsType<DrawingErrorOrphanedAnnotation>(e));
            // Sorting by dbHandle makes the comparison independent of the order in which the rule
            // reports.
            Assert.Equal(new[] { f.Pp(farId), f.Pp(orphanId) }, errors.Select(e => e.ObjectId).OrderBy(p => p.dbHandle));
            DrawingError farError = errors.Single(e => e.ObjectId.Equals(f.Pp(farId)));
            // 100 is the distance from the tag at (100, 0) to the valve's position (0, 0);
            // measured from an attachment point it would be 95 or 105.
            Assert.Equal(100f, farError.OffsetToTarget);
            Assert.Equal(new[] { f.Pp(valve) }, farError.IssueObjectIds);
            // The orphan's target is erased, so the error names no issue object.
            Assert.Empty(errors.Single(e => e.ObjectId.Equals(f.Pp(orphanId))).IssueObjectIds);
        }

        /// <summary>A connector on its own pipeline, in a line group with the line number.</summary>
        private int Connector(double y, string lineNumber, out ObjectId id)
        {
            // Places a connector at (0, y) on a pipeline from (0, y) to (10, y). It creates a
            // PipeLineGroup link set with the LineNumber property, keyed by the segment's handle
            // in this drawing. It relates the group to the line and returns the connector's link
            // id.
            int c, line;
            id = f.Asset("Connectors", out c, "", P(0, y), P(0, y));
            ObjectId seg = f.Line("PipeLines", out line, "", P(0, y), P(10, y));
            f.Relate("LineOffPageConnector", "OffPageConnector", c, "Line", line);
            int group = f.Dlm.CreateLinkSetProperties(new PpObjectId(f.DwgId, seg.Handle.Value, 1), "PipeLineGroup",
                new System.Collections.Specialized.StringCollection { "LineNumber" }, new System.Collections.Specialized.StringCollection { lineNumber });
            f.Relate("PipeLineGroupRelationship", "PipeLineGroup", group, "PipeLine", line);
            return c;
        }

        [Fact]
        public void OffPageResolved_UnpairedAndDifferentLineNumbers()
        {
            ObjectId lone, c, d;
            // The lone connector has no partner and is reported. The 200/200 pair matches, and
            // both connectors of the 300/301 pair are reported.
            Connector(0, "100", out lone);
            f.Relate("ConnectorsRelationship", "Connector1", Connector(10, "200", out _), "Connector2", Connector(20, "200", out _));
            f.Relate("ConnectorsRelationship", "Connector1", Connector(30, "300", out c), "Connector2", Connector(40, "301", out d));

            List<DrawingError> errors = f.Run(Rules.OffPageResolved.Guid);

            Assert.All(errors, e => Assert.IsType<DrawingErrorUnresolvedOffPageConnector>(e));
            Assert.Equal(new[] { f.Pp(lone), f.Pp(c), f.Pp(d) }, errors.Select(e => e.ObjectId));
        }

        [Fact]
        public void OffPageResolved_PartnersInADrawingThatIsNotOpenAreComparedToo()
        {
            // A second database is enlisted with the data-links manager so that links and
            // relationships can be made on its objects.
            Database other = new Database(true, true);
            f.Dlm.EnlistDrawing(other, null, true);
            // Builds a partner connector and pipeline in the other drawing from plain entities,
            // linked by class name, with a line group carrying the given number.
            int Partner(string lineNumber)
            {
                int c = f.Dlm.CreateLink(other.AddDBObject(new Entity()), "Connectors");
                ObjectId seg = other.AddDBObject(new Entity());
                int line = f.Dlm.CreateLink(seg, "PipeLines");
                f.Relate("LineOffPageConnector", "OffPageConnector", c, "Line", line);
                int group = f.Dlm.CreateLinkSetProperties(new PpObjectId(f.Dlm.GetDrawingId(other), seg.Handle.Value, 1), "PipeLineGroup",
                    new System.Collections.Specialized.StringCollection { "LineNumber" }, new System.Collections.Specialized.StringCollection { lineNumber });
                f.Relate("PipeLineGroupRelationship", "PipeLineGroup", group, "PipeLine", line);
                return c;
            }
            ObjectId differs;
            f.Relate("ConnectorsRelationship", "Connector1", Connector(0, "200", out _), "Connector2", Partner("200"));
            f.Relate("ConnectorsRelationship", "Connector1", Connector(10, "300", out differs), "Connector2", Partner("301"));
            // The other drawing is unenlisted before the run. Only the open drawing's connector in
            // the 300/301 pair is expected, and the 200/200 pair passes.
            f.Dlm.UnenlistDrawing(other);

            Assert.Equal(new[] { f.Pp(differs) }, f.Run(Rules.OffPageResolved.Guid).Select(e => e.ObjectId));
        }
    }
}
