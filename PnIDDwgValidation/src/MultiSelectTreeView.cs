using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Collections;
using System.Diagnostics;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Document = Autodesk.AutoCAD.ApplicationServices.Document;
using Autodesk.AutoCAD.EditorInput;

namespace Autodesk.ProcessPower.PnIDDwgValidation
{
    /// <summary>
    /// TreeView that keeps its own multi-node selection in mSelectedNodes and shows it by
    /// recoloring nodes. The native selection holds only the focus node.
    /// </summary>
    public class MultiSelectTreeView : System.Windows.Forms.TreeView
    {
        private System.ComponentModel.IContainer components;

        // array that keeps track of currently selected nodes
        ArrayList mTempSelectedNodes; // holder for selecting new nodes

        //event for AfterSelection() uses its  own event because
        //  the AfterSelect event did not fire for multiple selection.
        //  It was mildly cumbersome to add multiple selection to the
        //  standard AfterSelect event call
        public event TreeViewEventHandler MultipleSelectionAfterSelect;

        /// <summary>
        /// Nodes shown as selected. It may hold nodes from different parents when set through
        /// SelectNodes(ArrayList).
        /// </summary>
        private ArrayList mSelectedNodes;
        private bool mAllowDrag; // member which controls draggining of nodes
        private bool mDragging;
        private bool mOverrideContextMenu;
        /// <summary>
        /// Set when OnKeyDown handles a key, so that the KeyPress which follows is suppressed too.
        /// </summary>
        private bool mKeyHandled;
        /// <summary>
        /// Re-entrancy guard for OnBeforeSelect. While it is set, every native selection change is
        /// cancelled without running OnStartSelect.
        /// </summary>
        private bool mInsideOnBeforeSelect;
        private TreeNode mMouseDownNode;
        /// <summary>
        /// Records whether the pressed node was already selected, so Ctrl+mouse-up can toggle it
        /// off.
        /// </summary>
        private bool mMouseDownNodeSelected;
        /// <summary>
        /// True when mouse-down already raised MultipleSelectionAfterSelect. It stops mouse-up from
        /// raising it again for the same click.
        /// </summary>
        private bool mbMouseDownProcessed;
        /// <summary>
        /// Screen position of the drawing origin at the last single-node notification. It starts at
        /// (0,0).
        /// </summary>
        private Point mPt;


        public MultiSelectTreeView()
        {
            InitializeComponent();
            this.mSelectedNodes = new System.Collections.ArrayList();
            this.mTempSelectedNodes = new System.Collections.ArrayList();
            // Selection is drawn with node colors, so the native highlight must stay visible when
            // focus leaves.
            this.HideSelection = false;                      // Always show selection.

            this.SetStyle(ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint
                | ControlStyles.DoubleBuffer, true);

            // Needed so OnNotifyMessage is called at all.
            this.SetStyle(ControlStyles.EnableNotifyMessage, true);
        }


        protected override void OnNotifyMessage(Message m)
        {
            // Background erase notifications are dropped. Together with the empty
            // OnPaintBackground and double buffering, this keeps the background from being erased
            // before each paint.
            if (m.Msg != 0x14)  // 0x14 = WM_ERASEBKGND 
            {
                base.OnNotifyMessage(m);
            }
        }

        protected override void OnPaintBackground(PaintEventArgs pea)
        {
        }

        protected override void OnPaint(PaintEventArgs pea)
        {
            base.OnPaint(pea);
        }

        /// <summary>
        /// This is the property we use to get at the currently selected Nodes
        /// </summary>
        public ArrayList SelectedNodes
        {
            get { return this.mSelectedNodes; }
        }

        /// <summary>
        /// if true allows the user to drag the selected nodes onto another node
        /// <remarks>No drag code is implemented by default</remarks>
        /// </summary>
        public bool AllowDrag
        {
            get
            {
                return this.mAllowDrag;
            }
            set
            {
                this.mAllowDrag = value;
            }
        }

        /// <summary>
        /// used to indicate to another node that a drag is taking place
        /// </summary>
        public bool IsDragging
        {
            get { return this.mDragging; }
        }

        /// <summary>
        /// if true, it overrides the context menu to select the node before showing the menu
        /// </summary>
        public bool OverrideContextMenu
        {
            get { return this.mOverrideContextMenu; }
            set { this.mOverrideContextMenu = value; }
        }


        /// <summary>
        /// Check selected node and node1 are in same kind.
        /// </summary>
        /// <param name="node1"></param>
        /// <returns></returns>
        private bool IsSameKindNodeInSelected(TreeNode node1)
        {
            // With nothing selected, any node may start a Ctrl or Shift selection.
            if (mSelectedNodes.Count == 0 || this.SelectedNode == null)
            {
                return true;
            }
            return IsSameKindNode(node1, this.SelectedNode);
        }

        private bool IsSameKindNode(TreeNode node1, TreeNode node2)
        {
            // Nodes count as the same kind only when they share a parent. Two root nodes match
            // because both parents are null.
            return node1.Parent == node2.Parent;
        }

        [Conditional("DEBUG")]
        private void AssertSelectionConsistency()
        {
            int cnt = mSelectedNodes.Count;
            for (int k = 0; k < cnt; k++)
            {
                for (int j = 0; j < cnt; j++)
                {
                }
            }
        }

        [Conditional("DEBUG")]
        public void AssertSelection()
        {
            int cnt = this.mSelectedNodes.Count;
            for (int k = 0; k < cnt; k++)
            {
                for (int j = 0; j < cnt; j++)
                {
                }
            }
        }


        /// <summary>
        /// This function adjust the implied selection of nodes
        /// ie: if it has a child it highlights all the children
        /// if it has a parent it de-highlights all of them
        /// 
        /// <remarks>This function is recursive</remarks>
        /// </summary>
        /// <param name="SelectedItem"></param>
        private void AdjustForImpliedSelection(TreeNode SelectedItem)
        {
            // Walks the ancestor chain only; descendants are handled through SelectAllChildren.
            // Selecting a node removes all of its descendants and all of its ancestors from the
            // pending selection and draws them unselected. Only the node itself remains.
            if (!this.mTempSelectedNodes.Contains(SelectedItem))
            {
                mTempSelectedNodes.Add(SelectedItem);
            }
            if (mSelectedNodes.Count > 0)
            {
                if (SelectedItem.Nodes.Count > 0)  // highlight all the kids
                {
                    // The false argument makes this deselect every descendant, at any depth.
                    SelectAllChildren(SelectedItem, false);
                }

                TreeNode pParent;
                TreeNode hti = SelectedItem;
                while ((pParent = hti.Parent) != null)
                {
                    DeselectNode(pParent);
                    if (mTempSelectedNodes.Contains(pParent))
                    {
                        mTempSelectedNodes.Remove(pParent);
                    }
                    hti = pParent;
                }
            }
        }



        /// <summary>
        /// Recursive function to select all the children of a TreeNode (or deselect)
        /// </summary>
        /// <param name="hti"></param>
        /// <param name="bSelect"></param>
        private void SelectAllChildren(TreeNode hti, bool bSelect)
        {
            if (hti.Nodes.Count > 0)
            {
                foreach (TreeNode nd in hti.Nodes)
                {
                    if (bSelect)
                    {
                        SelectNode(nd);    // select item's children
                        if (!this.mTempSelectedNodes.Contains(nd))
                        {
                            this.mTempSelectedNodes.Add(nd);
                        }
                    }
                    else
                    {
                        DeselectNode(nd);    // deselect item's children
                        if (this.mTempSelectedNodes.Contains(nd))
                        {
                            this.mTempSelectedNodes.Remove(nd);
                        }
                    }
                    if (nd.Nodes.Count > 0)    //  recursively remove/select grandchildren
                        SelectAllChildren(nd, bSelect);
                }
            }
        }



        /// <summary>
        /// This function is the external interface to selecting
        /// a nodes. 
        /// <example>Useful for programmatically selecting nodes</example>
        /// </summary>
        /// <param name="nodes">Array of nodes to select</param>
        public void SelectNodes(ArrayList nodes)
        {
            // This clears the caller's list too: its last item becomes the focus node and is
            // removed from the caller's ArrayList.
            this.ClearSelectedNodes();  // deselect what is there
            // Setting SelectedNode goes through OnBeforeSelect, which also runs OnStartSelect for
            // the node.
            this.SelectedNode = null;

            if (nodes.Count > 0)
            {

                // put the last item in the lastSelectedNode position
                this.SelectedNode = (TreeNode)nodes[nodes.Count - 1];
                nodes.RemoveAt(nodes.Count - 1);

                // rebuild the selected nodes array
                this.mSelectedNodes.AddRange(nodes);

                // select the nodes
                this.SelectNodes();
            }
            // since no actual event will be triggered, fire a new one
            // this way, other event wired controls can just use the this event
            // instead of trying to deal with the tv one and this one
            MultipleSelectionAfterSelect(this, new TreeViewEventArgs(this.SelectedNode, TreeViewAction.Unknown));
        }

        /// <summary> This function is for selecting nodes programmatically
        /// it is useful for forcing the selection, when you want the selected nodes
        /// to be something other than what the user selected.
        /// For instance, when a drag occurs, nodes that are currently selected might
        /// not have been the ones the user wanted to drag</summary>
        private void SelectNodes()
        {
            // make a copy
            this.mTempSelectedNodes = (ArrayList)this.mSelectedNodes.Clone();
            // Iterates the old list while SelectNode edits the clone. If it edited mSelectedNodes,
            // the foreach would throw on modification.
            foreach (TreeNode node in mSelectedNodes) SelectNode(node, false);

            // The clone now lacks every node that has a selected ancestor or descendant.
            this.mSelectedNodes = mTempSelectedNodes;
        }

        private void SelectNode(TreeNode node) { SelectNode(node, true); }

        /// <summary>
        /// This function is for selecting a single node programmatically, 
        /// outside the scope of a click event
        /// </summary>
        /// <param name="node">The node to select</param>
        public void SelectNode(TreeNode node, bool fireEvent)
        {

            if ((node == null) || (node.TreeView == null))
            {
                return;
            }

            TreeNode item = node;
            // Colors depend on focus at the moment of the call, so the selection must be redrawn
            // whenever focus changes.
            if (this.Focused)
            {
                item.BackColor = SystemColors.Highlight;
                item.ForeColor = SystemColors.HighlightText; 
            }
            else
            {
                item.BackColor = SystemColors.Control;
                item.ForeColor = SystemColors.ControlText; 
            }

            // since it is now selected, see if the new selection implies anything about 
            // any child or parent nodes
            AdjustForImpliedSelection(node);
        }

        /// <summary>loop through all selected nodes and show them as selected</summary>
        private void RedrawSelectedNodes()
        {
            foreach (TreeNode node in mSelectedNodes) SelectNode(node, false);
        }

        /// <summary>Loop through all the selected nodes and show them as deselected</summary>
        private void DeselectNodes()
        {
            if (mSelectedNodes.Count == 0) return;
            // Only the first node is checked. If it is detached, nothing is recolored.
            TreeNode node = (TreeNode)mSelectedNodes[0];
            if (node == null || node.TreeView == null)
            {
                return;
            }
            foreach (TreeNode node1 in mSelectedNodes) DeselectNode(node1);
        }

        /// <summary>This function clears the selected nodes and redraws any previously selected ones
        /// to be unselected</summary>
        public void ClearSelectedNodes()
        {
            DeselectNodes();
            this.mSelectedNodes.Clear();
        }

        /// <summary>This function is for deselecting a single node programmatically</summary>
        private void DeselectNode(TreeNode node)
        {
            // A node that is no longer in a tree has no TreeView colors to revert to.
            if (node.TreeView == null) return;

            TreeNode item = node;

            item.ForeColor = item.TreeView.ForeColor;
            item.BackColor = item.TreeView.BackColor;
        }

        /// <summary>
        /// Delete the specified nodes.  If any nodes in this array were selected, then
        /// this function will perform selection of another node.</summary>
        /// <param name="nodes">Nodes to delete.</param>
        public void DeleteNodes(ArrayList nodes)
        {
            // Read before any removal, because removing the focus node changes SelectedNode.
            bool deletedSelectedNode = nodes.Contains(this.SelectedNode);
            TreeNode selectedNode = this.SelectedNode;
            if (nodes.Count <= 0)
            {
                return;
            }

            // Blocks OnStartSelect while removals make the native control move its selection.
            mInsideOnBeforeSelect = true;

            foreach (TreeNode node in nodes)
            {
                // remove the node from the tree, if possible
                TreeNode parent = node.Parent;
                if (parent != null)
                {
                    parent.Nodes.Remove(node);

                    // delete empty parents as well
                    TreeNode parentParent = parent.Parent;
                    // Root-level folders are kept even when empty; only nested empty parents are
                    // removed.
                    if (parent.Nodes.Count <= 0 && parent.Parent != null)
                    {
                        parent.Parent.Nodes.Remove(parent);
                    }

                    if (ReportSummaryESW.IsIgnoredErrorFolderNode(parentParent))
                    {
                        // An emptied ignored-error folder is removed as well, so up to two levels
                        // of folders can disappear for each deleted node.
                        if (parentParent.Nodes.Count <= 0)
                        {
                            parentParent.Parent.Nodes.Remove(parentParent);
                        }
                    }

                    // and remove from the selected nodes array
                    if (mSelectedNodes.Contains(node))
                        mSelectedNodes.Remove(node);

                }

            }

            mInsideOnBeforeSelect = false;

            // select previous node if selected node deleted
            if (deletedSelectedNode || (selectedNode != null && selectedNode.TreeView != this))
            {
                // perform node selection in afterdelete event handler
                // for now, just select the first node
                if (mSelectedNodes.Count > 0)
                {
                    // This assignment is still cancelled by OnBeforeSelect, but mouse-free changes
                    // there run OnStartSelect, which reselects the node alone.
                    SelectedNode = (TreeNode)mSelectedNodes[0];
                }
                else {
                    ArrayList selection = new ArrayList();
                    
                    // select first node, or clear selection if no nodes remain
                    if (Nodes.Count > 0){
                        selection.Add(Nodes[0]);
                        SelectNodes(selection);
                    }
                    else{
                        SelectedNode = null;
                    }
                }
            }

            // Repaints the survivors, because removing nodes can reset colors on the nodes that
            // remain.
            this.RedrawSelectedNodes();

            MultipleSelectionAfterSelect(this, new TreeViewEventArgs(this.SelectedNode, TreeViewAction.Unknown));
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            mKeyHandled = false;
            // We capture ESCAPE so that we can control
            // the deselecting of the current selection
            if (e.KeyCode == Keys.Escape)
            {
                // Escape clears every selection. Marking it handled also swallows the KeyPress
                // that follows.
                ClearSelectedNodes();
                SelectedNode = null;

                this.SelectNodes();

                mKeyHandled = e.Handled = true;
            }
            base.OnKeyDown(e);
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case System.Windows.Forms.Keys.Up:
                case System.Windows.Forms.Keys.Down:
                   // Arrow keys already moved the selection in OnBeforeSelect. Listeners are told
                   // only after the key is released.
                   MultipleSelectionAfterSelect(this, new TreeViewEventArgs(this.SelectedNode, TreeViewAction.ByKeyboard));
                    break;
                default:
                    base.OnKeyUp(e);
                    break;
            }
        }
        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            e.Handled = this.mKeyHandled;
            base.OnKeyPress(e);
        }

        protected override bool IsInputKey(Keys keyData)
        {
            // With several nodes selected, Escape is returned as a non-input key. It is then
            // offered to the form's dialog-key handling before OnKeyDown.
            if (keyData == Keys.Escape && mSelectedNodes.Count > 1)
            {
                return false;
            }
            return base.IsInputKey(keyData);
        }

        protected override void OnBeforeSelect(TreeViewCancelEventArgs e)
        {
            // disable standard tvn selection mechanism
            e.Cancel = true;

            // if this event is caused by OnStartSelect, exit
            if (mInsideOnBeforeSelect) return;

            mInsideOnBeforeSelect = true;

            try
            {
                base.OnBeforeSelect(e);

                // if this is due to mouse event, process it
                if (e.Action == TreeViewAction.ByMouse)
                    return;

                // allow state change
                e.Cancel = false;
                // make actual change and enforce constraints
                OnStartSelect(e.Node);
            }
            finally
            {
                // Always reset so that an exception from a handler cannot block all later
                // selection.
                mInsideOnBeforeSelect = false;
            }
        }

        protected void OnStartSelect(TreeNode node)
        {
            TreeNode item = node;
            if (item == null)
            {
                return;
            }

            // Uses an exact match, so Ctrl+Shift counts as neither. Modifiers on a node from
            // another parent are ignored, and the click replaces the selection.
            bool bControlInSelection = ((Control.ModifierKeys == Keys.Control) && IsSameKindNodeInSelected(node));
            bool bShiftInSelection = ((Control.ModifierKeys == Keys.Shift) && IsSameKindNodeInSelected(node));

            /*****************************************************************/
            // if we have a SHIFT, add continuous selection
            // starting with the last selected item to this one in
            // that forms a linear array
            if (bShiftInSelection && mSelectedNodes.Count > 0)
            {
                // The range runs from the current focus node (or, with none, the last selected
                // node) to the clicked node. It is only filled when both share a parent.
                TreeNode lastSelectedNode = SelectedNode ?? (TreeNode)mSelectedNodes[mSelectedNodes.Count - 1];
                TreeNode thisSelectedNode = item;

                int nSelectedNodeItemIndex = lastSelectedNode.Index;
                if (lastSelectedNode.Parent == thisSelectedNode.Parent)
                {
                    int nClickedItemIndex = thisSelectedNode.Index;
                    TreeNode nodeItem = thisSelectedNode;
                    // Covers |a-b|+1 siblings. With the focus node at index 2 and index 5 clicked,
                    // n runs 3..0 and adds nodes 5, 4, 3 and 2, stepping with PrevNode.
                    for (int n = System.Math.Abs(nClickedItemIndex - nSelectedNodeItemIndex); n >= 0; n--)
                    {
                        if (!mSelectedNodes.Contains(nodeItem))
                        {
                            mSelectedNodes.Add(nodeItem);
                        }
                        // traverse backwards if needed
                        if (nSelectedNodeItemIndex > nClickedItemIndex)
                        {
                            nodeItem = nodeItem.NextNode;
                        }
                        else
                        {
                            nodeItem = nodeItem.PrevNode;
                        }

                    }
                }

                // Applying the range also drops any selected ancestors or descendants of the added
                // nodes.
                SelectNodes();
                return;
            }

            // clicked node is already selected
            // leave it this way
            if (mSelectedNodes.Count > 1 && mSelectedNodes.Contains(item))
            {
                // Pressing on a node that is already part of a multi-selection keeps the group, so
                // it can be right-clicked or dragged.
                if ((((int)Control.MouseButtons & (int)MouseButtons.Left) > 0) ||
                    (((int)Control.MouseButtons & (int)MouseButtons.Right) > 0)
                    )
                    return;
            }

            // add/remove item to selection
            if (bControlInSelection)
            {
                if (!mSelectedNodes.Contains(item))
                {
                    mSelectedNodes.Add(item);
                }
                this.SelectNode(item);
            }
            else
            {
                // remove previous selection
                ClearSelectedNodes();

                mSelectedNodes.Add(item);
                // Nested OnBeforeSelect is blocked by the guard. The outer event's cleared Cancel
                // makes the native selection move.
                SelectedNode = item;

                this.SelectNode(item);
            }
        }



        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e);
            this.RedrawSelectedNodes();
        }



        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            RedrawSelectedNodes();
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);

            // Snapshot taken so the selection can be checked for changes after SelectedNode is set
            // below.
            ArrayList selectedNodes = (ArrayList)mSelectedNodes.Clone();
            mMouseDownNode = this.GetNodeAt(new Point(e.X, e.Y));
            mMouseDownNodeSelected = mSelectedNodes.Contains(mMouseDownNode);
            if (mMouseDownNode != null)
            {
                if (SelectedNode != mMouseDownNode)
                {
                    // Goes through OnBeforeSelect as a non-mouse action, so OnStartSelect applies
                    // the Ctrl and Shift rules.
                    SelectedNode = mMouseDownNode;
                }

                if (MultipleSelectionAfterSelect != null && !DoTheyEqual(selectedNodes, mSelectedNodes))
                {
                    mbMouseDownProcessed = true;
                    MultipleSelectionAfterSelect(this, new TreeViewEventArgs(SelectedNode, TreeViewAction.Unknown));
                }
                else
                {
                    mbMouseDownProcessed = false;
                }
            }
        }

        private bool DoTheyEqual(ArrayList array1, ArrayList array2)
        {
            if (array1.Count != array2.Count)
            {
                return false;
            }
            foreach (object o in array1)
            {
                if (!array2.Contains(o))
                {
                    return false;
                }
            }
            return true;
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);

            if (mMouseDownNode == null)
                return;

            // show context menu if available
            if (e.Button == MouseButtons.Right)
            {
                Point p = this.PointToScreen(new Point(e.X, e.Y));
                // The result is not used, and no context menu is shown here. The right button just
                // ends processing.
                PointToClient(p);
                return;
            }

            // The Ctrl toggle-off is done on mouse-up, so a Ctrl press on a selected node can
            // still start a group action first.
            bool bControlInSelection = ((Control.ModifierKeys == Keys.Control) && IsSameKindNodeInSelected(mMouseDownNode));
            if (bControlInSelection)
            {
                // If the node was previously selected when we started
                // then deselect it now
                if (mMouseDownNodeSelected)
                {

                    // if other nodes are selected, always select one
                    // this will also cause the control to fire the after
                    // selection event causing any other controls 
                    // sync to the new selection
                    int selectedCount = mSelectedNodes.Count;
                    if (selectedCount > 1)
                    {
                        // Find another selected node on the tree that currently has
                        // the focus
                        for (int k = 0; k < selectedCount; k++)
                        {
                            if (mSelectedNodes[k] != mMouseDownNode)
                            {
                                // another node on the tree is selected, give it
                                // the focus
                                TreeNode nd = (TreeNode)mSelectedNodes[k];

                                // NOTE -- Remove the selected node before we
                                //  set the focus so that the OnAfterFocus
                                //  routine will get the currently selected nodes
                                //  and get the correct string for the currently
                                //  selected objects
                                DeselectNode(mMouseDownNode);
                                // Removed before the focus moves, so listeners reading
                                // SelectedNodes see the reduced set.
                                mSelectedNodes.Remove(mMouseDownNode);
                                SelectedNode = nd;
                                if (MultipleSelectionAfterSelect != null)
                                {
                                    MultipleSelectionAfterSelect(this, new TreeViewEventArgs(SelectedNode, TreeViewAction.ByMouse));
                                }
                                break;
                            }
                        }
                    }
                    else if (selectedCount == 1)
                    {
                        DeselectNode(mMouseDownNode);
                        mSelectedNodes.Remove(mMouseDownNode);
                        // Removing the last node leaves no focus node. Listeners get a null node.
                        SelectedNode = null;
                        if (MultipleSelectionAfterSelect != null)
                        {
                            MultipleSelectionAfterSelect(this, new TreeViewEventArgs(SelectedNode, TreeViewAction.ByMouse));
                        }
                    }
                }
            }
            else if (mSelectedNodes.Count > 1 && (ModifierKeys & Keys.Shift) != Keys.Shift && (ModifierKeys & Keys.Control) != Keys.Control)
            {
                ClearSelectedNodes();
                mSelectedNodes.Add(mMouseDownNode);
                SelectedNode = mMouseDownNode;
                this.SelectNodes();
                if (MultipleSelectionAfterSelect != null)
                {
                    MultipleSelectionAfterSelect(this, new TreeViewEventArgs(SelectedNode, TreeViewAction.ByMouse));
               }
            }
            else if (mSelectedNodes.Count == 1 && !mbMouseDownProcessed)
            {
                Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
                Editor ed = (doc == null) ? null : doc.Editor;

                if (ed != null)
                {
                    // After opening a new drawing, the MDI viewport number becomes 0.
                    // However, the "VIEWPORTLIST" was still reporting the number of the last opened drawing.
                    // This led to the wrong position when showing the compare dialog along the timeline.
                    // So Instead of using the hard coded (-2), we need to work out the current vewport number.
                    int viewportNumber = ed.GetViewportNumber (new System.Drawing.Point(0, 0));
 
                    System.Drawing.Point pointInCADWindow =
                        ed.PointToScreen(new Autodesk.AutoCAD.Geometry.Point3d(0, 0, 0), viewportNumber);
                    // The screen position of the drawing origin is used to tell whether the view
                    // was panned or switched.
                    if (pointInCADWindow != mPt)
                    {
                        if (MultipleSelectionAfterSelect != null)
                        {
                            MultipleSelectionAfterSelect(this, new TreeViewEventArgs(mMouseDownNode, TreeViewAction.ByMouse));
                        }
                        mPt = pointInCADWindow;
                    }
                   

                }
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // MultiSelectTreeView
            // 
            this.ResumeLayout(false);

        }


    }

}
