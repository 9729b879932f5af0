/*
 * Keeps a JSON array as an ordered list of nodes. The parser and callers append through Add, a
 * read by index never throws, and ToString writes each element's own text joined by commas, so
 * nested arrays and objects are written out recursively.
 */
#region using

using System.Collections.Generic;
using System.Linq;

#endregion using

namespace SimpleJSON
{
    public class JSONArray : JSONNode
    {
        private readonly List<JSONNode> items = new List<JSONNode>();

        /// <summary>
        /// An index out of range reads as a missing node.
        /// </summary>
        public override JSONNode this[int aIndex]
        {
            get { return aIndex >= 0 && aIndex < items.Count ? items[aIndex] : new JSONLazyCreator(null, null); }
        }

        public override int Count { get { return items.Count; } }

        public override IEnumerable<JSONNode> Children { get { return items; } }

        public override void Add(string aKey, JSONNode aItem)
        {
            // aKey is ignored. A null item is stored as JSONNull, so no element is ever a C# null.
            items.Add(aItem ?? new JSONNull());
        }

        public IEnumerator<JSONNode> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        public override string ToString()
        {
            return "[" + string.Join(",", items.Select(item => item.ToString()).ToArray()) + "]";
        }
    }
}
