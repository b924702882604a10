using System;

namespace Crawler
{
    /// <summary>
    /// Defines the interface of a HTTP header.
    /// </summary>
    [Serializable]
    abstract class HttpHeader
    {
        // The name of the header
        private string name;
        /// <summary>
        /// Lower-case copy of the name, set only by the named constructor.
        /// </summary>
        private string lowerName;

        /// <summary>
        /// Gets the name of the header.
        /// </summary>
        public string Name { get { return name; } }
        /// <summary>
        /// Gets the value of the header.
        /// </summary>
        public abstract string Value { get; set; }


        /// <summary>
        /// Default constructor.
        /// </summary>
        public HttpHeader()
        {
        }

        /// <summary>
        /// Create a new header with the given name.
        /// </summary>
        /// <param name="name">Name of the header.</param>
        public HttpHeader(string name)
        {
            this.name = name;
            // Invariant culture keeps the lower-cased name the same on every machine locale; a
            // null name throws here, so this constructor needs a non-null name.
            this.lowerName = name.ToLowerInvariant();
        }

        /// <summary>
        /// Represent the HTTP header as a string.
        /// </summary>
        public override string ToString()
        {
            // "Name: value"; a header built with the default constructor has no name, so only the
            // value is returned.
            return this.name != null ? this.name + ": " + this.Value : this.Value;
        }
    }
}
