/*
 * Defines the leaf node kinds. Text, number, boolean and null each keep their own data and write
 * it back as JSON. JSONLazyCreator carries a parent and key, so a value assigned to a missing key
 * is stored in the object it was read from.
 */
#region using

using System.Globalization;

#endregion using

namespace SimpleJSON
{
    public class JSONString : JSONNode
    {
        private string data;

        public JSONString(string aData)
        {
            data = aData;
        }

        public override string Value { get { return data; } set { data = value; } }

        public override string ToString()
        {
            return Quote(data);
        }
    }

    /// <summary>
    /// Keeps the number's text as written.
    /// </summary>
    public class JSONNumber : JSONNode
    {
        private string data;

        public JSONNumber(string aData)
        {
            data = aData;
        }

        /// <summary>
        /// Value is the literal number text, such as "1e3"; AsInt parses it only when asked.
        /// </summary>
        public override string Value { get { return data; } set { data = value; } }

        public override string ToString()
        {
            return data;
        }
    }

    public class JSONBool : JSONNode
    {
        private bool data;

        public JSONBool(bool aData)
        {
            data = aData;
        }

        /// <summary>
        /// A text other than "true" or "false" (case is ignored) makes TryParse fail and set data
        /// to false.
        /// </summary>
        public override string Value { get { return data ? "true" : "false"; } set { bool.TryParse(value, out data); } }

        public override string ToString()
        {
            return Value;
        }
    }

    public class JSONNull : JSONNode
    {
        public override string ToString()
        {
            return "null";
        }
    }

    /// <summary>
    /// What a missing key reads as: equal to null, "" and 0. Setting a value through it stores
    /// that value under its key in the node it came from.
    /// </summary>
    internal class JSONLazyCreator : JSONNode
    {
        private readonly JSONNode parent;
        private readonly string key;

        public JSONLazyCreator(JSONNode parent, string key)
        {
            this.parent = parent;
            this.key = key;
        }

        public override JSONNode this[string aKey]
        {
            // Each level of a chained read gets its own creator with this one as parent, so
            // node["a"]["b"] reads as missing without throwing.
            get { return new JSONLazyCreator(this, aKey); }
        }

        public override string Value { get { return string.Empty; } set { Set(new JSONString(value)); } }

        public override int AsInt
        {
            get { return 0; }
            // Stores the number as invariant-culture text, so -5 becomes a JSONNumber holding
            // "-5".
            set { Set(new JSONNumber(value.ToString(CultureInfo.InvariantCulture))); }
        }

        private void Set(JSONNode node)
        {
            // A creator from an out-of-range JSONArray read has no parent, so setting a value
            // through it stores nothing.
            if (!ReferenceEquals(parent, null))
            {
                parent[key] = node;
            }
        }

        public override string ToString()
        {
            return "null";
        }
    }
}
