using System.Collections.Generic;

namespace Gamelogic.Words.Dictionaries
{
	/// <summary>
	/// One node of a TrieDictionary: the letter on the path from the root, the word ending here
	/// (or null), and the children sorted by letter.
	/// </summary>
	public class TrieDictionaryNode
	{
		public readonly List<TrieDictionaryNode> children = new List<TrieDictionaryNode>();

		private TrieDictionaryNode parent;

		public TrieDictionaryNode() { }

		public TrieDictionaryNode(string letter, Word word)
		{
			Letter = letter;
			SetWord(word);
		}

		public string Letter { get; private set; }

		public Word Word { get; private set; }

		/// <summary>
		/// The number of words in this subtree, this node's own word included. Kept up to date for
		/// every ancestor as children are added and words set.
		/// </summary>
		public int NumDescendants { get; private set; }

		/// <summary>
		/// The index of the child with the given letter, or the bitwise complement of the index
		/// where such a child would be inserted.
		/// </summary>
		public int GetChild(string letter)
		{
			var low = 0;
			var high = children.Count - 1;

			while (low <= high)
			{
				var middle = (low + high) / 2;
				var comparison = string.CompareOrdinal(children[middle].Letter, letter);

				if (comparison == 0)
				{
					return middle;
				}

				if (comparison < 0)
				{
					low = middle + 1;
				}
				else
				{
					high = middle - 1;
				}
			}

			return ~low;
		}

		public void AddChild(int index, TrieDictionaryNode child)
		{
			children.Insert(index, child);
			child.parent = this;
			AddToCount(child.NumDescendants);
		}

		public void SetWord(Word word)
		{
			AddToCount((word != null ? 1 : 0) - (Word != null ? 1 : 0));
			Word = word;
		}

		/// <summary>
		/// The index-th word of this subtree, counting this node's word first and then each
		/// child's subtree in letter order; null when the index is out of range.
		/// </summary>
		public Word SelectAt(int index)
		{
			if (Word != null)
			{
				if (index == 0)
				{
					return Word;
				}

				index--;
			}

			foreach (var child in children)
			{
				if (index < child.NumDescendants)
				{
					return child.SelectAt(index);
				}

				index -= child.NumDescendants;
			}

			return null;
		}

		private void AddToCount(int count)
		{
			for (var node = this; node != null; node = node.parent)
			{
				node.NumDescendants += count;
			}
		}
	}
}
