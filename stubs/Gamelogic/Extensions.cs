// Stands in for Gamelogic Extensions: the helpers, attributes and generators the game calls.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Gamelogic.Extensions
{
    public static class ObjectExtensions
    {
        public static void ThrowIfNull<T>(this T value, string name) where T : class
        {
            if (value == null)
            {
                throw new ArgumentNullException(name);
            }
        }
    }

    public static class VectorExtensions
    {
        // Component-wise product.
        public static Vector2 HadamardMul(this Vector2 a, Vector2 b)
        {
            return new Vector2(a.x * b.x, a.y * b.y);
        }
    }

    // A source of random integers in [0, maxValue).
    public interface IRandom
    {
        int Next(int maxValue);
    }

    public class GLMonoBehaviour : MonoBehaviour
    {
        // The live MonoBehaviours (as FindObjectsOfType finds them) that implement T.
        public static List<T> FindObjectsOfInterface<T>()
        {
            return FindObjectsOfType(typeof(MonoBehaviour)).OfType<T>().ToList();
        }
    }
}

namespace Gamelogic.Extensions.Internal
{
    // Marks a type's version; informational only.
    [AttributeUsage(AttributeTargets.All)]
    public class VersionAttribute : Attribute
    {
        public int Major { get; private set; }
        public int Minor { get; private set; }

        public VersionAttribute(int major, int minor)
        {
            Major = major;
            Minor = minor;
        }
    }

    // Marks a type whose instances do not change; informational only.
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
    public class ImmutableAttribute : Attribute
    {
    }
}

namespace Gamelogic.Extensions.Algorithms
{
    public interface IGenerator<T>
    {
        T Next();
    }

    public static class Generator
    {
        private class FuncGenerator<T> : IGenerator<T>
        {
            private readonly Func<T> next;

            public FuncGenerator(Func<T> next)
            {
                this.next = next;
            }

            public T Next()
            {
                return next();
            }
        }

        // Integers in [0, n), uniformly distributed.
        public static IGenerator<int> UniformRandomInt(int n)
        {
            return UniformRandomInt(n, new System.Random());
        }

        public static IGenerator<int> UniformRandomInt(int n, int seed)
        {
            return UniformRandomInt(n, new System.Random(seed));
        }

        // Index i with probability frequencies[i] / (sum of frequencies).
        public static IGenerator<int> FrequencyRandomInt(IEnumerable<float> frequencies)
        {
            return FrequencyRandomInt(frequencies, new System.Random());
        }

        public static IGenerator<int> FrequencyRandomInt(IEnumerable<float> frequencies, int seed)
        {
            return FrequencyRandomInt(frequencies, new System.Random(seed));
        }

        // A Markov chain over indices: the first index is uniform, each next one is drawn with
        // the frequencies of the previous index's row.
        public static IGenerator<int> MarkovRandomInt(float[,] frequencies)
        {
            return MarkovRandomInt(frequencies, new System.Random());
        }

        public static IGenerator<int> MarkovRandomInt(float[,] frequencies, int seed)
        {
            return MarkovRandomInt(frequencies, new System.Random(seed));
        }

        public static IGenerator<T> Choose<T>(IList<T> list, IGenerator<int> indexGenerator)
        {
            return new FuncGenerator<T>(() => list[indexGenerator.Next()]);
        }

        private static IGenerator<int> UniformRandomInt(int n, System.Random random)
        {
            return new FuncGenerator<int>(() => random.Next(n));
        }

        private static IGenerator<int> FrequencyRandomInt(IEnumerable<float> frequencies, System.Random random)
        {
            var weights = frequencies.ToArray();
            return new FuncGenerator<int>(() => Pick(weights, random));
        }

        private static IGenerator<int> MarkovRandomInt(float[,] frequencies, System.Random random)
        {
            int n = frequencies.GetLength(0);
            var rows = Enumerable.Range(0, n)
                .Select(i => Enumerable.Range(0, frequencies.GetLength(1)).Select(j => frequencies[i, j]).ToArray())
                .ToArray();
            int current = -1;
            return new FuncGenerator<int>(() => current = current < 0 ? random.Next(n) : Pick(rows[current], random));
        }

        private static int Pick(float[] weights, System.Random random)
        {
            double r = random.NextDouble() * weights.Sum();
            int last = 0;
            for (int i = 0; i < weights.Length; i++)
            {
                if (weights[i] <= 0) continue;
                last = i;
                r -= weights[i];
                if (r < 0) return i;
            }

            // Rounding left r just above zero: the last index with weight.
            return last;
        }
    }
}
