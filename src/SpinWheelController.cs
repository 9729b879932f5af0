/*
 * Runs a prize wheel. ChoiceRandom picks a slot by weighted chance, spends one attempt and starts
 * a coroutine that turns the pointer to that slot's angle, playing a tick per slot passed. When
 * the turn ends, EndRandomChoice grants the slot's reward through PlayerPrefs, plays a sound and
 * schedules the wheel's closing through SpinWheelHandler. The spin button is disabled while
 * spinning and re-enabled afterwards only while attempts remain; spinWinId carries the chosen ID
 * from start to end.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
// ReSharper disable PossibleLossOfFraction

public class SpinWheelController : MonoBehaviour {
    /// <summary>
    /// Inspector Assigns
    /// </summary>
    /// 
    public static SpinWheelController spinWheel;
    /// <summary>
    /// Each ChoiceRandom call sorts this array in place, highest probability first, so its order
    /// changes.
    /// </summary>
    public SpinWheelItem[] numberOfItems;
    public RectTransform pointer;
    public AudioSource spinSound;
    public AudioSource endOfSpinSound;
    public AudioSource betterLuckSound;
    public AudioSource otherSound;
	public GameObject spinButton;
    private int spinWinId;

    private SpinWheelHandler _spinWheelHandler;

    /// <summary>
    /// Spins left; SpinWheelHandler overwrites it right after instantiation, and ADDOportunity adds
    /// to it.
    /// </summary>
    public int numberAttempts = 1;

    void Awake()
    {
        spinWheel = this;
    }

    void Start()
    {
        _spinWheelHandler = FindObjectOfType(typeof(SpinWheelHandler)) as SpinWheelHandler;
        UpdateText();
    }

    void UpdateText()
    {
    }

    public void ADDOportunity(int count)
    {
            numberAttempts += count;

            UpdateText();

    }
    public void ChoiceRandom()
    {
        // The picked index refers to the array after ProbabilityController has sorted it, so
        // numberOfItems[i] is read only after that call.
        if (numberAttempts > 0)
        {
            //create random item number based on probability
            int i = ProbabilityController.ChoiceRandom(numberOfItems);

            //Save id of item win
            spinWinId = numberOfItems[i].ID;

            // The rotation below always ends at the item's Angle: the turn is (360 - z) + Angle +
            // 3600 degrees, e.g. z = 90 and Angle = 45 turn 3915 degrees and stop at 45.
            Debug.Log("Item Win ID: " + numberOfItems[i].ID);


            //start rotate
            StartCoroutine(RotateToAngle(new Vector3(0, 0, 1),
                                         pointer.rotation.eulerAngles.z,
                                         pointer.rotation.eulerAngles.z + (360 - pointer.rotation.eulerAngles.z) + numberOfItems[i].Angle + (360 * 10),
                                         10f,
                                         EndRandomChoice));
            numberAttempts--;
            spinButton.GetComponent<Button>().interactable = false;
            UpdateText();
        }
    }

    /// <summary>
    /// Cases 3 and 5 store an ad-free expiry as DateTime ticks one day (86400 s) or two days
    /// (172800 s) from now; coin and power cases replace any stored value rather than add to it.
    /// IDs outside 1 to 8 only update the button.
    /// </summary>
    public void EndRandomChoice()
    {
        switch (spinWinId)
        {
            case 1:
                StartCoroutine(waitAndClose());
                betterLuckSound.Play();
break;

            case 2:

				UnityEngine.PlayerPrefs.SetInt("SpinWheelGiftCoins", 1000);
				StartCoroutine(waitAndClose());
                endOfSpinSound.Play();
break;

            case 3:
				UnityEngine.PlayerPrefs.SetString("SpinWheelAdFreeHours", DateTime.Now.AddSeconds (86400).Ticks.ToString ());
                StartCoroutine(waitAndClose());
                otherSound.Play();
break;

            case 4:

				UnityEngine.PlayerPrefs.SetInt("SpinWheelGiftPowers", 30);
                StartCoroutine(waitAndClose());
                endOfSpinSound.Play();
break;

            case 5:
				UnityEngine.PlayerPrefs.SetString("SpinWheelAdFreeHours", DateTime.Now.AddSeconds (172800).Ticks.ToString ());
                StartCoroutine(waitAndClose());
                otherSound.Play();
break;

            // 100000 coins
            case 6:
				UnityEngine.PlayerPrefs.SetInt("SpinWheelGiftCoins", 100000);
                StartCoroutine(waitAndClose());
                endOfSpinSound.Play();
break;

            case 7:

				UnityEngine.PlayerPrefs.SetInt("SpinWheelGiftPowers", 3);
                StartCoroutine(waitAndClose());
                endOfSpinSound.Play();
break;

            //coins Gift
            case 8:

				UnityEngine.PlayerPrefs.SetInt("SpinWheelGiftCoins", 10000);
                StartCoroutine(waitAndClose());
                endOfSpinSound.Play();
break;


        }

		if (numberAttempts <= 0) {
			spinButton.GetComponent<Button> ().interactable = false;
		} else {
			spinButton.GetComponent<Button> ().interactable = true;
		}

    }

    private IEnumerator waitAndClose(Action<int, string> endFired = null, int arg0 = 0, string arg1 = "")
    {
        yield return new WaitForSeconds(1f);
        _spinWheelHandler.CloseSpinWheel();
        if (endFired != null) endFired(arg0, arg1);
    }


    /// <summary>
    /// Each frame's step is (remaining + speed) * deltaTime, so the wheel slows near the target:
    /// with 3600 left, speed 10 and 0.02 s it turns 72.2 degrees. The tick spacing 360 / Length is
    /// integer division, e.g. 7 items give 51. A step that would pass the target is cut to land
    /// exactly on it, and endFired runs in that same frame.
    /// </summary>
    private IEnumerator RotateToAngle(Vector3 rotateAxis, float currentAngle, float targetAngleValue, float speed = 10f, Action endFired = null)
    {
        const float easingValue = 1;

        //Calculate angle of one item. This need for future calculate item's angle for play item sound.
        float itemSoundAngle = currentAngle + (360 / numberOfItems.Length);

        //rotate
        while (true)
        {

            //calculate step of rotate
            float step = ((targetAngleValue - currentAngle) / easingValue + speed) * Time.deltaTime;

            //stop rotate to finish
            if (currentAngle + step > targetAngleValue)
            {
                step = (targetAngleValue - currentAngle) / easingValue;
                pointer.Rotate(rotateAxis, step);
                if (endFired != null) endFired();
                break;
            }

            currentAngle += step;

            //play sound
            if (currentAngle >= itemSoundAngle)
            {
                spinSound.Play();
                itemSoundAngle = currentAngle + (360 / numberOfItems.Length);
            }

            pointer.Rotate(rotateAxis, step);
            yield return null;
        }
    }



}
