/*
 * Drives the validation summary palette after VALIDATE through its own handlers, on a fresh
 * two-drawing project for each test. The handlers are tree mouse events, context-menu items, the
 * details grid's action combo, the buttons and the hide-ignored check box, all reached by
 * reflection. Each action runs inside Dialogs, so modal prompts are closed and their texts can be
 * compared with resource strings. Tree0 is the tree right after validation, and tests compare
 * against it to show that undoing ignores or revalidating restores it. The Validation collection
 * stops these tests from running in parallel with other tests in that collection.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.ProcessPower.Validation;
using Xunit;
using Application = Autodesk.AutoCAD.ApplicationServices.Application;

namespace Tests.Palette
{
    using Autodesk.ProcessPower.PnIDDwgValidation;
    using static PaletteFixture;

    /// <summary>The summary palette's actions after VALIDATE, through the handlers its controls are wired to.</summary>
    [Collection("Validation")]
    public class PaletteTests : IDisposable
    {
        private readonly PaletteFixture f = new PaletteFixture();
        public void Dispose()
        {
            // The palette is reached through a static, so clearing the check box stops a
            // hidden-ignored state from reaching later tests.
            if (Palette != null)
                Field<CheckBox>("m_chkHideIgnored").Checked = false;
            f.Dispose();
        }

        private static AcPpValidationErrorCollection Errors { get { return ValidationSingleton.Manager.Errors; } }
        private static ContextMenuStrip Menu { get { return Field<ContextMenuStrip>("m_validationTreeContextMenuStrip"); } }
        private static ToolStripMenuItem Item(string name) { return Field<ToolStripMenuItem>(name); }

        /// <summary>Presses and releases a mouse button on the node, as the user does.</summary>
        private static List<string> Mouse(TreeNode n, MouseButtons button = MouseButtons.Left)
        {
            n.EnsureVisible();
            Rectangle b = n.Bounds;
            // The event point is the node's centre, so hit tests in the handlers land on this
            // node.
            MouseEventArgs e = new MouseEventArgs(button, 1, b.X + b.Width / 2, b.Y + b.Height / 2, 0);
            return Dialogs(() =>
            {
                // Calls the protected handlers in the order that a real click raises them.
                foreach (string m in new[] { "OnMouseDown", "OnMouseUp", "OnMouseClick" })
                    typeof(MultiSelectTreeView).GetMethod(m, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Tree, new object[] { e });
            });
        }

        /// <summary>Right-clicks the node and clicks the menu item; the texts of the windows that came up.</summary>
        private static List<string> MenuClick(TreeNode n, string item)
        {
            Mouse(n, MouseButtons.Right);
            // Fails with the item's name if the item is not offered for this node.
            Assert.True(Item(item).Visible && Item(item).Enabled, item);
            List<string> shown = Dialogs(() => Item(item).PerformClick());
            // Closes the menu so none is left open for the next right-click.
            Menu.Close();
            return shown;
        }

        /// <summary>Picks an action in the details grid's action cell.</summary>
        private static List<string> ActionCell(string action)
        {
            // The action cell is on the one row whose tag is a validation error; Single throws if
            // no row or several rows have such a tag.
            DataGridViewRow row = Grid.Rows.Cast<DataGridViewRow>().Single(r => r.Tag is BaseValidationError);
            // Making the second cell current shows the action combo, which the next line checks.
            Grid.CurrentCell = row.Cells[1];
            ErrorAction combo = (ErrorAction)typeof(ErrorDetailsGrid).GetField("m_actionItemComboBox", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Field<ErrorDetailsGrid>("m_errorDetailsGrid"));
            Assert.True(combo.Visible);
            // Setting the selected item runs the action.
            return Dialogs(() => combo.SelectedItem = action);
        }

        private static string Printed(Action action)
        {
            // Captures Console output during the action and restores the previous writer even if
            // the action throws.
            TextWriter old = Console.Out;
            StringWriter w = new StringWriter();
            Console.SetOut(w);
            try { action(); } finally { Console.SetOut(old); }
            return w.ToString();
        }

        /// <summary>
        /// Each drawing lists its rules and one node per error. L-1 and L-2 appear twice each, once
        /// for each open end.
        /// </summary>
        private const string Tree0 = "Validation results\n  A.dwg\n    Lines not terminated\n      L-1\n      L-1\n    Plain drawing objects\n      Line\n      Circle\n" +
            "    Apparent connections\n      Unlabeled Equipment\n  B.dwg\n    Lines not terminated\n      L-2\n      L-2";

        [Fact]
        public void Validate_ListsDrawingsRulesErrors_GridShowsEachNodeKind()
        {
            Assert.Empty(Dialogs(f.Validate));
            Assert.Equal(Tree0, TreeText());
            Assert.True(ShowReport.ps.Visible);
            // The root counts all seven errors: five in A and two in B.
            Assert.Equal(new[] { "Errors=7", "Ignored=0" }, Rows());
            Mouse(Node("Valid", "A.dwg"));
            Assert.Equal(new[] { "Errors=5", "Ignored=0" }, Rows());
            Mouse(Node("Valid", "A.dwg", "Lines"));
            Assert.Equal(new[] { "Errors=2", "Ignored=0" }, Rows());
            Mouse(Node("Valid", "A.dwg", "Plain", "Line"));
            // A single error node shows its fields, and Action=None means no action has been
            // chosen yet.
            Assert.Equal(new[] { "Error type=Plain drawing objects", "Object type=Line", "Action=None" }, Rows());
            Grid.CurrentCell = Grid.Rows[1].Cells[0];
            Assert.Equal(LocalResources.IDS_BASEAUTOCAD_TYPE_HELPER, Field<ErrorDetailsGrid>("m_errorDetailsGrid").Description);

            Select(Node("Valid", "A.dwg", "Plain", "Line"), Node("Valid", "A.dwg", "Plain", "Circle"));
            // When two errors with different object types are selected, that field shows *Multiple
            // values*.
            Assert.Equal(new[] { "Error type=Plain drawing objects", "Object type=*Multiple values*", "Action=None" }, Rows());
        }

        [Fact]
        public void SelectingAnError_OpensItsDrawing_ReadOnlyIfAnotherUserHoldsIt_OrActivatesIt_ZoomsAndHighlights()
        {
            Dialogs(f.Validate);

            // A .dwl file next to B names another user as its holder, so selecting B's error opens
            // B read-only without a prompt.
            File.WriteAllText(Path.ChangeExtension(f.Files[1], ".dwl"), "someone\n");
            Assert.Empty(Mouse(Node("Valid", "B.dwg", "Lines").Nodes[1]));
            Document b = Application.DocumentManager.MdiActiveDocument;
            Assert.Equal(f.Files[1], b.Name);
            Assert.True(b.IsReadOnly);
            Application.DocumentManager.ExecutePendingInput();
            // Selecting the second L-2 error zooms to a 3 by 3 window around the line's end at
            // (30,0), from (28.5,-1.5) to (31.5,1.5), and highlights one object.
            Assert.Equal(new[] { P(28.5, -1.5), P(31.5, 1.5) }, new[] { b.ZoomWindow.Value.MinPoint, b.ZoomWindow.Value.MaxPoint });
            Assert.Single(b.HighlightedObjects);

            Mouse(Node("Valid", "A.dwg", "Appar").Nodes[0]);
            Assert.Same(f.DocA, Application.DocumentManager.MdiActiveDocument);
            // Selecting activates A's document, but highlighting waits until pending input is
            // executed.
            Assert.Empty(f.DocA.HighlightedObjects);
            Application.DocumentManager.ExecutePendingInput();
            Assert.Equal(new[] { f.InA(f.Pump) }, f.DocA.HighlightedObjects);
        }

        [Fact]
        public void AnErrorWhoseObjectWasErased_GivesItsPromptAndLeavesTheTree_OnSelectingOrIgnoring()
        {
            Dialogs(f.Validate);
            Mouse(Node("Valid", "A.dwg", "Lines").Nodes[0]);
            using (Transaction tr = f.DocA.Database.TransactionManager.StartTransaction())
            {
                // Erasing L-1 leaves its two error nodes in the tree, pointing at an erased
                // object.
                tr.GetObject(f.InA(f.L1), OpenMode.ForWrite).Erase();
                tr.Commit();
            }

            // Ignoring such an error shows the erased prompt and removes the node instead of
            // moving it to Ignored errors.
            Assert.Equal(new[] { LocalResources.IDS_ENTITY_ERASED_PROMPT }, MenuClick(Node("Valid", "A.dwg", "Lines").Nodes[0], "m_ignoreMenuItem"));
            Assert.Single(Node("Valid", "A.dwg", "Lines").Nodes);
            Assert.Equal(new[] { LocalResources.IDS_ENTITY_ERASED_PROMPT }, Mouse(Node("Valid", "A.dwg", "Lines").Nodes[0]));
            // Once the second error is dropped as well, the Lines rule is gone, Plain drawing
            // objects becomes A's first rule, and the count falls from 7 to 5.
            Assert.Equal("Plain drawing objects", Node("Valid", "A.dwg").Nodes[0].Text);
            Assert.Equal(5, Errors.Count);
        }

        [Fact]
        public void Ignore_MovesTheErrorToTheFolderAndSavesIt_NextValidateKeepsIt_NoneBringsItBack()
        {
            Dialogs(f.Validate);
            Mouse(Node("Valid", "A.dwg", "Lines").Nodes[0], MouseButtons.Right);
            // None is disabled for an error that has not been ignored.
            Assert.False(Item("m_noneMenuItem").Enabled);
            Menu.Close();
            Assert.Empty(MenuClick(Node("Valid", "A.dwg", "Lines").Nodes[0], "m_ignoreMenuItem"));
            Assert.Equal("Ignored errors", Node("Valid", "A.dwg").LastNode.Text);
            Assert.Equal("L-1", Node("Valid", "A.dwg", "Ignored", "Lines", "L-1").Text);
            // Ignores are saved in the project folder, in a file named after the drawing.
            Assert.True(File.Exists(Path.Combine(f.Folder, "A.dwg.pnperrors")));

            // Revalidating finds only the ignored error, so it reports no new errors and keeps
            // that error under Ignored errors with the IgnoredError image.
            Assert.Equal(new[] { LocalResources.IDS_NO_NEW_VALIDATION_ERRORS }, Dialogs(f.Validate));
            Assert.Equal("IgnoredError", Node("Valid", "A.dwg", "Ignored", "Lines", "L-1").ImageKey);
            Assert.Single(Node("Valid", "A.dwg", "Lines").Nodes);

            // None moves the error back under its rule, which gives the original tree again.
            Assert.Empty(MenuClick(Node("Valid", "A.dwg", "Ignored", "Lines", "L-1"), "m_noneMenuItem"));
            Assert.Equal(Tree0, TreeText());
        }

        [Fact]
        public void EraseFromTheActionCell_ErasesTheObjectAndDropsTheError_OnALockedLayerWarns()
        {
            Dialogs(f.Validate);
            Mouse(Node("Valid", "A.dwg", "Plain", "Line"));
            Assert.Empty(ActionCell("Erase"));
            // Erase removes the object from the drawing and its error from the tree, leaving six
            // errors.
            Assert.True(f.InA(f.PlainLine).IsErased);
            Assert.Equal(new[] { "Circle" }, Node("Valid", "A.dwg", "Plain").Nodes.Cast<TreeNode>().Select(n => n.Text));
            Assert.Equal(6, Errors.Count);
            Mouse(Node("Valid", "A.dwg", "Plain", "Circle"), MouseButtons.Right);
            // For the circle on the locked layer, the menu's Erase is disabled. Erasing from the
            // action cell prints the locked-layer warning, and the object stays.
            Assert.False(Item("m_eraseMenuItem").Enabled);
            Menu.Close();
            Assert.Contains(LocalResources.IDS_WARNING_LOCKEDLAYER, Printed(() => ActionCell("Erase")));
            Assert.False(f.InA(f.LockedCircle).IsErased);
            Assert.Equal(6, Errors.Count);
            // QSAVE runs when pending input is executed; the saved file then lacks the erased line
            // but still holds the circle.
            f.DocA.SendStringToExecute("QSAVE\n", true, false, false);
            Application.DocumentManager.ExecutePendingInput();
            Assert.DoesNotContain("<Line ", File.ReadAllText(f.Files[0]));
            Assert.Contains("<Circle ", File.ReadAllText(f.Files[0]));
        }
    
        [Fact]
        public void HideIgnored_TakesTheFoldersOutAndBack_IgnoringWhileHiddenDropsTheNode()
        {
            Dialogs(f.Validate);
            Mouse(Node("Valid", "A.dwg", "Lines").Nodes[0]);
            ActionCell("Ignore");
            // Hiding removes the Ignored errors folders. An error ignored while they are hidden
            // just leaves its rule, and it shows in its folder once the box is cleared.
            Field<CheckBox>("m_chkHideIgnored").Checked = true;
            Assert.DoesNotContain("Ignored errors", TreeText());
            Mouse(Node("Valid", "B.dwg", "Lines").Nodes[0]);
            ActionCell("Ignore");
            Assert.Single(Node("Valid", "B.dwg", "Lines").Nodes);
            Field<CheckBox>("m_chkHideIgnored").Checked = false;
            Assert.Equal("L-1", Node("Valid", "A.dwg", "Ignored", "Lines", "L-1").Text);
            Assert.Equal("L-2", Node("Valid", "B.dwg", "Ignored", "Lines", "L-2").Text);
        }

        [Fact]
        public void Ignore_OnErrorsOfTwoDrawings_SavesTheIgnoresOfBoth()
        {
            Dialogs(f.Validate);
            Select(Node("Valid", "A.dwg", "Lines").Nodes[0], Node("Valid", "B.dwg", "Lines").Nodes[0]);
            ActionCell("Ignore");
            // Ignoring errors from two drawings at once writes an ignore file for each drawing.
            Assert.True(File.Exists(Path.Combine(f.Folder, "A.dwg.pnperrors")));
            Assert.True(File.Exists(Path.Combine(f.Folder, "B.dwg.pnperrors")));
        }

        [Fact]
        public void SelectTextOfTheActionList_RunsTheItemItNames()
        {
            Dialogs(f.Validate);
            Mouse(Node("Valid", "A.dwg", "Plain", "Line"));
            Grid.CurrentCell = Grid.Rows.Cast<DataGridViewRow>().Single(r => r.Tag is BaseValidationError).Cells[1];
            ErrorAction combo = (ErrorAction)typeof(ErrorDetailsGrid).GetField("m_actionItemComboBox", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Field<ErrorDetailsGrid>("m_errorDetailsGrid"));
            // SelectText picks the item by its text and runs it, just as selecting it does.
            Dialogs(() => combo.SelectText("Erase"));
            Assert.True(f.InA(f.PlainLine).IsErased);
        }

        [Fact]
        public void IgnoringEveryErrorOfADrawing_ThenNone_PutsTheRuleBackAheadOfTheFolder()
        {
            Dialogs(f.Validate);
            Select(Node("Valid", "B.dwg", "Lines").Nodes[0], Node("Valid", "B.dwg", "Lines").Nodes[1]);
            ActionCell("Ignore");
            // When every error of a rule is ignored, the rule node is removed and only the folder
            // remains; None puts the rule back ahead of the folder.
            Assert.Equal(new[] { "Ignored errors" }, Node("Valid", "B.dwg").Nodes.Cast<TreeNode>().Select(n => n.Text));

            Assert.Empty(MenuClick(Node("Valid", "B.dwg", "Ignored", "Lines", "L-2"), "m_noneMenuItem"));
            Assert.Equal(new[] { "Lines not terminated", "Ignored errors" }, Node("Valid", "B.dwg").Nodes.Cast<TreeNode>().Select(n => n.Text));
        }

        [Fact]
        public void Refresh_ADrawingOrRuleRevalidatesItAlone_TheRootEverything()
        {
            Dialogs(f.Validate);
            Button refresh = Field<Button>("m_refreshButton");
            // A snapshot of B's error objects, used to show that refreshing A alone leaves them
            // untouched.
            List<IAcPpValidationError> b = Errors.GetDrawingErrors(f.Guids[1]).ToList();
            f.DocA.Database.AddDBObject(new Line(P(0, 90), P(5, 90)));
            Mouse(Node("Valid", "A.dwg"));
            Assert.Empty(Dialogs(refresh.PerformClick));
            // The new plain line is listed after A's existing plain objects.
            Assert.Equal(new[] { "Line", "Circle", "Line" }, Node("Valid", "A.dwg", "Plain").Nodes.Cast<TreeNode>().Select(n => n.Text));
            Assert.Equal(b, Errors.GetDrawingErrors(f.Guids[1]).ToList());

            List<IAcPpValidationError> lines = Errors.GetDrawingErrors(f.Guids[0]).Where(e => e.GroupRuleGuid == "nonTerminatingLine").ToList();
            f.DocA.Database.AddDBObject(new Circle(P(0, 80), new Autodesk.AutoCAD.Geometry.Vector3d(0, 0, 1), 1));
            // Refreshing one rule revalidates only that rule: Plain gains the new circle and has
            // four nodes, while the Lines errors stay the same objects.
            Assert.Empty(MenuClick(Node("Valid", "A.dwg", "Plain"), "m_refreshMenuItem"));
            Assert.Equal(4, Node("Valid", "A.dwg", "Plain").Nodes.Count);
            Assert.Equal(lines, Errors.GetDrawingErrors(f.Guids[0]).Where(e => e.GroupRuleGuid == "nonTerminatingLine").ToList());

            Mouse(Node("Valid"));
            // Refreshing with the root selected revalidates both drawings: seven errors plus the
            // added line and circle make nine, and B's errors are new objects. Refresh All then
            // finds nothing new.
            Assert.Empty(Dialogs(refresh.PerformClick));
            Assert.Equal(9, Errors.Count);
            Assert.DoesNotContain(b[0], Errors);
            Assert.Equal(new[] { LocalResources.IDS_NO_NEW_VALIDATION_ERRORS }, MenuClick(Node("Valid"), "m_refreshAllMenuItem"));
        }

        [Fact]
        public void Refresh_KeepsIgnoredErrorsIgnored_AndListedOnce()
        {
            Dialogs(f.Validate);
            Mouse(Node("Valid", "A.dwg", "Lines").Nodes[0]);
            ActionCell("Ignore");
            // Refreshing the drawing, and then the rule, keeps the ignored error in its folder
            // without duplicating it: the total stays at seven, and A's grid shows Errors=5 and
            // Ignored=1.
            MenuClick(Node("Valid", "A.dwg"), "m_refreshMenuItem");
            Assert.Equal("L-1", Node("Valid", "A.dwg", "Ignored", "Lines", "L-1").Text);
            MenuClick(Node("Valid", "A.dwg", "Lines"), "m_refreshMenuItem");
            Assert.Equal(7, Errors.Count);
            Mouse(Node("Valid", "A.dwg"));
            Assert.Equal(new[] { "Errors=5", "Ignored=1" }, Rows());
        }

        [Fact]
        public void EscInTheTreeThenRefresh_ValidatesEverything()
        {
            Dialogs(f.Validate);
            Mouse(Node("Valid", "A.dwg"));
            // After Escape in the tree, the refresh button validates everything; it finds nothing
            // new and the tree matches Tree0.
            typeof(MultiSelectTreeView).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Tree, new object[] { new KeyEventArgs(Keys.Escape) });
            Assert.Equal(new[] { LocalResources.IDS_NO_NEW_VALIDATION_ERRORS }, Dialogs(Field<Button>("m_refreshButton").PerformClick));
            Assert.Equal(Tree0, TreeText());
        }

        [Fact]
        public void ExpandAndCollapseItems_AndTheDetailsButtonFoldsTheGrid()
        {
            Dialogs(f.Validate);
            TreeNode a = Node("Valid", "A.dwg");
            Mouse(a, MouseButtons.Right);
            // A is already fully expanded after validation, so both expand items are disabled.
            Assert.False(Item("m_expandAllMenuItem").Enabled || Item("m_expandMenuItem").Enabled);
            Menu.Close();
            MenuClick(a, "m_collapseMenuItem");
            Assert.False(a.IsExpanded);
            MenuClick(a, "m_expandAllMenuItem");
            Assert.True(a.IsExpanded && a.Nodes.Cast<TreeNode>().All(n => n.IsExpanded));
            MenuClick(Node("Valid"), "m_expandAllMenuItem");
            Assert.True(Node("Valid", "B.dwg").IsExpanded);
            MenuClick(Node("Valid"), "m_collapseAllMenuItem");
            Assert.False(Node("Valid").IsExpanded);

            CollapsibleButton details = Field<CollapsibleButton>("m_detailsCollapsibleButton");
            MethodInfo down = typeof(CollapsibleButton).GetMethod("OnMouseDown", BindingFlags.NonPublic | BindingFlags.Instance);
            // A press 8 px inside the button's right edge folds the details panel; a double-click
            // near its left edge unfolds it again.
            down.Invoke(details, new object[] { new MouseEventArgs(MouseButtons.Left, 1, details.Width - 8, 5, 0) });
            Assert.True(Field<SplitContainer>("m_splitContainer").Panel2Collapsed);
            typeof(Control).GetMethod("OnMouseDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(details, new object[] { new MouseEventArgs(MouseButtons.Left, 2, 5, 5, 0) });
            Assert.False(Field<SplitContainer>("m_splitContainer").Panel2Collapsed);
        }

        [Fact]
        public void OpenForEditing_ADrawingOpenedReadOnly_NamesTheUserHoldingIt()
        {
            // B is opened read-only before validating, so its node is labelled "(read-only)".
            Document b = Application.DocumentManager.Open(f.Files[1], true);
            Dialogs(f.Validate);

            TreeNode node = Node("Valid", "B.dwg");
            Assert.Equal("B.dwg (read-only)", node.Text);
            string dwl = Path.ChangeExtension(f.Files[1], ".dwl");
            File.WriteAllText(dwl, "someone\n");
            // While the .dwl file names a holder, Open for Editing shows the unavailable prompt
            // with that name and leaves B read-only. Once the file is deleted, B reopens writable
            // and its label and icon return to normal.
            Assert.Equal(new[] { string.Format(LocalResources.IDS_SELECTED_DOCUMENT_UNAVAILABLE_PROMPT, "someone") }, MenuClick(node, "m_openForEditingMenuItem"));
            Assert.True(b.IsReadOnly);
            File.Delete(dwl);
            Assert.Empty(MenuClick(node, "m_openForEditingMenuItem"));
            Assert.False(b.IsReadOnly);
            Assert.Equal("B.dwg", node.Text);
            Assert.Equal("Dwg", node.ImageKey);
        }

        [Fact]
        public void TheSettingsButtonRunsValidateConfig()
        {
            Dialogs(f.Validate);
            // The settings button shows the settings form, which Dialogs closes and reports by its
            // type name.
            Assert.Equal(new[] { "frmDWGValidationSettings" }, Dialogs(Field<Button>("m_valSettingButton").PerformClick));
        }
    }
}
