using System;
using System.Collections;
using System.Windows.Forms;
using System.Data;
using System.Security.Policy;
using System.Runtime.InteropServices;

namespace DirectoryTreeEx
{
    /// <summary>
    /// An extended TreeView object.
    /// </summary>
    /// <remarks>
    /// Extends the default TreeView object, making it more
    /// usuable for selecting multiple nodes.
    /// </remarks>
    public class TreeViewEx : TreeView
    {       
        /// <summary>
        /// An ArrayList of TreeNodes of the selected nodes.
        /// </summary>
        public ArrayList SelectedNodes;
        /// <summary>
        /// The local version of the TreeViews' selected node	
        /// </summary>
        public TreeNodeEx LocalSelectedNode;
        /// <summary>
        /// Used to indicate that the control-button was pressed.
        /// </summary>
        public bool CtrlSel;
        /// <summary>
        /// Used to indicate that the shift-button was pressed.
        /// </summary>
        public bool ShftSel;

        /// <summary>
        /// The root node of the view
        /// </summary>
        public TreeNodeEx root;
        /// <summary>
        /// The anchor node
        /// </summary>
        public TreeNodeEx anchor;

        /// <summary>
        /// For internal use.
        /// </summary>
        public bool ContextMenuShowing = false;

        /// <summary>
        /// Scratch node shared by the key, mouse and clear handlers; it holds no meaning between
        /// calls.
        /// </summary>
        TreeNodeEx tmp;
        /// <summary>
        /// The node the cursor moved away from during a Shift+arrow step, compared against the
        /// anchor to decide whether to shrink the range.
        /// </summary>
        TreeNodeEx last;
        /// <summary>
        /// Handler for the OnDirectoryChanged event.
        /// </summary>
        public event DirectoryChangedHandler OnDirectoryChanged;
        /// <summary>
        /// Set on the first Ctrl key-down and cleared on key-up, so the work done when Ctrl is
        /// first pressed does not repeat while the key auto-repeats.
        /// </summary>
        bool CtrlSelFirstTime = false;
        /// <summary>
        /// Same role for Shift: the anchor is fixed only on the first key-down of a press.
        /// </summary>
        bool ShiftSelFirstTime = false;

        /// <summary>
        /// Used to send a window message straight to the context menu's handle when a mouse press
        /// arrives while it is open.
        /// </summary>
        [DllImport("user32.dll", CharSet=System.Runtime.InteropServices.CharSet.Auto)]
        internal static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);
  
        /// <summary>
        /// Default constructor for the TreeViewEx object.
        /// </summary>
        public TreeViewEx()
            : base()
        {
            // Initial capacity only; the list grows past 100 entries as needed.
            SelectedNodes = new ArrayList(100);
        }

        /// <summary>
        /// Retrieves the tree node at the specified point.
        /// </summary>
        /// <param name="X">The X position to evaluate.</param>
        /// <param name="Y">The Y position to evaluate.</param>
        /// <returns>The TreeNode at the specified location.</returns>
        public TreeNode getNodeAt(int X, int Y)
        {
            return GetNodeAt(X, Y);
        }

        /// <summary>
        /// Selects the node before storing it as root; findNextNode wraps to this root, so it must
        /// be set before the Down key is used.
        /// </summary>
        public void setRoot(TreeNodeEx node)
        {
            setSelected(node);
            root = node;
        }

        /// <summary>
        /// Selects the specified node.
        /// </summary>
        /// <param name="node">The TreeNode of the node to select.</param>
        public void setSelected(TreeNode node)
        {
            setSelected((TreeNodeEx)node);
        }

        /// <summary>
        /// Selects the specified node.
        /// </summary>
        /// <param name="node">The TreeNodeEx of the node to select.</param>
        public void setSelected(TreeNodeEx node)
        {
            // Only one node carries the local highlight here; the previous one is cleared before
            // the new one is marked.
            if (LocalSelectedNode != null)
            {
                LocalSelectedNode.DeSelect();
            }
            
            node.Select();
            LocalSelectedNode = node;
        }

        /// <summary>
        /// Processes a key message and generates the appropriate control events.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.ControlKey:
                    if (!CtrlSelFirstTime)
                    {
                        CtrlSelFirstTime = true;
                        // When Ctrl is first pressed, the current node joins the multi-selection
                        // so Ctrl+Space or Ctrl+click adds to it rather than replacing it.
                        if (!SelectedNodes.Contains(LocalSelectedNode) && LocalSelectedNode.LocalSelected)
                        {
                            addSelected(LocalSelectedNode);
                        }
                    }
                    CtrlSel = true;
                    break;
                case Keys.ShiftKey:
                    if (!ShiftSelFirstTime)
                    {
                        ShiftSelFirstTime = true;
                        // addSelected toggles, so the current node is added only when it is absent;
                        // the anchor stays selected.
                        if (!SelectedNodes.Contains(LocalSelectedNode))
                        {
                            addSelected(LocalSelectedNode);
                        }
                        anchor = LocalSelectedNode;
                    }
                    ShftSel = true;
                    break;
                case Keys.Up:
                    tmp = findPrevNode(LocalSelectedNode);
                    if (tmp != null)
                    {
                        // With Ctrl held, arrows move only the focus mark and leave the selection
                        // set unchanged; Space toggles the focused node.
                        if (this.CtrlSel)
                        {
                            if (LocalSelectedNode.LocalFocused == true)
                            {
                                // Focus() is called on a node that already has the focus mark,
                                // which clears that mark before focus moves to tmp.
                                LocalSelectedNode.Focus();
                            }
                            LocalSelectedNode = tmp;
                            LocalSelectedNode.Focus();
                        }
                        else if (this.ShftSel)
                        {
                            last = LocalSelectedNode;
                            LocalSelectedNode = tmp;

                            // Moving onto an unselected node widens the range; moving onto a
                            // selected one means the cursor is heading back toward the anchor, so
                            // the node just left is dropped.
                            if (LocalSelectedNode.LocalSelected == false)
                            {
                                addSelected(LocalSelectedNode);
                                LocalSelectedNode.Select();
                            }
                            else
                            {
                                // The anchor stays selected however the cursor moves about it.
                                if (last != anchor)
                                {
                                    removeSelected(last);
                                    last.DeSelect();
                                }
                            }
                        }
                        else
                        {
                            // A plain arrow press collapses any multi-selection to the single new
                            // node; with nothing listed, only the current highlight is cleared.
                            if (SelectedNodes.Count > 0)
                            {
                                clearSelected();
                            }
                            else
                            {
                                LocalSelectedNode.DeSelect();
                            }

                            LocalSelectedNode = tmp;
                            LocalSelectedNode.Select();
                            
                            // Only a plain move reports the directory; Ctrl and Shift moves change
                            // the selection without raising the event.
                            if (OnDirectoryChanged != null)
                            {
                                DirectoryChangedEventArgs e1 = new DirectoryChangedEventArgs(LocalSelectedNode.dir);
                                OnDirectoryChanged(this, e1);
                            }
                        }
                    }
                    break;
                case Keys.Space:
                    // Space does anything only while Ctrl is held, toggling the focused node in
                    // and out of the set.
                    if (CtrlSel)
                    {
                        tmp = LocalSelectedNode;
                        if (tmp.LocalSelected == true)
                        {
                            removeSelected(tmp);
                            tmp.DeSelect();
                        }
                        else
                        {
                            addSelected(tmp);
                            tmp.Select();
                        }
                    }
                    break;
                case Keys.Down:
                    tmp = findNextNode(LocalSelectedNode);
                    if (tmp != null)
                    {
                        if (this.CtrlSel)
                        {
                            if (LocalSelectedNode.LocalFocused == true)
                            {
                                LocalSelectedNode.Focus();
                            }
                            LocalSelectedNode = tmp;
                            LocalSelectedNode.Focus();
                        }
                        else if (this.ShftSel)
                        {
                            last = LocalSelectedNode;
                            LocalSelectedNode = tmp;

                            if (LocalSelectedNode.LocalSelected == false)
                            {
                                addSelected(LocalSelectedNode);
                                LocalSelectedNode.Select();
                            }
                            else
                            {
                                if (last != anchor)
                                {
                                    removeSelected(last);
                                    last.DeSelect();
                                }
                            }
                        }
                        else
                        {
                            if (SelectedNodes.Count > 0)
                            {
                                clearSelected();
                            }
                            else
                            {
                                LocalSelectedNode.DeSelect();
                            }
                            LocalSelectedNode = tmp;
                            LocalSelectedNode.Select();

                            if (OnDirectoryChanged != null)
                            {
                                DirectoryChangedEventArgs e1 = new DirectoryChangedEventArgs(LocalSelectedNode.dir);
                                OnDirectoryChanged(this, e1);
                            }
                        }
                    }
                    break;
                default:
                    base.OnKeyDown(e);
                    break;
            }
        }

        /// <summary>
        /// Finds the previously visible node
        /// </summary>
        /// <param name="node">The node with which to start searching from</param>
        /// <returns></returns>
        public TreeNodeEx findPrevNode(TreeNodeEx node)
        {
            // If there is no previous visible node, the search runs forward to the last visible
            // node, so Up from the top wraps to the bottom.
            if (node.PrevVisibleNode != null)
            {
                return (TreeNodeEx)node.PrevVisibleNode;
            }
            else
            {
                TreeNode Node = node.NextVisibleNode;
                TreeNode z = null;
                // Walks every following visible node; the cost grows with the number of visible
                // nodes.
                while (Node != null)
                {
                    z = Node;
                    Node = Node.NextVisibleNode;
                }

                return (TreeNodeEx)z;
            }
        }

        /// <summary>
        /// Finds the next visible node
        /// </summary>
        /// <param name="node">The node from which to start search at</param>
        /// <returns></returns>
        public TreeNodeEx findNextNode(TreeNodeEx node)
        {
            if (node.NextVisibleNode != null)
            {
                return (TreeNodeEx)node.NextVisibleNode;
            }
            else
            {
                // Down from the last visible node wraps to root, and returns null if setRoot has
                // not been called.
                return root;
            }
        }

        /// <summary>
        /// The event handler for the BeforeSelect event.
        /// </summary>
        /// <param name="e"></param>
        /// <remarks>
        /// Used to stop the default TreeView object from selecting nodes.
        /// </remarks>
        protected override void OnBeforeSelect(TreeViewCancelEventArgs e)
        {
            // Cancels every built-in selection, so selection state lives only in
            // LocalSelectedNode, SelectedNodes and the nodes' own flags.
            e.Cancel = true;
        }
        
        /// <summary>
        /// Processes a keyup event and generates the appropriate control events.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnKeyUp(KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.ControlKey:
                    this.CtrlSel = false;
                    CtrlSelFirstTime = false;
                    // Calling Focus() on the focused node when Ctrl is released clears the focus
                    // mark left by Ctrl+arrow moves.
                    if (LocalSelectedNode.LocalFocused == true)
                    {
                        LocalSelectedNode.Focus();
                    }                        
                    break;
                case Keys.ShiftKey:
                    this.ShftSel = false;
                    ShiftSelFirstTime = false;
                    break;

                default://do nothing
                    break;
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (ContextMenuShowing == true)//if the context menu is showing
            {
                // Message 0x1F is sent to the open context menu before the click is handled, then
                // the flag is reset.
                SendMessage(ContextMenu.Handle, 0x1F, IntPtr.Zero, IntPtr.Zero);
                ContextMenuShowing = false;
            }
           
            switch (e.Button)
            {
                case MouseButtons.Left:
                    // A click without Ctrl replaces the selection; LocalSelectedNode must be
                    // non-null here, because it is deselected before the hit test.
                    if (!CtrlSel)
                    {
                        clearSelected();
                        LocalSelectedNode.DeSelect();
                        // A click on empty space clears the selection but leaves LocalSelectedNode
                        // pointing at the old node.
                        tmp = (TreeNodeEx)GetNodeAt(e.X, e.Y);
                        if (tmp != null)
                        {
                            LocalSelectedNode = tmp;
                            tmp.Select();
                        }
                    }
                    else
                    {
                        tmp = (TreeNodeEx)GetNodeAt(e.X, e.Y);
                        if (tmp != null)
                        {
                            // A Ctrl+click toggles the clicked node and also makes it current,
                            // whichever way it toggled.
                            if (tmp.LocalSelected == true)
                            {
                                removeSelected(tmp);
                                tmp.DeSelect();
                            }
                            else
                            {
                                addSelected(tmp);
                                tmp.Select();
                            }
                            LocalSelectedNode = tmp;
                        }
                    }
                    break;
                case MouseButtons.Right:
                    // A right-click moves the selection only when no keys are held and no
                    // multi-selection exists, so a context menu can act on the whole set.
                    if ((CtrlSel == false) && (ShftSel == false) && (SelectedNodes.Count == 0))
                    {
                        clearSelected();
                        LocalSelectedNode.DeSelect();
                        tmp = (TreeNodeEx)GetNodeAt(e.X, e.Y);
                        if (tmp != null)
                        {
                            LocalSelectedNode = tmp;
                            tmp.Select();
                        }
                        if (OnDirectoryChanged != null)
                        {
                            DirectoryChangedEventArgs e1 = new DirectoryChangedEventArgs(LocalSelectedNode.dir);
                            OnDirectoryChanged(this, e1);
                        }
                    }
                    break;
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            switch (e.Button)
            {
                case MouseButtons.Left:
                    // The directory is reported on release rather than on press, and it is
                    // reported even when the click hit no node.
                    if (OnDirectoryChanged != null)
                    {
                        DirectoryChangedEventArgs e1 = new DirectoryChangedEventArgs(LocalSelectedNode.dir);
                        OnDirectoryChanged(this, e1);
                    }
                    break;
                case MouseButtons.Right:
                    break;
            }
        }

        /// <summary>
        /// Removes the specified node from the selected state.
        /// </summary>
        /// <param name="node">The node to remove from the selected state.</param>
        public void removeSelected(TreeNodeEx node)
        {
            // Removal from a list that does not hold the node is a no-op; this changes no
            // highlight, so callers deselect the node themselves.
            if (SelectedNodes.Contains(node))
            {
                SelectedNodes.Remove(node);
            }
        }

        /// <summary>
        /// Adds the specified node to the selected state.
        /// </summary>
        /// <param name="node">The node to add the selected state.</param>
        /// <remarks>
        /// If the specified node is already in the selected state, it is deselected.
        /// </remarks>
        public void addSelected(TreeNodeEx node)
        {
            // This is a toggle, not a plain add: a node already in the list is removed and
            // unhighlighted.
            if (!SelectedNodes.Contains(node))
            {
                SelectedNodes.Add(node);
                if (node.LocalSelected == false)
                {
                    node.Select();
                }
            }
            else
            {
                SelectedNodes.Remove(node);
                if (node.LocalSelected == true)
                {
                    node.DeSelect();
                }
            }
        }

        /// <summary>
        /// Clears the array of selected nodes and calls DeSelect on each node.
        /// </summary>
        public void clearSelected()
        {
            IEnumerator e = SelectedNodes.GetEnumerator();
            while (e.MoveNext())
            {
                tmp = (TreeNodeEx)e.Current;
                tmp.DeSelect();
            }
            // Each node is deselected before the list is emptied, so no highlight is left on a
            // node the list no longer holds.
            SelectedNodes.Clear();
        }
    }
}
