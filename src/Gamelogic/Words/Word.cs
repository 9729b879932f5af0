using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Gamelogic.Extensions;
using Gamelogic.Extensions.Internal;

namespace Gamelogic.Words
{
	/// <summary>
	/// This class represents a word from some IWordAlphabet. A word is mainly just a list of strings, where each
	/// element is part of the Unicode repertoire specified by the Unicode Standard Version 6.3 (see http://www.unicode.org/versions/Unicode6.3.0/)
	/// and each letter is a finite string of a fixed length. An IWordAlphabet creates words from the composition 
	/// of letters in the alphabet.
	/// 
	/// Even though words tend to use single codepoints, the general idea is to support multiple codepoints, even
	/// formed from pronounceable units, and digraphs. In this case, one or more codepoints would be used to
	/// form one letter in the alphabet.
	/// </summary>
	[Version(1, 1)]
	[Immutable]
	public sealed class Word : ICloneable, IEquatable<Word>, IEnumerable<string>
	{
		#region Static Readonly Field

		/// <summary>
		/// A cached empty word instance.
		/// </summary>
		public static readonly Word Empty = new Word();

		#endregion

		#region Fields

		/// <summary>
		/// Never changed after construction, which Clone and the shared Empty instance depend on.
		/// </summary>
		private readonly string[] letters;

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the Word class that contains no letters.
		/// </summary>
		public Word()
		{
			letters = new string[0];
		}

		/// <summary>
		/// Initializes a new instance of the Word class that contains the single provided string.
		/// </summary>
		/// <param name="singleLetter">The letter to be contained in this word.</param>
		public Word(string singleLetter)
			: this(new[] {singleLetter}) { }

		/// <summary>
		/// ToArray takes a private snapshot, so later changes to the source sequence do not affect
		/// the word.
		/// </summary>
		public Word(IEnumerable<string> chars)
		{
			letters = chars.ToArray();
		}

		#endregion

		#region Properties

		/// <summary>
		/// Returns the string at the given zero-based index.
		/// Implemented for performance.
		/// </summary>
		/// <param name="index">The index of a printable code point in this instance.</param>
		/// <returns>The Unicode character at position index in this instance.</returns>
		/// <exception cref="System.IndexOutOfRangeException">
		/// index is is greater than or equal to the length of this instance.
		/// - or -
		/// index is less than 0.
		/// </exception>
		public string this[int index]
		{
			get { return letters[index]; }
		}

		/// <summary>
		/// The length of the array of strings containing the string that this instance represents.
		/// Implemented for performance.
		/// </summary>
		public int Length
		{
			get { return letters.Length; }
		}

		#endregion

		#region Implementation of IEnumerable


		/// <inheritdoc />
		public IEnumerator<string> GetEnumerator()
		{
			return ((IEnumerable<string>) letters).GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		#endregion

		#region Operators

		/// <summary>
		/// Concatenates two words and returns the result.
		/// </summary>
		public static Word operator +(Word word0, Word word1)
		{
			var newLetters = new string[word0.Length + word1.Length];

			for (var i = 0; i < word0.Length; i++)
			{
				newLetters[i] = word0[i];
			}

			for (var i = 0; i < word1.Length; i++)
			{
				newLetters[i + word0.Length] = word1[i];
			}

			return new Word(newLetters);
		}

		/// <summary>
		/// Determines whether two specified Words objects have the same value.
		/// </summary>
		public static bool operator ==(Word word0, Word word1)
		{
			return Equals(word0, word1);
		}

		/// <summary>
		/// Determines whether two specified Words objects do not have the same value.
		/// </summary>
		public static bool operator !=(Word word0, Word word1)
		{
			return !Equals(word0, word1);
		}

		/// <summary>
		/// Converts this word implicitly into a string by concatenating all the strings in the word.
		/// </summary>
		public static implicit operator string(Word word)
		{
			return word.ToString();
		}

		#endregion

		#region Static Methods

		/// <summary>
		/// Determines whether a Word object is either null, or of length 0.
		/// </summary>
		/// <param name="word">The word to be tested.</param>
		public static bool IsNullOrEmpty(Word word)
		{
			return word == null || word.Length == 0;
		}

		/// <summary>
		/// Creates a copy of a new string. The wrd instance is constructed using the default copy constructor. Note that this method
		/// does not copy the world to a different alphabet. It is thus useful for storing words by value, rather than reference.
		/// </summary>
		public static string Copy(string word)
		{
			return (string) new Word(word);
		}

		/// <summary>
		/// Concatenates the specified instances of Word.
		/// </summary>
		/// <param name="word0"></param>
		/// <param name="word1"></param>
		/// <returns></returns>
		public static string Concat(Word word0, Word word1)
		{
			return word0 + word1;
		}

		/// <summary>
		/// Concatenates the specified instances of Word.
		/// </summary>
		/// <param name="word0"></param>
		/// <param name="word1"></param>
		/// <param name="word2"></param>
		/// <returns></returns>
		public static string Concat(Word word0, Word word1, Word word2)
		{
			return word0 + word1 + word2;
		}

		/// <summary>
		/// Concatenates the specified instances of Word.
		/// </summary>
		/// <param name="word0"></param>
		/// <param name="word1"></param>
		/// <param name="word2"></param>
		/// <param name="word3"></param>
		/// <returns></returns>
		public static string Concat(Word word0, Word word1, Word word2, Word word3)
		{
			return word0 + word1 + word2 + word3;
		}

		/// <summary>
		/// Concatenates the words in the specified array of Word values.
		/// </summary>
		/// <param name="values">An list of same type strings.</param>
		/// <returns></returns>
		public static string Concat(Word[] values)
		{
			if (values.Length == 0)
			{
				return Empty;
			}

			if (values.Length == 1)
			{
				return values[0];
			}

			Word newWord = values[0];

			for (var i = 1; i < values.Length; i++)
			{
				newWord += values[i];
			}

			return newWord;
		}

		#endregion
		#region Object Overrides

		/// <summary>
		/// Determines whether the specified object is equal to the current word.
		/// </summary>
		/// <param name="obj">The object to compare with the current instance.</param>
		public override bool Equals(object obj)
		{
			return Equals(obj as Word);
		}

		/// <summary>
		/// Determines whether the specified objects are equal.
		/// </summary>
		/// <param name="word">The object to compare with the current instance.</param>
		public bool Equals(Word word)
		{
			if (ReferenceEquals(word, null))
			{
				return false;
			}

			if (Length != word.Length)
			{
				return false;
			}

			for (var i = 0; i < Length; i++)
			{
				if (letters[i] != word.letters[i])
				{
					return false;
				}
			}

			return true;
		}

		public override int GetHashCode()
		{
			// Hashes the joined string, so ["a","b"] and ["ab"] share a hash even though Equals
			// treats them as different; this is allowed for hash codes.
			return ToString().GetHashCode();
		}

		/// <inheritdoc />
		public object Clone()
		{
			// since the instance of this class are immutable, we don't need to clone.
			return this;
		}

		public override string ToString()
		{
			// Aggregate throws on an empty sequence, hence the Any check; ["c","h","a"] gives
			// "cha".
			return letters.Any() ? letters.Aggregate((s, t) => s + t) : string.Empty;
		}
		#endregion

		#region Instance Methods

		/// <summary>
		/// Returns a Word with all letters in this word converted from lower to upper.
		/// </summary>
		public Word ToUpper()
		{
			return new Word(letters.Select(s => s.ToUpper()));
		}

		/// <summary>
		/// Converts the letters to lower case. 
		/// </summary>
		public Word ToLower()
		{
			return new Word(letters.Select(s => s.ToLower()));
		}

		public Word Range(int startIndex, int endIndex)
		{
			var list = new List<string>();

			for (var i = startIndex; i < endIndex; i++)
			{
				list.Add(letters[i]);
			}

			return new Word(list);
		}

		/// <summary>
		/// Retrieves a substring from this instance. The substring starts at the specified character position and continues to the end of the string.
		/// </summary>
		/// <param name="startIndex">The zero-based starting character position of a substring in this instance.</param>
		/// <returns>The substring.</returns>
		/// <exception cref="ArgumentOutOfRangeException">
		/// startIndex plus length indicates a position not withing this instance.
		/// -or-
		/// startIndex or length is less than zero.
		/// </exception>
		public Word Substring(int startIndex)
		{
			return Range(startIndex, Length);
		}

		/// <summary>
		/// Retrieves a substring from this instance. The substring starts at a specified character position and has a specified length.
		/// </summary>
		/// <param name="startIndex">The zero-based starting character position of a substring in this instance.</param>
		/// <param name="count">The number of characters in the substring.</param>
		/// <returns>The substring.</returns>
		/// <exception cref="ArgumentOutOfRangeException">
		/// startIndex plus length indicates a position not withing this instance.
		/// -or-
		/// startIndex or length is less than zero.
		/// </exception>
		public Word Substring(int startIndex, int count)
		{
			var list = new List<string>();

			for (var i = startIndex; i < startIndex + count; i++)
			{
				list.Add(letters[i]);
			}

			return new Word(list);
		}

		/// <summary>
		/// Reports the position of the specified string in this instance. The search starts at the first character position and goes towards the end of the word.
		/// </summary>
		/// <param name="letter">The Unicode string to seek.</param>
		/// <returns>The zero-based index position of letter if that string is found, or -1 if it is not found. </returns>
		/// <exception cref="ArgumentNullException">str is null.</exception>
		public int IndexOf(string letter)
		{
			letter.ThrowIfNull("letter");

			for (var i = 0; i < letters.Length; i++)
			{
				if (letter == letters[i])
				{
					return i;
				}
			}

			return -1;
		}

		/// <summary>
		/// Reports the position of the specified string in this instance. The search starts at the first character position and goes towards the end of the word.
		/// </summary>
		/// <param name="word">The word to seek.</param>
		/// <returns>The zero-based index position of word if that string is found, or -1 if it is not found. </returns>
		/// <exception cref="ArgumentNullException">str is null.</exception>
		public int IndexOf(Word word)
		{
			word.ThrowIfNull("word");

			var wordLength = word.Length;

			// Covers every start where word still fits; a 2-letter word in 5 letters tries offsets
			// 0 to 3, and an empty word matches at 0.
			for (var offset = 0; offset <= letters.Length - wordLength; offset++)
			{
				var match = true;

				for (var i = 0; i < wordLength; i++)
				{
					// The inner loop keeps running after a mismatch; only the final match flag
					// decides.
					if (word[i] != letters[offset + i])
					{
						match = false;
					}
				}

				if (match)
				{
					return offset;
				}
			}

			return -1;
		}

		/// <summary>
		/// Determines whether the beginning of this word instance matches the specified word.
		/// </summary>
		/// <param name="value">The word to test.</param>
		/// <returns>true if value matches the beginning of this word; otherwise, false.</returns>
		/// <exception cref="ArgumentNullException">value is null.</exception>
		public bool StartsWith(Word value)
		{
			value.ThrowIfNull("value");

			if (value.Length > Length)
			{
				return false;
			}

			for (var i = 0; i < value.Length; i++)
			{
				if (value[i] != letters[i])
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Determines whether the end of this word instance matches the specified word.
		/// </summary>
		/// <param name="value">The word to test.</param>
		/// <returns>true if value matches the end of this word; otherwise, false.</returns>
		/// <exception cref="ArgumentNullException">value is null.</exception>
		public bool EndsWith(Word value)
		{
			value.ThrowIfNull("value");

			if (value.Length > Length)
			{
				return false;
			}

			var startIndex = Length - value.Length;

			for (var i = 0; i < value.Length; i++)
			{
				if (value[i] != letters[startIndex + i])
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Returns a new instance in which the specified word is inserted at a specified index position.
		/// </summary>
		/// <param name="startIndex">The zero-based index position of the insertion.</param>
		/// <param name="value">The word to insert.</param>
		/// <returns>A word equivalent to this instance, but with value inserted at position startIndex.</returns>
		/// <exception cref="ArgumentOutOfRangeException">
		/// startIndex is not within the bounds of this instance.
		/// </exception>
		public Word Insert(int startIndex, Word value)
		{
			var firstPart = Range(0, startIndex);
			var secondPart = Range(startIndex, Length);

			return firstPart + value + secondPart;
		}

		/// <summary>
		/// Returns a new instance in which a specified number of characters in the current instance are deleted.
		/// </summary>
		/// <param name="startIndex"></param>
		/// <param name="count"></param>
		/// <returns></returns>
		/// <exception cref="ArgumentOutOfRangeException">
		/// startIndex or count is negative.
		/// - or -
		/// startIndex + count is greater than the length of this instance.
		/// </exception>
		public Word Remove(int startIndex, int count)
		{
			var firstPart = Substring(0, startIndex);
			var secondPart = Substring(startIndex + count);

			return firstPart + secondPart;
		}

		/// <summary>
		/// Returns a new instance in which all the characters in the current instance, beginning at a specified position and continuing through the last position, have been deleted. 
		/// </summary>
		/// <param name="startIndex"></param>
		/// <returns></returns>
		/// <exception cref="ArgumentOutOfRangeException">
		/// startIndex is less than zero or greater than the length of the current instance.
		/// </exception>
		public Word Remove(int startIndex)
		{
			return Substring(0, startIndex);
		}

		/// <summary>
		/// Returns a new instance in which all strings in the current instance equal to oldLetter are replaced with newLetter. Whole word, buy letter.
		/// </summary>
		/// <param name="oldLetter">string to replace.</param>
		/// <param name="newLetter">The string that replaces oldLetter.</param>
		/// <returns>A new instance in which all radicals matching oldLetter are replaced with newLetter,.
		/// If no strings match oldLetter, then the returned Word is an equivalent
		/// copy of the original instance.</returns>
		public Word Replace(string oldLetter, string newLetter)
		{
			var newLetters = new string[Length];

			for (var i = 0; i < Length; i++)
			{
				newLetters[i] = letters[i] == oldLetter ? newLetter : letters[i];
			}

			return new Word(newLetters);
		}

		/// <summary>
		/// Returns a new instance in which all matching sequences of letters in the current instance
		/// that match oldWord are replaced with newWord.
		/// </summary>
		/// <returns>A new instance in which all matching sequences of letters in the current instance
		/// that match oldWord are replaced with newWord.  If no such occurrances are
		/// found, then the returned Word is an equivalent copy of the original instance.</returns>
		public Word Replace(Word oldWord, Word newWord)
		{
			var index = IndexOf(oldWord);

			var result = this;

			// Without this check an empty oldWord would match at every position and the loop below
			// would never end.
			if (oldWord.Length == 0)
			{
				return result;
			}

			while (index != -1)
			{
				result = result.Substring(0, index) + newWord + result.Substring(index + oldWord.Length);

				// Searching resumes after the inserted newWord, so a newWord containing oldWord is
				// not replaced again.
				var searchStart = index + newWord.Length;

				index = result.Substring(searchStart).IndexOf(oldWord);

				if (index != -1)
				{
					// The search ran on a suffix, so its index is moved back into the full word's
					// positions.
					index += searchStart;
				}
			}

			return result;
		}
		#endregion
	}
}
