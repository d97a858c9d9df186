/*
 * Tag subclass adding only three constructors, for no value, one value or a list, all passed to
 * Tag.
 */
using System.Collections.Generic;
using ZaldeRix.PixCore;

namespace ZaldeRix {
    class TagMany<TValue> : Tag<TValue>
    {
        public TagMany(TagId tagID) : base(tagID) { }
        public TagMany(TagId tagID, TValue value) : base(tagID, value) { }
        public TagMany(TagId tagID, List<TValue> values) : base(tagID, values) { }
    }
}
