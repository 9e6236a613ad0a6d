// Stand-in for the CAD host's window classes (Autodesk.AutoCAD.Windows): windows, and the palette set,
// here a WinForms tool window hosting its palettes' controls; and for the host's task dialog
// (Autodesk.Windows.TaskDialog), here a plain message box.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Autodesk.AutoCAD.Windows
{
    /// <summary>A host window: the start program's main form, or a document's view. (The host names it Window;
    /// here it is HostWindow, since the data grid's WPF dialog imports this namespace beside System.Windows.)</summary>
    public class HostWindow : IWin32Window
    {
        public Form Form { get; set; }
        public string Title { get; set; } = "PlantHost";
        public IntPtr Handle { get { return Form != null ? Form.Handle : IntPtr.Zero; } }
    }

    public static class WindowExtension
    {
        public static Icon GetIcon(HostWindow window)
        {
            return window.Form?.Icon ?? SystemIcons.Application;
        }
    }

    [Flags]
    public enum PaletteSetStyles
    {
        ShowPropertiesMenu = 2, ShowAutoHideButton = 4, ShowCloseButton = 8, NameEditable = 16, ShowTabForSingle = 64,
        UsePaletteNameAsTitleForSingle = 128, Snappable = 256, NotifyOnCancel = 512, PauseAutoRollupForChildModalDialog = 1024,
    }

    [Flags]
    public enum DockSides { None = 0, Left = 4096, Right = 8192, Top = 16384, Bottom = 32768 }

    public class PalettePersistEventArgs : EventArgs
    {
        public PalettePersistEventArgs(object configurationSection) { ConfigurationSection = configurationSection; }
        public object ConfigurationSection { get; }
    }

    public delegate void PalettePersistEventHandler(object sender, PalettePersistEventArgs e);
    public delegate void PaletteSetDestroyEventHandler(object sender, EventArgs e);

    /// <summary>
    /// A set of palettes shown as one tool window: each palette is a tab (or, with one palette, the
    /// window's only content). Hiding keeps it; closing by the user hides it. Load and Save are the
    /// host's persistence events; the stand-in keeps no palette state, so it raises neither.
    /// </summary>
    public class PaletteSet : IDisposable
    {
        private readonly Form m_form;
        private readonly List<KeyValuePair<string, Control>> m_palettes = new List<KeyValuePair<string, Control>>();
        private TabControl m_tabs;

        public PaletteSet(string name) : this(name, Guid.Empty) { }

        public PaletteSet(string name, Guid toolId)
        {
            ToolId = toolId;
            m_form = new Form
            {
                FormBorderStyle = FormBorderStyle.SizableToolWindow,
                ShowInTaskbar = false,
                StartPosition = FormStartPosition.Manual,
                Location = new Point(20, 20),
                Size = new Size(320, 520),
            };
            Name = name;
            m_form.FormClosing += (s, e) =>
            {
                if (e.CloseReason == CloseReason.UserClosing)
                {
                    e.Cancel = true;
                    m_form.Hide();
                }
            };
        }

        public event PalettePersistEventHandler Load;
        public event PalettePersistEventHandler Save;
        public event PaletteSetDestroyEventHandler PaletteSetDestroy;

        public Guid ToolId { get; }
        /// <summary>The form that stands for the palette set on the screen.</summary>
        public Form Form { get { return m_form; } }
        public PaletteSetStyles Style { get; set; }
        public DockSides DockEnabled { get; set; }
        public bool KeepFocus { get; set; }
        public int Count { get { return m_palettes.Count; } }

        public string Name
        {
            get { return m_form.Text; }
            set { m_form.Text = value ?? ""; }
        }

        public Size MinimumSize
        {
            get { return m_form.MinimumSize; }
            set { m_form.MinimumSize = value; if (m_form.Width < value.Width || m_form.Height < value.Height) m_form.Size = new Size(Math.Max(m_form.Width, value.Width), Math.Max(m_form.Height, value.Height)); }
        }

        public Size Size
        {
            get { return m_form.Size; }
            set { m_form.Size = value; }
        }

        public bool Visible
        {
            get { return m_form.Visible; }
            set
            {
                if (value == m_form.Visible)
                    return;
                if (value)
                    m_form.Show(Autodesk.AutoCAD.ApplicationServices.Core.Application.MainWindow.Form);
                else
                    m_form.Hide();
            }
        }

        /// <summary>Adds a palette: its control fills the window, or a tab of it once there are several.</summary>
        public void Add(string name, Control control)
        {
            // As in the host, a palette's control is created (and its Load raised) when it is
            // added, not when the palette set is first shown; once inside the hidden form it could
            // not be.
            control.CreateControl();
            m_palettes.Add(new KeyValuePair<string, Control>(name, control));
            m_form.SuspendLayout();
            if (m_palettes.Count == 1)
            {
                control.Dock = DockStyle.Fill;
                m_form.Controls.Add(control);
                if ((Style & PaletteSetStyles.UsePaletteNameAsTitleForSingle) != 0)
                    Name = name;
            }
            else
            {
                if (m_tabs == null)
                {
                    Control first = m_palettes[0].Value;
                    m_form.Controls.Remove(first);
                    m_tabs = new TabControl { Dock = DockStyle.Fill };
                    m_form.Controls.Add(m_tabs);
                    AddTab(m_palettes[0].Key, first);
                }
                AddTab(name, control);
            }
            m_form.ResumeLayout(true);
        }

        private void AddTab(string name, Control control)
        {
            TabPage page = new TabPage(name);
            control.Dock = DockStyle.Fill;
            page.Controls.Add(control);
            m_tabs.TabPages.Add(page);
        }

        public void Dispose()
        {
            PaletteSetDestroy?.Invoke(this, EventArgs.Empty);
            m_form.Dispose();
        }
    }
}

namespace Autodesk.Windows
{
    /// <summary>
    /// The host's task dialog. The stand-in shows a plain message box: CreateFromFile takes the main
    /// instruction, content and window title from the parameters the caller fills in for its
    /// template; the template file itself (a WPF dictionary) is not read.
    /// </summary>
    public class TaskDialog
    {
        public string MainInstruction { get; set; } = "";
        public string ContentText { get; set; } = "";
        public string WindowTitle { get; set; } = "";
        public bool EnableVerificationHandler { get; set; }
        public Icon WindowIcon { get; set; }

        public static TaskDialog CreateFromFile(Uri resourceDictionary, string key, Dictionary<string, string> parameters)
        {
            TaskDialog d = new TaskDialog();
            string v;
            if (parameters.TryGetValue("MainInstruction", out v)) d.MainInstruction = v;
            if (parameters.TryGetValue("ContentText", out v)) d.ContentText = v;
            if (parameters.TryGetValue("WindowTitle", out v)) d.WindowTitle = v;
            return d;
        }

        public int Show(IntPtr owner)
        {
            string text = string.IsNullOrEmpty(ContentText) ? MainInstruction : MainInstruction + "\n\n" + ContentText;
            IWin32Window ownerWindow = owner == IntPtr.Zero ? null : Control.FromHandle(owner);
            return (int)MessageBox.Show(ownerWindow, text, WindowTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
    }
}
