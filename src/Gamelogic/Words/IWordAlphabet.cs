using System.Collections.Generic;

namespace Gamelogic.Words
{
	/// <summary>
	/// The letters that words are made of: how text is split into letters, and how letters
	/// compare and match a search pattern. The dictionary's user hands one in.
	/// </summary>
	public interface IWordAlphabet
	{
		IList<string> Letters { get; }

		Word CreateWord(string word);

		Word CreateWord(string word, bool ignoreCase, bool ignoreWhiteSpace);

		IEnumerable<string> SplitChars(Word word, bool ignoreCase, bool ignoreWhiteSpace);

		/// <summary>
		/// Orders letters; equal letters compare as 0.
		/// </summary>
		int LetterCompare(string letter0, string letter1);

		/// <summary>
		/// Whether the pattern letter matches the letter. advanceOnly is set when the pattern
		/// letter may match this one letter only, not a run of letters.
		/// </summary>
		bool IsCharacterMatch(string letter, string patternLetter, out bool advanceOnly);

		/// <summary>
		/// Whether the pattern letter may also match no letter at all.
		/// </summary>
		bool IsZeroWidthMatch(string patternLetter);
	}
}
