/*
 * Creates the spin wheel from a prefab under this object with a given spin count, and destroys it
 * when the controller asks; only the latest instance is tracked.
 */
using UnityEngine;

public class SpinWheelHandler : MonoBehaviour
{
    public GameObject spinWheelPrefab;
    private GameObject spinWheelObj;

    
	public void OpenSpinWheel(string freespins)
    {
		// A non-numeric string throws here, before anything is instantiated.
		int numberAttempts = int.Parse (freespins);
        spinWheelObj = Instantiate(spinWheelPrefab); 
        spinWheelObj.transform.SetParent(transform, false);
		spinWheelObj.GetComponent<SpinWheelController>().numberAttempts = numberAttempts;
    }

    public void CloseSpinWheel()
    {
        Destroy(spinWheelObj);
    }
}
