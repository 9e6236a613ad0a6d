/*
 * Drives the plug-in's validation commands end to end against a temporary project. Each test opens
 * either the sample project copied to a fresh temp folder or a one-drawing empty project, and
 * makes it the current project. It then runs commands and checks what they leave behind: the
 * errors in the shared validation manager, console output, the modal windows answered, and the
 * project file. Answer must be called before the command that opens the windows, because a modal
 * command blocks until its windows close, and only the timer started beforehand can step through
 * them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.ProcessPower.PlantInstance;
using Autodesk.ProcessPower.ProjectManager;
using Xunit;
using CadApplication = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace Tests.Commands
{
    using Autodesk.ProcessPower.PnIDDwgValidation;

    /// <summary>
    /// The four commands as the start runs them: on a copy of the sample project (or an empty one) that is the
    /// current project with its first drawing as the active document. Modal windows are answered in turn.
    /// </summary>
    [Collection("Validation")]
    public class CommandTests : IDisposable
    {
        /// <summary>
        /// A new guid-named folder for each test instance, so no test reads files another one left;
        /// Dispose deletes it.
        /// </summary>
        private readonly string m_folder = Path.Combine(Path.GetTempPath(), "cmd" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Saved before the constructor redirects the roamable root into the temp folder, so
        /// Dispose can put the host's setting back.
        /// </summary>
        private readonly string m_oldRoaming = HostApplicationServices.Current.RoamableRootFolder;
        /// <summary>
        /// Holds the texts of message boxes read by Note, plus the text of any exception an Answer
        /// step threw. Tests that expect no window assert that it stays empty.
        /// </summary>
        private readonly List<string> m_answered = new List<string>();
        private PlantProject m_plant;

        public CommandTests()
        {
            Directory.CreateDirectory(m_folder);
            HostApplicationServices.Current.RoamableRootFolder = m_folder + Path.DirectorySeparatorChar;
        }

        public void Dispose()
        {
            foreach (var doc in CadApplication.DocumentManager)
                doc.CloseAndDiscard();
            if (ShowReport.ps != null)
                ShowReport.ps.Visible = false;
            PlantApplication.CurrentProject = null;
            m_plant?.Close();
            HostApplicationServices.Current.RoamableRootFolder = m_oldRoaming;
            // A failed delete is ignored, so a file still held open does not turn a passed test
            // into a failure.
            try { Directory.Delete(m_folder, true); } catch (IOException) { }
        }

        /// <summary>The sample project copied to the temp folder (or, if empty, a project of one empty drawing), opened as the start opens it.</summary>
        private string Open(bool empty = false)
        {
            string project = Path.Combine(m_folder, "Project.xml");
            Directory.CreateDirectory(Path.Combine(m_folder, "Drawings"));
            if (empty)
            {
                // The drawing's Guid equals the FingerprintGuid written into its file below, so
                // the one drawing can be matched to its project item.
                File.WriteAllText(project, "<PlantProject Name='E'><Part Name='PnId' Database='PnId.pnpdb.xml'><Drawing Guid='{E0000000-0000-0000-0000-000000000001}' Name='E' File='Drawings\\E.dwg.xml'/></Part></PlantProject>");
                File.WriteAllText(Path.Combine(m_folder, "PnId.pnpdb.xml"), "<PnPDatabase/>");
                File.WriteAllText(Path.Combine(m_folder, "Drawings", "E.dwg.xml"), "<Drawing FingerprintGuid='{E0000000-0000-0000-0000-000000000001}'/>");
            }
            else
            {
                // Only *.xml files are copied. Each copy target must already exist as a folder:
                // only the root and Drawings are created above.
                string sample = Path.Combine(Tests.DataLinks.DataLinksFixture.RepoRoot(), "sample");
                foreach (string f in Directory.GetFiles(sample, "*.xml", SearchOption.AllDirectories))
                    File.Copy(f, Path.Combine(m_folder, f.Substring(sample.Length + 1)));
            }
            m_plant = PlantProject.LoadProject(project, false, Environment.UserName, "");
            PlantApplication.CurrentProject = m_plant;
            // The first drawing of the PnId part becomes the active document, as the commands
            // expect.
            CadApplication.DocumentManager.Open(m_plant.ProjectPart("PnId").Drawings[0].ResolvedFilePath, false);
            return project;
        }

        /// <summary>Answers the modal windows the command opens, in turn: each step gets the window once it shows.</summary>
        private void Answer(params Action<Form>[] steps)
        {
            Queue<Action<Form>> queue = new Queue<Action<Form>>(steps);
            Form last = null;
            Timer timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                // Each tick looks for the last visible modal form. A step fires only when the top
                // window differs from the one handled last. In the invalid-distance test, the
                // dialog gets step 1 and the warning box gets step 2. Once the warning closes, the
                // dialog is on top again and differs from the box, so it gets step 3.
                Form top = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && f.Modal);
                if (top == null || top == last || queue.Count == 0)
                    return;
                last = top;
                Action<Form> step = queue.Dequeue();
                // With no steps left, the timer stops itself, so later windows are left to the
                // test.
                if (queue.Count == 0)
                    timer.Dispose();
                // BeginInvoke lets the tick return before the step runs. A click in the step may
                // open another modal window, which would otherwise block inside the tick.
                top.BeginInvoke(new Action(() =>
                {
                    try { step(top); }
                    catch (Exception ex) { m_answered.Add(ex.ToString()); top.Close(); }
                }));
            };
            timer.Start();
        }

        /// <summary>A step that notes a message box's text (Mono's message box keeps it in a field) and closes it.</summary>
        private Action<Form> Note()
        {
            // GetField gives null on a form that has no such field, so the step then throws.
            // Answer records that throw and closes the form.
            return f => { m_answered.Add((string)f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f)); f.Close(); };
        }

        /// <summary>
        /// Searches nested controls too. Single throws unless exactly one control has the name.
        /// </summary>
        private static T Find<T>(Form f, string name) where T : Control { return (T)f.Controls.Find(name, true).Single(); }

        /// <summary>
        /// Captures everything the command writes to the console; the old writer is restored even
        /// if the command throws.
        /// </summary>
        private static string Printed(Action command)
        {
            StringWriter console = new StringWriter();
            TextWriter old = Console.Out;
            Console.SetOut(console);
            try { command(); }
            finally { Console.SetOut(old); }
            return console.ToString();
        }

        /// <summary>
        /// Sorted distinct rule guids of the shared manager's errors, so a test can compare them
        /// with a fixed array.
        /// </summary>
        private static string[] RuleGuids() { return ValidationSingleton.Manager.Errors.Select(e => e.RuleGuid).Distinct().OrderBy(g => g).ToArray(); }

        [Fact]
        public void Validate_TheSampleGivesAnErrorForEveryRule_ProgressThenPalette()
        {
            Open();
            List<string> progress = new List<string>();
            EventHandler<Autodesk.ProcessPower.Validation.AcPpValidationManagerDrawingEventArgs> note =
                (s, e) => progress.Add(Find<Label>(Application.OpenForms.OfType<ValidationProgressDlg>().Single(f => f.Visible), "m_curDwgNumber").Text);
            ValidationSingleton.Manager.EndDrawing += note;
            try { ValidateCommands.ValidateCommand(); }
            finally { ValidationSingleton.Manager.EndDrawing -= note; }

            Assert.Equal(new[] { "allEntities", "annotation", "apparentConnection", "block", "circle", "flowDirectionConflict", "line", "nonTerminatingLine",
                "orphanedAnnotation", "polyline", "sizeMismatch", "specMismatch", "unresolvedOffPageArrow" }, RuleGuids());
            // The sample has four drawings, so the progress label reads the overall prompt with 1
            // of 4 through 4 of 4. Each reading is taken as its drawing ends.
            Assert.Equal(Enumerable.Range(1, 4).Select(i => string.Format(LocalResources.IDS_OVERALL_PROGRESS_PROMPT, i, 4)), progress);
            Assert.True(ShowReport.ps.Visible);
            TreeView tree = (TreeView)ShowReport.oReportSummaryESW.Controls.Find("m_errorValidationTree", true)[0];
            // Only three of the four drawings appear under the first node of the error tree.
            Assert.Equal(new[] { "PID-001.dwg", "PID-003.dwg", "PID-004.dwg" }, tree.Nodes[0].Nodes.Cast<TreeNode>().Select(n => n.Text));
            Assert.Empty(m_answered);
        }

        [Fact]
        public void Validate_TwiceUnchangedSaysNoNewErrors()
        {
            Open();
            ValidateCommands.ValidateCommand();
            // The first run already found the errors. A second run over the unchanged project
            // shows a single box with the no-new-errors text.
            Answer(Note());
            ValidateCommands.ValidateCommand();
            Assert.Equal(new[] { LocalResources.IDS_NO_NEW_VALIDATION_ERRORS }, m_answered);
        }

        [Fact]
        public void Validate_AProjectWithoutErrorsSaysSo()
        {
            Open(true);
            Answer(Note());
            ValidateCommands.ValidateCommand();
            // The empty project's run shows one box, the no-errors text formatted with 1, and
            // leaves no errors.
            Assert.Equal(new[] { string.Format(LocalResources.IDS_NO_VALIDATION_ERRORS, 1) }, m_answered);
            Assert.Empty(ValidationSingleton.Manager.Errors);
        }

        [Fact]
        public void Validate_WithoutAProjectPrintsThePrompt()
        {
            Open();
            // The document stays open but no project is current, so the command only prints the
            // prompt.
            PlantApplication.CurrentProject = null;
            Assert.Contains(LocalResources.IDS_VALIDATION_NOPROJECTLOADED, Printed(ValidateCommands.ValidateCommand));
        }

        [Fact]
        public void Validate_CancelInTheProgressDialogStopsTheRun_NoSummaryAfterIt()
        {
            Open();
            EventHandler<Autodesk.ProcessPower.Validation.AcPpValidationManagerDrawingEventArgs> cancel =
                (s, e) => Find<Button>(Application.OpenForms.OfType<ValidationProgressDlg>().Single(f => f.Visible), "n_cancelButton").PerformClick();
            ValidationSingleton.Manager.BeginDrawing += cancel;
            try { ValidateCommands.ValidateCommand(); }
            finally { ValidationSingleton.Manager.BeginDrawing -= cancel; }

            // Afterwards no progress dialog is left, no palette is shown, and the summary command
            // still prompts as though no validation had run.
            Assert.Empty(Application.OpenForms.OfType<ValidationProgressDlg>());
            Assert.True(ShowReport.ps == null || !ShowReport.ps.Visible);
            Assert.Contains(LocalResources.IDS_VALSUMMARY_ERRORPROMPT, Printed(ValidateCommands.ValidateSummaryReport));
        }

        [Fact]
        public void ValidateConfig_AnUncheckedRuleAndTheDistanceAreStored_NextValidateLeavesTheRuleOut()
        {
            string project = Open();
            // A first run leaves errors before the settings dialog is changed.
            ValidateCommands.ValidateCommand();
            Answer(f =>
            {
                Find<TreeView>(f, "treeView2").Nodes.Find("specMismatch", true).Single().Checked = false;
                Find<TextBox>(f, "tolDistanceTextBox").Text = "250";
                Find<Button>(f, "btnOK").PerformClick();
            });

            ValidateCommands.ValSettingsCommand();

            Assert.Empty(m_answered);
            XElement part = XDocument.Load(project).Root.Element("Part");
            Func<string, string> setting = n => (string)part.Elements("Setting").Single(s => (string)s.Attribute("Name") == n).Attribute("Value");
            // Each rule's setting is stored on the Part as "ValidationRule." plus its guid, and
            // the distance under AnnotationOffsetDistance.
            Assert.Equal("False", setting("ValidationRule.specMismatch"));
            Assert.Equal("250", setting("AnnotationOffsetDistance"));
            ValidateCommands.ValidateSummaryReport();
            TreeView tree = (TreeView)ShowReport.oReportSummaryESW.Controls.Find("m_errorValidationTree", true)[0];
            // After the change, the first drawing's node in the error tree holds only the "Plain
            // drawing objects" entry.
            Assert.Equal(new[] { "Plain drawing objects" }, tree.Nodes[0].Nodes[0].Nodes.Cast<TreeNode>().Select(n => n.Text));
            ValidateCommands.ValidateCommand();
            Assert.DoesNotContain("specMismatch", RuleGuids());
            // The next run drops the unchecked rule's errors and, with the distance at 250, leaves
            // exactly one orphanedAnnotation error.
            Assert.Single(ValidationSingleton.Manager.Errors, e => e.RuleGuid == "orphanedAnnotation");
        }

        [Fact]
        public void ValidateConfig_InvalidDistancesWarnAndKeepTheDialog_CancelStoresNothing()
        {
            string project = Open();
            // Kept so the file can be compared as text after the dialog is cancelled.
            string before = File.ReadAllText(project);
            string[] kept = new string[2];
            Answer(
                f => { Find<TextBox>(f, "tolDistanceTextBox").Text = "abc"; Find<Button>(f, "btnOK").PerformClick(); },
                Note(),
                f => { kept[0] = Find<TextBox>(f, "tolDistanceTextBox").Text; Find<TextBox>(f, "tolDistanceTextBox").Text = "-1"; Find<Button>(f, "btnOK").PerformClick(); },
                Note(),
                f =>
                {
                    kept[1] = Find<TextBox>(f, "tolDistanceTextBox").Text;
                    Find<TreeView>(f, "treeView2").Nodes.Find("sizeMismatch", true).Single().Checked = false;
                    Find<Button>(f, "btnCancel").PerformClick();
                });

            ValidateCommands.ValSettingsCommand();

            Assert.Equal(new[] { LocalResources.IDS_WARNING_INPUT_NUMERIC_VALUE, LocalResources.IDS_WARNING_DISTANCE_CANT_NEGATIVE }, m_answered);
            // The text box reads 10 after each warning. So the dialog puts back the stored
            // distance, 10 by default, rather than keeping the rejected text.
            Assert.Equal(new[] { "10", "10" }, kept);
            // Cancel stores nothing, neither the unchecked rule nor a distance, so the file is
            // unchanged.
            Assert.Equal(before, File.ReadAllText(project));
        }

        [Fact]
        public void ValidateSummary_PromptsBeforeAValidation_ThenShowsThePaletteThatClosesHides()
        {
            Open();
            // Before any validation, both the summary command and the close command print the
            // prompt.
            Assert.Contains(LocalResources.IDS_VALSUMMARY_ERRORPROMPT, Printed(ValidateCommands.ValidateSummaryReport));
            Assert.Contains(LocalResources.IDS_VALSUMMARY_ERRORPROMPT, Printed(new ValidateCommands().ValidateSummaryReportClose));
            ValidateCommands.ValidateCommand();

            // Closing hides the palette rather than discarding it, and the summary command shows
            // the same palette again.
            new ValidateCommands().ValidateSummaryReportClose();
            Assert.False(ShowReport.ps.Visible);
            ValidateCommands.ValidateSummaryReport();
            Assert.True(ShowReport.ps.Visible);
        }
    }
}
