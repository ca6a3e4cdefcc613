/*
 * Holds references to a window header's parts and fetches its HeaderUi component on Start.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class HeaderEntity : MonoBehaviour
{
    public HeaderUi headerUi;
    public TMP_InputField title;
    public ControlWindow controlWindowUi;
    public Image headerImage;

    public void Start()
    {
        headerUi = GetComponent<HeaderUi>();
    }
}
