namespace Crawler
{
    /// <summary>A queue facilitating fast push of PriorityTypes and quick access to
    /// the lowest-valued PriorityType present</summary>
    public interface IPriorityQueue<PriorityType, ItemType>
    {
        /// <summary>Pushes an item with a certain priority into the system (can
        /// be pushed onto the queue multiple times with different priorities)</summary>
        void Push(PriorityType priority, ItemType item);

        /// <summary>Removes and returns the pair of lightest priority and corresponding
        /// item from the queue</summary>
        Pair<PriorityType, ItemType> Pop();

        /// <summary>Returns the pair of lightest priority and its item without
        /// actually popping any items off the queue</summary>
        Pair<PriorityType, ItemType> Peek();

        /// <summary>Returns the number of remaining elements in the queue</summary>
        int Count { get; }

        /// <summary>Returns true if there are no items in the queue</summary>
        bool IsEmpty { get; }
    }

    /// <summary>USE SPARINGLY - DOES NOT GUARANTEE ITEM-TO-PRIORITY CONSISTENCY!
    /// Maintains a priority queue that can re-prioritize its itmes, allowing access
    /// to the priority of a given item and forced removal of items from the queue
    /// (as opposed to POPPING the highest/lowest priority)</summary>
    public interface ISearchablePriorityQueue<PriorityType, ItemType> : IPriorityQueue<PriorityType, ItemType>
    {
        /// <summary>Gets or sets the given item's priority.  Will re-prioritize the
        /// item if it is already on the queue, othewise will simply push it with the
        /// specified priority.</summary>
        PriorityType this[ItemType item] { get; set; }

        /// <summary>Removes the specified item from the queue, if it is present</summary>
        void Remove(ItemType item);
    }
}
