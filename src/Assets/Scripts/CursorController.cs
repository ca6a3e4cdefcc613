/*
 * Sets the system cursor from two texture lists: cursorImages by cursor type and cursorStateImages
 * by CursorState. A state cursor lasts until the left button is released, then the last cursor
 * type is restored.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

public class CursorController : MonoBehaviour
{
    public enum CursorState
    {
        drag
    }

    public List<Texture2D> cursorImages;
    public List<Texture2D> cursorStateImages;
    public int cursorType = (int)CursorType.Mouse;
    public bool isDefaultCursor = true;
    private bool isStateCursor;

    void Update()
    {
        if (Mouse.current.leftButton.wasReleasedThisFrame && isStateCursor)
        {
            SetCursorImage(cursorType);
        }
    }

    public void SetCursorImage(int index)
    {
        cursorType = index;
        // isDefaultCursor is true only for the Mouse type.
        isDefaultCursor = index == (int)CursorType.Mouse;
        isStateCursor = false;
        Cursor.SetCursor(cursorImages[index], Vector2.zero, CursorMode.Auto);
    }

    public void SetCursorImage(CursorState cursorState)
    {
        isStateCursor = true;
        // cursorType is left unchanged so Update can restore it on release.
        Cursor.SetCursor(cursorStateImages[(int)cursorState], Vector2.zero, CursorMode.Auto);
    }
}
