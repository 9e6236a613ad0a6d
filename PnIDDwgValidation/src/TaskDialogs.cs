using System;
using System.Collections.Generic;
using System.Reflection;
using Autodesk.Windows;

namespace Autodesk.ProcessPower.PnIDDwgValidation
{
    public sealed class TaskDialogs
    {


        // Message box OK/Warning, as a TaskDialog.
        public static void ShowMessageWarningOK(string sMainInstruction, string sWindowTitle)
        {

            // Any failure while building or showing the dialog is swallowed, so the caller never
            // sees an exception and the user may see nothing.
            try
            {

                Dictionary<String, String> dParams = new Dictionary<string, string>();

                dParams.Add("MainInstruction", sMainInstruction);
                dParams.Add("WindowTitle", sWindowTitle);

                TaskDialog xTaskDialog = TaskDialog.CreateFromFile(ResourceDictUri, "PpDwgValidation.ShowMessageWarningOK", dParams);

                // Set to false to avoid a Windows error request "A verification for blocking dialogs"
                xTaskDialog.EnableVerificationHandler = false;
                xTaskDialog.WindowIcon = Autodesk.AutoCAD.Windows.WindowExtension.GetIcon(Autodesk.AutoCAD.ApplicationServices.Core.Application.MainWindow);
                // Passing the main window handle makes the dialog owned by the AutoCAD window.
                xTaskDialog.Show(Autodesk.AutoCAD.ApplicationServices.Core.Application.MainWindow.Handle);

            }
            catch (Exception) // In case the TaskDialogs didn't work
            {
            }


        } // End Message box


        /// <summary>
        /// Every member is static, so an instance carries no state.
        /// </summary>
        public TaskDialogs()
        {
        }

        // URI of the resource xaml file
        public static Uri ResourceDictUri = new Uri(Assembly.GetExecutingAssembly().FullName + ";component/Resources/TaskDialogs.xaml", UriKind.Relative);

    }// end TaskDialogs
}// End Namespace
