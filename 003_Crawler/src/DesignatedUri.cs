/*
 * Pairs a URI with a Guid by filling the identifier and item fields inherited from DesignatedItem.
 */
using System;

namespace Crawler {
    class DesignatedUri : DesignatedItem<Uri> {
        public DesignatedUri() { }
        public DesignatedUri(Guid identifier, Uri item) {
            this.identifier = identifier;
            this.item = item;
        }
    }
}
