/*
 * Pairs the binary heap with a dictionary from each item to its current slot, so a queued item's
 * priority can be read, changed or the item removed by value. The overrides of Set, Move, Add and
 * RemoveLast keep that dictionary in step, since the base push, pop, percolate and remove code
 * moves entries only through them.
 */
using System.Collections.Generic;

namespace Crawler
{
    public class SearchableBinaryHeap<PriorityType, ItemType>
        : BinaryHeap<PriorityType, ItemType>,
        ISearchablePriorityQueue<PriorityType, ItemType>
    {
        protected Dictionary<ItemType, int> itemIndex
            = new Dictionary<ItemType, int>();

        #region "Overridden methods of BinaryHeap, Heap, PriorityQueue"

        protected override void Add(PriorityType priority, ItemType item)
        {
            this.itemIndex[item] = this.innerList.Count - 1;
            base.Add(priority, item);
        }
        protected override void Move(ref int dest, int source)
        {
            // The item at source is about to be copied into dest, and the base then points dest at
            // source.
            itemIndex[innerList[source].Second] = dest;
            base.Move(ref dest, source);
        }

        protected override void RemoveLast()
        {
            itemIndex.Remove(innerList[innerList.Count - 1].Second);
            base.RemoveLast();
        }

        protected override void Set(int index, PriorityType priority, ItemType item)
        {
            itemIndex[item] = index;
            base.Set(index, priority, item);
        }

        #endregion

        #region ISearchablePriorityQueue<PriorityType,ItemType> Members

        public void Push(PriorityType priority, ItemType item)
        {
            try
            {
                // If the the item is already there, update
                int pos = itemIndex[item];
                // Update percolates down when the new priority compares greater than the old one
                // and up otherwise; with the default comparer, raising 3 to 9 sends the item
                // toward the leaves.
                this.Update(pos, priority);
            }
            catch (KeyNotFoundException)
            {
                // If item is new, the normal push procedure works
                base.Push(priority, item);
            }
        }

        public PriorityType this[ItemType item]
        {
            get
            {
                return innerList[itemIndex[item]].First;
            }
            set
            {
                this.Update(itemIndex[item], value);
            }
        }

        public void Remove(ItemType item)
        {
            int pos = itemIndex[item];
            RemoveAt(pos);
            itemIndex.Remove(item);
        }


        #endregion

    }

}
