using System.Collections.Generic;

namespace Gamelogic.Words
{
	/// <summary>
	/// A collection of words that can be enumerated.
	/// </summary>
	public interface IWordDictionary : IEnumerable<Word>
	{
	}
}
