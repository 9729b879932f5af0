using UnityEngine;

public class ProbabilityController
{
    /// <summary>
    /// Choice random item and return index
    /// </summary>
    /// <param name="items"></param>
    /// <returns></returns>
    public static int ChoiceRandom(SpinWheelItem[] items)
    {
        // Sorts the caller's array in place, highest chance first, so indexes returned refer to
        // the sorted order.
        System.Array.Sort(items, delegate (SpinWheelItem x, SpinWheelItem y)
        {
            return -x.CompareTo(y);
        });

        float[] probabilityArray = new float[items.Length];
        for (int i = 0; i < items.Length; i++)
        {
            probabilityArray[i] = items[i].Percent;
        }

        return GetRandom(probabilityArray);
    }

    /// <summary>
    /// Returns a random index that was chosen based on the probability array
    /// </summary>
    /// <param name="probability">should be between 0 and 1</param>
    /// <returns></returns>
    public static int GetRandom(float[] probability)
    {
        float total = 0;

        for (int i = 0; i < probability.Length; i++)
        {
            total += probability[i];
        }

        // Percents must add up to at most 1; a larger sum throws.
        if (total > 1) throw new System.Exception("Overall probability is greater than 1");

        // Scaling by total means a sum below 1 is spread over the items, e.g. 0.2 and 0.3 give 40%
        // and 60%.
        float rn = (Random.value * total);
        for (int i = 0; i < probability.Length; i++)
        {
            if (rn <= probability[i])
            {
                return i;
            }
            rn -= probability[i];
        }

        // Reached only when rounding leaves rn above every remaining weight.
        return probability.Length - 1;
    }
}
