using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Gamelogic.Extensions;
using Gamelogic.Extensions.Internal;

namespace Gamelogic.Words.Dictionaries
{
	[Version(1, 0)]
	public class TrieDictionary : IWordDictionary
	{

		#region Fields

		private TrieDictionaryNode rootNode;

		/// <summary>
		/// The pending nodes of GetAllWords; each enumeration keeps its own stack, so enumerations
		/// can be nested or run alongside GetAllWords.
		/// </summary>
		private readonly Stack<TrieDictionaryNode> processStack = new Stack<TrieDictionaryNode>();

		#endregion

		#region Constructors

		public TrieDictionary(IWordAlphabet alphabet)
		{

			rootNode = new TrieDictionaryNode();
			Alphabet = alphabet;

			LetterFrequences = new Dictionary<string, int>();
		}

		#endregion

		#region IWordDictionary

		public int Count
		{
			get { return rootNode != null ? rootNode.NumDescendants : 0; }
		}

		public IWordAlphabet Alphabet { get; protected set; }

		public Dictionary<string, int> LetterFrequences { get; protected set; }

		public IEnumerator<Word> GetEnumerator()
		{
			var processStack = new Stack<TrieDictionaryNode>();
			processStack.Push(rootNode);

			while (processStack.Count > 0)
			{
				var currentNode = processStack.Pop();

				if (currentNode.Word != null)
				{
					yield return currentNode.Word;
				}

				// Children are pushed in sorted order and popped in reverse, so words come out
				// depth first with later letters visited first, not alphabetically.
				foreach (var newNode in currentNode.children)
				{
					processStack.Push(newNode);
				}
			}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public void AddWord(string word)
		{
			AddWord(Alphabet.CreateWord(word));
		}

		public void AddWord(Word word)
		{
			word.ThrowIfNull("word");

			if (word.Length == 0)
			{
				throw new System.ArgumentException("word cannot be of 0 length");
			}

			var currentNode = rootNode;

			for (var index = 0; index < word.Length; index++)
			{
				var letter = word[index];
				var isLast = (index == word.Length - 1);

				// The word goes to the node only when the node is first created; when an existing
				// node is reached as the last letter, the SetWord call below marks it as a word
				// end.
				currentNode = GetOrAddChild(currentNode, letter, isLast ? word : null);

				// A duplicate word keeps the first Word instance and is never stored twice, but
				// LetterFrequences still counts its letters again.
				if (isLast && currentNode.Word == null)
				{
					currentNode.SetWord(word);
				}

				// Counts every letter of every added word, duplicates included, so "aa" adds 2 to
				// the count for "a".
				if (LetterFrequences.ContainsKey(letter))
				{
					LetterFrequences[letter]++;
				}
				else
				{
					LetterFrequences[letter] = 1;
				}
			}
		}

		public Word Lookup(string word)
		{
			return Lookup(Alphabet.CreateWord(word));
		}

		public Word Lookup(Word word)
		{
			if (word == null)
			{
				throw new System.ArgumentNullException("word");
			}

			TrieDictionaryNode node;

			return Traverse(rootNode, 0, word, out node) ? node.Word : null;
		}

		public IEnumerable<Word> Search(string pattern)
		{
			return Search(Alphabet.CreateWord(pattern));
		}

		public IEnumerable<Word> Search(Word pattern)
		{
			if (pattern == null)
			{
				throw new System.ArgumentNullException("pattern");
			}

			var results = new List<Word>();

			Search(results, rootNode, 0, pattern, false);

			return results;
		}

		public Word SearchFirst(string pattern)
		{
			return SearchFirst(Alphabet.CreateWord(pattern));
		}

		public Word SearchFirst(Word pattern)
		{
			pattern.ThrowIfNull("pattern");

			return SearchFirst(rootNode, 0, pattern, false);
		}

		/// <summary>
		/// Gets a random word in the dictionary, based on the random number generator provided.
		/// </summary>
		public Word GetRandomWord(IRandom random)
		{
			// Count is the root's descendant total, so with 10 words the index falls in 0..9 and
			// SelectAt maps it onto one stored word.
			var randomIndex = random.Next(Count);

			return rootNode.SelectAt(randomIndex);
		}

		public IEnumerable<Word> FindAnagrams(string source)
		{
			return FindAnagrams(Alphabet.CreateWord(source, true, true));
		}

		public IEnumerable<Word> FindAnagrams(Word source)
		{
			var results = new List<Word>();

			var letters = source.ToList();

			// Letters must be sorted so that equal letters sit next to each other; the search
			// skips a repeat letter only when it follows the same letter.
			letters.Sort(Alphabet.LetterCompare);

			SearchAnagram(results, rootNode, letters);

			return results;
		}

		public IEnumerable<List<Word>> FindPhraseAnagrams(string source)
		{
			return FindPhraseAnagrams(Alphabet.CreateWord(source, true, true));
		}

		public IEnumerable<List<Word>> FindPhraseAnagrams(Word source)
		{
			var results = new List<List<Word>>();

			var letters = Alphabet.SplitChars(source, false, true).ToList();
			letters.Sort(Alphabet.LetterCompare);

			SearchAnagramPhrases(results, rootNode, letters, new List<Word>());

			return results;
		}

		public Word FindFirstAnagram(string source)
		{
			return FindFirstAnagram(Alphabet.CreateWord(source, true, true));
		}

		public Word FindFirstAnagram(Word source)
		{
			return FindFirstAnagram(source, false);
		}

		public Word FindFirstAnagram(string source, bool phrases)
		{
			return FindFirstAnagram(Alphabet.CreateWord(source, true, true), phrases);
		}

		public Word FindFirstAnagram(Word source, bool phrases)
		{
			var sourceList = Alphabet.SplitChars(source, false, true).ToList();
			// This uses the default string sort rather than Alphabet.LetterCompare; it still
			// groups equal letters, which is all the duplicate skipping needs.
			sourceList.Sort();

			return phrases
				? SearchAnagramPhrasesFirst(rootNode, sourceList, Word.Empty)
				: SearchAnagramFirst(rootNode, sourceList);
		}

		public IEnumerable<Word> FindAnagramsOfSubset(string source)
		{
			return FindAnagramsOfSubset(Alphabet.CreateWord(source));
		}

		public IEnumerable<Word> FindAnagramsOfSubset(Word source)
		{
			var results = new List<Word>();

			//NOTE: The enumeration is destructive on the word, which is okay since we provide a copy
			var sourceList = Alphabet.SplitChars(source, false, true).ToList();
			sourceList.Sort();

			SearchSubsetAnagram(results, rootNode, sourceList);

			return results;
		}

		public Word FindFirstAnagramsOfSubset(string source)
		{
			return FindFirstAnagramsOfSubset(Alphabet.CreateWord(source));
		}

		public Word FindFirstAnagramsOfSubset(Word source)
		{
			//NOTE: The enumeration is destructive on the word, which is okay since we provide a copy
			var sourceList = Alphabet.SplitChars(source, false, true).ToList();
			sourceList.Sort();

			return SearchSubsetAnagramFirst(rootNode, sourceList);
		}

		public IEnumerable<Word> FindSubWords(string source)
		{
			return FindSubWords(Alphabet.CreateWord(source));
		}

		/// <summary>
		/// Yields every dictionary word that appears as a contiguous run in source; each start
		/// index walks down the tree until no child matches.
		/// </summary>
		public IEnumerable<Word> FindSubWords(Word source)
		{
			var wordLength = source.Length;

			for (var index = 0; index < wordLength; index++)
			{
				var currentNode = rootNode;

				// Stops at the first letter with no child, because no longer run from this start
				// can be a word.
				for (var offset = 0; offset < wordLength - index; offset++)
				{
					var currentLetter = source[index + offset];
					var child = FindChild(currentNode, currentLetter);

					if (child != null)
					{
						if (child.Word != null)
						{
							yield return child.Word;
						}

						currentNode = child;
					}
					else
					{
						break;
					}
				}
			}
		}

		public Word FindFirstSubWord(string source)
		{
			return FindFirstSubWord(Alphabet.CreateWord(source));
		}

		/// <summary>
		/// Returns the first word found while scanning start positions from left to right, and for
		/// each start the shortest match.
		/// </summary>
		public Word FindFirstSubWord(Word source)
		{
			var wordLength = source.Length;

			for (var index = 0; index < wordLength; index++)
			{
				var currentNode = rootNode;

				for (var offset = 0; offset < wordLength - index; offset++)
				{
					var currentLetter = source[index + offset];
					var child = FindChild(currentNode, currentLetter);

					if (child != null)
					{
						if (child.Word != null)
						{
							return child.Word;
						}

						currentNode = child;
					}
					else
					{
						break;
					}
				}
			}

			return null;
		}

		public bool WordWithPrefixExists(string prefix)
		{
			return WordWithPrefixExists(Alphabet.CreateWord(prefix));
		}

		public bool WordWithPrefixExists(Word prefix)
		{
			if (prefix == null)
			{
				throw new System.ArgumentNullException("prefix");
			}

			TrieDictionaryNode currentNode;

			// True for any path in the tree, including a whole word or an empty prefix, since
			// every path leads to at least one word end.
			return Traverse(rootNode, 0, prefix, out currentNode);
		}

		public IList<Word> GetAllWords()
		{
			var list = new List<Word>();

			processStack.Clear();
			processStack.Push(rootNode);

			while (processStack.Count > 0)
			{
				var currentNode = processStack.Pop();

				if (currentNode.Word != null)
				{
					list.Add(currentNode.Word);
				}

				foreach (var newNode in currentNode.children)
				{
					processStack.Push(newNode);
				}
			}

			return list;
		}
		#endregion

		#region Private

		private TrieDictionaryNode GetOrAddChild(TrieDictionaryNode parent, string character, Word word)
		{
			TrieDictionaryNode node;

			// GetChild returns the index when found, or the bitwise complement of the insertion
			// point, in the style of binary search, so ~i keeps children sorted.
			var i = parent.GetChild(character);

			if (i < 0)
			{
				node = new TrieDictionaryNode(character, word);
				parent.AddChild(~i, node);
			}
			else
			{
				node = parent.children[i];
			}

			return node;
		}

		/// <summary>
		/// Traverses the tree starting at currentNode until the entire Word called letters has been consumed. At that
		/// point it returns true as outcome and sets node to the node at which it ended. If the traversal was
		/// incomplete, the method returns false, and node is null.
		/// 
		/// The traversal is done recursively.
		/// 
		/// During traversal, we look at the index-th letter from the letters and find the matching child.
		/// We then call itself with the child, with an incremented index. If index is out of range, i.e. the entire 
		/// letters have been consumed, this method returns true, and sets node to the current child. If no 
		/// appropriate child exists, the method returns false, and node is null.
		/// </summary>
		private bool Traverse(TrieDictionaryNode currentNode, int index, Word letters, out TrieDictionaryNode node)
		{
			if (letters.Length > index)
			{
				var currentLetter = letters[index];

				var child = FindChild(currentNode, currentLetter);

				if (child != null)
				{
					return Traverse(child, index + 1, letters, out node);
				}

				node = null;

				return false;
			}

			node = currentNode;

			return true;
		}

		private TrieDictionaryNode FindChild(TrieDictionaryNode currentNode, string character)
		{
			var i = currentNode.GetChild(character);

			if (i >= 0)
			{
				return currentNode.children[i];
			}

			return null;
		}

		/// <summary>
		/// A pattern letter may match one node and stay in place (consumed true) or advance, and a
		/// zero-width match may advance without moving down the tree.
		/// </summary>
		private void Search(List<Word> results, TrieDictionaryNode currentNode, int index, Word pattern, bool consumed)
		{
			if (pattern.Length > index)
			{
				var currentLetter = pattern[index];

				foreach (var node in currentNode.children)
				{
					bool advancedOnly;

					if (Alphabet.IsCharacterMatch(node.Letter, currentLetter, out advancedOnly))
					{
						// A letter that is not advance-only may absorb more than one node, so the
						// search also retries the same pattern index one level deeper.
						if (!advancedOnly)
						{
							Search(results, node, index, pattern, true);
						}

						Search(results, node, index + 1, pattern, false);
					}
				}

				// Skipping the pattern letter is allowed only when it has not yet absorbed a node,
				// so one letter cannot both match and vanish.
				if (!consumed && Alphabet.IsZeroWidthMatch(currentLetter))
				{
					Search(results, currentNode, index + 1, pattern, false);
				}
			}
			else
			{
				if (currentNode.Word != null)
				{
					results.Add(currentNode.Word);
				}
			}
		}

		private Word SearchFirst(TrieDictionaryNode currentNode, int index, Word pattern, bool consumed)
		{
			// Returns the first word node reached once the whole pattern is used up, as Search
			// collects them.
			if (pattern.Length <= index && currentNode.Word != null)
			{
				return currentNode.Word;
			}

			if (pattern.Length > index)
			{
				var currentLetter = pattern[index];

				foreach (var node in currentNode.children)
				{
					bool advancedOnly;

					if (Alphabet.IsCharacterMatch(node.Letter, currentLetter, out advancedOnly))
					{
						var result = SearchFirst(node, index + 1, pattern, false);
						if (result != null)
						{
							return result;
						}

						if (!advancedOnly)
						{
							result = SearchFirst(node, index, pattern, true);
							if (result != null)
							{
								return result;
							}
						}
					}
				}

				if (!consumed && Alphabet.IsZeroWidthMatch(currentLetter))
				{
					var result = SearchFirst(currentNode, index + 1, pattern, false);
					if (result != null)
					{
						return result;
					}
				}
			}

			return null;
		}

		#region FindSubWord

		private void SearchSubsetAnagram(List<Word> results, TrieDictionaryNode currentNode, IList<string> letters)
		{
			// Every word reached on the path counts, so all words using any subset of the letters
			// are collected, not only words that use them all.
			if (currentNode.Word != null)
			{
				results.Add(currentNode.Word);
			}

			// We check to make sure we don't traverse on past where we can, which is the case
			// when all the letters are exhausted.

			if (letters.Count > 0)
			{
				// We have to keep track of the last letter we searched for. Note that here we do rely on the order preserved
				// in letters, but since it's internal, that's okay.
				string lastLetter = null;

				for (var currentLetterIndex = 0; currentLetterIndex < letters.Count; currentLetterIndex++)
				{
					string letter = letters[currentLetterIndex];

					// With sorted letters this skip stops identical subtrees being searched twice,
					// so "aab" gives no duplicate results.
					if (letter == lastLetter)
					{
						continue;
					}

					lastLetter = letter;

					// We find a child that matches the current letter.
					var currentChild = FindChild(currentNode, letter);

					// Going down to the next branch, we remove the current letter, so we don't try to use it again.
					if (currentChild != null)
					{
						// Removing and reinserting at the same index keeps the list sorted and
						// unchanged for the caller after each branch.
						letters.RemoveAt(currentLetterIndex);

						SearchSubsetAnagram(results, currentChild, letters);

						letters.Insert(currentLetterIndex, letter);
					}
				}
			}
		}

		private Word SearchSubsetAnagramFirst(TrieDictionaryNode currentNode, IList<string> letters)
		{
			if (currentNode.Word != null)
			{
				return currentNode.Word;
			}

			// We check to make sure we don't traverse on past where we can, which is the case
			// when all the letters are exhausted.

			if (letters.Count > 0)
			{
				// We have to keep track of the last letter we searched for. Note that here we do rely on the order preserved
				// in letters, but since it's internal, that's okay.
				string lastLetter = null;

				for (var currentLetterIndex = 0; currentLetterIndex < letters.Count; currentLetterIndex++)
				{
					string letter = letters[currentLetterIndex];

					if (letter == lastLetter)
					{
						continue;
					}

					lastLetter = letter;

					// We find a child that matches the current letter.
					var currentChild = FindChild(currentNode, letter);
					if (currentChild != null)
					{
						// Going down to the next branch, we remove the current letter, so we don't try to use it again.
						letters.RemoveAt(currentLetterIndex);

						// On success the removed letter is not put back; the caller's list is left
						// changed and is then discarded.
						var result = SearchSubsetAnagramFirst(currentChild, letters);

						if (result != null)
						{
							return result;
						}

						letters.Insert(currentLetterIndex, letter);
					}
				}
			}

			return null;
		}

		#endregion

		#region Anagram

		private void SearchAnagram(List<Word> results, TrieDictionaryNode currentNode, IList<string> letters)
		{
			// We check to make sure we don't traverse on past where we can, which is the case
			// when all the letters are exhausted.
			if (letters.Count == 0)
			{
				// Only a word that uses every letter counts as an anagram.
				if (currentNode.Word != null)
				{
					results.Add(currentNode.Word);
				}
			}
			else
			{
				// We have to keep track of the last letter we searched for. Note that here we do rely on the order preserved
				// in letters, but since it's internal, that's okay.
				string lastLetter = null;

				for (var currentLetterIndex = 0; currentLetterIndex < letters.Count; currentLetterIndex++)
				{
					string letter = letters[currentLetterIndex];

					if (letter == lastLetter)
					{
						continue;
					}

					lastLetter = letter;

					// We find a child that matches the current letter.
					var currentChild = FindChild(currentNode, letter);
					if (currentChild != null)
					{
						// Going down to the next branch, we remove the current letter, so we don't try to use it again.
						letters.RemoveAt(currentLetterIndex);

						SearchAnagram(results, currentChild, letters);

						letters.Insert(currentLetterIndex, letter);
					}
				}
			}
		}

		private Word SearchAnagramFirst(TrieDictionaryNode currentNode, IList<string> letters)
		{
			// We check to make sure we don't traverse on past where we can, which is the case
			// when all the letters are exhausted.
			if (letters.Count == 0)
			{
				if (currentNode.Word != null)
				{
					return currentNode.Word;
				}
			}
			else
			{
				// We have to keep track of the last letter we searched for. Note that here we do rely on the order preserved
				// in letters, but since it's internal, that's okay.
				string lastLetter = null;

				for (var currentLetterIndex = 0; currentLetterIndex < letters.Count; currentLetterIndex++)
				{
					string letter = letters[currentLetterIndex];

					if (letter == lastLetter)
					{
						continue;
					}

					lastLetter = letter;

					// We find a child that matches the current letter.
					var currentChild = FindChild(currentNode, letter);
					if (currentChild != null)
					{
						// Going down to the next branch, we remove the current letter, so we don't try to use it again.
						letters.RemoveAt(currentLetterIndex);

						var result = SearchAnagramFirst(currentChild, letters);
						if (result != null)
						{
							return result;
						}

						letters.Insert(currentLetterIndex, letter);
					}
				}
			}

			return null;
		}

		#endregion

		#region Phrase anagram

		private void SearchAnagramPhrases(
			List<List<Word>> results,
			TrieDictionaryNode currentNode,
			IList<string> letters,
			List<Word> currentWords)
		{
			// We check to make sure we don't traverse on past where we can, which is the case
			// when all the letters are exhausted.
			if (letters.Count == 0)
			{
				if (currentNode.Word != null)
				{
					// Each result is a new list so later branches that build on currentWords
					// cannot change stored results.
					var newList = new List<Word>(currentWords);
					newList.Add(currentNode.Word);
					results.Add(newList);
				}
			}
			else
			{
				// We have to keep track of the last letter we searched for. Note that here we do rely on the order preserved
				// in letters, but since it's internal, that's okay.
				string lastLetter = null;

				for (var currentLetterIndex = 0; currentLetterIndex < letters.Count; currentLetterIndex++)
				{
					string letter = letters[currentLetterIndex];

					if (letter == lastLetter)
					{
						continue;
					}

					lastLetter = letter;

					// We find a child that matches the current letter.
					var currentChild = FindChild(currentNode, letter);
					if (currentChild != null)
					{
						// Going down to the next branch, we remove the current letter, so we don't try to use it again.
						letters.RemoveAt(currentLetterIndex);

						// This is the part that's different from normal anagrams. Now we have two options:
						// (1) Put the letter back and not take this branch. This is what we do all the time.
						// (2) Keep the letter, and look for a new word all over, starting with the letters that were
						// skipped, and any other letters.
						// We have to check options 1 and 2 independently.

						SearchAnagramPhrases(results, currentChild, letters, currentWords);

						// When the letters so far form a word, a fresh search starts from the root
						// on the rest; "dogcat" can yield "dog" and "cat".
						if (currentChild.Word != null)
						{
							var newList = new List<Word>(currentWords);
							newList.Add(currentChild.Word);
							SearchAnagramPhrases(results, rootNode, letters, newList);
						}

						letters.Insert(currentLetterIndex, letter);
					}
				}
			}
		}

		private Word SearchAnagramPhrasesFirst(
			TrieDictionaryNode currentNode,
			IList<string> letters,
			Word currentWords)
		{
			// We check to make sure we don't traverse on past where we can, which is the case
			// when all the letters are exhausted.
			if (letters.Count == 0)
			{
				if (currentNode.Word != null)
				{
					// Phrase words are joined into one Word, with a single-letter " " Word placed
					// between them below.
					return currentWords + currentNode.Word;
				}
			}
			else
			{
				// We have to keep track of the last letter we searched for. Note that here we do rely on the order preserved
				// in letters, but since it's internal, that's okay.
				string lastLetter = null;

				for (var currentLetterIndex = 0; currentLetterIndex < letters.Count; currentLetterIndex++)
				{
					string letter = letters[currentLetterIndex];

					if (letter == lastLetter)
					{
						continue;
					}

					lastLetter = letter;

					// We find a child that matches the current letter.
					var currentChild = FindChild(currentNode, letter);
					if (currentChild != null)
					{
						// Going down to the next branch, we remove the current letter, so we don't try to use it again.
						letters.RemoveAt(currentLetterIndex);

						// This is the part that's different from normal anagrams. Now we have two options:
						// (1) Put the letter back and not take this branch. This is what we do all the time.
						// (2) Keep the letter, and look for a new word all over, starting with the letter at hand and the
						// current word back at the root.
						// We have to check options 1 and 2 independently.

						var result = SearchAnagramPhrasesFirst(
							currentChild,
							letters,
							currentWords);

						if (result != null)
						{
							return result;
						}

						if (currentChild.Word != null)
						{
							result = SearchAnagramPhrasesFirst(
								rootNode,
								letters,
								currentWords + currentChild.Word + new Word(" "));

							if (result != null)
							{
								return result;
							}
						}

						letters.Insert(currentLetterIndex, letter);
					}
				}
			}

			return null;
		}
		#endregion

		#endregion
	}
}
