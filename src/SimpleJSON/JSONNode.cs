/*
 * Defines the base node type and the recursive-descent parser that turns text into nodes. The base
 * type's virtual members give harmless defaults, such as empty text, no children and ignored
 * writes, which each concrete kind overrides. Parse builds a Parser over the string, ParseValue
 * reads one value while moving a shared position forward, and AtEnd checks that only whitespace is
 * left. Malformed input raises an exception, and Parse turns it into null. Equality treats JSON
 * null and missing-key nodes as null, and Quote supplies the escaping that object and string nodes
 * use when written out.
 */
#region using

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

#endregion using

namespace SimpleJSON
{
    /// <summary>
    /// A JSON value. Reading a key that an object lacks gives a stand-in node that equals null,
    /// reads as "" and 0, and adds itself to the object once a value is set through it.
    /// </summary>
    public abstract class JSONNode
    {
        /// <summary>
        /// Nodes that are not objects read every key as null and drop writes; JSONObject overrides
        /// both, and JSONLazyCreator overrides the read.
        /// </summary>
        public virtual JSONNode this[string aKey] { get { return null; } set { } }

        public virtual JSONNode this[int aIndex] { get { return null; } }

        /// <summary>
        /// This is the default for nodes such as JSONNull and JSONArray, which read as empty text
        /// and ignore assignment.
        /// </summary>
        public virtual string Value { get { return string.Empty; } set { } }

        public virtual int Count { get { return 0; } }

        public virtual IEnumerable<JSONNode> Children { get { yield break; } }

        public virtual IEnumerable<string> Keys { get { yield break; } }

        /// <summary>
        /// The value read as a number and truncated ("2.7" gives 2); text that is no number gives 0.
        /// </summary>
        public virtual int AsInt
        {
            get
            {
                double number;
                // InvariantCulture makes "1.5" parse the same under any machine locale, and
                // NumberStyles.Float accepts exponents, so "1e3" gives 1000. The cast truncates
                // toward zero, so "-2.7" gives -2.
                return double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out number) ? (int)number : 0;
            }
            // The write goes through Value, so a node that ignores Value writes, such as the base
            // default, stores nothing.
            set { Value = value.ToString(CultureInfo.InvariantCulture); }
        }

        /// <summary>
        /// Gives null for any node that is not an object, rather than throwing.
        /// </summary>
        public JSONObject AsObject { get { return this as JSONObject; } }

        public JSONArray AsArray { get { return this as JSONArray; } }

        public virtual void Add(string aKey, JSONNode aItem) { }

        /// <summary>
        /// Passes a null key, which JSONArray ignores.
        /// </summary>
        public void Add(JSONNode aItem)
        {
            Add(null, aItem);
        }

        public static implicit operator JSONNode(string s)
        {
            // A null string becomes a JSONNull, so assigning null through an indexer stores a JSON
            // null rather than a C# null.
            return s == null ? (JSONNode)new JSONNull() : new JSONString(s);
        }

        public static implicit operator string(JSONNode d)
        {
            // Only a C# null reference gives null; JSONNull and missing-key nodes give their
            // Value, which is "".
            return ReferenceEquals(d, null) ? null : d.Value;
        }

        /// <summary>
        /// A missing key's node and a JSON null count as null.
        /// </summary>
        public static bool operator ==(JSONNode a, object b)
        {
            bool aIsNull = IsNull(a), bIsNull = IsNull(b);
            // Example: node["missing"] == null is true because both sides count as null. Two
            // distinct JSONString nodes with equal text compare false, because operands that are
            // not null are compared only by reference.
            return aIsNull || bIsNull ? aIsNull && bIsNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(JSONNode a, object b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            // Equals stays reference-based and does not follow the == rule, so a JSONNull equals
            // only itself.
            return ReferenceEquals(this, obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        private static bool IsNull(object node)
        {
            // node is typed object here, so this == is a reference comparison and does not recurse
            // into the overloaded operator.
            return node == null || node is JSONNull || node is JSONLazyCreator;
        }

        internal static string Quote(string s)
        {
            StringBuilder sb = new StringBuilder("\"");
            foreach (char c in s)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    case '\b': sb.Append("\\b"); break;
                    case '\f': sb.Append("\\f"); break;
                    default:
                        if (c < ' ')
                        {
                            sb.Append("\\u").Append(((int)c).ToString("x4"));
                        }
                        else
                        {
                            sb.Append(c);
                        }
                        break;
                }
            }
            return sb.Append('"').ToString();
        }

        /// <summary>
        /// Empty or invalid text (including anything after the value) gives null.
        /// </summary>
        public static JSONNode Parse(string aJSON)
        {
            // Both null and "" give null without building a parser.
            if (string.IsNullOrEmpty(aJSON))
            {
                return null;
            }

            try
            {
                Parser parser = new Parser(aJSON);
                JSONNode node = parser.ParseValue();
                // Trailing text makes the whole parse fail: for "1 2", ParseValue reads 1, then
                // AtEnd sees "2", so null is returned.
                return parser.AtEnd() ? node : null;
            }
            catch (FormatException)
            {
                return null;
            }
            catch (ArgumentException)
            {
                return null;
            }
        }

        private class Parser
        {
            /// <summary>
            /// \G anchors the match at the position given to Match, so the number must start
            /// exactly at pos. Leading zeros are not taken: "01" matches only "0", and AtEnd or the
            /// next separator then fails on "1". Forms such as "+1" or ".5" do not match at all.
            /// </summary>
            private static readonly Regex number = new Regex(@"\G-?(?:0|[1-9][0-9]*)(?:\.[0-9]+)?(?:[eE][+-]?[0-9]+)?");

            private readonly string text;
            /// <summary>
            /// Index of the next unread character, shared by all reading methods and only ever
            /// moved forward.
            /// </summary>
            private int pos;

            public Parser(string text)
            {
                this.text = text;
            }

            public bool AtEnd()
            {
                // Whitespace after the value is allowed.
                SkipSpace();
                return pos == text.Length;
            }

            public JSONNode ParseValue()
            {
                SkipSpace();
                // Peek gives '\0' at the end, which matches no branch. Text that is only spaces
                // therefore falls through to the number regex and throws FormatException.
                char c = Peek();
                if (c == '{')
                {
                    JSONObject obj = new JSONObject();
                    pos++;
                    // Handles "{}" and "{ }"; without this check the loop below would demand a
                    // key.
                    if (Next('}'))
                    {
                        return obj;
                    }
                    do
                    {
                        SkipSpace();
                        string key = ParseString();
                        Expect(':');
                        // A repeated key overwrites the earlier value through the JSONObject
                        // indexer, so {"a":1,"a":2} keeps 2.
                        obj[key] = ParseValue();
                    } while (Next(','));
                    Expect('}');
                    return obj;
                }
                if (c == '[')
                {
                    JSONArray array = new JSONArray();
                    pos++;
                    // A trailing comma, as in [1,], fails because ParseValue then meets ']' and
                    // finds no number.
                    if (Next(']'))
                    {
                        return array;
                    }
                    do
                    {
                        array.Add(ParseValue());
                    } while (Next(','));
                    Expect(']');
                    return array;
                }
                if (c == '"')
                {
                    return new JSONString(ParseString());
                }
                // Word compares text only, so in "[truex]" it takes "true", and Expect(']') then
                // fails on 'x'.
                if (Word("true"))
                {
                    return new JSONBool(true);
                }
                if (Word("false"))
                {
                    return new JSONBool(false);
                }
                if (Word("null"))
                {
                    return new JSONNull();
                }
                // The number's text is kept exactly as matched, for example "-1.5e3", and is not
                // converted here.
                Match match = number.Match(text, pos);
                if (!match.Success)
                {
                    throw new FormatException();
                }
                pos += match.Length;
                return new JSONNumber(match.Value);
            }

            private string ParseString()
            {
                Expect('"');
                StringBuilder sb = new StringBuilder();
                while (true)
                {
                    // Read throws at the end of the text, so an unterminated string fails instead
                    // of looping. Raw control characters inside the quotes are kept as they are.
                    char c = Read();
                    if (c == '"')
                    {
                        return sb.ToString();
                    }
                    if (c != '\\')
                    {
                        sb.Append(c);
                        continue;
                    }
                    char escaped = Read();
                    switch (escaped)
                    {
                        // An escaped '/' reads as itself.
                        case '"': case '\\': case '/': sb.Append(escaped); break;
                        case 'n': sb.Append('\n'); break;
                        case 'r': sb.Append('\r'); break;
                        case 't': sb.Append('\t'); break;
                        case 'b': sb.Append('\b'); break;
                        case 'f': sb.Append('\f'); break;
                        case 'u':
                            sb.Append((char)int.Parse(text.Substring(pos, 4), NumberStyles.AllowHexSpecifier));
                            pos += 4;
                            break;
                        default: throw new FormatException();
                    }
                }
            }

            private void SkipSpace()
            {
                // char.IsWhiteSpace also accepts Unicode spaces such as the non-breaking space,
                // not only the four JSON whitespace characters.
                while (pos < text.Length && char.IsWhiteSpace(text[pos]))
                {
                    pos++;
                }
            }

            private char Peek()
            {
                return pos < text.Length ? text[pos] : '\0';
            }

            private char Read()
            {
                // Unlike Peek, which returns '\0', running out of text here means the input ended
                // inside a string, so it throws.
                if (pos >= text.Length)
                {
                    throw new FormatException();
                }
                return text[pos++];
            }

            /// <summary>
            /// Skips space and takes c if it comes next.
            /// </summary>
            private bool Next(char c)
            {
                SkipSpace();
                if (Peek() != c)
                {
                    return false;
                }
                pos++;
                return true;
            }

            private void Expect(char c)
            {
                // Turns a missing structural character into a FormatException, which Parse reports
                // as null.
                if (!Next(c))
                {
                    throw new FormatException();
                }
            }

            private bool Word(string word)
            {
                // Compares at most word.Length characters ordinally, so a shorter remainder such
                // as "tru" at the end of the text compares unequal and the word is not taken.
                if (string.CompareOrdinal(text, pos, word, 0, word.Length) != 0)
                {
                    return false;
                }
                pos += word.Length;
                return true;
            }
        }
    }
}
