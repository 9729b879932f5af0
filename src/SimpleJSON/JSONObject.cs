/*
 * Keeps a JSON object as a dictionary from key to node. A read of an absent key returns a
 * JSONLazyCreator bound to this object and key, which later writes back through the indexer
 * setter. ToString quotes each key with Quote and appends the value's own text.
 */
#region using

using System.Collections.Generic;
using System.Linq;

#endregion using

namespace SimpleJSON
{
    public class JSONObject : JSONNode
    {
        private readonly Dictionary<string, JSONNode> items = new Dictionary<string, JSONNode>();

        /// <summary>
        /// A missing key gives a node that adds itself here once a value is set through it.
        /// </summary>
        public override JSONNode this[string aKey]
        {
            get
            {
                JSONNode node;
                return items.TryGetValue(aKey, out node) ? node : new JSONLazyCreator(this, aKey);
            }
            // A null value is stored as JSONNull, so Children never yields a C# null.
            set { items[aKey] = value ?? new JSONNull(); }
        }

        public override int Count { get { return items.Count; } }

        public override IEnumerable<JSONNode> Children { get { return items.Values; } }

        public override IEnumerable<string> Keys { get { return items.Keys; } }

        public override void Add(string aKey, JSONNode aItem)
        {
            this[aKey] = aItem;
        }

        public override string ToString()
        {
            return "{" + string.Join(",", items.Select(item => Quote(item.Key) + ":" + item.Value.ToString()).ToArray()) + "}";
        }
    }
}
