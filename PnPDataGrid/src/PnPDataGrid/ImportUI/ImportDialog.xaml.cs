/*
 * Hosts a WPF window that writes data grid cells back into project drawings, swapping its content
 * between start, progress, success and cancelled controls. Once the content renders, it sorts each
 * drawing in DwgCells into accessible or inaccessible by document-control checkout state, and
 * queues checked-in drawings for checkout. OnUpdate, triggered from the start control, checks out
 * the queued drawings, then opens, locks, updates, saves and optionally checks in each accessible
 * drawing. Throughout, it logs to a file and advances one shared ProgressValue. OnCancel only sets
 * Cancelled, which the loops poll between steps.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Windows;
using Autodesk.ProcessPower.Common;
using Autodesk.ProcessPower.DataGrid;
using Autodesk.ProcessPower.DataObjects.Synchronization;
using Autodesk.ProcessPower.ProjectManager;

namespace PnPDataGrid.ImportUI
{
  public partial class ImportDialog : Window
  {
    /// <summary>
    /// These user32 calls read and write the window style bits, and are used only in
    /// SourceInitialized to strip the minimize and maximize buttons.
    /// </summary>
    [DllImport("user32.dll")]
    static extern int GetWindowLong(IntPtr hWnd, int nIndex);
    [DllImport("user32.dll")]
    static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

    /// <summary>
    /// GWL_STYLE is the Win32 index of the window style word; the two masks are its maximize-box
    /// and minimize-box bits.
    /// </summary>
    const int GWL_STYLE = -16;
    const int WS_MAXIMIZEBOX = 0x10000;
    const int WS_MINIMIZEBOX = 0x20000;

    /// <summary>
    /// Holds the control currently shown in MainControl. ContentRendered casts it to
    /// ImportStartControl and CheckoutProgressEventHandler to ImportProgressControl, so each cast
    /// depends on which page is showing.
    /// </summary>
    object CurrentControl;

    private PnPDataGridViewControl ParentControl { get; set; } = null;
    /// <summary>
    /// Keyed by drawing GUID, each entry lists the cells to write into that drawing; GUIDs the
    /// project cannot resolve are skipped when drawings are classified.
    /// </summary>
    private Dictionary<string, List<MapCellKey>> DwgCells { get; set; } = null;
    /// <summary>
    /// Both maps go from drawing GUID to display name, and together they hold every drawing the
    /// project resolves.
    /// </summary>
    private Dictionary<string, string> AccessibleDrawings { get; set; } = new Dictionary<string, string>();
    private Dictionary<string, string> InaccessibleDrawings { get; set; } = new Dictionary<string, string>();
    /// <summary>
    /// Checked-in drawings under document control; each one is also in AccessibleDrawings.
    /// </summary>
    private List<PnPProjectDrawing> ToCheckout { get; set; } = new List<PnPProjectDrawing>();
    private bool HandleTags { get; set; } = false;
    /// <summary>
    /// Passed unchanged to AcceptDocCells for each drawing.
    /// </summary>
    private Dictionary<int, int> Index { get; set; } = null;
    /// <summary>
    /// Running position of the progress bar, shared by the checkout loop, the update loop and the
    /// server progress handler.
    /// </summary>
    private int ProgressValue { get; set; } = 0;
    public bool Cancelled { get; set; } = false;
    /// <summary>
    /// Counts cells not written: all cells of a drawing that could not be opened, plus whatever
    /// AcceptDocCells adds for each opened drawing.
    /// </summary>
    public int SkippedCells { get; set; } = 0;
    /// <summary>
    /// Only set true from PLANTP360AUTOCHECKIN when signed in to a document server named Cloud.
    /// </summary>
    public bool AutoCheckin { get; private set; } = false;
    public string LogFileName { get; set; } = string.Empty; 

    /// <summary>
    /// The dialog starts on the start page. The part type label uses the piping display name when
    /// the part name equals "Piping" ignoring case; any other part gets IDS_PNID_DISPLAYNAME.
    /// </summary>
    public ImportDialog(PnPDataGridViewControl parent, Dictionary<string, List<MapCellKey>> dwgCells, bool bHandleTags, Dictionary<int, int> dgvindex)
    {
      ParentControl = parent;
      DwgCells = dwgCells;
      HandleTags = bHandleTags;
      Index = dgvindex;
      
      InitializeComponent();

      this.SourceInitialized += ImportDialog_SourceInitialized;
      this.ContentRendered += ImportDialog_ContentRendered;

      string sPartType = string.Compare(ParentControl.ParentControl.ProjectPart.PartName, "Piping", true) == 0 ? PnPDataGrid.Properties.Resources.IDS_PIPING_DISPLAYNAME : PnPDataGrid.Properties.Resources.IDS_PNID_DISPLAYNAME;    
      ImportStartControl getStartedControl = new ImportStartControl(this, sPartType);
      CurrentControl = getStartedControl;
      MainControl.Content = getStartedControl;
    }
    /// <summary>
    /// SourceInitialized is the first point where the window handle exists. Any failure is
    /// swallowed, so the dialog still opens, with its default buttons.
    /// </summary>
    private void ImportDialog_SourceInitialized(object sender, System.EventArgs e)
    {
      try {
        IntPtr hwnd = new WindowInteropHelper((Window)sender).Handle;
        var value = GetWindowLong(hwnd, GWL_STYLE);
        // The masks clear only the two button bits and leave every other style bit as it was.
        SetWindowLong(hwnd, GWL_STYLE, value & ~WS_MAXIMIZEBOX & ~WS_MINIMIZEBOX);
      } catch { }
    }
    /// <summary>
    /// Because this runs after the first render, the window is already visible while the document
    /// server is queried.
    /// </summary>
    private void ImportDialog_ContentRendered(object sender, EventArgs e)
    {
      Project prj = ParentControl.ParentControl.ProjectPart;

      DocumentServer ds = prj.OwnerPlantProject.DocumentService;
      // With no server, a server named Default (ignoring case), or no sign-in, no drawing counts
      // as under document control, so all resolved drawings become accessible.
      bool bLoggedIn = ds != null && string.Compare(ds.Name, "Default", true) != 0 && ds.SignedIn;
      if (bLoggedIn && string.Compare(ds.Name, "Cloud", true) == 0)
      {
        //For the Hosted Service automatic checkin after update is optional.
        try {
          object oValue = Autodesk.AutoCAD.ApplicationServices.Application.GetSystemVariable("PLANTP360AUTOCHECKIN");
          // If the variable is missing or not a short, the exception is swallowed and AutoCheckin
          // stays false.
          AutoCheckin = (((short)oValue) != 0);  
        } catch {}
      }
      foreach (string dwgGuid in DwgCells.Keys) {
        PnPProjectDrawing oFile = prj.GetDwgFile(dwgGuid);
        if (oFile != null) {
          if (bLoggedIn && ds.IsUnderDocumentControl(oFile)) {
            DocFile docFile = ds.GetDocFile(oFile);
            // A drawing checked out by someone else is shown as inaccessible. A null DocFile falls
            // to the checked-in branch and is queued for checkout.
            if (docFile != null && docFile.CheckedOut) {
              if (!ds.CheckedOutByMe(oFile))
                InaccessibleDrawings[dwgGuid] = oFile.Name;
              else
                AccessibleDrawings[dwgGuid] = oFile.Name;
            }
            else {//Checked in drawing. We will need to check it out before updating
              ToCheckout.Add(oFile);
              AccessibleDrawings[dwgGuid] = oFile.Name;
            }
          }
          else {//Drawing not under Document control
            AccessibleDrawings[dwgGuid] = oFile.Name;
          }
        }
      }
      (CurrentControl as ImportStartControl).SetupDwgs(AccessibleDrawings.Values, InaccessibleDrawings.Values);
    }
    public void OnClose()
    {
      Close();
    }
    /// <summary>
    /// Runs the whole import synchronously on the UI thread. Checkouts come first, then one pass
    /// per accessible drawing, then the waypoint is logged, the result page is shown and the active
    /// command is cancelled.
    /// </summary>
    public void OnUpdate()
    {
      PnPSyncConflicts checkoutConflicts = null;
      PnPSyncConflicts checkinConflicts = null;

      StreamWriter logFile = null;
      // A null writer means no log; every write is guarded and write failures are ignored.
      LogFileName = ParentControl.CreateLogFile(true, out logFile);
      if (logFile != null) {
        try {
          logFile.Write("\n{0}\n",DateTime.Now.ToString());
        } catch { }
      }

      int accCount = AccessibleDrawings.Count;
      // Each accessible drawing takes three steps (open, update, save) and each checkout one. For
      // example, 4 accessible drawings of which 2 need checkout give 4*3+2 = 14.
      int progressMax = accCount * 3 + ToCheckout.Count;
      ImportProgressControl progressControl = new ImportProgressControl(this, progressMax);
      CurrentControl = progressControl;
      MainControl.Content = CurrentControl;
      ProgressValue = 0;
      PnPCIPWayPoint wp = null;
      DocumentServer ds = null;
      try {
        Project prj = ParentControl.ParentControl.ProjectPart;
        ds = prj.OwnerPlantProject.DocumentService;
        HashSet<string> checkedOutDrawings = new HashSet<string>();
        // The handler is attached only when checkouts will run; finally detaches it under the same
        // condition, and ToCheckout does not change in between.
        if (ToCheckout.Count > 0)
          ds.DocProgressEventHandler += CheckoutProgressEventHandler;

        // The waypoint records part type, drawing count and total cell count; after cleanup it is
        // logged with 1 for completion or 0 for cancellation.
        wp = new PnPCIPWayPoint(PnPCIPWayPoint.s_DMImport, "NEW", true);
        wp.AddAttribute("PROJECT", "TYPE", prj.PartName);
        wp.AddAttribute("DRAWINGS", "COUNT", DwgCells.Count);
        int ncells = 0;
        foreach (KeyValuePair<string, List<MapCellKey>> kvp in DwgCells) {
          ncells += kvp.Value.Count;
        }
        wp.AddAttribute("CELLS", "COUNT", ncells);
        
        //Checkout
        if (ToCheckout.Count > 0) {
          foreach (PnPProjectDrawing oFile in ToCheckout) {
            if (Cancelled)
              break;
            // With 2 drawings to check out, after the first ProgressValue is 1 and the remaining
            // count shown is 2-1 = 1.
            ProgressValue += 1;
            string sDwg = string.Format(PnPDataGrid.Properties.Resources.IDS_IMPORT_UI_CHECKOUT_DWG_MSG, oFile.Name);
            progressControl.UpdateProgress(sDwg + "\n"+ string.Format(PnPDataGrid.Properties.Resources.IDS_IMPORT_UI_REMAIN_DWG_MSG, (ToCheckout.Count - ProgressValue)), null, ProgressValue);
            if (logFile != null) {
              try {
                logFile.WriteLine(sDwg);
              } catch { }
            }
            ds.CheckOut(oFile, string.Empty, false, null, ref checkoutConflicts);
            // Only GUIDs checked out during this run are later eligible for automatic check-in.
            checkedOutDrawings.Add(oFile.Guid);

            // If the drawing is already open read-only, it is upgraded under a document lock; if
            // open writable, nothing is done. The search stops at the first path match, ignoring
            // case.
            foreach (Document doc in Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager) {
              if (string.Compare(doc.Name, oFile.ResolvedFilePath,StringComparison.OrdinalIgnoreCase) == 0) {
                if (!doc.IsReadOnly)
                  break;

                using (DocumentLock doclock = doc.LockDocument())
                {
                  //If it was already open read-only it will be reloaded (with no user prompt) as read-write now.
                  doc.UpgradeDocOpen();
                }
                break;
              }
            }
          }
        }
        int accCurrent = 0;
        foreach (KeyValuePair<string, string> kv in AccessibleDrawings) {
          if (Cancelled)
            break;
          string dwgGuid = kv.Key;
          string dwgName = kv.Value;
          List<MapCellKey> cells = DwgCells[dwgGuid];
          accCurrent++;
          // The value jumps by 3 and the bar shows value-2, value-1 and value for opening,
          // updating and saving. After 2 checkouts, the first drawing shows 3, 4 and 5.
          ProgressValue += 3;
          string sMsg = string.Format(PnPDataGrid.Properties.Resources.IDS_IMPORT_UI_UPDATE_DWG_MSG, dwgName);
          progressControl.UpdateProgress(sMsg + "\n" + string.Format(PnPDataGrid.Properties.Resources.IDS_IMPORT_UI_REMAIN_DWG_MSG, (accCount - accCurrent)), PnPDataGrid.Properties.Resources.IDS_IMPORT_UI_OPENING_MSG, ProgressValue - 2);
          if (logFile != null) {
            try {
              logFile.WriteLine("");
              logFile.WriteLine(sMsg);
              logFile.WriteLine(PnPDataGrid.Properties.Resources.IDS_IMPORT_UI_OPENING_MSG);
            } catch { }
          }
          bool bIsCurDoc;
          // A null lock means the drawing could not be opened, so all its cells count as skipped.
          // bIsCurDoc reports whether it was already the current document.
          DocumentLock doclock = ParentControl.OpenLockDoc(dwgGuid, out bIsCurDoc);
          if (doclock == null) {
            SkippedCells += cells.Count;
            continue;
          }
          // Leaving here must release the lock first, since the normal release comes after the
          // update.
          if (Cancelled) {
            doclock.Dispose();
            break;
          }

          progressControl.UpdateProgress(null, PnPDataGrid.Properties.Resources.IDS_IMPORT_UI_UPDATING_MSG, ProgressValue - 1);
          if (logFile != null) {
            try {
              logFile.WriteLine(PnPDataGrid.Properties.Resources.IDS_IMPORT_UI_UPDATING_MSG);
            } catch { }
          }
          // A property cannot be passed by ref, so the count goes through a local and is copied
          // back.
          int skipcells = SkippedCells;
          // A false result is treated as a cancel: the lock is still released, but the loop breaks
          // before saving.
          if (!ParentControl.AcceptDocCells(cells, HandleTags, Index, logFile, ref skipcells)) {
            Cancelled = true;
          }
          SkippedCells = skipcells;

          if (doclock != null)
            doclock.Dispose();

          if (Cancelled)
            break;

          //Save document
          if (!string.IsNullOrEmpty(dwgGuid) && !bIsCurDoc) {
            progressControl.UpdateProgress(null, PnPDataGrid.Properties.Resources.IDS_IMPORT_UI_SAVING_MSG, ProgressValue);
            if (logFile != null) {
              try {
                logFile.WriteLine(PnPDataGrid.Properties.Resources.IDS_IMPORT_UI_SAVING_MSG);
              } catch { }
            }
            // Closes and saves whichever document is active at this point, so the drawing just
            // updated must still be the active one.
            ParentControl.CloseAndSaveDoc(Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument);
            // The null-conditional yields null for an unresolved GUID, and the set reports false
            // for null, so such drawings are not checked in.
            if (AutoCheckin && checkedOutDrawings.Contains(prj.GetDwgFile(dwgGuid)?.Guid))
            {
              //Do automatic check in
              PnPProjectDrawing oFile = prj.GetDwgFile(dwgGuid);
              if (oFile != null) {
                List<ProjectFileAssociation> xrefs = null;
                // Each related file becomes an association carrying its xref attach and nested
                // flags; with none, xrefs stays null.
                List<Tuple<PnPProjectFile, string, bool, bool>> associatedDwgs = prj.SelectRelatedProjectFiles(oFile);
                if (associatedDwgs.Count > 0) {
                  xrefs = new List<ProjectFileAssociation>(associatedDwgs.Select(
                        new Func<Tuple<PnPProjectFile, string, bool, bool>, ProjectFileAssociation>((Tuple<PnPProjectFile, string, bool, bool> t) =>
                        {
                          return new ProjectFileAssociation(oFile, t.Item1, t.Item2) { IsXrefAttach = t.Item3, IsXrefNested = t.Item4 };
                        })));
                }

                // A failed check-in is logged and the loop moves on to the next drawing.
                try {
                  ds.CheckIn(oFile, string.Empty, false, null, xrefs, ref checkinConflicts);
                } catch (System.Exception ex) {
                  if (logFile != null) {
                    try {
                      logFile.WriteLine("    " + ex.Message);
                    } catch { }
                  }
                }
              }
            }
          }
        }
      } catch (System.Exception ex) {
        Cancelled = true;
        try {
          do {
            logFile.WriteLine(ex.Message);
            ex = ex.InnerException;
          } while (ex != null);
        } catch { }
      } finally {
        // Cleanup runs on every path: it notes a cancellation, closes the log and detaches the
        // checkout handler.
        if (logFile != null) {
          if (Cancelled) {
            try {
              logFile.WriteLine(PnPDataGrid.Properties.Resources.IDS_IMPORT_UI_CANCELLED_MSG);
            } catch { }
          }
          ParentControl.CloseLogFile(logFile);
        }
        if (ds != null && ToCheckout.Count > 0)
          ds.DocProgressEventHandler -= CheckoutProgressEventHandler;
      }
      // The waypoint is null only if an exception occurred before it was created.
      if (wp != null)
        wp.LogCIP(Cancelled ? 0 : 1);

      if (Cancelled) {
        CurrentControl = new ImportCancelledControl(this);
      }
      else {
        CurrentControl = new ImportSuccessControl(this, ParentControl.ParentControl.ProjectPart.OwnerPlantProject.Name);
      }
      MainControl.Content = CurrentControl;

      //Send esc to the command line to terminate the current Datagrid command
      Document mdidoc = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
      if (mdidoc != null) {
        // The string holds two character-code-3 cancel characters.
        mdidoc.SendStringToExecute("\x003" + "\x003", true, false, false);
      }
    }
    /// <summary>
    /// Shows the server's current document name as the operation text without moving the bar; it
    /// does nothing once another page has replaced the progress control.
    /// </summary>
    public void CheckoutProgressEventHandler(object sender, NotifyDocumentActivityProgressEventArgs args)
    {
      ImportProgressControl pbControl = CurrentControl as ImportProgressControl;
      if (pbControl != null) {
        pbControl.UpdateProgress(null, args.DocumentName, ProgressValue);
      }
    }
    /// <summary>
    /// Only raises the flag. The loops check it before each checkout, before each drawing, after
    /// opening it and after updating it.
    /// </summary>
    public void OnCancel()
    {
      Cancelled = true;
    }
  }
}
