/*
 * Swaps the header button sprites between default, hovered and selected sets, and records which
 * set is shown in controlWindowState.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ControlWindowUi : MonoBehaviour
{
    public Sprite defaultIcon;
    /// <summary>
    /// Indexed in step with buttons, which come from child order, so each list needs at least as
    /// many sprites as there are buttons.
    /// </summary>
    public List<Sprite> selectedIcons;
    public List<Sprite> hoveredIcons;
    public List<Button> buttons;
    public ControlWindowState controlWindowState;
    void Awake()
    {
        buttons = new List<Button>(GetComponentsInChildren<Button>());
    }

    public void SetDefaultButtons()
    {
        foreach (Button button in buttons)
        {
            // The default state uses one shared sprite for every button.
            button.image.sprite = defaultIcon;
        }
        controlWindowState = ControlWindowState.Default;
    }

    public void SetHoverButtons()
    {
        for (int i = 0; i < buttons.Count; i++)
        {
            buttons[i].image.sprite = hoveredIcons[i];
        }
        controlWindowState = ControlWindowState.Hovered;
    }

    public void SetSelectedButtons()
    {
        for (int i = 0; i < buttons.Count; i++)
        {
            buttons[i].image.sprite = selectedIcons[i];
        }
        controlWindowState = ControlWindowState.Selected;
    }
}
