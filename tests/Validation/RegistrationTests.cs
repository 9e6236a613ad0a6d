/*
 * Tests how ValidationSingleton's manager registers rules and groups, and how the enabled-rule
 * settings survive a write, a part save and a project reload. They also check what the
 * AcadPrimitives parent and the allEntities rule report on plain AutoCAD entities, which fields a
 * DrawingError carries, and that one rule writing a failure does not stop the others. Each test
 * builds a drawing through its own ValidationFixture, calls f.Run with rule guids and asserts on
 * the order and fields of the returned errors.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.ProcessPower.PlantInstance;
using Autodesk.ProcessPower.PnIDObjects;
using Autodesk.ProcessPower.ProjectManager;
using Autodesk.ProcessPower.Validation;
using Xunit;
using static Tests.Validation.ValidationFixture;

namespace Tests.Validation
{
    using Autodesk.ProcessPower.PnIDDwgValidation;

    /// <summary>The registry, the settings, the parent rules and what an error carries.</summary>
    [Collection("Validation")]
    public class RegistrationTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance of the class for every test, so each test gets a fresh
        /// fixture, and Dispose releases it afterwards.
        /// </summary>
        private readonly ValidationFixture f = new ValidationFixture();
        public void Dispose() { f.Dispose(); }

        /// <summary>
        /// The twelve child rule guids. Adding allEntities and the two parent guids gives the
        /// fifteen registered rules; adding only the parents gives the default enabled set.
        /// </summary>
        private static readonly string[] Children =
        {
            "annotation", "block", "circle", "line", "polyline", "apparentConnection", "nonTerminatingLine",
            "unresolvedOffPageArrow", "sizeMismatch", "specMismatch", "orphanedAnnotation", "flowDirectionConflict"
        };

        [Fact]
        public void SingletonRegistersFifteenRulesOwnedByTheManagerAndTwoGroups()
        {
            AcPpValidationManager vmgr = ValidationSingleton.Manager;
            // Both sides are sorted, so only the set of guids is checked and not the order of
            // registration.
            Assert.Equal(Children.Concat(new[] { "allEntities", "AcadPrimitives.Guid", "SizeSpecMatch.Guid" }).OrderBy(g => g),
                vmgr.Rules.Select(r => r.Guid).OrderBy(g => g));
            Assert.All(vmgr.Rules, r => Assert.Same(vmgr, r.OwnerManager));
            // FlippedReducers exists in Rules, but the singleton is expected not to register it.
            Assert.False(vmgr.Rules.ContainsGuid(Rules.FlippedReducers.Guid));
            Assert.Equal(7, vmgr.Settings.RuleGroups["PnIDObjects.Guid"].RuleGuids.Count);
            // This group is compared as a sequence, so the order of its guids matters.
            Assert.Equal(new[] { "allEntities", "line", "polyline", "circle", "annotation", "block" },
                vmgr.Settings.RuleGroups["BaseAutoCADObjects.Guid"].RuleGuids.Cast<string>());
        }

        [Fact]
        public void SettingsCarryTheEnabledRulesThroughThePnIDPart()
        {
            AcPpValidationManager vmgr = ValidationSingleton.Manager;
            // Read before any change: every rule except allEntities is expected to be enabled, 14
            // guids in all.
            ValidationUtils.ReadSettings(vmgr);
            Assert.Equal(Children.Concat(new[] { "AcadPrimitives.Guid", "SizeSpecMatch.Guid" }).OrderBy(g => g),
                vmgr.Settings.EnabledRuleGuids.Cast<string>().OrderBy(g => g));

            // Turn off both children of SizeSpecMatch and turn on allEntities, then persist the
            // settings.
            vmgr.Settings.EnabledRuleGuids.Remove("sizeMismatch");
            vmgr.Settings.EnabledRuleGuids.Remove("specMismatch");
            vmgr.Settings.EnabledRuleGuids.Add("allEntities");
            ValidationUtils.WriteSettings(vmgr);
            f.Part.Save();
            // Loading the project again from the plant file makes the next ReadSettings see what
            // the saved part holds.
            PlantApplication.CurrentProject = PlantProject.LoadProject(f.Plant.FileName, false, null, null);
            ValidationUtils.ReadSettings(vmgr);

            StringCollection enabled = vmgr.Settings.EnabledRuleGuids;
            Assert.True(enabled.Contains("allEntities") && enabled.Contains("AcadPrimitives.Guid"));
            // With both of its children off, SizeSpecMatch.Guid is expected to drop out as well,
            // while AcadPrimitives.Guid stays enabled.
            Assert.False(enabled.Contains("sizeMismatch") || enabled.Contains("specMismatch") || enabled.Contains("SizeSpecMatch.Guid"));
        }

        /// <summary>
        /// Mixes plain entities (line, circle, one-vertex polyline, MText, rotated dimension, block
        /// reference at (7, 8), ray at (3, 3)) with PnID objects: a hand valve, a pipeline and a
        /// DBText tag attached to the valve.
        /// </summary>
        private void Primitives()
        {
            f.Db.AddDBObject(new Line(P(0, 0), P(1, 0)));
            f.Db.AddDBObject(new Circle(P(0, 0), new Autodesk.AutoCAD.Geometry.Vector3d(0, 0, 1), 2));
            Polyline2d pl = new Polyline2d();
            pl.AppendVertex(P(0, 0));
            f.Db.AddDBObject(pl);
            f.Db.AddDBObject(new MText { Contents = "note" });
            f.Db.AddDBObject(new RotatedDimension());
            f.Db.AddDBObject(new BlockReference { Position = P(7, 8) });
            f.Db.AddDBObject(new Ray { BasePoint = P(3, 3) });
            ObjectId valve = f.Asset("HandValves", out _, "", P(0, 0), P(0, 0));
            f.Line("PipeLines", out _, "", P(0, 0), P(5, 0));
            DBText tag = new DBText { TextString = "V-1" };
            PnIDAnnotation.Attach(tag, valve, false);
            f.Db.AddDBObject(tag);
        }

        [Fact]
        public void AcadPrimitivesParentRunsItsEnabledChildren_PnIDObjectsLeftOut()
        {
            Primitives();

            List<DrawingError> errors = f.Run(Rules.AcadPrimitives.Guid);

            // Six errors in this order, and none for the ray or the PnID objects.
            Assert.Equal(new[] { "line", "circle", "polyline", "annotation", "annotation", "block" }, errors.Select(e => e.RuleGuid));
            Assert.All(errors, e => Assert.Equal(Rules.AcadPrimitives.Guid, e.GroupRuleGuid));
            Assert.All(errors, e => Assert.Equal(15, e.ActionFlags));
            // Exactly one error uses its point, and that point is the block reference's position.
            Assert.Equal(P(7, 8), errors.Single(e => e.UsePoint).Point);
            Assert.Equal("Line", errors[0].DisplayName);
        }

        [Fact]
        public void AllEntitiesPickedAloneReportsEveryNonPnIDEntity()
        {
            Primitives();

            List<DrawingError> errors = f.Run(Rules.AcadAllEntities.Guid);

            // The same six child errors come first, and one allEntities error comes last. Its
            // point, (3, 3), is the ray's base point.
            Assert.Equal(new[] { "line", "circle", "polyline", "annotation", "annotation", "block", "allEntities" }, errors.Select(e => e.RuleGuid));
            Assert.Equal(P(3, 3), errors.Last().Point);
        }

        [Fact]
        public void DisplayNameFallsBackToTheUnlabeledLocalizedClass_KindsHaveTheirOwnCodes()
        {
            int b, v;
            f.Dlm.GetPnPDatabase().Tables["HandValves"].SetTableAttributeValue("DisplayName", "Hand valve");
            f.Line("PipeLines", out _, "Size=4;Spec=CS", P(0, 0), P(10, 0));
            // Line B differs from the valve in both size (3 against 4) and spec (SS against CS),
            // so each rule reports once on the same valve.
            f.Line("PipeLines", out b, "Size=3;Spec=SS", P(12, 0), P(20, 0));
            f.Asset("HandValves", out v, "Size=4;Spec=CS;Tag=?-?;PnPClassName=HandValves", P(11, 0), P(10, 0), P(12, 0));
            f.Relate("LineStartAsset", "Line", b, "Asset", v);

            List<DrawingError> errors = f.Run(Rules.SizeMismatch.Guid, Rules.SpecMismatch.Guid);

            Assert.Equal(2, errors.Count);
            Assert.All(errors, e => Assert.Equal(string.Format(LocalResources.IDS_UNLABELED_CLASS, "Hand valve"), e.DisplayName));
            // Both errors point at the same object, but they have different validation errors,
            // different Guids and their own codes. The manager indexes the errors by Guid.
            Assert.True(errors[0].ObjectId.Equals(errors[1].ObjectId));
            Assert.False(errors[0].GetValidationError().Equals(errors[1].GetValidationError()));
            Assert.Equal(errors[0].CodeString, errors[0].GetValidationError().CodeString);
            Assert.NotEqual(errors[0].Guid, errors[1].Guid);
            Assert.Same(errors[1], ValidationSingleton.Manager.Errors[errors[1].Guid]);
        }

        [Fact]
        public void ARuleThatFailsOnADrawingWritesItsMessageAndTheOthersGoOn()
        {
            ObjectId valve = f.Asset("CheckValves", out _, "", P(0, 0), P(0, 0), P(5, 0), P(10, 0));
            StringWriter console = new StringWriter();
            TextWriter old = Console.Out;
            // Console output is captured, and the finally block restores it so later tests do not
            // write into this StringWriter.
            Console.SetOut(console);
            List<DrawingError> errors;
            try { errors = f.Run(Rules.ValidFlowDirection.Guid, Rules.AssetsFullyConnected.Guid); }
            finally { Console.SetOut(old); }

            // The captured text must name WrongObjectType, and the run still returns the
            // apparent-connection error for the unconnected valve.
            Assert.Contains("WrongObjectType", console.ToString());
            Assert.Equal(f.Pp(valve), Assert.IsType<DrawingErrorApparentConnection>(Assert.Single(errors)).ObjectId);
        }
    }
}
