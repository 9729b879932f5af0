/*
 * A Toggle that turns off the built-in transition and instead shows onState or offState to match
 * isOn, both at start and on every value change.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class ToggleExtended : Toggle
{
    public GameObject onState;
    public GameObject offState;

    protected override void Start()
    {
        transition = Transition.None;
        State = isOn;
        onValueChanged.AddListener((bool value) =>
        {
            State = value;
        });
    }

    /// <summary>
    /// The setter ignores the assigned value and reads isOn, which already holds the new value when
    /// onValueChanged fires; nothing changes unless both state objects are set.
    /// </summary>
    bool State
    {
        get
        {
            return this.isOn;
        }
        set
        {
            if (onState != null && offState != null)
            {
                onState.SetActive(isOn);
                offState.SetActive(!isOn);
            }
        }
    }
}
