/*
 * Lets the user pick which validation rules are enabled and set a non-negative annotation offset
 * distance, working on the settings held by an AcPpValidationManager. Load builds a two-level tree
 * (rule groups over their rules) with group checkboxes hidden, pre-checks the enabled rules, then
 * restores the expand and selection state saved for the dialog. AfterCheck locks every rule of the
 * base AutoCAD group on while its all-entities rule is checked, and AfterSelect grows or shrinks
 * the form to show the distance box only for the valid-annotations rule. OK checks the distance,
 * saves the tree state, then rebuilds the manager's EnabledRuleGuids from the checked nodes.
 */
using System;
using System.Collections.Specialized;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Autodesk.ProcessPower.Validation;
using Autodesk.AutoCAD.ApplicationServices;

namespace Autodesk.ProcessPower.PnIDDwgValidation
{
    public partial class frmDWGValidationSettings : Form
    {
        /// <summary>
        /// Win32 tree-view values that Load passes through SendMessage to clear a group node's
        /// state image, which is what draws its checkbox.
        /// </summary>
        public const int TVIF_STATE = 8;
        public const int TVIS_STATEIMAGEMASK = 61440;
        public const int TV_FIRST = 4352;
        public const int TVM_SETITEM = 4415;

        /// <summary>
        /// Keys for the per-dialog user configuration store; the property holds one string of
        /// entries joined by ';', each prefixed with Project., Expanded. or Selected.
        /// </summary>
        private const string s_historyProperty = "ValidatioinSettingsHistory";
        private const string s_historySectionName = "VALSETTINGSHISTORYSTATUS";
        private const string s_prefixExpanded = "Expanded.";
        private const string s_prefixProject = "Project.";
        private const string s_prefixSelected = "Selected.";

        /// <summary>
        /// Value returned by AnnotationOffsetDistance; btnOK_Click replaces it only with text that
        /// parses to a number of zero or more.
        /// </summary>
        private float m_annotationOffsetDistance;
        /// <summary>
        /// Text form of the constructor value, used to fill the text box on load and to refill it
        /// after rejected input.
        /// </summary>
        private string m_annotationOffsetDistanceOriginal;
        private string m_projectName;
        private string m_projectXmlFile;
        private AcPpValidationManager m_validationMgr;
        private ContextMenu mnuContext;
        /// <summary>
        /// Node under the last right-click; Check all and Clear all act on its children.
        /// </summary>
        private TreeNode m_nodeMouseDown;

        [DllImport("user32.dll", EntryPoint = "SendMessage")]
        private static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Managed copy of the native tree-view item layout; Load sets only mask, hItem, state and
        /// stateMask before marshalling it.
        /// </summary>
        public struct TVITEM
        {
            public int mask;
            public IntPtr hItem;
            public int state;
            public int stateMask;
            [MarshalAs(UnmanagedType.LPTStr)]
            public string lpszText;
            public int cchTextMax;
            public int iImage;
            public int iSelectedImage;
            public int cChildren;
            public IntPtr lParam;
        }

        /// <summary>
        /// Only stores its arguments; the tree is built in Load, which reads validationMgr, so it
        /// must be usable by then.
        /// </summary>
        public frmDWGValidationSettings(string projectName, string projectXmlFile, float annotationOffsetDistance, AcPpValidationManager validationMgr)
        {
            InitializeComponent();

            // F1 goes to the same help topic as the Help button.
            this.HelpRequested += new System.Windows.Forms.HelpEventHandler(this.frmDWGValidationSettings_HelpRequested);

            m_annotationOffsetDistance = annotationOffsetDistance;
            m_annotationOffsetDistanceOriginal = annotationOffsetDistance.ToString();

            m_projectName = projectName;
            m_projectXmlFile = projectXmlFile;

            m_validationMgr = validationMgr;
        }

        /// <summary>
        /// Equals the constructor value unless OK accepted a new number.
        /// </summary>
        public float AnnotationOffsetDistance { get { return m_annotationOffsetDistance; } }

        private void frmDWGValidationSettings_Load(object sender, EventArgs e)
        {
            lblDescription.Text = "";

            if (!string.IsNullOrEmpty(m_projectName))
            {
                // Appends the project to the title, so "Settings" becomes "Settings - Plant1".
                Text = string.Format("{0} - {1}", Text, m_projectName);
            }

            treeView2.Nodes.Clear();
            treeView2.CheckBoxes = true;

            TreeNode nodeBase = null;
            // The manager's own collection; Load only reads it, and btnOK_Click clears and refills
            // it.
            StringCollection guids = m_validationMgr.Settings.EnabledRuleGuids;

            TreeNode node1st = null;

            // Groups with these GUIDs come first, in this order, when present; the second loop
            // adds the rest in manager order, skipping any already added so no group appears
            // twice.
            string[] guidsToTravelFirst = new string[]{"PnIDObjects.Guid",
                                                       "Piping.Group.Guid"};

            AcPpValidationGuidCollection<AcPpValidationRuleGroup> ruleGroups = new AcPpValidationGuidCollection<AcPpValidationRuleGroup>();

            foreach (string guid in guidsToTravelFirst)
            {
                if (m_validationMgr.Settings.RuleGroups.ContainsGuid(guid))
                {
                    ruleGroups.Add(m_validationMgr.Settings.RuleGroups[guid]);
                }
            }

            foreach (AcPpValidationRuleGroup ruleGroup in m_validationMgr.Settings.RuleGroups)
            {
                if (!ruleGroups.ContainsGuid(ruleGroup.Guid))
                {
                    ruleGroups.Add(ruleGroup);
                }
            }

            foreach (AcPpValidationRuleGroup group in ruleGroups)
            {
                TreeNode node = new TreeNode(group.Name);

                treeView2.Nodes.Add(node);

                node.Name = group.Guid;
                node.Tag = group;

                // Each rule is looked up by GUID in the manager and named by that GUID, so the
                // Nodes.Find calls in btnOK_Click and AfterCheck can locate it.
                foreach (string guid in group.RuleGuids)
                {
                    AcPpValidationRule rule = m_validationMgr.Rules[guid];
                    TreeNode child = new TreeNode(rule.Name);

                    // The child is not yet in the tree, so setting Checked here raises no
                    // AfterCheck; the lock colours are applied later by the direct call.
                    child.Checked = guids.Contains(guid);
                    child.Name = guid;
                    child.Tag = rule;

                    node.Nodes.Add(child);

                    // Kept so the all-entities lock can be applied once every node exists.
                    if (guid == Rules.AcadAllEntities.Guid)
                    {
                        nodeBase = child;
                    }

                    // First rule of the first group becomes the default selection; it stays null
                    // if no group has rules, and HistoryRead may replace it.
                    if (node1st == null)
                    {
                        node1st = child;
                    }
                }

                // hides the check box of the group node.
                TVITEM item = new TVITEM();

                // The node was added to the tree above, so it has a native item whose state can be
                // changed; a state of zero under the state-image mask removes the checkbox.
                item.hItem = node.Handle;
                item.mask = TVIF_STATE;
                item.stateMask = TVIS_STATEIMAGEMASK;
                item.state = 0;

                // Unmanaged buffer sized for the struct, freed in the finally block even if the
                // send throws.
                IntPtr hptr = Marshal.AllocHGlobal(Marshal.SizeOf(item));

                try
                {
                    Marshal.StructureToPtr(item, hptr, false);
                    SendMessage(treeView2.Handle, TVM_SETITEM, IntPtr.Zero, hptr);
                }
                finally
                {
                    Marshal.FreeHGlobal(hptr);
                }
            }

            treeView2.HideSelection = false;

            treeView2.SelectedNode = node1st;

            // call this function manually once for setting proper fore and back color and check state.
            if (nodeBase != null)
            {
                // If the all-entities rule starts checked, this checks and greys its siblings; the
                // handler reads only the event args.
                treeView2_AfterCheck(nodeBase, new TreeViewEventArgs(nodeBase));
            }


            // Runs after the tree exists, since it expands, collapses and selects nodes by name.
            HistoryRead(treeView2);

            tolDistanceTextBox.Text = m_annotationOffsetDistanceOriginal;

            // Item order matters: MouseDown enables item 0 as Check all and item 1 as Clear all.
            mnuContext = new ContextMenu();
            {
                MenuItem item = new MenuItem(LocalResources.IDS_MNU_CHECKALL);
                item.Click += new EventHandler(this.menuItemCheckAll_Click);
                mnuContext.MenuItems.Add(item);
            }
            {
                MenuItem item = new MenuItem(LocalResources.IDS_MNU_CLEARALL);
                item.Click += new EventHandler(this.menuItemClearAll_Click);
                mnuContext.MenuItems.Add(item);
                treeView2.Focus();
            }
        }

        /// <summary>
        /// An empty text box skips checking and keeps the current distance. "abc" fails to parse
        /// and "-2" is rejected as negative; either returns before history or rules are saved,
        /// leaving the dialog open.
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            if(tolDistanceTextBox.Text.Length > 0)
            {
                string error = string.Empty;
                float annotationDistance;

                // check if text box contents can be convert to float
                if (!float.TryParse(tolDistanceTextBox.Text, out annotationDistance))
                {
                    // try to convert error!
                    error = LocalResources.IDS_WARNING_INPUT_NUMERIC_VALUE;
                }
                else if (annotationDistance < 0)
                {
                    error = LocalResources.IDS_WARNING_DISTANCE_CANT_NEGATIVE;
                }
                else
                {
                    // Read the value correctly
                    m_annotationOffsetDistance = annotationDistance;
                }

                // show warning 
                if (error.Length > 0)
                {
                    MessageBox.Show(error, LocalResources.IDS_WARNING_PROMPT_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    
                    // revert back the original values to the user interface
                    tolDistanceTextBox.Text = m_annotationOffsetDistanceOriginal;

                    // The dialog stays open; only a valid OK sets DialogResult below.
                    DialogResult = DialogResult.None;
                    return;
                }
            }

            // Tree state is saved only once input has been accepted.
            HistoryWrite(treeView2);

            StringCollection guids = m_validationMgr.Settings.EnabledRuleGuids;

            // Rebuilt from scratch: each manager rule whose node is found and checked is added; a
            // rule not present in any group has no node and ends up disabled.
            guids.Clear();

            foreach(AcPpValidationRule rule in m_validationMgr.Rules)
            {
                TreeNode[] nodes = treeView2.Nodes.Find(rule.Guid, true);

                if((nodes != null) && (nodes.Length > 0))
                {
                    TreeNode node = nodes[0];

                    if((node != null) && (node.Checked))
                    {
                        guids.Add(rule.Guid);
                    }
                }
            }

            DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Shows the description of the selected group or rule; the distance box appears only for
        /// the valid-annotations rule, and the Visible checks keep the form from resizing twice in
        /// the same direction.
        /// </summary>
        private void treeView2_AfterSelect(object sender, TreeViewEventArgs e)
        {
            bool showConditionSettingsGroupBox = false;
            var grp = e.Node.Tag as AcPpValidationRuleGroup;
            if (null != grp)
            {
                lblDescription.Text = grp.Description;
            }
            else
            {
                var rule = e.Node.Tag as AcPpValidationRule;
                if (null != rule)
                {
                    lblDescription.Text = rule.Description;
                    showConditionSettingsGroupBox = rule.Guid == Rules.ValidAnnotations.Guid;
                }
            }

            if (showConditionSettingsGroupBox)
            {
                if (!conditionSettingsGroupBox.Visible)
                {
                    displayConditionSettingsBox();
                }
            }
            else
            {
                if (conditionSettingsGroupBox.Visible)
                {
                    removeConditionSettingsBox();
                }
            }

            treeView2.Focus();
        }

        private void frmDWGValidationSettings_Shown(object sender, EventArgs e)
        {
            // 470 by 390 matches the minimum size used while the distance box is hidden.
            Size = new System.Drawing.Size(470, 390);
            treeView2.Focus();
        }

        /// <summary>
        /// The gap between the top of the box and the top of the description group is the height
        /// added, e.g. tops at 180 and 252 grow the form by 72. Bottom anchoring is dropped during
        /// the resize so the tree keeps its height, then restored so later resizes stretch the
        /// tree.
        /// </summary>
        private void displayConditionSettingsBox()
        {
            int desiredHeight = gbDescription.Location.Y - conditionSettingsGroupBox.Location.Y;
            gbErrorReporting.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            treeView2.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;

            Size = new System.Drawing.Size(Size.Width, Size.Height + desiredHeight);
            gbErrorReporting.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            treeView2.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;

            conditionSettingsGroupBox.Visible = true;
            // Raising the minimum keeps the user from shrinking the form back over the shown box.
            this.MinimumSize = new System.Drawing.Size(470, 462);
        }

        /// <summary>
        /// Mirrors displayConditionSettingsBox, measuring the same gap before hiding the box.
        /// </summary>
        private void removeConditionSettingsBox()
        {
            int desiredHeight = gbDescription.Location.Y - conditionSettingsGroupBox.Location.Y;
            gbErrorReporting.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            treeView2.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;

            conditionSettingsGroupBox.Visible = false;
            // Lowered before shrinking, because a form cannot be resized below its MinimumSize and
            // the height reduction would be clamped.
            this.MinimumSize = new System.Drawing.Size(470, 390);

            Size = new System.Drawing.Size(Size.Width, Size.Height - desiredHeight);
            gbErrorReporting.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            treeView2.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        }

        /// <summary>
        /// Checking the all-entities rule checks and greys every sibling; unchecking it gives the
        /// siblings its own colours back but leaves them checked. For other rules in the base
        /// AutoCAD group, an uncheck is undone while all-entities is checked. Setting Checked here
        /// raises this handler again, but those calls find nothing left to change, so it does not
        /// loop.
        /// </summary>
        private void treeView2_AfterCheck(object sender, TreeViewEventArgs e)
        {
            AcPpValidationRule rule = e.Node.Tag as AcPpValidationRule;

            if (rule == null)
            {
                return;
            }

            if (rule.Guid == Rules.AcadAllEntities.Guid)
            {
                // check-uncheck all the others
                TreeNodeCollection nodes = e.Node.Parent.Nodes;

                foreach (TreeNode node in nodes)
                {
                    if (node != e.Node)
                    {
                        if (e.Node.Checked)
                        {
                            node.Checked = true;
                            node.ForeColor = Color.Gray;
                            node.BackColor = Color.FromArgb(242, 242, 242);
                        }
                        else
                        {
                            node.ForeColor = e.Node.ForeColor;
                            node.BackColor = e.Node.BackColor;
                        }
                    }
                }
            }
            else
            {
                TreeNode groupNode = e.Node.Parent;

                // Group nodes are named with their group GUID in Load; rules of other groups are
                // never locked.
                if (groupNode.Name != RuleGroups.BaseAutoCADObjects.Guid)
                {
                    return;
                }

                TreeNode[] nodes = groupNode.Nodes.Find(Rules.AcadAllEntities.Guid, true);

                if ((nodes == null) || (nodes.Length == 0))
                {
                    return;
                }

                TreeNode node = nodes[0];

                if (node == null)
                {
                    return;
                }

                // Only an uncheck is reverted, and the reverted node is greyed like the siblings
                // in the branch above.
                if (node.Checked && !e.Node.Checked)
                {
                    e.Node.Checked = true;
                    e.Node.ForeColor = Color.Gray;
                    e.Node.BackColor = Color.FromArgb(242, 242, 242);
                }
            }
        }

        /// <summary>
        /// Each Checked change raises AfterCheck, so the all-entities lock also applies to these
        /// bulk changes.
        /// </summary>
        private void menuItemCheckAll_Click(object sender, EventArgs e)
        {
            if (m_nodeMouseDown != null)
            {
                foreach (TreeNode node in m_nodeMouseDown.Nodes)
                {
                    node.Checked = true;
                }
            }
        }

        private void menuItemClearAll_Click(object sender, EventArgs e)
        {
            if (m_nodeMouseDown != null)
            {
                foreach (TreeNode node in m_nodeMouseDown.Nodes)
                {
                    node.Checked = false;
                }
            }
        }

        /// <summary>
        /// A right-click selects the node under the cursor; only group nodes get the menu, while
        /// rule nodes and empty space clear it.
        /// </summary>
        private void treeView2_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                TreeNode node = treeView2.GetNodeAt(e.X, e.Y);

                m_nodeMouseDown = node;

                if (node != null)
                {
                    treeView2.SelectedNode = node;
                }

                if ((node == null) || (node.Parent != null))
                {
                    treeView2.ContextMenu = null;
                    return;
                }

                treeView2.ContextMenu = mnuContext;

                // Check all is enabled if any child is unchecked and Clear all if any is checked;
                // the scan stops once both are on, and a group with no rules leaves both disabled.
                mnuContext.MenuItems[0].Enabled = false;
                mnuContext.MenuItems[1].Enabled = false;

                foreach (TreeNode child in node.Nodes)
                {
                    if (!child.Checked)
                    {
                        mnuContext.MenuItems[0].Enabled = true;
                    }
                    else
                    {
                        mnuContext.MenuItems[1].Enabled = true;
                    }

                    if (mnuContext.MenuItems[0].Enabled && mnuContext.MenuItems[1].Enabled)
                    {
                        break;
                    }
                }
            }
        }

        private void btnHelp_Click(object sender, EventArgs e)
        {
            HelpHookup.InvokeHelpTopic("DrawingValidationSettingsDialog");
        }

        private void frmDWGValidationSettings_HelpRequested(object sender, System.Windows.Forms.HelpEventArgs hlpevent)
        {
            btnHelp_Click(sender, hlpevent);
        }

        private void frmDWGValidationSettings_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            // Alt+R moves focus to the rule tree; KeyPreview lets the form see the key first.
            if (e.KeyCode == Keys.R && e.Modifiers == Keys.Alt)
            {
                treeView2.Focus();
            }
        }

        /// <summary>
        /// Toggles rule nodes on double-click; group nodes are skipped since their checkbox is
        /// hidden.
        /// </summary>
        private void treeView2_MouseDoubleClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                var node = treeView2.GetNodeAt(e.X, e.Y);
                if (null != node && !(node.Tag is AcPpValidationRuleGroup))
                {
                    node.Checked = !node.Checked;
                    return;
                }
            }
        }

        /// <summary>
        /// Restores which groups are expanded and which node is selected. With nothing stored it
        /// assumes the current project with the P&amp;ID objects group expanded. Stored data from
        /// another project XML file is ignored, so the Load state stays. Example:
        /// "Project.a.xml;Expanded.G1;Selected.R5" with project file a.xml expands G1, collapses
        /// the other groups and selects R5.
        /// </summary>
        private void HistoryRead(TreeView tv)
        {
            StringCollection history = new StringCollection();

            UserConfigurationManager mgr = Autodesk.AutoCAD.ApplicationServices.Core.Application.UserConfigurationManager;

            using (var section = mgr.OpenDialogSection(this))
            {
                if (section.ContainsSubsection(s_historySectionName))
                {
                    using (var subsection = section.OpenSubsection(s_historySectionName))
                    {
                        string historyData = subsection.ReadProperty(s_historyProperty, string.Empty) as string;

                        // An empty stored string yields no entries, which triggers the defaults
                        // below.
                        if (historyData.Length > 0)
                        {
                            history.AddRange(historyData.Split(';'));
                        }
                    }
                }
            }

            if (history.Count == 0)
            {
                history.Add(s_prefixProject + m_projectXmlFile);
                history.Add(s_prefixExpanded + RuleGroups.PnIDObjects.Guid);
            }

            if (!history.Contains(s_prefixProject + m_projectXmlFile))
            {
                return;
            }

            foreach (TreeNode node in tv.Nodes)
            {
                string name = node.Name;

                if (history.Contains(s_prefixExpanded + name))
                {
                    node.ExpandAll();
                }
                else
                {
                    node.Collapse();
                }

                // Group and rule names are both checked against Selected. entries, so a saved
                // selection at either level is restored.
                if (history.Contains(s_prefixSelected + name))
                {
                    tv.SelectedNode = node;
                }

                foreach (TreeNode child in node.Nodes)
                {
                    if (history.Contains(s_prefixSelected + child.Name))
                    {
                        tv.SelectedNode = child;
                    }
                }
            }
        }

        /// <summary>
        /// Saves the project file, each expanded top-level group and the selected node's name; only
        /// top-level expansion is recorded, matching what HistoryRead restores.
        /// </summary>
        public void HistoryWrite(TreeView tv)
        {
            StringCollection history = new StringCollection();

            history.Add(s_prefixProject + m_projectXmlFile);
            
            foreach (TreeNode node in tv.Nodes)
            {
                if (node.IsExpanded)
                {
                    history.Add(s_prefixExpanded + node.Name);
                }
            }

            TreeNode selectedNode = tv.SelectedNode;

            if (selectedNode != null)
            {
                history.Add(s_prefixSelected + selectedNode.Name);
            }

            string[] arrayHistory = new string[history.Count];

            history.CopyTo(arrayHistory, 0);

            string historyData = string.Empty;

            if (arrayHistory != null)
            {
                historyData = string.Join(";", arrayHistory);
            }

            UserConfigurationManager mgr = Autodesk.AutoCAD.ApplicationServices.Core.Application.UserConfigurationManager;

            using (var section = mgr.OpenDialogSection(this))
            {
                // The old subsection is deleted and a new one created, so the stored list is
                // replaced as a whole.
                if (section.ContainsSubsection(s_historySectionName))
                {
                    section.DeleteSubsection(s_historySectionName);
                }

                using (var subsection = section.CreateSubsection(s_historySectionName))
                {
                    subsection.WriteProperty(s_historyProperty, historyData);
                }
            }
        }
    }
}
