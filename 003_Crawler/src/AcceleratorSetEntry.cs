namespace Crawler
{
    /// <summary>
    /// A usage counted value - the value class of the accelerator's map
    /// </summary>
    internal class AcceleratorSetEntry<K> : AcceleratorEntryBase<K>
    {
        /// <summary>
        /// Usage starts at one, so creating an entry counts as one use.
        /// </summary>
        public AcceleratorSetEntry(K key)
            : base(key, 1)
        {
        }

        public AcceleratorSetEntry(K key,int usage)
            : base(key, usage)
        {
        }
  }
}
