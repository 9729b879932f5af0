using System.Collections.Generic;
using System.Linq;
using Gamelogic.Extensions.Algorithms;
using Gamelogic.Extensions.Internal;

namespace Gamelogic.Words
{
	/// <summary>
	/// This class contains IGenerators of single letters in the radical alphabet, based on various generation
	/// methods. Although it is possible to get arbitrary single letters based on uniform distribution, typical
	/// applications apply some scheme on a set of words to measure the letter distribution, e.g. uniform random over
	/// a list of words.
	/// </summary>
	public static class LetterGenerator
	{
		#region Statistical 

		/// <summary>
		/// Constructs a generator that picks letters from the given alphabet with the given frequencies. 
		/// </summary>
		/// <param name="alphabet">An alphabet of letters, e.g. DictionaryDefinition.Alphabet.</param>
		/// <param name="frequencies">An enumeration of frequencies. This list must have exactly as
		/// many entries as the alphabet has letters.</param>
		/// <returns>A generator producing letters with frequencies equailing to weights.</returns>
		/// <exception cref="System.InvalidOperationException">
		/// The number of entries in weights does not match the numbers of letters in alphabet.
		/// </exception>
		public static IGenerator<string> Frequency(IWordAlphabet alphabet, IEnumerable<float> frequencies)
		{
			// Counting frequencies may enumerate it once here and again in the selector, so a
			// one-shot sequence is read twice.
			if (alphabet.Letters.Count != frequencies.Count())
			{
				throw new System.InvalidOperationException("Alphabet and letter frequencies lengths must be identical");
			}

			var selector = Generator.FrequencyRandomInt(frequencies);

			// Index i from the selector picks Letters[i], so weight i belongs to the i-th alphabet
			// letter.
			return Generate(alphabet.Letters, selector);
		}

		/// <summary>
		/// Constructs a generator that picks letters from the given alphabet with the given frequencies, using
		/// the given seed for the source of randomness. 
		/// </summary>
		/// <param name="alphabet">An alphabet of letters, e.g. DictionaryDefinition.Alphabet.</param>
		/// <param name="frequencies">An enumeration of frequencies. This list must have exactly as
		/// many entries as the alphabet has letters.</param>
		/// <param name="seed">The seed for the pseudo random number generator used.</param>
		/// <returns>A generator producing letters with frequencies equailing to weights, using the given seed..</returns>
		/// <exception cref="System.InvalidOperationException">
		/// The number of entries in weights does not match the numbers of letters in alphabet.
		/// </exception>
		public static IGenerator<string> Frequency(IWordAlphabet alphabet, IEnumerable<float> frequencies, int seed)
		{
			if (alphabet.Letters.Count != frequencies.Count())
			{
				throw new System.InvalidOperationException("Alphabet and letter frequencies lengths must be identical");
			}

			var selector = Generator.FrequencyRandomInt(frequencies, seed);

			return Generate(alphabet.Letters, selector);
		}

		public static IGenerator<string> UniformRandom(IWordAlphabet alphabet)
		{
			var selector = Generator.UniformRandomInt(alphabet.Letters.Count);

			return Generator.Choose(alphabet.Letters, selector);
		}

		public static IGenerator<string> UniformRandom(IWordAlphabet alphabet, int seed)
		{
			var selector = Generator.UniformRandomInt(alphabet.Letters.Count, seed);

			return Generator.Choose(alphabet.Letters, selector);
		}

		/// <summary>
		/// Constructs a generator that picks letters from the given alphabet with the given Markov process, where
		/// the transition matrix is given as frequencies. 
		/// </summary>
		/// <param name="alphabet">An alphabet of letters, e.g. DictionaryDefinition.Alphabet.</param>
		/// <param name="frequencies">Markov transition matrix, expressed as an arry of frequencies.</param>
		/// <returns>A generator producing letters with frequencies equailing to weights.</returns>
		/// <exception cref="System.InvalidOperationException">
		/// The transition matrix is not N x N where N is the number of letters in the alphabet.
		/// </exception>
		public static IGenerator<string> MarkovFrequency(IWordAlphabet alphabet, float[,] frequencies)
		{
			// Only the row count is checked; the column count is assumed to match.
			if (alphabet.Letters.Count != frequencies.GetLength(0))
			{
				throw new System.InvalidOperationException("Alphabet and letter frequencies lengths must be identical");
			}

			var selector = Generator.MarkovRandomInt(frequencies);

			return Generate(alphabet.Letters, selector);
		}


		/// <summary>
		/// Constructs a generator that picks letters from the given alphabet with the given Markov process, where
		/// the transition matrix is given as frequencies. 
		/// </summary>
		/// <param name="alphabet">An alphabet of letters, e.g. DictionaryDefinition.Alphabet.</param>
		/// <param name="frequencies">Markov transition matrix, expressed as an arry of frequencies.</param>
		/// <param name="seed">The seed for the pseudo random number generator used.</param>
		/// <returns>A generator producing letters with frequencies equailing to weights.</returns>
		/// <exception cref="System.InvalidOperationException">
		/// The transition matrix is not N x N where N is the number of letters in the alphabet.
		/// </exception>
		public static IGenerator<string> MarkovFrequency(IWordAlphabet alphabet, float[,] frequencies, int seed)
		{
			if (alphabet.Letters.Count != frequencies.GetLength(0))
			{
				throw new System.InvalidOperationException("Alphabet and letter frequencies lengths must be identical");
			}

			var selector = Generator.MarkovRandomInt(frequencies, seed);

			return Generate(alphabet.Letters, selector);
		}

		#endregion

		#region Sources

		#region Uniform distribution
		/// <summary>
		/// Constructs a generator that picks letters from the given letters, using the given selector. 
		/// </summary>
		/// <param name="letters">An enumeration of letters.</param>
		/// <param name="selector">A generator of indices into letters.</param>
		/// <returns>A generator of letters with the given selector.</returns>
		public static IGenerator<string> Generate(IEnumerable<string> letters, IGenerator<int> selector)
		{
			return Generator.Choose(letters.ToList(), selector);
		}

		public static IGenerator<string> Generate(IWordAlphabet letters, IGenerator<int> selector)
		{
			return Generator.Choose(letters.Letters, selector);
		}

		/// <summary>
		/// Constructs a generator that picks letters in the given words, uniformly distributed.
		/// </summary>
		/// <param name="words">An enumeration of list of words, typically a dictionary.</param>
		/// <returns></returns>
		public static IGenerator<string> UniformRandom(IEnumerable<Word> words)
		{
			// Every letter occurrence is one entry, so letters are drawn in proportion to how
			// often they occur; if "e" is 3 of 10 letters it comes up about 30% of the time.
			var letters = words.SelectMany(w => w).ToList();
			// An empty word list gives a count of 0.
			var selector = Generator.UniformRandomInt(letters.Count);

			return Generate(letters, selector);
		}

		public static IGenerator<string> UniformRandom(IEnumerable<Word> words, int seed)
		{
			var letters = words.SelectMany(w => w).ToList();
			var selector = Generator.UniformRandomInt(letters.Count, seed);

			return Generate(letters, selector);
		}

		#endregion

		#endregion

	}
}
