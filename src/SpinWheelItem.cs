/*
 * Inspector-editable wheel slot holding a name, a 0 to 100 percent weight, a reward ID and a stop
 * angle; it compares by probability so slots can be sorted.
 */
using System;
using UnityEngine;

[System.Serializable]
public class SpinWheelItem : System.IComparable
{
    public string Name;
    
    [Range(0, 100)]
    public float ProbabilityPercent;

    public int ID;
    public float Angle;

    /// <summary>
    /// Return probability as value between 0 and 1
    /// </summary>
    /// <returns></returns>
    public float Percent { get { return ProbabilityPercent / 100f; } }

 

    public int CompareTo(System.Object obj)
    {
        // Orders ascending by Percent; ProbabilityController negates it to sort highest first.
        return this.Percent.CompareTo(((SpinWheelItem)obj).Percent);
    }
}
