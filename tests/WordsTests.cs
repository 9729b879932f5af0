/*
 * Tests the words library against a nine-word TrieDictionary built on a test alphabet of single
 * lower-case letters, and checks letter generators driven by fixed weights. Alphabet supplies the
 * letters, the word splitting, an ordinal letter order and the pattern rules that dictionary
 * searches call back into. FixedRandom makes GetRandomWord repeatable by returning an index the
 * test chooses. Sorted turns found words into an ordered string array, so results compare equal
 * whatever order the trie yields them in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gamelogic.Extensions;
using Gamelogic.Words;
using Gamelogic.Words.Dictionaries;
using Xunit;

/// <summary>
/// Job 27: the words library (Word, TrieDictionary, LetterGenerator).
/// </summary>
public class WordsTests {
    /// <summary>
    /// Lower-case a to z; in patterns '?' is any one letter and '*' any run of letters, none too.
    /// The library's caller hands an alphabet in; this is the tests'.
    /// </summary>
    class Alphabet : IWordAlphabet {
        /// <summary>
        /// Builds the 26 one-letter strings from the character codes of 'a' through 'z'.
        /// </summary>
        public IList<string> Letters { get; } = Enumerable.Range('a', 26).Select(c => ((char)c).ToString()).ToList();

        public Word CreateWord(string word) {
            // Each character becomes its own one-letter string.
            return new Word(word.Select(c => c.ToString()));
        }

        public Word CreateWord(string word, bool ignoreCase, bool ignoreWhiteSpace) {
            return new Word(SplitChars(CreateWord(word), ignoreCase, ignoreWhiteSpace));
        }

        public IEnumerable<string> SplitChars(Word word, bool ignoreCase, bool ignoreWhiteSpace) {
            // Blank letters are dropped only when ignoreWhiteSpace is set, and letters are
            // lower-cased only when ignoreCase is set. For example, "A b" with both flags set
            // gives "a" and "b".
            return word.Where(l => !ignoreWhiteSpace || l.Trim().Length > 0).Select(l => ignoreCase ? l.ToLower() : l);
        }

        public int LetterCompare(string letter0, string letter1) {
            // Ordinal comparison orders letters by code, so "B" sorts before "a".
            return string.CompareOrdinal(letter0, letter1);
        }

        public bool IsCharacterMatch(string letter, string patternLetter, out bool advanceOnly) {
            // advanceOnly is true for every pattern letter except '*'. Both '?' and '*' accept any
            // letter, and any other pattern letter must be equal.
            advanceOnly = patternLetter != "*";
            return patternLetter == "?" || patternLetter == "*" || patternLetter == letter;
        }

        public bool IsZeroWidthMatch(string patternLetter) {
            // Only '*' may match no letters at all. That is how "c*" finds both "cat" and "cats".
            return patternLetter == "*";
        }
    }

    class FixedRandom : IRandom {
        public int Value;

        public int Next(int maxValue) {
            // maxValue is ignored, so the caller must keep Value below it.
            return Value;
        }
    }

    /// <summary>
    /// Nine distinct words: the anagram pairs cat/act and dog/god, and the short words at, do and
    /// go.
    /// </summary>
    static readonly string[] words = { "cat", "act", "cats", "at", "dog", "god", "do", "go", "zebra" };

    static TrieDictionary Dictionary() {
        var dictionary = new TrieDictionary(new Alphabet());
        foreach (var word in words) {
            dictionary.AddWord(word);
        }
        return dictionary;
    }

    static string[] Sorted(IEnumerable<Word> found) {
        return found.Select(w => (string)w).OrderBy(w => w).ToArray();
    }

    [Fact]
    public void DictionaryLooksUpSearchesAndFindsAnagrams() {
        var dictionary = Dictionary();

        Assert.Equal("cat", (string)dictionary.Lookup("cat"));
        // A prefix of a word is not itself a word.
        Assert.Null(dictionary.Lookup("ca"));
        Assert.True(dictionary.WordWithPrefixExists("ze"));
        Assert.False(dictionary.WordWithPrefixExists("x"));
        Assert.Equal(new[] { "cat" }, Sorted(dictionary.Search("c?t")));
        Assert.Equal(new[] { "cat", "cats" }, Sorted(dictionary.Search("c*")));
        Assert.Equal("cats", (string)dictionary.SearchFirst("ca?s"));
        // The letters are upper-case, yet the anagrams come back as the lower-case act and cat.
        Assert.Equal(new[] { "act", "cat" }, Sorted(dictionary.FindAnagrams("TAC")));
        Assert.Contains(dictionary.FindPhraseAnagrams("dogcat"), phrase => phrase.Select(w => (string)w).SequenceEqual(new[] { "dog", "cat" }));
        // "at" counts because it uses only some of the letters t, a and c.
        Assert.Equal(new[] { "act", "at", "cat" }, Sorted(dictionary.FindAnagramsOfSubset("tac")));
        // Unlike the subset anagrams, act is not found here.
        Assert.Equal(new[] { "at", "cat", "cats" }, Sorted(dictionary.FindSubWords("cats")));
        Assert.Equal(words.OrderBy(w => w), Sorted(dictionary.GetAllWords()));
        Assert.Equal(words.OrderBy(w => w), Sorted(dictionary.Where(w => dictionary.GetAllWords().Count == words.Length)));
    }

    [Fact]
    public void RandomWordReachesEveryWordOnceAndDuplicatesAreNotCounted() {
        var dictionary = Dictionary();
        // Adding "cat" a second time must leave the count at nine.
        dictionary.AddWord("cat");
        var random = new FixedRandom();

        // Indices 0 to Count-1 are each used once, so every word is picked exactly once.
        var picked = Enumerable.Range(0, dictionary.Count).Select(i => {
            random.Value = i;
            return (string)dictionary.GetRandomWord(random);
        });

        Assert.Equal(words.Length, dictionary.Count);
        Assert.Equal(words.OrderBy(w => w), picked.OrderBy(w => w));
    }

    [Fact]
    public void LetterGeneratorsFollowTheirWeights() {
        var alphabet = new Alphabet();
        // Only index 4, which is 'e', has any weight.
        var onlyE = Enumerable.Range(0, 26).Select(i => i == 4 ? 1f : 0f);
        var markov = new float[26, 26];
        // 'a' leads only to 'b', and every other letter leads only to 'a'.
        markov[0, 1] = 1;
        for (int i = 1; i < 26; i++) {
            markov[i, 0] = 1;
        }

        var frequency = LetterGenerator.Frequency(alphabet, onlyE, 7);
        var chain = LetterGenerator.MarkovFrequency(alphabet, markov, 7);
        var fromWords = LetterGenerator.UniformRandom(new[] { new Word(new[] { "x", "y" }) }, 7);
        // Six letters are enough: if the first letter is not 'a', the second one is, and the next
        // four alternate a, b, a, b.
        var chained = Enumerable.Range(0, 6).Select(i => chain.Next()).SkipWhile(l => l != "a").Take(4);

        Assert.All(Enumerable.Range(0, 20), i => Assert.Equal("e", frequency.Next()));
        Assert.Equal(new[] { "a", "b", "a", "b" }, chained);
        Assert.All(Enumerable.Range(0, 20), i => Assert.Contains(fromWords.Next(), new[] { "x", "y" }));
        // A single weight for a 26-letter alphabet is rejected.
        Assert.Throws<InvalidOperationException>(() => LetterGenerator.Frequency(alphabet, new[] { 1f }));
    }
}
