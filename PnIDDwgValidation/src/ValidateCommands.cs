/*
 * Registers four AutoCAD commands for project drawing validation: editing validation settings,
 * running validation, and showing or hiding the summary palette. Each command first asks
 * ValidationUtils whether it may run, and if not it prints a localized message through
 * PrintPromptMessage and stops. VALIDATECONFIG loads the settings into the shared manager, shows
 * the settings dialog, and saves only after OK and only while it holds the project lock. The
 * summary commands clear the shared error history whenever their check fails.
 */
using System;
using System.Collections.Specialized;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Windows;
using Autodesk.ProcessPower.Common;
using Autodesk.ProcessPower.ProjectManager;
using Autodesk.ProcessPower.Validation;
using Autodesk.ProcessPower.PnPCommonUIMgdCs;
using System.Windows.Forms;

namespace Autodesk.ProcessPower.PnIDDwgValidation
{
    public class ValidateCommands
    {
        // global settings
        private const string kCmdGroupName = "ValidateCommands";
        /// <summary>
        /// Each name constant is used as both the global and the localized command name in its
        /// CommandMethod attribute.
        /// </summary>
        private const string kCmdValidate = "VALIDATE";
        private const string kCmdValidateConfig = "VALIDATECONFIG";
        private const string kCmdValidateSummary = "VALIDATESUMMARY";
        private const string kCmdValidateSummaryClose = "VALIDATESUMMARYCLOSE";

        /// <summary>
        /// CommandFlags.Session runs the command in the application context instead of a single
        /// document's context, and NoBlockEditor keeps it out of the block editor.
        /// </summary>
        [CommandMethod(ValidateCommands.kCmdGroupName, ValidateCommands.kCmdValidateConfig, ValidateCommands.kCmdValidateConfig, 
            CommandFlags.Session | CommandFlags.NoBlockEditor, kCmdValidateConfig)]
        public static void ValSettingsCommand()
        {
            // The check comes before any project lookup, so a failed check returns before the
            // project parts are read.
            if (false == ValidationUtils.IsOkayForValidateConfigCommand())
            {
                PrintPromptMessage(LocalResources.IDS_VALCONFIG_ERROR_INFORMATION + "\n");
                return;
            }

            // Get the project information
            Project oPipingProject = ValidationUtils.GetCurrentProjectPipingPart();
            // The piping part can be null and is tested before it is saved.
            Project oPnIDProject = ValidationUtils.GetCurrentProjectPnIDPart();

            // read the settings to be displayed
            AcPpValidationManager vmgr = ValidationSingleton.Manager;
            // Settings are loaded into the shared manager before the dialog opens. After OK,
            // WriteSettings persists whatever the manager then holds.
            ValidationUtils.ReadSettings(vmgr);

            // create the dialog, send the new settings to it            
            using (frmDWGValidationSettings dialog = new frmDWGValidationSettings(oPnIDProject.ProjectName, 
                oPnIDProject.ProjectXmlFile, oPnIDProject.AnnotationOffsetDistance, vmgr))
            {
                // Cancelling the dialog writes nothing, and neither project is saved.
                if (Autodesk.AutoCAD.ApplicationServices.Application.ShowModalDialog(dialog) == System.Windows.Forms.DialogResult.OK)
                {                    
                    // lock down the project for changing the settings
                    using (FileLock oLockTake = PnPCommonUtilClass.TryGetProjectLockWithRetry(dialog.Handle, oPnIDProject.OwnerPlantProject))
                    {
                        // A null lock means the project lock could not be obtained, so the method
                        // returns without saving. The writes below happen only while the lock is
                        // held, and leaving the using block releases it.
                        if (oLockTake == null) { return; }

                        ValidationUtils.WriteSettings(vmgr);
                        oPnIDProject.AnnotationOffsetDistance = dialog.AnnotationOffsetDistance;
                        oPnIDProject.Save();
                        if(oPipingProject != null)
                        {
                            oPipingProject.Save();
                        }
                    }
                }
            }
        }
        // runs the validation on the project drawings
        [CommandMethod(ValidateCommands.kCmdGroupName, ValidateCommands.kCmdValidate, ValidateCommands.kCmdValidate, 
            CommandFlags.Session | CommandFlags.NoBlockEditor, kCmdValidate)]
        public static void ValidateCommand()
        {
            if (false == ValidationUtils.IsOkayForValidateCommand())
            {
                PrintPromptMessage(LocalResources.IDS_VALIDATION_NOPROJECTLOADED + "\n");
                return;
            }

            // The drawing list is gathered first and then passed, together with the flag, to the
            // validation run that shows the summary.
            StringCollection strCollDrawFileNames = ValidationUtils.GetProjectDrawingsForValidation();
            ValidationUtils.ValidateWithSummary(strCollDrawFileNames, true);
        }

        // implements the command to display the last validation errors in a palette window
        [CommandMethod(ValidateCommands.kCmdGroupName, ValidateCommands.kCmdValidateSummary, ValidateCommands.kCmdValidateSummary, 
            CommandFlags.Session | CommandFlags.NoBlockEditor, kCmdValidateSummary)]
        public static void ValidateSummaryReport()
        {
            // if there are errors to display
            if (true == ValidationUtils.IsOkayForValidationSummaryReport())
            {
                // The report palette is built from the shared manager's current errors.
                AcPpValidationManager vmgr = ValidationSingleton.Manager;
                ShowReport.ValidationReport(vmgr);
            }
            else
            {
                // When the check fails, the stored error history is emptied as well as the message
                // being printed.
                ValidationSingleton.ErrorHistory.Clear();
                PrintPromptMessage(LocalResources.IDS_VALSUMMARY_ERRORPROMPT + "\n");
            }
            return;
        }

        // implements the command to close the palette window if it is open
        [CommandMethod(ValidateCommands.kCmdGroupName, ValidateCommands.kCmdValidateSummaryClose, ValidateCommands.kCmdValidateSummaryClose, 
            CommandFlags.Session | CommandFlags.NoBlockEditor, kCmdValidateSummaryClose)]
        public void ValidateSummaryReportClose()
        {
            // if there are errors to close
            if (true == ValidationUtils.IsOkayForValidationSummaryReport())
            {
                // ps stays null until the report palette has been created. Closing only hides the
                // palette and does not dispose it.
                PaletteSet ps = ShowReport.ps;
   
                // if it exists, close it
                if (ps != null)
                {
                    ps.Visible = false;
                }
            }
            else
            {
                ValidationSingleton.ErrorHistory.Clear();
                PrintPromptMessage(LocalResources.IDS_VALSUMMARY_ERRORPROMPT + "\n");
            }
            return;
        }

        // print a message on the command line
        private static void PrintPromptMessage(string message)
        {
            try
            {
                // MdiActiveDocument is null when no document is open, and in that case the message
                // is dropped.
                Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
                if (doc != null)
                {
                    Editor ed = doc.Editor;
                    ed.WriteMessage(message);
                }
            }
            catch (System.Exception)
            {
                // don't notify the user here because the commands are run at startup
            }
        }
    }
}
