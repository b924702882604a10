using System;
using System.Collections.Generic;

namespace Crawler
{
    /// <summary>
    /// Min-heap stored in a List: the entry whose priority compares lowest is at index 0. Children
    /// of index i are at 2i+1 and 2i+2 and its parent is at (i-1)/2. For example, index 4 has
    /// parent 1 and children 9 and 10.
    /// </summary>
    public class BinaryHeap<PriorityType, ItemType> : IPriorityQueue<PriorityType, ItemType>
    {
         //
        //  This implementation of a priority queue uses a "binary heap" data
        //  structure to implement the queue.  Details of this structure and
        //  its operation may be found in a data structures textbook.
        //

        //
        //  innerList is a protected class member that allows subclasses to
        //  directly access the underlying data structure.
        //
        protected List<Pair<PriorityType, ItemType>> innerList;

        //
        // comparer for PriorityTypes.  
        //
        protected IComparer<PriorityType> comparer;

        //
        // virtual "indexer" (can't have virtual indexers in C#) so that
        // specialized Heaps can access an index any way they want.
        //
        protected virtual void Set(int index, PriorityType priority, ItemType item)
        {
            innerList[index] = new Pair<PriorityType, ItemType>(priority, item);
        }

        // 
        //   virtual move: typically used when you need to descend the heap.  
        // 
        protected virtual void Move(ref int dest, int source)
        {
            // Copies the source entry into the hole, then moves the hole to source. The entry
            // being placed is only written by the caller's final Set.
            innerList[dest] = innerList[source];
            dest = source;
        }

        //
        // virtual add: typically used when you need to append a node to the
        // end of the tree.
        //
        protected virtual void Add(PriorityType priority, ItemType item)
        {
            innerList.Add(new Pair<PriorityType, ItemType>(priority, item));
        }

        //
        // virtual RemoveLast: typically used when you need to remove from the
        // end of the tree (usually after a move).
        //
        protected virtual void RemoveLast()
        {
            innerList.RemoveAt(innerList.Count - 1);
        }

        //
        // Comparison.  
        //
        protected int Compare(int i, int j)
        {
            return comparer.Compare(innerList[i].First, innerList[j].First);
        }

        //
        // Constructor initializes the comparer and data structures
        //
        public BinaryHeap()
        {
            comparer = Comparer<PriorityType>.Default;
            innerList = new List<Pair<PriorityType, ItemType>>();
        }

        //
        // Once again, with a comparer
        //
        public BinaryHeap(IComparer<PriorityType> comparer)
        {
            this.comparer = comparer;
            innerList = new List<Pair<PriorityType, ItemType>>();
        }

        #region Percolate algorithms & Update
        /// <summary>
        /// Moves the hole down past every child that compares strictly lower than priority and
        /// returns where priority belongs. The slot at that index still holds a stale copy until
        /// the caller calls Set.
        /// </summary>
        protected int PercolateDown(int hole, PriorityType priority)
        {
            while (true)
            {
                int child = hole * 2 + 1;

                // the left child has higher priority (lower value)
                // than we have
                if (child < innerList.Count &&
                    comparer.Compare(innerList[child].First, priority) < 0)
                {

                    // move the right child up
                    if (child < innerList.Count - 1 &&
                        comparer.Compare(innerList[child + 1].First,
                            innerList[child].First) < 0)
                        Move(ref hole, child + 1);

                    // move the left child up
                    else
                        Move(ref hole, child);
                }
                // we are a leaf node or the left child does not
                // have higher priority than we have
                else
                {
                    // move the right child up
                    if (++child < innerList.Count &&
                        comparer.Compare(innerList[child].First, priority) < 0)
                        Move(ref hole, child);

                    // the hole is where we belong
                    else
                        return hole;
                }
            }
        }

        /// <summary>
        /// Moves the hole up while priority compares strictly lower than the parent. Equal
        /// priorities stay below, and hole 0 returns at once.
        /// </summary>
        protected int PercolateUp(int hole, PriorityType priority)
        {
            for (int parent = (hole - 1) / 2;
                hole > 0 &&
                comparer.Compare(priority, innerList[parent].First) < 0;
                hole = parent, parent = (hole - 1) / 2)
            {
                Move(ref hole, parent);
            }

            return hole;
        }

        /// <summary>
        /// A priority that rises (compares higher than the old one) sinks. Otherwise it rises, and
        /// an unchanged priority stays in place.
        /// </summary>
        protected void Update(int pos, PriorityType priority)
        {
            ItemType item = innerList[pos].Second;

            if (comparer.Compare(innerList[pos].First, priority) < 0)
                pos = PercolateDown(pos, priority);
            else
                pos = PercolateUp(pos, priority);
            Set(pos, priority, item);
        }

        /// <summary>
        /// When pos was the last index, the slot is already gone and nothing is refilled.
        /// </summary>
        protected void RemoveAt(int pos)
        {
            Pair<PriorityType, ItemType> last = innerList[innerList.Count - 1];
            RemoveLast();

            // we have to keep the tree balanced, so we take the last element in
            // the tree (which is deep and therefore works well) and move it 
            // through the tree, to fill the hole.
            if (pos < innerList.Count)
            {
                // innerList[pos] still holds the removed entry here, so its priority decides
                // whether the moved last entry goes down or up.
                if (comparer.Compare(innerList[pos].First, last.First) < 0)
                    pos = PercolateDown(pos, last.First);
                else
                    pos = PercolateUp(pos, last.First);
                Set(pos, last.First, last.Second);
            }
        }
        #endregion

        #region IPriorityQueue<PriorityType,ItemType> Members

        public void Push(PriorityType priority, ItemType item)
        {
            // The new entry is appended at the end and then moved up from that index.
            int pos = innerList.Count;
            Add(priority, item);

            Set(PercolateUp(pos, priority), priority, item);
        }

        public Pair<PriorityType, ItemType> Pop()
        {
            if (innerList.Count == 0)
                throw new InvalidOperationException(
                    "Calling Pop() for empty priority queue");

            Pair<PriorityType, ItemType> top = innerList[0];
            Pair<PriorityType, ItemType> last = innerList[innerList.Count - 1];
            // The last entry is taken out and re-placed from the root. With a single element the
            // heap is simply emptied.
            RemoveLast();
            if (innerList.Count > 0)
                Set(PercolateDown(0, last.First), last.First, last.Second);
            return top;
        }

        public Pair<PriorityType, ItemType> Peek()
        {
            if (innerList.Count == 0)
                throw new InvalidOperationException(
                    "Calling Peek() for empty priority queue");
            return innerList[0];
        }

        public int Count
        {
            get
            {
                return innerList.Count;
            }
        }

        public bool IsEmpty
        {
            get
            {
                return innerList.Count == 0;
            }
        }

        #endregion
    }

}
