/*
 * Shows one goal row: SetTarget hides all three status markers, writes the goal text, then shows
 * the marker that matches the status.
 */
using UnityEngine;

public class Target : MonoBehaviour
{
    public GameObject blank;
    public GameObject completed;
    public GameObject notCompleted;
    public GameObject text;

    public enum Status
    {
        Blank,
        Completed,
        NotCompleted
    }

    // Use this for initialization
    void Start()
    {

    }

    public void SetTarget(Status status, string targetText)
    {
        blank.SetActive(false);
        completed.SetActive(false);
        notCompleted.SetActive(false);

        text.GetComponent<UnityEngine.UI.Text>().text = targetText;

        if (status == Status.Blank)
        {
            // The marker was just deactivated, so the negation evaluates to true and turns it on.
            blank.SetActive(!blank.activeInHierarchy);
        }
        else if (status == Status.Completed)
        {
            completed.SetActive(!completed.activeInHierarchy);
        }
        else if (status == Status.NotCompleted)
        {
            notCompleted.SetActive(!notCompleted.activeInHierarchy);
        }
    }

    // Update is called once per frame
    void Update()
    {

    }
}
