/*
 * Keeps a back-button GameObject reference for the map view; its Start and Update do nothing.
 */
using SimpleJSON;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class MapViewController : MonoBehaviour
{
    public GameObject backButton;

    void Start()
    {
    }

    void Update()
    {
    }
}
