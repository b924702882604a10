using System.Collections;
using System.Collections.Generic;
namespace DataStructures
{
    /// <summary>
    /// Sorted map kept balanced by the red-black rules: the root is black, no red node has a red
    /// child, and every root-to-leaf path has the same number of black nodes. Every empty child is
    /// its own black sentinel object rather than null, so code can read Color and Parent on a leaf
    /// without null checks.
    /// </summary>
    public class RedBlackTree<K, V>
    {
        #region RBT Declarations
        /// <summary>
        /// Changes only when a new key is inserted or RemoveNode runs; replacing a value leaves it
        /// alone.
        /// </summary>
        private int nodeCount;    //store the node count in the red-black tree
        private RedBlackNode<K, V> root;  //store the root pointer of the red-black tree
        private IComparer<K> comparer;
        #endregion
        #region Constructors
        public RedBlackTree()
            : this(Comparer<K>.Default)
        {
        }
        /// <summary>
        /// This comparer decides every ordering and equality test, so two keys it compares as 0 are
        /// the same key.
        /// </summary>
        public RedBlackTree(IComparer<K> comparer)
        {
            this.comparer = comparer;

            // An empty tree is one black sentinel root; IsEmpty and the min/max lookups test for
            // exactly this state.
            root = new RedBlackNode<K, V>(RedBlackNodeColor.Black);
        }
        #endregion

        #region Find Nodes
        //find a node with the given key; if it doesn't exist, node is the sentinel where it would be placed
        public bool Find(K key, out RedBlackNode<K, V> node)
        {
            node = root;
            // Each pass descends one level, so a search costs at most the height, which the
            // balance rules keep within 2*log2(n+1); for 1,000,000 keys that is about 40
            // comparisons.
            while (!node.IsSentinel)
            {
                //find the node, return it
                int diff = comparer.Compare(key, node.Key);
                if (diff == 0)
                {
                    //return it, we have finished searching
                    return true;
                }
                //else keep looking
                else if (diff < 0)
                {
                    //key is smaller than current key, go to node's left
                    node = node.Left;
                }
                else
                {
                    //key is larger than current, go to node's right
                    node = node.Right;
                }
            }
            //we have reached a sentinel node so it is not in the tree
            return false;

        }

        /// <summary>
        /// A missing key returns default(V), which cannot be told apart from a stored default
        /// value; use Find when that difference matters.
        /// </summary>
        public V GetValue(K key)
        {
            RedBlackNode<K, V> value;
            if (Find(key, out value))
            {
                return value.Data;
            }
            else
            {
                // For reference types, returning the default means returning null. This method
                // must be changed if you wish to store null values.
                return default(V);
            }
        }
        /// <summary>
        /// Reading a missing key yields default(V) instead of throwing; writing always succeeds and
        /// overwrites an existing value.
        /// </summary>
        public V this[K key]
        {
            get
            {
                return GetValue(key);
            }
            set
            {
                Add(key, value, true);
            }
        }
        #endregion

        #region Add Nodes
        //error is thrown when an attempt to add a node with a key that already exists.
        public void Add(K key, V data)
        {
            Add(key, data, false);
        }
        /// <summary>
        /// With replace set, an existing key keeps its node and only Data changes, so the count and
        /// shape stay the same. Without it a duplicate throws before anything is modified.
        /// </summary>
        public void Add(K key, V data, bool replace)
        {
            RedBlackNode<K, V> node;
            //don't add the node, it is already in the tree
            if (Find(key, out node))
            {
                if (replace)
                {
                    node.Data = data;
                    return;
                }
                else
                    throw new RedBlackException(string.Format("A node with the key {0} already exists in the red-black tree.", key));
            }

            // Populate the node with the insertion information.
            node.Color = RedBlackNodeColor.Red;
            // The sentinel found by Find becomes the new node in place: its parent already points
            // to it, so no relinking is needed. It is red so no path's black count changes; only a
            // red-parent conflict can arise.
            node.Key = key;
            node.Data = data;
            // Each leaf gets its own sentinel because RemoveNode and the delete repair both set
            // and follow a sentinel's Parent.
            node.Left = new RedBlackNode<K, V>(RedBlackNodeColor.Black);
            node.Right = new RedBlackNode<K, V>(RedBlackNodeColor.Black);

            // Initialize the children with their parent.
            node.Left.Parent = node;
            node.Right.Parent = node;

            // Rebalancing only recolors and rotates, so the new node stays in the tree whichever
            // case applies.
            RestoreAfterInsert(node);

            //store the node count
            nodeCount++;
        }

        /// <summary>
        /// After the insertion of a new node, the tree may be in an unbalanced state. The following code
        /// rearranges the tree in order to maintain a balanced structure.
        /// </summary>
        /// <param name="x"></param>
        private void RestoreAfterInsert(RedBlackNode<K, V> x)
        {
            //Repair the graph.

            while (x != root && x.Parent.Color == RedBlackNodeColor.Red)
            {
                // If we are left of our grandparent...
                if (x.Parent == x.Parent.Parent.Left)
                {
                    // Retrieve the parent's sibling.
                    RedBlackNode<K, V> aunt = x.Parent.Parent.Right;

                    // If the node is red...
                    if (aunt != null && aunt.Color == RedBlackNodeColor.Red)
                    {
                        // Red aunt: turning parent and aunt black and grandparent red keeps every
                        // path's black count. The grandparent may now have a red parent, so the
                        // check repeats there. A red parent is never the root, so the grandparent
                        // exists.
                        x.Parent.Color = RedBlackNodeColor.Black;
                        aunt.Color = RedBlackNodeColor.Black;
                        x.Parent.Parent.Color = RedBlackNodeColor.Red;
                        x = x.Parent.Parent;
                    }
                    else
                    {
                        // If we are on the right...
                        if (x == x.Parent.Right)
                        {
                            // Inner grandchild: rotating at the parent first turns the zig-zag
                            // into a straight line so one rotation finishes the repair; x now
                            // names the lower red node.
                            x = x.Parent;
                            RotateLeft(x);
                        }

                        // After this rotation the old parent heads the subtree as black with two
                        // red children, so the loop ends.
                        x.Parent.Color = RedBlackNodeColor.Black;
                        x.Parent.Parent.Color = RedBlackNodeColor.Red;
                        RotateRight(x.Parent.Parent);
                    }
                }
                // If we are right of our grandparent...
                else
                {
                    // Retrieve the parent's sibling.
                    RedBlackNode<K, V> aunt = x.Parent.Parent.Left;

                    // If the node is red...
                    if (aunt != null && aunt.Color == RedBlackNodeColor.Red)
                    {
                        // Mirror image of the cases above, with Left and Right swapped.
                        x.Parent.Color = RedBlackNodeColor.Black;
                        aunt.Color = RedBlackNodeColor.Black;
                        x.Parent.Parent.Color = RedBlackNodeColor.Red;
                        x = x.Parent.Parent;
                    }
                    else
                    {
                        // If we are on the left...
                        if (x == x.Parent.Left)
                        {
                            x = x.Parent;
                            RotateRight(x);
                        }

                        x.Parent.Color = RedBlackNodeColor.Black;
                        x.Parent.Parent.Color = RedBlackNodeColor.Red;
                        RotateLeft(x.Parent.Parent);
                    }

                }
            }

            // Assure that the root color is black.
            root.Color = RedBlackNodeColor.Black;
        }

        /// <summary>
        /// Used to rotate a red-black tree to the left. This code is used to 
        /// repair the graph, so the rules of the red-black tree aren't violated.
        /// </summary>
        /// <param name="x">The node to rotate relative to it's right.</param>
        private void RotateLeft(RedBlackNode<K, V> x)
        {
            //rotates X node around it's right node.

            // \          /
            //  x         y
            //   \ -->   / \
            //   2  y   x   3
            //     / \ / \
            //    5  3 2  5

            // Retrieve the X' right node.
            RedBlackNode<K, V> parent = x.Right;

            // Next, adopt our parent's left subnode as our right node.
            x.Right = parent.Left;

            // Now, adjust parent connections.
            parent.Left.Parent = x;

            // Make our parent the new parent of X.
            parent.Parent = x.Parent;

            // x.Right must be a real node, since its Left child's Parent was written above. A null
            // Parent marks the root, so the tree's root pointer must follow the rotation.
            if (x.Parent != null)
            {
                // If we are left...
                if (x == x.Parent.Left)
                {
                    // Make our parent our left child.
                    x.Parent.Left = parent;
                }
                else
                {
                    // Otherwise, we must be right. So make the parent our right child.
                    x.Parent.Right = parent;
                }
            }
            else
            {
                root = parent;
            }

            // Now, make X our parent's left child.
            parent.Left = x;
            // In-order sequence is unchanged (x's left subtree, x, moved subtree, y, y's right
            // subtree); only depths change.
            x.Parent = parent;
        }

        /// <summary>
        /// Used to rotate a red-black tree to the right. This code is used to 
        /// repair the structure, so the rules of the red-black tree aren't violated.
        /// </summary>
        /// <param name="x">The node to rotate relative to its left, towards its right.</param>
        private void RotateRight(RedBlackNode<K, V> x)
        {
            //rotates X node around it's left node.

            //     /          /
            //    x          y
            //   / -->      / \
            //  y   5      1   x
            // / \            / \
            //1   4          4   5

            // Begin by retrieving the node's left child.
            RedBlackNode<K, V> parent = x.Left;

            // Retrieve our new parent's right node, and adopt it as our left node.
            x.Left = parent.Right;

            // Now, adjust parent's parent.
            parent.Right.Parent = x;

            // Mirror of RotateLeft; x.Left must be a real node.
            parent.Parent = x.Parent;

            //if x is not the root node, we have to change left or right leg of the parent.
            if (x.Parent != null)
            {
                // If we are right...
                if (x == x.Parent.Right)
                {
                    // Make our parent the right child.
                    x.Parent.Right = parent;
                }
                else
                {
                    // Otherwise, we must be left. So make the parent the left child.
                    x.Parent.Left = parent;
                }
            }
            else
            {
                root = parent;
            }

            // Assert X as our parent's right node.
            parent.Right = x;

            // make y the parent of x.
            x.Parent = parent;
        }
        #endregion

        #region Find Minimum-Maximum
        /// <summary>
        /// Throws RedBlackException on an empty tree instead of returning a sentinel. The leftmost
        /// real node holds the smallest key under the comparer.
        /// </summary>
        public RedBlackNode<K, V> GetMinimumKeyNode()
        {
            //if root is nil, the node count must be 0, so we can't return any node

            RedBlackNode<K, V> currentNode = root;

            if (root.IsSentinel)
            {
                throw new RedBlackException("The red-black tree is empty.");
            }


            while (!currentNode.Left.IsSentinel)
            {
                //the left child does exists.
                currentNode = currentNode.Left;
            }

            return currentNode;
        }
        /// <summary>
        /// Mirror of GetMinimumKeyNode: the rightmost real node holds the largest key. It also
        /// throws when the tree is empty.
        /// </summary>
        public RedBlackNode<K, V> GetMaximumKeyNode()
        {
            //if root is nil, the node count must be 0, so we can't return any node

            RedBlackNode<K, V> currentNode = root;

            if (root.IsSentinel)
            {
                throw new RedBlackException("The red-black tree is empty.");
            }


            while (!currentNode.Right.IsSentinel)
            {
                //the right child does exists.
                currentNode = currentNode.Right;
            }

            return currentNode;
        }
        /// <summary>
        /// Like the node getters these throw on an empty tree.
        /// </summary>
        public K GetMinimumKey()
        {
            return GetMinimumKeyNode().Key;
        }
        public K GetMaximumKey()
        {
            return GetMaximumKeyNode().Key;
        }
        public V GetMinimumKeyData()
        {
            return GetMinimumKeyNode().Data;
        }
        public V GetMaximumKeyData()
        {
            return GetMaximumKeyNode().Data;
        }
        #endregion

        #region Node Deletion
        /// <summary>
        /// A missing key is ignored, and nothing tells the caller whether a key was removed.
        /// </summary>
        public void Remove(K key)
        {
            RedBlackNode<K, V> node;

            // Verify if the node exists in the tree.
            if (Find(key, out node))
            {
                RemoveNode(node);
            }
        }
        /// <summary>
        /// z must be a real node of this tree. If z has two children, its node stays in place and
        /// takes its successor's key and data. The successor's node is unlinked instead, so a held
        /// reference to that node no longer belongs to the tree.
        /// </summary>
        public void RemoveNode(RedBlackNode<K, V> z)
        {
            RedBlackNode<K, V> x, y;

            // If the node to remove has 0 or 1 child it needs to be the actual remove node.
            // If the node has 2 children we need to find the in-order-successor (the leftmost child of the right node)
            // to be removed insted of the actual node.
            if (z.Left.IsSentinel || z.Right.IsSentinel)
            {
                y = z;
            }
            else
            {
                // Determine which node is to be removed.
                y = z.Right;
                // The leftmost node of the right subtree is the in-order successor. It has no left
                // child, so it can be unlinked directly.
                while (!y.Left.IsSentinel)
                    y = y.Left;
            }

            // Set X to the child node of the node to be removed. We will repair the red-black graph from here.
            if (!y.Left.IsSentinel)
            {
                x = y.Left;
            }
            else
            {
                // x may be a sentinel when y has no children; it still gets a Parent so the delete
                // repair can climb from it.
                x = y.Right;
            }

            // Skip around the node to be removed, also repairing parent-child relationships.
            x.Parent = y.Parent;

            if (y.Parent != null)
            {
                if (y == y.Parent.Left)
                    y.Parent.Left = x;
                else
                    y.Parent.Right = x;
            }
            else
            {
                // When the last key goes, x is a sentinel and becomes the root, matching the empty
                // state the constructor creates.
                root = x;
            }

            // If z != y that means we took node with 2 children as y, so we should copy y's values (pointers) to z's
            // not remove it :)

            if (y != z)
            {
                // Copying keeps z's position and color, so only y's removal affects balance.
                z.Key = y.Key;
                z.Data = y.Data;
            }

            // If the color of the node is black, there may be some rule violations, so we'll repair the red-black graph.
            if (y.Color == RedBlackNodeColor.Black)
            {
                // Removing a red node changes no path's black count. Removing a black one leaves
                // paths through x one black short, which the repair restores.
                RestoreAfterDelete(x);
            }


            //store the node count
            nodeCount--;
        }

        /// <summary>
        /// Executes a multitude of restorative actions to repair the red-black tree.
        /// </summary>
        /// <param name="x">Specifies the current removal node.</param>
        private void RestoreAfterDelete(RedBlackNode<K, V> x)
        {
            //Repair the graph.

            while (x != root && x.Color == RedBlackNodeColor.Black)
            {
                // If we are on the left side...
                if (x == x.Parent.Left)
                {
                    // We retrieve our node's parent's right node...
                    RedBlackNode<K, V> w = x.Parent.Right;

                    // Red sibling: rotating it above the parent gives x a black sibling and a red
                    // parent, so the black-sibling cases below apply.
                    if (w.Color == RedBlackNodeColor.Red)
                    {
                        //change the color
                        w.Color = RedBlackNodeColor.Black;
                        x.Parent.Color = RedBlackNodeColor.Red;
                        RotateLeft(x.Parent);
                        w = x.Parent.Right;
                    }

                    //the right subtree has black height which is one less than the left subtree
                    if ((w.Left.Color == RedBlackNodeColor.Black) && (w.Right.Color == RedBlackNodeColor.Black))
                    {
                        //remove the black color(from left subtree) by adding it to the right subtree node, which is now red.
                        w.Color = RedBlackNodeColor.Red;
                        //we examine repeat the loop , we go above one node.
                        x = x.Parent;
                    }
                    else
                    {
                        //if the right child is black, it means left is red, swap
                        if (w.Right.Color == RedBlackNodeColor.Black)
                        {
                            //swap colors
                            w.Left.Color = RedBlackNodeColor.Black;
                            // Near child red, far child black: rotating at the sibling moves the
                            // red to the far side for the final case.
                            w.Color = RedBlackNodeColor.Red;
                            RotateRight(w);
                            w = x.Parent.Right;
                        }

                        // Final case: the sibling takes the parent's color, and the parent and far
                        // child turn black. The rotation adds a black above x and ends the
                        // shortfall. Setting x to root stops the loop.
                        w.Color = x.Parent.Color;
                        x.Parent.Color = RedBlackNodeColor.Black;
                        w.Right.Color = RedBlackNodeColor.Black;
                        RotateLeft(x.Parent);
                        x = root;
                    }
                }
                else
                {
                    // Mirror image of the left-side cases, with Left and Right swapped.
                    RedBlackNode<K, V> w = x.Parent.Left;

                    if (w.Color == RedBlackNodeColor.Red)
                    {
                        //change the color
                        w.Color = RedBlackNodeColor.Black;
                        x.Parent.Color = RedBlackNodeColor.Red;
                        RotateRight(x.Parent);
                        w = x.Parent.Left;
                    }

                    //the left subtree has black height which is one less than the right subtree
                    if ((w.Right.Color == RedBlackNodeColor.Black) && (w.Left.Color == RedBlackNodeColor.Black))
                    {
                        //remove the black color(from right subtree) by adding it to the left subtree node, which is now red.
                        w.Color = RedBlackNodeColor.Red;
                        //we examine repeat the loop , we go above one node.
                        x = x.Parent;
                    }
                    else
                    {
                        //if the left child is black, it means right is red, swap
                        if (w.Left.Color == RedBlackNodeColor.Black)
                        {
                            //swap colors
                            w.Right.Color = RedBlackNodeColor.Black;
                            w.Color = RedBlackNodeColor.Red;
                            RotateLeft(w);
                            w = x.Parent.Left;
                        }

                        w.Color = x.Parent.Color;
                        x.Parent.Color = RedBlackNodeColor.Black;
                        w.Left.Color = RedBlackNodeColor.Black;
                        RotateRight(x.Parent);
                        x = root;
                    }
                }


            }
            // A red x, or the root, absorbs the extra black by turning black, which ends the
            // repair.
            x.Color = RedBlackNodeColor.Black;
        }
        /// <summary>
        /// Throws RedBlackException on an empty tree, through GetMinimumKeyNode.
        /// </summary>
        public void RemoveMinimumKeyNode()
        {
            RedBlackNode<K, V> node = GetMinimumKeyNode();
            RemoveNode(node);
        }

        public void RemoveMaximumKeyNode()
        {
            RedBlackNode<K, V> node = GetMaximumKeyNode();
            RemoveNode(node);
        }
        #endregion

        public IEnumerator<RedBlackNode<K, V>> GetEnumerator()
        {
            return root.GetAscendingOrder();
        }
        /// <summary>
        /// Keeps the node passed at construction; a later change of the tree's root, such as after
        /// a rotation, is not followed.
        /// </summary>
        public class AscendingTraversal<TK, TV>
        {
            private RedBlackNode<TK, TV> root;
            public AscendingTraversal(RedBlackNode<TK, TV> tree)
            {
                root = tree;
            }
            public IEnumerator<RedBlackNode<TK, TV>> GetEnumerator()
            {
                return root.GetAscendingOrder();
            }
        }
        public class DescendingTraversal<TK, TV>
        {
            private RedBlackNode<TK, TV> root;
            public DescendingTraversal(RedBlackNode<TK, TV> tree)
            {
                root = tree;
            }
            public IEnumerator<RedBlackNode<TK, TV>> GetEnumerator()
            {
                return root.GetDescendingOrder();
            }
        }

        public bool IsEmpty
        {
            get
            {
                // True only with no keys stored, since the root is a sentinel only in that state.
                return root.IsSentinel;
            }
        }

        /// <summary>
        /// Removes all objects from the red-black tree.
        /// </summary>
        public void Clear()
        {
            // A fresh sentinel root replaces the whole structure at once; the old nodes are no
            // longer reachable from this tree.
            root = new RedBlackNode<K, V>(RedBlackNodeColor.Black);
            nodeCount = 0;
        }

        /// <summary>
        /// Returns the number of items in the red-black tree.
        /// </summary>
        /// <returns>The amount of nodes stored in the red-black tree.</returns>
        public int Size()
        {
            return nodeCount;
        }

        /// <summary>
        /// Verifies if the red-black tree doesn't break its postulations.
        /// </summary>
        public void Validate()
        {
            // Only the root color is checked here; the root node's own Validate covers the rest.
            if (root.Color != RedBlackNodeColor.Black)
            {
                throw new RedBlackException("The root of the red-black tree is not black.");
            }

            root.Validate();
        }


    }
}
