namespace Autodesk.ProcessPower.PnIDDwgValidation
{
  using Autodesk.AutoCAD.ApplicationServices;
  using Autodesk.AutoCAD.DatabaseServices;
  using Autodesk.AutoCAD.Windows;
  using System;
  using System.Drawing;
  using System.Runtime.InteropServices;
  using System.Windows.Forms;
  using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

  internal class ShowReport
  {
    /// <summary>
    /// Type of Hook to be set
    /// </summary>
    private enum HookType
    {
      /// <summary>
      /// WH_MSGFILTER = (-1)
      /// </summary>
      MsgFilter = (-1),
      /// <summary>
      /// WH_JOURNALRECORD = 0
      /// </summary>
      JournalRecord = 0,
      /// <summary>
      /// WH_JOURNALPLAYBACK = 1
      /// </summary>
      JournalPlayback = 1,
      /// <summary>
      /// WH_KEYBOARD = 2
      /// </summary>
      Keyboard = 2,
      /// <summary>
      /// WH_GETMESSAGE = 3
      /// </summary>
      GetMessage = 3,
      /// <summary>
      /// WH_CALLWNDPROC = 4
      /// </summary>
      CallWndProc = 4,
      /// <summary>
      /// WH_CBT = 5
      /// </summary>
      CBT = 5,
      /// <summary>
      /// WH_SYSMSGFILTER = 6
      /// </summary>
      SysMsgFilter = 6,
      /// <summary>
      /// WH_MOUSE = 7
      /// </summary>
      Mouse = 7,
      /// <summary>
      /// WH_HARDWARD = 8
      /// </summary>
      Hardware = 8,
      /// <summary>
      /// WH_DEBUG = 9
      /// </summary>
      Debug = 9,
      /// <summary>
      /// WH_SHELL = 10
      /// </summary>
      Shell = 10,
      /// <summary>
      /// WH_FOREGROUNDIDLE = 11
      /// </summary>
      ForegroundIdle = 11,
      /// <summary>
      /// WH_CALLWNDPROCRET = 12
      /// </summary>
      CallWndProcRet = 12,
      /// <summary>
      /// WH_KEYBOARD_LL = 13
      /// </summary>
      KeyboardLL = 13,
      /// <summary>
      /// WH_MOUSE_LL = 14
      /// </summary>
      MouseLL = 14
    }

    internal delegate IntPtr HookProc(int code, IntPtr wparam, IntPtr lparam);

    [DllImport("kernel32.dll")]
    private static extern int GetCurrentThreadId();

    [DllImport("User32.dll")]
    internal static extern void UnhookWindowsHookEx(IntPtr handle);

    [DllImport("User32.dll")]
    internal static extern IntPtr SetWindowsHookEx(int idHook, [MarshalAs(UnmanagedType.FunctionPtr)] HookProc lpfn, IntPtr hinstance, int threadID);

    [DllImport("User32.dll")]
    internal static extern IntPtr CallNextHookEx(IntPtr handle, int code, IntPtr wparam, IntPtr lparam);

    [DllImport("User32.dll")]
    internal static extern IntPtr GetParent(IntPtr hWnd);

    /// <summary>
    /// Holding the delegate in a static field keeps it alive while native code holds the function
    /// pointer; a delegate only referenced by the native hook could be collected and the hook would
    /// then call into freed memory.
    /// </summary>
    private static HookProc MsgHookProc = null;

    private static readonly int ESCCHARCODE = 27;
    private static readonly short WM_KEYDOWN = 0x100;

    /// <summary>
    /// Offsets into the MSG structure that lparam points to for a get-message hook: window handle
    /// first, then the message, then wParam, each one pointer wide. On 64-bit the message is read
    /// at 8 and the key code at 16.
    /// </summary>
    private static readonly int WINDOWHANDLEOFFSET = 0;
    private static readonly int MESSAGEOFFSET = IntPtr.Size;
    private static readonly int CHARCODEOFFSET = 2 * IntPtr.Size;

    /// <summary>
    /// Static, so one palette and one summary window serve every drawing for the session.
    /// </summary>
    static public PaletteSet ps;
    static public ReportSummaryESW oReportSummaryESW;

    /// <summary>
    /// Zero means no hook is installed; SetHook and UnHook both test this so the hook is never set
    /// twice or removed twice.
    /// </summary>
    static private IntPtr NextHookPtr = IntPtr.Zero;

    /// <summary>
    /// Does nothing until ValidationReport has created the summary window.
    /// </summary>
    public static void RefreshTreeView()
    {
      if (oReportSummaryESW != null)
      {
        oReportSummaryESW.RefreshTreeView();
      }
    }

    /// <summary>
    /// Creates the palette on first use, refreshes the project name and tree, and shows the palette
    /// when the manager holds errors.
    /// </summary>
    public static void ValidationReport(Autodesk.ProcessPower.Validation.AcPpValidationManager vmgr)
    {
      // If our palette set variable is null then we will create a new one
      //
      Boolean bCreatePSFlag = false;
      // Set-up runs only once; later calls reuse the same palette and window.
      if (ps == null)
      {
        // The GUID is used by the
        // PaletteSet to store the user's preferences for the UI
        //
        ps = new PaletteSet("", new Guid("170643D8-F641-4833-A7B4-7AA442E69AB2"));
        // Load installs the Escape hook and destroy removes it, so the hook's lifetime follows the
        // palette's.
        ps.Load += new PalettePersistEventHandler(ps_Load);
        ps.Save += new PalettePersistEventHandler(ps_Save);
        ps.PaletteSetDestroy +=new PaletteSetDestroyEventHandler(ps_PaletteSetDestroy);

        // Set various properties, including the MinimumSize to ensure
        // the user doesn't shrink the palette too far, and setting the
        // DockSides to the Left and Right
        //
        ps.Style =
          PaletteSetStyles.ShowAutoHideButton |
          PaletteSetStyles.ShowCloseButton |
          PaletteSetStyles.ShowPropertiesMenu |
          PaletteSetStyles.UsePaletteNameAsTitleForSingle;
        ps.MinimumSize = new Size(300, 420);

        oReportSummaryESW = new ReportSummaryESW(vmgr, ps);
        ps.Add(LocalResources.IDS_VALIDATION_ESW_TITLE, oReportSummaryESW);
        ps.Name = LocalResources.IDS_VALIDATION_ESW_TITLE;

        // Left plus right lets the palette dock on either side but not top or bottom.
        ps.DockEnabled = (DockSides)((int)DockSides.Left + (int)DockSides.Right);
        bCreatePSFlag = true;
      }

      Autodesk.ProcessPower.ProjectManager.PlantProject project = Autodesk.ProcessPower.PlantInstance.PlantApplication.CurrentProject;

      // With no current project the window shows an empty name.
      string projectName = (project == null) ? string.Empty : project.Name;

      oReportSummaryESW.RefreshProjectName(projectName);
      oReportSummaryESW.RefreshTreeView();

      Autodesk.ProcessPower.Validation.AcPpValidationErrorCollection errors = vmgr.Errors;

      // User Req:: Summary Esw should only be opened when there
      // are some validation errors in the drawing.
      // Fix For 53125
      if (bCreatePSFlag)
        ps.Visible = (errors.Count > 0);
      else
      {
        if (errors.Count > 0)
          ps.Visible = true;
      }

      // If Summaryesw is opened by user, then set a system variable
      // so that the esw is opened next time user opens drawing
      try
      {
        // Failure to set the variable is ignored so that showing the report still succeeds.
        Application.SetSystemVariable("VALIDATESUMMARYSTATE", 1);
      }
      catch (System.SystemException)
      {
        //do nothing
      }


    }

    private static void ps_PaletteSetDestroy(object sender, EventArgs e)
    {
      UnHook();
    }
    static void ps_Load(
      object sender,
      PalettePersistEventArgs e)
    {
      SetHook();
    }

    static void ps_Save(
      object sender,
      PalettePersistEventArgs e)
    {
    }

    /// <summary>
    /// Installs a get-message hook for the current thread only, with a null module handle, which
    /// fits a thread-local hook whose procedure lives in this process.
    /// </summary>
    public static void SetHook()
    {
      // Returns at once if a hook is already installed.
      if (NextHookPtr != IntPtr.Zero)
        return;

      MsgHookProc = new HookProc(ShowReport.GetMsgProc);
      NextHookPtr = ShowReport.SetWindowsHookEx((int)HookType.GetMessage, ShowReport.MsgHookProc, IntPtr.Zero, GetCurrentThreadId());
    }

    public static void UnHook()
    {
      // If the Hook pointer is not zero then call the function to unhook it.
      if (NextHookPtr != IntPtr.Zero)
      {
        ShowReport.UnhookWindowsHookEx(NextHookPtr);
        // Reset so a later SetHook can install again.
        NextHookPtr = IntPtr.Zero;
      }
    }

    /// <summary>
    /// Clears highlighting on Escape key-down, but only when the key's target window is a direct
    /// child of the active drawing window.
    /// </summary>
    private static IntPtr GetMsgProc(int code, IntPtr wparam, IntPtr lparam)
    {
      // EscapeKey handling

      short message;
      int charcode;
      IntPtr hwnd;

      // Only the low 16 bits of the message are read, which is enough to match WM_KEYDOWN.
      message = Marshal.ReadInt16(lparam, MESSAGEOFFSET);

      if (message == WM_KEYDOWN)
      {
        charcode = Marshal.ReadInt32(lparam,CHARCODEOFFSET);
        if (charcode == ESCCHARCODE)
        {
          Document dwg = Application.DocumentManager.MdiActiveDocument;

          // With no active drawing there is nothing to compare against, so the key is passed on
          // untouched.
          if (null != dwg)
          {
            IntPtr autoCADhwnd = dwg.Window.Handle;
            hwnd = Marshal.ReadIntPtr(lparam,WINDOWHANDLEOFFSET);
            if (autoCADhwnd == GetParent(hwnd))
            {
              if (oReportSummaryESW != null)
                oReportSummaryESW.Unhighlight();
            }
          }
        }
      }
      // Every message, handled or not, is passed on to the next hook so that other hooks and
      // normal processing still see it.
      return CallNextHookEx(NextHookPtr, code, wparam, lparam);
    }
  }
}
