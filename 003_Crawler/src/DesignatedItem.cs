/*
 * Pairs an item with a Guid identifier in a serializable wrapper. The single-argument constructor
 * generates a new identifier, the two-argument one keeps a given identifier, and the parameterless
 * one leaves both fields at their defaults.
 */
using System;

namespace Crawler
{
    [Serializable()]
    internal class DesignatedItem<T>
    {
        protected Guid identifier;
        protected T item;

        public Guid Identifier
        {
            get { return identifier; }
            set { identifier = value; }
        }

        public T Item
        {
            get { return item; }
            set { item = value; }
        }

        public DesignatedItem()
        {
        }

        public DesignatedItem(Guid identifier, T item)
        {
            this.identifier = identifier;
            this.item = item;
        }

        public DesignatedItem(T item)
        {
            // Each call draws a fresh Guid, so wrapping the same item twice yields two different
            // identifiers.
            this.identifier = Guid.NewGuid();
            this.item = item;
        }
    }
}
