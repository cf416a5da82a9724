/*
 * Builds a reference-counted tree of TNode objects from path strings split on a separator
 * character, under a root whose FullPath is "root". Adding a path walks its segments from the
 * root, matching child names without regard to case and creating missing children; it adds the
 * reference count to TotalCount of every node on the way and to Count of the final node. Removing
 * a path subtracts one in the same way and prunes children left with no references and no
 * children. Each attached node's PropertyChanged is forwarded through this builder's own event.
 * New children go to the end, into name order when IsSorted is set, or beside a given node.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using Braveren.NGStudio.ElromexTools; // for FilePathHelper

namespace Braveren.NGStudio.EditorComponents.Util
{
    public class TreeBuilder<TNode> : INotifyPropertyChanged where TNode : TreeNode, new()
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private TNode           _root;
        /// <summary>
        /// Affects only later insertions; children already in the tree are not reordered.
        /// </summary>
        private bool            _sorted;

        public TNode RootNode
        {
            get
            {
                return _root;
            }
        }

        public bool IsSorted
        {
            get
            { 
                return _sorted;
            }

            set
            {
                _sorted = value;
            }
        }

        public TreeBuilder ()
        {
            Clear();
        }

        public void Clear ()
        {
            // Unsubscribing the old root stops it from forwarding changes once it is replaced.
            if (_root != null)
                _root.PropertyChanged -= OnNodePropertyChanged;

            _root           = new TNode();
            _root.FullPath  = "root";
            _root.PropertyChanged += OnNodePropertyChanged;
	    }

        public void AddNode (string fullNodePath)
        {
            AddNode (fullNodePath, null);
        }

        public void AddNode (string fullNodePath, Action<TNode, int> nodeInitAction)
        {
            AddNode (fullNodePath, nodeInitAction, 1);
        }

        public void AddNode (string fullNodePath, Action<TNode, int> nodeInitAction, int addedReferencesCount)
        {
            // Empty segments are dropped, so doubled or trailing separators do not create nameless
            // nodes, and an empty path counts against the root itself.
            string[] names = fullNodePath.Split (new char[] { TreeNode.PathSeparator }, StringSplitOptions.RemoveEmptyEntries);
            AddRefPathToTreeRec (names, 0, _root, default(TNode), default(TNode), false, nodeInitAction, addedReferencesCount);
        }

        public void AddNodeInstance (string fullNodePath, TNode node)
        {
            AddNodeInstance (fullNodePath, node, TreeNode.PathSeparator);
        }

        public void AddNodeInstance (string fullNodePath, TNode node, char separator)
        {
            string[] names = fullNodePath.Split (new char[] { separator }, StringSplitOptions.RemoveEmptyEntries);
            // Attaches the given instance instead of creating a new node, with no init action and
            // a count of 1.
            AddRefPathToTreeRec (names, 0, _root, node, default(TNode), false, null, 1);
        }

        public void InsertNodeInstance (string fullNodePath, TNode node, TNode insertRelativeNode, bool insertBefore)
        {
            string[] names = fullNodePath.Split (new char[] { TreeNode.PathSeparator }, StringSplitOptions.RemoveEmptyEntries);
            // Works like AddNodeInstance, but places the new node before or after
            // insertRelativeNode among its siblings; it throws when IsSorted is set.
            AddRefPathToTreeRec (names, 0, _root, node, insertRelativeNode, insertBefore, null, 1);
        }

	    public void RemoveNode (string fullNodePath)
        {
            RemoveNode (fullNodePath, TreeNode.PathSeparator);
        }

        public void RemoveNode (string fullNodePath, char separator)
        {
            string[] names = fullNodePath.Split (new char[] { separator }, StringSplitOptions.RemoveEmptyEntries);
            UnrefRemovePathFromTreeRec (names, 0, _root);
        }

        public static List<TNode> EnumSubTree (TNode node)
        {
            List<TNode> nodes = new List <TNode>();
            EnumSubTreeRec (node, nodes);
            return nodes;
        }

        /// <summary>
        /// Pre-order: a node comes before its children, and the start node is included.
        /// </summary>
        static void EnumSubTreeRec (TNode node, List<TNode> nodes)
        {
            nodes.Add (node);
            foreach (TreeNode child in node.Children)
            {
                TNode childNode = child as TNode;
                EnumSubTreeRec (childNode, nodes);
            }
        }

        public void VisitNodes(Action<TNode> visitAction)
        {
            VisitNodes(_root, visitAction);
        }

        /// <summary>
        /// Pre-order, starting with node itself, so the action sees each parent before any of its
        /// children.
        /// </summary>
        public void VisitNodes (TNode node, Action<TNode> visitAction)
        {
            visitAction(node);

            foreach (TreeNode child in node.Children)
            {
                TNode childNode = child as TNode;
                VisitNodes (childNode, visitAction);
            }
        }

        public List<TNode> FindNode (string nodePath, char separator)
        {
            string[] names = nodePath.Split(new char[] { separator }, StringSplitOptions.RemoveEmptyEntries);

            List<TNode> nodeList = new List<TNode>();
            TNode curNode = _root;

            nodeList.Add(curNode);

            // This exact, case-sensitive match against the root's Name returns the root alone; an
            // empty path also yields just the root, because no segments remain to walk.
            if (nodePath == _root.Name)
                return nodeList; // special case if root node is matched

            // Returns the nodes from the root down to the match, or null as soon as one segment
            // has no child of that name; for example, a path with segments a and b returns root,
            // a, b in that order.
            for (int i = 0; i < names.Length; i++)
            {
                bool bMatch = false;

                foreach (TreeNode child in curNode.Children)
                {
                    TNode childNode = child as TNode;
                    if (String.Compare(names[i], childNode.Name, true) == 0)
                    {
                        curNode = childNode;
                        nodeList.Add(curNode);
                        bMatch = true;
                        break;
                    }
                }
                if (bMatch == false)
                    return null;
            }
            return nodeList;
        }

        public List<TNode> FindNode (string nodePath)
        {
            return FindNode(nodePath, TreeNode.PathSeparator);
        }

        private void AddRefPathToTreeRec (
                string[] names, int virtualPathIndex, 
                TNode node, 
                TNode addNode, TNode insertRelativeNode, bool insertBefore, 
                Action<TNode, int> nodeInitAction, int addedRefCount)
        {
            // Counts are added on the way down, so for segments a and b with a count of 1, the
            // root, a and b each gain 1 in TotalCount and only b gains 1 in Count.
            node.TotalCount += addedRefCount;

            if (virtualPathIndex == names.Length) // we matched virtual path to the deepest level - the leaf node
            {
                node.Count += addedRefCount;
                return;
            }

            TNode child = null;

            // find if node is already in tree
            foreach (TreeNode iterChild in node.Children)
            {
                TNode iterTreeNode = iterChild as TNode;
                if (String.Compare (iterTreeNode.Name, names[virtualPathIndex], true) == 0)
                {
                    child = iterTreeNode;
                    break;
                }
            }

            // create a new one if not found
            if (child == null)
            {
                // A given instance is attached only as the last segment; if an intermediate
                // segment is missing, the walk stops there and nothing is created.
                if (addNode != null && virtualPathIndex < names.Length - 1)
                    return; // only add node if it matches the last path element

                // If a child with that name already exists, it is reused and a supplied instance
                // is not attached.
                child = (addNode == null) ? new TNode() : addNode;

                // FullPath joins segments 0 through this level, so it does not include the root's
                // own path.
                child.FullPath = String.Join (TreeNode.PathSeparator.ToString(), names, 0, virtualPathIndex + 1);

                // Forward slashes are turned into backslashes before FilePathHelper builds the
                // display name.
                child.DisplayName = FilePathHelper.GetDisplayName (child.FullPath.Replace ("/", "\\"), child.Name);

                // init node if we are in a node creation process 
                // - use real node iteration in order not to call init function in case we insert existing node
                if (addNode == null && nodeInitAction != null)
                {
                    // Level and the init action apply only to nodes created here, and Level is set
                    // only when an init action is given; the action receives the zero-based
                    // segment index, one less than Level.
                    child.Level = virtualPathIndex + 1;
                    nodeInitAction (child, virtualPathIndex);
                }

                child.PropertyChanged += OnNodePropertyChanged;

                // Sorted and relative insertion cannot be combined, so this throws before the
                // child is attached to its parent.
                if (IsSorted && insertRelativeNode != null)
                    throw new Exception ("TreeBuilder::AddRefPathToTreeRec - cannot insert node when sorted option is turned on");

                // apply insert order
                if (IsSorted)
                {
                    int index = 0;
                    bool insertedInPlace = false;

                    foreach (TreeNode ch in node.Children)
                    {
                        // The child goes before the first sibling whose name is equal or greater,
                        // ignoring case; for example, with siblings alpha and gamma, Beta lands at
                        // index 1, and a name greater than all of them is appended.
                        if (String.Compare(ch.Name, child.Name, true) >= 0)
                        {
                            // The loop breaks right after inserting, so enumeration does not
                            // continue over the changed collection.
                            node.Children.Insert(index, child);
                            insertedInPlace = true;
                            break;
                        }
                        index++;
                    }

                    if (!insertedInPlace)
                        node.Children.Add(child);
                }
                else if (insertRelativeNode != null)
                {
                    int index = 0;

                    foreach (TreeNode ch in node.Children)
                    {
                        if (ch == insertRelativeNode)
                        {
                            if (insertBefore)
                                node.Children.Insert(index, child);
                            else
                            {
                                // When the relative node is last, the child is appended, which is
                                // the same position as index + 1; otherwise the child goes right
                                // after it.
                                if (index >= node.Children.Count - 1)
                                    node.Children.Add(child);
                                else
                                    node.Children.Insert(index + 1, child);
                            }
                            break;
                        }
                        index++;
                    }
                }
                else
                    node.Children.Add(child); // not sorted just insert at the end
            }
            // Recursion continues into the found or created child with the next segment.
            AddRefPathToTreeRec (names, virtualPathIndex + 1, child, addNode, insertRelativeNode, insertBefore, nodeInitAction, addedRefCount);
        }

        private void UnrefRemovePathFromTreeRec (string[] names, int dirIndex, TNode node)
        {
            // While segments remain, every child whose name matches is visited, not just the
            // first; at the end of the path, the node's own Count drops by one.
            if (dirIndex < names.Length)
            {

                foreach (TreeNode child in node.Children)
                {
                    TNode childNode = child as TNode;
                    if (String.Compare(childNode.Name, names[dirIndex], true) == 0)
                    {
                        UnrefRemovePathFromTreeRec (names, dirIndex + 1, childNode);
                    }
                }
            }
            else
                node.Count--; // last dir element should have reference decrement

            // TotalCount drops on every node the walk returns through, root included.
            node.TotalCount--;

            // Children to prune are collected first and removed after the loop, because removing
            // them inside the foreach would disturb the enumeration; a pruned child also stops
            // forwarding property changes.
            List<TNode> obsoleteChildren = new List<TNode>();

            // cleanup nodes
            foreach (TreeNode child in node.Children)
            {
                TNode childNode = child as TNode;
                if (childNode.TotalCount == 0 && childNode.Children.Count == 0)
                {
                    obsoleteChildren.Add(childNode);
                    childNode.PropertyChanged -= OnNodePropertyChanged;
                }
            }

            foreach (TNode obsoleteChild in obsoleteChildren)
            {
                node.Children.Remove (obsoleteChild);
            }
        }

        /// <summary>
        /// The node that changed is passed on as sender, not this builder.
        /// </summary>
        private void OnNodePropertyChanged (object sender, PropertyChangedEventArgs e)
        {
            // just propagate tree node changes - used in TreeView binding for a list
            if (PropertyChanged != null)
                PropertyChanged (sender, e);
        }
    }
}
